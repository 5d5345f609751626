// The project's components run by the engine stand-in's frame driver: messages, Invoke, coroutines, level loads, physics.
using System.Collections.Generic;
using UnityEngine;
using Xunit;
using static TestHarness;

// Every test class drives the one static engine scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Every test here builds its objects in the one engine scene and runs Reset from the test harness
/// both before and after, so each starts from the same state whatever order xUnit runs them in.
/// </summary>
[Collection("Engine")]
public class EngineTests : System.IDisposable
{
	/// <summary>
	/// xUnit makes a new instance for each test, so this runs before every test.
	/// </summary>
	public EngineTests() { Reset(); }
	/// <summary>
	/// xUnit disposes the instance after each test, even a failing one, so the second Reset still
	/// runs.
	/// </summary>
	public void Dispose() { Reset(); }

	[Fact]
	public void OfflineManagerWakePutsTheGameBackOnline()
	{
		// A forced OfflineListener in the same scene wakes after it and keeps offline mode through the Starts.
		EngineDriver.BuildScene(gos => gos[0].GetComponent<OfflineListener>().m_ForceOfflineMode = true,
			("Listener", new[] { typeof(OfflineListener) }), ("Offline", new[] { typeof(OfflineManager) }));
		// One 0.02 s frame runs the built scene's start-up, so the forced offline mode is in place
		// before it is checked.
		EngineDriver.Step(0.02f);
		Assert.True(OfflineManager.IsOfflineMode());
		// No frame is stepped between creating this manager and the check, so the switch back
		// online has to happen as the component is added.
		new GameObject("Offline").AddComponent<OfflineManager>();
		Assert.False(OfflineManager.IsOfflineMode());
	}

	[Fact]
	public void MakeSingletonKeepsTheFirstOfANameThroughALevelLoad()
	{
		// Constructing a GameObject with component types adds them at once, so MakeSingleton
		// already sees the first "Music" when the second arrives.
		GameObject first = new GameObject("Music", typeof(MakeSingleton));
		GameObject second = new GameObject("Music", typeof(MakeSingleton));
		GameObject plain = new GameObject("SceneObject");
		// Unity's overloaded == reports a destroyed object as null; every destruction check in
		// these tests relies on that.
		Assert.True(second == null);
		// The load takes effect on the next frame, which is why the level name and the survivors
		// are checked only after a Step.
		Application.LoadLevel("Zone-Test");
		EngineDriver.Step(0.02f);
		Assert.Equal("Zone-Test", Application.loadedLevelName);
		Assert.True(first != null);
		Assert.True(plain == null);
		// Destroying the kept object takes its name off the static list, so a later "Music" could
		// be kept again.
		Object.DestroyImmediate(first);
		Assert.DoesNotContain("Music", MakeSingleton._LoadedSingletons);
	}

	[Fact]
	public void DuplicateDetectDestroysTheLaterCopy()
	{
		// Unlike the MakeSingleton test, the two objects have different names, so the later copy
		// is found by the component alone.
		GameObject a = new GameObject("A", typeof(DuplicateDetect));
		GameObject b = new GameObject("B", typeof(DuplicateDetect));
		Assert.True(a != null);
		Assert.True(b == null);
	}

