// The client's EndGamesAPI against the GameApi web API stand-in, started here on a free port.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Xunit;
using static QuavaVoAPIModels;
using static TestHarness;

[Collection("Engine")]
public class GameApiTests : IDisposable
{
	const int AccountID = 77;
	GameApi.Server m_Server;
	EndGamesAPI m_Api;
	bool m_OptionsLoaded;

	public GameApiTests()
	{
		Reset();
		m_Server = StartGameApi();
	}

	public void Dispose()
	{
		Reset();
		m_Server.Dispose();
	}

	/// <summary>Builds the client's API object pointed at the stand-in, with the given keys and encryption mode.</summary>
	void StartClient(string secretKey = null, EndGamesAPI.RequestEncryption encryption = EndGamesAPI.RequestEncryption.NONE, bool saveRemotely = false)
	{
		ForgetEndGamesAPI();
		EngineDriver.BuildScene(objects => {
			m_Api = objects[0].GetComponent<EndGamesAPI>();
			m_Api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Server.Url;
			m_Api.m_TestEndAccountIDs = new[] { AccountID };
			m_Api.m_TestUserToken = "token";
			m_Api.m_SaveUserOptionsRemotely = saveRemotely;
			m_Api.m_RequestEncryption = encryption;
			m_Api.m_GameInfoLoading = m_Api.m_OptionsLoading = m_Api.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
			if (secretKey != null) m_Api.m_SecretKey = secretKey;
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI) }));
		Messenger.AddListener(m_Api.gameObject, "DrameLor:LoadOptionsComplete", () => m_OptionsLoaded = true);
	}

	static bool RunUntil(Func<bool> done) { return StepUntil(done, 15); }

	[Fact]
	public void ClientLoadsItsAccountAndBuysAShipWithGameCurrency()
	{
		StartClient();
		Assert.True(RunUntil(UserLoaded), "account not loaded");
		Assert.Equal(AccountID, User().EndAccountID);
		Assert.Equal(1000, User().IgcBalance);
		Assert.True(RunUntil(() => m_OptionsLoaded), "options not loaded");
		Assert.False(EndGamesAPIUtilities.GetHasOption(2));

		Assert.Equal(EndGamesAPI.PurchaseResponse.SUCCESS, Purchase(2, EndGamesAPI.CurrencyType.IGC));
		Assert.True(EndGamesAPIUtilities.GetHasOption(2));
		Assert.True(RunUntil(() => User().IgcBalance == 500), "balance not spent");
		// A second copy of an owned ship is refused.
		Assert.Equal(EndGamesAPI.PurchaseResponse.FAILED, Purchase(2, EndGamesAPI.CurrencyType.IGC));
	}

	[Fact]
	public void PremiumCurrencyBuysTheForgeIngotUntilItRunsShort()
	{
		m_Server.GetAccount(AccountID).PcBalance = 30;
		StartClient();
		Assert.True(RunUntil(() => UserLoaded() && m_OptionsLoaded), "account not loaded");

		Assert.Equal(EndGamesAPI.PurchaseResponse.SUCCESS, Purchase(4342, EndGamesAPI.CurrencyType.PC));
		Assert.True(RunUntil(() => User().PcBalance == 5), "balance not spent");
		Assert.Equal(1, EndGamesAPIUtilities.GetOptionCount(4342));
		// 5 left is short of the 25 it costs.
		Assert.Equal(EndGamesAPI.PurchaseResponse.FAILED, Purchase(4342, EndGamesAPI.CurrencyType.PC));
		Assert.Equal(5, m_Server.GetAccount(AccountID).PcBalance);
	}

	[Fact]
	public void AStageIsPlayedWhereTheAccountMayAndEachChestOpensOnce()
	{
		// A data copy with a second stage that costs premium currency and needs a mission done first.
		JObject data = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "gamedata.json")));
		((JArray)data["Options"]).Add(JObject.Parse("{ 'OptionID': 82, 'Type': 'stage', 'ParentOptionID': 80, 'PcCost': 50, 'Extra': 'act=1|stage=2|prereq=4539|xp=70|chest=127' }"));
		string file = Path.GetTempFileName();
		File.WriteAllText(file, data.ToString());
		m_Server.Dispose();
		m_Server = new GameApi.Server("http://127.0.0.1:" + FreePort() + "/game_api/", file);
		m_Server.Start();
		File.Delete(file);
		StartClient();
		Assert.True(RunUntil(() => UserLoaded() && m_OptionsLoaded), "account not loaded");
		StageCompleteResponse done = null;
		StageChestResponse chest = null;
		Messenger<StageCompleteResponse>.AddListener(m_Api.gameObject, "StageCompleteResponse", (ref StageCompleteResponse r) => done = r);
		Messenger<StageChestResponse>.AddListener(m_Api.gameObject, "StageChestResponse", (ref StageChestResponse r) => chest = r);
		GlobalSettings.sAdventureAct = 1;
		GlobalSettings.sAdventureStage = 2;
		try
		{
			// Neither bought nor its mission done: refused, nothing paid or unlocked.
			TutorialPopup.SendAdventureComplete();
			Assert.True(RunUntil(() => done != null));
			Assert.False(done.success);
			Assert.False(m_Server.GetAccount(AccountID).Find(82, 80)?.Unlocked ?? false);

			// Bought, and the mission done: the stage's XP; its chest opens once.
			m_Server.GetAccount(AccountID).Grant(82, 80, GameApi.Server.ProgressPurchased);
			m_Server.GetAccount(AccountID).Grant(4539, 0, GameApi.Server.ProgressCompleted);
			done = null;
			TutorialPopup.SendAdventureComplete();
			Assert.True(RunUntil(() => done != null));
			Assert.Equal(70, done.XpReward);
			Assert.Equal(70, m_Server.GetAccount(AccountID).XP);
			new GameObject("Chest").AddComponent<BoostCollectable>();
			Assert.True(RunUntil(() => chest != null));
			Assert.Equal(new[] { 127 }, chest.RewardOptionIDs);
			Assert.Equal(1, m_Server.GetAccount(AccountID).Find(127, 0).Count);
			chest = null;
			new GameObject("Chest").AddComponent<BoostCollectable>();
			Assert.True(RunUntil(() => chest != null));
			Assert.True(chest.AlreadyOpened);
			Assert.Equal(1, m_Server.GetAccount(AccountID).Find(127, 0).Count);
		}
		finally { GlobalSettings.sAdventureAct = GlobalSettings.sAdventureStage = 0; }
	}

	[Fact]
	public void SavedOptionsAreReadBackButAPaidUnlockAndASubscriptionsExpiryAreNot()
	{
		// The account holds a Titan Pass that has run out.
		m_Server.GetAccount(AccountID).Grant(5733, 0, GameApi.Server.ProgressPurchased).Data = "{\"Expires\":\"2020-01-01T00:00:00Z\"}";
		m_Server.SecretKey = "0123456789abcdef";
		StartClient("0123456789abcdef", EndGamesAPI.RequestEncryption.SENSITIVE_REQUESTS, true);
		Assert.True(RunUntil(() => UserLoaded() && m_OptionsLoaded), "account not loaded");
		bool saved = false;
		Messenger<long>.AddListener(m_Api.gameObject, "DrameLor:UserOptionsSaved", (ref long id) => saved = true);
		// The client marks a store ship bought and its Titan Pass renewed on its own, then saves a finished tutorial
		// with them (the payload encrypted).
		int ship = 3, tutorial = 172, pass = 5733, parent = 0;
		float purchased = UserOption.s_ProgressPurchased, completed = UserOption.s_ProgressCompleted;
		string none = null, data = "{\"seen\":1}", expires = "{\"Expires\":\"2099-01-01T00:00:00Z\"}";
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref ship, ref parent, ref purchased, ref none);
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref pass, ref parent, ref completed, ref expires);
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SaveOption", ref tutorial, ref parent, ref completed, ref data);
		Assert.True(RunUntil(() => saved), "options not saved");

		GameApi.UserOpt kept = m_Server.GetAccount(AccountID).Find(172, 0);
		Assert.True(kept.Unlocked);
		Assert.Equal("{\"seen\":1}", kept.Data);
		Assert.False(m_Server.GetAccount(AccountID).Find(3, 0)?.Unlocked ?? false);
		Assert.Contains("2020", m_Server.GetAccount(AccountID).Find(5733, 0).Data);
		Assert.False(EndGamesAPIUtilities.HasSubscription(5733));
	}
}
