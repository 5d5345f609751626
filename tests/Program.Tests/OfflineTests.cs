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

	[Fact]
	public void AStepDismissedBeforeThePlayersShipIsThereLocksNoControlsWhenTheShipComes()
	{
		// A step that locks the controls is turned on and dismissed while no player ship answers; the ship comes after.
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		GameObject ship = null;
		bool locked = false;
		GameObject[] scene = EngineDriver.BuildScene(gos =>
		{
			TutorialPopup popup = gos[1].GetComponent<TutorialPopup>();
			popup.m_SequenceID = "Step0";
			popup.m_LockControls = true;
			popup.m_MinTimeBeforeDismiss = 0;
			popup.m_GenericDismissEvent = "Step0Done";
			Messenger<GameObject>.AddListener(gos[2], "GetPlayerShip", (ref GameObject s) => s = ship);
			Messenger<bool>.AddListener(gos[2], "SetPlayerControlsLocked", (ref bool l) => locked |= l);
		}, ("TutorialManager", new[] { typeof(TutorialManager) }), ("Step0", new[] { typeof(TutorialPopup) }), ("Player", new Type[0]));
		string step = "Step0";
		Messenger<string>.BroadcastToAllListeners("TutorialNextEvent", ref step);
		EngineDriver.Step(0.02f);
		Messenger.BroadcastToAllListeners("Step0Done");
		ship = scene[2];
		Assert.False(StepUntil(() => locked, 0.5), "the dismissed step locked the controls");
	}

	[Fact]
	public void AKillBeforeAStepTurnsOnDoesNotCountForIt()
	{
		// A step that needs two of a prefab destroyed by anyone; one is destroyed before the step turns on.
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		GameObject prefab = new GameObject("Target");
		GameObject[] scene = EngineDriver.BuildScene(gos =>
		{
			TutorialPopup popup = gos[1].GetComponent<TutorialPopup>();
			popup.m_SequenceID = "Step0";
			popup.m_MissionText = gos[1].GetComponent<SpriteText>();
			popup.m_Conditions.AnythingCanKill = true;
			popup.m_Conditions.PlayerHasToKillThisManyOfTheAbove = 2;
			gos[2].GetComponent<PrefabPointer>().m_Prefab = prefab;
			popup.m_Conditions.PlayerHasToKillOneOfThese = new[] { gos[2].GetComponent<PrefabPointer>() };
		}, ("TutorialManager", new[] { typeof(TutorialManager) }), ("Step0", new[] { typeof(TutorialPopup), typeof(SpriteText) }), ("Target1", new[] { typeof(PrefabPointer) }));
		Messenger<GameObject>.BroadcastToAllListeners(MsgKeys.DestroyedMissionObject, ref scene[2]);
		string step = "Step0";
		Messenger<string>.BroadcastToAllListeners("TutorialNextEvent", ref step);
		Assert.Equal("0/2", scene[1].GetComponent<SpriteText>().Text);
	}
}
