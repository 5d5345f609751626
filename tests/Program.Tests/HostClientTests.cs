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
			(typeof(LocalizationManager), "s_Init"), (typeof(MetricsAPI), "s_Init"), (typeof(ProfanityFilter), "m_Init") })
			type.GetField(field, Any).SetValue(null, false);
		typeof(MissionManager).GetField("m_CurrentMission", Any).SetValue(null, null);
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

	/// <summary>The host's first test account has played the tutorial.</summary>
	void Returning() { m_Api.GetAccount(1001).Grant(172, 0, GameApi.Server.ProgressCompleted); }

	[Fact]
	public void AGameCurrencyPurchaseAndTheFriendsLoadComplete()
	{
		StartClient();
		Assert.Equal(EndGamesAPI.PurchaseResponse.SUCCESS, Purchase(2, EndGamesAPI.CurrencyType.IGC));
		Assert.Equal(500, Account().IgcBalance);

		Account().Neighbors.Add(8);
		bool loaded = false;
		Messenger.AddListener(new GameObject("FriendsList"), "DrameLor:LoadFriendsComplete", () => loaded = true);
		Messenger.BroadcastToAllListeners(MsgKeys.RequestFriendRefresh); // as the friends list asks
		Assert.True(StepUntil(() => loaded), "the friends load did not complete");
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
	public void AReturningAccountHasACurrentMission()
	{
		Returning();
		StartClient();
		Menu();
		Assert.Equal(90, MissionManager.GetCurrentMission()?.Option.OptionID);
		Assert.DoesNotContain("Zone-Tutorial", EngineDriver.Levels);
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
		Menu();
		// Play offline, ready, as the menu's buttons do; the match runs out its time.
		Messenger.BroadcastToAllListeners(MsgKeys.RequestJoinOfflineQueue);
		bool ready = true;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetReadyForMatch, ref ready);
		Assert.True(StepUntil(() => { bool over = false; Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref over); return over; }, 60, 1f), "the match did not end");
		// Clean Finish is every finisher's.
		Assert.True(StepUntil(() => Account().Find((int)Constants.Achievements.CleanFinish, 0)?.Unlocked == true), "the achievement was not sent");
		StartClient();
		Assert.True(EndGamesAPIUtilities.GetOptionUnlocked((int)Constants.Achievements.CleanFinish));
	}

	[Fact]
	public void AReboundKeyIsTheOneTheGameReads()
	{
		StartClient();
		InputAdapter.SetCurrentInputMode(InputAdapter.InputType.Input_Legacy);
		try
		{
			RebindControlsItemContainer row = LibsTests.RebindRow(LibsTests.InputIndex(Constants.KeyFireDragonSecondary));
			Press(row.m_PrimaryButton);
			Input.KeysDown.Add(KeyCode.K);
			EngineDriver.Step(0.02f);
			Input.KeysDown.Clear();
			Assert.True(LibsTests.KeyDown(KeyCode.K, () => InputAdapter.GetKeyDown(Constants.KeyBindID.KeyFireDragonSecondary)));
		}
		finally { cInput.ResetInputs(); }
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
