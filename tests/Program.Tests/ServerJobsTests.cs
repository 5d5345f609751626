using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>The lobby's end of a game server's lobby link: keeps what the server reports.</summary>
public class ServerJobsTestLobby : ULinkTestLobby
{
	[NonSerialized] public string m_LoginToken;
	[NonSerialized] public string m_AckZone;
	public byte[] Serialize(NetworkLobbyBase.ServerPlayerInfo[] list) { return SerializePlayerInfo(list); }
	[RPC] void ServerLogin(string token, string ip, int port, string level, int count, byte[] players) { m_LoginToken = token; }
	[RPC] void BeginMatchAck(string zone, int port) { m_AckZone = zone; }
	[RPC] void ServerKickByEndAccountID(long id) { m_Kicked = id; }
	public long m_Kicked;
}

/// <summary>
/// The dedicated game server's jobs: its start from the lobby (login, LoadZone, the zone's server, BeginMatch)
/// and what it does with the game clients that join it over uLink.
/// </summary>
[Collection("Engine")]
public class ServerJobsTests : IDisposable
{
	readonly string m_Dir = Path.Combine(Path.GetTempPath(), "serverjobs-" + Guid.NewGuid().ToString("N"));
	readonly string m_OldDataPath = System.Environment.GetEnvironmentVariable("UNITY_DATA_PATH");

	ServerJobsTestLobby m_Lobby;
	readonly GameApi.Server m_Api = StartGameApi();
	GameMode m_ModeStarted;

	// What the host's zones hold beside their NetworkObject and POIManager: the mode and the objects its code registers.
	static readonly Dictionary<string, (string, Type[])[]> s_Zones = new Dictionary<string, (string, Type[])[]>
	{
		["Zone-MOBA"] = new[] { ("GameMode", new[] { typeof(GameModeDOTA) }) },
		["Zone-Capture"] = new[] { ("GameMode", new[] { typeof(GameModeCapture) }), ("CapturePoint", new[] { typeof(uLink.NetworkView), typeof(CapturePoint) }) },
		["Zone-Survival"] = new[] { ("GameMode", new[] { typeof(GameModeSurvival) }) },
		["Zone-Towers"] = new[] { ("GameMode", new[] { typeof(GameModeTowers) }) },
		["Zone-ARAM"] = new[] { ("GameMode", new[] { typeof(GameModeARAM) }) },
	};

