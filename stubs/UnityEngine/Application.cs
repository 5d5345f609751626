// Stands in for UnityEngine.Time, Application (levels, quit, paths, log callback), Debug (console) and PlayerPrefs
// (kept in a file under persistentDataPath).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
	public sealed partial class Time
	{
		static readonly Stopwatch s_clock = Stopwatch.StartNew();
		static double s_realOffset;
		public static float deltaTime { get; internal set; }
		public static float unscaledDeltaTime { get; internal set; }
		public static float time { get; internal set; }
		public static float unscaledTime { get; internal set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static float fixedTime { get; internal set; }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float maximumDeltaTime { get; set; } = 0.3333333f;
		public static float timeScale { get; set; } = 1f;
		public static int frameCount { get; internal set; }
		public static int renderedFrameCount { get { return frameCount; } }
		public static int captureFramerate { get; set; }
		public static float realtimeSinceStartup { get { return (float)(s_clock.Elapsed.TotalSeconds + s_realOffset); } }

		internal static void Advance(float dt, bool addReal)
		{
			if (addReal) s_realOffset += dt;
			unscaledDeltaTime = dt;
			deltaTime = dt * timeScale;
			time += deltaTime;
			unscaledTime += dt;
			timeSinceLevelLoad += deltaTime;
			frameCount++;
		}
		internal static void ResetTime()
		{
			deltaTime = unscaledDeltaTime = time = unscaledTime = timeSinceLevelLoad = fixedTime = 0f;
			timeScale = 1f; fixedDeltaTime = 0.02f; frameCount = 0; captureFramerate = 0;
		}
	}

	public enum LogType { Error = 0, Warning = 2, Log = 3, Exception = 4 }
	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum ThreadPriority { Low = 0, Normal = 2 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic = 19, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = 18 }

	public sealed partial class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		public static event LogCallback logMessageReceived;
		internal static bool s_quit;
		internal static string s_levelName = "";
		internal static int s_level;

		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static bool isWebPlayer { get { return false; } }
		public static bool webSecurityEnabled { get { return false; } }
		public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		/// <summary>The game's data folder: $UNITY_DATA_PATH, else a "Data" folder beside the program.</summary>
		public static string dataPath { get { string p = Environment.GetEnvironmentVariable("UNITY_DATA_PATH"); return string.IsNullOrEmpty(p) ? Path.Combine(AppContext.BaseDirectory, "Data") : p; } }
		/// <summary>Where PlayerPrefs and saved files live: $UNITY_PERSISTENT_DATA_PATH, else a folder under the user's data folder.</summary>
		public static string persistentDataPath { get { return Folder("UNITY_PERSISTENT_DATA_PATH", Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "ProgramPlayer")); } }
		static string Folder(string env, string fallback)
		{
			string p = Environment.GetEnvironmentVariable(env);
			if (string.IsNullOrEmpty(p)) p = fallback;
			Directory.CreateDirectory(p);
			return p;
		}

		public static string loadedLevelName { get { return s_levelName; } }
		public static int loadedLevel { get { return s_level; } }
		public static bool isLoadingLevel { get; internal set; }
		public static void LoadLevel(string name) { EngineDriver.QueueLoad(name, -1, false, null); }
		public static void LoadLevel(int index) { EngineDriver.QueueLoad(null, index, false, null); }
		public static void LoadLevelAdditive(string name) { EngineDriver.QueueLoad(name, -1, true, null); }
		public static AsyncOperation LoadLevelAsync(string name) { AsyncOperation op = new AsyncOperation(); EngineDriver.QueueLoad(name, -1, false, op); return op; }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { AsyncOperation op = new AsyncOperation(); EngineDriver.QueueLoad(name, -1, true, op); return op; }
		/// <summary>
		/// Always true in this stub, unlike Unity, which gives false for a level that is not in the
		/// build.
		/// </summary>
		public static bool CanStreamedLevelBeLoaded(string name) { return true; }
		public static float GetStreamProgressForLevel(string name) { return 1f; }

		public static void Quit() { s_quit = true; }
		/// <summary>
		/// Writes no file in this stub, unlike Unity, which saves a screenshot under the given
		/// name.
		/// </summary>
		public static void CaptureScreenshot(string filename) { }
		public static void CaptureScreenshot(string filename, int superSize) { }
		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }
		public static void ExternalCall(string functionName, params object[] args) { }

		internal static void Log(string condition, string stackTrace, LogType type) { logMessageReceived?.Invoke(condition, stackTrace, type); }
		internal static void ResetState() { s_quit = false; s_levelName = ""; s_level = 0; targetFrameRate = -1; }
	}

	public sealed partial class Debug
	{
		public static bool isDebugBuild { get; set; } = true;
		public static void Log(object message) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception); }
		public static void LogException(Exception exception, Object context) { Write(LogType.Exception, exception); }

		static readonly object s_lock = new object();
		static void Write(LogType type, object message)
		{
			string text = message == null ? "Null" : message is Exception e ? e.GetType().Name + ": " + e.Message : message.ToString();
			string trace = message is Exception ex ? ex.StackTrace ?? "" : "";
			lock (s_lock)
			{
				if (type == LogType.Log) Console.WriteLine(text);
				else Console.Error.WriteLine((type == LogType.Warning ? "Warning: " : type == LogType.Exception ? "Exception: " : "Error: ") + text + (trace.Length > 0 ? "\n" + trace : ""));
			}
			Application.Log(text, trace, type);
		}
	}

	public sealed partial class PlayerPrefs
	{
		static Dictionary<string, JsonElement> s_prefs;
		static readonly object s_sync = new object();
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static Dictionary<string, JsonElement> Prefs
		{
			get
			{
				if (s_prefs == null)
				{
					s_prefs = new Dictionary<string, JsonElement>();
					try { if (File.Exists(FilePath)) s_prefs = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)); }
					catch (Exception e) { Debug.LogWarning("PlayerPrefs: " + e.Message); }
				}
				return s_prefs;
			}
		}
		/// <summary>
		/// Each set writes the whole file at once, unlike Unity, which writes PlayerPrefs on Save
		/// or on quit.
		/// </summary>
		static void Set(string key, object value) { lock (s_sync) { Prefs[key] = JsonSerializer.SerializeToElement(value); Save(); } }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.Number && e.TryGetInt32(out int v) ? v : defaultValue; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { return Prefs.TryGetValue(key, out JsonElement e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue; }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { Prefs.Remove(key); Save(); }
		public static void Save() { lock (s_sync) File.WriteAllText(FilePath, JsonSerializer.Serialize(Prefs)); }
	}
}
