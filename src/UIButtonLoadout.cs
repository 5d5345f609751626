/*
 * Drives one loadout slot button in the HUD or in menus. The slot's loadout comes from the live
 * ship's Hardpoints when a ship exists; otherwise it is rebuilt from prefabs and the local
 * player's metrics. The button keeps its icon, tooltip, charges, upgrade level and cooldown gauges
 * in step with that loadout. Its handlers and the Messenger broadcasts it listens to either
 * rebuild the button (unload, then load) or refresh only one part of it. Press, release, tap,
 * hotkey and the exclusive-over touch check all end in either an upgrade request or a fire/release
 * pair sent to the ship.
 */
using UnityEngine;
using System.Collections;
using ENDGames.Localization;

public class UIButtonLoadout : UIButton
{
	/// <summary>
	/// Index into one combined slot list: ship loadouts first, then weapon loadouts, then perks,
	/// then boosts. The same value is sent in upgrade and fire messages.
	/// </summary>
	public int m_HardpointIndex;
	public UIButton m_ButtonUpgradeAvailable;
	public GameObject[] m_UpgradeButtonHighlights;
	public UIGaugeNumber m_GaugeCharges;
	public UIGaugeNumber m_GaugeUpgradeLevel;
	public UIGaugeTime m_GaugeCooldown;
	public PackedSprite m_SpriteChargesPlate;
	public float m_TooltipDelay = 0.5f;
	public GameObject m_MyTooltipOffset;
	/// <summary>
	/// When false, presses and taps request an upgrade of this slot. When true, they fire the
	/// loadout.
	/// </summary>
	public bool m_TapToFire = false;
	/// <summary>
	/// When true, UpdateExclusiveOver fires the loadout each frame while any touch, or the held
	/// left mouse button, is over this button's collider.
	/// </summary>
	public bool m_ExclusiveOver = false;
	public bool m_PressWorksInExclusiveOver = true;
	public SpriteText m_HotkeyText;
	public Vector3 m_IconOffset = Vector3.zero;
	public WebUIImage m_IconWeb;
	public bool m_UseThumbnailWebImage;
    public PanelUpgradeLoadoutEffect m_UpgradeEffectPanelPrefab;
	public UIPanel m_MobileToolTip;
	public TextAsset m_MobileSpriteFont;
	public Material m_MobileFontMaterial;
	
	/// <summary>
	/// Guards LoadLoadout against running twice. Only UnLoadLoadout clears it, so a rebuild must
	/// unload first.
	/// </summary>
	private bool m_IconLoaded = false;
	private bool m_TooltipLoaded = false;
	private bool m_IsMouseOver = false;
	private PlayerNode m_MyPlayerNode = null;
	private GameObject m_MyShipGameObject = null;
	private GameObject m_MyIcon = null;
	private UITooltip m_MyTooltip = null;
	private Loadout m_MyLoadout = null;
	private Perk m_MyPerk = null;
	private bool m_GameOver = false;
	private string m_NameFromWeb = null;
	private string m_DescriptionFromWeb = null;
	/// <summary>
	/// Starts true, so a cooldown that is already elapsed on the first update plays no effect. The
	/// effect plays only on a change from false to true.
	/// </summary>
	private bool m_LastCooldownIsElapsed = true;
	private bool m_LoadoutConsumed = false;
	private Collider m_Collider;
	/// <summary>
	/// Set while UpdateExclusiveOver has sent a fire and not yet sent the matching release.
	/// </summary>
	private bool m_FiringExclusiveOver = false;
	/// <summary>
	/// Set while a press has fired the loadout. UpdateExclusiveOver does nothing while it is set,
	/// so the two paths never send overlapping fire or release messages.
	/// </summary>
	private bool m_FiringOnPress = false;
	private bool m_ConvertedMobileFont = false;
    private bool m_ProcessTouch = false;
    private PanelUpgradeLoadoutEffect m_UpgradeEffectPanel = null;

	// restrictions from tutorial mode
	private int m_TutorialUpgradeRestriction = -1;
    
	public override void Start()
	{		
		// Setup runs only in a build or in play mode, so a scene open in the editor neither
		// instantiates objects nor hooks input.
		if( !Application.isEditor || Application.isPlaying )
		{
			m_Collider = this.GetComponent<Collider>();
			
			m_ProcessTouch = GlobalSettings.UseTouch();
			if( m_ProcessTouch )
			{
				Input.multiTouchEnabled = true;
			}
            // The effect panel is placed at the button's position plus the prefab's own position,
            // used as an offset. It is parented to the button and starts inactive until an upgrade
            // plays its effect.
            if (null != m_UpgradeEffectPanelPrefab)
            {
                //	instantiate the particle object
                m_UpgradeEffectPanel = (UnityEngine.Object.Instantiate(m_UpgradeEffectPanelPrefab, 
                    this.transform.position + m_UpgradeEffectPanelPrefab.transform.position,
                    this.transform.rotation) as PanelUpgradeLoadoutEffect);
                m_UpgradeEffectPanel.transform.parent = this.transform;
                m_UpgradeEffectPanel.gameObject.SetActive(false);
            }
            // Loads the loadout before CheckButtonStatus, because the upgrade check needs
            // m_MyLoadout.
            LoadLoadout();
            CheckButtonStatus();

			// The input delegate turns pointer MOVE and MOVE_OFF events into the same enter and
			// exit handling as the mouse callbacks.
			this.AddInputDelegate(new EZInputDelegate(this.OnInputDelegate));
		}	
		base.Start();
	}

