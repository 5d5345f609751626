/*
 * Collects the string keys that components hand to Messenger to register listeners and to
 * broadcast; MobileObjectivePopup, for instance, registers on MobileObjectivePopupRequest. Each
 * key is a public static string field, neither const nor readonly, so any code can reassign it.
 * Reassigning one changes only what later reads of the field return, not strings already passed to
 * Messenger. Most values spell their field name exactly, but a few differ, so a sender using a
 * literal must copy the value rather than the field name.
 */
using System;

public class MsgKeys
{
/// <summary>
/// Has an empty body; every member is static, so an instance carries no state and the keys are read
/// through the type name.
/// </summary>
public MsgKeys()
{
   
}
    /// <summary>
    /// The value matches the field name, so the literal "SetAudioMuted" and this field yield the
    /// same key string.
    /// </summary>
    public static string SetAudioMuted = "SetAudioMuted";
    /// <summary>
    /// The value is "SetMuteMusic", not the field name, so code that writes the key as a literal
    /// must use that spelling to meet code that uses this field.
    /// </summary>
    public static string SetMusicMuted = "SetMuteMusic";
    public static string PlayBreathSound = "PlayBreathSound";

    public static string SetFullScreen = "SetFullScreen";
    public static string SetMouseMoveMode = "SetMouseMoveMode";
    public static string SetAlwaysFaceMouse = "SetAlwaysFaceMouse";
    public static string SetRightClickThrusts = "SetRightClickThrusts";
    /// <summary>
    /// Absolute and relative key controls are two distinct strings, so they name separate messages
    /// rather than one key carrying an argument.
    /// </summary>
    public static string SetAbsoluteKeyControls = "SetAbsoluteKeyControls";
    public static string SetRelativeKeyControls = "SetRelativeKeyControls";
    /// <summary>
    /// The Set and Get halves are separate keys, as with the full-screen-allowed pair below.
    /// </summary>
    public static string SetMobileControls = "SetMobileControls";
    public static string GetMobileControls = "GetMobileControls";
    public static string SetRenderQualityLevel = "SetRenderQualityLevel";
    /// <summary>
    /// SetIsFullScreenAllowed is a different string from SetFullScreen above, so the two never
    /// stand for the same message.
    /// </summary>
    public static string SetIsFullScreenAllowed = "SetIsFullScreenAllowed";
    public static string GetIsFullScreenAllowed = "GetIsFullScreenAllowed";
    /// <summary>
    /// ToggleOptions and HideOptions are separate keys; the toggle and the hide are not the same
    /// message.
    /// </summary>
    public static string ToggleOptions = "ToggleOptions";
    public static string HideOptions = "HideOptions";
    public static string SetChatLanguage = "SetChatLanguage";
    public static string ValueChanged = "ValueChanged";
    /// <summary>
    /// The Show and Hide banner keys are a pair of distinct strings.
    /// </summary>
    public static string ShowStatusBannerMessage = "ShowStatusBannerMessage";
    public static string HideStatusBannerMessage = "HideStatusBannerMessage";
    public static string GetIsTypingChatInput = "GetIsTypingChatInput";
    public static string ChatInputEntered = "ChatInputEntered";
    public static string ChatInputHasFocus = "ChatInputHasFocus";
    public static string LogChatEntryLine = "LogChatEntryLine";
    /// <summary>
    /// The capital F inside UnFadeAllMessages appears in both name and value, and string comparison
    /// in C# is case-sensitive by default, so a literal must match that casing.
    /// </summary>
    public static string UnFadeAllMessages = "UnFadeAllMessages";
    public static string HideAllMessages = "HideAllMessages";

    public static string GetMinimapCamera = "GetMinimapCamera";
    /// <summary>
    /// MoveNextTeamPOI and RequestMoveNextTeamPOI below are two different strings, so the request
    /// and the move are separate messages.
    /// </summary>
    public static string MoveNextTeamPOI = "MoveNextTeamPOI";

