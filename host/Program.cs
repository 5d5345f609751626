// The start: does the Unity player's part for one of the four programs and no more. It builds that program's first
// scene from the project's real classes (looked up by name, so a class whose file is not built yet is skipped and
// joins once it is), wires the inspector references a scene would hold, and runs the frame loop until
// Application.Quit or -frames N. The game reads its own arguments from the process command line.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

static class HostProgram
{
	// Each program's first scene: objects and their components, in the order they wake. "A|B" takes the first name found.
	static readonly Dictionary<string, (string name, string[] components)[]> s_scenes = new Dictionary<string, (string, string[])[]>
	{
		["client"] = new[]
		{
			("GlobalSettings", new[] { "GlobalSettings" }),
			("PlatformExtraInfo", new[] { "PlatformExtraInfo" }),
			// Steam (it removes itself on any other platform; `-platform STEAM` starts a Steam build).
			("Steamworks", new[] { "Steamworks" }),
			("PlayerShipList", new[] { "PlayerShipList" }),
			// The offline match's bots (NetworkLobby_Client.m_AIDefinitions).
			("AIPlayerDefinitions", new[] { "AIPlayerDefinitions" }),
			("EndGamesAPI", new[] { "EndGamesAPI|QuavaVoAPI", "JavaScriptCommunicator" }),
			("QuavaVoStartup", new[] { "QuavaVoStartup" }),
			("cInputInitializer", new[] { "cInputInitializer" }),
			("InputAdapter", new[] { "InputAdapter" }),
			("LocalizationManager", new[] { "LocalizationManager" }),
			("FriendsManager", new[] { "MakeSingleton", "FriendsManager" }),
			("ChallengeManager", new[] { "ChallengeManager" }),
			("MetricsAPI", new[] { "MetricsAPI" }),
			("NetworkLobby", new[] { "uLinkNetworkP2P|uLink.NetworkP2P", "NetworkLobbySettings", "NetworkLobby_Client" }),
			("SceneLoadHelper", new[] { "SceneLoadHelper" }),
			("ClientStartZone", new[] { "ClientStartZone" }),
			// The local player's node (LivesSpawner answers "GetOfflinePlayerNode"), which the offline queue resets and fills.
			("LivesSpawner", new[] { "LivesSpawner" }),
			("GameModeStartup", new[] { "GameModeStartup" }),
		},
		["server"] = new[]
		{
			("EndGamesAPI", new[] { "EndGamesAPI|QuavaVoAPI" }),
			("MetricsAPI", new[] { "MetricsAPI" }),
			("PlayerShipList", new[] { "PlayerShipList" }),
			("NetworkLobby", new[] { "uLinkNetworkP2P|uLink.NetworkP2P", "NetworkLobbySettings", "NetworkLobby_Server" }),
			("ServerSelectZone", new[] { "ServerSelectZone" }),
			("ServerStartup", new[] { "ServerStartup" }),
		},
		["lobby"] = new[]
		{
			("EndGamesAPI", new[] { "EndGamesAPI|QuavaVoAPI" }),
			("AMQP", new[] { "Melnetra.AMQP.AMQPManager|AMQPManager", "LobbyMQ" }),
			("PlayerShipList", new[] { "PlayerShipList" }),
			("AIPlayerDefinitions", new[] { "AIPlayerDefinitions" }),
			("ForgeDefinition", new[] { "ForgeDefinition" }),
			("NetworkLobby", new[] { "uLinkNetworkP2P|uLink.NetworkP2P", "NetworkLobbySettings", "NetworkLobby_Lobby" }),
		},
		["instancer"] = new[]
		{
			("AMQP", new[] { "Melnetra.AMQP.AMQPManager|AMQPManager", "InstancerMQ" }),
		},
	};

	// Each ship's SkinList: gamedata's skins of that ship, the ship's own option first (its default skin).
	static readonly Dictionary<int, int[]> s_shipSkins = new Dictionary<int, int[]> { [1] = new[] { 1, 20 }, [2] = new[] { 2, 21 }, [3] = new[] { 3 }, [4] = new[] { 4 } };
	// PlayerShipList's prefabs (assets outside the scene, blank placeholders: the project's own components, no art): gamedata's
	// ships, weapons and avatars in order, each SkinList naming its option. A ship holds what a player's ship needs to spawn
	// and its Hardpoints, its health (EnergyPool) and its Respawn; a weapon its Weapon.
	internal static readonly GameObject[] s_ships = Prefabs(new[] { "uLinkNetworkView|uLink.NetworkView", "UnityEngine.Rigidbody", "Thruster", "Spawnable", "NetworkHints", "Player", "Stats", "UnityEngine.SphereCollider", "Hardpoints", "EnergyPool", "Respawn" }, ("Ember", 1), ("Frost", 2), ("Storm", 3), ("Shadow", 4));
	internal static readonly GameObject[] s_weapons = Prefabs(new[] { "Weapon" }, ("Fireball", 6), ("Ice Lance", 7), ("Chain Lightning", 8));
	internal static readonly GameObject[] s_avatars = Prefabs(new string[0], ("Squire", 10), ("Knight", 11));
	// The bots' loadouts (AIPlayerDefinitions): each ship with a weapon, by their indices above.
	internal static readonly AIPlayerDefinitions.Def[] s_bots = { new AIPlayerDefinitions.Def { Name = "Ember", ShipType = 0, WeaponType = 0 },
		new AIPlayerDefinitions.Def { Name = "Frost", ShipType = 1, WeaponType = 1 }, new AIPlayerDefinitions.Def { Name = "Storm", ShipType = 2, WeaponType = 2 },
		new AIPlayerDefinitions.Def { Name = "Shadow", ShipType = 3, WeaponType = 0 } };
	internal static readonly AIPlayerSpawner.SSpawnable[] s_botSlots = Enumerable.Range(0, 5).Select(i => new AIPlayerSpawner.SSpawnable()).ToArray();
	// The forge (the lobby's ForgeDefinition and the forge screen's): gamedata's war marks are its elements, forged an hour
	// each; both forged earn a forge construct.
	internal static readonly ForgeDefinition.ElementDefinition[] s_forgeElements = { new ForgeDefinition.ElementDefinition { Name = "E1", OptionID = 127, Prereqs = new string[0] },
		new ForgeDefinition.ElementDefinition { Name = "E2", OptionID = 128, Prereqs = new string[0] } };
	internal static readonly ForgeDefinition.RewardDefinition[] s_forgeRewards = { new ForgeDefinition.RewardDefinition { Name = "R1", OptionID = 4343, RequiresAllPrereqs = true, Prereqs = new[] { "E1", "E2" } } };

