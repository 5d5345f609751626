/*
 * Fills and shows the act intro panel for the index sent with "BringInActIntroPanel", or forwards
 * it straight to the act panel when the act option isn't Visible. Bring-in stores the index,
 * previews the act-complete and challenge-complete reward ships, and shows the header image and
 * description at that index. It then picks one of three button states: locked, purchased or for
 * sale. The stored index and reward IDs are read later by the buy, Continue, locked, ship-details
 * and purchase-response handlers. Reward displays come on as the panel comes in and go off once
 * its dismissal ends.
 */
using UnityEngine;
using System;
using static QuavaVoAPIModels;
using QuavaVo.Localization;
using QuavaVo.SPLite;

public class PanelActIntro : PanelUtility
{
	/// <summary>
	/// When false, the locked state is never chosen, and an act that isn't purchased is always
	/// offered for sale.
	/// </summary>
	public bool 			m_ActsMustBePurchasedInOrder = true;
	public WebUIImage 		m_ActRewardThumbnail;
	public PackedSprite[] 	m_HeaderImages;
	public SpriteText[] 	m_ActDescriptions;
	public UIPanelManager 	m_MyPanelManager;
	public SpriteText 		m_ActNameLabel;
	public GameObject		m_BuyItNowLabel;
	public UIBtnChangePanel m_BuyWithIGCButton;
	public SpriteText		m_IGCCost;
	public UIBtnChangePanel m_BuyWithPCButton;
	public SpriteText		m_PCCost;
	public UIBtnChangePanel m_BuyWithIAPButton;
	public SpriteText		m_IAPcost;
	public UIBtnChangePanel m_ContinueButton;
	public UIBtnChangePanel m_LockedButton;
	public GameObject		m_CrystalsButtonGroup;
	public GameObject		m_NoCrystalsButtonGroup;
	public SpriteText		m_ActCompleteRewardLabel;
	public SpriteText		m_ChallengeCompleteRewardLabel;
	
	/* Rewards to hide on dismiss */
	public GameObject[]		m_RewardDisplays;

	/* Current state */
	private int m_ShowingActIndex = -1;
	
	/* Other state */
	private int m_ChallengeRewardOptionID;
	/// <summary>
	/// Reward IDs and tiers kept from the last bring-in: OnGetShipDetails reads the act reward ID
	/// and OnDetailsPanelDismissed reads the challenge reward ID.
	/// </summary>
	private int	m_ChallengeRewardTier;
	private int m_ActRewardOptionID;
	private int	m_ActRewardTier;

	public override void OnEnable()
	{
		base.OnEnable();

	  	// Each listener added here is removed in OnDisable with the same key and handler, so no
	  	// broadcast reaches a disabled panel.
	  	Messenger<int>.AddListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
		Messenger.AddListener(gameObject, "OnContinuePressed", OnContinuePressed);
		Messenger<int,EndGamesAPI.PurchaseResponse,string,TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
		Messenger.AddListener(gameObject, "ShipDetailsPanelDismissed", OnDetailsPanelDismissed);
	}
	
	public override void OnDisable()
	{
		base.OnDisable();

		Messenger<int>.RemoveListener(gameObject, "BringInActIntroPanel", OnBringInActIntroPanel);
		Messenger.RemoveListener(gameObject, "OnContinuePressed", OnContinuePressed);
		Messenger<int,EndGamesAPI.PurchaseResponse,string,TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
		Messenger.RemoveListener(gameObject, "ShipDetailsPanelDismissed", OnDetailsPanelDismissed);
	}
		
	/* 
	 * Populate and bring in details panel
	 */
	void OnBringInActIntroPanel(ref int actIndex)
	{
		// Starts true and is passed by ref; any "AreMapControlsEnabled" listener can clear it and
		// stop this bring-in.
		bool	areMapControlsEnabled = true;
		Messenger<bool>.BroadcastToAllListeners("AreMapControlsEnabled", ref areMapControlsEnabled);
		if(areMapControlsEnabled==false)
			return; // don't bring any panels if any other is being queued

		/* Get Option */
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(actIndex);
		if(actOption==null)
		{
			Debug.LogWarning("Trying to open details panel for" +
				" nonexistent Act (" + actIndex.ToString() + ")");
			return;
		}
		
		/* Skip intro panel and bring in details panel instead, if this act
		 * shouldn't use an intro screen. */
		if(!actOption.Visible)
		{
			// This forward happens before m_ShowingActIndex is set, so the stored index stays on
			// the previous act.
			Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref actIndex);
			return;
		}

		/* Update currently showing act */
		m_ShowingActIndex = actIndex;
		
		EnableRewardDisplays(true);
		
		// The two groups are exclusive, chosen by whether IgcCost is zero; the purchased branch
		// below hides both.
		if(m_CrystalsButtonGroup != null)
		    m_CrystalsButtonGroup.SetActive(!(actOption.IgcCost==0));

