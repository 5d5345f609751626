using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>
/// The game client as `host -- client` starts it: the host's first scene, inspector values and shipped data, on the
/// test's web API. Each start is a fresh process's: what the game keeps in statics across its scenes starts over.
/// </summary>
[Collection("Engine")]
public class HostClientTests : IDisposable
{
	readonly GameApi.Server m_Api = StartGameApi();
	readonly string m_OldDataPath = Environment.GetEnvironmentVariable("UNITY_DATA_PATH");
	EndGamesAPI m_Client;

	public HostClientTests()
	{
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", Path.Combine(AppContext.BaseDirectory, "HostData"));
	}

	public void Dispose()
	{
		OfflineManager.SetOfflineMode(false);
		Reset();
		FreshProcess();
		m_Api.Dispose();
		Environment.SetEnvironmentVariable("UNITY_DATA_PATH", m_OldDataPath);
	}

	/// <summary>What a new process of the game starts without.</summary>
	static void FreshProcess()
	{
		ForgetEndGamesAPI();
		foreach (var (type, field) in new[] { (typeof(QuavaVoStartup), "m_Init"), (typeof(QuavaVoStartup), "m_LoadedGlobalSettings"), (typeof(MissionManager), "m_Init"),
			(typeof(LocalizationManager), "s_Init"), (typeof(MetricsAPI), "s_Init"), (typeof(ProfanityFilter), "m_Init"), (typeof(OfflineManager), "m_IsOfflineMode"), (typeof(ActOnDisable), "m_IsApplicationQuitting"), (typeof(OfflineListener), "sm_IsServer") })
			type.GetField(field, Any).SetValue(null, false);
		typeof(MissionManager).GetField("m_CurrentMission", Any).SetValue(null, null);
		typeof(MissionManager).GetField("m_PreviousMissionID", Any).SetValue(null, 0);
		MainMenuManager.m_FirstTimeThisSession = true;
	}

	/// <summary>Starts the client (with no inputs yet) on the host's first test account, its web API the test's and its
	/// lobby port a free one, until its account and options are in.</summary>
	List<Component> StartClient()
	{
		Reset();
		FreshProcess();
		((System.Collections.IList)typeof(cInput).GetField("s_Inputs", Any).GetValue(null)).Clear();
		foreach (string table in new[] { "sm_KeyCTMBindIDs", "sm_KeyLegacyBindIDs", "sm_KeyJoystickBindIDs" })
			((System.Collections.IDictionary)typeof(InputAdapter).GetField(table, Any).GetValue(null)).Clear();
		List<Component> scene = HostProgram.Start("client");
		m_Client = scene.OfType<EndGamesAPI>().Single();
		m_Client.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
		m_Client.m_TestEndAccountIDs = new[] { m_Client.m_TestEndAccountIDs[0] };
		scene.OfType<NetworkLobbySettings>().Single().m_DefaultLobbyPort = FreePort();
		Assert.True(StepUntil(() => UserLoaded() && EndGamesAPIUtilities.GetOption(190, out _)), "the account or the options did not load");
		return scene;
	}

	GameApi.Account Account() { return m_Api.GetAccount(m_Client.m_TestEndAccountIDs[0]); }

	/// <summary>The menu scene as QuavaVoStartup loads it (once preload is done); its MainMenuManager before its Start.</summary>
	static MainMenuManager Menu()
	{
		Assert.True(StepUntil(() => UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null), "the menu scene did not load");
		return UnityEngine.Object.FindObjectOfType<MainMenuManager>();
	}

	/// <summary>The menu once its scene's Starts ran (its OfflineManager's puts the game online), as a user finds it.</summary>
	static MainMenuManager MenuStarted()
	{
		MainMenuManager menu = Menu();
		EngineDriver.Step(0.02f);
		return menu;
	}

	/// <summary>The host's first test account has played the tutorial.</summary>
	void Returning() { m_Api.GetAccount(1001).Grant(172, 0, GameApi.Server.ProgressCompleted); }

