/*
 * Fills a store thumbnail from an option record fetched over the Messenger event system, and keeps
 * its buy buttons, sale countdown and hover styling in step with user and cost data. Start, or
 * SetFromOption once started, requests the option through "DrameLor:GetOption" and, if the user is
 * already loaded, refreshes owned and cost state. Listeners added in OnEnable repeat those
 * refreshes when user info, options, purchases or the locale change. State changes only set
 * controlsAreDirty, and LateUpdate rebuilds the controls once per frame. Hover is tracked through
 * input delegates on the main button, with a collider raycast as a backup exit check.
 */
using UnityEngine;
using System;

//This script and prefab are used in the store page where each item available to buy is displayed with the name, price and buy button.
//The script pulls data from the dramelor to add to the prefab.
public class StoreItemThumbnail : MonoBehaviour
{
	/// <summary>
	/// -1 means no option is assigned: Start and SetFromOption skip Load for it, and the buy
	/// handlers and RefreshCostStatus act only on IDs of zero or more.
	/// </summary>
	public int optionID = -1; 
	public UIButton buttonMain;
	public UIButton buttonBuyIGC;
	public UIButton buttonBuyPC;
	public UIButton buttonBuyIAP;
	public SpriteText textName;
	public SpriteText textComingSoon;
	public PackedSprite bgFrame;
	public PackedSprite iconSale;
	public PackedSprite iconLimited;
	public PackedSprite iconNew;
	public Vector2 offsetIcon;
	public SpriteText saleText;			//The text showing the amount of time left, or the date
	public SpriteText saleCostPcText;
	public SpriteText salePercentOffText;
	public GameObject saleRollover;
	public SpriteText limitedText;
	public GameObject limitedRollover;
	public WebUIImage webThumbnail;
	/// <summary>
	/// When true, NeedsParent hides every buy button until the user has this option's parent.
	/// </summary>
	public bool requireParent = false;
	public Color frameColorOwned;
	public Color frameColorUnselected;
	public Color frameColorHover;
	
	/// <summary>
	/// Copy of the inspector's unselected colour, so the frame can go back to it after
	/// frameColorUnselected is switched to the owned colour.
	/// </summary>
	protected Color frameColorOriginal;
	protected string itemName = null;
	protected bool objIsEnabled = false;
	public bool isComingSoon = false;
	protected bool isOwned = false;
	protected bool isFree = false;
	protected bool isOnSale = false;
	protected float saleAmount = 0.0f;
	/// <summary>
	/// MinValue (zero ticks) means there is no end time; RefreshControls then hides the countdown
	/// and never starts UpdateSale.
	/// </summary>
	protected DateTime EndSaleDate = DateTime.MinValue;
	protected bool isMouseOver = false;
	protected bool canBuyWithIgc = false;
	protected bool canBuyWithPc = false;
	protected bool canBuyWithIap = false;
	/// <summary>
	/// Set at the end of Start; OnLoadOptionsComplete and SetFromOption load only once it is true,
	/// so IDs set earlier are loaded by Start.
	/// </summary>
	protected bool started = false;
	/// <summary>
	/// Starts true so the first LateUpdate builds the controls; set whenever displayed state
	/// changes and cleared at the end of RefreshControls.
	/// </summary>
	protected bool controlsAreDirty = true;
	
	/// <summary>
	/// Filled by reference by whichever listener answers "DrameLor:GetOption"; stays null until one
	/// does.
	/// </summary>
	protected QuavaVoAPIModels.Option option;

	//at the time this script is enabled, it will call the dramelor to get required info.  It will then 
	//continue to update itself.
	public virtual void Awake()
	{
		// Taken here, before RefreshOwnedStatus can overwrite frameColorUnselected with the owned
		// colour.
		frameColorOriginal = frameColorUnselected;
	}
	
