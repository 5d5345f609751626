using System;
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class CoreTests
{
	// A ship and one of its parts, each with the project's Respawn component, which keeps a
	// respawn time reduction that "AddRespawnTimeReduce" adds to and "GetRespawnTimeReduction" reads.
	private static GameObject MakeShipWithPart(out GameObject part)
	{
		GameObject ship = new GameObject("CoreTestShip");
		ship.AddComponent<Respawn>();
		part = new GameObject("CoreTestPart");
		part.transform.parent = ship.transform;
		part.AddComponent<Respawn>();
		return ship;
	}

	[Fact]
	public void BroadcastReachesListenersOnObjectAndChildrenAndFillsRefArgument()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		try
		{
			float add = 2.5f;
			Assert.True(Messenger<float>.Broadcast(ship, "AddRespawnTimeReduce", ref add));

			// The ship's listener fills the caller's argument.
			float reduction = 0f;
			Assert.True(ship.Broadcast("GetRespawnTimeReduction", ref reduction, true));
			Assert.Equal(2.5f, reduction);

			// The child heard the first broadcast as well.
			reduction = 0f;
			Assert.True(Messenger<float>.Broadcast(part, MsgKeys.GetRespawnTimeReduction, ref reduction));
			Assert.Equal(2.5f, reduction);

			// With ignoreChildren the child is left out.
			Assert.True(Messenger<float>.Broadcast(ship, "AddRespawnTimeReduce", ref add, true));
			reduction = 0f;
			Messenger<float>.Broadcast(part, MsgKeys.GetRespawnTimeReduction, ref reduction);
			Assert.Equal(2.5f, reduction);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}

	[Fact]
	public void BroadcastWithAnotherSignatureThrows()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		try
		{
			int wrong = 1;
			Exception ex = Assert.ThrowsAny<Exception>(() => Messenger<int>.Broadcast(ship, MsgKeys.GetRespawnTimeReduction, ref wrong));
			Assert.Contains("different signature", ex.Message);
			Assert.Throws<InvalidCastException>(() => Messenger<int>.BroadcastToAllListeners(MsgKeys.GetRespawnTimeReduction, ref wrong));
			// A listener with another signature on the same event is refused as it is added.
			Callback<int> listener = delegate(ref int value) { };
			Assert.ThrowsAny<Exception>(() => Messenger<int>.AddListener(ship, MsgKeys.GetRespawnTimeReduction, listener));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}

	[Fact]
	public void ListenersAreGoneAfterDisable()
	{
		GameObject part;
		GameObject ship = MakeShipWithPart(out part);
		ship.SetActive(false);
		try
		{
			float reduction = 0f;
			Assert.False(Messenger<float>.Broadcast(ship, MsgKeys.GetRespawnTimeReduction, ref reduction));
			Assert.False(Messenger<float>.BroadcastToAllListeners(MsgKeys.GetRespawnTimeReduction, ref reduction));
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(ship);
		}
	}

	[Fact]
	public void GlobalListenerIsReachedOnlyByBroadcastToAll()
	{
		int calls = 0;
		Callback listener = delegate { calls++; };
		Messenger.AddListener("CoreTestGlobalEvent", listener);
		try
		{
			Assert.True(Messenger.BroadcastToAllListeners("CoreTestGlobalEvent"));
			Assert.Equal(1, calls);
		}
		finally
		{
			Messenger.RemoveListener("CoreTestGlobalEvent", listener);
		}
		Assert.False(Messenger.BroadcastToAllListeners("CoreTestGlobalEvent"));
		Assert.Equal(1, calls);
	}

	[Fact]
	public void LoginInfoIsTheAccountAndTokenTheWebApiWasGiven()
	{
		GameObject bridge = new GameObject("CoreTestBridge");
		bridge.AddComponent<JavaScriptCommunicator>();
		try
		{
			string host = "LOCAL";
			long account = 4242;
			string token = "token-4242";
			string language = null;
			Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref host, ref account, ref token, ref language);

			// A later call without a token keeps the one known.
			string noToken = null;
			Messenger<string, long, string, string>.BroadcastToAllListeners("DrameLor:SetExternalInfo", ref host, ref account, ref noToken, ref language);

			long id = 0;
			string loginToken = string.Empty;
			string address = "kept";
			Assert.True(Messenger<long, string, string>.BroadcastToAllListeners(MsgKeys.GetLoginInfo, ref id, ref loginToken, ref address));
			Assert.Equal(4242, id);
			Assert.Equal("token-4242", loginToken);
			// The game server connection reads the third value as an address override: left alone.
			Assert.Equal("kept", address);
		}
		finally
		{
			UnityEngine.Object.DestroyImmediate(bridge);
		}
	}

	[Fact]
	public void UnclaimedMatchRewardIsWhatTheWarMarkAddsAndNothingOnceClaimed()
	{
		// The web API's options, as "DrameLor:GetOption" answers them: the battle mark the match
		// was paid with (x1) and the war mark (x2).
		GameObject api = new GameObject("CoreTestOptions");
		Callback<int, QuavaVoAPIModels.Option> getOption = delegate(ref int id, ref QuavaVoAPIModels.Option option)
		{
			if (id == 127) option = new QuavaVoAPIModels.Option { OptionID = 127, Extra = "reward=1" };
			if (id == 128) option = new QuavaVoAPIModels.Option { OptionID = 128, Extra = "reward=2" };
		};
		Messenger<int, QuavaVoAPIModels.Option>.AddListener(api, "DrameLor:GetOption", getOption);
		try
		{
			// Ten minutes, won, PvP: 5 x 10 + 25 + 25 = 100 XP at x1; 30 IGC paid at x1.
			QuavaVoAPIModels.PlayerMatch match = new QuavaVoAPIModels.PlayerMatch { MatchLength = 600, WinningTeam = 1, Team = 1, GameType = "PVP", IgcReward = 30, RewardOptionID = 127 };
			int igc, xp;
			bool claimed;
			Utilities.CalculatePreviousRewards(match, out igc, out xp, out claimed);
			Assert.False(claimed);
			Assert.Equal(100, xp);
			Assert.Equal(30, igc);

			match.RewardOptionID = 128;
			Utilities.CalculatePreviousRewards(match, out igc, out xp, out claimed);
			Assert.True(claimed);
			Assert.Equal(0, xp);
			Assert.Equal(0, igc);
		}
		finally
		{
			Messenger<int, QuavaVoAPIModels.Option>.RemoveListener(api, "DrameLor:GetOption", getOption);
			UnityEngine.Object.DestroyImmediate(api);
		}
	}
}
