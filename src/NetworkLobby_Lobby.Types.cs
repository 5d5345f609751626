using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using uLink;

using NetworkPlayer=uLink.NetworkPlayer;
using NetworkMessageInfo=uLink.NetworkMessageInfo;
using NetworkDisconnection=uLink.NetworkDisconnection;

using MessageKeys=MsgKeys;

public partial class NetworkLobby_Lobby : NetworkLobbyBase 
{
	/// <summary>
	/// A class to contain the information for a currently formed room.
	/// </summary>
    protected partial class RoomInfo 
    {
        /// <summary>
        /// A list of the current clients in the room.
        /// </summary>
        public List<NetworkLobby_Lobby.ClientInfo> Clients = new List<NetworkLobby_Lobby.ClientInfo>();

        /// <summary>
        /// A list of the current AI server assets in the room.
        /// </summary>
        public List<NetworkLobbyBase.ServerPlayerInfo> Bots = new List<ServerPlayerInfo>();

        /// <summary>
        /// The value of Time.time at the point of this room being created.
        /// </summary>
        public float TimeCreated = Time.time;

        /// <summary>
        /// The value of Time.time at the point of the most recent client change (addition or removal)
        /// </summary>
        public float TimeLastClientChange = Time.time;

        /// <summary>
        /// The available ships.
        /// </summary>
        public HashSet<int>[] AvailableShips = { new HashSet<int>(), new HashSet<int>(), new HashSet<int>() };
		
		/// <summary>
		/// Map ID for the selected zone.
		/// </summary>
		public int ZoneMapID = -2;

    /// <summary>
    /// Track the weapons that are currently being used in 2v2 or Team matches to prevent queuing the same weapon on the same team.
    /// </summary>
    public List<int> ClaimedWeaponsListTeam0 = new List<int>();
    public List<int> ClaimedDragonsListTeam0 = new List<int>();
    public List<int> ClaimedWeaponsListTeam1 = new List<int>();
    public List<int> ClaimedDragonsListTeam1 = new List<int>();

        /// <summary>
        /// Returns the integer mean (avg true) or the median (avg false) of client ratings, and
        /// cNoRating for an empty room. The median path sorts Clients in place, so it reorders the
        /// room's list. Ratings 1000 and 1201 give a mean of 2201 / 2 = 1100.
        /// </summary>
        public int GetRoomRating(bool avg)
        {
            if (avg)
            {
                if (Clients.Count == 0)
                    return cNoRating;
                int iTotal = 0;
                foreach (ClientInfo info in Clients)
                    iTotal += info.PlayerRating;
                // Integer division truncates the fraction.
                return iTotal / Clients.Count;
            }
            else
            {
                // The median is the middle element for an odd count, otherwise the truncated mean
                // of the two middle ones. For 1000, 1200, 1500 and 1600 it is (1200 + 1500) / 2 =
                // 1350.
                if (Clients.Count == 0)
                    return cNoRating;
                else if (Clients.Count == 1)
                    return Clients.First().PlayerRating;
                else
                {
                    // Get the median rating, truncated to an integer.
                    Clients.Sort((a, b) => a.PlayerRating.CompareTo(b.PlayerRating));
                    if (Clients.Count % 2 != 0)
                        return Clients.ElementAt(Clients.Count / 2).PlayerRating;
                    else
                        return (Clients.ElementAt(Clients.Count / 2).PlayerRating + Clients.ElementAt(Clients.Count / 2 - 1).PlayerRating) / 2; // Integer division
                }
            }


        }

        /// <summary>
        /// Counts clients whose Team matches. An unused team number gives 0.
        /// </summary>
        public int GetTeamSize(int team)
        {
            int nSize = 0;
            foreach (ClientInfo info in Clients)
            {
                if (info.Team == team)
                    nSize++;
            }

            return nSize;
        }

        /// <summary>
        /// Builds a new list on each call, so callers can add or remove entries without touching
        /// Clients. The ClientInfo objects themselves are shared.
        /// </summary>
        public List<ClientInfo> GetTeam(int team)
        {
            List<ClientInfo> lst = new List<ClientInfo>();

            for (int n = 0, nCount = Clients.Count; n < nCount; n++)
            {
                if (Clients[n].Team == team)
                    lst.Add(Clients[n]);
            }

            return lst;
        }

        public int GetTotalRatingForTeam(int team)
        {
            return GetTotalRatingForTeam(team, false);
        }

        /// <summary>
        /// With newbQueueAdjust, each team member at or below m_NewbQueueLvl counts
        /// m_NewPlayerRatingAdjust lower. For players at 1500 and 1000, with the second at newb
        /// level and an adjust of 200, the total is 2300.
        /// </summary>
        public int GetTotalRatingForTeam(int team, bool newbQueueAdjust)
        {
            int ratingTotal = 0;
            foreach (ClientInfo info in Clients)
            {
                if (info.Team == team)
                {
                    ratingTotal += info.PlayerRating;

                    if (newbQueueAdjust && info.AccountLevel <= m_NewbQueueLvl)
                    {
                        ratingTotal -= m_NewPlayerRatingAdjust;
                    }
                }
            }

            return ratingTotal;
        }

        /// <summary>
        /// Only teams 0 and 1 are compared. Clients on any other team do not affect the result.
        /// </summary>
        public bool AreTeamsEven()
        {
            // We only use this to modify actual teams, not co-op or tdm-only situations where we always add to team 0
            if (this.MatchType == NetworkLobbyBase.MatchTypes.COOP || this.MatchType == NetworkLobbyBase.MatchTypes.COOP_WITH_AI || this.MatchType == NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY)
                return true;

            return (GetTeamSize(0) == GetTeamSize(1));
        }
    }

    protected class ChatHistoryItem
    {
        public ClientInfo speaker;
        public string message;
        public ENDGames.Localization.Locale languageCode;
        public float timestamp;
    }

    protected class PartyInvitation
    {
        public NetworkPeer inviter;
        public NetworkPeer invitee;
        public string inviterName;
        public string inviteeName;
        public float timeOfInvitation = Time.time;
    }

    /// <summary>
    /// A class to hold information about machines running match servers.
    /// </summary>
    protected class MachineInfo
    {
        public int numServersInUse;
        public int numEmptyServers;
        public string externalIP;
        public ServerInfo server;
    }

    protected enum NetworkPeerType
    {
        Client = 0,
        Server = 1,
        VersionPending = 2,
    }

    protected enum SelectionType
    {
        Ship = 0,
        Weapon = 1,
        Avatar = 2,
        Size, // the number of selection types; sizes the per-type arrays
    }
}