	public virtual void Start()
	{
        if( optionID != -1 )
			Load();
		
		bool loaded = false;
		// Listeners set the ref flag to true when user data is ready; if none answer, it stays
		// false and the owned and cost refresh waits for the load-complete messages.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		
		if( loaded )
		{
			RefreshOwnedStatus();
			RefreshCostStatus();
		}
		
		if( null != buttonMain )
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		
		if( null != buttonBuyIGC )
		{
			// The buttons call these methods by name on this script, so each string must match a
			// method name exactly.
			buttonBuyIGC.scriptWithMethodToInvoke = this;
			buttonBuyIGC.methodToInvoke = "OnBuyIgc";
		}

		if( null != buttonBuyPC )
		{
			buttonBuyPC.scriptWithMethodToInvoke = this;
			buttonBuyPC.methodToInvoke = "OnBuyPc";
		}
		
		if( null != buttonBuyIAP )
		{
			buttonBuyIAP.scriptWithMethodToInvoke = this;
			buttonBuyIAP.methodToInvoke = "OnBuyIap";
		}
		
		started = true;
		
		RefreshControls();
	}
	
	public virtual void OnEnable()
	{
		// The flag keeps listeners from being added twice and pairs each add with the removal in
		// OnDisable.
		if( !objIsEnabled )
		{
			objIsEnabled = true;
			
			//Refresh UI
			Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);

			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);
			Messenger< ENDGames.Localization.Locale >.AddListener( gameObject, "LocaleChanged", OnLocaleChanged );	
			