    //Star List support
    public static string RequestMoveNextTeamPOI = "RequestMoveNextTeamPOI";

    //UI support
    public static string DisplayMenu = "DisplayMenu";
    /// <summary>
    /// CreateMenu is a separate key from DisplayMenu, which is declared just above it.
    /// </summary>
    public static string CreateMenu = "CreateMenu";

    public static string GrayscalePOI = "GrayscalePOI";
    public static string UsePOIFollowerAudio = "UsePOIFollowerAudio";
    public static string BlurMenuBackground = "BlurMenuBackground";
    public static string OpenSendRequestMenu = "OpenSendRequestMenu";
    public static string PlayGoldCollectionFX = "PlayGoldCollectionFX";

    /// Loading hook
    public static string LoadingFinished = "LoadingFinished";

    //Version 2.0 UI msgs
    public static string FocusMenuPOI = "FocusMenuPOI";

    // HUD-related msg
    public static string SetupDragonForLordPanel = "SetupDragonForLordPanel";

    /// <summary>
    /// Mobile Objective Popup
    /// </summary>
    public static string MobileObjectivePopupRequest = "MobileObjectivePopupRequest";

    /// <summary>
    /// Mobile Ongoing Mission Indicators
    /// </summary>
    public static string MissionTimerUpdate = "MissionTimerUpdate";

    /// <summary>
    /// Mobile Click To Move Clothoid FX
    /// </summary>
    public static string UpdateClickToMovePosition = "UpdateClickToMovePosition";
    public static string UpdateTargetObject = "UpdateTargetObject";
    /// <summary>
    /// This value starts with the text of UpdateClickToMovePosition but is a longer, different
    /// string, so the two keys never equal each other.
    /// </summary>
    public static string UpdateClickToMovePositionArrived = "UpdateClickToMovePositionArrived";
    public static string MouseButtonReleased = "MouseButtonReleased";

    /// Level loading messages
    public static string GameModeLoaded = "GameModeLoaded";
    /// <summary>
    /// GetLocalTeam has a Set counterpart, SetLocalTeam, declared near the end of the class; they
    /// are separate keys with a matching stem.
    /// </summary>
    public static string GetLocalTeam = "GetLocalTeam";
    public static string LoadZoneForMatch = "LoadZoneForMatch";

    /// session time related adjustment
    public static string SetSpeedAdjust = "SetSpeedAdjust";
    public static string SetLockRotationFactor = "SetLockRotationFactor";//sets a value the the ship rotation factor is multiplied by should it be desired to slow rotation speed
    /// <summary>
    /// SetRotateAdjust is a separate key from SetLockRotationFactor above, just as SetSpeedAdjust
    /// is separate from SetLockThrustersFactor.
    /// </summary>
    public static string SetRotateAdjust = "SetRotateAdjust";            
    public static string SetLockThrustersFactor = "SetLockThrustersFactor";//sets a value the ship speed is multiplied by should it be desired to slow ship speed
    /// <summary>
    /// The three Disable keys are separate strings, each naming its own message.
    /// </summary>
    public static string DisableRotation = "DisableRotation";
    public static string DisableThrusters = "DisableThrusters";
    public static string DisableLoadout = "DisableLoadout";
    public static string SetAOEPulseAdjust = "SetAOEPulseAdjust";

    /// alert-related
    public static string Alert = "Alert";
    /// <summary>
    /// GetAlertByType is a key of its own, separate from Alert, not a variant of it.
    /// </summary>
    public static string GetAlertByType = "GetAlertByType";

    /// Pings and Radar
    public static string ShowPing = "ShowPing";
    public static string ShowPingFromWorldSpace = "ShowPingFromWorldSpace";