	public ServerJobsTests()
	{
		Reset();
		Directory.CreateDirectory(m_Dir);
		System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_Dir);
	}

	public void Dispose()
	{
		Application.logMessageReceived -= NetworkObject.HandleLog;
		Reset();
		m_Api.Dispose();
		System.Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldDataPath);
		try { Directory.Delete(m_Dir, true); } catch (IOException) { }
	}

	/// <summary>A game client's wire end.</summary>
	class WireClient : WireEnd
	{
		public WireClient(int port)
		{
			m_Tcp = new TcpClient();
			m_Tcp.Connect(IPAddress.Loopback, port);
			Read(() => { });
		}

		public void RPC(uLink.NetworkViewID view, string name, params object[] args) { RPCAt(0.0, view, name, args); }

		/// <summary>An RPC stamped as sent at the given server time.</summary>
		public void RPCAt(double sent, uLink.NetworkViewID view, string name, params object[] args)
		{
			Send(2, view.id, 0, sent, -1, name, args);
		}
	}

	static object[] Login(long uid, string token)
	{
		return new object[] { uid, 1L, token, "", 0, 0, -1, -1, -1, -1, PlatformExtraInfo.Platform.STANDALONE_WIN };
	}

	/// <summary>
	/// The server's start as the lobby drives it: the first scene (as the host builds it), the lobby's version check
	/// and the server's login, LoadZone (the zone gets what its scene holds), then BeginMatch with one listed player.
	/// </summary>
	NetworkObject StartMatch(float matchTime, out int gamePort, bool useLobby = true, string zone = "Zone-MOBA", bool paused = true)
	{
		int lobbyPort = FreePort(), port = gamePort = FreePort();
		File.WriteAllLines(Path.Combine(m_Dir, "serverconfig.txt"), new[] { "Lobby=" + useLobby.ToString().ToLower(), "LobbyIP=127.0.0.1", "LobbyPort=" + lobbyPort, "ApiHost=" + m_Api.Url, "Watchdog=false", "UseULinkFrameRateFix=false" });
		ServerJobsTestLobby lobby = m_Lobby = ULinkTestLobby.Open<ServerJobsTestLobby>(lobbyPort);

		ForgetEndGamesAPI();
		typeof(MetricsAPI).GetField("s_Init", Any).SetValue(null, false);
		ShipList();
		EngineDriver.BuildScene(gos =>
		{
			gos[0].GetComponent<MetricsAPI>().m_MetricsEnabled = true;
			gos[0].GetComponent<EndGamesAPI>().m_Agent = EndGamesAPI.Agent.Server;
			gos[0].GetComponent<EndGamesAPI>().m_WaitForExternalSettings = true;
			NetworkLobby_Server link = gos[1].GetComponent<NetworkLobby_Server>();
			link.m_Settings = gos[1].GetComponent<NetworkLobbySettings>();
			link.m_AutoConnect = true;
			link.m_ServerToken = "server-secret";
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI), typeof(MetricsAPI) }),
			("NetworkLobby", new[] { typeof(uLinkNetworkP2P), typeof(NetworkLobbySettings), typeof(NetworkLobby_Server) }),
			("ServerSelectZone", new[] { typeof(ServerSelectZone) }));
		NetworkObject server = null;
		EngineDriver.LevelLoaded = level => EngineDriver.BuildScene(gos =>
		{
			server = gos[0].GetComponent<NetworkObject>();
			server.m_PrefabList = UnityEngine.Object.FindObjectOfType<PlayerShipList>().m_ShipPrefabs;
			server.m_ConnectPort = port;
			server.m_GameMode = gos[2].GetComponent<GameMode>();
			server.m_GameMode.m_MatchTimeLimit = matchTime;
			Messenger<GameMode>.AddListener(gos[0], MsgKeys.GameModeLoaded, (ref GameMode mode) => m_ModeStarted = mode);
		}, new[] { ("NetworkObject", new[] { typeof(uLink.NetworkView), typeof(NetworkObject), typeof(ChatManager), typeof(ConcedeHandler) }), ("POIManager", new[] { typeof(POIManager) }) }.Concat(s_Zones[level]).ToArray());
		if (!useLobby)
		{
			// Without a lobby nothing asks for a zone: it is loaded as a developer would.
			LoadLevelUtility.LoadLevel(zone);
			Assert.True(StepUntil(() => uLink.Network.isServer && Time.timeScale == 0), "the zone's server did not start");
			return server;
		}

		// The lobby checks the version; the server logs in with its token.
		Assert.True(StepUntil(() => lobby.m_Joined != uLink.NetworkPeer.unassigned), "the server did not connect to the lobby");
		lobby.SendToPeer("VersionCheck", lobby.m_Joined, lobby.m_Settings.m_LobbyVersion);
		Assert.True(StepUntil(() => !string.IsNullOrEmpty(lobby.m_LoginToken)), "no ServerLogin");
		Assert.Equal("server-secret", lobby.m_LoginToken);

		// LoadZone: the zone loads and its NetworkObject starts the uLink server.
		lobby.SendToPeer("LoadZone", lobby.m_Joined, "Zone-MOBA");
		Assert.True(StepUntil(() => uLink.Network.isServer), "the zone's server did not start");
		Assert.Equal("Zone-MOBA", Application.loadedLevelName);
		Assert.Equal(gamePort, uLink.Network.listenPort);

		// BeginMatch: the player list reaches the zone and the lobby gets its ack.
		NetworkLobbyBase.ServerPlayerInfo[] players = { new NetworkLobbyBase.ServerPlayerInfo { Uid = 7, Token = "token-7", Username = "Seven", Team = 1 } };
		lobby.SendToPeer("BeginMatch", lobby.m_Joined, players.Length, lobby.Serialize(players), NetworkLobbyBase.MatchTypes.PVP);
		Assert.True(StepUntil(() => !string.IsNullOrEmpty(lobby.m_AckZone)), "no BeginMatchAck");
		Assert.Equal("Zone-MOBA", lobby.m_AckZone);
		// The world waits, paused, for the listed players.
		Assert.True(!paused || StepUntil(() => Time.timeScale == 0), "the world was not paused");
		return server;
	}

	/// <summary>The listed player joins: version check, login, and the server adds the player (account from the web API).</summary>
	static WireClient Join(NetworkObject server, int gamePort, string token = "token-7")
	{
		WireClient player = new WireClient(gamePort);
		Assert.True(StepUntil(() => player.Got("RPCCheckVersionNumber") != null));
		player.RPC(server.networkView.viewID, "RPCClientLogin", Login(7, token));
		Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7) != null && server.GetPlayerNodeFromUserID(7).m_NetworkPlayer != uLink.NetworkPlayer.unassigned), "the player was not added");
		return player;
	}

	[Fact]
	public void LobbyStartsTheMatchAndTheServerAdmitsOnlyListedPlayers()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		uLink.NetworkViewID view = server.networkView.viewID;
		using (WireClient listed = new WireClient(gamePort))
		using (WireClient stranger = new WireClient(gamePort))
		{
			// Each client is asked for its version first.
			Assert.True(StepUntil(() => listed.Got("RPCCheckVersionNumber") != null && stranger.Got("RPCCheckVersionNumber") != null));
			Assert.Equal("1.0.1.11.c", listed.Got("RPCCheckVersionNumber")[0]);

			stranger.RPC(view, "RPCClientLogin", Login(7, "stolen-token"));
			listed.RPC(view, "RPCClientLogin", Login(7, "token-7"));
			Assert.True(StepUntil(() => stranger.m_Closed && listed.Got("RPCMatch") != null), "the wrong token was not closed or the listed one not admitted");
			Assert.False(listed.m_Closed);
			Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7).m_NetworkPlayer != uLink.NetworkPlayer.unassigned), "the player was not added");
			// The player's ship spawns, and the client is told to make it.
			Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7).m_SpawnedObject?.m_ShipInstance != null), "no ship spawned");
		}
		// A player whose connection drops is marked disconnected.
		Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7).IsDisconnected()), "the dropped player was not marked");
	}

	[Fact]
	public void APlayerWhoLogsInBeforeTheWorldsFirstSecondIsAddedOnceTheMatchStarts()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort, paused: false);
		using (WireClient player = Join(server, gamePort))
			Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7).m_SpawnedObject?.m_ShipInstance != null && Time.timeScale == 1), "no ship spawned");
	}

	[Fact]
	public void AListedPlayerWithNoOpsOrBoostsIsAdded()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		NetworkLobbyBase.ServerPlayerInfo listed = ((NetworkLobbyBase.ServerPlayerInfo[])Get(server, "m_RestrictedPlayerList"))[0];
		listed.SelectedOps = null;
		listed.SelectedBoosts = new int[0];
		using (WireClient player = Join(server, gamePort))
			Assert.Equal(-1, server.GetPlayerNodeFromUserID(7).m_Perks[0].Index);
	}

	[Fact]
	public void AShipsStateCarriesADepositPastAShortsRange()
	{
		ScrapPool pool = new GameObject("Ship").AddComponent<ScrapPool>();
		pool.m_Deposited = 40000; // under a level 7 depot's 64000
		uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
		uLink.NetworkMessageInfo info = null;
		Assert.True(pool.SubSerializeNetworkView(ref bit, ref info, true));
		uLink.BitStream sent = new uLink.BitStream(bit._data, 0, bit._data.Length * 8, false, false);
		sent.Read<int>(); // the cargo
		Assert.Equal(40000, sent.Read<int>());
	}

	[Fact]
	public void WithoutALobbyAnyLoginJoinsAndStartsTheMatch()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort, false);
		using (WireClient player = new WireClient(gamePort))
		{
			Assert.True(StepUntil(() => player.Got("RPCCheckVersionNumber") != null));
			player.RPC(server.networkView.viewID, "RPCClientLogin", Login(7, "any"));
			Assert.True(StepUntil(() => player.Got("RPCMatch") != null && Time.timeScale == 1), "the login did not start the match");
			// Once the account is loaded the login finishes, and the player stays connected.
			IDictionary pending = (IDictionary)typeof(NetworkObject).GetField("m_PendingLogins", Any).GetValue(server);
			Assert.True(StepUntil(() => pending.Count == 0));
			StepUntil(() => player.m_Closed, 0.3);
			Assert.False(player.m_Closed);
		}
	}

	/// <summary>A player the lobby gave no team joins the smaller team, wherever the player list holds the player.</summary>
	[Fact]
	public void APlayerWithoutATeamJoinsTheSmallerTeam()
	{
		PlayerNode newcomer = new PlayerNode();
		ArrayList list = new ArrayList { newcomer };
		foreach (int team in new[] { 0, 0, 1 })
			list.Add(new PlayerNode { Metrics = { Team = team } });
		EngineDriver.BuildScene(gos => Messenger<ArrayList>.AddListener(gos[0], "GetPlayerList", (ref ArrayList l) => l = list),
			("GameMode", new[] { typeof(GameModeDOTA) }));
		for (int i = 0; i < 20; i++)
		{
			newcomer.Metrics.Team = -1;
			Messenger<PlayerNode>.BroadcastToAllListeners("NewPlayerCreated", ref newcomer);
			Assert.Equal(1, newcomer.Metrics.Team);
		}
	}

	/// <summary>Each zone's server starts its mode, and networks its POIManager (whose view each joining player is given).</summary>
	[Fact]
	public void AZoneOfEachModeStartsItsModeAndNetworksItsPOIManager()
	{
		foreach (string zone in s_Zones.Keys)
		{
			Reset();
			m_ModeStarted = null;
			int gamePort;
			NetworkObject server = StartMatch(600, out gamePort, false, zone);
			Assert.True(StepUntil(() => m_ModeStarted != null), "the mode of " + zone + " did not start");
			Assert.Same(server.m_GameMode, m_ModeStarted);
			Assert.True(StepUntil(() => POIManager.GetPOIManagerGameObject().GetComponent<uLink.NetworkView>()?.viewID.id > 0), "no POIManager view in " + zone);
			// The capture mode holds the points that registered with it.
			CapturePoint[] points = null;
			Messenger<CapturePoint[]>.BroadcastToAllListeners("GetCapturePoints", ref points);
			Assert.Equal(zone == "Zone-Capture" ? 1 : 0, points?.Length ?? 0);
		}
	}

	[Fact]
	public void AMatchRelaysChatAndEndsOnItsTimerWithStatsSaved()
	{
		int gamePort;
		NetworkObject server = StartMatch(1, out gamePort);
		using (WireClient player = Join(server, gamePort))
		{
			string handle = server.GetPlayerNodeFromUserID(7).Metrics.Handle;

			// Chat: "/all" goes to everyone under the sender's handle, and into the chat log.
			player.RPC(server.networkView.viewID, "ApplyGlobalChatText", "", "/all good game", false);
			Assert.True(StepUntil(() => player.Got("ApplyGlobalChatText") != null), "the chat was not relayed");
			Assert.Equal(new object[] { handle, " good game", false }, player.Got("ApplyGlobalChatText"));
			string chatLog = (string)typeof(NetworkObject).GetField("sChatLogFile", Any).GetValue(null);
			Assert.Contains("[" + handle + "]: /all good game", File.ReadAllText(chatLog));
			File.Delete(chatLog);

			// The match timer ends the match: the clients get the result and the match is saved.
			Assert.True(StepUntil(() => player.Got("RPCMatchOver") != null, 15), "no RPCMatchOver");
			Assert.True(StepUntil(() => player.Got("RPCSafeToSave") != null && m_Api.GetAccount(7).Matches == 1, 15), "the match was not saved");
			// Ten seconds later the server quits.
			Assert.True(StepUntil(() => EngineDriver.QuitRequested, 15), "the server did not quit");
		}
	}

	[Fact]
	public void AConcedeVoteThatPassesEndsTheMatch()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		ConcedeHandler concede = server.GetComponent<ConcedeHandler>();
		concede.m_ConcedeVoteInitialDelay = concede.m_IndividualConcedeInitiateBuffer = 0;
		concede.m_ConcedeFinalDelay = 0.1f;
		using (WireClient player = Join(server, gamePort))
		{
			player.RPC(server.networkView.viewID, "RequestConcede");
			Assert.True(StepUntil(() => player.Got("ConcedeInitiated") != null), "no ConcedeInitiated");
			Assert.Equal(new object[] { 1, 0, 0, 1 }, player.Got("ConcedeInitiated"));

			player.RPC(server.networkView.viewID, "ConcedeReply", true);
			Assert.True(StepUntil(() => player.Got("ConcedeFinish") != null), "no ConcedeFinish");
			Assert.Equal(new object[] { 1, 0, 0 }, player.Got("ConcedeStatus"));
			Assert.Equal(new object[] { true }, player.Got("ConcedeFinish"));
			// Team 1 conceded: team 0 wins.
			Assert.True(StepUntil(() => player.Got("RPCMatchOver") != null), "the match did not end");
			Assert.Equal(0, player.Got("RPCMatchOver")[2]);
		}
	}

	[Fact]
	public void AFireTriggerFromTheClientLaunchesTheShipsWeaponsProjectileOnTheServer()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		using (WireClient player = Join(server, gamePort))
		{
			Assert.True(StepUntil(() => server.GetPlayerNodeFromUserID(7).m_SpawnedObject?.m_ShipInstance != null), "no ship spawned");
			PlayerNode node = server.GetPlayerNodeFromUserID(7);
			GameObject ship = node.m_SpawnedObject.m_ShipInstance.gameObject;
			// What the client's NetworkHints sends for the fire key of the weapon's first loadout.
			player.RPC(ship.GetComponent<uLink.NetworkView>().viewID, "FWS", 2, true, 0f);
			Assert.True(StepUntil(() => UnityEngine.Object.FindObjectOfType<Projectile>() != null), "no projectile launched");
			Projectile shot = UnityEngine.Object.FindObjectOfType<Projectile>();
			Assert.Same(ship, shot.GetOriginatingGameObject());
			Assert.Same(((LoadoutLauncher)HostProgram.s_weapons[node.Metrics.WeaponType].GetComponent<Weapon>().m_Loadouts[0]).m_ProjectilePrefab, shot.GetMyPrefabProjectile());
		}
	}

	[Fact]
	public void ABanIsLoggedToTheWebApiAndTheLobbyAndKicksThePlayer()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		using (WireClient player = Join(server, gamePort))
		{
			// What NetworkHints sends after too many speed-hack triggers.
			long id = 7;
			int minutes = 60, banType = 2;
			string reason = "cheating";
			PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.AUTO;
			Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("DrameLor:BanPlayer", ref id, ref minutes, ref banType, ref reason, ref platform);
			Assert.True(StepUntil(() => m_Lobby.m_Kicked == 7 && player.m_Closed), "the lobby was not told or the player not kicked");
			Assert.Single(m_Api.GetAccount(7).Disciplines);
		}
	}

	[Fact]
	public void AShipMovingTooFastCountsSpeedHackTriggersAndOneStandingStillIsKicked()
	{
		int gamePort;
		NetworkObject server = StartMatch(600, out gamePort);
		using (WireClient player = Join(server, gamePort))
		{
			// The player's ship on the server (normal top speed 80), driven by the client's updates.
			PlayerNode node = server.GetPlayerNodeFromUserID(7);
			server.m_AFKKickTime = 1; // AFKKickTimeOverride
			Assert.True(StepUntil(() => node.m_SpawnedObject?.m_ShipInstance != null), "no ship spawned");
			GameObject ship = node.m_SpawnedObject.m_ShipInstance.gameObject;
			// A new ship's first two seconds (server time) are not checked; the frames meanwhile stay short of an AFK check.
			double spawned = uLink.NetworkTime.serverTime;
			StepUntil(() => uLink.NetworkTime.serverTime > spawned + 2.05, 5, 0.002f);

			// 1000 units in 1.2 seconds: over ten times the top speed.
			double t0 = uLink.NetworkTime.serverTime;
			foreach ((double at, float x) in new[] { (0.0, 0f), (0.5, 500f), (1.2, 1000f) })
			{
				uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
				Vector3 position = new Vector3(x, 0, 0);
				NetworkHelpers.Serialize2D(ref bit, ref position);
				player.RPCAt(t0 + at, ship.GetComponent<uLink.NetworkView>().viewID, "CU", (byte)NetworkHints.StreamMask.Position, bit._data);
				StepUntil(() => false, 0.05);
			}
			Assert.True(StepUntil(() => player.Got("SSCtr") != null), "the player was not made a suspect");
			Assert.Equal(new object[] { true }, player.Got("SSCtr"));
			Assert.InRange(node.Metrics.SpeedHackTriggers, 6, 75);

			// Standing still past the AFK time (checked every five seconds) gets the player kicked.
			for (int i = 0; i < 40 && !player.m_Closed; i++) { EngineDriver.Step(0.5f); Thread.Sleep(5); }
			Assert.True(player.m_Closed, "the AFK player was not kicked");
			Assert.Equal(1, node.m_AFKTimes);
		}
	}
}
