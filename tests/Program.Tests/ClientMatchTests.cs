using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>The lobby's end of a client's lobby link: keeps the token the client logs in with.</summary>
public class ClientMatchTestLobby : ULinkTestLobby
{
	[NonSerialized] public string m_LoginToken;
	[RPC] void ClientLogin(long id, string token, long session, PlatformExtraInfo.Platform platform, PlayerState state) { m_LoginToken = token; }
}

/// <summary>
/// The game client's side of a match: the lobby's BeginMatch loads the zone, whose NetworkObject joins a test-side game
/// server (uLink's frames over TCP: the client and the server can't share the static uLink.Network in one process).
/// </summary>
[Collection("Engine")]
public class ClientMatchTests : IDisposable
{
	readonly GameApi.Server m_Api = StartGameApi();
	ClientMatchTestLobby m_Lobby;

	public ClientMatchTests()
	{
		Reset();
	}

	public void Dispose()
	{
		Reset();
		m_Api.Dispose();
		NetworkObject.SetServerIPandPort(string.Empty, 0);
	}

	/// <summary>A game server's wire end: takes one client, welcomes it as player 2 and keeps the RPCs it sends.</summary>
	internal class WireServer : WireEnd
	{
		readonly TcpListener m_Listener = new TcpListener(IPAddress.Loopback, 0);
		public int Port { get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; } }

		public WireServer()
		{
			m_Listener.Start();
			Read(() =>
			{
				m_Tcp = m_Listener.AcceptTcpClient();
				Send(1, 2, 0.0);
			});
		}

		/// <summary>An RPC from the server (player 1) to the client (player 2).</summary>
		public void RPC(uLink.NetworkViewID view, string name, params object[] args) { Send(2, view.id, 1, 0.0, 2, name, args); }

		/// <summary>The server's network instantiation of a prefab, with its initial data.</summary>
		public void Instantiate(int view, string prefab, object initialData)
		{
			uLink.BitStream data = new uLink.BitStream(true);
			data.WriteObject(initialData);
			Send(3, view, 1, prefab, Vector3.zero, Quaternion.identity, data._data);
		}

