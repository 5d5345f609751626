using System;
using ENDGames.Localization;
using UnityEngine;


/// <summary>
/// Store entry for the inherited m_OptionID. It redraws prices, buttons, indicators, texts and
/// images from the option and the user's ownership, and routes buy and use presses through
/// messenger events.
/// </summary>
public class DraroVikStoreItem : EndGamesAPIUsuableItem
{
	#region Exposed to editor
	// the iap ID prefix for this game
	public string m_IapIdPrefix;
	
	// Whether this option should show as unlocked when it has not been unlocked yet (prev day, quest, etc)
	public bool m_AlwaysAvailable;
	
	//*** Component Controls***//
	// the iap cost component
	public SpriteText m_IapCostSpriteText;
	
	// the igc cost component
	public SpriteText m_IgcCostSpriteText;
	
	// the pc cost component
	public SpriteText m_PcCostSpriteText;
	
	// the description component
	public SpriteText m_DescriptionSpriteText;
	
	// the title component
	public SpriteText m_TitleSpriteText;
	
	// the image component
	public WebUIImage m_WebImage;
	
	// the thumbnail component
	public WebUIImage m_WebThumbnail;
	
	// if the user owns this item, they will see any of these indicators
	public GameObject[] m_OwnedIndicators;
	
	// if the user doesnt own this item, they will see any of these indicators
	public GameObject[] m_NotOwnedIndicators;
	
	// the count component
	public SpriteText m_CountSpriteText;
	
	// the iap icon
	public GameObject m_IapCostIcon;
	
	// the igc icon
	public GameObject m_IgcCostIcon;
	
	// the pc icon
	public GameObject m_PcCostIcon;
	
	// the buy button
	public UIButton m_BuyButton;
	
	// the use button
	public UIButton m_UseButton;
	
	// Whether this should always based its info off the parents
	public bool m_ParentUpdates;
	
	// Whether this should always be disabled till they are evel x
	public int m_HideTillLevel;
	
	// what to do with the buy button when it can't be bought due to missing requirements
	public EndGamesAPIUtilities.InvalidButtonBehavior m_BuyButtonCantBuyBehavior;
	
	// what to do with the buy button when its owned and not repeatable
	public EndGamesAPIUtilities.InvalidButtonBehavior m_BuyButtonCantBuyAnotherBehavior;
	
	// what to do with the use button when its unowned
	public EndGamesAPIUtilities.InvalidButtonBehavior m_UseButtonCantUseBehavior;
	
	// the gameobject that masks off the buybutton when this button is not buyble, usually a locked gameobject
	public GameObject m_CantBuyMask;
	
	// the bigstandin that panel displayed when purchasing an iap
	public UIPanel m_PurchasingIapPanel;
	
	// the success effect played when we buy an iap
	public BasicEffect m_BuySuccessEffect;
	
	// the failure effect played when we dont buy an iap
	public BasicEffect m_BuyFailureEffect;
	
	public bool m_PostFBAction;
	
	// if we should redirect the buy to another option ID
	public int m_OptionIdRedirectOnBuy = -1;
	
	// the amount to buy when buying this option
	public int m_PurchaseCount = 1;
	
	// the way to format the iap cost
	public string m_IapCostText = "{0:C2}";
	
	// the way to format the igc cost
	public string m_IgcCostText = "{0:N0}";
	
	// the way to format the pc cost
	public string m_PcCostText = "{0:N0}";
	
	// alpha to use to set enabled controls
	public int m_EnabledControlAlpha = 255;
	
	// alpha to use to set disabled controls
	public int m_DisabledControlAlpha = 255;
	
	// the messagebox to use to confirm iap purchases
	public string m_ConfirmIapBuyMessageBoxName = "MessageBox_ConfirmIapBuy";
	
	// the message to display when asking the user to confirm an iap purchase
	public string m_ConfirmIapBuyMessage = "Buy for {0:C2}?";
	
	// the messagebox to use to confirm igc purchases
	public string m_ConfirmIgcBuyMessageBoxName = "MessageBox_ConfirmIgcBuy";
	
	// the message to display when asking the user to confirm an igc purchase
	public string m_ConfirmIgcBuyMessage = "Buy for {0:N0}?";

	// the messagebox to use to confirm pc purchases
	public string m_ConfirmPcBuyMessageBoxName = "MessageBox_ConfirmPcBuy";
	
	// the message to display when asking the user to confirm a pc purchase
	public string m_ConfirmPcBuyMessage = "Buy for {0:N0}?";
	
	// the messagebox to use when the user doesnt have enough for an iap
	public string m_InsufficientIapFundsMessageBoxName = "MessageBox_InsufficientIapFunds";
	
	// the message to display when the user doesnt have enough for an iap
	public string m_InsufficientIapFundsMessage = "Insufficient funds!";
	
	// the messagebox to use when the user doesnt have enough for an igc
	public string m_InsufficientIgcFundsMessageBoxName = "MessageBox_InsufficientIgcFunds";
	
	// the message to display when the user doesnt have enough for an igc
	public string m_InsufficientIgcFundsMessage = "Insufficient funds!";
	
	// the messagebox to use when the user doesnt have enough for a pc
	public string m_InsufficientPcFundsMessageBoxName = "MessageBox_InsufficientPcFunds";
	
