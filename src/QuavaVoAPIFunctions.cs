/// <summary>
/// Holds the relative endpoint paths of the game's web API as string constants, grouped by a
/// leading prefix such as account, iap, friends, adventure, forge, metrics, games or options.
/// Because they are const, each value is copied into every caller at compile time, so changing a
/// path means rebuilding the code that uses it. The strings keep their exact casing, which varies
/// between entries: adventure/AwakeRestingOption is mixed case while adventure/stagecomplete is
/// lower case.
/// </summary>
public class QuavaVoAPIFunctions
{
	public const string GAME_INFO = "game";
	public const string OPTIONS = "options";
	public const string NEWS = "news";
	public const string CREATE_ACCOUNT = "account/create";
	/// <summary>
	/// USER_INFO is the bare account path, and the other account entries add a sub-path after it.
	/// </summary>
	public const string USER_INFO = "account";
	public const string SAVE_USER = "account/modify";
	public const string USER_OPTIONS = "account/options";
	public const string SAVE_USER_OPTIONS = "account/saveoptions";
	public const string ACCOUNT_VERIFY = "account/verify";
	public const string IAP_INIT = "iap/init";
	public const string IAP_FINALIZE = "iap/finalize";
	public const string IAP_VERIFY = "iap/verify";
	public const string IAP_REFRESH = "iap/refresh";
	public const string IAP_PURCHASE = "iap/purchase";
	public const string IAP_SELLBACK = "iap/sellback";
    public const string IAP_PROMOCODE = "iap/usepromocode";
    public const string IAP_USE = "iap/use";
    /// <summary>
    /// OFFLINE_ACTION sits under the account prefix, not a prefix of its own.
    /// </summary>
    public const string OFFLINE_ACTION = "account/offlineaction";
	public const string USER_FRIENDS = "friends";
	public const string ACCOUNT_ADD_NEIGHBOR = "friends/addneighbor";
	public const string ACCOUNT_REMOVE_NEIGHBOR = "friends/removeneighbor";
	public const string GET_SOCIAL_REQUESTS = "account/getsocialrequests";
	public const string LOG_SOCIAL_REQUEST = "account/logsocialrequest";
	public const string ACCEPT_SOCIAL_REQUEST = "account/acceptsocialrequest";
	public const string LOG_SOCIAL_STREAM_POST = "account/logsocialstreampost";
    public const string ADVENTURE_STAGE_COMPLETE = "adventure/stagecomplete";
    public const string ADVENTURE_STAGE_CONTINUE = "adventure/stagecontinue";
    public const string ADVENTURE_STAGE_CHEST = "adventure/stagechest";
    public const string ADVENTURE_STAGE_REWARD_CHECK = "adventure/stagerewardcheck";
    public const string ADVENTURE_ACT_REWARD_CHECK = "adventure/actrewardcheck";
    public const string ADVENTURE_AWAKE_RESTING_OPTION = "adventure/AwakeRestingOption";
    public const string REQUEST_ADVENTURE_AWAKE_RESTING_OPTION = "adventure/RequestAwakeRestingOption";
    /// <summary>
    /// Constant names here do not match their paths word for word; for example, FORGE_COMBINE maps
    /// to forge/forgecombinedeductoption.
    /// </summary>
    public const string FORGE_UPDATE = "forge/updateforgeloadout";
    public const string FORGE_GET = "forge/getforgeloadout";
    public const string FORGE_OPTION = "forge/forgeoption";
    public const string FORGE_COMBINE = "forge/forgecombinedeductoption";
    public const string FORGE_SMELT = "forge/smeltoption";
    public const string FORGE_AUTOFORGE = "forge/autoforgeloadout";
    /// <summary>
    /// Metrics paths put dragon after metrics, while the entries below use games/dragon.
    /// </summary>
    public const string METRICS_STARTMATCH = "metrics/dragon/startmatch";
    public const string METRICS_SAVEMATCH = "metrics/dragon/savematch";
    public const string METRICS_SAVE = "metrics/dragon/save";
    public const string METRICS_PLAYERREPORT = "metrics/dragon/playerreport";
    public const string DRAGON_SHOPDETAIL = "games/dragon/shopdetail";
    public const string DRAGON_PLAYERSTATS = "games/dragon/playerstats";
    public const string DRAGON_PLAYERMATCHES = "games/dragon/playermatches";
    public const string DRAGON_PLAYERACHIEVEMENTS = "games/dragon/playerachievements";
    public const string DRAGON_MATCH = "games/dragon/match";
    public const string DRAGON_LEADERBOARD = "games/dragon/leaderboard";
    public const string DRAGON_FREEROTATION = "games/dragon/freerotation";
	/// <summary>
	/// The name and the path differ here, so trace server calls by the path string,
	/// AddDisciplineLog, rather than by the constant name.
	/// </summary>
	public const string ACCOUNT_BAN_PLAYER = "account/AddDisciplineLog";	
    public const string OPTION_PREVIOUSOVERRIDES = "options/GetPreviousWeekOptionOverrides";
    public const string OPTION_CURRENTOVERRIDES = "options/GetCurrentWeekOptionOverrides";
	public const string COMBINE_TIER = "account/CombineTier";
}