    /// player level-related
    public static string GetPlayerLevel = "GetPlayerLevel";
    public static string PlayerLevelUp = "PlayerLevelUp";
    public static string PreEnergyPoolDepleted = "PreEnergyPoolDepleted";// occurs when energy pool is out but right before respawned queue
    public static string EnergyPoolDepleted = "EnergyPoolDepleted";//occurs when energy pool is out and reapawn queue is finished
 

    /// player progression current experience points, research points and credits
    public static string AlterATOMs = "AlterATOMs";
    public static string AlterDepositedScrap = "AlterDepositedScrap";  // altered something
    public static string KillsScored = "KillsScored";
    public static string RewardTeamBounty = "RewardTeamBounty";

    /// object and player props invulnerability
    public static string SetInvulnerable = "SetInvulnerable";
    /// <summary>
    /// GetInvulnerable and GetDepotInvulnerable are distinct keys; of the three, only
    /// SetInvulnerable is a Set key.
    /// </summary>
    public static string GetInvulnerable = "GetInvulnerable";	
    public static string GetDepotInvulnerable = "GetDepotInvulnerable";

    // Coordinate relaying between two clients
    public static string TeamCoordinateReq = "TeamCoordinateReq";
    /// <summary>
    /// Req and Res are two distinct strings, so the request and the reply are different messages.
    /// </summary>
    public static string TeamCoordinateRes = "TeamCoordinateRes";

    /// <summary>
    /// PVP Specific Objectives St.
    /// </summary>
    public static string ShieldBatteryDestroyed = "ShieldBatteryDestroyed";
    /// <summary>
    /// Battery and emitter keys come in matched pairs through the next groups: Destroyed, Count,
    /// ByID, Created and Updated each exist once for each.
    /// </summary>
    public static string ShieldEmitterDestroyed = "ShieldEmitterDestroyed";

    //instance has gotten these up to date
    public static string GetShieldBatteryCount = "GetShieldBatteryCount";
    public static string GetShieldEmitterCount = "GetShieldEmitterCount";

    //instance list has gotten these up to date
    public static string GetShieldBatteryByID = "GetShieldBatteryByID";
    public static string GetShieldEmitterByID = "GetShieldEmitterByID";

    //instance list has updated these shield captures:
    public static string ShieldBatteryCreated = "ShieldBatteryCreated";
    public static string ShieldEmitterCreated = "ShieldEmitterCreated";

    //instance list has updated these numbers based on captures:
    public static string ShieldBatteryUpdated = "ShieldBatteryUpdated";
    public static string ShieldEmitterUpdated = "ShieldEmitterUpdated";

    //instance has all capitals down, mostly used by critical ship scripts
    public static string CapitalShieldsDown = "CapitalShieldsDown";
    
    //local player has had capital shields altered, emitter/battery modifications, etc
    public static string CapitalShieldsAltered = "CapitalShieldsAltered";
    /// <summary>
    /// GetCapitalShields, CapitalShieldsCreated and CapitalShieldsAltered are three distinct keys
    /// despite their shared stem.
    /// </summary>
    public static string GetCapitalShields = "GetCapitalShields";
    public static string CapitalShieldsCreated = "CapitalShieldsCreated";
    public static string PlaySpecialHitEffect = "PlaySpecialHitEffect";
    /// <summary>
    /// PVP Special Scenarios End
    /// </summary>

    /// PVP reward zone
    public static string GetWinningTeam = "GetWinningTeam";
    public static string SendMatchRewardResponse = "SendMatchRewardResponse";
    public static string DisplayRewardSelectPanel = "DisplayRewardSelectPanel";
    public static string DisplayMatchEndScoreboard = "DisplayMatchEndScoreboard";
    public static string DisplayVictoryOrDefeat = "DisplayVictoryOrDefeat";

    /// PVE-CaptureZoneAndPoints System
    public static string CapturePointUpdate = "CapturePointUpdate";
    /// <summary>
    /// RegisterCapturePoint and UnregisterCapturePoint are separate strings, as are
    /// CapturePointUpdate and CaptureStatusUpdate.
    /// </summary>
    public static string RegisterCapturePoint = "RegisterCapturePoint";
    public static string UnregisterCapturePoint = "UnregisterCapturePoint";
    public static string CaptureStatusUpdate = "CaptureStatusUpdate";
    public static string CapturePointCaptured = "CapturePointCaptured";


