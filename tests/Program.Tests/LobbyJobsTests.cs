/*
 * Runs the lobby server end to end in xUnit tests over loopback. The constructor builds a local
 * GameApi server, an EndGamesAPI pointed at it and a NetworkLobby_Lobby. Each test then adds
 * client links, and sometimes a game-server link, as inactive GameObjects, configures them and
 * activates them. It steps the engine with StepUntil until a private field, a captured log line or
 * a messenger broadcast shows the expected outcome. Private state is read, set and invoked by name
 * through the harness's Get, Set and Call, so a renamed lobby field breaks these tests only at run
 * time. Dispose undoes the static state that setup and tests touch.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static TestHarness;

namespace Program.Tests
{
	/// <summary>
	/// The lobby server's jobs over loopback: a real NetworkLobby_Lobby (accounts from the web API
	/// stand-in through its EndGamesAPI), real NetworkLobby_Client peers and a NetworkLobby_Server.
	/// </summary>
	[Collection("Engine")]
	public class LobbyJobsTests : IDisposable
	{
		/// <summary>
		/// Game-server token the lobby is configured with: Server(ServerToken) gets listed, while
		/// any other string, as in the login test, ends in 'Invalid Server Connection'.
		/// </summary>
		const string ServerToken = "lobby-secret";

		/// <summary>
		/// Not readonly because the developer/admin test disposes this server and starts a new one
		/// at the same URL from a data file.
		/// </summary>
		GameApi.Server m_Api;
		/// <summary>
		/// One loopback port per test instance, given to the lobby as LobbyPort and to every
		/// client's and server's settings, so tests never share a lobby.
		/// </summary>
		readonly int m_Port = FreePort();
		readonly NetworkLobby_Lobby m_Lobby;
		/// <summary>
		/// Account IDs in order of Client calls, newest first. The GetLoginInfo listener always
		/// answers with index 0, so each client is meant to ask for its login info before the next
		/// Client call puts another ID in front.
		/// </summary>
		readonly List<long> m_LoginIDs = new List<long>();
		/// <summary>
		/// Engine log messages captured by OnLog. Every read and write takes a lock on the list.
		/// </summary>
		readonly List<string> m_Log = new List<string>();
		/// <summary>
		/// Owner of every messenger listener the tests add. Dispose removes its registry entry, so
		/// no listener survives into the next test.
		/// </summary>
		readonly GameObject m_Listeners;

		/// <summary>
		/// Gives the harness call a default limit of 10 seconds and a fixed third argument of
		/// 0.05f. Calls of the form StepUntil(() =&gt; false, t) just step the engine for t seconds
		/// and ignore the false result.
		/// </summary>
		static bool StepUntil(Func<bool> done, double seconds = 10) { return TestHarness.StepUntil(done, seconds, 0.05f); }

		/// <summary>The lobby program as its scene holds it, with lobbyconfig.txt keys given through its own reader.</summary>
		public LobbyJobsTests()
		{
			// Starts from the harness's reset state, the same call Dispose ends with.
			Reset();
			m_Listeners = new GameObject("TestListeners");
			ForgetEndGamesAPI();
			m_Api = StartGameApi();
			// Hooked before any component is activated, so log lines from their Awake and OnEnable
			// are captured too.
			Application.logMessageReceived += OnLog;

			GameObject apiObject = new GameObject("EndGamesAPI");
			// Built inactive so that every field below is set before the component's Awake and
			// OnEnable run on SetActive(true). The lobby and each client follow the same pattern.
			apiObject.SetActive(false);
			EndGamesAPI api = apiObject.AddComponent<EndGamesAPI>();
			api.m_Agent = EndGamesAPI.Agent.Server;
			api.m_UserLoading = EndGamesAPI.LoadStyle.NEVER;
			api.m_OptionsLoading = api.m_GameInfoLoading = EndGamesAPI.LoadStyle.PRELOAD;
			api.m_TestEndAccountIDs = new int[] { (int)EndGamesAPI.AnonymousAccountID }; // no account of its own: options load at once
			// The LOCAL environment's API URL is aimed at the in-process GameApi server, so
			// account, option and news loads go there.
			api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
			apiObject.SetActive(true);

			GameObject lobbyObject = new GameObject("Lobby");
			lobbyObject.SetActive(false);
			lobbyObject.AddComponent<uLinkNetworkP2P>();
			m_Lobby = lobbyObject.AddComponent<NetworkLobby_Lobby>();
			m_Lobby.m_Settings = lobbyObject.AddComponent<NetworkLobbySettings>();
			m_Lobby.m_MaxLobbyConnections = 16;
			m_Lobby.m_ServerToken = ServerToken;
			lobbyObject.SetActive(true);
			// These keys go through the lobby's own config reader after activation. The 0.2 s
			// start and launch delays let a full room reach launch within a few seconds of
			// stepping.
			Config("Watchdog=false", "LobbyPort=" + m_Port, "MaxClientsForMatch=4", "MinClientsForMatchStart=4", "MinClientsForRoomCreate=4",
				"UseFullRoomStartTimer=true", "FullRoomStartDelay=0.2", "ImminentLaunchDelay=0.2", "LobbyManagesServerSpawning=true", "CreateBots=false");

			// The client's account and token, as the web page hands them to the game (one account per client made).
			Messenger<long, string, string>.AddListener(m_Listeners, MsgKeys.GetLoginInfo, (ref long id, ref string token, ref string platformID) =>
			{
				id = m_LoginIDs[0];
				token = "token" + id;
			});
			// No test body runs until the lobby's m_OptionsLoaded flag turns true. On timeout the
			// failure text carries the recent log.
			Assert.True(StepUntil(() => (bool)Get(m_Lobby, "m_OptionsLoaded")), "the lobby loaded no options" + Why());
		}

		/// <summary>
		/// Returns at most the last 40 captured lines for failure messages. Math.Max keeps the skip
		/// count at zero for short logs: 25 lines skip 0, while 100 lines skip 60.
		/// </summary>
		string Why()
		{
			lock (m_Log) return "\n" + string.Join("\n", m_Log.Skip(Math.Max(0, m_Log.Count - 40)));
		}

		/// <summary>
		/// Substring match over everything captured since this instance was built. A line logged at
		/// any earlier point in the same test therefore still satisfies a later check.
		/// </summary>
		bool Logged(string part)
		{
			lock (m_Log) return m_Log.Any(l => l.Contains(part));
		}

		/// <summary>
		/// Drops messages starting with 'No server config' and ignores stack and type. Everything
		/// else is kept for Logged and Why.
		/// </summary>
		void OnLog(string message, string stack, LogType type)
		{
			if (!message.StartsWith("No server config")) lock (m_Log) m_Log.Add(message);
		}

		/// <summary>
		/// Undoes static state in order: log handlers, this test's listeners, the static server IP
		/// override, then the harness reset. The API server is stopped last.
		/// </summary>
		public void Dispose()
		{
			Application.logMessageReceived -= OnLog;
			// NetworkLobby_Lobby.HandleLog is a static handler on a static event, so it would
			// outlive this test's lobby if it were not removed here.
			Application.logMessageReceived -= NetworkLobby_Lobby.HandleLog;
			MessengerInternal.s_EventRegistry.Remove(m_Listeners); // the test's own listeners go with it
			typeof(NetworkObject).GetField("sm_ServerIPOverride", Any).SetValue(null, null); // where a BeginMatch sent the clients
			Reset();
			m_Api.Dispose();
		}

		/// <summary>
		/// Feeds each 'key=value' line to the lobby's private ProcessConfigSetting, the reader
		/// lobbyconfig.txt lines pass through. Only the pieces before and after the first '=' are
		/// used, and a line without '=' throws on kv[1].
		/// </summary>
		void Config(params string[] lines)
		{
			foreach (string line in lines)
			{
				string[] kv = line.Split('=');
				bool shutdown = false;
				Call(m_Lobby, "ProcessConfigSetting", kv[0], kv[1], shutdown);
			}
		}

		/// <summary>The values that the lobbyconfig.txt the host ships gives these keys.</summary>
		void Shipped(params string[] keys)
		{
			// Reads HostData/lobbyconfig.txt beside the test binaries and replays, in file order,
			// only the lines whose key is listed. A listed key missing from the file is simply not
			// set.
			Config(System.IO.File.ReadAllLines(System.IO.Path.Combine(AppContext.BaseDirectory, "HostData", "lobbyconfig.txt")).Where(l => keys.Contains(l.Split('=')[0])).ToArray());
		}

		/// <summary>A client program's lobby link for the account: connects, passes the version check and logs in.</summary>
		NetworkLobby_Client Client(long accountID, bool waitForLogin = true, string version = "1.0.0.1", NetworkLobbyBase.PlayerState state = NetworkLobbyBase.PlayerState.InMenu)
		{
			GameObject go = new GameObject("Client" + accountID);
			go.SetActive(false);
			go.AddComponent<uLinkNetworkP2P>();
			NetworkLobby_Client client = go.AddComponent<NetworkLobby_Client>();
			client.m_Settings = go.AddComponent<NetworkLobbySettings>();
			client.m_Settings.m_DefaultLobbyPort = m_Port;
			client.m_Settings.m_LobbyVersion = version;
			client.m_currentState = state; // a scene value: the forge scene's client is InForge
			client.m_AutoConnect = true;
			go.SetActive(true);
			// The account goes to the front only after activation. It is still in place before any
			// StepUntil steps the engine and lets the client ask for its login info.
			m_LoginIDs.Insert(0, accountID);
			// With waitForLogin false the caller does its own checking, as the refusal tests do
			// for clients the lobby must not list.
			if (waitForLogin)
				Assert.True(StepUntil(() => LobbyClient(accountID) != null), "no login for " + accountID + Why());
			return client;
		}

		/// <summary>A game server's lobby link (serverconfig.txt keys through its own reader) that logs in with the token.</summary>
		NetworkLobby_Server Server(string token)
		{
			GameObject go = new GameObject("Server");
			go.SetActive(false);
			go.AddComponent<uLinkNetworkP2P>();
			NetworkLobby_Server server = go.AddComponent<NetworkLobby_Server>();
			server.m_Settings = go.AddComponent<NetworkLobbySettings>();
			server.m_ServerToken = token;
			go.SetActive(true);
			foreach (string line in new[] { "Watchdog=false", "Lobby=true", "LobbyPort=" + m_Port, "ExternalIP=127.0.0.9" })
				Call(server, "ProcessConfigSetting", line.Split('=')[0], line.Split('=')[1]);
			Call(server, "ConnectToLobby"); // as its game server comes up
			return server;
		}

		/// <summary>The lobby's record of a logged-in account, or null.</summary>
		object LobbyClient(long accountID)
		{
			// Searches the lobby's per-state dictionaries in turn, skipping any name the class
			// lacks, and returns the first record with a matching Uid. A record whose
			// WaitingOnInitialLoad is still true counts as absent, which is what Client's login
			// wait relies on.
			foreach (string list in new[] { "m_IdleClientList", "m_QueuedClientList", "m_QueuedClientListLevel1", "m_ClientsInPreRoom", "m_ClientsInRooms", "m_SoloClientList" })
			{
				FieldInfo f = typeof(NetworkLobby_Lobby).GetField(list, Any);
				if (f == null) continue;
				foreach (object c in ((IDictionary)f.GetValue(m_Lobby)).Values)
					if ((long)Get(c, "Uid") == accountID && !(bool)Get(c, "WaitingOnInitialLoad")) return c;
			}
			return null;
		}

		/// <summary>The menu's path into a queue: the pre-room (JPR, answered by ATPR), then ClientJoinQueue (answered by AddToQueue).</summary>
		void Queue(NetworkLobby_Client client, NetworkLobbyBase.MatchTypes type)
		{
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(client.gameObject, MsgKeys.RequestJoinPreRoom, ref type);
			// The account ID is recovered from the GameObject name Client gave it: 'Client' is 6
			// characters, so 'Client101' yields 101.
			Assert.True(StepUntil(() => (bool)Get(LobbyClient(long.Parse(client.name.Substring(6))), "IsInPreRoom")), "no pre-room" + Why());
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(client.gameObject, MsgKeys.RequestJoinQueue, ref type);
			Assert.True(StepUntil(() => (bool)Get(client, "m_InQueue") && !(bool)Get(client, "m_InPreRoom")), "not queued" + Why()); // AddToQueue ends the pre-room
		}

		/// <summary>
		/// Full match path: queue, room formed once a server logs in, bots fill the teams, LoadZone
		/// and BeginMatch, a spawn request for a new server, then a rejoin.
		/// </summary>
		[Fact]
		public void TwoClientsQueueIntoARoomWithBotsTheMatchBeginsOnTheServerAndADroppedPlayerRejoins()
		{
			Config("MaxClientsForMatch=8"); // PVP takes half: two a team, so one bot joins each player
			// The bots' loadouts and the ship list, as the host's lobby scene holds them.
			ShipList();
			AIPlayerDefinitions bots = m_Lobby.m_BotDefinitions = new GameObject("Bots").AddComponent<AIPlayerDefinitions>();
			// The bot definitions come from the host program's data, so the bots seated below
			// carry those loadouts.
			bots.m_Definitions = HostProgram.s_bots;
			NetworkLobby_Client a = Client(101);
			NetworkLobby_Client b = Client(102);
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			foreach (NetworkLobby_Client c in new[] { a, b })
				Queue(c, pvp);
			// No room forms until a game server has logged in.
			StepUntil(() => false, 0.3);
			Assert.False((bool)Get(a, "m_InRoom"));

			NetworkLobby_Server server = Server(ServerToken);
			Assert.True(StepUntil(() => (bool)Get(a, "m_InRoom") && (bool)Get(b, "m_InRoom")), "no room entered" + Why());
			// The full-room timer runs out, then the imminent-launch timer: the server is told to load the zone.
			Assert.True(StepUntil(() => Logged("Received LoadZone request from Lobby (Zone-")), "no LoadZone" + Why());
			Messenger.Broadcast(server.gameObject, "ServerStarted"); // what the loaded zone's NetworkObject says
			// Four seats: the two clients and, as the count below confirms, two bots.
			Assert.True(StepUntil(() => ((Array)Get(server, "m_spiList")).Length == 4), "no BeginMatch on the server" + Why());
			Assert.Equal(2, ((IEnumerable)Get(server, "m_spiList")).Cast<object>().Count(p => (bool)Get(p, "IsBot")));
			// BeginMatchAck from the server sends both clients to it.
			Assert.True(StepUntil(() => (string)typeof(NetworkObject).GetField("sm_ServerIPOverride", Any).GetValue(null) == "127.0.0.9"), "no BeginMatch on the clients" + Why());
			// The clients list bots under negative keys; -1 is checked in a's list and -2 in b's.
			Assert.True(StepUntil(() => ((IDictionary)Get(a, "m_PlayerInfoList")).Contains(-1) && ((IDictionary)Get(b, "m_PlayerInfoList")).Contains(-2)), "the bots were not announced" + Why());

			// The machine now has no free server: the lobby's ServerCheck asks that server to spawn another.
			string spawned = null;
			// Records the process name of any spawn request raised through the instance-server
			// communicator.
			Messenger<string, bool>.AddListener(m_Listeners, InstanceServerCommunicator.MsgRequestNewProcess, (ref string name, ref bool immortal) => spawned = name);
			// Waits up to 15 s instead of the default 10, and passes only when the requested
			// process is named VorpServer.
			Assert.True(StepUntil(() => spawned == "VorpServer", 15), "no SpawnNewServer" + Why());

			// A player who dropped out comes back: the lobby offers the match, renews the server's token and sends the client there.
			UnityEngine.Object.DestroyImmediate(a.gameObject);
			// Cleared so the check below proves a fresh send to the server, not the value left by
			// the earlier BeginMatch.
			typeof(NetworkObject).GetField("sm_ServerIPOverride", Any).SetValue(null, null);
			// Client(101) puts 101 back at the front of m_LoginIDs, so the new link logs in as the
			// same account.
			NetworkLobby_Client back = Client(101);
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(back.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
			Assert.True(StepUntil(() => Logged("Received 'Existing Match' From Lobby")), "no ExistingMatch" + Why());
			Call(back, "RejoinExistingMatch_Yes"); // the box's Rejoin
			Assert.True(StepUntil(() => Logged("Lobby requested UpdatePlayer: 101") && (string)typeof(NetworkObject).GetField("sm_ServerIPOverride", Any).GetValue(null) == "127.0.0.9"), "no rejoin" + Why());
		}
			/// <summary>
			/// Each refusal case runs in one lobby, one after another: version, ban, mute,
			/// duplicate login, then server token.
			/// </summary>
			[Fact]
		public void LoginRefusesOldVersionsBannedAccountsDuplicatesAndServersWithAWrongToken()
		{
			// Not waited on: a client with a wrong version is never listed.
			NetworkLobby_Client old = Client(200, false, "1.0.0.0");
			Assert.True(StepUntil(() => Logged("Lobby version mismatch")), "no version check" + Why());
			// The client expects the disconnect, and the lobby never logged verification info for
			// 200, so the version check ended the login early.
			Assert.True(StepUntil(() => (bool)Get(old, "m_ExpectDisconnect") && !Logged("Received Client Verification Info: 200")));


			// A discipline of action 1 that ends a day from now is stored on the account before it
			// logs in; the lobby is expected to answer with 'Banned'.
			m_Api.GetAccount(201).Disciplines.Add(new JObject { ["DisciplineAction"] = 1, ["DisciplineEndDate"] = DateTime.UtcNow.AddDays(1), ["DisciplineMessage"] = "cheating" });
			NetworkLobby_Client banned = Client(201, false);
			Assert.True(StepUntil(() => Logged("Received 'Banned' From Lobby")), "no Banned" + Why());
			// m_SentLogin turning false is what these tests read as the client's lobby link having
			// dropped.
			Assert.True(StepUntil(() => !(bool)Get(banned, "m_SentLogin")), "the banned client stayed connected");
			Assert.Null(LobbyClient(201));

			m_Api.GetAccount(202).Disciplines.Add(new JObject { ["DisciplineAction"] = 3, ["DisciplineEndDate"] = DateTime.UtcNow.AddDays(1), ["DisciplineMessage"] = "spam" });
			// A muted account still logs in fully (the default wait) and keeps a MutedUntil value
			// on its record.
			Client(202);
			Assert.True(StepUntil(() => Logged("Received 'Muted' From Lobby")), "no Muted" + Why());
			Assert.NotNull(Get(LobbyClient(202), "MutedUntil"));

			NetworkLobby_Client first = Client(203);
			// A second link for the same account: the lobby keeps it and drops the first one.
			NetworkLobby_Client second = Client(203, false);
			Assert.True(StepUntil(() => Logged("Received 'Duplicate Login' From Lobby") && !(bool)Get(first, "m_SentLogin")), "the first login was not kicked" + Why());
			Assert.True((bool)Get(second, "m_SentLogin"));

			Server("wrong-token");
			Assert.True(StepUntil(() => Logged("Invalid Server Connection")), "no token check" + Why());
			// The wrong-token server must not be listed; the next server with the right token must
			// make the count exactly 1.
			Assert.Empty((IDictionary)Get(m_Lobby, "m_EmptyServerList"));
			Server(ServerToken);
			Assert.True(StepUntil(() => ((IDictionary)Get(m_Lobby, "m_EmptyServerList")).Count == 1), "the server was not listed");
		}

		/// <summary>
		/// An account reload that finds no record must still clear the record's wait counter.
		/// </summary>
		[Fact]
		public void AnAccountLoadThatFindsNoRecordStillEndsAListedClientsWait()
		{
			Client(401);
			object record = LobbyClient(401);
			Set(record, "UserInfoWaitCounter", 1); // as a purchase notice leaves it while the account reloads
			long id = 401;
			Messenger<long>.BroadcastToAllListeners("DrameLor:UnloadUser", ref id); // the web API's copy holds no record now
			// Calls the lobby's load handler directly with the unloaded ID. The counter set to 1
			// above must come back to 0 even though the reload finds nothing.
			Call(m_Lobby, "OnLoadUserInfo", id);
			Assert.Equal(0, Get(record, "UserInfoWaitCounter"));
		}

		/// <summary>The leader, in the PVP pre-room, invites the friend, who accepts (the invite box's Yes).</summary>
		void Party(NetworkLobby_Client leader, NetworkLobby_Client friend, long leaderID, long friendID)
		{
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(leader.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
			Assert.True(StepUntil(() => (bool)Get(LobbyClient(leaderID), "IsInPreRoom")));
			Messenger<long>.Broadcast(leader.gameObject, "RequestInviteToParty", ref friendID);
			// -1 means no invite is pending; any other value shows the PartyRequest reached the
			// friend.
			Assert.True(StepUntil(() => (int)Get(friend, "m_CurrentPartyInviteID") != -1), "no PartyRequest" + Why());
			// Accepts through the same method the invite box's Yes calls.
			Call(friend, "PartyRequest_Accept");
			Assert.True(StepUntil(() => (bool)Get(leader, "m_InParty") && (bool)Get(friend, "m_InParty")), "no party" + Why());
		}

		[Fact]
		public void AnAcceptedPartyInviteJoinsBothAndLeavingTellsTheOther()
		{
			// The party size limit here comes from the shipped config, not the constructor's keys.
			Shipped("MaxPartySize");
			NetworkLobby_Client leader = Client(301);
			NetworkLobby_Client friend = Client(302);
			long friendID = 302;
			Party(leader, friend, 301, friendID);
			// The leader's player list holds both party members.
			Assert.Equal(2, ((IDictionary)Get(leader, "m_PlayerInfoList")).Count);
			bool online = false, canInvite = false;
			// Keeps the last status broadcast; the test only checks that the friend is online and
			// invitable.
			Messenger<long, bool, bool, string, string>.AddListener(m_Listeners, "LobbyPlayerStatus", (ref long id, ref bool on, ref bool invitable, ref string platformID, ref string handle) => { online = on; canInvite = invitable; });
			Messenger<long>.Broadcast(leader.gameObject, "RequestLobbyPlayerStatus", ref friendID);
			Assert.True(StepUntil(() => online && canInvite), "no PlayerStatus" + Why());

			Messenger.Broadcast(friend.gameObject, "RequestLeaveParty");
			Assert.True(StepUntil(() => !(bool)Get(friend, "m_InParty") && Logged("Received 'Party Leave' From Lobby: ")), "no PartyLeave" + Why());
			// After leaving, the friend's lobby record has no Party.
			Assert.Null(Get(LobbyClient(302), "Party"));
		}

		[Fact]
		public void ADeclinedInviteNamesTheInviterAndTheInvitee()
		{
			// Room for three in a party, so the invite itself is not refused on size.
			Config("MaxPartySize=3");
			NetworkLobby_Client leader = Client(321);
			NetworkLobby_Client friend = Client(322);
			List<string> boxes = new List<string>();
			// Keeps only the message text of every custom message box shown in this process, from
			// either client.
			Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(m_Listeners, "MessageBoxCustom",
				(ref string box, ref MonoBehaviour target, ref string yes, ref string no, ref string message, ref string labels) => boxes.Add(message));
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(leader.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
			Assert.True(StepUntil(() => (bool)Get(LobbyClient(321), "IsInPreRoom")));
			long friendID = 322;
			Messenger<long>.Broadcast(leader.gameObject, "RequestInviteToParty", ref friendID);
			// The names come out as 'Player' plus the account ID, e.g. Player321 for the inviter.
			Assert.True(StepUntil(() => boxes.Contains("Player321 has invited you to a team.")), string.Join("\n", boxes) + Why());
			Call(friend, "PartyRequest_Cancel"); // the invite box's No
			Assert.True(StepUntil(() => boxes.Contains("Player322 declined your invitation.")), string.Join("\n", boxes) + Why());
		}

		/// <summary>
		/// A queued party must land in one room on one team, counted once in the room tally.
		/// </summary>
		[Fact]
		public void APartyQueuesTogetherIntoOneTeam()
		{
			// MaxClientsForMatch from the shipped file replaces the constructor's value of 4.
			Shipped("MaxPartySize", "MaxClientsForMatch");
			Config("SendUserCountPeriod=0.1");
			int inRooms = -1;
			// Keeps the third count of the NumInLobbyUpdated broadcast, the one checked as players
			// in rooms.
			Messenger<int, int, int, int, int>.AddListener(m_Listeners, "NumInLobbyUpdated", (ref int i, ref int q, ref int r, ref int m, ref int solo) => inRooms = r);
			NetworkLobby_Client leader = Client(311);
			NetworkLobby_Client friend = Client(312);
			Party(leader, friend, 311, 312);

			// The leader queues the party; both are queued, then seated on one team.
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			// Only the leader asks to queue; the friend's m_InQueue turning true shows the party
			// was queued as a whole.
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(leader.gameObject, MsgKeys.RequestJoinQueue, ref pvp);
			Assert.True(StepUntil(() => (bool)Get(friend, "m_InQueue")), "the party was not queued" + Why());
			// The server logs in only after the party is queued, so room forming starts here.
			Server(ServerToken);
			Assert.True(StepUntil(() => (bool)Get(leader, "m_InRoom") && (bool)Get(friend, "m_InRoom")), "no room" + Why());
			// Both records carry the same Team value.
			Assert.Equal(Get(LobbyClient(311), "Team"), Get(LobbyClient(312), "Team"));
			// Counted once each: out of the pre-room, into the room.
			Assert.True(StepUntil(() => inRooms == 2), "rooms counted " + inRooms);
			// No queued entry is left behind once the party is seated.
			Assert.Empty((IDictionary)Get(m_Lobby, "m_QueuedClientList"));
			// No logged message mentions 'same key', the wording of a dictionary's duplicate-key
			// exception.
			Assert.False(Logged("same key"), Why());
		}

		/// <summary>
		/// Idle chat goes to every idle client, and a spammer is disconnected and given a mute
		/// through the API.
		/// </summary>
		[Fact]
		public void IdleChatIsRelayedAndASpammerIsMutedThroughTheApi()
		{
			// One chat allowed per 60-second window, so any further message within the test counts
			// toward spam.
			Config("ChatSpamCountLimit=1", "AllowableSecondsPerChat=60");
			List<string> lines = new List<string>();
			// Records 'Name: Text' for every chat line shown by either client in this process.
			Messenger<ChatEntry>.AddListener(m_Listeners, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => lines.Add(e.Name + ": " + e.Text));
			NetworkLobby_Client talker = Client(401);
			Client(402);
			string message = "hello";
			Messenger<string>.Broadcast(talker.gameObject, MsgKeys.ChatInputEntered, ref message);
			// Both idle clients (the speaker too) get it.
			Assert.True(StepUntil(() => lines.Count(l => l == "Player401: hello") == 2), "chat not relayed" + Why());

			// Two more messages within seconds of the first exceed the limits set above.
			for (int i = 0; i < 2; i++)
				Messenger<string>.Broadcast(talker.gameObject, MsgKeys.ChatInputEntered, ref message);
			Assert.True(StepUntil(() => !(bool)Get(talker, "m_SentLogin")), "the spammer stayed connected" + Why());
			// The mute is saved through the web API as a discipline with action 3 on account 401.
			Assert.True(StepUntil(() => m_Api.GetAccount(401).Disciplines.Any(d => (int)d["DisciplineAction"] == 3)), "no mute saved" + Why());
			// Still only the two copies of the first message: the spam lines were not relayed.
			Assert.Equal(2, lines.Count(l => l == "Player401: hello"));
		}
			[Fact]
		public void GlobalMapVoteCountsAVoteAndUserCountsReachTheClients()
		{
			// A long 600 s vote period keeps the choices fixed, while the 0.1 s update and count
			// periods make broadcasts arrive quickly.
			Config("UseGlobalMapVote=true", "GlobalMapVotePeriod=600", "NumGlobalMapsForVoting=10", "GlobalMapVoteUpdatePeriod=0.1", "SendUserCountPeriod=0.1");
			int idle = -1;
			// Keeps the first count of NumInLobbyUpdated, the idle total; with two logged-in
			// clients it should reach 2.
			Messenger<int, int, int, int, int>.AddListener(m_Listeners, "NumInLobbyUpdated", (ref int i, ref int q, ref int r, ref int m, ref int solo) => idle = i);
			NetworkLobby_Client voter = Client(501);
			Client(502);
			Assert.True(StepUntil(() => idle == 2), "no user count" + Why());

			// Waits until more than one choice has arrived, so choices[1] below exists.
			Assert.True(StepUntil(() => ((int[])Get(voter, "m_GlobalMapVoteCurrentChoices")).Length > 1), "no map vote info" + Why());
			// Every map but the current one is offered: the match zones, never a tutorial.
			int[] choices = (int[])Get(voter, "m_GlobalMapVoteCurrentChoices");
			Assert.DoesNotContain(choices, id => Utilities.GetZoneMapNameByID(id).Contains("Tutorial"));
			int choice = choices[1];
			Messenger<int>.Broadcast(voter.gameObject, "SendGlobalMapVote", ref choice);
			Assert.True(StepUntil(() => (int)Get(voter, "m_GlobalMapVoteCurrentSelection") == choice), "the vote was not taken" + Why());
			// The totals must be 1 at the chosen map's position and 0 elsewhere; e.g. with choices
			// {a, b, c} and b chosen, the expected totals are {0, 1, 0}.
			Assert.True(StepUntil(() => ((int[])Get(voter, "m_GlobalMapVoteCurrentVotes")).SequenceEqual(choices.Select(id => id == choice ? 1 : 0))), "the totals were not sent");
		}

		[Fact]
		public void MaintenanceNewsAndAShutdownInTheConfigReachTheClients()
		{
			// The API server's private data is edited directly, so the news item is served on the
			// client's next load.
			JObject data = (JObject)typeof(GameApi.Server).GetField("m_Data", Any).GetValue(m_Api);
			((JArray)data["News"]).Add(new JObject { ["NewsID"] = 2, ["Category"] = "notifications", ["Subject"] = "Maintenance at noon", ["PostDate"] = "2026-01-01T00:00:00Z", ["IsFeatured"] = false });
			NetworkLobby_Client client = Client(601);
			// A news item in the 'notifications' category arrives on the client as its maintenance
			// message, taken from the Subject.
			Assert.True(StepUntil(() => (string)Get(client, "m_MaintenanceMessage") == "Maintenance at noon"), "no maintenance notice" + Why());

			string config = ConfigHelper.GetLobbyConfig();
			System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(config));
			// A config file holding only the shutdown keys is written where the lobby reads its
			// config.
			System.IO.File.WriteAllText(config, "Shutdown=true\nShutdownMessage=Back soon\n");
			try
			{
				Call(m_Lobby, "LoadConfigFile"); // the 30 s re-read
				Assert.True(StepUntil(() => Logged("Received Lobby Shutdown")), "no LobbyShutdown" + Why());
				NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
				Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(client.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
				// After 0.3 s of stepping, the pre-room request made during the shutdown must not
				// have placed the client.
				StepUntil(() => false, 0.3);
				Assert.False((bool)Get(LobbyClient(601), "IsInPreRoom"));
			}
			finally
			{
				// The file is removed even when an assertion fails, so later tests do not read a
				// shutdown.
				System.IO.File.Delete(config);
			}
			// Reading again with the file gone must clear m_Shutdown.
			Call(m_Lobby, "LoadConfigFile");
			Assert.False((bool)Get(m_Lobby, "m_Shutdown"));
		}

		/// <summary>
		/// Room chat stays within the team, and leaving a room saves a timed ban while leaving a
		/// queue does not.
		/// </summary>
		[Fact]
		public void RoomChatStaysInTheTeamAndLeavingARoomBansTheLeaver()
		{
			Config("ImminentLaunchDelay=600", "BanOnLeaveRoomEnabled=true", "BanRoomLeaverForMinutes=5"); // the room waits to launch
			NetworkLobby_Client leaver = Client(701);
			NetworkLobby_Client stayer = Client(702);
			// Leaving the queue (not a room) goes back to idle unpunished.
			NetworkLobby_Client searcher = Client(703);
			// The searcher queues and then leaves before any server exists, so it never reaches a
			// room.
			Queue(searcher, NetworkLobbyBase.MatchTypes.PVP);
			Messenger.Broadcast(searcher.gameObject, MsgKeys.RequestDisconnectFromLobby);
			// The idle list is keyed by the record's Peer, so this checks that the searcher is
			// back among idle clients.
			Assert.True(StepUntil(() => ((IDictionary)Get(m_Lobby, "m_IdleClientList")).Contains(Get(LobbyClient(703), "Peer"))), "not back to idle" + Why());
			Queue(leaver, NetworkLobbyBase.MatchTypes.PVP);
			Queue(stayer, NetworkLobbyBase.MatchTypes.PVP);
			Server(ServerToken);
			// Two entries in the stayer's player list show the room holds both players.
			Assert.True(StepUntil(() => ((IDictionary)Get(stayer, "m_PlayerInfoList")).Count == 2), "no room" + Why());

			// Room chat goes to the speaker's team only (here: the speaker alone).
			List<string> lines = new List<string>();
			Messenger<ChatEntry>.AddListener(m_Listeners, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => lines.Add(e.Name + ": " + e.Text));
			string message = "gl hf";
			Messenger<string>.Broadcast(stayer.gameObject, MsgKeys.ChatInputEntered, ref message);
			Assert.True(StepUntil(() => lines.Contains("Player702: gl hf")), "no room chat" + Why());
			// Steps a further 0.2 s so that a late second copy would still be caught by the
			// single-line check.
			StepUntil(() => false, 0.2);
			Assert.Single(lines);

			Messenger.Broadcast(leaver.gameObject, MsgKeys.RequestDisconnectFromLobby);
			Assert.True(StepUntil(() => ((IDictionary)Get(stayer, "m_PlayerInfoList")).Count == 1), "no RemovePlayer" + Why());
			// The ban must have action 2 and end more than 4 minutes from now, since 5 minutes
			// were configured and a little of that passes before the check.
			Assert.True(StepUntil(() => m_Api.GetAccount(701).Disciplines.Any(d => (int)d["DisciplineAction"] == 2 && (DateTime)d["DisciplineEndDate"] > DateTime.UtcNow.AddMinutes(4))), "no ban saved" + Why());
			// The searcher, who only left a queue, has no discipline.
			Assert.Empty(m_Api.GetAccount(703).Disciplines);
		}
			[Fact]
		public void WithNoFreeGameServerTheLobbyRequestsOneFromTheInstancer()
		{
			// Clears the AMQP singleton so the component added below becomes the instance.
			Melnetra.AMQP.AMQPManager.Instance = null;
			GameObject amqp = new GameObject("AMQP");
			amqp.AddComponent<Melnetra.AMQP.AMQPManager>();
			LobbyMQ mq = m_Lobby.m_MQConnection = amqp.AddComponent<LobbyMQ>();
			// A fresh queue name per run keeps concurrent or earlier runs from reading each
			// other's requests.
			mq.m_InstancerQueueName = "InstancerTest-" + Guid.NewGuid().ToString("N");
			string route = Melnetra.AMQP.AMQPManager.GetRouteName(mq.m_InstancerQueueName);
			Config("UseInstancer=true", "ExternalIP=127.0.0.1");
			mq.OpenAmqpConnection("127.0.0.1", 5672, "guest", "guest"); // what the lobby's Awake does with UseInstancer set
			try
			{
				Assert.True(StepUntil(() => Melnetra.AMQP.AMQPManager.Instance.IsConnected), "no broker connection on 127.0.0.1:5672");
				Melnetra.AMQP.AMQPManager.Instance.m_Channel.QueueDeclare(route, false, false, false, null); // the instancer's queue
				RabbitMQ.Client.BasicGetResult got = null;
				// BasicGet with auto-ack returns null while the queue is empty, so the call is
				// polled until a request arrives.
				Assert.True(StepUntil(() => (got = Melnetra.AMQP.AMQPManager.Instance.m_Channel.BasicGet(route, true)) != null), "no RequestServer" + Why());
				// The body is base64url text, decoded to bytes and then read as UTF-8 JSON.
				string body = System.Text.Encoding.UTF8.GetString(Melnetra.Utils.StringUtils.FromBase64Url(got.Body)); // as the instancer reads it
				// The request must carry this lobby's port and the version string as JSON string
				// values.
				Assert.Contains("\"LobbyPort\":\"" + m_Port + "\"", body);
				Assert.Contains("\"Version\":\"1.0.0.1\"", body);
			}
			finally
			{
				// The queue can only be deleted over a live connection; the singleton is cleared
				// either way.
				if (Melnetra.AMQP.AMQPManager.Instance != null && Melnetra.AMQP.AMQPManager.Instance.IsConnected)
				{
					Melnetra.AMQP.AMQPManager.Instance.m_Channel.QueueDelete(route, false, false);
					Melnetra.AMQP.AMQPManager.Disconnect();
				}
				Melnetra.AMQP.AMQPManager.Instance = null;
			}
		}
			[Fact]
		public void OnlyDevelopersUseSlashCommandsAndOnlyAdminsKick()
		{
			// The web API started again from a data file (-data) that names 801 a developer and 802 an admin.
			JObject data = JObject.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(AppContext.BaseDirectory, "gamedata.json")));
			// Account 801 is named a developer and 802 an admin in the data file the restarted API
			// server reads.
			data["Developers"] = new JArray(801);
			data["Admins"] = new JArray(802);
			string file = System.IO.Path.GetTempFileName();
			System.IO.File.WriteAllText(file, data.ToString());
			// The old server is stopped first so the new one can take the same URL.
			m_Api.Dispose();
			m_Api = new GameApi.Server(m_Api.Url, file);
			m_Api.Start();
			System.IO.File.Delete(file);
			NetworkLobby_Client developer = Client(801);
			NetworkLobby_Client admin = Client(802);
			NetworkLobby_Client player = Client(803);
			List<string> lines = new List<string>();
			Messenger<ChatEntry>.AddListener(m_Listeners, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => lines.Add(e.Text));

			// A slash command is a developer's: the lobby answers /qinfo to the developer alone and ignores a player's.
			string command = "/qinfo";
			// The player's command goes first; if it were answered, the single-line check below
			// would see two lines.
			Messenger<string>.Broadcast(player.gameObject, MsgKeys.ChatInputEntered, ref command);
			Messenger<string>.Broadcast(developer.gameObject, MsgKeys.ChatInputEntered, ref command);
			// The answer begins with the idle and queue totals: three clients logged in, none
			// queued.
			Assert.True(StepUntil(() => lines.Any(l => l.StartsWith("Idle 3, Queued 0"))), "no /qinfo answer" + Why());
			StepUntil(() => false, 0.2);
			Assert.Single(lines);

			long target = 802;
			// A player's kick aimed at the admin must leave the admin connected after 0.3 s of
			// stepping.
			Messenger<long>.Broadcast(player.gameObject, "KickPlayer", ref target);
			StepUntil(() => false, 0.3);
			Assert.True((bool)Get(admin, "m_SentLogin"), "a player kicked someone");

			target = 803;
			Messenger<long>.Broadcast(admin.gameObject, "KickPlayer", ref target);
			Assert.True(StepUntil(() => !(bool)Get(player, "m_SentLogin")), "the admin's kick did nothing" + Why());

			// A developer's chat command kicks by account ID, here removing the admin.
			command = "/kickbyid 802";
			Messenger<string>.Broadcast(developer.gameObject, MsgKeys.ChatInputEntered, ref command);
			Assert.True(StepUntil(() => !(bool)Get(admin, "m_SentLogin")), "/kickbyid did nothing" + Why());
		}
			[Fact]
		public void ListAnswersTheDeveloperWithTheIndicesDragonWeaponAndAvatarTake()
		{
			// The first scene's catalogue: prefabs named by their option IDs (ships 1 and 2, weapon 6, avatar 10).
			Func<int, GameObject> prefab = id => { GameObject go = EngineDriver.Prefab("Prefab" + id, typeof(SkinList)); go.GetComponent<SkinList>().m_ShipOptionID = id; return go; };
			PlayerShipList list = new GameObject("PlayerShipList").AddComponent<PlayerShipList>();
			list.m_ShipPrefabs = new[] { prefab(1), prefab(2) };
			list.m_WeaponPrefabs = new[] { prefab(6) };
			list.m_AvatarPrefabs = new[] { prefab(10) };
			// Marks 811 as a developer directly on the API server's account, so /list is accepted.
			m_Api.GetAccount(811).IsDeveloper = true;
			NetworkLobby_Client developer = Client(811);
			List<string> lines = new List<string>();
			Messenger<ChatEntry>.AddListener(m_Listeners, MsgKeys.LogChatEntryLine, (ref ChatEntry e) => lines.Add(e.Text));

			string command = "/list";
			Messenger<string>.Broadcast(developer.gameObject, MsgKeys.ChatInputEntered, ref command);
			Assert.True(StepUntil(() => lines.Count == 3), "no /list answer" + Why());
			// One line per list, in dragon, weapon, avatar order, each giving an index and a name.
			Assert.Equal(new[] { "/dragon 0 Ember, 1 Frost", "/weapon 0 Fireball", "/avatar 0 Squire" }, lines);
		}
			[Fact]
		public void TheLobbyTakesTheShipWeaponAndAvatarAnAccountMayUseAndRefusesOneItDoesNotOwn()
		{
			ShipList(); // the lobby scene's
			m_Api.GetAccount(601).Grant(7, 0, GameApi.Server.ProgressPurchased); // Ice Lance, bought
			NetworkLobby_Client client = Client(601);
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(client.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
			Assert.True(StepUntil(() => (bool)Get(LobbyClient(601), "IsInPreRoom")), "no pre-room" + Why());

			// Ember (free), Ice Lance (bought) and Squire (free), by their places in the lists.
			foreach ((string message, int index) in new[] { ("SetLobbyShipType", 0), ("SetLobbyWeaponType", 1), ("SetLobbyAvatarType", 0) })
			{
				// foreach iteration variables cannot be passed by ref, so the index is copied into
				// a local first.
				int i = index;
				Messenger<int>.Broadcast(client.gameObject, message, ref i);
			}
			// All three selections must be logged as accepted, by their indices.
			Assert.True(StepUntil(() => Logged("Selected Ship 0") && Logged("Selected Weapon 1") && Logged("Selected Avatar 0")), "a usable selection was refused" + Why());
			// Storm is neither owned nor free this week.
			int storm = 2;
			Messenger<int>.Broadcast(client.gameObject, "SetLobbyShipType", ref storm);
			Assert.True(StepUntil(() => Logged("Unable To Select Ship")), "no SelectShipFail" + Why());
			// The refused ship leaves the record's selection at ship 0, weapon 1, avatar 0.
			Assert.Equal(new[] { 0, 1, 0 }, (int[])Get(LobbyClient(601), "SelectedShip"));
		}
			[Fact]
		public void TheLobbyTakesASkinTheAccountOwnsAndRefusesOneItDoesNot()
		{
			ShipList(); // the lobby scene's
			m_Api.GetAccount(602).Grant(2, 0, GameApi.Server.ProgressPurchased); // Frost
			m_Api.GetAccount(602).Grant(20, 0, GameApi.Server.ProgressPurchased); // Ember Classic, Ember's skin
			NetworkLobby_Client client = Client(602);
			NetworkLobbyBase.MatchTypes pvp = NetworkLobbyBase.MatchTypes.PVP;
			Messenger<NetworkLobbyBase.MatchTypes>.Broadcast(client.gameObject, MsgKeys.RequestJoinPreRoom, ref pvp);
			Assert.True(StepUntil(() => (bool)Get(LobbyClient(602), "IsInPreRoom")), "no pre-room" + Why());

			// Ember's second skin (owned), then Frost's second (Frost Gilded, not owned), by their places in the ships' lists.
			foreach ((string message, int index) in new[] { ("SetLobbyShipType", 0), ("SetLobbyShipSkin", 1) })
			{
				int i = index;
				Messenger<int>.Broadcast(client.gameObject, message, ref i);
			}
			// Skin 1 of ship 0 is accepted because the account owns it.
			Assert.True(StepUntil(() => Logged("Selected ShipSkin 1")), "the owned skin was refused" + Why());
			// Ship 1 is accepted, but its skin 1 is refused because the account does not own it.
			foreach ((string message, int index) in new[] { ("SetLobbyShipType", 1), ("SetLobbyShipSkin", 1) })
			{
				int i = index;
				Messenger<int>.Broadcast(client.gameObject, message, ref i);
			}
			Assert.True(StepUntil(() => Logged("Unable To Select ShipSkin")), "no SelectSkinFail" + Why());
		}
			[Fact]
		public void TheForgeSendsAWeaponsLoadoutAndForgesAnOwnedElement()
		{
			// The forge as the host's lobby scene holds it: the war marks are its elements.
			ForgeDefinition definition = m_Lobby.m_ForgeDefinition = new GameObject("Forge").AddComponent<ForgeDefinition>();
			// Copies each named value from the host program's lobby inspector data onto the forge
			// definition; names the class lacks are skipped by the ?. call.
			foreach (var (field, value) in HostProgram.s_inspector["lobby"]) typeof(ForgeDefinition).GetField(field)?.SetValue(definition, value);
			m_Api.GetAccount(901).Grant(127, 0, GameApi.Server.ProgressPurchased); // a Battle Mark, bought
			// The client starts in the forge state rather than the menu.
			NetworkLobby_Client forge = Client(901, true, "1.0.0.1", NetworkLobbyBase.PlayerState.InForge);
			int weapon = 6;
			Messenger<int>.Broadcast(forge.gameObject, "RequestCurrentForgeLoadout", ref weapon);
			Assert.True(StepUntil(() => Logged("Received Forge Loadout (6)")), "no ForgeLoadout" + Why());

			// The Epic War Mark the account lacks is refused; the Battle Mark it owns is spent and starts forging.
			foreach (string element in new[] { "E2", "E1" })
			{
				string e = element;
				// E2 is requested before E1, so a refused E2 must not block the E1 upgrade that
				// follows.
				Messenger<int, string>.Broadcast(forge.gameObject, "RequestUpgradeForgeElement", ref weapon, ref e);
			}
			// The loadout saved for weapon 6 must start with 'E1:1/'.
			Assert.True(StepUntil(() => m_Api.GetAccount(901).Loadouts.TryGetValue(6, out string loadout) && loadout.StartsWith("E1:1/")), "the element was not forged" + Why());
			// The single bought item 127 is used up by the upgrade.
			Assert.Equal(0, m_Api.GetAccount(901).Find(127, 0).Count);
			Assert.DoesNotContain("E2", m_Api.GetAccount(901).Loadouts[6]);
		}
			[Fact]
		public void APlayerFarOffInRatingIsMatchedOnlyOnceTheSlideCoversTheGap()
		{
			// Room-side sliding is set to 0 per interval, so only the queue slide can close the
			// rating gap.
			Config("RatingInitialSlide=100", "RatingSlideInterval=1", "RatingSlidePerInterval=100", "RoomRatingSlideInterval=1", "RoomRatingSlidePerInterval=0");
			m_Api.GetAccount(1001).Rating = 1200;
			m_Api.GetAccount(1002).Rating = 1600;
			// The server logs in first, so only the rating gap can hold up the match.
			Server(ServerToken);
			NetworkLobby_Client low = Client(1001);
			NetworkLobby_Client high = Client(1002);
			Queue(low, NetworkLobbyBase.MatchTypes.PVP);
			Queue(high, NetworkLobbyBase.MatchTypes.PVP);
			// Matching time is measured from when both players have been queued.
			float queued = Time.time;
			// 400 apart: 100 at once plus 100 a second of waiting.
			Assert.True(StepUntil(() => (bool)Get(low, "m_InRoom") && (bool)Get(high, "m_InRoom"), 15), "never matched" + Why());
			// By the slide, 100 + 3 × 100 = 400 closes the gap after about 3 s; the 2.5 to 4 s
			// range brackets that time with room for stepping.
			Assert.InRange(Time.time - queued, 2.5f, 4f);
		}
	}
}