	/// <summary>A returning account's single-player match, from the menu's button and the ready of its character select
	/// until the local player's ship and the nine bots are in the zone the host builds; the local player's ship.</summary>
	GameObject SinglePlayerMatch()
	{
		Returning();
		StartClient();
		MenuStarted().JoinGameBox_SinglePlayer();
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		// The ships seen (a bot may be shot down before the last one spawns), not the zone's cores.
		HashSet<Spawnable> ships = new HashSet<Spawnable>();
		Assert.True(StepUntil(() => { ships.UnionWith(UnityEngine.Object.FindObjectsOfType<Spawnable>().Where(s => s.m_CanBePlayer)); return ships.Count >= 10 && UnityEngine.Object.FindObjectOfType<InputHandler>(); }, 20), "the ships did not spawn");
		Assert.Equal("Zone-MOBA", Application.loadedLevelName);
		return UnityEngine.Object.FindObjectOfType<InputHandler>().m_GameObjectToControl; // the user's controls steer the local player's ship
	}

	static Transform Target(AIControl bot) { return (Transform)Get(Get(bot, "m_MoveToData"), "Target"); }

	[Fact]
	public void BotsSpawnOnTheirSideAndSteerByThePatrolPointToTheOtherSide()
	{
		// Where and on which team each bot is first seen (the bots fly off as the others spawn), the bots seen thrusting for the patrol point,
		// and those of them seen a hundred units on toward the other side (where the fights between them begin).
		Dictionary<AIControl, (Vector3 at, int team)> spawned = new Dictionary<AIControl, (Vector3, int)>();
		HashSet<AIControl> patrolled = new HashSet<AIControl>(), setOut = new HashSet<AIControl>();
		Action seen = () =>
		{
			foreach (AIControl b in UnityEngine.Object.FindObjectsOfType<AIControl>())
			{
				spawned.TryAdd(b, (b.transform.position, b.GetComponent<Spawnable>().m_Team));
				if (Target(b)?.name == "AIPatrol" && (float)Get(b.GetComponent<Thruster>(), "m_Thrust") > 0) patrolled.Add(b);
				if (patrolled.Contains(b) && Math.Sign(spawned[b].at.x) * (spawned[b].at.x - b.transform.position.x) > 100f) setOut.Add(b);
			}
		};
		EngineDriver.FrameStarted += seen;
		GameObject ship = SinglePlayerMatch();
		seen();
		AIControl[] bots = spawned.Keys.Where(b => b.gameObject != ship).ToArray();
		Assert.True(bots.Length >= 9, "the bots did not spawn"); // a side's nine, and any shot down and back already
		foreach (AIControl bot in bots)
			Assert.Equal(spawned[bot].team == 0 ? -1 : 1, Math.Sign(spawned[bot].at.x));
		// Each bot still flying sets out, and most of them: one shot down first (by the other side's bots come for its core) is let go.
		bool steered = StepUntil(() => bots.All(b => setOut.Contains(b) || b == null) && setOut.Count(bots.Contains) > bots.Length / 2, 20);
		EngineDriver.FrameStarted -= seen;
		Assert.True(steered, "the bots do not steer by the patrol point to the other side");
	}

	static PlayerNode Node(GameObject ship) { PlayerNode node = null; Messenger<PlayerNode>.Broadcast(ship, "GetPlayerNode", ref node, true); return node; }

