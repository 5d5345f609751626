using System;
using System.Collections;
using UnityEngine;
using XmlBase;

/**
 * <summary>
 * StatsKeeper
 * Handles all of the UI elements which don't belong to some other place
 * </summary>
 **/
public class StatsKeeper : MonoBehaviour {
	public UIGaugeNumber	m_NumKillsUITextGauge		= null;
	public UIGaugeNumber	m_NumDeathsUITextGauge		= null;
	public UIGaugeNumber            m_ScoreUITextGauge  = null;
	public UIGaugeNumber	m_LevelUITextGauge			= null;
	public UIGaugeNumber	m_UpgradesUITextGauge		= null;
	public UIGaugeTime		m_RespawnTimeGauge			= null;
	public UIPanel			m_PanelRespawn				= null;
	public PackedSprite		m_UpgradesUIFrame			= null;
	private string			m_OnlineStatsString			= string.Empty;
	private ArrayList		m_PlayerStats				= null;			// cached stats for the whole game, used to build scoreboards
	
	
	public void OnEnable() {
		Messenger<int>		.AddListener(this.gameObject, "LocalPlayerNumKillsAltered",		OnPlayerNumKillsAltered);
		Messenger<int>		.AddListener(this.gameObject, "LocalPlayerNumDeathsAltered",	OnPlayerNumDeathsAltered);
		Messenger<int>		.AddListener(this.gameObject, "LocalPlayerLevelAltered",		OnPlayerLevelAltered);
		Messenger<int>		.AddListener(this.gameObject, "LocalPlayerUpgradePointsAltered",OnPlayerUpgradePointsAltered);
		Messenger<string>	.AddListener(this.gameObject, "UpdatedStatsString",				OnUpdatedStatsString);
		Messenger<ArrayList>.AddListener(this.gameObject, "RefreshPlayersStats",			OnRefreshPlayersStats);
	}

	public void OnDisable() {
		Messenger<int>		.RemoveListener(this.gameObject, "LocalPlayerNumKillsAltered",			OnPlayerNumKillsAltered);
		Messenger<int>		.RemoveListener(this.gameObject, "LocalPlayerNumDeathsAltered",			OnPlayerNumDeathsAltered);
		Messenger<int>		.RemoveListener(this.gameObject, "LocalPlayerLevelAltered",				OnPlayerLevelAltered);
		Messenger<int>		.RemoveListener(this.gameObject, "LocalPlayerUpgradePointsAltered",		OnPlayerUpgradePointsAltered);
		Messenger<string>	.RemoveListener(this.gameObject, "UpdatedStatsString",					OnUpdatedStatsString);
		Messenger<ArrayList>.RemoveListener(this.gameObject, "RefreshPlayersStats",					OnRefreshPlayersStats);
	}
	
