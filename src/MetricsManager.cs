/*
 * Tracks one player's match statistics, score and rating, and reports events to MetricsAPI. Kill,
 * assist and death calls classify the opponent with Stats.GetOpponentType and record it in two
 * MetricsData tallies: Totals covers the whole match, and CurrentLevelTotals is replaced by
 * LevelUp at each level. Each event also adds fixed score points and is reported when metrics are
 * enabled and this runs on the server or, except for assists, for the local owner. Init must run
 * before any of these because it creates both tallies, and the constructors call it. Game time,
 * player lists and account records come from Messenger broadcasts that return values through ref
 * arguments. At match end the class grants achievements, computes XP and adjusts ratings with an
 * Elo-style formula, either per team in CalculateAndApplyRatings or per player in GameOver.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Pathfinding.Serialization.JsonFx;
using ENDGames.Localization;

public class MetricsManager
{
	// Non-game
	public enum MetricKeys
	{
		// Buttons
		LeftMatch,
		Solo_JoinLobby,
		Solo_StartMatch,
		Solo_LeaveMatch,
		Solo_FinishMatch,
		Queue_Joined,
		Queue_Left,
		Room_Joined,
		Room_Left,
		Party_Joined,
		Party_Left,
	}
	
	// Player Data
	public string PlatformUserID = string.Empty;
	/// <summary>
	/// Account identifier used as the key for every account lookup, ban and achievement broadcast;
	/// match-end code treats zero or below as not a player account, with -999 also accepted for the
	/// tutorial hand-off.
	/// </summary>
	public long EndAccountID = 0;
	public string Handle = string.Empty;
	public bool Founder = false;
	public bool IsDead = false;
	public int Team = -1;
	public int AccountLevel = 0;
	public int Rating;
	/// <summary>
	/// Set by CalculateAndApplyRatings to this player's final rounded rating change.
	/// </summary>
	public int RatingDelta;
	
	/// <summary>
	/// SessionID identifies this player in every MetricsAPI event; the attribute keeps it out of
	/// JSON serialization, like the other ignored fields below.
	/// </summary>
	[JsonIgnoreAttribute]
	public long SessionID = 0;

	// Current Loadout Settings
	public int ShipOptionID = 0;
	public int ShipType = 0;
	public int SkinType = 0;
	public int WeaponSkinType = -1;
	public int ShipMasteryLevel = 0;
	public int ShipTier = 0;
	
	public int WeaponOptionID = 0;
	public int WeaponType = 0;
	public int WeaponMasteryLevel = 0;
	
	public int AvatarType = 0;
	public int AvatarSkinType = -1;
	
	// Metric Data
	public int Level = 0;
	public int Score = 0;
	public float IgcEarned = 0;
	public int XpEarned = 0;
	public int AvgLatency = 0;
	public float DisconnectTime = 0;
	
	/// <summary>
	/// SaveScore resets this to 1 and changes it only for a disconnect after leaverTime, to 0 or -5
	/// depending on GameMode.GameOverCounter.
	/// </summary>
	public short AfkVal = 1;
	
	[JsonIgnoreAttribute]
	public int SpeedHackTriggers = 0;
	[JsonIgnoreAttribute]
	public int SpeedHackBans = 0;
	
	/// <summary>
	/// Upgrade counters for loadouts 0 to 3, advanced by UpgradeLoadout and read by
	/// GetLoadoutLevel; Loadout0 starts one step ahead of the others.
	/// </summary>
	[JsonIgnoreAttribute]
	public int Loadout0 = 1; // Always show Loadout 0
	[JsonIgnoreAttribute]
	public int Loadout1 = 0;
	[JsonIgnoreAttribute]
	public int Loadout2 = 0;
	[JsonIgnoreAttribute]
	public int Loadout3 = 0;
	/// <summary>
	/// Ship upgrade counter, addressed as loadout 10 by UpgradeLoadout and GetLoadoutLevel.
	/// </summary>
	[JsonIgnoreAttribute]
	public int ShipLevel = 0;
	[JsonIgnoreAttribute]
	public int UpgradePoints = 0;
	/// <summary>
	/// Reset by Respawn; AddDeath subtracts it from the current game time to report how long the
	/// life lasted.
	/// </summary>
	[JsonIgnoreAttribute]
	public float LifeStartSeconds = 0f; // Time at which this life of current player began
	
    // Honor votes
	public int HonorFriendly = 0;
	public int HonorHelpful = 0;
	public int HonorOpponent = 0;
	public int HonorTeamwork = 0;

	// EOM Stats
	public MetricsData Totals;
	/// <summary>
	/// Replaced with an empty tally on every LevelUp, so it holds only events since the latest
	/// level change, while Totals spans the whole match.
	/// </summary>
	public MetricsData CurrentLevelTotals;
	
	/// <summary>
	/// Per-opponent-type tallies of kills, deaths and assists, keyed by the OpponentType name, plus
	/// streak, damage and atom counters. The Get methods insert a zero entry for a missing key, so
	/// merely reading a count adds that key to the dictionary.
	/// </summary>
	public class MetricsData
	{
		public Dictionary<string, int> Kills = new Dictionary<string, int>();
		public Dictionary<string, int> Deaths = new Dictionary<string, int>();
		public Dictionary<string, int> Assists = new Dictionary<string, int>();
		
		public float TimestampSeconds = 0; // Time at which level up occurred

		public int CurrentKillStreak = 0;
		public int HighestKillStreak = 0;
		public int KillsWithShip = 0;
		public int KillsWithWeapon = 0;
		
		public int CurrentDeathStreak = 0;
		public int HighestDeathStreak = 0;
		
		public int DamageTaken = 0;
		public int DamageDealt = 0;
		public int DamageHealed = 0;
		
		public int AtomBountyTotal = 0;
		public int AtomDepositTotal = 0;
		public int AtomCollected = 0;
		public int AtomAtDepot = 0;
		
		/// <summary>
		/// Sums every opponent type, including Self and Other; an empty dictionary gives 0.
		/// </summary>
		public int TotalKills
		{
			get 
			{ 
				int count = 0;
				foreach (int item in Kills.Values)
				{
					count += item;
				}
				return count;
			}
		}
		public int TotalDeaths
		{
			get 
			{ 
				int count = 0;
				foreach (int item in Deaths.Values)
				{
					count += item;
				}
				return count;
			}
		}
		public int TotalAssists
		{
			get 
			{ 
				int count = 0;
				foreach (int item in Assists.Values)
				{
					count += item;
				}
				return count;
			}
		}
		
		/// <summary>
		/// Divides kills of players only by deaths from every source, and with no deaths returns
		/// the kill count itself. Example: 3 player kills and 2 deaths give 1.5; 3 kills and 0
		/// deaths give 3.
		/// </summary>
		public float KdRatio
		{
			get
			{
				int deaths = TotalDeaths;
				int kills = GetKills(Stats.OpponentType.Player);
				if (deaths == 0)
				{
					return kills;
				}
				else
				{
					return (float)kills / deaths;
				}
			}
		}
		
		/// <summary>
		/// Counts the kill for its type and for the projectile origin; UNKNOWN or any other origin
		/// adds to neither origin counter. Only a player kill made while the killer is alive
		/// extends the kill streak and clears the death streak.
		/// </summary>
		public void AddKill(Stats.OpponentType type, bool isDead, Projectile.OriginatorType originatorType)
		{
			int currentCount = GetKills(type);
			Kills[type.ToString()] = currentCount + 1;
			
			switch (originatorType)
			{
				case Projectile.OriginatorType.SHIP:
					KillsWithShip++;
					break;
				case Projectile.OriginatorType.WEAPON:
					KillsWithWeapon++;
					break;
			}
			
			if (type == Stats.OpponentType.Player && !isDead)
			{
				CurrentDeathStreak = 0;
				CurrentKillStreak++;
				HighestKillStreak = Mathf.Max(HighestKillStreak, CurrentKillStreak);
			}
		}
		
		/// <summary>
		/// Overwrites the count for the type instead of adding to it.
		/// </summary>
		public void SetKills(Stats.OpponentType type, int kills)
		{
			int currentCount = GetKills(type);
			Kills[type.ToString()] = kills;
		}
		
		public int GetKills(Stats.OpponentType type)
		{
			if (!Kills.ContainsKey(type.ToString()))
			{
				Kills.Add(type.ToString(), 0);
			}
			return Kills[type.ToString()];
		}
		
		/// <summary>
		/// The fraction is dropped on each call, so adding 0.6 twice adds nothing.
		/// </summary>
		public void AddDamageTaken(float amount)
		{
			DamageTaken += (int)amount;
		}
		
		/// <summary>
		/// Positive amounts go to DamageDealt; zero or negative amounts are added to DamageHealed
		/// with their sign kept, truncated toward zero.
		/// </summary>
		public void AddDamageDealt(float amount)
		{
			if (amount > 0)
			{
				DamageDealt += (int)amount;
			}
			else
			{
				DamageHealed += (int)amount;
			}
		}
		
		/// <summary>
		/// Any death, whatever its type, ends the kill streak and extends the death streak.
		/// </summary>
		public void AddDeath(Stats.OpponentType type)
		{
			int currentCount = GetDeaths(type);
			Deaths[type.ToString()] = currentCount + 1;
			
			CurrentKillStreak = 0;
			CurrentDeathStreak++;
			HighestDeathStreak = Mathf.Max(HighestDeathStreak, CurrentDeathStreak);
		}
		
		public int GetDeaths(Stats.OpponentType type)
		{
			if (!Deaths.ContainsKey(type.ToString()))
			{
				Deaths.Add(type.ToString(), 0);
			}
			return Deaths[type.ToString()];
		}
		
		/// <summary>
		/// Assists leave both streaks untouched.
		/// </summary>
		public void AddAssist(Stats.OpponentType type)
		{
			int currentCount = GetAssists(type);
			Assists[type.ToString()] = currentCount + 1;
		}
		
		public void SetAssists(Stats.OpponentType type, int assists)
		{
			int currentCount = GetAssists(type);
			Assists[type.ToString()] = assists;
		}
		
		public int GetAssists(Stats.OpponentType type)
		{
			if (!Assists.ContainsKey(type.ToString()))
			{
				Assists.Add(type.ToString(), 0);
			}
			return Assists[type.ToString()];
		}
	}

	/// <summary>
	/// Keyed by the achievement enum name; each entry gathers how many times it unlocked and the
	/// summed IGC reward. Created by Init; AchievementUnlocked and the achievement part of
	/// CalculateScore skip it while it is null.
	/// </summary>
	public Dictionary<string, UnlockedAchievement> UnlockedAchievements;

	public class UnlockedAchievement
	{
		public int OptionID;
		public int IgcValue;
		public int Count = 1;
	}

	public static bool BoostSystemEnabled = true;
	public static bool BonusSystemEnabled = false;
	/// <summary>
	/// When true, CalculateAndApplyRatings skips the whole rating update for any match containing a
	/// bot; GameOver skips bot matches regardless of this flag.
	/// </summary>
	public static bool sm_BotsCancelRating = true;
	/// <summary>
	/// Divisor of the rating gap in GetExpectedRatingScore: a gap of 400 points gives the weaker
	/// side an expected score of 1/11.
	/// </summary>
	private static float cRatingConst = 400.0f;
	/// <summary>
	/// Rating assumed for a team with no counted players, and the threshold above which KValue
	/// returns its smallest step.
	/// </summary>
	private static int cDefaultRating = 1200;
	/// <summary>
	/// Rating used for bots, and the value a partly connected player's rating is pulled toward.
	/// </summary>
	public static int sm_BotRating = 600;
	// Score
	public const int sUpgradeShip = 10;	
	private const int cNewPlayers = 2;
	private const int cNormalPlayers = 5;
	
	/// <summary>
	/// Score points per event by opponent type, applied by the AddScore_ methods; deaths subtract.
	/// Example: 2 player kills, 1 AI assist and 1 self death give 200 + 8 - 45 = 163.
	/// </summary>
	public const int killPlayer = 100;
	public const int killAI = 20;
	public const int killStructure = 150;
	public const int assistPlayer = 35;
	public const int assistAI = 8;
	public const int assistStructure = 50;
	public const int deathPlayer = -45;
	public const int deathAI = -25;
	public const int deathStructure = -35;
	public const int deathSelf = -45;
	
	/// <summary>
	/// Player this instance belongs to, null when built with the parameterless constructor; its
	/// m_IsMe flag lets a client report events for its own player.
	/// </summary>
	[JsonIgnoreAttribute]
	protected PlayerNode m_Owner = null;
	
	public MetricsManager() 
	{
		Init(null);
	}
	
	public MetricsManager(PlayerNode owner)
	{
		Init(owner);
	}
	
	/// <summary>
	/// Replaces both tallies and the achievement table. Level is not reset, so the LevelUp call
	/// below brings a fresh instance from 0 to level 1.
	/// </summary>
	public void Init(PlayerNode owner)
	{
		m_Owner = owner;
		
		Totals = new MetricsData();
		
		// Creates CurrentLevelTotals; because Level becomes 1 here, the Level > 1 test in LevelUp
		// keeps this first call from being reported.
		LevelUp(0, Vector3.zero);
		
		UnlockedAchievements = new Dictionary<string, UnlockedAchievement>();
	}
	
	/// <summary>
	/// Updates both tallies and the score, then reports through MetricsAPI.AddKill with its last
	/// argument true and empty key and origin strings; unlike kills and deaths, assists are
	/// reported only on a server or cell server.
	/// </summary>
	public void AddAssist(GameObject opponent, GameObject self, PlayerNode opponentPlayer)
	{
		Stats.OpponentType type = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Totals.AddAssist(type);
		CurrentLevelTotals.AddAssist(type);
		AddScore_Assist (type);
		
		if (MetricsAPI.s_MetricsEnabled && uLink.Network.isServerOrCellServer)
		{
			// When there is no opponent PlayerNode, session and level are sent as 0.
			long opponentSessionId = 0;
			byte opponentLevel = 0;
			if (opponentPlayer != null)
			{
				opponentSessionId = opponentPlayer.Metrics.SessionID;
				opponentLevel = (byte)opponentPlayer.Metrics.Level;
			}
			
			string metricKey = string.Empty;
			string metricOriginator = string.Empty;
			byte metricLevel = 0;
			MetricsAPI.AddKill(SessionID, (byte)Level, type.ToString(), metricKey, metricOriginator, metricLevel, GetTimeElapsed(), 
				opponent.transform.position, opponentSessionId, opponentLevel, true);
		}
	}
	
	/// <summary>
	/// A missing loadout counts as an UNKNOWN origin and sends empty key and origin strings. IsDead
	/// is read at the moment of the kill, so a kill landed after death does not extend the streak.
	/// </summary>
	public void AddKill(GameObject opponent, GameObject self, Projectile loadout, PlayerNode opponentPlayer)
	{
		Stats.OpponentType type = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Projectile.OriginatorType originatorType = (loadout != null) ? loadout.m_MetricOriginator : Projectile.OriginatorType.UNKNOWN;
		
		Totals.AddKill(type, IsDead, originatorType);
		CurrentLevelTotals.AddKill(type, IsDead, originatorType);
		AddScore_Kill (type);
		
		if (MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			long opponentSessionId = 0;
			byte opponentLevel = 0;
			if (opponentPlayer != null)
			{
				opponentSessionId = opponentPlayer.Metrics.SessionID;
				opponentLevel = (byte)opponentPlayer.Metrics.Level;
			}
			
			string metricKey = string.Empty;
			byte metricLevel = 0;
			string metricOriginator = string.Empty;
			if (loadout != null)
			{
				// Falls back to the loadout's object name when no metric key is set.
				metricKey = (string.IsNullOrEmpty(loadout.m_MetricKey)) ? loadout.name : loadout.m_MetricKey;
				metricLevel = (byte)loadout.m_MetricLevel;
				metricOriginator = loadout.m_MetricOriginator.ToString();
			}
			MetricsAPI.AddKill(SessionID, (byte)Level, type.ToString(), metricOriginator, metricKey, metricLevel, GetTimeElapsed(), 
				opponent.transform.position, opponentSessionId, opponentLevel, false);
		}
	}
	
	public void AddDeath(GameObject opponent, GameObject self, Projectile loadout, PlayerNode opponentPlayer)
	{
		Stats.OpponentType type = Stats.GetOpponentType(opponent, self, opponentPlayer, m_Owner);
		Totals.AddDeath(type);
		CurrentLevelTotals.AddDeath(type);
		AddScore_Death (type);
		
		if (MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			long opponentSessionId = 0;
			byte opponentLevel = 0;
			if (opponentPlayer != null)
			{
				opponentSessionId = opponentPlayer.Metrics.SessionID;
				opponentLevel = (byte)opponentPlayer.Metrics.Level;
			}
			
			string metricKey = string.Empty;
			byte metricLevel = 0;
			string metricOriginator = string.Empty;
			if (loadout != null)
			{
				metricKey = loadout.m_MetricKey;
				metricLevel = (byte)loadout.m_MetricLevel;
				metricOriginator = loadout.m_MetricOriginator.ToString();
			}
			
			// Life length is game time since the last Respawn; before any Respawn LifeStartSeconds
			// is 0, so it equals the whole elapsed time.
			float totalElapsed = GetTimeElapsed();
			float lifetimeElapsed = totalElapsed - LifeStartSeconds;
			MetricsAPI.AddDeath(SessionID, (byte)Level, type.ToString(), metricOriginator, metricKey, metricLevel, GetTimeElapsed(), 
				lifetimeElapsed, self.transform.position, opponentSessionId, opponentLevel);
		}
	}
	
	public void Respawn()
	{
		LifeStartSeconds = GetTimeElapsed();
	}
	
	/// <summary>
	/// Advances Level by one and banks the upgrade points, reports levels above 1, then starts a
	/// fresh per-level tally stamped with the current game time.
	/// </summary>
	public void LevelUp(int upgradePoints, Vector3 position)
	{
		Level++;
		UpgradePoints += upgradePoints;
		
		float gameTimeElapsed = GetTimeElapsed();
		
		if (Level > 1 && MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			MetricsAPI.AddLevel(SessionID, (byte)Level, gameTimeElapsed, position);
		}
		
		// Once we've logged the data we need to set it was this tier's data to build for the next tier
		CurrentLevelTotals = new MetricsData();
		// We set the current time within the level total data so as to be able to derive how long the player has been a given level
		CurrentLevelTotals.TimestampSeconds = gameTimeElapsed;
	}
	
	/// <summary>
	/// Post-increment makes the reported level the value before this upgrade: with Loadout1 at 0,
	/// upgrading loadout 1 reports 0 and leaves Loadout1 at 1. Any number other than 0 to 3 or 10
	/// changes no counter and reports level 0.
	/// </summary>
	public void UpgradeLoadout(int loadout, Vector3 position)
	{
		int level = 0;
		switch(loadout)
		{
		case 0:
			level = Loadout0++;
			break;
		case 1:
			level = Loadout1++;
			break;
		case 2:
			level = Loadout2++;
			break;
		case 3:
			level = Loadout3++;
			break;
		case 10:
			level = ShipLevel++;
			break;
		}
		
		if (MetricsAPI.s_MetricsEnabled && (uLink.Network.isServerOrCellServer || m_Owner.m_IsMe))
		{
			// The loadout number is sent plus one, so loadouts 0 to 3 go out as 1 to 4 and the
			// ship, 10, as 11.
			MetricsAPI.AddUpgrade(SessionID, (byte)(loadout + 1), (byte)Level, (byte)level, GetTimeElapsed(), position);
		}
	}
	
	/// <summary>
	/// Reads the counters UpgradeLoadout advances; any other number gives 0.
	/// </summary>
	public int GetLoadoutLevel(int loadout)
	{
		int level = 0;
		switch(loadout)
		{
		case 0:
			level = Loadout0;
			break;
		case 1:
			level = Loadout1;
			break;
		case 2:
			level = Loadout2;
			break;
		case 3:
			level = Loadout3;
			break;
		case 10:
			level = ShipLevel;
			break;
		default:
			break;
		}
		return level;
	}
	
	public void LeftMatch(GameMode.GameModeEnum gameMode)
	{
		if (MetricsAPI.s_MetricsEnabled)
		{
		}
	}
	
	/// <summary>
	/// Adds the unlock to the table, merging repeats into one entry, then scores only this single
	/// unlock. Example: a second unlock worth 50 after a first worth 50 raises the entry to Count 2
	/// and IgcValue 100, but scores Count 1 and IGC 50.
	/// </summary>
	public void AchievementUnlocked(Constants.Achievements achievement)
	{
		if (UnlockedAchievements == null)
		{
			return;
		}
		
		string key = achievement.ToString();
		int igcValue = AchievementManager.GetFinalIgcReward((int)achievement, EndAccountID, false);
		
		UnlockedAchievement data = null;
		if (UnlockedAchievements.TryGetValue(key, out data))
		{
			data.Count++;
			data.IgcValue += igcValue;
		}
		else
		{
			data = new UnlockedAchievement() { OptionID = (int)achievement, Count = 1, IgcValue = igcValue };
			UnlockedAchievements.Add(key, data);
		}
		
		// A fresh record is passed so the merged Count and IgcValue are not scored again;
		// CalculateScore later rescores the whole table from zero.
		AddScore_Achievement(new UnlockedAchievement() { OptionID = data.OptionID, Count = 1, IgcValue = igcValue });
	}	
	
	/// <summary>
	/// Broadcasts end-of-match achievements to listener through the AchieveMatchEnd message and
	/// ranks playerList for placement achievements; a match on an adventure map gets none.
	/// </summary>
	public void DoMatchEndAchievements(int winningTeam, GameObject listener, ArrayList playerList, bool checkFirstWinOfTheDay, bool isPvP)
	{
		if(!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
		{
			return;
		}
		
		// Only deaths to AI are checked; deaths to players or structures do not block this one.
		if (Totals.GetDeaths(Stats.OpponentType.AI) == 0)
		{
			Constants.Achievements a = Constants.Achievements.BestPractices;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref a);
		}

		// The tutorial hand-off runs for positive account IDs and for -999.
		if (TutorialManager.IsTutorialActive() &&  (EndAccountID>0 || EndAccountID == -999))
		{
			Messenger<GameObject, long>.BroadcastToAllListeners("TutorialMatchEndAchievements", ref listener, ref EndAccountID);
		}
		

		// Leaver-aware medal achievements
		float leaverTime = 0f;
		// Listeners fill leaverTime for the score comparer used in the medal ranking; it stays 0
		// if none answers.
		Messenger<float>.BroadcastToAllListeners("GetLeaverTime", ref leaverTime);
		
		// Positions 0, 1 and 2 of the score ranking receive the gold, silver and bronze medals.
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.GoldMedal, new SortComparerPlayerNodeByScore(leaverTime), 0, playerList, EndAccountID, false);
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.SilverMedal, new SortComparerPlayerNodeByScore(leaverTime), 1, playerList, EndAccountID, false);
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.BronzeMedal, new SortComparerPlayerNodeByScore(leaverTime), 2, playerList, EndAccountID, false);
	
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.NiceGuy, new SortComparerPlayerNodeByKillsPlayer(), -1, playerList, EndAccountID, false);
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.DroneWars, new SortComparerPlayerNodeByKillsAI(), 0, playerList, EndAccountID, false);
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.TopGun, new SortComparerPlayerNodeByKDRatio(), 0, playerList, EndAccountID, false);
		
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.ATOMHound, new SortComparerPlayerNodeByATOMS(), 0, playerList, EndAccountID, false);
		
		// CleanFinish, and later the four tier achievements, are broadcast here with no condition
		// of their own.
		Constants.Achievements cleanFinish = Constants.Achievements.CleanFinish;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref cleanFinish);
		// InTheBlack needs a ratio strictly above 1 and SkillsToPayTheBills at least 2; with no
		// deaths the ratio is the player kill count, so 2 player kills and no deaths qualify for
		// both.
		if (Totals.KdRatio > 1)
		{
			Constants.Achievements inTheBlack = Constants.Achievements.InTheBlack;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref inTheBlack);
		}
		if (Totals.KdRatio >= 2)
		{
			Constants.Achievements skillsToPayTheBillsAlias = Constants.Achievements.SkillsToPayTheBills;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref skillsToPayTheBillsAlias);
		}
		// Counts kills of every type, so one AI kill with no deaths is enough.
		if (Totals.TotalDeaths == 0 && Totals.TotalKills >= 1)
		{
			Constants.Achievements stayinAlive = Constants.Achievements.StayinAlive;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref stayinAlive);
		}
		if (Team == winningTeam)
		{
			Constants.Achievements victoryMedal = Constants.Achievements.VictoryMedal;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref victoryMedal);
			
			// Notice we must pass in the enum as an int or else the listener won't hear this.
			if(checkFirstWinOfTheDay && EndAccountID > 0 && isPvP)
			{
				// First win of the day goes only to PvP wins by a positive account ID. The stored
				// option for this achievement is looked up by numeric ID; an account with no
				// stored option gets the award, and one that obtained it less than a full day ago
				// does not.
				Constants.Achievements firstWinOfTheDay = Constants.Achievements.FirstWinOfTheDay;
				int tempID =(int)firstWinOfTheDay;
				QuavaVoAPIModels.UserOption optionInstance = null;
				Messenger<long,int,QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref EndAccountID, ref tempID, ref optionInstance);
				
				
				bool grant = true;
				System.TimeSpan timeSinceGrant = new System.TimeSpan(0);
				if(optionInstance!=null)
				{	
					timeSinceGrant = new System.TimeSpan(System.DateTime.UtcNow.Ticks-optionInstance.DateObtained.Ticks);
					// Example: obtained 0.5 days ago gives TotalDays 0.5, below 1, so grant
					// becomes false.
					if (timeSinceGrant.TotalDays < 1)
					{								
						grant = false;
					}
				}
				if(grant)
				{
					//Awarding a FirstWin of the Day to someone for the first time!
					Debug.Log("Awarding First Win of the Day ("+EndAccountID+")");
					Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref firstWinOfTheDay);
				}
				else
				{
					Debug.Log("Hasn't been Long Enough For New First Win Of the Day: "+ timeSinceGrant.TotalDays.ToString("F2")+" days ("+EndAccountID+")");
				}
			}			
			else if(!isPvP)
			{
				Debug.Log("Not a PVP match - No First Win of the Day ("+EndAccountID+")");
			}
			else if(EndAccountID <= 0)
			{
				Debug.Log ("Not a player account - No First Win of the Day ("+EndAccountID+")");
			}
		}
		else if (checkFirstWinOfTheDay)
		{
			Debug.Log("Not on winning team - no First Win of the Day ("+EndAccountID+")");
		}
		Constants.Achievements recreational = Constants.Achievements.Recreational;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref recreational);
		Constants.Achievements semiPro = Constants.Achievements.SemiPro;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref semiPro);
		Constants.Achievements veteran = Constants.Achievements.Veteran;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref veteran);
		Constants.Achievements legend = Constants.Achievements.Legend;
		Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref legend);
		
		// Players are split by team 0 and 1 so KindOfABigDeal is ranked within each team; players
		// with any other team value are left out of both lists.
		ArrayList redList = new ArrayList();
		ArrayList blueList = new ArrayList();
		foreach(PlayerNode node in playerList)
		{
			if(node.Metrics.Team == 0)
			{
				redList.Add(node);
			}
			else if(node.Metrics.Team == 1)
			{
				blueList.Add(node);
			}
		}
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.KindOfABigDeal, new SortComparerPlayerNodeByKillsPlayer(), 0, redList, EndAccountID, true);
		AchievementTrigger.CheckStatsAchievement(Constants.Achievements.KindOfABigDeal, new SortComparerPlayerNodeByKillsPlayer(), 0, blueList, EndAccountID, true);
		if (isPvP)
		{
			Constants.Achievements pvpAchievement = Constants.Achievements.PvP;
			Messenger<Constants.Achievements>.Broadcast(listener, "AchieveMatchEnd", ref pvpAchievement);
		}
		
	}
	
	private int m_leaveScore = -1;
	/// <summary>
	/// Maps the leave score to a ban length: -10 or below gives 1440 minutes, -9 to -5 gives 30,
	/// anything higher gives 15. The field starts at -1 and is set from the loaded stats in
	/// OnLoadDragonPlayerStats before this runs.
	/// </summary>
	private int CalculateBanTimeInMinutes()
	{
		// BAN TIMES STATEFUL WHEN YOU LEAVE MATCHES
		return (m_leaveScore <= -10) ? (int)System.TimeSpan.FromHours(24).TotalMinutes : ((m_leaveScore <= -5) ? (int)System.TimeSpan.FromMinutes(30).TotalMinutes : (int)System.TimeSpan.FromMinutes(15).TotalMinutes);
	}
	
	/// <summary>
	/// Stores latency, sets AfkVal and computes XpEarned for the match; Score is logged as it
	/// stands, not recalculated.
	/// </summary>
	public void SaveScore(float leaverTime, int avgLatency, bool disconnected, float elapsedGameTime, int winningTeam, bool isPVP)
	{	
		AvgLatency = avgLatency;
		
		AfkVal = 1;
		
		// Only a disconnect after leaverTime changes AfkVal. With GameOverCounter at 2 or more it
		// becomes 0; below 2 it becomes -5 and the player's stats are requested, with
		// OnLoadDragonPlayerStats handling the reply and issuing the ban.
		if (disconnected && DisconnectTime > leaverTime)
		{
			if(!(GameMode.GameOverCounter < 2))
			{
				AfkVal = 0;
			}
			// Mark as AFK
			else
			{
				AfkVal = -5;

				// Tell API server we did this, we need to ban if necessary
				QuavaVoAPIModels.ResponseDelegate handler = new QuavaVoAPIModels.ResponseDelegate(OnLoadDragonPlayerStats);
				int gameId = 0;
				Messenger<long,int,QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerStats", ref EndAccountID, ref gameId, ref handler);
			}
		}

		XpEarned =  CalcXpForMatch(elapsedGameTime, (winningTeam == Team), isPVP);
		
		Debug.Log ("Saving Player Score ("+EndAccountID+") ["+Handle+"]: "+Score+", "+SessionID+", "+AfkVal+", "+SpeedHackTriggers+", "+SpeedHackBans+", "+AvgLatency+", "+disconnected+", "+DisconnectTime);
	}
	
	/// <summary>
	/// Whole minutes played, capped at XpRewards.MAX_MATCH_LENGTH, times XP_PER_MINUTE, plus fixed
	/// bonuses for a win and for PvP. Example: 754 seconds counts as 12 minutes.
	/// </summary>
	public static int CalcXpForMatch(float TimeElapsed, bool OnWinningTeam, bool isPVP)
	{
		int XpEarned;
		XpEarned = (XpRewards.XP_PER_MINUTE * Mathf.Min((int)(TimeElapsed / 60), XpRewards.MAX_MATCH_LENGTH));
		if (OnWinningTeam)
		{
			XpEarned +=  XpRewards.WIN_MATCH;
		}
		if (isPVP)
		{
			XpEarned += XpRewards.PVP_BONUS;
		}
		return XpEarned;
	}
		
	/// <summary>
	/// Averages each team's effective rating, computes one Elo change per player with K = 10,
	/// multiplies it by team size and splits that total among the team's players in proportion to
	/// ratingPortion. Rounding leftovers are handed out point by point so each team's deltas sum to
	/// its total where possible. New ratings are written to the human players' UserRecord objects
	/// and the deltas to Metrics.RatingDelta.
	/// </summary>
	public static void CalculateAndApplyRatings()
	{
		Debug.Log("Beginning Rating Calculations -------");
		// Grab a player list
		ArrayList Players = null;
		Messenger<ArrayList>.BroadcastToAllListeners ("GetPlayerList", ref Players);

		if (sm_BotsCancelRating && MatchContainsBots(Players))
		{
			Debug.Log("Match Contained Bots - Skipping Rating");
			return;
		}

		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);
		
		// Leaver Rewarding
		float gameDuration = GetTimeElapsed();
		// A zero duration would divide by zero in the connection percent below, so it is forced to
		// 1.
		if (gameDuration == 0)
		{
			Debug.LogError("Got Invalid Match Duration During Rating Calculation");
			gameDuration = 1;
		}
		Debug.Log("Winning Team: " + winningTeam + ", Match Duration: " + gameDuration + ", Player Count: " + Players.Count);
		
		// Indexed by Metrics.Team, so every counted player's team must be 0 or 1.
		int[] teamRatings = new int[2];		// [0] and [1] == team number
		int[] teamPlayerCounts = new int[2];
		int[] leaverSum = new int[2];
		int[] stayerSum = new int[2];
		float[] teamPortions = new float[2];
		
		List<PlayerRatingInfo>[] teamRatingInfos = new List<PlayerRatingInfo>[2] { new List<PlayerRatingInfo>(), new List<PlayerRatingInfo>() };
		
		foreach(PlayerNode player in Players)
		{
			QuavaVoAPIModels.UserRecord userInfo = null; // single player data

			Messenger<long,QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo",
				ref player.Metrics.EndAccountID, ref userInfo);
			
			if (!player.m_IsBot)
			{
				// Humans without API info or with a zero rating are skipped entirely. They are not
				// in teamRatingInfos, so their RatingDelta is not overwritten at the end.
				if (userInfo == null)
				{
					Debug.LogError("Missing Player API Info (" + player.Metrics.EndAccountID + ")");
					continue;
				}
				if (userInfo.Rating == 0)
				{	
					Debug.LogError("Player API Has 0 Rating! (" + player.Metrics.EndAccountID + ")");
					continue;
				}
			}
			
			PlayerRatingInfo ratingInfo = new PlayerRatingInfo( );
			ratingInfo.userInfo = userInfo;
			ratingInfo.playerNode = player;
			
			// Bots have no account record and use sm_BotRating.
			int playerRating = (!player.m_IsBot ? userInfo.Rating : sm_BotRating);
			
			ratingInfo.rating = playerRating;



			// Example: gameDuration 600 and DisconnectTime 300 give connectionPercent 0.5, which
			// pulls a 1400 rating to Lerp(600, 1400, 0.5) = 1000; a DisconnectTime of 0 leaves the
			// rating unchanged.
			float connectedTime = Mathf.Max(gameDuration - player.Metrics.DisconnectTime, 0);
			ratingInfo.connectionPercent = connectedTime / gameDuration;
			
			if (ratingInfo.connectionPercent < 1.0f)
			{
				ratingInfo.rating = (int)Mathf.Lerp(sm_BotRating, playerRating, ratingInfo.connectionPercent);
			}
			
			// Losers take a larger share (toward 5) and winners a smaller share (toward 0) as the connection time nears 0
			if (player.Metrics.Team != winningTeam)
			{
				// Example: a loser at connectionPercent 0.5 gets portion 3 and a winner at 0.5
				// gets 0.5; a fully connected player gets 1 on either side.
				ratingInfo.ratingPortion = Mathf.Lerp(5, 1, ratingInfo.connectionPercent);
			}
			else
			{
				ratingInfo.ratingPortion = Mathf.Lerp(0, 1, ratingInfo.connectionPercent);
			}
			
			teamPortions[player.Metrics.Team] += ratingInfo.ratingPortion;
			
			// A leaver must be disconnected now with DisconnectTime above
			// PlayerNode.sm_DisconnectRewardExpirationTime; the flag only affects the order in
			// which winning-team remainders are handed out.
			if (player.IsDisconnected() && player.Metrics.DisconnectTime > PlayerNode.sm_DisconnectRewardExpirationTime)
			{
				leaverSum[player.Metrics.Team]++;
				ratingInfo.leaver = true;
			}
			else
			{
				stayerSum[player.Metrics.Team]++;
				ratingInfo.leaver = false;
			}

			teamRatings[player.Metrics.Team]		+= ratingInfo.rating;
			teamPlayerCounts[player.Metrics.Team]	++;
			
			Debug.Log("Player " + player.Metrics.EndAccountID + " (" + player.Metrics.Team + ") R:" + ratingInfo.rating + "/" + playerRating + ", %:" + ratingInfo.connectionPercent + ", L:" + ratingInfo.leaver + ", Disc:" + player.Metrics.DisconnectTime);
			
			teamRatingInfos[player.Metrics.Team].Add(ratingInfo);
		}
		
		for (int i = 0; i < teamRatings.Length; i++)
		{
			// Integer division truncates: ratings 1000 and 1205 average to 1102. An empty team
			// counts as 1200.
			teamRatings[i] = (teamPlayerCounts[i] == 0 ? cDefaultRating : teamRatings[i] / teamPlayerCounts[i]);
		}
		
		Debug.Log("Rating Avg: (0) " + teamRatings[0] + " / " + teamPlayerCounts[0] + ", (1) " + teamRatings[1] + " / " + teamPlayerCounts[1]);
		
		int[] perPlayerDelta = new int[2];
		int[] teamDelta = new int[2];
		
		for (int i = 0; i < teamRatings.Length; i++)
		{
			int otherIndex = (i == 0 ? 1 : 0);
			
			// Elo expectation from the two team averages; the winner scores 1, the loser 0, and
			// with winningTeam -1 both score 0.5. Example: equal averages give e = 0.5, so winners
			// get +5 each and losers -5, while a draw between equal teams gives 0 and leaves every
			// delta at 0.
			float e = GetExpectedRatingScore(teamRatings[i], teamRatings[otherIndex]);
			float a = GetActualRatingScore(i == winningTeam, -1 == winningTeam);
			
			float K = 10;
			
			float r = K * (a - e);
			
			perPlayerDelta[i] = Mathf.RoundToInt(r);
			// Team total to share out, e.g. -5 for each of 4 losers gives -20.
			teamDelta[i] = perPlayerDelta[i] * teamPlayerCounts[i];
			
			Debug.Log("Rating Sum: (" + i + ") E:" + e + ", A:" + a + ", K" + K + ", R:" + r + ", D:" + perPlayerDelta[i] + " => " + teamDelta[i]);
		}
		
		// The two expected scores sum to 1, so the per-player deltas should be exact opposites; a
		// mismatch is only logged.
		if (perPlayerDelta[0] != -perPlayerDelta[1])
		{
			Debug.LogError("Bad Rating Formula!  " + perPlayerDelta[0] + " vs " + perPlayerDelta[1]);
		}

		for (int i = 0; i < teamDelta.Length; i++)
		{
			// LOSING TEAM MATH
			if (teamDelta[i] < 0)
			{
				int leftoverSum = teamDelta[i];
				
				foreach(PlayerRatingInfo link in teamRatingInfos[i])
				{
					// Example: two losers with portions 1 and 5 and teamDelta -10 get -10/6 and
					// -50/6, which round to -2 and -8, leaving nothing over.
					float portionShare = link.ratingPortion / teamPortions[i];
					
					link.ratingDeltaPreRounding = portionShare * teamDelta[i];
					link.ratingDelta = Mathf.RoundToInt(link.ratingDeltaPreRounding);
					
					// Every loser loses at least one point, even when their weighted share rounds
					// to zero. This can push the team sum past teamDelta[i], which the
					// redistribution below then corrects.
					if (link.ratingDelta == 0)
					{
						link.ratingDelta = -1;
					}
					
					// leftoverSum ends as the team total minus the sum of the rounded deltas. It is
					// zero only when rounding lost nothing.
					leftoverSum -= link.ratingDelta;
					
					Debug.Log("PRating " + link.playerNode.Metrics.EndAccountID + ": P:" + link.ratingPortion + ", %:" + portionShare + ", Dp:" + link.ratingDeltaPreRounding + ", D:" + link.ratingDelta);
				}
				
				// Redistribute remainders
				Debug.Log("Leftover Sum (Team " + i + "): " + leftoverSum);
				
				if (leftoverSum != 0)
				{
					// Only players whose unrounded share is below perPlayerDelta, that is losing
					// more than the per-player figure, take part in the correction.
					List<PlayerRatingInfo> sortedList = new List<PlayerRatingInfo>();
					foreach(PlayerRatingInfo link in teamRatingInfos[i])
					{
						// Only eligible rating deltas
						if (link.ratingDeltaPreRounding < perPlayerDelta[i])
						{
							sortedList.Add(link);
						}
					}
					
					// With no eligible player the leftover is dropped and the team's deltas keep
					// their rounded sum.
					if (sortedList.Count == 0)
					{
						Debug.LogWarning("Had invalid number of players in sum redistribution calculation");
					}
					else if (leftoverSum > 0)
					{
						// A positive remainder is handed back one point at a time. It starts with
						// the biggest loser (lowest ratingDelta) and breaks ties toward the higher
						// Score. A player drops out once their delta reaches perPlayerDelta[i], and any
						// points still left after everyone drops out are discarded.
						sortedList.Sort(delegate(PlayerRatingInfo a, PlayerRatingInfo b) { int result = a.ratingDelta.CompareTo(b.ratingDelta); return (result != 0 ? result : b.playerNode.Metrics.Score.CompareTo(a.playerNode.Metrics.Score)); });
						
						int index = 0;
						while (leftoverSum-- > 0)
						{
							sortedList[index].ratingDelta++;
							Debug.Log("Add Point To " + sortedList[index].playerNode.Metrics.EndAccountID + " (now " + sortedList[index].ratingDelta + ")");
							
							// The index moves on only when the player stays in the list; after a
							// RemoveAt the same index already names the next player.
							if (sortedList[index].ratingDelta >= perPlayerDelta[i])
							{
								// At the point where we can't take anymore, remove and no more
								sortedList.RemoveAt(index);
								
								if (sortedList.Count == 0)
								{
									Debug.Log("No More Players To Give Points To (" + leftoverSum + " remaining)");
									break;
								}
							}
							else
							{
								index++;
							}
							
							if (index >= sortedList.Count)
							{
								index = 0;
							}
						}
					}
					else if (leftoverSum < 0)
					{
						// A negative remainder takes extra points one at a time, starting with the
						// player already losing most and, among ties, the lower Score, cycling
						// through the eligible list until it is used up.
						sortedList.Sort(delegate(PlayerRatingInfo a, PlayerRatingInfo b) { int result = a.ratingDelta.CompareTo(b.ratingDelta); return (result != 0 ? result : a.playerNode.Metrics.Score.CompareTo(b.playerNode.Metrics.Score)); });
						
						int index = 0;
						while (leftoverSum++ < 0)
						{
							sortedList[index].ratingDelta--;
							Debug.Log("Remove Point From " + sortedList[index].playerNode.Metrics.EndAccountID + " (now " + sortedList[index].ratingDelta + ")");
							
							if (++index >= sortedList.Count)
							{
								index = 0;
							}
						}
					}
				}
				
				foreach(PlayerRatingInfo link in teamRatingInfos[i])
				{
					// The sum is cast to short; only players with a UserRecord have their rating
					// written, bots appear in the log alone.
					short originalRating = (short)(link.userInfo == null ? sm_BotRating : link.userInfo.Rating); // Doh, if a Bot dies...
					short finalRating = (short)(originalRating + link.ratingDelta);
					
					Debug.Log("Final: " + link.playerNode.Metrics.EndAccountID + "... (" + link.ratingDelta + ") + " + originalRating + " => " + finalRating);
					
					if (link.userInfo != null)
					{
						link.userInfo.Rating = finalRating;
					}
				}
			}
			// WINNING TEAM MATH
			else if (teamDelta[i] > 0)
			{
				// Winners get their rounded shares with no minimum; a winner with
				// connectionPercent 0 has portion 0 and so starts from a delta of 0.
				int leftoverSum = teamDelta[i];
				
				foreach(PlayerRatingInfo link in teamRatingInfos[i])
				{
					float portionShare = link.ratingPortion / teamPortions[i];
					
					link.ratingDeltaPreRounding = portionShare * teamDelta[i];
					link.ratingDelta = Mathf.RoundToInt(link.ratingDeltaPreRounding);
					
					leftoverSum -= link.ratingDelta;
					
					Debug.Log("PRating " + link.playerNode.Metrics.EndAccountID + ": P:" + link.ratingPortion + ", %:" + portionShare + ", Dp:" + link.ratingDeltaPreRounding + ", D:" + link.ratingDelta);
				}
				
				// Redistribute remainders
				Debug.Log("Leftover Sum (Team " + i + "): " + leftoverSum);
				
				if (leftoverSum > 0)
				{
					// A positive remainder goes first to players who stayed, highest Score first,
					// then to leavers, one point each in turn.
					teamRatingInfos[i].Sort(delegate(PlayerRatingInfo a, PlayerRatingInfo b) { if (a.leaver && !b.leaver) { return 1; } else if (b.leaver && !a.leaver) { return -1; } else { return b.playerNode.Metrics.Score.CompareTo(a.playerNode.Metrics.Score); } });
					
					int index = 0;
					while (leftoverSum-- > 0)
					{
						teamRatingInfos[i][index].ratingDelta++;
						Debug.Log("Add Point To " + teamRatingInfos[i][index].playerNode.Metrics.EndAccountID + " (now " + teamRatingInfos[i][index].ratingDelta + ")");
						
						if (++index >= teamRatingInfos[i].Count)
						{
							index = 0;
						}
					}
				}
				else if (leftoverSum < 0)
				{
					// A negative remainder is taken first from leavers, then from the lowest
					// Score, one point each in turn.
					teamRatingInfos[i].Sort(delegate(PlayerRatingInfo a, PlayerRatingInfo b) { if (a.leaver && !b.leaver) { return -1; } else if (b.leaver && !a.leaver) { return 1; } else { return a.playerNode.Metrics.Score.CompareTo(b.playerNode.Metrics.Score); } });
					
					int index = 0;
					while (leftoverSum++ < 0)
					{
						teamRatingInfos[i][index].ratingDelta--;
						Debug.Log("Remove Point From " + teamRatingInfos[i][index].playerNode.Metrics.EndAccountID + " (now " + teamRatingInfos[i][index].ratingDelta + ")");
						
						if (++index >= teamRatingInfos[i].Count)
						{
							index = 0;
						}
					}
				}
				
				foreach(PlayerRatingInfo link in teamRatingInfos[i])
				{
					short originalRating = (short)(link.userInfo == null ? sm_BotRating : link.userInfo.Rating); // Doh, if a Bot dies...
					short finalRating = (short)(originalRating + link.ratingDelta);			
					Debug.Log("Final: " + link.playerNode.Metrics.EndAccountID + "... (" + link.ratingDelta + ") + " + originalRating + " => " + finalRating);
					
					if (link.userInfo != null)
					{
						link.userInfo.Rating = finalRating;
					}
				}
			}
		}	
		
		// Covers both teams, including a drawn team whose ratingDelta was never set and stays 0.
		foreach(List<PlayerRatingInfo> group in teamRatingInfos)
		{
			foreach(PlayerRatingInfo card in group)
			{
				card.playerNode.Metrics.RatingDelta = card.ratingDelta;
			}
		}
	}

	/// <summary>
	/// True as soon as any player is a bot; an empty list gives false.
	/// </summary>
	private static bool MatchContainsBots(ArrayList Players)
	{
		foreach (PlayerNode node in Players)
		{
			if (node.m_IsBot)
			{
				return true;
			}
		}
		return false;
	}
	
	/// <summary>
	/// Coroutine that averages an Elo change against each counted opponent on the other team and
	/// adds it to this player's own UserRecord. It ends at once without an account record and
	/// changes nothing in a match with bots.
	/// </summary>
	public IEnumerator GameOver()
	{
		int winningTeam = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);
		
		QuavaVoAPIModels.UserRecord myUser = null; // single player data
		Messenger<long,QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref EndAccountID, ref myUser);
		if (myUser == null)
		{
			yield break;
		}
		
		// Grab a player list
		ArrayList Players = null; // to loop though opponents
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref Players);
		if(Players!=null)
		{	
			if (!MatchContainsBots(Players))
			{
				int ratingsToCount = 0;
				float subMatch = 0;
				foreach (PlayerNode ExistingPlayer in Players)
				{
					// Compares by reference to skip this player's own entry.
					if (ExistingPlayer.Metrics != this)
					{
						if (ExistingPlayer.Metrics.Team != Team)
						{
							QuavaVoAPIModels.UserRecord userInfo = null; // single player data
							Messenger<long,QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref ExistingPlayer.Metrics.EndAccountID, ref userInfo);
							if (userInfo != null)
							{
								// Don't rate against low-level opponents unless we are low level too
								if(userInfo.Lvl > 2 || myUser.Lvl <= 2)
								{
									float expScore = GetExpectedRatingScore(myUser.Rating, userInfo.Rating);
									float actScore = GetActualRatingScore(Team == winningTeam, -1 == winningTeam);
									// Example: rating 1200 at level 10 beating a 1400 opponent
									// gives e = 1/(1 + 10^0.5) ≈ 0.24 and K = 15, so the change is
									// about 15 × 0.76 = 11.4.
									float K = KValue(myUser.Lvl <= 5, myUser.Rating);
									float result = K * (actScore - expScore);
									
									Debug.Log(string.Format("A({0}):{1} B({2}):{3}-{4}, {5} {6} {7} {8}", myUser.EndAccountID, myUser.Rating, userInfo.EndAccountID, userInfo.Rating, userInfo.Lvl, expScore, actScore, K, result));
									subMatch += result;
									ratingsToCount++;
								}
								
								userInfo = null;
							}
						}
					}
				}
				
				// Yields one frame before applying the averaged change.
				yield return null;
				
				if (ratingsToCount > 0)
				{
					// Rounds the mean of the per-opponent changes: 11.4 and 8.0 average to 9.7,
					// which adds 10.
					float avgVal = (float)System.Math.Round(subMatch / ratingsToCount);
					myUser.Rating += (short)avgVal;
					
					Debug.Log("Delta rating: " + myUser.Rating + "+" + avgVal + " for player:" + myUser.EndAccountID);
				}
			}
			else
			{
				yield return null;
			}
		}
		else
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Hands a request object to the save listener and yields each frame until that request's
	/// finished flag becomes true.
	/// </summary>
	public IEnumerator SafeSaveUser()
	{
		EndGamesAPI.QueuedRequest request = new EndGamesAPI.QueuedRequest();
		
		Messenger<long,EndGamesAPI.QueuedRequest>.BroadcastToAllListeners("DrameLor:SafeSaveUser", ref EndAccountID, ref request);
		
		// Wait for this user request to complete
		while (!request.finished)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Count lets CalculateScore score a whole tally at once; Other and Self add nothing.
	/// </summary>
	protected void AddScore_Kill(Stats.OpponentType type, int Count = 1)
	{
		
		switch(type)
		{
			case Stats.OpponentType.Player:
				Score += killPlayer * Count;
				break;
			case Stats.OpponentType.AI:
				Score += killAI * Count;
				break;
			case Stats.OpponentType.Structure:
				Score += killStructure * Count;
				break;
			case Stats.OpponentType.Other:
				break;
			case Stats.OpponentType.Self:
				break;
		}
	}
	
	protected void AddScore_Assist(Stats.OpponentType type, int Count = 1)
	{
		switch(type)
		{
			case Stats.OpponentType.Player:
				Score += assistPlayer * Count;
				break;
			case Stats.OpponentType.AI:
				Score += assistAI * Count;
				break;
			case Stats.OpponentType.Structure:
				Score += assistStructure * Count;
				break;
			case Stats.OpponentType.Other:
				break;
			case Stats.OpponentType.Self:
				break;
		}
	}
	
	/// <summary>
	/// Unlike kills and assists, a death of type Self costs points.
	/// </summary>
	protected void AddScore_Death(Stats.OpponentType type, int Count = 1)
	{
		switch(type)
		{
			case Stats.OpponentType.Player:
				Score += deathPlayer * Count;
				break;
			case Stats.OpponentType.AI:
				Score += deathAI * Count;
				break;
			case Stats.OpponentType.Structure:
				Score += deathStructure * Count;
				break;
			case Stats.OpponentType.Self:
				Score += deathSelf * Count;
				break;
			case Stats.OpponentType.Other:
				break;
		}
	}
	
	/// <summary>
	/// Adds AchievementScore times Count; the IGC value is added once, not multiplied, and only for
	/// repeatable options. An option that GetOption cannot find adds nothing.
	/// </summary>
	protected void AddScore_Achievement(UnlockedAchievement AchievementInstance, int Count = 1)
	{
		QuavaVoAPIModels.Option achievementOption;
		if (EndGamesAPIUtilities.GetOption(AchievementInstance.OptionID, out achievementOption, Locale.xx))
		{
			Score += (int)achievementOption.AchievementScore * Count;  
			if (achievementOption.IsRepeatable)
			{
				IgcEarned += AchievementInstance.IgcValue;
			}
		}
	}
	
	/// <summary>
	/// Rebuilds Score and IgcEarned from Totals and the achievement table, replacing the running
	/// values. Example: 3 player kills and 1 AI death give 300 - 25 = 275 before achievements.
	/// Kills of type Other are not scored, and the Get calls add zero entries for any missing type.
	/// </summary>
	public void CalculateScore()
	{
		Score = 0;
		IgcEarned = 0;
		
		// Raw kills score
		AddScore_Kill(Stats.OpponentType.Player, Totals.GetKills(Stats.OpponentType.Player));
		AddScore_Kill(Stats.OpponentType.AI, Totals.GetKills(Stats.OpponentType.AI));
		AddScore_Kill(Stats.OpponentType.Structure, Totals.GetKills(Stats.OpponentType.Structure));
		
		// Raw assist score
		AddScore_Assist(Stats.OpponentType.Player, Totals.GetAssists(Stats.OpponentType.Player));
		AddScore_Assist(Stats.OpponentType.AI, Totals.GetAssists(Stats.OpponentType.AI));
		AddScore_Assist(Stats.OpponentType.Structure, Totals.GetAssists(Stats.OpponentType.Structure));
		
		// Raw death score
		AddScore_Death(Stats.OpponentType.Player, Totals.GetDeaths(Stats.OpponentType.Player));
		AddScore_Death(Stats.OpponentType.AI, Totals.GetDeaths(Stats.OpponentType.AI));
		AddScore_Death(Stats.OpponentType.Structure, Totals.GetDeaths(Stats.OpponentType.Structure));
		AddScore_Death(Stats.OpponentType.Self, Totals.GetDeaths(Stats.OpponentType.Self));

		if (UnlockedAchievements == null)
		{
			return;
		}
		
		foreach(UnlockedAchievement achievement in UnlockedAchievements.Values)
		{
			AddScore_Achievement(achievement, achievement.Count);
		}
	}
	
	public static void LogPlay(GameMode.GameModeEnum gameMode)
	{
		if (MetricsAPI.s_MetricsEnabled)
		{
		}
	}

	public static void LogOfflineMatchEnd()
	{
		if (MetricsAPI.s_MetricsEnabled && OfflineManager.IsOfflineMode())
		{
		}
	}
	
	/// <summary>
	/// Returns whatever a GetGameTimeElapsed listener writes into the ref argument, or 0 when none
	/// does.
	/// </summary>
	public static float GetTimeElapsed()
	{
		float gameTimeElapsed = 0f;
		Messenger<float>.BroadcastToAllListeners("GetGameTimeElapsed", ref gameTimeElapsed);
		return gameTimeElapsed;
	}
	
	#region Rating Calculations
	
	/// <summary>
	/// Working record for one player in CalculateAndApplyRatings; userInfo is null for bots.
	/// </summary>
	private class PlayerRatingInfo
	{
		public QuavaVoAPIModels.UserRecord userInfo;
		public PlayerNode playerNode;
		
		public bool leaver;
		public int rating;
		/// <summary>
		/// The player's weight within the team; each share is this portion divided by the team's
		/// summed portions.
		/// </summary>
		public float ratingPortion;
		public float ratingDeltaPreRounding;
		public int ratingDelta;
		
		public float connectionPercent = 1f;
	}
	
	/// <summary>
	/// GetExpectedRatingScore - calculate expected match score
	/// </summary>
	/// <param name="ratingA">the rating of the main player</param>
	/// <param name="ratingB">the rating of one opponent</param>
	/// <returns>
	/// a <see cref="System.Single"/>
	/// the expected match score
	/// </returns>
	protected static float GetExpectedRatingScore(int ratingA, int ratingB)
	{
		// A positive difference means the opponent is stronger: with ratingB 400 above ratingA,
		// 10^1 gives 1/11 ≈ 0.09, and equal ratings give 0.5.
		float diffRatings = ratingB - ratingA;
		float ratingPower = diffRatings / cRatingConst;
		
		return 1.0f / (1 + Mathf.Pow(10, ratingPower));
	}
	
	/// <summary>
	/// GetActualRatingScore - calculate match result numeric value
	/// </summary>
	/// <param name="win">if the player won</param>
	/// <param name="draw">if the match ended in a draw</param>
	/// <returns>
	/// a <see cref="System.Single"/>
	/// the actual match result
	/// </returns>
	public static float GetActualRatingScore(bool win, bool draw)
	{
		// A win outranks the draw flag; callers pass draw as winningTeam == -1.
		if (win) 
		{
			return 1.0f;
		}
		else if (draw)
		{
			return 0.5f;
		}
		return 0.0f;
	}
	
	/// <summary>
	/// KValue - rate of ladder movement
	/// </summary>
	/// <param name="newPlayer">if he is a new player or not</param>
	/// <param name="rating">the rating, we know after the requrest to api rankings</param>
	/// <returns>
	/// a <see cref="System.Int32"/>
	/// </returns>
	public static int KValue(bool newPlayer, int rating)
	{
		// New players (GameOver passes level 5 or below) move fastest at 25, players rated above
		// 1200 at 10, everyone else at 15.
		if (newPlayer)
		{
			return 25;
		}
		else if (rating > cDefaultRating)
		{
			return sUpgradeShip;
		}
		return 15;
	}
	
	#endregion
	
	/// <summary>
	/// Reply handler for the stats request made in SaveScore: when the stats belong to this account
	/// it takes the Leaves count as the leave score, picks the ban length and broadcasts a ban with
	/// that length and a reason string.
	/// </summary>
	private void OnLoadDragonPlayerStats(object objResponse)
	{
		QuavaVoAPIModels.PlayerStatsResponse response = (objResponse as QuavaVoAPIModels.PlayerStatsResponse);
		QuavaVoAPIModels.PlayerStats playerStatsForDragon = response.Stats;
		if (playerStatsForDragon != null && playerStatsForDragon.EndAccountID == EndAccountID)
		{
			m_leaveScore = playerStatsForDragon.Leaves;
			int banTimeInMinutes = CalculateBanTimeInMinutes();
			// Lengths up to 60 minutes are shown in minutes and longer ones in whole hours, so
			// 1440 becomes 24 hours.
			string timeString = (banTimeInMinutes <= 60) ? banTimeInMinutes + " minutes" : (banTimeInMinutes / 60) + " hours";
			Debug.Log("Banning Player (" + EndAccountID + ") " + timeString + " minutes for leaver score " + m_leaveScore);
			string reason = "You have been banned for " + timeString + " for leaving a match";
			int gameId = 2;
			PlatformExtraInfo.Platform banningPlatform = PlatformExtraInfo.Platform.AUTO;
			Messenger<long,int,int,string,PlatformExtraInfo.Platform>.BroadcastToAllListeners("DrameLor:BanPlayer", ref EndAccountID, ref banTimeInMinutes, ref gameId, ref reason, ref banningPlatform);
		}
	}
	
}
