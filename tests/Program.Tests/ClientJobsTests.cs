/*
 * Runs the client's menu jobs end to end against a local web API server, one fresh client and
 * server per test. The constructor starts the server, points a new EndGamesAPI at it with a single
 * account, and pumps the engine until the user and options report loaded. Each test then starts a
 * job the way the game does: a messenger broadcast, a button press, or a panel method. It polls
 * RunUntil until the server's copy of the account, the client's state, or a captured log line
 * shows the result. Dispose unhooks the log handler and clears the engine and static state, so the
 * next test starts clean.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestHarness;

// The game client's menu jobs: each starts where the client starts it (a DrameLor event, a panel's
// method) and goes through EndGamesAPI to the web API stand-in (GameApi) on a free loopback port.
[Collection("Engine")]
public class ClientJobsTests : IDisposable
{
	/// <summary>
	/// The one account the client logs in as. Server, Owned and the balance assertions all read
	/// this account on the server.
	/// </summary>
	const long Account = 7;
	/// <summary>
	/// Started fresh for each test and disposed in Dispose, so grants and balances never carry over
	/// from one test to the next.
	/// </summary>
	readonly GameApi.Server m_Api;
	readonly EndGamesAPI m_Client;
	/// <summary>
	/// Every engine log message received while the test runs. OnLog appends to it and Logged
	/// searches it, both under the same lock.
	/// </summary>
	readonly List<string> m_Log = new List<string>();

	public ClientJobsTests()
	{
		// The server must be running before the client is built, because its Url is written into
		// the client's LOCAL entry below.
		m_Api = StartGameApi();
		// Hooked before the client starts, so error lines from the preload are captured as well.
		// Dispose removes this handler.
		Application.logMessageReceived += OnLog;

		// The client's start: EndGamesAPI on the LOCAL environment (the stand-in), one test account.
		Reset();
		// Drops whatever client an earlier test left behind. Otherwise a new GameObject holding an
		// EndGamesAPI could meet a stale instance.
		ForgetEndGamesAPI();
		m_Client = new GameObject("EndGamesAPI").AddComponent<EndGamesAPI>();
		// Points the LOCAL environment at this test's server, so every request the client makes
		// goes to m_Api.
		m_Client.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
		m_Client.m_TestEndAccountIDs = new int[] { (int)Account };
		m_Client.m_TestUserToken = "token";
		m_Client.m_SaveUserOptionsRemotely = true;
		// A short save interval, so options saved remotely reach the server within a few polled
		// steps (OptionsAreSavedAndReadBack waits on this).
		m_Client.m_SaveUserOptionsInterval = 0.1f;
		// Game info, options and user are all preloaded, so the wait below has something to wait
		// for.
		m_Client.m_GameInfoLoading = m_Client.m_OptionsLoading = m_Client.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
		// Asks the client through its own message keys, not its fields: it is ready only when the
		// user is loaded and the full option table is non-null.
		RunUntil(() => {
			bool loaded = false;
			Dictionary<int, QuavaVoAPIModels.Option> options = null;
			Messenger<bool>.Broadcast(m_Client.gameObject, "DrameLor:IsUserLoaded", ref loaded);
			Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.Broadcast(m_Client.gameObject, "DrameLor:GetAllOptions", ref options);
			return loaded && options != null;
		});
	}

	/// <summary>
	/// May be called while a test is polling, so the list is only touched under its lock.
	/// </summary>
	void OnLog(string message, string stack, LogType type) { lock (m_Log) m_Log.Add(message); }

	/// <summary>
	/// Matches on a substring of any captured message. Tests use it to wait for a named error the
	/// client logs when the server refuses a request.
	/// </summary>
	bool Logged(string part) { lock (m_Log) return m_Log.Exists(l => l.Contains(part)); }

	/// <summary>Answers yes to every message box the test's panels raise, as the box's accept button does.</summary>
	void AcceptMessageBoxes()
	{
		// A dedicated listener object for the MessageBoxCustom broadcast. It stands in for the
		// box's accept button, driving the panel's own accept method by name.
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(new GameObject("MessageBox"), "MessageBoxCustom",
			(ref string id, ref MonoBehaviour invoker, ref string accept, ref string cancel, ref string text, ref string buttons) =>
			{
				// A box without an accept method (null or empty) is left alone. That is how a
				// refusal box stays unanswered, as the rename test checks.
				if (!string.IsNullOrEmpty(accept)) invoker.Invoke(accept, 0.001f);
			});
	}

	public void Dispose()
	{
		Application.logMessageReceived -= OnLog;
		// AchievementAndStageAreRecorded sets the adventure act and stage to 1. They are static,
		// so they are put back here for later tests.
		GlobalSettings.sAdventureAct = GlobalSettings.sAdventureStage = 0;
		Reset();
		m_Api.Dispose();
	}

	/// <summary>
	/// Pumps the engine through StepUntil, passing 5 as its limit, and returns whether done became
	/// true. Callers assert on the result, so a timeout fails the test instead of hanging it.
	/// </summary>
	static bool RunUntil(Func<bool> done) { return StepUntil(done, 5); }

	/// <summary>
	/// Looks the account up on the server each time, so assertions read the server's live state,
	/// not a copy.
	/// </summary>
	GameApi.Account Server() { return m_Api.GetAccount(Account); }

	/// <summary>
	/// Null when the server account holds no such option. Several tests rely on that null to show
	/// an option was never granted.
	/// </summary>
	GameApi.UserOpt Owned(int optionID, int parent = 0) { return Server().Find(optionID, parent); }

	[Fact]
	public void TheLocalPlayersDepositPlaysTheTeamBarsEffectAtTheBar()
	{
		// Clears the level-loading state through the flag and a private field, so the effect below
		// is not held back as if a level were loading.
		LoadLevelUtility.isLoadingLevel = false; // as a new process starts: no level loading
		typeof(LoadLevelUtility).GetField("s_LoadFrame", Any).SetValue(null, -1);
		// The effect used as a template. The assertion further down looks for a different
		// BasicEffect instance, meaning one created from this template.
		BasicEffect fx = new GameObject("DepositFX").AddComponent<BasicEffect>();
		fx.m_DontCache = fx.m_DoNotCull = true;
		GameObject bar = new GameObject("TeamBar");
		bar.transform.position = new Vector3(30, 20, 0);
		TeamScrapUIListener listener = bar.AddComponent<TeamScrapUIListener>();
		listener._team = 1;
		listener._activeEventObjs = new GameObject[0];
		listener._localPlayerDepositFX = fx;
		int deposited = 10, threshold = 100, team = 1;
		PlayerNode me = new PlayerNode { m_IsMe = true };
		// Reports a deposit by the local player (m_IsMe) on the listener's own team 1. The
		// listener should play its deposit effect at the bar.
		Messenger<int, int, int, PlayerNode>.Broadcast(bar, "TeamScrapDepositUpdate", ref deposited, ref threshold, ref team, ref me);
		// Passes only if some effect other than the template sits exactly at the bar's position
		// (30, 20, 0).
		Assert.Contains(UnityEngine.Object.FindObjectsOfType<BasicEffect>(), e => e != fx && e.transform.position == bar.transform.position);
	}

	[Fact]
	public void SellBackRefunds()
	{
		// Balances asserted elsewhere imply a start of 1000 and a price of 500 for option 2,
		// leaving 500. A sell-back that ends at 750 therefore refunded 250.
		Purchase(2, EndGamesAPI.CurrencyType.IGC);
		int optionID = 2, parent = 0;
		Messenger<int, int>.BroadcastToAllListeners("DrameLor:SellbackOption", ref optionID, ref parent);
		// Waits for two things: the server has locked the option again, and the client's own copy
		// of the balance has caught up with the refund.
		Assert.True(RunUntil(() => !Owned(2).Unlocked && User().IgcBalance == 750));
	}

	/// <summary>
	/// A tier-II or tier-III entry's expected count is three: the two granted plus the one the
	/// previous combine made. Tier IV was never granted, so it expects exactly one.
	/// </summary>
	[Fact]
	public void EachTierItemCombinesThreeIntoTheNextTier()
	{
		// Three Frost, and two of its tier II and tier III options: each combine brings the next tier to three.
		for (int i = 0; i < 3; i++)
			Server().Grant(2, 0, GameApi.Server.ProgressPurchased);
		for (int i = 0; i < 2; i++)
		{
			// Tier options are granted under parent 2 (Frost), so they are looked up with
			// Owned(id, 2) below.
			Server().Grant(71, 2, GameApi.Server.ProgressCompleted);
			Server().Grant(72, 2, GameApi.Server.ProgressCompleted);
		}
		// The combine panel as the store opens it for Frost, its tier buttons confirmed in the message box.
		AcceptMessageBoxes();
		PanelCombineDragons panel = new GameObject("PanelCombineDragons").AddComponent<PanelCombineDragons>();
		panel.m_Tier2Option = 71;
		panel.m_Tier3Option = 72;
		panel.m_Tier4Option = 73;
		UIButton[] buttons = new UIButton[3];
		for (int i = 0; i < 3; i++)
		{
			buttons[i] = new GameObject("Combine" + (i + 1)).AddComponent<UIButton>();
			buttons[i].scriptWithMethodToInvoke = panel;
			buttons[i].methodToInvoke = "CombineTier" + (i + 1);
		}
		// Opens the panel by broadcast with Frost's data, as the store does. DontRequireReceiver
		// keeps other components from raising errors.
		panel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", new PanelShipThumbnail.CombiningData { ShipID = 2, ShipType = PanelShipThumbnail.Type.SHIP }, SendMessageOptions.DontRequireReceiver);

		int[] made = { 71, 72, 73 };
		for (int i = 0; i < 3; i++)
		{
			// Each button calls CombineTier1..3 on the panel. Its confirmation box is answered by
			// AcceptMessageBoxes before the request is sent.
			Press(buttons[i]);
			// The lambda reads the loop variable i. That works only because RunUntil runs to
			// completion before the loop moves on.
			Assert.True(RunUntil(() => Owned(made[i], 2)?.Count == (i < 2 ? 3 : 1)), "tier " + (i + 1) + " did not combine");
		}
		// Each combine used up three: three Frost made one tier II (bringing it to three), those
		// made one tier III, and those made the tier IV. Nothing of the inputs is left.
		Assert.Equal(new[] { 0, 0, 0 }, new[] { Owned(2).Count, Owned(71, 2).Count, Owned(72, 2).Count });
	}

	[Fact]
	public void RunesCombineThreeIntoTheNextTech()
	{
		for (int i = 0; i < 3; i++)
			Server().Grant(14, 0, GameApi.Server.ProgressCompleted);
		int[] techs = { 14, 14, 14 };
		// The array names the three copies of tech 14 to merge. Success is checked on both sides:
		// the server holds 15, and the client reports it unlocked.
		Messenger<int[]>.BroadcastToAllListeners("DrameLor:RequestCombineTech", ref techs);
		Assert.True(RunUntil(() => Owned(15) != null && EndGamesAPIUtilities.GetOptionUnlocked(15)));
		// All three inputs are consumed, not just moved.
		Assert.Equal(0, Owned(14).Count);
	}

	[Fact]
	public void ABoughtTechPageStaysOpenAfterAnotherPurchase()
	{
		// The lobby's tech panel; an extra page bought, then Frost: the second page still opens.
		PanelTech panel = new GameObject("PanelTech").AddComponent<PanelTech>();
		// One engine step, so the new panel's start-up code runs before any purchase arrives.
		EngineDriver.Step(0.02f);
		// Raised to 2000 so both purchases that follow can be paid for.
		Server().IgcBalance = 2000;
		Purchase(331, EndGamesAPI.CurrencyType.IGC);
		Purchase(2, EndGamesAPI.CurrencyType.IGC);
		int page = 1;
		Messenger<int>.BroadcastToAllListeners("TechPageSelected", ref page);
		// The second page (index 1) stays selected after the later purchase of option 2.
		Assert.Equal(1, GlobalSettings.GetLastTechPage());
	}

	[Fact]
	public void OptionsAreSavedAndReadBack()
	{
		GlobalSettings.SetProfanityFilterEnabled(false);
		// The save goes to the server, since m_SaveUserOptionsRemotely is on. The server keeps the
		// settings as one JSON string.
		GlobalSettings.Save();
		Assert.True(RunUntil(() => Server().AppSettings != null));
		Assert.Contains("\"sProfanityFilter\":false", Server().AppSettings);
		GlobalSettings.SetProfanityFilterEnabled(true);
		// The filter was just set to true locally. Reading the server copy must turn it back to
		// false, proving the saved value is the one applied.
		GlobalSettings.Load(Server().AppSettings);
		Assert.False(GlobalSettings.GetProfanityFilterEnabled());
		// Puts the filter back to true, because the setting is static and shared with later tests.
		GlobalSettings.SetProfanityFilterEnabled(true);
	}

	[Fact]
	public void TheLordPanelPaysARenameAndAnEmptyNameIsRefused()
	{
		// With Titan Pass in the catalogue the rename (4426) is paid in game currency, once the message box is confirmed.
		typeof(TitanPassExcluder).GetField("s_TitanPassExists", Any).SetValue(null, null);
		AcceptMessageBoxes();
		GameObject go = new GameObject("PanelLordEdit");
		// The panel's fields are filled while the object is inactive, so its start-up code only
		// runs on SetActive(true), once those fields exist.
		go.SetActive(false);
		PanelLordEdit panel = go.AddComponent<PanelLordEdit>();
		panel.m_EditName = new GameObject("Name").AddComponent<UITextField>();
		panel.m_BtnContinue = new GameObject("Continue").AddComponent<UIButton>();
		go.SetActive(true);

		panel.m_EditName.Text = "Renamed";
		Press(panel.m_BtnContinue);
		Assert.True(RunUntil(() => Server().Handle == "Renamed"));
		// From the 1000 starting balance, the rename cost 300.
		Assert.Equal(700, Server().IgcBalance);

		// An empty name is refused before the rename is offered: the first box has no accept, so nothing is paid or posted.
		string firstAccept = null;
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(new GameObject("Refusal"), "MessageBoxCustom",
			(ref string id, ref MonoBehaviour invoker, ref string accept, ref string cancel, ref string text, ref string buttons) => firstAccept ??= accept);
		panel.m_EditName.Text = string.Empty;
		Press(panel.m_BtnContinue);
		Assert.Equal(string.Empty, firstAccept);
		// The handle is unchanged because the refused rename never reached the server.
		Assert.Equal("Renamed", Server().Handle);
	}

	[Fact]
	public void AchievementAndStageAreRecorded()
	{
		int achievement = 60, index = 0;
		bool first = true;
		Messenger<int, int, bool>.BroadcastToAllListeners("DrameLor:RequestOfflineAchievement", ref achievement, ref index, ref first);
		Assert.True(RunUntil(() => Owned(60) != null && Owned(60).Unlocked));
		// 1000 plus a 50 reward for achievement 60.
		Assert.Equal(1050, Server().IgcBalance);
		// An option that is no achievement (the forge construct) is not granted this way.
		achievement = 4343;
		Messenger<int, int, bool>.BroadcastToAllListeners("DrameLor:RequestOfflineAchievement", ref achievement, ref index, ref first);
		// The server's refusal shows up only as the client's logged error, so the test waits for
		// that log line.
		Assert.True(RunUntil(() => Logged("RequestOfflineAchievementError")));
		Assert.Null(Owned(4343));

		QuavaVoAPIModels.StageCompleteResponse stageDone = null;
		Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener(new GameObject("map"), "StageCompleteResponse", (ref QuavaVoAPIModels.StageCompleteResponse r) => stageDone = r);
		// Stage 1-1 is what SendAdventureComplete reports. Dispose resets these statics.
		GlobalSettings.sAdventureAct = GlobalSettings.sAdventureStage = 1;
		TutorialPopup.SendAdventureComplete();
		Assert.True(RunUntil(() => stageDone != null));
		// The stage's reward of 25 brings the balance to 1075. The final balance adds the two
		// extra rewards of 20 and 30 on top.
		Assert.Equal(25, stageDone.IgcReward);
		// The star is kept as StageProgress reads it, so act 1 is complete (the next act's lock) and its rewards are granted.
		Assert.True(RunUntil(() => EndGamesAPIUtilities.IsActComplete(1)));
		// The stored progress is read back with the same StageProgress type the map uses. A star
		// at (0, 0) must be set.
		Assert.True(EndGamesAPIUtilities.GetStageOption(1, 1).GetSiblingValues(81).DeserializeData<StageProgress>().Star(0, 0));
		Assert.Equal(new[] { 83, 84 }, stageDone.ExtraRewards);
		Assert.Equal(1075 + 20 + 30, Server().IgcBalance);
	}

	[Fact]
	public void AStagesShipAndWeaponRestUntilWokenForPremiumCurrency()
	{
		// Stage 1-1 completed with the Ember and the Fireball, as the stage's end reports it.
		int act = 1, stage = 1, difficulty = 0, challenge = 0, ship = 1, weapon = 6;
		bool isShip = true, isWeapon = false;
		// Ship 1 and weapon 6 were used for the stage, so both must begin a rest.
		Messenger<int, int, int, int, int, int>.BroadcastToAllListeners("DrameLor:RequestStageComplete", ref act, ref stage, ref difficulty, ref challenge, ref ship, ref weapon);
		// Resting as the ship thumbnail reads it from the client's options.
		Func<int, bool> resting = id =>
		{
			QuavaVoAPIModels.UserOption uo = null;
			Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref id, ref uo);
			QuavaVoAPIModels.ShipExtraData data = uo?.DeserializeData<QuavaVoAPIModels.ShipExtraData>();
			// An option counts as resting when it has a last-used time and its rest end is not
			// DateTime.MaxValue. Both dates come from the option's Data JSON.
			return data != null && data.AdventureLastUsed != DateTime.MinValue && data.AdventureRestingFinished != DateTime.MaxValue;
		};
		Assert.True(RunUntil(() => resting(1) && resting(6)), "the stage's ship and weapon do not rest");

		// Before its rest is over the Ember wakes only for the awaken option's premium currency, which it lacks.
		Messenger<int, bool>.BroadcastToAllListeners("DrameLor:RequestWakeUpRestingOption", ref ship, ref isShip);
		Messenger<int, bool>.BroadcastToAllListeners("DrameLor:WakeUpRestingOption", ref ship, ref isShip);
		// Both paths fail while the rest is still running and no premium currency is held. Each
		// logs its own error name.
		Assert.True(RunUntil(() => Logged("RequestWakeUpRestingOptionElapsedError") && Logged("RequestWakeUpRestingOptionError")));
		// Its thumbnail's wake-up button offers the restock of premium currency.
		string buttons = null;
		// Captures the button list of the box the thumbnail raises. Later boxes overwrite it, so
		// only the last one is checked.
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(new GameObject("MessageBox"), "MessageBoxCustom",
			(ref string id, ref MonoBehaviour invoker, ref string accept, ref string cancel, ref string text, ref string b) => buttons = b);
		PanelShipThumbnail thumbnail = new GameObject("Thumbnail").AddComponent<PanelShipThumbnail>();
		thumbnail.restingPriceLabel = new GameObject("Price").AddComponent<SpriteText>();
		thumbnail.SendMessage("OnAwakeEquipmentButtonPressed");
		Assert.Equal("Restock|OK", buttons);
		Server().PcBalance = 1;
		Messenger<int, bool>.BroadcastToAllListeners("DrameLor:WakeUpRestingOption", ref ship, ref isShip);
		Assert.True(RunUntil(() => !resting(1)));
		Assert.Equal(0, Server().PcBalance);

		// The Fireball's rest over, the elapsed wake-up ends it.
		Owned(6).Data = "{\"AdventureLastUsed\":\"2020-01-01T00:00:00Z\",\"AdventureRestingFinished\":\"2020-01-02T00:00:00Z\"}";
		Messenger<int, bool>.BroadcastToAllListeners("DrameLor:RequestWakeUpRestingOption", ref weapon, ref isWeapon);
		Assert.True(RunUntil(() => !resting(6)));
	}

	[Fact]
	public void TutorialCompletionIsSavedAsAnOption()
	{
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		// The tutorial flag is static. The finally block clears it even when an assertion fails.
		try
		{
			new GameObject("TutorialManager").AddComponent<TutorialManager>();
			// One step, so the manager's start-up code runs before it receives
			// MarkTutorialComplete.
			EngineDriver.Step(0.02f);

			Messenger.BroadcastToAllListeners("MarkTutorialComplete");

			Assert.True(RunUntil(() => Owned(172) != null && Owned(172).Unlocked));
			Assert.True(EndGamesAPIUtilities.GetHasOption(172));
		}
		finally { TutorialManager.SetTutorialActive(false); }
	}

	[Fact]
	public void DailyDiceShowAndPayOncePerDay()
	{
		// The daily panel as the menu holds it: two dice, the rewards summary and its roll button.
		GameObject go = new GameObject("PanelDaily");
		// Inactive while the dice, summary and text are assigned, so the panel's start-up code
		// finds them set.
		go.SetActive(false);
		PanelDaily daily = go.AddComponent<PanelDaily>();
		daily.m_Dice = new DailyGameDie[2];
		for (int i = 0; i < 2; i++)
		{
			daily.m_Dice[i] = new GameObject("Die" + i).AddComponent<DailyGameDie>();
			daily.m_Dice[i].m_ObjToRotate = daily.m_Dice[i].transform;
		}
		daily.m_RewardsSummary = new GameObject("Summary").AddComponent<UIPanel>();
		daily.m_CrystalRewardText = new GameObject("Crystals").AddComponent<SpriteText>();
		UIButton roll = new GameObject("Roll").AddComponent<UIButton>();
		roll.scriptWithMethodToInvoke = daily;
		roll.methodToInvoke = "PlayDice";
		go.SetActive(true);

		Press(roll);
		// The summary text is filled only once the server has answered, so a non-empty text marks
		// the round trip as done.
		Assert.True(RunUntil(() => daily.m_CrystalRewardText.Text != string.Empty), "no summary");
		// A one-day streak throws one die, and the server paid what the panel counts.
		Assert.True(daily.m_Dice[0].gameObject.activeSelf);
		Assert.False(daily.m_Dice[1].gameObject.activeSelf);
		// The text holds the crystals won, so the server balance must equal the 1000 start plus
		// that amount.
		Assert.Equal(1000 + int.Parse(daily.m_CrystalRewardText.Text), Server().IgcBalance);
		// The client's balance agrees with the server's, so the win was applied on both sides.
		Assert.Equal(Server().IgcBalance, User().IgcBalance);

		bool refused = false;
		Messenger.AddListener(go, "DrameLor:DailyGameFailure", () => refused = true);
		Press(roll);
		Assert.True(RunUntil(() => refused));
		// The second roll on the same day was refused, and the streak stays at one day.
		Assert.Equal(1, Server().DailyConsecutive);
	}

	[Fact]
	public void NewsLeaderboardAndPlayerStatsAnswerTheirCallbacks()
	{
		// A match the game server saved (as MetricsAPI.FinishMatch hands it on): account 7 lost it with 3 player kills
		// and 2 deaths; account 8 never played.
		m_Api.GetAccount(8);
		MetricsManager.MetricsData metrics = new MetricsManager.MetricsData();
		for (int i = 0; i < 3; i++) metrics.AddKill(Stats.OpponentType.Player, false, Projectile.OriginatorType.SHIP);
		metrics.AddDeath(Stats.OpponentType.Player);
		// Two deaths in total, one to a player and one to the AI. DeathsTotal below counts both.
		metrics.AddDeath(Stats.OpponentType.AI);
		QuavaVoAPIModels.SaveMatch match = new QuavaVoAPIModels.SaveMatch { MatchID = 1, WinningTeam = 1, Length = 300,
			Players = new List<QuavaVoAPIModels.SaveMatchPlayer> { new QuavaVoAPIModels.SaveMatchPlayer { ID = Account, Team = 0, Score = 240, Metrics = metrics } } };
		EndGamesAPI.QueuedRequest saved = new EndGamesAPI.QueuedRequest();
		m_Client.m_Agent = EndGamesAPI.Agent.Server;
		Messenger<QuavaVoAPIModels.SaveMatch, EndGamesAPI.QueuedRequest>.BroadcastToAllListeners("DrameLor:MetricsSaveMatch", ref match, ref saved);
		Assert.True(RunUntil(() => saved.finished));
		m_Client.m_Agent = EndGamesAPI.Agent.UNITY_WEB_OR_EDITOR;

		object news = null, leaders = null, stats = null;
		string category = "unity_featured";
		int? max = 5, newsID = null;
		int lifetime = 0;
		long me = -1;
		QuavaVoAPIModels.ResponseDelegate onNews = r => news = r, onLeaders = r => leaders = r, onStats = r => stats = r;
		Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref category, ref max, ref newsID, ref lifetime, ref onNews);
		Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonLeaderboard", ref onLeaders);
		Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerStats", ref me, ref lifetime, ref onStats);
		Assert.True(RunUntil(() => news != null && leaders != null && stats != null));
		Assert.Equal("Welcome", ((QuavaVoAPIModels.NewsList)news).NewsItems[0].Subject);
		QuavaVoAPIModels.Leader leader = Assert.Single(((QuavaVoAPIModels.LeaderboardResponse)leaders).Leaders);
		// KdRatio 1.5 is 3 player kills over 2 deaths. WinRatio is 0 because team 0 lost to team
		// 1. AvgScore is the one match's 240.
		Assert.Equal(("Player7", 3, 2, 1.5m, 0m, 240), (leader.Handle, leader.KillsPlayer, leader.DeathsTotal, leader.KdRatio, leader.WinRatio, leader.AvgScore));
	}

	[Fact]
	public void FeedbackIsSentWhenItsPanelCloses()
	{
		// Reaches into the server's private handler table to wrap the report endpoint. The wrapper
		// records the request and still returns the original answer, so the client sees a normal
		// reply.
		var handlers = (Dictionary<string, Func<GameApi.Request, Newtonsoft.Json.Linq.JObject>>)typeof(GameApi.Server).GetField("m_Handlers", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(m_Api);
		Func<GameApi.Request, Newtonsoft.Json.Linq.JObject> answer = handlers["metrics/dragon/playerreport"];
		GameApi.Request report = null;
		handlers["metrics/dragon/playerreport"] = r => { report = r; return answer(r); };
		GameObject go = new GameObject("PanelFeedback");
		PanelPlayerReport panel = go.AddComponent<PanelPlayerReport>();
		panel.m_ReportType = PanelPlayerReport.ReportType.FEEDBACK;
		panel.m_EditBox = new GameObject("edit").AddComponent<UITextField>();
		panel.m_EditBox.Text = "Great game";
		EngineDriver.Step(0.02f);

		bool bringIn = false;
		// False tells the panel it is being closed. That is the point at which feedback is sent.
		Messenger<bool>.Broadcast(go, "MessageBoxPanelChange", ref bringIn);

		Assert.True(RunUntil(() => report != null));
		Assert.Equal("Great game", report.Get("Message"));
		// The report type is sent as text. "0" is what the FEEDBACK report type produced here.
		Assert.Equal("0", report.Get("Type"));
	}

	[Fact]
	public void HonorReachesTheTargetPlayerAndNothingElseDoes()
	{
		// The honor panel shown for player 8 at a match's end, its Teamwork button pressed.
		GameObject go = new GameObject("HonorPanels");
		PanelHonorManager honor = go.AddComponent<PanelHonorManager>();
		UIButton teamwork = new GameObject("Teamwork").AddComponent<UIButton>();
		teamwork.scriptWithMethodToInvoke = honor;
		teamwork.methodToInvoke = "HonorTeamwork";
		long target = 8, match = 0;
		bool teammate = true;
		float height = 0;
		// Opens the honor panel for player 8 as a teammate. The Teamwork button sends the honor
		// for that target.
		Messenger<long, bool, float>.Broadcast(go, "BringInHonorPanel", ref target, ref teammate, ref height);
		Press(teamwork);
		// The honor lands as option 259 on player 8's account, not on the sender's.
		Assert.True(RunUntil(() => m_Api.GetAccount(8).Find(259, 0)?.Unlocked == true));

		// The same request naming a priced ship is refused.
		int ship = 4;
		Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref target, ref match, ref ship);
		Assert.True(RunUntil(() => Logged("RequestHonorPlayerError")));
		// The refused request grants nothing: player 8 has no ship 4.
		Assert.Null(m_Api.GetAccount(8).Find(4, 0));
	}

	[Fact]
	public void FriendsLoadWithTheNamesARequestItemShows()
	{
		bool friends = false;
		Messenger.AddListener(new GameObject("page"), "DrameLor:LoadFriendsComplete", () => friends = true);
		// Creates player 8 with a display name. The friend record must carry that name to the
		// request item.
		m_Api.GetAccount(8, null, "Ada Lovelace");
		string friend = "8", me = "7";
		Messenger<string, string>.BroadcastToAllListeners("DrameLor:AddNeighborPlayer", ref friend, ref me);
		Assert.True(RunUntil(() => Server().Neighbors.Contains(8)));
		// Loading friends is a separate round trip from adding one, signalled by
		// LoadFriendsComplete.
		JavaScriptCommunicator.GetFriends();
		Assert.True(RunUntil(() => friends));

		QuavaVoAPIModels.FriendList list = null;
		Messenger<QuavaVoAPIModels.FriendList>.BroadcastToAllListeners("DrameLor:GetFriends", ref list);
		SendRequestItem item = new GameObject("SendRequestItem").AddComponent<SendRequestItem>();
		item.m_TargetName = new GameObject("Name").AddComponent<SpriteText>();
		item.SetFromFriendRecord(list.FriendInfo[0]);
		Assert.Equal("Ada Lovelace", item.m_TargetName.Text);
	}

	[Fact]
	public void ARequestShowsInTheOthersInboxAndAcceptingItMakesThemFriends()
	{
		// Account 7 sends request 189 to player 8, as the send-request panel does.
		m_Api.GetAccount(8);
		// Sends request 189 to player 8 only. Its entry in the locale map names the recipient.
		JavaScriptCommunicator.SendRequest(JavaScriptCommunicator.GetSocialRequest(189), new Dictionary<string, ENDGames.Localization.Locale> { ["8"] = ENDGames.Localization.Locale.xx },
			EndGamesAPI.SocialRequestSource.MFS);
		// The server's private request store is read by reflection. Exactly one stored request
		// means one recipient got one entry.
		Assert.True(RunUntil(() => ((System.Collections.ICollection)Get(m_Api, "m_SocialRequests")).Count == 1));

		// The page logs player 8 in; the inbox panel, built as the menu holds it, lists the request.
		string host = null, token = "token8", language = null;
		long id = 8;
		// Switches the client to player 8 with that player's token, so the inbox loads 8's
		// requests.
		Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref host, ref id, ref token, ref language);
		GameObject item = EngineDriver.Prefab("InboxItem", typeof(UIListItemContainer), typeof(InboxItemThumbnail));
		InboxItemThumbnail thumbnail = item.GetComponent<InboxItemThumbnail>();
		// The thumbnail's two accept buttons are children of the item prefab, so they are part of
		// what the list builds for each entry.
		thumbnail.m_AcceptAndSendButton = Child<UIButton>(item, "Accept");
		thumbnail.m_AcceptOnlyButton = Child<UIButton>(item, "AcceptOnly");
		GameObject go = new GameObject("PanelInbox");
		go.SetActive(false);
		PanelInbox inbox = go.AddComponent<PanelInbox>();
		inbox.m_InboxScrollList = new GameObject("List").AddComponent<UIScrollList>();
		inbox.m_ItemGeneric = thumbnail;
		go.SetActive(true);
		// Activating the panel starts the inbox load. The list fills only after the server
		// answers.
		Assert.True(RunUntil(() => inbox.m_InboxScrollList.Count == 1), "the request is not in the inbox");

		InboxItemThumbnail shown = ((UIListItemContainer)inbox.m_InboxScrollList.GetItem(0)).GetComponent<InboxItemThumbnail>();
		Press(shown.m_AcceptAndSendButton);
		Assert.True(RunUntil(() => Server().Neighbors.Contains(8) && m_Api.GetAccount(8).Neighbors.Contains(7)));
		// Accepting removes the request from the server.
		Assert.Empty((System.Collections.ICollection)Get(m_Api, "m_SocialRequests"));
	}

	[Fact]
	public void AutoForgeRefundsTheElementsTheForgeTookAndReportsEveryEntryFinished()
	{
		// The forge's tree (two elements of 128, forged an hour each), with one bought and spent on the Fireball's first entry,
		// which is still forging.
		Purchase(128, EndGamesAPI.CurrencyType.IGC);
		ForgeDefinition forge = new GameObject("Forge").AddComponent<ForgeDefinition>();
		forge.m_MinutesToUpgrade = 60f;
		forge.m_Elements = new[] { new ForgeDefinition.ElementDefinition { Name = "E1", OptionID = 128, Prereqs = new string[0] },
			new ForgeDefinition.ElementDefinition { Name = "E2", OptionID = 128, Prereqs = new string[0] } };
		long id = Account;
		int weapon = 6;
		string none = string.Empty;
		Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:UpdateForgeLoadoutLocal", ref id, ref weapon, ref none);
		// Starts forging E1, which spends the bought element (its count drops to 0). E1 is still
		// forging when auto-forge runs.
		Assert.True(forge.UpgradeForgeEntry(Account, weapon, "E1", false, out int spent, out List<string> modified));
		Assert.True(RunUntil(() => Owned(128).Count == 0));

		// Without an auto-forge item it is unpaid: nothing refunded.
		Dictionary<string, int> unlocks = null;
		List<string> finished = null;
		Messenger<long, int, Dictionary<string, int>, List<string>>.AddListener(forge.gameObject, "AutoForgeComplete",
			(ref long a, ref int o, ref Dictionary<string, int> u, ref List<string> m) => { unlocks = u; finished = m; });
		// Returns true locally, but the server refuses, because no auto-forge item is owned. The
		// refusal is seen only in the log, and nothing is refunded.
		Assert.True(forge.FinishAllRemainingUpgrades(Account, weapon, true));
		Assert.True(RunUntil(() => Logged("RequestAutoForgeLoadoutError")));
		Assert.Equal(0, Owned(128).Count);

		// With one bought, auto-forge uses it up, finishes the rest and refunds the element spent.
		Server().PcBalance = 50;
		Purchase(4344, EndGamesAPI.CurrencyType.PC);
		Assert.True(forge.FinishAllRemainingUpgrades(Account, weapon, true));
		Assert.True(RunUntil(() => unlocks != null));
		// The element spent on E1 is returned, so the count goes from 0 back to 1. unlocks reports
		// the same refund under the option id as a string key.
		Assert.Equal(1, Owned(128).Count);
		Assert.Equal(1, unlocks["128"]);
		// The auto-forge item bought just above is used up.
		Assert.Equal(0, Owned(4344).Count);
		// The entries the lobby's ForgeDelta reports finished: the one still forging too.
		Assert.Equal(new[] { "E1", "E2" }, finished);
	}

	/// <summary>
	/// Builds a prefab object holding one component of type T and parents it under the given
	/// object, so it is copied along with that object.
	/// </summary>
	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = EngineDriver.Prefab(name, typeof(T));
		go.transform.parent = parent.transform;
		return go.GetComponent<T>();
	}

	/// <summary>The menu with its purchase panel prefab: the confirm dialog with its texts, icons and buttons.</summary>
	static void PurchaseMenu()
	{
		GameObject prefab = EngineDriver.Prefab("PurchasePanel", typeof(UIPanel), typeof(ConfirmPurchase), typeof(PurchaseDialogListener));
		ConfirmPurchase confirm = prefab.GetComponent<ConfirmPurchase>();
		confirm.m_Cost = Child<SpriteText>(prefab, "PurchaseCost");
		confirm.m_Item = Child<SpriteText>(prefab, "PurchaseItem");
		confirm.m_BangPic = Child<PackedSprite>(prefab, "PurchaseBang");
		confirm.m_CreditsPic = Child<PackedSprite>(prefab, "PurchaseCredits");
		confirm.m_AcceptButton = Child<UIButton>(prefab, "PurchaseAccept");
		confirm.m_CancelButton = Child<UIButton>(prefab, "PurchaseCancel");
		GameObject menu = new GameObject("MainMenu");
		// The menu's panel table is filled while the menu is inactive, so its start-up code sees
		// the purchase panel entry.
		menu.SetActive(false);
		menu.AddComponent<UIPanelManager>();
		menu.AddComponent<MainMenuManager>().m_UIPanels[(int)MainMenuManager.Menu.Purchase] = new MainMenuManager.PanelEntry { prefabPanel = prefab.GetComponent<UIPanel>() };
		menu.SetActive(true);
	}

	[Fact]
	public void StoreBuyButtonBuysThroughThePurchaseDialog()
	{
		PurchaseMenu();
		// A store tile for option 2 (500 game currency) and its game-currency buy button.
		GameObject tileGo = new GameObject("Tile");
		tileGo.SetActive(false);
		StoreItemThumbnail tile = tileGo.AddComponent<StoreItemThumbnail>();
		tile.optionID = 2;
		tile.buttonBuyIGC = new GameObject("BuyIgc").AddComponent<UIButton>();
		// The buy button is assigned before activation, so the tile's start-up code can hook it
		// up.
		tileGo.SetActive(true);
		EngineDriver.Step(0.02f);
		bool? result = null;
		// The result is true only for a successful purchase of option 2. It stays null until
		// PurchaseResult arrives.
		Messenger<bool, int>.AddListener(tileGo, "PurchaseResult", (ref bool ok, ref int id) => result = ok && id == 2);

		EngineDriver.Step(0.02f);
		Press(tile.buttonBuyIGC);
		// Pressing buy must have created the dialog from the menu's prefab by now, with no extra
		// step.
		PurchaseDialogListener dialog = UnityEngine.Object.FindObjectOfType<PurchaseDialogListener>();
		Assert.NotNull(dialog);
		ConfirmPurchase shown = dialog.GetComponent<ConfirmPurchase>();
		Assert.Equal("500", shown.m_Cost.Text);
		Assert.Equal("Frost", shown.m_Item.Text);
		// The game-currency icon is shown, because the purchase was made with IGC.
		Assert.False(shown.m_BangPic.IsHidden());

		EngineDriver.Step(0.02f);
		Press(shown.m_AcceptButton);
		Assert.True(RunUntil(() => result != null));
		Assert.True(result);
		// 1000 minus the 500 shown in the dialog.
		Assert.Equal(500, Server().IgcBalance);
		Assert.True(Owned(2).Unlocked);
		// Once the dialog object is destroyed, the reference compares equal to null, so this waits
		// for the dialog to close.
		Assert.True(RunUntil(() => dialog == null));
	}

	[Fact]
	public void TheFullscreenToggleSwitchesTheScreen()
	{
		// The menu's game mode allows fullscreen; the toggle (options panel, bound key) switches the screen both ways.
		new GameObject("GameMode").AddComponent<GameModeStartup>();
		EngineDriver.Step(0.02f);
		// Two toggles switch the screen one way and then back. The screen must follow the setting
		// each time.
		for (int i = 0; i < 2; i++)
		{
			GlobalSettings.ToggleFullScreenInGame();
			Assert.Equal(GlobalSettings.GetIsFullScreenInGame(), Screen.fullScreen);
		}
	}

	[Fact]
	public void TheMenuRunsTheSteamDlcCheck()
	{
		// A Steam client holding the option the check asks for, its DLC options read when the preload completed.
		Server().Grant(4544, 0, GameApi.Server.ProgressCompleted);
		bool force = true;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:Refresh", ref force);
		// Waits until the client's options hold 4544, so the DLC check has something to find.
		Assert.True(RunUntil(() => EndGamesAPIUtilities.GetHasOption(4544)));
		FieldInfo platform = typeof(PlatformExtraInfo).GetField("s_PlatformOverride", Any), done = typeof(Steamworks).GetField("s_DlcChecked", Any);
		// The platform override and the check's flags are static. The finally block puts them back
		// even if an assertion fails.
		object was = platform.GetValue(null);
		GameObject steam = new GameObject("Steamworks");
		try
		{
			PlatformExtraInfo.SetPlatformOverride(PlatformExtraInfo.Platform.STEAM);
			steam.AddComponent<Steamworks>();
			Steamworks.ClientReady();
			// Readiness of the Steam client alone does not run the check.
			Assert.False((bool)done.GetValue(null));

			GameObject menu = new GameObject("MainMenu");
			menu.AddComponent<UIPanelManager>();
			menu.AddComponent<MainMenuManager>();
			EngineDriver.Step(0.02f);
			// A single step with the main menu present runs the DLC check.
			Assert.True((bool)done.GetValue(null));
		}
		finally
		{
			platform.SetValue(null, was);
			done.SetValue(null, false);
			typeof(Steamworks).GetField("s_DlcOptions", Any).SetValue(null, null);
			UnityEngine.Object.DestroyImmediate(steam);
		}
	}

	[Fact]
	public void AnAvatarChosenInTheAvatarsPanelShowsInThePlayerPreview()
	{
		// The menu's avatars panel, open outside a lobby room, its player preview and the avatars' list (0: avatar 10, owned).
		GameObject[] gos = EngineDriver.BuildScene(gos => gos[2].GetComponent<PlayerShipListUI>().m_AvatarInfo = new[] { new PlayerShipListUI.SShipInfo { optionID = 10 } },
			("Avatars", new[] { typeof(PanelAvatars) }), ("Preview", new[] { typeof(PanelPlayerPreview) }), ("Avatar list", new[] { typeof(PlayerShipListUI) }));
		EngineDriver.Step(0.02f);
		// Opened with no lobby room, as in the menu.
		gos[0].GetComponent<PanelAvatars>().OnBringInStart(null);
		// The avatars' thumbnails choose avatar 0.
		int avatar = 0;
		Messenger<int>.BroadcastToAllListeners("SetLobbyAvatarType", ref avatar);
		// The preview takes index 0, which is the list index and not the option id 10.
		Assert.Equal(0, Get(gos[1].GetComponent<PanelPlayerPreview>(), "m_CurrentAvatarType"));
	}

	[Fact]
	public void TheAdventurePanelOpenedAndClosedInALobbyRoomGivesBackThePanelsItHid()
	{
		// The adventure panel and a menu panel it hides; the player has joined a lobby room.
		GameObject[] gos = EngineDriver.BuildScene(gos => { gos[0].GetComponent<PanelAdventureMode>().PanelsToRemove = new[] { gos[1].GetComponent<UIPanel>() }; gos[1].GetComponent<UIPanel>().deactivateAllOnDismiss = true; },
			("Adventure", new[] { typeof(UIPanel), typeof(PanelAdventureMode) }), ("Menu", new[] { typeof(UIPanel) }));
		EngineDriver.Step(0.02f);
		bool joined = true;
		// Marks the player as in a lobby room before the panel is brought in. The panel hides and
		// restores panels under that state.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.JoinedLobbyRoom, ref joined);
		gos[0].GetComponent<UIPanel>().BringIn();
		// Bringing the adventure panel in deactivates the menu panel it lists.
		Assert.False(gos[1].activeSelf);
		gos[0].GetComponent<UIPanel>().Dismiss();
		// Dismissing the adventure panel brings the hidden panel back.
		Assert.True(gos[1].activeSelf);
	}

	[Fact]
	public void SelectionQueriesAnswerWhatTheLobbyRoomSelected()
	{
		GameObject go = new GameObject("Lobby");
		// The networking, lobby and settings components are added while the object is inactive, so
		// they find each other when it starts.
		go.SetActive(false);
		go.AddComponent<uLinkNetworkP2P>();
		NetworkLobby_Client lobby = go.AddComponent<NetworkLobby_Client>();
		lobby.m_Settings = go.AddComponent<NetworkLobbySettings>();
		go.SetActive(true);

		// The room's RPCs as the lobby sends them: who we are, our entry, then a ship and a skin choice.
		Action<string, object[]> rpc = (name, args) => typeof(NetworkLobby_Client).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lobby, args);
		// Player 5 is marked as the local player, so the selection queries below answer for player
		// 5.
		rpc("LocalPlayer", new object[] { 5 });
		rpc("AddPlayer", new object[] { 5, "Player7", false, 1, -1, 6, -1, 0, -1, new int[0], new int[0], 0, 1, 1, 1 });
		rpc("SelectShip", new object[] { 5, 2, 1 });
		rpc("SelectSkin", new object[] { 5, 3 });

		int ship = 0, skin = 0, weapon = 0, weaponSkin = 0;
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ship);
		Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref skin);
		Messenger<int>.BroadcastToAllListeners("GetUserWeaponType", ref weapon);
		Messenger<int>.BroadcastToAllListeners("GetUserWeaponSkinType", ref weaponSkin);
		// Ship 2 and skin 3 come from the choice RPCs. Weapon 6 and weapon skin -1 were set by no
		// choice RPC, so they come from the AddPlayer entry.
		Assert.Equal(new[] { 2, 3, 6, -1 }, new[] { ship, skin, weapon, weaponSkin });
	}
}