	// The inspector values a real scene holds where the code can't work without them, set on every scene component
	// with that field (an enum by its member's name). The rest keep the serializer's defaults.
	internal static readonly Dictionary<string, (string field, object value)[]> s_inspector = new Dictionary<string, (string, object)[]>
	{
		// EndGamesAPI.Start loads a test account (the Nth copy running takes the Nth), then the options after it.
		// It preloads game info, options and the account (the code's REFRESH default loads none of them).
		// The client and server connect to the lobby on Start (m_AutoConnect; nothing else asks them to).
		// The first scene has no name here, so ClientStartZone names the start zone a match leaves to (NetworkObject's default).
		// The menu's daily rewards are the web API stand-in's daily option (190).
		// The test account's token signs its store, friends and promo-code requests; its options, AppSettings and handle
		// are saved to the account. QuavaVoStartup loads the menu scene once preload is done.
		["client"] = new (string, object)[] { ("m_TestEndAccountIDs", new[] { 1001, 1002, 1003, 1004 }), ("m_AutoConnect", true),
			("m_GameInfoLoading", "PRELOAD"), ("m_OptionsLoading", "PRELOAD"), ("m_UserLoading", "PRELOAD"),
			("m_UseZoneOverride", true), ("m_StartZoneOverride", "UI - Main Menu"), ("m_DailyRewardOptionID", 190),
			("m_TestUserToken", "test-token"), ("m_SaveUserOptionsRemotely", true), ("m_ScenesToPreload", new[] { "UI - Main Menu" }),
			("m_ChallengeList", Challenges()), ("m_LoadDefaultLoadout", false), ("m_ShipPrefabs", s_ships), ("m_WeaponPrefabs", s_weapons), ("m_AvatarPrefabs", s_avatars), ("m_Definitions", s_bots),
			("m_UIPanels", (Func<object>)MenuPanels) },
		// The server gives the web API its settings itself (SetApiHost, as the anonymous account), so EndGamesAPI waits.
		// It saves its players' options to their accounts (the achievements a match earns; DoUpdate's server branch).
		["server"] = new (string, object)[] { ("m_Agent", "Server"), ("m_WaitForExternalSettings", true), ("m_AutoConnect", true),
			("m_SaveUserOptionsRemotely", true), ("m_ShipPrefabs", s_ships), ("m_WeaponPrefabs", s_weapons), ("m_AvatarPrefabs", s_avatars) },
		// The lobby's SetApiHost (account -1) keeps the account EndGamesAPI.Start loaded: the lobby's own, whose load
		// brings the options it needs before it takes logins. At 0 connections the lobby refuses every peer.
		// Each program consumes its own AMQP queue: the lobby "Lobby", the instancer "Instancer".
		["lobby"] = new (string, object)[] { ("m_TestEndAccountIDs", new[] { 1000 }), ("m_MaxLobbyConnections", 1024),
			("m_GameInfoLoading", "PRELOAD"), ("m_OptionsLoading", "PRELOAD"), ("m_UserLoading", "PRELOAD"),
			("m_ShipPrefabs", s_ships), ("m_WeaponPrefabs", s_weapons), ("m_AvatarPrefabs", s_avatars), ("m_Definitions", s_bots),
			("m_MinutesToUpgrade", 60f), ("m_Elements", s_forgeElements), ("m_Rewards", s_forgeRewards),
			("m_LobbyQueueName", "Lobby"), ("m_InstancerQueueName", "Instancer") },
		["instancer"] = new (string, object)[] { ("m_LobbyQueueName", "Lobby"), ("m_InstancerQueueName", "Instancer") },
	};

	// ChallengeManager's adventure challenges: a blank prefab each, under the label a stage option names ("finish" is
	// the code's default label, "time@300" a time limit).
	static ChallengeManager.ChallengeEntry[] Challenges()
	{
		return new[] { ("finish", typeof(ChallengeBase)), ("time", typeof(ChallengeTime)), ("require", typeof(ChallengeRequire)) }
			.Select(c => new ChallengeManager.ChallengeEntry { label = c.Item1, challenge = (ChallengeBase)EngineDriver.Prefab("Challenge-" + c.Item1, c.Item2).GetComponent(c.Item2) }).ToArray();
	}

