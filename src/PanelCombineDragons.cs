/*
 * Runs the tier-combine screen for dragons and weapons. It reads how many of each tier the player
 * owns, fills four PanelCombineDragonsItem rows and the upgrade labels, and moves the menu camera
 * between the shop and the combine view. Almost all traffic goes through Messenger broadcasts
 * whose ref arguments carry answers back, so a value left at its default means no listener filled
 * it. OpenCombineDragonsPanel sets m_ShowingType and runs Populate, which sets m_ShowingOptionID;
 * only then do the camera and menu-state transitions read them. Each combine request first opens a
 * yes/no message box that is given the name of the matching ConfirmedCombineTierN method, and
 * combiner start and end messages hide and restore the previews.
 */
using System;
using QuavaVo.Localization;
using static QuavaVoAPIModels;
using Cymetec.MessageBoxServices;
using UnityEngine;
 
public class PanelCombineDragons : PanelUtility
{
	/// <summary>
	/// Option IDs of the tier 2 to 4 forms. They are the keys looked up in the owned option's
	/// Children and are sent with combine requests; each stays -1 until assigned.
	/// </summary>
	public int m_Tier2Option = -1;
	public int m_Tier3Option = -1;
	public int m_Tier4Option = -1;
	public PanelCombineDragonsItem m_CombineTier1;
	public PanelCombineDragonsItem m_CombineTier2;
	public PanelCombineDragonsItem m_CombineTier3;
	public PanelCombineDragonsItem m_CombineTier4;
	public SpriteText m_PanelTitleText;
	public SpriteText m_Tier2UpgradeText;
	public SpriteText m_Tier3UpgradeText;
	public SpriteText m_Tier4UpgradeText;
	public GameObject m_DragonsCombinePanel;
	public GameObject m_WeaponsCombinePanel;
	public UIButton m_CombineButton1;
	public UIButton m_CombineButton2;
	public UIButton m_CombineButton3;
	/// <summary>
	/// Chooses between the dragon and weapon menus and menu states when the view changes.
	/// </summary>
	private PanelShipThumbnail.Type m_ShowingType;
	/// <summary>
	/// Stays -1 until Populate runs, and CombineDragon sends nothing while it is -1.
	/// </summary>
	private int m_ShowingOptionID = -1;
	/// <summary>
	/// Constants.Infinity marks that the preview's rest position has not been captured yet.
	/// </summary>
	private Vector3 m_BaseItemOriginalPosition = Constants.Infinity;
 
