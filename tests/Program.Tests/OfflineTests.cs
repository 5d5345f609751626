using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>The client's offline single-player match, from the offline queue to the match's end at the web API.</summary>
[Collection("Engine")]
public class OfflineTests : IDisposable
{
	const BindingFlags Any = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic;
	readonly GameApi.Server m_Api = new GameApi.Server("http://127.0.0.1:" + FreePort() + "/game_api/");
	readonly string m_Dir = Path.Combine(Path.GetTempPath(), "offline-" + Guid.NewGuid().ToString("N"));
	readonly string m_OldPersistentPath = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

	public OfflineTests()
	{
		EngineDriver.Reset();
		m_Api.Start();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_Dir); // the match end writes its debug line there
	}

	public void Dispose()
	{
		OfflineManager.SetOfflineMode(false);
		EngineDriver.Reset();
		m_Api.Dispose();
		Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", m_OldPersistentPath);
		try { Directory.Delete(m_Dir, true); } catch (IOException) { }
	}

	static int FreePort()
	{
		TcpListener l = new TcpListener(IPAddress.Loopback, 0);
		l.Start();
		int port = ((IPEndPoint)l.LocalEndpoint).Port;
		l.Stop();
		return port;
	}

	static bool StepUntil(Func<bool> done, double seconds = 10)
	{
		Stopwatch sw = Stopwatch.StartNew();
		while (!done())
		{
			if (sw.Elapsed.TotalSeconds > seconds) return false;
			EngineDriver.Step(0.02f);
			Thread.Sleep(2);
		}
		return true;
	}

	[Fact]
	public void AnOfflineDotaMatchFromTheOfflineQueueEndsWithTheWebApi()
	{
		// The client's menu (with the local player's node, as the host gives it), logged in to the web API as account 7.
		typeof(EndGamesAPI).GetField("m_Init", Any).SetValue(null, false);
		EndGamesAPI.m_GameInfo = null;
		EndGamesAPI api = null;
		EngineDriver.BuildScene(gos =>
		{
			api = gos[0].GetComponent<EndGamesAPI>();
			api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
			api.m_TestEndAccountIDs = new int[] { 7 };
			api.m_GameInfoLoading = api.m_OptionsLoading = api.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
			gos[1].GetComponent<NetworkLobby_Client>().m_Settings = gos[1].GetComponent<NetworkLobbySettings>();
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI) }),
			("NetworkLobby", new[] { typeof(uLinkNetworkP2P), typeof(NetworkLobbySettings), typeof(NetworkLobby_Client) }),
			("SceneLoadHelper", new[] { typeof(SceneLoadHelper) }), ("Player", new[] { typeof(LivesSpawner) }));
		Assert.True(StepUntil(() => { bool loaded = false; Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded); return loaded && EndGamesAPIUtilities.GetOptionsByType("ship").Length > 0; }), "the account did not load");
		// The zone gets what the host gives an offline zone.
		EngineDriver.LevelLoaded = level => EngineDriver.BuildScene(gos => gos[0].GetComponent<GameMode>().m_MatchTimeLimit = 1, ("GameMode", new[] { typeof(GameModeDOTA) }),
			("Offline", new[] { typeof(OfflineListener), typeof(OfflineNetworkObject), typeof(AchievementList), typeof(LivesSpawner) }));

		// Play offline, ready: the match zone loads and registers with the web API.
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		object user = typeof(EndGamesAPI).GetField("m_LocalUser", Any).GetValue(api);
		FieldInfo token = user.GetType().GetField("m_OfflineMatchToken");
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-MOBA" && m_Api.GetAccount(7).MatchToken != null && m_Api.GetAccount(7).MatchToken == (string)token.GetValue(user)), "no SINGLE_PLAYER_START");
		int xp = m_Api.GetAccount(7).XP;

		// The match's time runs out; the reward panel's answer finishes it.
		Assert.True(StepUntil(() => { bool over = false; Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over); return over; }), "the match did not end");
		int response = 0;
		float elapsed = 60;
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.SendMatchRewardResponse, ref response, ref elapsed);
		Assert.True(StepUntil(() => m_Api.GetAccount(7).MatchToken == null), "no SINGLE_PLAYER_FINISH");
		Assert.True(m_Api.GetAccount(7).XP > xp);
	}
}
