// Stands in for the Unity player's frame loop (not a Unity type): for the host and the tests only.
// Step(dt) runs one frame: pending Starts, FixedUpdate and the physics step, Update, invokes, coroutines, LateUpdate, end of frame,
// destroys, level loads and quit. Run(maxFrames) loops in real time; Reset() clears the scene between tests.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine
{
	public static partial class EngineDriver
	{
		internal sealed class InvokeEntry { internal MonoBehaviour m_owner; internal string m_name; internal float m_time, m_rate; }
		static readonly List<GameObject> s_objects = new List<GameObject>();
		internal static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		internal static readonly List<InvokeEntry> s_invokes = new List<InvokeEntry>();
		static readonly List<KeyValuePair<Object, float>> s_destroys = new List<KeyValuePair<Object, float>>();
		static readonly List<(string name, int index, bool additive, AsyncOperation op)> s_loads = new List<(string, int, bool, AsyncOperation)>();
		static bool s_quitSent;

		/// <summary>Level names in build order (index = Application.loadedLevel); a level loaded by a new name is appended.</summary>
		public static readonly List<string> Levels = new List<string>();
		/// <summary>Called after a level load has unloaded the old scene, with the level's name (scenes are not written: builders may add objects here).</summary>
		public static Action<string> LevelLoaded;
		/// <summary>Called at the start of every frame (for stand-ins that pump work onto the main thread).</summary>
		public static event Action FrameStarted;
		/// <summary>True once Application.Quit was called and OnApplicationQuit was sent.</summary>
		public static bool QuitRequested { get { return s_quitSent; } }

		internal static void Register(GameObject go) { s_objects.Add(go); }
		internal static GameObject[] AllObjects() { return s_objects.ToArray(); }

		/// <summary>Loads a scene as Unity does: every object and component exists (and `setup` has set their fields, as the
		/// inspector would) before any Awake/OnEnable runs; then each active object is woken in order.</summary>
		public static GameObject[] BuildScene(Action<GameObject[]> setup, params (string name, Type[] components)[] objects)
		{
			List<GameObject> made = new List<GameObject>();
			foreach (var o in objects)
			{
				GameObject go = new GameObject(o.name, true);
				foreach (Type t in o.components) go.AddComponent(t);
				made.Add(go);
			}
			setup?.Invoke(made.ToArray());
			foreach (GameObject go in made) go.m_constructing = false;
			// Woken as Unity orders scripts: a lower [DefaultExecutionOrder] first (stable otherwise).
			foreach (GameObject go in made.OrderBy(g => g.m_components.OfType<MonoBehaviour>().Select(c => c.GetType().GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0).DefaultIfEmpty().Min()))
				if (Object.Alive(go) && go.activeInHierarchy) go.Activate();
			return made.ToArray();
		}

		/// <summary>A prefab asset: an object outside the scene, never woken, updated or unloaded, that Instantiate copies
		/// into the scene. It is also what Resources.Load(name) returns. Give it children made by Prefab too.</summary>
		public static GameObject Prefab(string name, params Type[] components)
		{
			GameObject go = new GameObject(name, true);
			s_objects.Remove(go);
			foreach (Type t in components) go.AddComponent(t);
			Resources.Assets[name] = go;
			return go;
		}

		/// <summary>Runs one frame of dt seconds (scaled by Time.timeScale); realtimeSinceStartup moves by dt too.</summary>
		public static void Step(float dt) { Frame(dt, true); }

		/// <summary>Runs frames in real time at Application.targetFrameRate (60 if unset) until Application.Quit or maxFrames (negative: no limit). Returns the frames run.</summary>
		public static int Run(int maxFrames)
		{
			Stopwatch sw = Stopwatch.StartNew();
			double last = 0;
			int n = 0;
			while (!s_quitSent && (maxFrames < 0 || n < maxFrames))
			{
				double now = sw.Elapsed.TotalSeconds;
				Frame((float)Math.Min(now - last, Time.maximumDeltaTime), false);
				last = now;
				n++;
				int rate = Application.targetFrameRate > 0 ? Application.targetFrameRate : 60;
				double wait = n / (double)rate - sw.Elapsed.TotalSeconds;
				if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
			}
			SendQuit();
			return n;
		}

		/// <summary>Destroys every object (OnDisable/OnDestroy sent) and resets time, levels, input and quit state.</summary>
		public static void Reset()
		{
			foreach (GameObject go in AllObjects()) if (go.transform.parent == null) DestroyNow(go);
			s_objects.Clear(); s_coroutines.Clear(); s_invokes.Clear(); s_destroys.Clear(); s_loads.Clear();
			s_quitSent = false;
			Levels.Clear();
			Resources.Assets.Clear();
			LevelLoaded = null;
			Time.ResetTime();
			Application.ResetState();
			Input.ResetState();
			Physics.Reset();
		}

		static void Frame(float dt, bool addReal)
		{
			Time.Advance(dt, addReal);
			FrameStarted?.Invoke();
			foreach (MonoBehaviour mb in Behaviours())
				if (!mb.m_started && mb.m_awoken && mb.isActiveAndEnabled) { mb.m_started = true; mb.CallMessage("Start", null, false); }
			float fdt = Time.fixedDeltaTime, saved = Time.deltaTime;
			for (int i = 0; i < 10 && Time.fixedTime + fdt <= Time.time; i++)
			{
				Time.fixedTime += fdt;
				Time.deltaTime = fdt;
				Message("FixedUpdate");
				Physics.Simulate(fdt);
			}
			Time.deltaTime = saved;
			Message("Update");
			foreach (InvokeEntry inv in s_invokes.ToArray())
			{
				if (inv.m_time > Time.time || !s_invokes.Contains(inv)) continue;
				if (!Object.Alive(inv.m_owner)) { s_invokes.Remove(inv); continue; }
				if (inv.m_rate > 0f) inv.m_time += inv.m_rate; else s_invokes.Remove(inv);
				if (MonoBehaviour.HasMessage(inv.m_owner.GetType(), inv.m_name)) inv.m_owner.CallMessage(inv.m_name, null, false);
				else Debug.LogError("Trying to Invoke method: " + inv.m_owner.GetType().Name + "." + inv.m_name + " couldn't be called.");
			}
			RunCoroutines(false);
			Message("LateUpdate");
			RunCoroutines(true);
			foreach (KeyValuePair<Object, float> d in s_destroys.ToArray())
				if (d.Value <= Time.time) { s_destroys.Remove(d); DestroyNow(d.Key); }
			while (s_loads.Count > 0) { var l = s_loads[0]; s_loads.RemoveAt(0); DoLoad(l.name, l.index, l.additive, l.op); }
			Input.EndFrame();
			if (Application.s_quit) SendQuit();
		}

		static List<MonoBehaviour> Behaviours()
		{
			List<MonoBehaviour> l = new List<MonoBehaviour>();
			foreach (GameObject go in AllObjects())
				if (Object.Alive(go) && go.activeInHierarchy)
					foreach (Component c in go.m_components) if (c is MonoBehaviour mb && Object.Alive(mb)) l.Add(mb);
			return l;
		}
		static void Message(string name)
		{
			foreach (MonoBehaviour mb in Behaviours())
				if (mb.m_started && Object.Alive(mb) && mb.isActiveAndEnabled && MonoBehaviour.HasMessage(mb.GetType(), name))
					mb.CallMessage(name, null, false);
		}
		static void RunCoroutines(bool endOfFrame)
		{
			foreach (Coroutine c in s_coroutines.ToArray())
			{
				if (!c.m_done && !Object.Alive(c.m_owner)) c.m_done = true;
				if (!c.m_done && c.Ready(endOfFrame)) c.Step();
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void SendQuit()
		{
			if (s_quitSent) return;
			s_quitSent = true;
			foreach (MonoBehaviour mb in Behaviours()) if (MonoBehaviour.HasMessage(mb.GetType(), "OnApplicationQuit")) mb.CallMessage("OnApplicationQuit", null, false);
		}

		internal static void QueueDestroy(Object obj, float t) { s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t)); }
		internal static void DestroyNow(Object obj)
		{
			if (!Object.Alive(obj)) return;
			if (obj is GameObject go)
			{
				if (go.activeInHierarchy) go.Deactivate();
				Kill(go);
				if (go.transform.m_parent != null) go.transform.m_parent.m_children.Remove(go.transform);
			}
			else if (obj is Transform) Debug.LogError("Can't destroy Transform component of '" + obj.name + "'.");
			else if (obj is Component c)
			{
				if (c is MonoBehaviour mb && mb.m_awoken) { mb.CallDisable(); mb.CallMessage("OnDestroy", null, false); }
				c.m_destroyed = true;
				c.gameObject?.m_components.Remove(c);
			}
			else obj.m_destroyed = true;
		}
		static void Kill(GameObject go)
		{
			foreach (Component c in go.m_components.ToArray())
				if (c is MonoBehaviour mb && mb.m_awoken && Object.Alive(mb)) mb.CallMessage("OnDestroy", null, false);
			foreach (Transform t in go.transform.m_children.ToArray()) Kill(t.gameObject);
			foreach (Component c in go.m_components) c.m_destroyed = true;
			go.m_destroyed = true;
			s_objects.Remove(go);
		}

		internal static void QueueLoad(string name, int index, bool additive, AsyncOperation op)
		{
			if (name == null) name = index >= 0 && index < Levels.Count ? Levels[index] : "Level" + index;
			if (index < 0) { index = Levels.IndexOf(name); if (index < 0) { Levels.Add(name); index = Levels.Count - 1; } }
			s_loads.Add((name, index, additive, op));
		}
		static void DoLoad(string name, int index, bool additive, AsyncOperation op)
		{
			if (!additive)
				foreach (GameObject go in AllObjects())
					if (Object.Alive(go) && go.transform.parent == null && !go.m_dontDestroy) DestroyNow(go);
			Application.s_levelName = name;
			Application.s_level = index;
			Time.timeSinceLevelLoad = 0f;
			LevelLoaded?.Invoke(name);
			if (op != null) op.m_isDone = true;
			foreach (MonoBehaviour mb in Behaviours())
				if (MonoBehaviour.HasMessage(mb.GetType(), "OnLevelWasLoaded", true)) mb.CallMessage("OnLevelWasLoaded", index, true);
		}
	}
}
