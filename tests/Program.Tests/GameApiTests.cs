// The client's EndGamesAPI against the GameApi web API stand-in, started here on a free port.
using System;
using UnityEngine;
using Xunit;
using static QuavaVoAPIModels;
using static TestHarness;

/// <summary>
/// Tests in one xUnit collection never run in parallel; these share the engine's static state with
/// the other "Engine" tests.
/// </summary>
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
		// Without this a second StartClient would keep the first API object, and the restart in
		// the encrypted test would reload nothing.
		ForgetEndGamesAPI();
		EngineDriver.BuildScene(objects => {
			m_Api = objects[0].GetComponent<EndGamesAPI>();
			m_Api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Server.Url;
			m_Api.m_TestEndAccountIDs = new[] { AccountID };
			m_Api.m_TestUserToken = "token";
			m_Api.m_SaveUserOptionsRemotely = saveRemotely;
			m_Api.m_RequestEncryption = encryption;
			// PRELOAD makes account and options load on start, which is what RunUntil waits for.
			m_Api.m_GameInfoLoading = m_Api.m_OptionsLoading = m_Api.m_UserLoading = EndGamesAPI.LoadStyle.PRELOAD;
			if (secretKey != null) m_Api.m_SecretKey = secretKey;
		}, ("EndGamesAPI", new[] { typeof(EndGamesAPI) }));
		// Registered after the scene is built, so it is bound to this client's object only.
		Messenger.AddListener(m_Api.gameObject, "DrameLor:LoadOptionsComplete", () => m_OptionsLoaded = true);
	}

	/// <summary>
	/// Gives up after 15 seconds and returns false, so a load that never ends fails its assertion.
	/// </summary>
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
		// Buying ship 2 takes the balance from 1000 to 500, so it costs 500 game currency.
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
		// 30 - 25 = 5: one ingot is spent.
		Assert.True(RunUntil(() => User().PcBalance == 5), "balance not spent");
		Assert.Equal(1, EndGamesAPIUtilities.GetOptionCount(4342));
		// 5 left is short of the 25 it costs.
		Assert.Equal(EndGamesAPI.PurchaseResponse.FAILED, Purchase(4342, EndGamesAPI.CurrencyType.PC));
		Assert.Equal(5, m_Server.GetAccount(AccountID).PcBalance);
	}

	[Fact]
	public void AnOptionSavedThroughAnEncryptedRequestIsReadBackWithItsData()
	{
		m_Server.SecretKey = "0123456789abcdef";
		StartClient("0123456789abcdef", EndGamesAPI.RequestEncryption.SENSITIVE_REQUESTS, true);
		Assert.True(RunUntil(() => UserLoaded() && m_OptionsLoaded), "account not loaded");
		bool saved = false;
		Messenger<long>.AddListener(m_Api.gameObject, "DrameLor:UserOptionsSaved", (ref long id) => saved = true);
		// The client saves a finished tutorial (the payload encrypted).
		int tutorial = 172, parent = 0;
		float completed = UserOption.s_ProgressCompleted;
		string data = "{\"seen\":1}";
		Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SaveOption", ref tutorial, ref parent, ref completed, ref data);
		Assert.True(RunUntil(() => saved), "options not saved");

		// A fresh start reads it back (the answers encrypted too).
		m_OptionsLoaded = false;
		// m_OptionsLoaded was cleared just above, so this wait only ends on the second client's
		// load.
		StartClient("0123456789abcdef", EndGamesAPI.RequestEncryption.SENSITIVE_REQUESTS, true);
		Assert.True(RunUntil(() => m_OptionsLoaded), "options not loaded");
		Assert.True(EndGamesAPIUtilities.GetOption(172, out Option kept) && kept.UserValues.Unlocked);
		Assert.Equal("{\"seen\":1}", kept.UserValues.Data);
	}
}
