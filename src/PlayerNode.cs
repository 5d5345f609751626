/*
 * Holds the state for one player: team, network identity, spawned object, perk and boost slots,
 * disconnect bookkeeping, account options, forge and tech loadouts, and a MetricsManager and
 * AchievementKeeper built around this node. Disconnect time is tracked as open intervals stamped
 * from Time.realtimeSinceStartup. Each interval is added to Metrics.DisconnectTime when the player
 * reconnects or when SaveScore runs, and ResetDisconnectTime clears the total. Stats and options
 * each round-trip through a string: JSON for Metrics, a comma list for options. Tech and forge
 * loadouts are stored here and applied only once m_SpawnedObject has a ship instance.
 */
using UnityEngine;
using System.Timers;
using System.Collections;
using System.Collections.Generic;
using System;


public class PlayerNode{
	//Inner Classes
	public class TeamInfo {
		public Color color;
		public string name;
	}
	public class PerkData {
		public int Index = -1;
		public float CoolDown;
	}
	public class BoostData {
		public int Index = -1, OptionID = -1;
	}
	
	//Initialized vars
	private static TeamInfo[] Teams = new TeamInfo [] {
		new TeamInfo() {
			// Order matters: indices 0 and 1 are the playable teams, and the last entry is the
			// neutral fallback that GetTeamData returns for every other value.
			color = new Color(62.0f/255.0f, 74.0f/255.0f, 162.0f/255.0f)
			,name = "Good"
		}
		,new TeamInfo() {
			color = new Color(148.0f/255.0f,30.0f/255.0f,25.0f/255.0f)
			,name = "Evil"
		}
        ,new TeamInfo() {
            color = Color.white
            , name = "None"
        }
	};


    public const int NO_TEAM = -1;
    public const int UNINITIALIZED_TEAM = -2;

	public const char STATS_SERIALIZE_DELIM = '|';
	
	//References
	public bool m_IsMe;
	
	//Variables
    private bool m_Disconnected;
	
    public float m_ReadyForRespawnTime;
    public bool m_LoggedInWhileRespawn;
    /// <summary>
    /// Zero means no disconnect interval is open; SetDisconnected and SaveScore both test for that
    /// before adding elapsed time.
    /// </summary>
    public float m_DisconnectTime; //Last time the player left
    public static float sm_DisconnectRewardExpirationTime = 120.0f; //2 minutes
    public int m_AFKTimes;

	public string m_AuthToken   = String.Empty;
    string     m_ForgeLoadout   = String.Empty;
	public int m_TeamIndex      = NO_TEAM;
    public bool m_RevealMap     = false;
	public	bool	m_IsBot	= false;
    public DateTime? m_MutedUntil = null;
	public Dictionary<int, QuavaVoAPIModels.UserOption> m_PlayerOptions = null;

	//Network
	public uLink.NetworkPlayer m_NetworkPlayer = new uLink.NetworkPlayer();
	public uLink.NetworkViewID m_PlayerViewID = new uLink.NetworkViewID();
	public SpawnerNode m_SpawnedObject = null;
	
    //DeathHelpers
	public  float   m_LastDiedTime;
	public  Vector3 m_LastDiedPosition = Vector3.zero;
	public bool     m_IsPlayerUnderBotControl = false;

    //Perks
    public PerkData[] m_Perks = new PerkData[2];

    //Boosts
    public BoostData[] m_Boosts = new BoostData[2];
    
    //Perk Cooldowns
    public float m_PerkCooldownUpdateOnRespawn;

	//Metrics
	public MetricsManager Metrics;
    //Achievments
    public AchievementKeeper Achievements;

	//Upgrade System
	public TechLoadout m_TechLoadout;

	private bool m_StatsSubmitted;

    //concede
    public enum ConcedeVoteOptions
    {
        NO_VOTE,
        FOR,
        AGAINST
    }

    public ConcedeVoteOptions m_ConcedeVote = ConcedeVoteOptions.NO_VOTE;
    public float m_LastConcedeVoteInitiate;

    /// <summary>
    /// Fills every perk and boost slot, so callers can read slot fields without null checks; each
    /// slot starts with Index -1. Metrics and Achievements are given this node as their owner.
    /// </summary>
    public PlayerNode()
    {
        for(int i = 0; i < m_Perks.Length; ++i)
        {
            m_Perks[i] = new PerkData();
        }

        for (int i = 0; i < m_Boosts.Length; ++i)
        {
            m_Boosts[i] = new BoostData();
        }

		Metrics = new MetricsManager(this);
        Achievements = new AchievementKeeper(this);
    }

