/*
 * Links the local player to input handling and turns per-frame keys, wheel input and incoming
 * messages into broadcast messages. Its state is driven by messages received after OnEnable.
 * Loading a local player attaches a new input handler instance and ends dead mode. StartDeadInput
 * begins a repeating ChangePOI that steps the camera through the dead team's points of interest
 * until a player loads with a handler prefab set, a game-over kill triggers, or a direct move
 * request cancels it. When upgrade points change to a positive amount and auto-spend is on, it
 * picks one loadout or the ship to upgrade and broadcasts that choice.
 */
using UnityEngine;
using System;
using static Constants;

public class InputHandlerManager : MonoBehaviour 
{
	/// <summary>
	/// Cloned once per loaded local player and parented under it. When it is null, a loaded player
	/// gets no handler, and the grayscale, lock and POI cleanup in OnLocalPlayerLoaded is skipped.
	/// </summary>
	public InputHandler m_InputHandlerPrefabToAttach = null;
	/// <summary>
	/// Seconds before the first ChangePOI call and between repeats while in dead mode.
	/// </summary>
	public float m_TimeBeforeSwitchingPOI = 3.0f;
	
	private InputHandler m_InputHandlerInstance = null;
	/// <summary>
	/// -1 means no dead team, and ChangePOI does nothing until OnStartDeadInput sets a team.
	/// </summary>
	private int m_DeadTeam = -1;
	/// <summary>
	/// Starts true, so before any local player loads the wheel zoom ignores whether the pointer is
	/// over UI. The value is also broadcast as the POI grayscale flag.
	/// </summary>
	private bool m_DeadInput = true;
	/// <summary>
	/// Kept so it can be re-sent to a player that loads after the lock message arrived. It also
	/// gates the home and potion hotkeys.
	/// </summary>
	private bool m_ControlsLocked = false;
	/// <summary>
	/// Other objects read and change this through the GetMobileControls and SetMobileControls
	/// messages.
	/// </summary>
	private bool m_UseMobileControls = false;
	/// <summary>
	/// Set only in Awake; no message changes it.
	/// </summary>
	private bool m_AutoSpendUpgradePoints = false;
	/// <summary>
	/// -1 means no tutorial restriction. A value of 0 or more names the upgrade tried first when
	/// auto-spending, with 4 handled as the ship.
	/// </summary>
	private int m_TutorialUpgradeRestriction = -1;
	
	
	void Awake() 
	{
		// Mobile-style controls are on for mobile platforms, the WIIU platform, or when
		// click-to-move is enabled in settings.
		m_UseMobileControls = (PlatformExtraInfo.IsMobile() || PlatformExtraInfo.GetPlatform () == PlatformExtraInfo.Platform.WIIU) || GlobalSettings.GetClickToMove();
		m_AutoSpendUpgradePoints = PlatformExtraInfo.IsMobile();
	}
	
