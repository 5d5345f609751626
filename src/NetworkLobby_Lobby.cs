using System;
using System.Collections.Generic;
using System.Linq;
using AmqpMessages;
using Ionic.Zlib;
using uLink;

using UnityEngine;

using QuavaVo.Localization;
using System.IO;
using System.Collections;

/// <summary>
/// This script is responsible for the participation of this computer running the LOBBY - the lobby can be a very lightweight
/// version of the actual game and is responsible for matching players based on a fairly simple matchmaking algorithm:
/// Any players logging into a lobby are placed into a room with a maximum team size.
/// The lobby notifies the players it has created this room, and the players then load into that room.
/// </summary>
public partial class NetworkLobby_Lobby : NetworkLobbyBase
{
    //CONSTANTS
    public String m_ServerToken;
    public Int32 m_MaxLobbyConnections; //how many connections can the lobby accept (no more than is expected to connect on startup)
    public Boolean debugModeNoGameServerConnection = false;
    public Boolean m_SendShipSelectionToEnemies = false;
    public Boolean debugModeAllowAllShips = false;

    // Reference to the backend API service
    public EndGamesAPI m_QuavaVoAPI;

    // List of AI Player Definitions, used for creating / migrating BOTS to rooms
    public AIPlayerDefinitions m_BotDefinitions;

    // List of Items, Crafting Costs, and Loot Tables used to Auto-Forge Crates
    public ForgeDefinition m_ForgeDefinition;

    // Reference to Model used to Communicate with Instancer
    public LobbyMQ m_MQConnection;

    //VARIABLES SETUP IN CONFIG FILE
    protected String m_ExternalIP;
    protected Int32 m_LobbyPort;
    protected Int32 m_MinClientsForRoomCreate = 3; //how many clients are needed in the queue to create a room (ie 2 AI players, 1 Player, 3)
    protected List<KeyValuePair<Int32, Int32>> m_MinClientsForRoomCreateList = new List<KeyValuePair<Int32, Int32>>();
    protected Int32 m_MinClientsForMatchStart = 3; //how many clients do we need in a room before we can start the match
    protected List<KeyValuePair<Int32, Int32>> m_MinClientsForMatchStartList = new List<KeyValuePair<Int32, Int32>>();

    protected Int32[] m_MinClientsForRoomCreateByMatch;
    protected List<KeyValuePair<Int32, Int32>>[] m_MinClientsForRoomCreateListByMatch;
    protected Int32[] m_MinClientsForMatchStartByMatch;
    protected List<KeyValuePair<Int32, Int32>>[] m_MinClientsForMatchStartListByMatch;

    /// <summary>
    /// Must be at least m_MinClientsForMatchStart.
    /// </summary>
    protected Int32 m_MaxClientsForMatch = 3; //how many clients can we allow into a STARTING room. This number must be at least equal to the number of m_MinClientsForMatch: The player with the highest level is to equal this number if there are more than this many in a queue
    protected Int32 m_MaxServersPerMachine = 4; //the maximum number of servers we can assign for use 
    protected float m_QueueUpdatePeriod = 1f; //How often does the lobby check for initialized servers
    protected float m_RoomUpdatePeriod = 1f; //How often does the lobby check for if it can create a room
    protected float m_ServerCheckPeriod = 30f; //how often does the lobby check for busy servers
    protected float m_SendUserCountPeriod = 5f; // how often do we send the number of connected users to the clients
    protected float m_CheckDisconnectedPlayersPeriod = 30f; // how often do check for the room members to disconnect
    protected Int32 m_TargetFrameRate = 30; // How often should we update the peers, not the frame rate necessarily.
    protected Boolean m_UseULinkFrameRateFix = false;
    protected Boolean m_UseFullRoomStartTimer; // this boolean decides if we will wait extra time for a full room or not.
    protected Single m_FullRoomStartDelay; // this float adds extra room creation time for a full room not a half full room.
    protected Single m_ImminentLaunchDelay; // a delay before we officially start launching
    protected Single m_ServerInitialConnectWaitDelay; // a delay before we start searching for servers
    protected Single m_NewServerConnectWaitDelay; // a delay before we start pinging a newly connected server
    protected Boolean m_LobbyCanSpawnServersDirectly = false; // can we manage server spawning automatically from within the lobby?
    protected Boolean m_LobbyManagesServerSpawning = false; // can we manage server spawning automatically from within the lobby?
    protected Boolean m_RequiresEvenTeams = false; // Do matches require even team sizes (ie can't be AABB)
    protected int m_MinPartySizeForForcedMatchups = 1;
    protected float m_LargePartyWaitTimeThreshold = 2f;
    protected bool m_AllowDeveloperOnlyShips = false;
    protected bool m_AllowDeveloperOnlySkins = false;
    protected bool m_AllowDeveloperOnlyOps = false;
    protected bool m_RoomsInProgressRequireEvenJoins = false;
    protected float m_QueueMergeThreshold = 250;