			// A zero-delay Invoke applies the hover visuals on a later update instead of during
			// OnEnable.
			Invoke("ShowOrHideControlsBasedOnMouseOver", 0);
		}
	}
	
	public virtual void OnDisable()
	{
		if( objIsEnabled )
		{
			objIsEnabled = false;
			Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);
			Messenger< ENDGames.Localization.Locale >.RemoveListener( gameObject, "LocaleChanged", OnLocaleChanged );	
		}
	}
	
	private void FixedUpdate()
	{
		// Polled only while hovered, so thumbnails that are not hovered do no raycasts.
		if( isMouseOver )
		{
			//We need to FixedUpdate to check if we're off of this item - there's no other way
			CheckIfMouseExited();
		}
	}
	
	private void LateUpdate()
	{
		// Batches any number of state changes into one rebuild per frame; the exit check runs
		// first so the rebuild uses the current hover state.
		if( controlsAreDirty )
		{
			CheckIfMouseExited();
			
			RefreshControls();
		}
	}
	
	/// <summary>
	/// MOVE starts the hover. MOVE_OFF runs a raycast check instead of exiting directly, because
	/// the pointer may still be over the collider.
	/// </summary>
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr) 
	{
		if( POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt )
		{
			if( false == isMouseOver )
			{
				OnMouseEnter();
			}
		}
		else if( POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt )
		{
			CheckIfMouseExited();
		}
	}
	
	/// <summary>
	/// The same enter handling without the exit branch, for use as a delegate on other controls.
	/// </summary>
	public void OnMouseEnterInputDelegate(ref POINTER_INFO ptr) 
	{
		if( POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt )
		{
			if( false == isMouseOver )
			{
				OnMouseEnter();
			}
		}
	}
	
	/// <summary>
	/// These names match Unity's mouse messages, so Unity may also call these methods when the
	/// pointer crosses a collider on this object.
	/// </summary>
	public void OnMouseEnter()
	{
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();
	}
	
	public void OnMouseExit()
	{
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
	}
	
	/// <summary>
	/// Always broadcasts the press first, then opens the purchase dialog unless the item is marked
	/// coming soon.
	/// </summary>
	public void OnShipSelected()
	{
		Messenger<int>.BroadcastToAllListeners("ShopItemButtonPressed", ref optionID);
		//If this ship is not coming soon, and we've clicked on it, should send an event to move directly to the purchase dialog
		//for this item
		if( false == ComingSoon() )
		{
 			OnGetDetails();
		}
	}
	
	private void OnLoadUserOptions()
	{
		RefreshOwnedStatus();
		RefreshCostStatus();
	}
	
	private void OnLoadOptionsComplete()
	{
		//If we've asked for this thumb to load before the api values were loaded, request those loads again here.
		if( optionID != -1 && started )
			Load();
	}
	
	/// <summary>
	/// If all three buttons are null or hidden, for example when RefreshControls has hidden them
	/// because the item is owned, nothing opens.
	/// </summary>
	protected virtual void OnGetDetails()
	{
		//Prefer one type of currency over the other, if it's available for this item.
		//Keep this prioritized to the same currency that the store player list script prioritizes
		if( null != buttonBuyIGC && false == buttonBuyIGC.IsHidden() )
			OnBuyIgc();
		else if( null != buttonBuyPC && false == buttonBuyPC.IsHidden() )
			OnBuyPc();
		else if( null != buttonBuyIAP && false == buttonBuyIAP.IsHidden() )
			OnBuyIap();
	}
	
	/// <summary>
	/// The ref optionID parameter hides the field, so the check below uses the purchased option's
	/// ID. Owned status is refreshed for every purchase, and buying this item's parent also forces
	/// a rebuild so NeedsParent is checked again.
	/// </summary>
	private void OnMadePurchase( ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result )
	{
		RefreshOwnedStatus();
		
		//If we have a parent ship that is tiered we might need to update our view
		if(option != null && optionID == option.ParentOptionID)
		{
			controlsAreDirty = true;
		}
	}

	public void RefreshControls()
	{
		//Name
		if(null != itemName)
			Utilities.UpdateTextOnParentAndChildren(textName, itemName);
		
		//BuyIGC
		if( null != buttonBuyIGC )
		{
			// Each buy button is hidden when the item is owned, coming soon, has no price in that
			// currency, or lacks its parent. For example, IgcCost 500 and PcCost 0 show only the
			// IGC button.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIGC.gameObject, (isOwned || ComingSoon() || false == canBuyWithIgc || NeedsParent()) );
		}
		
		//BuyPC
		if( null != buttonBuyPC )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyPC.gameObject, (isOwned || ComingSoon() || false == canBuyWithPc || NeedsParent()) );
		}
		
		//BuyIAP
		if( null != buttonBuyIAP )
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIAP.gameObject, (isOwned || ComingSoon() || false == canBuyWithIap || NeedsParent()) );
		}
		
		//ComingSoon
		if( null != textComingSoon )
			textComingSoon.gameObject.SetActive(isComingSoon);
		
		//Sale
		if( null != iconSale || null != saleRollover )
		{
			// Owned items never show sale markings, even while the option is on sale.
			bool noSale = (isOwned || !isOnSale);
			
			if(null != iconSale)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconSale.gameObject, noSale);
			if(null != saleRollover)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleRollover, noSale);
			
			// The countdown is hidden when there is no end date (zero ticks). The percent tag is
			// hidden when the discount is under 0.1%.
			if(null != saleText)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleText.gameObject, noSale || (EndSaleDate.Ticks == 0));
			if(null != salePercentOffText)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(salePercentOffText.gameObject, noSale || Mathf.Abs( saleAmount ) < 0.001f );
				
			// While on sale, the percent tag shows saleAmount times 100, rounded; 0.25 shows as
			// "25%".
			if( !noSale )
			{
				// Cancelling first stops repeated refreshes from stacking several one-second
				// timers.
				CancelInvoke("UpdateSale");
				if(EndSaleDate.Ticks > 0)
				{
					InvokeRepeating("UpdateSale", 0, 1);
				}
				
				//Sale tag - shows percentage off
				if(null != salePercentOffText)
					salePercentOffText.Text = Mathf.RoundToInt( 100 * saleAmount ).ToString() + "%";
			}
		}
		
		//Limited
		if(null != iconLimited || null != limitedRollover)
		{
			bool notLimited = true;
			if(null != iconLimited)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconLimited.gameObject, notLimited);
			if(null != limitedRollover)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedRollover, notLimited);
			
			if(null != limitedText)
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedText.gameObject, notLimited);
		}
		
		//New
		if(null != iconNew)
		{
			bool notNew = true;
			if(null != iconNew )
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconNew.gameObject, notNew);
		}
		
		// Runs last because frameColorUnselected may have just changed with owned status.
		ShowOrHideControlsBasedOnMouseOver();
		controlsAreDirty = false;
	}
	
	private void UpdateSale()
	{
		// Remaining time is measured against DateTime.UtcNow, so EndSaleDate is read as UTC.
		TimeSpan timeLeft = new TimeSpan(EndSaleDate.Ticks - DateTime.UtcNow.Ticks);
		// More than a day left shows whole days: 3.4 days shows "3 days". Between zero and one day
		// shows hh:mm:ss, so 20.5 hours shows "20:30:00".
		if( timeLeft.TotalDays > 1 )
		{
			string timeSuffix = "days";
			if( timeLeft.TotalDays < 2 )
				timeSuffix = "day";
			
			if( null != saleText )
				saleText.Text = timeLeft.TotalDays.ToString( "N0" ) + " " + timeSuffix;
		}
		else if( timeLeft.TotalDays >= 0 )
		{
			if( null != saleText )
				saleText.Text = timeLeft.Hours.ToString("d2") + ":" + timeLeft.Minutes.ToString("d2") + ":" + timeLeft.Seconds.ToString("d2");	
		}
		else //Timer has expired and we're not yet refreshed
		{
			// Stops the timer, clears the sale locally so the next rebuild hides it, and
			// broadcasts a refresh request with a true flag.
			CancelInvoke("UpdateSale");
			isOnSale = false;
			controlsAreDirty = true;
			
			bool refreshData = true;
			Messenger<bool>.BroadcastToAllListeners("DrameLor:Refresh", ref refreshData);
		}
	}
	
	public void RefreshOwnedStatus()
	{
		bool newOwnedStatus = false;
		//We only need to check on repeatable options, ignore the others
		if(null != option && !option.IsRepeatable)
		{
			// Only non-repeatable options can be owned; repeatable ones stay unowned. A child
			// option (ParentOptionID above 0) reads its unlock state through GetSiblingValues with
			// this thumbnail's ID instead of its own UserValues.
			QuavaVoAPIModels.UserOption values = (option.ParentOptionID <= 0) ? option.UserValues : option.GetSiblingValues(optionID);
			if(null != values && values.Unlocked)
			{
				newOwnedStatus = true;
			}
		}
		
		// Only a real change updates the frame colour and marks the controls dirty.
		if( newOwnedStatus != isOwned )
		{
			isOwned = newOwnedStatus;
			UpdateUnselectedFrameColorFromOwnedStatus();
			controlsAreDirty = true;
		}
	}
	
	protected virtual void UpdateUnselectedFrameColorFromOwnedStatus()
	{
		if( isOwned )
			frameColorUnselected = frameColorOwned;
		else
			frameColorUnselected = frameColorOriginal;
	}
	
	public void RefreshCostStatus()
	{
		bool newFreeStatus = false;
		bool newOnSaleStatus = false;
		float newSaleAmount = 0.0f;
		DateTime newEndSaleDate = DateTime.MinValue;
		
		// Negative IDs leave every value at its default, so the comparisons below clear any sale
		// state.
		if( optionID >= 0 )
		{
			if(null != option)
			{
				newFreeStatus = option.AutoSet;
			}
			
			if(null != option)
			{
				newOnSaleStatus = option.IsOnSale;
				newEndSaleDate = option.EndTime;
				// The discount is the share of the PC price taken off by the sale price, and zero
				// when not on sale; RefreshControls multiplies it by 100 for the tag.
				newSaleAmount = (newOnSaleStatus) ? (float)(1.0 - (option.PcSaleCost / option.PcCost)) : 0.0f;
				
				canBuyWithIgc = (option.IgcCost > 0);
					
				// The platform must also allow PC purchasing, so an item with a PC price can still
				// have its PC button hidden.
				canBuyWithPc = (option.PcCost > 0) && PlatformExtraInfo.AllowPcPurchasing();

				canBuyWithIap = (option.IapCost > 0);
				
				//Update values on buttons
				if(null != buttonBuyIGC)
				{
					SpriteText t = buttonBuyIGC.GetComponentInChildren<SpriteText>();
					if(null != t)
						t.Text = option.IgcCost.ToString( "N0" );
				}
				
				if(null != buttonBuyPC)
				{
					SpriteText t = buttonBuyPC.GetComponentInChildren<SpriteText>();
					if(null != t)
						t.Text = option.PcCost.ToString( "N0" );
				}
				

				if(null != buttonBuyIAP)
				{
					SpriteText t = buttonBuyIAP.GetComponentInChildren<SpriteText>();
					if(null != t)
						t.Text = LocalizationManager.GetLocalizedPrice( option.IapCost );
				}
				

				if(null != saleCostPcText)
					saleCostPcText.Text = (newOnSaleStatus) ? option.PcSaleCost.ToString( "N0" ) : string.Empty;
			}
		}
		
		// Each value is compared before it is assigned, so only real changes cause a rebuild in
		// LateUpdate.
		if( newFreeStatus != isFree )
		{
			isFree = newFreeStatus;
			controlsAreDirty = true;
		}
		
		if( newOnSaleStatus != isOnSale )
		{
			isOnSale = newOnSaleStatus;
			controlsAreDirty = true;
		}
		
		if( newEndSaleDate != EndSaleDate )
		{
			EndSaleDate = newEndSaleDate;
			controlsAreDirty = true;
		}
		
		if( newSaleAmount != saleAmount )
		{
			saleAmount = newSaleAmount;
			controlsAreDirty = true;
		}
	}
	
	public bool ComingSoon()
	{
		return isComingSoon;
	}
	
	public bool NeedsParent()
	{
		bool needsParent = false;
		// Checked only when requireParent is set and a parent exists. A parent of type "ship"
		// counts if any of its tiers is owned; any other parent must itself be owned.
		if(requireParent && option.ParentOptionID > 0)
		{
			needsParent = !((option.Parent != null && option.Parent.Type == "ship") ? EndGamesAPIUtilities.HasAnyTier(option.ParentOptionID) : EndGamesAPIUtilities.GetHasOption(option.ParentOptionID));
		}
		
		return needsParent;
	}
	
	/// <summary>
	/// Reassigns the thumbnail at runtime. Before Start it only stores the ID and leaves loading to
	/// Start.
	/// </summary>
	public void SetFromOption( int ID )
	{
		optionID = ID;
		if(started)
		{
			if( optionID != -1 )
				Load();
			
			bool loaded = false;
			Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
			if(loaded)
			{
				RefreshOwnedStatus();
				RefreshCostStatus();
			}
			
			controlsAreDirty = true;
		}
	}
	
	//############ PRIVATE METHODS ############ 
	
	private void Load()
	{
		//Populate Option values
		Messenger< int, QuavaVoAPIModels.Option >.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
		// If no listener answers, option keeps its previous value, and while it is null the name
		// and image are left unchanged.
		if(null != option)
		{
			itemName = option.Name;
			
			if(null != webThumbnail)
				webThumbnail.LoadImage(option.ImageUrl);
			
			controlsAreDirty = true;
		}
	}
	
	private void CheckIfMouseExited()
	{
		// Without a main button or render camera this does nothing, and hover ends only through
		// OnMouseExit.
		if( null != buttonMain && null != buttonMain.RenderCamera )
		{		
			Vector3 cameraPosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray r = buttonMain.RenderCamera.ScreenPointToRay( cameraPosition );
			
			//If our ray doesn't collide with our object, no one has... we should know!
			//This is just backup code in the event we don't get a REALEASE message
			RaycastHit hit;
			Collider buttonMainCollider = buttonMain.GetComponent<Collider>();
			// Only the main button's own collider is tested, at unlimited range; a miss means the
			// pointer has left.
			bool didHit = buttonMainCollider.Raycast(r, out hit, float.PositiveInfinity);
			if( !didHit )
			{
				OnMouseExit();
			}
		}
	}
	
	private void ShowOrHideControlsBasedOnMouseOver()
	{
		if( null != bgFrame )
		{
			// Coming-soon items never show the hover colour.
			Color c = (isMouseOver && !ComingSoon()) ? frameColorHover : frameColorUnselected;
			Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, c);
		}
		
		if( null != saleRollover )
			saleRollover.SetActive( isMouseOver );
		
		if( null != limitedRollover )
			limitedRollover.SetActive( isMouseOver );
	}
	
	
	//Callbacks/Event Handlers
	
	void OnBuyIgc()
	{
		// Nothing is sent for negative IDs.
		if( optionID >= 0 )
		{
			PurchaseDialogListener.Currency selection = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref selection );
		}
	}
	
	void OnBuyPc()
	{
		// This broadcast goes out even for a negative ID; the IGC and IAP handlers send nothing
		// extra.
		Messenger.BroadcastToAllListeners( "ShopShipButtonPressed" );
		if( optionID >= 0 )
		{
			PurchaseDialogListener.Currency selection = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref selection );
		}
	}
	
	void OnBuyIap()
	{
		if( optionID >= 0 )
		{
			PurchaseDialogListener.Currency selection = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref selection );
		}
	}
	
	void SendSkinSelectMessage()
	{
		Messenger<int>.BroadcastToAllListeners("StoreSkinSelected", ref optionID );
	}
		
	/// <summary>
	/// Only cost text depends on the locale, so owned status is not refreshed here.
	/// </summary>
	protected void OnLocaleChanged( ref ENDGames.Localization.Locale NewLocaleCode )
	{
		RefreshCostStatus();
	}
}