	// The menu's popups that its PopupDirector asks for (MainMenuManager.m_UIPanels, by Menu: a blank panel prefab each, its
	// entry new with each load as a scene's are): the tutorials' completion panels and the level-up panel, whose
	// DisplayLevelPrefab brings it in with a blank info object for each of gamedata's levels (1-6, by level).
	static readonly (MainMenuManager.Menu menu, UIPanel panel)[] s_menuPanels = { (MainMenuManager.Menu.BasicTutorialComplete, Panel("BasicTutorialComplete")),
		(MainMenuManager.Menu.AdvTutorialComplete, Panel("AdvTutorialComplete")), (MainMenuManager.Menu.LevelUp, Panel("LevelUp", typeof(DisplayLevelPrefab))) };
	static UIPanel Panel(string name, params Type[] components)
	{
		GameObject panel = EngineDriver.Prefab(name, components.Prepend(typeof(UIPanel)).ToArray());
		if (panel.GetComponent<DisplayLevelPrefab>() is DisplayLevelPrefab levels)
			levels.LevelInfoPrefabList = Enumerable.Range(0, 7).Select(i => { GameObject info = EngineDriver.Prefab(name + " Level " + i); info.transform.parent = panel.transform; return info; }).ToArray();
		return panel.GetComponent<UIPanel>();
	}
	static MainMenuManager.PanelEntry[] MenuPanels()
	{
		MainMenuManager.PanelEntry[] entries = new MainMenuManager.PanelEntry[Enum.GetValues(typeof(MainMenuManager.Menu)).Length];
		foreach (var (menu, panel) in s_menuPanels) entries[(int)menu] = new MainMenuManager.PanelEntry { prefabPanel = panel };
		return entries;
	}

	// A ship's visibility trigger (GameMode.m_VisibilityTrigger): a trigger sphere of the bots' detect range that lists the
	// enemies within it.
	static GameObject VisibilityTrigger()
	{
		GameObject trigger = EngineDriver.Prefab("VisibilityTrigger", typeof(SphereCollider), typeof(TestTeamVisibility));
		trigger.GetComponent<SphereCollider>().isTrigger = true;
		trigger.GetComponent<SphereCollider>().radius = 250f;
		return trigger;
	}

	// The InputHandler prefab: the four loadouts' fire keys, with the mouse and without.
	static InputHandler Controls()
	{
		InputHandler controls = EngineDriver.Prefab("InputHandler", typeof(InputHandler)).GetComponent<InputHandler>();
		controls.m_FireLoadoutAxisNames = controls.m_FireLoadoutMouseModeAxisNames = new[] { Constants.KeyBindID.KeyFireDragonPrimary,
			Constants.KeyBindID.KeyFireDragonSecondary, Constants.KeyBindID.KeyFireWeaponPrimary, Constants.KeyBindID.KeyFireWeaponSecondary };
		return controls;
	}

	// A forge node's looks (its state objects, cloned under it): locked, unlocked (a button that forges it), forging (a button
	// that finishes it now with a forge ingot) and forged, each on a ForgeElementUI.
	static readonly GameObject[] s_forgeStates = new[] { ("Locked", ""), ("Unlocked", "Forge"), ("Forging", "FinishNow"), ("Forged", "") }.Select(st =>
	{
		GameObject state = EngineDriver.Prefab("Forge " + st.Item1, typeof(ForgeElementUI), typeof(UIButton));
		state.GetComponent<UIButton>().scriptWithMethodToInvoke = state.GetComponent<ForgeElementUI>();
		state.GetComponent<UIButton>().methodToInvoke = st.Item2;
		return state;
	}).ToArray();

	// A purchase dialog's parts (ConfirmPurchase's fields, less their "m_"): its cost and item texts, currency icons and buttons.
	static readonly (string, string)[] s_purchaseParts = { ("Cost", "SpriteText"), ("Item", "SpriteText"), ("BangPic", "PackedSprite"), ("CreditsPic", "PackedSprite"),
		("AcceptButton", "UIButton"), ("CancelButton", "UIButton") };