    // [Defines, Set With NetworkSettings]
    protected string m_ApiHost;
    protected string m_ApiLanguage;

    // [Defines, Set With NetworkSettings]
    protected Boolean m_Shutdown;
    protected String m_ShutdownMessage;

    protected Int32 m_ClientsInAvgWaitTime = 10; // used to determine how many clients we can use to determine our average wait time.
    protected float m_OptionRefreshInterval = 600; // used to determine our option refresh interval, This will trigger a full user options reload. used sparingly.

    // defines used to determine when and how often we start allowing people with a higher delta ranking search for matches
    // and by how much do we allow these people higher ranking deltas.
    protected Int32 m_RatingSlidePerInterval;
    protected Single m_RatingSlideInterval;
    protected Int32 m_RatingInitialSlide;
    // defines used to determine when and how often we start allowing people with a higher delta ranking search for matches
    // and by how much do we allow these people higher ranking deltas for rooms pending to start..
    protected Int32 m_RoomRatingSlidePerInterval;
    protected Single m_RoomRatingSlideInterval;
    protected Boolean m_UseRoomCreateTimeForRating = false;

    protected List<Int32> m_RatingThresholdValues = new List<int>(); // Sorted list of ratings thresholds to use, listed in increasing order

    protected Boolean m_UseMetrics = false; // do we want to log metrics to a global list?

    protected Int32 m_MaxPartySize = 1; // this is the maximum number of people allowed per party. Normally 1 but if we want to make this 2 or higher then theoretically we have parties.
    protected Int32 m_MaxDevPartySize = 1; // this is the maximum number of devs allowed per party. Typically only 1 but in our testing environment we allow 4.
    protected Int32 m_MinLevelForSoloPractice = 12; // minimum level for starting practices
    protected Boolean m_MigratePartyLeaders = false; // does the lobby pick a new party leader when the party leader disconnects, but the rest of the party members are still active 
    protected Boolean m_CreateBots = false; // do we want to create new bots after an existing bot disconnects ?

    protected Int32 m_OldChatMessageCount = 1; // Controls how many chat messages/lines to display in one chat box
    protected Single m_OldChatMessageDuration = 300; // Controls how long messages stay in the chat box

    protected Boolean m_RequireValidSessionID = true; // Controls matching--if not set peers with matching IP and session ID will disconnect previous peers

    protected Boolean m_SkipCoopMatchFiltering = true; //Controls if the match filtering for co-op ignores general filters or respects then

    //config on creating bans for players that leave the room, how long until the block expires.
    protected bool m_BanOnLeaveRoomEnabled = true;
    protected int m_BanRoomLeaverForMinutes = 0;

    // Allowable Seconds Per Chat Setting used to Determine Spam in Chat
    protected Single m_AllowableSecondsPerChat = 1;

    // Count Limit Used to Track How many Too Many Messages Per allowable seconds per chat is
    protected Int32 m_ChatSpamCountLimit = 6;

    // Time in minutes to mute people with for spamming the chat excessively.
    protected Int32 m_SpamMuteTimeInMinutes = 2;

    // The interval that the count of "too many messages in the time frame" is reset to zero
    protected Single m_SpamCountResetTimeSeconds = 60;

    // Can Developers Spam the Chat?
    protected Boolean m_DevsCanSpamChat = false;

    protected Boolean m_ChatSplitByPlatform = false; // Does the chat split be platform?

    /// <summary>
    /// Lowest reward tier announced to all idle players. 0 turns announcements off.
    /// </summary>
    protected Int32 m_AnnounceTierRandomRewards = 0; // $ 0/NONE; 1/COMMON; 2/RARE; 3/EPIC; 4/LEGENDARY -- determines when we announce random rewards globally

    protected Single m_CheckMaintenanceInterval = 60f;

    //Rating Matchmaking Algo
    protected Boolean m_UseNewMatchmakingAlgorithm = false;

    // Global Map Voting
    protected Boolean m_UseGlobalMapVote = false;
    protected Single m_GlobalMapVotePeriod;
    protected Int32 m_NumGlobalMapsForVoting;
    protected Single m_GlobalMapVoteUpdatePeriod;
    protected Boolean m_GlobalMapAnnounceDevChanges = false;

    //Instancer used to control active, inactive, and standby servers
    protected Boolean m_UseInstancer;

