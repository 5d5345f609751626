/*
 * A HUD button for the local player's ship upgrade: it finds the player's current upgrade package,
 * builds its icon, tooltip and level gauge, and broadcasts an upgrade request when used. While
 * enabled in play mode it listens on the Messenger for player, ship and point events, and most of
 * these end in OnUpdateUpgradeButtons, which tears everything down and rebuilds it through
 * LoadUpgradePackage. The player node comes from the AddedPlayer event or from a once-a-second
 * poll started at enable. Hover shows a delayed tooltip, while an assigned mobile panel switches
 * to tap-driven tooltips. CheckButtonStatus keeps the separate upgrade button and the highlights
 * in step with points, auto-spend and the tutorial restriction.
 */
using System.Collections;
using System.Collections.Generic;
using QuavaVo.Localization;
using static QuavaVoAPIModels;
using UnityEngine;

public class UIButtonShipUpgrade : UIButton
{
	/// <summary>
	/// Set only once an icon exists or a web thumbnail was requested. LoadUpgradePackage and
	/// UpdateIcon return early while it is true, so UnLoadUpgradePackage must clear it before any
	/// rebuild.
	/// </summary>
	private bool	m_IconLoaded		= false;
	private bool	m_TooltipLoaded		= false;
	/// <summary>
	/// Stops every MOVE event from restarting the tooltip coroutine, and lets DisplayTooltip give
	/// up if the pointer left during the delay.
	/// </summary>
	private bool	m_IsMouseOver		= false;

	/// <summary>
	/// Seconds of hover before the tooltip appears; there is no delay while the player holds
	/// unspent upgrade points.
	/// </summary>
	public float		m_TooltipDelay = 0.5f;

	private PlayerNode	m_MyPlayerNode		= null;
	private GameObject	m_MyShipGameObject	= null;
	private GameObject	m_MyIcon			= null;
	private UITooltip	m_MyTooltip			= null;
	
	/// <summary>
	/// Added to the button's world position when a prefab icon is placed; not used on the web-image
	/// path.
	/// </summary>
	public Vector3					m_IconOffset = Vector3.zero;
	private ShipUpgradePackage		m_MyUpgradePackage = null;

	protected override void	OnEnable()
	{
		base.OnEnable();

		// Listeners are registered only in a built player or in play mode, so edit-time enables
		// leave the Messenger untouched; OnDisable and Start use the same test.
		if (Application.isEditor == false || Application.isPlaying == true)
		{
			Messenger<int>.AddListener(gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
			Messenger.AddListener(gameObject, "LocalPlayerShipUpgraded", OnPlayerShipUpgraded);
			Messenger.AddListener(gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
			Messenger.AddListener(gameObject, "ShipUpgradeButtonHotkeyed", OnShipUpgradeButtonHotkeyed);
			Messenger<int>.AddListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
			Messenger<int>.AddListener(gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);

			Messenger<PlayerNode>.AddListener(gameObject, "AddedPlayer", OnAddedPlayer);
			Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
			Messenger<GameObject>.AddListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);

			Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);

			// Polls for the local player node in case AddedPlayer fired before this button was
			// enabled; CheckForPlayerNode reschedules itself until a node is found.
			Invoke("CheckForPlayerNode", 1.0f);
		}
	}

		
	protected override void	OnDisable()
	{
		if (Application.isEditor == false || Application.isPlaying == true)
		{
			Messenger<int>.RemoveListener(gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered);
			Messenger.RemoveListener(gameObject, "LocalPlayerShipUpgraded", OnPlayerShipUpgraded);
			Messenger.RemoveListener(gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons);
			Messenger.RemoveListener(gameObject, "ShipUpgradeButtonHotkeyed", OnShipUpgradeButtonHotkeyed);		
			Messenger<int>.RemoveListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
			Messenger<int>.RemoveListener(gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);
			Messenger<PlayerNode>.RemoveListener(gameObject, "AddedPlayer", OnAddedPlayer);
			Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
			Messenger<GameObject>.RemoveListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);	
			Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		}