    //team colors and skin support
    public static string RotateCameraForTeam = "RotateCameraForTeam";
    /// <summary>
    /// SetCameraIsRotated and GetIsCameraRotated order their words differently; each must be
    /// matched exactly as written.
    /// </summary>
    public static string SetCameraIsRotated = "SetCameraIsRotated";
    public static string GetIsCameraRotated = "GetIsCameraRotated";

    /// Dragon Lord mode related 
    //implementation of static messages used to communicate board readiness, moves and turns
    public static string ToggleDragonLordMode = "ToggleDragonLordMode";
    public static string SetDragonLordModePosition = "SetDragonLordModePosition";
    public static string SetDragonLordModeNewTarget = "SetDragonLordModeNewTarget";
    public static string DragonLordModeTestTargetClick = "DragonLordModeTestTargetClick"; 

    //mobile forge system
    public static string SpawnForgeElement = "SpawnForgeElement";

    //act objective messages
    public static string DestroyedMissionObject = "DestroyedMissionObject";

    //debug and mobile dragon email sending messages
    public static string ShowDebugOptions = "ShowDebugOptions";
    public static string UpdateFPS = "UpdateFPS";
    public static string UpdateLatency = "UpdateLatency";

    //command processor for login api
    public static string GetLoginInfo = "GetLoginInfo";

	/// Battle API related stuff
	public static string IsConnectedToLobby = "IsConnectedToLobby";
	/// <summary>
	/// These connect and disconnect requests are distinct from the ConnectedToLobby and
	/// DisconnectedFromLobby keys declared further down.
	/// </summary>
	public static string RequestConnectToLobby = "RequestConnectToLobby";
	public static string RequestDisconnectFromLobby = "RequestDisconnectFromLobby";
	
    /// <summary>
    /// RequestJoinQueue and RequestJoinOfflineQueue are separate strings.
    /// </summary>
    public static string RequestJoinQueue = "RequestJoinQueue";
    public static string RequestJoinOfflineQueue = "RequestJoinOfflineQueue";
	/// <summary>
	/// RequestJoinPreRoom and JoinedPreRoom are different keys, so the request and the joined
	/// notice do not share a string.
	/// </summary>
	public static string RequestJoinPreRoom = "RequestJoinPreRoom";
	public static string RequestLeavePreRoom = "RequestLeavePreRoom";
    public static string JoinedPreRoom = "JoinedPreRoom";
	public static string SetReadyForMatch = "SetReadyForMatch";
	
	
	public static string ConnectedToLobby = "ConnectedToLobby";
	public static string DisconnectedFromLobby = "DisconnectedFromLobby";
	
	public static string JoinedLobbyQueue = "JoinedLobbyQueue";
	public static string CancelledLobbyQueue = "CancelledLobbyQueue";
	public static string JoinedLobbyRoom = "JoinedLobbyRoom";
	
	public static string PlayerAddedToTeam = "PlayerAddedToTeam";
	public static string PlayerRemovedFromTeam = "PlayerRemovedFromTeam";
	
	public static string LobbyPlayerUpdated = "LobbyPlayerUpdated";
	public static string LobbyQueueUpdated = "LobbyQueueUpdated";
	/// <summary>
	/// LobbyCountdownTimer and GetLobbyCountdownTimerStatus below are separate keys.
	/// </summary>
	public static string LobbyCountdownTimer = "LobbyCountdownTimer";
	public static string LobbyErrorStatus = "LobbyErrorStatus";
	
    public static string GetLobbyCountdownTimerStatus = "GetLobbyCountdownTimerStatus";