	[Fact]
	public void TrailManagerTurnsTheTrailBackOnAfterItsLifetime()
	{
		TrailManager manager = new GameObject("Ship").AddComponent<TrailManager>();
		TrailRenderer trail = manager.GetComponent<TrailRenderer>();
		trail.time = 0.5f;
		// A first frame lets the manager start before its trails are killed.
		EngineDriver.Step(0.02f);
		manager.KillExistingTrails();
		Assert.False(trail.enabled);
		// 20 frames of 0.02 s make 0.4 s, less than the trail's 0.5 s time, so it is still off.
		for (int i = 0; i < 20; i++) EngineDriver.Step(0.02f);
		Assert.False(trail.enabled);
		// Ten more frames bring the total to 0.6 s, past 0.5 s, so the trail is back on; the two
		// checks bracket the lifetime.
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.02f);
		Assert.True(trail.enabled);
	}

	[Fact]
	public void FXSequenceLightsStepsThroughItsEmittersAfterTheCooldown()
	{
		GameObject root = new GameObject("Lights");
		// Three emitters are made children of the root before the sequence component is added.
		for (int i = 0; i < 3; i++) new GameObject("Light" + i, typeof(ParticleEmitter)).transform.parent = root.transform;
		FXSequenceLights fx = root.AddComponent<FXSequenceLights>();
		// 49 frames make 0.98 s and 52 make 1.04 s, so the repeating StepSequence starts about one
		// second in.
		for (int i = 0; i < 49; i++) EngineDriver.Step(0.02f);
		Assert.False(fx.IsInvoking("StepSequence"));
		for (int i = 0; i < 3; i++) EngineDriver.Step(0.02f);
		Assert.True(fx.IsInvoking("StepSequence"));
		// After 60 more frames (2.24 s in all) StepSequence is no longer being invoked.
		for (int i = 0; i < 60; i++) EngineDriver.Step(0.02f);
		Assert.False(fx.IsInvoking("StepSequence"));
	}

	[Fact]
	public void cInputDemoBossFiresAVolleyOfClonesEveryOneAndAHalfSeconds()
	{
		// The prefab is not counted among the tagged bullets below, so only clones from
		// Instantiate appear.
		GameObject bullet = EngineDriver.Prefab("Bullet");
		GameObject player = new GameObject("Player");
		player.transform.position = new Vector3(0f, 0f, 50f);
		cInputDemoBoss boss = new GameObject("Boss", typeof(MeshRenderer), typeof(cInputDemoBoss)).GetComponent<cInputDemoBoss>();
		boss.bulletPrefab = bullet;
		boss.playerTransform = player.transform;
		// Twenty 0.1 s frames make 2 s; at one volley every 1.5 s, one volley of three clones has
		// been fired.
		for (int i = 0; i < 20; i++) EngineDriver.Step(0.1f);
		GameObject[] volley = GameObject.FindGameObjectsWithTag("Enemy");
		Assert.Equal(3, volley.Length);
		Assert.Equal("Bullet(Clone)", volley[0].name);
		Assert.True(boss.transform.position.z > 9f);
		// Sixteen more frames bring the total to 3.6 s, past the second volley at 3.0 s and before
		// a third at 4.5 s, so there are six clones.
		for (int i = 0; i < 16; i++) EngineDriver.Step(0.1f);
		Assert.Equal(6, GameObject.FindGameObjectsWithTag("Enemy").Length);
	}

	[Fact]
	public void cInputDemoRocketHomesOnThePlayerAndExpiresAfterFiveSeconds()
	{
		GameObject player = new GameObject("Player");
		// Unlike the boss, the rocket is given no transform to follow, so the player carries the
		// Player tag for it to find.
		player.tag = "Player";
		player.transform.position = new Vector3(0f, 0f, 100f);
		GameObject rocket = new GameObject("Rocket", typeof(cInputDemoRocket));
		// After 1 s the rocket has been renamed and has covered 5 to 10 units along z toward the
		// player at z 100, with x held near 0.
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.1f);
		Assert.Equal("Missile", rocket.name);
		Assert.InRange(rocket.transform.position.z, 5f, 10f);
		Assert.InRange(rocket.transform.position.x, -0.01f, 0.01f);
		// Another 4.5 s brings the total to 5.5 s, past its five-second life; the player it flew
		// at is left in place.
		for (int i = 0; i < 45; i++) EngineDriver.Step(0.1f);
		Assert.True(rocket == null);
		Assert.True(player != null);
	}

	/// <summary>
	/// The Rigidbody and SphereCollider come first, so the extra components are added to an object
	/// that already has them.
	/// </summary>
	static GameObject Body(string name, Vector3 position, float radius, params System.Type[] components)
	{
		GameObject go = new GameObject(name, typeof(Rigidbody), typeof(SphereCollider));
		go.transform.position = position;
		go.GetComponent<SphereCollider>().radius = radius;
		foreach (System.Type t in components) go.AddComponent(t);
		return go;
	}

	[Fact]
	public void ThrusterDrivesAShipAlongItsNoseToItsTopSpeedAgainstDrag()
	{
		// Nose (local x) turned to +y; drag 1 against the thrust that Thruster computes for its 80 top speed.
		GameObject ship = Body("Ship", Vector3.zero, 1f);
		// A 90° turn about z carries local x, (1,0,0), to world (0,1,0), which is why the speed is
		// read from v.y.
		ship.transform.rotation = Quaternion.Euler(0f, 0f, 90f);
		ship.GetComponent<Rigidbody>().drag = 1f;
		ship.AddComponent<Thruster>();
		float thrust = 1f;
		bool afterburner = false;
		// The final true leaves children out, as in the core tests; the thrust is full and the
		// afterburner is off.
		Messenger<float, bool>.Broadcast(ship, "SetThrust", ref thrust, ref afterburner, true);
		// 300 frames make 6 s. If drag scales velocity by 1 - 0.02 × 1 each frame, 0.98^300 ≈
		// 0.0023 of the gap to top speed is left, so v ≈ 79.8. The distance flown is about 80 × (6
		// - 1) = 400.
		for (int i = 0; i < 300; i++) EngineDriver.Step(0.02f);
		Vector3 v = ship.GetComponent<Rigidbody>().velocity;
		Assert.InRange(v.y, 79f, 80.5f);
		Assert.InRange(Mathf.Abs(v.x), 0f, 0.01f);
		Assert.InRange(ship.transform.position.y, 300f, 480f);
	}

	[Fact]
	public void AProjectileFiredFromItsShipHitsTheEnemyShipAndItsDamageIsApplied()
	{
		// Two ships of teams 0 and 1, 30 apart; a projectile prefab fired from inside the first.
		GameObject shooter = Body("Shooter", Vector3.zero, 2f, typeof(Spawnable), typeof(EnergyPool));
		GameObject enemy = Body("Enemy", new Vector3(30f, 0f, 0f), 2f, typeof(Spawnable), typeof(EnergyPool));
		enemy.GetComponent<Spawnable>().m_Team = 1;
		// With regeneration off, the energy left after the hit is exact.
		enemy.GetComponent<EnergyPool>().m_RegenerationAmount = 0f;
		GameObject prefab = EngineDriver.Prefab("Bolt", typeof(Rigidbody), typeof(SphereCollider), typeof(Projectile));
		Projectile bolt = prefab.GetComponent<Projectile>();
		bolt.m_Speed = 50f;
		bolt.m_EnergyDamage = 300f;
		bolt.m_Lifetime = 5f;
		// A frame before firing lets both ships start before a projectile is in flight.
		EngineDriver.Step(0.02f);
		Projectile fired = Object.Instantiate(prefab, shooter.transform.position, Quaternion.identity).GetComponent<Projectile>();
		// The bolt starts inside the shooter's own sphere; naming the shooter as its originator is
		// what lets it reach the enemy 30 away, about 0.6 s at speed 50.
		fired.OnFired(null, shooter);

		// The condition takes either a destroyed bolt or a deactivated one as the end of its
		// flight.
		Assert.True(StepUntil(() => fired == null || !fired.gameObject.activeInHierarchy, 2), "the projectile hit nothing");
		// The check expects a starting pool of 1000, so 700 is exactly one bolt's 300.
		Assert.Equal(700f, enemy.GetComponent<EnergyPool>().m_Current);
		// In the enemy's place a base whose capital shields take the deflected tenth of the hit and its hull nothing.
		enemy.transform.position = new Vector3(0f, 500f, 0f);
		GameObject core = Body("Core", new Vector3(30f, 0f, 0f), 2f, typeof(Spawnable), typeof(CapitalShieldsPool), typeof(EnergyPool));
		// The chained assignment puts both the spawnable and the shields on team 1.
		core.GetComponent<Spawnable>().m_Team = core.GetComponent<CapitalShieldsPool>().m_TeamID = 1;
		// With decay off, the shield value after the hit stays exact.
		core.GetComponent<CapitalShieldsPool>().m_DecayAmount = 0f;
		fired = Object.Instantiate(prefab, shooter.transform.position, Quaternion.identity).GetComponent<Projectile>();
		fired.OnFired(null, shooter);
		Assert.True(StepUntil(() => fired == null || !fired.gameObject.activeInHierarchy, 2), "the projectile hit nothing");
		// A tenth of 300 is 30, so 970 is 30 below a starting 1000; the hull pool's check follows.
		Assert.Equal(970f, core.GetComponent<CapitalShieldsPool>().m_Current);
		Assert.Equal(core.GetComponent<EnergyPool>().m_Max, core.GetComponent<EnergyPool>().m_Current);
	}

	[Fact]
	public void AShipTeleportedToALinkedTeleporterStaysThereUntilItLeavesAndEntersAgain()
	{
		// Two trigger spheres 100 apart, each the other's exit; the ship is put into the first.
		Teleporter a = new GameObject("TeleporterA", typeof(SphereCollider), typeof(Teleporter)).GetComponent<Teleporter>();
		Teleporter b = new GameObject("TeleporterB", typeof(SphereCollider), typeof(Teleporter)).GetComponent<Teleporter>();
		b.transform.position = new Vector3(100f, 0f, 0f);
		foreach (Teleporter t in new[] { a, b }) { t.GetComponent<SphereCollider>().isTrigger = true; t.GetComponent<SphereCollider>().radius = 5f; }
		a.exit = b.transform;
		b.exit = a.transform;
		GameObject ship = Body("Ship", new Vector3(-50f, 0f, 0f), 2f);
		// The ship starts 50 units from the first teleporter, so this frame registers it outside;
		// moving it in is then a fresh entry.
		EngineDriver.Step(0.02f);
		ship.transform.position = Vector3.zero;
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.02f);
		// The ship is placed inside the exit's own trigger yet stays at x 100 for ten frames, so
		// it is not sent straight back.
		Assert.Equal(100f, ship.transform.position.x);
		// Once out of the exit, entering it again sends the ship back.
		ship.transform.position = new Vector3(50f, 0f, 0f);
		EngineDriver.Step(0.02f);
		ship.transform.position = new Vector3(100f, 0f, 0f);
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.02f);
		Assert.Equal(0f, ship.transform.position.x);
	}

	[Fact]
	public void ABotsVisibilityTriggerFindsAnEnemyAndItsAIControlTakesItAsItsTarget()
	{
		// The bot's ship carries a visibility trigger of radius 100 (its prefab's); an enemy ship comes within it.
		GameObject trigger = EngineDriver.Prefab("Visibility", typeof(SphereCollider), typeof(TestTeamVisibility));
		trigger.GetComponent<SphereCollider>().isTrigger = true;
		trigger.GetComponent<SphereCollider>().radius = 100f;
		GameObject bot = new GameObject("Bot", typeof(Rigidbody), typeof(SphereCollider), typeof(PathRuntime.Navigator));
		// The bot is made inactive before its components are added, so Unity holds back their
		// Awake until all the settings, including the visibility trigger override, are in place.
		bot.SetActive(false);
		Spawnable spawnable = bot.AddComponent<Spawnable>();
		spawnable.m_UsesVisibility = true;
		spawnable.m_VisibilityTriggerOverride = trigger;
		bot.AddComponent<AIControl>();
		bot.SetActive(true);
		GameObject enemy = Body("Enemy", new Vector3(300f, 0f, 0f), 2f, typeof(Spawnable), typeof(EnergyPool));
		enemy.GetComponent<Spawnable>().m_Team = 1;
		// The enemy is kinematic so it stays exactly where the test puts it.
		enemy.GetComponent<Rigidbody>().isKinematic = true;

		Transform target = null;
		// The enemy at 300 is outside the trigger's radius of 100, so after 2 s the bot still has
		// no target.
		for (int i = 0; i < 100; i++) EngineDriver.Step(0.02f);
		Messenger<Transform>.Broadcast(bot, "GetLiveTarget", ref target, true);
		Assert.Null(target);

		// At 60 the enemy is within the radius, and the bot has three time units to pick it up.
		enemy.transform.position = new Vector3(60f, 0f, 0f);
		Assert.True(StepUntil(() => { Messenger<Transform>.Broadcast(bot, "GetLiveTarget", ref target, true); return target != null; }, 3), "the bot took no target");
		Assert.Equal(enemy.transform, target);
	}

	[Fact]
	public void DestroyChildrenNetworkedLeavesAClientOnlyObjectsChildrenAloneWhenTheServerStartsAfterIt()
	{
		// On a server (its zone answers GetServerZone) an object kept only on clients, with an inactive child.
		GameObject zone = new GameObject("ServerSelectZone");
		// Answering GetServerZone with a zone name is what makes this scene a server.
		Messenger<string>.AddListener(zone, "GetServerZone", (ref string name) => name = "Zone-MOBA");
		GameObject root = new GameObject("ClientOnly");
		GameObject child = new GameObject("Child");
		child.transform.parent = root.transform;
		child.SetActive(false);
		DestroyChildrenNetworked kill = root.AddComponent<DestroyChildrenNetworked>();
		kill.m_KillCondition = DestroyChildrenNetworked.KillObjects.Destroy_On_Server;
		kill.m_DestroyDisabledChildren = false;
		// The component's start-up runs on this frame, before ServerStarted is broadcast, which
		// matches the order in the test's name.
		EngineDriver.Step(0.02f);
		Messenger.Broadcast(root, "ServerStarted");
		Assert.False(child.activeSelf);
	}

	[Fact]
	public void ADragonCombinerListenerHiddenBeforeItsFirstFrameIsShownWhenTheCombineStarts()
	{
		new GameObject("Combiner", typeof(DragonCombinerCameraController));
		GameObject shown = new GameObject("ShownDuringCombine", typeof(DragonCombinerListener));
		// The listener is inactive before the first frame, so it never started before the combine
		// began.
		shown.SetActive(false);
		EngineDriver.Step(0.02f);
		int tier = 1, option = 0;
		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.StartDragonCombiner, ref tier, ref option);
		Assert.True(shown.activeSelf);
		Messenger.BroadcastToAllListeners(MsgKeys.EndDragonCombiner);
		Assert.False(shown.activeSelf);
	}

	[Fact]
	public void AParticleOptimizerShowsAnEffectBackInRangeOnceItsPriorityLetsItPlay()
	{
		// Camera.main finds a camera by the MainCamera tag.
		new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
		GameObject fx = new GameObject("Effect", typeof(ParticleEmitter), typeof(MeshRenderer), typeof(BasicEffectPriority), typeof(ParticleOptimizer));
		BasicEffectPriority priority = fx.GetComponent<BasicEffectPriority>();
		priority.m_HighPriority = priority.m_LocalPlayerOnly = true;
		fx.transform.position = new Vector3(1000f, 0f, 0f);
		// At 1000 units from the camera, one second of frames leaves the emitter off.
		for (int i = 0; i < 50; i++) EngineDriver.Step(0.02f);
		Assert.False(fx.GetComponent<ParticleEmitter>().enabled);
		// Back in range while the effect is another player's, then played as the local player's.
		priority.OnPlay(false);
		fx.transform.position = Vector3.zero;
		for (int i = 0; i < 50; i++) EngineDriver.Step(0.02f);
		priority.OnPlay(true);
		for (int i = 0; i < 50; i++) EngineDriver.Step(0.02f);
		Assert.True(fx.GetComponent<ParticleEmitter>().enabled);
		Assert.True(fx.GetComponent<MeshRenderer>().enabled);
	}

	[Fact]
	public void AnEnemysRadarColourShowsOnlyWhileAShipOfTheLocalTeamIsNearIt()
	{
		// An enemy ship with a radar blip and its visibility trigger of radius 100; the local team is 0.
		GameObject enemy = Body("Enemy", Vector3.zero, 2f, typeof(Spawnable));
		enemy.GetComponent<Spawnable>().m_Team = 1;
		GameObject blip = new GameObject("Blip", typeof(MeshRenderer), typeof(ChangeMaterialColor));
		blip.transform.parent = enemy.transform;
		TestTeamVisibility vis = new GameObject("Visibility", typeof(SphereCollider), typeof(TestTeamVisibility)).GetComponent<TestTeamVisibility>();
		vis.GetComponent<SphereCollider>().isTrigger = true;
		vis.GetComponent<SphereCollider>().radius = 100f;
		// The trigger follows the enemy, so it is the enemy's neighbourhood that is watched.
		vis.FollowObject = enemy;
		GameObject ally = Body("Ally", new Vector3(500f, 0f, 0f), 2f, typeof(Spawnable));
		ally.GetComponent<Spawnable>().m_Team = 0;
		EngineDriver.Step(0.02f);
		int localTeam = 0;
		// The local team reaches the trigger only after a first frame has started its components.
		Messenger<int>.Broadcast(vis.gameObject, "SetLocalTeam", ref localTeam);
		for (int i = 0; i < 50; i++) EngineDriver.Step(0.02f);
		Assert.Equal(Color.clear, blip.GetComponent<Renderer>().material.GetColor("_TintColor"));
		// The ally at 500 was outside the radius of 100 and the blip stayed clear; at 50 it is
		// inside, and the blip turns red.
		ally.transform.position = new Vector3(50f, 0f, 0f);
		for (int i = 0; i < 50; i++) EngineDriver.Step(0.02f);
		Assert.Equal(Color.red, blip.GetComponent<Renderer>().material.GetColor("_TintColor"));
	}

	[Fact]
	public void AIControlsDirectPathIsBlockedOnlyByRocksOnItsNavigatorsBlockingLayers()
	{
		// A 1-wide rock on layer 8 (blocking) at y 20, one on layer 9 at y -20; the ship sweeps a 4-wide path past each.
		GameObject blocking = new GameObject("Rock", typeof(BoxCollider)) { layer = 8 };
		blocking.transform.position = new Vector3(50f, 20f, 0f);
		GameObject other = new GameObject("Cloud", typeof(SphereCollider)) { layer = 9 };
		other.transform.position = new Vector3(50f, -20f, 0f);
		other.GetComponent<SphereCollider>().radius = 5f;
		GameObject ship = new GameObject("AIShip");
		PathRuntime.Navigator navigator = ship.AddComponent<PathRuntime.Navigator>();
		navigator.pathBlockingLayers = 1 << 8;
		navigator.width = 4f;
		AIControl ai = ship.AddComponent<AIControl>();
		// A 4-wide sweep reaches 2 to either side: at y 21 it covers 19 to 23 and at y 18 it
		// covers 16 to 20, and both touch the rock.
		Assert.False(ai.DirectPath(new Vector3(0f, 21f, 0f), new Vector3(100f, 21f, 0f), null));
		Assert.False(ai.DirectPath(new Vector3(0f, 18f, 0f), new Vector3(100f, 18f, 0f), null));
		// At y 17 the sweep covers 15 to 19 and falls short of 19.5. At y -20 the cloud lies on
		// layer 9, which is not in the blocking mask.
		Assert.True(ai.DirectPath(new Vector3(0f, 17f, 0f), new Vector3(100f, 17f, 0f), null));
		Assert.True(ai.DirectPath(new Vector3(0f, -20f, 0f), new Vector3(100f, -20f, 0f), null));
		// Naming the rock itself as the third argument makes the same y 21 path clear, so a hit on
		// that transform does not block.
		Assert.True(ai.DirectPath(new Vector3(0f, 21f, 0f), new Vector3(100f, 21f, 0f), blocking.transform));
	}

	[Fact]
	public void ARepeatableHitAchievementIsAwardedOnceForOneHit()
	{
		// A repeatable achievement won by one hit; one hit, then frames while the hit is still live.
		Achievement hit = new Achievement { m_AchievementType = Achievement.AchievementType.Hit, m_HitTime = 1f, m_HitGroups = new[] { new Achievement.HitGroup() } };
		new GameObject("Achievements").AddComponent<AchievementList>().m_AchievementList = new[] { hit };
		QuavaVoAPIModels.UserOption progress = new QuavaVoAPIModels.UserOption();
		AchievementTrigger trigger = new GameObject("Player").AddComponent<AchievementTrigger>();
		trigger.InitDynamic(new PlayerNode(), hit, new QuavaVoAPIModels.Option { IsRepeatable = true }, progress);
		EngineDriver.Step(0.02f);
		GameObject shot = new GameObject("Shot"), victim = new GameObject("Victim"), me = trigger.gameObject;
		// The shot is made inactive before its Projectile is added, so the projectile does not
		// start; only its reference is passed with the hit.
		shot.SetActive(false);
		Projectile projectile = shot.AddComponent<Projectile>();
		Messenger<GameObject, GameObject, Projectile>.Broadcast(me, "AchieveHit", ref victim, ref me, ref projectile);
		// Ten frames make 0.2 s, inside the 1 s hit time, so the same hit stays live while the
		// count is checked.
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.02f);
		Assert.Equal(1, progress.Count);
	}

	[Fact]
	public void APathFoundRoundAWallRunsOnFromItsStartWithoutTurningBack()
	{
		// Waypoints at (0,0), (0,20) and (20,20) in x and z round a wall that blocks the straight way; grid size 1.
		Transform waypoints = new GameObject("Waypoints").transform;
		foreach (Vector3 at in new[] { Vector3.zero, new Vector3(0f, 0f, 20f), new Vector3(20f, 0f, 20f) })
		{
			Transform point = new GameObject("Waypoint").transform;
			point.position = at;
			point.parent = waypoints;
		}
		GameObject wall = new GameObject("Wall", typeof(BoxCollider));
		wall.transform.position = new Vector3(10f, 0f, 8f);
		// The wall spans x 4 to 16 and z 2 to 14, across the straight line from the start to the
		// goal.
		wall.GetComponent<BoxCollider>().size = new Vector3(12f, 4f, 12f);
		NodeGeneratorC generator = new GameObject("PathFinder").AddComponent<NodeGeneratorC>();
		generator.graphType = _GraphType.Line;
		generator.waypoint = waypoints;
		EngineDriver.Step(0.02f);

		List<Vector3> path = null;
		// The path comes back through the callback on a later frame, so the test steps until it is
		// set.
		PathFinderC.GetPath(new Vector3(0f, 0f, -1f), new Vector3(21f, 0f, 20f), p => path = p);
		Assert.True(StepUntil(() => path != null), "no path came back");
		// A negative dot product between two consecutive segments means a turn of more than 90°,
		// for example (0,0,1) followed by (0,0,-1).
		for (int i = 2; i < path.Count; i++)
			Assert.True(Vector3.Dot(path[i - 1] - path[i - 2], path[i] - path[i - 1]) >= 0f, "the path turns back at " + i + ": " + string.Join(" ", path));
	}

	[Fact]
	public void ATutorialTriggerSendsItsExitMessageOnlyWhenThePlayerLeaves()
	{
		// The tutorial flag is static, so the finally block clears it for the tests that follow.
		TutorialManager.SetTutorialActive(true, TutorialManager.Type.BASIC);
		try
		{
			// A trigger box that announces the player's entry and exit; a rock passes through it while the player is inside.
			GameObject trigger = new GameObject("Trigger", typeof(BoxCollider));
			trigger.GetComponent<BoxCollider>().isTrigger = true;
			trigger.GetComponent<BoxCollider>().size = new Vector3(10f, 10f, 10f);
			TutorialListener listener = trigger.AddComponent<TutorialListener>();
			listener.m_TriggerEnterBroadcastMessage = "EnteredArea";
			listener.m_TriggerExitBroadcastMessage = "LeftArea";
			int left = 0;
			Messenger.AddListener(trigger, "LeftArea", () => left++);
			GameObject player = Body("Player", new Vector3(50f, 0f, 0f), 1f, typeof(Player));
			GameObject rock = Body("Rock", new Vector3(-50f, 0f, 0f), 1f);
			// A first frame with everything outside the box registers the bodies, so each move
			// after it, followed by one frame, is a separate enter or exit.
			EngineDriver.Step(0.02f);
			player.transform.position = Vector3.zero;
			EngineDriver.Step(0.02f);
			rock.transform.position = Vector3.zero;
			EngineDriver.Step(0.02f);
			rock.transform.position = new Vector3(-50f, 0f, 0f);
			EngineDriver.Step(0.02f);
			// The rock entered and left while the player was inside, and no exit message was sent.
			Assert.Equal(0, left);
			player.transform.position = new Vector3(50f, 0f, 0f);
			EngineDriver.Step(0.02f);
			Assert.Equal(1, left);
		}
		finally { TutorialManager.SetTutorialActive(false); }
	}
}
