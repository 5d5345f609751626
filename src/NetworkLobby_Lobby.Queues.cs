using System.Linq;
using uLink;
using System;
using System.Collections.Generic;
using System.IO;
using ENDGames.Localization;
using UnityEngine;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	private void UpdateQueues()
    {
        // wait until we load options before matching, otherwise random maps may not know about stuff yet
        if (!m_OptionsLoaded && !m_Shutdown)
            return;

        // If we're using a global map vote, don't match until we have one stored
        if (m_UseGlobalMapVote && m_CurrentGlobalMap <= 0)
            return;

        Dictionary<uLink.NetworkPeer, ClientInfo> mergedQueues = null;
        float longestWaitTime = this.GetLongestPlayerQueueTime();
        // Once anyone has waited past the threshold, both queues are matched together as one pool
        // for this pass.
        bool mergeQueues = longestWaitTime > this.m_QueueMergeThreshold;
        
        if (mergeQueues)
        {
            // Dictionary.Add throws on a duplicate key, so a peer must never be in both the level
            // 1 and normal queues at once.
            mergedQueues = new Dictionary<uLink.NetworkPeer, ClientInfo>(m_QueuedClientListLevel1.Values.Count + m_QueuedClientList.Values.Count);

            // add all queued clients to merged queue
            foreach (ClientInfo cInfo in m_QueuedClientListLevel1.Values)
                mergedQueues.Add(cInfo.Peer, cInfo);
            foreach (ClientInfo cInfo in m_QueuedClientList.Values)
                mergedQueues.Add(cInfo.Peer, cInfo);
        }

        Array playTypes = Enum.GetValues(typeof(NetworkLobbyBase.MatchTypes));

        
        // Steps through every integer from the lowest to the highest MatchTypes value, so any
        // unnamed value inside that range is passed to UpdateSpecificQueue too.
        for (NetworkLobbyBase.MatchTypes playType = (NetworkLobbyBase.MatchTypes)playTypes.GetValue(0); playType <= (NetworkLobbyBase.MatchTypes)playTypes.GetValue(playTypes.Length - 1); ++playType)
        {
            if (mergeQueues)
                UpdateSpecificQueue(mergedQueues, playType, true, false); // note that level1 cannot be set to true
            else
            {
                UpdateSpecificQueue(m_QueuedClientListLevel1, playType, false, true);
                UpdateSpecificQueue(m_QueuedClientList, playType, false, false);
            }
        }
        //iterate over each MatchType;

		if (m_QueuedPlayersNeedUpdate)
		{
            if (mergeQueues)
                SendQueueUpdateToPlayers(mergedQueues);
            else
            {
                SendQueueUpdateToPlayers(m_QueuedClientListLevel1);
                SendQueueUpdateToPlayers(m_QueuedClientList);
            }

			this.m_QueuedPlayersNeedUpdate = false;
            SendNumUsersInLobby();
		}

        int activeClients = 0;

        // Lots of brute-forced logging for server health anyone? 
        foreach (ServerInfo sInfo in m_ActiveServerList.Values)
            activeClients += sInfo.Room.Clients.Count;

        // Uses real time, which Time.timeScale does not affect, so this logs about every 30
        // seconds.
        if (m_UseMetrics && Time.realtimeSinceStartup - m_LastPlayerLog > 30.0f)
        {
            MetricsAPI.LogEvent("LobbyPlayers_Normal", m_QueuedClientList.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Lvl1", m_QueuedClientListLevel1.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Active", (activeClients + m_ClientsInRooms.Count + m_ClientsInPreRoom.Count).ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Idle", m_IdleClientList.Count.ToString());
            MetricsAPI.LogEvent("LobbyPlayers_Solo", m_SoloClientList.Count.ToString());
            
            MetricsAPI.LogEvent("LobbyServer_Count_Empty", m_EmptyServerList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_Count_Assigned", m_AssignedServerList.Count.ToString());
            MetricsAPI.LogEvent("LobbyServer_Count_Active", m_ActiveServerList.Count.ToString());

            MetricsAPI.LogEvent("LobbyServer_WaitTime", GetAvgUserWaitTime().ToString());

            MetricsAPI.LogEvent("LobbyServer_Adventure", m_ClientsInAdventure.Count.ToString());

            m_LastPlayerLog = Time.realtimeSinceStartup;
        }

        // Time.time is scaled game time, unlike the 30-second log above.
        if (Time.time - m_LastTimeMetricsSaved > 300.0f)
        {
            // limit to one save per 5 minutes
            m_LastTimeMetricsSaved = Time.time;

            m_LobbyMetrics.m_UTCTime = DateTime.UtcNow.ToString();
            // The online count is players on active servers plus players in rooms and pre-rooms.
            m_LobbyMetrics.m_PlayersOnline = activeClients + m_ClientsInRooms.Count + m_ClientsInPreRoom.Count;

            m_LobbyMetrics.m_PlayersIdle = m_IdleClientList.Count();
            m_LobbyMetrics.m_PlayersInQueue = m_QueuedClientList.Count() + m_QueuedClientListLevel1.Count();
            m_LobbyMetrics.m_PlayersInRooms = m_ClientsInRooms.Count() + m_ClientsInPreRoom.Count();
            m_LobbyMetrics.m_PlayersSolo = m_SoloClientList.Count() + m_ClientsInAdventure.Count();
            m_LobbyMetrics.m_Matches = m_ActiveServerList.Count;
            m_LobbyMetrics.m_OpenMatchServers = m_EmptyServerList.Count;

            //save off to disk each day
            string jsonData = JsonWrapper.Serialize(m_LobbyMetrics);
            
            DateTime now = DateTime.Now;
            // A new file is started on the first save after the local day changes. Its name
            // carries the time of that save.
            if (now.Day != sMetricsDay)
            {
                sLobbyMetricsFile = Path.Combine(sMetricsPath, sLobbyMetricsBaseFileName + DateTime.Now.ToString("yyMMdd-HHmm-") + ".log");
                sMetricsDay = now.Day;
            }

            File.AppendAllText(sLobbyMetricsFile, jsonData);
        }
    }

    protected void UpdateSpecificQueue(Dictionary<uLink.NetworkPeer, ClientInfo> ClientList, NetworkLobbyBase.MatchTypes MatchType, bool MergeQueues, bool Level1Only)
    {
        if (ClientList.Count == 0) return;

        //General logic flow:
        //  1.  Move player to existing server if it has room
        //  2.  Add empty server to any rooms that have none (if servers available)
        //  3.  Create as many rooms as possible with current # of players in queue waiting longest, assign servers as available
        //

        //Make sure there are enough people in the queue to warrant a check
        //count the # of people in the queue
        //If there are enough people, then begin adding people to rooms
        //  Try adding to an open room first
        //  Then try creating as many room as possible for this # of people
        //  Assign to servers as possible

        // Step through All rooms looking for people in queue who can join an existing room
        //  1.  Move player to existing server if it has room
        //      Iterate over all active servers for players
        //      For each player in a room, see if they can be added to this room

        foreach (RoomInfo room in m_RoomList)
        {
            // && binds tighter than ||, so the level 1 test only applies when queues are not
            // merged. COOP_TEAM_ONLY rooms are never topped up here.
            if (room.MatchType != MatchType || MatchType == MatchTypes.COOP_TEAM_ONLY || !MergeQueues && room.isLevel1 != Level1Only) continue;

            // Merged passes remove matched clients from ClientList, so it can empty partway
            // through the room loop.
            if (room.Clients.Count < this.GetMaxClientsForMatch(room.MatchType) && !room.ImminentLaunchTimerActive && ClientList.Count > 0) // only check if there are clients yet to join?
            {
                // Find out how many available users of this type are waiting.  We might be able to top off a close or already open room.
                List<ClientInfo> availableClientList = new List<ClientInfo>();

                // look through all of the clients of this type
                foreach (ClientInfo client in ClientList.Values)
                    if (client.QueueType == room.MatchType &&
                        (client.FavoriteWeaponOption == -1 && client.FavoriteDragonOption == -1 ||
                            (room.IsWeaponUsableOnTeam(client.FavoriteWeaponOption, 0) &&
                            room.IsDragonUsableOnTeam(client.FavoriteDragonOption, 0)) ||
                            (room.IsWeaponUsableOnTeam(client.FavoriteWeaponOption, 1) &&
                            room.IsDragonUsableOnTeam(client.FavoriteDragonOption, 1))) && 
                        this.IsConnected(client.Peer))
                        //if they have a mapset, see if this room would work, or if there's no mapset, just add them
                        //note that this enforces the weapon in team... in the future, we should modify this to check all teams and apply them weapons accordingly
                    {
                        availableClientList.Add(client);
					}

                if (availableClientList.Count > 0)
                {
                    int minClientsForJoin = 1;

                    // if we have an even number of players on our current teams and the new client would unbalance the teams adjust the minClientForJoin
                    if (room.DesiredTeams() > 1 &&
                        room.RequiresEvenTeams &&
                        this.m_RoomsInProgressRequireEvenJoins &&
                        this.GetMinClientsForRoomCreate(room.MatchType) > 1 &&
                        (Mathf.Abs(room.GetTeamSize(0) - room.GetTeamSize(1)) == 0))
                    {
                        minClientsForJoin = 2;
                    }

                    List<ClientInfo> clients = AddClientsToRoom(availableClientList, room, minClientsForJoin, MergeQueues);

                    // clients.Count counts entries, not party members.
                    if (clients.Count >= minClientsForJoin)
                    {
                        if (MergeQueues)
                        {
                            foreach (ClientInfo client in clients)
                            {
                                ClientList.Remove(client.Peer);
                            }
                        }
                        
                        this.m_QueuedPlayersNeedUpdate = true;
                    }
                }
            }

            // Add a server to the room if it has none.
            if (room.Server == null)
                AddEmptyServerToRoom(room);
        }

        int availableClients = GetNumConnectedClients(ClientList, MatchType);

        //create new rooms while there are enough clients and servers
        int roomsCreated = 0;
        // Runs while enough connected clients of this type remain and a server is free (or the
        // debug flag is set). It leaves through the returns below when a room cannot be filled.
        while (roomsCreated < 1 && availableClients >= GetMinClientsForRoomCreate(MatchType) &&

            //make sure there is a server to assign!
            (debugModeNoGameServerConnection || m_EmptyServerList.Count > 0))
        {
            RoomInfo newRoom = new RoomInfo();
            GetAvailableShipsForRoom(newRoom);
            newRoom.RequiresEvenTeams = this.m_RequiresEvenTeams;
            newRoom.isLevel1 = Level1Only;
            newRoom.MatchType = MatchType;

            List<ClientInfo> availableClientList = new List<ClientInfo>();
            //look through all of the clients of this type
            foreach (ClientInfo client in ClientList.Values)
            {
                if (client.QueueType == newRoom.MatchType && this.IsConnected(client.Peer))
                {
                    availableClientList.Add(client);
                }
            }

            //keep track of how many are available
            availableClients = availableClientList.Count;

            if (availableClients < GetMinClientsForRoomCreate(MatchType))
                //not enough clients for a new room, bail
                return;

            if (newRoom.DesiredTeams() > 1 && newRoom.RequiresEvenTeams && availableClients % 2 != 0)
                availableClients--;

            // Filling asks for the match-start minimum, but the room is kept when it reaches only
            // the room-create minimum.
            List<ClientInfo> clients = AddClientsToRoom(availableClientList, newRoom, GetMinClientsForMatchStart(newRoom.MatchType), MergeQueues);

            // On failure the room is never added to m_RoomList.
            if (clients.Count < GetMinClientsForRoomCreate(MatchType))
            {
                //failed to find enough clients, bail
                return;
            }

            //still here? we're good, make a room
            this.m_RoomList.Add(newRoom);

            //remove clients added to room
            if (MergeQueues)
            {
                foreach (ClientInfo client in clients)
                {
                    ClientList.Remove(client.Peer);
                }
            }

            // Assign as many of these rooms to servers as possible
            AddEmptyServerToRoom(newRoom);
            this.m_QueuedPlayersNeedUpdate = true;

            int avgRating = newRoom.GetRoomRating(true);
            Debug.Log("Created room with " + newRoom.Clients.Count + " players and avg rating:" + avgRating);

            MetricsAPI.LogEvent("LobbyServer_CreateRoom", newRoom.GetMetricsRatingStr());

            availableClients = GetNumConnectedClients(ClientList, MatchType);
        }
    }

    /// <summary>
    /// Only logs disconnected entries; nothing is removed from any list here.
    /// </summary>
    private void CheckForDisconnectedPlayers()
    {
        CheckForDisconnectedPlayersInSpecificQueue(this.m_IdleClientList, "IdleClientList");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_QueuedClientList, "QueuedClientList");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_QueuedClientListLevel1, "QueuedClientListLevel1");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_ClientsInRooms, "ClientsInRooms");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_ClientsInPreRoom, "ClientsInPreRoom");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_ClientsWaitingOnUserInfo, "ClientsWaitingOnUserInfo");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_SoloClientList, "SoloClientList");
        CheckForDisconnectedPlayersInSpecificQueue(this.m_ClientsInAdventure, "ClientsInAdventure");
    }

    private void CheckForDisconnectedPlayersInSpecificQueue(Dictionary<uLink.NetworkPeer, ClientInfo> ClientList, string listName)
    {
        int connectedClientCount = GetNumConnectedClients(ClientList);

        // Only a count mismatch produces the diagnostic.
        if (connectedClientCount == ClientList.Count) return; // success

        //failed...diagnostic

        string peerDiag = string.Empty;

        foreach (ClientInfo cInfo in ClientList.Values)
        {
            // Entries equal to NullPeer are left out of the listing.
            if (!(NullPeer() == cInfo.Peer))
            {
                if (!IsConnected(cInfo.Peer))
                {
                    peerDiag += cInfo.Peer.GetHashCode() + "-" + HashPeer(cInfo.Peer) + "-" + cInfo.Uid;
                }
            }
        }

        Debug.LogWarning("Found " + (ClientList.Count - connectedClientCount) + " disconnected players in {" + listName + "}:" + peerDiag);
    }

    //Send a RPC to tell everyone in the queue how many people are in line and let the clients display it.
    private void SendQueueUpdateToPlayers(Dictionary<NetworkPeer, ClientInfo> QueuedClientList)
    {
        if (QueuedClientList.Count == 0) return;

        QueuedClientInfo newClientInfo = new QueuedClientInfo();

        newClientInfo.LastWaitTime = GetAvgUserWaitTime();
        newClientInfo.QueuedClientCount = QueuedClientList.Count;
        newClientInfo.MatchesInProgress = m_ActiveServerList.Count;
        newClientInfo.RoomsWaitingToStart = m_AssignedServerList.Count;
        newClientInfo.EmptyServers = m_EmptyServerList.Count;

        //Go through the clients in the waiting list, create the list and send the queued list to each client
        int QueuePosition = 0;
        // Queue position follows the dictionary's enumeration order, not queue time. The same
        // object is reused, and its per-player fields are rewritten before each send.
        foreach (ClientInfo cInfo in QueuedClientList.Values)
        {
            newClientInfo.YourWaitTime = Time.time - cInfo.TimeQueued;
            newClientInfo.YourQueuePosition = QueuePosition;
            newClientInfo.RequiredClientsForRoom = GetMinClientsForRoomCreate(cInfo.QueueType);
            newClientInfo.PlayersInSameTier = GetNumberInTier(cInfo.Rating, QueuedClientList);

			this.RPCtoPeer("UpdateQueue", cInfo.Peer, newClientInfo);
            QueuePosition++;
        }
    }

    private void AddClientToQueue(ClientInfo cInfo)
    {
        // The beginner queue is only used when m_NewbQueueLvl is above 0, and only for levels
        // strictly below it. IsClientInQueue must use the same rule.
        if (m_NewbQueueLvl > 0 && cInfo.AccountLevel < m_NewbQueueLvl)
        { 
            if (!m_QueuedClientListLevel1.ContainsKey(cInfo.Peer))
                m_QueuedClientListLevel1.Add(cInfo.Peer, cInfo);
        }
        else if (!m_QueuedClientList.ContainsKey(cInfo.Peer)) 
            m_QueuedClientList.Add(cInfo.Peer, cInfo);

        // Resets the wait clock even if the client was already queued.
        cInfo.TimeQueued = Time.time;	// update time in queue
        m_QueuedPlayersNeedUpdate = true;

        // spinner on the client until we get another update
        RPCtoPeer("AddToQueue", cInfo.Peer, cInfo.QueueType);
    }

    private void AddClientToPreRoom(ClientInfo cInfo)
    {
        ClientInfo throwAway = null;
        if (m_IdleClientList.TryGetValue(cInfo.Peer, out throwAway))
            m_IdleClientList.Remove(cInfo.Peer);

        // Only the first call adds the client and sends the RPCs; repeat calls do nothing.
        if (!m_ClientsInPreRoom.TryGetValue(cInfo.Peer, out throwAway))
        {
            m_ClientsInPreRoom.Add(cInfo.Peer, cInfo);
            cInfo.IsInPreRoom = true;

            // Tell the client that they are local
            // note there is currently no RPC for non-local
            RPCtoPeer("LocalPlayer", cInfo.Peer, cInfo.ID);
			RPCtoPeer("ATPR", cInfo.Peer, cInfo.ID, true, cInfo.SelectedShip[0], cInfo.SelectedShip[1], cInfo.SelectedShip[2], cInfo.QueueType);	// Add To PreRoom
        }
    }

    private bool IsClientInQueue(ClientInfo cInfo)
    {
        if (m_NewbQueueLvl > 0 && cInfo.AccountLevel < m_NewbQueueLvl)
            return m_QueuedClientListLevel1.ContainsKey(cInfo.Peer);
        else
            return m_QueuedClientList.ContainsKey(cInfo.Peer);
    }

    private static void AddClientToList(ClientInfo clientInfo, List<ClientInfo> clients, ref int count)
    {
        // The count grows by PartySize, so callers' totals are player counts.
        count += clientInfo.PartySize;
        clients.Add(clientInfo);
	}

    private int AdjustPlayerRating(bool merged, ClientInfo clientInfo, bool trueRating = false, bool useAvgRating = false)
    {
        int playerRating;

		// trueRating takes PlayerRating and ignores useAvgRating.
		if (trueRating)
        {
            playerRating = clientInfo.PlayerRating;
        }
        else
        {
            playerRating = !useAvgRating ? clientInfo.Rating : clientInfo.AvgRating;
        }


        // This uses <=, while queue routing uses <, so players exactly at m_NewbQueueLvl are
        // lowered too. For example, a rating of 1500 with an adjust of 200 becomes 1300.
        if (merged && clientInfo.AccountLevel <= m_NewbQueueLvl)
			return playerRating - m_NewPlayerRatingAdjust;	// lower player

        return playerRating;
    }

    private List<ClientInfo> AddClientsToRoom(List<ClientInfo> clientList, RoomInfo room, int minAcceptable, bool newbQueueMerged)
    {
        // update the player ratings to be the average of their parties
        for (int i = 0, cc = clientList.Count; i < cc; ++i)
        {
            if (clientList[i].Party != null)
                CheckPartyConnections(clientList[i].Party);
        }

		List<ClientInfo> addedClients = new List<ClientInfo>();		//This is what we return at the end

		// Sorts the caller's list in place, highest Rating first. List.Sort is not stable, so
		// equal ratings can swap.
		clientList.Sort((x, y) => y.Rating.CompareTo(x.Rating));
        //sort by rating highest to lowest.  this is a rough guess at balance

        if (room.MatchType == MatchTypes.COOP_TEAM_ONLY)
        {
            // parties in coop team queue should just add in their entire party right away because most of the room is already pre set.
            foreach (ClientInfo client in clientList)
            {
                if (client.Party == null)
                    continue;   // we only want to examine parties

                foreach (ClientInfo partyClient in client.Party.Members)
                {
                    // client may be a member cleared below, so its Party is checked again. Members
                    // was read before that, so iteration still continues.
                    if (client.Party != null && (System.Object)partyClient == (System.Object)client.Party.Leader)
                    {
                        int randomIndex = UnityEngine.Random.Range(0, partyClient.ZoneMapPreferences.Count);
                        room.ZoneMapID = partyClient.ZoneMapPreferences[randomIndex];
                        EndGamesAPIUtilities.GetOption(room.ZoneMapID, out room.ZoneOption, Locale.xx);
                    }

                    if (IsConnected(partyClient.Peer))
                    {
                        addedClients.Add(partyClient);
                        this.AddClientToRoom(partyClient, room, 0);
                    }
                    else
                    {
                        // A disconnected member is detached from the party and left out of the
                        // room.
                        partyClient.Party = null;
                    }
                }

                // Only the first party in the list is placed. Solo clients are never added to a
                // COOP_TEAM_ONLY room here.
                break;  // we should only have the first party in coop Team
            }

            return addedClients;
        }

        // main processing
        // 1.  Sort players by "Rating"
        // 2.  Sublist has maximum skill range (# and/or pct)
        // 3.  Add necessary clients, split into 2 teams, assign to Client arrays, etc.

        List<ClientInfo> tmpClientsInList = new List<ClientInfo>();

        int tmpTeamRating = 0;

        int roomRating = room.GetRoomRating(false);
        // -9999 from GetRoomRating is taken to mean the room accepts any rating.
        bool anyRoomRating = roomRating == -9999;

        // With the coop filter switch on, coop rooms take any rating.
        bool ignoreRatingRange = m_SkipCoopMatchFiltering && (room.MatchType == MatchTypes.COOP || room.MatchType == MatchTypes.COOP_WITH_AI);

        int mapId = Utilities.GetRandomMapID();
        if (m_UseGlobalMapVote && m_CurrentGlobalMap > 0)
            mapId = m_CurrentGlobalMap;

		// Each solo client or party leader, in descending rating order, becomes the anchor in
		// turn. Its rating is the centre of the range. The first anchor whose candidates can be
		// split into teams wins.
		if (anyRoomRating)
		{
            // if any rating is okay for this room, look at the first available client remove it and create the room with them.
            // every client will fall under this rating range

            for (int i = 0; i < clientList.Count; ++i)
            {
                ClientInfo startingClient = clientList.ElementAt(i);

                // Once a developer's map is picked, mapId is not reset, so later anchors in this
                // loop keep it.
                if (startingClient.IsDeveloper && startingClient.ZoneMapPreferences.Count > 0 && !m_UseGlobalMapVote)
                {
                    int randomIndex = UnityEngine.Random.Range(0, startingClient.ZoneMapPreferences.Count);
                    mapId = startingClient.ZoneMapPreferences[randomIndex];
                }

                // Non-leader members are skipped because they come in with their leader.
                if (startingClient.Party != null && (object)startingClient.Party.Leader != (object)startingClient)
                    continue; // not party leader, skip

                // set the mapstuff for the attempt
                room.ZoneMapID = mapId;
                EndGamesAPIUtilities.GetOption(room.ZoneMapID, out room.ZoneOption, Locale.xx);

                roomRating = AdjustPlayerRating(newbQueueMerged, startingClient);

                int nextIndexToProcess = -1;

                for (int k = 0; k < clientList.Count; ++k)
                {
                    ClientInfo client = clientList[k];

                    // we can add if our client has no party
                    //         or if our client is a party leader that is not the next index to process and whose party fits in the room
                    if ((client.Party == null || (object)client.Party.Leader == (object)client && nextIndexToProcess != k && 

                        PartyWillFitInRoom(client.PartySize, tmpClientsInList, room, 0)) &&  // room can support our team members count wise
                        (ignoreRatingRange || CheckClientRoomRating(roomRating, room, client, newbQueueMerged)))  // rating in range, we check every client, SKILL!
                    {
                        // Parties go through ProcessAddPartyToRoom only when the room needs
                        // several parties. Otherwise the leader is added directly.
                        bool successfullyProcessed = client.Party == null || RoomRequiresMultipleParties(room) == false 
                            || ProcessAddPartyToRoom(client, ref nextIndexToProcess, k, room, roomRating, newbQueueMerged, clientList, tmpClientsInList, ref tmpTeamRating);

                        if (successfullyProcessed)
                            AddClientToList(client, tmpClientsInList, ref tmpTeamRating);
                    }
                }

				// tmpTeamRating holds summed PartySize from AddClientToList, so this compares a
				// player count with minAcceptable, not a rating.
				if (tmpTeamRating >= minAcceptable)
				{
                    bool foundMultipleTeams = TryToSortClientsIntoRoom(room, tmpClientsInList, minAcceptable, newbQueueMerged, ref addedClients);

                    if (foundMultipleTeams)
						break;
				}

				Debug.Log("No matches for rating:" + roomRating);

				// Candidates and the player count are reset before the next anchor is tried.
				tmpClientsInList.Clear();
				tmpTeamRating = 0;

            }
		}
		else  // We have a roomRating and we only match users that are within the RoomBracket.
		{
            int nextClientIndex = -1;

            for (int i = 0; i < clientList.Count; ++i)
            {
                ClientInfo currentClient = clientList[i];

                // we can add if our client has no party
                //         or if our client is a party leader that is not the next index to process and whose party fits in the room
                if ((currentClient.Party == null || (object)currentClient.Party.Leader == (object)currentClient && nextClientIndex != i && 

                    PartyWillFitInRoom(currentClient.PartySize, tmpClientsInList, room, 0)) // room can support our team members count wise
                    && (ignoreRatingRange || CheckClientRoomRating(roomRating, room, currentClient, newbQueueMerged)))  // rating in range, we check every client, SKILL!
                {
                    bool successfullyProcessed = currentClient.Party == null || RoomRequiresMultipleParties(room) == false 
                        || ProcessAddPartyToRoom(currentClient, ref nextClientIndex, i, room, roomRating, newbQueueMerged, clientList, tmpClientsInList, ref tmpTeamRating);

                    if (successfullyProcessed)
                        AddClientToList(currentClient, tmpClientsInList, ref tmpTeamRating);
                }
            }

            bool foundMultipleTeams = TryToSortClientsIntoRoom(room, tmpClientsInList, minAcceptable, newbQueueMerged, ref addedClients);

            if (foundMultipleTeams)
                return addedClients;

		}

        if (addedClients.Count < minAcceptable)
        {
			Debug.Log("Not enough players in range for room(" + room.GetHashCode() + "):" + roomRating + "," + clientList.Count);
        }

		return addedClients;
	}

    private int GetClientsInListCount(List<ClientInfo> clientList)
    {
        int totalClients = 0;
        foreach (ClientInfo clientInfo in clientList)
        {
            // A client without a party counts as one player whatever its PartySize holds.
            totalClients += clientInfo.Party == null ? 1 : clientInfo.PartySize;
        }

        return totalClients;
    }

	private bool TryToSortClientsIntoRoom(RoomInfo room, List<ClientInfo> clientsToAdd, int minAcceptable, bool newbQueueMerged, ref List<ClientInfo> addedClients)
    {
		int totalClients = GetClientsInListCount(clientsToAdd);
		// Free slots left in the room. For example, a max of 8 with 3 already in the room leaves
		// 5.
		int roomMax = (GetMaxClientsForMatch(room.MatchType) - room.Clients.Count);

		// Greedy fill in list order up to the free slots, then try a team split. On failure, drop
		// the last client attempted and retry with fewer players. Each pass lowers totalClients by
		// that client's PartySize.
		while (totalClients >= minAcceptable)
		{
			// Lets try to process using all the clients that are within reason, we could eventually get into tiers instead of going after everyone.
			List<ClientInfo> toAddToRoom = new List<ClientInfo>();
			int added = 0;
			for (int l = 0; l < clientsToAdd.Count; ++l)
			{
				if (added >= roomMax)
					break;

		        // A party too big for the remaining slots is skipped, not ended on, so smaller
		        // entries further down can still fill the gap.
		        if (clientsToAdd[l].PartySize + added > roomMax)
		            continue; // party too big

				toAddToRoom.Add(clientsToAdd[l]);
				added += clientsToAdd[l].PartySize;
			}

			List<ClientInfo>[] finalTeams;
			ClientInfo lastClientAttempted;
		    // addedClients is an out argument, so it is replaced on every attempt, including
		    // failing ones.
		    if (TryToSortClientsIntoRoomPart2(room, toAddToRoom, minAcceptable, newbQueueMerged
                                                    , out addedClients, out finalTeams, out lastClientAttempted))
		    {
		        for (int i = 0; i < finalTeams.Length; ++i)
				{
		            int capturedI = i;
		            foreach (ClientInfo ClientToMove in finalTeams[capturedI])
					{
		                AddClientToRoom(ClientToMove, room, capturedI);
					}
				}

                if (room.ZoneOption != null && room.ZoneOption.HasExtra("rndship"))
                    SelectRandomDragonsForPlayers(room);

		        return true;
		    }
			// Remove the lastClientAttempted
            clientsToAdd.Remove(lastClientAttempted);
            totalClients -= lastClientAttempted.PartySize;
		}

        return false;
    }
    
    private int GetClientsInListRating(List<ClientInfo> clients, bool newbQueueMerged, bool includeParty)
	{
		int returnVal = 0;
		for (int i = 0, cc = clients.Count; i < cc; ++i)
		{
			// A party leader's entry stands for the whole party, so every member's rating is
			// summed.
			if (includeParty && clients[i].Party != null)
			{
				for (int j = 0, pc = clients[i].Party.Members.Count; j < pc; ++j)
				{
					returnVal += AdjustPlayerRating(newbQueueMerged, clients[i].Party.Members[j]);
				}
			}
			else
			{
				returnVal += AdjustPlayerRating(newbQueueMerged, clients[i]);
			}
		}

		return returnVal;
	}

	/// <summary>
	/// Search state: players per team in teamSize (summed PartySize), and clients still to place in
	/// x.
	/// </summary>
	private class TeamSearchProgress
	{
		public List<ClientInfo>[] team;
		public int[] teamSize;
		public List<ClientInfo> x;

		/// <summary>
		/// Copies the lists so branches don't share them; the ClientInfo objects themselves are
		/// shared.
		/// </summary>
		public void CopyFrom(TeamSearchProgress other)
		{
			team = new List<ClientInfo>[other.team.Length];
			teamSize = new int[other.teamSize.Length];

			for (int i = 0; i < team.Length; ++i)
			{
				teamSize[i] = other.teamSize[i];
				team[i] = new List<ClientInfo>();
				team[i].AddRange(other.team[i].ToArray());
			}

            x = new List<ClientInfo>();
			x.AddRange(other.x.ToArray());
		}
	}

	private class TeamSearchResult
	{
		public TeamSearchProgress best;
		public int[] rating;
		public int ratingDelta;
		public int totalClients;
		public ClientInfo failClient;

		public TeamSearchResult ()
		{
			best = null;
            // Starts at int.MaxValue so the first scored candidate always beats it.
            ratingDelta = int.MaxValue;
			totalClients = 0;
			failClient = null;
		}
	}
    /// <summary>
    /// Exhaustive search: each client left in x is tried on every team it fits, so the work grows
    /// about as teams^clients. A candidate is scored whenever enough players are placed (or none
    /// are left) and the evenness rule holds. More placed players wins; on a tie, the smaller
    /// rating gap wins.
    /// </summary>
    private bool FindOptimalTeams(TeamSearchProgress prog, int maxTeamSize, bool newbQueueMerged, int minClientsRequired, bool teamsMustBeEven, int initialTeamSizeDelta, ref TeamSearchResult progRes)
	{
		bool succeeded = false;

        // find out if any of our teams are "full", eg. there are no more clients
        // left in the search set

        // and if so appropriately adjust progRes.  To be full,
        // all the teams must have a minimum number of clients, and must be even.

        int totalClients = 0;
        for (int i = 0; i < prog.teamSize.Length; ++i)
            totalClients += prog.teamSize[i];

        // Evenness only compares team 0 with team 1. A single team, or teamsMustBeEven false,
        // skips it.
        if ((prog.x.Count == 0 || totalClients >= minClientsRequired)
            && (prog.team.Length == 1 || teamsMustBeEven == false || prog.teamSize[0] == prog.teamSize[1]))
        {
            // all the teams are at their minimum, evaluate this partition candidate.

            // this code assumes 2 teams, but could easily be modified;
            // however, the theory is to split clients into 2 teams to be as similar in rating as possible
            int deltaRating = 0;
			int[] rating = new int[prog.team.Length];
			for (int i = 0; i < prog.team.Length; ++i)
			{
				rating[i] = GetClientsInListRating(prog.team[i], newbQueueMerged, true);
			}

			// The gap only exists with two or more teams. For example, team ratings 3000 and 2800
			// give a delta of 200.
			if (rating.Length > 1)
				deltaRating = Mathf.Abs(rating[0] - rating[1]);

            if (progRes.best == null || (progRes.totalClients < totalClients ||
                 (progRes.totalClients == totalClients && progRes.ratingDelta > deltaRating)))
            {
                // best keeps a reference to prog, not a copy. Below, only prog.x is changed, so
                // the stored team and teamSize stay as scored.
                progRes.best = prog;
                progRes.rating = rating;
                progRes.ratingDelta = deltaRating;
				progRes.totalClients = totalClients;
            }

            succeeded = true;
        }

        if (prog.x.Count > 0)
        {
            //we have more clients to process into a list, so try adding this next one to each list
            ClientInfo client = prog.x[0];
            prog.x.RemoveAt(0);

            for (int iTeam = 0; iTeam < prog.team.Length; ++iTeam)
            {
                // check if we can add to the team; if the team is already at the max, we shouldn't add the client
                // or continue down this path.
				if ((prog.teamSize[iTeam] + client.PartySize) > maxTeamSize)
                   continue;

                // add the client and recurse
				TeamSearchProgress newprog = new TeamSearchProgress();
                newprog.CopyFrom(prog);
                newprog.team[iTeam].Add(client);
				newprog.teamSize[iTeam] += client.PartySize;

				succeeded |= FindOptimalTeams(newprog, maxTeamSize, newbQueueMerged, minClientsRequired, teamsMustBeEven, initialTeamSizeDelta, ref progRes);
            }

            // Records only the first party of two or more whose placement led to no accepted
            // candidate in any branch below. Solo clients are never recorded.
            if (!succeeded && progRes.failClient == null && client.PartySize > 1)
                progRes.failClient = client;
        }

        return succeeded;
    }

}