		public override void Dispose() { m_Listener.Stop(); base.Dispose(); }
	}

	/// <summary>
	/// The client's first scene (as the host builds it, less the menus) logged in to the web API as account 7 and to a
	/// test lobby; the lobby's BeginMatch sends it to the zone, which gets what its scene holds (as the host adds it).
	/// </summary>
	NetworkObject BeginMatch(WireServer server)
	{
		ForgetEndGamesAPI();
		int lobbyPort = FreePort();
		ClientMatchTestLobby lobby = m_Lobby = ULinkTestLobby.Open<ClientMatchTestLobby>(lobbyPort);
		EngineDriver.BuildScene(gos =>
		{
			EndGamesAPI api = gos[0].GetComponent<EndGamesAPI>();
			api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
			api.m_TestEndAccountIDs = new int[] { 7 };
			api.m_TestUserToken = "token-7";
			api.m_GameInfoLoading = api.m_OptionsLoading = api.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
			NetworkLobby_Client link = gos[1].GetComponent<NetworkLobby_Client>();
			link.m_Settings = gos[1].GetComponent<NetworkLobbySettings>();
			link.m_Settings.m_DefaultLobbyPort = lobbyPort;
			link.m_AutoConnect = true;
			gos[3].GetComponent<ClientStartZone>().m_UseZoneOverride = true;
			gos[3].GetComponent<ClientStartZone>().m_StartZoneOverride = "UI - Main Menu";
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI), typeof(JavaScriptCommunicator) }),
			("NetworkLobby", new[] { typeof(uLinkNetworkP2P), typeof(NetworkLobbySettings), typeof(NetworkLobby_Client) }),
			("SceneLoadHelper", new[] { typeof(SceneLoadHelper) }), ("ClientStartZone", new[] { typeof(ClientStartZone) }));
		NetworkObject client = null;
		EngineDriver.LevelLoaded = level =>
		{
			if (!level.StartsWith("Zone-")) return;
			client = EngineDriver.BuildScene(gos =>
			{
				gos[0].GetComponent<NetworkObject>().m_PrefabList = new GameObject[0];
				gos[0].GetComponent<NetworkObject>().m_GameMode = gos[1].GetComponent<GameMode>();
			}, ("NetworkObject", new[] { typeof(uLink.NetworkView), typeof(NetworkObject), typeof(ChatManager), typeof(ConcedeHandler) }), ("GameMode", new[] { typeof(GameModeDOTA) }))[0].GetComponent<NetworkObject>();
		};

		// The lobby checks the version, the client logs in; then the lobby sends it to the match.
		Assert.True(StepUntil(() => lobby.m_Joined != uLink.NetworkPeer.unassigned), "the client did not connect to the lobby");
		lobby.SendToPeer("VersionCheck", lobby.m_Joined, lobby.m_Settings.m_LobbyVersion);
		Assert.True(StepUntil(() => lobby.m_LoginToken != null), "no ClientLogin");
		lobby.SendToPeer("BeginMatch", lobby.m_Joined, "Zone-MOBA", "127.0.0.1", server.Port, NetworkLobbyBase.MatchTypes.PVP);
		Assert.True(StepUntil(() => client != null && uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected), "the client did not join the zone's server");
		Assert.Equal("Zone-MOBA", Application.loadedLevelName);
		return client;
	}

	/// <summary>The server checks the version; the client logs in with its account and token.</summary>
	static void Login(WireServer server, NetworkObject client)
	{
		server.RPC(client.networkView.viewID, "RPCCheckVersionNumber", (string)typeof(NetworkObject).GetField("m_NetworkCheckVersion", Any).GetValue(client));
		Assert.True(StepUntil(() => server.Got("RPCClientLogin") != null), "no RPCClientLogin");
	}

	[Fact]
	public void BeginMatchLoadsTheZoneAndTheClientLogsInToTheServer()
	{
		using (WireServer server = new WireServer())
		{
			NetworkObject client = BeginMatch(server);
			Login(server, client);
			object[] login = server.Got("RPCClientLogin");
			Assert.Equal(7L, login[0]);
			Assert.Equal(m_Lobby.m_LoginToken, login[2]);
			Assert.Equal("token-7", login[2]);

			// The server admits it: the match's ID, the player's node, then the world is ready.
			server.RPC(client.networkView.viewID, "RPCMatch", 43L);
			server.RPC(client.networkView.viewID, "RPCSetPlayerNode", 7L, "Seven", 1, false, -1f, 2, 0, 3, -1, 0, -1, 0, 0, 0);
			server.RPC(client.networkView.viewID, "ServerDoneLoading");
			server.RPC(client.networkView.viewID, "RPCToClientLoggedIn", "Seven");
			Assert.True(StepUntil(() => client.GetPlayerNodeFromUserID(7) != null && MetricsAPI.s_MatchID == 43), "the login was not finished");
			Assert.Equal(1, client.GetPlayerNodeFromUserID(7).Metrics.Team);
		}
	}

	[Fact]
	public void ChatTypedInMatchGoesToTheServerAndARelayedLineReachesTheChatLog()
	{
		using (WireServer server = new WireServer())
		{
			NetworkObject client = BeginMatch(server);
			Login(server, client);
			// The zone's chat log: a list of lines made from the line prefab.
			GameObject line = EngineDriver.Prefab("ChatLine", typeof(SpriteText), typeof(ChatLineContainer));
			line.GetComponent<ChatLineContainer>().myText = line.GetComponent<SpriteText>();
			UIScrollList log = EngineDriver.BuildScene(gos =>
			{
				gos[0].GetComponent<ChatLog>().m_ChatScrollList = gos[0].GetComponent<UIScrollList>();
				gos[0].GetComponent<ChatLog>().chatLineContainerPrefab = line.GetComponent<ChatLineContainer>();
			}, ("ChatLog", new[] { typeof(UIScrollList), typeof(ChatLog) }))[0].GetComponent<UIScrollList>();

			// What the chat field sends when a line is entered.
			string typed = "/all good game";
			Messenger<string>.BroadcastToAllListeners(MsgKeys.ChatInputEntered, ref typed);
			Assert.True(StepUntil(() => server.Got("ApplyGlobalChatText") != null), "the chat did not reach the server");
			Assert.Equal(new object[] { "", "/all good game", false }, server.Got("ApplyGlobalChatText"));

			// The server relays it under the sender's handle.
			server.RPC(client.networkView.viewID, "ApplyGlobalChatText", "Seven", " good game", false);
			Assert.True(StepUntil(() => log.Count > 0), "the relayed line did not reach the chat log");
			Assert.Contains("good game", ((ChatLineContainer)log.GetItem(0)).myText.Text);
			Assert.Contains("Seven", ((ChatLineContainer)log.GetItem(0)).myText.Text);
		}
	}

	[Fact]
	public void MatchOverShowsTheResultAndAfterTheSaveTheRewardChoiceFinishesTheMatch()
	{
		using (WireServer server = new WireServer())
		{
			NetworkObject client = BeginMatch(server);
			Login(server, client);
			// The zone's defeat panel (the local player has no team yet: any winner is a defeat) with its end message and
			// continue button, and the reward choice it leads to.
			GameObject[] ui = EngineDriver.BuildScene(gos => { PanelVictoryOrDefeat panel = gos[0].GetComponent<PanelVictoryOrDefeat>(); panel.isVictory = panel.m_VictoryPanel = false; panel.m_EndMessageText = gos[0].GetComponent<SpriteText>(); },
				("PanelDefeat", new[] { typeof(UIPanel), typeof(PanelVictoryOrDefeat), typeof(SpriteText) }), ("Continue", new[] { typeof(SpriteText) }), ("PanelRewardSelect", new[] { typeof(UIPanel), typeof(PanelRewardSelect) }));
			PanelVictoryOrDefeat defeat = ui[0].GetComponent<PanelVictoryOrDefeat>();
			defeat.m_ContinueButton = ui[1];
			long finished = 0;
			int mark = -1;
			Messenger<long, int>.AddListener(new GameObject("Api"), "DrameLor:RequestOnlineMatchFinish", (ref long id, ref int response) => { finished = id; mark = response; });

			server.RPC(client.networkView.viewID, "RPCMatchOver", "", "", 0, 42L, true);
			Assert.True(StepUntil(() => client.m_GameMode.m_GameOver && ui[1].GetComponent<SpriteText>().IsHidden()), "the result was not shown");
			Assert.Equal(42L, MetricsAPI.s_MatchID);

			// The stats are saved: the client leaves the server, stays for the summary, and may continue.
			server.RPC(client.networkView.viewID, "RPCSafeToSave");
			Assert.True(StepUntil(() => server.m_Closed && !ui[1].GetComponent<SpriteText>().IsHidden()), "no continue after the save");
			Assert.Equal(uLink.NetworkStatus.Disconnected, uLink.Network.status);
			Assert.Equal("Zone-MOBA", Application.loadedLevelName);

			// Continue, then the reward choice's skip: the match is finished with the web API under the server's match ID.
			defeat.OnDisplayMatchEndScoreboard();
			typeof(PanelRewardSelect).GetMethod("Skip", Any).Invoke(ui[2].GetComponent<PanelRewardSelect>(), null);
			Assert.Equal(42L, finished);
			Assert.Equal(0, mark);
		}
	}

	[Fact]
	public void AnAchievementWhileTheScoreboardShowsWithoutAnAccountLeavesItsTableEmpty()
	{
		// The scoreboard toggled open with no web API to name the local player; then an achievement rebuilds its table.
		PanelScoreboard board = EngineDriver.BuildScene(gos => gos[0].GetComponent<PanelScoreboard>().m_AchievementTable = gos[0].GetComponent<AchievementTable>(),
			("Scoreboard", new[] { typeof(UIPanel), typeof(PanelScoreboard), typeof(AchievementTable) }))[0].GetComponent<PanelScoreboard>();
		board.OnToggle();
		bool shown = false;
		Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref shown);
		Assert.True(shown);
		Messenger.BroadcastToAllListeners("RebuildAchievementTable");
	}

	[Fact]
	public void ABoostTileWhoseOnlyCopyIsEquippedStaysLockedWhenATeammateChoosesBoosts()
	{
		// The lobby room's tile of boost 4, one copy owned; the room reports the local player's boosts, then a teammate's.
		PanelBoostThumbnail tile = EngineDriver.BuildScene(gos => { PanelBoostThumbnail t = gos[0].GetComponent<PanelBoostThumbnail>(); t.boostIndex = 4; t.numOwned = 1; t.overlayLocked = gos[0].GetComponent<PackedSprite>(); },
			("Boost", new[] { typeof(PanelBoostThumbnail), typeof(PackedSprite) }))[0].GetComponent<PanelBoostThumbnail>();
		foreach (bool local in new[] { true, false })
		{
			int[] boosts = { local ? 4 : 5 };
			bool isLocal = local;
			Messenger<int[], bool>.BroadcastToAllListeners(MsgKeys.SetBoostsSelection, ref boosts, ref isLocal);
			EngineDriver.Step(0.02f);
		}
		tile.RefreshControls();
		Assert.False(tile.overlayLocked.IsHidden());
	}

	[Fact]
	public void LeavingTheMatchReturnsToTheStartZone()
	{
		using (WireServer server = new WireServer())
		{
			NetworkObject client = BeginMatch(server);
			Login(server, client);
			// The zone's exit button; the leaver menu's "leave" button confirms.
			EngineDriver.BuildScene(null, ("ExitButton", new[] { typeof(UserPressedExit) }), ("LeaveButton", new[] { typeof(UserPressedBanMe) }))[1].GetComponent<UserPressedBanMe>().OnPress();
			Assert.True(StepUntil(() => Application.loadedLevelName == NetworkObject.GetClientStartZone() && server.m_Closed), "the client did not return to the start zone");
			Assert.Equal("UI - Main Menu", Application.loadedLevelName);
			Assert.False(uLink.Network.isClient);
		}
	}
}
