// Stands in for UnityEngine.Object, Component and Behaviour: names, instance ids, Destroy (at the frame's end),
// Instantiate (deep copy of the GameObject tree), DontDestroyOnLoad, FindObjectOfType and the destroyed-equals-null rule.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	public partial class Object
	{
		static int s_nextId = 1;
		readonly int m_id = s_nextId++;
		internal bool m_destroyed;
		string m_name;

		public virtual string name { get { return m_name ?? ""; } set { m_name = value; } }
		public int GetInstanceID() { return m_id; }
		public override int GetHashCode() { return m_id; }
		public override bool Equals(object other) { return other is Object o ? this == o : other == null && !Alive(this); }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		internal static bool Alive(Object o) { return (object)o != null && !o.m_destroyed; }
		public static bool operator ==(Object a, Object b)
		{
			bool la = Alive(a), lb = Alive(b);
			if (!la || !lb) return la == lb;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object o) { return Alive(o); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if (Alive(obj)) EngineDriver.QueueDestroy(obj, t); }
		public static void DestroyObject(Object obj) { Destroy(obj, 0f); }
		public static void DestroyImmediate(Object obj) { if (Alive(obj)) EngineDriver.DestroyNow(obj); }

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go != null) go.transform.root.gameObject.m_dontDestroy = true;
		}

		public static Object FindObjectOfType(Type type) { foreach (Object o in FindObjectsOfType(type)) return o; return null; }
		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static T[] FindObjectsOfType<T>() where T : Object { return Array.ConvertAll(FindObjectsOfType(typeof(T)), o => (T)o); }
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (GameObject go in EngineDriver.AllObjects())
			{
				if (!go.activeInHierarchy) continue;
				if (type.IsInstanceOfType(go)) found.Add(go);
				foreach (Component c in go.m_components)
					if (Alive(c) && type.IsInstanceOfType(c)) found.Add(c);
			}
			// Unity's array is of the asked type, so `FindObjectsOfType(typeof(T)) as T[]` works.
			Array typed = Array.CreateInstance(typeof(Object).IsAssignableFrom(type) ? type : typeof(Object), found.Count);
			for (int i = 0; i < found.Count; i++) typed.SetValue(found[i], i);
			return (Object[])typed;
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Clone(original, null, null, null); }
		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object { return (T)Clone(original, position, rotation, null); }

		static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent)
		{
			if (!Alive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject srcGo = original as GameObject ?? (original as Component)?.gameObject;
			if (srcGo == null)
			{
				// This is a shallow copy, so an array, List or class field stays shared with the
				// original. Unity's Instantiate gives the copy its own serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.m_destroyed = false;
				typeof(Object).GetField("m_id", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(copy, s_nextId++);
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			GameObject clone = CopyTree(srcGo, map);
			clone.name = srcGo.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component c && !(c is Transform)) CopyFields(c, kv.Value, map);
			if (srcGo.transform.parent != null) { clone.transform.position = srcGo.transform.position; clone.transform.rotation = srcGo.transform.rotation; }
			if (parent != null) clone.transform.SetParent(parent, false);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			clone.m_constructing = false;
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Value is GameObject g) g.m_constructing = false;
			if (clone.activeInHierarchy) clone.Activate();
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			GameObject go = new GameObject(src.name, true);
			map[src] = go;
			go.tag = src.tag; go.layer = src.layer; go.m_activeSelf = src.m_activeSelf;
			Transform st = src.transform, t = go.transform;
			t.m_localPosition = st.m_localPosition; t.m_localRotation = st.m_localRotation; t.m_localScale = st.m_localScale;
			map[st] = t;
			foreach (Component c in src.m_components)
			{
				if (c is Transform || !Alive(c)) continue;
				Component nc = (Component)Activator.CreateInstance(c.GetType(), true);
				nc.name = c.name;
				if (nc is Behaviour nb) nb.m_enabled = ((Behaviour)c).m_enabled;
				go.AttachComponent(nc);
				map[c] = nc;
			}
			foreach (Transform child in st.m_children)
				CopyTree(child.gameObject, map).transform.SetParent(t, false);
			return go;
		}

		const BindingFlags kFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			// A body or collider keeps all its settings (mass, drag, radius, trigger), its own private fields too.
			bool engine = src is Rigidbody || src is Collider;
			for (Type t = src.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(kFields))
				{
					if (f.IsInitOnly || f.IsNotSerialized || !Serialized(f.FieldType, true)) continue;
					if (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null && !engine) continue;
					f.SetValue(dst, CopyValue(f.GetValue(src), map, 0));
				}
		}

		// What Unity's serializer gives a new component: each serialized string, array, List and [Serializable] class or
		// struct left null is "", empty or a new instance, and so on inside those, to Unity's depth limit.
		internal static void FillDefaults(object o, int depth)
		{
			for (Type t = o.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(kFields))
				{
					Type ft = f.FieldType;
					if (f.IsInitOnly || f.IsNotSerialized || !Serialized(ft, true) || (!f.IsPublic && f.GetCustomAttribute<SerializeField>() == null)) continue;
					if (ft.IsPrimitive || ft.IsEnum || typeof(Object).IsAssignableFrom(ft) || depth > 7) continue;
					object v = f.GetValue(o) ?? (ft == typeof(string) ? "" : ft.IsArray ? Array.CreateInstance(ft.GetElementType(), 0)
						: ft.GetConstructor(kFields & ~BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(ft, true) : RuntimeHelpers.GetUninitializedObject(ft));
					if (!(v is string || v is IList)) FillDefaults(v, depth + 1);
					f.SetValue(o, v);
				}
		}

		// Unity's rules: primitives, enums, strings, engine objects and structs, [Serializable] classes of the game,
		// and arrays or Lists of these. Other fields (dictionaries, interfaces, delegates...) keep their initial value.
		static bool Serialized(Type t, bool container)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			if (container && t.IsArray && t.GetArrayRank() == 1) return Serialized(t.GetElementType(), false);
			if (container && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serialized(t.GetGenericArguments()[0], false);
			if (t.IsValueType && t.Namespace == "UnityEngine") return true;
			return !t.IsAbstract && !t.IsGenericType && !t.IsArray && t.IsDefined(typeof(SerializableAttribute), false) && !(t.Namespace ?? "").StartsWith("System");
		}

		static object CopyValue(object v, Dictionary<object, object> map, int depth)
		{
			if (v == null || depth > 8) return v;
			if (v is Object o) return map.TryGetValue(o, out object m) ? m : v;
			Type t = v.GetType();
			if (t.IsPrimitive || t.IsEnum || v is string || v is Delegate) return v;
			if (v is Array a)
			{
				Array na = (Array)a.Clone();
				for (int i = 0; i < na.Length; i++) na.SetValue(CopyValue(a.GetValue(i), map, depth + 1), i);
				return na;
			}
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
			{
				IList nl = (IList)Activator.CreateInstance(t);
				foreach (object e in (IList)v) nl.Add(CopyValue(e, map, depth + 1));
				return nl;
			}
			if (!Serialized(t, false)) return v;
			object copy = t.IsValueType ? v : Activator.CreateInstance(t, true);
			for (Type bt = t; bt != null && bt != typeof(object); bt = bt.BaseType)
				foreach (FieldInfo f in bt.GetFields(kFields))
					if (!f.IsInitOnly && !f.IsNotSerialized && Serialized(f.FieldType, true) && (f.IsPublic || f.GetCustomAttribute<SerializeField>() != null))
						f.SetValue(copy, CopyValue(f.GetValue(v), map, depth + 1));
			return copy;
		}
	}

	public partial class Component : Object
	{
		internal GameObject m_gameObject;
		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return m_gameObject?.transform; } }
		public override string name { get { return m_gameObject != null ? m_gameObject.name : base.name; } set { if (m_gameObject != null) m_gameObject.name = value; else base.name = value; } }
		public string tag { get { return gameObject.tag; } set { gameObject.tag = value; } }

		public T GetComponent<T>() { return gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return gameObject.GetComponentInChildren<T>(); }
		public Component GetComponentInChildren(Type type) { return gameObject.GetComponentInChildren(type); }
		public T[] GetComponentsInChildren<T>() { return gameObject.GetComponentsInChildren<T>(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return gameObject.GetComponentsInChildren<T>(includeInactive); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return gameObject.GetComponentsInChildren(type, includeInactive); }

		public void SendMessage(string methodName) { gameObject.SendMessage(methodName); }
		public void SendMessage(string methodName, object value, SendMessageOptions options) { gameObject.SendMessage(methodName, value, options); }
		public void BroadcastMessage(string methodName) { gameObject.BroadcastMessage(methodName); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { gameObject.BroadcastMessage(methodName, parameter, options); }
	}

	public partial class Behaviour : Component
	{
		internal bool m_enabled = true;
		public bool enabled
		{
			get { return m_enabled; }
			set
			{
				if (m_enabled == value) return;
				m_enabled = value;
				if (m_gameObject != null && !m_gameObject.m_constructing && m_gameObject.activeInHierarchy && this is MonoBehaviour mb && mb.m_awoken)
				{
					if (value) mb.CallEnable(); else mb.CallDisable();
				}
			}
		}
		public bool isActiveAndEnabled { get { return m_enabled && m_gameObject != null && m_gameObject.activeInHierarchy; } }
	}
}