		if(m_NoCrystalsButtonGroup != null)
		    m_NoCrystalsButtonGroup.SetActive(actOption.IgcCost==0);

		if(actOption.HasExtra("actComplete") && null != m_ActRewardThumbnail)
		{
			string val = actOption.GetExtra("actComplete");
			m_ActRewardOptionID = int.Parse(val);
			// The act-complete reward is always previewed at tier 1 under "reward1", and its label
			// shows the option name with the Roman tier, e.g. "Name I".
			m_ActRewardTier = 1;
			Option rewardOption;
			if(EndGamesAPIUtilities.GetOption(m_ActRewardOptionID, out rewardOption))
			{
			    ShowRewardPreview("reward1", m_ActRewardOptionID, m_ActRewardTier);
				if(null != m_ActCompleteRewardLabel)
					m_ActCompleteRewardLabel.Text = 
						LocalizationManager.Translate("UIMainMenuAssets_CompleteActReward", null, 
						       rewardOption.Name + " " + Utilities.ToRoman(m_ActRewardTier));
			}

		}
		
		// The challenge reward is used only when its option has a "bundle" extra containing '*'.
		// The part after the '*' is either "34" (ship 34, tier 1) or "12#34" (ship 34, tier from
		// GetTierFromOptionID(12)). Otherwise m_ChallengeRewardOptionID and its tier keep their
		// values from an earlier bring-in.
		if(actOption.HasExtra("challengeComplete"))
		{
		    string val = actOption.GetExtra("challengeComplete");
			int rewardOptionID = int.Parse(val);
			Option rewardOption;
			if(EndGamesAPIUtilities.GetOption(rewardOptionID, out rewardOption))
			{
				// notice only handles 1 option reward, ship or weapon. no goods support
				if(rewardOption.HasExtra("bundle"))
				{
					string bundle = rewardOption.GetExtra("bundle");
					string[] parts = bundle.Split('*');
					if(parts.Length >= 2)
					{
				        // use id after #. may contain a preview ship in front of id
					    string[] shipInfo = parts[1].Split('#');
						// Both fields are set before the ship lookup, so they hold the parsed ship
						// even when no option exists for it, and OnDetailsPanelDismissed uses that
						// ID.
						m_ChallengeRewardOptionID = (shipInfo.Length<=1) ? int.Parse (shipInfo[0]) : int.Parse(shipInfo[1]);
						m_ChallengeRewardTier = (shipInfo.Length <= 1) ? 1 : EndGamesAPIUtilities.GetTierFromOptionID(int.Parse(shipInfo[0]));
						Option rewardShipOption = null;
						if(EndGamesAPIUtilities.GetOption(m_ChallengeRewardOptionID, out rewardShipOption))
						{
	                        //show ship preview
						    ShowRewardPreview("reward3", m_ChallengeRewardOptionID, m_ChallengeRewardTier);

							if(null != m_ChallengeCompleteRewardLabel)
								m_ChallengeCompleteRewardLabel.Text = 
									LocalizationManager.Translate("UIMainMenuAssets_CompleteChallengeActReward",
									       null, rewardShipOption.Name + " " + Utilities.ToRoman(m_ChallengeRewardTier));
						}
					}
				}
			}
		}
		
		if(null != m_ActNameLabel)
		{
			m_ActNameLabel.Text = actOption.LongName;
		}
		
		/* Hide all images first */
		HideAllHeaderImages();
		// Everything is hidden first so only the entry at actIndex shows; an index outside either
		// array, or a null entry, leaves them all hidden.
		HideAllActDescriptionss();

		/* Show the matched header and description */
		if(actIndex > -1 && actIndex < m_HeaderImages.Length && null != m_HeaderImages[actIndex])
			m_HeaderImages[actIndex].gameObject.HideAllRecursively(false);
		if(actIndex > -1 && actIndex < m_ActDescriptions.Length && null != m_ActDescriptions[actIndex])
			m_ActDescriptions[actIndex].gameObject.HideAllRecursively(false);
		