    //AMQP Connection Information
    protected String m_AmqpHost; 
    protected Int32 m_AmqpPort;
    protected String m_AmqpPassword;
    protected String m_AmqpUsername;

    //VARIABLES SETUP BY CODE ACCORDING TO THE ABOVE (OR BELOW) PREFERENCES
    protected Boolean m_OptionsLoaded;
    protected Dictionary<String, float> m_LastServerSpawnRequest;
    protected Queue<float> m_LastUserWaitTime;

    /// This property was for telling the client count increases... 
    /// I don't know why a client count decrease doesn't need this too,
    /// But I'm putting it here as a stop gap to fix our stat tracking..
    /// It only sends chat and queue updates if there has been an increase in users.
    protected bool m_QueuedPlayersNeedUpdate;

    protected bool m_HasNotifiedShutdownComplete;

    protected Boolean m_WantToRefreshOptions;

    protected Single m_LastPlayerLog;

    protected Queue<NetworkLobby_Lobby.ChatHistoryItem> m_RecentChatMessages;

    protected GameObject m_ForgeUpdateParentObj;

    protected Boolean m_NeedToSendUserCountUpdate;

    /// <summary>
    /// Maps chat group id to the platform ids in that group. Group 0 covers every platform.
    /// </summary>
    protected Dictionary<Int32, List<Int32>> m_ChatGroups;

    protected String m_MaintenanceMessage = string.Empty;

    protected HashSet<Int32>[] m_GlobalAvailableShips;

    protected Int32 m_CurrentGlobalMap;
    protected Int32 m_PreviousGlobalMap;
    protected Single m_RemainingGlobalMapVoteTime;
    protected Int32[] m_GlobalMapCurrentChoices;
    protected Int32[] m_GlobalMapCurrentVoteTotals;
    protected Dictionary<Int64, Int32> m_GlobalMapPlayerVotes;
    protected Boolean m_GlobalMapVoteChanged;
    protected Single m_LastGlobalMapVoteUpdate;

    protected Boolean m_ServerRequested;
    protected Single m_LastServerRequest;

//  VARIABLES SETUP TO TRACK/INDICATE WHAT IS CURRENTLY OCCURING WITHIN THIS LOBBY REPRESENTANT
    //LOBBY DETAILS
	protected LobbyMetrics m_LobbyMetrics;
	protected Single m_LastTimeMetricsSaved = 0;
	
	//QUEUES
	protected Dictionary<NetworkPeer, ClientInfo> m_IdleClientList; //Clients that are in the lobby that are not queued for an active load - should be allowed to chat, mess with options, and should get notified of a potential drop into queue
	protected Dictionary<NetworkPeer, ClientInfo> m_QueuedClientList; //Clients that are in the lobby are waiting to be put into a "room" 
    protected Dictionary<NetworkPeer, ClientInfo> m_QueuedClientListLevel1; // Clients that are in the lobby in the Practice queue
	protected Dictionary<NetworkPeer, ClientInfo> m_ClientsInRooms; // This is the collection of clients still queued into a room pending start - this is non-authorative.  The room that is awaiting/has loaded will have their own constructed list of clients
    protected Dictionary<NetworkPeer, ClientInfo> m_ClientsInAdventure; //These clients are still queued into a room pending start in the adventure map
    protected Dictionary<NetworkPeer, ClientInfo> m_ClientsInPreRoom; //These clients are still queued into a room pending start in the adventure map
    protected Dictionary<NetworkPeer, ClientInfo> m_ClientsWaitingOnRejoin; // Holds the list of clients that have disconnected while being assigned a room, we have not confirmed a move to the room
    protected Dictionary<NetworkPeer, ClientInfo> m_ClientsWaitingOnUserInfo; // Holds the list of clients until we receive their user info from the database.
    protected Dictionary<NetworkPeer, ClientInfo> m_SoloClientList; //Clients list that are in the lobby that aren't being added to the matchmaking queues.  Tutorial Battle, Galatic Empire Combat Drill

    //SERVERS
    protected Dictionary<NetworkPeer, ServerInfo> m_EmptyServerList; //servers that are waiting for rooms to be assigned to them
	protected Dictionary<NetworkPeer, ServerInfo> m_AssignedServerList; //servers that are awaiting their assigned room to fully initialize
	protected Dictionary<NetworkPeer, ServerInfo> m_ActiveServerList; //servers that are already in use by players

    //ROOMS
    protected List<RoomInfo> m_RoomList; //rooms that are in the process of being formed by the Lobbiy

    // Cleaner Way to Identify Types of Customs on the Socket
    protected Dictionary<NetworkPeer, NetworkPeerType> m_PeerIdentifiers;

    // Tracks Party Invitations - Key is Party Request ID
    protected Dictionary<Int32, PartyInvitation> m_PartyInvites;