	void OnEnable()
	{
		// Each listener added here is removed with the same key and handler in OnDisable, so the
		// two lists must be kept in step.
		Messenger<GameObject>.AddListener(gameObject, "LocalPlayerLoaded", OnLocalPlayerLoaded);
		Messenger<GameObject>.AddListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);
		Messenger<int>.AddListener(gameObject, "StartDeadInput", OnStartDeadInput);
		Messenger<bool>.AddListener(gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
		Messenger.AddListener(gameObject, MsgKeys.RequestMoveNextTeamPOI, OnRequestMoveNextTeamPOI);
		Messenger<GameObject>.AddListener(gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
		Messenger<bool>.AddListener(gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
		Messenger<bool>.AddListener(gameObject, MsgKeys.GetMobileControls, OnGetMobileControls);
		Messenger<bool>.AddListener(gameObject, "IsAutoSpendUpgradePoints", OnIsAutoSpendUpgradePoints);
		Messenger<int>.AddListener(gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);
		Messenger<int>.AddListener(gameObject, "LocalPlayerUpgradePointsAltered", OnLocalPlayerUpgradePointsAltered);
	}

	void OnDisable()
	{
		Messenger<GameObject>.RemoveListener(gameObject, "LocalPlayerLoaded", OnLocalPlayerLoaded);
		Messenger<GameObject>.RemoveListener(gameObject, "LocalPlayerRemoved", OnLocalPlayerRemoved);
		Messenger<int>.RemoveListener(gameObject, "StartDeadInput", OnStartDeadInput);
		Messenger<bool>.RemoveListener(gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
		Messenger.RemoveListener(gameObject, MsgKeys.RequestMoveNextTeamPOI, OnRequestMoveNextTeamPOI);
		Messenger<GameObject>.RemoveListener(gameObject, "KillGameOverTriggered", OnKillGameOverTriggered);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetMobileControls, OnGetMobileControls);
		Messenger<bool>.RemoveListener(gameObject, "IsAutoSpendUpgradePoints", OnIsAutoSpendUpgradePoints);
		Messenger<int>.RemoveListener(gameObject, "TutorialUpgradeRestriction", OnTutorialUpgradeRestriction);
		Messenger<int>.RemoveListener(gameObject, "LocalPlayerUpgradePointsAltered", OnLocalPlayerUpgradePointsAltered);
	}
	
	
	void Update() 
	{
		HandleGlobalInput();
	}

	
	/// <summary>
	/// Ends dead mode even when no handler prefab is set. Only with a prefab does it attach a
	/// handler, replay a lock, clear grayscale and stop the POI cycle.
	/// </summary>
	private void OnLocalPlayerLoaded(ref GameObject localPlayer)
	{
		// reset dead input flag.
		m_DeadInput = false;
		
		if(null != m_InputHandlerPrefabToAttach)
		{
			m_InputHandlerInstance = Instantiate(m_InputHandlerPrefabToAttach) as InputHandler;
			m_InputHandlerInstance.m_GameObjectToControl = localPlayer;
			m_InputHandlerInstance.transform.parent = localPlayer.transform;
			
			// if sending controls locked message already happened somehow, send it again	
			if(m_ControlsLocked == true)
			{
				// A lock that arrived before this player existed is replayed so the newly loaded
				// player also receives it.
				Messenger<bool>.Broadcast(localPlayer, "SetPlayerControlsLocked", ref m_ControlsLocked);
			}
			
			// m_DeadInput is false at this point, so this turns the POI grayscale off.
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.GrayscalePOI, ref m_DeadInput);
			
			// cancel pending poi changes
			CancelInvoke("ChangePOI");
		}
	}
	
	
	private void OnLocalPlayerRemoved(ref GameObject localPlayer)
	{
		if(null != m_InputHandlerInstance)
		{
			Destroy(m_InputHandlerInstance);
			// Cleared so a later removal without a new load does nothing.
			m_InputHandlerInstance = null;
		}
	}
	
	
	// @description Handler for "StartDeadInput" message.  Sets the local player into "dead" input mode (POI cycles).
	// @team Player's team.
	private void OnStartDeadInput(ref int team)
	{
		m_DeadTeam = team;
		m_DeadInput = true;
		
		// Broadcast with true to grayscale the POI while dead.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GrayscalePOI, ref m_DeadInput);
		
		// The first call comes after m_TimeBeforeSwitchingPOI seconds and then repeats at that
		// interval. With the default 3.0, the camera moves at 3 s, 6 s, 9 s and so on until
		// cancelled.
		InvokeRepeating("ChangePOI", m_TimeBeforeSwitchingPOI, m_TimeBeforeSwitchingPOI);
		
	}
	//! End Method OnStartDeadInput
	
	
	private void OnSetPlayerControlsLocked(ref bool locked)
	{
		m_ControlsLocked = locked;
	}
	
	
	// @description Handler for "RequestMoveNextTeamPOI" message.  Requests that the camera move to the next team poi now, overriding any pending camera move.
	private void OnRequestMoveNextTeamPOI()
	{
		// Cancelling first ends the repeating cycle, so ChangePOI sees no pending invoke and
		// passes true as its flag.
		CancelInvoke("ChangePOI");
		
		ChangePOI();
	}
	//! End Method OnRequestMoveNextTeamPOI
	
	
	// desc/ on recieving KillGameOverTriggered, pending POI changes are cancelled
	private void OnKillGameOverTriggered(ref GameObject killTrigger)
	{
		CancelInvoke("ChangePOI");
	}
	
	
	// @description Message handler from other objects to change the control mode.
	// @enabled Whether mobile mode should be enabled or not.
	private void OnSetMobileControls(ref bool enabled)
	{
		m_UseMobileControls = enabled;
	}
	//! End Method OnSetMobileControls
	
	
	// @description Message handler from other objects to grab the value of mobile control enabled.
	// @enabled Output parameter of whether mobile control mode is toggled or not.
	private void OnGetMobileControls(ref bool enabled)
	{
		// Answers a query: the caller passes a bool by ref and reads it back after the broadcast.
		enabled = m_UseMobileControls;
	}
	//! End Method OnGetMobileControls
	
	
	private void OnIsAutoSpendUpgradePoints(ref bool autospend)
	{
		autospend = m_AutoSpendUpgradePoints;
	}
	
	
	private void OnTutorialUpgradeRestriction(ref int restriction)
	{
		m_TutorialUpgradeRestriction = restriction;
	}
	
	
	private void OnLocalPlayerUpgradePointsAltered(ref int points)
	{
		// Does nothing unless auto-spend is on and the new point total is positive.
		if(m_AutoSpendUpgradePoints == false || points <= 0)
		{
			return;
		}

		PlayerNode localPlayerNode = null;
		
		// Filled in by whichever listener answers. If none answers, it stays null and the method
		// ends.
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref localPlayerNode);
		
		if(localPlayerNode == null)
		{
			return;
		}
		
		// The tutorial restriction is tried first. If its target can't be upgraded yet, control
		// falls through to the general lowest-level choice.
		if(m_TutorialUpgradeRestriction >= 0)
		{
			// Restriction 4 is treated as the ship rather than as a loadout slot.
			if(m_TutorialUpgradeRestriction == 4)
			{
				ShipUpgradePackage shipUpgrade = Utilities.GetShipUpgradeForPlayer(localPlayerNode);
				
				if(null != shipUpgrade && null != shipUpgrade.m_NextUpgradePackagePrefab)
				{
					Messenger.BroadcastToAllListeners("SendShipUpgraded");
					
					return;
				}
			}
			else
			{
				Loadout loadout = Utilities.GetLoadoutForPlayer(localPlayerNode, m_TutorialUpgradeRestriction);
				
				// CanBeUpgraded is checked before the next level's prefab is read, and the
				// player's level must reach that prefab's minimum.
				if(null != loadout && true == loadout.CanBeUpgraded() && localPlayerNode.Metrics.Level >= loadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
				{
					Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref m_TutorialUpgradeRestriction);
					
					return;
				}
			}
		}
		
		// -1 means nothing upgradable was found; 10 is used below to mark the ship as the choice.
		int loadoutTypeToUpgrade = -1;
		int lowestLevel = int.MaxValue;
		
		// Picks the upgradable slot with the strictly lowest level, so ties keep the lower index.
		// Example: levels 2, 1, 3, 1, all upgradable, give slot 1 at level 1. A lower slot that
		// can't be upgraded is skipped and doesn't lower the bar.
		for(int i = 0; i < 4; ++i)
		{
			int loadoutLevel = localPlayerNode.Metrics.GetLoadoutLevel(i);
			
			if(loadoutLevel < lowestLevel)
			{
				Loadout loadout = Utilities.GetLoadoutForPlayer(localPlayerNode, i);
				
				if(null != loadout && true == loadout.CanBeUpgraded() && localPlayerNode.Metrics.Level >= loadout.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
				{
					lowestLevel = loadoutLevel;
					loadoutTypeToUpgrade = i;
				}
			}
		}
		
		int shipLevel = localPlayerNode.Metrics.ShipLevel;
		
		// The ship wins only when its level is strictly below the best slot found; for example,
		// ship 0 beats slot level 1. With no upgradable slot, lowestLevel is still int.MaxValue,
		// so any upgradable ship is chosen.
		if(shipLevel < lowestLevel)
		{
			ShipUpgradePackage shipUpgrade = Utilities.GetShipUpgradeForPlayer(localPlayerNode);
				
			if(null != shipUpgrade && null != shipUpgrade.m_NextUpgradePackagePrefab)
			{
				lowestLevel = shipLevel;
				loadoutTypeToUpgrade = 10;
			}
		}

		if(loadoutTypeToUpgrade < 0)
		{
			return;
		}
		else if(loadoutTypeToUpgrade == 10)
		{
			Messenger.BroadcastToAllListeners("SendShipUpgraded");
		}
		else
		{
			Messenger<int>.BroadcastToAllListeners("SendLoadoutUpgraded", ref loadoutTypeToUpgrade);
		}
	}
	
	
	// @description Changes the POI to the next one of the dead player's team.
	private void ChangePOI()
	{
		// Runs only in dead mode with a team set.
		if(true == m_DeadInput && -1 != m_DeadTeam)
		{
			// True when no repeating invoke is pending, as after OnRequestMoveNextTeamPOI cancels
			// it. False on calls made by InvokeRepeating itself.
			bool repeat = !IsInvoking("ChangePOI");

			Messenger<int, bool>.BroadcastToAllListeners(MsgKeys.MoveNextTeamPOI, ref m_DeadTeam, ref repeat);
		}
	}
	//! End Method ChangePOI
	
	
	private void HandleGlobalInput()
	{
		// Mobile platforms get no global hotkeys, no screenshots and no wheel zoom.
		if(PlatformExtraInfo.IsMobile() == true)
		{
			return;
		}
				
		if(InputAdapter.GetKeyDown(KeyBindID.KeyTakeScreenshot))
		{
			// The timestamp runs to ten-thousandths of a second so shots taken in quick succession
			// get different names.
			string filename = "screenshot_" + System.DateTime.Now.ToString("yyyy-MM-dd_HH-mm-ss-ffff") + ".png";
			Application.CaptureScreenshot(filename);
			Debug.Log("Screenshot Taken: " + filename);
		}
		
		bool isTyping = false;
		// The screenshot key above still works while typing in chat. Everything below is skipped
		// so typed characters don't trigger hotkeys.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref isTyping);
		if(isTyping == true)
		{
			return;
		}
		
		if(InputAdapter.GetKeyDown(KeyBindID.KeyHelp))
		{
			Messenger.BroadcastToAllListeners("ToggleHUDHelp");
		}
		
		 
		// Wheel zoom is allowed while dead, when no UI manager exists, or when pointer 0 isn't
		// over UI.
		if(m_DeadInput == true || UIManager.Exists() == false || UIManager.instance.DidPointerHitUI(0) == false)
		{
			float scroll = Input.GetAxis("Mouse ScrollWheel");
			if(scroll != 0.0f)
			{
				Vector3 mpos = RealDUtilities.GetStereoscopicCameraMousePosition();
				// Zooms only when the mouse position lies inside the screen rectangle.
				if(mpos.x >= 0 && mpos.x < Screen.width && mpos.y >= 0 && mpos.y < Screen.height)
				{
					Messenger<float>.BroadcastToAllListeners("ZoomCamera", ref scroll);
				}
			}		
		}

		// Dedicated upgrade keys map to loadout slots 0 to 3 and to the hull, regardless of the
		// control lock.
		if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeDragonPrimary))
		{
			int loadout = 0;
			Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
		}
		
