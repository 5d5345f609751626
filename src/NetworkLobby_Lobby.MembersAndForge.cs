/*
 * Runs the lobby server's player bookkeeping, its forge requests and a shared map vote. Nested
 * types hold party ratings, game-server records, metrics counters, per-client state and room
 * helpers for team claims. Static tables map each selection slot (ship, weapon, avatar) to message
 * keys and RPC names, and peer-keyed dictionaries sort clients and servers by stage. Forge RPCs
 * check the sender and its state, ask m_ForgeDefinition to act, then push ForgeDelta and
 * ForgeLoadout RPCs through UpdatePlayerForgeLoadouts. UpdateGlobalMapVote runs the vote timer,
 * InitGlobalMapVote closes a round and starts a new one, and GMVv changes the tallies that
 * SendGlobalMapVoteInformation sends out.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text.RegularExpressions;

using QuavaVo.Localization;

using Path = System.IO.Path;

public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
	#region Private Definitions
	/// <summary>
	/// Groups clients into one party. The two rating fields are cached and are not updated when
	/// Members changes, so CalculateRating must be called after any change because
	/// ClientInfo.Rating and AvgRating read these values.
	/// </summary>
	protected class PartyInfo
	{
		public List<ClientInfo> Members = new List<ClientInfo>();
		public ClientInfo Leader = null;
		public int HighRating = 0;
		public int AvgRating = 0;

		// Figure out the Party's rating info;
		public void CalculateRating()
		{
			// The values are reset before the empty check, so an empty party reports 0 for both.
			HighRating = 0;
			AvgRating = 0;
			if (Members.Count <= 0) return;

			// First, find the average, use a big ol' sum and then divide
			foreach (ClientInfo mem in Members)
			{
				AvgRating += mem.PlayerRating;
			}

			// Integer division truncates: member ratings 1000 and 1001 sum to 2001, and 2001 / 2
			// gives an average of 1000.
			AvgRating /= Members.Count;

			// Finally, find the high
			foreach (ClientInfo mem in Members)
			{
				if (mem.PlayerRating > HighRating)
				{
					HighRating = mem.PlayerRating;
				}
			}
		}
	}
    
	/// <summary>
	/// Records one game-server connection: its peer, its address and zone, and the room assigned to
	/// it. Room stays null until something sets it.
	/// </summary>
	protected class ServerInfo
	{
		public uLink.NetworkPeer	Peer	= NetworkLobbyBase.NullPeer();
		public string		IP				= string.Empty;
		public int			Port			= 0;
		public string		ZoneName		= string.Empty;
		public RoomInfo		Room			= null;
	}

	/// <summary>
	/// Holds a snapshot of lobby counters. The counters start at 0, and m_UTCTime has no
	/// initializer, so it is null until it is set.
	/// </summary>
	protected class LobbyMetrics
	{
		public string m_UTCTime;
		public int m_PlayersOnline = 0;
		public int m_PlayersIdle = 0;
		public int m_PlayersInQueue = 0;
		public int m_PlayersInRooms = 0;
		public int m_PlayersInMatches = 0;
		public int m_PlayersSolo = 0;
		public int m_Matches = 0;
		public int m_OpenMatchServers = 0;
	}

	/// <summary>
	/// Holds the lobby's full state for one connected player. Instances are stored as values in the
	/// peer-keyed dictionaries of the lobby.
	/// </summary>
	protected class ClientInfo
	{
		public uLink.NetworkPeer Peer = NetworkLobbyBase.NullPeer();

		public string Username = "Anonymous";
		public string Token = string.Empty;
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
		public string PlatformUserID = string.Empty;

		public int AccountLevel = 0;
		public int ID = -1;
		public int Team = -1;
		public RoomInfo Room = null;
		public bool IsInPreRoom = false;

		/// <summary>
		/// These arrays are indexed by SelectionType in the same order as the c_ tables (ship,
		/// weapon, avatar). A value of -1 means no choice, and the methods below test for &gt;= 0
		/// before they use a slot.
		/// </summary>
		public int[] SelectedShip = new int[(int)SelectionType.Size] { -1, -1, -1 };
		public int[] SelectedSkin = new int[(int)SelectionType.Size] { -1, -1, -1 };
		/// <summary>
		/// The array size is a constant taken from the enum, so the number of initializer values
		/// must match OptionalType.Size (and BoostType.Size below) or the code will not compile.
		/// </summary>
		public int[] SelectedOps = new int[(int)OptionalType.Size] { -1, -1 };
		public int[] SelectedBoosts = new int[(int)BoostType.Size] { -1, -1 };
        public string ForgeLoadout = string.Empty; // Stored as a string to allow for easier building and merging of data from PlayerData and outside sources
		public float TimeQueued = 0f;
		public Locale LanguageCode = Locale.en;
		public string SelectedTech = null;
		public bool Ready = false;
		public PlayerState CurrentState = PlayerState.Idle;
		public bool IsDeveloper = false;
		public bool IsAdmin = false;
        public MatchTypes QueueType = MatchTypes.PVP;
        /// <summary>
        /// Null means the player is not muted. CheaterUntil below uses the same convention.
        /// </summary>
        public Nullable<DateTime> MutedUntil = null;
        public Nullable<DateTime> CheaterUntil = null;
        public bool IsPremium = false;

		public long Uid = -1;
		public long SessionID = 0;

		// Throttling data for sanitized chat
		public float TimeLastChatSent = 0;
		public int SpamCount = 0;

		public int PlayerRating = 0;   // The individual rating of this player

		public PartyInfo Party = null; // If null, solo! Otherwise, is current party info.

		// Dynamic nature of rating, could be per client, could be for party
		public int Rating
		{
			// Inside a party this returns the party's cached HighRating, not the player's own
			// rating. It is only as current as the last CalculateRating call.
			get 
			{
				if (Party != null)
				{
					return Party.HighRating;
				}

				return PlayerRating;
			}
			set
			{
				// The setter always writes the personal rating. For a player in a party, the
				// getter keeps returning the party value, so the assigned value is not read back
				// until the party is used no longer.
				PlayerRating = value;
			}
		}
        
		/// <summary>
		/// Uses the same split as Rating, but returns the party's cached average.
		/// </summary>
		public int AvgRating
		{
			get 
			{
				if (Party != null)
				{
					return Party.AvgRating;
				}
				return PlayerRating;
			}
			set
			{
				PlayerRating = value;
			}
		}


		/// <summary>
		/// A player with no party counts as 1. In a party, the count is whatever the party's
		/// Members list holds.
		/// </summary>
		public int PartySize
		{
			get
			{
				if(Party == null)
				{
					return 1;
				}
				else
				{
					return Party.Members.Count;
				}
			}
		}

        /// <summary>
        /// Turns the selected index for the given slot into ship info through a Messenger
        /// broadcast, then asks for the mastery level of that option for this account. It returns 0
        /// if there is no account ID, nothing is selected or no listener fills in info.
        /// </summary>
        public int GetMasteryLevel(NetworkLobby_Lobby.SelectionType sel)
        {
            if (Uid >= 0 && SelectedShip[(int)sel] >= 0)
            {
                // Translate select shot index (0-3) to global index
    			PlayerShipListUI.SShipInfo info = null;
    			// The array element itself is passed by ref, so a listener is able to rewrite this
    			// client's selection in place.
    			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromIndex[(int)sel], ref SelectedShip[(int)sel], ref info);

    			if (info != null)
    			{
    				return EndGamesAPIUtilities.GetMasteryLevel(Uid, info.optionID);
    			}
            }
            return 0;
        }

        /// <summary>
        /// Always reads slot 0, the ship slot. If there is no account ID or no ship is selected,
        /// shipId stays -1 and is still passed to GetHighestTier.
        /// </summary>
        public int GetCurrentShipTier()
        {
            int shipIndex = SelectedShip[0];
            int shipId = -1;
            if (Uid >= 0 && shipIndex >= 0)
            {
                Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipIndex, ref shipId);
            }
            return EndGamesAPIUtilities.GetHighestTier(Uid, shipId);
        }

        /// <summary>
        /// Works like GetMasteryLevel but for the weapon slot. It returns the loadout string that
        /// the "DrameLor:GetUserForgeLoadout" listener writes into forgeLoadouts, or an empty
        /// string if any step finds nothing.
        /// </summary>
        public string GetSelectedForgeLoadout()
        {
            NetworkLobby_Lobby.SelectionType selType = NetworkLobby_Lobby.SelectionType.Weapon;
            string forgeLoadouts = string.Empty;
            
            if (Uid >= 0 && SelectedShip[(int)selType] >= 0)
            {
                // Translate select shot index (0-3) to global index
                PlayerShipListUI.SShipInfo info = null;
                Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromIndex[(int)selType], ref SelectedShip[(int)selType], ref info);

                if (info != null)
                {
                    Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadout", ref Uid, ref info.optionID, ref forgeLoadouts);
                }
            }

            return forgeLoadouts;
        }

		public void SetLanguageCode(Locale languageCode)
		{
			LanguageCode = languageCode;
		}

		/// <summary>
		/// Swaps entries in place from the end. Random.Range(int, int) excludes its upper bound, so
		/// k is always below n and no entry keeps its own slot. For example, with two entries they
		/// always swap.
		/// </summary>
		public void ShuffleMapPreferences()
		{
			int n = ZoneMapPreferences.Count;
			while (n > 1) 
			{
				n--;
				int k = UnityEngine.Random.Range(0, n);
				int value = ZoneMapPreferences[k];
				ZoneMapPreferences[k] = ZoneMapPreferences[n];
				ZoneMapPreferences[n] = value;

			}
		}

		public RPCLocalizationProvider LocProvider = null;

		// All but the NEW player selected items
		public int FavoriteWeaponOption	= -1; //cWeaponOption
		public int FavoriteDragonOption	= -1;//cDragonOption

		// The zones for us to select a random map from
		public List<int> ZoneMapPreferences = new List<int>();

		// Dice Rolls
		public int ARAMRerollsRemaining = 1;
		public List<int> ARAMRerolledShips = new List<int>();

		// Chat Group ID
		public int ChatGroupID = -1;

        /// <summary>
        /// Holds the weapon ID treated as the active forge loadout. UpdatePlayerForgeLoadouts acts
        /// on it only when it is above 0.
        /// </summary>
        public int ActiveForgeLoadout = -1;
        /// <summary>
        /// Cleared after a non-silent UpdatePlayerForgeLoadouts has sent the active loadout, so the
        /// same loadout is not sent again.
        /// </summary>
        public bool NeedsForgeLoadout = false;

        /// <summary>
        /// Created on demand by UpdatePlayerForgeLoadouts when forge work is in progress. Its
        /// callback runs the update again for this client.
        /// </summary>
        public ForgeLobbyUpdater ForgeUpdater = null;

        // Selections set here are pending and don't get broadcast to other players until they are confirmed, used for the forge/skin UI
        public int[] PendingShipSelection = new int[] { -1, -1, -1 };
        public int[] PendingSkinSelection = new int[] { -1, -1, -1 };

        public int UserInfoWaitCounter = 0;
        public bool PendingReady = false;

        /// <summary>
        /// While this is true, the forge RPCs and the map-vote RPC below ignore the client.
        /// </summary>
        public bool WaitingOnInitialLoad = true;
	}

	protected partial class RoomInfo
	{
		/// <summary>
		/// A fixed value used to mean "no rating".
		/// </summary>
		public const int cNoRating = -9999;

		public ServerInfo Server						= new ServerInfo();
		public bool RequiresEvenTeams					= false;

		/// <summary>
		/// The timer flags start false, and their times start at -1.
		/// </summary>
		public bool FullRoomTimerActive					= false;
		public float TimeFullRoom						= -1.0f;

		public bool ImminentLaunchTimerActive			= false;
		public float TimeImminentLaunchTimer			= -1.0f;

		public QuavaVoAPIModels.Option ZoneOption		= null;
		public bool isLevel1							= false;
        public MatchTypes MatchType;

		/// <summary>
		/// The three co-op match types use a single team. Every other match type uses two.
		/// </summary>
		public int DesiredTeams()
		{
            if (MatchType == MatchTypes.COOP || MatchType == MatchTypes.COOP_WITH_AI || MatchType == MatchTypes.COOP_TEAM_ONLY)
			{
				return 1;
			}

			return 2;
		}

		/// <summary>
		/// Releases the client's favourite weapon and dragon claims on team 0 or 1. Any other team
		/// ID releases nothing. List.Remove drops only the first matching entry.
		/// </summary>
		public void OnRemoveClientWithFavorites(ClientInfo info, int TeamID)
		{
			if (info.FavoriteWeaponOption != -1)
			{
				switch (TeamID)
				{
					case 0: ClaimedWeaponsListTeam0.Remove(info.FavoriteWeaponOption); break;
					case 1: ClaimedWeaponsListTeam1.Remove(info.FavoriteWeaponOption); break;
				}
			}

			if (info.FavoriteDragonOption != -1)
			{
				switch (TeamID)
				{
					case 0: ClaimedDragonsListTeam0.Remove(info.FavoriteDragonOption); break;
					case 1: ClaimedDragonsListTeam1.Remove(info.FavoriteDragonOption); break;
				}
			}
		}

		/// <summary>
		/// A dragon ID of -1 is always usable. Any other ID is usable only if no one on that team
		/// has claimed it.
		/// </summary>
		public bool IsDragonUsableOnTeam(int dragonOptionID, int TeamID)
		{
			if (dragonOptionID == -1) return true;

			List<int> l = null;
			bool usable = true;

			switch (TeamID)
			{
				case 0: l = ClaimedDragonsListTeam0; break;
				case 1: l = ClaimedDragonsListTeam1; break;
			}
			
			if (l.Contains(dragonOptionID)) usable = false;

			return usable;
		}

		/// <summary>
		/// Works the same way as IsDragonUsableOnTeam, but checks the team's claimed weapon list.
		/// </summary>
		public bool IsWeaponUsableOnTeam(int weaponOptionID, int TeamID)
		{
			if (weaponOptionID == -1) return true;

			List<int> l = null;
			bool usable = true;

			switch (TeamID)
			{
				case 0: l = ClaimedWeaponsListTeam0; break;
				case 1: l = ClaimedWeaponsListTeam1; break;
			}
			
			if (l.Contains(weaponOptionID)) usable = false;

			return usable;
		}

		public int GetSmallestTeamSize()
		{
			return Mathf.Min(GetTeamSize(0), GetTeamSize(1));
		}

		/// <summary>
		/// Builds a single line for metrics. For example, a room rating of 1200, team totals of
		/// 2400 and 2300, and one client on team 0 at level 5 with rating 1200 give
		/// "1200--2400,2300:0-5 1200".
		/// </summary>
		public string GetMetricsRatingStr()
		{
			int roomRating = GetRoomRating(true);
			string clientRatings = string.Empty;
			foreach(ClientInfo info in Clients)
			{
				clientRatings += info.Team.ToString() + "-" + info.AccountLevel.ToString() + " " + info.PlayerRating.ToString() + ",";
			}

			// Removes the trailing comma left by the loop. An empty room ends the string with ":".
			clientRatings = clientRatings.TrimEnd(',');

			return roomRating + "--" + GetTotalRatingForTeam(0).ToString() + "," + GetTotalRatingForTeam(1).ToString() + ":" + clientRatings;
		}

	}

	#endregion // Private Definitions

	#region Private Members

	public static int m_NewPlayerRatingAdjust = 100;
	public static int m_NewbQueueLvl = 0;

	// Get the selection id from the offset
	protected static string[]		c_GetSelectionIDFromIndex = new string[]
	{
		MsgKeys.GetShipIDFromIndex,
		MsgKeys.GetWeaponIDFromIndex,
		MsgKeys.GetAvatarIDFromIndex,
	};

	// Get the number of selections available
	protected static string[]		c_GetSelectionCount = new string[]
	{
		MsgKeys.GetShipCount,
		MsgKeys.GetWeaponCount,
		MsgKeys.GetAvatarCount,
	};

	// Get the selection id from the offset
	protected static string[]		c_GetInfoFromIndex = new string[]
	{
		MsgKeys.GetShipInfoFromIndex,
		MsgKeys.GetWeaponInfoFromIndex,
		MsgKeys.GetAvatarInfoFromIndex,
	};

	// Client -> Server selection
	protected static string[]		c_RPCSendSelection = new string[]
	{
		"SelectShip",
		"SelectWeapon",
		"SelectAvatar",
	};

	// Sent to a client if he chooses an invalid selection
	protected static string[]		c_RPCSendSelectionFail = new string[]
	{
		"SelectShipFail",
		"SelectWeaponFail",
		"SelectAvatarFail",
	};

	// Client -> Server selection
	protected static string[]		c_RPCSendSkinSelection = new string[]
	{
		"SelectSkin",
		"SelectWSkin",
		"SelectASkin",
	};

	// Sent to a client if he chooses an invalid selection
	protected static string[]		c_RPCSendSkinSelectionFail = new string[]
	{
		"SelectSkinFail",
		"SelectWSkinFail",
		"SelectASkinFail",
	};

	// Whether or not each selection type allows multiples of the same global index. e.g. whether or not you can have twp players on the same exact ship on the same team
	protected static bool[]			c_AllowDuplicateSelections = new bool[]
	{
		false, // SelectionTypes.Ship    - don't allow duplicate selections
		false, // SelectionTypes.Weapon  - don't allow duplicate selections
		true,  // SelectionTypes.Avatar  - allow duplicate selections
	};

	private static string sLobbyMetricsBaseFileName = "LobbyMetrics.log";

	//QUEUES
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_IdleClientList			= new Dictionary<uLink.NetworkPeer, ClientInfo>(); //Clients that are in the lobby that are not queued for an active load - should be allowed to chat, mess with options, and should get notified of a potential drop into queue
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_QueuedClientList		= new Dictionary<uLink.NetworkPeer, ClientInfo>(); //Clients that are in the lobby are waiting to be put into a "room"
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_QueuedClientListLevel1	= new Dictionary<uLink.NetworkPeer, ClientInfo>(); // Clients that are in the lobby in the Practice queue
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_ClientsInRooms		    = new Dictionary<uLink.NetworkPeer, ClientInfo>(); // This is the collection of clients still queued into a room pending start - this is non-authorative.  The room that is awaiting/has loaded will have their own constructed list of clients
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_ClientsInAdventure     = new Dictionary<uLink.NetworkPeer, ClientInfo>(); //These clients are still queued into a room pending start in the adventure map
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_ClientsInPreRoom       = new Dictionary<uLink.NetworkPeer, ClientInfo>(); //These clients are still queued into a room pending start in the adventure map
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_ClientsWaitingOnRejoin = new Dictionary<uLink.NetworkPeer, ClientInfo>(); // Holds the list of clients that have disconnected while being assigned a room, we have not confirmed a move to the room
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_ClientsWaitingOnUserInfo = new Dictionary<uLink.NetworkPeer, ClientInfo>(); // Holds the list of clients until we receive their user info from the database.
	protected Dictionary<uLink.NetworkPeer, ClientInfo>  m_SoloClientList			= new Dictionary<uLink.NetworkPeer, ClientInfo>(); //Clients list that are in the lobby that aren't being added to the matchmaking queues.  Tutorial Battle, Galatic Empire Combat Drill
	//SERVERS
	protected Dictionary<uLink.NetworkPeer, ServerInfo>  m_EmptyServerList		= new Dictionary<uLink.NetworkPeer, ServerInfo>(); //servers that are waiting for rooms to be assigned to them
	protected Dictionary<uLink.NetworkPeer, ServerInfo>  m_AssignedServerList		= new Dictionary<uLink.NetworkPeer, ServerInfo>(); //servers that are awaiting their assigned room to fully initialize
	protected Dictionary<uLink.NetworkPeer, ServerInfo>  m_ActiveServerList		= new Dictionary<uLink.NetworkPeer, ServerInfo>(); //servers that are already in use by players
	protected Dictionary<string, float>       m_LastServerSpawnRequest = new Dictionary<string, float>();
	//ROOMS
	protected List<RoomInfo>						m_RoomList				= new List<RoomInfo>(); //rooms that are in the process of being formed by the Lobbiy
	// Cleaner Way to Identify Types of Customs on the Socket
	protected Dictionary<uLink.NetworkPeer, NetworkPeerType>	m_PeerIdentifiers = new Dictionary<uLink.NetworkPeer, NetworkPeerType>();
	protected Queue<float>                          m_LastUserWaitTime		= new Queue<float>();
	protected Queue<ChatHistoryItem>				m_RecentChatMessages	= new Queue<ChatHistoryItem>();
	protected HashSet<int>[]						m_GlobalAvailableShips	= new HashSet<int>[] {new HashSet<int>(), new HashSet<int>(), new HashSet<int>() }; // Team 1, Team 2 / per client (all ships are unlocked for all people in coop) / per client (observing on team)
	protected string								m_ExternalIP			= string.Empty;
	protected string								m_ApiHost				= string.Empty;
	protected string								m_ShutdownMessage		= string.Empty;
	protected string								m_MaintenanceMessage	= string.Empty;

	/// <summary>
	/// Holds the map ID that won the last round, or -1 until InitGlobalMapVote first runs.
	/// </summary>
	protected int m_CurrentGlobalMap = -1;
    /// <summary>
    /// Holds the winner of the round before. GetNewGlobalMapVoteChoices uses it to leave that map
    /// out of the next choices.
    /// </summary>
    protected int m_PreviousGlobalMap = -1;
    /// <summary>
    /// This array and the totals array below are parallel: entry i of the totals counts votes for
    /// choice i. Both are rebuilt together and are empty until the first round.
    /// </summary>
    protected int[] m_GlobalMapCurrentChoices = new int[0];
    protected int[] m_GlobalMapCurrentVoteTotals = new int[0];
    /// <summary>
    /// Maps an account Uid to the map ID it voted for, so each account has at most one vote per
    /// round.
    /// </summary>
    protected Dictionary<long, int> m_GlobalMapPlayerVotes = new Dictionary<long, int>();
	
	/// <summary>
	/// Each of these arrays has one slot per MatchTypes value. The elements of the list arrays
	/// start as null.
	/// </summary>
	protected int[]		m_MinClientsForRoomCreateByMatch	= new int[System.Enum.GetValues(typeof(MatchTypes)).Length];
	protected List<KeyValuePair<int, int>>[] m_MinClientsForRoomCreateListByMatch = new List<KeyValuePair<int, int>>[System.Enum.GetValues(typeof(MatchTypes)).Length];
	protected int[]		m_MinClientsForMatchStartByMatch	= new int[System.Enum.GetValues(typeof(MatchTypes)).Length];
	protected List<KeyValuePair<int, int>>[] m_MinClientsForMatchStartListByMatch = new List<KeyValuePair<int, int>>[System.Enum.GetValues(typeof(MatchTypes)).Length];

	protected int m_LobbyPort                               = -1;
	protected IPEndPoint m_PrimaryIPEndpoint;
	protected IPEndPoint m_SecondaryIPEndpoint;
	protected uLink.PlayerServer m_PrimaryServer	        = null;
	protected uLink.PlayerServer m_SecondaryServer          = null;

	// Tracks Party Invitations - Key is Party Request ID
	protected Dictionary<int, PartyInvitation> m_PartyInvites  = new Dictionary<int, PartyInvitation>();

    protected LobbyMetrics m_LobbyMetrics = new LobbyMetrics();

	#endregion // Private Members

	#region Client Setup

	/// <summary>
	/// Handles a client's RPC to finish a forge element. It acts only for a known client in the
	/// InForge or Idle state whose initial load is done, and only when a forge definition exists.
	/// </summary>
	[RPC]
	private void RequestFinishForgeElement(int weaponID, string forgeElement, uLink.NetworkP2PMessageInfo info)
	{
		ClientInfo client = null;
        if (GetClientInAnyList(info.sender, out client) && (client.CurrentState == PlayerState.InForge || client.CurrentState == PlayerState.Idle) && !client.WaitingOnInitialLoad)
		{
            if (m_ForgeDefinition != null)
            {
                List<string> deltaStrings = null;
                // deltaStrings is read only when the call reports success.
                bool bRet = m_ForgeDefinition.PlayerRequestFinishForgeEntry(client.Uid, weaponID, forgeElement, out deltaStrings);
                if (bRet)
                {
                    // The delta is sent right away. The fixed value in UsedOption is sent as it
                    // stands.
                    RPCtoPeer("ForgeDelta", client.Peer, new object[] { weaponID, deltaStrings.ToArray() });
                    RPCtoPeer("UsedOption", client.Peer, new object[] { 4342 });

                    // This is a silent update: it skips the visit, delta and loadout RPCs but
                    // still refreshes the ForgeUpdater and the selected weapon loadout.
                    this.UpdatePlayerForgeLoadouts(client, true);
                }
            }
		}
	}

    /// <summary>
    /// Gets the stored loadout string from the "DrameLor:GetUserForgeLoadout" listener, parses it
    /// into a ForgeLoadout and sends the client form from ToStringClient. If no listener fills the
    /// string, the object is built from an empty string.
    /// </summary>
    private void SendClientForgeLoadout(ClientInfo cInfo, int weaponID)
    {
        // Get the forge loadout and refresh the options
        string forgeLoadoutStr = string.Empty;
        Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadout", ref cInfo.Uid, ref weaponID, ref forgeLoadoutStr);

        ForgeLoadout loadoutObj = new ForgeLoadout(forgeLoadoutStr);
        forgeLoadoutStr = loadoutObj.ToStringClient();

        Debug.Log("Sending Updated Client Forge Loadout (" + weaponID.ToString() + "): " + forgeLoadoutStr);
        RPCtoPeer("ForgeLoadout", cInfo.Peer, new object[] { weaponID, forgeLoadoutStr });
    }

    private void UpdatePlayerForgeLoadouts(ClientInfo cInfo, bool silent = false)
    {
        // Does nothing without a forge definition or when the client is outside the InForge and
        // Idle states.
        if (m_ForgeDefinition == null || (cInfo.CurrentState != PlayerState.InForge && cInfo.CurrentState != PlayerState.Idle))
        {
            return;
        }

        // The active loadout is sent first, and only when it has been flagged as needed.
        if (!silent && cInfo.ActiveForgeLoadout > 0 && cInfo.NeedsForgeLoadout)
        {
            SendClientForgeLoadout(cInfo, cInfo.ActiveForgeLoadout);
            cInfo.NeedsForgeLoadout = false;
        }

        ForgeDefinition.InProgressValues inProgressValues;
        ForgeDefinition.ModifiedValues modifiedValues;
        ForgeDefinition.RequireVisitValues visitValues;

        // This one call fills all three result sets that the steps below work from.
        m_ForgeDefinition.UpdateAllPlayerForgeLoadouts(cInfo.Uid, cInfo.ActiveForgeLoadout, out inProgressValues, out modifiedValues, out visitValues);

        if (!silent && visitValues.Count > 0)
        {
            RPCtoPeer("ForgeRequiresVisit", cInfo.Peer, new object[] { visitValues.ToArray() });
        }

        // Sends only the changed entries for the active weapon. The loops below send whole
        // loadouts for the other weapons.
        if (!silent && cInfo.ActiveForgeLoadout > 0 && modifiedValues != null && modifiedValues.ContainsKey(cInfo.ActiveForgeLoadout))
        {
            RPCtoPeer("ForgeDelta", cInfo.Peer, new object[] { cInfo.ActiveForgeLoadout, modifiedValues[cInfo.ActiveForgeLoadout].ToArray() });
        }

        // Creates at most one updater GameObject per client, as a child of a shared parent that is
        // created the first time it is needed. The updater keeps the peer and the callback.
        if (cInfo.ForgeUpdater == null && inProgressValues != null && inProgressValues.Count > 0)
        {
            if (m_ForgeUpdateParentObj == null)
            {
                m_ForgeUpdateParentObj = new GameObject("ForgeUpdaterParent");
            }

            GameObject goUpdater = new GameObject("ForgeUpdater-" + cInfo.Uid.ToString());
            goUpdater.transform.parent = m_ForgeUpdateParentObj.transform;
            cInfo.ForgeUpdater = goUpdater.AddComponent<ForgeLobbyUpdater>();
            cInfo.ForgeUpdater.m_Client = cInfo.Peer;
            cInfo.ForgeUpdater.m_UpdateCallback = ForgeUpdaterCallback;
        }

        if (cInfo.ForgeUpdater != null)
        {
            // Once an updater exists, it is re-initialized on every call, even when nothing is in
            // progress.
            cInfo.ForgeUpdater.InitFromInProgress(inProgressValues);
        }

        // Send everything!!
        if (!silent && inProgressValues != null)
        {
            // Whole loadouts go out for other in-progress weapons. The next loop skips weapons
            // already sent here, so each weapon is sent at most once per call. For example, active
            // 5, in progress {5,7} and modified {7,9} send 7, then 9.
            foreach (int weaponID in inProgressValues.Keys)
            {
                if (weaponID != cInfo.ActiveForgeLoadout)
                {
                    SendClientForgeLoadout(cInfo, weaponID);
                }
            }
        }

        if (!silent && modifiedValues != null)
        {
            foreach (int weaponID in modifiedValues.Keys)
            {
                if (weaponID != cInfo.ActiveForgeLoadout && (inProgressValues == null || !inProgressValues.ContainsKey(weaponID)))
                {
                    SendClientForgeLoadout(cInfo, weaponID);
                }
            }
        }

        // Update currently selected weapon loadout and skins
        if (cInfo.SelectedShip[1] >= 0)
        {
            int wwid = -1;
            // Turns the slot index into a global weapon ID, so it can be compared with the keys of
            // modifiedValues.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref cInfo.SelectedShip[1], ref wwid);

            if (modifiedValues != null && modifiedValues.ContainsKey(wwid))
            {
                // The cached loadout and the weapon skin are refreshed only when the selected
                // weapon's loadout changed in this update.
                cInfo.ForgeLoadout = cInfo.GetSelectedForgeLoadout();
                this.AutoSelectWeaponSkin(cInfo);
            }
        }
    }

    /// <summary>
    /// Called by a ForgeLobbyUpdater. It looks the client up again and checks its state, so an
    /// updater for a peer that has left or moved to another state does nothing. Otherwise it runs a
    /// non-silent update.
    /// </summary>
    private void ForgeUpdaterCallback(uLink.NetworkPeer client)
    {
        ClientInfo cInfo = null;
        if (GetClientInAnyList(client, out cInfo) && (cInfo.CurrentState == PlayerState.InForge || cInfo.CurrentState == PlayerState.Idle) && !cInfo.WaitingOnInitialLoad)
        {
            this.UpdatePlayerForgeLoadouts(cInfo);
        }
    }

    /// <summary>
    /// Clears the weapon skin first, so every early return leaves it at -1. A skin is picked only
    /// when the loadout is completely forged, or when the debug flag forces it.
    /// </summary>
    private void AutoSelectWeaponSkin(ClientInfo cInfo)
    {
        int idx = (int)SelectionType.Weapon;
        cInfo.SelectedSkin[idx] = -1;

        if (cInfo.SelectedShip[idx] < 0 || m_ForgeDefinition == null || ((!m_ForgeDefinition.m_DebugForceForgeSkins) && !m_ForgeDefinition.IsCompletelyForged(cInfo.ForgeLoadout)))
        {
            return;
        }

        PlayerShipListUI.SShipInfo info = null;
        Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromIndex[idx], ref cInfo.SelectedShip[idx], ref info);

        if (info == null || info.skinInfo == null || info.skinInfo.Length == 0)
        {
            // Could not get the weapon info
            return;
        }

        // The first skin entry whose optionID equals -99 is chosen and sent with
        // SendSkinSelection. The loop then stops.
        for (int jj = 0; jj < info.skinInfo.Length; jj++)
        {
            if (info.skinInfo[jj].optionID == -99)
            {
                cInfo.SelectedSkin[idx] = jj;
                SendSkinSelection(SelectionType.Weapon, cInfo);
                return;
            }
        }
    }

    /// <summary>
    /// Uses the sender's own Uid as the account. It passes the combine request to the
    /// "DrameLor:ForgeCombineOption" listener only when the stored entry's Count has reached
    /// ForgeElements.MAX.
    /// </summary>
    [RPC]
    private void CompleteForgeByCombine(long endAccountID, int weaponID, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo client = null;
        if (!GetClientInAnyList(info.sender, out client) || client.WaitingOnInitialLoad)
        {
            return;
        }

        long accountID = client.Uid;
        QuavaVoAPIModels.UserOption forgeEntry = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref accountID, ref weaponID, ref forgeEntry);

        if (forgeEntry != null && forgeEntry.Count >= (int) ForgeDefinition.ForgeElements.MAX)
        {
            int forgeCombineID = -3;
            Messenger<long, int, int>.BroadcastToAllListeners("DrameLor:ForgeCombineOption", ref accountID, ref weaponID, ref forgeCombineID);
        }
    }

    /// <summary>
    /// After the same sender and state checks as RequestFinishForgeElement, it asks the forge
    /// definition to finish every remaining upgrade for the weapon.
    /// </summary>
    [RPC]
    private void CompleteAutoForge(long endAccountID, int weaponID, uLink.NetworkP2PMessageInfo info)
    { 
        ClientInfo client = null;
        if (GetClientInAnyList(info.sender, out client) && (client.CurrentState == PlayerState.InForge || client.CurrentState == PlayerState.Idle) && !client.WaitingOnInitialLoad)
        {
            if (m_ForgeDefinition != null)
            {
                m_ForgeDefinition.FinishAllRemainingUpgrades(client.Uid, weaponID, true);
            }
        }
    }

    #endregion

    #region Global Map Voting
    /// <summary>
    /// Runs one step of the vote each time it is called. The first call (no previous timestamp)
    /// starts a round with an elapsed time of 0. Later calls subtract the real time that has
    /// passed, for example 60 s remaining minus a 0.5 s gap leaves 59.5 s.
    /// </summary>
    private void UpdateGlobalMapVote()
    {
        if (m_OptionsLoaded && m_UseGlobalMapVote)
        {
            float deltaT = 0f;
            if (m_LastGlobalMapVoteUpdate <= 0f)
            {
                InitGlobalMapVote();
                m_LastGlobalMapVoteUpdate = Time.realtimeSinceStartup;
            }
            else
            {
                float now = Time.realtimeSinceStartup;
                deltaT = now - m_LastGlobalMapVoteUpdate;
                m_LastGlobalMapVoteUpdate = now;
            }

            m_RemainingGlobalMapVoteTime -= deltaT;
            
            // When the timer runs out, InitGlobalMapVote closes the round and resets the timer to
            // the full period.
            if (m_RemainingGlobalMapVoteTime < 0f)
            {
                InitGlobalMapVote();
            }

            // Vote changes are grouped together and sent out once per call, not once per vote.
            if (m_GlobalMapVoteChanged)
            {
                SendGlobalMapVoteInformation();
                m_GlobalMapVoteChanged = false;
            }
        }
    }

    /// <summary>
    /// Closes the current round. With no choices, a random map is used. With one choice, that
    /// choice wins. Otherwise a random pick is made among all choices tied for the highest total.
    /// It then draws new choices, clears votes, resets the timer and marks the vote as changed.
    /// </summary>
    private void InitGlobalMapVote()
    {
        m_PreviousGlobalMap = m_CurrentGlobalMap;

        if (m_GlobalMapCurrentChoices.Length > 0)
        {
            if (m_GlobalMapCurrentChoices.Length == 1)
            {
                m_CurrentGlobalMap = m_GlobalMapCurrentChoices[0];
            }
            else
            {
                List<int> highestMaps = new List<int>();
                // Totals are never negative, so starting at 0 always leaves at least one entry in
                // highestMaps. If no one voted, every choice ties at 0.
                int highestVote = 0;

                for (int i = 0; i < m_GlobalMapCurrentVoteTotals.Length; i++)
                {
                    if (m_GlobalMapCurrentVoteTotals[i] > highestVote)
                    {
                        highestVote = m_GlobalMapCurrentVoteTotals[i];
                    }
                }

                for (int i = 0; i < m_GlobalMapCurrentVoteTotals.Length; i++)
                {
                    if (m_GlobalMapCurrentVoteTotals[i] == highestVote)
                    {
                        highestMaps.Add(m_GlobalMapCurrentChoices[i]);
                    }
                }

                // For example, totals [2,3,3] lead to a random pick between the second and third
                // choices.
                m_CurrentGlobalMap = highestMaps[UnityEngine.Random.Range(0, highestMaps.Count)];
            }
        }
        else
        {
            m_CurrentGlobalMap = Utilities.GetRandomMapID();
        }

        GetNewGlobalMapVoteChoices();
        m_GlobalMapPlayerVotes.Clear();
        m_RemainingGlobalMapVoteTime = m_GlobalMapVotePeriod;
        m_GlobalMapVoteChanged = true;
    }

    /// <summary>
    /// Builds the next ballot. The current map is always left out. The previous map is left out
    /// only when more than m_NumGlobalMapsForVoting other maps exist. For example, with 3 slots, 4
    /// maps keep it, but 5 maps drop it.
    /// </summary>
    private void GetNewGlobalMapVoteChoices()
    {
        QuavaVoAPIModels.Option[] maps = Utilities.GetMapList(false); // externalOnly is false
        List<int> mapChoices = new List<int>();

        for (int i = 0; i < maps.Length; i++)
        {
            if (maps[i].OptionID != m_CurrentGlobalMap && (maps[i].OptionID != m_PreviousGlobalMap || maps.Length - 1 <= m_NumGlobalMapsForVoting))
            {
                mapChoices.Add(maps[i].OptionID);
            }
        }

        int numChoices = Mathf.Min(mapChoices.Count, m_NumGlobalMapsForVoting);
        m_GlobalMapCurrentChoices = new int[numChoices];
        m_GlobalMapCurrentVoteTotals = new int[numChoices];

        // Picks entries without replacement, so the choices are distinct. There are fewer than the
        // slot count only when not enough maps qualify.
        for (int i = 0; i < numChoices; i++)
        {
            int idx = UnityEngine.Random.Range(0, mapChoices.Count);
            m_GlobalMapCurrentChoices[i] = mapChoices[idx];
            mapChoices.RemoveAt(idx);
            m_GlobalMapCurrentVoteTotals[i] = 0;
        }
    }

    /// <summary>
    /// Sends vote state to one client, or to all clients when none is given. When voting is off,
    /// only a specific client is told, with GMV false, and a broadcast sends nothing.
    /// </summary>
    private void SendGlobalMapVoteInformation(ClientInfo specificClient = null)
    {
        if (!m_UseGlobalMapVote)
        {
            if (specificClient != null)
            {
                RPCtoPeer("GMV", specificClient.Peer, new object[] { false });
            }
            return;
        }

        // Subtracts the time since the last tick, so clients get an up-to-date countdown, clamped
        // at 0.
        float remainingTime = Mathf.Max(m_RemainingGlobalMapVoteTime - (Time.realtimeSinceStartup - m_LastGlobalMapVoteUpdate), 0f);

        if (specificClient != null)
        {
            RPCtoPeer("GMVI", specificClient.Peer, new object[] { m_CurrentGlobalMap, m_GlobalMapCurrentChoices, m_GlobalMapCurrentVoteTotals, remainingTime });
        }
        else
        {
            RPCtoAllClients("GMVI", new object[] { m_CurrentGlobalMap, m_GlobalMapCurrentChoices, m_GlobalMapCurrentVoteTotals, remainingTime });
        }

        // A single client gets its own vote, or -1. A broadcast sends -1 only when no votes exist,
        // because then -1 is right for everyone. Otherwise voters' choices differ and no GMVIs
        // goes out.
        if (specificClient != null)
        {
            int existingVote;
            if (!m_GlobalMapPlayerVotes.TryGetValue(specificClient.Uid, out existingVote))
            {
                existingVote = -1;
            }
            RPCtoPeer("GMVIs", specificClient.Peer, new object[] { existingVote });
        }
        else
        {
            if (m_GlobalMapPlayerVotes.Count == 0)
            {
                RPCtoAllClients("GMVIs", new object[] { -1 });
            }
        }
    }

    /// <summary>
    /// Handles a client's vote RPC. A vote counts only if it matches a current choice. Both -1 and
    /// an unknown ID just clear any existing vote.
    /// </summary>
    [RPC]
    private void GMVv(int vote, uLink.NetworkP2PMessageInfo info)
    {
        ClientInfo client = null;
        if (!GetClientInAnyList(info.sender, out client) || client.WaitingOnInitialLoad)
        {
            return;
        }

        // See if this is a valid vote
        bool validVote = false;
        if (vote != -1) // -1 is an acceptable vote - just clears your vote
        {
            for (int i = 0; i < m_GlobalMapCurrentChoices.Length; i++)
            {
                if (m_GlobalMapCurrentChoices[i] == vote)
                {
                    validVote = true;
                    break;
                }
            }
        }

        int existingVote;
        if (m_GlobalMapPlayerVotes.TryGetValue(client.Uid, out existingVote))
        {
            // Repeating the same vote returns early, with no reply to the client.
            if (existingVote == vote)
            {
                // They already have that vote cast - ignore this request
                return;
            }

            // Remove their existing vote
            m_GlobalMapPlayerVotes.Remove(client.Uid);

            // Takes the old vote off its total. For example, switching from 12 to 15 lowers 12's
            // total here and raises 15's total below.
            for (int i = 0; i < m_GlobalMapCurrentChoices.Length; ++i)
            {
                if (m_GlobalMapCurrentChoices[i] == existingVote)
                {
                    --m_GlobalMapCurrentVoteTotals[i];
                    m_GlobalMapVoteChanged = true;
                }
            }
        }

        if (validVote)
        {
            // Add cannot fail on a duplicate key, because any earlier entry for this Uid was
            // removed above.
            m_GlobalMapPlayerVotes.Add(client.Uid, vote);

            for (int i = 0; i < m_GlobalMapCurrentChoices.Length; ++i)
            {
                if (m_GlobalMapCurrentChoices[i] == vote)
                {
                    ++m_GlobalMapCurrentVoteTotals[i];
                    m_GlobalMapVoteChanged = true;
                }
            }
        }

        // Update them (send back their new personal vote)
        SendGlobalMapVoteInformation(client);
    }
    #endregion

}
