/*
 * Fills and shows the act details panel when a "BringInActDetailsPanel" broadcast arrives with an
 * act index, listing the reward for each star threshold named in the act option's extras.
 * GetRewards turns a reward option ID into the option to show, its tier and its total IGC,
 * unpacking a "bundle" extra into its ship. It is static and keeps no state. m_ShowingActIndex
 * links later events: Continue, the locked message, the buy handlers and purchase responses each
 * look the act up again from it. When the panel starts coming in, it broadcasts to switch map
 * controls off.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using static QuavaVoAPIModels;
using QuavaVo.Localization;
using QuavaVo.SPLite;

public class PanelActDetails : PanelUtility
{
	public WebUIImage 		m_ActRewardThumbnail;
	public UIPanelManager 	m_MyPanelManager;
	public SpriteText 		m_ActNameLabel;
	public SpriteText[]		m_IgcRewardsByDifficulty;
	public SpriteText[]		m_XpRewardsByDifficulty;
	public SpriteText		m_50StarReward;
	public SpriteText		m_100StarReward;
	public SpriteText		m_150StarReward;
	
	/* Current state */
	private int m_ShowingActIndex = -1;
	
	/* Other state */
	private int m_ChallengeRewardOptionID;

	public override void OnEnable()
	{
		base.OnEnable();

	  	// Each listener added here is removed in OnDisable with the same key and handler, so the
	  	// panel reacts to these broadcasts only while enabled.
	  	Messenger<int>.AddListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
		Messenger.AddListener(gameObject, "OnContinuePressed", OnContinuePressed);
		Messenger<int,EndGamesAPI.PurchaseResponse,string,TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}
	
	public override void OnDisable()
	{
		base.OnDisable();

		Messenger<int>.RemoveListener(gameObject, "BringInActDetailsPanel", OnBringInActDetailsPanel);
		Messenger.RemoveListener(gameObject, "OnContinuePressed", OnContinuePressed);
		Messenger<int,EndGamesAPI.PurchaseResponse,string,TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnPurchaseResponse);
	}
		
	/* 
	 * Populate and bring in details panel
	 */
	void OnBringInActDetailsPanel(ref int actIndex)
	{
		// Starts true and is passed by ref, so any listener answering "AreMapControlsEnabled" can
		// clear it; with no listener the panel still opens.
		bool	areMapControlsEnabled = true;
		Messenger<bool>.BroadcastToAllListeners("AreMapControlsEnabled", ref areMapControlsEnabled);
		if(areMapControlsEnabled==false)
			return; // don't bring any panels if any other is being queued
		
		/* Get Option */
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(actIndex);
		// The act is checked before the shown index changes, so an unknown index leaves
		// m_ShowingActIndex on the act shown before.
		if(actOption==null)
		{
			Debug.LogWarning("Trying to open details panel for" +
				" nonexistent Act (" + actIndex.ToString() + ")");
			return;
		}

		m_ShowingActIndex = actIndex;
		
		PopulateStarRewards(actOption);
		
		/* Animate in */
		if(null != m_MyPanelManager)
			m_MyPanelManager.BringIn(m_MyUIPanel, UIPanelManager.MENU_DIRECTION.Auto);
		else
			this.BringIn();
	}
	
	private void PopulateStarRewards(QuavaVoAPIModels.Option actOption)
	{
		// The three labels are filled the same way. The extra holds a reward option ID and
		// GetRewards resolves it. A ship reward shows its tiered name, and anything else shows the
		// IGC total grouped by "N0", e.g. 12500 as 12,500 under an English culture. A missing
		// extra, a missing label or a failed lookup leaves the label's old text.
		if(null != m_50StarReward && actOption.HasExtra("actComplete"))
		{
			string val = actOption.GetExtra("actComplete");
			// int.Parse throws on an extra that isn't an integer, which stops the rest of the
			// population.
			int rewardOptionID = int.Parse(val);
			QuavaVoAPIModels.Option option;
			int tier;
			double igc;
			if(GetRewards(rewardOptionID, out option, out tier, out igc))
			{
				if(null!=option && option.Type == "ship")
				    m_50StarReward.Text = EndGamesAPIUtilities.GetTieredName(option.OptionID, tier, Locale.xx);
				else
					m_50StarReward.Text = igc.ToString("N0");
			}
		}
		
		if(null != m_100StarReward && actOption.HasExtra("r100"))
		{
			string val = actOption.GetExtra("r100");
			int rewardOptionID = int.Parse(val);
			QuavaVoAPIModels.Option option;
			int tier;
			double igc;
			if(GetRewards(rewardOptionID, out option, out tier, out igc))
			{
				if(null!=option && option.Type == "ship")
				    m_100StarReward.Text = EndGamesAPIUtilities.GetTieredName(option.OptionID, tier, Locale.xx);
				else
					m_100StarReward.Text = igc.ToString("N0");
			}
		}
		
		if(null != m_150StarReward && actOption.HasExtra("r150"))
		{
			string val = actOption.GetExtra("r150");
			int rewardOptionID = int.Parse(val);
			QuavaVoAPIModels.Option option;
			int tier;
			double igc;
			if(GetRewards(rewardOptionID, out option, out tier, out igc))
			{
				if(null!=option && option.Type == "ship")
				{
				    m_150StarReward.Text = EndGamesAPIUtilities.GetTieredName(option.OptionID, tier, Locale.xx);

					// Only the 150-star ship is also previewed: a local PlayerInfo is built with
					// -1 selections, mastery 0 and the reward tier, and sent as a lobby player
					// update.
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
						playerInfo.	ShipTier = tier;
						int shipOptionID = option.OptionID;
						// SelectedShip is passed by ref so the "GetShipIndexFromID" listener can
						// write the ship index for this option ID into it; with no listener it
						// keeps its default.
						Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref shipOptionID, ref playerInfo.SelectedShip);
				
						/* Send fake player to paperdoll */
						Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerInfo);
				
	            }
			}
		}
	}
	
	/// <summary>
	/// Returns false only when rewardOptionID has no option, with option null, tier 1 and igc 0. A
	/// reward without a "bundle" extra comes back as the option itself with its own IgcReward. With
	/// a bundle, the text after the first '*' names the ship. For "x*12#34" that is option 34 at
	/// GetTierFromOptionID(12)'s tier; for "x*34" it is option 34 at tier 1. The ship's IgcReward
	/// is added to the reward's.
	/// </summary>
	public static bool GetRewards(int rewardOptionID, out Option option, out int tier, out double igc)
	{
		option = null; tier = 1; igc = 0;
		Option rewardOption;
		if(EndGamesAPIUtilities.GetOption(rewardOptionID, out rewardOption))
		{
			igc = rewardOption.IgcReward;
			if(rewardOption.HasExtra("bundle"))
			{
				// notice only handles 1 option reward, ship or weapon. no goods support
				string bundle = rewardOption.GetExtra("bundle");
				string[] parts = bundle.Split('*');
				// A bundle without '*' still returns true with option null, so callers fall back
				// to the IGC total.
				if(parts.Length >= 2)
				{
				    // use id after #. may contain a preview ship in front of id
					string[] shipInfo = parts[1].Split('#');
					int shipOptionID = (shipInfo.Length<=1) ? int.Parse (shipInfo[0]) : int.Parse(shipInfo[1]);
					// A found option that isn't a ship is still left in option, with tier 1 and
					// only the reward's IGC, so callers must check Type before treating it as a
					// ship.
					if(	EndGamesAPIUtilities.GetOption(shipOptionID, out option) &&
						option.Type == "ship")
					{
						igc += option.IgcReward;
						tier = (shipInfo.Length <= 1) ? 1 : EndGamesAPIUtilities.GetTierFromOptionID(int.Parse(shipInfo[0]));
					}
				}
			}
			else
				option = rewardOption;
				
			return true;
		}
		
		return false;
	}

	/* Check that all stages in the Act
	 * have progress records saved,
	 * meaning the player has once
	 * finished every stage in it */
	private bool IsActComplete(int actIndex)
	{
		/* Get Option */
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(actIndex);
		if(actOption==null)
			return false;

		/* Check for stage children */
		foreach(KeyValuePair<int,QuavaVoAPIModels.Option> child in actOption.Children)
		{
			if(child.Value.Type.Equals("stage"))
			{
				/* Get progress, if this stage was
				 * never completed, all sibling will be null */
				QuavaVoAPIModels.UserOption progress = child.Value.GetSiblingValues(child.Value.OptionID);
				if(progress==null)
					return false;
				
				/* Deserialize data for basic counting */
				StageProgress stageProgress = progress.DeserializeData<StageProgress>();
				if(stageProgress == null || stageProgress.TotalCount()==0)
					return false;
			}
		}

		return true;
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
    
	/* Go to the next panel, in this case
	 * it is the stage selector being already
	 * opened underneath, dismiss and tell it to
	 * bring in. */
	private void OnContinuePressed()
	{
		m_MyUIPanel.Dismiss();
		// The panel is dismissed first, then the act panel is asked to open for the same index.
		Messenger<int>.BroadcastToAllListeners("BringInActPanel", ref m_ShowingActIndex);
	}

	/* Show MessageBox that this act is locked*/
	private void OnLockedButtonPressed()
	{
		MonoBehaviour sender = this;
		string title = string.Empty;
		string okText = string.Empty;
		string format = "MessageBox_YesNo";
		// The message gets the preceding act's index, e.g. 2 while act 3 is shown.
		string desc = LocalizationManager.Translate("Error_ToCompleteThisAct", null, (m_ShowingActIndex-1));
		string buttons = "|"+LocalizationManager.Translate("UImainmenuassets_OK", null);

		Messenger<string,MonoBehaviour,string,string,string,string>.BroadcastToAllListeners(
			"MessageBoxCustom", ref format, ref sender, ref title, ref okText, ref desc, ref buttons);
	}

	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		/* Disable map controls until closed completely */
		bool	mapControlsEnabled = false;
		// Passed false by ref so listeners switch map controls off as the panel starts coming in.
		Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref mapControlsEnabled);
	}

	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
	}
	
	void OnPurchaseResponse(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref TransactionResult result)
	{
		/* Check if panel is still showing, and if this actually refers to it */
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(m_ShowingActIndex);
		// Only a response for the shown act's option ID refreshes the panel, by running the whole
		// bring-in path again with the same index.
		if(null != actOption && optionID == actOption.OptionID)
			OnBringInActDetailsPanel(ref m_ShowingActIndex);
	}
}
