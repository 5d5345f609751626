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
	const long Account = 7;
	readonly GameApi.Server m_Api;
	readonly EndGamesAPI m_Client;

	public ClientJobsTests()
	{
		m_Api = StartGameApi();

		// The client's start: EndGamesAPI on the LOCAL environment (the stand-in), one test account.
		Reset();
		ForgetEndGamesAPI();
		m_Client = new GameObject("EndGamesAPI").AddComponent<EndGamesAPI>();
		m_Client.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Api.Url;
		m_Client.m_TestEndAccountIDs = new int[] { (int)Account };
		m_Client.m_TestUserToken = "token";
		m_Client.m_SaveUserOptionsRemotely = true;
		m_Client.m_SaveUserOptionsInterval = 0.1f;
		m_Client.m_GameInfoLoading = m_Client.m_OptionsLoading = m_Client.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
		RunUntil(() => {
			bool loaded = false;
			Dictionary<int, QuavaVoAPIModels.Option> options = null;
			Messenger<bool>.Broadcast(m_Client.gameObject, "DrameLor:IsUserLoaded", ref loaded);
			Messenger<Dictionary<int, QuavaVoAPIModels.Option>>.Broadcast(m_Client.gameObject, "DrameLor:GetAllOptions", ref options);
			return loaded && options != null;
		});
	}

	public void Dispose()
	{
		GlobalSettings.sAdventureAct = GlobalSettings.sAdventureStage = 0;
		Reset();
		m_Api.Dispose();
	}

	static bool RunUntil(Func<bool> done) { return StepUntil(done, 5); }

	GameApi.Account Server() { return m_Api.GetAccount(Account); }

	GameApi.UserOpt Owned(int optionID, int parent = 0) { return Server().Find(optionID, parent); }

	[Fact]
	public void SellBackRefundsAndCombineMakesTheNextTier()
	{
		Purchase(2, EndGamesAPI.CurrencyType.IGC);
		int optionID = 2, parent = 0;
		Messenger<int, int>.BroadcastToAllListeners("DrameLor:SellbackOption", ref optionID, ref parent);
		Assert.True(RunUntil(() => !Owned(2).Unlocked && User().IgcBalance == 750));

		for (int i = 0; i < 2; i++)
			Server().Grant(50, 0, GameApi.Server.ProgressCompleted);
		long id = Account;
		int tech = 50;
		QuavaVoAPIModels.CombineTierResponse combined = null;
		Messenger<QuavaVoAPIModels.CombineTierResponse, long, int, int>.AddListener(new GameObject("combine"), "DrameLor:CombineTierResponse",
			(ref QuavaVoAPIModels.CombineTierResponse r, ref long a, ref int o, ref int p) => combined = r);
		Messenger<long, int, int>.BroadcastToAllListeners("DrameLor:RequestTierCombineOption", ref id, ref tech, ref parent);
		Assert.True(RunUntil(() => combined != null));
		Assert.True(combined.success);
		Assert.True(EndGamesAPIUtilities.GetOptionUnlocked(51));
	}

	[Fact]
	public void RunesCombineThreeIntoTheNextTech()
	{
		for (int i = 0; i < 3; i++)
			Server().Grant(50, 0, GameApi.Server.ProgressCompleted);
		int[] techs = { 50, 50, 50 };
		Messenger<int[]>.BroadcastToAllListeners("DrameLor:RequestCombineTech", ref techs);
		Assert.True(RunUntil(() => Owned(51) != null && EndGamesAPIUtilities.GetOptionUnlocked(51)));
		Assert.Equal(0, Owned(50).Count);
	}

	[Fact]
	public void OptionsAndNameAreSavedAndReadBack()
	{
		GlobalSettings.SetProfanityFilterEnabled(false);
		GlobalSettings.Save();
		Assert.True(RunUntil(() => Server().AppSettings != null));
		Assert.Contains("\"sProfanityFilter\":false", Server().AppSettings);
		GlobalSettings.SetProfanityFilterEnabled(true);
		GlobalSettings.Load(Server().AppSettings);
		Assert.False(GlobalSettings.GetProfanityFilterEnabled());
		GlobalSettings.SetProfanityFilterEnabled(true);

		string name = "Renamed";
		Messenger<string>.BroadcastToAllListeners("DrameLor:SetUserHandle", ref name);
		Assert.True(RunUntil(() => Server().Handle == "Renamed"));
	}

	[Fact]
	public void AchievementAndStageAreRecorded()
	{
		int achievement = 60, index = 0;
		bool first = true;
		Messenger<int, int, bool>.BroadcastToAllListeners("DrameLor:RequestOfflineAchievement", ref achievement, ref index, ref first);
		Assert.True(RunUntil(() => Owned(60) != null && Owned(60).Unlocked));
		Assert.Equal(1050, Server().IgcBalance);

		QuavaVoAPIModels.StageCompleteResponse stageDone = null;
		Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener(new GameObject("map"), "StageCompleteResponse", (ref QuavaVoAPIModels.StageCompleteResponse r) => stageDone = r);
		GlobalSettings.sAdventureAct = GlobalSettings.sAdventureStage = 1;
		TutorialPopup.SendAdventureComplete();
		Assert.True(RunUntil(() => stageDone != null));
		Assert.Equal(25, stageDone.IgcReward);
		Assert.True(Owned(81, 80).Unlocked);
		Assert.Equal(1075, Server().IgcBalance);
	}

	[Fact]
	public void TutorialCompletionIsSavedAsAnOption()
	{
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		try
		{
			new GameObject("TutorialManager").AddComponent<TutorialManager>();
			EngineDriver.Step(0.02f);

			Messenger.BroadcastToAllListeners("MarkTutorialComplete");

			Assert.True(RunUntil(() => Owned(172) != null && Owned(172).Unlocked));
			Assert.True(EndGamesAPIUtilities.GetHasOption(172));
		}
		finally { TutorialManager.SetTutorialActive(false); }
	}

	[Fact]
	public void DailyRewardPaysOncePerDay()
	{
		Messenger.BroadcastToAllListeners("DrameLor:RequestDailyGame");
		Assert.True(RunUntil(() => User().DailyConsecutive == 1));
		Assert.Equal(1025, User().IgcBalance);
		Assert.Equal(1025, Server().IgcBalance);
	}

	[Fact]
	public void NewsAndLeaderboardAnswerTheirCallbacks()
	{
		object news = null, leaders = null;
		string category = "unity_featured";
		int? max = 5, newsID = null;
		int lifetime = 0;
		QuavaVoAPIModels.ResponseDelegate onNews = r => news = r, onLeaders = r => leaders = r;
		Messenger<string, int?, int?, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetNewsByCategory", ref category, ref max, ref newsID, ref lifetime, ref onNews);
		Messenger<QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonLeaderboard", ref onLeaders);
		Assert.True(RunUntil(() => news != null && leaders != null));

		Assert.Equal("Welcome", ((QuavaVoAPIModels.NewsList)news).NewsItems[0].Subject);
		Assert.Contains(((QuavaVoAPIModels.LeaderboardResponse)leaders).Leaders, l => l.Handle == "Player7");
	}

	[Fact]
	public void FeedbackIsSentWhenItsPanelCloses()
	{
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
		Messenger<bool>.Broadcast(go, "MessageBoxPanelChange", ref bringIn);

		Assert.True(RunUntil(() => report != null));
		Assert.Equal("Great game", report.Get("Message"));
		Assert.Equal("0", report.Get("Type"));
	}

	[Fact]
	public void HonorGoesToTheTargetPlayer()
	{
		long target = 8, match = 0;
		int honor = 258;
		Messenger<long, long, int>.BroadcastToAllListeners("DrameLor:RequestHonorPlayer", ref target, ref match, ref honor);
		Assert.True(RunUntil(() => m_Api.GetAccount(8).Find(258, 0) != null));
	}

	[Fact]
	public void InboxAndFriendsLoadThroughThePageBridge()
	{
		GameObject page = new GameObject("page");
		JavaScriptCommunicator.SocialInbox inbox = null;
		bool friends = false;
		Messenger<JavaScriptCommunicator.SocialInbox>.AddListener(page, MsgKeys.SocialInbox, (ref JavaScriptCommunicator.SocialInbox i) => inbox = i);
		Messenger.AddListener(page, "DrameLor:LoadFriendsComplete", () => friends = true);

		m_Api.GetAccount(8);
		string friend = "8", me = "7";
		Messenger<string, string>.BroadcastToAllListeners("DrameLor:AddNeighborPlayer", ref friend, ref me);
		Assert.True(RunUntil(() => Server().Neighbors.Contains(8)));
		JavaScriptCommunicator.GetSocialInbox();
		JavaScriptCommunicator.GetFriends();

		Assert.True(RunUntil(() => inbox != null && friends));
		Assert.Empty(inbox);
		QuavaVoAPIModels.FriendList list = null;
		Messenger<QuavaVoAPIModels.FriendList>.BroadcastToAllListeners("DrameLor:GetFriends", ref list);
		Assert.Equal("Player8", list.FriendInfo[0].Handle);
	}

	static T Child<T>(GameObject parent, string name) where T : Component
	{
		GameObject go = EngineDriver.Prefab(name, typeof(T));
		go.transform.parent = parent.transform;
		return go.GetComponent<T>();
	}

	[Fact]
	public void StoreBuyButtonBuysThroughThePurchaseDialog()
	{
		// The menu's purchase panel prefab: the confirm dialog with its texts, icons and buttons.
		GameObject prefab = EngineDriver.Prefab("PurchasePanel", typeof(UIPanel), typeof(ConfirmPurchase), typeof(PurchaseDialogListener));
		ConfirmPurchase confirm = prefab.GetComponent<ConfirmPurchase>();
		confirm.m_Cost = Child<SpriteText>(prefab, "PurchaseCost");
		confirm.m_Item = Child<SpriteText>(prefab, "PurchaseItem");
		confirm.m_BangPic = Child<PackedSprite>(prefab, "PurchaseBang");
		confirm.m_CreditsPic = Child<PackedSprite>(prefab, "PurchaseCredits");
		confirm.m_AcceptButton = Child<UIButton>(prefab, "PurchaseAccept");
		confirm.m_CancelButton = Child<UIButton>(prefab, "PurchaseCancel");
		GameObject menu = new GameObject("MainMenu");
		menu.SetActive(false);
		menu.AddComponent<UIPanelManager>();
		menu.AddComponent<MainMenuManager>().m_UIPanels[(int)MainMenuManager.Menu.Purchase] = new MainMenuManager.PanelEntry { prefabPanel = prefab.GetComponent<UIPanel>() };
		menu.SetActive(true);

		// A store tile for option 2 (500 game currency) and its game-currency buy button.
		GameObject tileGo = new GameObject("Tile");
		tileGo.SetActive(false);
		StoreItemThumbnail tile = tileGo.AddComponent<StoreItemThumbnail>();
		tile.optionID = 2;
		tile.buttonBuyIGC = new GameObject("BuyIgc").AddComponent<UIButton>();
		tileGo.SetActive(true);
		EngineDriver.Step(0.02f);
		bool? result = null;
		Messenger<bool, int>.AddListener(tileGo, "PurchaseResult", (ref bool ok, ref int id) => result = ok && id == 2);

		EngineDriver.Step(0.02f);
		Press(tile.buttonBuyIGC);
		PurchaseDialogListener dialog = UnityEngine.Object.FindObjectOfType<PurchaseDialogListener>();
		Assert.NotNull(dialog);
		ConfirmPurchase shown = dialog.GetComponent<ConfirmPurchase>();
		Assert.Equal("500", shown.m_Cost.Text);
		Assert.Equal("Frost", shown.m_Item.Text);
		Assert.False(shown.m_BangPic.IsHidden());

		EngineDriver.Step(0.02f);
		Press(shown.m_AcceptButton);
		Assert.True(RunUntil(() => result != null));
		Assert.True(result);
		Assert.Equal(500, Server().IgcBalance);
		Assert.True(Owned(2).Unlocked);
		Assert.True(RunUntil(() => dialog == null));
	}

	[Fact]
	public void TheFullscreenToggleSwitchesTheScreen()
	{
		// The menu's game mode allows fullscreen; the toggle (options panel, bound key) switches the screen both ways.
		new GameObject("GameMode").AddComponent<GameModeStartup>();
		EngineDriver.Step(0.02f);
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
		Assert.True(RunUntil(() => EndGamesAPIUtilities.GetHasOption(4544)));
		FieldInfo platform = typeof(PlatformExtraInfo).GetField("s_PlatformOverride", Any), done = typeof(Steamworks).GetField("s_DlcChecked", Any);
		object was = platform.GetValue(null);
		GameObject steam = new GameObject("Steamworks");
		try
		{
			PlatformExtraInfo.SetPlatformOverride(PlatformExtraInfo.Platform.STEAM);
			steam.AddComponent<Steamworks>();
			Steamworks.ClientReady();
			Assert.False((bool)done.GetValue(null));

			GameObject menu = new GameObject("MainMenu");
			menu.AddComponent<UIPanelManager>();
			menu.AddComponent<MainMenuManager>();
			EngineDriver.Step(0.02f);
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
	public void SelectionQueriesAnswerWhatTheLobbyRoomSelected()
	{
		GameObject go = new GameObject("Lobby");
		go.SetActive(false);
		go.AddComponent<uLinkNetworkP2P>();
		NetworkLobby_Client lobby = go.AddComponent<NetworkLobby_Client>();
		lobby.m_Settings = go.AddComponent<NetworkLobbySettings>();
		go.SetActive(true);

		// The room's RPCs as the lobby sends them: who we are, our entry, then a ship and a skin choice.
		Action<string, object[]> rpc = (name, args) => typeof(NetworkLobby_Client).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(lobby, args);
		rpc("LocalPlayer", new object[] { 5 });
		rpc("AddPlayer", new object[] { 5, "Player7", false, 1, -1, 6, -1, 0, -1, new int[0], new int[0], 0, 1, 1, 1 });
		rpc("SelectShip", new object[] { 5, 2, 1 });
		rpc("SelectSkin", new object[] { 5, 3 });

		int ship = 0, skin = 0, weapon = 0, weaponSkin = 0;
		Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref ship);
		Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref skin);
		Messenger<int>.BroadcastToAllListeners("GetUserWeaponType", ref weapon);
		Messenger<int>.BroadcastToAllListeners("GetUserWeaponSkinType", ref weaponSkin);
		Assert.Equal(new[] { 2, 3, 6, -1 }, new[] { ship, skin, weapon, weaponSkin });
	}
}
