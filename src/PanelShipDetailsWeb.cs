/*
 * Fills a store-style details panel for one ship or weapon option: text, web images, animated stat
 * bars, tier counts, prices, forge progress and a 3D preview. Messenger events (open, mouseover,
 * select) all go through Open, which records currentOption and broadcasts a detail-load request
 * with OnDragonShopDetailComplete as its callback. That callback brings the panel in, fills it
 * from the detail record, then from the cached option via UpdatePanelFromOption. currentOption and
 * panelActive are the shared state that every handler checks. Listeners are added in OnEnable and
 * removed in OnDisable under matching conditions, and the buttons reach their handlers by
 * method-name strings set in Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using ENDGames;

public class PanelShipDetailsWeb : PanelUtility
{
	/// <summary>
	/// Each mouseover/select flag limits Open to thumbnails of that type; the listener is
	/// registered only when at least one flag of the pair is set.
	/// </summary>
	public bool shipMouseover = false;
	public bool weaponMouseover = false;
	public bool shipSelect = false;
	public bool weaponSelect = false;
	
	//HTML Details with fancy images
	public string panelName = string.Empty;
	public bool webDetails = true;
	public SpriteText textName;
	public SpriteText textSubtitle;
	public SpriteText textDescription;
	public SpriteText textLore;
	public SpriteText textRole;
	public SpriteText textTips;
	public SpriteText[] textAbilityName = new SpriteText[2];
	public SpriteText[] textAbilityDescription = new SpriteText[2];
	public WebUIImage imageLargeWeb;
	public WebUIImage imageThumbnailWeb;
	public WebUIImage[] iconAbilityWeb = new WebUIImage[2];
	public WebUIImage[] iconAbilityWeb2 = new WebUIImage[2];
	/// <summary>
	/// When set, the panel's sprites and text start at zero alpha, both at enable and again one
	/// deferred call after Start.
	/// </summary>
	public bool beginFaded = true;

	public UIProgressBar PB_Stat1;
	public UIProgressBar PB_Stat2;
	public UIProgressBar PB_Stat3;
	public UIProgressBar PB_Stat4;
	public UIProgressBar PB_Stat5;
	public SpriteText Label_Stat1;
	public SpriteText Label_Stat2;
	public SpriteText Label_Stat3;
	public SpriteText Label_Stat4;
	public SpriteText Label_Stat5;

	public SpriteText percentForged;

	public PackedSprite Sprite_Stat5;
	public SpriteText[] Label_TierCount;
	public GameObject[] hideOnEmptyCount;
	public GameObject[] masteryFrames;

	/// <summary>
	/// Stat values are divided by this to get the bar fraction, so a stat of 75 with the default
	/// 100 fills the bar to 0.75.
	/// </summary>
	public float MaxProgressBarValue = 100.0f;
	public float ProgressBarAnimationLength = 2.0f;
	public EZAnimation.EASING_TYPE ProgressBarAnimationType = EZAnimation.EASING_TYPE.Punch;
	
	/// <summary>
	/// Per-bar animation state shared between SetProgressBarValue and its coroutine, which reads
	/// the target and start time every frame.
	/// </summary>
	protected class ProgressBarAnimValues
	{
		public float desiredVal;
		public float timeStarted;
		public bool inProgress;
	};
	/// <summary>
	/// One state object per stat bar; OnEnable replaces all five so a coroutine that ended early
	/// cannot leave inProgress stuck true.
	/// </summary>
	protected ProgressBarAnimValues PBValues_Stat1 = new ProgressBarAnimValues();
	protected ProgressBarAnimValues PBValues_Stat2 = new ProgressBarAnimValues();
	protected ProgressBarAnimValues PBValues_Stat3 = new ProgressBarAnimValues();
	protected ProgressBarAnimValues PBValues_Stat4 = new ProgressBarAnimValues();
	protected ProgressBarAnimValues PBValues_Stat5 = new ProgressBarAnimValues();

	//Buy Buttons
	public UIButton buyWithIgc;
	public UIButton buyWithPc;
	public UIButton buyWithIap;
	/// <summary>
	/// Option ID shown by the panel; -1 means none, and Open stores zero or negative IDs here too.
	/// </summary>
	protected int currentOption = -1;
	protected int favoriteShip = -1;
	protected int favoriteWeapon = -1;
	public bool m_IncludeAvatarInPreview = true;
	public bool DoDisplayModelUpdate = false;

	/// <summary>
	/// Holds a skin option ID, not a skin index; UpdateDisplayModel maps it to an index through the
	/// ship's skin list.
	/// </summary>
	protected int favoriteShipSkin = -1;
	public bool m_ShowHighestOwnedTier = false;
	public bool m_ApplyBroadcastedSkinSelection = false;
	public bool m_IncludeTierInNameIfOwned = false;

	public bool m_HideOnPurchase = true;
	
	protected GameObject iconInstanceShip;

	public string m_PanelPlayerPreviewName = string.Empty;
	public BasicEffect m_LoadPreviewEffect;

	public BasicEffect m_SmeltEffect = null;
	
	public UIButton m_SmeltButton;

	/// <summary>
	/// Values above zero enable the auto-forge flow: purchase-response listening, the auto-forge
	/// button handler and forge-unlock relays.
	/// </summary>
	public int m_AutoForgeOptionID = -1;
	
	public UIButton m_AutoForgeButton;

	/// <summary>
	/// Buttons call their handlers by name, so the strings here must match the method names exactly
	/// or the clicks do nothing.
	/// </summary>
	public override void Awake()
	{
		base.Awake();
		
		if(null != buyWithIgc)
		{
			buyWithIgc.scriptWithMethodToInvoke = this;
			buyWithIgc.methodToInvoke = "OnBuyWithIgc";
		}
		
		if(null != buyWithPc)
		{
			buyWithPc.scriptWithMethodToInvoke = this;
			buyWithPc.methodToInvoke = "OnBuyWithPc";
		}

		if(null != buyWithIap)
		{
			buyWithIap.scriptWithMethodToInvoke = this;
			buyWithIap.methodToInvoke = "OnBuyWithIap";
		}
		
		if( null != m_AutoForgeButton )
		{
			m_AutoForgeButton.scriptWithMethodToInvoke = this;
			m_AutoForgeButton.methodToInvoke = "OnAutoForge";
			
			// The button shows the localized IAP price only when the auto-forge option is already
			// cached; otherwise its text stays unchanged.
			QuavaVoAPIModels.Option autoForgeOption;
			if (EndGamesAPIUtilities.GetOption(m_AutoForgeOptionID, out autoForgeOption, ENDGames.Localization.Locale.xx))
			{
				m_AutoForgeButton.Text = LocalizationManager.GetLocalizedPrice(autoForgeOption.IapCost);
			}
		}

	}

	/// <summary>
	/// The objIsEnabled guard stops a second enable from registering every listener twice.
	/// </summary>
	public override void OnEnable()
	{
		//HACK - I don't know how to prevent an object being enabled more than once
		if( objIsEnabled == true )
		{
			return;
		}
		if (beginFaded)
		{
			HideAll();
		}
		objIsEnabled = true;
		base.OnEnable();
		
		if(webDetails)
		{
			Messenger<int>.AddListener(gameObject, "OpenWebDetails", new Callback<int>(OnOpenWebDetails));
			if(!string.IsNullOrEmpty(panelName))
			{
				Messenger<string, int>.AddListener(gameObject, "OpenWebDetailsByName", new Callback<string, int>(OnOpenWebDetailsByName));
			}
		}
		if(shipMouseover || weaponMouseover)
		{
			Messenger<int, PanelShipThumbnail.Type>.AddListener(gameObject, "MouseOverShip", new Callback<int, PanelShipThumbnail.Type>(OnMouseOverShip));
		}
		if(shipSelect || weaponSelect)
		{
			Messenger<int, PanelShipThumbnail.Type>.AddListener(gameObject, "SelectShip", new Callback<int, PanelShipThumbnail.Type>(OnSelectShip));
		}
		if(m_ApplyBroadcastedSkinSelection)
		{
			Messenger<int>.AddListener(gameObject, "StoreSkinSelected", new Callback<int>(OnStoreSkinSelected));
		}
		// Purchase responses matter either to hide the panel after buying or to start auto-forge
		// after the auto-forge option is bought.
		if (m_HideOnPurchase || m_AutoForgeOptionID > 0)
		{
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", new Callback<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>(OnPurchaseResponse));
		}
		// Panels that stay open after a purchase refresh themselves from option updates instead.
		if (!m_HideOnPurchase)
		{
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdated));			
		}
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));
		Messenger<Dictionary<string, int>>.AddListener(gameObject, "ShowForgeItemsUnlocked", new Callback<Dictionary<string, int>>(OnShowForgeItemsUnlocked));
				
		// clear the progress bar values stored when panel was re-enabled
		PBValues_Stat1 = new ProgressBarAnimValues();
		PBValues_Stat2 = new ProgressBarAnimValues();
		PBValues_Stat3 = new ProgressBarAnimValues();
		PBValues_Stat4 = new ProgressBarAnimValues();
		PBValues_Stat5 = new ProgressBarAnimValues();
		
	}
	
	/// <summary>
	/// Each condition here must mirror the one in OnEnable; a mismatch would leave a listener on a
	/// disabled panel or remove one never added.
	/// </summary>
	public override void OnDisable()
	{
		if(objIsEnabled == false)
		{
			return;
		}
		objIsEnabled = false;
		base.OnDisable();
		
		if(webDetails)
		{
			Messenger<int>.RemoveListener(gameObject, "OpenWebDetails", new Callback<int>(OnOpenWebDetails));
			if(!string.IsNullOrEmpty(panelName))
			{
				Messenger<string, int>.RemoveListener(gameObject, "OpenWebDetailsByName", new Callback<string, int>(OnOpenWebDetailsByName));
			}
		}
		if(shipMouseover || weaponMouseover)
		{
			Messenger<int, PanelShipThumbnail.Type>.RemoveListener(gameObject, "MouseOverShip", new Callback<int, PanelShipThumbnail.Type>(OnMouseOverShip));
		}
		if(shipSelect || weaponSelect)
		{
			Messenger<int, PanelShipThumbnail.Type>.RemoveListener(gameObject, "SelectShip", new Callback<int, PanelShipThumbnail.Type>(OnSelectShip));
		}
		if(m_ApplyBroadcastedSkinSelection)
		{
			Messenger<int>.RemoveListener(gameObject, "StoreSkinSelected", new Callback<int>(OnStoreSkinSelected));
		}
		if (m_HideOnPurchase || m_AutoForgeOptionID > 0)
		{
			Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", new Callback<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>(OnPurchaseResponse));
		}
		if (!m_HideOnPurchase)
		{
			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", new Callback<QuavaVoAPIModels.UserOptionUpdateList>(OnUserOptionsUpdated));
		}
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));
		Messenger<Dictionary<string, int>>.RemoveListener(gameObject, "ShowForgeItemsUnlocked", new Callback<Dictionary<string, int>>(OnShowForgeItemsUnlocked));
	}

	/// <summary>
	/// Invoke with zero delay runs these later instead of during Start, so the layout rescan and
	/// fade apply after the rest of the hierarchy has started.
	/// </summary>
	public override void Start()
	{
		base.Start();
		
		//Hack -- Updates Parent UI for Start-up fade
		if(null != PB_Stat1)
		{
			Invoke("RefreshParentUI", 0.0f);
		}
		if (beginFaded)
		{
			Invoke("HideAll", 0.0f);
		}
	}
	/// <summary>
	/// Guards against double enable and disable in OnEnable and OnDisable.
	/// </summary>
	private bool objIsEnabled = false;
	/// <summary>
	/// True between BringIn and Dismiss; handlers use it to tell whether the panel is on screen.
	/// </summary>
	private bool panelActive = false;
	
	/// <summary>
	/// Hiding takes priority; the auto-forge branch runs only when the hide conditions fail and the
	/// purchased option is the auto-forge option.
	/// </summary>
	private void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		if (m_HideOnPurchase && panelActive && optionID == currentOption)
		{
			Dismiss();
			panelActive = false;
		}
		else if( (m_AutoForgeOptionID > 0) && (optionID == m_AutoForgeOptionID) )
		{
			DoAutoForge();
		}
	}
	
	/// <summary>
	/// A single matching update, on the option itself or on a child whose parent is the shown
	/// option, schedules one refresh, and the loop stops there.
	/// </summary>
	private void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList list)
	{
		if (!panelActive)
			return;

		for (int i = 0; i < list.Updates.Count; ++i)
		{
			if (list.Updates[i].UserOption.OptionID == currentOption ||
				list.Updates[i].UserOption.ParentOptionID == currentOption)
			{
				Invoke("UpdatePanelFromOption", 0.0f);
				break;
			}
		}
	}

	public void OnOpenWebDetailsByName(ref string desiredDetailsName, ref int optionID)
	{
		if (desiredDetailsName != panelName)
			return;
		
		Open(optionID);
	}
	
	public void OnOpenWebDetails(ref int optionID)
	{
		Open(optionID);
	}

	/// <summary>
	/// Each enabled flag demands a matching type; with only shipMouseover set, WEAPON thumbnails
	/// are ignored and SHIP thumbnails open the panel.
	/// </summary>
	public void OnMouseOverShip(ref int optionID, ref PanelShipThumbnail.Type type)
	{
		if ((!shipMouseover || type == PanelShipThumbnail.Type.SHIP) && 
			(!weaponMouseover || type == PanelShipThumbnail.Type.WEAPON))
		{
			Open(optionID);
		}

	}

	public void OnSelectShip(ref int optionID, ref PanelShipThumbnail.Type type)
	{
		if ((!shipSelect || type == PanelShipThumbnail.Type.SHIP) && 
			(!weaponSelect || type == PanelShipThumbnail.Type.WEAPON))
		{
			Open(optionID);
		}
	}
	/// <summary>
	/// The skin ID is stored even while the panel is hidden, so the next preview built before Open
	/// resets it can use it.
	/// </summary>
	public void OnStoreSkinSelected(ref int optionID)
	{
		favoriteShipSkin = optionID;
		QuavaVoAPIModels.Option option;
		if (panelActive && DoDisplayModelUpdate && EndGamesAPIUtilities.GetOption(currentOption, out option, ENDGames.Localization.Locale.xx))
		{
			UpdateDisplayModel(option);
		}
	}
	/// <summary>
	/// An already open panel is dismissed before a new option loads, and a zero or negative ID acts
	/// as a close. The panel reappears only when the detail callback arrives and matches
	/// currentOption.
	/// </summary>
	public void Open(int optionID)
	{
		if( (panelActive == true) || (optionID <= 0) )
		{
			if (panelActive && DoDisplayModelUpdate)
			{
				HideDisplayModel();
			}

			Dismiss();
			panelActive = false;
		}
		
		currentOption = optionID;
		if(optionID > 0)
		{
			// Favorites are fetched by reference from whichever listener answers; they stay
			// unchanged if none does.
			Messenger<int>.BroadcastToAllListeners("GetFavoriteShip", ref favoriteShip);
			Messenger<int>.BroadcastToAllListeners("GetFavoriteWeapon", ref favoriteWeapon);
			favoriteShipSkin = -1;
			
			QuavaVoAPIModels.ResponseDelegate theDelegate = OnDragonShopDetailComplete;
			// The load is asynchronous; its result arrives through OnDragonShopDetailComplete.
			Messenger<int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonShopDetail", ref optionID, ref theDelegate);
		}
	}
	
	/// <summary>
	/// Only the first detail record is used, and it is applied only if its OptionID still equals
	/// currentOption, so a late reply for an earlier Open is dropped.
	/// </summary>
	private void OnDragonShopDetailComplete(object response)
	{
		QuavaVoAPIModels.DragonShopDetailsModel info = response as QuavaVoAPIModels.DragonShopDetailsModel;
		if (info == null || info.Details == null || info.Details.Length == 0)
		{
			if( currentOption > 0 )
			{		
				// No warning is logged when the panel was closed with a zero or negative option.
				Debug.LogWarning("ShipDetails: Failed to get DragonShopDetails for option " + currentOption + ".  Clear API cache?");
			}
			return;
		}
		
		QuavaVoAPIModels.DragonShopDetail detailInfo = info.Details[0];
		if (info.success && info.Details != null && detailInfo.OptionID == currentOption)
		{
			if (!panelActive)
			{
				BringIn();
				panelActive = true;
			}
			
			if (info != null)
			{
				UpdatePanelFromDetails(detailInfo);
			}
			
			// Detail-based text and stats are filled first, then option-based name, prices and
			// images.
			UpdatePanelFromOption();
		}
	}
		
	/// <summary>
	/// Leaving the lobby only broadcasts ClosedShipDetailsPanel; this method does not dismiss the
	/// panel itself.
	/// </summary>
	private void OnJoinedLobbyRoom(ref bool didJoin)
	{
		// If we just left the lobby, close the details window
		if(didJoin == false)
		{
			OnCloseDetails();
		}
	}
	
	/// <summary>
	/// Missing lore, role or tips become empty text. Each stat bar is divided by
	/// MaxProgressBarValue, and a zero or negative maximum gives an empty bar instead of a
	/// division.
	/// </summary>
	protected void UpdatePanelFromDetails(QuavaVoAPIModels.DragonShopDetail model)
	{
		Utilities.UpdateTextOnParentAndChildren(textLore, (model.Lore == null) ? string.Empty : Utilities.ConvertHtmlForSpriteText(model.Lore));
		Utilities.UpdateTextOnParentAndChildren(textRole, (model.Role == null) ? string.Empty : Utilities.ConvertHtmlForSpriteText(model.Role));
		Utilities.UpdateTextOnParentAndChildren(textTips, (model.Tips == null) ? string.Empty : Utilities.ConvertHtmlForSpriteText(model.Tips));
		UpdateAbilityValuesFromSubDetails(model.SubDetails);

		if (null != PB_Stat1)
		{
			SetProgressBarValue(PB_Stat1, PBValues_Stat1, MaxProgressBarValue > 0 ? (model.StatAttack / MaxProgressBarValue) : 0.0f);
		}
		if (null != PB_Stat2)
		{
			SetProgressBarValue(PB_Stat2, PBValues_Stat2, MaxProgressBarValue > 0 ? (model.StatDefense / MaxProgressBarValue) : 0.0f);
		}
		if (null != PB_Stat3)
		{
			SetProgressBarValue(PB_Stat3, PBValues_Stat3, MaxProgressBarValue > 0 ? (model.StatSkills / MaxProgressBarValue) : 0.0f);
		}
		if (null != PB_Stat4)
		{
			SetProgressBarValue(PB_Stat4, PBValues_Stat4, MaxProgressBarValue > 0 ? (model.StatDifficulty / MaxProgressBarValue) : 0.0f);
		}
		if (null != PB_Stat5)
		{
			SetProgressBarValue(PB_Stat5, PBValues_Stat5, MaxProgressBarValue > 0 ? (model.StatHealth / MaxProgressBarValue) : 0.0f);
			// A health stat of 0 hides the fifth bar, its label and its sprite together, so panels
			// whose options have no health stat simply lose that row.
			PB_Stat5.Hide(0 == model.StatHealth);
		}

		if (null != Label_Stat5)
		{
			Label_Stat5.Hide(0 == model.StatHealth);
		}
		if (null != Sprite_Stat5)
		{
			Sprite_Stat5.Hide(0 == model.StatHealth);
		}

		// Text has changed size, so the enclosing list containers are measured again before the
		// scroll lists reset to the top.
		UpdateTextContainer(textLore);
		UpdateTextContainer(textTips);
		
		// reposition scroll lists
		UIScrollList[] scrollLists = GetComponentsInChildren<UIScrollList>(true);
		foreach (UIScrollList scrollList in scrollLists)
		{
			scrollList.ScrollPosition = 0;
			scrollList.PositionItems();
		}
	}

	/// <summary>
	/// Each call restarts the bar from 0 with a new target and start time. If a coroutine is
	/// already running it picks these up on its next frame instead of a second one starting. An
	/// inactive panel cannot run coroutines, so the bar jumps straight to the target.
	/// </summary>
	private void SetProgressBarValue(UIProgressBar bar, ProgressBarAnimValues animValues, float val)
	{
		bar.Value = 0;
		animValues.desiredVal = val;
		animValues.timeStarted = Time.time;
		if(animValues.inProgress == false)
		{
			if(this.enabled && this.gameObject.activeInHierarchy)
			{
				StartCoroutine(SetProgressBarValueCoroutine(bar, animValues));
			}
			else
			{
				bar.Value = animValues.desiredVal;
			}
		}
	}

	/// <summary>
	/// Eases from 0 to the target over ProgressBarAnimationLength seconds, then sets the exact
	/// target. With target 0.8 and length 2, the interpolator gets elapsed time, 0, 0.8 and 2 each
	/// frame, and after two seconds the bar is set to 0.8.
	/// </summary>
	private IEnumerator SetProgressBarValueCoroutine(UIProgressBar bar, ProgressBarAnimValues animValues)
	{
		animValues.inProgress = true;
		EZAnimation.Interpolator animFunc = EZAnimation.GetInterpolator(ProgressBarAnimationType);
		// Without an interpolator for the chosen easing type the bar jumps to its target.
		if(animFunc == null)
		{
			bar.Value = animValues.desiredVal;
			animValues.inProgress = false;
			yield break;
		}
		
		// A target of 0 or less skips the animation and leaves the bar at the 0 its caller set.
		if(animValues.desiredVal > 0)
		{
			while(true)
			{
				float curTime = Time.time;
				float deltaTime = curTime - animValues.timeStarted;
				if(deltaTime > ProgressBarAnimationLength)
				{
					break;
				}
				bar.Value = animFunc(deltaTime, 0, animValues.desiredVal, ProgressBarAnimationLength);
				yield return null;
			}
			bar.Value = animValues.desiredVal;
		}
		animValues.inProgress = false;
	}

	/// <summary>
	/// Entry i fills slot i of each array that has one; slots beyond the number of sub-details keep
	/// their previous content, and both icon arrays receive the same image.
	/// </summary>
	protected void UpdateAbilityValuesFromSubDetails(QuavaVoAPIModels.DragonShopSubDetail[] SubDetails)
	{
		for(int i = 0; i < SubDetails.Length; i++)
		{	
			if(textAbilityName.Length > i)
			{
				Utilities.UpdateTextOnParentAndChildren(textAbilityName[i], (SubDetails[i] == null || SubDetails[i].Name == null) ? string.Empty : SubDetails[i].Name);
			}	
			if(textAbilityDescription.Length > i)
			{
				Utilities.UpdateTextOnParentAndChildren(textAbilityDescription[i], (SubDetails[i] == null || SubDetails[i].Description == null) ? string.Empty : SubDetails[i].Description);
			}
			if(iconAbilityWeb.Length > i)
			{
				SetIcon(iconAbilityWeb[i], (SubDetails[i] == null || SubDetails[i].ImageUrl == null) ? string.Empty : SubDetails[i].ImageUrl);
			}
			if(iconAbilityWeb2.Length > i)
			{
				SetIcon(iconAbilityWeb2[i], (SubDetails[i] == null || SubDetails[i].ImageUrl == null) ? string.Empty : SubDetails[i].ImageUrl);
			}
		}
	}

	/// <summary>
	/// A null or empty URL hides the image instead of loading it.
	/// </summary>
	protected void SetIcon(WebUIImage dest, string url)
	{
		if(null == dest)
		{
			return;
		}
		if(string.IsNullOrEmpty(url))
		{
			dest.Hide(true);
			return;
		}
		dest.Hide(false);
		dest.LoadImage(url);
	}
	
	/// <summary>
	/// All buy buttons are hidden first and only the applicable ones are shown again. If the option
	/// is not cached yet, the method re-invokes itself every 0.01 seconds until it is, with the
	/// buttons hidden in the meantime.
	/// </summary>
	protected void UpdatePanelFromOption()
	{
		if(currentOption < 0)
		{
			return;
		}
		
		if(null != buyWithIgc)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithIgc.gameObject, true);
		}
		if(null != buyWithPc)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithPc.gameObject, true);
		}
		if(null != buyWithIap)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithIap.gameObject, true);
		}
		
		QuavaVoAPIModels.Option theOption;
		if (!EndGamesAPIUtilities.GetOption(currentOption, out theOption, ENDGames.Localization.Locale.xx))
		{
			Invoke("UpdatePanelFromOption", 0.01f);
			return;
		}

		// Buying is offered for repeatable options and for options with no user values or a zero
		// count.
		if (theOption.IsRepeatable || theOption.UserValues == null || theOption.UserValues.Count <= 0)
		{
			if (theOption.IgcCost > 0 && null != buyWithIgc)
			{
				SpriteText priceText = buyWithIgc.GetComponentInChildren<SpriteText>();
				if(null != priceText)
				{
					// Costs use "N0" formatting, so 12500 shows with digit grouping and no
					// decimals, following the current culture.
					priceText.Text = theOption.IgcCost.ToString("N0");
				}
				Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithIgc.gameObject, false);
			}
			
			if (theOption.PcCost > 0 && null != buyWithPc && PlatformExtraInfo.AllowPcPurchasing())
			{
				SpriteText priceText = buyWithPc.GetComponentInChildren<SpriteText>();
				if(null != priceText)
				{
					// The sale price replaces the normal one while IsOnSale is true: PcCost 500
					// with PcSaleCost 400 on sale shows 400.
					priceText.Text = (theOption.IsOnSale == false ? theOption.PcCost : theOption.PcSaleCost).ToString("N0");
				}
				Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithPc.gameObject, false);
			}
			else if ((theOption.IapCost > 0f && null != buyWithIap))
			{
				SpriteText priceText = buyWithIap.GetComponentInChildren<SpriteText>();
				if(null != priceText)
				{
					priceText.Text = LocalizationManager.GetLocalizedPrice(theOption.IapCost);
				}
				Utilities.HideParentAndChildrenButtonsSpritesAndText(buyWithIap.gameObject, false);
			}
		}
		
		string name = (theOption.Name == null) ? string.Empty : theOption.Name;
		// Owned ships get the highest tier appended through Utilities.ToRoman; for example,
		// highest tier 3 appends the tier 3 result after a space.
		if (m_IncludeTierInNameIfOwned && theOption.UserValues != null && theOption.Type == "ship")
		{
			int highestTier = EndGamesAPIUtilities.CalculateHighestTier(theOption.UserValues);
			if (theOption.UserValues.Count > 0 || highestTier > 1)
			{
				name += " " + Utilities.ToRoman(highestTier);
			}
		}
		Utilities.UpdateTextOnParentAndChildren(textName, name);

		Utilities.UpdateTextOnParentAndChildren(textSubtitle, (theOption.LongName == null) ? string.Empty : theOption.LongName);
        Utilities.UpdateTextOnParentAndChildren(textDescription, (theOption.Description == null) ? string.Empty : theOption.Description);
		if (masteryFrames != null && masteryFrames.Length > 0)
		{
			SetMasteryLevel(EndGamesAPIUtilities.GetMasteryLevel(theOption.OptionID));
		}

		SetIcon(imageLargeWeb, theOption.ImageUrl);
		SetIcon(imageThumbnailWeb, theOption.ThumbnailUrl);

		// The smelt button is hidden here and shown again only in the weapon branch below.
		if (m_SmeltButton != null)
		{
			Utilities.HideAllRecursively(m_SmeltButton.gameObject, true);
		}
		
		if(theOption.Type == "ship")
		{			
			// Label i shows the count for tier i + 1.
			for (int i = 0; i < Label_TierCount.Length; ++i)
			{
				UpdateTierCount(Label_TierCount[i], theOption, i + 1);
			}			
		}
		else if (theOption.Type == "weapon")
		{
			if (Label_TierCount.Length > 0 && Label_TierCount[0] != null)
			{
				Label_TierCount[0].Text = (theOption.UserValues == null) ? "0" : theOption.UserValues.Count.ToString();
			}


			if (m_SmeltButton != null)
			{		
				int weaponCount = 0;
				QuavaVoAPIModels.Option[] weaponOptions = EndGamesAPIUtilities.GetOptionsByType("weapon");	
				
				// The loop stops once more than one weapon has been counted, because one more than
				// a single copy is enough to show the smelt button.
				for (int optionIndex = 0; optionIndex < weaponOptions.Length && weaponCount <= 1; ++optionIndex)
				{
					if (weaponOptions[optionIndex].UserValues != null)
						weaponCount += weaponOptions[optionIndex].UserValues.Count;
				}

				if (weaponCount > 1)
				{
					Utilities.HideAllRecursively(m_SmeltButton.gameObject, false);
				}
			}
		}
		
		// With null user values these objects keep their current visibility; otherwise they hide
		// when the count is zero or less.
		if (theOption.UserValues != null && hideOnEmptyCount != null)
		{
			for (int i = 0; i < hideOnEmptyCount.Length; ++i)
			{
				Utilities.HideAllRecursively(hideOnEmptyCount[i], theOption.UserValues.Count <= 0);
			}
		}

		UpdatePercentForged(theOption.OptionID);

		if (DoDisplayModelUpdate)
		{
			UpdateDisplayModel(theOption);
		}
	}
	/// <summary>
	/// Builds a local-player preview: a ship option shows that ship with no weapon, a weapon option
	/// shows it on the favorite ship, and any other type shows both favorites. Option IDs are
	/// turned into indices by broadcasts that write into baseInfo.
	/// </summary>
	protected void UpdateDisplayModel(QuavaVoAPIModels.Option option)
	{
		NetworkLobby_Client.PlayerInfo baseInfo = new NetworkLobby_Client.PlayerInfo();
		baseInfo.IsLocalPlayer = true;
		
		int newShip = favoriteShip;
		int newWeapon = favoriteWeapon;

		// The favorite IDs are stored first, so they stay in place if no listener writes back an
		// index.
		baseInfo.SelectedShip = favoriteShip;
		baseInfo.SelectedWeapon = favoriteWeapon;

		if (option.Type == "ship")
		{
			newShip = currentOption;
			newWeapon = -1;
		}
		else if (option.Type == "weapon")
		{
			newWeapon = currentOption;
		}
		
		if (newShip >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref newShip, ref baseInfo.SelectedShip);
		}
		else
		{
			baseInfo.SelectedShip = -1;
		}
		
		if (newWeapon >= 0)
		{
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref newWeapon, ref baseInfo.SelectedWeapon);
		}
		else
		{
			baseInfo.SelectedWeapon = -1;
		}
		
		baseInfo.SelectedShipSkin = -1;
		baseInfo.SelectedWeaponSkin = -1;
		baseInfo.SelectedAvatar = m_IncludeAvatarInPreview ? GlobalSettings.GetLastUsedAvatar() : -1;
		baseInfo.SelectedAvatarSkin = -1;
		baseInfo.ShipMasteryLevel = 0;
		baseInfo.WeaponMasteryLevel = 0;
		if (m_ShowHighestOwnedTier)
		{
			baseInfo.ShipTier = EndGamesAPIUtilities.CalculateHighestTier(option.UserValues);
		}
		else
		{
			baseInfo.ShipTier = 0;
		}

		// The skin lookup uses the ship index computed above, so it must follow the index
		// conversion. A skin option ID not found in the ship's list leaves the skin at -1.
		if(favoriteShipSkin >= 0)
		{
			PlayerShipListUI.SShipInfo shipInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref baseInfo.SelectedShip, ref shipInfo);
			if (null != shipInfo)
			{
				for(int i = 0; i < shipInfo.skinInfo.Length; i++)
				{
					if (favoriteShipSkin == shipInfo.skinInfo[i].optionID)
					{
						baseInfo.SelectedShipSkin = i;
						break;
					}
				}
			}
		}

		// Without a preview name the lobby player model is updated; otherwise the named preview
		// panel receives the info.
		if( string.IsNullOrEmpty(m_PanelPlayerPreviewName) )
		{
			Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref baseInfo);
		}
		else
		{
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_PanelPlayerPreviewName, ref baseInfo);
		}

		if(null != m_LoadPreviewEffect)
		{
			Messenger<string, BasicEffect>.BroadcastToAllListeners("PlayPlayerPreviewEffect", ref m_PanelPlayerPreviewName, ref m_LoadPreviewEffect);
		}
	}
	
	/// <summary>
	/// Sending ship and weapon as -1 to the same target that UpdateDisplayModel used clears the
	/// preview.
	/// </summary>
	protected void HideDisplayModel()
	{
		NetworkLobby_Client.PlayerInfo baseInfo = new NetworkLobby_Client.PlayerInfo();
		baseInfo.IsLocalPlayer = true;
		baseInfo.SelectedShip = baseInfo.SelectedWeapon = -1;		
		
		if( string.IsNullOrEmpty(m_PanelPlayerPreviewName) )
		{
			Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref baseInfo);
		}
		else
		{
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref m_PanelPlayerPreviewName, ref baseInfo);			
		}
	}

	/// <summary>
	/// The layout is rescanned upward from the text before the nearest list-item container
	/// recomputes its edges, so the container sizes to the new text.
	/// </summary>
	protected void UpdateTextContainer(SpriteText text)
	{
		if(null != text)
		{
			Utilities.ScanChildrenUpward(text.transform);
			UIListItemContainer container = Utilities.GetComponentInParents<UIListItemContainer>(text.gameObject);
			if (null != container)
			{
				container.FindOuterEdges();
			}
		}
		
	}

	protected void RefreshParentUI()
	{
		Utilities.ScanChildrenUpward(transform);
	}
	
	protected void HideAll()
	{
		Utilities.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, 0f, false);
	}

	/// <summary>
	/// The purchase dialog receives the current option and the currency; the panel itself only
	/// reacts later through OnPurchaseResponse.
	/// </summary>
	protected void OnBuyWithIgc()
	{
		if (currentOption >= 0)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref currentOption, ref currency);
		}
	}

	protected void OnBuyWithPc()
	{
		if (currentOption >= 0)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref currentOption, ref currency);
		}
	}

	private void OnBuyWithIap()
	{
		if (currentOption >= 0)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref currentOption, ref currency);
		}
	}

	/// <summary>
	/// The dismissed broadcast is sent only when the panel was actually showing.
	/// </summary>
	protected void OnClosePanel()
	{
		if (panelActive)
		{
			Dismiss();
			panelActive = false;
			Messenger.BroadcastToAllListeners("ShipDetailsPanelDismissed");
		}
	}
	/// <summary>
	/// A null option, null user values or a tier below 1 show "0"; tier 1 shows the top-level
	/// count; higher tiers read the count of the child option mapped from that tier, or "0" when it
	/// is missing.
	/// </summary>
	protected void UpdateTierCount(SpriteText countText, QuavaVoAPIModels.Option option, int tier)
	{
		if (countText == null)
			return;
				
		if (option == null || option.UserValues == null || tier < 1)
		{
			countText.Text = "0";
		}
		else if (tier == 1)
		{
			countText.Text = option.UserValues.Count.ToString();
		}
		else
		{
			int optionID = EndGamesAPIUtilities.GetOptionIDFromTier(tier);
			QuavaVoAPIModels.UserOption childOption;
			if (optionID >= 0 &&
				option.UserValues.Children != null && 
			    option.UserValues.Children.TryGetValue(optionID, out childOption))
			{
				countText.Text = childOption.Count.ToString();
			}
			else
			{
				countText.Text = "0";
			}
		}
	}
	
	/// <summary>
	/// The combine panel is found through a broadcast and receives the current option as ShipID; if
	/// no panel answers, nothing is sent.
	/// </summary>
	protected void OnCombineDragon()
	{
		UIPanel combinePanel = null;
		MainMenuManager.Menu desiredMenu = MainMenuManager.Menu.CombinePanel;
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref desiredMenu, ref combinePanel);
		PanelShipThumbnail.CombiningData combiningData = new PanelShipThumbnail.CombiningData();
		combiningData.ShipID = currentOption;
		if (combinePanel != null)
		{
			combinePanel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", combiningData, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	/// <summary>
	/// The message box calls OnSmeltWeaponConfirmed by name on confirm and has no deny handler; the
	/// sell-item update sends a count of 0 for the current option.
	/// </summary>
	protected void OnSmeltWeapon()
	{
		string msgBoxName = "MessageBoxSmeltItem";
		MonoBehaviour inst = this;
		string confirmMethodName = "OnSmeltWeaponConfirmed";
		string denyMethodName = string.Empty;
		string messageText = LocalizationManager.Translate("UIMainMenuAssets_ConfirmSmeltRequest");
		string buttonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref msgBoxName, ref inst, ref confirmMethodName, ref denyMethodName, ref messageText, ref buttonText);

		int sellCount = 0;
		Messenger<string, int, int>.BroadcastToAllListeners("UpdateSellItem", ref msgBoxName, ref currentOption, ref sellCount);
	}

	/// <summary>
	/// The effect starts 2.7 seconds after confirmation and the smelt request 3.4 seconds after,
	/// 0.7 seconds later than the effect.
	/// </summary>
	protected void OnSmeltWeaponConfirmed()
	{
		bool forging = true;
		Messenger<bool>.BroadcastToAllListeners("HephStartsSmelting", ref forging);

		float delayEffectTime = 2.7f;
		Invoke("Delayed_SmeltWeaponEffect", delayEffectTime);

		float waitEffectTime = 3.4f;
		Invoke("Delayed_SmeltWeaponConfirmed", waitEffectTime);
	}

	protected void Delayed_SmeltWeaponEffect()
	{
		if (null != m_SmeltEffect)
		{
			Messenger<string, BasicEffect>.BroadcastToAllListeners("PlayPlayerPreviewEffect", ref m_PanelPlayerPreviewName, ref m_SmeltEffect);
		}
	}
	
	/// <summary>
	/// The account ID stays -1 if no listener answers the request.
	/// </summary>
	protected void Delayed_SmeltWeaponConfirmed()
	{
		long accountID = -1;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref accountID);
		Messenger<long, int>.BroadcastToAllListeners("DrameLor:ForgeSmeltOption", ref accountID, ref currentOption);
	}
	
	/// <summary>
	/// Weapon options open weapon packs; every other type opens ship packs.
	/// </summary>
	protected void GoToPacks()
	{
		QuavaVoAPIModels.Option theOption;
		if (EndGamesAPIUtilities.GetOption(currentOption, out theOption, ENDGames.Localization.Locale.xx))
		{
			PanelPackThumbnail.PackType type = (theOption.Type == "weapon") ? PanelPackThumbnail.PackType.WEAPON : PanelPackThumbnail.PackType.SHIP;
			Messenger<PanelPackThumbnail.PackType>.BroadcastToAllListeners("PackThumbnailClicked", ref type);
		}
	}
	
	/// <summary>
	/// The forge is activated one second after this panel is dismissed, with the current option
	/// passed along.
	/// </summary>
	protected void OnGotoForge()
	{
		if(currentOption >= 0 && m_MyUIPanel != null)
		{
			m_MyUIPanel.Dismiss();
			Invoke("Delayed_OnGoToForge", 1.0f);
		}
	}
	
	private void Delayed_OnGoToForge()
	{
		bool needsForgeTransition = true;
		Messenger<bool, int>.BroadcastToAllListeners("ActivateForge", ref needsForgeTransition, ref currentOption);
	}

	/// <summary>
	/// Only the frame whose index equals the level is active; level 0 shows the first frame, and a
	/// level outside the array turns all frames off.
	/// </summary>
	public void SetMasteryLevel(int level)
	{
		if (masteryFrames == null || masteryFrames.Length == 0)
			return;

		for (int i = 0; i < masteryFrames.Length; ++i)
		{
			if (masteryFrames[i] != null)
			{
				masteryFrames[i].SetActive(i == level);
			}
		}
	}

	/// <summary>
	/// Entries with non-empty strings count as forging; forgeItemCount is the number of empty
	/// entries. That count is divided by the definition total: 3 of 12 gives 25%. Values between 0
	/// and 1 round up to 1 so any progress shows at least 1%.
	/// </summary>
	private void UpdatePercentForged(int weaponOptionID)
	{
		long accountID = -1;
		string forgeString = string.Empty;
		int forgeCount = 0;
		Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadout", ref accountID, ref weaponOptionID, ref forgeString);
		ForgeLoadout forgeLoadout = new ForgeLoadout(forgeString);
		ForgeDefinition forgeDef = null;

		foreach (string entry in forgeLoadout.Entries.Values)
		{
			if (!string.IsNullOrEmpty(entry))
			{
				++forgeCount;
			}
		}

		bool forging = forgeCount > 0;
		// The forging flag is broadcast before the definition lookup, so it goes out even when no
		// definition is returned.
		Messenger<bool>.BroadcastToAllListeners("HephStartsForging", ref forging);

		int forgeItemCount = forgeLoadout.Entries.Count - forgeCount;

		float forgePercentage = 0f;

		Messenger<ForgeDefinition>.BroadcastToAllListeners("GetForgeDefinition", ref forgeDef);
		if (forgeDef != null)
		{
			forgePercentage = ((forgeItemCount * 100f) / forgeDef.GetTotalDefinitionCount());
			
			if (( 0 < forgePercentage ) && ( 1 > forgePercentage))
				forgePercentage = 1;

			if( percentForged != null )
			{
				percentForged.Text = Mathf.FloorToInt(forgePercentage).ToString() + "%";
			}
			
			if( null != m_AutoForgeButton )
			{
				// The auto-forge button stays visible until the loadout counts as completely
				// forged.
				m_AutoForgeButton.gameObject.SetActive(!(forgeDef.IsCompletelyForged(forgeLoadout)));
			}

		}
	}
	
	/// <summary>
	/// An owned auto-forge item is used at once; otherwise the IAP purchase dialog opens, and a
	/// successful purchase response then calls DoAutoForge through OnPurchaseResponse.
	/// </summary>
	private void OnAutoForge()
	{
		if( m_AutoForgeOptionID > 0 )
		{
			int optionCount = EndGamesAPIUtilities.GetOptionCount(m_AutoForgeOptionID);
			if (optionCount > 0)
			{
				DoAutoForge();
			}
			else
			{
				PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
				Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_AutoForgeOptionID, ref currency);
			}
		}
	}
	
	private void DoAutoForge()
	{
		Messenger<int>.BroadcastToAllListeners("RequestAutoForge", ref currentOption);
	}
	
	/// <summary>
	/// The unlocked items are passed on, then the forge percentage is recomputed for the current
	/// option.
	/// </summary>
	private void OnShowForgeItemsUnlocked(ref Dictionary<string, int> items)
	{
		if (m_AutoForgeOptionID > 0)
		{
			Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref items);

			UpdatePercentForged( currentOption );
		}
	}
	
	private void OnCloseDetails()
	{
		Messenger<int>.BroadcastToAllListeners("ClosedShipDetailsPanel", ref currentOption);
	}
}
