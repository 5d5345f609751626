/*
 * Handles client login and lobby chat on the lobby server. ClientLogin checks the incoming
 * credentials, parks a new ClientInfo in m_ClientsWaitingOnUserInfo and broadcasts a request to
 * load the account. OnLoadUserInfo, given an account ID, takes the waiting clients for it and
 * fetches the UserRecord, then either rejects them or hands each to FinishClientLogin.
 * FinishClientLogin applies bans and mutes, evicts older sessions of the same account and files
 * the client into one lobby list. The chat RPCs route messages through those same lists and keep a
 * bounded idle-chat history that is replayed to each new login.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using uLink;
using UnityEngine;
using ENDGames.Localization;

using static QuavaVoAPIModels;

public partial class NetworkLobby_Lobby : NetworkLobbyBase {

	//--------------------------------------------------

	private void OnLoadUserInfo(ref long EndAccountID)
	{
		// Matches are gathered first and removed in a second loop, because removing entries from a
		// collection while enumerating its Values throws InvalidOperationException.
		List<ClientInfo> clientInfoList = new List<ClientInfo>();

		foreach(ClientInfo client in m_ClientsWaitingOnUserInfo.Values)
		{
			if(client.Uid == EndAccountID)
			{
				clientInfoList.Add(client);
			}
		}

		foreach(ClientInfo client in clientInfoList)
		{
			m_ClientsWaitingOnUserInfo.Remove(client.Peer);
		}

		UserRecord userRecord = null;
		// The record is filled in by reference by any listener. It stays null when no listener
		// supplies one, which sends every matched client down the rejection branch below.
		Messenger<long, UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref EndAccountID, ref userRecord);

		if (userRecord == null)
		{
			foreach(ClientInfo clientInfo in clientInfoList)
			{
				if(IsConnected(clientInfo.Peer))
				{
					RPCtoPeer("LoginError", clientInfo.Peer, new object[]{LoginErrors.BAD_ACCOUNT});
				}
				
				if(IsConnected(clientInfo.Peer))
				{
					Disconnect(clientInfo.Peer);
				}
			}
		}
		else
		{
			foreach(ClientInfo client in clientInfoList)
			{
				FinishClientLogin(client, userRecord);
			}
		}

		// Second phase: clientInfoList is replaced by every session of this account in any lobby
		// list. This includes clients that FinishClientLogin has just placed.
		if(!GetClientsInAnyList(EndAccountID, out clientInfoList))
		{
			return;
		}

		bool needToLoadAccount = false;

		foreach(ClientInfo clientInfo in clientInfoList)
		{
			// UserInfoWaitCounter counts outstanding account loads, and ClientLogin adds one per
			// request. For example, a counter of 2 drops to 1 here, so another load is requested
			// and the client is skipped; a counter of 1 drops to 0, so the buffered choices are
			// applied. Clients at 0 were not waiting and are left untouched.
			if(clientInfo.UserInfoWaitCounter <= 0)
			{
				continue;
			}

			clientInfo.UserInfoWaitCounter--;
			
			if(clientInfo.UserInfoWaitCounter > 0)
			{
				needToLoadAccount = true;
				continue;
			}

			if(userRecord != null)
			{
				clientInfo.Username = userRecord.Handle;
				clientInfo.IsPremium = userRecord.PremiumUser;
			}

			// Replays ship and skin choices buffered while the load was pending, one per selection
			// slot. A value of -1 means nothing was chosen for that slot.
			for (int i = 0; i < (int)SelectionType.Size; ++i)
			{
				if(clientInfo.PendingShipSelection[i] != -1)
				{
					ShipSelect((SelectionType)i, clientInfo.PendingShipSelection[i], clientInfo.Peer);
				}
				
				if(clientInfo.PendingSkinSelection[i] != -1)
				{
					SkinSelect((SelectionType)i, clientInfo.PendingSkinSelection[i], clientInfo.Peer);
				}
			}

			SetReady(clientInfo.PendingReady, clientInfo.Peer);
		}

		if(needToLoadAccount)
		{
			// A follow-up load is requested for the whole account if any session still has a
			// positive counter. ForgeLoadouts is not set here, unlike in ClientLogin.
			LoadAccountFlags flags = new LoadAccountFlags(false);
			
			flags.Options = true;
			flags.Masteries = true;
			flags.Disciplines = true;

			// With no record, the platform falls back to that of the first session found.
			flags.Platform = (userRecord != null) ? userRecord.Platform : clientInfoList[0].Platform;

			Messenger<long, LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref EndAccountID, ref flags);
		}
	}

	[RPC]
	private void ClientLogin(long endAccountID, string Token, long SessionID, PlatformExtraInfo.Platform Platform, PlayerState currentState, NetworkP2PMessageInfo info)
	{
		Debug.Log("Received Client Verification Info: " + endAccountID + ", " + info.sender.endpoint + ", CurrentState: " + currentState + ", SessionID: " + SessionID + ", Platform: " + Platform.ToString());

		// The sender is marked as a client peer before any check, so even rejected peers are
		// recorded with this type.
		m_PeerIdentifiers [info.sender] = NetworkPeerType.Client;
		
		// Until options are loaded, a login is dropped with no LoginError RPC. Each rejection
		// branch re-checks the connection before every send or disconnect.
		if(!m_OptionsLoaded)
		{
			if(IsConnected(info.sender))
			{
				Disconnect(info.sender);
			}
		}
		else if (Token == null)
		{
			if(IsConnected(info.sender))
			{
				RPCtoPeer("LoginError", info.sender, new object[]{ LoginErrors.INVALID_TOKEN });
			}
			
			if(IsConnected(info.sender))
			{
				Disconnect(info.sender);
			}
		}
		else if(endAccountID <= 0L)
		{
			if(IsConnected(info.sender))
			{
				RPCtoPeer("LoginError", info.sender, new object[]{ LoginErrors.INVALID_UID });
			}

			if(IsConnected(info.sender))
			{
				Disconnect(info.sender);
			}
		}
		else
		{
			// During shutdown the client is told (flag true), but the login still goes ahead.
			if(m_Shutdown && IsConnected(info.sender))
			{
				RPCtoPeer("LobbyShutdown", info.sender, new object[] { m_ShutdownMessage, true });
			}

			RPCtoPeer("PartySize", info.sender, new object[] { m_MaxPartySize });

			RPCtoPeer("MinSoloLvl", info.sender, new object[] { m_MinLevelForSoloPractice });

			ClientInfo newClientInfo = new ClientInfo();

			newClientInfo.Peer = info.sender;
			newClientInfo.ID = GetNewClientID();
			newClientInfo.Uid = endAccountID;
			newClientInfo.Token = Token;
			newClientInfo.CurrentState = currentState;
			newClientInfo.SessionID = SessionID;

			// WaitingOnInitialLoad makes both chat RPCs log and swallow messages until
			// FinishClientLogin clears it.
			newClientInfo.WaitingOnInitialLoad = true;

			newClientInfo.UserInfoWaitCounter++;
			
			// Keyed by peer, so OnLoadUserInfo can remove the entry by client.Peer after matching
			// on Uid.
			m_ClientsWaitingOnUserInfo.Add(info.sender, newClientInfo);
			
			LoadAccountFlags flags = new LoadAccountFlags(false);
			
			flags.Options = true;
			flags.Masteries = true;
			flags.Disciplines = true;
			// Forge loadouts are loaded only for clients reporting InForge or InMenu.
			flags.ForgeLoadouts = (currentState == PlayerState.InForge || currentState == PlayerState.InMenu);
			
			flags.Platform = Platform;

			Messenger<long, LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref endAccountID, ref flags);
		}
	}

	private void FinishClientLogin(ClientInfo newClientInfo, UserRecord user)
	{
		newClientInfo.Username = user.Handle;
		newClientInfo.Platform = user.Platform;
		newClientInfo.PlatformUserID = user.PlatformUserID;
		newClientInfo.IsAdmin = user.IsAdmin;
		newClientInfo.IsDeveloper = user.IsDeveloper;
		newClientInfo.AccountLevel = user.Lvl;
		newClientInfo.Rating = user.Rating;
		newClientInfo.LanguageCode = LocalizationManager.GetLocaleFromString(user.Locale);
		newClientInfo.IsPremium = user.PremiumUser;
		newClientInfo.WaitingOnInitialLoad = false;
		// An absent favorite is stored as -1, the same value ClientJoinQueue uses to reset
		// favorites.
		newClientInfo.FavoriteWeaponOption = (user.FavoriteWeaponOption.HasValue) ? user.FavoriteWeaponOption.Value : -1;
		newClientInfo.FavoriteDragonOption = (user.FavoriteDragonOption.HasValue) ? user.FavoriteDragonOption.Value : -1;

		UserDiscipline userDiscipline = null;

		// A hard or soft ban ends the login: the remaining time goes to the client as ticks, plus
		// the message, and the peer is disconnected. The return means the client is never added to
		// a lobby list, even when already disconnected.
		if (EndGamesAPIUtilities.GetUserDisciplined(user.EndAccountID, UserDiscipline.Action.HARD_BANNED, out userDiscipline)
			|| EndGamesAPIUtilities.GetUserDisciplined(user.EndAccountID, UserDiscipline.Action.SOFT_BANNED, out userDiscipline))
		{
			if(IsConnected(newClientInfo.Peer))
			{
				TimeSpan timeRemaining = userDiscipline.DisciplineEndDate - DateTime.UtcNow;
				RPCtoPeer("Banned", newClientInfo.Peer, new object[]{timeRemaining.Ticks, (userDiscipline.DisciplineMessage == null) ? string.Empty : userDiscipline.DisciplineMessage, userDiscipline.DisciplineEndDate});
				Disconnect(newClientInfo.Peer);
			}
			return;
		}

		if (EndGamesAPIUtilities.GetUserDisciplined(user.EndAccountID, UserDiscipline.Action.MUTED, out userDiscipline))
		{
			if(IsConnected(newClientInfo.Peer))
			{
				TimeSpan timeRemaining = userDiscipline.DisciplineEndDate - DateTime.UtcNow;
				RPCtoPeer("Muted", newClientInfo.Peer, new object[]{timeRemaining.Ticks, (userDiscipline.DisciplineMessage == null) ? string.Empty : userDiscipline.DisciplineMessage});
			}
			// ClientRoomChat and ClientIdleChat compare this end time with DateTime.UtcNow, so a
			// mute lapses without further action.
			newClientInfo.MutedUntil = userDiscipline.DisciplineEndDate;
		}
		else
		{
			newClientInfo.MutedUntil = null;
		}

		if (EndGamesAPIUtilities.GetUserDisciplined(user.EndAccountID, UserDiscipline.Action.CHEATER, out userDiscipline))
		{
			newClientInfo.CheaterUntil = userDiscipline.DisciplineEndDate;
		}
		else
		{
			newClientInfo.CheaterUntil = null;
		}

		// Each lobby list is checked in turn for the same account. A match under a different peer
		// gets DuplicateLogin, is disconnected and is removed, so the newest login wins. A match
		// under the same peer returns at once, which leaves the existing entry in place and skips
		// the placement below.
		ClientInfo clientInfo;
		if(GetClientByUid(m_IdleClientList, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in idle list:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_IdleClientList.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_SoloClientList, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in solo list:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_SoloClientList.Remove(clientInfo.Peer);
		}

		if(GetClientByUid(m_ClientsInAdventure, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in adventure list:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_ClientsInAdventure.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_QueuedClientList, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in queue:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_QueuedClientList.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_QueuedClientListLevel1, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in queue:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_QueuedClientListLevel1.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_ClientsWaitingOnRejoin, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in 'waiting for rejoin' list:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}

			m_ClientsWaitingOnRejoin.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_ClientsInRooms, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in room:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}
			
			m_ClientsInRooms.Remove(clientInfo.Peer);
		}
		
		if(GetClientByUid(m_ClientsInPreRoom, newClientInfo.Uid, out clientInfo))
		{
			Debug.Log("Client was duplicate in pre-room:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
			
			if(clientInfo.Peer == newClientInfo.Peer)
			{
				Debug.Log("Client overwriting its own peer:" + clientInfo.Uid + "," + clientInfo.Peer.endpoint);
				return;
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				RPCtoPeer("DuplicateLogin", clientInfo.Peer);
			}
			
			if(IsConnected(clientInfo.Peer))
			{
				Disconnect(clientInfo.Peer);
			}

			m_ClientsInPreRoom.Remove(clientInfo.Peer);
		}

		UpdatePlayerForgeLoadouts(newClientInfo, false);

		newClientInfo.ChatGroupID = GetClientChatGroup(newClientInfo.Platform);

		// Placement follows the state the client reported at login. InMatch goes to the solo list,
		// InAdventure to the adventure list, and any other state to the idle list.
		if (newClientInfo.CurrentState == PlayerState.InMatch)
		{
			m_SoloClientList.Add (newClientInfo.Peer, newClientInfo);
		}
		else if (newClientInfo.CurrentState == PlayerState.InAdventure)
		{
			m_ClientsInAdventure.Add(newClientInfo.Peer, newClientInfo);
		}
		else 
		{
			m_IdleClientList.Add (newClientInfo.Peer, newClientInfo);
		}

		SendNumUsersInLobby();
		
		// This runs after placement and after the chat group is set, so the chat-group filter in
		// SendIdleChatMessage already applies to the backlog.
		SendBackLoggedMessagesToNewClient(newClientInfo);

		SendGlobalMapVoteInformation(newClientInfo);

		RPCtoPeer("MaintStatusUpdt", newClientInfo.Peer, new object[]{m_MaintenanceMessage});
	}

	private int GetClientChatGroup(PlatformExtraInfo.Platform clientPlatform)
	{	
		// Returns the key of the first group whose platform list contains the platform, or -1 when
		// none does. For example, with groups {0:[1,2], 1:[3]}, platform 3 gives 1. With platform
		// splitting on, two -1 clients can still chat with each other.
		int chatGroupID = -1;

		foreach(KeyValuePair<int, List<int>> chatGroup in m_ChatGroups)
		{
			if(chatGroup.Value.Contains((int)clientPlatform))
			{
				chatGroupID = chatGroup.Key;
				break;
			}
		}

		return chatGroupID;
	}

	[RPC]
	private void ClientJoinQueue(MatchTypes type, NetworkP2PMessageInfo info)
	{
		if(m_Shutdown)
		{
			// The false flag separates this refusal from the one sent at login.
			RPCtoPeer("LobbyShutdown", info.sender, new object[] { m_ShutdownMessage, false });
			return;
		}

		ClientInfo cInfo;
		// Only clients in the pre-room list may queue; anyone else is ignored with no reply.
		if(!m_ClientsInPreRoom.TryGetValue(info.sender, out cInfo))
		{
			return;
		}

		if(m_RequireValidSessionID && cInfo.SessionID == 0)
		{
			RPCtoPeer("InvalidSession", info.sender);
			Debug.Log("Received Client Join Queue Request with 0 SessionID: " + cInfo.Uid + "," + cInfo.Peer.endpoint);
			return;
		}

		Debug.Log("Received Client Join Queue Request: " + cInfo.Uid + "," + cInfo.Peer.endpoint);

		// A team-only queue without a party is only logged; the client is still queued.
		if(type == MatchTypes.COOP_TEAM_ONLY && cInfo.Party == null)
		{
			Debug.LogWarning("Client trying to join team-only queue without a team:" + cInfo.Uid + "," + cInfo.Peer.endpoint);
		}
		
		cInfo.QueueType = type;
		
		ClientInfo activeClient;
		ServerInfo activeServer;
		
		// A client with a live match is sent ExistingMatch and parked in the rejoin list instead
		// of being queued. It stays in the pre-room list.
		if(GetActiveClient(cInfo.Uid, out activeClient, out activeServer))
		{
			Debug.Log("Client was in existing server match:" + cInfo.Uid + "," + cInfo.Peer.endpoint);
			
			RPCtoPeer("ExistingMatch", cInfo.Peer);

			if(m_ClientsWaitingOnRejoin.ContainsKey(cInfo.Peer))
			{
				Debug.LogWarning("Client was already in the rejoin list:" + cInfo.Uid + "," + cInfo.Peer.endpoint);
			}
			else
			{
				m_ClientsWaitingOnRejoin.Add(cInfo.Peer, cInfo);
			}

			return;
		}
		
		if(cInfo.Party != null)
		{
			// Queuing a party queues every member under the leader's match type. Each member is
			// taken out of the idle and pre-room lists and has both favorites cleared.
			foreach(ClientInfo member in cInfo.Party.Members)
			{
				m_IdleClientList.Remove(member.Peer);
				m_ClientsInPreRoom.Remove(member.Peer); // as the solo path below: else UpdatePreRooms queues them again from their room
				member.FavoriteDragonOption = -1;
				member.FavoriteWeaponOption = -1;
				member.QueueType = type;
				
				AddClientToQueue(member);
			}
			
			return;
		}

		m_ClientsInPreRoom.Remove (info.sender);

		AddClientToQueue(cInfo);
	}

	private void DoRemoveFromQueue(ClientInfo cInfoToRemove, bool checkParty)
	{
		Debug.Log("Received Client Leave Queue Request: " + cInfoToRemove.Uid + ", " + cInfoToRemove.Peer.endpoint);
		
		// Clears every per-match choice (room, team, ships, skins, ops, boosts, tech, loadout and
		// readiness) so a later queue starts from scratch.
		cInfoToRemove.Room = null;
		cInfoToRemove.Team = -1;
		cInfoToRemove.TimeQueued = 0.0f;
		
		for(int i = 0; i < (int)SelectionType.Size; ++i)
		{
			cInfoToRemove.SelectedShip[i] = -1;
			cInfoToRemove.SelectedSkin[i] = -1;
		}
		
		for(int i = 0; i < cInfoToRemove.SelectedOps.Length; ++i)
		{
			cInfoToRemove.SelectedOps[i] = -1;
		}
		
		for(int i = 0; i < cInfoToRemove.SelectedBoosts.Length; ++i)
		{
			cInfoToRemove.SelectedBoosts[i] = -1;
		}
		
		cInfoToRemove.SelectedTech = null;

		cInfoToRemove.ForgeLoadout = string.Empty;
		
		cInfoToRemove.Ready = false;
		
		// The party is left only when checkParty is set.
		if(checkParty)
		{
			if(cInfoToRemove.Party != null)
			{
				RemoveClientFromParty(cInfoToRemove, PartyLeaveReasons.PLAYER_LEFT);
			}
		}
		
		// The key is checked first because adding a peer that is already idle would repeat a key
		// in the idle list.
		if(m_IdleClientList.ContainsKey(cInfoToRemove.Peer))
		{
			Debug.LogWarning("Removed Client From Queues But Was Already Idle?: " + cInfoToRemove.Uid);
		}
		else 
		{
			m_IdleClientList.Add(cInfoToRemove.Peer, cInfoToRemove);
		}
	}

	[RPC]
	private void ClientLeaveQueue(NetworkP2PMessageInfo info)
	{
		ClientInfo cInfo = null;

		if(RemoveClientFromQueues(info.sender, out cInfo))
		{
			DoRemoveFromQueue(cInfo, true);
		}

		// The rejoin entry is cleared whether or not the client was found in a queue.
		m_ClientsWaitingOnRejoin.Remove(info.sender);
	}

	[RPC]
	private void ClientRoomChat(string message, NetworkP2PMessageInfo info)
	{
		if (string.IsNullOrEmpty(message))
		{
			return;
		}

		ClientInfo cInfo = null;
		
		// Room chat is accepted only from clients in the room list that have a Room set.
		if(!m_ClientsInRooms.TryGetValue(info.sender, out cInfo) || cInfo.Room == null)
		{
			return;
		}

		if(cInfo.WaitingOnInitialLoad)
		{
			LogChat(cInfo, message, "room *loading*", string.Empty);
			return;
		}
		
		if(cInfo.MutedUntil != null && cInfo.MutedUntil > DateTime.UtcNow)
		{
			LogChat(cInfo, message, "room *muted*", string.Empty);
			return;
		}

		// Messages are logged before slash-command handling. Loading and muted messages are logged
		// with their own tag and never sent.
		LogChat(cInfo, message, "room", string.Empty);

		if(cInfo.IsDeveloper && ProcessSlashCommands(cInfo, message))
		{
			return;
		}
		
		bool teamChat = true;
		
		// Developers and admins can prefix "/g " or "/all " to speak to the whole room. For
		// example, "/all hi there" has its first space at 4, so the text becomes the 8 characters
		// from index 5, "hi there". Any other message starting with "/" is dropped.
		if((cInfo.IsDeveloper || cInfo.IsAdmin) && (message.StartsWith("/g ") || message.StartsWith("/all ")))
		{
			message = message.Substring(message.IndexOf(" ") + 1, message.Length - (message.IndexOf(" ") + 1));
			teamChat = false;
		}
		else if(message.StartsWith("/"))
		{
			return;
		}
		
		foreach(ClientInfo client in cInfo.Room.Clients)
		{
			// Team chat reaches only clients on the sender's Team, and disconnected peers are
			// skipped. Room chat has no spam check.
			if((teamChat && cInfo.Team != client.Team) || !IsConnected(client.Peer))
			{
				continue;
			}
			
			RPCtoPeer("RoomChat", client.Peer, new object[]{ cInfo.Username, message, teamChat, cInfo.IsDeveloper, cInfo.IsPremium, cInfo.Uid, cInfo.PlatformUserID, cInfo.IsAdmin, cInfo.Platform});
		}
	}
	
	[RPC]
	private void ClientIdleChat(string message, Locale languageCode, NetworkP2PMessageInfo info)
	{
		if(string.IsNullOrEmpty(message))
		{
			return;
		}

		ClientInfo cInfo = null;

		// Idle chat is refused for clients that have a Room; those use ClientRoomChat.
		if(!GetClientInAnyList(info.sender, out cInfo) || cInfo.Room != null)
		{
			return;
		}

		if(cInfo.WaitingOnInitialLoad)
		{
			LogChat(cInfo, message, "idle *loading*", languageCode.ToString());
			return;
		}

		if(cInfo.MutedUntil != null && cInfo.MutedUntil > DateTime.UtcNow)
		{
			LogChat(cInfo, message, "idle *muted*", languageCode.ToString());
			return;
		}

		LogChat(cInfo, message, "idle", languageCode.ToString());

		if(cInfo.IsDeveloper && ProcessSlashCommands(cInfo, message))
		{
			return;
		}

		// The spam check runs only after logging and slash commands. A spammer is muted for
		// m_SpamMuteTimeInMinutes through a BanPlayer broadcast, with a translated description,
		// and every session of the account is then disconnected.
		if(CheckForSpamming(cInfo, (cInfo.IsDeveloper || cInfo.IsAdmin)))
		{
			Debug.Log("Spammer Found: " + cInfo.Username + "(" + cInfo.Uid + "). Count:" + cInfo.SpamCount);
			int reasonID = 3;
			string desc = LocalizationManager.Translate("Discipline_MutedForMinutes", null, m_SpamMuteTimeInMinutes);
			Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("DrameLor:BanPlayer", ref cInfo.Uid, ref m_SpamMuteTimeInMinutes, ref reasonID, ref desc, ref cInfo.Platform);
			DisconnectPlayerByEndAccountID(cInfo.Uid);
			return;
		}
		
		// The global prefix sends to room clients with Locale.zz. There is no return, so the same
		// text then reaches the idle lists below and is saved to history.
		if((cInfo.IsDeveloper || cInfo.IsAdmin) && (message.StartsWith("/g ") || message.StartsWith("/all ")))
		{
			message = message.Substring(message.IndexOf(" ") + 1, message.Length - (message.IndexOf(" ") + 1));
			languageCode = Locale.zz;

			foreach(ClientInfo c in m_ClientsInRooms.Values)
			{
				SendIdleChatMessage(cInfo, c, message, languageCode, false);
			}
		}
		else if(message.StartsWith("/t "))
		{
			// Party chat goes only to party members and is not saved to history. Without a party
			// it is dropped.
			if(cInfo.Party == null)
			{
				return;
			}
			
			message = message.Substring(message.IndexOf(" ") + 1, message.Length - (message.IndexOf(" ") + 1));
			
			foreach(ClientInfo c in cInfo.Party.Members)
			{
				SendIdleChatMessage(cInfo, c, message, languageCode, true);
			}

			return;
		}
		else if(message.StartsWith("/"))
		{
			return;
		}
		
		// General idle chat reaches the idle, queued, level-1 queued, solo and pre-room lists. It
		// does not reach the adventure, rejoin or room lists.
		foreach(ClientInfo c in m_IdleClientList.Values)
		{
			SendIdleChatMessage(cInfo, c, message, languageCode, false);
		}
		
		foreach(ClientInfo c in m_QueuedClientList.Values)
		{
			SendIdleChatMessage(cInfo, c, message, languageCode, false);
		}

		foreach(ClientInfo c in m_QueuedClientListLevel1.Values)
		{
			SendIdleChatMessage(cInfo, c, message, languageCode, false);
		}

		foreach(ClientInfo c in m_SoloClientList.Values)
		{
			SendIdleChatMessage(cInfo, c, message, languageCode, false);
		}
		
		foreach(ClientInfo c in m_ClientsInPreRoom.Values)
		{
			SendIdleChatMessage(cInfo, c, message, languageCode, false);
		}

		ChatHistoryItem chatHistoryItem = new ChatHistoryItem();

		chatHistoryItem.speaker = cInfo;
		chatHistoryItem.message = message;
		chatHistoryItem.languageCode = languageCode;
		chatHistoryItem.timestamp = Time.time;

		m_RecentChatMessages.Enqueue(chatHistoryItem);

		// The history is a bounded queue. For example, with m_OldChatMessageCount at 20, the 21st
		// message pushes out the oldest one.
		if(m_RecentChatMessages.Count > m_OldChatMessageCount)
		{
			m_RecentChatMessages.Dequeue();
		}
	}

	private bool CheckForSpamming(ClientInfo cInfo, bool isDeveloper)
	{
		if(isDeveloper && m_DevsCanSpamChat)
		{
			return false;
		}

		bool spamming = false;

		float timeDelta = Time.time - cInfo.TimeLastChatSent;

		// A gap shorter than m_AllowableSecondsPerChat adds one strike, and a gap longer than
		// m_SpamCountResetTimeSeconds clears them; gaps in between leave the count unchanged. For
		// example, with a limit of 5, the sixth quick message in a row makes the count 6, which
		// counts as spam.
		if(timeDelta < m_AllowableSecondsPerChat)
		{
			cInfo.SpamCount++;
		}
		else if(timeDelta > m_SpamCountResetTimeSeconds)
		{
			cInfo.SpamCount = 0;
		}

		if(cInfo.SpamCount > m_ChatSpamCountLimit)
		{
			spamming = true;
		}

		// The timestamp is updated even when spam is detected, so the gap is always measured from
		// the latest message.
		cInfo.TimeLastChatSent = Time.time;

		return spamming;
	}

	private void SendBackLoggedMessagesToNewClient(ClientInfo newClient)
	{
		float timestampRightNow = Time.time;

		foreach(ChatHistoryItem chatHistoryItem in m_RecentChatMessages)
		{
			// Only entries younger than m_OldChatMessageDuration seconds are replayed. Each goes
			// through SendIdleChatMessage, so the chat-group filter applies, and the speaker's
			// stored ClientInfo provides the name and flags.
			if(timestampRightNow - chatHistoryItem.timestamp > m_OldChatMessageDuration)
			{
				continue;
			}

			SendIdleChatMessage(chatHistoryItem.speaker, newClient, chatHistoryItem.message, chatHistoryItem.languageCode, false);
		}
	}

	private void SendIdleChatMessage(ClientInfo cInfo, ClientInfo other, string message, Locale languageCode, bool teamChat)
	{
		// With platform splitting on, a message is dropped unless both clients share a chat group
		// ID.
		if(m_ChatSplitByPlatform && other.ChatGroupID != cInfo.ChatGroupID)
		{
			return;
		}

		RPCtoPeer("IdleChat", other.Peer, new object[]{ cInfo.Username, message, languageCode, cInfo.IsDeveloper, cInfo.IsPremium, cInfo.Uid, cInfo.PlatformUserID, teamChat, cInfo.IsAdmin, cInfo.Platform});
	}

	#region Slash Commands

	private bool ProcessSlashCommands(ClientInfo cInfo, string message)
	{
		string[] chatTokens = message.Split(new char[] {' '});

		if(chatTokens.Length < 1)
		{
			chatTokens = new string[] { message };
		}

		// Any recognised command returns true, even when it did nothing, so it is never passed on
		// as chat. Unrecognised text returns false and goes on to the normal chat rules.
		switch(chatTokens[0])
		{
			case "/delay":
				if(cInfo.Room != null && cInfo.Room.FullRoomTimerActive)
				{
					// Each "/delay" adds 60 seconds to the full-room timer, and the update is sent
					// through SendFullRoomTimerUpdate.
					cInfo.Room.TimeFullRoom += 60.0f;
					SendFullRoomTimerUpdate(cInfo.Room, NullPeer());
				}

				return true;
			case "/even":
				if(cInfo.Room != null)
				{
					cInfo.Room.RequiresEvenTeams = !cInfo.Room.RequiresEvenTeams;
				}

				return true;
			case "/dragon":
				if(chatTokens.Length > 1)
				{
					SlashCommand_Select(SelectionType.Ship, Int32.Parse(chatTokens[1]), cInfo);
				}

				return true;
			case "/weapon":
				if(chatTokens.Length > 1)
				{
					SlashCommand_Select(SelectionType.Weapon, Int32.Parse(chatTokens[1]), cInfo);
				}
				
				return true;
			case "/avatar":
				if(chatTokens.Length > 1)
				{
					SlashCommand_Select(SelectionType.Avatar, Int32.Parse(chatTokens[1]), cInfo);
				}
				
				return true;
			case "/list":
				SlashCommand_List(cInfo, chatTokens);

				return true;
			case "/kick":
				SlashCommand_Kick(chatTokens);

				return true;
			case "/kickbyid":
				SlashCommand_KickByID(chatTokens);
				
				return true;
			case "/qinfo":
				SlashCommand_QueueInfoSimple(cInfo);

				return true;
			case "/map":
			case "/selectmap":
			case "/switchmap":
				if(chatTokens.Length > 1)
				{
					SlashCommand_ForceMapVote(chatTokens[1], cInfo);
				}

				return true;
		}

		return false;
	}

	private void SlashCommand_Select(SelectionType type, int index, ClientInfo cInfo)
	{
		// Goes through ShipSelect, the same path a normal selection takes.
		ShipSelect(type, index, cInfo.Peer);
	}

	private void SlashCommand_List(ClientInfo cInfo, string[] chatTokens)
	{
		string[] commands = new string[] { "/dragon", "/weapon", "/avatar" };
		// The loop index is cast to SelectionType and used to index c_GetSelectionIDFromIndex, so
		// the commands array must follow that order. Each line reads like "/dragon 0 Name, 1
		// Name". The option ID is shown instead when the option cannot be found.
		for(int sel = 0; sel < commands.Length; ++sel)
		{
			string msg = commands[sel];
			int count = GetSelectionCount((SelectionType)sel);
			for(int index = 0; index < count; ++index)
			{
				int optionID = -1;
				Messenger<int, int>.BroadcastToAllListeners(c_GetSelectionIDFromIndex[sel], ref index, ref optionID);
				QuavaVoAPIModels.Option option = null;
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
				msg += (index == 0 ? " " : ", ") + index + " " + (option != null ? option.Name : optionID.ToString());
			}

			// The list is sent only to the requester, from the speaker returned by
			// GetLobbySpeaker.
			SendIdleChatMessage(GetLobbySpeaker(cInfo), cInfo, msg, cInfo.LanguageCode, false);
		}
	}

	private void SlashCommand_Kick(string[] chatTokens)
	{
		if(chatTokens.Length <= 1)
		{
			return;
		}

		ClientInfo cInfo;
		// The lookup uses the text token; a name that is not found does nothing.
		if(!GetClientInAnyList(chatTokens[1], out cInfo, false))
		{
			return;
		}

		if(IsConnected(cInfo.Peer))
		{
			Disconnect(cInfo.Peer);
		}
	}

	private void SlashCommand_KickByID(string[] chatTokens)
	{
		if(chatTokens.Length <= 1)
		{
			return;
		}

		long accountID = -1;
		if(!Int64.TryParse(chatTokens[1], out accountID))
		{
			return;
		}
		
		List<ClientInfo> cInfoList;
		
		if(!GetClientsInAnyList(accountID, out cInfoList))
		{
			return;
		}
		
		// Only the first connected session of the account is disconnected, because of the break.
		foreach(ClientInfo cInfo in cInfoList)
		{
			if(IsConnected(cInfo.Peer))
			{
				Disconnect(cInfo.Peer);
				break;
			}
		}
	}

	#endregion
}
