/*
 * Runs one persistent MonoBehaviour that starts the analytics services switched on in its
 * inspector settings, and forwards game events to them through static methods. Awake keeps the
 * first instance across scene loads and destroys later ones. OnEnable subscribes to
 * "DrameLor:SetExternalInfo"; each arrival of that message runs InitMetrics, which sets the static
 * per-service tracking flags. The logging methods check those flags together with
 * s_MetricsEnabled, which Start copies from the inspector. Client events can be queued and flushed
 * on the next level load. Match start and finish are handed to other listeners through Messenger
 * broadcasts on a server or cell server only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MetricsAPI : MonoBehaviour
{
    /// <summary>
    /// Each entry is one candidate configuration for a service. GetApiSettingsForCurrentPlatform
    /// picks an entry by Platform, Environment and ForIpad. ApiKey starts the session, and
    /// LogEvents decides whether events are forwarded to that service.
    /// </summary>
    [Serializable]
    public class MetricsApiSettings
    {
        public PlatformExtraInfo.Platform Platform;
        public string ApiKey = string.Empty;
        public bool LogEvents = true;
        public bool ForIpad = false;
        public EndGamesAPI.Environment Environment;
    }

    public bool m_MetricsEnabled = true;
    public float m_SaveMetricsInterval = 30.0f; // seconds
    public bool m_GameAnalyticsEnabled = false;
    public PlatformExtraInfo.Platform[] m_GameAnalyticsPlatforms = null;
    public GameObject m_GameAnalyticsTracker = null;
    public bool m_FlurryEnabled = false;
    public MetricsApiSettings[] m_FlurryPlatforms = null;
    public bool m_LocalyticsEnabled = false;
    public MetricsApiSettings[] m_LocalyticsPlatforms = null;
    public bool m_UnityAnalyticsEnabled = false;
    public string m_UnityAnalyticsAppID = null;

    /// <summary>
    /// This stays false until Start copies m_MetricsEnabled into it, so any static logging call
    /// made before that is dropped.
    /// </summary>
    public static bool s_MetricsEnabled = false;
    /// <summary>
    /// These flags are set only by the Init methods, and only after a service has actually been
    /// started.
    /// </summary>
    private static bool s_GameAnalyticsTracking = false;
    private static bool s_FlurryTracking = false;
    private static bool s_LocalyticsTracking = false;
    private static bool s_UnityAnalyticsTracking = false;

    /// <summary>
    /// LogEvent's shorter overload uses this session ID.
    /// </summary>
    public static long s_SessionID = 1;
    public static long s_MatchID = 0;
    /// <summary>
    /// SetPendingGameStart sets this area name. OnLevelWasLoaded uses it in place of the scene name
    /// and then clears it.
    /// </summary>
    public static string s_PendingArea = null;

    private bool m_RegisteredMessages = false;
    /// <summary>
    /// Holds events that were logged with waitForNextArea. LogPendingEvents flushes them after the
    /// next level load.
    /// </summary>
    private static List<PendingEvent> s_PendingEvents = new List<PendingEvent>();

    /// <summary>
    /// Set by the first instance to wake, which makes later instances destroy themselves.
    /// </summary>
    private static bool s_Init = false;

    /// <summary>
    /// Groups per-match record lists. Reset replaces every list with a new empty one, so the lists
    /// are never null after construction.
    /// </summary>
    private class MetricsStore
    {
        public List<MatchPlayer> MatchPlayers { get; set; }
        public List<PlayerUpdate> PlayerUpdates { get; set; }
        public List<MetricsEvent> Events { get; set; }
        public List<MetricsKillOrDeath> Kills { get; set; }
        public List<MetricsKillOrDeath> Deaths { get; set; }
        public List<MetricsLevel> Levels { get; set; }
        public List<MetricsUpgrade> Upgrades { get; set; }

        public MetricsStore()
        {
            Reset();
        }

        public void Reset()
        {
            MatchPlayers = new List<MatchPlayer>();
            PlayerUpdates = new List<PlayerUpdate>();
            Events = new List<MetricsEvent>();
            Kills = new List<MetricsKillOrDeath>();
            Deaths = new List<MetricsKillOrDeath>();
            Levels = new List<MetricsLevel>();
            Upgrades = new List<MetricsUpgrade>();
        }

        public bool HasData
        {
            get
            {
                // This is true as soon as any one of the seven lists holds an entry.
                return PlayerUpdates.Count > 0 || MatchPlayers.Count > 0 || Events.Count > 0 || Kills.Count > 0 || Deaths.Count > 0 || Levels.Count > 0 || Upgrades.Count > 0;
            }
        }
    }

    private class MatchPlayer
    {
        public long MatchID { get; set; }
        public long SessionID { get; set; }
        public int ShipOptionID { get; set; }
        public int WeaponOptionID { get; set; }
        public short Team { get; set; }
        public byte ShipMasteryLevel { get; set; }
        public byte WeaponMasteryLevel { get; set; }
    }

    private class PlayerUpdate
    {
        public long MatchID { get; set; }
        public long SessionID { get; set; }
        public short Score { get; set; }
        public short Afk { get; set; }
        public short SpeedHacks { get; set; }
        public short AvgLatency { get; set; }
        public float IgcEarned { get; set; }
        public int XpEarned { get; set; }
    }

    private class MetricsEvent
    {
        public long MatchID;
        public string Name { get; set; }
        public string Value { get; set; }
        public long SessionID { get; set; }
    }

	public class MetricsKillOrDeath
	{
        public long SessionID { get; set; }
        public long MatchID { get; set; }
        public byte Lvl { get; set; }
        public string EnemyType { get; set; }
		public string LoadoutOriginator { get; set; }
		public string Loadout { get; set; }
		public byte LoadoutLvl { get; set; }
        public float GameTime { get; set; }
        public float Lifespan { get; set; }
        public float LocX { get; set; }
        public float LocY { get; set; }
		public long EnemySessionID { get; set; }
        public byte EnemyLvl { get; set; }
        public bool WasAssist { get; set; }
	}

	public class MetricsLevel
	{
		public long SessionID { get; set; }
        public long MatchID { get; set; }
		public byte Lvl { get; set; }
		public float GameTime { get; set; }
		public float LocX { get; set; }
		public float LocY { get; set; }
	}	

	public class MetricsUpgrade
	{
		public long SessionID { get; set; }
        public long MatchID { get; set; }
		public byte Loadout { get; set; }
		public byte Lvl { get; set; }
		public byte LoadoutLvl { get; set; }
		public float GameTime { get; set; }
		public float LocX { get; set; }
		public float LocY { get; set; }
	}

    /// <summary>
    /// Holds the arguments of a queued LogClientEvent call. Values may be null.
    /// </summary>
    public class PendingEvent
    {
        public string Name { get; set; }
        public Dictionary<string, string> Values { get; set; }
    }

    void Awake()
    {
        if (!s_Init)
        {
            // Ensure the object isn't put into another object in the editor
            transform.parent = null;

            // DontDestroyOnLoad applies to root objects, which is why the parent is cleared first.
            DontDestroyOnLoad(gameObject);

            s_Init = true;
        }
        else
        {
            // Any later copy, such as one made when a scene holding this object loads again, is
            // destroyed at once. This leaves one instance to register listeners.
            DestroyImmediate(gameObject);
        }
    }

    void Start()
    {
        s_MetricsEnabled = m_MetricsEnabled;
    }

    void OnEnable()
    {
        // The flag stops a second registration when the component is enabled again. OnDisable
        // removes the listener and resets the flag.
        if (!m_RegisteredMessages)
        {
            Messenger<string, long, string, string>.AddListener(gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings);
            m_RegisteredMessages = true;
        }
    }

    void OnDisable()
    {
        if (m_RegisteredMessages)
        {
            Messenger<string, long, string, string>.RemoveListener(gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings);
            m_RegisteredMessages = false;
        }
    }

    void OnLevelWasLoaded(int level)
    {
        // The pending match area is used over the scene name. If both are empty, nothing happens
        // and any queued events stay queued.
        string area = (s_PendingArea == null) ? Application.loadedLevelName : s_PendingArea;
        if (!string.IsNullOrEmpty(area))
        {
            SetArea(area);
            // Pending events are sent after SetArea, so GameAnalytics already has the new area set
            // when they arrive.
            LogPendingEvents();
            s_PendingArea = null;
        }
    }

    /// <summary>
    /// The message arguments are not used. Each arrival of the message runs InitMetrics again.
    /// </summary>
    void OnSetApiSettings(ref string host, ref long endAccountID, ref string userToken, ref string lang)
    {
        InitMetrics();
    }

    void InitMetrics()
    {
        // This reads the inspector field, not the static copy set in Start.
        if (m_MetricsEnabled)
        {
            InitGameAnalytics();
            InitFlurry();
            InitLocalytics();
            InitUnityAnalytics();
        }
    }

    void InitGameAnalytics()
    {
        if (!m_GameAnalyticsEnabled || null == m_GameAnalyticsTracker)
        {
            return;
        }

        PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);

        if (null == m_GameAnalyticsPlatforms)
        {
            return;
        }

        // The tracker prefab is instantiated once, and only if the current platform appears in the
        // list.
        foreach (PlatformExtraInfo.Platform gaPlatform in m_GameAnalyticsPlatforms)
        {
            if (gaPlatform == platform)
            {
                Instantiate(m_GameAnalyticsTracker);
                s_GameAnalyticsTracking = true;
                break;
            }
        }
    }

    void InitFlurry()
    {
        if (m_FlurryEnabled)
        {
            // The session starts with ApiKey even when LogEvents is false. In that case
            // s_FlurryTracking stays false and events are not forwarded.
            MetricsApiSettings apiSettings = GetApiSettingsForCurrentPlatform(m_FlurryPlatforms);
            if (null != apiSettings)
            {
                FlurryInterface.StartSession(apiSettings.ApiKey);
                s_FlurryTracking = apiSettings.LogEvents;
            }
        }
    }

    void InitLocalytics()
    {
        if (m_LocalyticsEnabled)
        {
            MetricsApiSettings apiSettings = GetApiSettingsForCurrentPlatform(m_LocalyticsPlatforms);
            if (null != apiSettings)
            {
                Localytics.startSession(apiSettings.ApiKey);
                s_LocalyticsTracking = apiSettings.LogEvents;
            }
        }
    }

    void InitUnityAnalytics()
    {
        // Unity Analytics is started only when an app ID is set.
        if (m_UnityAnalyticsEnabled && !string.IsNullOrEmpty(m_UnityAnalyticsAppID))
        {
            UnityEngine.Cloud.Analytics.UnityAnalytics.StartSDK(m_UnityAnalyticsAppID);
            s_UnityAnalyticsTracking = true;
        }
    }

    /// <summary>
    /// Builds the match area and a "Player" event describing the player's selections, then queues
    /// the event until the next level load.
    /// </summary>
    public static void SetPendingGameStart(string sceneName, NetworkLobbyBase.GameType gameType, string gameMode, NetworkLobby_Client.PlayerInfo playerInfo)
    {
        if (null != playerInfo)
        {
            // For example, scene "Arena" with mode "CTF" gives "Arena-CTF", and an empty mode
            // gives "Arena".
            s_PendingArea = sceneName + ((string.IsNullOrEmpty(gameMode)) ? "" : "-" + gameMode);

            Dictionary<string, string> eventValues = new Dictionary<string, string>();
            QuavaVoAPIModels.Option option = null;

            // The key is the game type's name and the value is the area, so the dictionary already
            // has one entry before the options are added.
            eventValues.Add(gameType.ToString(), s_PendingArea);
            // Each selection adds its option's MetricKey only if GetOption finds the option; a
            // selection that is not found is left out.
            if (EndGamesAPIUtilities.GetOption(playerInfo.SelectedShip, out option, ENDGames.Localization.Locale.xx))
            {
                eventValues.Add("Dragon", option.MetricKey);
            }
            if (EndGamesAPIUtilities.GetOption(playerInfo.SelectedShipSkin, out option, ENDGames.Localization.Locale.xx))
            {
                eventValues.Add("DragonSkin", option.MetricKey);
            }
            if (EndGamesAPIUtilities.GetOption(playerInfo.SelectedWeapon, out option, ENDGames.Localization.Locale.xx))
            {
                eventValues.Add("Weapon", option.MetricKey);
            }
            if (EndGamesAPIUtilities.GetOption(playerInfo.SelectedAvatar, out option, ENDGames.Localization.Locale.xx))
            {
                eventValues.Add("Avatar", option.MetricKey);
            }

            if (eventValues.Count > 0)
            {
                // Passing true queues the event rather than sending it, so it is sent after the
                // scene load has set the new area.
                LogClientEvent("Player", eventValues, true);
            }
        }
    }

    public static void SetArea(string area)
    {
        if (s_MetricsEnabled && s_GameAnalyticsTracking)
        {
            GA.SettingsGA.SetCustomArea(area);
        }
    }

    public static void StartMatch(string gameType, short mapID)
    {
        // The message goes to every listener registered for a string and short signature; nothing
        // happens on clients.
        if (s_MetricsEnabled && uLink.Network.isServerOrCellServer)
        {
            Messenger<string, short>.BroadcastToAllListeners("DrameLor:MetricsStartMatch", ref gameType, ref mapID);
        }
    }

    /// <summary>
    /// On a server, builds a SaveMatch holding one entry per player and hands it, together with
    /// request, to the listeners of "DrameLor:MetricsSaveMatch".
    /// </summary>
    public static void FinishMatch(float matchLength, int winningTeam, bool conceded, System.Collections.ArrayList players, EndGamesAPI.QueuedRequest request)
    {
		if (!s_MetricsEnabled || !uLink.Network.isServerOrCellServer)
		{
			return;
		}
		
		QuavaVoAPIModels.SaveMatch match = new QuavaVoAPIModels.SaveMatch()
		{
			MatchID = s_MatchID,
			Conceded = conceded,
			Length = (int) matchLength,
			WinningTeam = winningTeam,
			Players = new List<QuavaVoAPIModels.SaveMatchPlayer>(players.Count)
		};

		// Each element of players is cast to PlayerNode, so any other element type throws.
		foreach (PlayerNode player in players)
		{
			// calculate IGC earned, with minimum guaranteed based on elapsed time.
			int igcEarned = (int)player.Metrics.IgcEarned;

			// IGC is truncated to int first, then passed by ref so CalculateMinimumRewards can
			// raise it based on the match length.
			PanelRewardSelect.CalculateMinimumRewards(ref igcEarned, matchLength);
			match.Players.Add(new QuavaVoAPIModels.SaveMatchPlayer()
			{
				ID = player.Metrics.EndAccountID,
				Handle = player.Metrics.Handle,
				Team = (short)player.Metrics.Team,
				IsBot = player.m_IsBot,
				Ship = player.Metrics.ShipOptionID,
				Weapon = player.Metrics.WeaponOptionID,
				ShipMastery = (byte)player.Metrics.ShipMasteryLevel,
				WeaponMastery = (byte)player.Metrics.WeaponMasteryLevel,
				Rank = (short)player.Metrics.AccountLevel,
				Lvl = (byte)player.Metrics.Level,
				Rating = (short)player.Metrics.Rating,
				RatingDelta = (short)player.Metrics.RatingDelta,
				Score = player.Metrics.Score,
				Afk = player.Metrics.AfkVal,
				Speedhacks = (short)Math.Min(Int16.MaxValue, (player.Metrics.SpeedHackTriggers + (player.Metrics.SpeedHackBans * NetworkHints.m_AllowedTriggersBeforeBan))),
				AvgLatency = (short)Math.Min(Int16.MaxValue, player.Metrics.AvgLatency),
				Igc = igcEarned,
				Xp = player.Metrics.XpEarned,
				Metrics = player.Metrics.Totals
			});
		}

		// s_MatchID must be set through SetMatchID before this call, or the match is saved under
		// its previous value.
		Messenger<QuavaVoAPIModels.SaveMatch, EndGamesAPI.QueuedRequest>.BroadcastToAllListeners("DrameLor:MetricsSaveMatch", ref match, ref request);
    }

    public static void SetMatchID(long matchID)
    {
        s_MatchID = matchID;
    }

    public static void LogEvent(string name, string value)
    {
        LogEvent(name, value, s_SessionID);
    }

    public static void LogEvent(string name, string value, long sessionID)
    {
        if (!s_MetricsEnabled || !uLink.Network.isServerOrCellServer)
        {
            return;
        }
    }

    /// <summary>
    /// There is no server check here, unlike LogEvent. A queued event is stored before any tracking
    /// flag is checked, so it is kept even if no service has started yet.
    /// </summary>
    public static void LogClientEvent(string name, Dictionary<string, string> values = null, bool waitForNextArea = false)
    {
        if (!s_MetricsEnabled)
        {
            return;
        }

        if (waitForNextArea)
        {
            s_PendingEvents.Add(new PendingEvent() { Name = name, Values = values });
            return;
        }

        if (s_GameAnalyticsTracking)
        {
            LogGaEvent(name, values);
        }
        if (s_FlurryTracking)
        {
            FlurryInterface.LogEvent(name, values);
        }
        if (s_LocalyticsTracking)
        {
            Localytics.tagEvent(name, values);
        }
        if (s_UnityAnalyticsTracking)
        {    
            // Unity Analytics takes object values, so each string is boxed into a new dictionary;
            // null values stay null.
            UnityEngine.Cloud.Analytics.UnityAnalytics.CustomEvent(
                name, 
                (null != values) ? values.ToDictionary(i => i.Key, i => ((object)i.Value)) : null);
        }
    }

    /// <summary>
    /// Sends one GameAnalytics design event per pair, or a single bare event when values is null.
    /// </summary>
    private static void LogGaEvent(string name, Dictionary<string, string> values)
    {
        if (null == values)
        {
            GA.API.Design.NewEvent(name);
        }
        else
        {
            foreach (KeyValuePair<string, string> pair in values)
            {
                string eventName = name + ":" + pair.Key;
                float floatValue = 0;
                // Parsing uses the current culture. For example, {"Score":"12"} under "Player"
                // sends "Player:Score" with the value 12, while {"Weapon":"Bow"} sends
                // "Player:Weapon:Bow" with no value.
                if (float.TryParse(pair.Value, out floatValue))
                {
                    GA.API.Design.NewEvent(eventName, floatValue);
                }
                else
                {
                    GA.API.Design.NewEvent(eventName + ":" + pair.Value);
                }
            }
        }
    }

    public static void LogIapPurchase(int optionID)
    {
        if (!s_MetricsEnabled)
        {
            return;
        }

        QuavaVoAPIModels.Option option = null;
        if (EndGamesAPIUtilities.GetOption(optionID, out option, ENDGames.Localization.Locale.xx))
        {
            double cost = 0;
            string currency = null;
            // The cost and currency depend on the platform. On VK the cost is multiplied by 7 and
            // reported in RUB, so an IapCost of 5 becomes 35. On OK it is reported unchanged in
            // RUB. Elsewhere the option's own currency is used, falling back to USD.
            switch (PlatformExtraInfo.GetPlatform(true))
            {
                case PlatformExtraInfo.Platform.VK:
                    // Calculate RUB value
                    cost = option.IapCost * 7.0;
                    currency = "RUB";
                    break;
                case PlatformExtraInfo.Platform.OK:
                    cost = option.IapCost;
                    currency = "RUB";
                    break;
                default:
                    cost = option.IapCost;
                    currency = string.IsNullOrEmpty(option.Currency) ? "USD" : option.Currency;
                    break;
            }

            if (s_GameAnalyticsTracking)
			{
				// The business event takes whole hundredths, truncated, so 35.0 becomes 3500. The
				// design event that follows reports the unconverted IapCost.
				GA.API.Business.NewEvent(option.Type + ":" + option.MetricKey, currency, (int) (cost * 100));
                GA.API.Design.NewEvent("Purchase:IAP:" + option.Type + ":" + option.MetricKey, (float)option.IapCost);
            }
            if (s_LocalyticsTracking)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Currency", currency);
                properties.Add("Item", option.MetricKey);
                properties.Add("Type", option.Type);
                properties.Add("Amount", cost.ToString());

                // Localytics receives the same truncated hundredths figure as a long.
                Localytics.tagEvent("Purchase:IAP", properties, null, (long)(int)(cost * 100));
            }

            if (s_UnityAnalyticsTracking)
            {
                UnityEngine.Cloud.Analytics.UnityAnalytics.Transaction(option.MetricKey, (decimal)cost, currency);
            }
        }
    }

    public static void LogInGamePurchase(int optionID, EndGamesAPI.CurrencyType currency)
    {
        // IAP purchases are skipped here because LogIapPurchase reports them with a real-money
        // cost.
        if (!s_MetricsEnabled || EndGamesAPI.CurrencyType.IAP == currency)
        {
            return;
        }

        QuavaVoAPIModels.Option option = null;
        if (EndGamesAPIUtilities.GetOption(optionID, out option, ENDGames.Localization.Locale.xx))
        {
            float localCurrency;
            // PC purchases report PcCost; every other currency reports IgcCost.
            if (EndGamesAPI.CurrencyType.PC == currency)
            {
                localCurrency = (float)option.PcCost;
            } 
            else
            {
                localCurrency = (float)option.IgcCost;
            }
            
            if (s_GameAnalyticsTracking)
            {
                GA.API.Design.NewEvent("Purchase:" + currency.ToString() + ":" + option.Type + ":" + option.MetricKey, localCurrency);
            }
            if (s_LocalyticsTracking)
            {
                Dictionary<string, string> properties = new Dictionary<string, string>();
                properties.Add("Currency", currency.ToString());
                properties.Add("Item", option.MetricKey);
                properties.Add("Type", option.Type);
                properties.Add("Amount", localCurrency.ToString());

                Localytics.tagEvent("Purchase", properties);
            }
        }
    }

    private static void LogPendingEvents()
    {
        if (null == s_PendingEvents || s_PendingEvents.Count == 0)
        {
            return;
        }

        // Each event is sent with waitForNextArea false, so it is not queued again. If metrics are
        // disabled, LogClientEvent drops the event, but the queue is still cleared.
        foreach (PendingEvent pendingEvent in s_PendingEvents)
        {
            LogClientEvent(pendingEvent.Name, pendingEvent.Values);
        }

        s_PendingEvents.Clear();
    }

	public static void AddKill(
		long sessionID, byte lvl, string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl, float gameTime, Vector3 location, 
		long enemySessionID, byte enemyLvl, bool wasAssist)
    {
        // Kills have no lifespan, so 0 is passed.
        AddKillOrDeath(true, sessionID, lvl, enemyType, loadoutOriginator, loadout, loadoutLvl, gameTime, 0, location, enemySessionID, enemyLvl, wasAssist);
    }

    public static void AddDeath(
        long sessionID, byte lvl, string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl, float gameTime, float lifespan, Vector3 location, 
		long enemySessionID, byte enemyLvl)
    {
        AddKillOrDeath(false, sessionID, lvl, enemyType, loadoutOriginator, loadout, loadoutLvl, gameTime, lifespan, location, enemySessionID, enemyLvl, false);
    }

    private static void AddKillOrDeath(
        bool isKill, long sessionID, byte lvl, string enemyType, string loadoutOriginator, string loadout, byte loadoutLvl, float gameTime, float lifespan, Vector3 location, 
		long enemySessionID, byte enemyLvl, bool wasAssist)
    {
        // Only clients report these, and assists are skipped. Only the formatted string is sent;
        // for example, a kill with enemyType "A", loadoutOriginator "B" and loadout "C" sends
        // "Kill:A:B:C".
        if (s_MetricsEnabled && !uLink.Network.isServerOrCellServer && !wasAssist)
        {
            string eventValue = string.Format("{0}:{1}:{2}:{3}",
                (isKill) ? "Kill" : "Death",
                enemyType, loadoutOriginator, loadout);

            if (s_GameAnalyticsTracking)
            {
                GA.API.Design.NewEvent(eventValue);
            }
        }
    }

    public static void AddLevel(long sessionID, byte lvl, float gameTime, Vector3 location)
    {
        if (s_MetricsEnabled && !uLink.Network.isServerOrCellServer)
        {
            string eventValue = "LevelUp";

            if (s_GameAnalyticsTracking)
            {
                // The level is sent as the event's numeric value.
                GA.API.Design.NewEvent(eventValue, lvl);
            }
        }
    }

    public static void AddUpgrade(long sessionID, byte loadout, byte lvl, byte loadoutLvl, float gameTime, Vector3 location)
    {
        if (s_MetricsEnabled && !uLink.Network.isServerOrCellServer)
        {
            // For example, loadout 2 sends "Upgrade:Slot2", with loadoutLvl as the value.
            string eventValue = "Upgrade:Slot" + loadout.ToString();

            if (s_GameAnalyticsTracking)
            {
                GA.API.Design.NewEvent(eventValue, loadoutLvl);
            }
        }
    }

    /// <summary>
    /// Returns the entry that matches the current platform, with an Environment of DEFAULT or the
    /// current environment. The first match wins, except that on an iPad a later matching ForIpad
    /// entry replaces it. With entries A (DEFAULT) and B (DEFAULT, ForIpad) for the same platform,
    /// an iPad gets B and other devices get A. The result is null when the list is null or nothing
    /// matches, and callers then start no session.
    /// </summary>
    private MetricsApiSettings GetApiSettingsForCurrentPlatform(MetricsApiSettings[] settingsList)
    {
        MetricsApiSettings apiSettings = null;
        if (null != settingsList)
        {
            PlatformExtraInfo.Platform platform = PlatformExtraInfo.GetPlatform(true);
            EndGamesAPI.Environment environment = EndGamesAPI.s_Instance.m_Environment;
            bool isIpad = PlatformExtraInfo.IsIpad();
            foreach (MetricsApiSettings settings in settingsList)
            {
                if (settings.Platform == platform
                    && (settings.Environment == EndGamesAPI.Environment.DEFAULT || settings.Environment == environment)
                    && (apiSettings == null || (isIpad && settings.ForIpad)))
                {
                    apiSettings = settings;
                }
            }
        }

        return apiSettings;
    }
}