	[Fact]
	public void AShotThatEmptiesAnEnemyShipCountsAKillForTheShooterAndTheShipRespawns()
	{
		GameObject ship = SinglePlayerMatch();
		PlayerNode me = Node(ship);
		// The bots hold their fire (as at a match's end); an enemy bot's ship, held still a shot's range ahead of the fired
		// projectile, with less health than a shot takes.
		bool pause = true;
		Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pause);
		ship.transform.position = new Vector3(0f, 3000f, 0f); // away from the fight, where no other ship or shot is
		GameObject enemy = UnityEngine.Object.FindObjectsOfType<Spawnable>().First(s => s.m_CanBePlayer && s.m_Team != me.Metrics.Team && s.GetComponent<EnergyPool>().m_Current > 0f).gameObject;
		PlayerNode victim = Node(enemy);
		int slot = 2;
		bool fire = true, ignoreCheck = false;
		Messenger<int, bool, bool>.Broadcast(ship, "FireLoadoutTrigger", ref slot, ref fire, ref ignoreCheck);
		Projectile shot = UnityEngine.Object.FindObjectsOfType<Projectile>().Single(p => p.GetOriginatingGameObject() == ship);
		enemy.GetComponent<Rigidbody>().isKinematic = true;
		enemy.transform.position = shot.transform.position + shot.GetComponent<Rigidbody>().velocity.normalized * 30f;
		enemy.GetComponent<EnergyPool>().m_Current = 50f;
		Assert.True(StepUntil(() => me.Metrics.Totals.TotalKills == 1), "no kill counted");
		pause = false;
		Messenger<bool>.BroadcastToAllListeners("PauseAI", ref pause);
		// Its health is back (but for the scrapes of a fight it may have joined).
		Assert.True(StepUntil(() => victim.m_SpawnedObject?.m_ShipInstance != null && victim.m_SpawnedObject.m_ShipInstance.GetComponent<EnergyPool>().m_Current > 500f, 30), "the ship did not respawn");
	}

	[Fact]
	public void AnEmptiedCoreWinsTheMatchForTheOtherSideAndTheWinReachesTheAccount()
	{
		PlayerNode me = Node(SinglePlayerMatch());
		// The other side's core, emptied.
		float empty = -100000f;
		EnergyPool.Type health = EnergyPool.Type.HEALTH;
		Messenger<EnergyPool.Type, float>.Broadcast(GameObject.Find("Core" + (1 - me.Metrics.Team)), "AddEnergy", ref health, ref empty);
		bool over = false;
		Assert.True(StepUntil(() => { Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over); return over; }), "the match did not end");
		int winner = -1;
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winner);
		Assert.Equal(me.Metrics.Team, winner);
		// The winner's Victory Medal reaches the account.
		Assert.True(StepUntil(() => Account().Find((int)Constants.Achievements.VictoryMedal, 0)?.Unlocked == true), "the win was not sent");
		// The victory's Continue brings in the reward screen, whose choice finishes the match; the summary advanced the First
		// Win mission (a win's alone), and the scoreboard's Continue returns to the menu.
		Press(GameObject.Find("Victory").GetComponent<UIButton>());
		Press(GameObject.Find("Skip").GetComponent<UIButton>());
		Assert.True(StepUntil(() => Account().MatchToken == null), "the match did not finish");
		Assert.True(StepUntil(() => Account().Find(90, 0)?.Data?.Contains("\"Completed\":true") == true), "the First Win mission did not advance");
		bool shown = false;
		Assert.True(StepUntil(() => { Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref shown); return shown; }), "the scoreboard did not show");
		Press(GameObject.Find("Scoreboard").GetComponent<UIButton>());
		Assert.True(StepUntil(() => Application.loadedLevelName == "UI - Main Menu" && UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null), "the menu did not come back");
	}

	[Fact]
	public void ABotFiresAtAnEnemyItsVisibilityTriggerSawOnceItFacesIt()
	{
		GameObject ship = SinglePlayerMatch();
		// The first trigger a bot pulls at its live target: the target's team and how squarely the bot faces it.
		int botTeam = -1, targetTeam = -1;
		float facing = -2f;
		foreach (AIControl bot in UnityEngine.Object.FindObjectsOfType<AIControl>().Where(b => b.gameObject != ship))
			Messenger<int, bool, bool>.AddListener(bot.gameObject, "FireLoadoutTrigger", (ref int loadout, ref bool pull, ref bool did) =>
			{
				Transform target = null;
				Messenger<Transform>.Broadcast(bot.gameObject, "GetLiveTarget", ref target, true);
				if (!pull || target == null || facing > -2f) return;
				botTeam = bot.GetComponent<Spawnable>().m_Team;
				targetTeam = target.GetComponent<Spawnable>().m_Team;
				facing = Vector3.Dot(bot.transform.right, (target.position - bot.transform.position).normalized);
			});
		Assert.True(StepUntil(() => facing > -2f), "no bot fired at a target");
		Assert.NotEqual(botTeam, targetTeam);
		Assert.True(facing > 0.85f, "the bot fired before it turned to its target");
	}

	[Fact]
	public void AfterEachDeathTheUsersKeysFlyItsNewShipAndEveryShipHoldsOneBotAtMost()
	{
		GameObject ship = SinglePlayerMatch();
		int shipType = Node(ship).Metrics.ShipType;
		float empty = -100000f;
		EnergyPool.Type health = EnergyPool.Type.HEALTH;
		for (int death = 0; death < 2; death++)
		{
			// A bot flying the user's ship type is shot down first, then the user.
			GameObject bot = UnityEngine.Object.FindObjectsOfType<AIControl>().Select(b => b.gameObject).First(b => b != ship && Node(b)?.Metrics.ShipType == shipType && b.GetComponent<EnergyPool>().m_Current > 0f);
			Messenger<EnergyPool.Type, float>.Broadcast(bot, "AddEnergy", ref health, ref empty);
			StepUntil(() => false, 0.1);
			GameObject old = ship;
			Messenger<EnergyPool.Type, float>.Broadcast(old, "AddEnergy", ref health, ref empty);
			Assert.True(StepUntil(() => (ship = UnityEngine.Object.FindObjectOfType<InputHandler>()?.m_GameObjectToControl) != null && ship != old, 30), "the user's keys have no ship after a death");
			Assert.True(Node(ship).m_IsMe && ship.GetComponent<Player>(), "the user's keys fly another's ship");
		}
		Assert.All(UnityEngine.Object.FindObjectsOfType<Spawnable>(), s => Assert.True(s.GetComponents<AIControl>().Length <= 1, s.name + " holds more than one AIControl"));
	}

	[Fact]
	public void AFriendOnlineInTheLobbyShowsOnline()
	{
		List<Component> scene = StartClient();
		Account().Neighbors.Add(8);
		Messenger.BroadcastToAllListeners(MsgKeys.RequestFriendRefresh);
		FriendsManager.AllFriendInfo friends = null;
		Assert.True(StepUntil(() =>
		{
			Messenger<FriendsManager.AllFriendInfo>.BroadcastToAllListeners(MsgKeys.GetAllFriendInfo, ref friends);
			return friends != null && friends.List.Count == 1;
		}), "no friends loaded");
		Assert.False(friends.List["8"].Online);

		// The lobby's answer to the friend's status request, as its PlayerStatus RPC brings it.
		Call(scene.OfType<NetworkLobby_Client>().Single(), "PlayerStatus", 8L, true, true, "8", "Player8");
		Assert.True(friends.List["8"].Online);
	}

	[Fact]
	public void AnOptionChangedInTheOptionsPanelComesBackOnAFreshStart()
	{
		Returning();
		StartClient();
		Menu();
		Assert.False(GlobalSettings.GetIsAudioMuted());
		// The menu's options panel and its mute toggle.
		GameObject panel = new GameObject("PanelOptions", typeof(UIPanel));
		PanelOptions options = panel.AddComponent<PanelOptions>();
		UIButton mute = new GameObject("Mute").AddComponent<UIButton>();
		mute.scriptWithMethodToInvoke = options;
		mute.methodToInvoke = "OnToggleAudioMute";
		EngineDriver.Step(0.02f);
		Messenger.BroadcastToAllListeners(MsgKeys.ToggleOptions);
		Press(mute);
		Messenger.BroadcastToAllListeners(MsgKeys.ToggleOptions); // closing the panel saves
		Assert.True(StepUntil(() => Account().AppSettings != null && Account().AppSettings.Contains("\"sIsAudioMuted\":true")), "the options were not saved to the account");

		StartClient();
		Assert.True(GlobalSettings.GetIsAudioMuted());
	}

	[Fact]
	public void ANewAccountsFirstStartLoadsTheTutorial()
	{
		StartClient();
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-Tutorial"), "no tutorial");
	}

	[Fact]
	public void AfterTheTutorialIsSkippedTheGameIsOnlineAgain()
	{
		StartClient();
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-Tutorial" && OfflineManager.IsOfflineMode()), "no offline tutorial");
		// The tutorial's welcome panel: skip, confirmed.
		Call(new GameObject("PanelTutorialWelcome").AddComponent<PanelTutorialWelcome>(), "Skip_Confirm");
		Assert.True(StepUntil(() => Application.loadedLevelName == "UI - Main Menu" && !OfflineManager.IsOfflineMode()), "the menu stayed offline");
	}

	/// <summary>The started client sent to a match by its lobby (a test lobby on its port): the zone is the host's, the game
	/// server the test's, where the client is player 2. Returns the ships the client named its local player.</summary>
	List<GameObject> Match(ClientMatchTests.WireServer server)
	{
		Returning();
		List<Component> scene = StartClient();
		ClientMatchTestLobby lobby = ULinkTestLobby.Open<ClientMatchTestLobby>(scene.OfType<NetworkLobbySettings>().Single().m_DefaultLobbyPort);
		Assert.True(StepUntil(() => lobby.m_Joined != uLink.NetworkPeer.unassigned), "the client did not connect to the lobby");
		lobby.SendToPeer("VersionCheck", lobby.m_Joined, lobby.m_Settings.m_LobbyVersion);
		Assert.True(StepUntil(() => lobby.m_LoginToken != null), "no ClientLogin");
		lobby.SendToPeer("BeginMatch", lobby.m_Joined, "Zone-MOBA", "127.0.0.1", server.Port, NetworkLobbyBase.MatchTypes.PVP);
		Assert.True(StepUntil(() => uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected), "the client did not join the zone's server");
		// The ship prefabs, which a fresh process's Resources hold from its start (the engine's reset dropped them).
		foreach (GameObject prefab in HostProgram.s_ships) Resources.Assets[prefab.name] = prefab;
		List<GameObject> local = new List<GameObject>();
		Messenger<GameObject>.AddListener(new GameObject("LocalPlayer"), "LocalPlayerLoaded", (ref GameObject ship) => local.Add(ship));
		// Another player's ship, then the client's own, each with its player's login.
		server.Instantiate(1000001, "Ember", new NetworkObject.LoginParameters { uid = 8, Team = 1, player = new uLink.NetworkPlayer(3) });
		server.Instantiate(1000002, "Frost", new NetworkObject.LoginParameters { uid = 1001, Team = 0, player = new uLink.NetworkPlayer(2) });
		Assert.True(StepUntil(() => local.Count > 0), "no local player");
		return local;
	}

	[Fact]
	public void InAMatchTheClientNamesOnlyItsOwnShipItsLocalPlayer()
	{
		using (ClientMatchTests.WireServer server = new ClientMatchTests.WireServer())
		{
			List<GameObject> local = Match(server);
			StepUntil(() => false, 0.3);
			Assert.Equal(new[] { "Frost(Clone)" }, local.Select(ship => ship.name));
		}
	}

	[Fact]
	public void AtAnOnlineMatchsEndTheClientShowsOnlyTheServersScoreboard()
	{
		using (ClientMatchTests.WireServer server = new ClientMatchTests.WireServer())
		{
			Match(server);
			List<string> shown = new List<string>();
			GameObject scoreboard = new GameObject("Scoreboard");
			Messenger<int, string, string>.AddListener(scoreboard, MsgKeys.DisplayVictoryOrDefeat, (ref int team, ref string stats, ref string data) => shown.Add(stats));
			Messenger.AddListener(scoreboard, "StoreOfflineStats", () => shown.Add("offline end"));
			// The match's time runs out on the client as on the server, which then ends the match with its scoreboard.
			NetworkObject zone = UnityEngine.Object.FindObjectOfType<NetworkObject>();
			server.RPC(zone.networkView.viewID, "RPCSetGameTime", 0f);
			Assert.True(StepUntil(() => zone.m_GameMode.m_GameOver), "the client's match time did not run out");
			// Its players' serialized nodes, as the server sends them (these are the client's own, the local player's among them).
			string stats = JsonWrapper.Serialize(zone.m_PlayerList.Cast<PlayerNode>().Select(n => n.SerializeStats()).ToList());
			server.RPC(zone.networkView.viewID, "RPCMatchOver", stats, "", 1, 42L, true);
			Assert.True(StepUntil(() => shown.Contains(stats)), "no scoreboard");
			Assert.Equal(new[] { stats }, shown);
		}
	}

	[Fact]
	public void HeldThrustAndFireKeysReachTheShip()
	{
		using (ClientMatchTests.WireServer server = new ClientMatchTests.WireServer())
		{
			GameObject ship = Match(server)[0];
			bool fired = false;
			Messenger<int, bool, bool>.AddListener(ship, "FireLoadoutTrigger", (ref int loadout, ref bool fire, ref bool did) => fired |= loadout == 0 && fire);
			// The default (click-to-move) keys: thrust and the first loadout's fire.
			Input.KeysHeld.Add(KeyCode.UpArrow);
			Input.KeysHeld.Add(KeyCode.Q);
			Assert.True(StepUntil(() => fired && (float)Get(ship.GetComponent<Thruster>(), "m_Thrust") == 1f && server.Got("FWS") != null), "the keys did not reach the ship");
			Assert.Equal(new object[] { 0, true }, server.Got("FWS").Take(2));
		}
	}

	/// <summary>The lobby the forge screen's client reaches (the test's): checks each link's version as it connects, and keeps
	/// the forge requests it gets and the link they came by.</summary>
	public class ForgeTestLobby : ClientMatchTestLobby
	{
		[NonSerialized] public List<string> m_Forge = new List<string>();
		protected override void OnEnable() { } // another program's: it answers none of the client's messages (IsConnectedToLobby)
		void uLink_OnPeerConnected(uLink.NetworkPeer peer) { SendToPeer("VersionCheck", peer, m_Settings.m_LobbyVersion); }
		void Got(string request, uLink.NetworkP2PMessageInfo info) { m_Forge.Add(request); m_Joined = info.sender; }
		[RPC] void RequestForgeLoadout(int weapon, uLink.NetworkP2PMessageInfo info) { Got("RequestForgeLoadout " + weapon, info); }
		[RPC] void RequestUpgradeForgeElement(int weapon, string entry, uLink.NetworkP2PMessageInfo info) { Got("RequestUpgradeForgeElement " + weapon + " " + entry, info); }
		[RPC] void RequestFinishForgeElement(int weapon, string entry, uLink.NetworkP2PMessageInfo info) { Got("RequestFinishForgeElement " + weapon + " " + entry, info); }
		[RPC] void CompleteAutoForge(long account, int weapon, uLink.NetworkP2PMessageInfo info) { Got("CompleteAutoForge " + weapon, info); }
	}

	static ForgeElement ForgeNode(string entry) { return UnityEngine.Object.FindObjectsOfType<ForgeElement>().Single(e => e.m_ElementName == entry); }

	[Fact]
	public void TheForgeButtonOpensItsWeaponsForgeWhoseButtonsForgeFinishAndAutoForgeAndWhoseExitReturnsToTheMenu()
	{
		Returning();
		m_Api.GetAccount(1001).Grant(4342, 0, GameApi.Server.ProgressPurchased); // a forge ingot, bought
		int port = StartClient().OfType<NetworkLobbySettings>().Single().m_DefaultLobbyPort;
		EndGamesAPI.m_GameInfo.PlatformSettings.MPServerIP = "127.0.0.1:" + port; // the lobby's address, as game info names it
		ForgeTestLobby lobby = ULinkTestLobby.Open<ForgeTestLobby>(port);
		MenuStarted();
		// The Forge button of the Ice Lance's thumbnail; the forge screen's lobby link logs in and asks for its loadout.
		bool show = true;
		int weapon = 7;
		Messenger<bool, int>.BroadcastToAllListeners("ActivateForge", ref show, ref weapon);
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-Forge" && lobby.m_Forge.Count == 1), "the forge did not open or asked for no loadout");
		lobby.SendToPeer("ForgeLoadout", lobby.m_Joined, 7, "");
		// The first element's node: forged, then (once forging) finished now; then auto-forge and the exit.
		Assert.True(StepUntil(() => ForgeNode("E1").ElementState == ForgeElement.State.UNLOCKED), "the node did not unlock");
		Press(ForgeNode("E1").GetComponentInChildren<UIButton>());
		Assert.True(StepUntil(() => lobby.m_Forge.Count == 2), "the element was not forged");
		lobby.SendToPeer("ForgeDelta", lobby.m_Joined, 7, new[] { "E1:1/" + TimeSpan.FromHours(1).Ticks });
		Assert.True(StepUntil(() => ForgeNode("E1").ElementState == ForgeElement.State.FORGING), "the node is not forging");
		Press(ForgeNode("E1").GetComponentInChildren<UIButton>());
		// Auto-forge without the item offers it for real money, whose Accept buys nothing; once bought (the lobby has the client reload), it forges.
		Press(GameObject.Find("AutoForge").GetComponent<UIButton>());
		ConfirmPurchase offer = UnityEngine.Object.FindObjectOfType<ConfirmPurchase>();
		Assert.Equal(("$0.99", "Auto Forge"), (offer.m_Cost.Text, offer.m_Item.Text));
		Press(offer.m_AcceptButton);
		m_Api.GetAccount(1001).Grant(4344, 0, GameApi.Server.ProgressPurchased);
		lobby.SendToPeer("ReloadUserOptions", lobby.m_Joined);
		Assert.True(StepUntil(() => EndGamesAPIUtilities.GetOptionCount(4344) > 0), "the bought auto-forge was not loaded");
		Press(GameObject.Find("AutoForge").GetComponent<UIButton>());
		Press(GameObject.Find("Quit").GetComponent<UIButton>());
		Assert.True(StepUntil(() => Application.loadedLevelName == "UI - Main Menu" && UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null), "the exit did not return to the menu");
		Assert.Equal(new[] { "RequestForgeLoadout 7", "RequestUpgradeForgeElement 7 E1", "RequestFinishForgeElement 7 E1", "CompleteAutoForge 7" }, lobby.m_Forge);
	}

	/// <summary>The player leaves the match's end for the menu by its result panel's Continue (a tutorial's end names no
	/// winner: the defeat panel), whose reward screen loads the menu (no offline match was registered): does it show that popup?</summary>
	static bool BackInTheMenuShows(MainMenuManager.Menu popup)
	{
		Press(GameObject.Find("Defeat").GetComponent<UIButton>());
		MainMenuManager menu = null;
		return StepUntil(() => (menu = UnityEngine.Object.FindObjectOfType<MainMenuManager>()) && menu.m_OpenedPopups.Contains(menu.SpecificPanel(popup, false)));
	}

	[Fact]
	public void TheTutorialsStepsRunInOrderAndItsLastCompletesItAndTheMenuShowsItsCompletion()
	{
		StartClient();
		List<string> steps = new List<string>();
		GameObject watcher = new GameObject("Watcher");
		UnityEngine.Object.DontDestroyOnLoad(watcher);
		Messenger<string>.AddListener(watcher, "TutorialSequenceActivated", (ref string step) => steps.Add(step));
		Assert.True(StepUntil(() => Account().Find(172, 0) != null, 40), "the tutorial was not completed");
		Assert.Equal(new[] { "Step0", "Step1", "Step2" }, steps);
		Assert.True(StepUntil(() => Account().Find((int)Constants.Achievements.Proven, 0)?.Progress == GameApi.Server.ProgressCompleted), "its achievement was not kept");
		Assert.True(BackInTheMenuShows(MainMenuManager.Menu.BasicTutorialComplete), "no tutorial-complete panel");
	}

	[Fact]
	public void AdvancedTrainingCompletesAtItsMatchsEndAndTheMenuShowsItsCompletion()
	{
		m_Api.GetAccount(1001).Grant(94, 0, GameApi.Server.ProgressCompleted); // basic training passed, the tutorial not marked
		StartClient();
		Call(MenuStarted(), "JoinGameBox_AdvTutorial");
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		Assert.True(StepUntil(() => Application.loadedLevelName == "Zone-MOBA"), "advanced training did not load");
		Assert.True(StepUntil(() => Account().Find((int)Constants.Achievements.Advanced, 0)?.Progress == GameApi.Server.ProgressCompleted, 60, 0.5f), "advanced training did not complete");
		Assert.True(BackInTheMenuShows(MainMenuManager.Menu.AdvTutorialComplete), "no advanced-training-complete panel");
	}

	/// <summary>The adventure map's button for the first stage's first challenge (act 1, stage 1, difficulty 0); its star.</summary>
	static PanelActChallengeButton StageButton(GameObject star)
	{
		PanelActChallengeButton button = new GameObject("PanelActChallengeButton").AddComponent<PanelActChallengeButton>();
		button.m_ShowComplete = new[] { star };
		button.SetFromOption(EndGamesAPIUtilities.GetStageOption(1, 1), 1, 1, 0, 0);
		return button;
	}

	[Fact]
	public void AStageStartedFromTheAdventureMapCompletesContinuesByItsScoreboardToTheMenuAndShowsItsStar()
	{
		Returning();
		StartClient();
		MenuStarted();
		GameObject star = new GameObject("Star");
		StageButton(star).LoadStage();
		Assert.False(star.activeSelf);
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		// The stage's world, its level loaded into it, the player's ship and the stage's challenge.
		Assert.True(StepUntil(() => EngineDriver.Levels.Contains("Act1-1") && UnityEngine.Object.FindObjectOfType<Player>() != null), "the stage did not load or the ship did not spawn");
		Assert.NotNull(ChallengeManager.ActiveChallenge);
		Assert.True(StepUntil(() => Account().Find(81, 80)?.Progress == GameApi.Server.ProgressCompleted, 30), "the stage was not completed");
		Assert.Equal(1, Account().Find(127, 0)?.Count); // the stage's chest opened, once
		// The end step's Continue shows the stage's scoreboard, whose Continue returns to the menu.
		Press(GameObject.Find("StageContinue").GetComponent<UIButton>());
		bool shown = false;
		Assert.True(StepUntil(() => { Messenger<bool>.BroadcastToAllListeners("IsScoreboardVisible", ref shown); return shown; }), "the scoreboard did not show");
		Press(GameObject.Find("Scoreboard").GetComponent<UIButton>());
		Assert.True(StepUntil(() => Application.loadedLevelName == "UI - Main Menu" && UnityEngine.Object.FindObjectOfType<MainMenuManager>() != null), "the menu did not come back");

		StartClient();
		Menu();
		StageButton(star = new GameObject("Star"));
		Assert.True(star.activeSelf);
	}

	[Fact]
	public void AReturningAccountHasACurrentMissionWhoseClaimPaysOnce()
	{
		Returning();
		StartClient();
		Menu();
		Assert.Equal(90, MissionManager.GetCurrentMission()?.Option.OptionID);
		Assert.DoesNotContain("Zone-Tutorial", EngineDriver.Levels);

		// Done: saved unpaid; then claimed as the mission dialog claims it: its reward is paid, and not again on a fresh start.
		double reward = MissionManager.GetCurrentMission().Option.IgcReward;
		bool saved = false;
		Messenger<long>.AddListener(new GameObject("Saved"), "DrameLor:UserOptionsSaved", (ref long id) => saved = true);
		MissionManager.CompleteMission(90);
		Assert.True(StepUntil(() => saved && Account().Find(90, 0) != null), "the completion was not saved");
		Assert.Equal(1000, Account().IgcBalance);
		MissionManager.ClaimCurrentReward();
		Assert.True(StepUntil(() => Account().Find(90, 0)?.Unlocked == true), "the claim was not saved");
		Assert.Equal(1000 + reward, Account().IgcBalance);
		StartClient();
		Menu();
		Assert.NotEqual(90, MissionManager.GetCurrentMission()?.Option.OptionID); // not offered, so not claimed, again
	}

	[Fact]
	public void TheDailyPopupIsOfferedOnceADay()
	{
		Returning();
		foreach (bool offered in new[] { true, false })
		{
			StartClient();
			// The menu scene's daily calendar.
			MainMenuManager menu = Menu();
			menu.m_UIPanels[(int)MainMenuManager.Menu.Daily] = new MainMenuManager.PanelEntry { prefabPanel = EngineDriver.Prefab("PanelDaily", typeof(UIPanel)).GetComponent<UIPanel>() };
			Assert.True(StepUntil(() => !MainMenuManager.m_FirstTimeThisSession));
			EngineDriver.Step(0.02f);
			Assert.Equal(offered, menu.SpecificPanel(MainMenuManager.Menu.Daily, false) != null);
			if (!offered) break;
			// The calendar's claim, which the account keeps.
			PanelDailyCalendar calendar = new GameObject("PanelDailyCalendar").AddComponent<PanelDailyCalendar>();
			calendar.m_RewardsOptionID = 190;
			EngineDriver.Step(0.02f);
			calendar.OnClaim();
			Assert.True(StepUntil(() => Account().Find(190, 0)?.Data != null), "the claim was not kept");
		}
	}

	[Fact]
	public void AnOfflineMatchsEndSendsTheAchievementsEarnedAndTheAccountKeepsThem()
	{
		Returning();
		StartClient();
		int xp = Account().XP;
		MenuStarted();
		// Play offline, ready, as the menu's buttons do; the match runs out its time.
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		Assert.True(StepUntil(() => { bool over = false; Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over); return over; }, 60, 1f), "the match did not end");
		// Clean Finish is every finisher's.
		Assert.True(StepUntil(() => Account().Find((int)Constants.Achievements.CleanFinish, 0)?.Unlocked == true), "the achievement was not sent");
		// Its defeat's Continue brings in the reward screen with ten minutes' amounts and no win's, which its Skip finishes the match with.
		Press(GameObject.Find("Defeat").GetComponent<UIButton>());
		Assert.Equal(("50", "40"), (GameObject.Find("XpReward").GetComponent<SpriteText>().Text, GameObject.Find("IgcReward").GetComponent<SpriteText>().Text));
		Press(GameObject.Find("Skip").GetComponent<UIButton>());
		Assert.True(StepUntil(() => Account().MatchToken == null), "the match did not finish");
		Assert.Equal(50, Account().XP - xp);
		StartClient();
		Assert.True(EndGamesAPIUtilities.GetOptionUnlocked((int)Constants.Achievements.CleanFinish));
	}

	[Fact]
	public void AProfaneChatLineShowsFiltered()
	{
		StartClient();
		ChatLineContainer line = new GameObject("ChatLine").AddComponent<ChatLineContainer>();
		line.myText = line.gameObject.AddComponent<SpriteText>();
		line.SetText(new ChatEntry { Name = "Player8", Text = "what the shit" });
		Assert.EndsWith("what the ****", line.myText.Text);
	}
}