		/* Enable appropriate controls */
		bool actPurchased = EndGamesAPIUtilities.GetOptionUnlocked(actOption.OptionID) || actOption.AutoSet;
		// The act is locked when acts must be bought in order and the preceding act (index minus
		// one) isn't complete, unless this is act 1 on a non-mobile platform. For example, act 3
		// with act 2 incomplete is locked. This test runs before actPurchased, so a purchased or
		// AutoSet act still shows Locked while its predecessor is incomplete.
		if((m_ShowingActIndex != 1 || PlatformExtraInfo.IsMobile(true))
			&& !EndGamesAPIUtilities.IsActComplete(m_ShowingActIndex-1)
			&& m_ActsMustBePurchasedInOrder)
		{
			/* Lock the act */
			if(null != m_LockedButton)
				m_LockedButton.gameObject.SetActive(true);
			// This branch doesn't touch the IGC button or the buy-it-now label, so they keep what
			// an earlier bring-in left; the crystal groups keep the IgcCost choice made above.
			if(null != m_ContinueButton)
				m_ContinueButton.gameObject.SetActive(false);
			if(null != m_BuyWithPCButton)
				m_BuyWithPCButton.gameObject.SetActive(false);
			if(null != m_BuyWithIAPButton)
				m_BuyWithIAPButton.gameObject.SetActive(false);
		}
		else if(actPurchased)
		{
			/* It's purchased already, just allow entering */
			if(null != m_ContinueButton)
				m_ContinueButton.gameObject.SetActive(true);
			if(null != m_BuyWithPCButton)
				m_BuyWithPCButton.gameObject.SetActive(false);
			if(null != m_BuyWithIAPButton)
				m_BuyWithIAPButton.gameObject.SetActive(false);
			if(null != m_LockedButton)
				m_LockedButton.gameObject.SetActive(false);
			// Both crystal groups are hidden next, overriding the IgcCost choice made earlier.
			if(null != m_BuyWithIGCButton)
				m_BuyWithIGCButton.gameObject.SetActive(!(actOption.IgcCost==0));
			if(null != m_BuyItNowLabel)
				m_BuyItNowLabel.gameObject.SetActive(false);
			if(null != m_CrystalsButtonGroup)
				m_CrystalsButtonGroup.SetActive(false);
			if(null != m_NoCrystalsButtonGroup)
				m_NoCrystalsButtonGroup.SetActive(false);

		}
		else
		{
			/* All conditions met to allow purchase */
			if(null != m_ContinueButton)
				m_ContinueButton.gameObject.SetActive(false);
			if(null != m_BuyWithPCButton)
			{
				m_BuyWithPCButton.gameObject.SetActive(true);
				if(null != m_PCCost)
					m_PCCost.Text = actOption.PcCost.ToString();
			}
			if(null != m_BuyWithIAPButton)
			{
				// The IAP price goes through GetLocalizedPrice, while the PC and IGC costs are
				// shown as plain numbers.
				m_BuyWithIAPButton.gameObject.SetActive(true);
				if(null != m_IAPcost)
					m_IAPcost.Text = LocalizationManager.GetLocalizedPrice(actOption.IapCost);
			}
			if(null != m_LockedButton)
				m_LockedButton.gameObject.SetActive(false);
			if(null != m_BuyWithIGCButton)
			{
				m_BuyWithIGCButton.gameObject.SetActive(!(actOption.IgcCost==0));
				if(null != m_IGCCost)
					m_IGCCost.Text = actOption.IgcCost.ToString();
			}
			if(null != m_BuyItNowLabel)
				m_BuyItNowLabel.gameObject.SetActive(true);
		}

		
		/* Animate in */
		if(null != m_MyPanelManager)
			m_MyPanelManager.BringIn(m_MyUIPanel, UIPanelManager.MENU_DIRECTION.Auto);
		else
			this.BringIn();
	}
	
	
	/* Show a preview of an Act completion ship */
	private void ShowRewardPreview(string rewardName, int rewardOptionID, int rewardTier)
	{
		// Builds a local PlayerInfo with -1 selections, mastery 0 and the given tier. The
		// "GetShipIndexFromID" listener writes the ship index into SelectedShip through the ref
		// argument, and the result is broadcast under "ShowPlayerPreview" paired with rewardName.
		NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();

			/* Required fields */
			playerInfo.	IsLocalPlayer	= true;
	
			/* Defaults */
			playerInfo.	SelectedAvatar		= -1;
			playerInfo.	SelectedWeaponSkin	= -1;
			playerInfo.	SelectedAvatarSkin	= -1;
			playerInfo.	ShipMasteryLevel	= 0;
			playerInfo.	WeaponMasteryLevel	= 0;
			playerInfo.	SelectedShipSkin	= -1;
	
			/* Set ship and tier */
			playerInfo.	ShipTier = rewardTier;
			Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref rewardOptionID, ref playerInfo.SelectedShip);
	
			/* Send fake player to paperdoll */
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref rewardName, ref playerInfo);

	}
	
	private void HideAllHeaderImages()
	{
		for(int i = 0; i < m_HeaderImages.Length; i++)
			if(null != m_HeaderImages[i])
				m_HeaderImages[i].gameObject.HideAllRecursively(true);
	}
	
	private void HideAllActDescriptionss()
	{
		for(int i = 0; i < m_ActDescriptions.Length; i++)
			if(null != m_ActDescriptions[i])
				m_ActDescriptions[i].gameObject.HideAllRecursively(true);
	}
	
	private void OnBuyWithIAPPressed()
	{
		Option option = EndGamesAPIUtilities.GetActOption(m_ShowingActIndex);
		if(null != option)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
			Messenger<int,PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref option.OptionID, ref currency);
		}
	}
	
	private void OnBuyWithPCPressed()
	{
		Option option = EndGamesAPIUtilities.GetActOption(m_ShowingActIndex);
		if(null != option)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
			Messenger<int,PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref option.OptionID, ref currency);
		}
	}
	
	private void OnBuyWithIGCPressed()
	{
		Option option = EndGamesAPIUtilities.GetActOption(m_ShowingActIndex);
		if(null != option)
		{
			// Each buy handler broadcasts the act's option ID and its currency to
			// "PurchaseDialog"; nothing is sent when the stored index has no act option.
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
			Messenger<int,PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref option.OptionID, ref currency);
		}
	}
    
	/* Go to the next panel, in this case
	 * it is the stage selector being already
	 * opened underneath, dismiss and tell it to
	 * bring in. */
	private void OnContinuePressed()
	{
		m_MyUIPanel.Dismiss();
		// This panel is dismissed first, then the act panel is asked to open with the same index.
		// PanelActDetails also handles "OnContinuePressed", so one broadcast reaches both panels
		// when both are enabled.
		Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref m_ShowingActIndex);
	}

	/* Show MessageBox that this act is locked*/
	private void OnLockedButtonPressed()
	{
		MonoBehaviour sender = this;
		string title = string.Empty;
		string okText = string.Empty;
		string format = "MessageBox_YesNo";
		// The message gets the preceding act's index, e.g. 2 for act 3, which is the act the lock
		// test checks.
		string desc = LocalizationManager.Translate("Error_ToCompleteThisAct", null, (m_ShowingActIndex-1));
		string buttons = "|"+LocalizationManager.Translate("UImainmenuassets_OK", null);

		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners(
			"MessageBoxCustom", ref format, ref sender, ref title, ref okText, ref desc, ref buttons);
	}
	
	/* Trigger ship details panel open */
	private void OnGetShipDetails()
	{
		// Opens ship details for the act-complete reward in m_ActRewardOptionID, not the challenge
		// reward; the menu is created by broadcast before its ID is sent.
		MainMenuManager.Menu menu = MainMenuManager.Menu.ShipDetails;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.CreateMenu, ref menu);
		int shipID = m_ActRewardOptionID;
		Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref shipID);
	}

	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		/* Force back onto */
		EnableRewardDisplays(true);
		
		/* Disable map controls until closed completely */
		bool	mapControlsEnabled = false;
		// Each bring-in animation forces reward displays back on and broadcasts false to switch
		// map controls off.
		Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref mapControlsEnabled);
	}

	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
	}

	public override void OnDismissEnd(EZTransition EZTFinished)
	{
		base.OnDismissEnd(EZTFinished);
		
		// Reward displays are hidden only once the dismiss animation has ended.
		EnableRewardDisplays(false);
	}
	
	void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
	{
		/* Check if panel is still showing, and if this actually refers to it */
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(m_ShowingActIndex);
		// Only a response for the shown act's option ID refreshes the panel, rerunning the whole
		// bring-in, including the Visible check and the lock test.
		if(null != actOption && optionID == actOption.OptionID)
			OnBringInActIntroPanel(ref m_ShowingActIndex);
	}
	
	void OnDetailsPanelDismissed()
	{
		/* show the challenge reward ship again */
		NetworkLobby_Client.PlayerInfo playerInfo = new NetworkLobby_Client.PlayerInfo();
		// Resends the challenge reward ship as a lobby player update after ship details close.
		// Unlike ShowRewardPreview, it sets no ShipTier and uses "LobbyPlayerUpdated" rather than
		// "ShowPlayerPreview".
		playerInfo.IsLocalPlayer	= true;

		playerInfo.	SelectedAvatar		= -1;
		playerInfo.	SelectedWeaponSkin	= -1;
		playerInfo.	SelectedAvatarSkin	= -1;
		playerInfo.	ShipMasteryLevel	= 0;
		playerInfo.	WeaponMasteryLevel	= 0;
		playerInfo.	SelectedShipSkin	= -1;
		Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref m_ChallengeRewardOptionID, ref playerInfo.SelectedShip);
		Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
	}
	
	void EnableRewardDisplays(bool enabled)
	{
		for(int i = 0; i < m_RewardDisplays.Length; ++i)
		{
			// Null entries are skipped, and only objects whose active state differs from the
			// request are toggled.
			if(null != m_RewardDisplays[i] && m_RewardDisplays[i].activeSelf != enabled)
			    m_RewardDisplays[i].SetActive(enabled);
		}
	}
}
