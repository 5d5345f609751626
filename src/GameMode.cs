/*
 * Runs a match's rules on both server and client from one component. Start builds the match and
 * respawn timers, pauses the server's match clock until players connect, and on clients finds the
 * StatsKeeper UI and applies full-screen settings. OnEnable registers Messenger handlers that
 * either answer ref-parameter queries from this object's fields or change match state, and
 * OnDisable removes the same set. Update advances the timers each frame until the match timer
 * elapses, then calls GameOver, which makes everyone invulnerable, announces MatchOver, stops AI
 * and, on a client, shows the scoreboard. A DeathWatch coroutine, started by a zero player count
 * or a restricted player list, ends the match after m_TimeToKillServer real seconds unless a later
 * player count stops it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
///   This class operates on the server to police rules of the match.
///   It can alter any game modes...
///   but should be expected to change in the future for a version that
///   live between rounds.
/// </summary>
/// 
public class GameMode : uLink.MonoBehaviour 
{
	#region Members and related functions
	//base tunable properties
    public enum GameModeEnum
    {
		/// <summary>
		/// ConvertToGameType maps only four text names to these values, and All doubles as its
		/// fallback for null or unrecognised input.
		/// </summary>
		DOTA = 0,
        Survival = 1,
        Campaign = 2,
        Capture = 3,
        ARAM = 4,
        Towers = 5,
		All = 6,
		DOTAAttrition = 7,
		CTFAttrition = 8
    };  
    
    public GameObject m_CircleUI;
    /// <summary>
    /// Teams are numbered 0 to m_NumTeams - 1; OnNewPlayer picks among them, and the integer
    /// Random.Range it uses excludes the upper bound.
    /// </summary>
    public int m_NumTeams = 2;
    /// <summary>
    /// OnGetExtraRespawnTime multiplies this by the player's level, so 5 seconds at level 4 gives
    /// 20 seconds.
    /// </summary>
    public float m_TimeForRespawnPerLevel = 5.0f;
    /// <summary>
    /// Real seconds DeathWatch waits before ending the match; it is measured with
    /// realtimeSinceStartup, so Time.timeScale does not affect it.
    /// </summary>
    public float m_TimeToKillServer = 180.0f;
    public bool m_FlipMapForTeams = false;
    /// <summary>
    /// Set once a rotation has been requested, so OnSetPlayersTeam asks for the team-1 flip only
    /// once.
    /// </summary>
    private bool m_CameraIsRotated = false;
    
    /// <summary>
    /// Counts down from m_MatchTimeLimit; Update calls GameOver when it elapses. Start creates it,
    /// and SetRemainingGameTime can create or adjust it.
    /// </summary>
    public Timer m_MatchTimer = null;
    /// <summary>
    /// Starts with length 0 and is re-armed by ShowRespawnPanel; on clients FindUIObjects hands it
    /// to the StatsKeeper respawn gauge.
    /// </summary>
    public Timer m_RespawnTimer = null;

    public GameObject m_VisibilityTrigger = null;
    
	/// <summary>
	/// Once true, Update stops advancing both timers and refreshing the stats display.
	/// </summary>
	public bool m_GameOver = false;
	public bool disableFullScreen = false;
	
	/// <summary>
	/// Static, so it counts every SetGameOver(true) call across all GameMode instances and scene
	/// reloads in the running process.
	/// </summary>
	public static int GameOverCounter = 0;
    
	protected StatsKeeper m_StatsKeeperObject;
	/// <summary>
	/// -1 means no winner has been reported, in which case OnGetGamedata reports that time expired.
	/// </summary>
	protected int m_WinningTeam = -1;
    
    protected UIGaugeTime m_UIGaugeMatchTime = null;
    protected UIGaugeTime m_UIGaugeRespawnTime = null;
	
	/// <summary>
	/// Derived modes set this in Awake, before base.Start passes it to the join and metrics calls.
	/// </summary>
	protected GameModeEnum m_GameModeTypeIndex;
	
	/// <summary>
	/// Lowercases the input before matching, so "ARAM" and "aram" both give ARAM; null and any
	/// other text, including enum member names not listed here such as "towers", give All.
	/// </summary>
	static public GameModeEnum ConvertToGameType(string InputString)
	{
		if(null == InputString)
		{
			return GameModeEnum.All;
		}
		
		InputString = InputString.ToLower();
		switch(InputString)
		{
			case "survival":
        	    return GameModeEnum.Survival;
			case "dota":
        	    return GameModeEnum.DOTA;
        	case "capture":        		
        	    return GameModeEnum.Capture;
        	case "aram":        		
        	    return GameModeEnum.ARAM;
        	default:
        		return GameModeEnum.All;
		}
    }
    
	/// <summary>
	/// OnGetMapID casts this to short, so it must fit in a short.
	/// </summary>
	public int m_MapID = -1;
	public float m_MatchTimeLimit = 600.0f;
	public float m_AssistTimeStart = 180.0f;
	public int m_MinimumPlayers = 1;
	public int m_MaximumPlayers = 1;
	public string m_Title = string.Empty;
	public float m_LeaverTime = 300.0f;

	/// <summary>
	/// Set on application quit, so IsGameOver queries answer true during shutdown even if the match
	/// never ended.
	/// </summary>
	protected bool appIsQuitting = false;
	/// <summary>
	/// Freezes only the match timer; the respawn timer keeps running. The server starts paused, and
	/// only a positive PlayersConnected count clears it, never setting it back.
	/// </summary>
	protected bool m_Paused = false;
	
    /// <summary>
    /// Time.time when the match ended; GetTimeElapsedSinceGameOver measures from here.
    /// </summary>
    protected float m_TimeAtGameOver = 0.0f;
    
    /// <summary>
    /// The local player's team, -1 until a SetLocalTeam message arrives.
    /// </summary>
    public int m_PlayersTeam = -1;
    #endregion
       
	#region Callbacks and Observers
    
	
	public virtual void Awake()
    {
    }
	
    public virtual void Start()
    {
        // Init the timer.
        m_MatchTimer = new Timer(m_MatchTimeLimit, false);
        m_RespawnTimer = new Timer(0.0f, true);

        // The server waits paused for PlayersConnected, while clients instead look for the UI,
        // report the join and apply full-screen settings.
        if (uLink.Network.isServerOrCellServer)
		{
			m_Paused = true;
		}
		else
		{
			StartCoroutine(FindUIObjects());
			JavaScriptCommunicator.OnJoinedMatch(m_GameModeTypeIndex);
			
			CheckToApplyFullScreenMode();
            MetricsManager.LogPlay(m_GameModeTypeIndex);
		}

        // Copied into a local because the broadcast takes its argument by ref, and this cannot be
        // passed by ref inside a class.
        GameMode self = this;
        Messenger<GameMode>.BroadcastToAllListeners(MsgKeys.GameModeLoaded, ref self);
    }

    /// <summary>
    /// Each listener added here has a matching removal in OnDisable with the same key and type
    /// parameters; keep the two lists in step when adding messages.
    /// </summary>
    public virtual void OnEnable()
    {
        Messenger<short>.AddListener(gameObject, "GetMapID", OnGetMapID);
        Messenger.AddListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
        Messenger<int>.AddListener(gameObject, "PlayersConnected", OnPlayersConnected);
        Messenger<float>.AddListener(gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
        Messenger<bool>.AddListener(gameObject, "IsGameOver", OnIsGameOver);
        Messenger<GameObject>.AddListener(gameObject, "GetVisibilityTrigger", OnGetVisibilityTrigger);
        Messenger<int>.AddListener(gameObject, MsgKeys.GetLocalTeam, OnGetPlayersTeam);
        Messenger<bool>.AddListener(gameObject, MsgKeys.SetIsFullScreenAllowed, OnSetIsFullScreenAllowed);
        Messenger<bool>.AddListener(gameObject, MsgKeys.GetIsFullScreenAllowed, OnGetIsFullScreenAllowed);
        Messenger<float>.AddListener(gameObject, "ShowRespawnPanel", OnShowRespawnPanel);
        Messenger<float>.AddListener(gameObject, "GetLeaverTime", OnGetLeaverTime);
        Messenger<float>.AddListener(gameObject, "GetTimeSinceGameOver", OnGetTimeSinceGameOver);
        Messenger<Timer>.AddListener(gameObject, "GetMatchTimer", OnGetMatchTimer);
        Messenger<PlayerNode>.AddListener(gameObject, "NewPlayerCreated", OnNewPlayer);
        Messenger<int>.AddListener(gameObject, "NotifyWinningTeam", OnWinningTeam);
        Messenger<GameObject>.AddListener(gameObject, "GetCircleUI", OnGetCircleUI);
        Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetPlayersTeam);
        Messenger<float, int>.AddListener(gameObject, "GetExtraRespawnTime", OnGetExtraRespawnTime);
        Messenger<string>.AddListener(gameObject, "GetEndgameData", OnGetGamedata);
        Messenger<Camera, bool>.AddListener(gameObject, "SetupMinimapCamera", OnSetupUniqueCamera);
        Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.AddListener(gameObject, "RestrictedPlayerList", OnPlayerList);
        Messenger<int>.AddListener(gameObject, MsgKeys.GetWinningTeam, OnGetWinningTeam);
        Messenger<bool, bool>.AddListener(gameObject, MsgKeys.SetCameraIsRotated, OnSetCameraIsRotated);
        Messenger<bool>.AddListener(gameObject, MsgKeys.GetIsCameraRotated, OnGetIsCameraRotated);
    }

    public virtual void OnDisable()
    {
        Messenger<short>.RemoveListener(gameObject, "GetMapID", OnGetMapID);
        Messenger.RemoveListener(gameObject, "RequestEndMatch", OnRequestEndMatch);
        Messenger<int>.RemoveListener(gameObject, "PlayersConnected", OnPlayersConnected);
        Messenger<float>.RemoveListener(gameObject, "GetGameTimeElapsed", OnGetGameTimeElapsed);
        Messenger<bool>.RemoveListener(gameObject, "IsGameOver", OnIsGameOver);
        Messenger<GameObject>.RemoveListener(gameObject, "GetVisibilityTrigger", OnGetVisibilityTrigger);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.GetLocalTeam, OnGetPlayersTeam);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.SetIsFullScreenAllowed, OnSetIsFullScreenAllowed);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetIsFullScreenAllowed, OnGetIsFullScreenAllowed);
        Messenger<float>.RemoveListener(gameObject, "ShowRespawnPanel", OnShowRespawnPanel);
        Messenger<float>.RemoveListener(gameObject, "GetLeaverTime", OnGetLeaverTime);
        Messenger<float>.RemoveListener(gameObject, "GetTimeSinceGameOver", OnGetTimeSinceGameOver);
        Messenger<Timer>.RemoveListener(gameObject, "GetMatchTimer", OnGetMatchTimer);
        Messenger<PlayerNode>.RemoveListener(gameObject, "NewPlayerCreated", OnNewPlayer);
        Messenger<int>.RemoveListener(gameObject, "NotifyWinningTeam", OnWinningTeam);
        Messenger<GameObject>.RemoveListener(gameObject, "GetCircleUI", OnGetCircleUI);
        Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetPlayersTeam);
        Messenger<float, int>.RemoveListener(gameObject, "GetExtraRespawnTime", OnGetExtraRespawnTime);
        Messenger<string>.RemoveListener(gameObject, "GetEndgameData", OnGetGamedata);
        Messenger<Camera, bool>.RemoveListener(gameObject, "SetupMinimapCamera", OnSetupUniqueCamera);
        Messenger<NetworkLobbyBase.ServerPlayerInfo[]>.RemoveListener(gameObject, "RestrictedPlayerList", OnPlayerList);
        Messenger<int>.RemoveListener(gameObject, MsgKeys.GetWinningTeam, OnGetWinningTeam);
        Messenger<bool, bool>.RemoveListener(gameObject, MsgKeys.SetCameraIsRotated, OnSetCameraIsRotated);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetIsCameraRotated, OnGetIsCameraRotated);
    }

    private void OnGetLeaverTime(ref float time)
    {
        time = m_LeaverTime;
    }

    private void OnGetTimeSinceGameOver( ref float time )
    {
        // Reports 0 while the match is still running.
        time = GetTimeElapsedSinceGameOver();
    }

    private void OnGetMatchTimer(ref Timer timer)
    {
        timer = m_MatchTimer;
    }

    public virtual void Update()
    {
        if (m_GameOver) { }
        else
        {
            // The respawn timer advances even while m_Paused holds the match timer.
            if (m_RespawnTimer != null)
                m_RespawnTimer.Update(Time.deltaTime);

            if (null != m_MatchTimer)
            {
                if (!m_Paused)
                {
                    m_MatchTimer.Update(Time.deltaTime);
                }

                // The elapsed check runs even while paused, so only the countdown, not the end
                // check, is frozen.
                if (m_MatchTimer.GetIsElapsed())
                {
                    Utilities.LogDate("Ending Game Due To Time Over");
                    // GameOver sets m_GameOver through SetGameOver, which stops this branch from
                    // running again.
                    GameOver();
                }
            }

            UpdateStatsDisplays();
        }
    }
	
	public virtual void OnApplicationQuit()
	{
		appIsQuitting = true;
    }

    #region Messenger

    public void OnGetVisibilityTrigger(ref GameObject VisibilityTrigger)
    {
        VisibilityTrigger = m_VisibilityTrigger;
    }

    public void OnIsGameOver(ref bool GameOver)
    {
        GameOver = m_GameOver || appIsQuitting;
    }

    public void OnSetIsFullScreenAllowed(ref bool IsFullScreenAllowedInThisMode)
    {
        // Stored inverted: allowed true means disableFullScreen false. It only takes effect on the
        // next CheckToApplyFullScreenMode call, which here happens in Start.
        disableFullScreen = (false == IsFullScreenAllowedInThisMode);
    }

    public void OnGetIsFullScreenAllowed(ref bool IsFullScreenAllowedInThisMode)
    {
        IsFullScreenAllowedInThisMode = (false == disableFullScreen);
    }

    public void OnGetGameTimeElapsed(ref float TimePassed)
    {
        // Leaves the caller's value unchanged when there is no match timer.
        if (null != m_MatchTimer)
        {
            TimePassed = m_MatchTimer.GetElapsed();
        }
    }

    public void OnGetPlayersTeam(ref int PlayersTeam)
    {
        PlayersTeam = m_PlayersTeam;
    }

    private void OnPlayersConnected(ref int Players)
    {
        PlayersConnectedHandler(Players);
    }

    /// <summary>
    /// Any count first cancels a pending DeathWatch. Zero or negative restarts the countdown from
    /// the beginning, and a positive count unpauses the match timer.
    /// </summary>
    protected void PlayersConnectedHandler(int Players)
    {
        Debug.Log("Stopping Deathwatch Coroutine: Players connected(" + Players.ToString() + ").");
        // Stopping by name works because StartDeathWatch also starts DeathWatch by name.
        StopCoroutine("DeathWatch");

        if (Players <= 0)
        {
            StartDeathWatch();
        }
        else
        {
            m_Paused = false;
        }
    }

    public void OnGetMapID(ref short mapID)
    {
        mapID = (short)m_MapID;
    }

    public void OnGetGameModeType(ref GameModeEnum GameModeType)
    {
        GameModeType = m_GameModeTypeIndex;
    }

    protected void OnRequestEndMatch()
    {
        Utilities.LogDate("Ending Game Due To Request End Match");
        GameOver();
    }

    /// <summary>
    /// Only places players whose team is still -1, sending them to the smallest team or, when all
    /// teams are equal, to a random one.
    /// </summary>
    public void OnNewPlayer(ref PlayerNode Player)
    {
        if (-1 != Player.Metrics.Team)
            return;

        ArrayList PlayerList = null;
        Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);

        // There is no player list in the lobby scene
        if (null == PlayerList) return;
        
        // Every listed player is counted under its current team, except any still at -1.
        Dictionary<int, int> TeamToPlayerCount = new Dictionary<int, int>();
        foreach (PlayerNode P in PlayerList)
        {
            if (-1 == P.Metrics.Team)
                continue;

            if (TeamToPlayerCount.ContainsKey(P.Metrics.Team))
                TeamToPlayerCount[P.Metrics.Team]++;
            else
                TeamToPlayerCount.Add(P.Metrics.Team, 1);
        }

        // Teams with no players yet are added with a zero count so they can be chosen; teams
        // numbered at or above m_NumTeams that appear in the list stay in the dictionary and take
        // part too.
        for (int i = 0; i < m_NumTeams; i++)
        {
            if (!TeamToPlayerCount.ContainsKey(i))
                TeamToPlayerCount.Add(i, 0);
        }

        int LowestTeam = -1;
        int LowestCount = int.MaxValue;
        // Stays true only when every count equals the first one seen. With two teams, counts {0:3,
        // 1:2} give LowestTeam 1 and a mismatch, so the player joins team 1; counts {0:2, 1:2}
        // match, so the team is random.
        bool TeamSizesMatch = true;
        foreach (KeyValuePair<int, int> KVP in TeamToPlayerCount)
        {
            if (LowestCount != int.MaxValue && LowestCount != KVP.Value)
                TeamSizesMatch = false;

            // Strict less-than keeps the first team enumerated among those tied for smallest, and
            // which one that is depends on the dictionary's enumeration order.
            if (KVP.Value < LowestCount)
            {
                LowestTeam = KVP.Key;
                LowestCount = KVP.Value;
            }
        }

        // LowestTeam is still -1 only if the dictionary is empty, which needs an empty player list
        // and m_NumTeams of 0 or less.
        if (-1 == LowestTeam || TeamSizesMatch)
            Player.Metrics.Team = Random.Range(0, m_NumTeams);
        else
            Player.Metrics.Team = LowestTeam;

        Utilities.LogDate(Player.Metrics.Handle + " assigned to team " + Player.Metrics.Team.ToString());
    }

    public void OnWinningTeam(ref int Team)
    {
        m_WinningTeam = Team;
    }

    public void OnGetCircleUI(ref GameObject CircleUI)
    {
        CircleUI = m_CircleUI;
    }

    public void OnSetPlayersTeam( ref int PlayersTeam )
    {
        m_PlayersTeam = PlayersTeam;
        // Requests rotation only the first time a team-1 player arrives with flipping enabled; the
        // onlyIfTeam1 guard in OnSetCameraIsRotated then passes because m_PlayersTeam is already
        // 1.
        if (m_FlipMapForTeams && (1 == m_PlayersTeam) && !m_CameraIsRotated)
        {
            bool isRotated = true;
            bool onlyIfTeam1 = true;
            OnSetCameraIsRotated( ref isRotated, ref onlyIfTeam1 );
        }
    }

    public void OnGetExtraRespawnTime( ref float ExtraTime, ref int PlayerLevel )
    {
        ExtraTime = m_TimeForRespawnPerLevel;
        // For example, 5 seconds per level at level 3 gives 15 seconds.
        ExtraTime = ExtraTime * (float)PlayerLevel;
    }

    public void OnGetGamedata(ref string Gamedata)
    {
        if (m_WinningTeam != -1)
        {
            // Uses PlayerNode.GetTeamData, so any stored winner other than -1 must be a team index
            // it accepts.
            Gamedata = "Team " + PlayerNode.GetTeamData(m_WinningTeam).name + " wins!";
        }
        else
        {
            Gamedata = "Time expired!";
        }
    }

    public void OnSetupUniqueCamera(ref Camera CurCamera, ref bool Stationary)
    {
        // Overwrites the caller's camera settings and always reports the camera as stationary.
        CurCamera.fieldOfView = 111;
        CurCamera.backgroundColor = Color.black;
        Stationary = true;
    }

    private void OnPlayerList(ref NetworkLobbyBase.ServerPlayerInfo[] players)
    {
        // The list contents are ignored; receiving it only restarts the deathwatch countdown,
        // which a later positive PlayersConnected count stops.
        StartDeathWatch();
    }

    public void OnGetWinningTeam(ref int WinningTeam)
    {
        WinningTeam = m_WinningTeam;
    }

    public void OnSetCameraIsRotated(ref bool isRotated, ref bool onlyIfTeam1)
    {
        // With onlyIfTeam1 set, only a team-0 player is skipped; any other team, including -1,
        // goes on to set the flag.
        if ((0 == m_PlayersTeam) && onlyIfTeam1)
            return;

        m_CameraIsRotated = isRotated;
        // Broadcast whether the flag became true or false, so listeners can read the new state
        // back through GetIsCameraRotated.
        Messenger.BroadcastToAllListeners(MsgKeys.RotateCameraForTeam);
    }

    public void OnGetIsCameraRotated(ref bool isRotated)
    {
        isRotated = m_CameraIsRotated;
    }
    #endregion

    #region Virtuals
    public virtual bool ShouldDoPlayerAssist() { return false; }
    #endregion

    #endregion
      
    #region Accessors
	public int GetMinPlayers() { return m_MinimumPlayers; }
	public int GetMaxPlayers() { return m_MaximumPlayers; }
    /// <summary>
    /// Sets time until respawn displayed in the respawn panel
    /// </summary>
    /// <param name="SecondsUntilRespawn"></param>
    public void ShowRespawnPanel(float SecondsUntilRespawn)
    {
        // RespawnTimer needed for generalized players, too
        if( null != m_RespawnTimer ) 
        {
            // Setting length and remaining together restarts the respawn countdown at its full
            // duration.
            m_RespawnTimer.SetLength( SecondsUntilRespawn );
            m_RespawnTimer.SetRemaining( SecondsUntilRespawn );
        }

		if(null != m_StatsKeeperObject)
		{
			// Zero or negative hides the panel; GameOver passes 0 to close it.
			if(0.0f < SecondsUntilRespawn)
			{
				m_StatsKeeperObject.ShowRespawnPanel(true);
			}
			else
			{
				m_StatsKeeperObject.ShowRespawnPanel(false);
			}
		}
    }

    protected void OnShowRespawnPanel(ref float SecondsUntilRespawn)
    {
        ShowRespawnPanel(SecondsUntilRespawn);
    }
    
    public float GetRemainingGameTime()
    {
		if(null != m_MatchTimer)
		{
			return m_MatchTimer.GetRemaining();
		}
		
		// 0 when there is no match timer.
		return 0.0f;
    }
    
    // this is called by JavaScriptCommunicator to prevent desync between 
    // bookmarking and in-game logic
    public void SetRemainingGameTime(float TimeLeftInMatch)
    {
    	if(null != m_MatchTimer)
    	{
    		m_MatchTimer.SetRemaining(TimeLeftInMatch);
    	}
    	else
    	{
    		// With no timer yet, creates one whose full length is the given time left.
    		m_MatchTimer = new Timer(TimeLeftInMatch, false);
    	}
    }
    
    public void SetGameOver(bool GameOver)
    {
        m_GameOver = GameOver;
        // Every call with true records the time and increments the counter again; false only
        // clears the flag.
        if (GameOver)
        {
            m_TimeAtGameOver = Time.time;
			GameOverCounter++;
        }
    }

    public float GetTimeElapsedSinceGameOver()
    {
        if( !m_GameOver )
            return 0.0f;

        return Time.time - m_TimeAtGameOver;
    }
    #endregion
	
    #region Coroutines
    /// <summary>
    /// Stopping before starting restarts the countdown from zero instead of leaving two copies
    /// running.
    /// </summary>
    protected void StartDeathWatch()
    {
        StopCoroutine("DeathWatch");
        StartCoroutine("DeathWatch");
    }

    IEnumerator DeathWatch()
    {
        // Real time keeps this counting even when Time.timeScale is 0.
        float startTime = Time.realtimeSinceStartup;
        Debug.Log("Starting deathwatch: " + startTime.ToString());
        float curTime = startTime;
        while (curTime - startTime < m_TimeToKillServer)
        {
            yield return null;
            curTime = Time.realtimeSinceStartup;
        }

        Debug.Log("Server dying due to no players deathwatch: " + curTime.ToString() + " - " + startTime.ToString() + " = " + (curTime - startTime).ToString()
                                            + " which is < " + m_TimeToKillServer.ToString());
        // Resets the time scale so GameOver and what follows run at normal speed even if the game
        // was slowed or frozen.
        Time.timeScale = 1.0f;
        GameOver();
    }
    #endregion
      
	#region Base Functionality
	protected virtual void CheckToApplyFullScreenMode()
	{
		// Full screen is applied only if the global in-game setting is on and this mode has not
		// disabled it.
		GlobalSettings.SetFullScreenTemporarily( GlobalSettings.GetIsFullScreenInGame() && (false == disableFullScreen) );
	}

	protected virtual void ResetMatch()
    {
        Utilities.LogDate("Resetting match due to players leaving.");
        // Quits the application rather than reloading the scene.
        Application.Quit();
    }
    
    protected virtual void UpdateStatsDisplays()
    {
        // Servers skip this; clients refresh only after FindUIObjects has found the StatsKeeper
        // and its respawn gauge.
        if(!uLink.Network.isServerOrCellServer && null != m_StatsKeeperObject && null != m_StatsKeeperObject.m_RespawnTimeGauge)
        {
            m_StatsKeeperObject.m_RespawnTimeGauge.RefreshValueFromTimer();
	    }
	}

    #region GameOver
    protected virtual void GameOver()
    {		
        bool MakeInvulnerable = true;       
	    EnergyPool.Type TypeHealth = EnergyPool.Type.HEALTH;
        // Sets health invulnerable for every listener first, then marks the match over, announces
        // MatchOver, and turns off AI spawning and AI updates.
        Messenger<EnergyPool.Type, bool>.BroadcastToAllListeners(MsgKeys.SetInvulnerable, ref TypeHealth, ref MakeInvulnerable);

        Utilities.LogDate("Intentional GameOver");
        SetGameOver(true);
		
		Utilities.LogDate("Broadcasting MatchOver");
		Messenger.BroadcastToAllListeners("MatchOver");
		
		Utilities.LogDate("Disabling AI Spawning");
        bool DoSpawn = false;
        string SpawnableName = string.Empty;
        Messenger<bool, string>.BroadcastToAllListeners("SetAISpawningEnabled", ref DoSpawn, ref SpawnableName);

		Utilities.LogDate("Pausing AI");
        bool Paused = true;
        Messenger<bool>.BroadcastToAllListeners("PauseAI", ref Paused);

		//Handle game over client subscriber portion
		Utilities.LogDate("Processing Client GameOver");
		if (uLink.Network.isServerOrCellServer)
		{
            // Handling of server side is handled in derived classes
		}
		else
		{
            bool MatchFarming = false;
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GrayscalePOI, ref MatchFarming);

            ShowRespawnPanel(0.0f);

            Arbiter.PlayerMode PlayMode = Arbiter.PlayerMode.Singleplayer;
            // Stays Singleplayer if no listener answers GetPlayerMode.
            Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref PlayMode);
            switch (PlayMode)
            {
                case Arbiter.PlayerMode.Singleplayer:
                    // Starts non-null, so with no GetPlayerList listener the loop just sees an
                    // empty list.
                    ArrayList PlayerList = new ArrayList();
                    Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref PlayerList);

                    List<string> SerializedStats = new List<string>();
                    // The foreach casts each entry, so every item in the list must be a
                    // PlayerNode.
                    foreach (PlayerNode Player in PlayerList)
                        SerializedStats.Add(Player.SerializeStats());

                    string EndgameData = string.Empty;
                    // This object's own OnGetGamedata listens for this key and supplies the winner
                    // text or "Time expired!".
                    Messenger<string>.BroadcastToAllListeners("GetEndgameData", ref EndgameData);

                    m_GameOver = true;
                    ShowRespawnPanel(0.0f);
                    NetworkLobby_Client.DntSaveMatchDebug(string.Join(" || ", SerializedStats.ToArray()), EndgameData);
                    // The stats go out as a JSON array holding each player's serialized stats
                    // string.
                    DisplayMatchEndScoreboard(JsonWrapper.Serialize<List<string>>(SerializedStats), EndgameData);

                    Messenger.BroadcastToAllListeners("StoreOfflineStats");
                    
                    // Need to destroy offline spawnables on game over
                    if(false == uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
                    {
                        // True when this is not a client or the client is not connected;
                        // WipeSpawnables then runs two seconds later.
                        Invoke("WipeSpawnables", 2.0f);
                    }
                    
                    MetricsManager.LogOfflineMatchEnd();

                    // The battle fanfare is queued only outside the tutorial and when no adventure
                    // map name is set.
                    if (!TutorialManager.IsTutorialActive() && string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
                    {
                        string fanfare = "battle";
                        FanfareManager.SetPendingFanfare(fanfare);
                    }
                    break;

                // Multiplayer always queues the battle fanfare; any other player mode queues
                // nothing.
                case Arbiter.PlayerMode.Multiplayer:
                    string TestFanfare = "battle";
                    FanfareManager.SetPendingFanfare(TestFanfare);
                    break;
            }
        }
    }
	
	/// <summary>
    /// Reset ALL spawn managed object
	/// </summary>
    protected void WipeSpawnables()
    {
        // Turn off spawners first
        Spawner[] Spawners = FindObjectsOfType(typeof(Spawner)) as Spawner[];
        foreach(Spawner SpawnerObject in Spawners)
        {            
            // Each object gets PrepareForSilentDeath just before its GameObject is handed to
            // DestroyObject, which removes it at the end of the frame.
            Messenger.Broadcast(SpawnerObject.gameObject, "PrepareForSilentDeath");            
            DestroyObject(SpawnerObject.gameObject);
        }

        // Then spawnables
        Spawnable[] Spawnables = FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
        foreach(Spawnable SpawnableObject in Spawnables)
        {            
            Messenger.Broadcast(SpawnableObject.gameObject, "PrepareForSilentDeath");
            DestroyObject(SpawnableObject.gameObject);
        }
    }

    protected virtual void DisplayMatchEndScoreboard(string StatsString, string Gamedata)
    {
        // m_WinningTeam is passed by ref, so a listener can change the stored winner.
        Messenger<int, string, string>.BroadcastToAllListeners(MsgKeys.DisplayVictoryOrDefeat, ref m_WinningTeam, ref StatsString, ref Gamedata);
    }

    /// <summary>
    /// Performed when the player chooses to play another match
    /// </summary>
    protected virtual void RestartMatch()
    {
        Debug.Log("Game over, reloading");
        // Reloads the currently loaded scene from scratch.
        Application.LoadLevel(Application.loadedLevel);
    }
    #endregion
    #endregion

    /// <summary>
    /// Waits one frame, then polls every frame for a StatsKeeper-tagged object and links its
    /// respawn gauge to m_RespawnTimer. It gives up only when the tagged object lacks a StatsKeeper
    /// component, and otherwise keeps polling until the object appears.
    /// </summary>
    protected IEnumerator FindUIObjects()
    {
		yield return null;
		
        // Grab the stats keeper and register it with the respawn timer.
        GameObject StatsKeeperGameObject = null;

        // Not advised but have to wait on this until scene is ready
        while( null == StatsKeeperGameObject )
        {
            StatsKeeperGameObject = GameObject.FindGameObjectWithTag("StatsKeeper");

            if( null != StatsKeeperGameObject )
            {
                m_StatsKeeperObject = StatsKeeperGameObject.GetComponent<StatsKeeper>();

                if( null == m_StatsKeeperObject )
                {
                    Debug.LogError("Failed to find a StatsKeeper component.");
			        yield break;
                }

                if( null != m_StatsKeeperObject.m_RespawnTimeGauge )
                    m_StatsKeeperObject.m_RespawnTimeGauge.SetTimer(m_RespawnTimer);
            }

            // Once the object is found, the loop condition fails after this yield and the
            // coroutine ends.
            yield return null;
        }
    }
}