	/// <summary>
	/// Only 0 and 1 select a real team. With three entries the test is team &gt; -1 &amp;&amp; team
	/// &lt; 2, so NO_TEAM (-1), UNINITIALIZED_TEAM (-2) and 2 or above all return the white neutral
	/// entry.
	/// </summary>
	public static TeamInfo GetTeamData(int team)
	{
		if(team > -1 && team < Teams.Length-1)//last one is unassigned
			return Teams[team];
		else
			return Teams[Teams.Length-1];
	}

    public static Color GetRelativeTeamColor(bool sameTeam)
    {
        return (sameTeam ? Color.green : Color.red);
    }

    public void SetDisconnected(bool disconnected)
    {
        // Repeated calls with the same value do nothing, so a second disconnect cannot restart the
        // interval and lose the time already counted.
        if (this.m_Disconnected != disconnected)
        {
            this.m_Disconnected = disconnected;
            if (disconnected)
            {
                m_DisconnectTime = Time.realtimeSinceStartup; 
                Debug.Log("Player Disconnected (" + Metrics.EndAccountID.ToString() + ") [" + m_DisconnectTime.ToString() + "]");
            }
            else
            {
                // Example: a disconnect at 100 s and a reconnect at 130 s add 30 s to
                // Metrics.DisconnectTime. The stamp then returns to zero, so a later call cannot
                // count the same span twice.
                if (m_DisconnectTime != 0.0f)
                {
                    float end = Time.realtimeSinceStartup;
                    float duration = end - m_DisconnectTime;
                    Metrics.DisconnectTime += duration;
                    
                    m_DisconnectTime = 0.0f;
                    Debug.Log("Player No Longer Disconnected (" + Metrics.EndAccountID.ToString() + "), duration: " + duration.ToString() + " [" + end.ToString() + "]" + "{" + Metrics.DisconnectTime.ToString() + "}");
                }
            }
        }
    }

    public bool IsDisconnected()
    {
        return this.m_Disconnected;
    }

    /// <summary>
    /// Clears the accumulated total. If the player is still disconnected, a new interval starts
    /// now, so time before the reset is not counted again.
    /// </summary>
    public void ResetDisconnectTime()
    {
        Metrics.DisconnectTime = 0;
        m_DisconnectTime = (m_Disconnected ? Time.realtimeSinceStartup : 0.0f);
    }

    public void SaveScore(float leaverTime, float elapsedGameTime, int winningTeam, bool isPVP)
    {
        // Closes an interval that is still open, so a player who never came back still has their
        // time counted before Metrics.SaveScore reads it.
        if (m_Disconnected && m_DisconnectTime > 0) //Wrap up any remaining disconnect time
        {
            float end = Time.realtimeSinceStartup;
            float duration = end - m_DisconnectTime;
            Metrics.DisconnectTime += duration;
            
            m_DisconnectTime = 0.0f;
            Debug.Log("Player Disconnected At SaveScore (" + Metrics.EndAccountID.ToString() + "), duration: " + duration.ToString() + " [" + end.ToString() + "]" + "{" + Metrics.DisconnectTime.ToString() + "}");  
        }

        int lastAvgPing = 0;
        // An unassigned network player, such as a bot or a player who has left, reports a ping of
        // 0.
        if(m_NetworkPlayer != uLink.NetworkPlayer.unassigned){
			lastAvgPing = m_NetworkPlayer.averagePing;
        }
		
		Metrics.SaveScore(leaverTime,lastAvgPing,m_Disconnected,elapsedGameTime, winningTeam, isPVP);
    }
	
	
	public void Cleanup()
	{
        Achievements.DestroyListener();
	}
	
	public void ResetLoadoutLevels()
	{
		Metrics.Loadout0 = 1;
		Metrics.Loadout1 = 0;
		Metrics.Loadout2 = 0;
		Metrics.Loadout3 = 0;
		Metrics.ShipLevel = 0;
		Metrics.UpgradePoints = 0;
	}
	
	
	/// <summary>
	/// Array assignment shares references, so afterwards both nodes read and write the same perk
	/// and boost slot objects.
	/// </summary>
	public void InitializeOfflineFromLast(PlayerNode OtherNode)
	{
		Metrics.EndAccountID = OtherNode.Metrics.EndAccountID;
		Metrics.SessionID = OtherNode.Metrics.SessionID;
		m_Perks = OtherNode.m_Perks;
        m_Boosts = OtherNode.m_Boosts;
	}

	
	public string SerializeStats()
	{
        return JsonWrapper.Serialize<MetricsManager>(Metrics);
	}
	