	// Scenes are not written: a zone that loads gets the objects its scene would hold, by level-name prefix; their
	// references (NetworkObject.m_GameMode) are wired as the first scene's are.
	static readonly (string prefix, string name, string[] components)[] s_zones =
	[
		// The tutorial, which the startup loads straight for a new account, plays offline (its OfflineListener forces it).
		("Zone-Tutorial", "OfflineListener", new[] { "OfflineListener" }),
		("Zone-MOBA", "GameMode", new[] { "GameModeDOTA" }),
		("Zone-Tutorial", "GameMode", new[] { "GameModeDOTA" }),
		("Zone-Tutorial", "TutorialManager", new[] { "TutorialManager" }),
		// Its steps (s_zoneInspector), each naming the next; the last one's start ends the match, whose end completes the tutorial.
		.. Enumerable.Range(0, 3).Select(i => ("Zone-Tutorial", "TutorialPopup" + i, new[] { "TutorialPopup" })),
		("Zone-Tutorial", "TutorialEnd", new[] { "TutorialListener" }),
		// Advanced training plays this zone with its bots; the match's end completes it.
		("Zone-MOBA", "TutorialManager", new[] { "TutorialManager" }),
		// An adventure stage (PanelActChallengeButton.LoadStage): its world loads the stage's level, whose challenge the
		// TutorialManager starts; the stage's step ends it (SendAdventureComplete) once its first step is dismissed.
		("Act\\d+-BG$", "LoadSubMap", new[] { "LoadSubMap" }),
		("Act\\d+-BG$", "TutorialManager", new[] { "TutorialManager" }),
		("Act\\d+-\\d+$", "StageStart", new[] { "TutorialPopup" }),
		("Act\\d+-\\d+$", "StageEnd", new[] { "UIPanel", "TutorialPopup" }),
		// The end step's Continue (the game's generic button) and the stage's scoreboard, whose Continue returns to the menu.
		("Act\\d+-\\d+$", "StageContinue", new[] { "UIButton", "PrefabLoaderButton" }),
		("Act\\d+-\\d+$", "Scoreboard", new[] { "UIPanel", "PanelScoreboard", "UIButton" }),
		("Act\\d+-\\d+$", "Chest", new[] { "BoostCollectable" }),
		("Zone-Capture", "GameMode", new[] { "GameModeCapture" }),
		("Zone-Capture", "CapturePoint", new[] { "uLinkNetworkView|uLink.NetworkView", "CapturePoint" }),
		("Zone-Survival", "GameMode", new[] { "GameModeSurvival" }),
		("Zone-Towers", "GameMode", new[] { "GameModeTowers" }),
		("Zone-ARAM", "GameMode", new[] { "GameModeARAM" }),
		// A match zone's sides, one a team (s_zoneInspector): its bots' spawner and the team's spawn area; a patrol point between.
		.. new[] { "Zone-MOBA", "Zone-Capture", "Zone-Survival", "Zone-Towers", "Zone-ARAM" }.SelectMany(p => new[] { (p, "AIPlayerSpawner0", new[] { "AIPlayerSpawner", "ZoneGrid", "UnityEngine.BoxCollider" }),
			(p, "AIPlayerSpawner1", new[] { "AIPlayerSpawner", "ZoneGrid", "UnityEngine.BoxCollider" }), (p, "AIPatrol", new[] { "UnityEngine.Transform" }) }),
		// Each side's core in the modes won by destroying the other side's (s_zoneInspector): its team, its health, a collider
		// that projectiles hit (its KillTag names it a base) and its KillGameOver, whose destruction ends the match.
		.. new[] { "Core0", "Core1" }.Select(c => ("Zone-(MOBA|Capture|Towers|ARAM)", c,
			new[] { "uLinkNetworkView|uLink.NetworkView", "Spawnable", "EnergyPool", "UnityEngine.SphereCollider", "KillTag", "KillGameOver" })),
		// The forge screen, which ForgeManager.OnActivateForge loads for the weapon chosen: the lobby's forge, a node of each
		// element and reward, the auto-forge and exit buttons and the client's lobby link, in the forge (s_zoneInspector). No game server.
		("Zone-Forge", "ForgeDefinition", new[] { "ForgeDefinition" }),
		("Zone-Forge", "ForgeManager", new[] { "ForgeManager" }),
		("Zone-Forge", "AutoForge", new[] { "UIButton" }),
		("Zone-Forge", "Quit", new[] { "UIButton" }),
		// Its purchase panel, which answers ForgeManager's auto-forge offer: the confirm dialog (kept after dismissal), its texts, icons and buttons.
		("Zone-Forge", "Purchase", new[] { "UIPanel", "ConfirmPurchase", "PurchaseDialogListener" }),
		.. s_purchaseParts.Select(p => ("Zone-Forge", "Purchase" + p.Item1, new[] { p.Item2 })),
		.. s_forgeElements.Concat<ForgeDefinition.BaseDefinition>(s_forgeRewards).Select(e => ("Zone-Forge", e.Name, new[] { "ForgeElement" })),
		("Zone-Forge", "NetworkLobby", new[] { "uLinkNetworkP2P|uLink.NetworkP2P", "NetworkLobbySettings", "NetworkLobby_Client" }),
		("Zone-(?!Forge)", "NetworkObject", new[] { "uLinkNetworkView|uLink.NetworkView", "NetworkObject", "ChatManager", "ConcedeHandler" }),
		("Zone-", "POIManager", new[] { "POIManager" }),
		// It answers the player mode (multiplayer online where its game mode takes more than one player), the game mode and
		// the killing-spree threshold from the zone's game mode.
		("Zone-", "Arbiter", new[] { "Arbiter" }),
		// The user's controls: InputHandlerManager gives the local player's ship an InputHandler, which reads the keys
		// while the scene's camera (tagged MainCamera) is there.
		("Zone-", "InputHandlerManager", new[] { "InputHandlerManager" }),
		("Zone-", "Main Camera", new[] { "UnityEngine.Camera" }),
		// Each player's achievements are read from it (AchievementLoader; offline, the local player's first spawn waits for it).
		("Zone-", "AchievementList", new[] { "AchievementList" }),
	];
	// The inspector values of a zone's objects, by level-name prefix and object name.
	static readonly (string prefix, string name, string field, object value)[] s_zoneInspector =
	[
		("Zone-Tutorial", "OfflineListener", "m_ForceOfflineMode", true),
		// The tutorials' completion achievements (the menu checks Proven for the basic one and Advanced for advanced
		// training); advanced training's bots spawn.
		("Zone-Tutorial", "TutorialManager", "m_TutorialCompletionAchievement", "Proven"),
		("Zone-MOBA", "TutorialManager", "m_TutorialCompletionAchievement", "Advanced"), ("Zone-MOBA", "TutorialManager", "m_DisableAISpawning", false),
		// The tutorial's steps: five seconds each, the first on its own; the last one's start ends the match.
		("Zone-Tutorial", "TutorialPopup0", "m_SequenceID", "Step0"), ("Zone-Tutorial", "TutorialPopup0", "m_IsFirstSequence", true), ("Zone-Tutorial", "TutorialPopup0", "m_NextSequence", "Step1"),
		("Zone-Tutorial", "TutorialPopup1", "m_SequenceID", "Step1"), ("Zone-Tutorial", "TutorialPopup1", "m_NextSequence", "Step2"), ("Zone-Tutorial", "TutorialPopup2", "m_SequenceID", "Step2"),
		("Zone-Tutorial", "TutorialPopup0", "m_MaxTimeToDismiss", 5f), ("Zone-Tutorial", "TutorialPopup1", "m_MaxTimeToDismiss", 5f), ("Zone-Tutorial", "TutorialPopup2", "m_MaxTimeToDismiss", 5f),
		("Zone-Tutorial", "TutorialEnd", "m_SequenceID", "Step2"), ("Zone-Tutorial", "TutorialEnd", "m_DestroyAtSequence", true),
		("Zone-Tutorial", "TutorialEnd", "m_MessageToBroadcastOnDeath", "RequestEndMatch"),
		// A stage's first step runs ten seconds; its dismissal turns the stage's end on.
		("Act\\d+-\\d+$", "StageStart", "m_SequenceID", "Stage"), ("Act\\d+-\\d+$", "StageStart", "m_IsFirstSequence", true),
		("Act\\d+-\\d+$", "StageStart", "m_MaxTimeToDismiss", 10f),
		("Act\\d+-\\d+$", "StageEnd", "m_SequenceID", "StageEnd"), ("Act\\d+-\\d+$", "StageEnd", "m_SendAdventureComplete", true),
		("Act\\d+-\\d+$", "StageEnd", "m_GenericActivationEvent", "TutorialPrevPopupDismissed"),
		// Its Continue sends what the end step waits for; the scoreboard's button calls its Continue.
		("Act\\d+-\\d+$", "StageContinue", "scriptWithMethodToInvoke", typeof(PrefabLoaderButton)), ("Act\\d+-\\d+$", "StageContinue", "methodToInvoke", "OnPress"),
		("Act\\d+-\\d+$", "StageContinue", "m_MessageToSendOnPress", "AdventureCompleteContinue"),
		("(Act\\d+-\\d+$|Zone-)", "Scoreboard", "scriptWithMethodToInvoke", typeof(PanelScoreboard)), ("(Act\\d+-\\d+$|Zone-)", "Scoreboard", "methodToInvoke", "Continue"),
		// The networked prefabs a client maps spawned objects back to (NetworkHints).
		("Zone-", "NetworkObject", "m_PrefabList", s_ships), ("Zone-", "GameMode", "m_VisibilityTrigger", VisibilityTrigger()),
		// A match takes the lobby's match size (lobbyconfig.txt's MaxClientsForMatch).
		("Zone-", "GameMode", "m_MaximumPlayers", 8),
		("Zone-", "InputHandlerManager", "m_InputHandlerPrefabToAttach", Controls()), ("Zone-", "Main Camera", "tag", "MainCamera"),
		// A bots' spawner looks for bots due every second and has a slot for each of a side's five bots (blank entries:
		// each bot gets a plain AIControl). Its bots fly by the patrol point to the other side; the sides lie apart, each
		// the spawn area (a trigger) of its team.
		("Zone-", "AIPlayerSpawner0", "m_Team", 0), ("Zone-", "AIPlayerSpawner0", "m_SpawnTimeInterval", 1f), ("Zone-", "AIPlayerSpawner0", "m_PlayerSpawns", s_botSlots),
		("Zone-", "AIPlayerSpawner1", "m_Team", 1), ("Zone-", "AIPlayerSpawner1", "m_SpawnTimeInterval", 1f), ("Zone-", "AIPlayerSpawner1", "m_PlayerSpawns", s_botSlots),
		("Zone-", "AIPlayerSpawner0", "position", new Vector3(-300f, 0f, 0f)), ("Zone-", "AIPlayerSpawner0", "isTrigger", true), ("Zone-", "AIPlayerSpawner0", "m_Targets", new[] { "AIPlayerSpawner1" }),
		("Zone-", "AIPlayerSpawner1", "position", new Vector3(300f, 0f, 0f)), ("Zone-", "AIPlayerSpawner1", "isTrigger", true), ("Zone-", "AIPlayerSpawner1", "m_Targets", new[] { "AIPlayerSpawner0" }),
		("Zone-", "AIPlayerSpawner0", "m_Patrols", new[] { "AIPatrol" }), ("Zone-", "AIPlayerSpawner0", "m_PatrolDistance", 30f),
		("Zone-", "AIPlayerSpawner1", "m_Patrols", new[] { "AIPatrol" }), ("Zone-", "AIPlayerSpawner1", "m_PatrolDistance", 30f),
		("Zone-", "AIPatrol", "position", new Vector3(0f, 100f, 0f)),
		// A side's core stands behind its spawn area, its KillGameOver naming the other side the winner; where there are
		// cores, a side's bots fly for the other side's.
		("Zone-", "Core0", "m_Team", 0), ("Zone-", "Core0", "m_WinningTeam", 1), ("Zone-", "Core0", "position", new Vector3(-400f, 0f, 0f)),
		("Zone-", "Core1", "m_Team", 1), ("Zone-", "Core1", "m_WinningTeam", 0), ("Zone-", "Core1", "position", new Vector3(400f, 0f, 0f)),
		("Zone-", "Core0", "m_Max", 20000f), ("Zone-", "Core0", "m_Current", 20000f), ("Zone-", "Core0", "radius", 20f), ("Zone-", "Core0", "m_KillTagType", "DotaBase"),
		("Zone-", "Core1", "m_Max", 20000f), ("Zone-", "Core1", "m_Current", 20000f), ("Zone-", "Core1", "radius", 20f), ("Zone-", "Core1", "m_KillTagType", "DotaBase"),
		("Zone-(MOBA|Capture|Towers|ARAM)", "AIPlayerSpawner0", "m_Targets", new[] { "Core1" }), ("Zone-(MOBA|Capture|Towers|ARAM)", "AIPlayerSpawner1", "m_Targets", new[] { "Core0" }),
		// A match's end (s_matchEnd): each result panel's Continue and the reward screen's buttons, which it reads too, and its XP and IGC texts.
		.. new[] { "Victory", "Defeat" }.SelectMany(p => new (string, string, string, object)[] { ("Zone-", p, "scriptWithMethodToInvoke", typeof(PanelVictoryOrDefeat)), ("Zone-", p, "methodToInvoke", "OnDisplayMatchEndScoreboard") }),
		.. new[] { "Skip", "BattleMark", "EpicWarMark" }.SelectMany(b => new (string, string, string, object)[] { ("Zone-", b, "scriptWithMethodToInvoke", "RewardSelect"), ("Zone-", b, "methodToInvoke", b) }),
		("Zone-", "Defeat", "isVictory", false),
		("Zone-", "RewardSelect", "m_BattleMarkButton", "BattleMark"), ("Zone-", "RewardSelect", "m_EpicWarMarkButton", "EpicWarMark"),
		("Zone-", "RewardSelect", "m_XpReward", "XpReward"), ("Zone-", "RewardSelect", "m_IgcReward", "IgcReward"),
		// An entry for each of gamedata's achievements, new with each load as a scene's are.
		("Zone-", "AchievementList", "m_AchievementList", (Func<object>)Achievements),
		// The forge screen: the lobby's forge, the auto-forge button (gamedata's auto-forge option), the exit, each node's
		// entry, looks (ForgeElement's state objects) and prereqs' nodes, and its lobby link, which connects from the forge.
		("Zone-Forge", "ForgeDefinition", "m_MinutesToUpgrade", 60f), ("Zone-Forge", "ForgeDefinition", "m_Elements", s_forgeElements),
		("Zone-Forge", "ForgeDefinition", "m_Rewards", s_forgeRewards),
		("Zone-Forge", "ForgeManager", "m_AutoForgeButton", "AutoForge"), ("Zone-Forge", "ForgeManager", "m_AutoForgeOptionID", 4344),
		("Zone-Forge", "Quit", "scriptWithMethodToInvoke", "ForgeManager"), ("Zone-Forge", "Quit", "methodToInvoke", "OnQuit"),
		("Zone-Forge", "Purchase", "m_DestroyOnDismiss", false), .. s_purchaseParts.Select(p => ("Zone-Forge", "Purchase", "m_" + p.Item1, (object)("Purchase" + p.Item1))),
		.. s_forgeElements.Concat<ForgeDefinition.BaseDefinition>(s_forgeRewards).SelectMany(e => new[] { "m_LockedState", "m_UnlockedState", "m_ForgeingState", "m_ForgedState" }
			.Select((f, i) => ("Zone-Forge", e.Name, f, (object)s_forgeStates[i])).Concat(new (string, string, string, object)[] { ("Zone-Forge", e.Name, "m_ElementName", e.Name),
			("Zone-Forge", e.Name, "m_IsForgebale", true), ("Zone-Forge", e.Name, "m_RequiredElements", e.Prereqs), ("Zone-Forge", e.Name, "m_RequireAllElements", e.RequiresAllPrereqs) })),
		("Zone-Forge", "NetworkLobby", "m_AutoConnect", true), ("Zone-Forge", "NetworkLobby", "m_currentState", "InForge"),
	];
	// gamedata's achievements: the match end's (MetricsManager.DoMatchEndAchievements grants them by ID), each match or
	// at a count of matches (the option's AchievementAmount), and two won by kills.
	static Achievement[] Achievements()
	{
		(Constants.Achievements id, Achievement.AchievementType type, int count)[] list = { (Constants.Achievements.CoreStrength, Achievement.AchievementType.Kill, 1),
			(Constants.Achievements.KeepsOnGoing, Achievement.AchievementType.Kill, 10), (Constants.Achievements.Recreational, Achievement.AchievementType.MatchEnd, 10),
			(Constants.Achievements.SemiPro, Achievement.AchievementType.MatchEnd, 25), (Constants.Achievements.Veteran, Achievement.AchievementType.MatchEnd, 50),
			(Constants.Achievements.KindOfABigDeal, Achievement.AchievementType.MatchEnd, 3), (Constants.Achievements.Legend, Achievement.AchievementType.MatchEnd, 100) };
		return list.Concat(new[] { Constants.Achievements.GoldMedal, Constants.Achievements.CleanFinish, Constants.Achievements.InTheBlack, Constants.Achievements.TopGun,
			Constants.Achievements.DroneWars, Constants.Achievements.ATOMHound, Constants.Achievements.BronzeMedal, Constants.Achievements.SilverMedal,
			Constants.Achievements.VictoryMedal, Constants.Achievements.NiceGuy, Constants.Achievements.SkillsToPayTheBills, Constants.Achievements.StayinAlive,
			Constants.Achievements.FirstWinOfTheDay, Constants.Achievements.BestPractices, Constants.Achievements.PvP,
			Constants.Achievements.Proven, Constants.Achievements.Advanced }.Select(a => (id: a, type: Achievement.AchievementType.MatchEnd, count: -1)))
			.Select(a => new Achievement { m_Title = a.id.ToString(), m_OptionIndex = a.id, m_AchievementType = a.type,
				m_KillCount = a.type == Achievement.AchievementType.Kill ? a.count : -1, m_MatchEndCount = a.type == Achievement.AchievementType.MatchEnd ? a.count : -1,
				// The serializer's empty arrays.
				m_KillWithProjectiles = new Projectile[0], m_KillNearTags = new KillTag.KillTagType[0], m_DamageWithProjectiles = new Projectile[0],
				m_DamagedWithProjectiles = new Projectile[0], m_HitGroups = new Achievement.HitGroup[0] }).ToArray();
	}
	// A zone played offline (NetworkObject then destroys itself) also holds the offline match and the local player's
	// spawner, whose node answers "GetOfflinePlayerNode".
	static readonly (string prefix, string name, string[] components)[] s_offlineZones =
	{
		("Zone-", "Offline", new[] { "OfflineListener", "LivesSpawner" }),
		// On an object of its own: the game over wipes the spawners' objects before the reward screen's answer finishes the match.
		("Zone-", "OfflineNetworkObject", new[] { "OfflineNetworkObject" }),
		("Act\\d+-BG$", "Offline", new[] { "OfflineListener", "AchievementList", "LivesSpawner" }),
		("Act\\d+-BG$", "OfflineNetworkObject", new[] { "OfflineNetworkObject" }),
	};
	// A match zone's end on the client (the offline match's game mode or the server's RPCMatchOver shows its result): the
	// victory and defeat panels, whose Continue brings in the reward screen, whose buttons answer it (the answer finishes
	// the match) and show the summary (its match end advances the current mission) and the scoreboard, whose Continue
	// returns to the menu (s_zoneInspector).
	static readonly (string prefix, string name, string[] components)[] s_matchEnd =
	[
		.. new[] { "Victory", "Defeat" }.Select(p => ("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", p, new[] { "UIPanel", "PanelVictoryOrDefeat", "UIButton" })),
		("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", "RewardSelect", new[] { "PanelRewardSelect", "UIPanel" }),
		.. new[] { "XpReward", "IgcReward" }.Select(t => ("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", t, new[] { "SpriteText" })),
		.. new[] { "Skip", "BattleMark", "EpicWarMark" }.Select(b => ("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", b, new[] { "UIButton" })),
		("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", "Summary", new[] { "UIPanelManager", "UIPanel", "PanelSummary" }),
		("Zone-(MOBA|Capture|Survival|Towers|ARAM|Tutorial)", "Scoreboard", new[] { "UIPanel", "PanelScoreboard", "UIButton" }),
	];
	// The client's menu scene ("UI - Main Menu"), which QuavaVoStartup loads once the account and options are in and a
	// match leaves to: its objects are built as it loads, where none is left from an earlier load.
	static readonly (string name, string[] components)[] s_menuScene =
	{
		("MainMenuManager", new[] { "UIPanelManager", "MainMenuManager" }),
		// Its Awake puts the game back online (the tutorial's OfflineListener forced offline mode).
		("OfflineManager", new[] { "OfflineManager" }),
		// The menu's Forge buttons (ActivateForge) load the forge screen for their weapon through it; it loads no loadout itself.
		("ForgeManager", new[] { "ForgeManager" }),
		// It picks the popup a return to the menu shows (MainMenuManager's OnReturnToMainMenu).
		("PopupDirector", new[] { "PopupDirector" }),
	};