	// the message to display when the user doesnt have enough for a pc
	public string m_InsufficientPcFundsMessage = "Insufficient funds!";
	
	// message boxes on failures or cancells
	public string m_IapFailureMessageBoxName = "MessageBox_IapBuyFailed";
	
	/// <summary>
	/// The count to substitute instead of the actual count
	/// </summary>
	public int m_CountOverride = -1;
	#endregion
	#region Private Members
	// whether we started already or not
	private bool m_Started = false;
	
	// whether an update arrived while we were inactive
	private bool m_UpdateNeeded = false;
	#endregion
	#region Unity Messages
	public override void Awake()
	{
		base.Awake();
		
		// buy button init
		if (null != m_BuyButton)
		{
			// The button invokes its callback by method name on this script, so renaming
			// OnBuyButton or OnUseButton breaks the wiring without a compile error.
			m_BuyButton.scriptWithMethodToInvoke = this;
			m_BuyButton.methodToInvoke = "OnBuyButton";
		}
		
		// use button init
		if (null != m_UseButton)
		{
			m_UseButton.scriptWithMethodToInvoke = this;
			m_UseButton.methodToInvoke = "OnUseButton";
		}
		
		// Alphas are clamped once in Awake, so 300 becomes 255 and -5 becomes 0. Changes made
		// after Awake are not clamped.
		m_EnabledControlAlpha = Mathf.Clamp(m_EnabledControlAlpha, 0, 255);
		m_DisabledControlAlpha = Mathf.Clamp(m_DisabledControlAlpha, 0, 255);
		
		// This listener lives from Awake to OnDestroy, unlike the ones added in OnEnable. Targeted
		// updates for this option therefore still redraw the item while it is inactive.
		Messenger<int, int>.AddListener(gameObject, "UpdateOptionStoreItem", OnUpdateOptionStoreItem);
	}
	
	private void OnDestroy()
	{
		Messenger<int, int>.RemoveListener(gameObject, "UpdateOptionStoreItem", OnUpdateOptionStoreItem);
	}
	
	public override void Start()
	{
		base.Start();
		// Unity calls OnEnable before Start, so the first OnEnable sees m_Started false. It skips
		// the redraw unless an update was already queued.
		m_Started = true;
	}
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger.AddListener(gameObject, "UpdateOptionStoreItems", OnUpdateOptionStoreItems);
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
		