	/// <summary>
	/// The Free list keys cover ships, weapons and avatars, with one key each.
	/// </summary>
	public static string GetFreeShipList = "GetFreeShipList";
	public static string GetFreeWeaponList = "GetFreeWeaponList";
    public static string GetFreeAvatarList = "GetFreeAvatarList";
	
	/// <summary>
	/// SetUserShipType is a separate key from SetShipSelection; the Op, Boost and Tech keys below
	/// also use the SetUser prefix.
	/// </summary>
	public static string SetUserShipType	= "SetUserShipType";	
	public static string SetShipSelection	= "SetShipSelection";	
	public static string SetWeaponSelection	= "SetWeaponSelection";	
	public static string SetAvatarSelection	= "SetAvatarSelection";	
	
	/// <summary>
	/// These Get selection keys mirror the ship, weapon and avatar Set selection keys above, and
	/// each value equals its name.
	/// </summary>
	public static string GetShipSelection	= "GetShipSelection";	
	public static string GetWeaponSelection	= "GetWeaponSelection";	
    public static string GetAvatarSelection	= "GetAvatarSelection";	
	
	public static string SetUserOpType	= "SetUserOpType";	
    public static string SetOpsSelection = "SetOpsSelection";

    public static string SetUserBoostType = "SetUserBoostType";	
    /// <summary>
    /// The value is "SetBoostSelection", without the s in the field name, so a literal sender must
    /// use that singular spelling.
    /// </summary>
    public static string SetBoostsSelection = "SetBoostSelection";	

    /// <summary>
    /// No selection key for Tech is declared in this class, so SetUserTech has no partner.
    /// </summary>
    public static string SetUserTech = "SetUserTech";	


    public static string HtmlDialogOpened = "HtmlDialogOpened";
    public static string HtmlDialogClosed = "HtmlDialogClosed";

    /// <summary>
    /// BrowserBeforeClose and BrowserClose are distinct keys, each matched by its full string.
    /// </summary>
    public static string BrowserBeforeClose = "BrowserBeforeClose";
    public static string BrowserClose = "BrowserClose";
	
	// Website events	
	public static string RequestFriendStatus = "RequestFriendStatus";
	
	// 'Todo' related messages	
	public static string OpenInbox = "OpenInbox";
	public static string CloseInbox = "CloseInbox";
	public static string SocialInbox = "SocialInbox";
	public static string InboxCount = "InboxCount";
	
	public static string MissionComplete = "MissionComplete";
	public static string MissionUpdate = "MissionUpdate";
	public static string MissionAvailable = "MissionAvailable";
	public static string MissionSet = "MissionSet";
	
    /// <summary>
    /// Spawnable lookups are keyed separately from the plain GetShipFromID and GetShipFromIndex
    /// keys below.
    /// </summary>
    public static string GetShipSpawnableFromID = "GetShipSpawnableFromID";
    public static string GetShipSpawnableFromIndex = "GetShipSpawnableFromIndex";

    //PvP hangar new way of doing ships
    public static string GetShipFromID = "GetShipFromID";
    public static string GetShipFromIndex = "GetShipFromIndex";

    //PvP hangar ship info
    public static string GetShipInfoFromID = "GetShipInfoFromID";
    /// <summary>
    /// Ship, weapon and avatar each get the same seven lookup keys: FromID, FromIndex, InfoFromID,
    /// InfoFromIndex, IDFromIndex, IndexFromID and Count.
    /// </summary>
    public static string GetShipInfoFromIndex = "GetShipInfoFromIndex";
    public static string GetShipIDFromIndex = "GetShipIDFromIndex";
    public static string GetShipIndexFromID = "GetShipIndexFromID";
	public static string GetShipCount = "GetShipCount";

    public static string GetWeaponFromID = "GetWeaponFromID";
    public static string GetWeaponFromIndex = "GetWeaponFromIndex";

