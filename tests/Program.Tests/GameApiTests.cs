// The client's EndGamesAPI against the GameApi web API stand-in, started here on a free port.
using System;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using UnityEngine;
using Xunit;
using static QuavaVoAPIModels;

[Collection("Engine")]
public class GameApiTests : IDisposable
{
	const int AccountID = 77;
	GameApi.Server m_Server;
	EndGamesAPI m_Api;
	bool m_OptionsLoaded;

	public GameApiTests()
	{
		EngineDriver.Reset();
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		m_Server = new GameApi.Server("http://127.0.0.1:" + port + "/game_api/");
		m_Server.Start();
	}

	public void Dispose()
	{
		EngineDriver.Reset();
		m_Server.Dispose();
	}

	/// <summary>Builds the client's API object pointed at the stand-in, with the given keys and encryption mode.</summary>
	void StartClient(string secretKey = null, EndGamesAPI.RequestEncryption encryption = EndGamesAPI.RequestEncryption.NONE, bool saveRemotely = false)
	{
		// The first EndGamesAPI of the process keeps itself; let this test's copy be that first one.
		typeof(EndGamesAPI).GetField("m_Init", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
		EndGamesAPI.m_GameInfo = null;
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

	static bool RunUntil(Func<bool> done)
	{
		DateTime end = DateTime.UtcNow.AddSeconds(15);
		while (!done() && DateTime.UtcNow < end)
		{
			EngineDriver.Step(0.02f);
			System.Threading.Thread.Sleep(5);
		}
		return done();
	}

	static bool UserLoaded()
	{
		bool loaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		return loaded;
	}

	static UserRecord User()
	{
		UserRecord user = null;
		Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
		return user;
	}

	/// <summary>Buys an option the way the store does and returns what DrameLor:PurchaseResponse reported.</summary>
	EndGamesAPI.PurchaseResponse Buy(int optionID, EndGamesAPI.CurrencyType currency)
	{
		EndGamesAPI.PurchaseResponse? result = null;
		Messenger<int, EndGamesAPI.PurchaseResponse, string, TransactionResult>.AddListener(m_Api.gameObject, "DrameLor:PurchaseResponse",
			(ref int id, ref EndGamesAPI.PurchaseResponse response, ref string err, ref TransactionResult transaction) => { result = response; });
		int parent = 0;
		Messenger<int, int, EndGamesAPI.CurrencyType>.BroadcastToAllListeners("DrameLor:PurchaseOption", ref optionID, ref parent, ref currency);
		Assert.True(RunUntil(() => result.HasValue), "no purchase response");
		return result.Value;
	}

	[Fact]
	public void ClientLoadsItsAccountAndBuysAShipWithGameCurrency()
	{
		StartClient();
		Assert.True(RunUntil(UserLoaded), "account not loaded");
		Assert.Equal(AccountID, User().EndAccountID);
		Assert.Equal(1000, User().IgcBalance);
		Assert.True(RunUntil(() => m_OptionsLoaded), "options not loaded");
		Assert.False(EndGamesAPIUtilities.GetHasOption(2));

		Assert.Equal(EndGamesAPI.PurchaseResponse.SUCCESS, Buy(2, EndGamesAPI.CurrencyType.IGC));
		Assert.True(EndGamesAPIUtilities.GetHasOption(2));
		Assert.True(RunUntil(() => User().IgcBalance == 500), "balance not spent");
		// A second copy of an owned ship is refused.
		Assert.Equal(EndGamesAPI.PurchaseResponse.FAILED, Buy(2, EndGamesAPI.CurrencyType.IGC));
	}

	[Fact]
	public void SavedOptionsAreReadBackButAPaidUnlockIsNot()
	{
		m_Server.SecretKey = "0123456789abcdef";
		StartClient("0123456789abcdef", EndGamesAPI.RequestEncryption.SENSITIVE_REQUESTS, true);
		Assert.True(RunUntil(() => UserLoaded() && m_OptionsLoaded), "account not loaded");
		bool saved = false;
		Messenger<long>.AddListener(m_Api.gameObject, "DrameLor:UserOptionsSaved", (ref long id) => saved = true);
		// The client marks a store ship bought on its own, then saves a finished tutorial with it (the payload encrypted).
		int ship = 3, tutorial = 172, parent = 0;
		float purchased = UserOption.s_ProgressPurchased, completed = UserOption.s_ProgressCompleted;
		string none = null, data = "{\"seen\":1}";
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref ship, ref parent, ref purchased, ref none);
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SaveOption", ref tutorial, ref parent, ref completed, ref data);
		Assert.True(RunUntil(() => saved), "options not saved");

		GameApi.UserOpt kept = m_Server.GetAccount(AccountID).Find(172, 0);
		Assert.True(kept.Unlocked);
		Assert.Equal("{\"seen\":1}", kept.Data);
		Assert.False(m_Server.GetAccount(AccountID).Find(3, 0)?.Unlocked ?? false);
	}

	[Fact]
	public void RequestSignedWithAnotherSecretIsRefused()
	{
		bool failed = false;
		StartClient("another-secret");
		Messenger<EndGamesAPI.LoadType, string>.AddListener(m_Api.gameObject, "DrameLor:LoadError",
			(ref EndGamesAPI.LoadType type, ref string err) => { failed |= err.Contains("403"); });
		Assert.True(RunUntil(() => failed), "no load error");
		Assert.False(UserLoaded());
	}
}