		// Redraw on enable if an update was deferred, or if this item draws itself and Start has
		// run. Parent-driven items wait for "UpdateOptionStoreItem" to supply the parent ID.
		if (m_UpdateNeeded || (!m_ParentUpdates && m_Started))
		{
			UpdateDisplay(0);
		}
		// The flag is cleared on every enable, so a deferred update is applied at most once.
		m_UpdateNeeded = false;
	}
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger.RemoveListener(gameObject, "UpdateOptionStoreItems", OnUpdateOptionStoreItems);
		Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
	}
	
	private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
	{
		foreach (QuavaVoAPIModels.UserOptionUpdate update in optionList.Updates)
		{
			if (update.UserOption.OptionID == m_OptionID)
			{
				// Redrawing is deferred while inactive; OnEnable performs it when the flag is set.
				if (!gameObject.activeInHierarchy)
				{
					m_UpdateNeeded = true;
				}
				else
				{
					UpdateDisplay(0);
				}
				// Only the first update for this option matters, since the redraw reads the
				// current state rather than the update itself.
				break;
			}
		}
	}
	#endregion
	#region Buy System
	/// <summary>
	/// The user wants to buy this option
	/// </summary>
	public virtual void OnBuyButton()
	{
		HandleBuyButton();
	}
	#endregion
	#region Use System
	/// <summary>
	/// User wants to use this option
	/// </summary>
	public virtual void OnUseButton()
	{
		HandleUseButton();
	}
	#endregion
	#region Control Updaters
	/// <summary>
	/// Updates the buy button
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemBuyButton(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		if (null == m_BuyButton) {return;}
		
		// whether they can buy
		bool canBuy = false;
		EndGamesAPIUtilities.InvalidButtonBehavior cantBuyBehavior = EndGamesAPIUtilities.InvalidButtonBehavior.Hide;
		if (null != Option)
		{
			// The purchasable/parent check comes before ownership. A locked or unpurchasable
			// option therefore uses m_BuyButtonCantBuyBehavior even if owned. A null option keeps
			// the Hide default.
			if (!(Option.IsPurchasableViaIap() || Option.IsPurchasableViaIgc() || Option.IsPurchasableViaPc()) || !Option.IsParentUnlocked())
			{
				canBuy = false;
				cantBuyBehavior = m_BuyButtonCantBuyBehavior;
			}
			else if (HasOption && !Option.IsRepeatable)
			{
				canBuy = false;
				cantBuyBehavior = m_BuyButtonCantBuyAnotherBehavior;
			}
			else
			{
				canBuy = true;
			}
		}
		else
		{
			canBuy = false;
		}
		
		// update the buy button
		if (canBuy)
		{
			// the user can buy this, show and enable the button
			EndGamesAPIUtilities.HideControl(m_BuyButton.gameObject, false);
			if (!m_BuyButton.controlIsEnabled) 
			{
				m_BuyButton.controlIsEnabled = true;
			}
			EndGamesAPIUtilities.SetControlAlpha(m_BuyButton.gameObject, m_EnabledControlAlpha);
		}
		else
		{
			// the user cant buy this, hide or disable the button
			switch (cantBuyBehavior)
			{
			case EndGamesAPIUtilities.InvalidButtonBehavior.Hide:
				EndGamesAPIUtilities.HideControl(m_BuyButton.gameObject, true);
				break;
				
			case EndGamesAPIUtilities.InvalidButtonBehavior.Disable:
				// Disable keeps the button visible but non-interactive; the disabled alpha is
				// applied below.
				EndGamesAPIUtilities.HideControl(m_BuyButton.gameObject, false);
				if (m_BuyButton.controlIsEnabled)
				{
					m_BuyButton.controlIsEnabled = false;
				}
				break;
			}
			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_BuyButton.gameObject, m_DisabledControlAlpha);
		}
	}
	/// <summary>
	/// Updates the use button
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemUseButton(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		if (null == m_UseButton) {return;}
		
		// whether they can use
		bool canUse = false;
		// Usability depends only on the ownership flag; Option is not read, so null is accepted.
		if (HasOption)
		{
			canUse = true;
		}
		
		// update the use button
		if (canUse)
		{
			// the user can use this, show and enable the button
			EndGamesAPIUtilities.HideControl(m_UseButton.gameObject, false);
			if (!m_UseButton.controlIsEnabled) 
			{
				m_UseButton.controlIsEnabled = true;
			}
			EndGamesAPIUtilities.SetControlAlpha(m_UseButton.gameObject, m_EnabledControlAlpha);
		}
		else
		{
			// the user cant use this, hide or disable the button
			if (m_UseButtonCantUseBehavior == EndGamesAPIUtilities.InvalidButtonBehavior.Hide)
			{
				EndGamesAPIUtilities.HideControl(m_UseButton.gameObject, true);
			}
			else if (m_UseButtonCantUseBehavior == EndGamesAPIUtilities.InvalidButtonBehavior.Disable)
			{
				if (m_UseButton.controlIsEnabled)
				{
					m_UseButton.controlIsEnabled = false;
				}
			}
			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_UseButton.gameObject, m_DisabledControlAlpha);
		}
	}
	
	/// <summary>
	/// Updates the icon that displays when this cant be bought
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateCantBuyMask(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		if (null != m_CantBuyMask)
		{
			bool displayMask = false;
			if (null != Option)
			{
				// Same condition as the first buy-button check. Ownership does not affect the
				// mask, and a null option hides it.
				if (!(Option.IsPurchasableViaIap() || Option.IsPurchasableViaIgc() || Option.IsPurchasableViaPc()) || !Option.IsParentUnlocked())
				{
					displayMask = true;
				}
			}
			EndGamesAPIUtilities.HideControl(m_CantBuyMask.gameObject, !displayMask);
		}
	}
	
	/// <summary>
	/// Updates the iap cost component
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemIapCost(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// skip if we dont have anything to place it in
		if (null == m_IapCostSpriteText && null == m_IapCostIcon) {return;}
		
		// the display string
		string toSet = string.Empty;
		
		// if we actually have something to update
		bool hasOption = true;
		if (null != Option)
		{
			// IapCost is formatted as a float. With "{0:C2}", 0.99 shows as "$0.99" under en-US;
			// the symbol follows the current culture.
			toSet = string.Format(m_IapCostText, (float)Option.IapCost);
			// The local hasOption here means "cost is active", not ownership. A locked parent, or
			// an owned non-repeatable option, keeps the price text but greys it to the disabled
			// alpha.
			if (!Option.IsParentUnlocked() || (HasOption && !Option.IsRepeatable))
			{
				// dont show, we've already got this option
				hasOption = false;
			}
		}
		else
		{
			hasOption = false;
		}

		if (null != m_IapCostSpriteText)
		{
			// set the text if we have different text
			if (m_IapCostSpriteText.Text != toSet)
			{
				m_IapCostSpriteText.Text = toSet;
			}
			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_IapCostSpriteText.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
		
		if (null != m_IapCostIcon)
		{			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_IapCostIcon.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
	}
	
	/// <summary>
	/// Updates the igc cost component
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemIgcCost(QuavaVoAPIModels.Option Option, bool HasOption)
	{	
		// skip if we dont have anything to place it in
		if (null == m_IgcCostSpriteText && null == m_IgcCostIcon) {return;}
		
		// the display string
		string toSet = string.Empty;
		
		// if we actually have something to update
		bool hasOption = true;
		if (null != Option)
		{
			// The cost is rounded to the nearest int before formatting; Mathf.RoundToInt sends
			// halves to the even integer. With "{0:N0}" under en-US, 1234.6 shows as "1,235" and
			// 2.5 shows as "2".
			toSet = string.Format(m_IgcCostText, Mathf.RoundToInt((float)Option.IgcCost));
			if (!Option.IsParentUnlocked() || (HasOption && !Option.IsRepeatable))
			{
				// dont show, we've already got this option
				hasOption = false;
			}
		}
		else
		{
			hasOption = false;
		}

		if (null != m_IgcCostSpriteText)
		{
			// set the text if we have different text
			if (m_IgcCostSpriteText.Text != toSet)
			{
				m_IgcCostSpriteText.Text = toSet;
			}
			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_IgcCostSpriteText.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
		
		if (null != m_IgcCostIcon)
		{			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_IgcCostIcon.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
	}

	/// <summary>
	/// Updates the pc cost component
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemPcCost(QuavaVoAPIModels.Option Option, bool HasOption)
	{	
		// skip if we dont have anything to place it in
		if (null == m_PcCostSpriteText && null == m_PcCostIcon) {return;}
		
		// the display string
		string toSet = string.Empty;
		
		// if we actually have something to update
		bool hasOption = true;
		if (null != Option)
		{
			// The sale price wins while IsOnSale; it must match GetCanBuyWithPc so the displayed
			// price is the one checked. Rounding works as for IGC.
			toSet = string.Format(m_PcCostText, Mathf.RoundToInt((float)((Option.IsOnSale) ? Option.PcSaleCost : Option.PcCost)));
			if (!Option.IsParentUnlocked() || (HasOption && !Option.IsRepeatable))
			{
				// dont show, we've already got this option
				hasOption = false;
			}
		}
		else
		{
			hasOption = false;
		}

		if (null != m_PcCostSpriteText)
		{
			// set the text if we have different text
			if (m_PcCostSpriteText.Text != toSet)
			{
				m_PcCostSpriteText.Text = toSet;
			}
			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_PcCostSpriteText.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
		
		if (null != m_PcCostIcon)
		{			
			// apply alpha
			EndGamesAPIUtilities.SetControlAlpha(m_PcCostIcon.gameObject, (!hasOption) ? m_DisabledControlAlpha : m_EnabledControlAlpha);
		}
	}
	
	/// <summary>
	/// Updates the owned indicators
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemOwnedIndicators(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// Null entries are skipped; each indicator shows only when the option is owned.
		foreach (GameObject indicatorToUpdate in m_OwnedIndicators)
		{
			if (null != indicatorToUpdate)
			{
				bool indicatorVisible = HasOption;
				EndGamesAPIUtilities.HideControl(indicatorToUpdate, !indicatorVisible);
			}
		}
	}
	
	/// <summary>
	/// Updates the not owned indicators
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemNotOwnedIndicators(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		foreach (GameObject indicatorToUpdate in m_NotOwnedIndicators)
		{
			if (null != indicatorToUpdate)
			{
				bool indicatorVisible = !HasOption;
				EndGamesAPIUtilities.HideControl(indicatorToUpdate, !indicatorVisible);
			}	
		}
	}
	
	/// <summary>
	/// updates the count text
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemCountText(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// skip if we dont have anything to place it in
		if (null == m_CountSpriteText) {return;}
		
		// the display visible flag
		bool visible = false;
		// An override above 0 replaces the owned count and shows even when the option is not
		// owned. Zero or below falls back to Option.UserValues.Count, which dereferences Option. A
		// resulting count of 0 hides the text; 3 user values show as "x3".
		if (HasOption || m_CountOverride > 0)
		{
			// if there is anything to show show it
			int count = (m_CountOverride <= 0) ? Option.UserValues.Count : m_CountOverride;
			if (count > 0)
			{			
				string toDisplay = "x" + count;
				
				// update if needed
				if (m_CountSpriteText.Text != toDisplay)
				{
					m_CountSpriteText.Text = toDisplay;
				}
				
				visible = true;
			}
		}
		
		// enable of disable the sprite text
		EndGamesAPIUtilities.HideControl(m_CountSpriteText.gameObject, !visible);
	}
	
	/// <summary>
	/// updates the title text
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='ParentOption'>
	/// The parent option
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemTitleText(QuavaVoAPIModels.Option Option, QuavaVoAPIModels.Option ParentOption, bool HasOption)
	{
		// skip if we dont have anything to place it in
		if (null == m_TitleSpriteText) {return;}
		
		// update its value
		string title = string.Empty;
		// Tier options take their title from the parent's tiered name. Without a parent option
		// they get no title, because the else-if excludes that type. A null Name also yields an
		// empty title.
		if (null != Option)
		{
			// now update with a valid title
			if (Option.Type == "dragontier" && null != ParentOption)
			{
				int tier = EndGamesAPIUtilities.GetTierFromOption(Option);
				title = EndGamesAPIUtilities.GetTieredName(ParentOption.OptionID, tier, Locale.xx);
			}
			else if (Option.Type != "dragontier" && null != Option.Name)
			{
				title = Option.Name;
			}
		}
		
		// With no option, the title becomes "Unavailable", or is cleared when m_AlwaysAvailable is
		// set.
		if (null != Option && m_TitleSpriteText.Text != title)
		{
			m_TitleSpriteText.Text = title;
		}
		else if (null == Option)
		{	
			// clear out the text only if we had nothing so if parent text is clear this will update with the name
			if (!m_AlwaysAvailable)
			{
				m_TitleSpriteText.Text = "Unavailable";
			}
			else
			{
				m_TitleSpriteText.Text = string.Empty;
			}
		}
	}
	
	/// <summary>
	/// updates the description text
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemDescriptionText(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// skip if we dont have anything to place it in
		if (null == m_DescriptionSpriteText) {return;}
		
		// update its value
		string description = (null != Option && null != Option.Description) ? Option.Description : string.Empty;
		if (m_DescriptionSpriteText.Text != description)
		{
			m_DescriptionSpriteText.Text = description;
		}
	}
	
	/// <summary>
	/// updates the image
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemImage(QuavaVoAPIModels.Option Option, QuavaVoAPIModels.Option ParentOption, bool HasOption)
	{
		// skip nulls
		if (null == m_WebImage) {return;}
		
		// update its value
		if (null != Option && Option.Type == "dragontier")
		{
			// For tier options, the explicit parent's image is preferred over Option.Parent. If
			// neither parent has a URL, the previous image stays. Only a null option clears it.
			if (null != ParentOption && !string.IsNullOrEmpty(ParentOption.ImageUrl))
			{
				m_WebImage.LoadImage(ParentOption.ImageUrl);	
			}
			else if (null != Option.Parent && !string.IsNullOrEmpty(Option.Parent.ImageUrl))
			{
				m_WebImage.LoadImage(Option.Parent.ImageUrl);
			}
		}
		else if (null != Option && Option.Type != "dragontier" && !string.IsNullOrEmpty(Option.ImageUrl))
		{
			m_WebImage.LoadImage(Option.ImageUrl);
		}
		// clear the image when there is no option
		else if (null == Option)
		{	
			m_WebImage.EndColor = Color.clear;
		}
	}
	
	/// <summary>
	/// updates the thumbnail
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemThumbnail(QuavaVoAPIModels.Option Option, QuavaVoAPIModels.Option ParentOption, bool HasOption)
	{
		// skip nulls
		if (null == m_WebThumbnail) {return;}
		
		// update its value
		bool hasValidThumbnailPath = false;
		if (null != Option)
		{
			// ThumbnailUrl falls back to ImageUrl. The parent's thumbnail then overrides the
			// option's own: the explicit parent for tier options, Option.Parent for others. A tier
			// option without an explicit parent keeps its own URL.
			string thumbSearch = (!string.IsNullOrEmpty(Option.ThumbnailUrl)) ? Option.ThumbnailUrl : Option.ImageUrl;
			if (Option.Type == "dragontier" && ParentOption != null)
			{
				thumbSearch = (!string.IsNullOrEmpty(ParentOption.ThumbnailUrl)) ? ParentOption.ThumbnailUrl : ParentOption.ImageUrl;
			}
			else if (Option.Type != "dragontier" && Option.Parent != null)
			{
				thumbSearch = (!string.IsNullOrEmpty(Option.Parent.ThumbnailUrl)) ? Option.Parent.ThumbnailUrl : Option.Parent.ImageUrl;
			}
			
			if (!string.IsNullOrEmpty(thumbSearch))
			{
				m_WebThumbnail.LoadImage(thumbSearch);
				hasValidThumbnailPath = true;
			}
		}
		
		// clear the thumbnail if we dont have a valid path
		if (!hasValidThumbnailPath) 
		{
			// Unlike the main image, the thumbnail is cleared whenever no usable path was found,
			// including after a parent override with no URLs.
			m_WebThumbnail.EndColor = Color.clear;
		}
	}
	
	/// <summary>
	/// updates any other controls
	/// </summary>
	/// <param name='Option'>
	/// The option this store item references
	/// </param>
	/// <param name='HasOption'>
	/// Whether the player owns this option
	/// </param>
	protected virtual void UpdateItemOtherControls(QuavaVoAPIModels.Option Option, bool HasOption)
	{
	}
    #endregion
	#region Display Handling
	/// <summary>
	/// Updates the display.
	/// </summary>
	protected virtual void UpdateDisplay(int parentOptionID)
	{
		// get the option we are currently using
		QuavaVoAPIModels.Option myOption = null;
		// hasOption means the user owns the option; myOption can be non-null while hasOption is
		// false.
		bool hasOption = EndGamesAPIUtilities.GetHasOption(m_OptionID, out myOption);
		
		// get the option our parent is using
		QuavaVoAPIModels.Option parentOption = null;
		EndGamesAPIUtilities.GetHasOption(parentOptionID, out parentOption);
		
		// hide display if the user is not high enough
		if (m_HideTillLevel != 0)
		{
			QuavaVoAPIModels.UserRecord user = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
			if (user != null && user.Lvl < m_HideTillLevel)
			{
				myOption = null;
				hasOption = false;
			}		
		}
		
		// update the controls
		if (null != myOption)
		{
			UpdateItemBuyButton(myOption, hasOption);
			UpdateItemUseButton(myOption, hasOption);
			UpdateCantBuyMask(myOption, hasOption);
			UpdateItemIapCost(myOption, hasOption);
			UpdateItemIgcCost(myOption, hasOption);
			UpdateItemPcCost(myOption, hasOption);
			UpdateItemOwnedIndicators(myOption, hasOption);
			UpdateItemNotOwnedIndicators(myOption, hasOption);
			UpdateItemCountText(myOption, hasOption);
			UpdateItemTitleText(myOption, parentOption, hasOption);
			UpdateItemDescriptionText(myOption, hasOption);
			UpdateItemImage(myOption, parentOption, hasOption);
			UpdateItemThumbnail(myOption, parentOption, hasOption);
		}
		else
		{
			// No-option path, used both for a missing option and for the level gate. The use and
			// buy buttons receive m_AlwaysAvailable as their ownership flag. With a null option
			// the buy button always ends up hidden, because its fallback behavior is Hide. The use
			// button is shown enabled when always available. The count text keeps whatever it
			// showed before.
			UpdateItemIapCost(null, hasOption);
			UpdateItemIgcCost(null, hasOption);
			UpdateItemPcCost(null, hasOption);
			UpdateItemDescriptionText(null, hasOption);
			UpdateItemTitleText(null, parentOption, hasOption);
			UpdateItemImage(null, parentOption, hasOption);
			UpdateItemThumbnail(null, parentOption, hasOption);
			UpdateItemUseButton(null, m_AlwaysAvailable);
			UpdateItemBuyButton(null, m_AlwaysAvailable);
			UpdateCantBuyMask(null, hasOption);
			UpdateItemOwnedIndicators(null, false);
			UpdateItemNotOwnedIndicators(null, true);
		}
	}
	#endregion
	#region Buy Handling
	/// <summary>
	/// Gets whether the user can buy with iap
	/// </summary>
	/// <returns>
	/// whether or not its okay
	/// </returns>
	protected virtual bool GetCanBuyWithIap(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// whether the option is even available for purchase via iap
		if (Option.IsPurchasableViaIap())
		{
			// IAP needs no balance check here; only availability matters.
			return true;
		}
		return false;
	}
	/// <summary>
	/// Gets whether the user can buy with igc
	/// </summary>
	/// <returns>
	/// whether the user can buy it
	/// </returns>
	protected virtual bool GetCanBuyWithIgc(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// whether the option is even available for purchase via igc
		if (Option.IsPurchasableViaIgc())
		{
			// get the user record
			QuavaVoAPIModels.UserRecord record = null;	
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);
			if (null != record)
			{
				// A user record must be returned, and a balance equal to the cost is enough.
				if (record.IgcBalance >= Option.IgcCost)
				{
					// user can actually buy this
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Gets whether the user can buy with pc
	/// </summary>
	/// <returns>
	/// whether the user can buy it
	/// </returns>
	protected virtual bool GetCanBuyWithPc(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// whether the option is even available for purchase via pc
		if (Option.IsPurchasableViaPc())
		{
			// get the user record
			QuavaVoAPIModels.UserRecord record = null;	
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);
			if (null != record)
			{
				// The sale price replaces the regular price while IsOnSale. This is the same
				// choice UpdateItemPcCost displays, so the shown price is the one compared to the
				// balance.
				var cost = (!Option.IsOnSale ? Option.PcCost : Option.PcSaleCost);
				if (record.PcBalance >= cost)
				{
					// user can actually buy this
					return true;
				}
			}
		}
		return false;
	}

	/// <summary>
	/// Displays the iap buy confirmation message box.
	/// </summary>
	protected virtual void DisplayIapBuyConfirmationMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.IAP;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref cur);
	}

	/// <summary>
	/// Displays the igc buy confirmation message box.
	/// </summary>
	protected virtual void DisplayIgcBuyConfirmationMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.IGC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref cur);
	}

	protected virtual void DisplayPcBuyConfirmationMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		PurchaseDialogListener.Currency cur = PurchaseDialogListener.Currency.PC;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref Option.OptionID, ref cur);
	}

	/// <summary>
	/// Displays the insufficient iap funds message box.
	/// </summary>
	protected virtual void DisplayInsufficientIapMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// display the effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null);
		
		// show the message box
		MonoBehaviour target = this;
		string boxName = m_InsufficientIapFundsMessageBoxName;
		string callback = "OnInsufficientIapFundsConfirmed";
		string title = string.Empty;
		string message = m_InsufficientIapFundsMessage;
		string button = "OK";
		// The callback is sent as a method name with this as the target. Renaming
		// OnInsufficientIapFundsConfirmed breaks the box's response.
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
			ref boxName,
			ref target,
			ref callback,
			ref title,
			ref message,
			ref button);
	}

	/// <summary>
	/// Displays the insufficient igc funds message box.
	/// </summary>
	protected virtual void DisplayInsufficientIgcMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// display the effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null);
		
		// show the message box
		MonoBehaviour target = this;
		string boxName = m_InsufficientIgcFundsMessageBoxName;
		string callback = "OnInsufficientIgcFundsConfirmed";
		string title = string.Empty;
		string message = m_InsufficientIgcFundsMessage;
		string button = "OK";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
			ref boxName,
			ref target,
			ref callback,
			ref title,
			ref message,
			ref button);
	}

	/// <summary>
	/// Displays the insufficient pc funds message box.
	/// </summary>
	protected virtual void DisplayInsufficientPcMessageBox(QuavaVoAPIModels.Option Option, bool HasOption)
	{
		// display the effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null);
		
		// show the message box
		MonoBehaviour target = this;
		string boxName = m_InsufficientPcFundsMessageBoxName;
		string callback = "OnInsufficientPcFundsConfirmed";
		string title = string.Empty;
		string message = m_InsufficientPcFundsMessage;
		string button = "OK";
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
			ref boxName,
			ref target,
			ref callback,
			ref title,
			ref message,
			ref button);
	}
	/// <summary>
	/// Buy flow. Nothing happens when the option is missing, or when it is owned and not
	/// repeatable. IAP is checked before IGC and IGC before PC, so an option purchasable several
	/// ways only ever follows the first matching branch. An IAP purchase has no direct path here:
	/// with an empty confirmation box name, pressing buy does nothing. A null box name is not equal
	/// to string.Empty, so it counts as set.
	/// </summary>
	protected virtual void HandleBuyButton()
	{
		// get the option we are currently using
		QuavaVoAPIModels.Option myOption = null;
		bool hasOption = EndGamesAPIUtilities.GetHasOption(m_OptionID, out myOption);
		
		// cant buy this
		if (null == myOption || (hasOption && !myOption.IsRepeatable))
		{
			return;
		}
		
		// whether the user can actually buy this thing
		bool canBuyIap = GetCanBuyWithIap(myOption, hasOption);
		// All three affordability checks run before branching. The IGC and PC checks each query
		// the user record, even though at most one branch uses the result.
		bool canBuyIgc = GetCanBuyWithIgc(myOption, hasOption);
		bool canBuyPc = GetCanBuyWithPc(myOption, hasOption);
		
		// whether we have an iap to buy
		if (myOption.IsPurchasableViaIap())
		{			
			if (canBuyIap)
			{
				// display the iap confirmation dialog if we have one
				if (string.Empty != m_ConfirmIapBuyMessageBoxName)
				{
					DisplayIapBuyConfirmationMessageBox(myOption, hasOption);
				}
			}
			// the user doesnt have enough for the iap
			else
			{
				// handle in the prompt behavior
				if (string.Empty != m_InsufficientIapFundsMessageBoxName)
				{
					DisplayInsufficientIapMessageBox(myOption, hasOption);
				}
				// just trigger the same behavior the confirm does
				else
				{
					OnInsufficientIapFundsConfirmed();
				}
			}
		}
		// we have an in game cash or pc cash buy
		else if (myOption.IsPurchasableViaIgc())
		{
			// we have enough for the igc
			if (canBuyIgc)
			{
				// display a confirmation
				if (string.Empty != m_ConfirmIgcBuyMessageBoxName)
				{
					DisplayIgcBuyConfirmationMessageBox(myOption, hasOption);
				}
				// just trigger the same behavior we do in confirmed
				else
				{
					OnIgcBuyConfirmed();
				}
			}
			else
			{
				// handle in the prompt behavior
				if (string.Empty != m_InsufficientIgcFundsMessageBoxName)
				{
					DisplayInsufficientIgcMessageBox(myOption, hasOption);
				}
				// just trigger the same behavior the confirm does
				else
				{
					OnInsufficientIgcFundsConfirmed();
				}
			}
		}
		else if (myOption.IsPurchasableViaPc())
		{
			if (canBuyPc)
			{
				// display a confirmation
				if (string.Empty != m_ConfirmIgcBuyMessageBoxName)
				{
					DisplayPcBuyConfirmationMessageBox(myOption, hasOption);
				}
				// just trigger the same behavior we do in confirmed
				else
				{
					OnPcBuyConfirmed();
				}
			}
			else
			{
				// handle in the prompt behavior
				if (string.Empty != m_InsufficientIgcFundsMessageBoxName)
				{
					DisplayInsufficientPcMessageBox(myOption, hasOption);
				}
				// just trigger the same behavior the confirm does
				else
				{
					OnInsufficientPcFundsConfirmed();
				}
			}
		}
	}
	/// <summary>
	/// Called when buy is successfull via iap/igc
	/// </summary>
	protected virtual void OnBought(QuavaVoAPIModels.Option Option)
	{
		// play the buy success effect
		BasicEffect.PlayEffect(gameObject, m_BuySuccessEffect, null);
		
		// update game on award
		EndGamesAPIUtilities.IncrementOptionCount((m_OptionIdRedirectOnBuy == -1) ? m_OptionID : m_OptionIdRedirectOnBuy , m_PurchaseCount);
		// Saved right after the increment so the stored count includes this purchase before other
		// items refresh.
		EndGamesAPIUtilities.SaveOptions();
		
		// we bought an option
		int optionID = m_OptionID;
		Messenger<int>.BroadcastToAllListeners("OptionStoreItemBought", ref optionID);
		
		// Every listening store item redraws, including this one, so ownership and counts reflect
		// the purchase.
		Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
	}
	/// <summary>
	/// THings to do when iap buy begins
	/// </summary>
	protected virtual void OnIapBuyAttemptBegin()
	{
		// show the purchasing panel while we buy
		if (null != m_PurchasingIapPanel)
		{
			m_PurchasingIapPanel.BringIn();			
		}
	}
	/// <summary>
	/// Things to do when iap buy done regardless of success or failure
	/// </summary>
	protected virtual void OnIapBuyAttemptDone()
	{
		// hide the purchasing panel
		if (null != m_PurchasingIapPanel)
		{
			m_PurchasingIapPanel.Dismiss();
		}
	}
	/// <summary>
	/// Displays the iap failure prompt
	/// </summary>
	protected virtual void DisplayIapFailureMessageBox()
	{
		// display the failure effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null);
		
		// show the failure message
		MonoBehaviour target = this;
		string boxName = m_IapFailureMessageBoxName;
		string title = string.Empty;
		string message = string.Empty;
		Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox",
			ref boxName,
			ref target,
			ref title,
			ref message);
	}
	/// <summary>
	/// Called when IAP buy has failed (not a user cancel, something actually failed)
	/// </summary>
	protected virtual void OnIapBuyFailed(string Error)
	{
		// play the failure effect
		BasicEffect.PlayEffect(gameObject, m_BuyFailureEffect, null);
		
		OnIapBuyAttemptDone();
		
		Debug.LogError("====== IAP FAILED: " + Error);
		
		if (string.Empty != m_IapFailureMessageBoxName)
		{
			// show the failure message box
			DisplayIapFailureMessageBox();
		}
	}
	/// <summary>
	/// Called when the purchase is canceled
	/// </summary>
	protected virtual void OnIapBuyCancelled(string Error)
	{	
		// A cancel only closes the purchasing panel; no effect or message is shown.
		OnIapBuyAttemptDone();
	}
	/// <summary>
	/// Called when IAP buy is complete
	/// </summary>
	protected virtual void OnIapBought(string ProductID)
	{
		// The panel is dismissed before the product check, so a purchase callback for any product
		// closes this item's purchasing panel, but only the matching product grants the option.
		OnIapBuyAttemptDone();
		
		// find the right option for the productid
		if (ProductID != GetProductID())
		{
			return;
		}
		
		// get the option
		QuavaVoAPIModels.Option option = null;
		// The option is fetched by ID regardless of ownership, since a repeatable option may
		// already be owned.
		EndGamesAPIUtilities.GetOption(m_OptionID, out option, Locale.xx);
		if (null != option)
		{
			OnBought(option);
		}
	}
	/// <summary>
	/// Called when user buys an option with igc
	/// </summary>
	protected virtual void OnIgcBought(QuavaVoAPIModels.Option Option)
	{
		OnBought(Option);
	}
	/// <summary>
	/// Invoked when the user wants to buy this option with igc
	/// </summary>
	protected virtual void OnIgcBuyConfirmed()
	{
		// get the product info
		QuavaVoAPIModels.Option option = null;
		EndGamesAPIUtilities.GetOption(m_OptionID, out option, Locale.xx);
		if (null != option)
		{
			OnIgcBought(option);
		}
	}
	/// <summary>
	/// Called when user wants to cancel an igc purchase
	/// </summary>
	protected virtual void OnIgcBuyCanceled()
	{
	}
	/// <summary>
	/// Called when user buys an option with pc
	/// </summary>
	protected virtual void OnPcBought(QuavaVoAPIModels.Option Option)
	{
		OnBought(Option);
	}
	/// <summary>
	/// Invoked when the user wants to buy this option with pc
	/// </summary>
	protected virtual void OnPcBuyConfirmed()
	{
		// get the product info
		QuavaVoAPIModels.Option option = null;
		EndGamesAPIUtilities.GetOption(m_OptionID, out option, Locale.xx);
		if (null != option)
		{
			OnPcBought(option);
		}
	}
	/// <summary>
	/// Called when user wants to cancel a pc purchase
	/// </summary>
	protected virtual void OnPcBuyCanceled()
	{
	}
	/// <summary>
	/// Called when user doesnt have enough iap funds but confirms
	/// </summary>
	protected virtual void OnInsufficientIapFundsConfirmed()
	{
	}
	/// <summary>
	/// Called when user doesnt have enough igc funds but confirms
	/// </summary>
	protected virtual void OnInsufficientIgcFundsConfirmed()
	{
	}
	/// <summary>
	/// Called when user doesnt have enough pc funds but confirms
	/// </summary>
	protected virtual void OnInsufficientPcFundsConfirmed()
	{
	}
	#endregion
	#region Use Handling
	/// <summary>
	/// Called when this option is used successfully
	/// </summary>
	protected virtual void OnUsed(QuavaVoAPIModels.Option Option)
	{
		Messenger.BroadcastToAllListeners("UpdateOptionStoreItems");
	}
	protected virtual void HandleUseButton()
	{
		// get the option and check that it exists
		QuavaVoAPIModels.Option myOption = null;
		bool hasOption = EndGamesAPIUtilities.GetHasOption(m_OptionID, out myOption);
		// AttemptToUse runs only after the option exists and is owned, and OnUsed follows only
		// when it returns true.
		if (null != myOption && hasOption && AttemptToUse())
		{
			OnUsed(myOption);
		}
	}
	#endregion

    /// <summary>
    /// Updates all option store items
    /// </summary>
    private void OnUpdateOptionStoreItems()
    {
        // Broadcast refreshes pass parent ID 0, unlike the targeted "UpdateOptionStoreItem"
        // message.
        UpdateDisplay(0);
    }

    /// <summary>
    /// Updates a single store item
    /// </summary>
    /// <param name='OptionID'>
    /// Option identifier.
    /// </param>
    private void OnUpdateOptionStoreItem(ref int OptionID, ref int ParentOptionID)
    {
        // Only the item whose ID matches redraws, using the supplied parent ID.
        if (m_OptionID == OptionID)
        {
            UpdateDisplay(ParentOptionID);
        }
    }
    
	private void OnLoadOptionsComplete()
	{
		UpdateDisplay(0);
	}
	
	/// <summary>
	/// Gets the product ID for this item
	/// </summary>
	private string GetProductID()
	{
		// The product ID is the prefix followed by the option ID in decimal. For example, prefix
		// "gem_" with option 42 gives "gem_42". OnIapBought compares against this exact string.
		return m_IapIdPrefix + m_OptionID.ToString();
	}
}