    protected override void OnEnable()
    {
		if( !Application.isEditor || Application.isPlaying )
		{
			// Listeners are added on every enable and removed in OnDisable. A button that
			// deactivates itself, on a consumed or missing loadout, therefore stops getting
			// messages until it is enabled again.
			Messenger<Loadout>.AddListener( this.gameObject, "CheckChargesForUI", OnCheckCharges );
			Messenger.AddListener( this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons );
			Messenger<int>.AddListener( this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered );
			Messenger<int>.AddListener( this.gameObject, "LocalPlayerLoadoutUpgraded", OnPlayerLoadoutUpgraded );
			Messenger<int>.AddListener( this.gameObject, "LoadoutButtonHotkeyed", OnLoadoutButtonHotkeyed );
			Messenger<bool>.AddListener( this.gameObject, MsgKeys.SetMouseMoveMode, OnControlPreferencesChanged );
			Messenger<bool>.AddListener( this.gameObject, MsgKeys.SetRightClickThrusts, OnControlPreferencesChanged );
			Messenger<bool>.AddListener( this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnControlPreferencesChanged );
			Messenger<int>.AddListener( this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
			Messenger<int>.AddListener( this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction );
			Messenger<PlayerNode>.AddListener( this.gameObject, "AddedPlayer", OnAddedPlayer );
			Messenger<GameObject, PlayerNode, float>.AddListener( this.gameObject, "PlayerDied", OnPlayerDied );
			Messenger<GameObject>.AddListener( this.gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved );
			Messenger<GameObject>.AddListener( this.gameObject, "KillGameOverTriggered", OnKillGameOverTriggered );
			Messenger<int>.AddListener( this.gameObject, "ConsumableFired", OnConsumableFired );
			
			// Starts the once-a-second poll for the local player, in case the AddedPlayer message
			// was sent before this button was listening.
			this.Invoke( "CheckForPlayerNode", 1.0f );
		}
        base.OnEnable();
    }
    
    protected override void OnDisable()
    {
		if( !Application.isEditor || Application.isPlaying )
		{
			Messenger<Loadout>.RemoveListener( this.gameObject, "CheckChargesForUI", OnCheckCharges );
			Messenger.RemoveListener( this.gameObject, "UpdateUpgradeButtons", OnUpdateUpgradeButtons );
			Messenger<int>.RemoveListener( this.gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered );
			Messenger<int>.RemoveListener( this.gameObject, "LocalPlayerLoadoutUpgraded", OnPlayerLoadoutUpgraded );
			Messenger<int>.RemoveListener( this.gameObject, "LoadoutButtonHotkeyed", OnLoadoutButtonHotkeyed );
			Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.SetMouseMoveMode, OnControlPreferencesChanged );
			Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.SetRightClickThrusts, OnControlPreferencesChanged );
			Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnControlPreferencesChanged );
			Messenger<int>.RemoveListener( this.gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
			Messenger<int>.RemoveListener( this.gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction );
			Messenger<PlayerNode>.RemoveListener( this.gameObject, "AddedPlayer", OnAddedPlayer );
			Messenger<GameObject, PlayerNode, float>.RemoveListener( this.gameObject, "PlayerDied", OnPlayerDied );
			Messenger<GameObject>.RemoveListener( this.gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved );
			Messenger<GameObject>.RemoveListener( this.gameObject, "KillGameOverTriggered", OnKillGameOverTriggered );
			Messenger<int>.RemoveListener( this.gameObject, "ConsumableFired", OnConsumableFired );
		}
		base.OnDisable();
    }
	
	public virtual void Update()
	{
		if( !Application.isEditor || Application.isPlaying )
		{
			UpdateCooldown();
			UpdateExclusiveOver();
		}
	}
	
	public void OnMouseEnter()
	{
		// Hovering while either mouse button is held does not count as entering, so dragging
		// across the button shows no tooltip.
		if( !Input.GetMouseButton(0) && !Input.GetMouseButton(1) )
		{
			m_IsMouseOver = true;
			if (m_MobileToolTip == null)
			{
				// Uses the string form so that HideTooltip can stop a pending display by the same
				// name.
				StartCoroutine( "DisplayTooltip" );
			}
		}
	}
	
	public void OnMouseExit()
	{
		m_IsMouseOver = false;
		if (m_MobileToolTip == null)
		{
			HideTooltip();
		}
	}
	
	public void OnInputDelegate( ref POINTER_INFO ptr )
	{
		if( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE )
		{
			// MOVE arrives repeatedly. The flag makes only the first one count as an enter.
			if( !m_IsMouseOver )
			{
				OnMouseEnter();
			}
		}
		else if( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF )
		{
			OnMouseExit();
		}
	}
	
	/// <summary>
	/// Updates the tooltip's numbers for the new level, then reapplies any web name and description
	/// so they are not lost.
	/// </summary>
	public void OnPlayerLevelUp(ref int Level)
	{
		if( null != m_MyTooltip )
		{
			m_MyTooltip.UpdateTooltipValues( m_MyLoadout, m_MyPlayerNode, m_HardpointIndex );
			UpdateTooltipFromWeb();
		}
	}

	public void OnTutorialUpgradeRestriction(ref int Loadout)
	{
		m_TutorialUpgradeRestriction = Loadout;
		CheckButtonStatus();
	}
	
	public void OnAddedPlayer( ref PlayerNode node )
	{
		// Only the local player's node is kept. Other players' nodes are ignored.
		if( node.m_IsMe )
		{
			m_MyPlayerNode = node;

			// A node without a spawned ship leaves m_MyShipGameObject null, so the rebuild takes
			// the menu branch of LoadLoadout.
			if (m_MyPlayerNode.m_SpawnedObject != null && null != m_MyPlayerNode.m_SpawnedObject.m_ShipInstance)
			{
				m_MyShipGameObject = m_MyPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject;
			}
			OnUpdateUpgradeButtons();
		}
	}
	
	protected void OnPlayerDied( ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime )
	{
		// Dropping the ship reference makes the rebuild use prefabs and player metrics while dead.
		// In that state UpdateCooldown can show the perk's respawn countdown.
		if (DeadPlayerNode != null && DeadPlayerNode.m_IsMe && null != m_MyShipGameObject)
		{
			m_MyShipGameObject = null;
			OnUpdateUpgradeButtons();
		}
	}
	
	public void OnLocalPlayerRemoved( ref GameObject playerObj )
	{
		// The clear runs only if a ship was attached. The rebuild runs one frame later through the
		// coroutine, not at once.
		if( null != m_MyShipGameObject )
		{
			m_MyShipGameObject = null;
			m_MyLoadout = null;
			m_MyPerk = null;
			StartCoroutine( OnLocalPlayerRemoved_Delayed() );
		}
	}
	
	protected IEnumerator OnLocalPlayerRemoved_Delayed()
	{
		yield return null;
		OnUpdateUpgradeButtons();
	}
	
	protected void OnKillGameOverTriggered( ref GameObject killTrigger )
	{
		m_GameOver = true;
	}
	
	public void OnLoadoutUpgrade()
	{
		if( IsUpgradeAvailable() )
		{
			// Sends this slot's index. The upgrade itself is done by whoever handles
			// SendLoadoutUpgraded.
			Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex );
		}
	}
	
	public void OnTAP()
	{
		// Each check is done by broadcasting a ref flag that starts false. If nobody answers, the
		// scoreboard is treated as hidden and tooltip mode as off.
		bool IsScoreboardVisible = false;
		Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref IsScoreboardVisible );
		
		if (IsScoreboardVisible == false)
		{
			bool isShowTooltipMode = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref isShowTooltipMode );
			
			if( m_TapToFire == false && isShowTooltipMode == false )
			{
				OnLoadoutUpgrade();
			}
			// otherwise tap to fire and fire and release
			else if( null != m_MyShipGameObject && false == isShowTooltipMode )
			{
				// A tap sends fire and then release right away, one activation in a single call.
				FireLoadout( true, m_MyShipGameObject );
				FireLoadout( false, m_MyShipGameObject );
			}
		}
	}
	
	public void OnPress()
	{
		// With exclusive-over active and presses turned off, UpdateExclusiveOver handles all
		// firing for this button.
		if (m_ExclusiveOver && !m_PressWorksInExclusiveOver)
		{
			// do not process this press
		}
		else
		{
			bool IsScoreboardVisible = false;
			Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref IsScoreboardVisible );
			
			if( IsScoreboardVisible == true )
			{
				return;
			}
			
			bool IsInShowTooltipMode = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref IsInShowTooltipMode );
				
			// Tap-to-fire presses start firing and hand control of the button to the press path.
			// The matching release comes in OnRelease.
			if( m_TapToFire && null != m_MyShipGameObject && false == IsInShowTooltipMode )
			{
				FireLoadout( /*fire*/true, m_MyShipGameObject );
				m_FiringOnPress = true;
				m_FiringExclusiveOver = false;
			}
			else
			if (m_MobileToolTip != null)
			{
				// On mobile, tooltip mode turns the tooltip on and brings in the full-screen
				// panel. Outside tooltip mode, the tooltip is hidden.
				m_MyTooltip.gameObject.SetActive(IsInShowTooltipMode);
				if (IsInShowTooltipMode == true)
				{
					m_MobileToolTip.BringIn();
					Messenger.BroadcastToAllListeners("ToolTipAbilitySelected");
				}
			}
		}
	}
	
	public void OnRelease()
	{
		if (m_ExclusiveOver && !m_PressWorksInExclusiveOver)
		{
			// do not process this release
		}
		else
		{
			bool IsScoreboardVisible = false;
			Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref IsScoreboardVisible );
				
			if( IsScoreboardVisible == true )
			{
				return;
			}
			
			bool IsInShowTooltipMode = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref IsInShowTooltipMode );

			// Without tap-to-fire, the upgrade request is sent on release, not on press.
			if( false == m_TapToFire && false == IsInShowTooltipMode )
			{
				if( IsUpgradeAvailable() )
				{
					Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex );
				}
			}
			else if( null != m_MyShipGameObject || IsInShowTooltipMode )
			{
				FireLoadout( /*fire*/false, m_MyShipGameObject );
				m_FiringOnPress = false;
			}
		}
	}
	
	private void OnConsumableFired(ref int hardPointIndex)
	{		
		// Only a consumable perk in this same slot marks the button consumed. After that,
		// FireLoadout sends nothing, and LoadLoadout keeps a consumed boost hidden.
		if (hardPointIndex == m_HardpointIndex && m_MyPerk != null && m_MyPerk.m_IsConsumable)
		{
			m_LoadoutConsumed = true;
			this.gameObject.SetActive( false );
		}
	}
	
	private void OnCloseFullScreenToolTip()
	{
		if (m_MobileToolTip != null)
		{
			m_MobileToolTip.Dismiss();
			Messenger.BroadcastToAllListeners("FullScreenToolTipClosed");
		}
	}

	private void CheckForPlayerNode()
	{
		if( null == m_MyPlayerNode )
		{
			GameObject playerShip = null;
			// Finds the local ship first, then asks that ship for its PlayerNode. A found node
			// goes through the same path as the AddedPlayer message.
			Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref playerShip );
			if( null != playerShip )
			{
				PlayerNode myPlayerNode = null;
				Messenger<PlayerNode>.Broadcast(playerShip, "GetPlayerNode", ref myPlayerNode, true);
				if( null != myPlayerNode )
				{
					OnAddedPlayer( ref myPlayerNode );
				}
			}
			if( null == m_MyPlayerNode )
			{
				// Keeps polling every second until a player node is known.
				this.Invoke( "CheckForPlayerNode", 1.0f );
			}
		}
	}
	
	private void FireLoadout( bool Fire, GameObject ShipObject )
	{
		if( false == m_LoadoutConsumed )
		{
			// A connected client also sends the network fire message. The local trigger below is
			// sent in every case, with the ref flag set to false.
			if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
			{
				Messenger<int,bool>.Broadcast( ShipObject, "FireLoadoutNetwork", ref m_HardpointIndex, ref Fire );
			}
			
			bool local = false;
			Messenger<int,bool,bool>.Broadcast( ShipObject, "FireLoadoutTrigger", ref m_HardpointIndex, ref Fire, ref local );
		}
	}
	
	private void CheckButtonStatus()
	{
		// Starts true and turns false only in the branch that enables the upgrade button. That
		// value is then passed to every highlight, so highlights follow that branch.
		bool isUpgradeAvailable = true;
	    if( null != m_ButtonUpgradeAvailable )
	    {
			if( IsUpgradeAvailable() )
			{
				// During a tutorial restriction, an upgradeable slot that is not the allowed index
				// gets its upgrade button disabled.
				if( m_TutorialUpgradeRestriction >= 0 && m_HardpointIndex != m_TutorialUpgradeRestriction )
				{
					m_ButtonUpgradeAvailable.controlIsEnabled = false;
					Utilities.HideAllRecursively( m_ButtonUpgradeAvailable.gameObject, false );
				}
				else
				{
					isUpgradeAvailable = false;
					m_ButtonUpgradeAvailable.controlIsEnabled = true;
					m_ButtonUpgradeAvailable.SetControlState( CONTROL_STATE.NORMAL );
					Utilities.HideAllRecursively( m_ButtonUpgradeAvailable.gameObject, false );
				}
			}
			else
			{
				m_ButtonUpgradeAvailable.controlIsEnabled = true;
				m_ButtonUpgradeAvailable.SetControlState( CONTROL_STATE.NORMAL );
				Utilities.HideAllRecursively( m_ButtonUpgradeAvailable.gameObject, true );
			}
	    }
		if( null != m_UpgradeButtonHighlights )
		{
			for (int i=0; i<m_UpgradeButtonHighlights.Length; i++)
			{
				Utilities.HideAllRecursively(m_UpgradeButtonHighlights[i], isUpgradeAvailable);
			}
		}
	}

	private bool IsUpgradeAvailable()
	{
		// An upgrade needs a next level, a player level at least the next level's minimum, at
		// least one point, and CanBeUpgraded. For example, a player at level 5 cannot upgrade to a
		// next level whose minimum is 6, even with points.
		if( null != m_MyLoadout  && 
			null != m_MyPlayerNode &&
			null != m_MyLoadout.m_NextLevelLoadoutPrefab &&
			m_MyPlayerNode.Metrics.Level >= m_MyLoadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel &&
			m_MyPlayerNode.Metrics.UpgradePoints > 0 &&
			true == m_MyLoadout.CanBeUpgraded() )
		{
		    bool bIsAutoSpend = false;
		    // With auto-spend on, the manual upgrade is never offered, even when every other
		    // condition holds.
		    Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref bIsAutoSpend);
            return false == bIsAutoSpend;
		}
		return false;
	}

	private bool HasUpgradePoints()
	{
		// Like IsUpgradeAvailable but looser. It checks only for a next level and a spare point,
		// and ignores the level minimum, CanBeUpgraded and auto-spend.
		if ( null != m_MyLoadout && 
			 null != m_MyPlayerNode &&
			 null != m_MyLoadout.m_NextLevelLoadoutPrefab &&
			 m_MyPlayerNode.Metrics.UpgradePoints > 0 )
		{
			return true;
		}
		return false;
	}

	private void OnUpdateUpgradeButtons()
	{				
		// Unloading first clears m_IconLoaded. Without that, LoadLoadout would return at once and
		// keep the old loadout.
		UnLoadLoadout();
	
		LoadLoadout();
		
		if( null != m_GaugeCooldown )
		{
			// Red is the gauge color whenever the rebuild found no loadout.
			Color timerColor = Color.red;
			if( null != m_MyLoadout )
			{
				timerColor = m_MyLoadout.GetTimerColor();
			}
			m_GaugeCooldown.UpdateGaugeColor( timerColor );
		}
	}
	
	private void LoadLoadout()
	{
		if( m_IconLoaded )
			return;

		if( null != m_MyShipGameObject )
		{
			// connected to an actual ship
			Hardpoints hardPoints = m_MyShipGameObject.GetComponent<Hardpoints>();
			// With a live ship, the loadout comes from its Hardpoints. If that slot is empty, the
			// whole button is turned off.
			m_MyLoadout = hardPoints.GetLoadout( m_HardpointIndex );
			
			m_MyPerk = ( null != m_MyLoadout ) ? m_MyLoadout.GetComponent<Perk>() : null;
			
			if( null == m_MyLoadout )
			{
				// set inactive, no need to render this if there is nothing to render
				this.gameObject.SetActive( false );
				return;
			}
		}
		else if( null != m_MyPlayerNode )
		{
			// in menus, just do a basic initializaton based on the player metrics
			Ship shipPerfab = null;
			// Looks up the ship and weapon prefabs through broadcasts, using the metric indices.
			// If either is missing, m_MyLoadout stays null.
			Messenger<int,Ship>.BroadcastToAllListeners( MsgKeys.GetShipFromIndex, ref m_MyPlayerNode.Metrics.ShipType, ref shipPerfab );
			GameObject weaponPrefab = null;
			Messenger<int,GameObject>.BroadcastToAllListeners( MsgKeys.GetWeaponFromIndex, ref m_MyPlayerNode.Metrics.WeaponType, ref weaponPrefab );

			if( null != shipPerfab && null != weaponPrefab )
			{
				Weapon weapon = weaponPrefab.GetComponent<Weapon>();
				Hardpoints hardPoints = shipPerfab.GetComponent<Hardpoints>();

				int numShipLoadouts = hardPoints.m_LoadoutPrefabs.Length;
				int numWeaponLoadouts = weapon.m_Loadouts.Length;
				int numPerks = m_MyPlayerNode.m_Perks.Length;
				int numBoosts = m_MyPlayerNode.m_Boosts.Length;
				
				Loadout loadoutForUI = null;
				
				// Maps the combined index onto its source. For example, with 2 ship loadouts, 2
				// weapon loadouts and 2 perks, index 5 is perk entry 5-2-2=1, and index 6 is boost
				// entry 0.
				if( m_HardpointIndex < numShipLoadouts )
				{
					loadoutForUI = hardPoints.GetPrefabLoadout( m_HardpointIndex );
				}
				else if( m_HardpointIndex < numShipLoadouts + numWeaponLoadouts )
				{
					loadoutForUI = weapon.m_Loadouts[ m_HardpointIndex - numShipLoadouts ];
				}
				else if( m_HardpointIndex < numShipLoadouts + numWeaponLoadouts + numPerks )
				{
					int perkIndex = m_MyPlayerNode.m_Perks[ m_HardpointIndex - numShipLoadouts - numWeaponLoadouts ].Index;
					Messenger<int,Loadout>.BroadcastToAllListeners( "GetPerkFromIndex", ref perkIndex, ref loadoutForUI );
				}
				else if( m_HardpointIndex < numShipLoadouts + numWeaponLoadouts + numPerks + numBoosts )
				{
					int boostIndex = m_MyPlayerNode.m_Boosts[ m_HardpointIndex - numShipLoadouts - numWeaponLoadouts - numPerks ].Index;
					Messenger<int,Loadout>.BroadcastToAllListeners( "GetBoostFromIndex", ref boostIndex, ref loadoutForUI );
			
					// if this was a consumed, deactive the button
					if( null != loadoutForUI && m_LoadoutConsumed )
					{
						loadoutForUI.isConsumed = true;
						this.gameObject.SetActive( false );
					}
				}
				
				// Walks the upgrade chain from the base prefab up to the player's stored level for
				// this slot. For example, a stored level of 2 and a base at level 0 take two
				// steps, unless the chain ends sooner.
				int hpUpgradeLevel = m_MyPlayerNode.Metrics.GetLoadoutLevel( m_HardpointIndex );
				
				while( null != loadoutForUI && null != loadoutForUI.m_NextLevelLoadoutPrefab && loadoutForUI.GetUpgradeLevel() < hpUpgradeLevel )
				{ 
					loadoutForUI = loadoutForUI.m_NextLevelLoadoutPrefab;
				}
				
				m_MyLoadout = loadoutForUI;
				m_MyPerk = ( null != m_MyLoadout ) ? m_MyLoadout.GetComponent<Perk>() : null;
			}	
		}	
		
		if( null != m_MyLoadout )
		{
			UpdateIconAndTooltip();
			UpdateUpgrade();
			UpdateCharges();
			UpdateCooldown();
			// OnControlPreferencesChanged ignores its argument. The local variable exists only to
			// pass a ref, so the hotkey text and tooltip are refreshed.
			bool dummyState = false;	// dummy
			OnControlPreferencesChanged( ref dummyState );
		}
	}

	private void UnLoadLoadout()
	{
		if( null != m_MyIcon )
		{
			// The icon and tooltip are destroyed here. The loadout, perk and flags are reset, so
			// the next LoadLoadout builds them again.
			Destroy( m_MyIcon );
		}
		if( null != m_MyTooltip )
		{
			Destroy( m_MyTooltip.gameObject );
		}
		m_MyLoadout = null;
		m_MyPerk = null;
		
		m_IconLoaded = false;
		m_TooltipLoaded = false;		
		m_ConvertedMobileFont = false;
	}	
	
	private void OnControlPreferencesChanged( ref bool NewState )
	{
		if( null != m_MyLoadout )
		{
			if( null != m_MyTooltip )
			{
				m_MyTooltip.UpdateTooltipValues( m_MyLoadout, m_MyPlayerNode, m_HardpointIndex );
				UpdateTooltipFromWeb();
			}
			// Rewrites the hotkey label on the text and its children, since control settings can
			// change which key is shown.
			Utilities.UpdateTextOnParentAndChildren( m_HotkeyText, m_MyLoadout.GetHotkeyDisplayString( true, m_HardpointIndex ), false );
		}
	}
	
	private void OnLoadoutButtonHotkeyed( ref int Index )
	{
		// Hotkeys for other slots are ignored. For this slot, an upgrade button is used when it is
		// enabled; otherwise the hotkey acts as a tap.
		if( Index != m_HardpointIndex )
		{
		}
		else
		if (m_ButtonUpgradeAvailable != null)
		{
			if (m_ButtonUpgradeAvailable.controlIsEnabled)
			{
				OnLoadoutUpgrade();
			}
		}
		else
		{
			this.OnTAP();
		}
	}
	
	private void OnPlayerUpgradePointsAltered(ref int Upgrades)
	{
		CheckButtonStatus();
	}
	
	private void OnPlayerLoadoutUpgraded(ref int Loadout)
	{
		// isFirstLevel is true only when the current loadout's upgrade level is 0. A missing
		// loadout counts as not first.
		if( m_HardpointIndex == Loadout && null != m_UpgradeEffectPanel )
		{
			bool isFirstLevel = false;
			if( null != m_MyLoadout )
			{
				isFirstLevel = ( 0 == m_MyLoadout.GetUpgradeLevel() );
			}
			m_UpgradeEffectPanel.PlayEffect( isFirstLevel );
		}
	}	
	
	private void OnCheckCharges( ref Loadout FiringLoadout )
	{
		// Compares by reference, so only the exact loadout object shown here updates the charges
		// gauge.
		if( FiringLoadout == m_MyLoadout )
		{
			UpdateCharges();
		}
	}
	
	private void UpdateCharges()
	{
		if( null == m_MyLoadout || null == m_GaugeCharges )
			return;
		
		bool isUnlimited = false;
		int Charges = 0;
		m_MyLoadout.GetChargesInfo( ref isUnlimited, ref Charges );
		
		// The gauge shows when charges are unlimited or uses are limited. Limited uses show the
		// uses remaining; unlimited shows Charges.
		if( isUnlimited || m_MyLoadout.IsActiveUsesLimited() )
		{
			m_GaugeCharges.Hide( false );
			if (m_SpriteChargesPlate != null)
			{
				m_SpriteChargesPlate.Hide( false );
			}
			m_GaugeCharges.SetValue( ( false == isUnlimited ) ? m_MyLoadout.GetUsesRemaining() : Charges );
		}
		else
		{
			m_GaugeCharges.Hide(true);
			if (m_SpriteChargesPlate != null)
			{
				m_SpriteChargesPlate.Hide(true);
			}
		}
	}
	
	private void UpdateIconAndTooltip()
	{
		if( null == m_MyLoadout )
			return;
		
		// A perk with a web icon looks up its store option. An option ID of zero or less, or a
		// failed lookup, returns before any icon or tooltip is made.
		if( null != m_MyPerk && null != m_IconWeb )
		{
			int optionID = m_MyPerk.m_OptionID;
			if( optionID <= 0 ) return;
			
			QuavaVoAPIModels.Option storeFrontOption = new QuavaVoAPIModels.Option();
            if (!EndGamesAPIUtilities.GetOption(optionID, out storeFrontOption)) return;
			
			string imageUrl = GetImageUrl(storeFrontOption);
	        
			if (null != m_IconWeb && !string.IsNullOrEmpty(imageUrl))
			{
				// The image reloads only when the URL changes, so repeated rebuilds do not fetch
				// the same image again.
				if (m_IconWeb.m_URL != imageUrl)
				{
					m_IconWeb.LoadImage(imageUrl);
				}
				UpdateIconColor();
				m_IconLoaded = true;
			}
            if (null != m_UpgradeEffectPanel)
            {
                m_UpgradeEffectPanel.SetFromLoadout(storeFrontOption.Name, imageUrl);
            }
	        
			// The tooltip is built from the prefab first. The web name and description are then
			// applied over it.
			CreateTooltipFromLoadout();
			m_NameFromWeb = storeFrontOption.Name;
			m_DescriptionFromWeb = storeFrontOption.Description;
			UpdateTooltipFromWeb();
		}
		else if( null != m_MyPlayerNode && null != m_IconWeb )
		{
			int OptionID = -1;
			// Indices 0–1 use the ship's option and 2–3 the weapon's. Other indices keep -1.
			if( m_HardpointIndex < 2 )
			{
				OptionID = m_MyPlayerNode.Metrics.ShipOptionID;
			}
			else if( m_HardpointIndex < 4 )
			{
				OptionID = m_MyPlayerNode.Metrics.WeaponOptionID;
			}
			QuavaVoAPIModels.DragonShopDetail detail = null;
			// Uses the cached shop detail when one exists. Otherwise it starts a load, and
			// OnDragonShopDetailComplete applies the result later.
			Messenger<int, QuavaVoAPIModels.DragonShopDetail>.BroadcastToAllListeners("DrameLor:GetDragonShopDetail", ref OptionID, ref detail);
			if( null != detail )
			{
				SetDataFromDragonShopDetail( detail );
			}
			else
			{
				QuavaVoAPIModels.ResponseDelegate del = OnDragonShopDetailComplete;
				Messenger<int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonShopDetail", ref OptionID, ref del);
			}
		}
		else
		{
			GameObject iconPrefab = m_MyLoadout.GetIconPrefab();
			if( null != iconPrefab )
			{
				// The prefab icon is placed at the button's position minus m_IconOffset and
				// parented to the button, so UnLoadLoadout can destroy it.
				m_MyIcon = (UnityEngine.Object.Instantiate( iconPrefab, (this.transform.position - m_IconOffset), iconPrefab.transform.rotation ) as GameObject);
				m_MyIcon.transform.parent = this.transform;
				UpdateIconColor();
				m_IconLoaded = true;
			}
			else
			{
				Debug.LogWarning( "Loadout " + m_MyLoadout + " is missing a UI Icon prefab link.  Please set this in the Loadout component." );
			}
			
			CreateTooltipFromLoadout();
		}
	}
	
	private void OnDragonShopDetailComplete(object response)
	{
		QuavaVoAPIModels.DragonShopDetailsModel detailsModel = response as QuavaVoAPIModels.DragonShopDetailsModel;
		// Only the first detail in the response is used. A null or empty response changes nothing.
		if( null != detailsModel && null != detailsModel.Details && detailsModel.Details.Length > 0)
		{
			SetDataFromDragonShopDetail( detailsModel.Details[0] );
		}
	}
	
	
	private void ConvertFontForMobileTooltips()
	{
		if (m_ConvertedMobileFont == true)
			return;
		
		// The flag is set before the loop, so the conversion runs at most once until the loadout is
		// unloaded.
		m_ConvertedMobileFont = true;
		SpriteText[] Texts = m_MyTooltip.GetComponentsInChildren<SpriteText>();
		for (int x = 0; x < Texts.Length; x++)
		{
			// set the font asset and material to the mobile tooltip versions
			if (m_MobileSpriteFont != null && m_MobileFontMaterial != null)
			{
				SpriteText text = Texts[x];
				// Each text gets its own SpriteFont built from the mobile font asset, along with
				// the mobile material.
				SpriteFont ConvertedFont = new SpriteFont(m_MobileSpriteFont);
				text.SetFont(ConvertedFont, m_MobileFontMaterial);
			}
		}
	}
	
	
	private void CreateTooltipFromLoadout()
	{
		UITooltip tooltipPrefab = m_MyLoadout.GetTooltipPrefab();
		if( null != tooltipPrefab )
		{
			m_MyTooltip = (UnityEngine.Object.Instantiate( tooltipPrefab, this.transform.position, tooltipPrefab.transform.rotation ) as UITooltip);
			
			if (m_MobileToolTip != null)
			{
				// A mobile tooltip lives under the full-screen panel with its scale reset to 1, so
				// it gets no values here. A desktop tooltip is parented to the button, filled in,
				// and hidden until hover.
				m_MyTooltip.transform.parent = m_MobileToolTip.transform;
				m_MyTooltip.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				ConvertFontForMobileTooltips();
			}
			else
			{
				m_MyTooltip.transform.parent = this.transform;
			}

			if( null != m_MyTooltipOffset )
			{
				m_MyTooltip.transform.position = m_MyTooltipOffset.transform.position;
			}

			if (m_MobileToolTip == null)
			{
				m_MyTooltip.UpdateTooltipValues( m_MyLoadout, m_MyPlayerNode, m_HardpointIndex );
				
				m_MyTooltip.gameObject.SetActive( false );
			}
			
			m_TooltipLoaded = true;
		}
		else
		{
			Debug.LogWarning( "Loadout " + m_MyLoadout + " is missing a UI Tooltip prefab link.  Please set this in the Loadout component." );
		}
	}
	
	private void UpdateUpgrade()
	{
		if( null != m_MyLoadout && null != m_GaugeUpgradeLevel )
		{
			int UpgradeLevel = m_MyLoadout.GetUpgradeLevel();
			m_GaugeUpgradeLevel.SetValue( UpgradeLevel );
		}
	}
	
	private void UpdateCooldown()
	{
		if( null == m_MyLoadout || null == m_GaugeCooldown )
			return;
		
		// These are the live values. The two branches below override them.
		float TimeRemaining = m_MyLoadout.GetCooldownRemaining();
		float TotalTime = m_MyLoadout.GetTotalCooldown();
		bool IsElapsed = m_MyLoadout.GetIsCooldownElapsed();

		// After game over the gauge is zeroed and the last elapsed state is kept, so no elapsed
		// effect can play.
		if( m_GameOver )
		{
			TimeRemaining = 0.0f;
			TotalTime = 0.0f;
			IsElapsed = m_LastCooldownIsElapsed;
		}
		// by default only upgrades will have a cooldown in the MP front end UI
		// so even thought the loadout prefab is undefined, pretend it is here
		else if( null == m_MyShipGameObject && null != m_MyPlayerNode && ( 4 == m_HardpointIndex || 5 == m_HardpointIndex ) )
		{
			// In menus, slots 4 and 5 read perk entries 0 and 1. The time since the last death is
			// subtracted and the result clamped at zero. For example, a cooldown of 30 with death
			// at time 100 shows 20 at time 110.
			TimeRemaining = m_MyPlayerNode.m_Perks[ m_HardpointIndex - 4 ].CoolDown;
			if( m_MyPlayerNode.m_LastDiedTime > 0.0f )
			{
				TimeRemaining = Mathf.Max( TimeRemaining - ( Time.time - m_MyPlayerNode.m_LastDiedTime ), 0.0f );
			}

			TotalTime = m_MyLoadout.m_Cooldown;
			IsElapsed = TimeRemaining < Mathf.Epsilon;
		}

		m_GaugeCooldown.SetValue( TimeRemaining, TotalTime );
		
		if( false == m_LastCooldownIsElapsed && IsElapsed )
		{
			// play an effect
			BasicEffect.PlayEffect( this.gameObject, m_MyLoadout.m_CooldownElapsedEffect, null, false, -2 );
		}

		m_LastCooldownIsElapsed = IsElapsed;
	}
	
	private IEnumerator DisplayTooltip()
	{
		// The hover delay is skipped when an upgrade point could be spent, so the tooltip shows at
		// once.
		if( false == HasUpgradePoints() )
		{
			yield return new WaitForSeconds( m_TooltipDelay );
		}
		
		// Checked after the wait, so a pointer that has already left shows nothing.
		if( m_IsMouseOver && m_TooltipLoaded && null != m_MyTooltip )
		{
			m_MyTooltip.gameObject.SetActive( true );	
		}
	}
	
	private void HideTooltip()
	{
		StopCoroutine( "DisplayTooltip" );
		
		if( m_TooltipLoaded && null != m_MyTooltip && m_MobileToolTip == null )
		{
			m_MyTooltip.gameObject.SetActive( false );	
		}
	}
	
	private void SetDataFromDragonShopDetail( QuavaVoAPIModels.DragonShopDetail detail )
	{
		if( null == detail ) return;

		// Each detail holds a pair of sub-options, chosen by parity. For example, index 3 uses
		// sub-detail 1. A detail with too few entries changes nothing.
		int subOptionIndex = m_HardpointIndex % 2;
		if( subOptionIndex >= detail.SubDetails.Length )
			return;
		
		if( null != m_IconWeb )
		{
			if( m_IconWeb.m_URL != detail.SubDetails[subOptionIndex].ImageUrl )
			{
				m_IconWeb.LoadImage( detail.SubDetails[subOptionIndex].ImageUrl );
			}
			UpdateIconColor();
			m_IconLoaded = true;
		}
        if (null != m_UpgradeEffectPanel)
        {
            m_UpgradeEffectPanel.SetFromLoadout(detail.SubDetails[subOptionIndex].Name, detail.SubDetails[subOptionIndex].ImageUrl);
        }
        
		CreateTooltipFromLoadout();
		m_NameFromWeb = detail.SubDetails[subOptionIndex].Name;
		m_DescriptionFromWeb = detail.SubDetails[subOptionIndex].ShortDescription;
		UpdateTooltipFromWeb();
	}
	
	private void UpdateTooltipFromWeb()
	{
		if( null != m_MyTooltip )
		{
			if( null != m_NameFromWeb )
			{
				// The name is shown with the loadout's upgrade level, or 0 when there is no
				// loadout.
				m_MyTooltip.UpdateTooltipName( m_NameFromWeb, ( null != m_MyLoadout ) ? m_MyLoadout.m_UpgradeLevel : 0 );
			}
				
			if( null != m_DescriptionFromWeb )
			{
				m_MyTooltip.UpdateTooltipDescription( m_DescriptionFromWeb );
			}
		}
	}
	
	private void UpdateIconColor()
	{
		if( null == m_MyLoadout )
			return;

		// Placeholder loadouts are tinted a dark gray at one quarter of full brightness. Real ones
		// use white.
		Color nextColor = ( false == m_MyLoadout.m_IsPlaceholder ) ? Color.white : new Color( 0.25f, 0.25f, 0.25f, 1.0f );
				if( null != m_IconWeb )
		{
			m_IconWeb.EndColor = nextColor;
		}
		if( null != m_MyIcon )
		{
			PackedSprite sprite = m_MyIcon.GetComponent<PackedSprite>();
			if( null != sprite )
			{
				sprite.Color = nextColor;
			}
		}		
	}
	
	private string GetImageUrl(QuavaVoAPIModels.Option optionForImage)
	{
		if (this.m_UseThumbnailWebImage)
		{
			return optionForImage.ThumbnailUrl;
		}
		else
		{
			return optionForImage.ImageUrl;
		}
	}
	
	protected void UpdateExclusiveOver()
	{
		// not exclusive
		if( false == m_ExclusiveOver || m_FiringOnPress || false == UIManager.Exists() || UIManager.instance.uiCameras.Length == 0 )
			return;

		bool collisionDetected = false;

		// Without touch, a held left mouse button counts as one touch and the mouse position is
		// used; otherwise there are none.
		int touchCount = ( m_ProcessTouch ) ? Input.touchCount : ( ( Input.GetMouseButton(0) ) ? 1 : 0 );
		for( int i = 0; i < touchCount; i++ )
		{
			Vector3 popScreenPosition = GetTouchPosition(i);
					
			// get a ray from camera through the world			
			Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay( popScreenPosition );			

			// check Raycast
			RaycastHit hitInfo;		
			// A ray from the first UI camera through each touch is tested only against this
			// button's own collider.
			if( m_Collider.Raycast( ray, out hitInfo, Mathf.Infinity ) )
			{
				collisionDetected = true;
				break;
			}
		}
		
		if( collisionDetected )
		{
			// Fires once on the first frame of contact. Later frames of the same contact return
			// here.
			if( m_FiringExclusiveOver )
			{
				// already fired
				return;
			}
			if( false == m_TapToFire )
			{
				// Without tap-to-fire, the upgrade request goes out on every frame of contact
				// until m_FiringExclusiveOver is set. In this branch it never is set.
				if( IsUpgradeAvailable() )
				{
					Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_HardpointIndex );
				}
			}
			else
			if( null != m_MyShipGameObject )
			{
				bool isInShowTooltipMode = false;
				Messenger<bool>.BroadcastToAllListeners("GetIsInShowTooltipMode", ref isInShowTooltipMode );
				
				bool IsScoreboardVisible = false;
				Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref IsScoreboardVisible );

				if( false == IsScoreboardVisible && false == isInShowTooltipMode )
				{
					FireLoadout( /*fire*/true, m_MyShipGameObject );
					m_FiringExclusiveOver = true;
				}
			}
		}
		else
		{
			// stop firing
			if( m_FiringExclusiveOver && m_TapToFire && null != m_MyShipGameObject )
			{
				FireLoadout( /*fire*/false, m_MyShipGameObject );
				m_FiringExclusiveOver = false;
			}
		}
	}
	
	protected Vector3 GetTouchPosition( int touchIndex )
	{
		Vector3 position;
		if( m_ProcessTouch )
		{
			Vector2 pos = Input.GetTouch(touchIndex).position;
			position = new Vector3( pos.x, pos.y, 0.0f );
		}
		else
		{
			position = Input.mousePosition;
		}
		
		// The position is adjusted in place by this call before it is returned for raycasting.
		RealDUtilities.GetStereoscopicCameraScreenPosition( ref position );
		
		return position;
	}
}
