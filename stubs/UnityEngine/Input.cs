// Stands in for UnityEngine.Input: no devices; keys, buttons, axes, mouse and touches are state the host or tests set.
using System.Collections.Generic;

namespace UnityEngine
{
	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public partial struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public sealed partial class Input
	{
		/// <summary>Keys, mouse buttons (Mouse0..) and named buttons held, gone down or come up this frame (the host/tests set these; down/up and inputString last one frame).</summary>
		public static readonly HashSet<KeyCode> KeysHeld = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysDown = new HashSet<KeyCode>();
		public static readonly HashSet<KeyCode> KeysUp = new HashSet<KeyCode>();
		public static readonly HashSet<string> ButtonsHeld = new HashSet<string>();
		public static readonly HashSet<string> ButtonsDown = new HashSet<string>();
		public static readonly HashSet<string> ButtonsUp = new HashSet<string>();
		public static readonly Dictionary<string, float> Axes = new Dictionary<string, float>();
		public static readonly List<Touch> Touches = new List<Touch>();

		public static Vector3 mousePosition { get; set; }
		public static bool multiTouchEnabled { get; set; } = true;
		public static string inputString { get; set; } = "";
		public static int touchCount { get { return Touches.Count; } }
		public static Touch GetTouch(int index) { return Touches[index]; }

		public static bool GetKey(KeyCode key) { return KeysHeld.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return KeysDown.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return KeysUp.Contains(key); }
		public static bool GetKey(string name) { return ButtonsHeld.Contains(name); }
		public static bool GetKeyDown(string name) { return ButtonsDown.Contains(name); }
		public static bool GetKeyUp(string name) { return ButtonsUp.Contains(name); }
		public static bool GetButton(string buttonName) { return ButtonsHeld.Contains(buttonName); }
		public static bool GetButtonDown(string buttonName) { return ButtonsDown.Contains(buttonName); }
		public static bool GetButtonUp(string buttonName) { return ButtonsUp.Contains(buttonName); }
		public static bool GetMouseButton(int button) { return KeysHeld.Contains(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return KeysDown.Contains(KeyCode.Mouse0 + button); }
		/// <summary>
		/// An axis that was never set gives 0 in this stub. Unity throws an ArgumentException for
		/// an axis not defined in its input settings.
		/// </summary>
		public static float GetAxis(string axisName) { float v; return Axes.TryGetValue(axisName, out v) ? v : 0f; }
		/// <summary>
		/// This stub gives the same value as GetAxis. In Unity the raw value skips the smoothing
		/// that GetAxis applies.
		/// </summary>
		public static float GetAxisRaw(string axisName) { return GetAxis(axisName); }
		public static string[] GetJoystickNames() { return new string[0]; }

		// A key or button goes down (or up) for one frame, as in Unity; held ones stay until the host or tests lift them.
		internal static void EndFrame() { KeysDown.Clear(); KeysUp.Clear(); ButtonsDown.Clear(); ButtonsUp.Clear(); inputString = ""; }

		internal static void ResetState()
		{
			KeysHeld.Clear(); KeysDown.Clear(); KeysUp.Clear(); ButtonsHeld.Clear(); ButtonsDown.Clear(); ButtonsUp.Clear();
			Axes.Clear(); Touches.Clear(); mousePosition = Vector3.zero; inputString = "";
		}
	}

	public enum KeyCode
	{
		None = 0, Backspace = 8, Tab = 9, Clear = 12, Return = 13, Pause = 19, Escape = 27, Space = 32, Exclaim = 33, DoubleQuote = 34, Hash = 35,
		Dollar = 36, Ampersand = 38, Quote = 39, LeftParen = 40, RightParen = 41, Asterisk = 42, Plus = 43, Comma = 44, Minus = 45, Period = 46, Slash = 47,
		Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9, Colon = 58, Semicolon = 59, Less = 60, Equals = 61,
		Greater = 62, Question = 63, At = 64, LeftBracket = 91, Backslash = 92, RightBracket = 93, Caret = 94, Underscore = 95, BackQuote = 96,
		A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z, Delete = 127,
		Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9, KeypadPeriod, KeypadDivide, KeypadMultiply,
		KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals, UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
		F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12, F13, F14, F15, Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift,
		RightControl, LeftControl, RightAlt, LeftAlt, RightCommand = 309, RightApple = 309, LeftCommand = 310, LeftApple = 310, LeftWindows = 311, RightWindows = 312,
		AltGr = 313, Help = 315, Print = 316, SysReq = 317, Break = 318, Menu = 319,
		Mouse0 = 323, Mouse1, Mouse2, Mouse3, Mouse4, Mouse5, Mouse6,
		JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3, JoystickButton4, JoystickButton5, JoystickButton6, JoystickButton7,
		JoystickButton8, JoystickButton9, JoystickButton10, JoystickButton11, JoystickButton12, JoystickButton13, JoystickButton14, JoystickButton15,
		JoystickButton16, JoystickButton17, JoystickButton18, JoystickButton19
	}
}
