/*
 * Runs a match server's link to the lobby: Awake reads settings from the server config file and
 * then the command line, and Start applies the frame rate, starts the watchdog and may connect.
 * After the lobby's VersionCheck passes, the server logs in, and the lobby then drives it through
 * the LoadZone, BeginMatch, UpdatePlayer and RemovePlayer RPCs. The "ServerStarted" message sets
 * m_MatchServerLoaded, which BeginMatchWait polls before reading the player list. On "MatchOver"
 * the player list is cleared; in the editor the server logs in again, otherwise it sets
 * m_ShuttingDown, which blocks reconnect retries and any match still waiting to begin.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ENDGames.Utils;
using uLink;
using ENDGames.Async;

using NetworkPlayer=uLink.NetworkPlayer;

public class NetworkLobby_Server : NetworkLobbyPeer
{
	public string m_ServerToken;
	
    /// <summary>
    /// Only used by Start, and only when m_AutoConnect is off and uLink is already connected.
    /// </summary>
    public bool m_ConnectOnServerStart = true;
    /// <summary>
    /// Stays false unless config sets "Lobby" to "true" or "1"; while false, ConnectToLobby returns
    /// false.
    /// </summary>
    protected bool m_UseLobby = false;
    protected string m_ApiHost = null;
    protected string m_ApiLanguage = null;

    protected string m_LobbyIP = "127.0.0.1";
    protected string m_ExternalIP = "127.0.0.1";
    /// <summary>
    /// Any value of zero or less makes ConnectToLobby use m_Settings.m_DefaultLobbyPort.
    /// </summary>
    protected int m_LobbyPort = -1;

    /// <summary>
    /// Set by the "ServerStarted" message; BeginMatchWait waits on it and LoadZone refuses new
    /// zones while it is true.
    /// </summary>
    protected bool m_MatchServerLoaded = false;
    
    /// <summary>
    /// Starts as an empty array rather than null, so SendLoginToLobby can always read its Length.
    /// </summary>
    protected NetworkLobbyBase.ServerPlayerInfo[] m_spiList = new NetworkLobbyBase.ServerPlayerInfo[0];

    /// <summary>
    /// Set in OnMatchOver outside the editor; suppresses CheckRetryConnect and makes BeginMatchWait
    /// drop a pending match.
    /// </summary>
    private bool m_ShuttingDown = false;

    /// <summary>
    /// Reported back to the lobby in BeginMatchAck; overwritten by each accepted LoadZone.
    /// </summary>
    protected string m_MatchZoneLoaded = "Zone-MOBA";

    /// <summary>
    /// Both frame rate fields are read in Start, so values parsed during Awake take effect.
    /// </summary>
    private bool m_UseULinkFrameRateFix = true;
    private int m_ServerFrameRate = 30;
    private Watchdog m_WatchDog;

    protected override void Awake()
    {
        base.Awake();
        NetworkObject.SetupServerLogs(m_Settings.m_LobbyVersion);
        
        // Must be added before config parsing, because the Watchdog* settings call methods on
        // m_WatchDog.
        m_WatchDog = this.gameObject.AddComponent<Watchdog>();
        // The command line is parsed after the file, so a key given in both places ends with the
        // command-line value.
        LoadServerConfigFile();
        ParseCommandLineArgs();

        StartCoroutine(SetApiHost(m_ApiHost, m_ApiLanguage));
        DontDestroyOnLoad(gameObject);
    }
    
    protected override void OnEnable()
    {
        base.OnEnable();

        Messenger.AddListener(this.gameObject, "ServerStarted", OnServerStarted);
        Messenger.AddListener(this.gameObject, "ServerDisconnectFromLobby", OnServerDisconnectFromLobby);
        Messenger.AddListener(this.gameObject, "MatchOver", OnMatchOver);
        Messenger<long>.AddListener(this.gameObject, "OnBannedPlayer", OnBannedPlayer);
    }
    
    protected override void OnDisable()
    {
        base.OnDisable();

        Messenger.RemoveListener(this.gameObject, "ServerStarted", OnServerStarted);
        Messenger.RemoveListener(this.gameObject, "ServerDisconnectFromLobby", OnServerDisconnectFromLobby);
        Messenger.RemoveListener(this.gameObject, "MatchOver", OnMatchOver);
        Messenger<long>.RemoveListener(this.gameObject, "OnBannedPlayer", OnBannedPlayer);

    }

    protected override void Start()
    {
        base.Start();

        m_WatchDog.StartWatchdog();

        if (m_UseULinkFrameRateFix)
        {
            uLinkTargetFrameRateFix.SetTargetFrameRate(m_ServerFrameRate);
        }
        else
        {
            Application.targetFrameRate = m_ServerFrameRate;
        }

        // Covers a server whose uLink network is already up when Start runs and that is not set to
        // auto-connect.
        if (!m_AutoConnect && m_ConnectOnServerStart && uLink.Network.status == uLink.NetworkStatus.Connected)
            ConnectToLobby();
    }

    protected override bool ConnectToLobby()
    {
        if (!m_UseLobby)
            return false;

        if (!base.ConnectToLobby())
            return false;

        // For example, with no "LobbyPort" setting the field stays -1, so the default lobby port
        // is used.
        int iPort = m_LobbyPort <= 0 ? m_Settings.m_DefaultLobbyPort : m_LobbyPort;
        return ConnectAsServer(m_LobbyIP, iPort);
    }

    protected override void OnLobbyConnected()
    {
        base.OnLobbyConnected();
    }
    
    protected override void OnLobbyDisconnected()
    {
        base.OnLobbyDisconnected();
        // A disconnect caused by our own shutdown is not retried.
        if (!m_ShuttingDown)
            CheckRetryConnect();
    }

    protected override void OnLobbyFailedToConnect(uLink.NetworkConnectionError error)
    {
        base.OnLobbyFailedToConnect(error);
    }

    private void LoadServerConfigFile()
    {
        string fileName = ConfigHelper.GetServerConfig();
        
        try
        {
            // A missing file makes OpenText throw, which the catch below logs.
            StreamReader theReader = File.OpenText(fileName);
            if (theReader == null)
                return;

            while (!theReader.EndOfStream)
            {
                string line = theReader.ReadLine();
                // Lines look like "LobbyPort=7000"; a line with no '=' or with more than one
                // splits into a count other than two and is skipped.
                string[] vals = line.Split('=');
                if (vals.Length == 2)
                {
                    ProcessConfigSetting(vals[0], vals[1]);
                }
            }
        }
        catch (Exception)
        {
            // A bad number in the file also lands here, and any lines after it are not read.
            Utilities.LogDate("No server config file found:" + fileName);
        }
    }

    private void ParseCommandLineArgs()
    {
        string[] cmd_args = System.Environment.GetCommandLineArgs();
        if (cmd_args == null)
        {
            return;
        }

        for (var i = 0; i < cmd_args.Length; i++)
        {
            // Arguments look like "LobbyPort:7000"; any value containing another colon splits into
            // more than two parts and is ignored.
            if (cmd_args[i].Contains(":"))
            {
                string[] vals = cmd_args[i].Split(':');
                if (vals.Length == 2)
                {
                    ProcessConfigSetting(vals[0], vals[1]);
                }
            }
        }
    }

    private void ProcessConfigSetting(string command, string setting)
    {
        Utilities.LogDate("Config [" + command + "]:" + setting);

        // Keys are case-sensitive and unknown keys are ignored; int.Parse and float.Parse throw on
        // malformed numbers.
        switch (command)
        {
            case "Lobby":
                // Only the exact strings "true" and "1" enable; "True" or "yes" disable.
                m_UseLobby = (setting == "true" || setting == "1");
                break;
            case "LobbyIP":
                m_LobbyIP = setting;
                break;
            case "ExternalIP":
                m_ExternalIP = setting;
                break;
            case "LobbyPort":
                m_LobbyPort = int.Parse(setting);
                break;
            case "ApiHost":
                m_ApiHost = setting;
                break;
            case "ApiLanguage":
                m_ApiLanguage = setting;
                break;
            case "ApiPlatform":
                PlatformExtraInfo.SetPlatformOverride(setting, false);
                break;
            case "Watchdog":
                m_WatchDog.SetEnabled((setting == "true" || setting == "1"));
                break;
            case "WatchdogCheckInterval":
                m_WatchDog.SetCheckInterval(float.Parse(setting));
                break;
            case "WatchdogMaxTime":
                m_WatchDog.SetMaxTime(int.Parse(setting));
                break;
            case "WatchdogPrefix":
                m_WatchDog.SetFilePrefix(setting);
                break;
            case "UseULinkFrameRateFix":
                m_UseULinkFrameRateFix = (setting == "true" || setting == "1");
                break;
            case "ServerFrameRate":
                m_ServerFrameRate = int.Parse(setting);
                break;
            case "Timeout":
                // The same timeout goes to the main uLink config and, when m_P2P exists, to the
                // peer connection's config.
                float fTimeout = float.Parse(setting);

                if (uLink.Network.config.timeoutDelay != fTimeout)
                    uLink.Network.config.timeoutDelay = fTimeout;

                if (null != m_P2P && m_P2P.config.timeoutDelay != fTimeout)
                    m_P2P.config.timeoutDelay = fTimeout;
                break;
        }
    }

    IEnumerator SetApiHost(string apiHost, string lang)
    {
        yield return null; // Give a frame for other processes to come up.

        // The host and language come from config and are null if never set; all four values go by
        // ref to "DrameLor:SetExternalInfo" listeners.
        long eid = -999L;
        string token = null;
        Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref apiHost, ref eid, ref token, ref lang);
    }

    private void SendLoginToLobby()
    {
        if (IsConnected())
        {
	        	// Prefer the server token, falling back on the lobby token.
            string token = this.m_ServerToken;
            if (token == null || token.Length == 0)
            {
                token = NetworkLicense.NetworkLobbyToken;
            }
            // Before a match m_spiList is empty, so the count is 0; after a match in the editor it
            // was cleared by OnMatchOver.
            RPCtoLobby("ServerLogin", token, m_ExternalIP, uLink.Network.listenPort, Application.loadedLevelName, m_spiList.Length, SerializePlayerInfo(m_spiList));
        }
    }

    IEnumerator BeginMatchWait(int numPlayers, byte[] playerData, NetworkLobbyBase.MatchTypes matchType)
    {
        // Polls once per frame until "ServerStarted" arrives or a shutdown begins.
        while (!m_MatchServerLoaded && !m_ShuttingDown)
            yield return null;

        Utilities.LogDate("BeginMatchWait: Match Server Loaded, commencing player unserialize...");
        if (m_ShuttingDown)
        {
            Debug.Log("Ignore match from lobby server due to shutdown.");
            yield break;
        }
        // Replaces any previous list with the one the lobby sent.
        m_spiList = UnserializePlayerInfo(numPlayers, playerData);

        Utilities.LogDate("Match Has Started (" + m_spiList.Length.ToString() + " players)");
        foreach (NetworkLobbyBase.ServerPlayerInfo info in m_spiList)
        {
            Debug.Log("PlayerInfo: " + info.Username + " (" + info.Uid.ToString() + "), Team: " + info.Team.ToString()
                + ", Ship: " + info.SelectedShip.ToString() + ", Skin: " + info.SelectedShipSkin.ToString() 
                + ", Weap: " + info.SelectedWeapon.ToString() + ", WSkin: " + info.SelectedWeaponSkin.ToString()
                + ", Avatar: " + info.SelectedAvatar.ToString() + ", ASkin: " + info.SelectedAvatarSkin.ToString() 
                + ", Bot: " + info.IsBot.ToString() + ", Session: " + info.SessionID.ToString());
        }

        // Passed by ref, so a listener may replace the array held in m_spiList.
        Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.BroadcastToAllListeners("RestrictedPlayerList", ref m_spiList);

        NetworkObject.SetMatchType(matchType);

        // Stays -1 if no listener answers "GetMapID".
        short mapID = -1;
        Messenger<short>.BroadcastToAllListeners("GetMapID", ref mapID);
        MetricsAPI.StartMatch(matchType.ToString(), mapID);
        // Tells the lobby which zone was loaded and which port this server listens on.
        RPCtoLobby("BeginMatchAck", m_MatchZoneLoaded, uLink.Network.listenPort);
    }

    [UnityEngine.RPC]
    void VersionCheck(string LobbyVersion)
    {
        // Login is only sent after the lobby's version matches ours; a mismatch drops the lobby
        // connection instead.
        if (LobbyVersion != m_Settings.m_LobbyVersion)
        {
            Utilities.LogDateWarning("Lobby version mismatch (ours: " + m_Settings.m_LobbyVersion + ") (theirs: " + LobbyVersion + ")");
            Disconnect();
            return;
        }
        SendLoginToLobby();
    }

    [UnityEngine.RPC]
    void BeginMatch(int numPlayers, byte[] playerData, NetworkLobbyBase.MatchTypes matchType)
    {
        StartCoroutine(BeginMatchWait(numPlayers, playerData, matchType));
    }

    [UnityEngine.RPC]
    void UpdatePlayer(long Uid, string Token)
    {
        Utilities.LogDate("Lobby requested UpdatePlayer: " + Uid.ToString());

        // Any current connection for this Uid is dropped silently before its token is replaced.
        NetworkObject.EDisconnectReason reason = NetworkObject.EDisconnectReason.SILENT;
        Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref Uid, ref reason);

        if (m_spiList == null)
            return;

        // Every entry with this Uid gets the new token; if none matches, nothing changes.
        foreach (NetworkLobbyBase.ServerPlayerInfo info in m_spiList)
        {
            if (info.Uid == Uid)
            {
                info.Token = Token;
            }
        }
    }

    [UnityEngine.RPC]
    void RemovePlayer(long Uid)
    {
        Utilities.LogDate("Lobby requested RemovePlayer: " + Uid.ToString());

        NetworkObject.EDisconnectReason reason = NetworkObject.EDisconnectReason.SILENT;
        Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref Uid, ref reason);

        // Rebuilds the array without every entry for this Uid, then rebroadcasts it even when no
        // entry was removed.
        List<NetworkLobbyBase.ServerPlayerInfo> spiList = new List<NetworkLobbyBase.ServerPlayerInfo>();

        foreach (NetworkLobbyBase.ServerPlayerInfo info in m_spiList)
        {
            if (info.Uid != Uid)
            {
                spiList.Add(info);
            }
        }

        m_spiList = spiList.ToArray();

        Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.BroadcastToAllListeners("RestrictedPlayerList", ref m_spiList);
    }

    [UnityEngine.RPC]
    void SpawnNewServer()
    {
        // Asks listeners to start a new "VorpServer" process with autoQuit off.
        string procName = "VorpServer";
        bool autoQuit = false;
        Messenger<string, bool>.BroadcastToAllListeners(InstanceServerCommunicator.MsgRequestNewProcess, ref procName, ref autoQuit);
    }

    [UnityEngine.RPC]
    void LoadZone(string zoneNameToLoad)
    {
        if (String.IsNullOrEmpty(zoneNameToLoad))
        {
            Debug.LogWarning("LoadZone is null or empty. Defaulting to Zone-MOBA");
            zoneNameToLoad = "Zone-MOBA";
        }

        // A second zone request is rejected while a match server is loaded.
        if (m_MatchServerLoaded)
        {
            Debug.LogWarning("Received LoadZone request from Lobby (" + zoneNameToLoad + ") but already had zone loaded (" + Application.loadedLevelName + ")!");
            return;
        }

        // Marks the watchdog active before the zone load begins.
        m_WatchDog.SetActive();
        Debug.Log("Received LoadZone request from Lobby (" + zoneNameToLoad + ").  Beginning load... (current: " + Application.loadedLevelName + ")!");

        m_MatchZoneLoaded = zoneNameToLoad;

        Messenger<string>.BroadcastToAllListeners(MsgKeys.LoadZoneForMatch, ref zoneNameToLoad);
        Debug.Log("LoadZone complete");
    }

    void OnServerStarted()
    {
        m_MatchServerLoaded = true;
    }

    void OnServerDisconnectFromLobby()
    {
        // In the editor the lobby connection is kept.
        if (!Application.isEditor)
            Disconnect();
    }

    void OnMatchOver()
    {
        // Cleared first so the next login, or a later BeginMatch, starts from an empty list.
        m_spiList = new NetworkLobbyBase.ServerPlayerInfo[0];

        if (Application.isEditor)
        {
            SendLoginToLobby();
        }
        else
        {
            // Set before "ServerDisconnect" so the lobby disconnect that follows does not trigger
            // a retry.
            m_ShuttingDown = true;
            RPCtoLobby("ServerDisconnect");
        }
    }

    void OnBannedPlayer(ref long endAccountID)
    {
        // Tells the lobby to kick the account, then disconnects it locally with the BANNED reason.
        RPCtoLobby("ServerKickByEndAccountID", endAccountID);

        NetworkObject.EDisconnectReason disconnect = NetworkObject.EDisconnectReason.BANNED;
        Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref endAccountID, ref disconnect);
    }
}
