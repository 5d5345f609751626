using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// The lobby's side of the room selections: ships, weapons, avatars, their skins, ops, boosts,
/// tech and the ready state. The client asks with the Client* RPCs; the lobby answers the peers
/// that may see the choice with SelectShip/SelectWeapon/... or the asker alone with the *Fail RPC.
/// Selections are indices into the ship, weapon and avatar lists; ops are option IDs.
/// </summary>
public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	#region Client Selection RPCs

	[RPC]
	private void ClientSelectShip(int index, uLink.NetworkP2PMessageInfo info)
	{
		ShipSelect(SelectionType.Ship, index, info.sender);
	}

	[RPC]
	private void ClientSelectWeapon(int index, uLink.NetworkP2PMessageInfo info)
	{
		ShipSelect(SelectionType.Weapon, index, info.sender);
	}

	[RPC]
	private void ClientSelectAvatar(int index, uLink.NetworkP2PMessageInfo info)
	{
		ShipSelect(SelectionType.Avatar, index, info.sender);
	}

	[RPC]
	private void ClientSelectSkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
	{
		SkinSelect(SelectionType.Ship, skinIndex, info.sender);
	}

	[RPC]
	private void ClientSelectWSkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
	{
		SkinSelect(SelectionType.Weapon, skinIndex, info.sender);
	}

	[RPC]
	private void ClientSelectASkin(int skinIndex, uLink.NetworkP2PMessageInfo info)
	{
		SkinSelect(SelectionType.Avatar, skinIndex, info.sender);
	}

	[RPC]
	private void ClientSelectOp(int opID, int slot, uLink.NetworkP2PMessageInfo info)
	{
		ClientInfo client;
		if (!GetClientInAnyList(info.sender, out client))
		{
			return;
		}

		// -1 empties the slot. An op is an option ID the account must own, unless it is free.
		if (slot < 0 || slot >= client.SelectedOps.Length || !IsInSelectionRoom(client) || !PlayerCanUseOption(client, opID, m_AllowDeveloperOnlyOps))
		{
			RPCtoPeer("SelectOpFail", info.sender, slot);
			return;
		}

		client.SelectedOps[slot] = opID;
		RPCtoPeer("SelectOps", GetSelectionPeers(client, false), client.ID, client.SelectedOps);
	}

	[RPC]
	private void ClientSelectBoost(int boostIndex, int slot, uLink.NetworkP2PMessageInfo info)
	{
		ClientInfo client;
		if (!GetClientInAnyList(info.sender, out client))
		{
			return;
		}

		// The client has no boost fail RPC: a refused boost gets the boosts the lobby holds sent
		// back, which puts the client's slots back as they were.
		if (slot < 0 || slot >= client.SelectedBoosts.Length || boostIndex < -1 || !IsInSelectionRoom(client))
		{
			RPCtoPeer("SelectBoosts", info.sender, client.ID, client.SelectedBoosts);
			return;
		}

		client.SelectedBoosts[slot] = boostIndex;
		RPCtoPeer("SelectBoosts", GetSelectionPeers(client, false), client.ID, client.SelectedBoosts);
	}

	[RPC]
	private void ClientSelectTech(string techLoadout, uLink.NetworkP2PMessageInfo info)
	{
		ClientInfo client;
		if (!GetClientInAnyList(info.sender, out client))
		{
			return;
		}

		// Tech is kept for the match server (ServerPlayerInfo.SelectedTech); no one else is told.
		if (!IsInSelectionRoom(client))
		{
			RPCtoPeer("SelectTechFail", info.sender, techLoadout);
			return;
		}

		client.SelectedTech = techLoadout;
	}

	[RPC]
	private void ClientReady(uLink.NetworkP2PMessageInfo info)
	{
		// The client only ever asks to become ready.
		SetReady(true, info.sender);
	}

	#endregion

	#region Selection

	/// <summary>
	/// Selects a ship, weapon or avatar by index for the client on this peer. While the account is
	/// being reloaded (UserInfoWaitCounter above 0) the choice waits in PendingShipSelection and is
	/// applied when the reload finishes. A refused choice gets the Fail RPC of its type.
	/// </summary>
	private void ShipSelect(SelectionType sel, int index, uLink.NetworkPeer peer)
	{
		ClientInfo client;
		if (!GetClientInAnyList(peer, out client))
		{
			return;
		}

		if (client.UserInfoWaitCounter > 0)
		{
			client.PendingShipSelection[(int)sel] = index;
			return;
		}

		client.PendingShipSelection[(int)sel] = -1;

		if (!IsInSelectionRoom(client) || !PlayerCanUseShip(sel, client, index, true))
		{
			RPCtoPeer(c_RPCSendSelectionFail[(int)sel], peer);
			return;
		}

		client.SelectedShip[(int)sel] = index;
		// Skins belong to the previous selection, so the default skin comes back.
		client.SelectedSkin[(int)sel] = -1;
		RPCtoPeer(c_RPCSendSelection[(int)sel], GetSelectionPeers(client, false), client.ID, index, client.GetMasteryLevel(sel));

		if (sel == SelectionType.Weapon)
		{
			// The weapon's forge loadout decides its forged skin, which goes out after the weapon.
			client.ForgeLoadout = client.GetSelectedForgeLoadout();
			AutoSelectWeaponSkin(client);
		}
	}

	/// <summary>
	/// Selects a skin of the current ship, weapon or avatar; -1 is the default skin.
	/// </summary>
	private void SkinSelect(SelectionType sel, int skinIndex, uLink.NetworkPeer peer)
	{
		ClientInfo client;
		if (!GetClientInAnyList(peer, out client))
		{
			return;
		}

		if (client.UserInfoWaitCounter > 0)
		{
			client.PendingSkinSelection[(int)sel] = skinIndex;
			return;
		}

		client.PendingSkinSelection[(int)sel] = -1;

		if (!IsInSelectionRoom(client) || !PlayerCanUseSkin(sel, client, skinIndex))
		{
			RPCtoPeer(c_RPCSendSkinSelectionFail[(int)sel], peer);
			return;
		}

		client.SelectedSkin[(int)sel] = skinIndex;
		SendSkinSelection(sel, client);
	}

	/// <summary>
	/// PendingReady keeps the wish across an account reload, which ends with SetReady(PendingReady).
	/// Only a client in a room or pre-room can be ready.
	/// </summary>
	private void SetReady(bool ready, uLink.NetworkPeer peer)
	{
		ClientInfo client;
		if (!GetClientInAnyList(peer, out client))
		{
			return;
		}

		client.PendingReady = ready;
		if (client.UserInfoWaitCounter > 0)
		{
			return;
		}

		if (!IsInSelectionRoom(client))
		{
			if (ready)
			{
				RPCtoPeer("ReadyFail", peer);
			}
			return;
		}

		if (client.Ready != ready)
		{
			client.Ready = ready;
			SendClientReadyState(client);
		}
	}

	/// <summary>
	/// Picks the first index the client may use, e.g. when the launch timer starts with a slot
	/// still empty. Nothing changes when no index is usable.
	/// </summary>
	private void AssignFirstAvailableShip(SelectionType sel, ClientInfo client)
	{
		int count = GetSelectionCount(sel);
		for (int index = 0; index < count; ++index)
		{
			if (PlayerCanUseShip(sel, client, index, true))
			{
				// Set here too, so the slot is filled even while a reload holds ShipSelect back.
				client.SelectedShip[(int)sel] = index;
				client.SelectedSkin[(int)sel] = -1;
				ShipSelect(sel, index, client.Peer);
				return;
			}
		}

		Debug.LogWarning("No usable " + sel + " for client " + client.Uid);
	}

	/// <summary>
	/// As the client shows it (free rotation, AutoSet, any owned tier; never "hideAlways"), checked
	/// against the account the lobby loaded. checkTeam refuses an index a teammate (or party member)
	/// already holds where c_AllowDuplicateSelections forbids it. debugModeAllowAllShips, and
	/// developers with AllowDeveloperOnlyShips, skip ownership.
	/// </summary>
	private bool PlayerCanUseShip(SelectionType sel, ClientInfo client, int index, bool checkTeam)
	{
		if (index < 0 || index >= GetSelectionCount(sel))
		{
			return false;
		}

		if (checkTeam && !c_AllowDuplicateSelections[(int)sel])
		{
			foreach (ClientInfo other in GetSelectionTeam(client))
			{
				if (other != client && other.SelectedShip[(int)sel] == index)
				{
					return false;
				}
			}
		}

		if (debugModeAllowAllShips || (m_AllowDeveloperOnlyShips && client.IsDeveloper))
		{
			return true;
		}

		int optionID = -1;
		Messenger<int, int>.BroadcastToAllListeners(c_GetSelectionIDFromIndex[(int)sel], ref index, ref optionID);
		QuavaVoAPIModels.Option option = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
		if (option == null || option.HasExtra("hideAlways"))
		{
			return false;
		}

		HashSet<int> free = (client.Room != null) ? client.Room.AvailableShips[(int)sel] : m_GlobalAvailableShips[(int)sel];
		return option.AutoSet || free.Contains(optionID) || EndGamesAPIUtilities.HasAnyTier(client.Uid, optionID);
	}

	private bool PlayerCanUseSkin(SelectionType sel, ClientInfo client, int skinIndex)
	{
		if (skinIndex == -1)
		{
			return true;
		}

		PlayerShipListUI.SShipInfo info = null;
		if (client.SelectedShip[(int)sel] >= 0)
		{
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromIndex[(int)sel], ref client.SelectedShip[(int)sel], ref info);
		}

		if (info == null || info.skinInfo == null || skinIndex < 0 || skinIndex >= info.skinInfo.Length || info.skinInfo[skinIndex] == null)
		{
			return false;
		}

		int skinOptionID = info.skinInfo[skinIndex].optionID;
		if (skinOptionID == -99)
		{
			// The forged weapon skin, under the rule AutoSelectWeaponSkin applies.
			return sel == SelectionType.Weapon && m_ForgeDefinition != null && (m_ForgeDefinition.m_DebugForceForgeSkins || m_ForgeDefinition.IsCompletelyForged(client.ForgeLoadout));
		}

		if (skinOptionID == -1 || debugModeAllowAllShips || (m_AllowDeveloperOnlySkins && client.IsDeveloper))
		{
			return true;
		}

		// As the skin buttons show it: a visible option that is the ship itself, free or owned.
		QuavaVoAPIModels.Option option = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref skinOptionID, ref option);
		return option != null && option.Visible && (option.Type == "ship" || option.AutoSet || EndGamesAPIUtilities.HasAnyTier(client.Uid, skinOptionID));
	}

	private bool PlayerCanUseOption(ClientInfo client, int optionID, bool allowDeveloperOnly)
	{
		if (optionID == -1 || debugModeAllowAllShips || (allowDeveloperOnly && client.IsDeveloper))
		{
			return true;
		}

		QuavaVoAPIModels.Option option = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
		return option != null && (option.AutoSet || EndGamesAPIUtilities.HasAnyTier(client.Uid, optionID));
	}

	private int GetSelectionCount(SelectionType sel)
	{
		int count = 0;
		Messenger<int>.BroadcastToAllListeners(c_GetSelectionCount[(int)sel], ref count);
		return count;
	}

	private bool IsInSelectionRoom(ClientInfo client)
	{
		return client.Room != null || client.IsInPreRoom;
	}

	/// <summary>
	/// The client's team in its room, or its party before a room is found.
	/// </summary>
	private List<ClientInfo> GetSelectionTeam(ClientInfo client)
	{
		if (client.Room != null)
		{
			return client.Room.GetTeam(client.Team);
		}

		return (client.Party != null) ? new List<ClientInfo>(client.Party.Members) : new List<ClientInfo>();
	}

	/// <summary>
	/// Who hears of a selection: the room's team (the whole room with m_SendShipSelectionToEnemies
	/// or wholeRoom), else the party, and always the client itself.
	/// </summary>
	private List<uLink.NetworkPeer> GetSelectionPeers(ClientInfo client, bool wholeRoom)
	{
		List<uLink.NetworkPeer> peers = new List<uLink.NetworkPeer>();
		if (client.Room != null)
		{
			peers = (wholeRoom || m_SendShipSelectionToEnemies) ? GetPeersInRoom(client.Room) : GetTeammatesInRoom(client.Room, client.Team);
		}
		else if (client.Party != null)
		{
			foreach (ClientInfo member in client.Party.Members)
			{
				if (IsConnected(member.Peer))
				{
					peers.Add(member.Peer);
				}
			}
		}

		if (!peers.Contains(client.Peer))
		{
			peers.Add(client.Peer);
		}

		return peers;
	}

	private void SendClientReadyState(ClientInfo client)
	{
		RPCtoPeer("Ready", GetSelectionPeers(client, true), client.ID, client.Ready);
	}

	private void SendSkinSelection(SelectionType sel, ClientInfo client)
	{
		RPCtoPeer(c_RPCSendSkinSelection[(int)sel], GetSelectionPeers(client, false), client.ID, client.SelectedSkin[(int)sel]);
	}

	#endregion

	#region Slash Commands

	/// <summary>
	/// /qinfo: the counts of the lobby's lists, told to the developer who asked.
	/// </summary>
	private void SlashCommand_QueueInfoSimple(ClientInfo cInfo)
	{
		string msg = "Idle " + m_IdleClientList.Count + ", Queued " + m_QueuedClientList.Count + ", Queued L1 " + m_QueuedClientListLevel1.Count
			+ ", PreRoom " + m_ClientsInPreRoom.Count + ", InRooms " + m_ClientsInRooms.Count + ", Solo " + m_SoloClientList.Count + ", Adventure " + m_ClientsInAdventure.Count
			+ ", Rooms " + m_RoomList.Count + ", Servers empty/assigned/active " + m_EmptyServerList.Count + "/" + m_AssignedServerList.Count + "/" + m_ActiveServerList.Count
			+ ", Longest wait " + Mathf.RoundToInt(GetLongestPlayerQueueTime()) + "s";
		SendIdleChatMessage(GetLobbySpeaker(cInfo), cInfo, msg, cInfo.LanguageCode, false);
	}

	/// <summary>
	/// /map, /selectmap, /switchmap: a developer picks the map by option ID or name. With the
	/// global map vote on it becomes the current map and a new vote round starts (announced with
	/// GlobalMapAnnounceDevChanges); otherwise it becomes the developer's own map preference, which
	/// a developer's room follows.
	/// </summary>
	private void SlashCommand_ForceMapVote(string mapToken, ClientInfo cInfo)
	{
		QuavaVoAPIModels.Option map = null;
		foreach (QuavaVoAPIModels.Option candidate in Utilities.GetMapList(false))
		{
			if (candidate.OptionID.ToString() == mapToken || string.Equals(candidate.Name, mapToken, StringComparison.OrdinalIgnoreCase))
			{
				map = candidate;
				break;
			}
		}

		if (map == null)
		{
			SendIdleChatMessage(GetLobbySpeaker(cInfo), cInfo, "Unknown map: " + mapToken, cInfo.LanguageCode, false);
			return;
		}

		if (!m_UseGlobalMapVote)
		{
			cInfo.ZoneMapPreferences = new List<int> { map.OptionID };
			SendIdleChatMessage(GetLobbySpeaker(cInfo), cInfo, "Map preference: " + map.Name, cInfo.LanguageCode, false);
			return;
		}

		m_PreviousGlobalMap = m_CurrentGlobalMap;
		m_CurrentGlobalMap = map.OptionID;
		GetNewGlobalMapVoteChoices();
		m_GlobalMapPlayerVotes.Clear();
		m_RemainingGlobalMapVoteTime = m_GlobalMapVotePeriod;
		m_LastGlobalMapVoteUpdate = Time.realtimeSinceStartup;
		m_GlobalMapVoteChanged = true;

		if (m_GlobalMapAnnounceDevChanges)
		{
			foreach (ClientInfo client in m_IdleClientList.Values)
			{
				SendIdleChatMessage(GetLobbySpeaker(client), client, cInfo.Username + " switched the map to " + map.Name, client.LanguageCode, false);
			}
		}
	}

	/// <summary>
	/// A nameless speaker for the lobby's own chat lines, in the listener's chat group.
	/// </summary>
	private ClientInfo GetLobbySpeaker(ClientInfo listener)
	{
		ClientInfo speaker = new ClientInfo();
		speaker.Username = string.Empty;
		speaker.Uid = -999;
		speaker.ChatGroupID = listener.ChatGroupID;
		return speaker;
	}

	#endregion
}
