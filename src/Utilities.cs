using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using UnityEngine;

/// <summary>
/// The game's shared helpers. This part: logging, component and hierarchy lookups, collisions,
/// math, time and text, local saves and persistent files, hashes. Utilities.EZGUI.cs holds the EZ GUI
/// hierarchy helpers, Utilities.GameData.cs the game data lookups.
/// </summary>
public static partial class Utilities
{
	// Two floats closer than this are equal.
	private const float s_FloatTolerance = 0.00001f;

	// GetTimeSinceCentury counts from here.
	private static readonly DateTime s_CenturyStart = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Unspecified);

	#region Logging
	/// <summary>
	/// Logs with the date and time in front, so logs of long-running servers can be read by time.
	/// </summary>
	public static void LogDate(object message)
	{
		Debug.Log(DatePrefix() + message);
	}

	public static void LogDateWarning(object message)
	{
		Debug.LogWarning(DatePrefix() + message);
	}

	public static void LogDateError(object message)
	{
		Debug.LogError(DatePrefix() + message);
	}

	private static string DatePrefix()
	{
		return "[" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + "] ";
	}
	#endregion

	#region Messenger shortcuts
	/// <summary>
	/// Messenger.Broadcast on the object and its children, written as a call on the object.
	/// </summary>
	public static bool Broadcast(this GameObject gameObject, string eventName)
	{
		return Messenger.Broadcast(gameObject, eventName);
	}

	public static bool Broadcast<T>(this GameObject gameObject, string eventName, ref T argument, bool ignoreChildren = false)
	{
		return Messenger<T>.Broadcast(gameObject, eventName, ref argument, ignoreChildren);
	}

	/// <summary>
	/// A value sent this way is a copy: what the listeners write into it is not seen.
	/// </summary>
	public static bool Broadcast<T>(this GameObject gameObject, string eventName, T argument)
	{
		return Messenger<T>.Broadcast(gameObject, eventName, ref argument, false);
	}

	public static bool Broadcast(this Component component, string eventName)
	{
		return Messenger.Broadcast(component.gameObject, eventName);
	}

	public static bool Broadcast<T>(this Component component, string eventName, T argument)
	{
		return Messenger<T>.Broadcast(component.gameObject, eventName, ref argument, false);
	}
	#endregion

	#region Components and hierarchy
	/// <summary>
	/// The first T on the object itself or on any of its parents, nearest first; null if none.
	/// </summary>
	public static T GetComponentInParents<T>(this GameObject gameObject) where T : Component
	{
		for (Transform t = (null != gameObject) ? gameObject.transform : null; null != t; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (null != component)
			{
				return component;
			}
		}
		return null;
	}

	/// <summary>
	/// Every T on the object itself and on all of its parents, nearest first.
	/// </summary>
	public static T[] GetComponentsInParents<T>(this GameObject gameObject) where T : Component
	{
		List<T> found = new List<T>();
		for (Transform t = (null != gameObject) ? gameObject.transform : null; null != t; t = t.parent)
		{
			found.AddRange(t.GetComponents<T>());
		}
		return found.ToArray();
	}

	/// <summary>
	/// The first T on the object or its children, depth first; includeInactive also searches
	/// inactive children (prefabs are searched this way).
	/// </summary>
	public static T GetComponentInChildren<T>(GameObject gameObject, bool includeInactive) where T : Component
	{
		if (null == gameObject)
		{
			return null;
		}
		T[] components = gameObject.GetComponentsInChildren<T>(includeInactive);
		return (components.Length > 0) ? components[0] : null;
	}

	/// <summary>
	/// Copies every component of source (but the Transform) onto destination by reflection: a
	/// component of the same type there is overwritten, a missing one is added. With
	/// includeChildren, the children with the same names are copied the same way.
	/// </summary>
	public static void CopyComponents(GameObject source, GameObject destination, bool includeChildren)
	{
		if (null == source || null == destination)
		{
			return;
		}

		foreach (Component component in source.GetComponents<Component>())
		{
			if (null == component || component is Transform)
			{
				continue;
			}
			Type type = component.GetType();
			Component copy = destination.GetComponent(type);
			if (null == copy)
			{
				copy = destination.AddComponent(type);
			}
			// The fields the game's own class declares; the engine's base classes keep their state.
			for (Type t = type; null != t && t.Assembly == type.Assembly; t = t.BaseType)
			{
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					field.SetValue(copy, field.GetValue(component));
				}
			}
		}

		if (includeChildren)
		{
			for (int i = 0; i < source.transform.childCount; i++)
			{
				Transform child = source.transform.GetChild(i);
				Transform target = destination.transform.Find(child.name);
				if (null != target)
				{
					CopyComponents(child.gameObject, target.gameObject, true);
				}
			}
		}
	}

	/// <summary>
	/// Puts the object and all of its children in the named layer; an unknown name changes
	/// nothing.
	/// </summary>
	public static void AssignHierarchyLayer(GameObject gameObject, string layerName)
	{
		int layer = LayerMask.NameToLayer(layerName);
		if (null == gameObject || layer < 0)
		{
			return;
		}
		foreach (Transform t in gameObject.GetComponentsInChildren<Transform>(true))
		{
			t.gameObject.layer = layer;
		}
	}

	/// <summary>
	/// A field may point at a prefab's AudioSource. This returns the scene's audio source of the
	/// same name, or the given one when the scene has none.
	/// </summary>
	public static AudioSource GetAudioSourceInScene(AudioSource source)
	{
		if (null == source)
		{
			return null;
		}
		foreach (AudioSource sceneSource in UnityEngine.Object.FindObjectsOfType<AudioSource>())
		{
			if (sceneSource == source || sceneSource.gameObject.name == source.gameObject.name)
			{
				return sceneSource;
			}
		}
		return source;
	}
	#endregion

	#region Collisions
	/// <summary>
	/// Every collider in one object's hierarchy ignores (or stops ignoring) every collider in the
	/// other's.
	/// </summary>
	public static void IgnoreCollisionBetweenHierarchies(GameObject first, GameObject second, bool ignore)
	{
		if (null == first || null == second)
		{
			return;
		}
		IgnoreCollisions(first.GetComponentsInChildren<Collider>(true), second.GetComponentsInChildren<Collider>(true), ignore);
	}

	/// <summary>
	/// Only the colliders on the two objects themselves.
	/// </summary>
	public static void IgnoreCollisionBetweenGameObjects(GameObject first, GameObject second, bool ignore)
	{
		if (null == first || null == second)
		{
			return;
		}
		IgnoreCollisions(first.GetComponents<Collider>(), second.GetComponents<Collider>(), ignore);
	}

	/// <summary>
	/// The colliders on the object itself against every collider in the hierarchy's.
	/// </summary>
	public static void IgnoreCollisionBetweenGameObjectAndHierarchy(GameObject gameObject, GameObject hierarchy, bool ignore)
	{
		if (null == gameObject || null == hierarchy)
		{
			return;
		}
		IgnoreCollisions(gameObject.GetComponents<Collider>(), hierarchy.GetComponentsInChildren<Collider>(true), ignore);
	}

	private static void IgnoreCollisions(Collider[] first, Collider[] second, bool ignore)
	{
		foreach (Collider a in first)
		{
			foreach (Collider b in second)
			{
				if (null != a && null != b && a != b)
				{
					Physics.IgnoreCollision(a, b, ignore);
				}
			}
		}
	}
	#endregion

	#region Math, time and text
	public static bool AreFloatsEqual(float a, float b)
	{
		return Math.Abs(a - b) < s_FloatTolerance;
	}

	/// <summary>
	/// Roman numerals for tiers: 1 gives "I", 4 "IV", 14 "XIV". Zero or less gives "".
	/// </summary>
	public static string ToRoman(int number)
	{
		int[] values = { 1000, 900, 500, 400, 100, 90, 50, 40, 10, 9, 5, 4, 1 };
		string[] numerals = { "M", "CM", "D", "CD", "C", "XC", "L", "XL", "X", "IX", "V", "IV", "I" };
		StringBuilder roman = new StringBuilder();
		for (int i = 0; i < values.Length && number > 0; i++)
		{
			while (number >= values[i])
			{
				roman.Append(numerals[i]);
				number -= values[i];
			}
		}
		return roman.ToString();
	}

	/// <summary>
	/// "H:MM:SS" with all the hours, e.g. 1 day 2 h 3 min 4 s gives "26:03:04". Negative spans
	/// count as zero.
	/// </summary>
	public static string TimeSpanToHourMinSec(TimeSpan span)
	{
		if (span < TimeSpan.Zero)
		{
			span = TimeSpan.Zero;
		}
		return string.Format("{0}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
	}

	/// <summary>
	/// The time since 1 January 2000; its Days give a day number for "a new day" checks.
	/// </summary>
	public static TimeSpan GetTimeSinceCentury(DateTime time)
	{
		return time - s_CenturyStart;
	}

	/// <summary>
	/// Parses an enum name (exact case). On failure result is defaultValue and false is returned.
	/// </summary>
	public static bool TryParse<T>(T defaultValue, string value, out T result) where T : struct
	{
		if (!string.IsNullOrEmpty(value) && Enum.TryParse<T>(value, false, out result) && Enum.IsDefined(typeof(T), result))
		{
			return true;
		}
		result = defaultValue;
		return false;
	}

	/// <summary>
	/// Shuffles in place (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(IList<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T swap = list[i];
			list[i] = list[j];
			list[j] = swap;
		}
	}
	#endregion

	#region Local saves and persistent files
	/// <summary>
	/// Saves a value under the key in PlayerPrefs at once.
	/// </summary>
	public static void Save(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
		PlayerPrefs.Save();
	}

	public static T Load<T>(string key)
	{
		if (!PlayerPrefs.HasKey(key))
		{
			return default(T);
		}
		return (T)Convert.ChangeType(PlayerPrefs.GetString(key), typeof(T), System.Globalization.CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// A list as JSON, through JsonWrapper so the models' [JsonIgnore] links (an option's parent
	/// and children) are left out.
	/// </summary>
	public static string SerializeList<T>(List<T> list)
	{
		return JsonWrapper.Serialize(list);
	}

	/// <summary>
	/// An empty or null text gives an empty list.
	/// </summary>
	public static List<T> DeserializeList<T>(string text)
	{
		if (string.IsNullOrEmpty(text))
		{
			return new List<T>();
		}
		return JsonWrapper.Deserialize<List<T>>(text) ?? new List<T>();
	}

	/// <summary>
	/// Files kept between runs live in the persistent data folder, one sub folder per kind
	/// ("images", "api").
	/// </summary>
	private static string PersistentPath(string fileName, string folder)
	{
		return Path.Combine(Application.persistentDataPath, folder ?? string.Empty, fileName);
	}

	public static bool IsPersistent(string fileName, string folder)
	{
		return File.Exists(PersistentPath(fileName, folder));
	}

	public static bool SavePersistent(string fileName, byte[] data, string folder)
	{
		try
		{
			string path = PersistentPath(fileName, folder);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllBytes(path, data);
			return true;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("SavePersistent(" + fileName + ") failed: " + ex.Message);
			return false;
		}
	}

	public static bool SavePersistent<T>(string fileName, T item, string folder)
	{
		using (MemoryStream stream = new MemoryStream())
		{
			new XmlSerializer(typeof(T)).Serialize(stream, item);
			return SavePersistent(fileName, stream.ToArray(), folder);
		}
	}

	public static bool TryLoadPersistent(string fileName, out byte[] data, string folder)
	{
		data = null;
		try
		{
			string path = PersistentPath(fileName, folder);
			if (!File.Exists(path))
			{
				return false;
			}
			data = File.ReadAllBytes(path);
			return true;
		}
		catch (Exception ex)
		{
			Debug.LogWarning("TryLoadPersistent(" + fileName + ") failed: " + ex.Message);
			return false;
		}
	}

	/// <summary>
	/// A missing or unreadable file gives false; an unreadable one is deleted.
	/// </summary>
	public static bool TryLoadPersistent<T>(string fileName, out T item, string folder)
	{
		item = default(T);
		byte[] data;
		if (!TryLoadPersistent(fileName, out data, folder))
		{
			return false;
		}
		try
		{
			using (MemoryStream stream = new MemoryStream(data))
			{
				item = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
				return true;
			}
		}
		catch (Exception ex)
		{
			Debug.LogWarning("TryLoadPersistent(" + fileName + ") unreadable: " + ex.Message);
			DeletePersistent(fileName, folder);
			return false;
		}
	}

	public static void DeletePersistent(string fileName, string folder)
	{
		try
		{
			File.Delete(PersistentPath(fileName, folder));
		}
		catch (Exception ex)
		{
			Debug.LogWarning("DeletePersistent(" + fileName + ") failed: " + ex.Message);
		}
	}
	#endregion

	#region Hashes and encodings
	/// <summary>
	/// The MD5 of the UTF-8 text as 32 lower-case hex digits.
	/// </summary>
	public static string Md5Sum(string text)
	{
		using (MD5 md5 = MD5.Create())
		{
			return ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(text ?? string.Empty)));
		}
	}

	/// <summary>
	/// HMAC-MD5 of the message under the key (both UTF-8) as lower-case hex.
	/// </summary>
	public static string HMACMD5(string key, string message)
	{
		using (System.Security.Cryptography.HMACMD5 hmac = new System.Security.Cryptography.HMACMD5(Encoding.UTF8.GetBytes(key ?? string.Empty)))
		{
			return ToHex(hmac.ComputeHash(Encoding.UTF8.GetBytes(message ?? string.Empty)));
		}
	}

	public static string Base64Encode(string text)
	{
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(text ?? string.Empty));
	}

	private static string ToHex(byte[] bytes)
	{
		StringBuilder hex = new StringBuilder(bytes.Length * 2);
		foreach (byte b in bytes)
		{
			hex.Append(b.ToString("x2"));
		}
		return hex.ToString();
	}
	#endregion
}
