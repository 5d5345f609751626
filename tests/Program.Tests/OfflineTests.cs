using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>The client's offline single-player match, from the offline queue to the match's end at the web API.</summary>
[Collection("Engine")]
public class OfflineTests : IDisposable
{
	readonly GameApi.Server m_Api = StartGameApi();
	readonly string m_Dir = Path.Combine(Path.GetTempPath(), "offline-" + Guid.NewGuid().ToString("N"));
	readonly string m_OldPersistentPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

	public OfflineTests()
	{
		Reset();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Dir); // the match end writes its debug line there
	}

	public void Dispose()
	{
		OfflineManager.SetOfflineMode(false);
		Reset();
		m_Api.Dispose();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_OldPersistentPath);
		try { Directory.Delete(m_Dir, true); } catch (IOException) { }
	}

	[Fact]
	public void TheTutorialLoadedAtTheStartPlaysOfflineWithItsModeAndTutorialManager()
	{
		// The zone gets what the host gives Zone-Tutorial: its OfflineListener forces offline mode, so the offline part follows.
		EngineDriver.BuildScene(null, ("SceneLoadHelper", new[] { typeof(SceneLoadHelper) }));
		GameMode started = null;
		EngineDriver.LevelLoaded = level =>
		{
			EngineDriver.BuildScene(gos =>
			{
				gos[0].GetComponent<OfflineListener>().m_ForceOfflineMode = true;
				gos[3].GetComponent<NetworkObject>().m_GameMode = gos[1].GetComponent<GameMode>();
				Messenger<GameMode>.AddListener(gos[2], MsgKeys.GameModeLoaded, (ref GameMode mode) => started = mode);
			}, ("OfflineListener", new[] { typeof(OfflineListener) }), ("GameMode", new[] { typeof(GameModeDOTA) }), ("TutorialManager", new[] { typeof(TutorialManager) }),
				("NetworkObject", new[] { typeof(uLink.NetworkView), typeof(NetworkObject), typeof(ChatManager), typeof(ConcedeHandler) }), ("POIManager", new[] { typeof(POIManager) }));
			if (OfflineManager.IsOfflineMode())
				EngineDriver.BuildScene(null, ("Offline", new[] { typeof(OfflineListener), typeof(OfflineNetworkObject), typeof(AchievementList), typeof(LivesSpawner) }));
		};

		// What QuavaVoStartup does for a new account: the basic tutorial, loaded straight (no offline queue).
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		string zone = "Zone-Tutorial";
		string[] helpers = null;
		float delay = 0;
		SceneLoadHelper.LoadCallbackDelegate callback = null;
		Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners(MsgKeys.LoadGameScene, ref zone, ref helpers, ref delay, ref callback);
		Assert.True(StepUntil(() => started != null), "the tutorial's mode did not start");
		Assert.IsType<GameModeDOTA>(started);
		// Offline: no connection to a game server, and the offline match is there; the tutorial's sequences are kept.
		Assert.True(OfflineManager.IsOfflineMode());
		Assert.Null(UnityEngine.Object.FindObjectOfType<NetworkObject>());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<OfflineNetworkObject>());
		HashSet<string> sequences = null;
		Assert.True(Messenger<HashSet<string>>.BroadcastToAllListeners("GetActiveTutorialSequences", ref sequences));
	}

	[Fact]
	public void AnOfflineDotaMatchFromTheOfflineQueueEndsWithTheWebApi()
	{
		// The client's menu (with the ship list, the bots' loadouts and the local player's node, as the host gives them), logged in to the web API as account 7.
		ForgetEndGamesAPI();
		EndGamesAPI api = null;
		ShipList();
		EngineDriver.BuildScene(gos =>
		{
			api = gos[0].GetComponent<EndGamesAPI>();
			api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
			api.m_TestEndAccountIDs = new int[] { 7 };
			api.m_GameInfoLoading = api.m_OptionsLoading = api.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
			gos[1].GetComponent<NetworkLobby_Client>().m_Settings = gos[1].GetComponent<NetworkLobbySettings>();
			gos[1].GetComponent<NetworkLobby_Client>().m_AIDefinitions = gos[4].GetComponent<AIPlayerDefinitions>();
			gos[4].GetComponent<AIPlayerDefinitions>().m_Definitions = HostProgram.s_bots;
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI) }),
			("NetworkLobby", new[] { typeof(uLinkNetworkP2P), typeof(NetworkLobbySettings), typeof(NetworkLobby_Client) }),
			("SceneLoadHelper", new[] { typeof(SceneLoadHelper) }), ("Player", new[] { typeof(LivesSpawner) }), ("AIPlayerDefinitions", new[] { typeof(AIPlayerDefinitions) }));
		Assert.True(StepUntil(() => UserLoaded() && EndGamesAPIUtilities.GetOptionsByType("ship").Length > 0), "the account did not load");
		// The zone gets what the host gives an offline zone.
		EngineDriver.LevelLoaded = level => EngineDriver.BuildScene(gos =>
		{
			gos[0].GetComponent<GameMode>().m_MatchTimeLimit = 20;
			gos[1].GetComponent<AIPlayerSpawner>().m_SpawnTimeInterval = gos[2].GetComponent<AIPlayerSpawner>().m_SpawnTimeInterval = 1;
			gos[1].GetComponent<AIPlayerSpawner>().m_PlayerSpawns = gos[2].GetComponent<AIPlayerSpawner>().m_PlayerSpawns = HostProgram.s_botSlots;
			gos[1].GetComponent<Spawner>().m_Team = 0;
			gos[2].GetComponent<Spawner>().m_Team = 1;
		}, ("GameMode", new[] { typeof(GameModeDOTA) }), ("AIPlayerSpawner0", new[] { typeof(AIPlayerSpawner) }), ("AIPlayerSpawner1", new[] { typeof(AIPlayerSpawner) }),
			("Offline", new[] { typeof(OfflineListener), typeof(AchievementList), typeof(LivesSpawner) }), ("OfflineNetworkObject", new[] { typeof(OfflineNetworkObject) }));

		// Play offline, ready: the match zone loads and registers with the web API.
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		object user = typeof(EndGamesAPI).GetField("m_LocalUser", Any).GetValue(api);
		FieldInfo token = user.GetType().GetField("m_OfflineMatchToken");
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-MOBA" && m_Api.GetAccount(7).MatchToken != null && m_Api.GetAccount(7).MatchToken == (string)token.GetValue(user)), "no SINGLE_PLAYER_START");
		int xp = m_Api.GetAccount(7).XP;

		// The player's ship and nine bots spawn (five a side).
		Assert.True(StepUntil(() => UnityEngine.Object.FindObjectsOfType<Spawnable>().Length == 10 && UnityEngine.Object.FindObjectsOfType<AIControl>().Length == 9, 15), "the ships did not spawn");

		// The match's time runs out; the reward panel's answer, after the game over's wipe, finishes it.
		Assert.True(StepUntil(() => { bool over = false; Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over); return over; }, 15), "the match did not end");
		StepUntil(() => false, 3);
		int response = 0;
		float elapsed = 60;
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.SendMatchRewardResponse, ref response, ref elapsed);
		Assert.True(StepUntil(() => m_Api.GetAccount(7).MatchToken == null), "no SINGLE_PLAYER_FINISH");
		// The time ran out with no team the winner: the reward screen's XP for one minute, 5, and not a win's 25 more.
		Assert.Equal(5, m_Api.GetAccount(7).XP - xp);
	}
}
