// The project's components run by the engine stand-in's frame driver: messages, Invoke, coroutines, level loads.
using UnityEngine;
using Xunit;
using static TestHarness;

// Every test class drives the one static engine scene, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

[Collection("Engine")]
public class EngineTests : System.IDisposable
{
	public EngineTests() { Reset(); }
	public void Dispose() { Reset(); }

	[Fact]
	public void OfflineManagerStartPutsTheGameBackOnline()
	{
		OfflineManager.SetOfflineMode(true);
		new GameObject("Offline").AddComponent<OfflineManager>();
		Assert.True(OfflineManager.IsOfflineMode());
		EngineDriver.Step(0.02f);
		Assert.False(OfflineManager.IsOfflineMode());
	}

	[Fact]
	public void MakeSingletonKeepsTheFirstOfANameThroughALevelLoad()
	{
		GameObject first = new GameObject("Music", typeof(MakeSingleton));
		GameObject second = new GameObject("Music", typeof(MakeSingleton));
		GameObject plain = new GameObject("SceneObject");
		Assert.True(second == null);
		Application.LoadLevel("Zone-Test");
		EngineDriver.Step(0.02f);
		Assert.Equal("Zone-Test", Application.loadedLevelName);
		Assert.True(first != null);
		Assert.True(plain == null);
		Object.DestroyImmediate(first);
		Assert.DoesNotContain("Music", MakeSingleton._LoadedSingletons);
	}

	[Fact]
	public void DuplicateDetectDestroysTheLaterCopy()
	{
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
		EngineDriver.Step(0.02f);
		manager.KillExistingTrails();
		Assert.False(trail.enabled);
		for (int i = 0; i < 20; i++) EngineDriver.Step(0.02f);
		Assert.False(trail.enabled);
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.02f);
		Assert.True(trail.enabled);
	}

	[Fact]
	public void FXSequenceLightsStepsThroughItsEmittersAfterTheCooldown()
	{
		GameObject root = new GameObject("Lights");
		for (int i = 0; i < 3; i++) new GameObject("Light" + i, typeof(ParticleEmitter)).transform.parent = root.transform;
		FXSequenceLights fx = root.AddComponent<FXSequenceLights>();
		for (int i = 0; i < 49; i++) EngineDriver.Step(0.02f);
		Assert.False(fx.IsInvoking("StepSequence"));
		for (int i = 0; i < 3; i++) EngineDriver.Step(0.02f);
		Assert.True(fx.IsInvoking("StepSequence"));
		for (int i = 0; i < 60; i++) EngineDriver.Step(0.02f);
		Assert.False(fx.IsInvoking("StepSequence"));
	}

	[Fact]
	public void cInputDemoBossFiresAVolleyOfClonesEveryOneAndAHalfSeconds()
	{
		GameObject bullet = EngineDriver.Prefab("Bullet");
		GameObject player = new GameObject("Player");
		player.transform.position = new Vector3(0f, 0f, 50f);
		cInputDemoBoss boss = new GameObject("Boss", typeof(MeshRenderer), typeof(cInputDemoBoss)).GetComponent<cInputDemoBoss>();
		boss.bulletPrefab = bullet;
		boss.playerTransform = player.transform;
		for (int i = 0; i < 20; i++) EngineDriver.Step(0.1f);
		GameObject[] volley = GameObject.FindGameObjectsWithTag("Enemy");
		Assert.Equal(3, volley.Length);
		Assert.Equal("Bullet(Clone)", volley[0].name);
		Assert.True(boss.transform.position.z > 9f);
		for (int i = 0; i < 16; i++) EngineDriver.Step(0.1f);
		Assert.Equal(6, GameObject.FindGameObjectsWithTag("Enemy").Length);
	}

	[Fact]
	public void cInputDemoRocketHomesOnThePlayerAndExpiresAfterFiveSeconds()
	{
		GameObject player = new GameObject("Player");
		player.tag = "Player";
		player.transform.position = new Vector3(0f, 0f, 100f);
		GameObject rocket = new GameObject("Rocket", typeof(cInputDemoRocket));
		for (int i = 0; i < 10; i++) EngineDriver.Step(0.1f);
		Assert.Equal("Missile", rocket.name);
		Assert.InRange(rocket.transform.position.z, 5f, 10f);
		Assert.InRange(rocket.transform.position.x, -0.01f, 0.01f);
		for (int i = 0; i < 45; i++) EngineDriver.Step(0.1f);
		Assert.True(rocket == null);
		Assert.True(player != null);
	}
}
