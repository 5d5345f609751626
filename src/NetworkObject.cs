/*
 * Runs match networking over uLink for both the dedicated game server and each client, with one
 * live instance reachable through the static sm_Self. On the server, Awake reads a key=value
 * config file and opens the listen port. Each connecting client gets a version check and answers
 * with RPCClientLogin, which flows through RetrieveUserRecord, FinishLogin, AddPlayerToServer and
 * FinishPlayerToServer; AddPlayer spawns the ship. All peers share m_PlayerList of PlayerNode
 * entries, kept in step by many small RPCs, most of which return early unless they run on the
 * intended side. Outside code talks to it mostly through Messenger events registered in OnEnable.
 * At match end the server stores stats, tells clients to leave, and quits.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections;
using System.Collections.Generic;
using uLink;
using ObjectModel;
using UnityEngine;
using RPCMode = uLink.RPCMode;

/// <summary>
/// One component serves as both server and client logic and branches at run time on
/// uLink.Network.isServerOrCellServer and isClient. Its networkView, inherited from
/// uLink.MonoBehaviour, is the target of every NetworkManager.RPC call here, so the RPC method
/// names must exist on every peer.
/// </summary>
public class NetworkObject : uLink.MonoBehaviour
{
    /// <summary>
    /// Default uLink send rate in packets per second. Awake applies it, and the SendRate config key
    /// can replace it. StoreStats also reuses this value as the number of real seconds the server
    /// waits for player saves before shutting down regardless.
    /// </summary>
    public const float sm_DefaultNetworkSendRate = 30.0f;

    /// <summary>
    /// Awake joins this with m_InternalNetwork into m_NetworkCheckVersion. The server sends that
    /// joined string to each new client, and the client compares it as an exact string, so changing
    /// either part on only one side locks every client out.
    /// </summary>
    public string m_NetworkVersion = "1.0.1.11";
                    string m_NetworkCheckVersion;
    private string m_InternalNetwork = ".c";

    /// <summary>
    /// When true, the server starts as a uLink cell server against m_UStreamServerIP and
    /// m_UStreamServerPort instead of a plain server, and a client connects to m_UStreamClientPort
    /// instead of m_ConnectPort.
    /// </summary>
    public bool m_UseUStream = false;

    /// <summary>
    /// Limits the connections passed to InitializeServer and InitializeCellServer, and is also used
    /// as the handshake retry count on the server.
    /// </summary>
    private const int m_MaxUserConnections = 20;
    private const int m_AuthRetries = 3;
    /// <summary>
    /// Base port. The server passes this value and this value plus m_HostTries to InitializeServer,
    /// which are 5150 and 5278 with the defaults. Clients connect to it unless
    /// sm_ServerPortOverride is positive.
    /// </summary>
    public int m_ConnectPort = 5150;
    /// <summary>
    /// Copy of m_ConnectPort taken in Awake. Disconnect and failed-connect paths restore
    /// m_ConnectPort from it, and uLink_OnFailedToConnect compares the two to choose between a
    /// "servers full" message and a "servers unavailable" message.
    /// </summary>
    private int m_InitialPort;
    private int m_HostTries = 128;

    public string m_UStreamServerIP = "127.0.0.1";
    public int m_UStreamServerPort = 4002;
    public int m_UStreamClientPort = 4001;

    /// <summary>
    /// Set by SetServerIPandPort before Connect runs. In Connect an empty IP keeps the computed
    /// address, and a port of 0 or less keeps the computed port.
    /// </summary>
    protected static string sm_ServerIPOverride = string.Empty;
    protected static int sm_ServerPortOverride = 0;

    /// <summary>
    /// Networked prefabs addressed by position. Only the index travels in CSO and in the
    /// GetPrefabIndex and GetPrefabFromIndex messages, so server and clients need the same list in
    /// the same order.
    /// </summary>
    public GameObject[] m_PrefabList;
    /// <summary>
    /// Maps prefab name to index in m_PrefabList and is built in Awake. A repeated name makes
    /// Dictionary.Add throw; that is caught and logged, and the first index is kept.
    /// </summary>
    private Dictionary<string, int> m_PrefabHash = new Dictionary<string, int>();
    /// <summary>
    /// View ID of the local player's ship, set through SetMyViewID. AddPlayer compares each spawned
    /// ship's view ID with it to decide whether a node is the local player. It is reset to
    /// unassigned when the local ship dies.
    /// </summary>
    public uLink.NetworkViewID m_MyViewID;
    public bool m_ShowGUI = false;

    /// <summary>
    /// Set by the Lobby config key. When true, RPCClientLogin admits only uids in
    /// m_RestrictedPlayerList that also have a matching token, and PauseGameWorld starts
    /// CheckForFullPlayers. When false, the first login unpauses the world.
    /// </summary>
    protected bool m_UseLobby = false;
    /// <summary>
    /// Expected roster from the RestrictedPlayerList message. It drives lobby login checks, the
    /// wait in CheckForFullPlayers, the team sent to loading clients, and UpdateLoadingPlayers.
    /// </summary>
    protected NetworkLobbyBase.ServerPlayerInfo[] m_RestrictedPlayerList;
    /// <summary>
    /// Scene that OnLeaveMatch loads when a client leaves a match that is not over.
    /// </summary>
    protected static string sm_ClientStartZone = "UI - Main Menu";

    /// <summary>
    /// Set through SetMatchType. StoreStats counts PVP and PVP_WITH_AI as player-versus-player when
    /// scoring and when sending RPCMatchOver.
    /// </summary>
    protected static NetworkLobbyBase.MatchTypes sm_MatchTypeStarted = NetworkLobbyBase.MatchTypes.COOP;

    /// <summary>
    /// Replaced by the AISendRate config key when the server reads its config.
    /// </summary>
    public static float sm_AINetworkSendRate = 15.0f;
    /// <summary>
    /// Level applied to every uLink log flag in Awake when the peer is still disconnected.
    /// </summary>
    public static uLink.NetworkLogLevel sm_NetworkLogLevel = uLink.NetworkLogLevel.Info;

    /// <summary>
    /// Paths built by SetupServerLogs. HandleLog and LogChat append to them, so SetupServerLogs has
    /// to run before either is used.
    /// </summary>
    private static string sLogFile;
    private static string sChatLogFile;

    /// <summary>
    /// Filled from the User and Password config keys. OnGetOptionsWebInfo builds a login string
    /// only when the user is not empty.
    /// </summary>
    private string m_ServerStatsUser = string.Empty;
    private string m_ServerStatsPW = string.Empty;
    /// <summary>
    /// Period in seconds of the repeating ServerMetrics invoke that Start schedules on the server.
    /// </summary>
    public float m_MetricsCollectionPeriod = 60.0f;
    public float m_DisconnectedPlayerTime = 300.0f;

    // Only use this for No Maps - Nothing else.
    public LayerMask m_NoCollisionLayer;
    /// <summary>
    /// Index of the lowest set bit in m_NoCollisionLayer. Start computes it with
    /// ConvertLayerMaskToInt, and the GetNoCollisionLayer message hands it out.
    /// </summary>
    protected int m_NoCollisionLayerInt;

    /// <summary>
    /// Mask for layers that ships do not collide with. Start turns it into
    /// m_NoShipCollisionLayerInt.
    /// </summary>
    public LayerMask m_NoShipCollisionLayer;
    /// <summary>
    /// Index of the lowest set bit in m_NoShipCollisionLayer, handed out by the
    /// GetNoShipCollisionLayer message.
    /// </summary>
    protected int m_NoShipCollisionLayerInt;

    /// <summary>
    /// Replaced by the ApiHost config key. Awake reads the config before starting SetApiHost, so
    /// the value from the file is the one that gets passed on.
    /// </summary>
    public string m_ApiHost;

    /// <summary>
    /// Match state. Its m_GameOver flag decides whether disconnects send match-leave data, whether
    /// leaving loads the start scene, and whether KeepAlive keeps running.
    /// </summary>
    public GameMode m_GameMode;

    /// <summary>
    /// m_FPS holds the last averaged rate. m_Accum, m_Frames and m_Timeleft are the running sums
    /// for the interval that UpdateFPS is filling.
    /// </summary>
    private float m_FPS;
    private float m_Accum;
    private int m_Frames;
    private float m_Timeleft;

    /// <summary>
    /// Set true only around uLink.Network.Disconnect in OnLeaveMatch. Any OnLeaveMatch entered
    /// while that call is running, for example from uLink_OnDisconnectedFromServer, then does
    /// nothing.
    /// </summary>
    private bool m_DisconnectLoopLock = false;

    /// <summary>
    /// Decided once in Awake. It chooses between connecting and hosting in Start, and decides which
    /// server-only or client-only listeners OnEnable and OnDisable handle.
    /// </summary>
    private bool m_IAmServer = false;
    /// <summary>
    /// Deadline in realtimeSinceStartup after which CheckServerShutdown stops waiting for unsaved
    /// players.
    /// </summary>
    private float m_ServerShutdownTime = 0.0f;

    /// <summary>
    /// Set by uLink_OnServerInitialized and reported through the IsServerStarted message.
    /// </summary>
    private bool m_ServerStarted = false;

    /// <summary>
    /// Every known player and bot node, connected or not, on server and client alike. Loops cast
    /// entries with as PlayerNode and search it linearly by uid, connection or ship view ID.
    /// </summary>
    public ArrayList m_PlayerList;

    // Tech tree data preloaded from this object
    public TechProgression m_TechProgression;

    // Forge definitions preloaded
    public ForgeDefinition m_ForgeDefinition;

    /// <summary>
    /// Base address combined with m_GetOptionsURL in OnGetOptionsWebInfo. The DBHost config key can
    /// replace it.
    /// </summary>
    public string m_DBHost = "http://db-host.example";
    public string m_StatsURL = "/Server/SubmitStats";
    public string m_MatchURL = "/Server/NewMatch";
    public string m_UserURL = "/Server/Details";              // Argh you can't change this without updating the PHP code. Leave for backwards compatibility
    public string m_OptionsURL = "/Server/UserSetOption";
    public string m_GetOptionsURL = "/Server/UserGetOptions";

    /// <summary>
    /// Seconds reported through the GetAFKKickTime message. The AFKKickTimeOverride config key can
    /// change it.
    /// </summary>
    public float m_AFKKickTime = 120.0f;
    /// <summary>
    /// Time.time of the last stats snapshot. CheckPlayers sends a new one once more than 5 seconds
    /// have passed, and SendAllPlayersStatsToClient resets this timer too.
    /// </summary>
    protected float m_LastStatsSendTime;
    /// <summary>
    /// Length in seconds of each averaging window in UpdateFPS.
    /// </summary>
    public float m_FPSUpdateInterval = 0.5f;

    /// <summary>
    /// Fallback handle. A client sets it to its account handle, or to Anonymous followed by the
    /// uid. The server uses it for empty or rejected handles.
    /// </summary>
    private string m_UserHandle = "Anonymous";
    /// <summary>
    /// The client's own team on the loading screen. It stays -1 until RPCUpdateLoadingTeam arrives,
    /// and RPCUpdateLoadingPlayer ignores updates until then.
    /// </summary>
    private int m_LoadingTeam = -1;

    /// <summary>
    /// View ID to GameObject table. ClientSpawnObject fills it and ClientDestroyObject empties it.
    /// GetSpawnedFromInstance reads it, and LI and RPCDecloak rely on that lookup.
    /// </summary>
    public Hashtable m_SpawnedObjects = new Hashtable();
    /// <summary>
    /// Seconds. In StoreStats, a match shorter than this that did not end by concession has
    /// ConcededTeam set to -1, so no team is left out of end-of-match achievements. The config key
    /// of the same name can change it.
    /// </summary>
    protected float m_ConcedeMatchEndRewardThreshold = 600.0f;
    /// <summary>
    /// Time.timeScale recorded in Awake so UnpauseServer can restore it after PauseGameWorld sets
    /// the scale to 0.
    /// </summary>
    protected float m_OriginalTimeScale = 1.0f;

    /// <summary>
    /// OnRequestDisconnectPlayer passes false as the second CloseConnection argument only for
    /// SILENT, and true for every other reason.
    /// </summary>
    public enum EDisconnectReason { SILENT, AFK, BANNED, CHEATING };

    /// <summary>
    /// Everything needed to create or re-attach a PlayerNode and spawn its ship. RPCClientLogin and
    /// CheckPlayers build it, and AddPlayer also sends it as the instantiation data of the ship.
    /// </summary>
    [Serializable]
    public class LoginParameters
    {
        /// <summary>
        /// Account id. FinishLogin sets it to 0 to mark a rejected login, and any value of 0 or
        /// less keeps the player out.
        /// </summary>
        public long uid = 0;
        public long sessionID = 0;
        public string token = null;
        public string UserHandle = null;
        public int ShipType = 0;
        public int ShipSkinType = 0;
        public int WeaponType = 0;
        public int WeaponSkinType = 0;
        public int AvatarType = 0;
        public int AvatarSkinType = 0;
        /// <summary>
        /// Perk and boost indices where -1 means none. The roster and node copies fall back to -1
        /// when the selection arrays are too short.
        /// </summary>
        public int Perk1 = -1;
        public int Perk2 = -1;
        public int Boost1 = -1;
        public int Boost2 = -1;
        public string Tech = null;
        /// <summary>
        /// RPCClientLogin starts this at -1 and fills it from the lobby roster. On the server,
        /// AddPlayer lets NewPlayerCreated listeners set the node's team and copies that back here
        /// before the ship is instantiated.
        /// </summary>
        public int Team = 0;
        public int ShipMasteryLevel;
        public int WeaponMasteryLevel;
        public int ShipTier;
        public string ForgeLoadout;
        /// <summary>
        /// Connection that sent the login. If it is unassigned, FinishLogin does not add the
        /// player.
        /// </summary>
        public uLink.NetworkPlayer player;
        public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
    };

    /// <summary>
    /// Logins waiting for the account record to load, keyed by uid. A repeated login replaces the
    /// stored parameters. OnUserRecordRetrieved finishes and removes the entry, and a disconnect
    /// removes the entry that matches the connection.
    /// </summary>
    protected Dictionary<long, LoginParameters> m_PendingLogins = new Dictionary<long, LoginParameters>();
    /// <summary>
    /// Counter stamped on each PendingPlayerContainer and incremented on every AddPlayerToServer
    /// call.
    /// </summary>
    protected int m_PendingPlayerID = 1;

    /// <summary>
    /// Keeps the arguments of an AddPlayerToServer call that arrived while the world was paused, so
    /// FinishPlayerToServer can complete it later from CheckPlayers.
    /// </summary>
    private class PendingPlayerContainer
    {
        public int PendingPlayerID;
        public LoginParameters Params;
        public PlayerNode PlayerNode;
        public Dictionary<int, QuavaVoAPIModels.UserOption> PlayerOptions;
        public bool AlreadyLoggedIn;
    };
    /// <summary>
    /// Queued players keyed by uid. CheckPlayers finishes those whose connection is up and then
    /// clears the whole table, so a queued player whose connection has dropped is discarded.
    /// </summary>
    private Dictionary<long, PendingPlayerContainer> m_PendingPlayers = new Dictionary<long, PendingPlayerContainer>();

    /// <summary>
    /// One name in the kill-feed line. count starts at 1 and is raised when non-player damagers
    /// share the same descriptor text.
    /// </summary>
    private class KillerNameInfo
    {
        public string name;
        public bool player;
        public int count = 1;

        public KillerNameInfo(string n, bool p)
        {
            name = n;
            player = p;
        }
    };

    // Singleton instance
    public static NetworkObject sm_Self;

    /// <summary>
    /// Guards OnEnable and OnDisable so each Messenger listener is added and removed once per
    /// enable cycle.
    /// </summary>
    protected bool m_Enabled = false;

    protected virtual void Awake()
    {
        // In offline mode the object destroys itself before sm_Self is set, so sm_Self stays as it
        // was.
        if( OfflineManager.IsOfflineMode() )
        {
            DestroyImmediate( gameObject );
            return; // No networking happens in single player.
        }

        // Publishes the singleton before the setup steps below. Static helpers such as
        // GiveXpToInactivePlayer read sm_Self to send RPCs.
        sm_Self = this;
        // Builds the name-to-index table that OnGetPrefabIndex uses to turn a spawned object back
        // into a prefab index.
        for( int i = 0; i < m_PrefabList.Length; ++i )
        {
            try
            {
                m_PrefabHash.Add( m_PrefabList[i].name, i );
            }
            catch( System.Exception e )
            {
                Debug.LogError( "Failed (" + e.ToString() + ") on :" + m_PrefabList[i].name );
            }
        }
        m_NetworkCheckVersion = m_NetworkVersion + m_InternalNetwork;
        {
            // Asks GetServerZone listeners for a zone name. This process counts as a server if any
            // listener returns a non-empty zone, or if a NetworkLobby_Server or ServerSelectZone
            // object exists in the scene.
            var zone = string.Empty;
            Messenger<string>.BroadcastToAllListeners("GetServerZone", ref zone);
            if (((zone.Length != 0) || (FindObjectOfType(typeof(NetworkLobby_Server)) != null)) ||
                 (FindObjectOfType(typeof(ServerSelectZone)) != null) )
            {
                m_IAmServer = true;
            }
        }
        // Recorded before any connect attempt so later failures can detect, and undo, a changed
        // m_ConnectPort.
        m_InitialPort = m_ConnectPort;
        
        m_PlayerList = new ArrayList();

        m_OriginalTimeScale = Time.timeScale;

        // Uses uLink's monotonic clock for network time so that the timestamps always increase.
        uLink.NetworkTime.timeMeasurementFunction = uLink.NetworkTimeMeasurementFunction.uLinkMonotonicTime;
        uLink.Network.sendRate = sm_DefaultNetworkSendRate;

        // Logging and hosting are set up only while disconnected, so an instance created while a
        // connection is already up leaves that connection's settings alone.
        if (uLink.Network.peerType == uLink.NetworkPeerType.Disconnected)
        {
            // Turns the global minimum level off first, then sets sm_NetworkLogLevel on every
            // flag, because ~None covers all flag bits.
            uLink.NetworkLog.minLevel = uLink.NetworkLogLevel.Off;
            uLink.NetworkLog.SetLevel(~uLink.NetworkLogFlags.None, sm_NetworkLogLevel);
            uLink.Network.isAuthoritativeServer = true;
            if (m_IAmServer)
            {
                // Allows up to m_MaxUserConnections handshake retries spaced 1 second apart.
                uLink.Network.config.handshakeRetriesMaxCount = m_MaxUserConnections;
                uLink.Network.config.handshakeRetryDelay = 1.0f;
                uLink.Network.trackRate = 0.0f;
                // Order matters here. The config can change m_ApiHost, m_UseLobby, the send rate
                // and the fixed time step, and all of those must be in place before SetApiHost
                // starts and before the port opens.
                LoadServerConfigFile();
                StartCoroutine(SetApiHost(m_ApiHost));
                InitializeServerConnection();
            }
        }
    }

    protected virtual void OnDestroy()
    {
        // Only the registered singleton disconnects on destroy. A second instance being destroyed
        // leaves sm_Self and the connection alone.
        if (sm_Self == this)
        {
            sm_Self = null;
            Debug.Log("NetworkObject Destroy - Disconnecting");
            uLink.Network.Disconnect();
        }
    }

    public static void SetupServerLogs(string version)
    {
        // The folder is empty, so both log paths are relative to the working directory.
        string folder = string.Empty;

        // The base name is the prefix, then the local time in yyMMdd-HHmm- form, then the process
        // id. The main log and the chat log share it, so the two can be paired.
        string logFileName = "Vorp-" + DateTime.Now.ToString("yyMMdd-HHmm-") + System.Diagnostics.Process.GetCurrentProcess().Id.ToString();
        sLogFile = System.IO.Path.Combine(folder, logFileName + ".log");
        sChatLogFile = System.IO.Path.Combine(folder, logFileName + "-chat.log");

        // From here on every Unity log message goes through HandleLog.
        Application.logMessageReceived += HandleLog;
    }

    public static void HandleLog(string logString, string stackTrace, LogType type)
    {
        // Each entry is the time as MMdd.HHmmss.fff, a dash, the log type, a colon and the
        // message, then the stack trace on the next line. The file is opened and closed for every
        // message.
        File.AppendAllText(sLogFile, string.Format("{3}-{2}:{0}\n{1}\n", logString, stackTrace, type, System.DateTime.Now.ToString("MMdd.HHmmss.fff")));
    }

    public static void LogChat(long chatUserID, string chatSender, string chatMessage)
    {
        // Writes one CRLF-terminated line in the form "time (uid)[sender]: message".
        File.AppendAllText(sChatLogFile, string.Format("{0} ({1})[{2}]: {3}\r\n",
            DateTime.Now.ToString("MM/dd HH:mm:ss.FFF"), chatUserID, chatSender, chatMessage));
    }

    // Use this for initialization
    protected virtual void Start () 
    {
        // A client calls Connect about a millisecond later, through Invoke, so the rest of startup
        // runs first. A server schedules metrics, polls CheckPlayers every 0.25 seconds, and sets
        // up the POI manager after 1 second unless SetUpClientPOIManager does it sooner.
        if (!m_IAmServer)
        {
            Invoke("Connect", 0.001f);
        }
        else
        {
            if (uLink.Network.isServerOrCellServer) // In an editor test, the server can be a cell server without OnCellServerInitialized() being called
            {
                InvokeRepeating("ServerMetrics", m_MetricsCollectionPeriod, m_MetricsCollectionPeriod);
                InvokeRepeating("CheckPlayers", 0.0f, 0.25f);
                Invoke("SetUpServerPOIManager", 1.0f);
            }
        }
        //Setup calculation for client's fps ticker
        m_Timeleft = m_FPSUpdateInterval;
        // Converts the masks once here, because the layer messages hand out plain integers.
        m_NoCollisionLayerInt = ConvertLayerMaskToInt(m_NoCollisionLayer);
        m_NoShipCollisionLayerInt = ConvertLayerMaskToInt(m_NoShipCollisionLayer);

        if (uLink.Network.isServerOrCellServer)
        {
            if( false == Application.isEditor )
            {
                Invoke( "HACKServerMemoryFix", 0.001f );
            }
            // Freezes the world 1 second after start. AddPlayerToServer cancels this timer and
            // pauses immediately if a player arrives earlier.
            Invoke("PauseGameWorld", 1.0f);
        }
    }

    protected void HACKServerMemoryFix()
    {
    }

    /// <summary>
    /// Removes references to all the unity objects
    /// </summary>
    public static void HACKServerMemoryFixActual()
    {
        // For a headless process. Removes UI, particle, audio, rendering and asset-bundle objects.
        // Outside the editor it searches through Resources.FindObjectsOfTypeAll, which also covers
        // loaded assets and inactive objects.
        bool resetNeeded = false;
        bool destroyAssetsToo = false == Application.isEditor;

        resetNeeded |= DestroyObjectsOfType<FitToScreen>("FitToScreen", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<ButtonControl>("ButtonControl", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<SpriteText>("SpriteTexts", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<SpriteRoot>("SpriteRoots", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<ParticleEmitter>("ParticleEmitters", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<ParticleAnimator>("ParticleAnimators", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<Lightning>("Lightning", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<LightningEmitter>("LightningEmitters", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<TrailManager>("TrailManagers", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<TrailEffect>("TrailEffect", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<LineBetweenPoints>("LineBetweenPoints", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<Renderer>("Renderers", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<MeshCombine>("MeshCombiners", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<MeshFilter>("MeshFilters", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<AudioClip>("AudioClips", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<AudioSource>("AudioSources", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<AudioEvent>("AudioEvents", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<AudioEmitter>("AudioEmitters", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<WebUIImage>("WebUIImages", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<Material>("Materials", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<Texture>("Textures", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<CameraShakeEffect>("CameraShakeEffect", destroyAssetsToo);
        resetNeeded |= DestroyObjectsOfType<UsesAssetBundle>("UsesAssetBundle", destroyAssetsToo);
        
        // Lightmaps are dropped whether or not any objects were found.
        LightmapSettings.lightmaps = new LightmapData[0];
        
        // Unloads unused assets and runs the garbage collector only when at least one type had
        // instances to destroy.
        if( resetNeeded )
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        // GetTotalMemory(true) forces a collection before it reports, so the logged figure is
        // taken after cleanup.
        Debug.Log("Memory Usage: " + GC.GetTotalMemory(true));
    }

    protected void PauseGameWorld()
    {
        // With timeScale at 0, scaled time stops and AddPlayerToServer queues new players in
        // m_PendingPlayers instead of spawning them.
        Time.timeScale = 0.0f;
        Debug.Log("Game world paused");

        // In lobby mode the world stays frozen until CheckForFullPlayers decides the roster is
        // present. Without a lobby, RPCClientLogin unpauses on the first login.
        if (m_UseLobby)
        {
            StartCoroutine(CheckForFullPlayers());
        }
    }

    private IEnumerator CheckForFullPlayers()
    {
        // MaxValue means no human has been seen yet. Time.realtimeSinceStartup minus MaxValue is
        // then hugely negative, so the 120-second timeout cannot fire before the first human
        // appears.
        float foundFirst = float.MaxValue;
        // Checks once per frame with yield return null and measures in unscaled real time, because
        // scaled time is frozen while paused.
        while(true)
        {
            // Does nothing until a non-empty roster has arrived.
            if( m_RestrictedPlayerList != null && m_RestrictedPlayerList.Length > 0 )
            {
                int found = 0;
                // Bots count as present immediately. Humans count once they are queued in
                // m_PendingPlayers. For example, a roster of 6 with 2 bots and 3 queued humans
                // gives 5, so waiting goes on.
                foreach( NetworkLobbyBase.ServerPlayerInfo spi in m_RestrictedPlayerList )
                {
                    if( spi.IsBot )
                    {
                        found++;
                    }
                    else if( m_PendingPlayers.ContainsKey(spi.Uid) )
                    {
                        found++;
                        if (foundFirst == float.MaxValue)
                        {
                            foundFirst = Time.realtimeSinceStartup;
                        }
                    }
                }
                // Releases the world when the whole roster is counted, or 120 real seconds after
                // the first human was counted. A roster made only of bots passes at once.
                if ((found == m_RestrictedPlayerList.Length) || ((Time.realtimeSinceStartup - foundFirst) > 120.0f))
                {
                    break;
                }
            }
            yield return null;
        }
        UnpauseServer();
    }

    // helper function to destroy all objects
    // The bool is to support destroying persistent GameObjects or Assets that always exist in memory (but are not loaded by any Scene)
    public static bool DestroyObjectsOfType<T>(string objTypeName, bool destroyInAssets) where T : UnityEngine.Object
    {
        // Passes null as the exception, so every found object is destroyed.
        return DestroyObjectsOfType<T>(objTypeName, destroyInAssets, null);
    }
    public static bool DestroyObjectsOfType<T>(string objTypeName, bool destroyInAssets, T exception) where T : UnityEngine.Object
    {
        // false searches scene objects with FindObjectsOfType. true uses
        // Resources.FindObjectsOfTypeAll, which also returns assets and inactive objects.
        UnityEngine.Object[] objects = (destroyInAssets == false) ? FindObjectsOfType(typeof(T)) : Resources.FindObjectsOfTypeAll(typeof(T));
        if (objects != null && objects.Length > 0)
        {
            if (objTypeName != null && objTypeName.Length > 0)
            {
                Debug.Log("Destroying " + objTypeName + ": " + objects.Length);
            }
            for (int i = 0; i < objects.Length; ++i)
            {
                // Skips only the one object passed as exception. RPCMatchOver uses this to keep
                // this component's own networkView.
                if (objects[i] != exception)
                {
                    DestroyImmediate(objects[i]);
                }
            }
            // Returns true whenever any object was found, even if the only one found was the
            // exception.
            return true;
        }
        return false;
    }

    public virtual void OnEnable()
    {
        // Awake has already set m_IAmServer, so the role-specific listeners below match this
        // process. Every AddListener here needs a matching RemoveListener in OnDisable with the
        // same key and type arguments.
        if (!m_Enabled)
        {
            m_Enabled = true;

            Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject, bool, int>.AddListener(gameObject, "ClientSpawnObject", OnClientSpawnObject);
            Messenger<uLink.NetworkViewID>.AddListener(gameObject, "ClientDestroyObject", OnClientDestroyObject);
            Messenger<uLink.NetworkViewID, GameObject>.AddListener(gameObject, "GetSpawnedFromInstance", OnGetSpawnedFromInstance);
            Messenger<float, float>.AddListener(gameObject, "ScrapDepoted", SendDepositEffect);
            Messenger.AddListener(gameObject, "LeaveMatch", OnLeaveMatch);
            Messenger<int>.AddListener(gameObject, "GetNoCollisionLayer", OnGetNoCollisionLayer);
            Messenger<int>.AddListener(gameObject, "GetNoShipCollisionLayer", OnGetNoShipCollisionLayer);
            Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
            Messenger<int>.AddListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
            Messenger.AddListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
            Messenger<Vector3, PingDisplay.PingType>.AddListener(gameObject, "SendPingToTeam", OnSendPingToTeam);
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, int>.AddListener(gameObject, "GetPrefabIndex", OnGetPrefabIndex);
            Messenger<int, GameObject>.AddListener(gameObject, "GetPrefabFromIndex", OnGetPrefabFromIndex);

            // Unit Tests
            Messenger<string, string>.AddListener(gameObject, "GetServerStatsLogin", OnGetServerStatsLogin);
            Messenger<string>.AddListener(gameObject, "GetAveragePingString", OnGetAveragePingString);
            Messenger<string>.AddListener(gameObject, "GetAverageFPSString", OnGetAverageFPSString);
            Messenger<string>.AddListener(gameObject, "GetServerIPString", OnGetServerIPString);
            Messenger<ArrayList>.AddListener(gameObject, "GetPlayerList", OnGetPlayerList);
            Messenger<int>.AddListener(gameObject, "GetPlayerCount", OnGetPlayerCount);

            Messenger.AddListener(gameObject, "DoInstantRespawn", OnDoInstantRespawn);

            // Server-only handlers include login completion through
            // DrameLor:LoadUserInfoCompleteForUser, roster delivery, forced disconnects and team
            // bounties.
            if (m_IAmServer)
            {
                Messenger<string, string>.AddListener(gameObject, "GetOptionsWebInfo", OnGetOptionsWebInfo);
                Messenger<BountyOnDeath.BountyParams>.AddListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
                Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.AddListener(gameObject, "RestrictedPlayerList", OnRestrictedPlayerList);
                Messenger<long, NetworkObject.EDisconnectReason>.AddListener(gameObject, "RequestDisconnectPlayer", OnRequestDisconnectPlayer);
                Messenger<long>.AddListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnUserRecordRetrieved);
                Messenger<bool>.AddListener(gameObject, "IsServerStarted", OnIsServerStarted);
                Messenger<float>.AddListener(gameObject, "GetAFKKickTime", OnGetAFKKickTime);
                Messenger<PlayerNode, float>.AddListener(gameObject, "PlayerReplacedWithBot", CalculateRespawnTimeForPlayer);
            }
            else
            {
                Messenger<int, float>.AddListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
                Messenger<bool>.AddListener(gameObject, "GetLastMatchPVP", OnGetLastMatchPVP);
            }
        }
    }

    public virtual void OnDisable()
    {
        // Mirrors OnEnable line for line. A listener left out here would stay registered on the
        // Messenger after this object is disabled.
        if (m_Enabled)
        {
            m_Enabled = false;

            Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<GameObject, bool, int>.RemoveListener(gameObject, "ClientSpawnObject", OnClientSpawnObject);
            Messenger<uLink.NetworkViewID>.RemoveListener(gameObject, "ClientDestroyObject", OnClientDestroyObject);
            Messenger<float, float>.RemoveListener(gameObject, "ScrapDepoted", SendDepositEffect);
            Messenger<uLink.NetworkViewID, GameObject>.RemoveListener(gameObject, "GetSpawnedFromInstance", OnGetSpawnedFromInstance);
            Messenger.RemoveListener(gameObject, "LeaveMatch", OnLeaveMatch);
            Messenger<int>.RemoveListener(gameObject, "GetNoCollisionLayer", OnGetNoCollisionLayer);
            Messenger<int>.RemoveListener(gameObject, "GetNoShipCollisionLayer", OnGetNoShipCollisionLayer);
            Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
            Messenger<int>.RemoveListener(gameObject, "SendLoadoutUpgraded", OnLoadoutUpgraded);
            Messenger.RemoveListener(gameObject, "SendShipUpgraded", OnShipUpgraded);
            Messenger<Vector3, PingDisplay.PingType>.RemoveListener(gameObject, "SendPingToTeam", OnSendPingToTeam);
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, int>.RemoveListener(gameObject, "GetPrefabIndex", OnGetPrefabIndex);
            Messenger<int, GameObject>.RemoveListener(gameObject, "GetPrefabFromIndex", OnGetPrefabFromIndex);

            // Unit Tests
            Messenger<string, string>.RemoveListener(gameObject, "GetServerStatsLogin", OnGetServerStatsLogin);
            Messenger<string>.RemoveListener(gameObject, "GetAveragePingString", OnGetAveragePingString);
            Messenger<string>.RemoveListener(gameObject, "GetAverageFPSString", OnGetAverageFPSString);
            Messenger<string>.RemoveListener(gameObject, "GetServerIPString", OnGetServerIPString);
            Messenger<ArrayList>.RemoveListener(gameObject, "GetPlayerList", OnGetPlayerList);
            Messenger<int>.RemoveListener(gameObject, "GetPlayerCount", OnGetPlayerCount);

            Messenger.RemoveListener(gameObject, "DoInstantRespawn", OnDoInstantRespawn);

            if (m_IAmServer)
            {
                Messenger<string, string>.RemoveListener(gameObject, "GetOptionsWebInfo", OnGetOptionsWebInfo);
                Messenger<BountyOnDeath.BountyParams>.RemoveListener(gameObject, MsgKeys.RewardTeamBounty, OnRewardTeamBounty);
                Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.RemoveListener(gameObject, "RestrictedPlayerList", OnRestrictedPlayerList);
                Messenger<long, NetworkObject.EDisconnectReason>.RemoveListener(gameObject, "RequestDisconnectPlayer", OnRequestDisconnectPlayer);
                Messenger<long>.RemoveListener(gameObject, "DrameLor:LoadUserInfoCompleteForUser", OnUserRecordRetrieved);
                Messenger<bool>.RemoveListener(gameObject, "IsServerStarted", OnIsServerStarted);
                Messenger<float>.RemoveListener(gameObject, "GetAFKKickTime", OnGetAFKKickTime);
                Messenger<PlayerNode, float>.RemoveListener(gameObject, "PlayerReplacedWithBot", CalculateRespawnTimeForPlayer);
            }
            else
            {
                Messenger<int, float>.RemoveListener(gameObject, MsgKeys.SendMatchRewardResponse, OnSendMatchRewardResponse);
                Messenger<bool>.RemoveListener(gameObject, "GetLastMatchPVP", OnGetLastMatchPVP);
            }
        }
    }

    private void Update()
    {
        // Feeds the FPS average every frame. OnGUI, the FPS test hook and SendFPSOverChat read the
        // result.
        UpdateFPS();
    }

    private void OnGUI()
    {
        // Draws the overlay only on a plain uLink server with m_ShowGUI set. Cell servers and
        // clients return here.
        if (!m_ShowGUI || (uLink.Network.peerType != uLink.NetworkPeerType.Server))
            return;

        GUILayout.Label("Server running at FPS" + m_FPS);
        GUILayout.Label("Connections: " + uLink.Network.connections.Length);

        int c = 0;
        foreach (object obj in m_PlayerList)
        {
            GUILayout.Label("Player : "+(obj as PlayerNode).Metrics.Handle + " ping "+uLink.Network.GetAveragePing(uLink.Network.connections[c]));
            ++c;
        }
    }

    private void OnGetPlayerCount(ref int Count)
    {
        // This function is for UNIT TESTS
        Count = m_PlayerList.Count;
    }

    private void OnGetPlayerList(ref ArrayList List)
    {
        // This function is for UNIT TESTS
        List = m_PlayerList;
    }

    // This is for Unit tests only to obtain login info
    private void OnGetServerStatsLogin(ref string User, ref string Password)
    {
        // Hands back the config credentials as they are, and both are empty strings if the config
        // did not set them.
        User = m_ServerStatsUser;
        Password = m_ServerStatsPW;
    }

    private void OnGetAveragePingString( ref string AveragePingStringToFillIn )
    {        
        // This function is for UNIT TESTS
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Leaves the caller's string unchanged when not connected, or when the local ship's
            // view ID matches no node.
            var myPlayerNode = GetPlayerNodeFromID(m_MyViewID);
            if (myPlayerNode != null)
            {
                AveragePingStringToFillIn = "uLink.Network Ping: " +
                    uLink.Network.GetAveragePing(myPlayerNode.m_NetworkPlayer) + " ms";
            }
        }
    }

    private void OnGetAverageFPSString( ref string AverageFPSStringToFillIn )
    {
        // This function is for UNIT TESTS
        AverageFPSStringToFillIn = "FPS: " + m_FPS;
    }

    private void OnGetServerIPString(ref string ServerIPStringToFillIn)
    {
        // This function is for UNIT TESTS
        string ServerIP = "???";
        // Falls back to "???" when there is no NetworkServerIP component on this object.
        NetworkServerIP netIP = GetComponent<NetworkServerIP>();
        if (null != netIP)
        {
            ServerIP = netIP.GetServerIP();
        }
        ServerIPStringToFillIn = "Server: " + ServerIP;
    }

    private void OnPlayerDied(ref GameObject PlayerObj, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // Finds the first node whose current ship is the dying object. Dead nodes and nodes
        // without ships are skipped, and the loop stops after one match.
        foreach (object obj in m_PlayerList)
        {
            PlayerNode playerNode = obj as PlayerNode;
            if ( playerNode != null && playerNode.m_SpawnedObject != null && null != playerNode.m_SpawnedObject.m_ShipInstance
                && playerNode.m_SpawnedObject.m_ShipInstance.gameObject == PlayerObj)
            {
                // Warns the ship's components before anything is torn down.
                PlayerObj.Broadcast( "ImpendingDestroy");
                // Must run before the ship references are cleared, because it reads the ship's
                // position and broadcasts to it. RespawnTime is passed by ref, so the caller also
                // sees the adjusted value.
                CalculateRespawnTimeForPlayer(ref playerNode, ref RespawnTime);

                if (uLink.Network.isServerOrCellServer)
                {
                    uLink.Network.Destroy( playerNode.m_SpawnedObject.m_ShipInstance.gameObject );

                    // SUPER IMPORTANT TO NULL THESE (especially m_NView)
                    // If you don't, and anything catches a "OnDestroy" implicitly, Unity distinctions between null and Destroyed will check that m_NView
                    // is valid - while here it's actually destroyed by ULink as a part of responding to message from Network.Destroy() - but because ULink
                    // doesn't change the actual object until after AddPlayerToServer() is called, any destructors get upset. D'oh!
                    playerNode.m_SpawnedObject.m_NView = null;
                    // Clearing m_SpawnedObject makes IsPlayerAlive false and removes the node from
                    // view ID lookups until it respawns.
                    playerNode.m_SpawnedObject.m_ShipInstance = null;
                    playerNode.m_SpawnedObject = null;

                    // Respawn Timer Restart Hacks
                    playerNode.m_PerkCooldownUpdateOnRespawn = -RespawnTime;
                    // The perk cooldown offset is set to minus the respawn time, so perks catch up
                    // by the time spent dead. The map reveal is switched off for the next life.
                    playerNode.m_RevealMap = false;

                    // Bots and disconnected players have no client to show a timer on.
                    if (playerNode.m_IsBot == false && playerNode.IsDisconnected() == false)
                    {
                        NetworkManager.RPC(networkView, "RPCShowRespawnTimer", playerNode.m_NetworkPlayer, RespawnTime);
                    }
                }
                else if( uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
                {
                    // For the local player: enter dead input and clear the ship view ID so later
                    // lookups do not find the destroyed ship.
                    if (playerNode.m_IsMe)
                    {
                        CreateDeathObject(playerNode);
                        m_MyViewID = uLink.NetworkViewID.unassigned;
                    }

                    playerNode.m_SpawnedObject = null;
                }
                break;
            }
        }
    }

    protected void OnRewardTeamBounty(ref BountyOnDeath.BountyParams p)
    {
        // Unpacks the message struct into the worker's parameters.
        RewardTeamBounty_Actual( p.DestroyedObject, p.BountyAmount, p.BountyRadius, p.ReceivingTeam, p.DestroyingPlayer, p.DestroyingPlayerNode, p.DestroyingAssists );
    }

    private void RewardTeamBounty_Actual(GameObject DestroyedObject, int BountyAmount, float BountyRadius, int ReceivingTeam, GameObject DestroyingPlayer, PlayerNode DestroyingPlayerNode, List<AggroList.DamagerInfo> DestroyingAssists)
    {
        // A destroyed object that is null gives no position for the radius check, so nothing is
        // paid.
        if (null == DestroyedObject)
        {
            Debug.LogError("Had Invalid (null) Object In OnRewardTeamBounty");
            return;
        }

        // Credits a player only when the assists include one. An assist list whose damagers are
        // all non-player leaves the destroyer null.
        if (DestroyingPlayerNode == null && DestroyingAssists != null)
        {
            // If there's no directly-credited destroying player node, but there are assists, credit the person that did the most damage most recently
            // This is mainly for the case of torpedoes
            AggroList.DamagerInfo maxInfo = null;
            // Picks the player assist with the latest LastHitTime. An equal later time does not
            // replace the earlier pick.
            foreach( var assistInfo in DestroyingAssists )
            {
                if(assistInfo.DamagerPlayer != null && ( maxInfo == null || assistInfo.LastHitTime > maxInfo.LastHitTime ) )
                {
                    maxInfo = assistInfo;
                }
            }
            if (maxInfo != null)
            {
                DestroyingPlayer = maxInfo.Damager;
                DestroyingPlayerNode = maxInfo.DamagerPlayer;
            }
        }

        // build the list of player nodes that did assists - we'll need that a few times
        HashSet<PlayerNode> playerNodesThatDidAssist = new HashSet<PlayerNode>();
        if (DestroyingAssists != null)
        {
            // The credited destroyer is left out of the assist set, so it is never counted twice.
            foreach( var assistInfo in DestroyingAssists )
            {
                if( assistInfo.DamagerPlayer != null && DestroyingPlayerNode != assistInfo.DamagerPlayer )
                {
                    playerNodesThatDidAssist.Add(assistInfo.DamagerPlayer);
                }
            }
        }

        List<PlayerNode> receivingPlayers = new List<PlayerNode>();
        List<PlayerNode> extraCredictPlayers = new List<PlayerNode>();
        // Only members of ReceivingTeam can earn anything, and a destroyer on another team gets
        // nothing.
        foreach(object obj in m_PlayerList)
        {
            PlayerNode playerNode = obj as PlayerNode;
            if(playerNode.Metrics.Team != ReceivingTeam)
            {
                continue;
            }

            // The destroyer on the receiving team takes the full amount and skips the bonus
            // checks.
            if(DestroyingPlayerNode == playerNode)
            {
                receivingPlayers.Add(playerNode);
                continue;
            }

            // A negative radius pays the full amount to every member of the team.
            if (BountyRadius < 0)
            {
                receivingPlayers.Add(playerNode);
                continue;
            }

            bool giveBonusCredit = true;
            // Dead teammates get no bonus, even if they assisted. Living ones qualify if they are
            // within BountyRadius of the wreck or are in the assist set.
            if (!IsPlayerAlive(playerNode))
            {
                giveBonusCredit = false;
            }
            else
            {
                float distance = Vector3.Distance(DestroyedObject.transform.position, playerNode.m_SpawnedObject.m_ShipInstance.transform.position);
                if (distance > BountyRadius && !playerNodesThatDidAssist.Contains(playerNode))
                {
                    giveBonusCredit = false;
                }
            }

            if (giveBonusCredit)
            {
                extraCredictPlayers.Add(playerNode);
            }
        }

        foreach(PlayerNode playerNode in receivingPlayers)
        {
            AwardPlayerBounty( playerNode, BountyAmount );
        }
        // Bonus players split half the bounty in integer division. For example, 100 with 3 bonus
        // players pays 100 / 6 = 16 each, and 16 * 3 = 48 in total.
        foreach(PlayerNode playerNode in extraCredictPlayers)
        {
            AwardPlayerBounty( playerNode, BountyAmount / (extraCredictPlayers.Count * 2) );
        }
    }

    private bool IsPlayerAlive(PlayerNode player)
    {
        // Alive means the node has a spawner entry and that entry still holds a ship instance.
        return (player.m_SpawnedObject != null) && (null != player.m_SpawnedObject.m_ShipInstance);
    }

    private void AwardPlayerBounty( PlayerNode player, int amount )
    {
        // A living ship gets the scrap through its own components. Otherwise the node's metrics
        // are updated directly as experience.
        if (IsPlayerAlive(player))
        {
            player.m_SpawnedObject.m_ShipInstance.Broadcast(MsgKeys.AlterDepositedScrap, amount);
        }
        else
        {
            GiveXpToInactivePlayer(player, amount);
        }
    }

    public static void GainLevelForInactivePlayer( PlayerNode player )
    {
        // Looks up the ship prefab for the node's ShipType by message, because the player may have
        // no live ship to read ScrapPool and Stats from.
        Ship tempShip = null;
        Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref player.Metrics.ShipType, ref tempShip);
        if (null != tempShip)
        {
            ScrapPool scrapPool = tempShip.GetComponent<ScrapPool>();
            Stats playerStats = tempShip.GetComponent<Stats>();
            if ( (null != scrapPool) &&
                 (null != playerStats) &&
                 (player.Metrics.Level < playerStats.m_MaxLevel) )
            {
                // Tops the player up exactly to the next level. For example, a capacity of 500 and
                // 320 already deposited gives 180, which GiveXpToInactivePlayer turns into exactly
                // one level.
                int nextXPLevelAmount = scrapPool.CalculateDepotCapacity(player.Metrics.Level);
                int xpNeeded = nextXPLevelAmount - player.Metrics.Totals.AtomAtDepot;

                GiveXpToInactivePlayer( player, xpNeeded );
            }
        }
    }

    public static void GiveXpToInactivePlayer( PlayerNode player, int amount )
    {
        Ship TempShip = null;
        // Reads the level curve from the ship prefab through the same GetShipFromIndex message. A
        // missing prefab, ScrapPool or Stats, or a player already at max level, makes this a
        // no-op.
        Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref player.Metrics.ShipType, ref TempShip);
        if(null == TempShip)
        {
            return;
        }
        ScrapPool ScrapPool = TempShip.GetComponent<ScrapPool>();
        Stats PlayerStats = TempShip.GetComponent<Stats>();
        if (!(null != ScrapPool && null != PlayerStats) || player.Metrics.Level >= PlayerStats.m_MaxLevel)
            return;

        bool LeveledUp = false;
        player.Metrics.Totals.AtomAtDepot += amount;
        // Counts the amount as collected too only when gold is collected on any deposit.
        if( Stats.sm_GoldCollectType == Stats.GoldCollectType.OnDepositAny )
        {
            player.Metrics.Totals.AtomCollected += amount;
        }

        int nextXPLevelAmount = ScrapPool.CalculateDepotCapacity(player.Metrics.Level);
        // Can level several times in one call. For example, with capacities of 100 at level 3 and
        // 150 at level 4, a total of 290 becomes level 4 with 190 left, then level 5 with 40 left.
        while (player.Metrics.Totals.AtomAtDepot >= nextXPLevelAmount)
        {
            // Under the tutorial cap, the deposit is held one short of the threshold so the player
            // cannot level further.
            if (TutorialPopup.sm_PlayerMaxLevel > 0 && player.Metrics.Level >= TutorialPopup.sm_PlayerMaxLevel)
            {
                player.Metrics.Totals.AtomAtDepot = nextXPLevelAmount - 1;
                break;
            }

            LeveledUp = true;
            player.Metrics.Totals.AtomAtDepot -= nextXPLevelAmount;
            player.Metrics.LevelUp(PlayerStats.m_UpgradePointsPerLevel, Vector3.zero);
            player.ApplyTechForLevelUp();

            // Reaching max level discards any leftover deposit.
            if (player.Metrics.Level >= PlayerStats.m_MaxLevel)
            {
                player.Metrics.Totals.AtomAtDepot = 0;
            }

            nextXPLevelAmount = ScrapPool.CalculateDepotCapacity(player.Metrics.Level);
        }

        // The server tells every client the new numbers. Bots, disconnected players and a missing
        // sm_Self are skipped. Clients only update their local UI.
        if (uLink.Network.isServerOrCellServer)
        {
            if (player.IsDisconnected() == false && player.m_IsBot == false && null != NetworkObject.sm_Self)
            {
                NetworkManager.RPC(NetworkObject.sm_Self.networkView, "RPCUpdateXp", RPCMode.Others,
                    player.Metrics.EndAccountID, 
                    player.Metrics.Totals.AtomAtDepot, 
                    player.Metrics.Level,
                    player.Metrics.UpgradePoints
                    );
            }
        }
        else
        {
            // Only the local player's HUD hears about deposit, level and point changes.
            if( player.m_IsMe )
            {
                Messenger<int, int>.BroadcastToAllListeners("LocalPlayerDepositedScrapAltered",
                    ref player.Metrics.Totals.AtomAtDepot,
                    ref nextXPLevelAmount);

                if (LeveledUp)
                {
                    Messenger<int>.BroadcastToAllListeners("LocalPlayerLevelAltered", ref player.Metrics.Level);
                }
                Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered",ref player.Metrics.UpgradePoints);
            }
            
            if( LeveledUp )
            {
                // This isn't in the above block as it might be important for bots.
                Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref player);
            }
        }
    }

    [UnityEngine.RPC]
    private void RPCUpdateXp(long uid, int AtomAtDepot, int Level, int RemainingUpgradePoints)
    {
        // Clients take the server's numbers as authoritative. Each field below only changes, and
        // only fires its messages, when it differs from the local value.
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }
        
        PlayerNode playerNode = GetPlayerNodeFromUserID(uid);
        if (null == playerNode)
            return;
        
        if (playerNode.Metrics.Totals.AtomAtDepot != AtomAtDepot)
        {
            playerNode.Metrics.Totals.AtomAtDepot = AtomAtDepot;
            if( playerNode.m_IsMe )
            {
                // -1 is passed as the capacity because the client does not compute the next-level
                // threshold here.
                int nextXPLevelAmount = -1;
                
                Messenger<int, int>.BroadcastToAllListeners("LocalPlayerDepositedScrapAltered", 
                    ref playerNode.Metrics.Totals.AtomAtDepot,
                    ref nextXPLevelAmount);
            }
        }

        if (playerNode.Metrics.Level != Level)
        {
            playerNode.Metrics.Level = Level;

            if ( playerNode.m_IsMe )
            {
                Messenger<int>.BroadcastToAllListeners("LocalPlayerLevelAltered", ref Level);
            }

            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerLevelAltered", ref playerNode);
            // A level change reapplies tech, since tech unlocks depend on level.
            playerNode.ApplyTechForLevelUp();
        }

        if (RemainingUpgradePoints != playerNode.Metrics.UpgradePoints)
        {
            playerNode.Metrics.UpgradePoints = RemainingUpgradePoints;
            if ( playerNode.m_IsMe )
            {
                Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered", ref RemainingUpgradePoints);
            }
        }
    }

    private void OnRestrictedPlayerList(ref NetworkLobbyBase.ServerPlayerInfo[] playerList)
    {
        // Store the player list sent from the UserLobbyManager
        m_RestrictedPlayerList = playerList;

        // Creates placeholder nodes for roster uids that have none yet. Nodes that already exist
        // keep their current data.
        for( int i = 0; i < playerList.Length; ++i )
        {
            NetworkLobbyBase.ServerPlayerInfo p = playerList[i];
            PlayerNode playerNode = GetPlayerNodeFromUserID( p.Uid );
            if( playerNode == null )
            {
                playerNode = new PlayerNode();
                playerNode.SetDisconnected( !p.IsBot ); // prevent the normal logic from using this as a point that rewards should be denied, as it gets cleared on login
                playerNode.m_SpawnedObject = null;
                playerNode.Metrics.EndAccountID = p.Uid;
                playerNode.Metrics.Handle = p.Username;
                playerNode.Metrics.SessionID = p.SessionID;
                Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref p.SelectedShip, ref playerNode.Metrics.ShipOptionID );
                playerNode.Metrics.ShipType = p.SelectedShip;
                playerNode.Metrics.SkinType = p.SelectedShipSkin;
                Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref p.SelectedWeapon, ref playerNode.Metrics.WeaponOptionID );
                playerNode.Metrics.WeaponType = p.SelectedWeapon;
                playerNode.Metrics.WeaponSkinType = p.SelectedWeaponSkin;
                playerNode.Metrics.AvatarType = p.SelectedAvatar;
                playerNode.Metrics.AvatarSkinType = p.SelectedAvatarSkin;
                // Perk and boost slots fall back to -1 when the selection arrays are null or too
                // short.
                playerNode.m_Perks[0].Index = ((null != p.SelectedOps) && (p.SelectedOps.Length > 0)) ? p.SelectedOps[0] : -1;
                playerNode.m_Perks[1].Index = ((null != p.SelectedOps) && (p.SelectedOps.Length > 1)) ? p.SelectedOps[1] : -1;
                playerNode.m_Boosts[0].Index = ((null != p.SelectedBoosts) && (p.SelectedBoosts.Length > 0)) ? p.SelectedBoosts[0] : -1;
                playerNode.m_Boosts[1].Index = ((null != p.SelectedBoosts) && (p.SelectedBoosts.Length > 1)) ? p.SelectedBoosts[1] : -1;
                playerNode.UpdateTechLoadout(p.SelectedTech);
                playerNode.UpdateForgeLoadout(p.ForgeLoadout);
                playerNode.Metrics.Team = p.Team;
                playerNode.Metrics.ShipMasteryLevel = p.ShipMasteryLevel;
                playerNode.Metrics.WeaponMasteryLevel = p.WeaponMasteryLevel;
                playerNode.Metrics.ShipTier = p.ShipTier;
                // Placeholders start with no view, no connection and no respawn timer.
                // CheckPlayers spawns a ship once a positive ready time is set, which
                // UnpauseServer does for bots and still-disconnected humans.
                playerNode.m_PlayerViewID = uLink.NetworkViewID.unassigned;
                playerNode.m_NetworkPlayer = uLink.NetworkPlayer.unassigned;
                playerNode.m_ReadyForRespawnTime = 0.0f;
                playerNode.m_IsBot = p.IsBot;
                m_PlayerList.Add(playerNode);
            }
        }
    }

    public static void SetServerIPandPort( string IP, int Port )
    {
        // Both values are read only when Connect runs, so set them before the client connects.
        sm_ServerIPOverride = IP;
        sm_ServerPortOverride = Port;
    }

    public static void SetClientStartZone( string ZoneName )
    {
        sm_ClientStartZone = ZoneName;
    }

    public static string GetClientStartZone()
    {
        return sm_ClientStartZone;
    }

    public static void SetMatchType( NetworkLobbyBase.MatchTypes matchTypeStarted )
    {
        // Stores the type, then lets listeners react, passing the static by ref.
        sm_MatchTypeStarted = matchTypeStarted;
        Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("SetMatchType", ref sm_MatchTypeStarted);
    }

    public static NetworkLobbyBase.MatchTypes GetMatchType()
    {
        return sm_MatchTypeStarted;
    }

    /// <summary>
    /// uLink callback after the server starts listening. It sets the flag that IsServerStarted
    /// reports, then announces ServerStarted.
    /// </summary>
    private void uLink_OnServerInitialized()
    {
        Debug.Log("Server initialized and ready on port " + uLink.Network.listenPort + ", Network Version " + m_NetworkCheckVersion);
        m_ServerStarted = true;
        Messenger.BroadcastToAllListeners( "ServerStarted" );
    }

    private void OnIsServerStarted( ref bool started)
    {
        started = m_ServerStarted;
    }

    private void OnGetAFKKickTime(ref float time) { time = m_AFKKickTime; }

    /// <summary>
    /// uLink callback for cell-server mode. It announces ServerStarted but does not set
    /// m_ServerStarted.
    /// </summary>
    private void uLink_OnConnectedToPikkoServer(System.Net.IPEndPoint server)
    {
        Debug.Log("Connected to Pikko (uStream) Server");

        // Run through all the network views and notify the server of the view ids.
        Debug.Log("Number of manual nv = " + uLink.Network.networkViews.Length);
        // The array length equals the number of views, so every slot is filled in order.
        uLink.NetworkViewID[] manual_nvs = new uLink.NetworkViewID[uLink.Network.networkViews.Length];
        int i = 0;
        foreach (uLink.NetworkView nv in uLink.Network.networkViews)
        {
            manual_nvs[i++] = nv.viewID;
        }
        if (manual_nvs.Length > 0)
        {
            uLink.Network.networkViews[0].RPC<uLink.NetworkViewID[]>("+Create", RPCMode.Server, manual_nvs); // Hack: We reference an existing view here to make the RPC asynch work
        }
        Messenger.BroadcastToAllListeners("ServerStarted");
    }

    private void uLink_OnPlayerConnected( uLink.NetworkPlayer Player )
    {
        // Clients ignore this callback.
        if (!uLink.Network.isServerOrCellServer)
            return;

        Debug.Log("Player connected from " + Player.ipAddress + ":" + Player.port + " GUID:" + Player.ToString());
        bool autoConnectAll = false;
        uLink.NetworkPlayerWrapper param = new uLink.NetworkPlayerWrapper(ref Player);

        // Offers the new connection to ListenForPlayer listeners with autoConnectAll set to false.
        Messenger<uLink.NetworkPlayerWrapper, bool>.BroadcastToAllListeners("ListenForPlayer", ref param, ref autoConnectAll);
        // Starts the login handshake. The client checks the version and answers with
        // RPCClientLogin.
        CheckClientVersionNumber(ref Player);
    }

    private void uLink_OnPlayerDisconnected( uLink.NetworkPlayer player )
    {
        // Looked up before cleanup, because DisconnectPlayer may remove the node from the list.
        PlayerNode playerNode = GetPlayerNode(player);
        Debug.Log("Clean up after player " + player + ", node:" + playerNode);

        // Clean up any pending logins
        foreach( KeyValuePair<long, LoginParameters> pair in m_PendingLogins )
        {
            // Removes at most one pending login for this connection. The break stops enumeration
            // right after the dictionary is changed.
            if( pair.Value.player.Equals( player ) )
            {
                m_PendingLogins.Remove( pair.Key );
                break;
            }
        }

        // Refreshes the loading screens, because a queued player's status may now be CONNECTING.
        if (m_PendingPlayers.Count > 0)
        {
            UpdateLoadingPlayers();
        }

        if( playerNode != null )
        {
            // forceRemove false keeps account nodes, which have a uid above 0, as disconnected
            // entries, so the same account can reclaim them.
            DisconnectPlayer( playerNode, false );

            BroadcastPlayerCount();
        }
        // Runs even when no node was found, so objects and buffered RPCs owned by this connection
        // are cleared.
        uLink.Network.DestroyPlayerObjects(player);
        uLink.Network.RemoveRPCs(player);
    }

    private void CalculateRespawnTimeForPlayer(ref PlayerNode playerNode, ref float RespawnTime)
    {
        // Death time and position are recorded on the node. The ship instance has to exist,
        // because its transform is read here.
        playerNode.m_LastDiedTime = Time.time;
        playerNode.m_LastDiedPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

        // Check if they have extra time reduction for destroying a base
        float extraRespawnTimeReduction = 0;
        // The ship reports a reduction as a fraction of the total time, defaulting to 0.
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("GetRespawnTimeReduction", ref extraRespawnTimeReduction);

        // Check if they get extra respawn time at higher levels
        float extraLevelRespawnTime = 0;
        Messenger<float, int>.BroadcastToAllListeners("GetExtraRespawnTime", ref extraLevelRespawnTime, ref playerNode.Metrics.Level);
        // Listeners may add time based on the player's level before the reduction is applied.
        RespawnTime += extraLevelRespawnTime;

        // For example, a base of 10 plus 5 from level gives 15, and a reduction of 0.2 gives 15 -
        // 3 = 12 seconds.
        RespawnTime = RespawnTime - (RespawnTime * extraRespawnTimeReduction);

        // A reduction above 1 would go negative, so the time is clamped to 0.
        RespawnTime = Mathf.Max(RespawnTime, 0f);

        // CheckPlayers respawns the node once Time.time reaches this value.
        playerNode.m_ReadyForRespawnTime = Time.time + RespawnTime;
    }

    private void DisconnectPlayer( PlayerNode playerNode, bool forceRemove )
    {
        // Captured before anything changes, so the match-leave report and the announcement below
        // happen only on the first disconnect.
        bool playerAlreadyDisconnected = playerNode.IsDisconnected();

        // Notify all clients to cleanup anything (messy) for this player
        NetworkManager.RPC(networkView, "RPCPlayerDisconnect", RPCMode.Others, playerNode.Metrics.EndAccountID);
        // Stays 0 when there is no live ship, so the perk offset below is only set in the branch
        // that computes a real time.
        float RespawnTime = 0f;

        if( playerNode.m_SpawnedObject != null )
        {
            if ( null != playerNode.m_SpawnedObject.m_ShipInstance )
            {
                playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast( "ImpendingDestroy" );
                CalculateRespawnTimeForPlayer(ref playerNode, ref RespawnTime);

                if (uLink.Network.isServerOrCellServer)
                {
                    uLink.Network.Destroy( playerNode.m_SpawnedObject.m_ShipInstance.gameObject );

                    // SUPER IMPORTANT TO NULL THESE (especially m_NView)
                    // If you don't, and anything catches a "OnDestroy" implicitly, Unity distinctions between null and Destroyed will check that m_NView
                    // is valid - while here it's actually destroyed by ULink as a part of responding to message from Network.Destroy() - but because ULink
                    // doesn't change the actual object until after AddPlayerToServer() is called, any destructors get upset. D'oh!
                    playerNode.m_SpawnedObject.m_NView = null;
                    playerNode.m_SpawnedObject.m_ShipInstance = null;
                    playerNode.m_SpawnedObject = null;

                    // Respawn Timer Restart Hacks
                    playerNode.m_PerkCooldownUpdateOnRespawn = -RespawnTime;
                    playerNode.m_RevealMap = false;

                    if (m_GameMode.m_GameOver == false)
                    {
                        // While the match is still running, the node is marked as under bot
                        // control so the bot replacement path can pick it up.
                        playerNode.m_IsPlayerUnderBotControl = true; // We need to do this before we do CreateBotToPlayTempForPlayer which expects this to be
                    }
                }
            }

            // Only nodes that had a spawner entry have their player view destroyed here.
            uLink.Network.Destroy( playerNode.m_PlayerViewID );
            playerNode.m_PlayerViewID = uLink.NetworkViewID.unassigned;
        }

        // Account nodes remain as disconnected entries, so stats, rewards and reconnects can still
        // find them. Nodes without a uid, or with forceRemove set, are cleaned up and dropped.
        if (playerNode.Metrics.EndAccountID > 0 && forceRemove == false)
        {
            playerNode.SetDisconnected(true);
        }
        else
        {
            playerNode.Cleanup();
            m_PlayerList.Remove( playerNode );
        }

        if (uLink.Network.isServerOrCellServer)
        {
            if (playerAlreadyDisconnected == false) // Don't send up another server port code (they already did when they were first marked as disconnected)
            {
                if (m_GameMode.m_GameOver == false)
                {
                    // Send EndGames a Start/End server port code (Only one connect and disconnect packet for each user per match) - if we're currently replacing him with a bot -send it all at once
                    GameMode.GameModeEnum GameSize = GameMode.GameModeEnum.All;
                    // Records the match-leave event with the game mode size, but only while the
                    // match is not over.
                    m_GameMode.OnGetGameModeType(ref GameSize);
                    playerNode.Metrics.LeftMatch(GameSize);
                }

                // false tells PlayerConnectionAnnounce listeners that this is a disconnection.
                // AddPlayer sends true for a connection.
                bool alreadyConnected = false;

                Messenger<string, long, bool>.BroadcastToAllListeners("PlayerConnectionAnnounce", ref playerNode.Metrics.Handle, ref playerNode.Metrics.EndAccountID, ref alreadyConnected );
            }
        }
    }

    private void OnRequestDisconnectPlayer(ref long UserID, ref EDisconnectReason reason)
    {
        // Requests are dropped once the match is over.
        if (m_GameMode.m_GameOver)
        {
            Debug.LogWarning("Ignoring Disconnect Request (user: " + UserID + ", reason: " + reason + ") Because Game Over");
            return;
        }

        PlayerNode pNode = GetPlayerNodeFromUserID(UserID);

        // Unknown or already disconnected players are ignored, so repeated requests do nothing.
        if ((null != pNode) && (false == pNode.IsDisconnected()))
        {
            // if this can't be disconnected immediately, then wait for the EndGames API to disconnect us

            bool immediately = EDisconnectReason.SILENT != reason;
            Debug.Log("Forcibly Disconnecting Player (" + UserID + ") because: " + reason);
            uLink.Network.CloseConnection(pNode.m_NetworkPlayer, immediately);
        }
    }

    private void uLink_OnDisconnectedFromServer(uLink.NetworkDisconnection info)
    {
        // A client resets its port so the next Connect starts from the configured one.
        m_ConnectPort = m_InitialPort;
        Debug.Log("Lost connection to the server");

        // A connection lost mid-match takes the client back to the start scene. After game over,
        // RPCSafeToSave leads to OnLeaveMatch instead.
        if (false == m_GameMode.m_GameOver)
        {
            OnLeaveMatch();
        }
    }

    private void uLink_OnConnectedToServer()
    {
        string message = "Logging in to Server";
        Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref message);

        // Pings the server every 10 seconds, starting 10 seconds from now. KeepAlive cancels
        // itself after game over or disconnection.
        InvokeRepeating("KeepAlive", 10.0f, 10.0f);
    }

    private void uLink_OnFailedToConnect(uLink.NetworkConnectionError error)
    {
        Debug.LogWarning("Failed to connect to server: " + error);

        // If the port differs from the one recorded at startup, the message says the servers are
        // full. Otherwise it says they are unavailable and appends the error.
        if (m_ConnectPort != m_InitialPort)
        {
            // if we were trying the "spillover" port, then most likely all ports are busy
            string errorMsg = "Servers Full\nPlease wait and try again!";
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref errorMsg);
        }
        else
        {
            // else if the original port failed, then the server could be down or something completely failed
            string errorMsg = "Servers Unavailable\n" + error.ToString();
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref errorMsg);
        }

        // Gives up 2 seconds later, and the banner stays on screen meanwhile.
        Invoke("MatchConnectFailed", 2.0f);
    }

    private void OnLoadoutUpgraded(ref int Loadout)
    {
        // Only a connected client forwards the upgrade request. The server validates it in
        // RPCLoadoutUpgraded.
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            NetworkManager.RPC(networkView, "RPCLoadoutUpgraded", RPCMode.Server, Loadout);
        }
    }

    private void OnShipUpgraded()
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // The server checks points and applies the upgrade in RPCShipUpgraded.
            NetworkManager.RPC(networkView, "RPCShipUpgraded", RPCMode.Server);
        }
    }

    private void OnSendPingToTeam(ref Vector3 pingLoc, ref PingDisplay.PingType pingType)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Only x and y travel. RPCClientPing rebuilds the position with z = 0, and the ping
            // type is sent as a byte.
            Vector2 loc = new Vector2(pingLoc.x, pingLoc.y);
            NetworkManager.RPC(networkView, "RPCTeamPing", RPCMode.Server, loc, (byte)pingType);
        }
    }

    private void OnMatchOver()
    {
        Debug.Log("Received OnMatchOver Message");
        // Only the server stores stats. Clients learn of the match end through RPCMatchOver.
        if (uLink.Network.isServerOrCellServer)
        {
            StartCoroutine( StoreStats() );
        }
    }

    private void OnGetPrefabIndex(ref GameObject ServerObject, ref int ObjectIndex)
    {
        // The starting value only matters if no branch below assigns the index.
        ObjectIndex = -1;

        string ServerObjectName = ServerObject.name;
        
        // Instance names lose "(Clone)", so "Torpedo(Clone)" looks up "Torpedo". Objects whose
        // names do not contain "Clone" can name their prefab through a PrefabPointer instead.
        if (ServerObjectName.Contains("Clone"))
        {
            // Strip the Clone if it ends with one
            ServerObjectName = ServerObjectName.Replace("(Clone)", string.Empty);
        }
        else
        {
            PrefabPointer pp = ServerObject.GetComponent<PrefabPointer>();
            if (null != pp)
            {
                ServerObjectName = pp.GetPrefabName();
            }
        }

        // A name missing from the table is logged as an error with the object.
        if (false == m_PrefabHash.TryGetValue(ServerObjectName, out ObjectIndex) || ObjectIndex == -1)
        {
            Debug.LogError("Unable to find object in Prefab List (" + ServerObjectName + ") : " + ServerObject);
        }
    }

    public void OnGetPrefabFromIndex(ref int PrefabIndex, ref GameObject Prefab)
    {
        // PrefabIndex must be within m_PrefabList. No check is made here.
        Prefab = m_PrefabList[PrefabIndex];
    }

    public void OnClientSpawnObject(ref GameObject ServerObject, ref bool PersistToNewClients, ref int ObjectIndex)
    {
        // Add this to our list of networked objects that we're managing (for cleanup)
        if (ServerObject.GetComponent<uLink.NetworkView>() == null || ObjectIndex < 0)
            return;

        uLink.NetworkView nView = ServerObject.GetComponent<uLink.NetworkView>();
        uLink.NetworkViewID ViewID = nView.viewID;

        try
        {
            // Hashtable.Add throws on a repeated view ID. The catch logs both objects and keeps
            // the one that was there first.
            m_SpawnedObjects.Add(ViewID, ServerObject);
        }
        catch
        {
            GameObject existingObject = m_SpawnedObjects[ViewID] as GameObject;
            Debug.LogError("Error Adding Spawned Object: " + ServerObject.name +
                " (viewID " + ViewID + ") - existing obj: " + ((null != existingObject) ? existingObject.name : "null"));
        }
    }

    public void OnGetSpawnedFromInstance( ref uLink.NetworkViewID NViewID, ref GameObject SpawnedObject )
    {
        // Leaves SpawnedObject as the caller set it when the view ID is unknown.
        if(m_SpawnedObjects.ContainsKey(NViewID))
        {
            SpawnedObject = m_SpawnedObjects[NViewID] as GameObject;
        }
    }

    public void ClientSpawnOneOff(GameObject ServerObject, int UniqueID, int Team, byte[] data, uLink.NetworkPlayer Player)
    {
        // Server only. It converts the object to a prefab index and sends that index with the
        // caller's serialized data.
        if (!uLink.Network.isServerOrCellServer) return;

        int ObjectIndex = -1;
        OnGetPrefabIndex(ref ServerObject, ref ObjectIndex);

        if (ObjectIndex >= 0)
        {
            // Send to ALL clients if Player is unassigned, otherwise, send to just a single player
            if (Player == uLink.NetworkPlayer.unassigned)
                NetworkManager.RPC(networkView, "CSO", RPCMode.Others, ObjectIndex, UniqueID, Team, data);
            else
                NetworkManager.RPC(networkView, "CSO", Player, ObjectIndex, UniqueID, Team, data);
        }
    }

    [UnityEngine.RPC]
    protected void CSO(int ObjectIndex, int UniqueID, int Team, byte[] data)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))
            return;

        // Rejects indices outside the client's prefab list and empty slots, so a list order that
        // differs between peers fails here instead of spawning the wrong prefab.
        if (ObjectIndex < 0 || ObjectIndex >= m_PrefabList.Length || (m_PrefabList[ObjectIndex] == null))
        {
            Debug.Log("Invalid object index in RPCClientSpawnOneOff:" + ObjectIndex + " out of " + m_PrefabList.Length);
            return;
        }

        Vector3 position;
        Quaternion rotation;
        Vector3 vel;
        // The prefab's own NetworkOneOff decodes the position, rotation and velocity, so the data
        // format is owned by that component.
        m_PrefabList[ObjectIndex].GetComponent<NetworkOneOff>().DeserializeOneOff(data, out position, out rotation, out vel);

        // Spawns from the object pool. A null result ends the RPC quietly.
        GameObject newObj = GameObjectPoolManager.Instantiate(m_PrefabList[ObjectIndex], position, rotation);
        if (null == newObj)
            return;

        NetworkOneOff netOneOff = newObj.GetComponent<NetworkOneOff>();
        if (null != netOneOff)
        {
            netOneOff.SetUniqueID(UniqueID);
            try
            {
                // Registration by UniqueID is what lets CUO, CDO and COC find this object later. A
                // repeated id throws, and the catch logs both names.
                NetworkOneOffManager.GetSingleton().RegisterObject(UniqueID, newObj);
            }
            catch
            {
                GameObject registeredObject = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
                Debug.LogError("CSO Exception: " + newObj.name + " vs " + registeredObject.name);
            }
        }

        // Velocity is only applied to non-kinematic bodies.
        if (null != newObj.GetComponent<Rigidbody>() && !newObj.GetComponent<Rigidbody>().isKinematic) {
            newObj.GetComponent<Rigidbody>().velocity = vel;
        }
        newObj.Broadcast( "SetTeam", Team );
    }

    public void ClientUpdateOneOff(int UniqueID, byte[] data, uLink.NetworkPlayer Player)
    {
        // Server only. An unassigned Player sends the update to all clients.
        if (!uLink.Network.isServerOrCellServer) return;

        // Send to ALL clients if Player is unassigned, otherwise, send to just a single player
        if (Player == uLink.NetworkPlayer.unassigned)
            NetworkManager.RPC(networkView, "CUO", RPCMode.Others, UniqueID, data);
        else
            NetworkManager.RPC(networkView, "CUO", Player, UniqueID, data);
    }

    [UnityEngine.RPC]
    protected void CUO(int UniqueID, byte[] data)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))
            return;
        
        // Updates for ids that were never registered, or have already been removed, are dropped.
        GameObject obj = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
        if (null == obj)
            return;

        obj.GetComponent<NetworkOneOff>().UpdateFromOneOffData(data);
    }

    public void ClientDestroyOneOff(int UniqueID)
    {
        if (!uLink.Network.isServerOrCellServer) return;

        // Destruction always goes to every client.
        NetworkManager.RPC(networkView, "CDO", RPCMode.Others, UniqueID);
    }

    [UnityEngine.RPC]
    protected void CDO(int UniqueID)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))
            return;

        GameObject obj = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
        if (null != obj)
        {
            // The destroy flag is raised before the object goes back to the pool, then the id is
            // unregistered so later messages for it are ignored.
            bool flag = true;
            obj.Broadcast("SetDestroyFlag", ref flag);
            GameObjectPoolManager.Destroy(obj, true);
            NetworkOneOffManager.GetSingleton().UnregisterObject(UniqueID);
        }
    }

    public void ClientOneOffCollected(int UniqueID, uLink.NetworkViewID viewIDCollector)
    {
        if (!uLink.Network.isServerOrCellServer) return;

        // Tells every client which view collected the one-off.
        NetworkManager.RPC(networkView, "COC", RPCMode.Others, UniqueID, viewIDCollector);
    }

    [UnityEngine.RPC]
    protected void COC(int UniqueID, uLink.NetworkViewID viewIDCollector)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected))
        {
            return;
        }

        // The collection is applied only if the client still has the object registered.
        GameObject obj = NetworkOneOffManager.GetSingleton().GetRegisteredObject(UniqueID);
        if (null != obj)
        {
            obj.GetComponent<Collectable>().RPCCollected(viewIDCollector);
        }
    }

    public void OnClientDestroyObject(ref uLink.NetworkViewID viewID)
    {
        // Called when a networked object goes away, so GetSpawnedFromInstance stops returning it.
        m_SpawnedObjects.Remove(viewID);
    }

    // NOTE - DamageDisplay is the THING that KILLED the Destroyed Object (so it's a bit confusing)
    private void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
    {
        // Forwards to the static builder so code without an instance can produce the same
        // kill-feed line.
        HandlePlayerDestroyedEvent( Instigator, InstigatorPlayerNode, Destroyed, DestroyedPlayerNode, DamageDisplay, assists );
    }

    public static void HandlePlayerDestroyedEvent(GameObject Instigator, PlayerNode InstigatorPlayerNode, GameObject Destroyed, PlayerNode DestroyedPlayerNode, string DamageDisplay, List<AggroList.DamagerInfo> assists)
    {
        // Takes the instigator's current ship if it has a node, and otherwise its Spawnable
        // component.
        Spawnable sPlayer = null;
        if (InstigatorPlayerNode != null && InstigatorPlayerNode.m_SpawnedObject != null)
        {
            sPlayer = InstigatorPlayerNode.m_SpawnedObject.m_ShipInstance;
        }
        else if (null != Instigator)
        {
            sPlayer = Instigator.GetComponent<Spawnable>();
        }

        // Returns if neither a Spawnable nor a node identifies the killer. A null destroyed node
        // also ends it, because the line needs the victim's handle.
        if (null == sPlayer && InstigatorPlayerNode == null)
            return;

        // Sanity Check
        if (DestroyedPlayerNode == null)
        {
            return;
        }

        List<KillerNameInfo> DestroyingNames = new List<KillerNameInfo>();
        string DestroyingNamesString = string.Empty;

        // destroyer
        if (InstigatorPlayerNode != null)
        {
            // The killer always comes first: the player handle if there is a node, otherwise the
            // Spawnable descriptor text.
            DestroyingNames.Add(new KillerNameInfo(InstigatorPlayerNode.Metrics.Handle, true));
        
        }
        else
        {
            DestroyingNames.Add(new KillerNameInfo(sPlayer.m_DiscriptorText, false));
        }

        // assists
        if ((null != assists) && assists.Count > 0)
        {
            // Player assists are added one entry each, and a player can appear more than once.
            // Non-player damagers with the same descriptor text are merged into one counted entry,
            // which can include a non-player killer entry.
            foreach (var assist in assists)
            {
                PlayerNode player = assist.DamagerPlayer;
                Spawnable damager = (null != assist.Damager) ? assist.Damager.GetComponent<Spawnable>() : null;

                if ((null == damager) && (null == player))
                {
                    continue;
                }
                else if (null != player)
                {
                    DestroyingNames.Add(new KillerNameInfo(player.Metrics.Handle, true));
                }
                else
                {
                    // combine them
                    bool duplicate = false;
                    foreach (KillerNameInfo killer in DestroyingNames)
                    {
                        if ( false == killer.player && killer.name == damager.m_DiscriptorText )
                        {
                            duplicate = true;
                            ++killer.count;
                        }
                    }
                    if (false == duplicate)
                    {
                        DestroyingNames.Add(new KillerNameInfo(damager.m_DiscriptorText, false));
                    }
                }
            }
        }

        // make the string
        {
            // Names are joined as the first name, then " and " before the second, then "," before
            // each later one. A count above 1 adds "x" and the count.
            System.Int32 counter = 0;

            foreach (KillerNameInfo killer in DestroyingNames)
            {
                if(1 == counter)
                {
                    DestroyingNamesString += " and ";
                }
                else if(1 < counter)
                {
                    DestroyingNamesString += ",";
                }

                DestroyingNamesString += killer.name;

                if (1 < killer.count)
                {
                    DestroyingNamesString += "x" + killer.count;
                }
                ++counter;
            }
        }

        // For example, P1, P2 and two turret hits with display "Laser" on victim P3 give "P1 and
        // P2,Turretx2 <Laser> P3". A display of 0 or 1 characters uses "<destroyed>".
        DestroyingNamesString = (DamageDisplay.Length > 1) ? DestroyingNamesString + " <" + DamageDisplay + "> " : DestroyingNamesString + " <destroyed> ";
        DestroyingNamesString += DestroyedPlayerNode.Metrics.Handle;

        Messenger<string>.BroadcastToAllListeners("PlayerDestroyedDetails", ref DestroyingNamesString);
    }

    private void OnLeaveMatch()
    {
        // Ignored while another OnLeaveMatch is inside uLink.Network.Disconnect.
        if (m_DisconnectLoopLock == false)
        {
            Debug.Log("OnLeaveMatch");

            CancelInvoke("KeepAlive");

            Resources.UnloadUnusedAssets();

            // Prevent two more OnLeaveMatches in a row because the new scene hasn't loaded yet
            uLink.Network.isMessageQueueRunning = false;
            // The message queue stays off after this. Connect turns it back on before the next
            // connection.
            m_DisconnectLoopLock = true;
            uLink.Network.Disconnect();
            m_DisconnectLoopLock = false;

            // After game over no scene is loaded here; it only disconnects.
            if (m_GameMode.m_GameOver == false)
            {
                Debug.Log("Leaving Match - Loading Main Menu");

                SceneLoader.GetInstance().LoadScene(sm_ClientStartZone, true, true, true, true);
            }
        }
    }


    private void OnGetOptionsWebInfo(ref string BaseURL, ref string UserLoginPass)
    {
        // The login string is only written when a stats user is configured. Otherwise the caller's
        // value is left alone.
        BaseURL = m_DBHost + m_GetOptionsURL;
        if (m_ServerStatsUser.Length > 0)
        {
            // Encodes "user:password" as UTF-8 bytes, then as Base64.
            UserLoginPass = System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(m_ServerStatsUser + ":" + m_ServerStatsPW));
        }

    }

    private void OnDoInstantRespawn()
    {
    }

    private void LoadServerConfigFile()
    {
        // Starts from the default so a config without a SendRate key still reapplies 30 at the
        // end.
        float sendRate = sm_DefaultNetworkSendRate;

        string path = ConfigHelper.GetServerConfig();

        try
        {
            StreamReader sr = System.IO.File.OpenText(path);
            if (null != sr)
            {
                while (sr.EndOfStream == false)
                {
                    // Each line must contain exactly one '='. Lines with none, or with a value
                    // that itself contains '=', are skipped silently.
                    string line = sr.ReadLine();

                    string[] keyValue = line.Split('=');
                    if (keyValue.Length != 2)
                    {
                        continue;
                    }
                    Debug.Log("Config [" + keyValue[0] + "]:" + keyValue[1]);

                    // Values are used as written, with no trimming, so a space around '=' becomes
                    // part of the key or the value.
                    switch (keyValue[0])
                    {
                        case "DBHost":
                            m_DBHost = keyValue[1];
                            break;
                        case "User":
                            m_ServerStatsUser = keyValue[1];
                            break;
                        case "Password":
                            m_ServerStatsPW = keyValue[1];
                            break;
                        case "Lobby":
                            // Boolean keys accept only "true" or "1". Any other text sets false.
                            m_UseLobby = (keyValue[1] == "true" || keyValue[1] == "1") ? true : false;
                            break;
                        case "DisconnectRewardExpirationTime":
                            PlayerNode.sm_DisconnectRewardExpirationTime = float.Parse(keyValue[1]);
                            break;
                        case "ConcedeMatchEndRewardThreshold":
                            m_ConcedeMatchEndRewardThreshold = float.Parse(keyValue[1]);
                            break;
                        case "ApiHost":
                            m_ApiHost = keyValue[1];
                            break;
                        case "ApiPlatform":
                            PlatformExtraInfo.SetPlatformOverride(keyValue[1], false);
                            break;
                        case "ApiMaxRequests":
                            EndGamesAPI.MaxSimultaneousUrlRequests = int.Parse(keyValue[1]);
                            break;
                        case "AFKKickTimeOverride":
                            m_AFKKickTime = float.Parse(keyValue[1]);
                            break;
                        case "FixedStepTime":
                            float fixedStepTime = float.Parse(keyValue[1]);
                            // A time step of 0 or less is ignored and the current fixed time step
                            // is kept.
                            if (fixedStepTime > 0f)
                            {
                                Time.fixedDeltaTime = fixedStepTime;
                            }
                            break;
                        case "SendRate":
                            sendRate = float.Parse(keyValue[1]);
                            break;
                        case "AISendRate":
                            sm_AINetworkSendRate = float.Parse(keyValue[1]);
                            break;
                        case "BotsCancelRating":
                            MetricsManager.sm_BotsCancelRating = (keyValue[1] == "true" || keyValue[1] == "1") ? true : false;
                            break;
                        case "BotRating":
                            MetricsManager.sm_BotRating = int.Parse(keyValue[1]);
                            break;
                        case "SpeedHacksBeforeBan":
                            NetworkHints.m_AllowedTriggersBeforeBan = int.Parse(keyValue[1]);
                            break;
                        case "SpeedHackBanMinutes":
                            NetworkHints.m_SpeedHackBanDurationMinutes = int.Parse(keyValue[1]);
                            break;
                        case "DevsTriggerSpeedHacks":
                            NetworkHints.m_DevsTriggerSpeedHacks = (keyValue[1] == "true" || keyValue[1] == "1") ? true : false;
                            break;
                        case "SpeedHackWarpCheckDelay":
                            NetworkHints.c_WarpPositionCheckBuffer = Double.Parse(keyValue[1]);
                            break;
                        case "SpeedHackMaxTriggerDelta":
                            NetworkHints.m_SpeedHackMaxTriggerDelta = int.Parse(keyValue[1]);
                            break;
                        case "SpeedHackBansBeforeKick":
                            NetworkHints.m_SpeedHackBansBeforeKick = int.Parse(keyValue[1]);
                            break;
                        case "SpeedHackBansBeforeBan":
                            NetworkHints.m_SpeedHackBansBeforeBan = int.Parse(keyValue[1]);
                            break;
                        // Keys in this group are read by a different process, so they are skipped
                        // without a warning.
                        case "Zone":
                        case "LobbyPort":
                        case "LobbyIP":
                        case "ExternalIP":
                        case "UseULinkFrameRateFix":
                        case "ServerFrameRate":
                        case "Timeout":
                        case "Watchdog":
                        case "WatchdogCheckInterval":
                        case "WatchdogMaxTime":
                        case "WatchdogPrefix":
                            break;  // handled in PikkoServer.py only
                        default:
                            Debug.Log("Unknown config option. (" + line + ")");
                            break;
                    }
                }
            }
        }
        catch (System.Exception)
        {
            Debug.Log("No server config file found:" + path);
        }

        // A rate of 0 or less, whether from the file or from parsing, leaves uLink's current rate.
        if(sendRate > 0f)
        {
            uLink.Network.sendRate = sendRate;
        }
    }

    private IEnumerator SetApiHost(string apiHost)
    {
        // Waits one frame so the broadcast goes out after the current frame's startup work.
        yield return null;

        long eid = -999;
        string token = null;
        string lang = null;
        // Passes the API host with an eid of -999 and a null token and language.
        Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref apiHost, ref eid, ref token, ref lang);
    }

    private void InitializeServerConnection()
    {
        // A plain server gets a port range from m_ConnectPort to m_ConnectPort + m_HostTries. A
        // cell server instead connects to the configured host and port.
        uLink.NetworkConnectionError error = (!m_UseUStream) ? uLink.Network.InitializeServer(m_MaxUserConnections, m_ConnectPort, m_ConnectPort + m_HostTries, false)
            : uLink.Network.InitializeCellServer(m_MaxUserConnections, m_UStreamServerIP, m_UStreamServerPort);

        if (error != uLink.NetworkConnectionError.NoError)
        {
            Debug.LogError("Couldn't host:" + error);
            // A server that cannot host logs the error and quits.
            Application.Quit();
        }
    }

    private int ConvertLayerMaskToInt(LayerMask Layer)
    {
        // Returns the index of the lowest set bit. For example, a mask with value 0x500 (bits 8
        // and 10) gives 8. An empty mask gives 0, the same as a mask with only bit 0 set.
        for (int i = 0; i < 32; ++i)
        {
            if ((1 << i) == (Layer.value & (1 << i))) {
                return i;
            }
        }
        return 0;
    }

    private void ServerMetrics()
    {
        
    }

    private void Connect()
    {
        long uid = 0;
        string sessionID = string.Empty;
        string token = string.Empty;

        // Listeners fill in the uid, session and token. A null returned by a listener becomes an
        // empty string below.
        Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref uid, ref sessionID, ref token);
        sessionID = sessionID ?? string.Empty;
        token = token ?? string.Empty;
        Debug.Log("Connect Login Info: " + uid);

        // Cleared before connecting, so KeepAlive and the disconnect handlers treat the new match
        // as running.
        m_GameMode.m_GameOver = false;
        var ip = token; // Hack for the current Epic/Steam discrepancy - currently the IP is notated by token field - needs to be fixed on the Epic side later.
        var port = m_UseUStream ? m_UStreamClientPort : m_ConnectPort;

        // The address comes from the first source that is set: the token, then the NetworkServerIP
        // component, then the loopback address. A non-empty sm_ServerIPOverride replaces any of
        // them.
        if (string.IsNullOrEmpty(ip))
        {
            NetworkServerIP netIP = GetComponent<NetworkServerIP>();
            ip = (null != netIP) ? netIP.GetServerIP() : "127.0.0.1";
        }

        if (!string.IsNullOrEmpty(sm_ServerIPOverride))
        {
            ip = sm_ServerIPOverride;
        }

        if (sm_ServerPortOverride > 0)
        {
            port = sm_ServerPortOverride;
        }

        Debug.Log("Connecting to Server - " + ip + ":" + port);

        // OnLeaveMatch turns the queue off, so it has to be back on before connecting or no
        // messages would be processed.
        uLink.Network.isMessageQueueRunning = true;
        // The error is only logged. Success and failure arrive later through the
        // uLink_OnConnectedToServer and uLink_OnFailedToConnect callbacks.
        uLink.NetworkConnectionError Error = uLink.Network.Connect(ip, port);

        {
            string message = "Connecting to Server";
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref message);
        }

        Debug.Log("Connect Status - " + Error);
    }

    private void UpdateFPS()
    {
        m_Timeleft -= Time.deltaTime;
        // Adds the instantaneous rate scaled by timeScale. For example, at 60 frames per second
        // over 0.5 seconds, 30 frames each add 60, and 1800 / 30 = 60. While the server is paused
        // at timeScale 0 the reported figure is 0.
        m_Accum += Time.timeScale / Time.deltaTime;
        ++m_Frames;

        // Interval ended - update GUI text and start new interval
        if (m_Timeleft <= 0.0f)
        {
            // Publishes the average, then resets the window.
            m_FPS = m_Accum / m_Frames;
            m_Timeleft = m_FPSUpdateInterval;
            m_Accum = 0.0f;
            m_Frames = 0;

            Messenger<float>.BroadcastToAllListeners(MsgKeys.UpdateFPS, ref m_FPS);
        }
    }

    public PlayerNode GetPlayerNodeFromUserID(long UserID)
    {
        // Linear search that returns the first node with this uid, or null.
        foreach (object obj in m_PlayerList)
        {
            if ((obj as PlayerNode).Metrics.EndAccountID == UserID)
            {
                return obj as PlayerNode;
            }
        }
        return null;
    }

    public PlayerNode GetPlayerNode(uLink.NetworkPlayer networkPlayer)
    {
        // An unassigned connection returns null rather than matching roster placeholders and
        // disconnected nodes, which also hold unassigned.
        if (networkPlayer != uLink.NetworkPlayer.unassigned)
        {
            foreach (object obj in m_PlayerList)
            {
                if ((obj as PlayerNode).m_NetworkPlayer == networkPlayer)
                {
                    return obj as PlayerNode;
                }
            }
        }
        return null;
    }

    public PlayerNode GetPlayerNodeFromID(uLink.NetworkViewID viewID)
    {
        // Matches on the ship's view ID, so a dead player with no spawned ship cannot be found
        // this way.
        if (viewID != uLink.NetworkViewID.unassigned)
        {
            foreach (object obj in m_PlayerList)
            {
                PlayerNode playerNode = obj as PlayerNode;
                if ( playerNode != null && null != playerNode.m_SpawnedObject && null != playerNode.m_SpawnedObject.m_NView
                    && playerNode.m_SpawnedObject.m_NView.viewID == viewID)
                {
                    return obj as PlayerNode;
                }
            }
        }
        return null;
    }

    private bool DoesViewIDExist(uLink.NetworkViewID viewID)
    {
        // Same test as GetPlayerNodeFromID. AddPlayer uses it to refuse a second player on a view
        // ID that is already in use.
        if (viewID != uLink.NetworkViewID.unassigned)
        {
            foreach (object obj in m_PlayerList)
            {
                PlayerNode playerNode = obj as PlayerNode;
                if ( playerNode != null && null != playerNode.m_SpawnedObject && null != playerNode.m_SpawnedObject.m_NView
                    && playerNode.m_SpawnedObject.m_NView.viewID == viewID)
                {
                    return true;
                }
            }
        }
        return false;
    }

    private void CheckServerShutdown()
    {
        bool okToShutDown = true;
        int count = 0;
        // Counts human nodes whose stats have not yet been submitted. Bots never block shutdown.
        foreach (object obj in m_PlayerList)
        {
            PlayerNode entry = obj as PlayerNode;
            if (entry.m_IsBot == false && entry.GetStatsSubmitted() == false)
            {
                ++count;
            }
        }

        if (count > 0)
        {
            okToShutDown = false;
            Debug.Log("Waiting for player saves(" + count + "/" + m_PlayerList.Count + ")");
        }

        // Proceeds when every human save is done or the deadline has passed. It cancels its own
        // repeating invoke first, so ServerShutdown starts once.
        if (okToShutDown || (Time.realtimeSinceStartup > m_ServerShutdownTime))
        {
            if (!okToShutDown && count > 0)
            {
                Debug.LogWarning("Server took too long to save");
            }
            CancelInvoke("CheckServerShutdown");
            StartCoroutine(ServerShutdown());
        }
    }

    private IEnumerator ServerShutdown()
    {
        // Closes the lobby connection first, then gathers the same result values StoreStats used.
        Messenger.BroadcastToAllListeners("ServerDisconnectFromLobby"); // Close our connection to the Lobby Server

        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        int ConcededTeam = -1;
        bool gameEndedWithConcede = false;
        Messenger<bool, int>.BroadcastToAllListeners("GetFinalConcedeState", ref gameEndedWithConcede, ref ConcededTeam);

        float elapsedGameTime = 0.0f;
        m_GameMode.OnGetGameTimeElapsed(ref elapsedGameTime);

        // This all works, but keep in mind, if your action requires networking, and the players need to SEE a result, 
        // you will need to consider having a timer afterward to give them a chance to see the results returned by the query before shutting down the server

        EndGamesAPI.QueuedRequest request = new EndGamesAPI.QueuedRequest();
        MetricsAPI.FinishMatch(elapsedGameTime, winningTeam, gameEndedWithConcede, m_PlayerList, request);

        // Polls every frame until the match-finish request reports it is finished. There is no
        // separate time limit here.
        while (request.finished == false)
        {
            yield return null; // Wait until we hear back from EndGames
        }



        Debug.Log("Notifying Clients It's Safe To Save");
        // Clients react by calling OnLeaveMatch, which disconnects them.
        NetworkManager.RPC(networkView, "RPCSafeToSave", RPCMode.Others);

        // Make sure we force a long enough pause to make sure the clients all disconnect, before shutting down.
        Invoke("ServerShutdownFinal", 10);
    }

    private void ServerShutdownFinal()
    {
        // Logs the seconds since the save deadline. This is negative when every save finished
        // before the deadline.
        Debug.Log("Server shutting down: " + (Time.realtimeSinceStartup - m_ServerShutdownTime).ToString());

        Application.Quit();
    }

    private IEnumerator StoreStats()
    {
        Debug.Log("StoreStats Debug 1");

        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);

        int ConcededTeam = -1;
        bool gameEndedWithConcede = false;
        Messenger<bool, int>.BroadcastToAllListeners("GetFinalConcedeState", ref gameEndedWithConcede, ref ConcededTeam);

        float elapsedGameTime = 0.0f;
        m_GameMode.OnGetGameTimeElapsed(ref elapsedGameTime);

        Debug.Log("StoreStats Debug 2");

        // A short match that was not conceded has no conceded team, so every team stays eligible.
        if (elapsedGameTime < m_ConcedeMatchEndRewardThreshold && false == gameEndedWithConcede)
        {
            ConcededTeam = -1;
        }

        int posToAdd = 0;
        // The loop below runs over this array copy of the list, not over m_PlayerList itself.
        PlayerNode[] playerListCopy = new PlayerNode[m_PlayerList.Count];
        foreach (PlayerNode entry in m_PlayerList)
        {
            playerListCopy[posToAdd++] = entry;
        }

        Debug.Log("StoreStats Debug 3");

        NetworkLobbyBase.MatchTypes matchType = GetMatchType();
        // Both PVP and PVP_WITH_AI count as player-versus-player for scoring.
        bool isPvP = (matchType == NetworkLobbyBase.MatchTypes.PVP) ||
                     (matchType == NetworkLobbyBase.MatchTypes.PVP_WITH_AI);
        // 300 is the default, and GetLeaverTime listeners may replace it.
        float leaverTime = 300.0f; // default parity with above value relating to how long a user is allowed to disconnect/reconnect but still get rewards
        Messenger<float>.BroadcastToAllListeners("GetLeaverTime", ref leaverTime);

        var playerStats = new List<string>();
        foreach(var player in playerListCopy)
        {
            // End-of-match achievements run only for nodes with a listener, not on the conceding
            // team, and either connected or disconnected for less than
            // sm_DisconnectRewardExpirationTime seconds.
            if (player.Achievements.Listener != null && player.Metrics.Team != ConcededTeam && (player.IsDisconnected() == false || ((Time.realtimeSinceStartup - player.m_DisconnectTime) < PlayerNode.sm_DisconnectRewardExpirationTime)) )
            {
                // Care is taken to make sure the achievements are DONE first, before submitted to the API in SaveScore
                player.Metrics.DoMatchEndAchievements(winningTeam, player.Achievements.Listener, m_PlayerList, true, isPvP);
            }
            // Every node, bots included, saves its score and is serialized into the stats list
            // sent to clients.
            player.SaveScore(leaverTime, elapsedGameTime, winningTeam, isPvP);
            playerStats.Add(player.SerializeStats());
        }

        Debug.Log("StoreStats Debug 4");

        // Don't Show Achievements On Client Until We Know if They Get Progress And Rating Achievements
        string GameData = string.Empty;
        Messenger<string>.BroadcastToAllListeners("GetEndgameData", ref GameData);
        Debug.Log("Sending RPCMatchOver");
        // Carries the stats JSON, the end-game data, the winner, the match id and the
        // player-versus-player flag to every client.
        NetworkManager.RPC(networkView, "RPCMatchOver", RPCMode.Others, JsonWrapper.Serialize(playerStats), GameData, winningTeam, MetricsAPI.s_MatchID, isPvP);

        // Wait a tick so nothing too strange happens with submitting achievements, which would then inflate completed counts incorrectly
        yield return null;

        if (m_PlayerList.Count > 0)
        {
            // Ratings are applied before each human's StoreStats coroutine starts, so the saved
            // stats include them.
            MetricsManager.CalculateAndApplyRatings();
            // Store Stats For Players
            foreach (object obj in m_PlayerList)
            {
                PlayerNode node = obj as PlayerNode;
                if (node.m_IsBot == false)
                {
                    StartCoroutine( node.StoreStats(this) );
                }
            }

            // Wait Allow Time To Get Through Networking
            m_ServerShutdownTime = Time.realtimeSinceStartup + sm_DefaultNetworkSendRate;
            // Waits up to sm_DefaultNetworkSendRate (30) real seconds for saves, checking every
            // second from 0.5 seconds on.
            InvokeRepeating("CheckServerShutdown", 0.5f, 1.0f);
            Debug.Log("Starting shutdown check");
        }
        else
        {
            Debug.Log("No Players In List - Proceeding Straight To Shutdown");
            StartCoroutine(ServerShutdown());
        }
    }

    private void OnSendMatchRewardResponse(ref int response, ref float elapsedTime)
    {
        // Forwards the server's match id and the client's reply to the
        // DrameLor:RequestOnlineMatchFinish listeners.
        Messenger<long, int>.BroadcastToAllListeners("DrameLor:RequestOnlineMatchFinish", ref MetricsAPI.s_MatchID, ref response);
    }

    private void OnGetLastMatchPVP( ref bool wasLastPVP )
    {
        // Filled by RPCMatchOver on this client.
        wasLastPVP = m_matchOverWasPVP;
    }

    private void AddPlayerToServer(PlayerNode PlayNodeExisting, LoginParameters Params, Dictionary<int,QuavaVoAPIModels.UserOption> PlayerOptions, bool AlreadyLoggedIn)
    {
        // The ship view ID starts as m_MyViewID. AddPlayer overwrites it with the new ship's view
        // ID on the server.
        uLink.NetworkViewID viewID = m_MyViewID;
        var container = new PendingPlayerContainer();
        container.PendingPlayerID = m_PendingPlayerID++;
        container.Params = Params;
        container.PlayerNode = PlayNodeExisting;
        container.PlayerOptions = PlayerOptions;
        container.AlreadyLoggedIn = AlreadyLoggedIn;

        // Check if we have all the clients ready to go - as long as the World Timer says we can, because it takes some time to spool up the world.
        // If we don't have all the clients, then we'll just queue, and wait for the existing ones to finish connecting
        // A player who comes before the world's spool-up pause is due pauses it now, so the match waits for all its players.
        if (IsInvoking("PauseGameWorld"))
        {
            // If the scheduled pause has not run yet, it is run now. That sets timeScale to 0, so
            // this player is queued below instead of spawned.
            CancelInvoke("PauseGameWorld");
            PauseGameWorld();
        }
        // A running world adds the player at once. A paused world queues the player until
        // CheckPlayers runs after unpausing.
        if (Time.timeScale > 0.0f)
        {
            FinishPlayerToServer(container, viewID);
        }
        else
        {
            // conveniently, this will clear out any racing, banked logins
            m_PendingPlayers[container.Params.uid] = container;

            // what team is this dude on, actually?
            int team = 0;
            if ((null != m_RestrictedPlayerList) && (m_RestrictedPlayerList.Length > 0))
            {
                // The team comes from the lobby roster, defaulting to 0 when the uid is not listed
                // or there is no roster.
                for (int i = 0; i < m_RestrictedPlayerList.Length; ++i)
                {
                    if (m_RestrictedPlayerList[i].Uid == container.Params.uid)
                    {
                        team = m_RestrictedPlayerList[i].Team;
                        break;
                    }
                }
            }

            // Tells the joining client which team to treat as its own on the loading screen, then
            // refreshes every client's loading list.
            NetworkManager.RPC(networkView, "RPCUpdateLoadingTeam", container.Params.player, team);
            UpdateLoadingPlayers();
        }
    }

    private void FinishPlayerToServer( PendingPlayerContainer Container, uLink.NetworkViewID viewID )
    {
        // Check if a disconnected player node exists
        string UserHandle = string.Empty;
        bool UserPlayNodeExists = false;
        // UserPlayNodeExists is set only when no earlier node was passed in. A passed-in node's
        // handle replaces the login handle.
        if (Container.PlayerNode != null)
        {
            UserHandle = Container.PlayerNode.Metrics.Handle;
            Container.Params.UserHandle = UserHandle; // upgrade whatever talked-before params was, as we have more information
        }
        else
        {
            UserHandle = Container.Params.UserHandle;
            UserPlayNodeExists = true;
        }

        // Special Case For After Long World Spool Up And Bot Creation - INSTANTLY Level Up to lowest level If Enabled
        int StartingLevel = 1;
        bool assistPlayer = false;
        // The catch-up boost applies only to logins with no earlier node, when the game mode asks
        // for it and some connected node has a level. The new player is not in the list yet, so
        // only others are compared.
        if( UserPlayNodeExists &&
            null != m_GameMode &&
            m_GameMode.ShouldDoPlayerAssist() &&
            GetLowestLevelPlayer(ref StartingLevel) )
        {
            assistPlayer = true;
        }

        Vector3 DefaultLocation = Vector3.zero; // spawn at normal location
        // On the server, AddPlayer writes the new ship's view ID into viewID, and the lookup below
        // finds the node by that ID.
        AddPlayer(ref viewID, ref DefaultLocation, Container.Params, Container.PlayerNode);
        PlayerNode playerNode = GetPlayerNodeFromID(viewID);
        if (null == playerNode)
        {
            Debug.LogError("Failed to get Player Node in FinishPlayerToServer for " + UserHandle);
            return;
        }

        ////////////////////////////////
        // ASSIST PLAYERS THIS MATCH ONLY: BRING LOW LEVEL PLAYERS TO HIGH LEVEL IMMEDIATELY
        if (assistPlayer)
        {
            // For example, a lowest connected level of 4 gives level 4 and 3 extra upgrade points.
            playerNode.Metrics.Level = StartingLevel;
            playerNode.Metrics.UpgradePoints += StartingLevel - 1;
        }
        ////////////////////////////////

        if( null != Container.PlayerOptions )
        {
            // Options from the login replace any the node had. A node with none gets an empty
            // dictionary.
            playerNode.m_PlayerOptions = Container.PlayerOptions;
        }
        if( null == playerNode.m_PlayerOptions )
        {
            playerNode.m_PlayerOptions = new Dictionary<int,QuavaVoAPIModels.UserOption>();
            Debug.Log( "Creating new playeroptions" );
        }

        //Setup Achievement Listener
        if ( null == playerNode.Achievements.Listener )
        {
            playerNode.Achievements.InitListener();
        }

        // Seems kind of wasteful, but might need this elsewhere, too, for respawns
        playerNode.m_PlayerViewID = viewID;
        // Tech and forge loadout are applied after the node and ship exist, so the ship receives
        // them.
        playerNode.ApplyAllTech();
        playerNode.ApplyForgeLoadout(m_ForgeDefinition);

        // INFORMS NEW CLIENTS ABOUT EVERYONE THAT'S ALREADY HERE
        if (playerNode.m_IsBot == false && playerNode.IsDisconnected() == false)
        {
            // Only a live human client gets the POI manager, the remaining game time and its own
            // options.
            SetUpClientPOIManager(Container.Params.player);
            NetworkManager.RPC(networkView, "RPCSetGameTime", Container.Params.player, m_GameMode.GetRemainingGameTime());
            NetworkManager.RPC(networkView, "RPCSetPlayerOptions", Container.Params.player, playerNode.Metrics.EndAccountID, playerNode.SerializeOptions());
        }

        // On a first login the client is told about every other node. Nodes with no spawned ship
        // get RPCSetPlayerNode, where a ready time of 0 gives a negative value that the client
        // turns into 0. Every other node also sends its options and levels.
        if (Container.AlreadyLoggedIn == false && playerNode.m_IsBot == false && playerNode.IsDisconnected() == false)
        {
            foreach (object eachPlayerNodeObj in m_PlayerList)
            {
                PlayerNode eachPlayerNode = eachPlayerNodeObj as PlayerNode;
                if (eachPlayerNode.m_NetworkPlayer != Container.Params.player)
                {
                    if (null == eachPlayerNode.m_SpawnedObject)
                    {
                        NetworkManager.RPC(networkView, "RPCSetPlayerNode", Container.Params.player, eachPlayerNode.Metrics.EndAccountID, eachPlayerNode.Metrics.Handle, eachPlayerNode.Metrics.Team, eachPlayerNode.IsDisconnected(), (eachPlayerNode.m_ReadyForRespawnTime - Time.time), eachPlayerNode.Metrics.ShipType, eachPlayerNode.Metrics.SkinType, eachPlayerNode.Metrics.WeaponType, eachPlayerNode.Metrics.WeaponSkinType, eachPlayerNode.Metrics.AvatarType, eachPlayerNode.Metrics.AvatarSkinType, eachPlayerNode.Metrics.ShipMasteryLevel, eachPlayerNode.Metrics.WeaponMasteryLevel, eachPlayerNode.Metrics.ShipTier);
                    }
                    NetworkManager.RPC(networkView, "RPCSetPlayerOptions", Container.Params.player, eachPlayerNode.Metrics.EndAccountID, eachPlayerNode.SerializeOptions());
                    NetworkManager.RPC(networkView, "RPCUpdatePlayerLvlLoadouts", Container.Params.player, eachPlayerNode.Metrics.EndAccountID, eachPlayerNode.Metrics.Loadout0, eachPlayerNode.Metrics.Loadout1, eachPlayerNode.Metrics.Loadout2, eachPlayerNode.Metrics.Loadout3, eachPlayerNode.Metrics.ShipLevel, eachPlayerNode.Metrics.UpgradePoints, eachPlayerNode.Metrics.Level, eachPlayerNode.Metrics.Totals.GetKills(Stats.OpponentType.Player), eachPlayerNode.Metrics.Totals.CurrentKillStreak, eachPlayerNode.Metrics.Totals.AtomAtDepot, eachPlayerNode.m_Perks[0].CoolDown, eachPlayerNode.m_Perks[1].CoolDown);
                }
            }
        }

        // Tell this guy all done loading
        if (playerNode.m_IsBot == false && playerNode.IsDisconnected() == false)
        {
            // Tells the client that loading is done.
            NetworkManager.RPC(networkView, "ServerDoneLoading", Container.Params.player);
        }
        //end info-informing for new clients

        // NOW INFORM NEW CLIENT OF THIS MATCH
        if (playerNode != null)
        {
            // Sends this node's levels and loadouts to all clients.
            NetworkManager.RPC(networkView, "RPCUpdatePlayerLvlLoadouts", RPCMode.Others, playerNode.Metrics.EndAccountID, playerNode.Metrics.Loadout0, playerNode.Metrics.Loadout1, playerNode.Metrics.Loadout2, playerNode.Metrics.Loadout3, playerNode.Metrics.ShipLevel, playerNode.Metrics.UpgradePoints, playerNode.Metrics.Level, playerNode.Metrics.Totals.GetKills(Stats.OpponentType.Player), playerNode.Metrics.Totals.CurrentKillStreak, playerNode.Metrics.Totals.AtomAtDepot, playerNode.m_Perks[0].CoolDown, playerNode.m_Perks[1].CoolDown);
        }

        BroadcastPlayerCount();

        if (Container.AlreadyLoggedIn == false && playerNode.m_IsBot == false && playerNode.IsDisconnected() == false)
        {
            // Greets the new player and reports it to ListenForPlayer listeners with isMine set,
            // only on a first login.
            NetworkManager.RPC(networkView, "RPCToClientLoggedIn", playerNode.m_NetworkPlayer, playerNode.Metrics.Handle);

            // Set Admin Bool If User Warrants It
            bool isMine = true;
            uLink.NetworkPlayerWrapper param = new uLink.NetworkPlayerWrapper(ref playerNode.m_NetworkPlayer);
            Messenger<uLink.NetworkPlayerWrapper, bool>.BroadcastToAllListeners("ListenForPlayer", ref param, ref isMine);
            // Don't NEED a target because the machine is simulating the "Send" to itself and the ListenForPlayer function
            // will broadcast to all INCLUDING the local one which is really the "sender"
        }

        // Brings the new ship up to the node's stored upgrades and fills its energy.
        FinishPlayerRespawn(playerNode);
    }

    [UnityEngine.RPC]
    protected void ServerDoneLoading()
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Removes the loading label by its object name and opens the respawn panel with no
            // wait.
            GameObject loadingPopup = GameObject.Find("UI_Label_Connection-Status");
            if (null != loadingPopup)
            {
                Destroy(loadingPopup);
            }
            m_GameMode.ShowRespawnPanel(0f);
        }
    }

    [UnityEngine.RPC]
    protected void RPCUpdatePlayerLvlLoadouts(long Uid, int Loadout0, int Loadout1, int Loadout2, int Loadout3, int ShipLevel, int RemainingUpgradePoints, int Level, int KillsPlayer, int KillsPlayerSuccessive, int Depot, float Perk1Cooldown, float Perk2Cooldown)
    {
        if(!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }

        PlayerNode playerNode = GetPlayerNodeFromUserID(Uid);
        if(null == playerNode)
        {
            return;
        }

        // With a live ship, upgrades are replayed on the ship. Without one, only the node's
        // numbers are updated.
        if (playerNode.m_SpawnedObject != null && (null != playerNode.m_SpawnedObject.m_ShipInstance))
        {
            Hardpoints ShipHardpoints = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
            Stats PlayerStats = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Stats>();
            if (null == PlayerStats)
            {
                return;
            }

            playerNode.ResetLoadoutLevels();
            PlayerStats.SetLevel(Level);
            // After ResetLoadoutLevels, each loop raises the stored level one step at a time up to
            // the server's value. The hardpoint is upgraded only while its own level is below the
            // target, so a slot already at the target only has its counter advanced.
            while (playerNode.Metrics.Loadout0 < Loadout0)
            {
                if (null != ShipHardpoints && null != ShipHardpoints.GetLoadout(0) && ShipHardpoints.GetLoadout(0).GetUpgradeLevel() < Loadout0)
                {
                    ShipHardpoints.UpgradeLoadout(0, false);
                }
                ++playerNode.Metrics.Loadout0;
            }

            while (playerNode.Metrics.Loadout1 < Loadout1)
            {
                if (null != ShipHardpoints && null != ShipHardpoints.GetLoadout(1) && ShipHardpoints.GetLoadout(1).GetUpgradeLevel() < Loadout1)
                {
                    ShipHardpoints.UpgradeLoadout(1, false);
                }
                ++playerNode.Metrics.Loadout1;
            }

            while (playerNode.Metrics.Loadout2 < Loadout2)
            {
                if (null != ShipHardpoints && null != ShipHardpoints.GetLoadout(2) && ShipHardpoints.GetLoadout(2).GetUpgradeLevel() < Loadout2)
                {
                    ShipHardpoints.UpgradeLoadout(2, false);
                }
                ++playerNode.Metrics.Loadout2;
            }

            while (playerNode.Metrics.Loadout3 < Loadout3)
            {
                if (null != ShipHardpoints && null != ShipHardpoints.GetLoadout(3) && ShipHardpoints.GetLoadout(3).GetUpgradeLevel() < Loadout3)
                {
                    ShipHardpoints.UpgradeLoadout(3, false);
                }
                ++playerNode.Metrics.Loadout3;
            }

            while (playerNode.Metrics.ShipLevel < ShipLevel)
            {
                if (null != ShipHardpoints && null != ShipHardpoints.GetUpgradePackage() && ShipHardpoints.GetUpgradePackage().GetUpgradeLevel() < ShipLevel)
                {
                    ShipHardpoints.UpgradeShipUpgradePackage(false);
                }
                ++playerNode.Metrics.ShipLevel;
            }

            // Adds the difference between the server's remaining points and the ship's points. For
            // example, a ship holding 2 and a server value of 5 adds 3, and a server value of 1
            // adds -1.
            int PointsDeficit = PlayerStats.GetUpgradePoints();
            int PointsAdd = RemainingUpgradePoints - PointsDeficit;
            if (PointsAdd != 0)
            {
                PlayerStats.AddUpgradePoints(PointsAdd, true);
            }

            Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");

            // Retrieve these and set directly
            PlayerStats.SetKills(KillsPlayer, KillsPlayerSuccessive);
            // The node stores the cooldowns, then the ship is told through the
            // SetCooldownRemaining message.
            playerNode.m_Perks[0].CoolDown = Perk1Cooldown;
            playerNode.m_Perks[1].CoolDown = Perk2Cooldown;

            int Index = 4; // Hack HARD CODE 
            int OtherIndex = 5; // Hack HARD CODE 
            Messenger<int, float>.Broadcast(playerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetCooldownRemaining", ref Index, ref Perk1Cooldown, true);
            Messenger<int, float>.Broadcast(playerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetCooldownRemaining", ref OtherIndex, ref Perk2Cooldown, true);

            playerNode.ApplyAllTech();
            playerNode.ApplyForgeLoadout(m_ForgeDefinition);

            // The deposit is set last, after tech and forge are reapplied.
            Messenger<int>.Broadcast(playerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetDepositedScrap", ref Depot, true);
        }
        else
        {
            // With no ship, the node's numbers are set directly and its score is recalculated.
            // UpdatePlayerStats listeners refresh the display.
            playerNode.Metrics.Level = Level;
            playerNode.Metrics.Loadout0 = Loadout0;
            playerNode.Metrics.Loadout1 = Loadout1;
            playerNode.Metrics.Loadout2 = Loadout2;
            playerNode.Metrics.Loadout3 = Loadout3;
            playerNode.Metrics.ShipLevel = ShipLevel;
            playerNode.Metrics.UpgradePoints = RemainingUpgradePoints;
            playerNode.Metrics.Totals.AtomAtDepot = Depot;
            playerNode.Metrics.Totals.SetKills(Stats.OpponentType.Player, KillsPlayer);
            playerNode.Metrics.Totals.CurrentKillStreak = KillsPlayerSuccessive;
            playerNode.Metrics.CalculateScore();
            playerNode.m_Perks[0].CoolDown = Perk1Cooldown;
            playerNode.m_Perks[1].CoolDown = Perk2Cooldown;

            playerNode.ApplyAllTech();
            playerNode.ApplyForgeLoadout(m_ForgeDefinition);
            Messenger<PlayerNode>.BroadcastToAllListeners("UpdatePlayerStats", ref playerNode);
        }
    }

    [UnityEngine.RPC]
    protected void RPCSetGameTime(float TimeLeftInMatch)
    {
        // The m_GameMode test uses Unity's object truth check, so a destroyed game mode is
        // skipped.
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) && m_GameMode)
        {
            m_GameMode.SetRemainingGameTime(TimeLeftInMatch);
        }
    }

    [UnityEngine.RPC]
    protected void RPCSetPlayerOptions(long uid, string Options )
    {
        if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Options for an unknown uid are dropped.
            PlayerNode Node = GetPlayerNodeFromUserID( uid );
            if( null != Node )
            {
                Node.UnSerializeOptions(Options);
            }
        }
    }

    [UnityEngine.RPC]
    protected void RPCSetPlayerNode(long uid, string Handle, int Team, bool isDisconnected, float respawnTime, int ShipType, int SkinType, int WeaponType, int WeaponSkinType, int AvatarType, int AvatarSkinType, int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier)
    {
        if(!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {

            return;
        }

        // Create a new PlayerNode, and reconnect it to the specified node if it exists

        PlayerNode playerNode = GetPlayerNodeFromUserID(uid);
        // A node missing on this client is created from the sent data. An existing node only has
        // its disconnect flag and respawn time updated below.
        if (null == playerNode)
        {
            // Figure out this member's index on the team
            int AddMemberNumber = 1;

            // Check how man team members we currently have
            foreach (PlayerNode checkForTeamMembers in m_PlayerList)
            {
                // Team index is 1 plus the number of same-team nodes other than the local one. For
                // example, two known teammates give index 3.
                if (checkForTeamMembers.Metrics.Team == Team && !checkForTeamMembers.m_IsMe)
                {
                    ++AddMemberNumber;
                }
            }
            
            playerNode = new PlayerNode();
            playerNode.m_TeamIndex = AddMemberNumber;
            playerNode.Metrics.EndAccountID = uid;
            playerNode.Metrics.Handle = Handle;
            playerNode.Metrics.Team = Team;
            playerNode.Metrics.ShipType = ShipType;
            Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref ShipType, ref playerNode.Metrics.ShipOptionID );

            playerNode.Metrics.SkinType = SkinType;

            playerNode.Metrics.WeaponType = WeaponType;
            Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref WeaponType, ref playerNode.Metrics.WeaponOptionID );

            playerNode.Metrics.WeaponSkinType = WeaponSkinType;
            playerNode.Metrics.AvatarType = AvatarType;
            playerNode.Metrics.AvatarSkinType = AvatarSkinType;

            playerNode.Metrics.ShipMasteryLevel = ShipMasteryLevel;
            playerNode.Metrics.WeaponMasteryLevel = WeaponMasteryLevel;
            playerNode.Metrics.ShipTier = ShipTier;

            m_PlayerList.Add(playerNode);
        }

        playerNode.SetDisconnected( isDisconnected );
        // A negative respawn time, sent for nodes with no pending respawn, becomes 0.
        if (respawnTime >= 0f)
        {
            playerNode.m_ReadyForRespawnTime = Time.time + respawnTime;
        }
        else
        {
            playerNode.m_ReadyForRespawnTime = 0f;
        }
    }

    private void UpdateLoadingPlayers()
    {
        // Nothing is sent without a roster.
        if ((null == m_RestrictedPlayerList) || (m_RestrictedPlayerList.Length == 0))
        {
            return;
        }
        else
        {
            foreach( var playerData in m_RestrictedPlayerList )
            {
                // Check if it's a bot or not
                // Also check if the player is in the pending player list
                PanelLoading.LoadingStatus status = (playerData.IsBot == false) ? PanelLoading.LoadingStatus.WAITING : PanelLoading.LoadingStatus.READY;
                PendingPlayerContainer container = null;
                if( m_PendingPlayers.TryGetValue( playerData.Uid, out container ) )
                {
                    status = container.Params.player.isConnected ? PanelLoading.LoadingStatus.READY : PanelLoading.LoadingStatus.CONNECTING;
                }

                // One RPC per roster entry goes to every client.
                NetworkManager.RPC(networkView, "RPCUpdateLoadingPlayer", RPCMode.Others, playerData.Username, playerData.Team, (long)playerData.LobbyID, playerData.SelectedShip, playerData.SelectedShipSkin, playerData.SelectedWeapon, playerData.ShipMasteryLevel, playerData.WeaponMasteryLevel, (int)status );
            }
        }
    }

    [UnityEngine.RPC]
    private void RPCUpdateLoadingPlayer(string name, int team, long id, int ship, int shipSkin, int weapon, int shipMasteryLevel, int weaponMasteryLevel, int status)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            Debug.Log("Got player loading update:" + id + "," + team + "," + m_LoadingTeam);
            // Don't process if we don't know our loading team
            if (m_LoadingTeam != -1)
            {
                // The loading panel has two sides. 0 is the client's own team and 1 is any other.
                int teamIndex = (team == m_LoadingTeam) ? 0 : 1;

                PanelLoading.Parameters data = new PanelLoading.Parameters();
                data.name = name;
                data.team = teamIndex;
                data.playerID = id;
                data.shipIndex = ship;
                data.shipSkinIndex = shipSkin;
                data.weaponIndex = weapon;
                data.shipMasteryLevel = shipMasteryLevel;
                data.weaponMasteryLevel = weaponMasteryLevel;
                data.curStatus = (PanelLoading.LoadingStatus)status;

                Messenger<PanelLoading.Parameters>.BroadcastToAllListeners("UpdateLoadingShip", ref data);
            }
        }
    }

    [UnityEngine.RPC]
    private void RPCUpdateLoadingTeam(int team)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            Debug.Log("Got update loading team:" + team);
            // Later RPCUpdateLoadingPlayer calls are mapped to sides using this value.
            m_LoadingTeam = team;
        }
    }

    [UnityEngine.RPC]
    private void RPCLoadoutUpgraded(int Loadout, uLink.NetworkMessageInfo info)
    {
        if (!uLink.Network.isServerOrCellServer) 
            return;
        
        // Upgrades are charged to the node of the connection that sent them, not to any id in the
        // message.
        PlayerNode playerNode = GetPlayerNode(info.sender);
        if (null == playerNode)
            return;

        if (playerNode.Metrics.UpgradePoints > 0)
        {
            Vector3 PlayerPosition = Vector3.zero;
            bool shouldContinue = false;

            // Might not have an object -just pretend for him in stats
            if (playerNode.m_SpawnedObject == null || (null == playerNode.m_SpawnedObject.m_ShipInstance))
            {
                // A player without a ship pays the point here and the upgrade is recorded in
                // stats. With a ship, the hardpoint upgrade has to succeed.
                shouldContinue = true;
                playerNode.Metrics.UpgradePoints--;
            }
            else
            {
                PlayerPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

                Hardpoints ShipHardpoints = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
                if (null != ShipHardpoints && ShipHardpoints.UpgradeLoadout(Loadout, true))
                {
                    shouldContinue = true;
                }
            }

            if (shouldContinue)
            {
                // Records the upgrade and echoes it to all clients.
                playerNode.Metrics.UpgradeLoadout(Loadout, PlayerPosition);
                NetworkManager.RPC(networkView, "RPCLoadoutUpgradedToClients", RPCMode.Others, Loadout, playerNode.Metrics.EndAccountID);
            }
        }
        else
        {
            Debug.LogWarning("Attempted to apply loadout upgrade, failed, points desync?" + playerNode.Metrics.Handle + ", pts:" + playerNode.Metrics.UpgradePoints);
        }
    }

    [UnityEngine.RPC]
    private void RPCLoadoutUpgradedToClients(int Loadout, long uid)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }

        PlayerNode playerNode = GetPlayerNodeFromUserID(uid);
        if(null == playerNode)
        {
            return;
        }

        bool applied = false;
        Vector3 PlayerPosition = Vector3.zero;
        // With a ship, the client applies the upgrade to it. Without one it takes a point off
        // locally, never below 0, and refreshes the local UI.
        if (playerNode.m_SpawnedObject != null && (null != playerNode.m_SpawnedObject.m_ShipInstance))
        {
            PlayerPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

            Hardpoints ShipHardpoints = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
            if (null != ShipHardpoints)
            {
                ShipHardpoints.UpgradeLoadout(Loadout, true);
                applied = true;
            }
        }

        playerNode.Metrics.UpgradeLoadout(Loadout, PlayerPosition);

        if (false == applied)
        {
            if ( playerNode.Metrics.UpgradePoints > 0 )
            {
                playerNode.Metrics.UpgradePoints--;
            }

            if ( playerNode.m_IsMe)
            {
                SendLocalLoadoutUpgradeMessages(playerNode);
            }
        }
    }

    [UnityEngine.RPC]
    private void RPCTeamPing( Vector2 pingLoc, byte pingType, uLink.NetworkMessageInfo info )
    {
        if (!uLink.Network.isServerOrCellServer)
        {
            return;
        }

        PlayerNode playerNode = GetPlayerNode(info.sender);
        if(null == playerNode)
        {
            return;
        }

        // Clamp the incoming ping type to only include pings we allow. Don't allow the tactical route
        if (pingType == 2)
        {
            pingType = 0;
        }

        // The team of the sending node decides who receives the ping.
        int team = playerNode.Metrics.Team;
        if (team == -1)
        {
            // The sender passed us an invalid source team index;
            return;
        }

        // Delivered to every connected human on that team, including the sender.
        foreach(object obj in m_PlayerList)
        {
            PlayerNode player = obj as PlayerNode;
            if (!player.m_IsBot && !player.IsDisconnected() && player.Metrics.Team == team)
            {
                NetworkManager.RPC(networkView, "RPCClientPing", player.m_NetworkPlayer, pingLoc, pingType);
            }
        }
   }

    [UnityEngine.RPC]
    private void RPCClientPing( Vector2 pingLoc, byte pingType, uLink.NetworkMessageInfo info )
    {
        if(uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
        {
            // Rebuilds the position with z = 0, because only x and y are sent.
            Vector3 pos = new Vector3(pingLoc.x, pingLoc.y, 0.0f);
            PingDisplay.PingType type = (PingDisplay.PingType)pingType;
            Messenger<Vector3, PingDisplay.PingType>.BroadcastToAllListeners(MsgKeys.ShowPing, ref pos, ref type);
        }
   }

    [UnityEngine.RPC]
    private void RPCShipUpgraded( uLink.NetworkMessageInfo info )
    {
        if (!uLink.Network.isServerOrCellServer)
        {
            return;
        }

        PlayerNode playerNode = GetPlayerNode(info.sender);
        if(null == playerNode)
        {
            return;
        }

        // Needs at least one point. The server never lets the count go negative through this path.
        if (playerNode.Metrics.UpgradePoints > 0)
        {
            Vector3 PlayerPosition = Vector3.zero;

            bool shouldContinue = false;
            // With a ship, the package upgrade must succeed. Without one, a point is taken and the
            // upgrade is recorded anyway.
            if (playerNode.m_SpawnedObject != null && (null != playerNode.m_SpawnedObject.m_ShipInstance))
            {
                PlayerPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

                Hardpoints ShipHardpoints = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
                if (null != ShipHardpoints)
                {
                    shouldContinue = ShipHardpoints.UpgradeShipUpgradePackage(true);
                }
            }
            else
            {
                // Pretend for him in stats
                playerNode.Metrics.UpgradePoints--;
                shouldContinue = true;
            }

            // Records the upgrade under slot 10, which RPCShipUpgradedToClients also uses, so both
            // sides' metrics agree.
            if (shouldContinue)
            {
                // Server calculate
                playerNode.Metrics.UpgradeLoadout(10, PlayerPosition);

                // Tell everyone else
                NetworkManager.RPC(networkView, "RPCShipUpgradedToClients", RPCMode.Others, playerNode.Metrics.EndAccountID);
            }
        }
        else
        {
            Debug.LogWarning("Attempted to apply ship upgrade, failed, points desync?" + playerNode.Metrics.Handle + ", pts:" + playerNode.Metrics.UpgradePoints);
        }
    }

    [UnityEngine.RPC]
    private void RPCShipUpgradedToClients(long uid)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }
    
        PlayerNode playerNode = GetPlayerNodeFromUserID(uid);
        if(null == playerNode)
        {
            return;
        }

        bool applied = false;

        Vector3 PlayerPosition = Vector3.zero;
        // Mirrors RPCLoadoutUpgradedToClients for the ship package.
        if (playerNode.m_SpawnedObject != null && (null != playerNode.m_SpawnedObject.m_ShipInstance))
        {
            PlayerPosition = playerNode.m_SpawnedObject.m_ShipInstance.gameObject.transform.position;

            Hardpoints ShipHardpoints = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Hardpoints>();
            if (null != ShipHardpoints)
            {
                ShipHardpoints.UpgradeShipUpgradePackage(true);
                applied = true;
            }
        }

        playerNode.Metrics.UpgradeLoadout(10, PlayerPosition);

        if (false == applied)
        {
            if (playerNode.Metrics.UpgradePoints > 0)
            {
                playerNode.Metrics.UpgradePoints--;
            }

            if (playerNode.m_IsMe)
            {
                SendLocalLoadoutUpgradeMessages(playerNode);
            }
        }

    }

    /// <summary>
    /// Refreshes upgrade buttons, flags tutorial progress while a tutorial is active, and pushes
    /// the node's remaining points to the HUD.
    /// </summary>
    public static void SendLocalLoadoutUpgradeMessages(PlayerNode Player)
    { 
        //Add some introductory tutorial stuff
        Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
        if (TutorialManager.IsTutorialActive())
        {
            Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
        }

        //Update our own remaining points
        int RemainingUpgradePoints = Player.Metrics.UpgradePoints;
        Messenger<int>.BroadcastToAllListeners("LocalPlayerUpgradePointsAltered", ref RemainingUpgradePoints);
    }

    /// <summary>
    /// Filled from RPCMatchOver. OnGetLastMatchPVP reports it.
    /// </summary>
    private bool m_matchOverWasPVP = false;
    [UnityEngine.RPC]
    protected void RPCMatchOver(string PlayerStatsString, string Gamedata, int WinningTeam, long MetricsMatchID, bool isPVP)
    {
        Debug.Log("Received Match Over - Winner: " + WinningTeam);

        // The server ignores its own broadcast.
        if (uLink.Network.isServerOrCellServer)
        {
            return;
        }

        Debug.Log("Match Over Part 2");

        m_matchOverWasPVP = isPVP;

        // In case users are somehow still connected to the game, clean up these objects, at the very least.
        DestroyObjectsOfType<uLink.NetworkView>("NetworkView", false, networkView);
        // Every NetworkView except this component's own is destroyed, so RPCSafeToSave can still
        // arrive on networkView afterwards.
        DestroyObjectsOfType<NetworkHints>("NetworkHints", false);
        DestroyObjectsOfType<NetworkOneOff>("NetworkOneOff", false);
        DestroyObjectsOfType<InputHandler>("InputHandler", false);
        DestroyObjectsOfType<Thruster>("Thruster", false);

        DestroyObjectsOfType<DebrisShieldCollectable>("DebrisShieldCollectable", false);

        DestroyObjectsOfType<AchievementTriggerSpecialProjectileLifetime>("AchievementTriggerSpecialProjectileLifetime", false);
        DestroyObjectsOfType<Projectile>("Projectile", false);

        //Stop all motion of movables!
        Rigidbody[] movingBodies = FindObjectsOfType(typeof(Rigidbody)) as Rigidbody[];
        // Non-kinematic bodies are stopped, and every body has its position and rotation frozen.
        foreach (Rigidbody go in movingBodies)
        {
            if (!go.isKinematic)
            {
                go.velocity = Vector3.zero;
                go.angularVelocity = Vector3.zero;
            }
            go.constraints |= RigidbodyConstraints.FreezeRotation
                | RigidbodyConstraints.FreezePositionX
                | RigidbodyConstraints.FreezePositionY
                | RigidbodyConstraints.FreezePositionZ;
        }

        // Make everyone invulnerable - CAREFUL SWITCHING THIS TO BROADCAST, BECAUSE PLAYERNODES INDIVIDUALLY RESPOND TO IT
        bool boolValTrue = true;
        EnergyPool.Type type = EnergyPool.Type.HEALTH;
        Messenger<EnergyPool.Type, bool>.BroadcastToAllListeners(MsgKeys.SetInvulnerable, ref type, ref boolValTrue);
        Messenger.BroadcastToAllListeners("CeaseFire");
        Messenger.BroadcastToAllListeners("DisableBasicEffectEvents");

        // Don't allow the player to click on respawn - this also activates the kill cam
        m_GameMode.SetGameOver( true );

        // The panel opens with no countdown.
        m_GameMode.ShowRespawnPanel(0f);

        // Tell all local GUI elements who the winning team was/were
        Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref WinningTeam);

        // Set to same match ID
        Debug.Log("Setting Metrics Match ID: " + MetricsMatchID);
        // Aligns this client's match id with the server's before the results screen opens.
        MetricsAPI.SetMatchID( MetricsMatchID );

        Messenger<int, string, string>.BroadcastToAllListeners(MsgKeys.DisplayVictoryOrDefeat, ref WinningTeam, ref PlayerStatsString, ref Gamedata);


    }

    [UnityEngine.RPC]
    protected void RPCSafeToSave()
    {
        // Clients leave through OnLeaveMatch, and the server ignores the call.
        if (!uLink.Network.isServerOrCellServer)
        {
            Debug.Log("Received Save To Save");
            OnLeaveMatch();
        }
    }

    private void CreateDeathObject(PlayerNode playerNode)
    {
        // Also exits kill cam
        Messenger<int>.BroadcastToAllListeners("StartDeadInput", ref playerNode.Metrics.Team);
    }

    [UnityEngine.RPC]
    protected void RPCPlayerDisconnect(long uid)
    {
        // Marks the node disconnected and warns its ship. The ship itself is destroyed by the
        // server.
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) ) 
        {
            return;
        }

        PlayerNode playerNode = GetPlayerNodeFromUserID(uid);
        if(null != playerNode)
        {
            if (null != playerNode.m_SpawnedObject && (null != playerNode.m_SpawnedObject.m_ShipInstance))
            {
                playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("ImpendingDestroy");
            }
            playerNode.SetDisconnected(true);
            Messenger<PlayerNode>.BroadcastToAllListeners("PlayerDisconnected", ref playerNode);
        }
    }

    [UnityEngine.RPC]
    public void RPCClientLogin(long uid, long sessionID, string token, string UserHandle, 
        int ShipType, int ShipSkinType,
        int Perk1, int Perk2, int Boost1, int Boost2,
        PlatformExtraInfo.Platform Platform,
        uLink.NetworkMessageInfo info)
    {
        // Server only. Clients sending this are ignored.
        if(!uLink.Network.isServerOrCellServer)
        {
            return;
        }

        Debug.Log("Client Login: " + uid + " | " + sessionID + " | " + Platform);

        // Starts at -1 so AddPlayer's NewPlayerCreated listeners can pick a team when the roster
        // gives none.
        int Team = -1;

        // Get the name from EID here!  Can't be trusted to the client. (The lobby server trusts the client, but that's okay because the client sent the uid to Epic, and asked for reassurance that that uid is who he says he is.)
        string TechString = null;
        // Defaults used outside lobby mode, where the client supplies only ship, skin, perks and
        // boosts.
        int WeaponType = 0;
        int WeaponSkinType = -1;
        int AvatarType = 0;
        int AvatarSkinType = -1;

        int ShipMasteryLevel = -1;
        int WeaponMasteryLevel = -1;
        int ShipTier = 0;
        string ForgeLoadout = string.Empty;

#pragma warning disable 219
        // In lobby mode the uid must be a human roster entry. Bot entries are skipped even if
        // their uid matches.
        if (m_UseLobby)
        {
            bool Found = false;
            int InvalidValue = 0;

            if(null != m_RestrictedPlayerList)
            {
                foreach(var RestrictedPlayerData in m_RestrictedPlayerList)
                {
                    if (RestrictedPlayerData.IsBot || RestrictedPlayerData.Uid != uid)
                    {
                        continue;
                    }

                    // On a token match, the roster's selections replace whatever the client sent.
                    if (RestrictedPlayerData.Token == token)
                    {
                        Found = true;

                        // Unrestrict player data that really shouldn't have been restricted;
                        UserHandle = RestrictedPlayerData.Username;
                        ShipType = RestrictedPlayerData.SelectedShip;
                        ShipSkinType = RestrictedPlayerData.SelectedShipSkin;
                        WeaponType = RestrictedPlayerData.SelectedWeapon;
                        WeaponSkinType = RestrictedPlayerData.SelectedWeaponSkin;
                        AvatarType = RestrictedPlayerData.SelectedAvatar;
                        AvatarSkinType = RestrictedPlayerData.SelectedAvatarSkin;
                        Perk1 = ((null != RestrictedPlayerData.SelectedOps) && (RestrictedPlayerData.SelectedOps.Length > 0)) ? RestrictedPlayerData.SelectedOps[0] : -1;
                        Perk2 = ((null != RestrictedPlayerData.SelectedOps) && (RestrictedPlayerData.SelectedOps.Length > 1)) ? RestrictedPlayerData.SelectedOps[1] : -1;
                        Boost1 = ((null != RestrictedPlayerData.SelectedBoosts) && (RestrictedPlayerData.SelectedBoosts.Length > 0)) ? RestrictedPlayerData.SelectedBoosts[0] : -1;
                        Boost2 = ((null != RestrictedPlayerData.SelectedBoosts) && (RestrictedPlayerData.SelectedBoosts.Length > 1)) ? RestrictedPlayerData.SelectedBoosts[1] : -1;
                        TechString = RestrictedPlayerData.SelectedTech;
                        Team = RestrictedPlayerData.Team;
                        ShipMasteryLevel = RestrictedPlayerData.ShipMasteryLevel;
                        WeaponMasteryLevel = RestrictedPlayerData.WeaponMasteryLevel;
                        ShipTier = RestrictedPlayerData.ShipTier;
                        ForgeLoadout = RestrictedPlayerData.ForgeLoadout;

                        // The client's session id is kept unless it is 0 or less, in which case
                        // the roster's is used.
                        if(sessionID <= 0)
                        {
                            sessionID = RestrictedPlayerData.SessionID;
                        }
                    }
                    else
                    {
                        // Error codes in the log: 0 means the uid is not in the roster, 1 means
                        // there is no roster, and 2 means the token differs. The search stops at
                        // the first matching uid either way.
                        InvalidValue = 2;
                    }
                    break;
                }
            }
            else
            {
                InvalidValue = 1;
            }

            if(!Found)
            {
                Debug.LogWarning("Invalid Player From Lobby: " + UserHandle + "[" + uid + "](error " + InvalidValue + ")");

                Debug.Log("Server running in Lobby mode - requires valid user login.  Disconnecting user.");
                // Unlisted players are cut off and nothing more is done for them.
                uLink.Network.CloseConnection( info.sender, true );
                return;
            }
        }
        else
        {
            // Without a lobby, the first login starts the world.
            UnpauseServer();
        }
#pragma warning restore

        if (UserHandle.Length == 0)
        {
            UserHandle = m_UserHandle;
        }

        // Sends the server's match id to the sender so its metrics line up.
        NetworkManager.RPC(networkView, "RPCMatch", info.sender, MetricsAPI.s_MatchID);

        LoginParameters parameters = new LoginParameters();
        parameters.uid = uid;
        parameters.sessionID = sessionID;
        parameters.token = token;
        parameters.UserHandle = UserHandle;
        parameters.ShipType = ShipType;
        parameters.ShipSkinType = ShipSkinType;
        parameters.Perk1 = Perk1;
        parameters.Perk2 = Perk2;
        parameters.Boost1 = Boost1;
        parameters.Boost2 = Boost2;
        parameters.Tech = TechString;
        parameters.WeaponType = WeaponType;
        parameters.WeaponSkinType = WeaponSkinType;
        parameters.AvatarType = AvatarType;
        parameters.AvatarSkinType = AvatarSkinType;
        parameters.Team = Team;
        parameters.ShipMasteryLevel = ShipMasteryLevel;
        parameters.WeaponMasteryLevel = WeaponMasteryLevel;
        parameters.ShipTier = ShipTier;
        parameters.ForgeLoadout = ForgeLoadout;
        parameters.player = info.sender;
        parameters.Platform = Platform;

        // Continues asynchronously. Login finishes once the user record is available.
        StartCoroutine(RetrieveUserRecord(parameters));
    }

    [UnityEngine.RPC]
    private void RPCMatch(long MatchID)
    {
        Debug.Log("(RPC) Setting Metrics Match ID: " + MatchID);

        // This sets the matchID as appropriate, which then should be tied to the results we send to the lobbyserver
        MetricsAPI.SetMatchID(MatchID);
    }

    private void UnpauseServer()
    {
        // Restores the recorded time scale only if the world is paused, and cancels any pause
        // still scheduled.
        if (Time.timeScale == 0.0f)
        {
            Debug.Log("Server unpaused");
            CancelInvoke("PauseGameWorld");
            Time.timeScale = m_OriginalTimeScale;
        }

        if (m_PlayerList != null)
        {
            foreach (PlayerNode node in m_PlayerList)
            {
                // Save time by putting bot into game immediately after world starts loading up, since he's taking time to find a target, which he can do while loading
                if ((node.m_IsBot || node.IsDisconnected()) && node.m_SpawnedObject == null)
                {
                    // Bots and disconnected players without a ship are set to spawn 1 second
                    // later, which CheckPlayers carries out.
                    node.m_ReadyForRespawnTime = Time.time + 1.0f; // Reflect that a tick passed while loading
                }
                // Every node's disconnect timer is reset here, so disconnect time counts from the
                // moment the match starts.
                node.ResetDisconnectTime();
            }
        }
        BroadcastPlayerCount();
    }

    [UnityEngine.RPC]
    public void RPCToClientLoggedIn(string UserName)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // The server sends the accepted handle, which may differ from the one the client asked
            // for.
            Messenger<string>.BroadcastToAllListeners("PlayerNameChanged", ref UserName);
        }
    }

    [UnityEngine.RPC]
    protected void RPCShowRespawnTimer(float SecondsUntilRespawn)
    {
        Debug.Log("RPCShowRespawnTimer time" + SecondsUntilRespawn);
        // The server never shows this panel.
        if (!uLink.Network.isServerOrCellServer && (null != m_GameMode))
        {
            m_GameMode.ShowRespawnPanel(SecondsUntilRespawn);
        }
    }

    [UnityEngine.RPC]
    protected void RPCPing()
    {

    }

    [UnityEngine.RPC]
    protected void RPCUpdatedStats(byte[] PlayerStatsCompressed)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Reverses the sender's steps: CLZF2 decompression, UTF-8 decoding, then the JSON
            // string is handed to UpdatedStatsString listeners.
            byte[] PlayerStatsDecompressed = CLZF2.Decompress(PlayerStatsCompressed);
            string PlayerStatsString = System.Text.Encoding.UTF8.GetString(PlayerStatsDecompressed);
            Messenger<string>.BroadcastToAllListeners("UpdatedStatsString", ref PlayerStatsString);
        }
    }

    [UnityEngine.RPC]
    private void RPCPlayDepotFX(float x, float y)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            // Replays the deposit effect locally. The client's SendDepositEffect listener hears
            // this too, but it only sends on the server.
            Messenger<float,float>.BroadcastToAllListeners("ScrapDepoted", ref x, ref y);
        }
    }

    [UnityEngine.RPC]
    protected void RPCCheckVersionNumber(string ServerNetworkVersionNumber)
    {
        // Server only. It ignores this RPC.
        if (uLink.Network.isServerOrCellServer)
            return;
        // A mismatch disconnects the client and shows a banner. A match sends the login.
        if (ServerNetworkVersionNumber != m_NetworkCheckVersion)
        {
            uLink.Network.Disconnect();
            string message = "Version does not match server version.";
            Debug.LogError( message + "(" + m_NetworkCheckVersion + "," + ServerNetworkVersionNumber + ")" );
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ShowStatusBannerMessage, ref message);
        }
        else
        {
            int ShipSkinType = 0;
            Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref ShipSkinType);

            int ShipType = 0;
            Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ShipType);

            // uid starts as the listen port and stays that value if no GetLoginInfo listener fills
            // it in. The handle falls back to Anonymous followed by that uid.
            long uid = uLink.Network.listenPort;
            string sessionID = String.Empty;
            string token = String.Empty;

            Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref uid, ref sessionID, ref token);

            QuavaVoAPIModels.UserRecord tempUser = null;
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref tempUser);
            m_UserHandle = (null != tempUser) ? tempUser.Handle : "Anonymous" + uid;

            int preferredPerkIndex0 = -1;
            int preferredPerkIndex1 = -1;
            int preferredBoostIndex0 = -1;
            int preferredBoostIndex1 = -1;
            // Perk and boost preferences come from the offline player node when one exists, and
            // are -1 otherwise.
            PlayerNode offlineNode = null;
            Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlineNode);
            if (null != offlineNode)
            {
                preferredPerkIndex0 = offlineNode.m_Perks[0].Index;
                preferredPerkIndex1 = offlineNode.m_Perks[1].Index;
                preferredBoostIndex0 = offlineNode.m_Boosts[0].Index;
                preferredBoostIndex1 = offlineNode.m_Boosts[1].Index;
            }

            // Everyone is client login now, not just the user with the eid
            NetworkManager.RPC(networkView, "RPCClientLogin", RPCMode.Server, uid, MetricsAPI.s_SessionID, sessionID, m_UserHandle,
                ShipType, ShipSkinType,
                preferredPerkIndex0, preferredPerkIndex1, preferredBoostIndex0, preferredBoostIndex1,
                PlatformExtraInfo.GetPlatform(true));
        }
    }

    [UnityEngine.RPC]
    private void RPCSetUpClientPOIManager(uLink.NetworkViewID POIManagerViewID)
    {
        // Connects the client to the server's POI manager through the view ID the server
        // allocated.
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected))
        {
            POIManager.SetUpNetworkedPOIManagerGameObject(POIManagerViewID);
        }
    }

    [UnityEngine.RPC]
    private void UpdatePlayerName(long playerToChangeID, string newName)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }

        // Renames every node with the uid.
        foreach (PlayerNode node in m_PlayerList)
        {
            if (node.Metrics.EndAccountID == playerToChangeID)
            {
                node.Metrics.Handle = newName;
            }
        }
    }

    public void AddPlayer(ref uLink.NetworkViewID viewID, ref Vector3 location, LoginParameters Params, PlayerNode PlayNodeExisting, SpawnerNode spawner = null)
    {
        // Refuses to add a second player on a ship view ID some node already owns.
        if( DoesViewIDExist( viewID ) )
        {
            Debug.LogWarning( "AddPlayer Already had a player:" + viewID + ", " + Params.player );
            return;
        }

        Spawnable ship = null;
        // The ship prefab comes from the ShipType index. Without one, nothing is added.
        Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref Params.ShipType, ref ship);
        if (null == ship)
        {
            Debug.LogError("Couldn't get a ship prefab (Type " + Params.ShipType + ") - missing a Prefab_ShipList in scene?");
            return;
        }

        // Gather the player to respawn
        PlayerNode playerNode = null;

        // if we were given a disconnected player to "reconnect" to, then reuse his PlayerNode
        if (PlayNodeExisting != null)
        {
            // A reclaimed node is reattached to the spawner and gets the newest perks, boosts,
            // tech and forge loadout. Its stats and metrics are kept.
            playerNode = PlayNodeExisting;
            playerNode.m_SpawnedObject = spawner;
            playerNode.m_Perks[0].Index = Params.Perk1;
            playerNode.m_Perks[1].Index = Params.Perk2;
            playerNode.m_Boosts[0].Index = Params.Boost1;
            playerNode.m_Boosts[1].Index = Params.Boost2;
                        
            playerNode.UpdateTechLoadout(Params.Tech);
            playerNode.UpdateForgeLoadout(Params.ForgeLoadout);

            if (uLink.Network.isServerOrCellServer)
            {
                playerNode.m_NetworkPlayer = Params.player;
            }
            playerNode.UpdatePerkCooldownsOnRespawn();
        }
        // if we've been given a specific view ID, then this request is coming from a remote connect, which means we're a server
        else if (uLink.Network.isServerOrCellServer || viewID != m_MyViewID)
        {
            // A fresh node for a remote player, or any player on the server.
            playerNode = new PlayerNode();
            
            // Figure out this member's index on the team
            int AddMemberNumber = 1;

            // Check how man team members we currently have
            foreach (PlayerNode checkForTeamMembers in m_PlayerList)
            {
                if (checkForTeamMembers.Metrics.Team == Params.Team && !checkForTeamMembers.m_IsMe)
                {
                    ++AddMemberNumber;
                }
            }
            playerNode.m_TeamIndex = AddMemberNumber;
            // fall through to get more info from Params
        }
        else
        {
            // The local player reuses its offline node when one exists, with loadout levels reset.
            Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
            if( null == playerNode )
            {
                playerNode = new PlayerNode();
            }
            playerNode.ResetLoadoutLevels();
        }

        // Fresh nodes, local ones included, take every field from the login parameters.
        if (PlayNodeExisting == null)
        {
            playerNode.m_SpawnedObject = spawner;
            playerNode.Metrics.EndAccountID = Params.uid;
            playerNode.Metrics.Handle = Params.UserHandle;
            Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref Params.ShipType, ref playerNode.Metrics.ShipOptionID );
            playerNode.Metrics.ShipType = Params.ShipType;
            playerNode.Metrics.SkinType = Params.ShipSkinType;
            Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref Params.WeaponType, ref playerNode.Metrics.WeaponOptionID );
            playerNode.Metrics.WeaponType = Params.WeaponType;
            playerNode.Metrics.WeaponSkinType = Params.WeaponSkinType;
            playerNode.Metrics.AvatarType = Params.AvatarType;
            playerNode.Metrics.AvatarSkinType = Params.AvatarSkinType;
            playerNode.m_Perks[0].Index = Params.Perk1;
            playerNode.m_Perks[1].Index = Params.Perk2;
            playerNode.m_Boosts[0].Index = Params.Boost1;
            playerNode.m_Boosts[1].Index = Params.Boost2;
            playerNode.UpdateTechLoadout(Params.Tech);
            playerNode.UpdateForgeLoadout(Params.ForgeLoadout);
            playerNode.Metrics.Team = Params.Team;
            playerNode.Metrics.ShipMasteryLevel = Params.ShipMasteryLevel;
            playerNode.Metrics.WeaponMasteryLevel = Params.WeaponMasteryLevel;
            playerNode.Metrics.ShipTier = Params.ShipTier;

            // If this machine is the server, send out a message to all clients to update about this spawn
            if (uLink.Network.isServerOrCellServer)
            {
                playerNode.m_NetworkPlayer = Params.player;
                playerNode.m_ReadyForRespawnTime = 0.0f;

                // If the parameters here don't have the team, like a bot, it will be filled in here
                Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref playerNode);
                // The team chosen by NewPlayerCreated listeners is copied back, because Params
                // travels with the ship and sets its team.
                Params.Team = playerNode.Metrics.Team;
            }
        }

        if (uLink.Network.isServerOrCellServer)
        {
            // NOTE - THIS SAME CODE MUST BE REPLICATED ON THE CLIENT WHERE THE CELL SERVER LEAVES OFF
            if (Vector3.zero == location)
            {
                // A zero location means "choose one". GetValidSpawnPosition listeners start from
                // (2, 0, 0) and may move it using the team.
                location = new Vector3(2.0f, 0.0f, 0.0f);
                Messenger<Vector3, int>.BroadcastToAllListeners("GetValidSpawnPosition", ref location, ref playerNode.Metrics.Team);
            }

            // Ships spawned at x of 0 or more face the other way. For example, x = 40 gives a 180
            // degree turn about z.
            Quaternion startRotation = (location.x >= 0) ? Quaternion.Euler(0, 0, 180) : Quaternion.identity;

            // instantiate the ship on the Network
            Spawnable shipInstance = uLink.Network.Instantiate<Spawnable, LoginParameters>(ship, location, startRotation, 0, Params);

            // Links the instance to its prefab, so OnGetPrefabIndex can resolve it even without
            // "(Clone)" in the name.
            PrefabPointer.SetPrefab( shipInstance.gameObject, ship.gameObject ); // connect prefab reference, as the NetworkView is helpful in mapping back to prefabs for stats

            shipInstance.m_Team = Params.Team;
            shipInstance.OnSpawned(gameObject);

            // Tell the new PlayerNode about the Ship Instance that we just spawned
            viewID = shipInstance.networkView.viewID;
            // The ship's view ID is written back to the caller's viewID, and a new spawner entry
            // holds the ship.
            playerNode.m_SpawnedObject = new SpawnerNode();
            playerNode.m_SpawnedObject.m_ShipInstance = shipInstance;
            playerNode.m_SpawnedObject.m_NView = shipInstance.networkView;

            QuavaVoAPIModels.UserRecord user = null;
            Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref Params.uid, ref user);
            // Account level, rating and platform id come from the cached user record when it is
            // loaded.
            if (null != user)
            {
                playerNode.Metrics.AccountLevel = user.Lvl;
                playerNode.Metrics.Rating = user.Rating;
                playerNode.Metrics.PlatformUserID = user.PlatformUserID;
            }

            // Session and token are stored only when the login carried a token. Rejected logins
            // carry an empty string, which still counts.
            if (null != Params.token)
            {
                playerNode.Metrics.SessionID = Params.sessionID;
                playerNode.m_AuthToken = Params.token;
            }

            // For humans, the bot prefix is the translated Misc_Bot text in parentheses. It is
            // added while a bot controls the ship and stripped otherwise. Clients are sent the new
            // name unless an already-prefixed name stays as it is.
            if (playerNode.m_IsBot == false)
            {
                string playerName = playerNode.Metrics.Handle;
                string botPrefix = string.Format( "({0})", LocalizationManager.Translate( "Misc_Bot" ) );
                if (playerNode.m_IsPlayerUnderBotControl)
                {
                    if (playerName.StartsWith(botPrefix) == false)
                    {
                        playerName = botPrefix + playerName;
                        NetworkManager.RPC(networkView, "UpdatePlayerName", RPCMode.Others, playerNode.Metrics.EndAccountID, playerName);
                    }
                }
                else
                {
                    if (playerName.StartsWith(botPrefix))
                    {
                        playerName = playerName.Remove(0, botPrefix.Length);
                    }
                    NetworkManager.RPC(networkView, "UpdatePlayerName", RPCMode.Others, playerNode.Metrics.EndAccountID, playerName);
                }
            }
        }
        else
        {
            // On a client, a spawn means the player is connected.
            playerNode.SetDisconnected(false);
        }

        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
        {
            // All clients can disable this
            Collector collector = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Collector>();
            // Connected clients remove the Collector. Otherwise, as on the server, ScrapPool and
            // every EnergyPool send network updates.
            if (null != collector)
            {
                Destroy( collector );
            }
        }
        else
        {
            ScrapPool scrapPool = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<ScrapPool>();
            if (null != scrapPool)
            {
                scrapPool.SetDoNetworkUpdates();
            }
            EnergyPool[] pools = playerNode.m_SpawnedObject.m_ShipInstance.GetComponents<EnergyPool>();
            if (pools.Length > 0)
            {
                foreach(EnergyPool pool in pools)
                {
                    pool.SetDoNetworkUpdates();
                }
            }
        }

        // Ships that are not the local player lose input handling. Clients also remove Player and
        // AchievementLoader, and tint the ship red when its team differs from the local ship's
        // team or the local node cannot be found.
        if (viewID != m_MyViewID)
        {
            playerNode.m_IsMe = (false);

            InputHandler inputHandler = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<InputHandler>();
            if (null != inputHandler)
            {
                Destroy(inputHandler);
            }

            if (!uLink.Network.isServerOrCellServer)
            {
                // All clients can disable this
                Player player = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<Player>();
                if (null != player)
                {
                    Destroy(player);
                }
                AchievementLoader loader = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<AchievementLoader>();
                if (null != loader)
                {
                    Destroy(loader);
                }
            }

            if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
            {
                int team = -1;
                playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast( "GetTeam", ref team, true );
                
                PlayerNode myNode = GetPlayerNodeFromID(m_MyViewID);
                if(null == myNode || myNode.Metrics.Team != team)
                {
                    Color EnemyColor = Color.red;
                    playerNode.m_SpawnedObject.m_ShipInstance.BroadcastMessage("OnChangeMaterialColor", EnemyColor, SendMessageOptions.DontRequireReceiver);
                }
            }
        }
        else if (!uLink.Network.isServerOrCellServer)
        {
            // The local ship is flagged as this client's own, and the local team is announced.
            playerNode.m_IsMe = (true);
            NetworkHints net = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<NetworkHints>();
            if (null != net)
            {
                net.SetIsLocalClient(true);
            }

            Messenger<int>.BroadcastToAllListeners("SetLocalTeam", ref playerNode.Metrics.Team);
        }

        bool serverShouldAddPlayer = false;
        // Fresh nodes, and reclaimed nodes no longer in the list, are added. Only those count as
        // new for the connection announcement at the end.
        if (PlayNodeExisting == null || !m_PlayerList.Contains(playerNode))
        {
            m_PlayerList.Add(playerNode);
            serverShouldAddPlayer = true;
        }

        // Inform all clients of the new player
        Messenger<PlayerNode>.BroadcastToAllListeners("PlayerSpawned", ref playerNode);

        // Update the shipInstance with stats right from his PlayNode
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetPlayerNode", ref playerNode, true);

        // Update the shipInstance with stats from the login
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("RestoreStats", ref playerNode, true);    // needed to restore stats and cooldowns from player node (and or previous played match, if it's storing stats),
        // The ship gets its node, then restored stats and cooldowns, then cosmetic choices and
        // tier from the login.
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetUserShipSkinType", Params.ShipSkinType);
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetUserAvatarType", Params.AvatarType);
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetUserAvatarSkinType", Params.AvatarSkinType);
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetUserWeaponType", Params.WeaponType);
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.Broadcast("SetUserWeaponSkinType", Params.WeaponSkinType);
        playerNode.m_SpawnedObject.m_ShipInstance.gameObject.BroadcastMessage("SetUserShipTier", Params.ShipTier, SendMessageOptions.DontRequireReceiver);

        // Update the gui
        Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref playerNode);

        // if this is getting added at the server level, then send the server port code to Epic
        if (uLink.Network.isServerOrCellServer && serverShouldAddPlayer)
        {
            // true tells PlayerConnectionAnnounce listeners this is a connection. DisconnectPlayer
            // sends false.
            bool alreadyConnected = true;
            Messenger<string, long, bool>.BroadcastToAllListeners("PlayerConnectionAnnounce", ref Params.UserHandle, ref Params.uid, ref alreadyConnected );
        }
    }

    public void SendPlayerListingOverChat()
    {
        // One chat line per node handle, posted through the ChatManager on this object.
        foreach (object obj in m_PlayerList)
        {
            string chatNameString = (obj as PlayerNode).Metrics.Handle;
            GetComponent<ChatManager>().addGameChatMessage(chatNameString);
        }
    }

    public void SendFPSOverChat()
    {
        string chatFpsString = "FPS: " + m_FPS;
        GetComponent<ChatManager>().addGameChatMessage(chatFpsString);
    }

    public void SendIPAddressOverChat()
    {
        string chatServerIPString = "???";
        // Uses the same "Server: " text as the test hook.
        OnGetServerIPString(ref chatServerIPString);
        GetComponent<ChatManager>().addGameChatMessage(chatServerIPString);
    }

    public void SetMyViewID(uLink.NetworkViewID NViewID)
    {
        Debug.Log("received my view ID for new ship " + NViewID);
        // AddPlayer and the ping hook find the local player through this value.
        m_MyViewID = NViewID;
    }

    public bool GetLowestLevelPlayer(ref int LowestLevel)
    {
        // Disconnected nodes are skipped. It returns false, with LowestLevel left at int.MaxValue,
        // when no connected node exists.
        LowestLevel = int.MaxValue;
        bool HasAnyLevel = false;
        foreach (PlayerNode playerNode in m_PlayerList)
        {
            if (true == playerNode.IsDisconnected())
            {
                continue;
            }

            if (playerNode.Metrics.Level < LowestLevel)
            {
                LowestLevel = playerNode.Metrics.Level;
                HasAnyLevel = true;
            }
        }
        return HasAnyLevel;
    }

    public void SendCPDestroyedRPC( int spawnerID )
    {
        // Reports the destroyed spawner id to every client.
        NetworkManager.RPC(networkView, "CPSDstryd", RPCMode.Others, spawnerID );
    }

    [UnityEngine.RPC]
    protected void CPSDstryd( int spawnerID )
    {
        // Has no role check, so it runs on whichever peer receives it.
        CapturePointShield.OnCapturePointShieldDestroyed(spawnerID);
    }

    public void SendNetherDemonProgressupdate( int teamID, float current, float max )
    {
        // Sends a team's current and maximum progress to every client.
        NetworkManager.RPC(networkView, "SNDPU", RPCMode.Others, teamID, current, max);
    }
        
    [UnityEngine.RPC]
    protected void SNDPU(int teamID, float currentValue, float maxValue)
    {
        // Like CPSDstryd, it runs wherever it is received.
        Messenger<int, float, float>.BroadcastToAllListeners("NetherDemonProgressUpdate", ref teamID, ref currentValue, ref maxValue);
    }

    public void SendChargesUpdated(int newCharges, PlayerNode playerToUpdate)
    {
        // Only nodes with a live connection are told. Bots and placeholders are skipped.
        if (null != playerToUpdate && playerToUpdate.m_NetworkPlayer != uLink.NetworkPlayer.unassigned)
        {
            NetworkManager.RPC(networkView, "ChargesUpdated", playerToUpdate.m_NetworkPlayer, newCharges);
        }
    }

    [UnityEngine.RPC]
    protected void ChargesUpdated(int newCharges)
    {
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
        {
            // Client side. The new count goes to ChargesUpdated listeners.
            Messenger<int>.BroadcastToAllListeners("ChargesUpdated", ref newCharges);
        }
    }

    //--------interrupt function fromserver 
    public void SendLoadoutInterrupt(uLink.NetworkViewID ownerID, int hardpointsIndex, int childSlotIndex)
    {
        // Both indices are sent as short, so they must fit in 16 bits. A negative hardpoint index
        // or an unassigned owner sends nothing.
        if (hardpointsIndex >= 0 && ownerID != uLink.NetworkViewID.unassigned)
        {
            NetworkManager.RPC(networkView, "LI", RPCMode.Others, ownerID, (short)hardpointsIndex, (short)childSlotIndex);
        }
    }

    [UnityEngine.RPC]
    protected void LI( uLink.NetworkViewID ownerID, short HardpointSlotIndex, short ChildLoadoutIndex)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }

        GameObject shipObj = null;
        // Resolves the ship through m_SpawnedObjects. An unknown view ID ends the call.
        Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref ownerID, ref shipObj);
        if (null == shipObj)
        {
            return;
        }

        Hardpoints ship = shipObj.GetComponent<Hardpoints>();
        if (null != ship)
        {
            // Picks the hardpoint slot, then its child loadout. Interrupt runs only if both exist.
            Loadout loadout = ship.GetLoadout(HardpointSlotIndex);
            if( null != loadout)
            {
                loadout = loadout.GetLoadoutByChildIndex(ChildLoadoutIndex);
            }
            if ( null != loadout )
            {
                loadout.Interrupt();
            }
        }
    }

    // Ship decloak function from server
    public void SendClientDecloak(GameObject obj, LoadoutCloak.ECloakType type, bool checkCloakStatus = true)
    {
        if (!uLink.Network.isServerOrCellServer)
            return;

        // By default, a ship that still reports itself cloaked on the server is not decloaked on
        // clients.
        if (checkCloakStatus)
        {
            bool cloaked = false;
            Messenger<bool>.Broadcast(obj, "GetIsCloaked", ref cloaked, true);
            if (cloaked)
                return;
        }



        uLink.NetworkView nView = obj.GetComponent<uLink.NetworkView>();
        uLink.NetworkViewID viewID = (null != nView) ? nView.viewID : uLink.NetworkViewID.unassigned;

        // Objects without a NetworkView cannot be named to clients, so nothing is sent.
        if (viewID != uLink.NetworkViewID.unassigned)
        {
            NetworkManager.RPC(networkView, "RPCDecloak", RPCMode.Others, viewID, (short)type);
        }
    }

    [UnityEngine.RPC]
    protected void RPCDecloak(uLink.NetworkViewID ownerID, short decloakType)
    {
        if (!uLink.Network.isClient || (uLink.Network.status != uLink.NetworkStatus.Connected) )
        {
            return;
        }

        GameObject shipObj = null;
        Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref ownerID, ref shipObj);
        // The client acts only if its copy of the ship is still cloaked, so a repeated decloak
        // does nothing.
        if (null != shipObj)
        {
            bool cloaked = false;
            Messenger<bool>.Broadcast(shipObj, "GetIsCloaked", ref cloaked, true);
            if (cloaked)
            {
                shipObj.BroadcastMessage("OnDecloak", (LoadoutCloak.ECloakType)decloakType, SendMessageOptions.DontRequireReceiver);
            }
        }
    }

    public void SendAllPlayersStatsToClient(PlayerNode ClientPlayerNode)
    {
        // Sends a full snapshot to one connected client. It also resets the shared timer, so
        // CheckPlayers' next snapshot waits another 5 seconds.
        if (ClientPlayerNode == null || ClientPlayerNode.m_NetworkPlayer.isConnected == false)
        {
            return;
        }

        List<string> playerStats = new List<string>();

        m_LastStatsSendTime = Time.time;

        foreach (PlayerNode playerNode in m_PlayerList)
        {
            playerStats.Add(playerNode.SerializeStats());
        }

        if (playerStats.Count > 0)
        {
            string playerStatsJson = JsonWrapper.Serialize(playerStats);
            byte[] playerStatsBytes = Encoding.UTF8.GetBytes(playerStatsJson);
        
            byte[] playerStatsCompressed = CLZF2.Compress(playerStatsBytes);
            NetworkManager.RPC(networkView, "RPCUpdatedStats", ClientPlayerNode.m_NetworkPlayer, playerStatsCompressed);
        }
    }

    private void CheckPlayers()
    {
        ArrayList nodesToRemove = new ArrayList();
        // A full snapshot goes out when more than 5 seconds have passed since the last one.
        bool sendStatsUpdates = (Time.time - m_LastStatsSendTime) > 5.0f; // 5 seconds is a config option for a 'full' stats snapshot
        List<string> playerStats = new List<string>();

        foreach (object obj in m_PlayerList)
        {
            PlayerNode entry = obj as PlayerNode;

            // A connected, human, non-bot-controlled node with no connection is set to
            // disconnected.
            if (entry.m_IsPlayerUnderBotControl == false && entry.IsDisconnected() == false && entry.m_IsBot == false && entry.m_NetworkPlayer == uLink.NetworkPlayer.unassigned)
            {
                Debug.LogError("Had unassigned Network Player without disconnect flag (" + entry.Metrics.Handle + ")/(" + entry.Metrics.EndAccountID + ")");
                entry.SetDisconnected(true);
            }

            // A node whose respawn time has come is respawned through AddPlayerToServer, using
            // login parameters rebuilt from the node. The timer is cleared first, so the node is
            // not picked again on the next pass.
            if (entry.m_ReadyForRespawnTime > 0 && entry.m_ReadyForRespawnTime <= Time.time)
            {
                entry.m_ReadyForRespawnTime = 0;
                uLink.NetworkPlayer newPlayer = entry.m_NetworkPlayer;

                AddPlayerToServer(entry, new LoginParameters()
                {
                    uid = entry.Metrics.EndAccountID,
                    UserHandle = entry.Metrics.Handle,
                    player = newPlayer,
                    ShipType = entry.Metrics.ShipType,
                    ShipSkinType = entry.Metrics.SkinType,
                    WeaponType = entry.Metrics.WeaponType,
                    WeaponSkinType = entry.Metrics.WeaponSkinType,
                    AvatarType = entry.Metrics.AvatarType,
                    AvatarSkinType = entry.Metrics.AvatarSkinType,
                    Perk1 = entry.m_Perks[0].Index,
                    Perk2 = entry.m_Perks[1].Index,
                    Boost1 = entry.m_Boosts[0].Index,
                    Boost2 = entry.m_Boosts[1].Index,
                    Team = entry.Metrics.Team,
                    Tech = entry.SerializeTech(),
                    ShipMasteryLevel = entry.Metrics.ShipMasteryLevel,
                    WeaponMasteryLevel = entry.Metrics.WeaponMasteryLevel,
                    ShipTier = entry.Metrics.ShipTier,
                    ForgeLoadout = entry.GetForgeLoadout()
                }, null, !entry.m_LoggedInWhileRespawn);

                // AlreadyLoggedIn is passed as the opposite of m_LoggedInWhileRespawn, so a player
                // who reconnected mid-respawn gets the full welcome sync once. The flag is then
                // cleared.
                entry.m_LoggedInWhileRespawn = false;
            }
            
            if (sendStatsUpdates)
            {
                playerStats.Add(entry.SerializeStats());
            }
        }

        if (nodesToRemove.Count > 0)
        {
            foreach (object obj in nodesToRemove)
            {
                PlayerNode nodeToRemove = obj as PlayerNode;
                Debug.Log("Removing inactive player:" + nodeToRemove.Metrics.Handle);
                nodeToRemove.Cleanup();
                m_PlayerList.Remove(nodeToRemove);
            }

            BroadcastPlayerCount();
        }

        // The snapshot is JSON encoded as UTF-8, compressed with CLZF2, and sent to every client,
        // where RPCUpdatedStats reverses it.
        if (playerStats.Count > 0)
        {
            string playerStatsJson = JsonWrapper.Serialize(playerStats);
            byte[] playerStatsBytes = Encoding.UTF8.GetBytes(playerStatsJson);
            byte[] playerStatsCompressed = CLZF2.Compress(playerStatsBytes);

            NetworkManager.RPC(networkView, "RPCUpdatedStats", RPCMode.Others, playerStatsCompressed);
        }

        if (sendStatsUpdates)
        {
            m_LastStatsSendTime = Time.time;
        }

        //Finish adding any players that were loading
        foreach (KeyValuePair<long, PendingPlayerContainer> item in m_PendingPlayers)
        {
            // Queued players with a live connection are finished. The table is then cleared,
            // dropping any whose connection has gone.
            if (item.Value.Params.player.isConnected)
            {
                FinishPlayerToServer(item.Value, m_MyViewID);
            }
        }
        m_PendingPlayers.Clear();
    }

    private void ApplyPreExistingShipUpgrades(PlayerNode entry, GameObject Ship)
    {
        Stats PlayerStats = Ship.GetComponent<Stats>();
        Hardpoints StoredShipHardpoints = Ship.GetComponent<Hardpoints>();
        // Needs both Hardpoints and Stats on the ship, otherwise nothing is applied.
        if (null != StoredShipHardpoints && null != PlayerStats)
        {
            // Apply loadout upgrades
            for (int i = StoredShipHardpoints.GetLoadout(0).GetUpgradeLevel(); i < entry.Metrics.Loadout0; ++i)
            {
                // Each loop upgrades from the ship's current level up to the stored level. For
                // example, a ship at 1 with a stored 3 gets two upgrades.
                StoredShipHardpoints.UpgradeLoadout(0, false);
            }
            for (int i = StoredShipHardpoints.GetLoadout(1).GetUpgradeLevel(); i < entry.Metrics.Loadout1; ++i)
            {
                StoredShipHardpoints.UpgradeLoadout(1, false);
            }
            for (int i = StoredShipHardpoints.GetLoadout(2).GetUpgradeLevel(); i < entry.Metrics.Loadout2; ++i)
            {
                StoredShipHardpoints.UpgradeLoadout(2, false);
            }
            for (int i = StoredShipHardpoints.GetLoadout(3).GetUpgradeLevel(); i < entry.Metrics.Loadout3; ++i)
            {
                StoredShipHardpoints.UpgradeLoadout(3, false);
            }

            // Apply ship upgrade
            for (int i = StoredShipHardpoints.m_ShipUpgradePackagePrefab.GetUpgradeLevel(); i < entry.Metrics.ShipLevel; ++i)
            {
                // The ship package is replayed the same way up to the stored ShipLevel.
                StoredShipHardpoints.UpgradeShipUpgradePackage(false);
            }
        }
    }

    private void FinishPlayerRespawn(PlayerNode entry)
    {
        // Inform local UI
        GameObject newPlayer = entry.m_SpawnedObject.m_ShipInstance.gameObject;
        // Stored upgrades are applied before energy is filled, so the fill uses the upgraded
        // capacities.
        ApplyPreExistingShipUpgrades(entry, entry.m_SpawnedObject.m_ShipInstance.gameObject);
        Messenger<GameObject>.Broadcast(newPlayer, "CompletelyFillEnergy", ref newPlayer);
        Messenger<GameObject>.BroadcastToAllListeners("PlayerRespawned", ref newPlayer);
        // Metrics record the respawn last.
        entry.Metrics.Respawn();
    }

    private void PrintPlayerList()
    {
        // Debug dump of each node's handle, connection, spawner entry, ready time and local flag.
        Debug.Log("Player list has:" + m_PlayerList.Count);
        int cnt = 0;
        foreach (object obj in m_PlayerList)
        {
            PlayerNode entry = obj as PlayerNode;
            Debug.Log("Player:" + cnt + ", " + entry.Metrics.Handle + ", " + entry.m_NetworkPlayer + ", " + entry.m_SpawnedObject + ", " + entry.m_ReadyForRespawnTime + ", " + entry.m_IsMe);
            ++cnt;
        }
    }

    private void BroadcastPlayerCount()
    {
        int numOfAlivePlayerNodes;
        // An empty list reports -1, which tells "no nodes" apart from "all disconnected" (0). For
        // example, 3 nodes with 1 disconnected report 2.
        if (m_PlayerList.Count == 0)
        {
            numOfAlivePlayerNodes = -1;
        }
        else
        {
            numOfAlivePlayerNodes = 0;

            foreach (PlayerNode entry in m_PlayerList)
            {
                if (!entry.IsDisconnected())
                {
                    ++numOfAlivePlayerNodes;
                }
            }
        }

        Messenger<int>.BroadcastToAllListeners("PlayersConnected", ref numOfAlivePlayerNodes);
    }

    private IEnumerator RetrieveUserRecord(LoginParameters Params)
    {
        long endAccountID = Params.uid;

        QuavaVoAPIModels.UserRecord user = null;
        // With the account already cached, login finishes at once. Otherwise the request is parked
        // and a load is started.
        Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref Params.uid, ref user);
        
        if (null == user)
        {
            // if the login param is already in this array, this will just "refresh" it with the most current param
            if (m_PendingLogins.ContainsKey(endAccountID))
            {
                // A repeat login for the same uid replaces the parked parameters, so the newest
                // ones are used.
                m_PendingLogins[endAccountID] = Params;
            }
            else
            {
                m_PendingLogins.Add(endAccountID, Params);
            }

            QuavaVoAPIModels.LoadAccountFlags loadFlags = new QuavaVoAPIModels.LoadAccountFlags(false, false)
            {
                Options = true,
                Masteries = true,
                Disciplines = true,
                Platform = Params.Platform
            };

            // Asks for options, masteries and disciplines for the player's platform.
            // OnUserRecordRetrieved resumes the login.
            Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners("DrameLor:LoadAccount", ref endAccountID, ref loadFlags);
        }
        else
        {
            FinishLogin( Params );
        }

        // All the work runs before this single yield, so it happens synchronously inside
        // StartCoroutine.
        yield return null;
    }

    protected void OnUserRecordRetrieved(ref long endAccountID)
    {
        // Only uids with a parked login are finished. The entry is removed after FinishLogin runs.
        if (m_PendingLogins.ContainsKey(endAccountID))
        {
            FinishLogin( m_PendingLogins[ endAccountID ] );
            m_PendingLogins.Remove( endAccountID );
        }
    }

    protected void FinishLogin( NetworkObject.LoginParameters Params )
    {
        PlayerNode playerNode = null;
        if (Params.uid > 0)
        {
            bool invalidUser = false;

            // Server Level Protection Against Players Sneaking Past Ban, Etc
            if (Params.UserHandle.Length > 0)
            {
                // A second login for the same uid is handled here. A disconnected node is
                // reclaimed, and a connected one makes the new login invalid.
                playerNode = GetPlayerNodeFromUserID( Params.uid );
                if (null != playerNode)
                {
                    if (playerNode.IsDisconnected())
                    {
                        Debug.Log("Found disconnected user");
                        if ((playerNode.m_SpawnedObject != null) && (null != playerNode.m_SpawnedObject.m_ShipInstance))
                        {
                            // The bot-driven ship is removed silently and its AI control
                            // destroyed, so the player takes over cleanly.
                            playerNode.m_SpawnedObject.m_ShipInstance.Broadcast("PrepareForSilentDeath");
                            uLink.Network.Destroy( playerNode.m_SpawnedObject.m_ShipInstance.gameObject );
                            AIControl aiController = playerNode.m_SpawnedObject.m_ShipInstance.GetComponent<AIControl>();
                            if (aiController)
                            {
                                Destroy(aiController);
                            }

                            playerNode.m_IsPlayerUnderBotControl = false;
                        }
                        playerNode.SetDisconnected(false);
                        playerNode.m_NetworkPlayer = Params.player;
                        playerNode.m_IsPlayerUnderBotControl = false;

                        // Restart respawn timer in case they logged back in while in the middle of a respawn
                        if (playerNode.m_ReadyForRespawnTime != 0)
                        {
                            // A player who returns mid-respawn has the remaining time shown, and
                            // CheckPlayers does the full welcome when the ship spawns.
                            playerNode.m_LoggedInWhileRespawn = true;
                            NetworkManager.RPC(networkView, "RPCShowRespawnTimer", Params.player, playerNode.m_ReadyForRespawnTime - Time.time);
                        }

                        // Ignore rest of login parameters and retain the values from original match.
                        Params.ShipType = playerNode.Metrics.ShipType;
                        // A reclaimed node keeps the selections from its original match. Client
                        // choices are ignored.
                        Params.ShipSkinType = playerNode.Metrics.SkinType;
                        Params.WeaponType = playerNode.Metrics.WeaponType;
                        Params.WeaponSkinType = playerNode.Metrics.WeaponSkinType;
                        Params.AvatarType = playerNode.Metrics.AvatarType;
                        Params.AvatarSkinType = playerNode.Metrics.AvatarSkinType;
                        Params.ShipMasteryLevel = playerNode.Metrics.ShipMasteryLevel;
                        Params.WeaponMasteryLevel = playerNode.Metrics.WeaponMasteryLevel;
                        Params.ShipTier = playerNode.Metrics.ShipTier;
                    }
                    else
                    {
                        Debug.Log("Invalid user due to already logged in UID that isn't disconnected, uid:" + Params.uid + ", name:" + Params.UserHandle);
                        invalidUser = true;
                    }
                }
            }
            else
            {
                Debug.Log("Invalid user due to null player name, uid:" + Params.uid);
                invalidUser			  = true;
            }

            if (invalidUser)
            {
                // A rejected login is stripped to uid 0 and the fallback handle.
                Params.uid			  = 0;
                Params.sessionID		  = 0;
                Params.token			  = string.Empty;
                Params.UserHandle	  = m_UserHandle;
            }
        }

        // Without a valid uid or connection, the login is refused. A live connection is closed,
        // and if an existing node for that uid is still connected, it is disconnected too, so a
        // duplicate login ends both sessions.
        if( Params.uid <= 0 || uLink.NetworkPlayer.unassigned == Params.player)
        {
            // Move this before AddPlayerToServer, as it destroys the old ship, which then broadcasts messages about dying, among other death indicators, which is wrong to send for a dupe login
            if (uLink.NetworkPlayer.unassigned != Params.player)
            {
                Debug.Log("Booting Previous Player On Login Overwrite (" + Params.uid + ")");
                uLink.Network.CloseConnection(Params.player, true);
            }

            if( null != playerNode && !playerNode.IsDisconnected() )
            {
                DisconnectPlayer( playerNode, false );
            }
        }
        else if( null == playerNode || playerNode.m_ReadyForRespawnTime == 0 )
        {
            try
            {
                long uid = Params.uid;
                Dictionary<int, QuavaVoAPIModels.UserOption> PlayerOptions = null;
                // Options are read from the account cache for this uid.
                Messenger<long, Dictionary<int, QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("DrameLor:GetSpecificUserOptions", ref uid, ref PlayerOptions);

                // Validate the tech loadouts on the server.  If we get sloppy, it can be a speedhack vector allowing you to use more tech than you're allowed or whatever.
                if (null != Params.Tech && Params.Tech.Length > 0 && null != m_TechProgression)
                {
                    // The client's tech string is deserialized, checked against m_TechProgression,
                    // and serialized again. A different result replaces both the login parameters
                    // and any existing node's loadout.
                    TechLoadout loadout = new TechLoadout();
                    loadout.Deserialize(Params.Tech);
                    loadout.Validate(m_TechProgression, uid);
                    string newLoadout = loadout.Serialize();
                    if (Params.Tech != newLoadout)
                    {
                        Params.Tech = newLoadout;
                        playerNode?.UpdateTechLoadout(newLoadout);
                    }
                }

                // A login with no node yet (no lobby list) gets its node from AddPlayerToServer below.
                playerNode?.UpdateForgeLoadout(Params.ForgeLoadout);

                // A muted account has its mute end date stored on the node.
                QuavaVoAPIModels.UserDiscipline disciplineMuted;
                if (null != playerNode && EndGamesAPIUtilities.GetUserDisciplined(uid, QuavaVoAPIModels.UserDiscipline.Action.MUTED, out disciplineMuted))
                {
                    playerNode.m_MutedUntil = new DateTime?(disciplineMuted.DisciplineEndDate);
                }

                // Get the "Honor" count for specific honors on entering a match - other honors locked for the match because they are tracked after the match
                if (null != playerNode)
                {
                    // Honor counts are read only when the node already exists.
                    playerNode.Metrics.HonorFriendly = EndGamesAPIUtilities.GetOptionCount(uid, (int)Constants.Options.HonorFriendly);
                    playerNode.Metrics.HonorHelpful =  EndGamesAPIUtilities.GetOptionCount(uid, (int)Constants.Options.HonorHelpful);
                    playerNode.Metrics.HonorOpponent = EndGamesAPIUtilities.GetOptionCount(uid, (int)Constants.Options.HonorOpponent);
                    playerNode.Metrics.HonorTeamwork = EndGamesAPIUtilities.GetOptionCount(uid, (int)Constants.Options.HonorTeamwork);
                }

                // FinishPlayerToServer runs now or later, depending on whether the world is
                // paused.
                AddPlayerToServer(playerNode, Params, PlayerOptions, false);
            }
            catch (Exception e)
            {
                // Any failure while adding disconnects the node, closes the connection, and skips
                // the success log.
                Debug.LogError("Exception In AddPlayerToServer: " + e.ToString());
                PlayerNode disconnectNode = GetPlayerNodeFromUserID(Params.uid);
                if (null != disconnectNode)
                {
                    DisconnectPlayer(disconnectNode, false);
                }

                if (uLink.NetworkPlayer.unassigned != Params.player)
                {

                    uLink.Network.CloseConnection(Params.player, true);
                }
                return;
            }

            Debug.Log("Got user: " + Params.uid + "," + Params.UserHandle);
        }
    }

    private void MatchConnectFailed()
    {
        Debug.Log("Match Connect Failed");
        // Resets the port, then returns the client to the start scene.
        m_ConnectPort = m_InitialPort;
        OnLeaveMatch();
    }

    private void KeepAlive()
    {
        // Pings the server while the match runs and the client is connected, and cancels itself
        // otherwise.
        if (m_GameMode.m_GameOver == false && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            NetworkManager.RPC(networkView, "RPCPing", RPCMode.Server);

        }
        else
        {
            CancelInvoke("KeepAlive");
            Debug.Log("Keep alive auto-dying");
        }
    }

    private int GetCachedPrefabIndexFromObject(GameObject ServerObject)
    {
        // Returns the prefab index stored on NetworkHints, or -1 when the object has none.
        NetworkHints NetHint = ServerObject.GetComponent<NetworkHints>();
        if ( null != NetHint)
        {
            return NetHint.GetPrefabIndex();
        }

        return -1;
    }

    private void CheckClientVersionNumber( ref uLink.NetworkPlayer PlayerToSendTo )
    {
        // Sends only to the one new connection.
        NetworkManager.RPC(networkView, "RPCCheckVersionNumber", PlayerToSendTo, m_NetworkCheckVersion);
    }

    private void SendDepositEffect( ref float x, ref float y )
    {
        // Only the server relays deposit effects to clients.
        if (uLink.Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "RPCPlayDepotFX", RPCMode.Others, x, y);
        }
    }

    private  void OnGetNoShipCollisionLayer(ref int NoShipCollisionLayer)
    {
        NoShipCollisionLayer = m_NoShipCollisionLayerInt;
    }

    private  void OnGetNoCollisionLayer(ref int NoCollisionLayer)
    {
        NoCollisionLayer = m_NoCollisionLayerInt;
    }

    private void SetUpServerPOIManager()
    {
        // The server allocates a fresh view ID for the POI manager, which SetUpClientPOIManager
        // later sends to each client.
        POIManager.SetUpNetworkedPOIManagerGameObject(uLink.Network.AllocateViewID());
    }

    private void SetUpClientPOIManager(uLink.NetworkPlayer ClientNetworkPlayer)
    {
        // A player let in before the server's own setup is due gets it set up now.
        if (IsInvoking("SetUpServerPOIManager"))
        {
            CancelInvoke("SetUpServerPOIManager");
            SetUpServerPOIManager();
        }
        // Sends that client the view ID of the server's POI manager.
        NetworkManager.RPC(networkView, "RPCSetUpClientPOIManager", ClientNetworkPlayer, POIManager.GetPOIManagerGameObject().GetComponent<uLink.NetworkView>().viewID);
    }

    [UnityEngine.RPC]
    protected void RPCClientDoAchievement(int ListIndex, bool FirstTime)
    {
        // Client side. It passes the list index and the first-time flag to the UI popup.
        if (uLink.Network.isClient && (uLink.Network.status == uLink.NetworkStatus.Connected) )
        {
            // Display popup
            Messenger<int,bool>.BroadcastToAllListeners("DoClientUIAchievement", ref ListIndex, ref FirstTime);
        }
    }

}