		base.OnDisable();
	}

	public override void	Start()
	{
		if (Application.isEditor == false || Application.isPlaying == true)
		{
			if (null != m_UpgradeEffectPanelPrefab)
			{
				// The panel is placed at the button position offset by the prefab's own position,
				// parented to the button and kept inactive.
				m_UpgradeEffectPanel = Instantiate(m_UpgradeEffectPanelPrefab, transform.position + m_UpgradeEffectPanelPrefab.transform.position, transform.rotation) as PanelUpgradeLoadoutEffect;
				m_UpgradeEffectPanel.transform.parent = transform;
				m_UpgradeEffectPanel.gameObject.SetActive(false);
			}
			
			// Nothing loads while neither a ship nor a player node is known; later AddedPlayer or
			// UpdateUpgradeButtons events rebuild it.
			LoadUpgradePackage();

			this.AddInputDelegate(OnInputDelegate);
		}

		base.Start ();
	}
	
	private void	CheckButtonStatus()
	{
		// Passed to HideAllRecursively for every highlight; it stays true except where an upgrade
		// is available and unrestricted, the one branch where the upgrade button also gets false.
		bool	isVisible = true;
		if (null != m_ButtonUpgradeAvailable)
		{
			if (IsUpgradeAvailable())
			{
				// The default -1 and the value 4 leave the button usable; any other non-negative
				// value, such as 2, disables it.
				if (m_TutorialUpgradeRestriction >= 0 && m_TutorialUpgradeRestriction != 4)
				{
					m_ButtonUpgradeAvailable.controlIsEnabled = false;
					Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, false);		
				}
				else
				{
					isVisible = false;
					m_ButtonUpgradeAvailable.controlIsEnabled = true;
					m_ButtonUpgradeAvailable.SetControlState(UIButton.CONTROL_STATE.NORMAL);
					Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, false);		
				}
			}
			else
			{
				// With nothing to upgrade, the button stays enabled and NORMAL but gets the true
				// flag, as the highlights do.
				m_ButtonUpgradeAvailable.controlIsEnabled = true;
				m_ButtonUpgradeAvailable.SetControlState(UIButton.CONTROL_STATE.NORMAL);
				Utilities.HideAllRecursively(m_ButtonUpgradeAvailable.gameObject, true);		
			}
		}

		if (m_UpgradeButtonHighlights != null)
		{
			for (int i = 0; i < m_UpgradeButtonHighlights.Length; i++)
			{
				Utilities.HideAllRecursively(m_UpgradeButtonHighlights[i], isVisible);		
			}
		}
	}
	
	public void	OnMouseEnter()
	{
		// don't show when pressed?
		if (!Input.GetMouseButton(0) && !Input.GetMouseButton(1) )
		{
			m_IsMouseOver = true;
			// Only show mouse over tooltips if we're not using the mobile ones
			if (m_MobileToolTip == null)
			{
				// Started by name so that HideTooltip can stop it with the string overload of
				// StopCoroutine.
				StartCoroutine("DisplayTooltip");
			}
		}
	}

	public void	OnMouseExit()
	{
		m_IsMouseOver = false;

		if (m_MobileToolTip == null)
		{
			HideTooltip();
		}
	}

	void OnInputDelegate( ref POINTER_INFO ptr )
	{
		// since input delegate works in the UIButton class it fires every event
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			// MOVE repeats while the pointer is over the button; the flag lets only the first one
			// start a tooltip.
			if (m_IsMouseOver == false)
			{
				OnMouseEnter();
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			OnMouseExit();			
		}
	}
	public void	OnPlayerLevelUp(ref int Level)
	{
		if (null != m_MyTooltip)
		{			
			// Without a player node, the ship option ID passed is -1.
			int shipOptionID = m_MyPlayerNode == null ? -1 : m_MyPlayerNode.Metrics.ShipOptionID;
			m_MyTooltip.UpdateTooltipValues(m_MyUpgradePackage, Level, shipOptionID);
		}
	}
	

	public void	OnTutorialUpgradeRestriction(ref int Loadout)
	{
		m_TutorialUpgradeRestriction	= Loadout;
		CheckButtonStatus();
	}
	
	public void	OnAddedPlayer(ref PlayerNode node)
	{
		// Only the local player's node is kept. The ship object is taken only if it has already
		// spawned; otherwise LoadUpgradePackage falls back to the ship prefab.
		if (node.m_IsMe == true)
		{
			m_MyPlayerNode = node;
			if (m_MyPlayerNode.m_SpawnedObject != null && null != m_MyPlayerNode.m_SpawnedObject.m_ShipInstance)
			{
				m_MyShipGameObject = m_MyPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
			}
			OnUpdateUpgradeButtons();
		}
	}

	protected void	OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		if (DeadPlayerNode != null && DeadPlayerNode.m_IsMe == true && null != m_MyShipGameObject)
		{
			// Clearing the ship makes the rebuild use the player node's ship type and loadout
			// level instead of the dead ship's Hardpoints.
			m_MyShipGameObject = null;
			OnUpdateUpgradeButtons();
		}
	}

	public void	OnLocalPlayerRemoved(ref GameObject playerObj)
	{
		// A repeated removal with no ship held does nothing.
		if (null != m_MyShipGameObject)
		{
			m_MyShipGameObject = null;
			m_MyUpgradePackage = null;
			StartCoroutine(OnLocalPlayerRemoved_Delayed());
		}
	}
	
	//This is needed to ensure HUD is updated at the same time as everyone else.  There is an unfortunate order of operations
    //issue with this event being occurring before the HUDDebug shields are cleared at this point causing the wrong icon
    //under certain circumstances.
	protected IEnumerator	OnLocalPlayerRemoved_Delayed()
	{
        yield return null;
		OnUpdateUpgradeButtons();
	}
	
	public void	OnLoadOptionsComplete()
	{
		// UpdateIcon leaves m_IconLoaded false when the option lookup fails, so this retries once
		// options have loaded.
		if (m_IconLoaded == false && null != m_MyUpgradePackage)
		{
			UpdateIcon();
		}
	}
	
	private void	OnLoadoutUpgrade()
	{
		if (IsUpgradeAvailable())
		{
			// The spend itself happens in whatever listener handles SendShipUpgraded; nothing
			// changes locally.
			Messenger.BroadcastToAllListeners("SendShipUpgraded");
		}
	}

	private void	OnTAP()
	{
			bool showingTooltip = false;
			// A listener is expected to write the ref; if none does, it stays false and the tap
			// upgrades.
			Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref showingTooltip);
			if (!showingTooltip)
			{
				OnLoadoutUpgrade();
			}
			else if (m_MobileToolTip != null)
			{
				m_MyTooltip.gameObject.SetActive(true);
				m_MobileToolTip.BringIn();
				Messenger.BroadcastToAllListeners("ToolTipAbilitySelected");
			}
	}

	private void	OnCloseFullScreenToolTip()
	{
		if (m_MobileToolTip != null)
		{
			m_MyTooltip.gameObject.SetActive(false);
			m_MobileToolTip.Dismiss();
			Messenger.BroadcastToAllListeners("FullScreenToolTipClosed");
		}
	}

	private void	CheckForPlayerNode()
	{
		if (null != m_MyPlayerNode)
			return;
		
		GameObject localPlayer = null;
		// Asks all listeners for the local ship object, then asks that object alone for its
		// PlayerNode; either answer may be null.
		Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref localPlayer);

		if (null != localPlayer)
		{
			PlayerNode node = null;
			Messenger<PlayerNode>.Broadcast(localPlayer, "GetPlayerNode", ref node, true);
			if (null != node)
			{
				OnAddedPlayer(ref node);
			}
		}

		if (null == m_MyPlayerNode)
		{
			// Retries every second until a node is found; after that, the early return ends the
			// chain.
			Invoke("CheckForPlayerNode", 1.0f);		
		}
	}

	private bool	IsUpgradeAvailable()
	{
		if (null != m_MyUpgradePackage &&
			m_MyPlayerNode != null && m_MyPlayerNode.Metrics.UpgradePoints > 0 &&
            m_MyUpgradePackage.CanBeUpgraded())
        {
			bool bAutoSpendPoints = false;
			// Auto-spend turns this false even with points and an upgradeable package; for
			// example, 2 points with auto-spend on gives false.
			Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref bAutoSpendPoints);
            return (!bAutoSpendPoints);
        }
		else        
        {
            return false;
        }
        
	}
	
	private bool	HasUpgradePoints()
	{
		if (m_MyPlayerNode != null && m_MyPlayerNode.Metrics.UpgradePoints > 0)
		{
			return true;
		}
		return false;
	}
	
	//
	//	Moves through our Loadout for the next available upgrade
	//
	private void	LoadUpgradePackage()
	{
		// Only UnLoadUpgradePackage clears this flag, so calls made after a successful load do
		// nothing.
		if (m_IconLoaded == true)
			return;

		if (null != m_MyShipGameObject)
		{
			Hardpoints hardpoints	= m_MyShipGameObject.GetComponent<Hardpoints>();
			m_MyUpgradePackage = hardpoints.GetUpgradePackage();
		}
		else if (m_MyPlayerNode != null)
		{
			Ship currentShip = null;
			// With no live ship, the ship prefab is looked up by the player's ship type.
			Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref m_MyPlayerNode.Metrics.ShipType, ref currentShip);

			if (null != currentShip)
			{
				Hardpoints hardpoints	= currentShip.GetComponent<Hardpoints>();
				ShipUpgradePackage prefab = hardpoints.m_ShipUpgradePackagePrefab;
				
				int characterLevel = m_MyPlayerNode.Metrics.GetLoadoutLevel(10);
				
				// Walks the package chain until a package reaches the loadout level or the chain
				// ends. With levels 1, 2 and 3, a loadout level of 2 stops at 2, and a level of 5
				// stops at 3.
				while(null != prefab && null != prefab.m_NextUpgradePackagePrefab && prefab.GetUpgradeLevel() < characterLevel)
				{
					prefab = prefab.m_NextUpgradePackagePrefab;
				}
				m_MyUpgradePackage	= prefab;
			}
		}

		// The icon, tooltip and gauge are built only when a package was found.
		if (null != m_MyUpgradePackage)
		{
			UpdateIcon();
			UpdateTooltip();
			UpdateUpgrade();
		}
	}

	private void	UnLoadUpgradePackage()
	{
		if (null != m_MyIcon)
		{
			Destroy(m_MyIcon);
		}

		if (null != m_MyTooltip)
		{
			Destroy(m_MyTooltip.gameObject);
		}

		m_MyUpgradePackage = null;
		// Resetting the flags makes the next LoadUpgradePackage rebuild the icon and tooltip and
		// redo the mobile font conversion.
		m_IconLoaded = false;
		m_TooltipLoaded = false;
		m_ConvertedMobileFont = false;
	}

	void	OnPlayerUpgradePointsAltered(ref int Upgrades)
	{
		// The new point count is ignored; CheckButtonStatus reads points from the player node.
		CheckButtonStatus();
	}
	
	void	OnPlayerShipUpgraded()
	{
		if (null != m_UpgradeEffectPanel)
		{
			m_UpgradeEffectPanel.PlayEffect(false);
		}
	}

	void	OnUpdateUpgradeButtons()
	{
		// Unload must come first: it clears m_IconLoaded, and without that LoadUpgradePackage
		// returns at once.
		UnLoadUpgradePackage();
		LoadUpgradePackage();
	}

	private void	OnShipUpgradeButtonHotkeyed()
	{
        // With a separate upgrade button, the hotkey upgrades only while that button is enabled,
        // so a tutorial restriction blocks it too. Without one, the hotkey acts like a tap.
        if (m_ButtonUpgradeAvailable != null)
        {
            if (m_ButtonUpgradeAvailable.controlIsEnabled)
            {
                OnLoadoutUpgrade();
            }
        }
        else
        {
            OnTAP();
        }
	}
	
	private void	UpdateIcon()
	{
		if (null == m_MyUpgradePackage || m_IconLoaded == true)
			return;

		// On the web path the icon is the thumbnail of the player's ship option; otherwise the
		// package's icon prefab is instantiated.
		if (m_MyPlayerNode != null && null != m_IconWeb)
		{
			int ShipOptionID	= m_MyPlayerNode.Metrics.ShipOptionID;
			Option option		= null;
			if (EndGamesAPIUtilities.GetOption(ShipOptionID, out option, Locale.xx) == true)
			{
				// Skips reloading when the image already has this URL.
				if (m_IconWeb.m_URL != option.ThumbnailUrl)
				{
					m_IconWeb.LoadImage(option.ThumbnailUrl);
				}
				if (null != m_UpgradeEffectPanel)
				{
					m_UpgradeEffectPanel.SetFromLoadout(option.Name, option.ThumbnailUrl);
				}

				// Set only when the option lookup succeeds, which leaves retries to
				// OnLoadOptionsComplete.
				m_IconLoaded = true;
			}
		}
		else
		{
			GameObject icon = m_MyUpgradePackage.GetIconPrefab();
			if (null != icon)
			{
				m_MyIcon = Instantiate(icon, transform.position + m_IconOffset, icon.transform.rotation) as GameObject;
				m_MyIcon.transform.parent = transform;

				m_IconLoaded = true;
			}
			else
			{
				Debug.LogWarning("Upgrade Package " + m_MyUpgradePackage + " is missing a UI Icon prefab link.  Please set this in the ShipUpgradePackage component.");
			}
		}
	}
	
	private void	UpdateTooltip()
	{
		if (null == m_MyUpgradePackage)
			return;

		UITooltip prefab = m_MyUpgradePackage.GetTooltipPrefab();
		if (null != prefab)
		{
			m_MyTooltip = Instantiate(prefab, transform.position, prefab.transform.rotation) as UITooltip;
			// In mobile mode the tooltip sits under the mobile panel at unit scale with converted
			// fonts; otherwise it is parented to the button.
			if (m_MobileToolTip != null)
			{
				m_MyTooltip.transform.parent = m_MobileToolTip.transform;
				m_MyTooltip.transform.localScale = new Vector3(1, 1, 1);
				ConvertFontForMobileTooltips();
			}
			else
			{
				m_MyTooltip.transform.parent = transform;
			}
			if (null != m_MyTooltipOffset)
			{
				m_MyTooltip.transform.position = m_MyTooltipOffset.transform.position;
			}

			// Without a player node, the tooltip is filled with level 0 and ship option -1.
			int playerLevel = m_MyPlayerNode != null ? m_MyPlayerNode.Metrics.Level : 0;
			int shipOptionID = m_MyPlayerNode == null ? -1 : m_MyPlayerNode.Metrics.ShipOptionID;
			m_MyTooltip.UpdateTooltipValues(m_MyUpgradePackage, playerLevel, shipOptionID);

			if (null == m_MobileToolTip)
			{
				// Hover tooltips start hidden, and DisplayTooltip shows them.
				m_MyTooltip.gameObject.SetActive(false);
			}

			m_TooltipLoaded = true;
		}
		else
		{
			Debug.LogWarning("Upgrade Package " + m_MyUpgradePackage + " is missing a UI Tooltip prefab link.  Please set this in the Loadout component.");
		}
	}

	//convert tooltip font to mobile-friendly version
	bool m_ConvertedMobileFont = false;
	public TextAsset m_MobileSpriteFont = null;
	public Material m_MobileFontMaterial = null;
	private void ConvertFontForMobileTooltips()
	{
		// Runs once per tooltip instance; UnLoadUpgradePackage clears the flag so a rebuilt
		// tooltip is converted again.
		if (m_ConvertedMobileFont) return;
		m_ConvertedMobileFont = true;
		SpriteText[] texts = m_MyTooltip.GetComponentsInChildren<SpriteText>();
		for (int i=0; i<texts.Length; i++)
		{
			// If either mobile asset is unassigned, no text changes, yet the flag above still
			// marks the conversion done.
			if (m_MobileSpriteFont != null && m_MobileFontMaterial != null)
			{
				SpriteText sprite = texts[i];
				// Each text gets its own SpriteFont built from the same asset.
				SpriteFont font = new SpriteFont(m_MobileSpriteFont);
				sprite.SetFont(font, m_MobileFontMaterial);
			}
		}
	}
	
	private void	UpdateUpgrade()
	{
		if (null != m_MyUpgradePackage && null != m_GaugeUpgradeLevel)
		{
			int upgradeLevel = m_MyUpgradePackage.GetUpgradeLevel();
			// The gauge shows the level of the package currently loaded.
			m_GaugeUpgradeLevel.SetValue(upgradeLevel);
		}
	}

	private IEnumerator	DisplayTooltip()
	{
		// if we have upgrade points, we can show the tooltip without a delay
		if (HasUpgradePoints() == false)
		{
			yield return new WaitForSeconds(m_TooltipDelay);
		}

		// Time has passed, should we still be showing the tooltip?
		if (m_IsMouseOver && m_TooltipLoaded && null != m_MyTooltip)
		{		
			m_MyTooltip.gameObject.SetActive(true);
		}
	}

	private void	HideTooltip()
	{
		// Cancels a pending delayed show; this works only because DisplayTooltip was started by
		// name.
		StopCoroutine("DisplayTooltip");
		if (m_TooltipLoaded && null != m_MyTooltip)
		{
			m_MyTooltip.gameObject.SetActive(false);
		}
	}
		
	public UIButton		m_ButtonUpgradeAvailable;
	public GameObject[]	m_UpgradeButtonHighlights;
	public UIGaugeNumber m_GaugeUpgradeLevel;
	public GameObject	m_MyTooltipOffset;
	/// <summary>
	/// With a player node, this image gets the ship option thumbnail instead of a prefab icon.
	/// </summary>
	public WebUIImage	m_IconWeb;
	
	/// <summary>
	/// Runtime instance that Start creates from m_UpgradeEffectPanelPrefab.
	/// </summary>
	PanelUpgradeLoadoutEffect m_UpgradeEffectPanel;
	
	/// <summary>
	/// -1 means no tutorial restriction; it is set through OnTutorialUpgradeRestriction.
	/// </summary>
	int m_TutorialUpgradeRestriction = -1;
	public PanelUpgradeLoadoutEffect	m_UpgradeEffectPanelPrefab;
	
	/// <summary>
	/// When assigned, tooltips open by tap in this panel instead of on hover.
	/// </summary>
	public UIPanel m_MobileToolTip;
}