	public override void OnEnable()
	{
		base.OnEnable();
		// These listeners live only while the panel is enabled; OnDisable removes the same three,
		// so no callback reaches a disabled panel.
		Messenger<UserOptionUpdateList>.AddListener(base.gameObject, "DrameLor:UserOptionsUpdated", OnOptionsUpdated);
		Messenger<int, int>.AddListener(base.gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.AddListener(base.gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
	}
 
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<UserOptionUpdateList>.RemoveListener(base.gameObject, "DrameLor:UserOptionsUpdated", OnOptionsUpdated);
		Messenger<int, int>.RemoveListener(base.gameObject, MsgKeys.StartDragonCombiner, OnStartDragonCombiner);
		Messenger.RemoveListener(base.gameObject, MsgKeys.EndDragonCombiner, OnEndDragonCombiner);
	}
 
	private void Populate(int shipOptionID)
	{
		// Owned count per tier, where index 0 is the base option; an entry stays 0 when there is
		// no user option or no matching child.
		int[] tierCounts = new int[4];
		for (int i = 0; i < tierCounts.Length; i++)
		{
			tierCounts[i] = 0;
		}
		QuavaVoAPIModels.UserOption userOption = null;
		m_ShowingOptionID = shipOptionID;
		// The listener fills userOption through the ref. If it stays null, the player owns none of
		// this option and all counts remain 0.
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref shipOptionID, ref userOption);
		if (userOption != null)
		{
			QuavaVoAPIModels.UserOption tierOption = null;
			tierCounts[0] = userOption.Count;
			// Children are keyed by tier option ID, so a missing key leaves that tier's count at
			// 0.
			if (userOption.Children != null && userOption.Children.TryGetValue(m_Tier2Option, out tierOption))
			{
				tierCounts[1] = tierOption.Count;
			}
			if (userOption.Children != null && userOption.Children.TryGetValue(m_Tier3Option, out tierOption))
			{
				tierCounts[2] = tierOption.Count;
			}
			if (userOption.Children != null && userOption.Children.TryGetValue(m_Tier4Option, out tierOption))
			{
				tierCounts[3] = tierOption.Count;
			}
		}
		// One PlayerInfo is reused for all four previews. Only ShipTier changes between
		// broadcasts, so every container shows the same ship with neutral skins and zero mastery.
		NetworkLobby_Client.PlayerInfo player = new NetworkLobby_Client.PlayerInfo();
		player.IsLocalPlayer = true;
		player.SelectedAvatar = -1;
		player.SelectedWeaponSkin = -1;
		player.SelectedAvatarSkin = -1;
		player.ShipMasteryLevel = 0;
		player.WeaponMasteryLevel = 0;
		// Turns the option ID into the ship index the preview needs, written through the ref.
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref m_ShowingOptionID, ref player.SelectedShip);
		if (m_CombineTier1 != null)
		{
			int count = tierCounts[0];
			player.ShipTier = 1;
			// The tier 1 row shows the base option with parent 0; the higher rows show their tier
			// option with the base as parent.
			m_CombineTier1.SetOption(shipOptionID, 0, player.ShipTier, count);
			string container = "tier1";
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref container, ref player);
		}
		if (m_CombineTier2 != null)
		{
			int count2 = tierCounts[1];
			player.ShipTier = 2;
			m_CombineTier2.SetOption(m_Tier2Option, shipOptionID, player.ShipTier, count2);
			string container2 = "tier2";
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref container2, ref player);
		}
		if (m_CombineTier3 != null)
		{
			int count3 = tierCounts[2];
			player.ShipTier = 3;
			m_CombineTier3.SetOption(m_Tier3Option, shipOptionID, player.ShipTier, count3);
			string container3 = "tier3";
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref container3, ref player);
		}
		if (m_CombineTier4 != null)
		{
			int count4 = tierCounts[3];
			player.ShipTier = 4;
			m_CombineTier4.SetOption(m_Tier4Option, shipOptionID, player.ShipTier, count4);
			string container4 = "tier4";
			Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref container4, ref player);
		}
		Ship ship = null;
		Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromID, ref m_ShowingOptionID, ref ship);
		if (null != ship)
		{
			Hardpoints hardpoints = ship.GetComponent<Hardpoints>();
			if (null != hardpoints)
			{
				// Loadout i feeds the label for tier i+2; a loadout that is missing gives empty
				// text.
				string tier2Text = (hardpoints.m_TierLoadouts.Length != 0) ? GetTierUpgradeText(hardpoints.m_TierLoadouts[0]) : string.Empty;
				string tier3Text = (hardpoints.m_TierLoadouts.Length <= 1) ? string.Empty : GetTierUpgradeText(hardpoints.m_TierLoadouts[1]);
				string tier4Text = (hardpoints.m_TierLoadouts.Length <= 2) ? string.Empty : GetTierUpgradeText(hardpoints.m_TierLoadouts[2]);
				// The labels build on each other. With texts A, B and C, the tier 2, 3 and 4
				// labels become "A", "A\nB" and "A\nB\nC", and each label is set only when its
				// text changes.
				string upgradeText = string.Empty;
				if (!string.IsNullOrEmpty(tier2Text))
				{
					upgradeText = tier2Text;
				}
				if (null != m_Tier2UpgradeText && m_Tier2UpgradeText.Text != upgradeText)
				{
					m_Tier2UpgradeText.Text = upgradeText;
				}
				if (!string.IsNullOrEmpty(upgradeText))
				{
					upgradeText += "\n";
				}
				if (!string.IsNullOrEmpty(tier3Text))
				{
					upgradeText += tier3Text;
				}
				if (null != m_Tier3UpgradeText && m_Tier3UpgradeText.Text != upgradeText)
				{
					m_Tier3UpgradeText.Text = upgradeText;
				}
				if (!string.IsNullOrEmpty(upgradeText))
				{
					upgradeText += "\n";
				}
				if (!string.IsNullOrEmpty(tier4Text))
				{
					upgradeText += tier4Text;
				}
				if (null != m_Tier4UpgradeText && m_Tier4UpgradeText.Text != upgradeText)
				{
					m_Tier4UpgradeText.Text = upgradeText;
				}
			}
		}
		// If the option lookup fails, the method returns here and the title keeps its previous
		// text, though the rows and labels above are already updated.
		QuavaVoAPIModels.Option option = null;
	    if (!EndGamesAPIUtilities.GetOption(shipOptionID, out option, ENDGames.Localization.Locale.xx))
	    {
	        return;
	    }
		if (m_PanelTitleText != null)
		{
			// option.Name fills the placeholder in the localized title.
			m_PanelTitleText.Text = LocalizationManager.Translate("UIMainMenuAssets_PanelCombineDragonTitle", null, option.Name);
		}
	}
 
	private void OpenCombineDragonsPanel(PanelShipThumbnail.CombiningData data)
	{
		// Previews are turned back on first, since an earlier close hides them after a delay.
		EnableCombinePreviews(true);
		// Must be set before TransitionFromStorePanel, which picks DragonCombine or WeaponCombine
		// from it.
		m_ShowingType = data.ShipType;
		if (m_DragonsCombinePanel != null)
		{
			m_DragonsCombinePanel.SetActive(m_ShowingType == PanelShipThumbnail.Type.SHIP);
		}
		if (m_WeaponsCombinePanel != null)
		{
			m_WeaponsCombinePanel.SetActive(m_ShowingType == PanelShipThumbnail.Type.WEAPON);
		}
		Populate(data.ShipID);
		TransitionFromStorePanel();
		if (m_MyUIPanel != null)
		{
			m_MyUIPanel.BringIn();
		}
	}
 
	/// <summary>
	/// The previews are not hidden here; TransitionToStorePanel hides them 3 seconds later.
	/// </summary>
	private void CloseCombineDragonsPanel()
	{
		if (m_MyUIPanel != null)
		{
			m_MyUIPanel.Dismiss();
		}
		TransitionToStorePanel();
	}
 
	private void OnOptionsUpdated(ref UserOptionUpdateList updateList)
	{
		// Repopulates with the last shown ID only while the panel is visible; a hidden panel is
		// refilled when it is next opened.
		if (m_IsVisible)
		{
			Populate(m_ShowingOptionID);
		}
	}
 
	/// <summary>
	/// Ignores the tier and option and hides every preview while the combiner runs.
	/// </summary>
	private void OnStartDragonCombiner(ref int combinerTier, ref int optionID)
	{
		EnableCombinePreviews(false);
	}
 
	private void OnEndDragonCombiner()
	{
		// Restores the previews only if the panel is still showing, so a combine that ends after
		// closing does not bring them back.
		if (m_IsVisible)
		{
			EnableCombinePreviews(true);
		}
	}
 
	/// <summary>
	/// Moves the camera to the "DragonEvolveCamPos" marker over 3 seconds if the marker exists; the
	/// menu broadcasts below run either way.
	/// </summary>
	private void TransitionFromStorePanel()
	{
		GameObject gameObject = ObjectFetcher.Fetch("DragonEvolveCamPos");
		if (null != gameObject)
		{
			Vector3 position = gameObject.transform.position;
			Quaternion rotation = gameObject.transform.rotation;
			float timeToTransition = 3f;
			Messenger<Vector3, Quaternion, float>.BroadcastToAllListeners("SetCameraPosition", ref position, ref rotation, ref timeToTransition);
		}
		// Cancels a HideCombinePreviews still pending from a recent close, which would otherwise
		// blank the previews just opened.
		CancelTransitionInvokes();
		ClearBaseItem();
		MenuState state = (m_ShowingType != PanelShipThumbnail.Type.WEAPON) ? MenuState.DragonCombine : MenuState.WeaponCombine;
		Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref state);
		// Displaying Menu.None clears the main menus while the combine view is up.
		MainMenuManager.Menu menu = MainMenuManager.Menu.None;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}
 
	private void TransitionToStorePanel()
	{
		GameObject gameObject = ObjectFetcher.Fetch("DragonShopCamPos");
		if (null != gameObject)
		{
			Vector3 position = gameObject.transform.position;
			Quaternion rotation = gameObject.transform.rotation;
			float timeToTransition = 3f;
			Messenger<Vector3, Quaternion, float>.BroadcastToAllListeners("SetCameraPosition", ref position, ref rotation, ref timeToTransition);
		}
		CancelTransitionInvokes();
		ShowBaseItem();
		// Restores the Dragons menu unless weapons were shown, and ends the same menu state that
		// TransitionFromStorePanel began.
		MainMenuManager.Menu menu = (m_ShowingType != PanelShipThumbnail.Type.WEAPON) ? MainMenuManager.Menu.Dragons : MainMenuManager.Menu.Weapons;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
		MenuState state = (m_ShowingType != PanelShipThumbnail.Type.WEAPON) ? MenuState.DragonCombine : MenuState.WeaponCombine;
		Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref state);
		// The delay equals the camera's 3-second move, so the previews stay up during the move
		// back; reopening sooner cancels it.
		Invoke("HideCombinePreviews", 3f);
	}
 
	/// <summary>
	/// CancelInvoke works by method name and only affects invokes scheduled on this component.
	/// </summary>
	private void CancelTransitionInvokes()
	{
		CancelInvoke("HideCombinePreviews");
		CancelInvoke("ShowBaseItem");
		CancelInvoke("HideBaseItem");
	}
 
	private void ClearBaseItem()
	{
		SetBaseItemVisible(false);
	}
 
	private void ShowBaseItem()
	{
		SetBaseItemVisible(true);
	}
 
	/// <summary>
	/// Hides the shop preview by moving it to Constants.Infinity instead of deactivating it. The
	/// first call captures its local position as the restore point, so that call must happen while
	/// the preview is at its normal spot; if the object is not found, nothing is moved or cached.
	/// </summary>
	private void SetBaseItemVisible(bool visible)
	{
		GameObject gameObject = ObjectFetcher.Fetch("DragonStorePreview");
		if (null != gameObject)
		{
			if (Constants.Infinity == m_BaseItemOriginalPosition)
			{
				m_BaseItemOriginalPosition = gameObject.transform.localPosition;
			}
			if (visible)
			{
				gameObject.transform.localPosition = m_BaseItemOriginalPosition;
			}
			else
			{
				gameObject.transform.localPosition = Constants.Infinity;
			}
		}
	}
 
	private void HideCombinePreviews()
	{
		EnableCombinePreviews(false);
	}
 
	private void CombineTier1()
	{
		// The message string names ConfirmedCombineTier1, and the button text joins the Yes and No
		// strings with '|'.
		string container = "MessageBox_YesNo";
		MonoBehaviour obj = this;
		string message = "ConfirmedCombineTier1";
		string positiveText = string.Empty;
		string localizedText = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNumTier1", null);
		string buttonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref container, ref obj, ref message, ref positiveText, ref localizedText, ref buttonText);
	}
 
	private void ConfirmedCombineTier1()
	{
		// Sends the combine request, then starts the cooldown timer on this tier's button with the
		// tier and option; a missing button or timer skips only the timer.
		CombineDragon(1);
		if (m_CombineButton1 != null)
		{
			DragonCombinerTimer component = m_CombineButton1.GetComponent<DragonCombinerTimer>();
			if (component != null)
			{
				component.StartTimer(1, m_ShowingOptionID);
			}
		}
	}
 
	private void CombineTier2()
	{
		string container = "MessageBox_YesNo";
		MonoBehaviour obj = this;
		string message = "ConfirmedCombineTier2";
		string positiveText = string.Empty;
	    string localizedText = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNumTier2", null);
        string buttonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref container, ref obj, ref message, ref positiveText, ref localizedText, ref buttonText);
	}
 
	private void ConfirmedCombineTier2()
	{
		CombineDragon(2);
		if (m_CombineButton2 != null)
		{
			DragonCombinerTimer component = m_CombineButton2.GetComponent<DragonCombinerTimer>();
			if (component != null)
			{
				component.StartTimer(2, m_ShowingOptionID);
			}
		}
	}
 
	private void CombineTier3()
	{
		string container = "MessageBox_YesNo";
		MonoBehaviour obj = this;
		string message = "ConfirmedCombineTier3";
		string positiveText = string.Empty;
	    string localizedText = LocalizationManager.Translate("UIMainMenuAssets_EvolveRequiredNumTier3", null);
        string buttonText = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes", null), LocalizationManager.Translate("UImainmenuassets_No", null));
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref container, ref obj, ref message, ref positiveText, ref localizedText, ref buttonText);
	}
 
	private void ConfirmedCombineTier3()
	{
		CombineDragon(3);
		if (m_CombineButton3 != null)
		{
			DragonCombinerTimer component = m_CombineButton3.GetComponent<DragonCombinerTimer>();
			if (component != null)
			{
				component.StartTimer(3, m_ShowingOptionID);
			}
		}
	}
 
	private void CombineDragon(int tierToCombine)
	{
		long ACCOUNT_ID = -1L;
		// The account ID comes back through the ref. If it is still -1, no listener answered and
		// no request is sent; the same happens when no ship is shown.
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref ACCOUNT_ID);
		if (m_ShowingOptionID == -1 || ACCOUNT_ID == -1)
		{
			return;
		}
		int requireOptionId = 0;
		// Tier 1 sends the base option with 0 in the last slot; tiers 2 and 3 send their tier
		// option with the base as the last argument. Any other tier sends nothing.
		switch (tierToCombine)
		{
		case 1:
            Messenger<long, int, int>.BroadcastToAllListeners("DrameLor:RequestTierCombineOption", ref ACCOUNT_ID, ref m_ShowingOptionID, ref requireOptionId);
			break;
		case 2:
			Messenger<long, int, int>.BroadcastToAllListeners("DrameLor:RequestTierCombineOption", ref ACCOUNT_ID, ref m_Tier2Option, ref m_ShowingOptionID);
			break;
		case 3:
			Messenger<long, int, int>.BroadcastToAllListeners("DrameLor:RequestTierCombineOption", ref ACCOUNT_ID, ref m_Tier3Option, ref m_ShowingOptionID);
			break;
		}
	}
 
	private void EnableCombinePreviews(bool enable)
	{
		// Each row is toggled only when its state differs, but the four EnablePlayerPreview
		// broadcasts go out even for rows that are not assigned.
		if (null != m_CombineTier1 && m_CombineTier1.gameObject.activeSelf != enable)
		{
			m_CombineTier1.gameObject.SetActive(enable);
		}
		if (null != m_CombineTier2 && m_CombineTier2.gameObject.activeSelf != enable)
		{
			m_CombineTier2.gameObject.SetActive(enable);
		}
		if (null != m_CombineTier3 && m_CombineTier3.gameObject.activeSelf != enable)
		{
			m_CombineTier3.gameObject.SetActive(enable);
		}
		if (null != m_CombineTier4 && m_CombineTier4.gameObject.activeSelf != enable)
		{
			m_CombineTier4.gameObject.SetActive(enable);
		}
		string container = "tier1";
		Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref container, ref enable);
		container = "tier2";
		Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref container, ref enable);
		container = "tier3";
		Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref container, ref enable);
		container = "tier4";
		Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref container, ref enable);
	}
 
	private string GetTierUpgradeText(Loadout loadout)
	{
		string text = string.Empty;
		// Only a LoadoutStatusEffect yields text: the descriptors of its non-null originators
		// joined by newlines. Any other loadout type, or null, gives an empty string.
		if (loadout is LoadoutStatusEffect)
		{
			LoadoutStatusEffect loadoutStatusEffect = loadout as LoadoutStatusEffect;
			for (int i = 0; i < loadoutStatusEffect.m_StatusEffectsOriginator.Length; i++)
			{
				if (null != loadoutStatusEffect.m_StatusEffectsOriginator[i])
				{
					if (!string.IsNullOrEmpty(text))
					{
						text += "\n";
					}
					text += loadoutStatusEffect.m_StatusEffectsOriginator[i].GetDescriptor("\n");
				}
			}
		}
		return text;
	}
}
