/*
 * Runs the server side of a matchmaking lobby. It moves ready clients and fully ready parties from
 * pre-rooms into the queue, keeps clients' room countdowns in sync, and fills rooms with random
 * ship picks and bots. Game servers register through the ServerLogin RPC. A server with no players
 * goes to the empty list, and one that reports players goes to the active list with its room
 * rebuilt. ServerCheck tallies the empty, assigned and active lists by IP and asks for another
 * server when a machine has no empty one. Disconnect handling sweeps a peer out of every list and
 * sets m_QueuedPlayersNeedUpdate so queued players are reprocessed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net.Sockets;
using System.Security.Cryptography;
using uLink;
using static QuavaVoAPIModels;

public partial class NetworkLobby_Lobby : NetworkLobbyBase 
{
    /// <summary>
    /// Queues a client without a party once it is Ready. A party is queued only when every member
    /// is Ready, and then all members go together. Removals are gathered in peersToRemove and
    /// applied after the loop, because removing from m_ClientsInPreRoom while enumerating it would
    /// throw.
    /// </summary>
    private void UpdatePreRooms()
    {
        List<NetworkPeer> peersToRemove = new List<NetworkPeer>();
        
        if (m_ClientsInPreRoom.Count > 0)
        {
            // Skipped when nobody is waiting in a pre-room.
            InitAvailableShips();
        }
        
		foreach (KeyValuePair<NetworkPeer, ClientInfo> entry in m_ClientsInPreRoom)
		{
            // Null entries fall through both branches and stay in the pre-room.
            if (entry.Value != null && entry.Value.Ready == true && entry.Value.Party == null)
            {
                AddClientToQueue(entry.Value);
                peersToRemove.Add(entry.Key);
            }
            else if (entry.Value != null && entry.Value.Party != null)
            {
                bool partyReady = true;

                // A single member who is not Ready blocks the whole party, and the break stops
                // checking further members.
                for (int peerIndex = 0; peerIndex < entry.Value.Party.Members.Count; peerIndex++)
                {
                    ClientInfo testPeer = entry.Value.Party.Members[peerIndex];
                    if (testPeer.Ready == false)
                    {
                        partyReady = false;
                        break;
                    }
                }

                if (partyReady == true)
                {
                    for (int peerIndex = 0; peerIndex < entry.Value.Party.Members.Count; peerIndex++)
                    {
                        ClientInfo peer = entry.Value.Party.Members[peerIndex];
                        AddClientToQueue(peer);
                        // Each member is removed by its own Peer, not by the key of the entry that
                        // triggered the party check.
                        peersToRemove.Add(peer.Peer);
                    }
                }
            }
		}

        // Dictionary.Remove returns false for a peer no longer present, so a peer listed more than
        // once here raises no error.
        for (int removeIndex = 0; removeIndex < peersToRemove.Count; removeIndex++)
        {
            m_ClientsInPreRoom.Remove(peersToRemove[removeIndex]);
        }
    }

    /// <summary>
    /// Turns off only the timers that are running and broadcasts each one's new state to the room.
    /// NullPeer() means the whole room rather than one client.
    /// </summary>
    private void CancelRoomTimers(RoomInfo room)
    {
        if (room.FullRoomTimerActive)
        {
            //cancel room timer 
            room.FullRoomTimerActive = false;
            // The flag is cleared before sending, so SendFullRoomTimerUpdate computes a delay of 0
            // and clients receive (false, 0).
            SendFullRoomTimerUpdate(room, NetworkLobbyBase.NullPeer());
        }

        if (room.ImminentLaunchTimerActive)
        {
            room.ImminentLaunchTimerActive = false;

            SendImminentLaunchTimerUpdate(room, NetworkLobbyBase.NullPeer());
        }
    }

    /// <summary>
    /// Tells clients whether the full-room countdown runs and how many seconds remain. A
    /// specificPeer other than NullPeer() gets a private update. NullPeer() targets every connected
    /// peer in the room, and nothing is sent when none is connected.
    /// </summary>
    private void SendFullRoomTimerUpdate(RoomInfo room, NetworkPeer specificPeer)
    {
        List<NetworkPeer> peersInRoom = GetPeersInRoom(room);
        if (NetworkLobbyBase.NullPeer() != specificPeer || peersInRoom.Count > 0)
        {
            // Remaining time is the start delay minus the time elapsed since TimeFullRoom. With a
            // delay of 10 set at time 100 and a current time of 104, it sends 6. An overdue timer
            // is clamped to 0 below.
            float launchDelay = ((room.FullRoomTimerActive == true) ? (m_FullRoomStartDelay - (Time.time - room.TimeFullRoom)) : 0.0f);
            if (launchDelay < 0.0f)
            {
                launchDelay = 0.0f;
            }

            Debug.Log("Sending Full Room Timer Update (" + room.FullRoomTimerActive + ")(" + launchDelay + ")");

            if (NetworkLobbyBase.NullPeer() != specificPeer)
            {
                RPCtoPeer("FullRoomTimer", specificPeer, room.FullRoomTimerActive, launchDelay);
            }
            else
            {
                RPCtoPeer("FullRoomTimer", peersInRoom, room.FullRoomTimerActive, launchDelay);
            }
        }
    }

    /// <summary>
    /// Same flow as the full-room update, using the imminent-launch flag, m_ImminentLaunchDelay,
    /// TimeImminentLaunchTimer and the ImminentTimer RPC.
    /// </summary>
    private void SendImminentLaunchTimerUpdate(RoomInfo room, NetworkPeer specificPeer)
    {
        List<NetworkPeer> peersInRoom = GetPeersInRoom(room);
        if (NetworkLobbyBase.NullPeer() != specificPeer || peersInRoom.Count > 0)
        {
            // With a delay of 5 set at time 200 and a current time of 207, this gives -2, which is
            // clamped to 0.
            float launchDelay = ((room.ImminentLaunchTimerActive == true) ? (m_ImminentLaunchDelay - (Time.time - room.TimeImminentLaunchTimer)) : 0.0f);
            if (launchDelay < 0.0f)
            {
                launchDelay = 0.0f;
            }

            Debug.Log("Sending Imminent Timer Update (" + room.ImminentLaunchTimerActive + ")(" + launchDelay + ")");

            if (NetworkLobbyBase.NullPeer() != specificPeer)
            {
                RPCtoPeer("ImminentTimer", specificPeer, room.ImminentLaunchTimerActive, launchDelay);
            }
            else
            {
                RPCtoPeer("ImminentTimer", peersInRoom, room.ImminentLaunchTimerActive, launchDelay);
            }
        }
    }

    /// <summary>
    /// Handles each client whose ship slot (index 0) is still -1; clients who already picked are
    /// untouched. It builds a weighted list of set indices from what the user owns and draws from
    /// it until PlayerCanUseShip accepts a pick. If no draw succeeds, it falls back to
    /// AssignFirstAvailableShip.
    /// </summary>
    private void SelectRandomDragonsForPlayers(RoomInfo room)
    {
        int numOfSelections = 0;
        // numOfSelections stays 0 if no listener answers. That leaves the weighted list empty and
        // sends the client straight to the fallback.
        Messenger<int>.BroadcastToAllListeners(c_GetSelectionCount[0], ref numOfSelections);

        for (int i = 0; i < room.Clients.Count; i++)
        {
            ClientInfo client = room.Clients[i];
            if (client.SelectedShip[0] == -1)
            {
                //throw darts
                HashSet<int> alreadyTriedSelection = new HashSet<int>();
                // availableOptions only caps the number of redraw attempts below.
                List<int> availableOptions = room.AvailableShips[0].ToList<int>();
                List<int> availableShipSkins = new List<int>();
                // Each set index gets one entry per owned count of the ship option, plus the
                // counts of its ship-skin and cosmetic children. A ship with Count 1, two skins
                // and one cosmetic appears 4 times, so it is four times as likely as a ship owned
                // with nothing else.
                for (int setIndex = 0; setIndex < numOfSelections; setIndex++)
                {
                    int shipIndex = -1;
                    // Turns the set index into a ship ID for the per-user lookup; shipIndex stays
                    // -1 if nobody answers.
                    Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref setIndex, ref shipIndex);

                    UserOption userOptions = null;
                    Messenger<long, int, UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref client.Uid, ref shipIndex, ref userOptions);
                    // A ship the user has no option for gets no entries and cannot be drawn.
                    if (userOptions == null)
                    {
                        continue;
                    }
                    
                    //we have to add the ship for each skin, because that is what the array is. 
                    for (int usrOptIndex = 0; usrOptIndex < userOptions.Count; usrOptIndex++)
                    {
                        availableShipSkins.Add(setIndex);
                    }

                    UserOption skin = null;
                    // Children can be null, so it is checked before the skin lookup; the cosmetic
                    // lookup below does the same.
                    if (userOptions.Children != null && userOptions.Children.TryGetValue((int)eEntity.ENTITY_SHIP_SKIN, out skin) == true)
                    {
                        for (int usrOptIndex = 0; usrOptIndex < skin.Count; usrOptIndex++)
                        {
                            availableShipSkins.Add(setIndex);
                        }
                    }

                    skin = null;
                    if (userOptions.Children != null && userOptions.Children.TryGetValue((int)eEntity.ENTITY_SHIP_COSMETIC, out skin) == true)
                    {
                        for (int usrOptIndex = 0; usrOptIndex < skin.Count; usrOptIndex++)
                        {
                            availableShipSkins.Add(setIndex);
                        }
                    }
                }

                //throw darts
                for (int dartThrowIndex = 0; dartThrowIndex < availableShipSkins.Count; dartThrowIndex++)
                {
                    // Makes at most as many draws as the list has entries. Each draw picks an
                    // entry uniformly, so heavily weighted ships win more often.
                    int rngSkin = UnityEngine.Random.Range(0, availableShipSkins.Count);
                    int randomSkinForShip = availableShipSkins[rngSkin];
                    //yo dawg, i hear you like tries, so i put a try in your dart thrower so you could throw while you throw.
                    int shipThrowAttemptCount = 0;
                    // Redraws while the pick was already rejected, but at most
                    // availableOptions.Count times. After that cap a repeated pick goes through to
                    // PlayerCanUseShip again.
                    while (alreadyTriedSelection.Contains(randomSkinForShip) && shipThrowAttemptCount < availableOptions.Count)
                    {
                        rngSkin = UnityEngine.Random.Range(0, availableShipSkins.Count);
                        randomSkinForShip = availableShipSkins[rngSkin];
                        shipThrowAttemptCount++;
                    }

                    //assign random index. 
                    if (PlayerCanUseShip(SelectionType.Ship, client, randomSkinForShip, true))
                    {
                        client.SelectedShip[(int)SelectionType.Ship] = randomSkinForShip;
                        client.SelectedSkin[(int)SelectionType.Ship] = -1; //grab default skin
                        ShipSelect(SelectionType.Ship, randomSkinForShip, client.Peer);
                        RPCtoPeer("PlayerRerolled", client.Peer, client.ARAMRerollsRemaining);
                        break; //get out nahn so jimmy
                    }
                    //no break here because we need to fill up a set of bad tries. 
                    alreadyTriedSelection.Add(randomSkinForShip);
                }

                // Still -1 after every draw, or with an empty weighted list, so the first
                // available ship is assigned and the Uid is logged.
                if (client.SelectedShip[0] == -1)
                {
                    AssignFirstAvailableShip(SelectionType.Ship, client);
                    Debug.Log("User was unable get a random dragon normally. " + client.Uid);
                }
            }
        }
    }

    /// <summary>
    /// Returns the room's clients in room order, filtered by IsConnected. Callers treat an empty
    /// result as "nobody to send to".
    /// </summary>
    private List<NetworkPeer> GetPeersInRoom(RoomInfo room)
    {
        List<NetworkPeer> outPeers = new List<NetworkPeer>();

        foreach (ClientInfo client in room.Clients)
        {
            if (IsConnected(client.Peer))
            {
                outPeers.Add(client.Peer);
            }
        }

        return outPeers;
    }

    /// <summary>
    /// Same filter as GetPeersInRoom plus a Team match. A null room gives an empty list instead of
    /// throwing.
    /// </summary>
    private List<NetworkPeer> GetTeammatesInRoom(RoomInfo room, int teamID)
    {
        List<NetworkPeer> outPeers = new List<NetworkPeer>();
        if (room != null)
        {
            foreach (ClientInfo client in room.Clients)
            {
                if (IsConnected(client.Peer) && client.Team == teamID)
                {
                    outPeers.Add(client.Peer);
                }
            }
        }

        return outPeers;
    }

    /// <summary>
    /// Fills open team slots with bots. It stops when there are no bot definitions, and for ARAM
    /// rooms when m_CreateBots is false. COOP rooms give bots only to team 1, as many as team 0 has
    /// players. Other match types give teams 0 and 1 enough bots to reach their share of the
    /// maximum.
    /// </summary>
    private void CreateBotsForRoom(RoomInfo room)
    {
        if (null == m_BotDefinitions || 
            (room.MatchType == MatchTypes.ARAM && !m_CreateBots))
        {
            return;
        }

        for (int teamIndex = 0; teamIndex <= 1; teamIndex++)
        {
            if (room.MatchType == MatchTypes.COOP && teamIndex == 0)
            {
                continue;
            }

            // With 10 max clients and 2 desired teams, a team with 3 players gets 10/2 - 3 = 2
            // bots. A COOP room with 4 players on team 0 gets 4 bots on team 1. A negative result
            // runs the loop zero times.
            int maxEnemies = ((room.MatchType == MatchTypes.COOP) ? room.GetTeamSize(0) : (GetMaxClientsForMatch(room.MatchType) / room.DesiredTeams() - room.GetTeamSize(teamIndex)));
            for (int enemyIndex = 0; enemyIndex < maxEnemies; enemyIndex++)
            {
                // The candidate list is rebuilt for each slot, so the filters below also see bots
                // added for earlier slots.
                List<AIPlayerDefinitions.Def> availableBots = new List<AIPlayerDefinitions.Def>();
                
                foreach (AIPlayerDefinitions.Def bot in m_BotDefinitions.m_Definitions)
                {
                    availableBots.Add(bot);
                }

                // When duplicates are disallowed, definitions matching a teammate's ship (index 0)
                // or weapon (index 1) are dropped. Only players on the same team count.
                foreach (ClientInfo client in room.Clients)
                {
                    if (client.Team == teamIndex)
                    {
                        if (!c_AllowDuplicateSelections[0])
                        {
                            AIPlayerSpawner.RemoveEntriesByShipType(availableBots, client.SelectedShip[(int)SelectionType.Ship]);
                        }

                        if (!c_AllowDuplicateSelections[1])
                        {
                            AIPlayerSpawner.RemoveEntriesByWeaponType(availableBots, client.SelectedShip[(int)SelectionType.Weapon]);
                        }
                    }
                }

                // Bots already on this team, including ones added earlier in this loop, are
                // excluded the same way.
                foreach (ServerPlayerInfo bot in room.Bots)
                {
                    if (bot.Team == teamIndex)
                    {
                        if (!c_AllowDuplicateSelections[0])
                        {
                            AIPlayerSpawner.RemoveEntriesByShipType(availableBots, bot.SelectedShip);
                        }

                        if (!c_AllowDuplicateSelections[1])
                        {
                            AIPlayerSpawner.RemoveEntriesByWeaponType(availableBots, bot.SelectedWeapon);
                        }
                    }
                }

                // If the filters leave nothing, this slot stays empty and the team can end up
                // short.
                if (availableBots.Count > 0)
                {
                    int randomIndex = UnityEngine.Random.Range(0, availableBots.Count);

                    AIPlayerDefinitions.Def newBot = availableBots[randomIndex];

                    ServerPlayerInfo newPlayer = new ServerPlayerInfo();
                    newPlayer.Username = ((null != m_BotDefinitions) ? m_BotDefinitions.GetFullBotName(newBot.ShipType, newBot.WeaponType) : newBot.Name);
                    // The first bot gets -1, the second -2, and so on, since the value is based on
                    // the bot count at creation. The same number becomes LobbyID below.
                    newPlayer.Uid = -room.Bots.Count - 1; // This account will never exist.  Just unique.
                    newPlayer.Token = string.Empty;
                    newPlayer.SessionID = 0;
                    newPlayer.Team = teamIndex;

                    newPlayer.SelectedShip = newBot.ShipType;

                    PlayerShipListUI.SShipInfo shipInfo = null;
                    // The skin is picked at random among the skin indices whose option resolves
                    // and is Visible. The definition's ShipSkin is used when no ship info comes
                    // back or no skin qualifies.
                    Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetShipInfoFromIndex, ref newBot.ShipType, ref shipInfo);
                    if (shipInfo != null)
                    {
                        List<int> availableShipSkins = new List<int>();
                        for (int skinIndex = 0; skinIndex < shipInfo.skinInfo.Length; skinIndex++)
                        {
                            PlayerShipListUI.SSkinInfo skinInfo = shipInfo.skinInfo[skinIndex];

                            Option skinOption = null;
                            if (EndGamesAPIUtilities.GetOption(skinInfo.optionID, out skinOption, ENDGames.Localization.Locale.xx) && skinOption.Visible)
                            {
                                availableShipSkins.Add(skinIndex);
                            }
                        }

                        if (availableShipSkins.Count > 0)
                        {
                            newPlayer.SelectedShipSkin = availableShipSkins[UnityEngine.Random.Range(0, availableShipSkins.Count)];
                        }
                        else
                        {
                            newPlayer.SelectedShipSkin = newBot.ShipSkin;
                        }
                    }
                    else
                    {
                        newPlayer.SelectedShipSkin = newBot.ShipSkin;
                    }

                    newPlayer.SelectedWeapon = newBot.WeaponType;
                    newPlayer.SelectedWeaponSkin = newBot.WeaponSkin;

                    newPlayer.SelectedAvatar = newBot.AvatarType;
                    newPlayer.SelectedAvatarSkin = newBot.AvatarSkin;

                    // Both spells come from the definition. Both boost slots get -1, the same
                    // unset marker SelectedShip uses.
                    newPlayer.SelectedOps = new int[2] { newBot.FirstSpell, newBot.SecondSpell };
                    newPlayer.SelectedBoosts = new int[2] { -1, -1 };
                    newPlayer.SelectedTech = null; //dont bother sending non players muh tech

                    newPlayer.ForgeLoadout = string.Empty;

                    newPlayer.IsBot = true;
                    // Bot IDs in later AddPlayer RPCs are therefore -1, -2, and so on.
                    newPlayer.LobbyID = (int)newPlayer.Uid;

                    newPlayer.ShipMasteryLevel = newBot.ShipMasteryLevel;
                    newPlayer.WeaponMasteryLevel = newBot.WeaponMasteryLevel;
                    newPlayer.ShipTier = newBot.ShipTier;

                    room.Bots.Add(newPlayer);
                }
            }
        }
    }

	/// <summary>
	/// Counts servers per IP, treating the empty list as idle and the assigned and active lists as
	/// in use. With no servers at all, a local process is requested if the lobby may spawn one
	/// directly. Otherwise a machine with 0 empty servers and 3 in use under a max of 4 gets a
	/// request, while one with 4 in use does not.
	/// </summary>
	protected void ServerCheck()
	{
		Dictionary<string, MachineInfo> machines = new Dictionary<string, MachineInfo>();
		AddServersToMachineList(machines, m_EmptyServerList, true);
        AddServersToMachineList(machines, m_AssignedServerList, false);
        AddServersToMachineList(machines, m_ActiveServerList, false);

		if (0 == machines.Count)
		{
            if (m_LobbyCanSpawnServersDirectly)
            {
                SpawnNewServer(null);
            }
		}
		else
		{
			foreach (MachineInfo info in machines.Values)
			{
				if (info.numEmptyServers == 0 && info.numServersInUse < m_MaxServersPerMachine)
				{
					SpawnNewServer(info.server);
				}
			}
		}
	}

	/// <summary>
	/// Machines are keyed by the IP each server reported at login. The first ServerInfo seen for an
	/// IP becomes machine.server, the peer that SpawnNewServer later messages.
	/// </summary>
	protected void AddServersToMachineList(Dictionary<string, MachineInfo> machines, Dictionary<NetworkPeer, ServerInfo> serverList, bool addToEmpty)
	{
		foreach (ServerInfo info in serverList.Values)
		{
			MachineInfo machine;
			if (!machines.TryGetValue(info.IP, out machine))
			{
				machine = new MachineInfo();
				machine.externalIP = info.IP;
				machine.server = info;
				machines.Add(info.IP, machine);
			}

			if (addToEmpty)
			{
				machine.numEmptyServers++;
			}
			else
			{
				machine.numServersInUse++;
			}
		}
	}

	/// <summary>
	/// Requests are throttled per host, keyed by IP or by an empty key for direct spawns. With a
	/// wait delay of 30 and a last request at time 100, a call at 120 returns early, while one at
	/// 131 sends and updates the timestamp.
	/// </summary>
	protected void SpawnNewServer(ServerInfo existingServer)
	{
        string hash = ((existingServer != null) ? existingServer.IP : string.Empty);

        float timePrevRequest = 0.0f;
        bool notifyPreviousRequest = m_LastServerSpawnRequest.TryGetValue(hash, out timePrevRequest);
        if (notifyPreviousRequest && (Time.time - timePrevRequest) < m_NewServerConnectWaitDelay)
        {
            return;
        }

		if (existingServer == null)
		{
			Debug.Log("No empty servers found, spawning new one manually");

            string instanceName = "VorpServer";
            bool immortal = false;
            // The direct path broadcasts a new-process request for the named instance with
            // immortal set to false; whichever listener handles it does the spawning.
            Messenger<string, bool>.BroadcastToAllListeners(InstanceServerCommunicator.MsgRequestNewProcess, ref instanceName, ref immortal);
		}
		else
		{
			Debug.Log("No empty servers found on " + existingServer.IP + ", requesting new one");
			
			//tell the instance server we have a problem and need info
            RPCtoPeer("SpawnNewServer", existingServer.Peer);
		}

        // Add throws on an existing key, so a repeat request for a host updates its entry through
        // the indexer.
        if (!notifyPreviousRequest)
        {
            m_LastServerSpawnRequest.Add(hash, Time.time);
        }
        else
        {
            m_LastServerSpawnRequest[hash] = Time.time;
        }
    }

	//disconnect the player with the specified end_games account_id
	private void DisconnectPlayerByEndAccountID(long endAccountID)
	{
        // Gathers every record for the account across the lobby lists. Only the first connected
        // one is disconnected before the loop stops. If there is no record, or no connected one,
        // nothing happens.
        List<ClientInfo> clientInfos = null;
        if (!GetClientsInAnyList(endAccountID, out clientInfos))
        {
            return;
        }

        foreach(ClientInfo lobbyClient in clientInfos)
        {
			if (IsConnected(lobbyClient.Peer))
			{
				Disconnect(lobbyClient.Peer);
                break;
			}
		}
	}

	/// <summary>
	/// Builds an "ip:port" string from the peer's endpoint; here it only appears in log lines.
	/// </summary>
	protected string HashPeer(NetworkPeer peer)
	{
		return peer.endpoint.ipAddress + ":" + peer.endpoint.port;
	}

    /// <summary>
    /// Handles a transport-level loss of a server connection with the same cleanup as the
    /// ServerDisconnect RPC.
    /// </summary>
    protected void OnServerDisconnected(NetworkPeer peer)
    {
        Debug.Log("Server Disconnected From Lobby:" + peer.GetHashCode() + "," + HashPeer(peer));

        CleanUpServerDisconnect(peer);
    }

    /// <summary>
    /// Removes the peer from all three server lists, and any removal marks queued players for an
    /// update. An assigned server also detaches from its room. Once shutdown is pending and no
    /// active servers remain, completion is reported one time.
    /// </summary>
    private void CleanUpServerDisconnect(NetworkPeer peer)
    {
        // Remove returns true only when the peer was present, and |= keeps the flag set if it
        // already was.
        m_QueuedPlayersNeedUpdate |= m_EmptyServerList.Remove(peer);

        ServerInfo info = null;
        if (m_AssignedServerList.TryGetValue(peer, out info))
        {
            m_AssignedServerList.Remove(peer);
            RemoveServerFromRoom(info.Room);
            m_QueuedPlayersNeedUpdate = true;
        }

        m_QueuedPlayersNeedUpdate |= m_ActiveServerList.Remove(peer);

        if (m_Shutdown && !m_HasNotifiedShutdownComplete && m_ActiveServerList.Count == 0)
        {
            NotifyShutdownComplete();
        }
    }

    /// <summary>
    /// A wrong token removes the sender's peer-type record, so it is not held as a server. A valid
    /// login marks the peer as a Server and clears any stale entries for it. It then files a new
    /// ServerInfo by whether the server reports players.
    /// </summary>
    [RPC]
	private void ServerLogin(string Token, string IP, int Port, string ZoneName, int numExistingPlayers, byte[] playerData, NetworkP2PMessageInfo info)
	{
		Debug.Log("Received Server Verification Info: " + info.sender.GetHashCode() + "," + HashPeer(info.sender) + ", external:" + IP + "," + Port);

        if (Token != m_ServerToken)
        {
            Debug.LogWarning("Invalid Server Connection");
			m_PeerIdentifiers.Remove(info.sender);
        }
        else
        {
			m_PeerIdentifiers[info.sender] = NetworkPeerType.Server;
            // Clearing old entries first means a server logging in again replaces its record
            // instead of hitting Dictionary.Add on a duplicate key.
            m_ActiveServerList.Remove(info.sender);

			if (m_EmptyServerList.Remove(info.sender))
			{
				Debug.LogWarning("Adding New Server Login but had entry in EmptyServerList already");
			}

            ServerInfo existingServerInfo = null;
            if (m_AssignedServerList.TryGetValue(info.sender, out existingServerInfo))
            {
                Debug.LogWarning("Adding New Server Login but had entry in AssignedServerList already");
                m_AssignedServerList.Remove(info.sender);
                RemoveServerFromRoom(existingServerInfo.Room);
            }

            ServerInfo newInfo = new ServerInfo();
            newInfo.Peer = info.sender;
            newInfo.IP = IP;
            newInfo.Port = Port;
            newInfo.ZoneName = ZoneName;
            
			if (0 < numExistingPlayers)
            {
                // A server already running a match gets its room rebuilt from the serialized
                // players. Bots go straight into room.Bots and humans become ClientInfo records.
                RoomInfo room = newInfo.Room = new RoomInfo();

                ServerPlayerInfo[] serverPlayers = UnserializePlayerInfo(numExistingPlayers, playerData);
                foreach (ServerPlayerInfo player in serverPlayers)
                {
                    if (player.IsBot)
                    {
                        room.Bots.Add(player);
                        continue;
                    }

						ClientInfo newClient = new ClientInfo();
						newClient.ID = player.LobbyID;
						newClient.Username = player.Username;
						newClient.Uid = player.Uid;
						newClient.Token = player.Token;
						newClient.SessionID = player.SessionID;
						newClient.Team = player.Team;
						// Slot indices follow the layout used throughout: 0 ship, 1 weapon, 2
						// avatar, in both SelectedShip and SelectedSkin.
						newClient.SelectedShip[0] = player.SelectedShip;
						newClient.SelectedSkin[0] = player.SelectedShipSkin;
						newClient.SelectedShip[1] = player.SelectedWeapon;
						newClient.SelectedSkin[1] = player.SelectedWeaponSkin;
						newClient.SelectedShip[2] = player.SelectedAvatar;
						newClient.SelectedSkin[2] = player.SelectedAvatarSkin;
						newClient.SelectedOps = player.SelectedOps;
						newClient.SelectedBoosts = player.SelectedBoosts;
						newClient.SelectedTech = player.SelectedTech;
						newClient.ForgeLoadout = player.ForgeLoadout;
						
						room.Clients.Add(newClient);
					}

                m_ActiveServerList.Add(info.sender, newInfo);
            }
			else
			{
                // A server with no players waits in the empty list for assignment. It does not
                // count as active, so it can let a pending shutdown complete.
                newInfo.Room = null;
				m_EmptyServerList.Add(info.sender, newInfo);

				if (m_Shutdown && !m_HasNotifiedShutdownComplete && m_ActiveServerList.Count == 0)
				{
					NotifyShutdownComplete();
				}
			}

            // In both cases the queue is reprocessed and m_ServerRequested is cleared so another
            // server can be requested later.
            m_QueuedPlayersNeedUpdate = true;

            m_ServerRequested = false;
        }
	}

	[RPC]
    private void BeginMatchAck(string zoneName, int Port, NetworkP2PMessageInfo info)
    {
        // Sent by a server to confirm its match started. The lobby stores the zone and port and
        // shares player picks with the other team where needed. It then announces bots and sends
        // every connected peer the BeginMatch connection details.
        if (!ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            return;
        }

        Debug.Log("Got match ack from:" + info.sender.GetHashCode() + "," + HashPeer(info.sender));
        ServerInfo serverInfo;
        if (m_ActiveServerList.TryGetValue(info.sender, out serverInfo))
        {
            RoomInfo room = serverInfo.Room;
            // The acked zone and port overwrite the room server's record, so BeginMatch carries
            // the values the server confirmed.
            room.Server.ZoneName = zoneName;
            room.Server.Port = Port;

            if (!m_SendShipSelectionToEnemies)
            {
                foreach (ClientInfo author in room.Clients)
                {
                    // An author on team 0 is sent to team 1, and an author on any other team is
                    // sent to team 0.
                    RPCtoPeer("UpdatePlayer", GetTeammatesInRoom(room, (author.Team != 0) ? 0 : 1), author.ID, author.Username, author.Ready, author.SelectedShip[0], author.SelectedSkin[0], author.SelectedShip[1], author.SelectedSkin[1], author.SelectedShip[2], author.SelectedSkin[2], author.SelectedOps, author.SelectedBoosts, author.Team, author.GetMasteryLevel(SelectionType.Ship), author.GetMasteryLevel(SelectionType.Weapon), author.GetCurrentShipTier());
                }
            }

            foreach(ServerPlayerInfo botInfo in room.Bots)
            {
                // Bots are announced with Ready set to true because they never connect to the
                // lobby themselves.
                RPCtoPeer("AddPlayer", GetPeersInRoom(room), botInfo.LobbyID, botInfo.Username, true, botInfo.SelectedShip, botInfo.SelectedShipSkin, botInfo.SelectedWeapon, botInfo.SelectedWeaponSkin, botInfo.SelectedAvatar, botInfo.SelectedAvatarSkin, botInfo.SelectedOps, botInfo.SelectedBoosts, botInfo.Team, botInfo.ShipMasteryLevel, botInfo.WeaponMasteryLevel, botInfo.ShipTier);
            }

            RPCtoPeer("BeginMatch", GetPeersInRoom(room), room.Server.ZoneName, room.Server.IP, room.Server.Port, room.MatchType);
            Debug.Log("Telling all clients to go to:" + room.Server.IP + "," + room.Server.Port + ", player0:" + room.Clients[0].Uid);
        }
        else
        {
            Debug.LogWarning("Got BeginMatchAck for " + info.sender.endpoint.ToString() + " but server not found in active list");
        }
    }

	[RPC]
	private void ServerKickByEndAccountID(long endAccountID, NetworkP2PMessageInfo info)
	{
        // Kick requests are honoured only from peers confirmed as servers.
        if (ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            Debug.Log("Got server kick request:" + info.sender.GetHashCode() + "," + HashPeer(info.sender) + "," + endAccountID);
            DisconnectPlayerByEndAccountID(endAccountID);
        }
	}

	// The client's Rejoin answer to ExistingMatch: its new token goes to the match's server and the client back to that server.
	[RPC]
	private void ClientRejoin(bool rejoin, NetworkP2PMessageInfo info)
	{
		ClientInfo cInfo, activeClient;
		ServerInfo activeServer;
		if (!rejoin || !m_ClientsWaitingOnRejoin.TryGetValue(info.sender, out cInfo))
		{
			return;
		}
		// Removed before the active-match lookup, so a failed rejoin does not leave the client
		// waiting and a repeated answer is ignored.
		m_ClientsWaitingOnRejoin.Remove(info.sender);
		if (!GetActiveClient(cInfo.Uid, out activeClient, out activeServer))
		{
			RPCtoPeer("RejoinFail", info.sender);
			return;
		}
		// The match's server receives the uid and new token before the client is pointed at that
		// server's zone, IP and port.
		activeClient.Token = cInfo.Token;
		RPCtoPeer("UpdatePlayer", activeServer.Peer, cInfo.Uid, cInfo.Token);
		RPCtoPeer("BeginMatch", info.sender, activeServer.ZoneName, activeServer.IP, activeServer.Port, activeServer.Room.MatchType);
	}

	// The client's admin kick (and its ban, after the web API logged it), for a developer or admin as the chat menu's admin panel is.
	[RPC]
	private void KickByEndAccountID(long endAccountID, NetworkP2PMessageInfo info)
	{
		ClientInfo cInfo;
		// Anyone who is not a known client flagged as developer or admin is ignored without a
		// reply.
		if (GetClientInAnyList(info.sender, out cInfo) && (cInfo.IsDeveloper || cInfo.IsAdmin))
		{
			DisconnectPlayerByEndAccountID(endAccountID);
		}
	}

	[RPC]
	private void ServerDisconnect(NetworkP2PMessageInfo info)
	{
        // The graceful counterpart to OnServerDisconnected, accepted only from confirmed servers.
        if (ConfirmPeerType(info.sender, NetworkPeerType.Server))
        {
            Debug.Log("Got server disconnect:" + info.sender.GetHashCode() + "," + HashPeer(info.sender));
            CleanUpServerDisconnect(info.sender);
        }
	}

	[RPC]
    private void FavoriteOptionsChanged(int favoriteWeapon, int favoriteDragon, NetworkP2PMessageInfo info)
	{
		ClientInfo lobbyClient = null;
        // Ignored until the sender's initial load has finished. Note that the RPC passes the
        // weapon before the dragon.
        if (GetClientInAnyList(info.sender, out lobbyClient) && !lobbyClient.WaitingOnInitialLoad)
		{
            lobbyClient.FavoriteDragonOption = favoriteDragon;
            lobbyClient.FavoriteWeaponOption = favoriteWeapon;
		}
	}

	[RPC]
	private void MapPreferencesChanged(string mapPrefs, NetworkP2PMessageInfo info)
	{
		ClientInfo lobbyClient = null;
        // Ignored until the sender's initial load has finished.
        if (!GetClientInAnyList(info.sender, out lobbyClient) || lobbyClient.WaitingOnInitialLoad)
        {
            return;
        }

        // Replaces the whole preference list. It keeps IDs in the given order, duplicates
        // included, only if they parse and resolve to a visible option of type "zone". From
        // "12,abc,7", where 7 is not a zone, only 12 survives.
        string[] zoneIDs = mapPrefs.Split(',');
        lobbyClient.ZoneMapPreferences = new List<int>();
        for (int i = 0; i < zoneIDs.Length; i++ )
        {
            int zoneID;
            Option zone;
            if(int.TryParse(zoneIDs[i], out zoneID) && EndGamesAPIUtilities.GetOption(zoneID, out zone, ENDGames.Localization.Locale.xx) && zone.Visible == true && zone.Type == "zone")
            {
                // Parses the same text that TryParse already accepted, so the value equals zoneID.
                lobbyClient.ZoneMapPreferences.Add(int.Parse(zoneIDs[i]));
            }
        }

        // An empty result, including one from an empty string, falls back to the full list from
        // GetMapList(false).
        if (lobbyClient.ZoneMapPreferences.Count == 0)
        {
			Option[] defaultPreferences = Utilities.GetMapList(false);
			for (int i = 0; i < defaultPreferences.Length; i++)
			{
				lobbyClient.ZoneMapPreferences.Add(defaultPreferences[i].OptionID);
			}
        }
	}
    
    /// <summary>
    /// Sweeps the peer out of every lobby list and keeps the uid and record of the last list that
    /// held it. It then leaves any party and destroys the Forge updater object. The user's data is
    /// unloaded when no list still holds that account, and finally the lobby user count is resent.
    /// </summary>
    protected void OnClientDisconnected(NetworkPeer peer)
    {
        long userId = -1;
        ClientInfo clientInfo = null;
        ClientInfo outParam = null;

        // Each later list that holds the peer overwrites userId and clientInfo, so the last match
        // wins.
        if (RemoveClientFromQueues(peer, out outParam))
        {
            userId = outParam.Uid;
            clientInfo = outParam;
        }

        if (m_ClientsWaitingOnUserInfo.TryGetValue(peer, out outParam))
		{
			m_ClientsWaitingOnUserInfo.Remove(peer);
            userId = outParam.Uid;
            clientInfo = outParam;
		}

		if (m_ClientsWaitingOnRejoin.TryGetValue(peer, out outParam))
		{
			m_ClientsWaitingOnRejoin.Remove(peer);
            userId = outParam.Uid;
            clientInfo = outParam;
		}

		if (m_IdleClientList.TryGetValue(peer, out outParam))
		{
			m_IdleClientList.Remove(peer);
            userId = outParam.Uid;
            clientInfo = outParam;
		}

        if (m_SoloClientList.TryGetValue(peer, out outParam))
		{
			m_SoloClientList.Remove(peer);
            userId = outParam.Uid;
            clientInfo = outParam;
		}

        if (m_ClientsInAdventure.TryGetValue(peer, out outParam))
		{
			m_ClientsInAdventure.Remove(peer);
            userId = outParam.Uid;
            clientInfo = outParam;
		}

        // userId is still -1 only if no lobby list held the peer. The search then covers rooms on
        // active servers and stops at the first client with this peer.
        if (userId < 0)
        {
            //was disconnected while match was already running, so find out who matches the peer
            bool foundMatch = false;
            foreach (ServerInfo server in m_ActiveServerList.Values)
            {
                foreach (ClientInfo lobbyClient in server.Room.Clients)
                {
                    if (lobbyClient.Peer == peer)
                    {
                        userId = lobbyClient.Uid;
                        if (null == clientInfo)
                        {
                            clientInfo = lobbyClient;
                        }

                        foundMatch = true;
                        break;
                    }
                }

                if (foundMatch)
                {
                    break;
                }
            }
        }

        if(null != clientInfo && null != clientInfo.Party)
        {
            RemoveClientFromParty(clientInfo, PartyLeaveReasons.PLAYER_DISCONNECTED);
        }

        if (null != clientInfo && null != clientInfo.ForgeUpdater)
        {
            Destroy(clientInfo.ForgeUpdater.gameObject);
            clientInfo.ForgeUpdater = null;
        }

        List<ClientInfo> clientsFound = null;
        // Unloading happens only for a positive uid that no list still holds, so an account still
        // held by another record keeps its loaded data.
        if (userId > 0 && !GetClientsInAnyList(userId, out clientsFound))
        {
            Messenger<long>.BroadcastToAllListeners("DrameLor:UnloadUser", ref userId);
        }

		Debug.Log("Client Disconnected From Lobby (" + userId + ") [" + (string)peer.endpoint + "]");

        SendNumUsersInLobby();
    }

    /// <summary>
    /// Removes the peer from both queue lists, then from a room or, failing that, from the
    /// pre-room. outInfo ends as the last record found, and the result is true when any was found.
    /// </summary>
    private bool RemoveClientFromQueues(NetworkPeer peer, out ClientInfo outInfo)
    {
        ClientInfo info = null;
        outInfo = null;
        if (m_QueuedClientList.TryGetValue(peer, out info))
        {
            m_QueuedClientList.Remove(peer);
            outInfo = info;
            m_QueuedPlayersNeedUpdate = true;
        }

        if (m_QueuedClientListLevel1.TryGetValue(peer, out info))
        {
            m_QueuedClientListLevel1.Remove(peer);
            outInfo = info;
            m_QueuedPlayersNeedUpdate = true;
        }

        if (m_ClientsInRooms.TryGetValue(peer, out info))
		{
            // Leaving a room during team setup triggers a ban broadcast unless the lobby is
            // shutting down. With 5 minutes set, the message reads "banned for 5 minutes".
            if (m_BanOnLeaveRoomEnabled && !m_Shutdown)
            {
                int banTime = m_BanRoomLeaverForMinutes;
                string banMessage = "You have been banned for " + banTime + " minutes for leaving during team setup.";
                int code = (int)MatchSetFailureReason.Player_Leaving;
                Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("DrameLor:BanPlayer", ref info.Uid, ref banTime, ref code, ref banMessage, ref info.Platform);
            }

			m_ClientsInRooms.Remove(peer);
            outInfo = info;
            
			if (null != info.Room)
			{
                // Favorites bookkeeping and the change time run before the client leaves
                // room.Clients.
                info.Room.OnRemoveClientWithFavorites(info, info.Team);

                info.Room.TimeLastClientChange = Time.time;
                info.Room.Clients.Remove(info);

                // When the last client leaves, timers are reset (no peers remain, so nothing is
                // sent) and the room is dropped. Its server moves from the assigned list back to
                // the empty list.
                if (info.Room.Clients.Count == 0)
                {
                    CancelRoomTimers(info.Room);

                    m_RoomList.Remove(info.Room);
                    if (null != info.Room.Server)
                    {
                        m_AssignedServerList.Remove(info.Room.Server.Peer);
                        m_EmptyServerList.Add(info.Room.Server.Peer, info.Room.Server);
                    }
                }
                else
                {
                    // Remaining players are told which ID left. With a minimum of 4, dropping from
                    // 4 to 3 cancels the timers.
                    RPCtoPeer("RemovePlayer", GetPeersInRoom(info.Room), info.ID);

                    if (info.Room.Clients.Count < m_MinClientsForMatchStart)
                    {
                        //cancel room timers 
                        CancelRoomTimers(info.Room);
                    }
                }
			}
		}
		else if (m_ClientsInPreRoom.TryGetValue(peer, out info))
		{
            // The pre-room is checked only when the peer was not in a room.
            outInfo = info;
			m_ClientsInPreRoom.Remove(peer);
			m_QueuedPlayersNeedUpdate = true;
		}

        return (null != outInfo);
    }
}