	public void UnSerializeStats(string SerializedPlayer)
	{
        // On a parse failure the error is logged and Metrics keeps its previous object instead of
        // becoming null.
        try
        {
            Metrics = JsonWrapper.Deserialize<MetricsManager>(SerializedPlayer);
        }
        catch(Exception ex)
        {
            Debug.LogError("Bad deserialize of player stats: " + ex.Message);
        }
	}
	
	
	public string SerializeOptions()
	{
		string ret = string.Empty;
		if(m_PlayerOptions==null) return ret;
		
		// Only keys listed in the switch, currently just Founder, are written. For example, keys
		// {Founder, 9} give just the Founder number, and a null dictionary gives an empty string.
		foreach(int option in m_PlayerOptions.Keys)
		{
			bool valid = false;
			switch(option)
			{
			case (int)Constants.Options.Founder:
				valid = true;
				break;
			}
			if(!valid) continue;
			
			if(ret.Length>0) ret += ",";
			ret += option.ToString();
		}
		return ret;
	}
	
	public void UnSerializeOptions(string SerializedPlayer)
	{
		m_PlayerOptions = null;
		// An empty string leaves m_PlayerOptions null. Otherwise each comma-separated number
		// becomes a key, a repeated number overwrites the same entry, and Convert.ToInt32 throws
		// on text that is not a number.
		if(SerializedPlayer.Length==0) return;
		
		m_PlayerOptions = new Dictionary<int, QuavaVoAPIModels.UserOption>();
		string[] options = SerializedPlayer.Split(',');
		for(int i=0; i<options.Length; ++i)
		{
			int option = System.Convert.ToInt32(options[i]);
			m_PlayerOptions[option] = new QuavaVoAPIModels.UserOption(option);
		}
	}



	
	/// <summary>
	/// Coroutine. An account ID of 0 skips the save and only waits one frame. In both cases
	/// m_StatsSubmitted is set after that step finishes.
	/// </summary>
	public IEnumerator StoreStats(MonoBehaviour parent)
	{	
		if(Metrics.EndAccountID == 0)
			yield return null;
		else
			yield return parent.StartCoroutine(Metrics.SafeSaveUser());

        m_StatsSubmitted = true;
	}

    public bool GetStatsSubmitted() { return m_StatsSubmitted; }

    public void UpdatePerkCooldownsOnRespawn()
    {
        foreach (PerkData perk in m_Perks)
        {
            // The pending adjustment is added to each cooldown, clamped at zero, and then cleared.
            // Example: a cooldown of 3 with an adjustment of -5 becomes 0.
            perk.CoolDown = Mathf.Max(0.0f, perk.CoolDown + m_PerkCooldownUpdateOnRespawn);
        }
        m_PerkCooldownUpdateOnRespawn = 0.0f;
    }

	public string SerializeTech()
	{
		if(m_TechLoadout != null)
			return m_TechLoadout.Serialize();
		else
			return null;
	}

	public void UpdateTechLoadout(string serializedLoadout)
	{
		// Replaces the old loadout with a new object, so no state from the previous loadout
		// carries over.
		m_TechLoadout = new TechLoadout();
		m_TechLoadout.Deserialize(serializedLoadout);
	}

	public void ValidateTechLoadout(TechProgression progression)
	{
		if(m_TechLoadout != null)
			m_TechLoadout.Validate(progression, Metrics.EndAccountID);
	}

	public void ApplyAllTech()
	{
		// Tech is applied only when a loadout exists and a ship instance has spawned; otherwise
		// the call does nothing.
		if(m_TechLoadout != null && 
		   this.m_SpawnedObject != null && 
		   null != this.m_SpawnedObject.m_ShipInstance)
		   m_TechLoadout.ApplyAllTechToObj(
			this.m_SpawnedObject.m_ShipInstance.gameObject,
			this.Metrics);
	}

    public void ApplyTechForLevelUp()
    {
        if (m_TechLoadout != null &&
            this.m_SpawnedObject != null &&
            null != this.m_SpawnedObject.m_ShipInstance)
            m_TechLoadout.ApplyLevelUpTechToObj(
             this.m_SpawnedObject.m_ShipInstance.gameObject,
             this.Metrics);
    }

	
	
	
	public string GetForgeLoadout()
	{
		return m_ForgeLoadout;
	}
	
	
	public void UpdateForgeLoadout(string serializedLoadout)
	{
		m_ForgeLoadout = serializedLoadout;
	}
	
	public void ApplyForgeLoadout(ForgeDefinition fDef)
	{
		// The spawned object, its ship instance and the definition must all be non-null, or the
		// stored loadout string is not applied.
		if(this.m_SpawnedObject != null && null != this.m_SpawnedObject.m_ShipInstance && null!=fDef)
        {
			fDef.ApplyForgeLoadout(this.m_SpawnedObject.m_ShipInstance.gameObject, m_ForgeLoadout);
        }
	}
}