    public static string GetWeaponInfoFromID = "GetWeaponInfoFromID";
    public static string GetWeaponInfoFromIndex    = "GetWeaponInfoFromIndex";
    public static string GetWeaponIDFromIndex = "GetWeaponIDFromIndex";
    public static string GetWeaponIndexFromID = "GetWeaponIndexFromID";
	public static string GetWeaponCount = "GetWeaponCount";

    public static string GetAvatarFromID = "GetAvatarFromID";
    public static string GetAvatarFromIndex = "GetAvatarFromIndex";

    public static string GetAvatarInfoFromID = "GetAvatarInfoFromID";
    public static string GetAvatarInfoFromIndex = "GetAvatarInfoFromIndex";
    public static string GetAvatarIDFromIndex = "GetAvatarIDFromIndex";
    public static string GetAvatarIndexFromID = "GetAvatarIndexFromID";
	public static string GetAvatarCount = "GetAvatarCount";

	//Dragon Combiner
	public static string StartDragonCombiner = "StartDragonCombiner";
	/// <summary>
	/// StartDragonCombiner and EndDragonCombiner are a pair of distinct keys.
	/// </summary>
	public static string EndDragonCombiner = "EndDragonCombiner";

	//end tag stuff
	public static string ENDTagIsA = "ENDTagIsA";

	// Keys whose senders use the bare string; the DrameLor ones are the web API service's events.
	public static string APIGetOptionsByType = "DrameLor:GetOptionsByType";
	/// <summary>
	/// DrameLor_LoadFriendsComplete and LoadFriendsComplete hold the same string, so they are one
	/// key under two names; changing only one of the two values would split them.
	/// </summary>
	public static string DrameLor_LoadFriendsComplete = "DrameLor:LoadFriendsComplete";
	public static string LoadFriendsComplete = "DrameLor:LoadFriendsComplete";
	/// <summary>
	/// LoadOptionsComplete and PreloadComplete also carry the prefix in their values, although
	/// their field names do not.
	/// </summary>
	public static string LoadOptionsComplete = "DrameLor:LoadOptionsComplete";
	public static string PreloadComplete = "DrameLor:PreloadComplete";
	/// <summary>
	/// From here on, the values carry no prefix and each equals its field name.
	/// </summary>
	public static string GetAllFriendInfo = "GetAllFriendInfo";
	public static string LobbyPlayerStatus = "LobbyPlayerStatus";
	public static string OnGetAlreadyFriend = "OnGetAlreadyFriend";
	public static string PartyCreate = "PartyCreate";
	public static string RequestFriendRefresh = "RequestFriendRefresh";
	public static string SetFriendList = "SetFriendList";
	/// <summary>
	/// SetLoginInfo is the counterpart of GetLoginInfo, declared earlier; they are separate keys.
	/// </summary>
	public static string SetLoginInfo = "SetLoginInfo";
	/// <summary>
	/// AddRespawnTimeReduce and GetRespawnTimeReduction differ in stem as well as prefix, Reduce
	/// against Reduction, so each must be matched as written.
	/// </summary>
	public static string AddRespawnTimeReduce = "AddRespawnTimeReduce";
	public static string GetRespawnTimeReduction = "GetRespawnTimeReduction";
	public static string BringInActPanel = "BringInActPanel";
	public static string BringInActChallengePanel = "BringInActChallengePanel";
	public static string LoadGameScene = "LoadGameScene";
	public static string GlobalMapVoteEnabled = "GlobalMapVoteEnabled";
	public static string GlobalMapVoteInformation = "GlobalMapVoteInformation";
	public static string SendPingToTeam = "SendPingToTeam";
	public static string ChangeTeamTexture = "ChangeTeamTexture";
	public static string GetMaterialColor = "GetMaterialColor";
	public static string SetCapturingTeam = "SetCapturingTeam";
	public static string SetLocalTeam = "SetLocalTeam";
	public static string GetIsAnyRuneSlotEmpty = "GetIsAnyRuneSlotEmpty";
}
