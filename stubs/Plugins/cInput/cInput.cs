// Stand-in for cInput (the key-rebinding asset): named inputs with a primary and a secondary key over the
// engine's Input, axes made of two inputs, rebinding by scanning for the next key pressed, kept in PlayerPrefs.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class cInput
{
	private class Entry
	{
		public string Name;
		public string[] Keys = new string[3];		// [1] primary, [2] secondary
		public string[] Defaults = new string[3];
	}

	private static readonly List<Entry> s_Inputs = new List<Entry>();
	private static readonly Dictionary<string, string[]> s_Axes = new Dictionary<string, string[]>();
	private static readonly HashSet<string> s_Forbidden = new HashSet<string>();
	private static readonly List<KeyCode> s_Modifiers = new List<KeyCode>();
	private static int s_ScanIndex = -1;
	private static int s_ScanSlot;
	private static GameObject s_Scanner;

	public static bool allowDuplicates = false;

	public static int length { get { return s_Inputs.Count; } }

	public static bool scanning { get { return s_ScanIndex >= 0; } }

	public static void Init()
	{
		if (s_Scanner != null) return;
		s_Scanner = new GameObject("cInput");
		s_Scanner.AddComponent<Scanner>();
		UnityEngine.Object.DontDestroyOnLoad(s_Scanner);
	}

	public static void AddModifier(KeyCode key)
	{
		if (!s_Modifiers.Contains(key)) s_Modifiers.Add(key);
	}

	public static void ForbidKey(string key)
	{
		s_Forbidden.Add(key);
	}

	public static void SetKey(string name, string primary, string secondary = "None")
	{
		Entry e = Find(name);
		if (e == null)
		{
			e = new Entry { Name = name };
			s_Inputs.Add(e);
		}
		e.Defaults[1] = primary;
		e.Defaults[2] = secondary;
		string saved = PlayerPrefs.GetString("cInput_" + name, string.Empty);
		string[] keys = saved.Split('|');
		e.Keys[1] = keys.Length == 2 ? keys[0] : primary;
		e.Keys[2] = keys.Length == 2 ? keys[1] : secondary;
	}

	public static void SetAxis(string name, string negativeInput, string positiveInput)
	{
		s_Axes[name] = new string[] { negativeInput, positiveInput };
	}

	public static void ChangeKey(int index, int slot)
	{
		if (index < 0 || index >= s_Inputs.Count || slot < 1 || slot > 2) return;
		Init();
		s_ScanIndex = index;
		s_ScanSlot = slot;
	}

	/// <summary>Slot 0 is the input's name, 1 its primary key and 2 its secondary key.</summary>
	public static string GetText(int index, int slot)
	{
		if (index < 0 || index >= s_Inputs.Count || slot < 0 || slot > 2) return string.Empty;
		if (slot == 0) return s_Inputs[index].Name;
		if (s_ScanIndex == index && s_ScanSlot == slot) return "...";
		return s_Inputs[index].Keys[slot];
	}

	public static void ResetInputs()
	{
		s_ScanIndex = -1;
		foreach (Entry e in s_Inputs)
		{
			e.Keys[1] = e.Defaults[1];
			e.Keys[2] = e.Defaults[2];
			PlayerPrefs.DeleteKey("cInput_" + e.Name);
		}
		PlayerPrefs.Save();
	}

	public static bool GetKey(string name) { return Check(name, 0); }
	public static bool GetKeyDown(string name) { return Check(name, 1); }
	public static bool GetKeyUp(string name) { return Check(name, 2); }

	/// <summary>
	/// cInput smooths GetAxis by the axis's sensitivity and gravity. This stub returns the raw
	/// value, the same as GetAxisRaw.
	/// </summary>
	public static float GetAxis(string name) { return GetAxisRaw(name); }

	public static float GetAxisRaw(string name)
	{
		string[] axis;
		if (!s_Axes.TryGetValue(name, out axis))
		{
			Debug.LogError("cInput: no axis named " + name);
			return 0f;
		}
		return InputValue(axis[1]) - InputValue(axis[0]);
	}

	private static Entry Find(string name)
	{
		foreach (Entry e in s_Inputs)
			if (e.Name == name) return e;
		return null;
	}

	// mode 0 held, 1 pressed this frame, 2 released this frame
	private static bool Check(string name, int mode)
	{
		Entry e = Find(name);
		if (e == null)
		{
			Debug.LogError("cInput: no input named " + name);
			return false;
		}
		if (s_ScanIndex >= 0) return false;
		return KeyState(e.Keys[1], mode) || KeyState(e.Keys[2], mode);
	}

	private static float InputValue(string name)
	{
		Entry e = Find(name);
		if (e == null) return 0f;
		return Math.Max(KeyValue(e.Keys[1]), KeyValue(e.Keys[2]));
	}

	private static bool KeyState(string key, int mode)
	{
		KeyCode code;
		if (TryKeyCode(key, out code))
			return mode == 0 ? Input.GetKey(code) : mode == 1 ? Input.GetKeyDown(code) : Input.GetKeyUp(code);
		if (!IsAxis(key) && key != null && key != "None")
			return mode == 0 ? Input.GetKey(key) : mode == 1 ? Input.GetKeyDown(key) : Input.GetKeyUp(key);
		return mode == 0 && KeyValue(key) > 0.5f;
	}

	private static bool IsAxis(string key)
	{
		return !string.IsNullOrEmpty(key) && key.Contains(" Axis ") && (key.EndsWith("+") || key.EndsWith("-"));
	}

	// A key or a named button (e.g. "Joystick1Button0") gives 0 or 1; "Joy1 Axis 3-" gives the named half of a joystick axis.
	private static float KeyValue(string key)
	{
		KeyCode code;
		if (TryKeyCode(key, out code)) return Input.GetKey(code) ? 1f : 0f;
		if (string.IsNullOrEmpty(key) || key == "None") return 0f;
		if (!IsAxis(key)) return Input.GetKey(key) ? 1f : 0f;
		float value;
		try { value = Input.GetAxisRaw(key.Substring(0, key.Length - 1)); }
		catch (ArgumentException) { return 0f; }
		return key[key.Length - 1] == '+' ? Math.Max(0f, value) : Math.Max(0f, -value);
	}

	private static bool TryKeyCode(string key, out KeyCode code)
	{
		code = KeyCode.None;
		return !string.IsNullOrEmpty(key) && key != "None" && Enum.TryParse(key, out code);
	}

	// Called each frame while a rebind waits: the first allowed key pressed takes the slot, Escape cancels.
	private static void Scan()
	{
		if (s_ScanIndex < 0) return;
		if (Input.GetKeyDown(KeyCode.Escape))
		{
			s_ScanIndex = -1;
			return;
		}
		foreach (KeyCode code in Enum.GetValues(typeof(KeyCode)))
		{
			string key = code.ToString();
			if (code == KeyCode.None || s_Forbidden.Contains(key) || !Input.GetKeyDown(code)) continue;
			Entry e = s_Inputs[s_ScanIndex];
			if (!allowDuplicates)
			{
				foreach (Entry other in s_Inputs)
					for (int slot = 1; slot <= 2; ++slot)
						if (other.Keys[slot] == key) { other.Keys[slot] = "None"; Save(other); }
			}
			e.Keys[s_ScanSlot] = key;
			Save(e);
			s_ScanIndex = -1;
			return;
		}
	}

	private class Scanner : MonoBehaviour
	{
		void Update()
		{
			Scan();
		}
	}

	private static void Save(Entry e)
	{
		PlayerPrefs.SetString("cInput_" + e.Name, e.Keys[1] + "|" + e.Keys[2]);
		PlayerPrefs.Save();
	}
}
