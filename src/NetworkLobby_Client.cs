/*
 * Runs the player side of the matchmaking lobby. It connects to the lobby server, logs in once the
 * server's VersionCheck RPC arrives, and mirrors the server's view of queue, pre-room, room and
 * party into local flags and a dictionary of PlayerInfo records. Server pushes arrive as [RPC]
 * methods matched by name, and requests leave through RPCtoLobby. The rest of the game reaches
 * this object only through Messenger keys registered in OnEnable, often passing ref values that a
 * listener fills in as a reply. In offline mode the Send methods call those same RPC handlers
 * directly, and BeginOfflineMatch adds bots before loading a scene.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Connection upkeep comes from NetworkLobbyPeer. Methods marked [RPC] are called by name from the
/// lobby server, so renaming one or changing its parameter list breaks that message. Message box
/// handlers and Invoke targets are also passed as method name strings.
/// </summary>
public class NetworkLobby_Client : NetworkLobbyPeer
{
	// These are public so ui controls can access them to determine if the player should be able to change anything
	public NetworkLobbyBase.PlayerState m_currentState;
	/// <summary>
	/// LoadProgressUpdate feeds both loading display fields below. Either may be left unassigned,
	/// and the callback then skips it.
	/// </summary>
	public SpriteText m_loadingPercentText;
	public GameObject m_loadingPercentObject;
	/// <summary>
	/// Played by EnterRoom when a room is joined, if one is assigned.
	/// </summary>
	public BasicEffect m_MatchReadyFX;

	/// <summary>
	/// Per-team bot pools used instead of m_AIDefinitions while a tutorial is active. Index 0
	/// serves team 0 and index 1 serves team 1. A null slot, or an index past the array, falls back
	/// to the shared pool.
	/// </summary>
	public AIPlayerDefinitions[] m_AIDefinitionsAdvTutorial = new AIPlayerDefinitions[2];
	/// <summary>
	/// Shared bot pool for offline battles. When it is null, BeginOfflineMatch spawns no bots at
	/// all.
	/// </summary>
	public AIPlayerDefinitions m_AIDefinitions;
	/// <summary>
	/// Needed by AutoSelectWeaponSkin, which returns early without it, so the forge skin is never
	/// auto-selected then.
	/// </summary>
	public ForgeDefinition m_ForgeDefinition;

	/// <summary>
	/// Scene loaded for offline battles. OnMapSelected overwrites it. BeginOfflineMatch uses 3
	/// players per side when the name contains "mobile" or "3v3" in any letter case, and 5 per side
	/// otherwise.
	/// </summary>
	public string m_SinglePlayerZoneName = "Zone-MOBA";


	/// <summary>
	/// Local record of one lobby player. A -1 in a selection field means nothing is chosen. Records
	/// are class instances stored in m_PlayerInfoList and handed to listeners, so they are shared
	/// rather than copied, and later edits are visible to anyone holding one.
	/// </summary>
	public class PlayerInfo
	{
		/// <summary>
		/// Dictionary key for room and party entries. Pre-room entries made by ATPR leave it at -1
		/// and are keyed by Uid instead. Offline, the local player is 0 and bots are negative.
		/// </summary>
		public int ID = -1;
		public bool Ready = false;
		/// <summary>
		/// Account-level ID. AddPlayer leaves it at -1, while ATPR and AddPlayerToTeam set it.
		/// OnGetIsPlayerInParty matches on this field.
		/// </summary>
		public long Uid = -1;
		public string Username = "<Unknown>";
		public int SelectedShip = -1;
		public int SelectedShipSkin = -1;
		public int SelectedWeapon = -1;
		public int SelectedWeaponSkin = -1;
		public int SelectedAvatar = -1;
		public int SelectedAvatarSkin = -1;
		/// <summary>
		/// Holds two slots by default. SetOfflineOp writes into it by index, while the SelectOps,
		/// AddPlayer and UpdatePlayer RPCs replace the whole array with the one they received.
		/// </summary>
		public int[] Ops = new int[] { -1, -1 };
		public int[] Boosts = new int[] { -1, -1 };
		public int Team = -1;
		/// <summary>
		/// Set to 0 for the local player, for anyone on m_OurTeam and for party members added by
		/// AddPlayerToTeam, and to 1 for everyone else. CalculatePartySize counts the 0s.
		/// </summary>
		public int TeamRelative = -1;
		public bool IsLocalPlayer = false;
		public int ShipMasteryLevel = 0;
		public int WeaponMasteryLevel = 0;
		public int ShipTier = 0;
		public bool IsPartyLeader = false;
	}

	/// <summary>
	/// m_InRoom, m_InQueue and m_InParty normally change through RoomChange, QueueChange and
	/// PartyChange, which broadcast only on a real change. The direct assignments elsewhere in this
	/// class skip those broadcasts.
	/// </summary>
	protected bool m_InRoom = false;
	protected bool m_InPreRoom = false;
	protected bool m_InQueue = false;
	protected bool m_InParty = false;
	/// <summary>
	/// Becomes true once ClientLogin has been sent. Most outgoing requests require it along with
	/// IsConnected, and GetIsConnectedToLobby reports false without it. OnLobbyDisconnected clears
	/// it.
	/// </summary>
	protected bool m_SentLogin = false;
	/// <summary>
	/// Set before every deliberate Disconnect so that OnLobbyDisconnected shows no error and does
	/// not auto-reconnect. OnLobbyConnected clears it again.
	/// </summary>
	protected bool m_ExpectDisconnect = false;
	/// <summary>
	/// Last tech loadout chosen, stored even when nothing is sent. BeginOfflineMatch applies it to
	/// the offline player node.
	/// </summary>
	protected string m_TechSelection = null;

	protected float m_CurrentWaitTime = 0f;
	/// <summary>
	/// Queue type of the last join or AddToQueue. It names the battle metric event and is the
	/// answer to GetCurrentQueueType.
	/// </summary>
	protected NetworkLobbyBase.MatchTypes m_CurrentQueueType;

	/// <summary>
	/// Flipped by the preselect buttons. At the next queue join they decide which favorite IDs are
	/// sent and which are replaced by -1.
	/// </summary>
	protected bool m_IsPreselectingWeapon = false;
	protected bool m_IsPreselectingDragon = false;

	protected Dictionary<int, PlayerInfo> m_PlayerInfoList = new Dictionary<int, PlayerInfo>(); // This contains all player info for all players in the room
	/// <summary>
	/// Our lobby ID. It is -1 after leaving a room and 0 while in offline play.
	/// </summary>
	protected int m_OurID = -1;
	/// <summary>
	/// Team of the local player, learned when AddPlayer sees the local record. Until then it is -1,
	/// and the team filters in Send*Update and OnGet*Selection then match only records whose Team
	/// is also -1.
	/// </summary>
	protected int m_OurTeam = -1;
	protected List<int> m_AvailableShips = new List<int>(); // This contains the shipIDs of the available ships from the lobby
	protected HashSet<int> m_AvailableWeapons = new HashSet<int>(); // This contains the weaponIDs of the available weapons from the lobby
	protected HashSet<int> m_AvailableAvatars = new HashSet<int>(); // This contains the avatarIDs of the available avatars from the lobby

	/// <summary>
	/// Invite currently shown on screen, or -1 when there is none. With the inviter name stored
	/// next to it, a repeat invite from the same name replaces the ID without declining the old
	/// one.
	/// </summary>
	protected int m_CurrentPartyInviteID = -1;
	protected string m_CurrentPartyInvitePlayerName = string.Empty;
	protected int m_CurrentPartyLeaderID = -1;
	/// <summary>
	/// Message box shown to party members who are not the leader. QueueChange dismisses it when a
	/// queue is entered.
	/// </summary>
	protected string m_JoinedPartyMessageBox = "Panel - In Party";
	/// <summary>
	/// Time each account was last sent an invite, used for the 10-second throttle in
	/// OnRequestInviteToParty.
	/// </summary>
	protected Dictionary<long, DateTime> m_TeamRequests = new Dictionary<long, DateTime>();
	/// <summary>
	/// Account IDs whose chat lines SendChat drops. The set is held in memory only.
	/// </summary>
	protected HashSet<long> m_IgnoredPlayers = new HashSet<long>();
	protected int m_CurrentSinglePlayerARAMOptionIndex = -1; // The Option ID of the selected ship when in Offline ARAM mode.

	protected bool m_TutorialIsBasic = false;
	/// <summary>
	/// Delay in seconds between an offline ready and BeginOfflineMatch. Above zero, it also drives
	/// the imminent countdown through ImminentTimer.
	/// </summary>
	protected float m_OfflineImminentTimer = 0f;
	/// <summary>
	/// Last maintenance text passed on, kept so that an identical repeat is not rebroadcast.
	/// </summary>
	protected string m_MaintenanceMessage = string.Empty;

	/// <summary>
	/// Time of the latest connect attempt. OnLobbyFailedToConnect compares against it to tell which
	/// failures came back quickly.
	/// </summary>
	protected float m_ConnectRequestTime = 0f;
	/// <summary>
	/// Count of quick unresolved-host failures. Once it passes 5, a failure is handled as a version
	/// mismatch.
	/// </summary>
	protected int m_QuickDisconnectCount = 0;
	/// <summary>
	/// These four fields are a snapshot of the last countdown RPC. OnGetLobbyCountdownTimerStatus
	/// ages the remaining time from this snapshot instead of storing a live value.
	/// </summary>
	protected bool m_RoomTimerActive = false;
	protected bool m_RoomTimerImminentLaunch = false;
	protected float m_RoomTimerRemainingAtLastUpdate = 0f;
	protected float m_RoomTimerLastUpdate = 0f;
	/// <summary>
	/// Match type of the last pre-room join request.
	/// </summary>
	protected NetworkLobbyBase.MatchTypes m_LobbyQueueType;

	/// <summary>
	/// Declared static, so it outlives this component. BeginOfflineMatch points it at the live
	/// player dictionary just before the offline scene loads, and ClearLocalPlayerSettings sets it
	/// back to null.
	/// </summary>
	public static Dictionary<int, PlayerInfo> sm_OfflinePlayerList;

	/// <summary>
	/// Cached global map vote state written by GMV, GMVI and GMVIs and replayed by
	/// OnRequestGlobalMapVoteInfo. The remaining time is kept together with its
	/// realtimeSinceStartup stamp.
	/// </summary>
	protected bool m_GlobalMapVoteEnabled = false;
	protected int m_GlobalMapVoteCurrentMap = -1;
	protected int[] m_GlobalMapVoteCurrentChoices = new int[] { };
	protected int[] m_GlobalMapVoteCurrentVotes = new int[] { };
	protected float m_GlobalMapVoteTimeRemaining = 0.0f;
	protected int m_GlobalMapVoteCurrentSelection = -1;
	protected float m_GlobalMapVoteLastUpdateTime = 0.0f;

	// Overridden MonoBehaviour Functions
	protected override void Awake ()
	{
		// The base Awake runs first, before any of this object's own state is reset.
		base.Awake ();

		// In other states the tutorial, time scale and adventure globals are left as they are, so
		// a lobby created mid-flow does not undo them.
		if (m_currentState == NetworkLobbyBase.PlayerState.Idle || m_currentState == NetworkLobbyBase.PlayerState.InForge)
		{
			Time.timeScale = 1;
			m_TutorialIsBasic = false;
			TutorialManager.SetTutorialActive(false, TutorialManager.Type.NOT_SET);
			GlobalSettings.sAdventureMapName = string.Empty;
			GlobalSettings.sSubMapName = string.Empty;
			GlobalSettings.sAdventureRequiredOptions = null;
		}

		// Even if we're not playing offline, we need the local player settings here for splitscreen
		ResetLocalPlayerLevels();

		// Only warnings and errors from uLink are logged, for every log category.
		uLink.NetworkLog.SetLevel( uLink.NetworkLogFlags.All, uLink.NetworkLogLevel.Warning );
	}
	
	protected override void Start()
	{
		base.Start();
	}
	
	protected override void OnEnable ()
	{
		base.OnEnable ();

		// Every listener here has a matching RemoveListener in OnDisable with the same key,
		// argument types and handler. Keep the two lists in step when adding a key.
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener( gameObject, MsgKeys.RequestJoinQueue, OnRequestJoinQueue );
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener( gameObject, MsgKeys.RequestJoinPreRoom, OnRequestJoinPreRoom );
		Messenger.AddListener( gameObject, MsgKeys.RequestLeavePreRoom, OnRequestLeavePreRoom );
		Messenger<bool>.AddListener( gameObject, "GetIsInPreRoom", OnGetIsInPreRoom );
		Messenger<int>.AddListener( gameObject, "SetLobbyShipType", OnSetLobbyShipType );
		Messenger<int>.AddListener( gameObject, "SetLobbyShipSkin", OnSetLobbyShipSkin );
		Messenger<int>.AddListener( gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType );
		Messenger<int>.AddListener( gameObject, "SetLobbyWeaponSkin", OnSetLobbyWeaponSkin );
		Messenger<int>.AddListener( gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType );
		Messenger<int>.AddListener( gameObject, "SetLobbyAvatarSkin", OnSetLobbyAvatarSkin );
		Messenger<int>.AddListener( gameObject, "GetLobbyShipType", OnGetLobbyShipType );
		Messenger<int>.AddListener( gameObject, "GetLobbyWeaponType", OnGetLobbyWeaponType );
		Messenger<int>.AddListener( gameObject, "GetLobbyAvatarType", OnGetLobbyAvatarType );
		// The game and the menus ask for the local player's selections under the "User" names.
		Messenger<int>.AddListener( gameObject, "GetUserShipType", OnGetLobbyShipType );
		Messenger<int>.AddListener( gameObject, "GetUserShipSkinType", OnGetLobbyShipSkin );
		Messenger<int>.AddListener( gameObject, "GetUserWeaponType", OnGetLobbyWeaponType );
		Messenger<int>.AddListener( gameObject, "GetUserWeaponSkinType", OnGetLobbyWeaponSkin );
		Messenger<int>.AddListener( gameObject, "GetUserAvatarType", OnGetLobbyAvatarType );
		Messenger<int>.AddListener( gameObject, "GetUserAvatarSkinType", OnGetLobbyAvatarSkin );
		Messenger<int, int>.AddListener( gameObject, MsgKeys.SetUserOpType, OnSetUserOpType );
		Messenger<int, int>.AddListener( gameObject, MsgKeys.SetUserBoostType, OnSetUserBoostType );
		Messenger<string>.AddListener( gameObject, MsgKeys.SetUserTech, OnSetUserTech );
		// The three-argument selection queries take an index and fill selected and localPlayer by
		// ref from the team's records.
		Messenger<int, bool, bool>.AddListener( gameObject, MsgKeys.GetShipSelection, OnGetShipSelection );
		Messenger<int, bool, bool>.AddListener( gameObject, MsgKeys.GetWeaponSelection, OnGetWeaponSelection );
		Messenger<int, bool, bool>.AddListener( gameObject, MsgKeys.GetAvatarSelection, OnGetAvatarSelection );
		Messenger.AddListener( gameObject, MsgKeys.RequestDisconnectFromLobby, OnRequestDisconnectFromLobby ); // NOTE: This really shouldn't be used to request disconnect from lobby; should be (and replaced with) something more general like RequestLeaveQueue / RequestLeaveMatch
		Messenger<string>.AddListener( gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered );
		Messenger<bool>.AddListener( gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch );
		Messenger<HashSet<int>>.AddListener( gameObject, MsgKeys.GetFreeShipList, OnGetFreeShipList );
		Messenger<HashSet<int>>.AddListener( gameObject, MsgKeys.GetFreeWeaponList, OnGetFreeWeaponList );
		Messenger<HashSet<int>>.AddListener( gameObject, MsgKeys.GetFreeAvatarList, OnGetFreeAvatarList );
		// Successful purchases and successful tier combines both end in
		// SendLobbyPurchaseNotification.
		Messenger <int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult> .AddListener( gameObject, "DrameLor:PurchaseResponse", OnMadePurchase );
		Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.AddListener( gameObject, "DrameLor:CombineTierResponse", OnCombineTierResponse );
		Messenger.AddListener( gameObject, MsgKeys.RequestJoinOfflineQueue, OnRequestJoinOfflineQueue );
		Messenger<int>.AddListener( gameObject, "SinglePlayerMapSelected", OnMapSelected );
		Messenger<long>.AddListener( gameObject, "RequestInviteToParty", OnRequestInviteToParty );
		Messenger.AddListener( gameObject, "RequestLeaveParty", OnRequestLeaveParty );
		Messenger<long>.AddListener( gameObject, "RequestLobbyPlayerStatus", OnRequestLobbyPlayerStatus );
		// Same reply family as the line above but keyed by platform user ID. Both overloads answer
		// through the LobbyPlayerStatus key.
		Messenger<string>.AddListener( gameObject, "RequestLobbyPlayerStatusByPlatformID", OnRequestLobbyPlayerStatus );
		Messenger<bool>.AddListener( gameObject, "GetIsInLobby", OnGetIsInLobby );
		Messenger<bool>.AddListener( gameObject, "GetIsInQueue", OnGetIsInQueue );
		Messenger<bool>.AddListener( gameObject, "GetIsInParty", OnGetIsInParty );
		Messenger<long, bool>.AddListener( gameObject, "GetIsPlayerInParty", OnGetIsPlayerInParty );
		Messenger<int>.AddListener( gameObject, "GetPartySize", OnGetPartySize );
		Messenger<GameObject>.AddListener( gameObject, "RequestPartyInfo", OnRequestPartyInfo );
		Messenger.AddListener( gameObject, "LoadTutorial", OnLoadTutorial );
		Messenger<NetworkLobbyBase.MatchTypes>.AddListener( gameObject, "GetCurrentQueueType", OnGetCurrentQueueType );
		Messenger<string>.AddListener( gameObject, "DrameLor:SetUserHandle", OnNameChanged );
		Messenger.AddListener( gameObject, "JavascriptRequestedRefresh", OnJavascriptRequestedRefresh );
		Messenger.AddListener( gameObject, "SendLobbyPurchaseNotification", OnSendLobbyPurchaseNotification );
		Messenger<long>.AddListener( gameObject, "OnBannedPlayer", OnBanPlayer );
		Messenger<long>.AddListener( gameObject, "KickPlayer", OnKickPlayer );
		Messenger.AddListener( gameObject, "BeginOfflineMatchImmediate", OnBeginOfflineMatchImmediate );
		Messenger<bool, bool, float>.AddListener( gameObject, MsgKeys.GetLobbyCountdownTimerStatus, OnGetLobbyCountdownTimerStatus );
		Messenger.AddListener( gameObject, "ARAMRerollToServer", OnARAMRerollToServer );
		Messenger<int, int>.AddListener( gameObject, "ARAMRerollSinglePlayer", OnARAMRerollToSinglePlayer );
		Messenger.AddListener( gameObject, "MapPrefsChanged", OnMapPrefsChanged );
		Messenger.AddListener( gameObject, "RequestGlobalMapVoteInfo", OnRequestGlobalMapVoteInfo );
		Messenger<int>.AddListener( gameObject, "SendGlobalMapVote", OnSendGlobalMapVote );
		Messenger<int>.AddListener( gameObject, "RequestCurrentForgeLoadout", OnRequestCurrentForgeLoadout );
		Messenger<int, string>.AddListener( gameObject, "RequestUpgradeForgeElement", OnRequestUpgradeForgeElement );
		Messenger<int, string>.AddListener( gameObject, "RequestFinishForgeElement", OnRequestFinishForgeElement );
		Messenger<int>.AddListener( gameObject, "RequestForgeCombine", OnRequestForgeCombine );
		Messenger<int>.AddListener( gameObject, "RequestAutoForge", OnRequestAutoForge );

		Messenger<int, int>.AddListener( gameObject, "DrameLor:FavoriteOptionChanged", OnFavoriteOptionChanged );
		Messenger.AddListener( gameObject, "OnPressedWeaponPreselect", OnPressedWeaponPreselect );
		Messenger.AddListener( gameObject, "OnPressedDragonPreselect", OnPressedDragonPreselect );
		Messenger<long>.AddListener( gameObject, "IgnorePlayer", OnIgnorePlayerChat );
	}
	
	protected override void OnDisable ()
	{
		base.OnDisable ();

		// Mirrors OnEnable key for key. A RemoveListener only matches an AddListener with the same
		// key, argument types and handler.
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener( gameObject, MsgKeys.RequestJoinQueue, OnRequestJoinQueue );
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener( gameObject, MsgKeys.RequestJoinPreRoom, OnRequestJoinPreRoom );
		Messenger.RemoveListener( gameObject, MsgKeys.RequestLeavePreRoom, OnRequestLeavePreRoom );
		Messenger<bool>.RemoveListener( gameObject, "GetIsInPreRoom", OnGetIsInPreRoom );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyShipType", OnSetLobbyShipType );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyShipSkin", OnSetLobbyShipSkin );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyWeaponType", OnSetLobbyWeaponType );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyWeaponSkin", OnSetLobbyWeaponSkin );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType );
		Messenger<int>.RemoveListener( gameObject, "SetLobbyAvatarSkin", OnSetLobbyAvatarSkin );
		Messenger<int>.RemoveListener( gameObject, "GetLobbyShipType", OnGetLobbyShipType );
		Messenger<int>.RemoveListener( gameObject, "GetLobbyWeaponType", OnGetLobbyWeaponType );
		Messenger<int>.RemoveListener( gameObject, "GetLobbyAvatarType", OnGetLobbyAvatarType );
		Messenger<int>.RemoveListener( gameObject, "GetUserShipType", OnGetLobbyShipType );
		Messenger<int>.RemoveListener( gameObject, "GetUserShipSkinType", OnGetLobbyShipSkin );
		Messenger<int>.RemoveListener( gameObject, "GetUserWeaponType", OnGetLobbyWeaponType );
		Messenger<int>.RemoveListener( gameObject, "GetUserWeaponSkinType", OnGetLobbyWeaponSkin );
		Messenger<int>.RemoveListener( gameObject, "GetUserAvatarType", OnGetLobbyAvatarType );
		Messenger<int>.RemoveListener( gameObject, "GetUserAvatarSkinType", OnGetLobbyAvatarSkin );
		Messenger<int, int>.RemoveListener( gameObject, MsgKeys.SetUserOpType, OnSetUserOpType );
		Messenger<int, int>.RemoveListener( gameObject, MsgKeys.SetUserBoostType, OnSetUserBoostType );
		Messenger<string>.RemoveListener( gameObject, MsgKeys.SetUserTech, OnSetUserTech );
		Messenger<int, bool, bool>.RemoveListener( gameObject, MsgKeys.GetShipSelection, OnGetShipSelection );
		Messenger<int, bool, bool>.RemoveListener( gameObject, MsgKeys.GetWeaponSelection, OnGetWeaponSelection );
		Messenger<int, bool, bool>.RemoveListener( gameObject, MsgKeys.GetAvatarSelection, OnGetAvatarSelection );
		Messenger.RemoveListener( gameObject, MsgKeys.RequestDisconnectFromLobby, OnRequestDisconnectFromLobby );
		Messenger<string>.RemoveListener( gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered );
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch );
		Messenger<HashSet<int>>.RemoveListener( gameObject, MsgKeys.GetFreeShipList, OnGetFreeShipList );
		Messenger<HashSet<int>>.RemoveListener( gameObject, MsgKeys.GetFreeWeaponList, OnGetFreeWeaponList );
		Messenger<HashSet<int>>.RemoveListener( gameObject, MsgKeys.GetFreeAvatarList, OnGetFreeAvatarList );
		Messenger <int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult> .RemoveListener( gameObject, "DrameLor:PurchaseResponse", OnMadePurchase );
		Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.RemoveListener( gameObject, "DrameLor:CombineTierResponse", OnCombineTierResponse );
		Messenger.RemoveListener( gameObject, MsgKeys.RequestJoinOfflineQueue, OnRequestJoinOfflineQueue );
		Messenger<int>.RemoveListener( gameObject, "SinglePlayerMapSelected", OnMapSelected );
		Messenger<long>.RemoveListener( gameObject, "RequestInviteToParty", OnRequestInviteToParty );
		Messenger.RemoveListener( gameObject, "RequestLeaveParty", OnRequestLeaveParty );
		Messenger<long>.RemoveListener( gameObject, "RequestLobbyPlayerStatus", OnRequestLobbyPlayerStatus );
		Messenger<string>.RemoveListener( gameObject, "RequestLobbyPlayerStatusByPlatformID", OnRequestLobbyPlayerStatus );
		Messenger<bool>.RemoveListener( gameObject, "GetIsInLobby", OnGetIsInLobby );
		Messenger<bool>.RemoveListener( gameObject, "GetIsInQueue", OnGetIsInQueue );
		Messenger<bool>.RemoveListener( gameObject, "GetIsInParty", OnGetIsInParty );
		Messenger<long, bool>.RemoveListener( gameObject, "GetIsPlayerInParty", OnGetIsPlayerInParty );
		Messenger<int>.RemoveListener( gameObject, "GetPartySize", OnGetPartySize );
		Messenger<GameObject>.RemoveListener( gameObject, "RequestPartyInfo", OnRequestPartyInfo );
		Messenger.RemoveListener( gameObject, "LoadTutorial", OnLoadTutorial );
		Messenger<NetworkLobbyBase.MatchTypes>.RemoveListener( gameObject, "GetCurrentQueueType", OnGetCurrentQueueType );
		Messenger<string>.RemoveListener( gameObject, "DrameLor:SetUserHandle", OnNameChanged );
		Messenger.RemoveListener( gameObject, "JavascriptRequestedRefresh", OnJavascriptRequestedRefresh );
		Messenger.RemoveListener( gameObject, "SendLobbyPurchaseNotification", OnSendLobbyPurchaseNotification );
		Messenger<long>.RemoveListener( gameObject, "OnBannedPlayer", OnBanPlayer );
		Messenger<long>.RemoveListener( gameObject, "KickPlayer", OnKickPlayer );
		Messenger.RemoveListener( gameObject, "BeginOfflineMatchImmediate", OnBeginOfflineMatchImmediate );
		Messenger<bool, bool, float>.RemoveListener( gameObject, MsgKeys.GetLobbyCountdownTimerStatus, OnGetLobbyCountdownTimerStatus );
		Messenger.RemoveListener( gameObject, "ARAMRerollToServer", OnARAMRerollToServer );
		Messenger<int, int>.RemoveListener( gameObject, "ARAMRerollSinglePlayer", OnARAMRerollToSinglePlayer );
		Messenger.RemoveListener( gameObject, "MapPrefsChanged", OnMapPrefsChanged );
		Messenger.RemoveListener( gameObject, "RequestGlobalMapVoteInfo", OnRequestGlobalMapVoteInfo );
		Messenger<int>.RemoveListener( gameObject, "SendGlobalMapVote", OnSendGlobalMapVote );
		Messenger<int>.RemoveListener( gameObject, "RequestCurrentForgeLoadout", OnRequestCurrentForgeLoadout );
		Messenger<int, string>.RemoveListener( gameObject, "RequestUpgradeForgeElement", OnRequestUpgradeForgeElement );
		Messenger<int, string>.RemoveListener( gameObject, "RequestFinishForgeElement", OnRequestFinishForgeElement );
		Messenger<int>.RemoveListener( gameObject, "RequestForgeCombine", OnRequestForgeCombine );
		Messenger<int>.RemoveListener( gameObject, "RequestAutoForge", OnRequestAutoForge );

		Messenger<int, int>.RemoveListener( gameObject, "DrameLor:FavoriteOptionChanged", OnFavoriteOptionChanged );
		Messenger.RemoveListener( gameObject, "OnPressedWeaponPreselect", OnPressedWeaponPreselect );
		Messenger.RemoveListener( gameObject, "OnPressedDragonPreselect", OnPressedDragonPreselect );
		Messenger<long>.RemoveListener( gameObject, "IgnorePlayer", OnIgnorePlayerChat );
	}

	// Overridden Lobby Functions
	protected override bool ConnectToLobby()
	{
		// Polls for game info first. Until a listener fills gameInfo by ref, the method schedules
		// itself again after 0.01 s and returns false.
		QuavaVoAPIModels.GameRecord gameInfo = null;
		Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref gameInfo);
		if (null == gameInfo)
		{
			// Invoke looks the method up by name, so renaming ConnectToLobby silently stops this
			// retry.
			Invoke("ConnectToLobby", 0.01f);
			return false;
		}

		// The base check runs only once game info exists. If it fails, no connecting message is
		// scheduled and no connection is started.
		if (!base.ConnectToLobby()) return false;

		// If we don't get connected after a couple of seconds, update the error message to reflect that we're still trying
		Invoke("DelayConnectingMessage", 2.0f);

		// Falls back to the configured default address when GetServerIP returns null or an empty
		// string.
		string ip = JavaScriptCommunicator.GetServerIP();
		if (string.IsNullOrEmpty(ip))
		{
			ip = m_Settings.m_DefaultLobbyServerIP;
		}

		int port = m_Settings.m_DefaultLobbyPort;
		// A value with a colon is split into host and port. The text after the first colon
		// replaces the default port, and int.TryParse sets port to 0 when that text is not a
		// number. Text after a second colon is ignored.
		if (ip.Contains(":"))
		{
			string[] parts = ip.Split(':');
			ip = parts[0];
			int.TryParse(parts[1], out port);
		}

		// Stamped just before the attempt so that OnLobbyFailedToConnect can measure how fast a
		// failure came back.
		m_ConnectRequestTime = Time.realtimeSinceStartup;

		return ConnectAsClient( ip, port );
	}

	protected override bool GetIsConnectedToLobby()
	{
		// An open socket alone is not enough. Login must also have been sent, which happens in
		// VersionCheck after the server's version is accepted.
		return base.GetIsConnectedToLobby() && m_SentLogin;
	}

	void DelayConnectingMessage()
	{
		// If we're still connecting, let the user know
		if (IsConnecting())
		{
			string errMsg = "Connecting to server...";
			Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
			// Runs 2 s after a connect attempt, and only while still connecting. It passes -1 for
			// every population count through UpdatedNumUsersInLobby.
			UpdatedNumUsersInLobby(-1, -1, -1, -1, -1);
		}
	}

	void DelayReconnectAttempt()
	{
		// Starts a fresh attempt only when the peer is neither connected nor already connecting,
		// so it never doubles up a connection.
		if (!IsConnected() && !IsConnecting())
		{
			ConnectToLobby();
		}
	}
	
	protected override void OnLobbyConnected ()
	{
		base.OnLobbyConnected ();
		
		// No longer expecting to disconnect from the lobby
		m_ExpectDisconnect = false;
		
		// Notify other scripts that we've connected
		Messenger.BroadcastToAllListeners( MsgKeys.ConnectedToLobby );

		// If we were in the middle of a reconnect, we took care of the error status earlier with OnNetworkLobbyFailedToConnect. Otherwise, clear
		string errMsg = string.Empty;
		Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
	}
	
	protected override void OnLobbyDisconnected ()
	{
		base.OnLobbyDisconnected ();

		// Captured before RoomChange clears m_InRoom, so the code below still knows whether the
		// drop happened inside a room.
		bool wasIn = m_InRoom;

		// Offline rooms are local, so losing the lobby connection leaves them in place.
		if (!OfflineManager.IsOfflineMode())
			RoomChange( false );

		// Outside a room, QueueChange and PartyChange clear the flags and send their UI
		// broadcasts. Inside a room, the flags are cleared directly without those broadcasts, and
		// an online room has already been dropped by RoomChange.
		if (!wasIn)
		{
			QueueChange( false );
			PartyChange( false );
		}
		else
		{
			m_InQueue = false;
			m_InParty = false;
		}

		// Listeners should handle being disconnected
		m_SentLogin = false;

		Messenger.BroadcastToAllListeners( MsgKeys.DisconnectedFromLobby );

		if (!m_ExpectDisconnect)
		{
			// An error dialog appears only when an online room was just lost. After an offline
			// drop m_InRoom is still true, so no dialog is shown.
			if (wasIn && !m_InRoom)
			{
				// Unable to connect might be inaccurate, but we can't tell the difference between server failure and network failure. Best case scenario is that display is correct; worst is correct in most cases
				DialogOK( LocalizationManager.Translate("Error_UnabletoconnecttotheLobbyServer"), string.Empty, string.Empty );
			}

			string errMsg = LocalizationManager.Translate("Error_NoServerConnection");
			Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
			// if our connection is lost attempt to reconnect.
			if ( m_AutoConnect )
			{
				// Reconnects at once. ConnectToLobby keeps polling on its own if game info is not
				// ready yet.
				ConnectToLobby();
			}
		}
	}

	protected override void OnLobbyFailedToConnect( uLink.NetworkConnectionError error )
	{
		// A lot of context that needs to be added in the futures:
		// 1) How do we know if this actually maps to the version incompatible error?
		// 2) How do we know if this is a game reconnect that broke or a first connect that broke?
		if ( ( error == uLink.NetworkConnectionError.ErrorUnableToResolveHost ) &&
				( Time.realtimeSinceStartup - m_ConnectRequestTime < (uLink.Network.config.timeoutDelay * 0.3333f) ) )
		{
			// Reached only for unresolved-host errors that arrive within a third of uLink's
			// timeoutDelay. Example: with a 15 s timeoutDelay the limit is about 5 s, and the
			// sixth such failure is handled as IncompatibleVersions.
			++m_QuickDisconnectCount;
			// Upper threshold on quick disconnect to indicate that something else has broken
			if ( m_QuickDisconnectCount > 5 )
			{
				error = uLink.NetworkConnectionError.IncompatibleVersions;
			}
		}

		// A version mismatch shows the out-of-date message only when translations are loaded, and
		// it skips the base retry handling entirely.
		if ( error == uLink.NetworkConnectionError.IncompatibleVersions )
		{
			Utilities.LogDateWarning( "Lobby network version incompatible)" );
			if ( LocalizationManager.IsReady )
			{
				string errMsg = LocalizationManager.Translate("Error_Gameisoutofdate");
				Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
				DialogOK( errMsg, string.Empty, string.Empty );
			}
		}
		else
		{
			// The base handles retry bookkeeping. Once attempts pass a retry limit that is 0 or
			// more, listeners are told of the disconnect and an error dialog is shown. Before
			// that, only the status line changes.
			base.OnLobbyFailedToConnect(error);

			// Set the error messages and determine if we actually want to schedule a check retry connect or if we really need to just stop because enough is enough
			string errMsg = LocalizationManager.Translate("Error_NoServerConnection");
			Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
			if ( m_ConnectRetries >= 0 && m_RetryAttempts > m_ConnectRetries )
			{
				Messenger.BroadcastToAllListeners( MsgKeys.DisconnectedFromLobby );
				DialogOK( LocalizationManager.Translate("Error_UnabletoconnecttotheLobbyServer"), string.Empty, string.Empty );
			}
		}
	}

	public void OnApplicationPause(bool didPause)
	{
		// Unity calls this with false when the app resumes. The check runs 0.5 s later and is
		// found by name.
		if (didPause == false)
		{
		    Invoke("Delayed_CheckAndRetryConnection", 0.5f);   
		}
	}

	void Delayed_CheckAndRetryConnection()
	{
	    Debug.Log("Application Unpaused, Checking Lobby Connection Status...");
	    
	    if ( !GetIsConnectedToLobby() )
	    {
	        Debug.Log( "Attempting lobby reconnect..." );
	        // Resets the attempt count so that the base retry logic starts from scratch after a
	        // resume.
	        m_RetryAttempts = 0;
	        CheckRetryConnect();
	    }
	}
	
	// Helper Functions
	protected void DialogOK( string customMessage, string acceptFunc = "", string acceptButtonText = "")
	{
		// Shows the yes/no box with the labels acceptButtonText and OK joined by '|'. When
		// acceptButtonText is empty, the label string starts with '|'. acceptFunc is passed as the
		// accept handler name on this object, and the decline handler is empty.
		MonoBehaviour target = this;
		string target_yes = string.Empty;
		string msgBoxObj = "MessageBox_YesNo";
		string buttonLabels = acceptButtonText + "|" + LocalizationManager.Translate("UImainmenuassets_OK");
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref acceptFunc, ref target_yes, ref customMessage, ref buttonLabels );
	}

	int CalculateShipTier(int shipIndex)
	{
		// Turns the ship index into an option ID through a Messenger query, then asks for the
		// highest tier of that ID. If no listener answers, -1 is passed on.
		int shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref shipIndex, ref shipID );
		return EndGamesAPIUtilities.GetHighestTier( shipID );
	}
    
    private void GetUpdatedClient()
    {
    	// Called by name from the out-of-date dialog's button. Keep it in step with buttonAction
    	// in VersionCheck.
    	JavaScriptCommunicator.GetUpdatedClient();
    }
	
	// RPC Functions from Server
	[RPC]
	void VersionCheck( string LobbyVersion )
	{
        Utilities.LogDate("Received Version Check from Lobby (" + LobbyVersion + ")");
        // Compares the two version strings exactly. Any difference disconnects without ever
        // logging in.
        if ( LobbyVersion != m_Settings.m_LobbyVersion )
        {
            Utilities.LogDateWarning("Lobby version mismatch (ours: " + m_Settings.m_LobbyVersion + ") (theirs: " + LobbyVersion + ")");
            // Marks the disconnect as intended, so OnLobbyDisconnected neither shows its own error
            // nor reconnects.
            m_ExpectDisconnect = true;
            Disconnect();
            
            if ( LocalizationManager.IsReady )
            {
	            string errMessage = string.Empty;
	            string popupMessage = string.Empty;
	            string buttonAction = string.Empty;
	        	// Mobile and browser builds get a button that calls GetUpdatedClient. Standalone
	        	// builds get only the message and OK.
	        	if (PlatformExtraInfo.IsMobile(true))
	        	{
	        		errMessage = LocalizationManager.Translate("Error_GameisoutofdateMobile");
	        		popupMessage = LocalizationManager.Translate("UI_btn_Update");
	        		buttonAction = "GetUpdatedClient";
	        	}
	        	else if (PlatformExtraInfo.IsStandaloneClient())
	        	{
	        		errMessage = LocalizationManager.Translate("Error_Gameisoutofdate");
	        	}
	        	else
		        {
		        	errMessage = LocalizationManager.Translate("Error_Gameisoutofdate");
		            popupMessage = LocalizationManager.Translate("UI_btn_Reload");
		            buttonAction = "GetUpdatedClient";        
		        }
	        
	            Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMessage );
	            DialogOK( errMessage, buttonAction, popupMessage );
	        }
        } 
        else
        {
			// A listener fills in the login info by ref. If none answers, ID 0 and empty strings
			// are sent.
			long endID = 0;
			string endToken = string.Empty;
			string endPlatformUserID = string.Empty;
			Messenger<long, string, string>.BroadcastToAllListeners( MsgKeys.GetLoginInfo, ref endID, ref endToken, ref endPlatformUserID );

			RPCtoLobby( "ClientLogin", endID, endToken, MetricsAPI.s_SessionID, PlatformExtraInfo.GetPlatform(true), m_currentState );
			// From here on, GetIsConnectedToLobby reports true and the requests guarded by
			// m_SentLogin start going out.
			m_SentLogin = true;
        }
	}

	[RPC]
	void LoginError( NetworkLobbyBase.LoginErrors error )
	{
		Utilities.LogDate("Received Login Error from Lobby (" + error + ")");

		// If we don't disconnect, we start spamming over and over
		m_ExpectDisconnect = true;
		Disconnect();

		DialogOK( LocalizationManager.Translate("Error_Therewasanerrorloggingin"), string.Empty, string.Empty  );
	}

	[RPC]
	void InvalidSession()
	{
		Utilities.LogDate("Received Invalid Session ID Notification");
		DialogOK( LocalizationManager.Translate("Error_Thereisaproblemwithyoursession"), string.Empty, string.Empty );
		// Drops room and queue locally. The connection itself stays up.
		RoomChange( false );
		QueueChange( false );
	}

	[RPC]
	void LobbyShutdown( string shutdownMessage, bool loginMessage )
	{
		Utilities.LogDate("Received Lobby Shutdown");
		// A shutdown sent at login skips the dialog but still sets the status line and leaves room
		// and queue.
		if ( !loginMessage )
		{
			if ( string.IsNullOrEmpty(shutdownMessage ) )
			{
				DialogOK( LocalizationManager.Translate("Error_Weresorry"), string.Empty, string.Empty );
			}
			else
			{
				DialogOK( shutdownMessage, string.Empty, string.Empty );
			}
		}

		string errMsg = LocalizationManager.Translate("Error_ServersAreBeingUpdated");
		Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
		RoomChange( false );
		QueueChange( false );
	}

	[RPC]
	void LobbyShutdownCancel()
	{
		// Sending an empty string clears the status line that LobbyShutdown set.
		string errMsg = string.Empty;
		Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
	}
	
	[RPC]
	void EnterRoom( int YourID, int[] AvailableShips, int[] AvailableWeapons, int[] AvailableAvatars, NetworkLobbyBase.MatchTypes matchType, int mapTypeID )
	{
		// The effect plays only when one is assigned.
		if ( null != m_MatchReadyFX )
		{
			BasicEffect.PlayEffect( gameObject, m_MatchReadyFX );
		}

		Utilities.LogDate("Entered a " + matchType + " Lobby Room (Our ID: " + YourID + ") (Free Ships: " + AvailableShips.Length + ")(Map ID of Room: " + mapTypeID.ToString() + ")");

		NetworkObject.SetMatchType(matchType);

		m_OurID = YourID;
		m_OurTeam = -1;

		// Pre-room and party entries are dropped here. The room list is rebuilt from the player
		// RPCs that follow.
		m_PlayerInfoList.Clear();

		// The free lists are rebuilt as new collections. Sets handed out earlier by
		// OnGetFreeWeaponList or OnGetFreeAvatarList therefore no longer reflect these changes.
		m_AvailableShips = new List<int>();
		for (int i = 0; i < AvailableShips.Length; ++i)
		{
			m_AvailableShips.Add(AvailableShips[i]);
		}
		m_AvailableWeapons = new HashSet<int>();
		for (int i = 0; i < AvailableWeapons.Length; ++i)
		{
			m_AvailableWeapons.Add(AvailableWeapons[i]);
		}
		m_AvailableAvatars = new HashSet<int>();
		for (int i = 0; i < AvailableAvatars.Length; ++i)
		{
			m_AvailableAvatars.Add(AvailableAvatars[i]);
		}
		
		// Entering a Room also forces us to leave the queue
		QueueChange(false);
		m_InQueue = false;
		// RoomChange flips m_InRoom and resets the countdown snapshot. It must run before
		// SelectDefaultAvatar, because SendSelectAvatar sends only while in a room or pre-room.
		RoomChange( true );
		SelectDefaultAvatar();
		
		// Both the selection stages and the next-map display receive the room's map ID.
		Messenger<int>.BroadcastToAllListeners("UpdateSelectionStages", ref mapTypeID);
		Messenger<int>.BroadcastToAllListeners("NextMapUpdated", ref mapTypeID);
	}

	[RPC]
	void ATPR( int uid, bool joined, int SelectedShip, int SelectedWeapon, int SelectedAvatar, NetworkLobbyBase.MatchTypes matchType )
	{
		PreRoomChange( joined );

		if ( joined )
		{
			MainMenuManager.Menu menu = (joined ? MainMenuManager.Menu.CharacterSelect : MainMenuManager.Menu.MainPanel );
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref menu );
		}

		// Pre-room entries are keyed by uid, with Uid set and ID left at -1, and an avatar of -1
		// becomes 0. A duplicate join keeps the first record, and leaving removes the entry if it
		// exists.
		if (joined && !m_PlayerInfoList.ContainsKey(uid))
		{
			PlayerInfo player = new PlayerInfo();
			player.Uid = uid;
			player.IsLocalPlayer = (uid == m_OurID);

			player.SelectedShip = SelectedShip;
			player.SelectedWeapon = SelectedWeapon;
			player.SelectedAvatar = (SelectedAvatar != -1 ? SelectedAvatar : 0);

			m_PlayerInfoList.Add(uid, player);
		}
		else if (!joined && m_PlayerInfoList.ContainsKey(uid))
		{
			m_PlayerInfoList.Remove(uid);
		}
	}

	[RPC]
	void LocalPlayer(int ID)
	{
		m_OurID = ID;
	}
	
	[RPC]
	void AddPlayer( int ID, string Username, bool ReadyStatus, int SelectedShip, int SelectedShipSkin, int SelectedWeapon, int SelectedWeaponSkin, int SelectedAvatar, int SelectedAvatarSkin, int[] Ops, int[] Boosts, int Team, int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier )
	{
		Utilities.LogDate(Username + " (" + ID + ") has joined the room with Ready=" + ReadyStatus + ", Ship=" + SelectedShip + ", Skin=" + SelectedShipSkin + ", Team=" + Team );
		// Builds a fresh record from the RPC arguments. Bots from BeginOfflineMatch and the
		// offline local player come through here as well.
		PlayerInfo player = new PlayerInfo();
		player.ID = ID;
		player.Ready = ReadyStatus;
		player.SelectedShip = SelectedShip;
		player.SelectedShipSkin = SelectedShipSkin;
		player.SelectedWeapon = SelectedWeapon;
		player.SelectedWeaponSkin = SelectedWeaponSkin;
		player.SelectedAvatar = SelectedAvatar;
		player.SelectedAvatarSkin = SelectedAvatarSkin;
		player.Ops = Ops;
		player.Boosts = Boosts;
		player.Team = Team;
		player.IsLocalPlayer = (ID == m_OurID);
		// Compares against m_OurTeam as it stands at this moment. Players added before the local
		// record see -1, so they get 1 unless their Team is also -1. Example: with m_OurTeam at 0,
		// a player on team 0 gets 0 and one on team 1 gets 1.
		player.TeamRelative = (player.IsLocalPlayer || (m_OurTeam == Team) ? 0 : 1);
		player.ShipMasteryLevel = ShipMasteryLevel;
		player.WeaponMasteryLevel = WeaponMasteryLevel;
		player.ShipTier = ShipTier;
		player.Username = Username;

		// A duplicate ID keeps the stored record, but the update messages below still use the new
		// one.
		if (!m_PlayerInfoList.ContainsKey(ID))
		{
			m_PlayerInfoList.Add(ID, player);
		}
		// Setting m_OurTeam before the Send*Update calls lets the local player's own selections
		// pass the team filter.
		if (player.IsLocalPlayer)
		{
			m_OurTeam = Team;
		}

		// Announces the ship, weapon and avatar as selected, then the ops and boosts. Each call is
		// dropped for players not on m_OurTeam.
		SendShipUpdate(player, true);
		SendWeaponUpdate(player, true);
		SendAvatarUpdate(player, true);
		SendOpsUpdate(player);
		SendBoostsUpdate(player);
	}
	
	[RPC]
	void UpdatePlayer( int ID, string Username, bool ReadyStatus, int SelectedShip, int SelectedShipSkin, int SelectedWeapon, int SelectedWeaponSkin, int SelectedAvatar, int SelectedAvatarSkin, int[] Ops, int[] Boosts, int Team, int ShipMasteryLevel, int WeaponMasteryLevel, int ShipTier )
	{
		PlayerInfo player;
		// Overwrites every field except ID, TeamRelative and IsLocalPlayer, and sends no selection
		// updates. An unknown ID is handed to AddPlayer as a new player instead.
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			player.Username = Username;
			player.Ready = ReadyStatus;
			player.SelectedShip = SelectedShip;
			player.SelectedShipSkin = SelectedShipSkin;
			player.SelectedWeapon = SelectedWeapon;
			player.SelectedWeaponSkin = SelectedWeaponSkin;
			player.SelectedAvatar = SelectedAvatar;
			player.SelectedAvatarSkin = SelectedAvatarSkin;
			player.Ops = Ops;
			player.Boosts = Boosts;
			player.Team = Team;
			player.ShipMasteryLevel = ShipMasteryLevel;
			player.WeaponMasteryLevel = WeaponMasteryLevel;
			player.ShipTier = ShipTier;

			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			AddPlayer(ID, Username, ReadyStatus, SelectedShip, SelectedShipSkin, SelectedWeapon, SelectedWeaponSkin, SelectedAvatar, SelectedAvatarSkin, Ops, Boosts, Team, ShipMasteryLevel, WeaponMasteryLevel, ShipTier);
		}
	}

	private void OnGetPartySize(ref int size)
	{
		size = CalculatePartySize();
	}

	private int CalculatePartySize()
	{
		// Counts records whose TeamRelative is 0, which covers us and our teammates in a room, or
		// party members outside one. Example: us, one teammate and three opponents gives 2.
		int size = 0;
		foreach (PlayerInfo player in m_PlayerInfoList.Values)
		{
			if (player.TeamRelative == 0)
			{
				size++;
			}
		}

		return size;
	}

	[RPC]
	void RemovePlayer( int ID )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") has dropped from the room" );
			// Only the ship deselect is sent, and it happens before removal. The size passed on is
			// counted after the player is gone.
			SendShipUpdate(player, false);
			m_PlayerInfoList.Remove(ID);

			int partySize = CalculatePartySize();
			Messenger<PlayerInfo, int>.BroadcastToAllListeners( MsgKeys.PlayerRemovedFromTeam, ref player, ref partySize );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") has dropped from the room");
		}
	}

	void OnRequestPartyInfo(ref GameObject requestObj)
	{
		// Replies only to the requesting object. It first sends the party flag and leader status,
		// then, when in a party, one PlayerAddedToTeam per stored record, all carrying the same
		// size.
		bool isLeader = (m_OurID == m_CurrentPartyLeaderID);
		Messenger<bool, bool>.Broadcast( requestObj, "PartyCreate", ref m_InParty, ref isLeader, true );

		// No more info to send if we're not in a party
		if (!m_InParty) return;

		int size = CalculatePartySize();

		// Tell them all the players already added to the team
		foreach (PlayerInfo player in m_PlayerInfoList.Values)
		{
			// A local copy is needed because a foreach variable cannot be passed by ref.
			PlayerInfo tempRef = player;
			Messenger<PlayerInfo, int>.Broadcast( requestObj, MsgKeys.PlayerAddedToTeam, ref tempRef, ref size, true );
		}
	}

	[RPC]
	void BeginMatch( string Zone, string IP, int Port, NetworkLobbyBase.MatchTypes matchTypeStarting )
	{
		Utilities.LogDate("Match Has Started (IP: " + IP + ", Port: " + Port + ", Zone: " + Zone + ", Type: " + matchTypeStarting + ")");
		// Stores the match server's address and the match type before the scene load starts.
		// LoadGameScene then records metrics and fetches missing assets for each player.
		NetworkObject.SetServerIPandPort( IP, Port );
		NetworkObject.SetMatchType( matchTypeStarting );
		LoadGameScene( Zone, NetworkLobbyBase.GameType.BATTLE );
	}

	[RPC]
	void RoomChat( string Username, string Message, bool team, bool Developer, bool IsPremium, long endID, string platformUserID, bool IsAdmin, PlatformExtraInfo.Platform platform )
	{		
		Utilities.LogDate("Room Chat Message - [" + Username + "]" + (Developer ? " {dev}" : "") + (IsAdmin ? " {admin}" : "") + ": " + Message);
		// Room chat carries no language, so Locale.xx stands in. The team flag picks TEAM or
		// GLOBAL for both chat kinds.
		SendChat(Username, Message, team ? ChatManager.MessageType.TEAM : ChatManager.MessageType.GLOBAL, Developer, ENDGames.Localization.Locale.xx, IsPremium, endID, platformUserID, IsAdmin, platform);
	}

	[RPC]
	void IdleChat( string Username, string Message, ENDGames.Localization.Locale LanguageCode, bool Developer, bool IsPremium, long endID, string platformUserID, bool team, bool IsAdmin, PlatformExtraInfo.Platform platform )
	{
		Utilities.LogDate("Idle Chat Message - [" + Username + "]" + (Developer ? " {dev} " : " ") + "(" + LanguageCode.ToString() + "): " + Message);
		SendChat(Username, Message, team ? ChatManager.MessageType.TEAM : ChatManager.MessageType.GLOBAL, Developer, LanguageCode, IsPremium, endID, platformUserID, IsAdmin, platform);
	}

    void SendChat(string Username, string Message, ChatManager.MessageType Type, bool Developer, ENDGames.Localization.Locale LanguageCode, bool IsPremium, long endID, string platformUserID, bool IsAdmin, PlatformExtraInfo.Platform platform)
	{
		ChatEntry chat = new ChatEntry();
		chat.Name = Username;
        chat.Text = Message;
		chat.LanguageCode = LanguageCode;
		chat.Type = Type;
		chat.Developer = Developer;
		chat.Admin = IsAdmin;
		chat.Premium = IsPremium;
		chat.EndID = endID;
        chat.PlatformUserID = platformUserID;
		chat.Platform= platform;

		// Entries from accounts in m_IgnoredPlayers are built but never reach the chat log.
		if (!m_IgnoredPlayers.Contains(endID))
		{
			Messenger<ChatEntry>.BroadcastToAllListeners( MsgKeys.LogChatEntryLine, ref chat );
		}
	}

	[RPC]
	void Ready( int ID, bool ReadyStatus )
	{
		// Updates only the stored flag and notifies listeners. Offline, SendReady and
		// CancelOfflineReadyStatus call this directly.
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Ready Status: " + ReadyStatus );
			player.Ready = ReadyStatus;
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Ready Status: " + ReadyStatus);
		}
	}

	[RPC]
	void ReadyFail()
	{
		Utilities.LogDate( "Unable To Toggle Ready Status" );
	}

	[RPC]
	void SelectShip( int ID, int SelectedShip, int MasteryLevel )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected Ship " + SelectedShip );
			
			// We need to send deselect / select messages since teammates can not select shared ships, like if the ship is free
			SendShipUpdate(player, false);
			player.SelectedShip = SelectedShip;
			// A new ship resets the skin to -1. The tier is recomputed locally from the index
			// rather than taken from the RPC.
			player.SelectedShipSkin = -1;
			player.ShipMasteryLevel = MasteryLevel;
			player.ShipTier = CalculateShipTier(SelectedShip);
			SendShipUpdate(player, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
			// A teammate's change also refreshes and enables the team preview. The local player's
			// own changes do not.
			if (ID != m_OurID)
			{
				string previewName = "TeamPlayerPreview";
				bool enabled = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners( "ShowPlayerPreview", ref previewName, ref player );
				Messenger<string, bool>.BroadcastToAllListeners( "EnablePlayerPreview", ref previewName, ref enabled );
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Ship " + SelectedShip);
		}
	}

	[RPC]
	void SelectShipFail()
	{
		Utilities.LogDate( "Unable To Select Ship" );
	}
	
	[RPC]
	void SelectWeapon( int ID, int Selected, int MasteryLevel )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected Weapon " + Selected );
			
			// We need to send deselect / select messages since teammates can not select shared ships, like if the ship is free
			SendWeaponUpdate(player, false);
			player.SelectedWeapon = Selected;
			// Follows the same order as SelectShip: the weapon skin resets to -1 and mastery is
			// replaced. No tier is kept for weapons.
			player.SelectedWeaponSkin = -1;
			player.WeaponMasteryLevel = MasteryLevel;
			SendWeaponUpdate(player, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
			if (ID != m_OurID)
			{
				string previewName = "TeamPlayerPreview";
				bool enabled = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners( "ShowPlayerPreview", ref previewName, ref player );
				Messenger<string, bool>.BroadcastToAllListeners( "EnablePlayerPreview", ref previewName, ref enabled );
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Weapon " + Selected);
		}
	}

	[RPC]
	void SelectWeaponFail()
	{
		Utilities.LogDate( "Unable To Select Weapon" );
	}
	
	[RPC]
	void SelectAvatar( int ID, int Selected, int MasteryLevel )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected Avatar " + Selected );
			// Deselect, change, then reselect, as for ships. The mastery argument is not stored
			// for avatars.
			SendAvatarUpdate(player, false);
			player.SelectedAvatar = Selected;
			player.SelectedAvatarSkin = -1;
			SendAvatarUpdate(player, true);
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
			if (ID != m_OurID)
			{
				string previewName = "TeamPlayerPreview";
				bool enabled = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners( "ShowPlayerPreview", ref previewName, ref player );
				Messenger<string, bool>.BroadcastToAllListeners( "EnablePlayerPreview", ref previewName, ref enabled );
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Avatar " + Selected);
		}
	}

	[RPC] 
	void SelectAvatarFail()
	{
		Utilities.LogDate("Unable To Select Avatar");
		// Falls back to avatar 0, which SelectDefaultAvatar also treats as free.
		SendSelectAvatar(0);
	}
	
	[RPC]
	void SelectSkin( int ID, int SelectedSkin )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected ShipSkin " + SelectedSkin );
			player.SelectedShipSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
			// Ship skin changes refresh the team preview just as type changes do. The weapon and
			// avatar skin handlers below do not.
			if (ID != m_OurID)
			{
				string previewName = "TeamPlayerPreview";
				bool enabled = true;
				Messenger<string, PlayerInfo>.BroadcastToAllListeners( "ShowPlayerPreview", ref previewName, ref player );
				Messenger<string, bool>.BroadcastToAllListeners( "EnablePlayerPreview", ref previewName, ref enabled );
			}
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected ShipSkin " + SelectedSkin);
		}
	}

	[RPC]
	void SelectSkinFail()
	{
		Utilities.LogDate( "Unable To Select ShipSkin" );
	}
	
	[RPC]
	void SelectWSkin( int ID, int SelectedSkin )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected WeaponSkin " + SelectedSkin );
			player.SelectedWeaponSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected WeaponSkin " + SelectedSkin);
		}
	}

	[RPC]
	void SelectWSkinFail()
	{
		Utilities.LogDate( "Unable To Select WeaponSkin" );
	}
	
	[RPC]
	void SelectASkin( int ID, int SelectedSkin )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected AvatarSkin " + SelectedSkin );
			player.SelectedAvatarSkin = SelectedSkin;
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected AvatarSkin " + SelectedSkin);
		}
	}

	[RPC]
	void SelectASkinFail()
	{
		Utilities.LogDate( "Unable To Select AvatarSkin" );
	}
	
	[RPC]
	void SelectOps( int ID, int[] SelectedOps )
	{
		PlayerInfo player;
		if (m_PlayerInfoList.TryGetValue(ID, out player))
		{
			Utilities.LogDate( player.Username + " (" + ID + ") Selected Ops " + SelectedOps );
			// The received array replaces the stored one. SetOfflineOp passes the local player's
			// own array back in here.
			player.Ops = SelectedOps;
			SendOpsUpdate(player);
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Ops " + SelectedOps);
		}
	}

	[RPC]
	void SelectBoosts( int ID, int[] SelectedBoosts )
	{
		PlayerInfo player;
		if ( m_PlayerInfoList.TryGetValue( ID, out player ) )
		{
			Utilities.LogDate( player.Username + " ("+ID+") Selected Boosts "+SelectedBoosts );
			player.Boosts = SelectedBoosts;
			SendBoostsUpdate(player);
			Messenger<PlayerInfo>.BroadcastToAllListeners( MsgKeys.LobbyPlayerUpdated, ref player );
		}
		else
		{
			Utilities.LogDate("<Unknown Player> (" + ID + ") Selected Boosts " + SelectedBoosts );
		}
	}
	
	[RPC]
	void SelectOpFail( int Slot )
	{
		Utilities.LogDate( "Unable To Select Op (Slot " + Slot + ")" );

		PlayerInfo player;
		// Broadcasts the ops still stored for us, which the failed request did not change.
		if (m_PlayerInfoList.TryGetValue(m_OurID, out player))
		{
			SendOpsUpdate(player);
		}
	}

	[RPC]
	void SelectTechFail( string techLoadout )
	{
		Utilities.LogDate( "Unable To Select Tech (" + techLoadout + ")" );
	}
	
	// Rejoin failure code... at least for now.
	[RPC]
	void RejoinFail()
	{
		Utilities.LogDate( "Unable To Rejoin Match" );
		DialogOK( LocalizationManager.Translate("Error_Unabletorejoinmatch"), string.Empty, string.Empty );
	}

	[RPC]
	void Banned( long durationTicks, string message, DateTime utcBanEndDate )
	{
		Utilities.LogDate("Received 'Banned' From Lobby");
		m_ExpectDisconnect = true;
		Disconnect();
		// The ban end is shown in local time and appended after the server's message text.
		message += LocalizationManager.Translate("Error_Yourbanwillexpireontime", null, utcBanEndDate.ToLocalTime());
		if (!string.IsNullOrEmpty(message))
		{
			DialogOK( message, string.Empty, string.Empty );
		}
		else
		{
			DialogOK( LocalizationManager.Translate("Error_Youraccountisactively"), string.Empty, string.Empty );
		}

		string errMsg = string.Empty;
		Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
		// Stopping by name first leaves a single ban check running. A coroutine started with a
		// name string can only be stopped by that name.
		StopCoroutine("CheckBanStatus");
		StartCoroutine("CheckBanStatus", utcBanEndDate);
	}

	IEnumerator CheckBanStatus(DateTime utcBanEndDate)
	{
		// Wait a bit longer to allow the propagation across the server stack to drop the socket
		yield return new WaitForSeconds(30);
		// Polls every 5 s until the UTC end time passes. Example: for a ban ending 2 minutes from
		// now, the first check comes after 30 s, and the reconnect comes within 5 s of expiry.
		while (DateTime.UtcNow < utcBanEndDate)
		{
			yield return new WaitForSeconds(5);
		}

		if (!IsConnected() && !IsConnecting())
		{
			ConnectToLobby();
		}
	}

	[RPC]
	void Muted( long durationTicks, string message )
	{
		Utilities.LogDate("Received 'Muted' From Lobby");
		// Muting only shows a dialog. The connection and all state stay as they are.
		if (!string.IsNullOrEmpty(message))
		{
			DialogOK( LocalizationManager.Translate("Error_Youraccountiscurrentlymutedbecause", null, message), string.Empty, string.Empty );
		}
		else
		{
			DialogOK( LocalizationManager.Translate("Error_Youraccountiscurrentlymutedfor"), string.Empty, string.Empty );
		}
	}

	[RPC]
	void DuplicateLogin()
	{
		Utilities.LogDate("Received 'Duplicate Login' From Lobby");
		m_ExpectDisconnect = true;
		Disconnect();
		// A web player build hands the page a kick notice built from two HTML paragraphs. Other
		// builds show a dialog instead.
		if ( Application.isWebPlayer )
		{
			JavaScriptCommunicator.Kick( LocalizationManager.Translate("Error_DuplicateLogin"), string.Format( "<p>{0}</p><p>{1}</p>", LocalizationManager.Translate("Error_Youraccounthasloggedin"), LocalizationManager.Translate("Error_Reloadyourbrowsertocontinue") ) );
		}
		else
		{
			DialogOK( LocalizationManager.Translate("Error_Youraccounthasloggedin"), string.Empty, string.Empty );
		}
		string errMsg = LocalizationManager.Translate("Error_DuplicateLogin") + " " + LocalizationManager.Translate("Error_ReloadToReconnect");
		Messenger<string>.BroadcastToAllListeners( MsgKeys.LobbyErrorStatus, ref errMsg );
	}
	
	[RPC]
	void AddToQueue( NetworkLobbyBase.MatchTypes queueType )
	{
		Utilities.LogDate( "Received 'Add To Queue' From Lobby ("+queueType+")");
		// Stored even when the state change below is skipped.
		m_CurrentQueueType = queueType;

		// Original code ignored if already in pre room, but we need to support mobile case of going straight to queue through links, so might as well handle it here... at least for now
		// Update since we can get here same-session before leaving a room\queue, so also need to check if in a room. Update update. Pre-room can also report through here for custom games and we need to handle that case as well.
		if (!m_InRoom || m_InPreRoom)
		{
			// Entering the queue is skipped only when in a room but not a pre-room. m_InPreRoom is
			// cleared directly, so no JoinedPreRoom broadcast is sent.
			m_InPreRoom = false;
			QueueChange( true );
		}
	}
	
	[RPC]
	void ExistingMatch()
	{
		Utilities.LogDate( "Received 'Existing Match' From Lobby");
		
		MonoBehaviour target = this;
		// The accept and decline names refer to the two methods below. Renaming either one breaks
		// the dialog.
		string acceptFunc = "RejoinExistingMatch_Yes";
		string declineFunc = "RejoinExistingMatch_No";
		string msgBoxObj = "MessageBox_YesNo";
		string customMessage = LocalizationManager.Translate("TeamingMatches_Youhaveamatchinprogress");
		string buttonLabels = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Rejoin"), LocalizationManager.Translate("UImainmenuassets_Cancel"));
		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref acceptFunc, ref declineFunc, ref customMessage, ref buttonLabels );
	}
	
	void RejoinExistingMatch_Yes()
	{
		RPCtoLobby( "ClientRejoin", true );
	}
	
	void RejoinExistingMatch_No()
	{
		// Goes out through the Messenger, which this object listens to itself.
		// OnRequestDisconnectFromLobby then leaves the queue.
		Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
	}

	[RPC]
	void FullRoomTimer( bool Active, float TimeRemaining )
	{
		Utilities.LogDate("Got 'Full Room' Timer Update: " + Active + ", " + TimeRemaining);
		// Stores a snapshot so that OnGetLobbyCountdownTimerStatus can report the time left later.
		// The broadcast marks this as the full-room countdown rather than the imminent one.
		m_RoomTimerActive = Active;
		m_RoomTimerImminentLaunch = false;
		m_RoomTimerRemainingAtLastUpdate = TimeRemaining;
		m_RoomTimerLastUpdate = Time.time;
		// Listeners receive the server's value unchanged. Only the stored copy is aged when it is
		// queried later.
		Messenger<bool, bool, float>.BroadcastToAllListeners( MsgKeys.LobbyCountdownTimer, ref m_RoomTimerImminentLaunch, ref Active, ref TimeRemaining );
	}

	[RPC]
	void ImminentTimer( bool Active, float TimeRemaining )
	{
		Utilities.LogDate("Got 'Imminent Launch' Timer Update: " + Active + ", " + TimeRemaining);
		// Same as FullRoomTimer but with the imminent flag set. Offline, SendReady calls this
		// itself.
		m_RoomTimerActive = Active;
		m_RoomTimerImminentLaunch = true;
		m_RoomTimerRemainingAtLastUpdate = TimeRemaining;
		m_RoomTimerLastUpdate = Time.time;
		Messenger<bool, bool, float>.BroadcastToAllListeners( MsgKeys.LobbyCountdownTimer, ref m_RoomTimerImminentLaunch, ref Active, ref TimeRemaining );
	}
	
	[RPC]
	void UpdateQueue( NetworkLobbyBase.QueuedClientInfo queueInfo )
	{
		Utilities.LogDate("Got 'Update Queue' Message: " + queueInfo.YourWaitTime + ", " + queueInfo.LastWaitTime + ", " + queueInfo.YourQueuePosition + ", " + queueInfo.QueuedClientCount + ", " + queueInfo.RequiredClientsForRoom + ", " + queueInfo.MatchesInProgress + ", " + queueInfo.RoomsWaitingToStart + ", " + queueInfo.EmptyServers);
		// Only the wait time is kept. The full record goes straight to listeners.
		m_CurrentWaitTime = queueInfo.YourWaitTime;
		Messenger<NetworkLobbyBase.QueuedClientInfo>.BroadcastToAllListeners( MsgKeys.LobbyQueueUpdated, ref queueInfo );
	}

	[RPC]
	void PartyError( NetworkLobbyBase.PartyInviteErrors error, string playerName )
	{
		// An empty name gets a generic translated one, while a null name is left as null.
		if(playerName == string.Empty)
		{
			playerName = LocalizationManager.Translate("TeamingMatches_Thatplayer");
		}

		Utilities.LogDate("Received 'Party Error' From Lobby: " + error + " (" + (playerName == null ? string.Empty : playerName) + ")");
		string customMessage = string.Empty;
		// Error values not listed here leave customMessage empty, and then no box opens.
		switch ( error )
		{
		case NetworkLobbyBase.PartyInviteErrors.PARTY_FULL: customMessage = LocalizationManager.Translate("TeamingMatches_Theteamisalreadyfull"); break;
		case NetworkLobbyBase.PartyInviteErrors.STILL_IN_MATCH: customMessage = LocalizationManager.Translate("TeamingMatches_Youstillhaveamatchpending"); break;
		case NetworkLobbyBase.PartyInviteErrors.INVALID_SESSION: customMessage = LocalizationManager.Translate("Error_Thereisaproblemwithyoursession"); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_NOT_ONLINE: customMessage = LocalizationManager.Translate("TeamingMatches_Playerisunavailabletojoin", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_IN_MATCH: customMessage = LocalizationManager.Translate("TeamingMatches_Playerstillhasamatchpending", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_TIMED_OUT_RESPONSE: customMessage = LocalizationManager.Translate("TeamingMatches_Playerdeclinedyourinvitation", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_DECLINED: customMessage = LocalizationManager.Translate("TeamingMatches_Playerdeclinedyourinvitation", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_ALREADY_IN_TEAM: customMessage = LocalizationManager.Translate("TeamingMatches_Playerisalreadyinateam", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.ALREADY_IN_TEAM: customMessage = LocalizationManager.Translate("TeamingMatches_Youarealreadyinateam"); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_INVALID_SESSION: customMessage = LocalizationManager.Translate("TeamingMatches_Therewasaprobleminviting", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITER_IN_MATCH: customMessage = LocalizationManager.Translate("TeamingMatches_Playerstillhasamatchpending", null, playerName); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITEE_IS_SELF: customMessage = LocalizationManager.Translate("TeamingMatches_Youcantinviteyourselftoateam"); break;
		case NetworkLobbyBase.PartyInviteErrors.INVITER_NOT_ONLINE: customMessage = LocalizationManager.Translate("TeamingMatches_Playerisunavailabletojoin", null, playerName); break;
		}

		// Only display a message if we're actually getting an error
		if ( customMessage.Length > 0 )
		{
			MonoBehaviour target = this;
			string target_yes = string.Empty;
			string target_no = string.Empty;
			string msgBoxObj = "MessageBox_YesNo";
			string buttonLabels = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref target_yes, ref target_no, ref customMessage, ref buttonLabels );
		}
	}
	
	[RPC]
	void PartyRequest( string InviterName, int RequestID )
	{
		Utilities.LogDate( "Received 'Party Request' From Lobby: " + InviterName + ", " + RequestID);
		
		string msgBoxObj = "MessageBox_YesNo";
		bool state = false;
		// Asks listeners whether the yes/no box is already showing.
		Messenger<string, bool>.BroadcastToAllListeners( "IsMessageBoxOpen", ref msgBoxObj, ref state );
		// Declines when a box is already open, when in an online room, or when the player ignores
		// team invites. The decline is only sent from outside a room.
		if ( state || ( !OfflineManager.IsOfflineMode() && m_InRoom ) || GlobalSettings.GetIgnoreTeamInvites() )
		{
			// Only accept the first party invite and reject the rest. The one seen on screen is the one to base the accept/decline on
			if ( m_SentLogin && IsConnected() && !m_InRoom ) // Need to be able to accept mid-match teaming in preroom, which is why we don't have a global check for m_InPreRoom
			{
				RPCtoLobby( "PartyResponse", RequestID, false );
			}
		}
		else
		{
			// Decline any challenges that may still be outstanding if we decide to accept a new one
			if ( m_CurrentPartyInviteID != -1 && InviterName != m_CurrentPartyInvitePlayerName )
			{
				if ( m_SentLogin && IsConnected() ) // This cheap and fast check is needed to decline
				{
					RPCtoLobby( "PartyResponse", m_CurrentPartyInviteID, false );
				}
			}

			// Stored after any decline above. A repeat invite from the same name replaces the ID
			// without declining the earlier one.
			m_CurrentPartyInviteID = RequestID; // Store off invite ID for processing responses from the request
			m_CurrentPartyInvitePlayerName = InviterName;

			MonoBehaviour target = this;
			string target_yes = "PartyRequest_Accept";
			string target_no = "PartyRequest_Cancel";
			string customMessage = LocalizationManager.Translate("TeamingMatches_Playerhasinvitedyou", null, InviterName);
			string buttonLabels = string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No"));
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref target_yes, ref target_no, ref customMessage, ref buttonLabels );
		}
	}
	
	void PartyRequest_Accept()
	{
		// Accepting while in an offline room first leaves it through the disconnect message.
		if( OfflineManager.IsOfflineMode() && m_InRoom )
		{
			Messenger.BroadcastToAllListeners( MsgKeys.RequestDisconnectFromLobby );
		}
		
		if ( m_SentLogin && IsConnected() )
		{
			RPCtoLobby( "PartyResponse", m_CurrentPartyInviteID, true );
		}

		// The pending invite is cleared whether or not the response could be sent.
		m_CurrentPartyInviteID = -1;
		m_CurrentPartyInvitePlayerName = string.Empty;
	}

	void PartyRequest_Cancel()
	{
		if ( m_SentLogin && IsConnected() )
		{
			RPCtoLobby( "PartyResponse", m_CurrentPartyInviteID, false );
		}

		m_CurrentPartyInviteID = -1;
		m_CurrentPartyInvitePlayerName = string.Empty;
	}
	
	[RPC]
	void PartyCreate( int ID, string username, long Uid, int PartyLeaderID )
	{
		Utilities.LogDate( "Received 'Party Create' From Lobby: " + ID + ", " + username);
		// Ignored while in a room. Keeps only our own record, and sets the leader before
		// PartyChange so the broadcast leader flag is correct.
		if (!m_InRoom)
		{
			m_OurID = ID;
			m_CurrentPartyLeaderID = PartyLeaderID;
			PlayerInfo localPlayer = null;
			m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer);
			m_PlayerInfoList.Clear();
			if (localPlayer != null)
			{
				m_PlayerInfoList.Add(m_OurID, localPlayer);
			}
			PartyChange( true );

			// Add ourselves, it should come in as us being added
			AddPlayerToTeam( ID, username, Uid );

			// Open up a Join Room Message
			if (ID != PartyLeaderID)
			{
				// Members who are not the leader get a waiting box. Its cancel handler leaves the
				// party.
				Messenger.BroadcastToAllListeners("DismissAllMessageBoxes");
				MonoBehaviour target = this;
				string target_yes = "PartyWait_Accept";
				string target_no = "PartyWait_Cancel";
				Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners( "MessageBox", ref m_JoinedPartyMessageBox, ref target, ref target_yes, ref target_no );
			}
		}
	}

	void PartyWait_Accept()
	{
		// Do nothing
	}

	void PartyWait_Cancel()
	{
		OnRequestLeaveParty();
	}
	
	[RPC]
	void PartyJoin( int ID, string username, long Uid )
	{
		Utilities.LogDate( "Received 'Party Join' From Lobby: " + ID + ", " + username);
		if (!m_InRoom)
			AddPlayerToTeam( ID, username, Uid );
	}

	void AddPlayerToTeam( int ID, string username, long Uid )
	{
		PlayerInfo player = null;
		// New members start with TeamRelative 0, so they count toward the party size. Existing
		// records keep theirs, but their local and leader flags are refreshed.
		if (!m_PlayerInfoList.TryGetValue(ID, out player))
		{
			player = new PlayerInfo();
			player.ID = ID;
			player.Uid = Uid;
			player.Username = username;
			player.TeamRelative = 0;
			player.SelectedAvatar = 0;
			m_PlayerInfoList.Add(ID, player);
		}
		player.IsLocalPlayer = (ID == m_OurID);
		player.IsPartyLeader = (ID == m_CurrentPartyLeaderID);

		int size = CalculatePartySize();
		Messenger<PlayerInfo, int>.BroadcastToAllListeners( MsgKeys.PlayerAddedToTeam, ref player, ref size );
	}
	
	[RPC]
	void PartyLeave( int ID, string username, NetworkLobbyBase.PartyLeaveReasons reason )
	{
		Utilities.LogDate( "Received 'Party Leave' From Lobby: " + ID + ", " + username);

		// Ignore if we're in a room
		if (m_InRoom) return;

		// Our own departure ends the party. A disband box appears only for LEADER_LEFT when we
		// were not the leader. Then every record is announced as removed and the list is cleared.
		if ( ID == m_OurID )
		{
			// Toggle Party State
			PartyChange( false );
			if ( reason == NetworkLobbyBase.PartyLeaveReasons.LEADER_LEFT && ID != m_CurrentPartyLeaderID)
			{
				MonoBehaviour target = this;
				string target_yes = string.Empty;
				string target_no = string.Empty;
				string msgBoxObj = "MessageBox_YesNo";
				string buttonLabels = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
				string customMessage = LocalizationManager.Translate("TeamingMatches_Thepartyhasdisbanded");
				Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref target_yes, ref target_no, ref customMessage, ref buttonLabels );
			}
            
			foreach (KeyValuePair<int, PlayerInfo> pair in m_PlayerInfoList)
			{
				int partySize = CalculatePartySize();
				PlayerInfo player = pair.Value;
				Messenger<PlayerInfo, int>.BroadcastToAllListeners( MsgKeys.PlayerRemovedFromTeam, ref player, ref partySize );
			}
            
			// Clear All Players
			m_PlayerInfoList.Clear();
		}
		else
		{
			// Remove the player that just left
			PlayerInfo player;
			if (m_PlayerInfoList.TryGetValue(ID, out player))
			{
				m_PlayerInfoList.Remove(ID);
				int partySize = CalculatePartySize();
				Messenger<PlayerInfo, int>.BroadcastToAllListeners( MsgKeys.PlayerRemovedFromTeam, ref player, ref partySize );
			}
		}
		// Clears the stored leader whenever the leaving ID was the leader, in either branch.
		if (ID == m_CurrentPartyLeaderID)
		{
			m_CurrentPartyLeaderID = -1;
		}
	}
	
	[RPC]
	void PlayerStatus( long AccountID, bool Online, bool CanBeInvited, string platformUserID, string handle )
	{
		Messenger<long, bool, bool, string, string>.BroadcastToAllListeners( "LobbyPlayerStatus", ref AccountID, ref Online, ref CanBeInvited, ref platformUserID, ref handle );
	}

	[RPC]
	void PartySize( int MaxPartySize )
	{
		// Tell the UI the max size of the party
		Messenger<int>.BroadcastToAllListeners( "ShowPartyInvite", ref MaxPartySize );
	}

	[RPC]
	void MinSoloLvl( int MinSoloLvl )
	{
		Messenger<int>.BroadcastToAllListeners( "SetMinLevelForSoloPractice", ref MinSoloLvl );
	}

	[RPC]
	void UpdatedNumUsersInLobby( int numUsersIdle, int numUsersQueued, int numUsersInRooms, int numUsersInMatches, int numUsersInSolo )
	{
		Messenger<int, int, int, int, int>.BroadcastToAllListeners( "NumInLobbyUpdated", ref numUsersIdle, ref numUsersQueued, ref numUsersInRooms, ref numUsersInMatches, ref numUsersInSolo );
	}

	[RPC]
	void UsedOption( int optionID )
	{
		// Update Local Option
		QuavaVoAPIModels.UserOptionUpdateList list = new QuavaVoAPIModels.UserOptionUpdateList();
		// Applies a one-use change locally: the update carries CountDelta -1, and the cached count
		// drops by one but never below 0.
		list.Updates = new List<QuavaVoAPIModels.UserOptionUpdate>();
		QuavaVoAPIModels.UserOptionUpdate update = new QuavaVoAPIModels.UserOptionUpdate();
		list.Updates.Add(update);

		update.CountDelta = -1;
		update.ProgressChanged = false;
		update.UnlockChanged = false;
		// A listener fills update.UserOption by ref, and the list already holds this update
		// object. If nothing is supplied, nothing is broadcast.
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners( "DrameLor:GetUserOption", ref optionID, ref update.UserOption );
		if ( null != update.UserOption )
		{
			// Note: This might not be needed because we're probably about to receive an update from the server...
			if (update.UserOption.Count > 0)
			{
				update.UserOption.Count--;
			}

			Messenger<QuavaVoAPIModels.UserOptionUpdateList>.BroadcastToAllListeners( "DrameLor:UserOptionsUpdated", ref list );
		}
	}

	[RPC]
	void PartyLeaderHasLeftQueue()
	{
		RoomChange( false );
		QueueChange( false );
	}

	[RPC]
	void PlayerRerolled( int rerollsRemaining )
	{
		Messenger<int>.BroadcastToAllListeners( "ARAMRerollsRemaining", ref rerollsRemaining );
	}

	[RPC]
	void MaintStatusUpdt( string maintenanceString )
	{
		// Only text that differs from the last one is passed on, and it then becomes the stored
		// message.
		if (!maintenanceString.Equals(m_MaintenanceMessage))
		{
			Messenger<string>.BroadcastToAllListeners("MaintenanceMessage", ref maintenanceString);
			m_MaintenanceMessage = maintenanceString;
		}
	}

	// Functions that send RPC calls to the Server
	void SendRoomChat( string message )
	{
		// Empty messages are dropped. Room chat goes only to a full room. In a pre-room or outside
		// rooms, idle chat is sent with the chat locale when connected.
		if ( !string.IsNullOrEmpty( message ) )
		{
			// Our client may know that we're in a room, but the server still believes we're idle
			if (m_InRoom && !m_InPreRoom)
			{
				RPCtoLobby( "ClientRoomChat", message );
			}
			else if (IsConnected())
			{
				RPCtoLobby( "ClientIdleChat", message, LocalizationManager.CurrentChatLocale );
			}
		}
	}

	void SendReady()
	{
		// With no server offline, ready is applied locally and BeginOfflineMatch is scheduled
		// after m_OfflineImminentTimer seconds. CancelOfflineReadyStatus can still call it off
		// with CancelInvoke.
		if (OfflineManager.IsOfflineMode())
		{
			Ready(m_OurID, true);

			if (m_OfflineImminentTimer > 0)
			{
				ImminentTimer( true, m_OfflineImminentTimer );
			}
			Invoke("BeginOfflineMatch", m_OfflineImminentTimer);
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			// Online, the request is only sent from a room or pre-room.
			RPCtoLobby( "ClientReady" );
		}
	}
	
	void SendSelectShip( int shipID )
	{
		// Each Send method follows this pattern. Offline, it calls the matching RPC handler
		// itself, as the server would. Online, it sends only from a room or pre-room.
		if (OfflineManager.IsOfflineMode())
		{
			// Offline mastery is read from the local account data.
			SelectShip( m_OurID, shipID, GetLocalMastery_Ship(shipID) );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectShip", shipID );
		}
	}
	
	void SendSelectWeapon( int weaponID )
	{
		if (OfflineManager.IsOfflineMode())
		{
			// The offline weapon mastery is read locally. The forge skin check runs straight after
			// the weapon is set.
			SelectWeapon(m_OurID, weaponID, GetLocalMastery_Weapon(weaponID));
            
			// Offline, we can do the skin immediately after weapon selection
			AutoSelectWeaponSkin(weaponID);
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectWeapon", weaponID );
		}
	}
	
	void SendSelectAvatar( int avatarID )
	{
		Debug.Log("Requesting Avatar: "+avatarID);
		if (OfflineManager.IsOfflineMode())
		{
			SelectAvatar( m_OurID, avatarID, GetLocalMastery_Avatar(avatarID) );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectAvatar", avatarID );
		}
	}
	
	void SendSelectSkin( int skinIndex )
	{
		if (OfflineManager.IsOfflineMode())
		{
			SelectSkin( m_OurID, skinIndex );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectSkin", skinIndex );
		}
	}
	
	void SendSelectWeaponSkin( int skinIndex )
	{
		if (OfflineManager.IsOfflineMode())
		{
			SelectWSkin( m_OurID, skinIndex );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectWSkin", skinIndex );
		}
	}
	
	void SendSelectAvatarSkin( int skinIndex )
	{
		if (OfflineManager.IsOfflineMode())
		{
			SelectASkin( m_OurID, skinIndex );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectASkin", skinIndex );
		}
	}
	
	void SendSelectOp( int opID, int slot )
	{
		if (OfflineManager.IsOfflineMode())
		{
			// Changing a loadout offline takes back a pending ready and cancels its scheduled
			// match start.
			CancelOfflineReadyStatus();
			// slot must be a valid index into the local Ops array. That array has two entries
			// unless an RPC replaced it.
			SetOfflineOp( opID, slot );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectOp", opID, slot );
		}
	}
	
	void SendSelectBoost( int boostIndex, int slot )
	{
		if (OfflineManager.IsOfflineMode())
		{
			CancelOfflineReadyStatus();
			SetOfflineBoost( boostIndex, slot );
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectBoost", boostIndex, slot );
		}
	}
	
	void SendSelectTech(string techLoadout)
	{
		// Stored before the mode check so that BeginOfflineMatch can apply it. Offline there is no
		// handler to call.
		m_TechSelection = techLoadout;
		if (OfflineManager.IsOfflineMode())
		{
			CancelOfflineReadyStatus();
		}
		else if ( m_InRoom || m_InPreRoom )
		{
			RPCtoLobby( "ClientSelectTech", techLoadout );
		}
	}

	void SendLobbyPurchaseNotification()
	{
		// Sent only after login on a live connection, and dropped otherwise.
		if (m_SentLogin && IsConnected())
		{
			Debug.Log("Sending Lobby Purchase Notification / Refresh Request");
			RPCtoLobby("ClientPurchase");
		}
	}

	void OnFavoriteOptionChanged( ref int favoriteWeapon, ref int favoriteDragon )
	{
		// Sends both favorites. OnRequestJoinQueue passes -1 for any that is not being
		// preselected.
		RPCtoLobby( "FavoriteOptionsChanged", favoriteWeapon, favoriteDragon );
	}

	void RoomChange( bool JoinedRoom )
	{
		// Does nothing when the state is unchanged, so repeated calls broadcast only once. Any
		// change also clears the queue and party flags without their own broadcasts and resets the
		// countdown snapshot. Leaving also drops our ID and team.
		if (m_InRoom != JoinedRoom)
		{
			m_InRoom = JoinedRoom;
			Messenger<bool>.BroadcastToAllListeners( MsgKeys.JoinedLobbyRoom, ref JoinedRoom );
			if (!m_InRoom)
			{
				m_OurID = -1;
				m_OurTeam = -1;
			}
			m_InQueue = false;
			m_InParty = false;
			// Reset countdowns
			m_RoomTimerActive = false;
			m_RoomTimerImminentLaunch = false;
			m_RoomTimerRemainingAtLastUpdate = 0f;
			m_RoomTimerLastUpdate = 0f;
		}
	}

	void PreRoomChange( bool joined )
	{
		// Unlike the other change helpers, this one broadcasts even when the value has not
		// changed.
		m_InPreRoom = joined;
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.JoinedPreRoom, ref joined );
	}

	void QueueChange( bool JoinedQueue )
	{
		if (m_InQueue != JoinedQueue)
		{
			m_InQueue = JoinedQueue;

			// Entering a queue also dismisses the party waiting box and begins the Queue menu
			// state. Leaving ends that state.
			if ( m_InQueue )
			{
				Messenger.BroadcastToAllListeners( MsgKeys.JoinedLobbyQueue );
				Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref m_JoinedPartyMessageBox);

				MenuState menuState = MenuState.Queue;
				Messenger<MenuState>.BroadcastToAllListeners("BeginMenuState", ref menuState);
			}
			else
			{
				Messenger.BroadcastToAllListeners( MsgKeys.CancelledLobbyQueue );

				MenuState menuState = MenuState.Queue;
				Messenger<MenuState>.BroadcastToAllListeners("EndMenuState", ref menuState);
			}
		}
	}

	// In our SFX "party" means parties; those groups of players gathered to play and share typically mundane activities of polishing off metabolic hydrocarbons and informing one another of their week's many achievements
	void PartyChange( bool JoinedParty )
	{
		if (m_InParty != JoinedParty)
		{
			m_InParty = JoinedParty;
			// Only joining is broadcast. Leaving just clears the flag.
			if (JoinedParty)
			{
				bool isLeader = (m_OurID == m_CurrentPartyLeaderID);
				Messenger<bool, bool>.BroadcastToAllListeners( "PartyCreate", ref m_InParty, ref isLeader );
			}
		}
	}

	void SendShipUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		// Selections are shown only for our own team, which includes records with Team -1 while
		// m_OurTeam is still -1. A -1 selection is skipped.
		if (playerInfo.Team != m_OurTeam) return;

		if (playerInfo.SelectedShip != -1)
		{
			int shipIndex = playerInfo.SelectedShip;
			bool isLocalPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners( MsgKeys.SetShipSelection, ref shipIndex, ref isSelecting, ref isLocalPlayer );
		}
	}

	void SendWeaponUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		if (playerInfo.Team != m_OurTeam) return;

		if (playerInfo.SelectedWeapon != -1)
		{
			int weaponIndex = playerInfo.SelectedWeapon;
			bool isLocalPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners( MsgKeys.SetWeaponSelection, ref weaponIndex, ref isSelecting, ref isLocalPlayer );
		}
	}

	void SendAvatarUpdate(PlayerInfo playerInfo, bool isSelecting)
	{
		if (playerInfo.Team != m_OurTeam) return;

		if (playerInfo.SelectedAvatar != -1)
		{
			int avatarIndex = playerInfo.SelectedAvatar;
			bool isLocalPlayer = playerInfo.IsLocalPlayer;
			Messenger<int, bool, bool>.BroadcastToAllListeners( MsgKeys.SetAvatarSelection, ref avatarIndex, ref isSelecting, ref isLocalPlayer );
		}
	}

	void SendOpsUpdate(PlayerInfo playerInfo)
	{
		if (playerInfo.Team != m_OurTeam) return;

		// Ops and boosts are sent even when their slots hold -1.
		int[] perkIDs = playerInfo.Ops;
		bool isLocalPlayer = playerInfo.IsLocalPlayer;
		Messenger<int[], bool>.BroadcastToAllListeners( MsgKeys.SetOpsSelection, ref perkIDs, ref isLocalPlayer );
	}

	void SendBoostsUpdate(PlayerInfo playerInfo)
	{
		if (playerInfo.Team != m_OurTeam) return;

		int[] boostIDs = playerInfo.Boosts;
		bool isLocalPlayer = playerInfo.IsLocalPlayer;
		Messenger<int[], bool>.BroadcastToAllListeners( MsgKeys.SetBoostsSelection, ref boostIDs, ref isLocalPlayer );
	}

	void OnNameChanged(ref string newName)
	{
		// Name changes, page refresh requests and explicit requests all reuse the purchase
		// notification RPC.
		SendLobbyPurchaseNotification();
	}

	void OnJavascriptRequestedRefresh()
	{
		SendLobbyPurchaseNotification();
	}
	
	void OnSendLobbyPurchaseNotification()
	{
		SendLobbyPurchaseNotification();
	}

    void BeginOfflineMatch()
    {
		// Does nothing without a local record. A listener must supply the offline player node,
		// because the node is used without a null check.
		PlayerInfo localPlayer = null;
		if (!m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer))
		{
			return;
		}

		PlayerNode localPlayerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref localPlayerNode );

		// Copies ops and boosts into the node slot by slot, stopping at the shorter array.
		for (int i = 0; i < localPlayerNode.m_Perks.Length && i < localPlayer.Ops.Length; ++i)
		{
			localPlayerNode.m_Perks[i].Index = localPlayer.Ops[i];
		}
		for (int i = 0; i < localPlayerNode.m_Boosts.Length && i < localPlayer.Boosts.Length; ++i)
		{
			localPlayerNode.m_Boosts[i].Index = localPlayer.Boosts[i];
		}
		// Skins are captured up front. The broadcasts below then go type, re-sent skin, broadcast
		// skin, for ship, avatar and weapon in turn.
		int shipSkin = localPlayer.SelectedShipSkin;
		int avatarSkin = localPlayer.SelectedAvatarSkin;
		int weaponSkin = localPlayer.SelectedWeaponSkin;
		localPlayerNode.UpdateTechLoadout(m_TechSelection);

		// Set the weaponType so we can get the weaponType of the forge
		int weaponOptionID = -1;
		// Turns the weapon index into an option ID. A negative result skips the forge loadout.
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref localPlayer.SelectedWeapon, ref weaponOptionID);
		if (weaponOptionID >= 0)
		{
			// Load current forge loadout and push it into NetworkManager
			long dummyAccountID = -1;
			string forgeLoadout = string.Empty;
			Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadout", ref dummyAccountID, ref weaponOptionID, ref forgeLoadout);
			localPlayerNode.UpdateForgeLoadout(forgeLoadout);
		}

		Messenger<int>.BroadcastToAllListeners( MsgKeys.SetUserShipType, ref localPlayer.SelectedShip );
		SendSelectSkin( shipSkin );
        Messenger<int>.BroadcastToAllListeners( "SetUserShipSkinType", ref localPlayer.SelectedShipSkin );
        Messenger<int>.BroadcastToAllListeners( "SetUserAvatarType", ref localPlayer.SelectedAvatar );
		SendSelectAvatarSkin( avatarSkin );
        Messenger<int>.BroadcastToAllListeners( "SetUserAvatarSkinType", ref localPlayer.SelectedAvatarSkin );
        Messenger<int>.BroadcastToAllListeners( "SetUserWeaponType", ref localPlayer.SelectedWeapon );
		SendSelectWeaponSkin( weaponSkin );
		Messenger<int>.BroadcastToAllListeners( "SetUserWeaponSkinType", ref localPlayer.SelectedWeaponSkin );

		// See if we're in adventure mode. Skip spawning AI and any machinery outside of the tutorial mechanics in this case
		if ( string.IsNullOrEmpty( GlobalSettings.sAdventureMapName ) )
		{
	        // Bots are skipped when there is no pool and during the basic tutorial.
	        if ( null != m_AIDefinitions && ( !TutorialManager.IsTutorialActive() || ( TutorialManager.TutorialType() != TutorialManager.Type.BASIC ) ) )
	        {
	            // Spawn Bots
	            int playersPerSide = ( m_SinglePlayerZoneName.ToLower().Contains("mobile") || m_SinglePlayerZoneName.ToLower().Contains("3v3") ) ? 3 : 5;
	            // Example: the default "Zone-MOBA" gives 5 per side, so there are 10 slots to
	            // fill.
	            int[] teamDistribution = new int[2];
	            // Counts players already on each team. Every record's Team must be 0 or 1 here.
	            foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
	            {
	                teamDistribution[playerInfo.Team]++;
	            }
	
	            // Fills from the current count up to two full sides. Example: one human on team 1
	            // with 5 per side adds bots for i = 1..9. The first five go to team 0 until it
	            // holds 5, and the last four go to team 1, ending at 5 and 5. Bot IDs are -1 to
	            // -9.
	            for (int i = m_PlayerInfoList.Count; i < playersPerSide * 2; ++i)
	            {
	                int needsTeam = (teamDistribution[0] < playersPerSide ? 0 : 1);
	                teamDistribution[needsTeam]++;
	                AIPlayerDefinitions aiDefinition = m_AIDefinitions;
	                // During a tutorial, a non-null definition for that team replaces the shared
	                // pool.
	                if ( TutorialManager.IsTutorialActive() && m_AIDefinitionsAdvTutorial.Length > needsTeam && null != m_AIDefinitionsAdvTutorial[needsTeam] )
	                {
	                    aiDefinition = m_AIDefinitionsAdvTutorial[needsTeam];
	                }
	                // Earlier bots are already stored, so each new bot also avoids their ships and
	                // weapons.
	                AIPlayerDefinitions.Def botDef = GetNewBotDefinition(needsTeam, aiDefinition);
	                int[] perkIDs = new int[] { botDef.FirstSpell, botDef.SecondSpell };
	                int[] boostIDs = new int[] { -1, -1 };
	                int skinIndex = botDef.ShipSkin;
	                PlayerShipListUI.SShipInfo shipInfo = null;
	                // The definition's skin is replaced by a random visible skin for that ship,
	                // when the ship has one.
	                Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners( MsgKeys.GetShipInfoFromIndex, ref botDef.ShipType, ref shipInfo);
	                if (shipInfo != null)
	                {
	                    List<int> unlockedSkins = new List<int>();
	                    for (int skinIter = 0; skinIter < shipInfo.skinInfo.Length; ++skinIter)
	                    {
	                        PlayerShipListUI.SSkinInfo skinInfo = shipInfo.skinInfo[skinIter];
	                        QuavaVoAPIModels.Option skinOption;
	                        if ( EndGamesAPIUtilities.GetOption( skinInfo.optionID, out skinOption, ENDGames.Localization.Locale.xx ) && skinOption.Visible )
	                        {
	                            unlockedSkins.Add( skinIter );
	                        }
	                    }
	                    if (unlockedSkins.Count > 0)
	                    {
	                        // Random.Range with int bounds excludes the upper bound, so every list
	                        // index can come out and none lies past the end.
	                        skinIndex = unlockedSkins[UnityEngine.Random.Range(0, unlockedSkins.Count)];
	                    }
	                }
	                // AddPlayer marks the bot ready and sets its TeamRelative against m_OurTeam.
	                AddPlayer(-i, aiDefinition.GetFullBotName(botDef.ShipType, botDef.WeaponType), true, botDef.ShipType, skinIndex, botDef.WeaponType, botDef.WeaponSkin, botDef.AvatarType, botDef.AvatarSkin, perkIDs, boostIDs, needsTeam, botDef.ShipMasteryLevel, botDef.WeaponMasteryLevel, botDef.ShipTier);
	            }
	        }
	        
	        // Shares the live dictionary, bots included, instead of copying it.
	        sm_OfflinePlayerList = m_PlayerInfoList;
	        if ( m_TutorialIsBasic )
	        {
	        	LoadTutorialScene();
	        }
	        else
	        {
	        	LoadGameScene(m_SinglePlayerZoneName, NetworkLobbyBase.GameType.BATTLE);
	        }
		}
		else
		{
			// Adventure maps skip bots and the player list hand-off, and load under the adventure
			// tutorial type.
			TutorialManager.SetTutorialActive( true, TutorialManager.Type.ADVENTURE );
			LoadGameScene(GlobalSettings.sAdventureMapName, NetworkLobbyBase.GameType.ADVENTURE);
		}
    }

	[RPC]
	void BeginOfflineBotMatch()
	{
		// Offline mode must be on before BeginOfflineMatch, so that later Send calls stay local.
		OfflineManager.SetOfflineMode(true);
		BeginOfflineMatch();
	}

	[RPC]
	void DebugEndMatch()
	{
		Messenger.BroadcastToAllListeners( "RequestEndMatch" );
	}

	public static void DntSaveMatchDebug(string statsJson, string gameData)
    {
        // Appends one line per call to a file in persistentDataPath, creating the file if it is
        // missing. Each line holds a round-trip ISO 8601 UTC timestamp, gameData and statsJson
        // joined by " | ".
        string path = System.IO.Path.Combine(Application.persistentDataPath, "dnt_match_debug.jsonl");

        string timestamp = DateTime.UtcNow.ToString("o");

        string line =
            timestamp + " | " + gameData + " | " + statsJson + Environment.NewLine;

        System.IO.File.AppendAllText(path, line);
    }

	public void OnLoadTutorial()
	{
		// Order matters here. The tutorial must be active and basic before
		// OnRequestJoinOfflineQueue picks team 0 and BeginOfflineMatch chooses the tutorial scene.
		ClearLocalPlayerSettings();
		TutorialManager.SetTutorialActive( true, TutorialManager.Type.BASIC );
		m_TutorialIsBasic = true;
		OnRequestJoinOfflineQueue();
	}

	public void LoadTutorialScene()
	{
        // Mobile builds use the 3v3 tutorial zone, and all other builds use the plain tutorial
        // zone.
        if ( PlatformExtraInfo.IsMobile( true ) )
		{
			LoadGameScene("Zone-MOBA-3v3_Tutorial", NetworkLobbyBase.GameType.TUTORIAL );
		}
		else
		{
			LoadGameScene("Zone-Tutorial", NetworkLobbyBase.GameType.TUTORIAL );
		}
	}

	public void LoadGameScene(string sceneName, NetworkLobbyBase.GameType gameType)
	{
		// Metrics and loading panels are set up before the load request. The loader is then asked
		// through the Messenger with no extra paths, 1 unit per metre, and LoadProgressUpdate as
		// the progress callback.
		DoSceneLoadMetrics(sceneName, gameType);
		DoPlayerLoading();
		string[] paths = null;
		float unitsPerMeter = 1f;
		SceneLoadHelper.LoadCallbackDelegate callback = LoadProgressUpdate;
		Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners( "LoadGameScene", ref sceneName, ref paths, ref unitsPerMeter, ref callback);
	}

	void DoSceneLoadMetrics(string sceneName, NetworkLobbyBase.GameType gameType)
	{
		PlayerInfo localPlayer = null;
		// No metrics are recorded without a local record.
		if (!m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer)) return;

		string metricEvent = string.Empty;
		// Battles report "SP" offline or the queue type name online. Adventures report the sub map
		// in place of the scene name. Other types send an empty event.
		switch ( gameType )
		{
		case NetworkLobbyBase.GameType.BATTLE:
			metricEvent = (OfflineManager.IsOfflineMode() ? "SP" : m_CurrentQueueType.ToString());
			break;
		case NetworkLobbyBase.GameType.ADVENTURE:
			// Tack on the sub map for the net logging
			sceneName = GlobalSettings.sSubMapName;
			break;
		}

		MetricsAPI.SetPendingGameStart(sceneName, gameType, metricEvent, localPlayer);
	}

	public void DoPlayerLoading()
	{
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			// Adds one loading entry per stored record, bots included, and fetches missing ship
			// and weapon bundles for each player.
			PanelLoading.Parameters param = new PanelLoading.Parameters();
			param.name = playerInfo.Username;
			param.team = playerInfo.TeamRelative;
			param.playerID = playerInfo.ID;
			param.shipIndex = playerInfo.SelectedShip;
			param.shipSkinIndex = playerInfo.SelectedShipSkin;
			param.weaponIndex = playerInfo.SelectedWeapon;
			param.shipMasteryLevel = playerInfo.ShipMasteryLevel;
			param.weaponMasteryLevel = playerInfo.WeaponMasteryLevel;
			param.curStatus = PanelLoading.LoadingStatus.LOADING;
			Messenger<PanelLoading.Parameters>.BroadcastToAllListeners("UpdateLoadingShip", ref param);
			DownloadPlayerDependencies(playerInfo);
		}
	}

	void LoadProgressUpdate(float progress, bool complete)
	{
		// The percentage object is switched on at the first callback.
		if (null != m_loadingPercentObject && !m_loadingPercentObject.gameObject.activeSelf)
		{
			m_loadingPercentObject.gameObject.SetActive(true);
		}

		if (null != m_loadingPercentText)
		{
			// Example: progress 0.456 gives "46%", and complete forces "100%" whatever the
			// progress value. The label is written only when its text changes.
			string text = (complete ? "100%" : (progress*100.0f).ToString("N0")+"%");
			if (m_loadingPercentText.Text != text)
			{
				m_loadingPercentText.Text = text;
			}
		}
	}

	void CancelOfflineReadyStatus()
	{
		PlayerInfo localPlayer = null;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer))
		{
			// Only a ready player has a pending BeginOfflineMatch to cancel.
			if (localPlayer.Ready)
			{
				CancelInvoke("BeginOfflineMatch");
				Ready(m_OurID, false);
			}
		}
	}

	void SetOfflineOp(int opID, int slot)
	{
		PlayerInfo localPlayer = null;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer))
		{
			// Edits the stored array in place, then passes it through SelectOps so listeners hear
			// of the change.
			localPlayer.Ops[slot] = opID;
			SelectOps(m_OurID, localPlayer.Ops);
		}
	}

	void SetOfflineBoost(int boostIndex, int slot)
	{
		PlayerInfo localPlayer = null;
		if (m_PlayerInfoList.TryGetValue(m_OurID, out localPlayer))
		{
			localPlayer.Boosts[slot] = boostIndex;
			SelectBoosts(m_OurID, localPlayer.Boosts);
		}
	}

	protected void DownloadPlayerDependencies(PlayerInfo playerInfo)
	{
		// A download starts only for prefabs whose UsesAssetBundle reports broken references. A
		// negative index skips that lookup.
		if (playerInfo.SelectedShip >= 0)
		{
			Ship shipPrefab = null;
			Messenger<int, Ship>.BroadcastToAllListeners( MsgKeys.GetShipFromIndex, ref playerInfo.SelectedShip, ref shipPrefab );
			if ( null != shipPrefab )
			{
				UsesAssetBundle asset = shipPrefab.GetComponent<UsesAssetBundle>();
				if ( null != asset && asset._referencesBroken )
				{
					// The coroutine runs on the AssetBundleManager instance rather than on this
					// object.
					AssetBundleManager.Instance.StartCoroutine( AssetBundleManager.downloadAssetBundle(asset.GetAssetBundleDownloadPath(), Hash128.Parse(asset.GetBundleHash())) );
				}
			}
		}
		if (playerInfo.SelectedWeapon >= 0)
		{
			GameObject weaponPrefab = null;
			Messenger<int, GameObject>.BroadcastToAllListeners( MsgKeys.GetWeaponFromIndex, ref playerInfo.SelectedWeapon, ref weaponPrefab);
			if ( null != weaponPrefab )
			{
				UsesAssetBundle asset = weaponPrefab.GetComponent<UsesAssetBundle>();
				if ( null != asset && asset._referencesBroken )
				{
					AssetBundleManager.Instance.StartCoroutine( AssetBundleManager.downloadAssetBundle(asset.GetAssetBundleDownloadPath(), Hash128.Parse(asset.GetBundleHash())) );
				}
			}
		}
	}

    protected AIPlayerDefinitions.Def GetNewBotDefinition(int Team, AIPlayerDefinitions AIDefinitions)
    {
        // Starts from every definition, removes those that share a ship or weapon with anyone
        // already on Team, and picks one at random. With no pool, or nothing left after filtering,
        // it returns a default-constructed Def rather than null.
        AIPlayerDefinitions.Def botDef = null;
        if (null != AIDefinitions && AIDefinitions.m_Definitions.Length > 0)
        {
            List<AIPlayerDefinitions.Def> unusedDefinitions = new List<AIPlayerDefinitions.Def>();
            foreach (AIPlayerDefinitions.Def BotDef in AIDefinitions.m_Definitions)
            {
                unusedDefinitions.Add(BotDef);
            }
            foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
            {
                if (playerInfo.Team == Team)
                {
                    AIPlayerSpawner.RemoveEntriesByShipType(unusedDefinitions, playerInfo.SelectedShip);
                    AIPlayerSpawner.RemoveEntriesByWeaponType(unusedDefinitions, playerInfo.SelectedWeapon);
                }
            }
            if (unusedDefinitions.Count > 0)
            {
                int randomIndex = UnityEngine.Random.Range(0, unusedDefinitions.Count);
                botDef = unusedDefinitions[randomIndex];
            }
        }
        if (botDef == null)
        {
            botDef = new AIPlayerDefinitions.Def();
        }

        return botDef;
    }

	void OnRequestJoinQueue( ref NetworkLobbyBase.MatchTypes type )
	{
		// Joining requires login, a live connection, and no current room.
		if (m_SentLogin && IsConnected() && !m_InRoom)
		{
			int weaponOptionID = -1, dragonOptionID = -1;
			Messenger<int, int>.BroadcastToAllListeners( "DrameLor:GetFavoriteOptions", ref weaponOptionID, ref dragonOptionID );
			int DefaultOptionID = -1;
			// Sends -1 for any favorite that is not being preselected. Example: with only weapon
			// preselect on, the favorite weapon ID goes out with -1 for the dragon.
			if (!m_IsPreselectingDragon && !m_IsPreselectingWeapon)
			{
				OnFavoriteOptionChanged(ref DefaultOptionID, ref DefaultOptionID);
			}
			else if (!m_IsPreselectingDragon && m_IsPreselectingWeapon)
			{
				OnFavoriteOptionChanged(ref weaponOptionID, ref DefaultOptionID);
			}
			else if(m_IsPreselectingDragon && !m_IsPreselectingWeapon)
			{
				OnFavoriteOptionChanged(ref DefaultOptionID, ref dragonOptionID);
			}
			else if(m_IsPreselectingDragon && m_IsPreselectingWeapon)
			{
				OnFavoriteOptionChanged(ref weaponOptionID, ref dragonOptionID);
			}
			RPCtoLobby("MapPreferencesChanged", GlobalSettings.GetMapPreferencesString());
			RPCtoLobby( "ClientJoinQueue", type );
			m_CurrentQueueType = type;
			QueueChange( true ); // Change queue state because we don't get anything back from the server to indicate that we've joined the queue (though we probably should... to tell the player if they're in a queue timeout or maintenance or somesuch...
		}
	}
	
	void OnRequestJoinPreRoom( ref NetworkLobbyBase.MatchTypes preRoomMatchType )
	{
		// Being in a pre-room already also leads to the no-connection message in the else branch.
		if ( m_SentLogin && IsConnected() && !m_InPreRoom )
		{
			RPCtoLobby( "JPR", preRoomMatchType );
			NetworkObject.SetMatchType( preRoomMatchType );
			PreRoomChange( true );
			m_LobbyQueueType = preRoomMatchType;

			// Without a global vote, developers get the map vote panel and their current map
			// preferences are sent.
			if (!m_GlobalMapVoteEnabled)
			{
				QuavaVoAPIModels.UserRecord userInfo = null;
				Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);
				if (userInfo != null && userInfo.IsDeveloper)
				{
					UIPanel menuPanel = null;
					MainMenuManager.Menu menuType = MainMenuManager.Menu.MapVote;
					Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners( "GetPanelFromMainMenu", ref menuType, ref menuPanel );
					bool showMapVotePanel = true;
					string queueType = string.Empty;
					Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref showMapVotePanel, ref queueType );
					RPCtoLobby("MapPreferencesChanged", GlobalSettings.GetMapPreferencesString());
				}
			}
		}
		else
		{
			MonoBehaviour target = this;
			string target_yes = string.Empty;
			string target_no = string.Empty;
			string msgBoxObj = "MessageBox_YesNo";
			string customMessage = LocalizationManager.Translate("Error_Thereisnoconnectionwiththeserverrightnow");
			string buttonLabels = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref msgBoxObj, ref target, ref target_yes, ref target_no, ref customMessage, ref buttonLabels );
		}
	}

	void OnRequestLeavePreRoom()
	{
		// On Leave Pre-Room
		if ( m_SentLogin && IsConnected() )
		{
			RPCtoLobby( "LPR" );
		}
		// Local state is reset whether or not the server could be told.
		RoomChange( false );
		PreRoomChange( false );
		PartyChange( false );
		string previewName = "TeamPlayerPreview";
		bool enabled = false;
		Messenger<string, bool>.BroadcastToAllListeners( "EnablePlayerPreview", ref previewName, ref enabled );

		// Offline, the local player is stored under ID 0, so that key is removed first when
		// present. Otherwise the entry under m_OurID is removed.
		if (m_PlayerInfoList.ContainsKey(0))
		{
			m_PlayerInfoList.Remove(0);
		}
		else if (m_PlayerInfoList.ContainsKey(m_OurID))
		{
			m_PlayerInfoList.Remove(m_OurID);
		}

		// Always leaves offline mode, even when the pre-room was an online one.
		OfflineManager.SetOfflineMode(false);
	}

	void OnGetIsInPreRoom(ref bool isInPreRoom)
	{
		isInPreRoom = m_InPreRoom;
	}

	void OnSetLobbyShipType( ref int shipType )
	{
		// Negative indexes are ignored. OnMapSelected relies on this when it sends -1 because no
		// random ship applies.
		if (shipType < 0) return;
		
		SendSelectShip( shipType );
	}

	void OnSetLobbyShipSkin( ref int skinType )
	{
		// Skins are passed on unfiltered, negative values included.
		SendSelectSkin( skinType );
	}

	void OnSetLobbyWeaponType( ref int weaponType )
	{
		if (weaponType < 0) return;
		
		SendSelectWeapon( weaponType );
	}
	
	void OnSetLobbyWeaponSkin( ref int skinType )
	{
		SendSelectWeaponSkin( skinType );
	}

	void OnSetLobbyAvatarType( ref int avatarType )
	{
		if (avatarType < 0) return;
		
		SendSelectAvatar( avatarType );
	}

	void OnSetLobbyAvatarSkin( ref int skinType )
	{
		SendSelectAvatarSkin( skinType );
	}

	void OnGetLobbyShipType( ref int shipType )
	{
		// Returns -1 when no record is marked local. Types are found by the IsLocalPlayer flag,
		// while the skin getters below look up m_OurID.
		shipType = -1;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.IsLocalPlayer)
			{
				shipType = playerInfo.SelectedShip;
				break;
			}
		}
	}

	void OnGetLobbyWeaponType( ref int weaponType )
	{
		weaponType = -1;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.IsLocalPlayer)
			{
				weaponType = playerInfo.SelectedWeapon;
				break;
			}
		}
	}

	// The skins of the local player (-1 when not in a room or not chosen), like the types above.
	void OnGetLobbyShipSkin( ref int skinType )
	{
		PlayerInfo player;
		// Returns -1 when there is no record under m_OurID.
		skinType = m_PlayerInfoList.TryGetValue( m_OurID, out player ) ? player.SelectedShipSkin : -1;
	}

	void OnGetLobbyWeaponSkin( ref int skinType )
	{
		PlayerInfo player;
		skinType = m_PlayerInfoList.TryGetValue( m_OurID, out player ) ? player.SelectedWeaponSkin : -1;
	}

	void OnGetLobbyAvatarSkin( ref int skinType )
	{
		PlayerInfo player;
		skinType = m_PlayerInfoList.TryGetValue( m_OurID, out player ) ? player.SelectedAvatarSkin : -1;
	}

	void OnGetLobbyAvatarType( ref int avatarType )
	{
		avatarType = -1;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.IsLocalPlayer)
			{
				avatarType = playerInfo.SelectedAvatar;
				break;
			}
		}
	}
	
	void OnSetUserOpType( ref int opType, ref int slot )
	{
		SendSelectOp( opType, slot );
	}

	void OnSetUserBoostType( ref int boostType, ref int slot )
	{
		SendSelectBoost( boostType, slot );
	}
	
	void OnSetUserTech( ref string techLoadout )
	{
		// Null or empty loadouts are ignored and do not replace m_TechSelection.
		if (techLoadout != null && techLoadout.Length > 0)
		{
			SendSelectTech( techLoadout );
		}
	}

	void OnGetShipSelection( ref int type, ref bool selected, ref bool localPlayer )
	{
		// selected is true if anyone on our team has this ship, and localPlayer is true if one of
		// them is us. Example: a teammate alone on ship 3 gives true and false for type 3.
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.Team == m_OurTeam)
			{
				if (playerInfo.SelectedShip == type)
				{
					selected = true;
					localPlayer |= playerInfo.IsLocalPlayer;
				}
			}
		}
	}
	
	void OnGetWeaponSelection( ref int type, ref bool selected, ref bool localPlayer )
	{
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.Team == m_OurTeam)
			{
				if (playerInfo.SelectedWeapon == type)
				{
					selected = true;
					localPlayer |= playerInfo.IsLocalPlayer;
				}
			}
		}
	}

	void OnGetAvatarSelection( ref int type, ref bool selected, ref bool localPlayer )
	{
		selected = false;
		localPlayer = false;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if (playerInfo.Team == m_OurTeam)
			{
				if (playerInfo.SelectedAvatar == type)
				{
					selected = true;
					localPlayer |= playerInfo.IsLocalPlayer;
				}
			}
		}
	}
	
	void OnRequestDisconnectFromLobby()
	{
		// Offline, the pending ready is cancelled and offline mode ends. Online, the server is
		// asked to drop us from the queue. Neither path closes the connection.
		if (OfflineManager.IsOfflineMode())
		{
			CancelOfflineReadyStatus();
			RoomChange( false );
			QueueChange( false );
			OfflineManager.SetOfflineMode(false);
		}
		else if ( IsConnected() )
		{
			// NOTE: This is used in multiple circumstances that are not really handled here, like rejoining from a disconnect and such
			RPCtoLobby( "ClientLeaveQueue" );
			RoomChange( false );
			QueueChange( false );
		}
	}

	void OnChatInputEntered( ref string message )
	{
		SendRoomChat(message);
	}

	void OnSetReadyForMatch( ref bool ready )
	{
		// A false value is ignored. Offline, unready happens only through
		// CancelOfflineReadyStatus.
		if (ready)
		{
			SendReady();
		}
	}

	void OnGetFreeShipList( ref HashSet<int> optionIDs )
	{
		// Ships are handed out as a new set on every call.
		optionIDs = new HashSet<int>();
		for (int i = 0; i < m_AvailableShips.Count; ++i)
		{
			optionIDs.Add(m_AvailableShips[i]);
		}
	}
	
	void OnGetFreeWeaponList( ref HashSet<int> optionIDs )
	{
		// Weapons and avatars hand out the stored set itself, so a caller's changes show up here
		// until the set is rebuilt.
		optionIDs = m_AvailableWeapons;
	}

	void OnGetFreeAvatarList( ref HashSet<int> optionIDs )
	{
		optionIDs = m_AvailableAvatars;
	}

	void OnMadePurchase( ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result )
	{
		if ( response == EndGamesAPI.PurchaseResponse.SUCCESS )
		{
			SendLobbyPurchaseNotification();
		}
	}

	void OnCombineTierResponse( ref QuavaVoAPIModels.CombineTierResponse response, ref long endAccountID, ref int optionID, ref int parentID )
	{
		if ( response.success )
		{
			SendLobbyPurchaseNotification();
		}
	}

	public static void ClearLocalPlayerSettings()
	{
		// Declared static so it can run without a lobby instance. A listener must supply the
		// offline player node, and every perk and boost slot is replaced with a fresh default.
		sm_OfflinePlayerList = null;
		Messenger.BroadcastToAllListeners("NewSceneLoading");
        
		PlayerNode localPlayerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref localPlayerNode );
		for (int i = 0; i < localPlayerNode.m_Perks.Length; ++i)
		{
			localPlayerNode.m_Perks[i] = new PlayerNode.PerkData();
		}
		for (int i = 0; i < localPlayerNode.m_Boosts.Length; ++i )
		{
			localPlayerNode.m_Boosts[i] = new PlayerNode.BoostData();
		}
	}

	public static void ResetLocalPlayerLevels()
	{
		PlayerNode localPlayerNode = null;
		// Unlike ClearLocalPlayerSettings, this tolerates a missing node and then does nothing.
		Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref localPlayerNode );

		// This resets perks, boosts, currency and shop level arrays, housekeeping that clear out the level if we've just leveled up, and attributes
		if (null != localPlayerNode)
		{
			localPlayerNode.ResetLoadoutLevels();
			localPlayerNode.Metrics.Level = 1;
			localPlayerNode.Metrics.XpEarned = 0;
			localPlayerNode.Metrics.Totals = new MetricsManager.MetricsData();
			localPlayerNode.Metrics.CurrentLevelTotals = new MetricsManager.MetricsData();
			localPlayerNode.Metrics.UnlockedAchievements = new Dictionary<string, MetricsManager.UnlockedAchievement>();

			// Since this comes from a player node that is not on a player's character (like queue offline start) we need to reset player attributes and modifiers, since there's no easy way to rebuild cleanly otherwise
			if ( null != localPlayerNode.m_SpawnedObject && null != localPlayerNode.m_SpawnedObject.m_ShipInstance )
			{
				Messenger<PlayerNode>.Broadcast( localPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject, "RestoreStats", ref localPlayerNode, true );
			}
		}
	}

	void OnRequestJoinOfflineQueue()
	{
		// Offline mode is switched on first, so every Send call below stays local.
		OfflineManager.SetOfflineMode(true);
		bool isAdventure = !string.IsNullOrEmpty( GlobalSettings.sAdventureMapName );
		// An adventure in act 0 with more than one required option skips character select and
		// starts the match near the end of this method.
		bool useForgeChestLoadout = ( isAdventure && GlobalSettings.sAdventureAct == 0 && ( null != GlobalSettings.sAdventureRequiredOptions ) && ( GlobalSettings.sAdventureRequiredOptions.Length > 1 ) );

		ClearLocalPlayerSettings();
		Messenger.BroadcastToAllListeners( MsgKeys.JoinedLobbyQueue );
		QuavaVoAPIModels.UserRecord userInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);
        // Resets to the offline ID 0 and an unknown team, so AddPlayer below marks us local and
        // sets m_OurTeam.
        m_OurID = 0;
        m_OurTeam = -1;
        m_PlayerInfoList.Clear();

		// Offline, the free lists are all options marked AutoSet.
		BuildAvailableSelectionList( "ship", out m_AvailableShips );
		BuildAvailableSelectionList( "weapon", out m_AvailableWeapons );
		BuildAvailableSelectionList( "avatar", out m_AvailableAvatars );

        m_InQueue = false;
		// Skipped in the forge-chest case. The Send calls below still work there, because the
		// offline path does not check room flags.
		if ( !useForgeChestLoadout )
		{
	        MainMenuManager.Menu menu = MainMenuManager.Menu.CharacterSelect;
	        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners( MsgKeys.DisplayMenu, ref menu );
	        RoomChange( true );
	        PreRoomChange( true );
		}
        
        int[] perks = new int[] { -1, -1 };
        int[] boosts = new int[] { -1, -1 };

		// Tutorials always use team 0. Otherwise the team is 0 or 1 at random, because the int
		// upper bound is excluded.
		int teamId = (TutorialManager.IsTutorialActive() ? 0 : UnityEngine.Random.Range( 0, 2 ));

		// Joins with no ship, weapon, avatar or skins chosen, not ready, and with zero mastery and
		// tier. The name falls back to "Anonymous" without user info.
		AddPlayer(m_OurID, (null == userInfo ? "Anonymous" : userInfo.Handle), false, -1, -1, -1, -1, -1, -1, perks, boosts, teamId, (0), (0), (0));
		SelectDefaultAvatar();

		// If we're in Adventure mode, we need to select the ship / weapon options as specified by the tree
		if ( isAdventure && null != GlobalSettings.sAdventureRequiredOptions && GlobalSettings.sAdventureRequiredOptions.Length > 0 )
		{
			// Each required option is turned into an index and sent through the lobby set keys,
			// which this object handles itself. Options that are neither ship nor weapon, or that
			// are unknown, are skipped.
			for ( int i = 0; i < GlobalSettings.sAdventureRequiredOptions.Length; ++i )
			{
				int index = 0;
				QuavaVoAPIModels.Option option;
				if ( EndGamesAPIUtilities.GetOption( GlobalSettings.sAdventureRequiredOptions[i], out option, ENDGames.Localization.Locale.xx ) )
				{
					if ( option.Type == "ship" )
					{
						Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIndexFromID, ref option.OptionID, ref index );
						Messenger<int>.BroadcastToAllListeners( "SetLobbyShipType", ref index );
					}
					else if ( option.Type == "weapon" )
					{
						Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIndexFromID, ref option.OptionID, ref index );
						Messenger<int>.BroadcastToAllListeners( "SetLobbyWeaponType", ref index );
					}
				}
			}
		}

		if ( useForgeChestLoadout )
		{
			// Runs synchronously here, after the required ship and weapon have been applied.
			BeginOfflineMatch();
		}

		UIPanel menuPanel = null;
		MainMenuManager.Menu menuType = MainMenuManager.Menu.MapVote;
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners( "GetPanelFromMainMenu", ref menuType, ref menuPanel );
		bool showMapVotePanel = OfflineManager.IsOfflineMode();
		// Only plain offline battles offer a map choice. A single available map is picked
		// directly, and more than one opens the SinglePlayer vote panel.
		if (showMapVotePanel && !TutorialManager.IsTutorialActive() && string.IsNullOrEmpty( GlobalSettings.sAdventureMapName ) )
		{
			QuavaVoAPIModels.Option[] levels = Utilities.GetMapList(false);
			if (levels.Length == 1)
			{
				int mapOptionID = levels[0].OptionID;
				Messenger<int>.BroadcastToAllListeners( "SinglePlayerMapSelected", ref mapOptionID );
			}
			else
			{
				string queueType = "SinglePlayer";
				Messenger<bool, string>.BroadcastToAllListeners("ShowMapVotePanel", ref showMapVotePanel, ref queueType );
			}
		}

		Messenger.BroadcastToAllListeners( "DoAutoSelectBoost" );
	}

	void OnMapSelected(ref int selectedMapID)
	{
		m_SinglePlayerZoneName = Utilities.GetZoneMapNameByID(selectedMapID);
		Messenger<int>.BroadcastToAllListeners("NextMapUpdated", ref selectedMapID);

		// Set the ship if Singleplayer ARAM mode. Might change this into its own callback later.
		int lastShip = -1;
		QuavaVoAPIModels.Option option;
		if (EndGamesAPIUtilities.GetOption(selectedMapID, out option, ENDGames.Localization.Locale.xx) && option.HasExtra("rndship"))
		{
			// Maps with the rndship extra reuse the stored random ship if there is one, or roll a
			// new one. Other maps send -1, which OnSetLobbyShipType ignores.
			lastShip = (m_CurrentSinglePlayerARAMOptionIndex != -1 ? m_CurrentSinglePlayerARAMOptionIndex : GetRandomShipIndex());
		}
		Messenger<int>.BroadcastToAllListeners( "SetLobbyShipType", ref lastShip );
	}

	int GetRandomShipIndex(int lastSelected = -1)
	{
		// Builds a weighted pool of ship IDs from those that are free, owned at any tier, or
		// allowed in dev builds. It returns a random ship index other than lastSelected, or -1.
		List<int> optionIds = new List<int>();
		AddUnlockedShips(ref optionIds);
		int numIds = optionIds.Count;

		List<int> possible = new List<int>();
		// Weigh the chances of selection depending on purchase options
		for (int i = 0; i < numIds; ++i)
		{
			int id = optionIds[i];
			QuavaVoAPIModels.UserOption option = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref id, ref option);
			if (option == null) continue;

			// Each ship ID is added once per unit of its user option count, and ships with no
			// account data add nothing. Example: counts of 1 and 2 give [A, B, B], so B comes up
			// two times in three.
			for (int j = 0; j < option.Count; ++j)
			{
				possible.Add(id);
			}

			// Check the Buy To Unlock designation and give a weight to the chance to select ship
			QuavaVoAPIModels.UserOption trial = null;
			// Child options under these two IDs add their own counts as extra weight for the same
			// ship.
			if (option.Children != null && option.Children.TryGetValue(5611, out trial))
			{
				for (int j = 0; j < trial.Count; ++j)
				{
					possible.Add(id);
				}
			}

			// Check the sale designation and give a weight to the chance to select ship
			trial = null;
			if (option.Children != null && option.Children.TryGetValue(5612, out trial))
			{
				for (int j = 0; j < trial.Count; ++j)
				{
					possible.Add(id);
				}
			}
		}

		int numPossible = possible.Count;

		// Draws up to numPossible times looking for an index other than lastSelected. An empty
		// pool, or one where only lastSelected comes up, returns -1. A successful pick is also
		// stored as the current offline random-ship choice.
		for (int i = 0; i < numPossible; ++i)
		{
			int index = UnityEngine.Random.Range(0, numPossible);
			int option = -1;
			int actualId = possible[index];
			Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIndexFromID, ref actualId, ref option );
			if (option != lastSelected)
			{
				m_CurrentSinglePlayerARAMOptionIndex = option;
				return option;
			}
		}

		return -1;
	}

	void BuildAvailableSelectionList( string type, out HashSet<int> list )
	{
		// A listener must fill options for the type, because the loop reads it without a null
		// check.
		list = new HashSet<int>();
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners( "DrameLor:GetOptionsByType", ref type, ref options );
		foreach (QuavaVoAPIModels.Option option in options.Values)
		{
			if (option.AutoSet)
			{
				list.Add(option.OptionID);
			}
		}
	}

	void BuildAvailableSelectionList( string type, out List<int> list )
	{
		// Same as the set version, but fills the List form that m_AvailableShips uses.
		list = new List<int>();
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners( "DrameLor:GetOptionsByType", ref type, ref options );
		foreach (QuavaVoAPIModels.Option option in options.Values)
		{
			// Only allow "free" ships
			if (option.AutoSet)
			{
				list.Add(option.OptionID);
			}
		}
	}

	void AddUnlockedShips(ref List<int> list)
	{
		string ship = "ship";
		Dictionary<int, QuavaVoAPIModels.Option> options = null;
		Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners( "DrameLor:GetOptionsByType", ref ship, ref options );
		foreach (QuavaVoAPIModels.Option option in options.Values)
		{
			// Skips hideAlways options. Keeps free ships, ships owned at any tier, and every other
			// ship in dev builds.
			if (!option.HasExtra("hideAlways") && (option.AutoSet || EndGamesAPIUtilities.HasAnyTier(option.UserValues) || GlobalSettings.IsDev))
			{
				list.Add(option.OptionID);
			}
		}
	}

	void SelectDefaultAvatar()
	{
		// Load last used avatar
		int avatarIndex = GlobalSettings.GetLastUsedAvatar();
		if ( avatarIndex > 0 ) // No need to check index 0 since its free
		{
			int avatarOptionID = -1;
			Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetAvatarIDFromIndex, ref avatarIndex, ref avatarOptionID );
			// An index above 0 that the account no longer owns falls back to 0.
			if ( !EndGamesAPIUtilities.GetHasOption( avatarOptionID ) )
			{
				avatarIndex = 0; // Backup reset to default in case they removed a purchased avatar
			}
		}
		// SendSelectAvatar acts only offline or in a room or pre-room. Anywhere else this call has
		// no effect.
		SendSelectAvatar( avatarIndex );
	}

	void OnRequestInviteToParty( ref long accountID )
	{
		if (m_SentLogin && IsConnected())
		{
			DateTime last;
			// Example: inviting the same account again after 4 s shows the wait dialog, while
			// after 11 s the invite goes out. The time is recorded only when an invite is actually
			// sent.
			if (m_TeamRequests.TryGetValue(accountID, out last))
			{
				// Check to see if enough time has elapsed since the last time we requested an invite. If not, alert the user
				if ((DateTime.UtcNow - last).TotalSeconds < 10.0)
				{
					DialogOK( LocalizationManager.Translate("Error_Youneedtowaitafewseconds"), string.Empty, string.Empty );
					return;
				}
			}

			RPCtoLobby( "PartyInvite", accountID );
			m_TeamRequests[accountID] = DateTime.UtcNow;
		}
		else
		{
			DialogOK( LocalizationManager.Translate("Error_Thegamemustbeconnectedtotheserver"), string.Empty, string.Empty );
		}
	}

	void OnRequestLeaveParty()
	{
		if (m_InParty)
		{
			// Online, local party state is left for the PartyLeave RPC handler to clear. Without a
			// connection, it is cleared at once.
			if ( m_SentLogin && IsConnected() )
			{
				RPCtoLobby( "PartyLeave" );
			}
			else
			{
				PartyChange( false );
			}
		}
	}

	void OnRequestLobbyPlayerStatus(ref long accountID)
	{
		// Non-positive IDs, or no login, get an immediate answer of offline and not invitable,
		// through the same LobbyPlayerStatus key that the server reply uses.
		if ( accountID > 0 && m_SentLogin && IsConnected() )
		{
			RPCtoLobby( "PlayerStatus", accountID );
		}
		else
		{
			// Invalid player status; returning an offline result immediately
			bool online = false;
			bool canBeInvited = false;
			string platformUserID = null;
			string handle = null;
			Messenger<long, bool, bool, string, string>.BroadcastToAllListeners( "LobbyPlayerStatus", ref accountID, ref online, ref canBeInvited, ref platformUserID, ref handle);
		}
	}

	void OnRequestLobbyPlayerStatus(ref string platformUserID)
	{
		// The platform-ID form answers invalid requests with account ID -1 and a null handle.
		if ( !string.IsNullOrEmpty(platformUserID) && m_SentLogin && IsConnected() )
		{
			RPCtoLobby( "PlayerStatusByPlatformID", platformUserID, PlatformExtraInfo.GetPlatform(true) );
		}
		else
		{
			// Invalid player status; returning an offline result immediately
			bool online = false;
			bool canBeInvited = false;
			long accountID = -1;
			string handle = null;
			Messenger<long, bool, bool, string, string>.BroadcastToAllListeners( "LobbyPlayerStatus", ref accountID, ref online, ref canBeInvited, ref platformUserID, ref handle);
		}
	}

	void OnGetIsInLobby(ref bool inLobby)
	{
		// Reports the room flag, not the connection state.
		inLobby = m_InRoom;
	}

	void OnGetIsInQueue(ref bool inQueue)
	{
		inQueue = m_InQueue;
	}

	void OnGetIsInParty(ref bool inParty)
	{
		inParty = m_InParty;
	}

	void OnGetIsPlayerInParty(ref long accountID, ref bool inParty)
	{
		// Matches Uid on every stored record, so players in a room or pre-room count as well.
		inParty = false;
		foreach (PlayerInfo playerInfo in m_PlayerInfoList.Values)
		{
			if ( playerInfo.Uid == accountID )
			{
				inParty = true;
				break;
			}
		}
	}

	// This is used to build the right string for the server to send to the stats server on match request
	int GetLocalMastery_Ship(int type)
	{
		// Returns -1 when the index maps to no ship ID.
		int ship = -1;
		Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetShipIDFromIndex, ref type, ref ship );

		return (ship >= 0 ? EndGamesAPIUtilities.GetMasteryLevel(ship) : -1);
	}

	int GetLocalMastery_Weapon(int type)
	{
		int weapon = -1;
		Messenger<int, int>.BroadcastToAllListeners( MsgKeys.GetWeaponIDFromIndex, ref type, ref weapon );
		
		return (weapon >= 0 ? EndGamesAPIUtilities.GetMasteryLevel(weapon) : -1);
	}

	int GetLocalMastery_Avatar(int type)
	{
		// Should avatars get mastery levels?
		return 0;
	}

	void OnGetCurrentQueueType(ref NetworkLobbyBase.MatchTypes queueType)
	{
		queueType = m_CurrentQueueType;
	}

	void OnBanPlayer(ref long endAccountID)
	{
		// Banning and kicking send the same RPC.
		RPCtoLobby( "KickByEndAccountID", endAccountID );
	}

	void OnKickPlayer(ref long endAccountID)
	{
		RPCtoLobby( "KickByEndAccountID", endAccountID );
	}

	void OnBeginOfflineMatchImmediate()
	{
		if (OfflineManager.IsOfflineMode())
		{
			// Scheduled rather than called directly, so CancelInvoke in CancelOfflineReadyStatus
			// can still stop it.
			Invoke("BeginOfflineMatch", 0f);
		}
		else
		{
			Debug.LogWarning("Can't begin offline match without being in offline mode!");
		}
	}

	void OnGetLobbyCountdownTimerStatus(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		ImminentLaunch = m_RoomTimerImminentLaunch;
		Active = m_RoomTimerActive;
		if (Active)
		{
			// Ages the snapshot by scaled game time. Example: 30 s reported at Time.time 100 gives
			// 18 at 112 and 0 from 130 on.
			TimeRemaining = Mathf.Max(0f, m_RoomTimerRemainingAtLastUpdate - (Time.time - m_RoomTimerLastUpdate));
		}
		else
		{
			TimeRemaining = 0f;
		}
	}

	void OnARAMRerollToServer()
	{
		RPCtoLobby( "PlayerRerolled" );
	}

	void OnARAMRerollToSinglePlayer(ref int shipIndex, ref int lastSelected)
	{
		shipIndex = GetRandomShipIndex(lastSelected);
	}

	void OnMapPrefsChanged()
	{
		// Preferences changed outside a pre-room are sent with the next queue join instead.
		if ( m_SentLogin && IsConnected() && m_InPreRoom )
		{
			RPCtoLobby( "MapPreferencesChanged", GlobalSettings.GetMapPreferencesString() );
		}
	}

	void OnPressedDragonPreselect()
	{
		// Each press flips the flag, which is read at the next queue join.
		m_IsPreselectingDragon = !m_IsPreselectingDragon;
	}

	void OnPressedWeaponPreselect()
	{
		m_IsPreselectingWeapon = !m_IsPreselectingWeapon;
	}

	void OnIgnorePlayerChat(ref long endIDToIgnore)
	{
		long localAccountID = -1;
		Messenger<long>.BroadcastToAllListeners( "DrameLor:GetLocalAccountID", ref localAccountID );

		// Our own account and non-positive IDs are not added.
		if (endIDToIgnore > 0 && endIDToIgnore != localAccountID)
		{
			m_IgnoredPlayers.Add(endIDToIgnore);
		}
	}



	void OnRequestCurrentForgeLoadout( ref int weaponID )
	{
		// Forge requests need login and a live connection. Otherwise they are dropped without
		// notice.
		if ( m_SentLogin && IsConnected() )
		{
			UnityEngine.Debug.Log( "Requesting Current Forge Loadout (" + weaponID + ")" );
			RPCtoLobby( "RequestForgeLoadout", weaponID );
		}
	}

	void OnRequestUpgradeForgeElement( ref int weaponID, ref string forgeElement )
	{
		if ( m_SentLogin && IsConnected() )
		{
			UnityEngine.Debug.Log( "Requesting Upgrade Forge Element (" + weaponID + "): " + forgeElement );
			RPCtoLobby( "RequestUpgradeForgeElement", weaponID, forgeElement );
		}
	}

	void OnRequestFinishForgeElement( ref int weaponID, ref string forgeElement )
	{
		if ( m_SentLogin && IsConnected() )
		{
			UnityEngine.Debug.Log( "Requesting Finish Forge Element (" + weaponID + "): " + forgeElement );
			RPCtoLobby( "RequestFinishForgeElement", weaponID, forgeElement );
		}
	}

	void OnRequestForgeCombine( ref int weaponOptionID )
	{
		long localPlayerID = -1;
		Messenger<long>.BroadcastToAllListeners( "DrameLor:GetLocalAccountID", ref localPlayerID );
		// Combine and auto-forge also need a local account ID from a listener, and the request is
		// skipped when that ID is -1.
		if ( m_SentLogin && IsConnected() && ( -1 != localPlayerID ) )
		{
			UnityEngine.Debug.Log( "Requesting Forge Combine Weapon (" + weaponOptionID + ")" );
			RPCtoLobby( "CompleteForgeByCombine", localPlayerID, weaponOptionID );
		}
	}

	void OnRequestAutoForge( ref int weaponOptionID )
	{
		long localPlayerID = -1;
		Messenger<long>.BroadcastToAllListeners( "DrameLor:GetLocalAccountID", ref localPlayerID );
		if ( m_SentLogin && IsConnected() && ( -1 != localPlayerID ) )
		{
			UnityEngine.Debug.Log( "Requesting Auto Forge Weapon (" + weaponOptionID + ")" );
			RPCtoLobby( "CompleteAutoForge", localPlayerID, weaponOptionID );
		}
	}



	[RPC]
	void ForgeLoadout( int weaponID, string loadout )
	{
		UnityEngine.Debug.Log( "Received Forge Loadout (" + weaponID + "): " + loadout );
		ForgeLoadout currentLoadout = new ForgeLoadout();
		// Parses the server form and re-serializes it in the local string form before storing it.
		currentLoadout.FromStringServer( loadout );
		loadout = currentLoadout.ToString();

		// Update our local option list
		long localAccountID = -1;
		Messenger<long, int, string>.BroadcastToAllListeners( "DrameLor:UpdateForgeLoadoutLocal", ref localAccountID, ref weaponID, ref loadout );

		// Notify the Forge about the new information if this weapon is currently active
		if ( weaponID == ForgeManager.ActiveWeaponID )
		{
			Messenger<ForgeLoadout>.BroadcastToAllListeners( "SetCurrentForgeLoadout", ref currentLoadout );
		}
	}

	[RPC]
	void ForgeRequiresVisit( int[] weaponsRequiringAttention )
	{
		for ( int i = 0; i < weaponsRequiringAttention.Length; ++i )
		{
			UnityEngine.Debug.Log( "Weapon (" + weaponsRequiringAttention[i] + ") requires Forge Attention!" );
		}
		Messenger<int[]>.BroadcastToAllListeners( "SetForgeRequiresVisitList", ref weaponsRequiringAttention );
	}

	[RPC]
	void ForgeDelta( int optionID, string[] modifiedElements )
	{
		long playerAccountID = -1;
		string weaponForgeLoadout = string.Empty;
		// Loads the stored loadout for this weapon, applies each changed element, and saves the
		// result back.
		Messenger<long, int, string>.BroadcastToAllListeners( "DrameLor:GetUserForgeLoadout", ref playerAccountID, ref optionID, ref weaponForgeLoadout );
		ForgeLoadout currentLoadout = new ForgeLoadout( weaponForgeLoadout );
		for ( int i = 0; i < modifiedElements.Length; ++i )
		{
			// Each element is either key or key:value, and a bare key clears that entry. Only the
			// first two colon-separated parts are used.
			string[] element = modifiedElements[i].Split( ':' );
			if ( element.Length == 0 ) continue;

			if ( element.Length > 1 )
			{
				// A value starting with '1' has its text from index 2 onward parsed as a tick
				// offset and turned into an absolute time. Example: "k:1/600000000" becomes "k:1/"
				// plus the current UTC ticks plus 600000000, which is 60 s ahead. The rewritten
				// text also replaces the array entry broadcast below.
				if ( ( element[1].Length > 0 ) && ( element[1][0] == '1' ) )
				{
					element[1] = "1/" + ( DateTime.UtcNow.Ticks + long.Parse( element[1].Substring( 2 ) ) );
					modifiedElements[i] = element[0] + ":" + element[1];
				}
				currentLoadout.Entries[element[0]] = element[1];
			}
			else
			{
				currentLoadout.Entries[element[0]] = string.Empty;
			}

			Messenger<string>.BroadcastToAllListeners( "QueueForgeElementChange", ref modifiedElements[i] );
		}

		// Entries not listed in the delta keep their stored values.
		weaponForgeLoadout = currentLoadout.ToString();
		Messenger<long, int, string>.BroadcastToAllListeners( "DrameLor:UpdateForgeLoadoutLocal", ref playerAccountID, ref optionID, ref weaponForgeLoadout );
	}

	[RPC]
	void ForgeReward()
	{
		// Reloads the account's options after a 2 s delay. The method is found by name.
		Invoke( "DelayedReloadAccount", 2.0f );
	}

	[RPC]
	void ForgeUnlocks(string unlocks)
	{
		// Expects a JSON object whose string keys map to integer values.
		Dictionary<string, int> itemUnlocks = JsonWrapper.Deserialize<Dictionary<string, int>>(unlocks);
		Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowForgeItemsUnlocked", ref itemUnlocks);
	}

	[RPC]
	void ReloadUserOptions()
	{
		Invoke( "DelayedReloadAccount", 2.0f );
	}

	void DelayedReloadAccount()
	{
		long localPlayerId = -1L;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref localPlayerId);
		// Only the Options part of the account is requested.
		var flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
		flags.Options = true;
		Messenger<long, QuavaVoAPIModels.LoadAccountFlags>.BroadcastToAllListeners( "DrameLor:LoadAccount", ref localPlayerId, ref flags );
	}
	
	void AutoSelectWeaponSkin( int weaponID )
	{
		// weaponID is a weapon index here, as passed from SendSelectWeapon.
		if ( ( weaponID < 0 ) || ( null == m_ForgeDefinition ) ) return;
        
		//auto select skin
		int skinindex = -1;
		PlayerShipListUI.SShipInfo info = null;
		Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners( MsgKeys.GetWeaponInfoFromIndex, ref weaponID, ref info);
		// Determine the index of the Forge skin
		if ( ( null != info ) && ( null != info.skinInfo ) && ( info.skinInfo.Length > 0 ) )
		{
			// Finds the first skin entry that carries the marker option ID. If none is found, the
			// current skin stays.
			for (int i = 0; i < info.skinInfo.Length; ++i)
			{
				if (info.skinInfo[i].optionID == -99)
				{
					skinindex = i;
					break;
				}
			}
		}
		// If they don't have the forged skin, autoselect it. If they don't have a fully forged weapon, continue to use last selected skin.
		if ( skinindex >= 0 )
		{
			long localAccountID = -1;
			string weaponLoadoutString = string.Empty;
			Messenger<long, int, string>.BroadcastToAllListeners( "DrameLor:GetUserForgeLoadout", ref localAccountID, ref info.optionID, ref weaponLoadoutString );
			// The forge skin is applied only when the weapon's stored forge loadout is complete,
			// or when the debug flag forces it.
			if ( m_ForgeDefinition.m_DebugForceForgeSkins || m_ForgeDefinition.IsCompletelyForged( weaponLoadoutString ) )
			{
				SelectWSkin( m_OurID, skinindex );
			}
		}
	}

	[RPC]
	void GMV(bool enabled)
	{
		// Disabling wipes all cached vote state. Enabling only sets the flag, and GMVI fills in
		// the rest.
		if (!enabled)
		{
			m_GlobalMapVoteCurrentMap = -1;
			m_GlobalMapVoteCurrentChoices = new int[] { };
			m_GlobalMapVoteCurrentVotes = new int[] { };
			m_GlobalMapVoteTimeRemaining = 0.0f;
			m_GlobalMapVoteCurrentSelection = -1;
			m_GlobalMapVoteLastUpdateTime = 0.0f;
		}
		m_GlobalMapVoteEnabled = enabled;
		Messenger<bool>.BroadcastToAllListeners("GlobalMapVoteEnabled", ref enabled);
	}

	[RPC]
	void GMVI(int currentMap, int[] currentChoices, int[] currentVotes, float remainingTime)
	{
		// A map ID of 0 or below disables the vote.
		if (currentMap <= 0)
		{
			GMV(false);
			return;
		}

		// A new map resets our selection. When one vote map replaces another outside the Intro
		// menu state, a dialog names the new map, or gives a generic message if its option is
		// unknown.
		if (currentMap != m_GlobalMapVoteCurrentMap)
		{
			m_GlobalMapVoteCurrentSelection = -1;

			if (currentMap > 0 && m_GlobalMapVoteCurrentMap > 0)
			{
				MenuState gameState = MenuState.None;
				Messenger<MenuState>.BroadcastToAllListeners( "GetMenuState", ref gameState );
				if (gameState != MenuState.Intro)
				{
					QuavaVoAPIModels.Option mapOption;
					if (EndGamesAPIUtilities.GetOption(currentMap, out mapOption, ENDGames.Localization.Locale.xx))
					{
						DialogOK( LocalizationManager.Translate("UImainmenuassets_Newmapvotedis" , null, mapOption.Name), string.Empty, string.Empty);
					}
					else
					{
						DialogOK(LocalizationManager.Translate("UImainmenuassets_Newmapvoted"), string.Empty, string.Empty);
					}
				}
			}
		}

		m_GlobalMapVoteCurrentMap = currentMap;
		m_GlobalMapVoteCurrentChoices = currentChoices;
		m_GlobalMapVoteCurrentVotes = currentVotes;
		m_GlobalMapVoteTimeRemaining = remainingTime;
		// Stamped with realtimeSinceStartup, so replays subtract elapsed real time even when the
		// game time scale changes.
		m_GlobalMapVoteLastUpdateTime = Time.realtimeSinceStartup;
		m_GlobalMapVoteEnabled = true;
		bool enabled = true;
		Messenger<bool>.BroadcastToAllListeners("GlobalMapVoteEnabled", ref enabled);
		Messenger<int, int[], int[], float>.BroadcastToAllListeners("GlobalMapVoteInformation", ref currentMap, ref currentChoices, ref currentVotes, ref remainingTime);
	}

	[RPC]
	void GMVIs(int currentSelection)
	{
		m_GlobalMapVoteCurrentSelection = currentSelection;
		Messenger<int>.BroadcastToAllListeners("GlobalMapVoteCurrentSelection", ref currentSelection);
	}

	void OnRequestGlobalMapVoteInfo()
	{
		// Replays the cached state through the RPC handlers, with the same map as stored, so no
		// change dialog appears. Example: 20 s reported at 50 s gives 12 s when asked at 58 s.
		if (!m_GlobalMapVoteEnabled)
		{
			GMV(m_GlobalMapVoteEnabled);
		}
		else
		{
			float timeRemaining = Mathf.Max(0f, m_GlobalMapVoteTimeRemaining - (Time.realtimeSinceStartup - m_GlobalMapVoteLastUpdateTime));
			GMVI(m_GlobalMapVoteCurrentMap, m_GlobalMapVoteCurrentChoices, m_GlobalMapVoteCurrentVotes, timeRemaining);
			GMVIs(m_GlobalMapVoteCurrentSelection);
		}
	}

	void OnSendGlobalMapVote(ref int whichMap)
	{
		// The vote goes to the server only over a live connection.
		if (IsConnected())
		{
			RPCtoLobby("GMVv", whichMap);
		}

		// A vote of -1, or a vote made without a connection, clears our local selection at once.
		// Other votes appear once GMVIs arrives.
		if (whichMap == -1 || !IsConnected())
		{
			GMVIs(-1);
		}
	}
}
