using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;

/// <summary>
/// Per-player component that turns a ship's achievement options into AchievementTrigger components
/// on this object.
/// </summary>
public class AchievementLoader : uLink.MonoBehaviour {

	private int							m_ShipOptionID				= -1;

	private PlayerNode					m_PlayerNode;

	private AchievementList				m_AchievementList;

	private Dictionary<int, Option>		m_AchievementOptions;
	private Dictionary<int, UserOption>	m_PlayerOptions;

	public bool			m_DEBUGLoadAllAchievements					= false;

	private bool		m_ResetRepeatables;

	//--------------------------------------------------------------------------------
	public IEnumerator Start() {

		// Validate
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) {

			// An entire frame has to pass for the uLink.Network values to update?
			yield return null;
		
			Invoke("InitializeAchievements", 0.01f);
		}
	}

	//--------------------------------------------------------------------------------
	public void SetPlayerNode(PlayerNode node) {
		// node.Metrics must be set. The ship ID is captured here, so a ship change needs another
		// call.
		m_PlayerNode		= node;
		m_ShipOptionID		= node.Metrics.ShipOptionID;
	}

	//--------------------------------------------------------------------------------
	public void InitializeAchievements() {

		// Get the achievement list (from another script so we don't need to load it constantly)
		Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref m_AchievementList);

		if (null == m_AchievementList) {
			Debug.LogWarning("Error initing achievements: need an AchievementList somewhere");
			return;
		}

		// We did not have the owner passed in via a method call (ie, AchievementKeeper.cs)
		if (m_PlayerNode == null) {
			if (networkView == null || NetworkObject.sm_Self == null) {
				Debug.LogWarning("Error initing achievements: need a uLink.NetworkView component on the ship, or missing NetworkObject.");
				return;
			}

			// Fetch the Playernode from the playerdataloader if it's client-side
			PlayerNode PlayernodeRef = null;
			Messenger<PlayerNode>.Broadcast(gameObject, "GetPlayerNode", ref PlayernodeRef, true);

			if (PlayernodeRef == null) {
				Debug.LogWarning("Error initing achievements: unable to find PlayerNode");
				return;
			}

			SetPlayerNode(PlayernodeRef);
		}

		// The server reads options off the player node; clients ask the backend messenger.
		if (uLink.Network.isServerOrCellServer) {
			m_PlayerOptions		= m_PlayerNode.m_PlayerOptions;
		} else {
			Messenger<Dictionary<int, UserOption>>.BroadcastToAllListeners("DrameLor:GetUserOptions", ref m_PlayerOptions);
		}

		// If we still can't get the options, break out of the function
		if (m_PlayerOptions != null) {
			GameObject DefaultTarget	= gameObject;
			Messenger<int, GameObject>.BroadcastToAllListeners("LoadAchievementsForShip", ref m_ShipOptionID, ref DefaultTarget);
		} else {
			Debug.Log("Had a null playeroptions: " + this);
		}

	}

	//--------------------------------------------------------------------------------
	void OnEnable() {
		Messenger<Dictionary<int, Option>>.AddListener(gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded);
		Messenger.AddListener(gameObject, "AchievementResetRepeatableProgress", OnAchievementResetRepeatableProgress);
		Messenger<int, bool>.AddListener(gameObject, "DoServerUIAchievement", OnDoServerUIAchievement);		// Serverside messaging to trigger RPC achievement
	}

	//--------------------------------------------------------------------------------
	void OnDisable() {
		Messenger<Dictionary<int, Option>>.RemoveListener(gameObject, "ShipAchievementsLoaded", OnShipAchievementsLoaded);
		Messenger.RemoveListener(gameObject, "AchievementResetRepeatableProgress", OnAchievementResetRepeatableProgress);
		Messenger<int, bool>.RemoveListener(gameObject, "DoServerUIAchievement", OnDoServerUIAchievement);
	}

	//--------------------------------------------------------------------------------
	void OnDoServerUIAchievement(ref int ListIndex, ref bool FirstTime) {

		if (m_PlayerNode != null && uLink.Network.isServerOrCellServer && m_PlayerNode.m_IsBot == false && m_PlayerNode.IsDisconnected() == false && NetworkObject.sm_Self != null) {
			NetworkManager.RPC(NetworkObject.sm_Self.networkView, "RPCClientDoAchievement", m_PlayerNode.m_NetworkPlayer, ListIndex, FirstTime);
		}
	}

	//--------------------------------------------------------------------------------
	void OnShipAchievementsLoaded(ref Dictionary<int, Option> OptionsDict) {

		// Get the reference
		m_AchievementOptions			= OptionsDict;

		// If we are a client then no one else is cool to do anything
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) {
			return;
		}

		// Load up the options
		bool bLoadFresh					= (uLink.Network.isClient == false || uLink.Network.status != uLink.NetworkStatus.Connected) && (uLink.Network.isServerOrCellServer == false);
		Dictionary<int, UserOption> ShipUserOptions	= EndGamesAPI.GetUserOptionChildren(m_ShipOptionID, ref m_PlayerOptions);

		// Get the gamemode as well
		GameMode.GameModeEnum CurrentGameMode	= GameMode.GameModeEnum.All;
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref CurrentGameMode);

		// Iterate through the options
		foreach (KeyValuePair<int, Option> SingleOption in m_AchievementOptions) {
			int OptionID				= SingleOption.Key;
			Option OptionDesc			= SingleOption.Value;

			// Skip if not our ship achievement options, or if not either all gamemode or a specific gamemode
			if (OptionDesc.ParentOptionID != m_ShipOptionID && (OptionDesc.HasExtra(GameMode.GameModeEnum.All.ToString()) == false && OptionDesc.HasExtra(CurrentGameMode.ToString()) == false)) {
				continue;
			}

			// Try to get the userOption, or else make up the default
			UserOption OptionUser		= null;
			// A missing record falls back to the full player options, then to a fresh UserOption.
			// Either way it is added to ShipUserOptions.
			if (ShipUserOptions.TryGetValue(OptionID, out OptionUser) == false) {
				if (m_PlayerOptions.TryGetValue(OptionID, out OptionUser) == false) {
					OptionUser 			= new UserOption(OptionID);
				}

				ShipUserOptions.Add(OptionID, OptionUser);
			}

			// Make it a copy so the world is ok
			OptionUser					= new UserOption(OptionUser);

			// Skip completed unless repeatable or debugging
			if (OptionUser.Progress == UserOption.s_ProgressCompleted && !OptionDesc.IsRepeatable && !m_DEBUGLoadAllAchievements) {
				continue;
			}

			// DEBUG: Reset achievement state to zero
			if (m_DEBUGLoadAllAchievements && OptionUser.Progress == UserOption.s_ProgressCompleted) {
				OptionUser.Progress = 0.0f;
			}

			// Reset repeatable achievement state to zero
			if ((bLoadFresh || m_ResetRepeatables) && OptionDesc.IsRepeatable) {
				OptionUser.Progress = 0.0f;
			}

			// "Match" achievements always start at zero progress
			if (OptionDesc.HasExtra("matchReset")) {
				OptionUser.Progress = 0.0f;
			}

			// Get the achievement visuals
			Achievement AchVisual			= m_AchievementList.GetAchievementFromOption((Constants.Achievements) OptionID);
			// Options with no matching Achievement in the list get no trigger.
			if (AchVisual != null) {

				// Create an achievement trigger object for the achievement and load it dynamically
				AchievementTrigger NewTrigger	= gameObject.AddComponent<AchievementTrigger>();

				// Init it
				if (NewTrigger != null) {
					NewTrigger.InitDynamic( m_PlayerNode, AchVisual, OptionDesc, OptionUser);
				}
			}
		}

		// Turn off
		m_ResetRepeatables 				= false;
	}

	//--------------------------------------------------------------------------------
	void OnAchievementResetRepeatableProgress() {
		AchievementResetRepeatableProgress();
	}

	//--------------------------------------------------------------------------------
	public void AchievementResetRepeatableProgress() {
		m_ResetRepeatables				= true;
	}

}