    //SETUP COUNTERS FOR INDIVIDUAL SERVICES IN LOBBY
    protected Int32 m_ClientIDCounter;
    protected Int32 m_PartyRequestIDCounter;

    // Instance of component added to this gameobject which starts a background watchdog
    private Watchdog m_WatchDog;

    #region LOG FILES
    // These are where we write out new log files
    private static String sLogPath;
    private static String sLogFile;
    private static String sChatLogFile;
    /// <summary>
    /// Day of the month the current log file was opened on. A change starts a new file.
    /// </summary>
    private static Int32 sLogDay;
    private static Int32 sChatDay;
    private static String sMetricsPath;
    private static String sLobbyMetricsFile;
    private static Int32 sMetricsDay;

    // Main Log Funnel
    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
        DateTime curTime = DateTime.Now;
        
        // Rolls to a new file when the day of the month changes. The new name carries the current
        // time and process id, so it does not reuse the earlier file.
        if (curTime.Day != sLogDay)
        {
            sLogFile = GetLogPrefix() + ".log";

            sLogDay = curTime.Day;
        }
        // Each entry is "MMdd.HHmmss.FFF-Type:message" on one line, with the stack trace on the
        // next line.
        File.AppendAllText(sLogFile, string.Format("{3}-{2}:{0}\r\n{1}\r\n", logString, stackTrace, type, curTime.ToString("MMdd.HHmmss.FFF")));
    }

    protected static void LogChat(ClientInfo chatSender, string chatMessage, string chatType, string locale)
    {
        DateTime curTime = DateTime.Now;
        
        // The chat log rolls over on the same day-change rule as the main log, but keeps its own
        // day counter.
        if (curTime.Day != sChatDay)
        {
            sChatLogFile = GetLogPrefix() + "-chat.log";
            sChatDay = curTime.Day;
        }
        File.AppendAllText(sChatLogFile, string.Format("{0}-{1} ({2})[{3}]<{5}>: {4}\r\n", curTime.ToString("MM/dd HH:mm:ss.FFF"), chatType, chatSender.Uid, chatSender.Username, chatMessage, locale));
    }
    #endregion

    /// <summary>
    /// Must run before GetLogPrefix, which combines sLogPath into every log file name. A directory
    /// is created only when a path is non-empty.
    /// </summary>
    private void SetLogPaths()
    {
        sLogPath = string.Empty;
        sMetricsPath = string.Empty;

        if (!String.IsNullOrEmpty(sLogPath))
            Directory.CreateDirectory(sLogPath);

        if (!String.IsNullOrEmpty(sMetricsPath))
            Directory.CreateDirectory(sMetricsPath);
    }

    private static String GetLogPrefix()
    {
        // The name is "Lobby-" plus the start date, the hour and minute, and the process id. For
        // example, process 4120 started at 14:05 gets "Lobby-<yyMMdd>-1405-4120". Two lobbies on
        // one machine therefore never share a file.
        string fileName = "Lobby-" + DateTime.Now.ToString("yyMMdd-HHmm-") + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
        return Path.Combine(sLogPath, fileName);
    }
    #region MONO BEHAVIOUR DEFAULT METHODS
    protected override void Awake()
    {
        // Order matters. The log path must exist before the file names are built, and both names
        // must be set before HandleLog is hooked. Otherwise the first Debug.Log would append to a
        // null path and File.AppendAllText would throw.
        SetLogPaths();
        string filePrefix = GetLogPrefix();
        sLogFile = filePrefix + ".log";
        sLogDay = DateTime.Now.Day;
        sChatLogFile = filePrefix + "-chat.log";
        sChatDay = DateTime.Now.Day;
        Application.logMessageReceived += HandleLog;

        m_WatchDog = gameObject.AddComponent<Watchdog>();
        m_WatchDog.SetFilePrefix("Lobby-");

        base.Awake();
        
        //Setup Basic Chat Groups
        m_ChatGroups = new Dictionary<int, List<int>>();

        // Chat group 0 holds every platform id, so a message in group 0 reaches all platforms.
        Array platformTypes = Enum.GetValues(typeof(PlatformExtraInfo.Platform));
        List<int> platformIds = new List<int>();
        for (int i = 0; i < platformTypes.Length; i++)
        {
            platformIds.Add((int)platformTypes.GetValue(i));
        }

        m_ChatGroups.Add(0, platformIds);
        // Must run before SetApiHost and the AMQP connection below, because both read host, port
        // and credential fields that only the config file fills in.
        LoadConfigFile();

        //get environment config
        StartCoroutine(SetApiHost(m_ApiHost, m_ApiLanguage));

        //Setup Instancer Connection
        if (m_MQConnection != null && m_UseInstancer)
        {
            m_MQConnection.OpenAmqpConnection(m_AmqpHost, m_AmqpPort, m_AmqpUsername, m_AmqpPassword);            
        }

        // The first reload waits 30 seconds because the config has just been loaded synchronously
        // above.
        InvokeRepeating("LoadConfigFile", 30f, 30f);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
    }

    protected void OnEnable()
    {
        // Every listener added here must be removed in OnDisable with the same name and type
        // arguments. A mismatch leaves the handler attached.
        Messenger<Int64>.AddListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnLoadUserInfo);
        Messenger<Int64>.AddListener(gameObject, "DrameLor:UserInfoRefreshedForUser", OnLoadUserInfo);

        Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
        Messenger<Int64, QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdatedForUser", OnUserOptionsUpdatedForUser);
        Messenger<Int64>.AddListener(gameObject, "ReloadUserOptions", OnReloadUserOptions);

        Messenger<Int64, Int32, Dictionary<String, Int32>, List<String>>.AddListener(gameObject, "AutoForgeComplete", OnAutoForgeComplete);
    }

    protected void OnDisable()
    {
        Messenger<Int64>.RemoveListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnLoadUserInfo);
        Messenger<Int64>.RemoveListener(gameObject, "DrameLor:UserInfoRefreshedForUser", OnLoadUserInfo);

        Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
        Messenger<Int64, QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdatedForUser", OnUserOptionsUpdatedForUser);
        Messenger<Int64>.RemoveListener(gameObject, "ReloadUserOptions", OnReloadUserOptions);

        Messenger<Int64, Int32, Dictionary<String, Int32>, List<String>>.RemoveListener(gameObject, "AutoForgeComplete", OnAutoForgeComplete);
    }

    protected void Start()
	{
        InitializeLobby();
        
        //Start grabbing User Options
        if (m_OptionsLoaded == false)
        {
            Dictionary<Int32, QuavaVoAPIModels.Option> AllOptions = null;

            // The handler fills AllOptions by ref. If it stays null, options count as not loaded
            // until the DrameLor:LoadOptionsComplete message sets the flag.
            Messenger<Dictionary<Int32, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref AllOptions);

            m_OptionsLoaded = AllOptions != null;
        }

		// These periods are read once, here. A later config reload changes the fields but not the
		// rate of invokes already scheduled.
		InvokeRepeating("UpdateQueues", m_QueueUpdatePeriod, m_QueueUpdatePeriod);
		InvokeRepeating("UpdateRooms", m_RoomUpdatePeriod, m_RoomUpdatePeriod);
		InvokeRepeating("CheckSendNumUsersInLobby", m_SendUserCountPeriod, m_SendUserCountPeriod);
		InvokeRepeating("CheckForDisconnectedPlayers", m_CheckDisconnectedPlayersPeriod, m_CheckDisconnectedPlayersPeriod);
        // The first maintenance check waits a fixed 20 seconds. After that it repeats every
        // m_CheckMaintenanceInterval seconds.
        InvokeRepeating("CheckForMaintenanceNews", 20f, m_CheckMaintenanceInterval);
        InvokeRepeating("UpdatePreRooms", m_RoomUpdatePeriod, m_RoomUpdatePeriod);
        InvokeRepeating("UpdateGlobalMapVote", m_GlobalMapVoteUpdatePeriod, m_GlobalMapVoteUpdatePeriod);

        // The watchdog starts only after the lobby socket and all repeating checks are in place.
        m_WatchDog.StartWatchdog();

        if (m_LobbyManagesServerSpawning == true)
        {
            // Server checks are scheduled only when this lobby manages spawning. The first one
            // waits m_ServerInitialConnectWaitDelay so servers have time to connect.
            InvokeRepeating("ServerCheck", m_ServerInitialConnectWaitDelay, m_ServerCheckPeriod);
        }
	}

    private void TestMatchmaking()
    {
        // Polls once per frame until options are loaded.
        if (!m_OptionsLoaded)
        {
            Invoke("TestMatchmaking", 0f);
            return;
        }

        List<ClientInfo> clients = new List<ClientInfo>();
        int[] testRatings = new int[] { 1253, 1412, 1332, 1250, 1208, 1331, 1407, 1421, 1192, 1366 };

        // The override is set to the number of test clients.
        NetworkLobbyBase.sm_DebugPortCheckOverride = testRatings.Length;

        for (int i = 0; i < testRatings.Length; i++)
        {
            ClientInfo client = new ClientInfo();
            client.AccountLevel = 30;
            client.ID = i;
            client.IsInPreRoom = true;
            client.PlayerRating = testRatings[i];
            // Each test client appears to have been queued for 1000 seconds.
            client.TimeQueued = Time.time - 1000.0f;
            client.Peer = new NetworkPeer(i);
            clients.Add(client);
        }

        // Builds three parties of three. Client 3 stays solo.
        CreatePartyFromList(new ClientInfo[] { clients[0], clients[8], clients[6] });
        CreatePartyFromList(new ClientInfo[] { clients[1], clients[4], clients[5] });
        CreatePartyFromList(new ClientInfo[] { clients[2], clients[7], clients[9] });

        RoomInfo room = new RoomInfo();
        GetAvailableShipsForRoom(room);
        room.RequiresEvenTeams = m_RequiresEvenTeams;
        room.isLevel1 = false;
        room.MatchType = NetworkLobbyBase.MatchTypes.PVP;

        bool randomStart = true;

        for (int i = 0; i < 0; i++)
        {
            AddClientToRoom(clients[0], room, randomStart ? 0 : i % 2);
            clients.RemoveAt(0);
        }

        int minStartSize = GetMinClientsForMatchStart(room.MatchType);
        List<ClientInfo> added = AddClientsToRoom(clients, room, minStartSize, true);

        if (added == null || added.Count == 0)
        {
            Debug.LogWarning("Failed To Get Results Of Test!");
        }
        else
        {
            List<ClientInfo> final = room.Clients;

            // Sort Clients to Make Debug Output Look Nicer
            Comparison<ClientInfo> func = delegate(ClientInfo a, ClientInfo b)
            {
                if (a.Team == b.Team)
                    return (b.PlayerRating - a.PlayerRating);
                return a.Team.CompareTo(b.Team);
            };
            final.Sort(func);

            // Sized for two teams, so Team must be 0 or 1 here.
            int[] teamRatings = new int[2];
            for (int i = 0; i < final.Count; i++)
            {
                bool isAdded = added.Contains(final[i]);
                // "*" marks clients that were in the room but were not added by this call.
                Debug.Log("Player: " + final[i].ID + ", Rating: " + final[i].Rating + ", Team: " + final[i].Team + ((!isAdded) ? " *" : string.Empty));
                teamRatings[final[i].Team] += final[i].Rating;
            }

            Debug.Log("Rating A (" + teamRatings[0] + ") vs B (" + teamRatings[1] + ") - Delta " + Mathf.Abs(teamRatings[0] - teamRatings[1]));
        }
    }

    private void CreatePartyFromList(ClientInfo[] addToParty)
    {
        PartyInfo newParty = new PartyInfo();
        for (int i = 0; i < addToParty.Length; i++)
        {
            // The first client in the array becomes the leader.
            if (newParty.Leader == null)
            {
                newParty.Leader = addToParty[i];
            }

            newParty.Members.Add(addToParty[i]);
            addToParty[i].Party = newParty;
            // The rating is recalculated after each member joins, so the last call covers the
            // whole party.
            newParty.CalculateRating();
        }
    }
    #endregion

    #region MESSENGER LISTENERS
    void OnLoadOptionsComplete()
    {
        m_OptionsLoaded = true;
    }
    void OnUserOptionsUpdatedForUser(ref Int64 endAccountID, ref QuavaVoAPIModels.UserOptionUpdateList updateList)
    {
        // Looked up in the idle list only. For a player in a queue or room cInfo stays null, and
        // CheckForRareOptions then returns without announcing.
        ClientInfo cInfo;
        GetClientByUid(m_IdleClientList, endAccountID, out cInfo);

        Boolean editedSpecialConstruct = false;

        // First pass: rare rewards are checked only if some update in this batch touches
        // SPECIAL_FORGE_CONSTRUCT.
        for (int i = 0; i < updateList.Updates.Count; i++)
        {
            if (updateList.Updates[i].UserOption.OptionID == (Int32)QuavaVoAPIConstants.kBaseOptionID.SPECIAL_FORGE_CONSTRUCT)
                editedSpecialConstruct = true;
        }

        // If we see add {Forge Crate/Dev Forge Crate} to inventory, then reward forge points, else don't
        Boolean shouldRefreshCrate = false;
        for (int i = 0; i < updateList.Updates.Count; i++)
        {
            QuavaVoAPIModels.UserOptionUpdate update = updateList.Updates[i];

            if (update.CountDelta > 0)
            {
                shouldRefreshCrate = true;
            }

            if (editedSpecialConstruct)
            {
                CheckForRareOptions(cInfo, update);
            }
        }
        
        // ForgeReward is sent at most once per batch, however many updates added items. Only the
        // first matching client entry gets it, and only while connected.
        if (shouldRefreshCrate)
        {
            List<ClientInfo> cInfos;
            if (GetClientsInAnyList(endAccountID, out cInfos))
            {
                if (IsConnected(cInfos[0].Peer))
                    RPCtoPeer("ForgeReward", cInfos[0].Peer);
            }
        }
    }
    void CheckForRareOptions(ClientInfo cInfo, QuavaVoAPIModels.UserOptionUpdate update)
    {
        if (cInfo == null) return;

        String msg = null;
        // m_AnnounceTierRandomRewards is the lowest tier announced. Tier 2 is announced when the
        // setting is 1 or 2, and tier 3 when it is 1 to 3. With 3, only tier 3 is announced. With
        // 0, nothing is.
        if (update.UserOption.OptionID == (Int32)QuavaVoAPIConstants.kBaseOptionID.DRAGON_REWARD_TIER_2 && m_AnnounceTierRandomRewards > 0 && m_AnnounceTierRandomRewards <= 2)
        {
            msg = LocalizationManager.Translate("Misc_DragonRewardGlobal", null, cInfo.Username, EndGamesAPIUtilities.GetTieredName(update.UserOption.ParentOptionID, 2, ENDGames.Localization.Locale.xx));
        }
        else if (update.UserOption.OptionID == (Int32)QuavaVoAPIConstants.kBaseOptionID.DRAGON_REWARD_TIER_3 && m_AnnounceTierRandomRewards > 0 && m_AnnounceTierRandomRewards <= 3)
        {
            msg = LocalizationManager.Translate("Misc_DragonRewardGlobal", null, cInfo.Username, EndGamesAPIUtilities.GetTieredName(update.UserOption.ParentOptionID, 3, ENDGames.Localization.Locale.xx));
        }

        // No valid "rare" messages, don't announce anything
        if (msg == null) return;

        // Send the announcement to every player in the lobby
        ClientInfo fakeClient = new ClientInfo();
        fakeClient.Username = string.Empty;
        fakeClient.IsDeveloper = false;
        fakeClient.IsPremium = false;
        fakeClient.PlatformUserID = string.Empty;
        fakeClient.IsAdmin = false;
        fakeClient.Uid = -999;

        foreach (ClientInfo client in m_IdleClientList.Values)
        {
            RPCtoPeer("IdleChat", client.Peer, fakeClient.Username, msg, ENDGames.Localization.Locale.xx, fakeClient.IsDeveloper, fakeClient.IsPremium, fakeClient.Uid, fakeClient.PlatformUserID, false, fakeClient.IsAdmin, fakeClient.Platform);
        }
    }
    void OnReloadUserOptions(ref Int64 endAccountID)
    {
        List<ClientInfo> cInfos;
        if (GetClientsInAnyList(endAccountID, out cInfos))
        {
            if (IsConnected(cInfos[0].Peer))
                RPCtoPeer("ReloadUserOptions", cInfos[0].Peer);
        }
    }
    void OnAutoForgeComplete(ref Int64 endAccountID, ref Int32 optionID, ref Dictionary<String, Int32> items, ref List<String> modified)
    {
        List<ClientInfo> cInfos;
        if (GetClientsInAnyList(endAccountID, out cInfos))
        {
            if (IsConnected(cInfos[0].Peer))
            {
                // ForgeDelta is sent before ForgeUnlocks. The item counts travel as a JSON string.
                RPCtoPeer("ForgeDelta", cInfos[0].Peer, optionID, modified.ToArray());
                String compressedItems = JsonWrapper.Serialize<Dictionary<String, Int32>>(items);
                RPCtoPeer("ForgeUnlocks", cInfos[0].Peer, compressedItems);
            }
        }
    }
    #endregion

    #region ULINK MESSENGERS
    void uLink_OnPeerConnected(NetworkPeer Player)
	{
        OnPeerConnected(Player);
	}

	void uLink_OnPeerDisconnected(NetworkPeer Player)
	{
        OnPeerDisconnected(Player);
	}
    #endregion

    #region CORE ACTIONABLE METHODS
    /// <summary>
    /// initializes this instance's as a SERVER 
    /// </summary>
    protected void InitializeLobby()
	{
        // A port of zero or below in the config falls back to the default lobby port in settings.
        Int32 serverPort = (m_LobbyPort <= 0) ? m_Settings.m_DefaultLobbyPort : m_LobbyPort;

        Debug.Log("Initializing Lobby: Port " + serverPort + ", Max Connections " + m_MaxLobbyConnections);

        NetworkConnectionError error = InitializeLobby(m_MaxLobbyConnections, serverPort);

        // A start failure is only logged, and the repeating checks in Start are still scheduled.
        if (error != NetworkConnectionError.NoError)
            OnLobbyFailedToInitialize(error);
    }

    protected void OnLobbyInitialized()
    {
        Debug.Log("Lobby Successfully Initialized");
    }

    protected void OnLobbyFailedToInitialize(NetworkConnectionError error)
    {
        Debug.LogError("Lobby Could Not Start: " + error);
    }

    protected void OnLobbyDisconnected()
    {
        Debug.Log("Lobby Terminated/Disconnected");
    }

    #region PEER HANDLING
    /// <summary>
    /// This simplified method is called when a client connects to a server or vise versa
    /// </summary>
    protected void OnPeerConnected(NetworkPeer peer)
	{
        Debug.Log("Lobby Received Peer Connection: " + peer.GetHashCode()+","+HashPeer(peer));

        // Every new peer, client or server, stays VersionPending until it is reclassified.
        // ConfirmPeerType rejects it for any other type until then.
        m_PeerIdentifiers[peer] = NetworkPeerType.VersionPending;
        RPCtoPeer("VersionCheck", peer, m_Settings.m_LobbyVersion);
    }

    /// <summary>
    /// This method is called when a client/server disconnects
    /// </summary>
    protected void OnPeerDisconnected(NetworkPeer peer)
    {
        NetworkPeerType type;
        if (m_PeerIdentifiers.TryGetValue(peer, out type))
        {
            switch (type)
            {
                case NetworkPeerType.Server:
                    OnServerDisconnected(peer);
                    break;

                case NetworkPeerType.Client:
                    OnClientDisconnected(peer);
                    break;

                case NetworkPeerType.VersionPending:
                    Debug.Log("Connection Pending Version Check Disconnected From Lobby: " + peer.GetHashCode()+","+HashPeer(peer));
                    break;

                default:
                    Debug.LogWarning("<UnknownType> Disconnected From Lobby: " + peer.GetHashCode() + "," + HashPeer(peer));
                    break;
            }

            // The entry is removed only after the type-specific cleanup has run.
            m_PeerIdentifiers.Remove(peer);
        }
        else
        {
            Debug.LogWarning("<Unknown> Disconnected From Lobby: " + peer.GetHashCode() + "," + HashPeer(peer));

            OnClientDisconnected(peer);
        }
    }

    /// <summary>
    /// Confirms that the connection is of the provided peer type
    /// </summary>
    private bool ConfirmPeerType(NetworkPeer peer, NetworkPeerType type)
    {
        NetworkPeerType cType;
        return (m_PeerIdentifiers.TryGetValue(peer, out cType) && cType == type);
    }
    #endregion

    /// <summary>
    /// Reread at startup from Awake and then every 30 seconds. Each line must be exactly key=value.
    /// A line with no '=' or with more than one is skipped, so a value can never contain '='. For
    /// example "LobbyPort=7100" is applied and "Msg=a=b" is ignored.
    /// </summary>
    private void LoadConfigFile()
    {
        // Starts false on every reload, so the shutdown setting has to appear in each read of the
        // file to stay on. A missing or unreadable file leaves this false and cancels a shutdown
        // already under way.
        bool setShutdown = false;
        String configPath = ConfigHelper.GetLobbyConfig();
        
        try
        {
            StreamReader configFile = File.OpenText(configPath);
            if (configFile != null)
            {
                while (configFile.EndOfStream == false)
                {
                    String configLine = configFile.ReadLine();
                    String[] configSplit = configLine.Split('=');
                    if (configSplit.Length == 2)
                    {
                        ProcessConfigSetting(configSplit[0], configSplit[1], ref setShutdown);
                    }
                }
                configFile.Close();
            }
        }
        catch(Exception)
        {
            Debug.Log("No server config file found:" + configPath );
        }

        // Go through initialization from NetworkLaboratory
        if (m_UseULinkFrameRateFix)
        {
            if (m_TargetFrameRate != uLinkTargetFrameRateFix.targetFrameRate)
            {
                uLinkTargetFrameRateFix.SetTargetFrameRate(m_TargetFrameRate);
            }
        }
        else
        {
            if (uLinkTargetFrameRateFix.targetFrameRate > 0)
            {
                uLinkTargetFrameRateFix.SetTargetFrameRate(-1);
            }

            if (m_TargetFrameRate != Application.targetFrameRate)
            {
                Application.targetFrameRate = m_TargetFrameRate;
            }
        }
        //Have to check for shutdown flag change
        if (m_Shutdown != setShutdown)
        {
            m_Shutdown = setShutdown;
            if (setShutdown)
            {
                PrepareForShutdown();
            }
            else
            {
                CancelShutdown();
            }
        }

        UpdateDynamicSettings();
    }
    #endregion
}