		if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeDragonSecondary))
		{
			int loadout = 1;
			Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
		}
		
		if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeWeaponPrimary))
		{
			int loadout = 2;
			Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
		}
		
		if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeWeaponSecondary))
		{
			int loadout = 3;
			Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
		}
		
		if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeHull))
		{
			Messenger.BroadcastToAllListeners("ShipUpgradeButtonHotkeyed");
		}
		
		
		// Holding the modifier turns the four fire keys into the same slot 0 to 3 upgrade hotkeys.
		if(InputAdapter.GetKey(KeyBindID.KeyJoystickUpgradeButtonModifier))
		{
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFireDragonPrimary))
			{
				int loadout = 0;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
			
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFireDragonSecondary))
			{
				int loadout = 1;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
			
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFireWeaponPrimary))
			{
				int loadout = 2;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
			
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFireWeaponSecondary))
			{
				int loadout = 3;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
			
			if(InputAdapter.GetKeyDown(KeyBindID.KeyUpgradeHull))
			{
				Messenger.BroadcastToAllListeners("ShipUpgradeButtonHotkeyed");
			}
		}
		
		// The home and potion keys send slots 6, 7 and 8 only while controls aren't locked.
		if(m_ControlsLocked == false)
		{
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFireHome))
			{
				int loadout = 6;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
		
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFirePotionPrimary))
			{
				int loadout = 7;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
		
			if(InputAdapter.GetKeyDown(KeyBindID.KeyFirePotionSecondary))
			{
				int loadout = 8;
				Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref loadout);
			}
		}
	}
}