	static int Main(string[] args)
	{
		string role = args.Length > 0 ? args[0].ToLowerInvariant() : "";
		if (!s_scenes.ContainsKey(role))
		{
			Console.Error.WriteLine("usage: Host client|server|lobby|instancer [-frames N] [arguments for the game]");
			return 2;
		}
		int frames = -1;
		int fi = Array.IndexOf(args, "-frames");
		if (fi >= 0 && fi + 1 < args.Length && !int.TryParse(args[fi + 1], out frames)) frames = -1;

		// Each program keeps its own PlayerPrefs and saved files, as separate Unity players would.
		if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")))
			Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProgramPlayer", role));
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; Application.Quit(); };
		// A platform's build names its platform in its first scene (PlatformExtraInfo.m_PlatformOverride): `-platform STEAM`.
		int pi = Array.IndexOf(args, "-platform");
		if (pi >= 0 && pi + 1 < args.Length) s_inspector[role] = s_inspector[role].Append(("m_PlatformOverride", args[pi + 1])).ToArray();
		List<Component> made = Start(role);
		Console.WriteLine("host: " + role + " scene: " + string.Join(", ", made.Select(c => c.GetType().Name)));
		int n = EngineDriver.Run(frames);
		Console.WriteLine("host: " + role + " stopped after " + n + " frames");
		// As a Unity player does on quitting, end the process even where the game's own threads (watchdog, sockets) run on.
		Environment.Exit(0);
		return 0;
	}

	// Loads the program's first scene as Unity does and builds what each level holds as it loads (the tests start the
	// client's scene here too).
	internal static List<Component> Start(string role)
	{
		// Unity's Resources: each file in Data/Resources is the TextAsset that Resources.Load names by its name.
		foreach (string file in System.IO.Directory.GetFiles(System.IO.Path.Combine(Application.dataPath, "Resources")))
			Resources.Assets[System.IO.Path.GetFileNameWithoutExtension(file)] = new TextAsset { text = System.IO.File.ReadAllText(file) };
		List<(string, Type[])> scene = new List<(string, Type[])>();
		foreach (var (name, components) in s_scenes[role])
		{
			List<Type> types = new List<Type>();
			foreach (string c in components)
			{
				Type t = FindType(c);
				if (t == null) Console.WriteLine("host: " + c + " is not built yet; skipped");
				else types.Add(t);
			}
			if (types.Count > 0) scene.Add((name, types.ToArray()));
		}
		List<(string, Type[])> menu = s_menuScene.Select(o => (o.name, o.components.Select(FindType).Where(t => t != null).ToArray())).ToList();
		// The first scene; the client's menu scene as it loads, and a client's return to it (the start zone its
		// ClientStartZone names), build what is not there yet.
		List<Component> BuildFirst(bool again)
		{
			List<Component> made = new List<Component>();
			EngineDriver.BuildScene(gos =>
			{
				foreach (GameObject go in gos) made.AddRange(go.GetComponents<Component>().Where(c => !(c is Transform)));
				foreach (Component c in made) foreach (var (field, value) in s_inspector[role]) SetField(c, field, value);
				Wire(made);
			}, scene.Concat(again ? menu : menu.Take(0)).Select(o => (o.Item1, o.Item2.Where(t => !again || !UnityEngine.Object.FindObjectOfType(t)).ToArray())).Where(o => o.Item2.Length > 0).ToArray());
			return made;
		}
		EngineDriver.LevelLoaded = level =>
		{
			if (role == "client" && level == "UI - Main Menu") { BuildFirst(true); return; }
			// The offline part is built once the zone's own objects woke (an OfflineListener may force offline mode).
			List<Component> zone = new List<Component>();
			foreach (var table in new[] { s_zones, s_matchEnd, s_offlineZones })
				if (table == s_zones || (table == s_matchEnd ? role == "client" : IsOffline()))
					EngineDriver.BuildScene(gos =>
					{
						foreach (GameObject go in gos) foreach (Component c in go.GetComponents<Component>())
						{
							zone.Add(c);
							foreach (var z in s_zoneInspector) if (Matches(level, z.prefix) && go.name == z.name) SetField(c, z.field, z.value);
						}
						zone.RemoveAll(c => !c);
						Wire(zone);
					}, table.Where(z => Matches(level, z.prefix)).Select(z => (z.name, z.components.Select(FindType).Where(t => t != null).ToArray())).Where(o => o.Item2.Length > 0).ToArray());
		};
		return BuildFirst(false);
	}

	// Blank prefabs of the components, one a gamedata option that its SkinList names; a Spawnable among them can be a player's.
	static GameObject[] Prefabs(string[] components, params (string name, int optionID)[] prefabs)
	{
		return prefabs.Select(p =>
		{
			GameObject go = EngineDriver.Prefab(p.name, components.Append("SkinList").Select(FindType).Where(t => t != null).ToArray());
			foreach (Component c in go.GetComponents<Component>()) { SetField(c, "m_ShipOptionID", p.optionID); SetField(c, "m_CanBePlayer", true); }
			// A ship's body has drag, which Thruster's force holds its top speed against, and a ship's size (a collider of
			// radius 5); it sees enemies through the game mode's visibility trigger.
			foreach (Component c in go.GetComponents<Component>()) { SetField(c, "drag", 1f); SetField(c, "radius", 5f); SetField(c, "m_UsesVisibility", true); }
			// A ship's four slots (its weapon's two loadouts take the last two) and a weapon's loadouts launch its projectile;
			// the ship's upgrade package is blank.
			if (go.GetComponent<Hardpoints>() is Hardpoints h) { h.m_LoadoutPrefabs = Launchers(p.name, 4); h.m_ShipUpgradePackagePrefab = EngineDriver.Prefab(p.name + " Upgrade", typeof(ShipUpgradePackage)).GetComponent<ShipUpgradePackage>(); }
			if (go.GetComponent<Weapon>() is Weapon w) w.m_Loadouts = Launchers(p.name, 2);
			// A ship's NetworkHints reads the player's login data (not a team) from its network instantiation.
			foreach (Component c in go.GetComponents<Component>()) { SetField(c, "useInitialPlayerData", true); SetField(c, "useInitialSpawnableData", false); }
			if (s_shipSkins.TryGetValue(p.optionID, out int[] skins)) go.GetComponent<SkinList>().m_Skins = skins.Select(id => new SkinList.Skin { m_OptionID = id }).ToArray();
			return go;
		}).ToArray();
	}

	// A LoadoutLauncher (count times) of a blank projectile: a Projectile with a Rigidbody and a collider that flies a second
	// and takes a tenth of a ship's health (EnergyPool's 1000).
	static Loadout[] Launchers(string name, int count)
	{
		Projectile projectile = EngineDriver.Prefab(name + " Projectile", typeof(Rigidbody), typeof(SphereCollider), typeof(Projectile)).GetComponent<Projectile>();
		projectile.m_Speed = 100f;
		projectile.m_Lifetime = 1f;
		projectile.m_EnergyDamage = 100f;
		LoadoutLauncher launcher = EngineDriver.Prefab(name + " Launcher", typeof(LoadoutLauncher)).GetComponent<LoadoutLauncher>();
		launcher.m_ProjectilePrefab = projectile;
		return Enumerable.Repeat<Loadout>(launcher, count).ToArray();
	}

	static Type FindType(string names)
	{
		Assembly[] asms = { Load("Program"), Load("Plugins"), typeof(MonoBehaviour).Assembly };
		foreach (string name in names.Split('|'))
			foreach (Assembly a in asms)
			{
				Type t = a?.GetType(name);
				if (t != null && typeof(Component).IsAssignableFrom(t)) return t;
			}
		return null;
	}
	// A level matches a table's name by its start (a pattern: "Act\\d+-BG$" names a whole level).
	static bool Matches(string level, string prefix) { return System.Text.RegularExpressions.Regex.IsMatch(level, "^" + prefix); }
	static bool IsOffline() { return FindType("OfflineManager")?.GetMethod("IsOfflineMode")?.Invoke(null, null) is true; }
	static Assembly Load(string name) { try { return Assembly.Load(name); } catch (Exception) { return null; } }

	// What the inspector would hold: an unset public or [SerializeField] reference to a component type is set to
	// the one scene component of that type.
	static void Wire(List<Component> made)
	{
		foreach (Component c in made)
			for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!typeof(Component).IsAssignableFrom(f.FieldType) || f.GetValue(c) as UnityEngine.Object) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					Component[] match = made.Where(m => m != c && f.FieldType.IsInstanceOfType(m)).ToArray();
					if (match.Length == 1) f.SetValue(c, match[0]);
				}
	}

	// An enum by its member's name, scene objects' transforms and components by their objects' names, a reference by the
	// type of its object's component, an engine component's setting by its property.
	static void SetField(Component c, string field, object value)
	{
		if (field == "tag") { c.gameObject.tag = (string)value; return; }
		if (value is Func<object> make) value = make();
		FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
		if (f != null && f.FieldType.IsEnum && value is string s) f.SetValue(c, Enum.Parse(f.FieldType, s));
		else if (f != null && f.FieldType == typeof(Transform[]) && value is string[] names) f.SetValue(c, names.Select(n => GameObject.Find(n).transform).ToArray());
		else if (f != null && value is Type type) f.SetValue(c, c.GetComponent(type));
		else if (f != null && f.FieldType == typeof(GameObject[]) && value is string[] objects) f.SetValue(c, objects.Select(GameObject.Find).ToArray());
		else if (f != null && typeof(Component).IsAssignableFrom(f.FieldType) && value is string name) f.SetValue(c, GameObject.Find(name).GetComponent(f.FieldType));
		else if (f != null) f.SetValue(c, value);
		else if (c.GetType().Namespace == "UnityEngine") c.GetType().GetProperty(field)?.SetValue(c, value);
	}
}
