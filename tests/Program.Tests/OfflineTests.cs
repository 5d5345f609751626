using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestHarness;

/// <summary>The client's offline play: the tutorial loaded at the start.</summary>
[Collection("Engine")]
public class OfflineTests : IDisposable
{
	public OfflineTests()
	{
		Reset();
	}

	public void Dispose()
	{
		OfflineManager.SetOfflineMode(false);
		Reset();
	}

	[Fact]
	public void TheTutorialLoadedAtTheStartPlaysOfflineWithItsModeAndTutorialManager()
	{
		// The zone gets what the host gives Zone-Tutorial: its OfflineListener forces offline mode, so the offline part follows.
		EngineDriver.BuildScene(null, ("SceneLoadHelper", new[] { typeof(SceneLoadHelper) }));
		GameMode started = null;
		EngineDriver.LevelLoaded = level =>
		{
			EngineDriver.BuildScene(gos =>
			{
				gos[0].GetComponent<OfflineListener>().m_ForceOfflineMode = true;
				gos[3].GetComponent<NetworkObject>().m_GameMode = gos[1].GetComponent<GameMode>();
				Messenger<GameMode>.AddListener(gos[2], MsgKeys.GameModeLoaded, (ref GameMode mode) => started = mode);
			}, ("OfflineListener", new[] { typeof(OfflineListener) }), ("GameMode", new[] { typeof(GameModeDOTA) }), ("TutorialManager", new[] { typeof(TutorialManager) }),
				("NetworkObject", new[] { typeof(uLink.NetworkView), typeof(NetworkObject), typeof(ChatManager), typeof(ConcedeHandler) }), ("POIManager", new[] { typeof(POIManager) }));
			if (OfflineManager.IsOfflineMode())
				EngineDriver.BuildScene(null, ("Offline", new[] { typeof(OfflineListener), typeof(OfflineNetworkObject), typeof(AchievementList), typeof(LivesSpawner) }));
		};

		// What QuavaVoStartup does for a new account: the basic tutorial, loaded straight (no offline queue).
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		string zone = "Zone-Tutorial";
		string[] helpers = null;
		float delay = 0;
		SceneLoadHelper.LoadCallbackDelegate callback = null;
		Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners(MsgKeys.LoadGameScene, ref zone, ref helpers, ref delay, ref callback);
		Assert.True(StepUntil(() => started != null), "the tutorial's mode did not start");
		Assert.IsType<GameModeDOTA>(started);
		// Offline: no connection to a game server, and the offline match is there; the tutorial's sequences are kept.
		Assert.True(OfflineManager.IsOfflineMode());
		Assert.Null(UnityEngine.Object.FindObjectOfType<NetworkObject>());
		Assert.NotNull(UnityEngine.Object.FindObjectOfType<OfflineNetworkObject>());
		HashSet<string> sequences = null;
		Assert.True(Messenger<HashSet<string>>.BroadcastToAllListeners("GetActiveTutorialSequences", ref sequences));
	}
}