	/**
	 * <summary>
	 * Start
	 * </summary>
	 * <returns>
	 * void
	 * </returns>
	 **/
	private void Start () {
		Arbiter.PlayerMode PlayerMode = Arbiter.PlayerMode.Singleplayer;
		Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref PlayerMode);
		// Only single player polls the score, once a second after a one-second delay. Online
		// scores arrive through OnUpdatedStatsString.
		if (PlayerMode == Arbiter.PlayerMode.Singleplayer)
		{
			InvokeRepeating("UpdateScore", 1.0f, 1.0f);
		}
	}
	
	/**
	 * <summary>
	 * Update the score shown in the UI from the offline player.
	 * </summary>
	 **/
	private void UpdateScore()
	{
		// Player starts as a fresh node, so the null check only matters if a listener writes null.
		// Without any listener, the default node's score is shown.
		PlayerNode Player = new PlayerNode();
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref Player);
		if (Player != null)
		{
			UpdateScoreDisplay(Player.Metrics.Score);
		}
	}

	/**
	 * <summary>Receives the updated Player Statistics .</summary>
	 * 
	 * <param name="stats">JSON string from</param>
	 * 
	 * <returns>
	 * void
	 * </returns>
	 **/
	public void OnUpdatedStatsString(ref string Stats) {
		// The string is cached so later refreshes and scoreboard toggles can reparse it.
		m_OnlineStatsString = Stats;
		GetPlayerStats();
		
		QuavaVoAPIModels.UserRecord UserInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref UserInfo);
		if (UserInfo != null)
		{
			PlayerNode Me = GetPlayerNode(UserInfo.EndAccountID, m_PlayerStats);
			if (Me != null)
			{
				UpdateScoreDisplay(Me.Metrics.Score);
			}
		}
		
		// The cache is passed by ref, so a listener may replace the cached list.
		Messenger<ArrayList>.BroadcastToAllListeners("ProcessedUpdatedStatsString", ref m_PlayerStats);		
	}

	/**
	 * <summary>
	 * OnRefreshPlayersStats
	 * </summary>
	 * <param name="PlayerStats"/>
	 * 
	 **/
	private void OnRefreshPlayersStats(ref ArrayList PlayerStats) {
		GetPlayerStats();
		// The caller's list is replaced with the cached one, not copied.
		PlayerStats = m_PlayerStats;
	}

	/**
	 * <summary>
	 * Turn a JSON string into a collection of PlayerNodes.
	 * </summary>
	 * 
	 * <param name="stats">JSON containing player stats.</param>
	 *
	 * <returns>
	 * ArrayList of PlayerNodes.
	 * </returns>
	 **/
	static public ArrayList UnserializePlayers(string stats) {
		ArrayList PlayerStats = new ArrayList();
		// A null or empty string gives an empty list, and no account ID is requested.
		if (!String.IsNullOrEmpty(stats)) {
			// If no listener answers, the local ID stays 0, and any node with account ID 0 is then
			// marked as the local player.
			long LocalAccountID = 0;
			
			Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref LocalAccountID);
			
			string[] Players = JsonWrapper.Deserialize<string[]>(stats);
			
			// Loop and unserialize all of the player's stats, marking our player as IsMe.
			foreach (string StatsString in Players) {
				PlayerNode Node = new PlayerNode();
				
				Node.UnSerializeStats(StatsString);
				
				if (Node.Metrics.EndAccountID == LocalAccountID) {
					Node.m_IsMe = true;
				}
				
				// Negative account IDs mark bots.
				if (Node.Metrics.EndAccountID < 0) {
					Node.m_IsBot = true;
				}
				
				PlayerStats.Add(Node);
			}
		}
		return PlayerStats;
	}


	/**
	 * <summary>
	 * Iterate through an array of player nodes to find the one containing a specific EndAccountID.
	 * </summary>
	 * 
	 * <param name="stats">JSON containing player stats.</param>
 	 *
	 * <returns>
	 * PlayerNode corresponding to players.Metrics.EndAccountID = endAccountID or null of none found.
	 * </returns>
	 **/
	static public PlayerNode GetPlayerNode(long endAccountID, ArrayList players) {
		if (players != null)
		{
			// Every element must be a PlayerNode, because the foreach cast throws otherwise. The
			// first match wins, and a null list gives null.
			foreach (PlayerNode Player in players) {
				if (Player.Metrics.EndAccountID == endAccountID) {
					return Player;
				}
			}
		}
		return null;
	}

	public void OnTAPButtonScoreboard() {
		GetPlayerStats();
		Messenger<ArrayList>.BroadcastToAllListeners("ToggleInProgressScoreboard", ref m_PlayerStats);
	}

	/**
	 * <summary>
	 * GetPlayerStats
	 * </summary>
	 **/
	public void GetPlayerStats(){
		Arbiter.PlayerMode PlayerMode = Arbiter.PlayerMode.Singleplayer;
		Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref PlayerMode);
		if (PlayerMode == Arbiter.PlayerMode.Singleplayer)
		{
			// Single player builds a fresh list from listeners and ignores the cached string.
			// Online mode reparses the string into new nodes on every call.
			m_PlayerStats = new ArrayList();
			Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref m_PlayerStats);
			return;
		}
		
		m_PlayerStats = UnserializePlayers(m_OnlineStatsString);		
	}
	
	/**
	 * <summary>
	 * Called by Arbiter when we die.  Just makes the respawn panel visible or not depending on scenario.
	 * </summary>
	 **/
	public void ShowRespawnPanel(bool Show) {
		if (null != m_PanelRespawn) {
			if (Show) {
				m_PanelRespawn.BringIn();
			} else {
				m_PanelRespawn.Dismiss();
			}
		}
	}
	
	/**
	 * <summary>Metrics shows notification that kills changed.  Update the UI.</summary>
	 * <param name="NumKills">Input number of kills.  Passed in as reference for some reason, but ignore it.</param>
	 **/
	private void OnPlayerNumKillsAltered(ref int NumKills) {
		UpdateNumKillsDisplay(NumKills);
	}
	/**
	 * <summary>Metrics shows notification that deaths changed.  Update the UI.</summary>
	 * <param name="NumDeaths">Input number of deaths.  Passed in as reference for some reason, but ignore it.</param>
	 **/
	private void OnPlayerNumDeathsAltered(ref int NumDeaths) {
		UpdateNumDeathsDisplay(NumDeaths);
	}
	/**
	 * <summary>Metrics shows notification that level changed.  Update the UI.</summary>
	 * <param name="Level">Input level.  Passed in as reference for some reason, but ignore it.</param>
	 **/
	private void OnPlayerLevelAltered(ref int Level) {
		UpdateLevelDisplay(Level);
	}
	/**
	 * <summary>Metrics shows notification that upgrade points changed.  Update the UI.</summary>
	 * <param name="Upgrades">Input Upgrades.  Passed in as reference for some reason, but ignore it.</param>
	 **/
	private void OnPlayerUpgradePointsAltered(ref int Upgrades) {
		UpdateUpgradesDisplay(Upgrades);
	}
	
	/**
	 * <summary>Let the UI know about new kills.</summary>
	 * <param name="NumKills">Number.</param>
	 **/
	private void UpdateNumKillsDisplay(int NumKills) {
		if (null != m_NumKillsUITextGauge) {
			m_NumKillsUITextGauge.SetValue(NumKills);
		}
	}
	/**
	 * <summary>Let the UI know about new deaths.</summary>
	 * <param name="NumDeaths">Number.</param>
	 **/
	private void UpdateNumDeathsDisplay(int NumDeaths) {
		if (null != m_NumDeathsUITextGauge) {
			m_NumDeathsUITextGauge.SetValue(NumDeaths);
		}
	}
	private void UpdateScoreDisplay(int score) {
		if (null != m_ScoreUITextGauge) {
			m_ScoreUITextGauge.SetValue(score);
		}
	}
	/**
	 * <summary>Let the UI know about new levels.</summary>
	 * <param name="Level">Number.</param>
	 **/
	private void UpdateLevelDisplay(int Level) {
		if (null != m_LevelUITextGauge) {
			m_LevelUITextGauge.SetValue(Level);
		}
	}
	/**
	 * <summary>Let the UI know about new upgrade points.  Obey the option to autospend.</summary>
	 * <param name="UpgradePoints">Number.</param>
	 **/
	private void UpdateUpgradesDisplay(int UpgradePoints) {
		bool IsAutoUpgrading = false;
		Messenger<bool>.BroadcastToAllListeners("IsAutoSpendUpgradePoints", ref IsAutoUpgrading);
		
		// The frame is hidden at zero or fewer points or while auto-spend is on. The number gauge
		// is updated either way.
		bool UpgradesZeroOrAutoPurchase = UpgradePoints <= 0 || IsAutoUpgrading;
		
		if (null != m_UpgradesUIFrame) {
			m_UpgradesUIFrame.gameObject.SetActive(!UpgradesZeroOrAutoPurchase);
		}
		if (null != m_UpgradesUITextGauge) {
			m_UpgradesUITextGauge.SetValue(UpgradePoints);
		}
	}

}
