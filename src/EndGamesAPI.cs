/*
 * Holds the server, caching and loading settings for one persistent API component, registers its
 * DrameLor message listeners and starts the first data load. Awake keeps the first instance alive
 * across scene loads and destroys any later copy. OnEnable registers every listener once, guarded
 * by m_Enabled, and calls Refresh on each enable. Start, which Unity runs after OnEnable, picks a
 * test account ID and broadcasts DrameLor:SetExternalInfo to the OnSetApiSettings listener
 * registered there, unless external settings are awaited. Resuming from pause flushes expired
 * cache entries and refreshes again, and the handlers share the level, option, user and shop
 * caches and the request queue held in fields.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using ENDGames.Localization;
using LitJson;
using Ionic.Zlib;

public partial class EndGamesAPI : MonoBehaviour {
    /// <summary>
    /// Sentinel account IDs are negative, so no real account ID can collide with them; anonymous
    /// and pending are kept one apart.
    /// </summary>
    public const long AnonymousAccountID = -999;
    public const long PendingAccountID = -998;

    /// <summary>
    /// Disk cache ceiling in megabytes: 1024 MB, that is 1 GB.
    /// </summary>
    public const long MaximumCachingDiskSpaceMB = 1024;

    public LogLevel m_LogLevel = LogLevel.DEBUG;
    /// <summary>
    /// A message is written only when its level compares less than or equal to m_LogLevel. With the
    /// default DEBUG threshold, IMPORTANT, NOTIFICATION and DEBUG go to Debug.Log, WARNING to
    /// Debug.LogWarning and ERROR to Debug.LogError. A level that passes the check but has no case
    /// in the switch is dropped silently.
    /// </summary>
    private void ApiLog(LogLevel lvl, object message) {
        if (lvl <= m_LogLevel) {
            switch (lvl) {
                case LogLevel.IMPORTANT:
                case LogLevel.NOTIFICATION:
                case LogLevel.DEBUG:
                    Debug.Log(message);
                    break;
                case LogLevel.WARNING:
                    Debug.LogWarning(message);
                    break;
                case LogLevel.ERROR:
                    Debug.LogError(message);
                    break;
            }
        }
    }
    /// <summary>
    /// Base URL for each Environment value; a value with no entry here has no URL in this table.
    /// </summary>
    public Dictionary<Environment, string> m_ApiUrls = new Dictionary<Environment, string>() {
        { Environment.LOCAL,        "http://127.0.0.1:8080/game_api/" },
        { Environment.TEST,         "http://api.preview.example/game_api/" },
        { Environment.DEMO,         "http://api.demo.example/game_api/" },
        { Environment.PDLATEST,     "http://api.latest.example/game_api/" },
    };

    /// <summary>
    /// Static, so the URL is shared by every instance and survives the destruction of duplicates in
    /// Awake.
    /// </summary>
    public static string m_Url;

    public string m_ApiKey = "YOUR_API_KEY";
    public string m_SecretKey = "YOUR_SECRET_KEY";
    public Environment m_Environment = Environment.LOCAL;
    public Agent m_Agent = Agent.UNITY_WEB_OR_EDITOR;
    public ResponseFormat m_ResponseFormat = ResponseFormat.JSON;
    public RequestEncryption m_RequestEncryption = RequestEncryption.PLAINTEXT;

    public LoadStyle m_OptionsLoading = LoadStyle.REFRESH;
    public LoadStyle m_GameInfoLoading = LoadStyle.REFRESH;
    public LoadStyle m_UserLoading = LoadStyle.REFRESH;
    public bool m_LoadGameLevels = false;
    public bool m_LoadMasteryLevels = true;
    public bool m_LoadForgeLoadouts = false;
    public bool m_CacheOptions = false;
    public bool m_CacheNews = false;
    /// <summary>
    /// Starts at zero seconds; any caching age must be set in the inspector.
    /// </summary>
    public float m_CacheMaxSeconds = 0;
    public bool m_AllowDiskCache = false;
    /// <summary>
    /// Timeout for each web request, in seconds.
    /// </summary>
    public float m_WebTimeoutSeconds = 10f;

    /// <summary>
    /// Must hold at least one entry before Start runs, because Start indexes it with
    /// Random.Range(0, Length) without a length check. Entries are int and widen to the long
    /// account ID.
    /// </summary>
    public int[] m_TestEndAccountIDs;

    /// <summary>
    /// Static so the singleton check in Awake spans scene loads; it is never reset here, so once
    /// set every later instance is destroyed.
    /// </summary>
    private static bool m_Init = false;
    /// <summary>
    /// Per instance; stops OnEnable from registering the listeners a second time when the component
    /// is disabled and enabled again.
    /// </summary>
    private bool m_Enabled = false;
    private bool m_Ready = false;
    /// <summary>
    /// Game and mastery levels are keyed by a short level number, options by an int option ID.
    /// </summary>
    private Dictionary<short, QuavaVoAPIModels.GameLevel> m_GameLevels;
    private Dictionary<short, QuavaVoAPIModels.GameLevel> m_MasteryLevels;
    private Dictionary<int, QuavaVoAPIModels.Option> m_Options;
    private Dictionary<int, QuavaVoAPIModels.DragonShopDetail> m_ShopDetails;
    /// <summary>
    /// default(DateTime) is DateTime.MinValue until a load sets it.
    /// </summary>
    private DateTime m_ServerTimeAtLoadFinished = default(DateTime);

    public string m_TestUserToken;
    public bool m_SaveUserOptionsLocally = false;
    public bool m_SaveUserOptionsRemotely = false;
    /// <summary>
    /// Interval in seconds, default 2.
    /// </summary>
    public float m_SaveUserOptionsInterval = 2f;
    public bool m_ReloadAfterSaveUserOptions = true;
    public bool m_WaitForExternalSettings = false;
    public QuavaVoAPIWWW.Type m_RequestType = QuavaVoAPIWWW.Type.WWW;
    public string m_IapIdPrefix = "";
    public bool m_CompressResponses = false;
    public float m_ApiVersion = 1f;

    public bool m_UseBatching = false;

    /// <summary>
    /// Static copy of m_IapIdPrefix, set in Start, so GetIAPPrefix can be called without an
    /// instance; it is null until Start runs.
    /// </summary>
    public static string sIAPPrefix;

    /// <summary>
    /// Static, so a change through MaxSimultaneousUrlRequests applies to every instance and
    /// persists across scenes; the default is 10.
    /// </summary>
    private static int m_MaxRequests = 10;

    public static int MaxSimultaneousUrlRequests {
        get { return m_MaxRequests; }
        set { m_MaxRequests = value; }
    }

    /// <summary>
    /// Keyed by an int ID with an int value.
    /// </summary>
    private Dictionary<int, int> m_BatchedAchievements = new Dictionary<int, int>();

    public NetworkLobbySettings m_NetworkLobbySettings;

    public static string GetIAPPrefix() {
        return sIAPPrefix;
    }

    /// <summary>
    /// Unity singleton. The first instance detaches itself from its parent, because
    /// DontDestroyOnLoad only keeps root GameObjects, marks itself persistent, sets the static flag
    /// and becomes s_Instance. Any later instance, for example one placed in a scene loaded
    /// afterwards, destroys its whole GameObject at once.
    /// </summary>
    void Awake() {
        if (!m_Init) {
            transform.parent = null;
            DontDestroyOnLoad(gameObject);
            m_Init = true;
            s_Instance = this;
        } else DestroyImmediate(gameObject);
    }

    /// <summary>
    /// Unity calls Start after Awake and OnEnable, so the DrameLor:SetExternalInfo listener is
    /// already registered when the broadcast at the end runs.
    /// </summary>
    void Start() {
        // Copied first, so the IAP prefix is available even when the method returns early to wait
        // for external settings.
        sIAPPrefix = m_IapIdPrefix;
        // Test mode overrides m_WaitForExternalSettings, so the broadcast below always happens in
        // test mode.
        bool wait = !PlatformExtraInfo.IsTestMode() && m_WaitForExternalSettings;
        // When waiting for external settings, nothing is broadcast here. DrameLor:SetExternalInfo is
        // expected from another sender.
        if(wait) { return; }

        // Passed to the broadcast as the bridge value.
        string bridge = "default";

        // Random fallback: Random.Range with int arguments excludes the upper bound, so the index
        // runs from 0 to Length - 1.
        long endAccountID = m_TestEndAccountIDs[UnityEngine.Random.Range(0, m_TestEndAccountIDs.Length)];

        #region FIND TERMINAL INDEX
        // Gives each local copy of the game a different test account. The process check only runs
        // in a standalone player, not in the editor or web player.
        try {
            // only for multiple terminals on the same machine
            if(Application.isPlaying && !Application.isEditor && !Application.isWebPlayer) {
                // Counts the running processes, this one included, whose main module name matches
                // this process. The first copy started sees 1, the second sees 2, and so on.
                int idx = 0;
                var me = System.Diagnostics.Process.GetCurrentProcess();
                if(me != null && me.MainModule != null) {
                    string meModule = me.MainModule.ModuleName;
                    // Any failure while listing processes falls to the outer catch and leaves the
                    // random ID in place.
                    System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcesses();
                    if(processes != null && processes.Length > 0) {
                        int j = 0;
                        for(; j < processes.Length; ++j) {
                            // The inner catch skips a single process whose details can't be read,
                            // for example one that exits mid-loop, without ending the count.
                            try {
                                System.Diagnostics.Process p = processes[j];
                                if(p != null && !p.HasExited &&
                                   p.MainModule != null && p.MainModule.ModuleName == meModule)
                                { ++idx; }
                            }
                            catch(Exception) { }
                        }
                        // Count N maps to entry N - 1. With three IDs and two copies running, the
                        // second copy gets the second ID. A count larger than the array keeps the
                        // random pick.
                        if(idx > 0 && idx <= m_TestEndAccountIDs.Length) {
                            endAccountID = m_TestEndAccountIDs[idx - 1];
                        }
                    }
                }
            }
        } catch(Exception e) {
            // Logged as a warning only; startup goes on with the random account ID.
            ApiLog(LogLevel.WARNING, "Exception Fetching Processes: " + e.ToString());
        }
        #endregion

        // Always null here; the broadcast carries no user token of its own.
        string userToken = null;

        // Arguments go by ref to match the four-argument listener signature. Because
        // m_TestUserToken is passed by ref, the field itself, not a copy, goes to the broadcast.
        Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref bridge, ref endAccountID, ref m_TestUserToken, ref userToken);
    }

    /// <summary>
    /// Unity calls this with false when the app resumes; a pause does nothing here.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if(!paused) {
            // Expired cache entries are dropped before the refresh, so the refresh does not read
            // stale cached data.
            QuavaVoAPICache.FlushExpired();
            // Passed by ref because the refresh handler shares the DrameLor:Refresh listener
            // signature.
            bool softLoad = false;
            OnRefresh(ref softLoad);
        }
    }

    /// <summary>
    /// Static and not serialized, so the game record is shared by all code without an instance and
    /// is not saved with the component.
    /// </summary>
    [System.NonSerializedAttribute] public static QuavaVoAPIModels.GameRecord m_GameInfo;

    #region REQUEST QUEUEING
    /// <summary>
    /// Requests waiting for a free slot are held first in, first out, next to the count of requests
    /// in flight.
    /// </summary>
    private Queue<QueuedURLRequest> m_QueuedRequests = new Queue<QueuedURLRequest>();
    private int m_CurrentRequests = 0;
    #endregion

    #region FLASH POLICY FILE
    private bool m_PolicySuccess = false;
    #endregion

    #region PERSISTENT USER STUFF
    /// <summary>
    /// Loaded users keyed by account ID, with the local user's ID, record and token kept apart from
    /// the map.
    /// </summary>
    private Dictionary<long, UserInfo> m_Users = new Dictionary<long, UserInfo>();
    /// <summary>
    /// Starts at PendingAccountID, not AnonymousAccountID, so code can tell the local account ID
    /// has not yet been set.
    /// </summary>
    private long m_LocalUserID = EndGamesAPI.PendingAccountID;
    private UserInfo m_LocalUser = null;
    private string m_LocalUserToken = null;
    #endregion

    /// <summary>
    /// Set true at the end of OnEnable and reported through DrameLor:IsAwaitingSceneChangeRefresh.
    /// </summary>
    private bool m_SceneChangeAwaitingRefresh = false;
    /// <summary>
    /// Load types in progress, and an error string per load type, kept per instance.
    /// </summary>
    private List<LoadType> m_Preloading = new List<LoadType>();
    private Dictionary<LoadType, string> m_PreloadError = new Dictionary<LoadType, string>();

    /// <summary>
    /// Unity calls this on every enable, and the first time before Start.
    /// </summary>
    private void OnEnable() {
        // The guard makes registration a one-time step for this instance; each listener is bound
        // to gameObject.
        if (!m_Enabled) {
            Messenger<bool>.AddListener(gameObject, "DrameLor:Refresh", OnRefresh);
            Messenger.AddListener(gameObject, "DrameLor:RefreshLocalAccount", OnRefreshLocalAccount);

            Messenger<long>.AddListener(gameObject, "DrameLor:GetLocalAccountID", OnGetLocalAccountID);
            Messenger<bool>.AddListener(gameObject, "DrameLor:IsUserLoaded", OnIsUserLoaded);
            Messenger<bool>.AddListener(gameObject, "DrameLor:IsAwaitingSceneChangeRefresh", OnIsAwaitingSceneChangeRefresh);

            // The target of the broadcast in Start, with the same four-parameter signature.
            Messenger<string, long, string, string>.AddListener(gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings);

            Messenger.AddListener(gameObject, "DrameLor:LoadFriends", OnLoadFriends);
            Messenger<long>.AddListener(gameObject, "DrameLor:LoadFriendsForUser", OnLoadFriendsForUser);
            Messenger<QuavaVoAPIModels.FriendList>.AddListener(gameObject, "DrameLor:GetFriends", OnGetFriends);
            Messenger<long, QuavaVoAPIModels.FriendList>.AddListener(gameObject, "DrameLor:GetFriendsForUser", OnGetFriendsForUser);
            Messenger<string, string>.AddListener(gameObject, "DrameLor:AddNeighborPlayer", OnAddNeighbor);
            Messenger<string, string>.AddListener(gameObject, "DrameLor:RemoveNeighborPlayer", OnRemoveNeighbor);

            Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.AddListener(gameObject, "DrameLor:LoadAccount", OnLoadAccount);

            Messenger<QuavaVoAPIModels.GameRecord>.AddListener(gameObject, "DrameLor:GetGameInfo", OnGetGameInfo);
            Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.AddListener(gameObject, "DrameLor:GetGameLevels", OnGetGameLevels);
            Messenger<short, QuavaVoAPIModels.GameLevel>.AddListener(gameObject, "DrameLor:GetGameLevel", OnGetGameLevel);
            Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.AddListener(gameObject, "DrameLor:GetMasteryLevels", OnGetMasteryLevels);
            Messenger<short, QuavaVoAPIModels.GameLevel>.AddListener(gameObject, "DrameLor:GetMasteryLevel", OnGetMasteryLevel);

            Messenger<QuavaVoAPIModels.UserRecord>.AddListener(gameObject, "DrameLor:GetUserInfo", OnGetUserInfo);
            Messenger<long, QuavaVoAPIModels.UserRecord>.AddListener(gameObject, "DrameLor:GetSpecificUserInfo", OnGetSpecificUserInfo);

            Messenger<int, QuavaVoAPIModels.UserMastery>.AddListener(gameObject, "DrameLor:GetUserMastery", OnGetUserMastery);
            Messenger<long, int, QuavaVoAPIModels.UserMastery>.AddListener(gameObject, "DrameLor:GetSpecificUserMastery", OnGetSpecificUserMastery);
            Messenger<Dictionary<int, QuavaVoAPIModels.UserMastery>>.AddListener(gameObject, "DrameLor:GetUserMasteries", OnGetUserMasteries);
            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserMastery>>.AddListener(gameObject, "DrameLor:GetSpecificUserMasteries", OnGetSpecificUserMasteries);
            Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.AddListener(gameObject, "DrameLor:GetUserAppointments", OnGetUserAppointments);
            Messenger<long, List<QuavaVoAPIModels.UserAppointment>, int>.AddListener(gameObject, "DrameLor:GetSpecificUserAppointments", OnGetSpecificUserAppointments);
            Messenger<long, QuavaVoAPIModels.UserRecentRequests>.AddListener(gameObject, "DrameLor:GetUserRecentRequests", OnGetUserRecentRequests);
            Messenger<long, string, string[]>.AddListener(gameObject, "DrameLor:SetUserRecentRequests", OnSetUserRecentRequests);

            Messenger<long, QuavaVoAPIModels.UserStreamLockouts>.AddListener(gameObject, "DrameLor:GetUserStreamLockouts", OnGetUserStreamLockouts);

            Messenger<long, List<QuavaVoAPIModels.UserDiscipline>>.AddListener(gameObject, "DrameLor:GetUserDisciplines", OnGetUserDisciplines);

            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>>.AddListener(gameObject, "DrameLor:GetUserForgeLoadouts", OnGetUserForgeLoadouts);
            Messenger<long, int, string>.AddListener(gameObject, "DrameLor:GetUserForgeLoadout", OnGetUserForgeLoadout);

            Messenger<int, QuavaVoAPIModels.Option>.AddListener(gameObject, "DrameLor:GetOption", OnGetOption);
            Messenger<int, QuavaVoAPIModels.UserOption>.AddListener(gameObject, "DrameLor:GetUserOption", OnGetUserOption);
            Messenger<long, int, QuavaVoAPIModels.UserOption>.AddListener(gameObject, "DrameLor:GetSpecificUserOption", OnGetSpecificUserOption);
            Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.AddListener(gameObject, "DrameLor:GetOptionsByType", OnGetOptionsByType);
            Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.AddListener(gameObject, "DrameLor:GetAllOptions", OnGetAllOptions);

            // SetOption and SaveOption take the same arguments but go to different handlers.
            Messenger<int, int, float, string>.AddListener(gameObject, "DrameLor:SetOption", OnSetOption);
            Messenger<int, int, float, string>.AddListener(gameObject, "DrameLor:SaveOption", OnSaveOption);
            Messenger<long, int, int, float, string>.AddListener(gameObject, "DrameLor:SetOptionForUser", OnSetOptionForUser);

            Messenger<int, int, CurrencyType>.AddListener(gameObject, "DrameLor:PurchaseOption", OnPurchaseOption);
            Messenger<int, int>.AddListener(gameObject, "DrameLor:SellbackOption", OnSellbackOption);
            Messenger<int, int>.AddListener(gameObject, "DrameLor:UseOption", OnUseOption);

            Messenger<int, int, bool>.AddListener(gameObject, "DrameLor:HasOption", OnHasOption);
            Messenger<long, int, int, bool>.AddListener(gameObject, "DrameLor:UserHasOption", OnUserHasOption);
            Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.AddListener(gameObject, "DrameLor:GetUserOptions", OnGetUserOptions);
            Messenger<long, Dictionary<int, QuavaVoAPIModels.UserOption>>.AddListener(gameObject, "DrameLor:GetSpecificUserOptions", OnGetSpecificUserOptions);

            // These three take no reply value and call the save methods directly, not through
            // On-named handlers.
            Messenger.AddListener(gameObject, "DrameLor:SaveUserOptions", SaveUserOptions);
            Messenger.AddListener(gameObject, "DrameLor:SaveAllUserOptions", SaveAllUserOptions);
            Messenger<long>.AddListener(gameObject, "DrameLor:SaveSpecificUserOptions", SaveSpecificUserOptions);

            Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:GetNewsByCategory", OnGetNewsByCategory);

            Messenger<int>.AddListener(gameObject, "DrameLor:InitPurchase", OnInitPurchase);
            Messenger<QuavaVoAPIModels.IapFinalizeRequest>.AddListener(gameObject, "DrameLor:FinalizePurchase", OnFinalizePurchase);
            Messenger<int, string>.AddListener(gameObject, "DrameLor:VerifyPurchase", OnVerifyPurchase);
            Messenger.AddListener(gameObject, "DrameLor:RefreshPurchase", OnRefreshPurchases);

            Messenger<string>.AddListener(gameObject, "DrameLor:RedeemPromoCode", OnUsePromoCode);

            Messenger<long>.AddListener(gameObject, "DrameLor:UnloadUser", OnUnloadUser);

            Messenger<string>.AddListener(gameObject, "DrameLor:SetAppSettings", OnSetAppSettings);
            Messenger<string>.AddListener(gameObject, "DrameLor:SetUserHandle", OnSetUserHandle);

            Messenger<long, EndGamesAPI.QueuedRequest>.AddListener(gameObject, "DrameLor:SafeSaveUser", OnSafeSaveUser);
            Messenger<QuavaVoAPIModels.PlayerReportData>.AddListener(gameObject, "DrameLor:PlayerReport", OnPlayerReport);

            Messenger<int, int, bool>.AddListener(gameObject, "DrameLor:RequestOfflineAchievement", OnRequestOfflineAchievement);
            Messenger.AddListener(gameObject, "DrameLor:RequestOfflineMatchStart", OnRequestOfflineMatchStart);
            Messenger<bool, int, int, float, int, int>.AddListener(gameObject, "DrameLor:RequestOfflineMatchFinish", OnRequestOfflineMatchFinish);
            Messenger<long, int>.AddListener(gameObject, "DrameLor:RequestOnlineMatchFinish", OnRequestOnlineMatchFinish);

            Messenger<long, long, int>.AddListener(gameObject, "DrameLor:RequestHonorPlayer", OnRequestHonorPlayer);

            Messenger.AddListener(gameObject, "DrameLor:RequestDailyGame", OnRequestDailyGame);
            Messenger<int>.AddListener(gameObject, "DrameLor:RequestNewDailyGame", OnRequestNewDailyGame);

            Messenger<int[]>.AddListener(gameObject, "DrameLor:RequestCombineTech", OnRequestCombineTech);
            Messenger<long>.AddListener(gameObject, "DrameLor:RequestFinishTechCombine", OnRequestFinishTechCombine);
            Messenger<int>.AddListener(gameObject, "DrameLor:RequestCollectForgeElement", OnRequestCollectForgeElement);

            Messenger<int, int, int, int, int, int>.AddListener(gameObject, "DrameLor:RequestStageComplete", OnRequestStageComplete);
            Messenger<int, int, int, int>.AddListener(gameObject, "DrameLor:RequestStageContinue", OnRequestStageContinue);
            Messenger<int, int, int, int>.AddListener(gameObject, "DrameLor:RequestStageChest", OnRequestStageChest);

            Messenger<long, int, string>.AddListener(gameObject, "DrameLor:UpdateForgeLoadout", OnUpdateForgeLoadout);
            Messenger<long, int, string>.AddListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
            Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:GetForgeLoadout", OnGetForgeLoadout);
            Messenger<long, int, int, string>.AddListener(gameObject, "DrameLor:ForgeOption", OnForgeOption);
            Messenger<long, int, int>.AddListener(gameObject, "DrameLor:ForgeCombineOption", OnForgeCombineOption);
            Messenger<long, int>.AddListener(gameObject, "DrameLor:ForgeSmeltOption", OnForgeSmeltOption);
            Messenger<long, int, string, Dictionary<int, int>, List<string>>.AddListener(gameObject, "DrameLor:AutoForgeLoadout", OnAutoForgeLoadout);

            Messenger<string, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:GetSocialRequests", OnGetSocialRequests);
            Messenger<string, SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:AcceptSocialRequest", OnAcceptSocialRequest);

            Messenger<JavaScriptCommunicator.SocialRequest, Dictionary<string, string>, SocialRequestSource>.AddListener(gameObject, "DrameLor:LogSocialRequest", OnLogSocialRequest);

            Messenger<QuavaVoAPIModels.CreateAccountRequest, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:CreateAccount", CreateAccount);

            Messenger<string, short>.AddListener(gameObject, "DrameLor:MetricsStartMatch", StartMetricsMatch);
            Messenger<QuavaVoAPIModels.SaveMatch, EndGamesAPI.QueuedRequest>.AddListener(gameObject, "DrameLor:MetricsSaveMatch", SaveMetricsMatch);

            Messenger<int, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonShopDetail", DragonLoadShopDetail);
            Messenger<int, QuavaVoAPIModels.DragonShopDetail>.AddListener(gameObject, "DrameLor:GetDragonShopDetail", OnGetShopDetail);
            Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonPlayerStats", DragonLoadPlayerStats);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonPlayerMatches", DragonLoadPlayerMatches);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonPlayerAchievements", DragonLoadPlayerAchievements);
            Messenger<long, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonMatch", DragonLoadMatch);
            Messenger<QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonLeaderboard", DragonLoadLeaderboard);
            Messenger<QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDragonRotations", DragonLoadRotations);

            // WakeUpRestingOption and RequestWakeUpRestingOption share a signature but go to
            // different handlers.
            Messenger<int, bool>.AddListener(gameObject, "DrameLor:WakeUpRestingOption", OnRequestWakeUpRestingOption);
            Messenger<int, bool>.AddListener(gameObject, "DrameLor:RequestWakeUpRestingOption", OnRequestWakeUpRestingOptionElapsed);
            Messenger<long, int, int, string, PlatformExtraInfo.Platform>.AddListener(gameObject, "DrameLor:BanPlayer", OnBanPlayer);

            Messenger<int, int>.AddListener(gameObject, "DrameLor:FavoriteOptionChanged", OnFavoriteOptionChanged);
            Messenger<int, int>.AddListener(gameObject, "DrameLor:GetFavoriteOptions", OnGetFavoriteOptions);

            // Local options are loaded by path and Locale into the static m_OptionsLocal map.
            Messenger<string, Locale>.AddListener(gameObject, "DrameLor:LoadLocalOptions", LoadOptionsLocal);

            Messenger<string, EndGamesAPI.ResponseFormat, int, QuavaVoAPIModels.ResponseDelegate>.AddListener(gameObject, "DrameLor:LoadDataFile", OnLoadDataFile);
            Messenger<DateTime>.AddListener(gameObject, "DrameLor:GetGameInfoTimeStamp", OnGetGameInfoTimeStamp);

            Messenger<long, int, int>.AddListener(gameObject, "DrameLor:RequestTierCombineOption", OnRequestTierCombineOption);

            Messenger.AddListener(gameObject, "DrameLor:ReconcileAdventureRewards", OnReconcileAdventureRewards);

            // Set only after every listener is in place.
            m_Enabled = true;
        }

        // Runs on every enable, not just the first. The flags pass true first and the
        // m_LoadForgeLoadouts setting second.
        Refresh(new QuavaVoAPIModels.LoadAccountFlags(true, m_LoadForgeLoadouts));
        // Set after Refresh is called, and reported through DrameLor:IsAwaitingSceneChangeRefresh.
        m_SceneChangeAwaitingRefresh = true;
    }

    /// <summary>
    /// Set in Awake by the first instance only; duplicates never replace it.
    /// </summary>
    [NonSerialized] public static EndGamesAPI s_Instance;
    /// <summary>
    /// Options grouped by type string, and each inner map keyed by option ID.
    /// </summary>
    private Dictionary<string, Dictionary<int, QuavaVoAPIModels.Option>> m_OptionsByType = new Dictionary<string, Dictionary<int, QuavaVoAPIModels.Option>>();
    /// <summary>
    /// Static, so locale option sets loaded through DrameLor:LoadLocalOptions are shared across
    /// instances and scene loads.
    /// </summary>
    public static Dictionary<Locale, Dictionary<int, QuavaVoAPIModels.Option>> m_OptionsLocal = new Dictionary<Locale, Dictionary<int, QuavaVoAPIModels.Option>>();

    /// <summary>
    /// Starts at -1 until a purchase sets it.
    /// </summary>
    private int m_PendingPaymentOptionID = -1;
}
