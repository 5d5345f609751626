/*
 * Matches queued clients to lobby rooms, places them on teams, and hands full rooms to game
 * servers for launch. CheckClientRoomRating and PartyWillFitInRoom decide whether a candidate or
 * party may join a room, and ProcessAddPartyToRoom pairs large parties together.
 * TryToSortClientsIntoRoomPart2 proposes team placements, and AddClientToRoom moves each client
 * out of a queue dictionary into m_ClientsInRooms and syncs the room's peers. A server moves from
 * m_EmptyServerList to m_AssignedServerList when it is tied to a room, then to m_ActiveServerList
 * when its match begins. UpdateRooms checks every room's timers against Time.time on each call,
 * and sends LoadZone and then BeginMatch once a room's launch delay has passed.
 */
using System.Collections.Generic;
using System;
using UnityEngine;
using System.Linq;
using Ionic.Zlib;
using MatchTypes = NetworkLobbyBase.MatchTypes;
using ServerPlayerInfo = NetworkLobbyBase.ServerPlayerInfo;
using static Melnetra.AMQP.AMQPMessages;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    /// <summary>
    /// Tries to place clientsToAdd onto the room's teams without changing the room itself. It fills
    /// proposedTeams (always two lists) and addedClients, and returns true only if at least
    /// minAcceptable clients, party members included, were placed. On failure, failClient names the
    /// client that blocked placement. Placed clients are removed from clientsToAdd, so the caller's
    /// list shrinks as a side effect.
    /// </summary>
    private bool TryToSortClientsIntoRoomPart2(RoomInfo room, List<ClientInfo> clientsToAdd, int minAcceptable, bool newbQueueMerged, out List<ClientInfo> addedClients, out List<ClientInfo>[] proposedTeams, out ClientInfo failClient)
    {
        addedClients = new List<ClientInfo>();
        proposedTeams = new[] { new List<ClientInfo>(), new List<ClientInfo>() };

        // Even-team balancing applies only when the lobby requires it, the room has more than one
        // team, and a match needs more than one client to start.
        bool bothTeamsMustBeEven = m_RequiresEvenTeams && room.DesiredTeams() > 1 && GetMinClientsForMatchStart(room.MatchType) > 1;
        // Sorts larger parties first, then higher adjusted rating first. For example, a 3-party at
        // 1200 comes before a 3-party at 1100, which comes before a solo at 2000. Both algorithms
        // below depend on this order, because big groups must claim space before solos fill it.
        clientsToAdd.Sort((a, b) =>
            {
                int result = b.PartySize.CompareTo(a.PartySize);
                return result != 0
                           ? result
                           : AdjustPlayerRating(newbQueueMerged, b).
                                 CompareTo(AdjustPlayerRating(newbQueueMerged, a));
            });
        // Defaults the blame to the first sorted entry, so a caller has a client to report even if
        // no specific step fails.
        failClient = clientsToAdd.Count > 0 ? clientsToAdd[0] : null;

        if (m_UseNewMatchmakingAlgorithm)
        {
            int numTeams = room.DesiredTeams();
            // cap starts at minAcceptable and grows by every existing team member, making it the
            // total head count the search must reach. For example, minAcceptable 2 with teams of 3
            // and 2 gives 7.
            int cap = minAcceptable;
            int megaMap1Bias = 0;
            TeamSearchProgress current = new TeamSearchProgress();
            current.team = new List<ClientInfo>[numTeams];
            current.teamSize = new int[numTeams];
            for (int j = 0; j < numTeams; j++)
            {
                current.team[j] = room.GetTeam(j);
                current.teamSize[j] = room.GetTeamSize(j);
                cap += current.teamSize[j];
            }

            if (numTeams > 1)
            {
                // A positive bias means team 0 already holds more players than team 1. It is only
                // computed for two or more teams and stays 0 otherwise.
                megaMap1Bias = current.teamSize[0] - current.teamSize[1];
            }

            // The search gets its own copy of the candidates, so clientsToAdd is changed only by
            // the explicit Remove calls below.
            current.x = new List<ClientInfo>(clientsToAdd);

            // Per-team ceiling. For example, a 10-player match across 2 teams allows 5 per team.
            int maxTeamSize = GetMaxClientsForMatch(room.MatchType)/numTeams;
            TeamSearchResult result = new TeamSearchResult();
            
            if (FindOptimalTeams(current, maxTeamSize,
                newbQueueMerged, cap, bothTeamsMustBeEven, megaMap1Bias, ref result))
            {
                for (int j = 0; j < numTeams; j++)
                {
                    // Each best team begins with the room's existing members, so the first
                    // teamSize[j] entries are stripped to leave only the newly placed clients.
                    if (current.teamSize[j] > 0)
                    {
                        result.best.team[j].RemoveRange(0, current.teamSize[j]);
                        result.best.teamSize[j] -= current.teamSize[j];
                    }

                    for (int i = 0, leni = result.best.team[j].Count; i < leni; i++)
                    {
                        ClientInfo c = result.best.team[j][i];
                        // Only the party entry sits in the list, so its other members are expanded
                        // here and placed on the same team ahead of it. Disconnected members are
                        // logged and left out.
                        if (c.Party != null)
                        {
                            for (int p = 0, lenp = c.Party.Members.Count; p < lenp; p++)
                            {
                                ClientInfo partyMember = c.Party.Members[p];
                                if (partyMember != c)
                                {
                                    if (!IsConnected(partyMember.Peer))
                                    {
                                        UnityEngine.Debug.LogWarning("Had disconnected Peer (" + partyMember.Peer.ipAddress + ":" + partyMember.Peer.port + ") in party sort list");
                                        continue;
                                    }

                                    proposedTeams[j].Add(partyMember);
                                    addedClients.Add(partyMember);
                                }
                            }
                        }

                        addedClients.Add(c);
                        proposedTeams[j].Add(c);
                        // Only the listed client is removed from clientsToAdd; expanded party
                        // members are added to the results without touching that list.
                        clientsToAdd.Remove(c);
                    }
                }

                // addedClients counts expanded party members, so one 3-party satisfies a
                // minAcceptable of 3.
                return addedClients.Count >= minAcceptable;
            }
            else
            {
                failClient = result.failClient;
                return false;
            }
        }
        else
        {
            // This algorithm indexes only teams 0 and 1; a one-team room uses index 0 and its
            // team-1 values stay unused.
            int[] desiredTeamSize = new[] { room.GetTeamSize(0), room.GetTeamSize(1) };
            int[] roomTeamRating = new[] { room.GetTotalRatingForTeam(0, true), room.GetTotalRatingForTeam(1, true) };
            int clientsToAddCount = GetClientsInListCount(clientsToAdd);
            int totalRoomClients = desiredTeamSize[0] + desiredTeamSize[1] + clientsToAddCount;
            // Records which side was larger before adding anyone: 0 means team 0, 1 means team 1,
            // and -1 means they were equal. The final even check compares against this.
            int teamEvenStatus = desiredTeamSize[0] > desiredTeamSize[1] ? 0 : (desiredTeamSize[1] > desiredTeamSize[0] ? 1 : -1);
            // Target size per team once everyone is placed, at least 1. For example, teams of 3
            // and 2 plus 4 incoming across 2 teams gives ceil(9/2) = 5.
            int maxDesiredTeamSize = Mathf.Max(Mathf.CeilToInt((float)totalRoomClients / (float)room.DesiredTeams()), 1);
            int la = clientsToAdd.Count;
            // The loop runs once per original entry and always takes the current head of the list.
            // Because each success removes that head, the next pass sees the next client. Any
            // failure returns immediately.
            for (int i = 0; i < la; ++i)
            {
                ClientInfo client = failClient = clientsToAdd.First();

                // When teams must be even and they are level before the last entry, that entry is
                // held back rather than tipping the balance.
                if (bothTeamsMustBeEven && i == la - 1 && desiredTeamSize[0] == desiredTeamSize[1])
                {
                    break;
                }

                int teamIndex = 0;

                bool team0Full = desiredTeamSize[0] >= maxDesiredTeamSize;
                bool team1Full = desiredTeamSize[1] >= maxDesiredTeamSize;

                if (room.DesiredTeams() > 1)
                {
                    // A full team 0 forces team 1, even if team 1 is also full. A full team 1 with
                    // room on team 0 leaves the index at 0.
                    if (team0Full)
                    {
                        teamIndex = 1;
                    }
                    else if (!team1Full)
                    {
                        int winningTeam = roomTeamRating[0];
                        int losingTeam = roomTeamRating[1];
                        // The client joins the team with the lower total rating, and a tie is
                        // broken by a coin flip. For example, totals of 5000 and 4800 send the
                        // client to team 1.
                        teamIndex = winningTeam == losingTeam ? UnityEngine.Random.Range(0, 2) : winningTeam > losingTeam ? 1 : 0;
                        // If the whole party would exceed the per-team cap on the chosen side, it
                        // tries the other side instead. The check below then rejects it if that
                        // side overflows too.
                        if (client.Party != null && desiredTeamSize[teamIndex] + client.Party.Members.Count > GetMaxClientsForMatch(room.MatchType) / room.DesiredTeams())
                        {
                            teamIndex = teamIndex == 1 ? 0 : 1;
                        }
                    }
                }
                else if (team0Full)
                {
                    break;
                }

                if (client.Party != null)
                {
                    if (desiredTeamSize[teamIndex] + client.Party.Members.Count > GetMaxClientsForMatch(room.MatchType) / room.DesiredTeams())
                    {
                        failClient = client;
                        return false;
                    }

                    // Connected party members are placed before the leader and counted in that
                    // team's size and rating. Disconnected members are detached from the party
                    // instead of being placed.
                    foreach (ClientInfo transfer in client.Party.Members)
                    {
                        if (transfer != client)
                        {
                            if (IsConnected(transfer.Peer))
                            {
                                roomTeamRating[teamIndex] += AdjustPlayerRating(newbQueueMerged, transfer);
                                ++desiredTeamSize[teamIndex];
                                proposedTeams[teamIndex].Add(transfer);
                                addedClients.Add(transfer);
                            }
                            else
                            {
                                transfer.Party = null;
                            }
                        }
                    }
                }

                bool addedClient = false;
                // The client's favourite dragon and weapon must both be allowed on the chosen
                // team. Otherwise the other team is tried, but only if it was not full at the
                // start of this iteration.
                if (room.IsDragonUsableOnTeam(client.FavoriteDragonOption, teamIndex) && room.IsWeaponUsableOnTeam(client.FavoriteWeaponOption, teamIndex))
                {
                    addedClient = true;
                }
                else if (room.DesiredTeams() > 1)
                {
                    int swappedTeam = teamIndex == 0 ? 1 : 0;
                    if (((swappedTeam == 0 && !team0Full) || (swappedTeam == 1 && !team1Full)) && room.IsDragonUsableOnTeam(client.FavoriteDragonOption, swappedTeam) && room.IsWeaponUsableOnTeam(client.FavoriteWeaponOption, swappedTeam))
                    {
                        addedClient = true;
                        teamIndex = swappedTeam;
                    }
                }

                if (addedClient)
                {
                    roomTeamRating[teamIndex] += AdjustPlayerRating(newbQueueMerged, client);
                    ++desiredTeamSize[teamIndex];
                    proposedTeams[teamIndex].Add(client);
                    addedClients.Add(client);
                    clientsToAdd.Remove(client);
                }
                else
                {
                    failClient = client;
                    return false;
                }
            }

            // The batch is discarded if teams must be even and end up uneven in a new way: they
            // started level, or the larger side flipped. For example, starting at 3 vs 2 and
            // ending at 4 vs 5 clears the batch, while ending at 5 vs 4 keeps it.
            if (bothTeamsMustBeEven && desiredTeamSize[0] != desiredTeamSize[1] && (teamEvenStatus == -1 || (teamEvenStatus == 1 && desiredTeamSize[0] > desiredTeamSize[1]) || (teamEvenStatus == 0 && desiredTeamSize[1] > desiredTeamSize[0])))
            {
                // Clearing the list makes the minAcceptable test below fail whenever minAcceptable
                // is above zero, while proposedTeams still holds the attempted placement.
                addedClients.Clear();
            }

            return addedClients.Count >= minAcceptable;
        }
    }

    /// <summary>
    /// Commits one client to a room and team. It removes the client from whichever queue holds it,
    /// records it in m_ClientsInRooms, applies favourite selections, and exchanges AddPlayer
    /// messages so the joiner and the existing members learn about each other.
    /// </summary>
    private void AddClientToRoom(ClientInfo client, RoomInfo room, int team)
    {
        m_QueuedPlayersNeedUpdate = true;
        // A client is held in either the main queue or the level-1 queue, so the level-1 queue is
        // tried only when the main removal finds nothing.
        if (!m_QueuedClientList.Remove(client.Peer))
        {
            m_QueuedClientListLevel1.Remove(client.Peer);
        }

        // Dictionary.Add throws if this peer is already recorded in a room.
        m_ClientsInRooms.Add(client.Peer, client);
        client.Team = team;
        client.Room = room;
        client.Ready = false;
        // Party membership is cleared on entry, so later code treats room members as individuals.
        client.Party = null;

        room.Clients.Add(client);
        room.TimeLastClientChange = Time.time;

        // The room's three option sets are copied into arrays for the EnterRoom message. Index 0
        // holds dragons, index 1 holds weapons and index 2 holds skins.
        int[] available = new int[room.AvailableShips[0].Count];
        room.AvailableShips[0].CopyTo(available);
        int[] availableWeapons = new int[room.AvailableShips[1].Count];
        room.AvailableShips[1].CopyTo(availableWeapons);
        int[] availableSkins = new int[room.AvailableShips[2].Count];
        room.AvailableShips[2].CopyTo(availableSkins);
        // Favourites are auto-selected unless the zone option carries the "rndship" extra. An
        // option ID of -1 means there is no favourite.
        if (room.ZoneOption == null || !room.ZoneOption.HasExtra("rndship"))
        {
            if (client.FavoriteDragonOption != -1)
            {
                int index = -1;
                // The broadcast converts an option ID into a selection index. The index stays -1
                // if no listener fills it in.
                Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref client.FavoriteDragonOption, ref index);
                ShipSelect(SelectionType.Ship, index, client.Peer);
            }
            if (client.FavoriteWeaponOption != -1)
            {
                int index = -1;
                Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref client.FavoriteWeaponOption, ref index);
                ShipSelect(SelectionType.Weapon, index, client.Peer);
            }
        }

        // The joiner is sent the room setup first. AddPlayer then announces the joiner to the
        // room's peers.
        RPCtoPeer("EnterRoom", client.Peer, client.ID, available, availableWeapons, availableSkins, room.MatchType, room.ZoneMapID);
        RPCtoPeer("AddPlayer", GetPeersInRoom(room), client.ID, client.Username, client.Ready, client.SelectedShip[0], client.SelectedSkin[0], client.SelectedShip[1], client.SelectedSkin[1], client.SelectedShip[2], client.SelectedSkin[2], client.SelectedOps, client.SelectedBoosts, client.Team, client.GetMasteryLevel(SelectionType.Ship), client.GetMasteryLevel(SelectionType.Weapon), client.GetCurrentShipTier());

        // Sends the joiner every other member's current state, so its view of the room starts
        // complete.
        foreach (ClientInfo cachedClient in room.Clients)
        {
            if (client != cachedClient)
            {
                RPCtoPeer("AddPlayer", client.Peer, cachedClient.ID, cachedClient.Username, cachedClient.Ready, cachedClient.SelectedShip[0], cachedClient.SelectedSkin[0], cachedClient.SelectedShip[1], cachedClient.SelectedSkin[1], cachedClient.SelectedShip[2], cachedClient.SelectedSkin[2], cachedClient.SelectedOps, cachedClient.SelectedBoosts, cachedClient.Team, cachedClient.GetMasteryLevel(SelectionType.Ship), cachedClient.GetMasteryLevel(SelectionType.Weapon), cachedClient.GetCurrentShipTier());
            }
        }

        if (room.FullRoomTimerActive)
        {
            float fullRoomTime = (Time.time - room.TimeFullRoom);
            float remainingTime = (m_FullRoomStartDelay - fullRoomTime);
            // A late joiner may need more than 10 seconds to get ready. For example, with a
            // 30-second delay and 25 seconds elapsed, only 5 remain, so the start moves back 10
            // seconds to leave 15, and the whole room is told. Otherwise only the joiner receives
            // the current timer.
            if (remainingTime < 10f)
            {
                room.TimeFullRoom += 10f;
                SendFullRoomTimerUpdate(room, NullPeer());
            }
            else
            {
                SendFullRoomTimerUpdate(room, client.Peer);
            }
        }

        if (room.ImminentLaunchTimerActive)
        {
            SendImminentLaunchTimerUpdate(room, client.Peer);
        }

        // Feeds the rolling average used by GetAvgUserWaitTime.
        AddUserWaitTime(Time.time - client.TimeQueued);
    }

    /// <summary>
    /// Ties a randomly chosen empty server to the room and moves it to the assigned list. Nothing
    /// happens when no empty server exists.
    /// </summary>
    private void AddEmptyServerToRoom(RoomInfo room)
    {
        if (m_EmptyServerList.Count <= 0)
        {
            return;
        }

        // The walk stops at the (serverIndex+1)-th entry. For example, serverIndex 2 picks the
        // third server in enumeration order.
        int serverIndex = UnityEngine.Random.Range(0, m_EmptyServerList.Count);

        int count = 0;
        foreach (ServerInfo serverInfo in m_EmptyServerList.Values)
        {
            if (++count > serverIndex)
            {
                room.Server = serverInfo;
                serverInfo.Room = room;
                break;
            }
        }

        // The server leaves the dictionary after the foreach has ended, so enumeration is never
        // disturbed.
        m_EmptyServerList.Remove(room.Server.Peer);
        m_AssignedServerList.Add(room.Server.Peer, room.Server);
    }

    /// <summary>
    /// Works out the rating tier that contains roomRating, from the highest threshold at or below
    /// it to the lowest threshold above it. The client passes only if it falls inside that
    /// half-open range. For example, with thresholds 1000 and 2000 and a room at 1500, a client at
    /// 1999 passes and one at 2000 fails.
    /// </summary>
    private bool IsClientRatingWithinRoomRating(int roomRating, ClientInfo newClient)
    {
        int lowestThreshold = int.MaxValue;
        int highestThreshold = int.MinValue;

        for (int i = 0; i < m_RatingThresholdValues.Count; i++)
        {
            if (roomRating < m_RatingThresholdValues[i])
            {
                if (m_RatingThresholdValues[i] < lowestThreshold)
                {
                    lowestThreshold = m_RatingThresholdValues[i];
                }
            }
            else
            {
                if (m_RatingThresholdValues[i] > highestThreshold)
                {
                    highestThreshold = m_RatingThresholdValues[i];
                }
            }
        }

        bool inRange = false;
        if (newClient.Rating >= highestThreshold && newClient.Rating < lowestThreshold)
        {
            inRange = true;
        }

        return inRange;
    }

    /// <summary>
    /// Lets a client's allowed rating gap grow with its own queue time and the room's age. For
    /// example, with an initial slide of 100, a client slide of 50 per 10 seconds after 30 seconds
    /// (150), and a room slide of 50, the client may be up to 300 points from roomRating. The
    /// client must also share the room's rating tier.
    /// </summary>
    private bool CheckClientRoomRating(int roomRating, RoomInfo room, ClientInfo client, bool newbQueueMerged)
    {
        // The room's age is measured either from its creation or from its last membership change,
        // depending on m_UseRoomCreateTimeForRating.
        float roomCreateTime = (m_UseRoomCreateTimeForRating) ? room.TimeCreated : room.TimeLastClientChange;
        int roomWaitSlide = Mathf.RoundToInt((Time.time - roomCreateTime) / m_RoomRatingSlideInterval * m_RoomRatingSlidePerInterval);
        float clientWaitingTime = Time.time - client.TimeQueued;
        // Once a party has waited the large-party threshold, that threshold is subtracted from its
        // waiting time. For example, with a 30-second threshold, a party queued 45 seconds earns
        // slide for 15 seconds.
        if (client.Party != null && clientWaitingTime >= m_LargePartyWaitTimeThreshold)
        {
            clientWaitingTime -= m_LargePartyWaitTimeThreshold;
        }
        
        int clientWaitSlide = Mathf.RoundToInt(clientWaitingTime/m_RatingSlideInterval*m_RatingSlidePerInterval);
        int clientMaxSlide = m_RatingInitialSlide + clientWaitSlide + roomWaitSlide;
        // The distance uses the adjusted rating, which depends on newbQueueMerged, while the tier
        // check uses the raw rating.
        int delta = Mathf.Abs(roomRating - AdjustPlayerRating(newbQueueMerged, client));
        return delta <= clientMaxSlide && IsClientRatingWithinRoomRating(roomRating, client);
    }

    private bool ClientHasMapPref(ClientInfo client, int mapID)
    {
        if (client.ZoneMapPreferences.Contains(mapID))
        {
            return true;
        }
        else
        {
            return false;
        }
    }

    /// <summary>
    /// Checks whether two parties, together with all pending clients, fit into the room by total
    /// head count and, for multi-team rooms, by how the groups can be split between teams.
    /// </summary>
    private bool PartyWillFitInRoom(int PartySize, List<ClientInfo> clientsToAdd, RoomInfo room, int PartySize2)
    {
        // The count from GetClientsInListCount is used instead of clientsToAdd.Count.
        int clientsToAddCount = GetClientsInListCount(clientsToAdd);
        int totalRoomClients = room.Clients.Count + PartySize + PartySize2 + clientsToAddCount;
        int maxClientsForMatch = GetMaxClientsForMatch(room.MatchType);
        if (totalRoomClients > maxClientsForMatch)
        {
            return false;
        }

        int numTeams = room.DesiredTeams();
        // Single-team rooms only need the head-count test above.
        if (numTeams > 1)
        {
            List<int> teamSizes = new List<int>();

            //Get all the parties from clientsToAdd, and add them into the teamSizes list
            foreach (ClientInfo client in clientsToAdd)
            {
                if (client.Party != null && client.PartySize > 1)
                {
                    teamSizes.Add(client.PartySize);
                }
            }

            //Check the party we're adding now, and add into teamSizes
            if (PartySize > 1)
            {
                teamSizes.Add(PartySize);
            }

            //Check the second party we're adding, and add that into teamSizes
            if (PartySize2 > 1)
            {
                teamSizes.Add(PartySize2);
            }

            //Sort the teamSizes list
            teamSizes.Sort((x, y) => (y.CompareTo(x)));

            //Make sure groups get distributed between teams properly
            int TeamSizeLimit = maxClientsForMatch / numTeams;
            // Groups are placed largest first onto team 0 when they fit, otherwise onto team 1,
            // starting from the current team sizes. For example, with a limit of 5 and teams of 2
            // and 1, groups of 3 and 3 end at 5 and 4, and a third group of 3 would fail. Solo
            // clients are not part of this split.
            int teamOneSize = room.GetTeamSize(0), teamTwoSize = room.GetTeamSize(1);
            foreach (int groupSize in teamSizes)
            {
                if (groupSize + teamOneSize <= TeamSizeLimit)
                {
                    teamOneSize += groupSize;
                }
                else if (groupSize + teamTwoSize <= TeamSizeLimit)
                {
                    teamTwoSize += groupSize;
                }
                else
                {
                    return false; //Group wont fit in current distribution
                }
            }
        }
        return true;
    }

    /// <summary>
    /// PVE and PVP_WITH_AI rooms report that they need multiple parties; every other match type
    /// returns false.
    /// </summary>
    private bool RoomRequiresMultipleParties(RoomInfo room)
    {
        MatchTypes matchType = room.MatchType;
        if (matchType == MatchTypes.PVE || matchType == MatchTypes.PVP_WITH_AI)
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Decides whether a large, recently queued party may go into this room. Such a party needs
    /// either an existing large party in the room (skipPartyIndex becomes -2) or a later
    /// large-party leader from clientList that fits and passes the rating check. Every such leader
    /// is added to clientsToAdd, and skipPartyIndex ends at the last one's index. Returns false
    /// only when no partner was found. Small parties, parties past the wait threshold, and calls
    /// with skipPartyIndex already set return true.
    /// </summary>
    private bool ProcessAddPartyToRoom(ClientInfo client, ref int skipPartyIndex, int j, RoomInfo room, int roomRating, bool newbQueueMerged, List<ClientInfo> clientList, List<ClientInfo> clientsToAdd, ref int clientsAddCount)
    {
        if (client.Party != null && skipPartyIndex == -1 && client.PartySize >= m_MinPartySizeForForcedMatchups && Time.time - client.TimeQueued < m_LargePartyWaitTimeThreshold)
        {
            foreach (ClientInfo cachedClient in room.Clients)
            {
                if (cachedClient.Party != null && cachedClient.PartySize >= m_MinPartySizeForForcedMatchups)
                {
                    skipPartyIndex = -2;
                    break;
                }
            }

            if (skipPartyIndex == -1)
            {
                // Only entries after j are scanned, so parties earlier in the list are not
                // reconsidered.
                for (int roomPartIndex = j + 1; roomPartIndex < clientList.Count; roomPartIndex++)
                {
                    ClientInfo addClient = clientList[roomPartIndex];
                    if (addClient.Party != null && addClient.Party.Leader == addClient && addClient.PartySize >= m_MinPartySizeForForcedMatchups && PartyWillFitInRoom(client.PartySize, clientsToAdd, room, addClient.PartySize) && CheckClientRoomRating(roomRating, room, addClient, newbQueueMerged))
                    {
                        AddClientToList(addClient, clientsToAdd, ref clientsAddCount);
                        skipPartyIndex = roomPartIndex;
                    }
                }
            }

            if (skipPartyIndex == -1)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Rebuilds all three option sets for the room from the option data, keeping only options
    /// marked AutoSet.
    /// </summary>
    private void GetAvailableShipsForRoom(RoomInfo room)
    {
        FetchAvailableShipOptions(SelectionType.Ship, "ship", room);
        FetchAvailableShipOptions(SelectionType.Weapon, "weapon", room);
        FetchAvailableShipOptions(SelectionType.Avatar, "avatar", room);
    }

    private void InitAvailableShips()
    {
        InitAvailableShipOptions(SelectionType.Ship, "ship");
        InitAvailableShipOptions(SelectionType.Weapon, "weapon");
        InitAvailableShipOptions(SelectionType.Avatar, "avatar");
    }

    /// <summary>
    /// Adds the AutoSet options of one type to the global set for that selection slot. The options
    /// dictionary is obtained from whichever listener answers the broadcast.
    /// </summary>
    private void InitAvailableShipOptions(SelectionType sel, string optionType)
    {
        Dictionary<int, QuavaVoAPIModels.Option> temp = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionType, ref temp);
        foreach (QuavaVoAPIModels.Option ship in temp.Values)
        {
            if (ship.AutoSet)
            {
                m_GlobalAvailableShips[(int)sel].Add(ship.OptionID);
            }
        }
    }

    private void FetchAvailableShipOptions(SelectionType sel, string optionType, RoomInfo room)
    {
        // A fresh set replaces any earlier one, so options from a previous fetch are not carried
        // over.
        room.AvailableShips[(int)sel] = new HashSet<int>();
        Dictionary<int, QuavaVoAPIModels.Option> temp = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref optionType, ref temp);
        foreach (QuavaVoAPIModels.Option ship in temp.Values)
        {
            if (ship.AutoSet)
            {
                room.AvailableShips[(int)sel].Add(ship.OptionID);
            }
        }
    }

    /// <summary>
    /// Claims the first empty server in enumeration order and reports whether one existed. It
    /// returns right after removing the server, so the enumerator is never advanced past a change
    /// to the dictionary.
    /// </summary>
    private bool GetServerForRoom(RoomInfo room)
    {
        foreach (ServerInfo serverInfo in m_EmptyServerList.Values)
        {
            m_EmptyServerList.Remove(serverInfo.Peer);
            m_AssignedServerList.Add(serverInfo.Peer, serverInfo);
            room.Server = serverInfo;
            return true;
        }
        return false;
    }

    private void RemoveServerFromRoom(RoomInfo room)
    {
        // Dropping the server also cancels the room's timers, because a room cannot launch without
        // one.
        if (room != null && room.Server != null)
        {
            room.Server = null;
            CancelRoomTimers(room);
        }
    }

    /// <summary>
    /// Counts only entries whose peer is still connected. Both overloads return 0 for an empty
    /// dictionary.
    /// </summary>
    private int GetNumConnectedClients(Dictionary<uLink.NetworkPeer, ClientInfo> clientList)
    {
        int numConnected = 0;
        foreach (ClientInfo clientInfo in clientList.Values)
        {
            if (IsConnected(clientInfo.Peer))
            {
                ++numConnected;
            }
        }
        return numConnected;
    }

    private int GetNumConnectedClients(Dictionary<uLink.NetworkPeer, ClientInfo> clientList, MatchTypes queueType)
    {
        int numConnected = 0;
        foreach (ClientInfo clientInfo in clientList.Values)
        {
            if (IsConnected(clientInfo.Peer) && clientInfo.QueueType == queueType)
            {
                ++numConnected;
            }
        }
        return numConnected;
    }

    /// <summary>
    /// Keeps a rolling window of the most recent wait times. Each add removes at most one old entry
    /// once the count passes m_ClientsInAvgWaitTime.
    /// </summary>
    private void AddUserWaitTime(float WaitTime)
    {
        m_LastUserWaitTime.Enqueue(WaitTime);
        if (m_LastUserWaitTime.Count > m_ClientsInAvgWaitTime)
        {
            m_LastUserWaitTime.Dequeue();
        }
    }

    private float GetAvgUserWaitTime()
    {
        float avg = 0.0f;

        // An empty window returns 0 instead of dividing by zero.
        if (m_LastUserWaitTime.Count > 0)
        {
            foreach (float waitTime in m_LastUserWaitTime)
            {
                float value = waitTime;
                avg += value;
            }

            avg /= m_LastUserWaitTime.Count;
        }

        return avg;
    }

    /// <summary>
    /// Returns the longest current wait across both queues, or 0 when both are empty.
    /// </summary>
    private float GetLongestPlayerQueueTime()
    {
        float longestTime = 0.0f;
        foreach (ClientInfo clientInfo in m_QueuedClientListLevel1.Values)
        {
            float timeQueued = Time.time - clientInfo.TimeQueued;
            if (timeQueued > longestTime)
            {
                longestTime = timeQueued;
            }
        }
        foreach (ClientInfo clientInfo in m_QueuedClientList.Values)
        {
            float timeQueued = Time.time - clientInfo.TimeQueued;
            if (timeQueued > longestTime)
            {
                longestTime = timeQueued;
            }
        }
        return longestTime;
    }

    /// <summary>
    /// Uses the same tier bracketing as IsClientRatingWithinRoomRating, centred on clientRating. It
    /// then counts queued clients in that tier whose queue type is PVE or PVP_WITH_AI; other queue
    /// types are never counted.
    /// </summary>
    private int GetNumberInTier(int clientRating, Dictionary<uLink.NetworkPeer, ClientInfo> QueuedClientList)
    {
        int lowestThreshold = Int32.MaxValue;
        int highestThreshold = Int32.MinValue;

        for (int i = 0; i < m_RatingThresholdValues.Count; i++)
        {
            if (clientRating < m_RatingThresholdValues[i])
            {
                if (m_RatingThresholdValues[i] < lowestThreshold)
                {
                    lowestThreshold = m_RatingThresholdValues[i];
                }
            }
            else
            {
                if (m_RatingThresholdValues[i] > highestThreshold)
                {
                    highestThreshold = m_RatingThresholdValues[i];
                }
            }
        }

        int count = 0;
        foreach (ClientInfo clientInfo in QueuedClientList.Values)
        {
            if ((clientInfo.QueueType == MatchTypes.PVE || clientInfo.QueueType == MatchTypes.PVP_WITH_AI) && clientInfo.Rating >= highestThreshold && clientInfo.Rating < lowestThreshold)
            {
                ++count;
            }
        }
        return count;
    }

    private int GetMinClientsForRoomCreate(MatchTypes matchType)
    {
        // A positive per-match setting overrides the defaults below.
        if (m_MinClientsForRoomCreateByMatch[(int)matchType] > 0)
            return m_MinClientsForRoomCreateByMatch[(int)matchType];

        switch (matchType)
        {
            case MatchTypes.PVP:
            case MatchTypes.DUELING:
                // PVP and DUELING use half the global minimum, rounded up. For example, a minimum
                // of 5 gives 3. COOP_TEAM_ONLY needs a single client.
                return Mathf.CeilToInt(m_MinClientsForRoomCreate * 0.5f);
            case MatchTypes.COOP_TEAM_ONLY:
                return 1;
            default:
                return m_MinClientsForRoomCreate;
        }
    }

    private int GetMinClientsForMatchStart(MatchTypes matchType)
    {
        if (m_MinClientsForMatchStartByMatch[(int)matchType] > 0)
            return m_MinClientsForMatchStartByMatch[(int)matchType];

        switch (matchType)
        {
            case MatchTypes.PVP:
            case MatchTypes.DUELING:
                return Mathf.CeilToInt(m_MinClientsForMatchStart * 0.5f);
            case MatchTypes.COOP_TEAM_ONLY:
                return 1;
            default:
                return m_MinClientsForMatchStart;
        }
    }

    /// <summary>
    /// PVP, DUELING and PVP_WITH_AI rooms hold half the global maximum, rounded up. For example, 10
    /// gives 5. Callers divide this by the team count to get the per-team cap.
    /// </summary>
    private int GetMaxClientsForMatch(MatchTypes matchType)
    {
        switch (matchType)
        {
            case MatchTypes.PVP:
            case MatchTypes.DUELING:
            case MatchTypes.PVP_WITH_AI:
                return Mathf.CeilToInt(m_MaxClientsForMatch * 0.5f);
            default:
                return m_MaxClientsForMatch;
        }
    }

    private void UpdateRooms()
    {
        // Rooms are not processed until options have loaded, unless the lobby is shutting down.
        // They are also held while a global map vote is in use and no map has been chosen.
        if (!(m_OptionsLoaded || m_Shutdown) || (m_UseGlobalMapVote && m_CurrentGlobalMap <= 0))
        {
            return;
        }

        if (m_UseInstancer && m_MQConnection != null)
        {
            int emptyServers = m_EmptyServerList.Count;
            // A server is requested only when none are empty. Once a request is outstanding, the
            // next one waits until 30 seconds have passed since the last.
            if (emptyServers == 0 && (!m_ServerRequested || Time.time - m_LastServerRequest > 30.0f))
            {
                m_ServerRequested = true;
                m_LastServerRequest = Time.time;

                RequestServerMessage _msg = new RequestServerMessage { Version = m_Settings.m_LobbyVersion, Platform = PlatformExtraInfo.GetPlatform(true) };
                _msg.AddArgument("LobbyIP", m_ExternalIP);
                _msg.AddArgument("LobbyPort", m_LobbyPort.ToString());
                m_MQConnection.RequestServer(_msg);
            }
        }

        List<RoomInfo> removelist = new List<RoomInfo>();
        foreach (RoomInfo roomInfo in m_RoomList)
        {
            // A room can progress only with enough clients and an assigned server. When even teams
            // are required, the teams must also be even, although a lone client is exempt. A room
            // failing any condition has its timers cancelled.
            if (roomInfo.Clients.Count >= GetMinClientsForMatchStart(roomInfo.MatchType) && roomInfo.Server != null && (!roomInfo.RequiresEvenTeams || roomInfo.AreTeamsEven() || roomInfo.Clients.Count == 1))
            {
                if (roomInfo.ImminentLaunchTimerActive)
                {
                    if (Time.time - roomInfo.TimeImminentLaunchTimer >= m_ImminentLaunchDelay)
                    {
                        roomInfo.ImminentLaunchTimerActive = false;
                        removelist.Add(roomInfo); //mark this room to move to payload stage
                        string zoneName = Utilities.GetZoneMapNameByID(roomInfo.ZoneMapID);
                        RPCtoPeer("LoadZone", roomInfo.Server.Peer, zoneName); //send the command to load the zone
                    }
                }
                else
                {
                    bool allReady = false;
                    // The full-room timer starts the first time a room qualifies, if that feature
                    // is enabled, and every peer is told.
                    if (!roomInfo.FullRoomTimerActive && m_UseFullRoomStartTimer)
                    {
                        roomInfo.TimeFullRoom = Time.time;
                        roomInfo.FullRoomTimerActive = true;
                        SendFullRoomTimerUpdate(roomInfo, NullPeer());
                    }

                    if (roomInfo.FullRoomTimerActive)
                    {
                        float fullRoomTime = (Time.time - roomInfo.TimeFullRoom);
                        if (fullRoomTime >= m_FullRoomStartDelay)
                        {
                            allReady = true; //treat as if all clients have been set to ready
                        }
                    }

                    // Without an expired full-room timer, the room launches only once every client
                    // has marked itself ready.
                    if (!allReady)
                    {
                        allReady = true;
                        foreach (ClientInfo clientInfo in roomInfo.Clients)
                        {
                            if (!clientInfo.Ready)
                            {
                                allReady = false;
                                break;
                            }
                        }
                    }

                    // Moving to the imminent-launch stage stops the full-room timer. Any empty
                    // selection slot, shown by a negative value, gets the first available option,
                    // and unready clients are forced ready so the payload receives complete
                    // loadouts.
                    if (allReady)
                    {
                        roomInfo.FullRoomTimerActive = false;
                        roomInfo.ImminentLaunchTimerActive = true;
                        roomInfo.TimeImminentLaunchTimer = Time.time;
                        SendImminentLaunchTimerUpdate(roomInfo, NullPeer());

                        //Force all clients in room to pick a ship as ready
                        foreach (ClientInfo clientInfo in roomInfo.Clients)
                        {
                            for (int i = 0; i < (int)SelectionType.Size; i++)
                            {
                                if (clientInfo.SelectedShip[i] < 0)
                                {
                                    AssignFirstAvailableShip((SelectionType)i, clientInfo);
                                }
                            }

                            if (!clientInfo.Ready)
                            {
                                clientInfo.Ready = clientInfo.PendingReady = true;
                                SendClientReadyState(clientInfo);
                            }
                        }
                    }
                }
            }
            else
            {
                CancelRoomTimers(roomInfo);
            }
        }

        // Rooms are launched from a separate list because m_RoomList is modified below, which is
        // not allowed while the room loop enumerates it.
        foreach (RoomInfo roomInfo in removelist)  //loop through our list of rooms that we should launch up payloads
        {
            UnityEngine.Debug.Log("Beginning Match");

            List<ServerPlayerInfo> playerInfo = new List<ServerPlayerInfo>();  //put the list of players in the room in a data format the payloads understand
            foreach (ClientInfo clientInfo in roomInfo.Clients)
            {
                ServerPlayerInfo playerInfoItem = new ServerPlayerInfo();
                playerInfoItem.Username = clientInfo.Username;
                playerInfoItem.Uid = clientInfo.Uid;
                playerInfoItem.Token = clientInfo.Token;
                playerInfoItem.SessionID = clientInfo.SessionID;
                playerInfoItem.Team = clientInfo.Team;
                playerInfoItem.SelectedShip = clientInfo.SelectedShip[(int)SelectionType.Ship];
                playerInfoItem.SelectedShipSkin = clientInfo.SelectedSkin[(int)SelectionType.Ship];
                playerInfoItem.SelectedWeapon = clientInfo.SelectedShip[(int)SelectionType.Weapon];
                playerInfoItem.SelectedWeaponSkin = clientInfo.SelectedSkin[(int)SelectionType.Weapon];
                playerInfoItem.SelectedAvatar = clientInfo.SelectedShip[(int)SelectionType.Avatar];
                playerInfoItem.SelectedAvatarSkin = clientInfo.SelectedSkin[(int)SelectionType.Avatar];
                playerInfoItem.SelectedOps = clientInfo.SelectedOps;
                playerInfoItem.SelectedBoosts = clientInfo.SelectedBoosts;
                playerInfoItem.SelectedTech = clientInfo.SelectedTech;
                playerInfoItem.IsBot = false;
                playerInfoItem.LobbyID = clientInfo.ID;
                playerInfoItem.ShipMasteryLevel = clientInfo.GetMasteryLevel(SelectionType.Ship);
                playerInfoItem.WeaponMasteryLevel = clientInfo.GetMasteryLevel(SelectionType.Weapon);
                playerInfoItem.ShipTier = clientInfo.GetCurrentShipTier();
                playerInfoItem.ForgeLoadout = clientInfo.ForgeLoadout;
                playerInfo.Add(playerInfoItem);
            }

            // Bots are created after the human entries, so they follow them in the array sent to
            // the server.
            CreateBotsForRoom(roomInfo);
            foreach (ServerPlayerInfo serverPlayerInfo in roomInfo.Bots)
            {
                playerInfo.Add(serverPlayerInfo);
            }

            ServerPlayerInfo[] playerInfos = playerInfo.ToArray();
            RPCtoPeer("BeginMatch", roomInfo.Server.Peer, playerInfos.Length, SerializePlayerInfo(playerInfos), roomInfo.MatchType);
            // The log reads playerInfos[0], so at least one player or bot entry must exist at this
            // point.
            UnityEngine.Debug.Log("Starting match at:" + roomInfo.Server.Peer.GetHashCode() + "," + HashPeer(roomInfo.Server.Peer) + ", player0:" + playerInfos[0].Uid);

            MetricsAPI.LogEvent("LobbyServer_StartRoom", roomInfo.GetMetricsRatingStr());

            // Launched clients leave m_ClientsInRooms, the server moves from assigned to active,
            // and the room is dropped, so UpdateRooms no longer tracks this match.
            foreach (ClientInfo clientInfo in roomInfo.Clients)
            {
                m_ClientsInRooms.Remove(clientInfo.Peer);
            }
            m_AssignedServerList.Remove(roomInfo.Server.Peer);
            m_ActiveServerList.Add(roomInfo.Server.Peer, roomInfo.Server);
            m_RoomList.Remove(roomInfo);
            m_QueuedPlayersNeedUpdate = true;
        }
    }
}
