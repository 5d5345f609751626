// Stands in for UnityEngine.GameObject: components, activation (Awake/OnEnable/OnDisable), tags and layers,
// Find, SendMessage/BroadcastMessage (methods found by name, private ones included, through the inheritance chain).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed partial class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_activeSelf = true;
		internal bool m_dontDestroy;
		internal bool m_constructing;
		Transform m_transform;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false) { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			foreach (Type t in components) AddComponent(t);
		}
		internal GameObject(string name, bool constructing)
		{
			this.name = name;
			m_constructing = constructing;
			m_transform = new Transform();
			m_transform.m_gameObject = this;
			m_components.Add(m_transform);
			EngineDriver.Register(this);
		}

		public Transform transform { get { return m_transform; } }
		public GameObject gameObject { get { return this; } }
		public string tag { get; set; } = "Untagged";
		public int layer { get; set; }
		public bool activeSelf { get { return m_activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				for (Transform t = m_transform; t != null; t = t.m_parent)
					if (!t.m_gameObject.m_activeSelf) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (m_activeSelf == value) return;
			bool was = activeInHierarchy;
			m_activeSelf = value;
			bool now = activeInHierarchy;
			if (was == now || m_constructing) return;
			if (now) Activate(); else Deactivate();
		}
		public void SetActiveRecursively(bool state)
		{
			foreach (Transform t in m_transform.m_children.ToArray()) t.gameObject.SetActiveRecursively(state);
			SetActive(state);
		}

		// Awake (once) and OnEnable for this active tree.
		internal void Activate()
		{
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && Alive(mb) && activeInHierarchy) mb.CallAwakeAndEnable();
			foreach (Transform t in m_transform.m_children.ToArray())
				if (t.gameObject.m_activeSelf && activeInHierarchy) t.gameObject.Activate();
		}
		internal void Deactivate()
		{
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && Alive(mb)) { mb.CallDisable(); mb.StopAllCoroutines(); }
			foreach (Transform t in m_transform.m_children.ToArray())
				if (t.gameObject.m_activeSelf) t.gameObject.Deactivate();
		}

		internal void AttachComponent(Component c)
		{
			c.m_gameObject = this;
			m_components.Add(c);
			if (!m_constructing && activeInHierarchy && c is MonoBehaviour mb) mb.CallAwakeAndEnable();
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType)
		{
			if (componentType == typeof(Transform)) return m_transform;
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				foreach (Type req in new[] { rc.m_Type0, rc.m_Type1, rc.m_Type2 })
					if (req != null && GetComponent(req) == null) AddComponent(req);
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Object.FillDefaults(c, 0);
			AttachComponent(c);
			return c;
		}

		public T GetComponent<T>() { foreach (Component c in m_components) if (c is T t && Alive(c)) return t; return default(T); }
		public Component GetComponent(Type type) { foreach (Component c in m_components) if (type.IsInstanceOfType(c) && Alive(c)) return c; return null; }
		public Component GetComponent(string type) { foreach (Component c in m_components) if (c.GetType().Name == type && Alive(c)) return c; return null; }
		public T[] GetComponents<T>() { return Collect<T>(this, false, false, true).ToArray(); }
		public T GetComponentInChildren<T>() { return GetComponentInChildren<T>(false); }
		public T GetComponentInChildren<T>(bool includeInactive) { List<T> l = Collect<T>(this, true, includeInactive, false); return l.Count > 0 ? l[0] : default(T); }
		public Component GetComponentInChildren(Type type) { List<Component> l = Collect<Component>(this, true, false, false, type); return l.Count > 0 ? l[0] : null; }
		public T[] GetComponentsInChildren<T>() { return Collect<T>(this, true, false, true).ToArray(); }
		public T[] GetComponentsInChildren<T>(bool includeInactive) { return Collect<T>(this, true, includeInactive, true).ToArray(); }
		public Component[] GetComponentsInChildren(Type type, bool includeInactive) { return Collect<Component>(this, true, includeInactive, true, type).ToArray(); }

		static List<T> Collect<T>(GameObject go, bool children, bool includeInactive, bool all, Type type = null, List<T> into = null)
		{
			into = into ?? new List<T>();
			if (children && !includeInactive && !go.activeInHierarchy) return into;
			foreach (Component c in go.m_components)
			{
				if (!Alive(c) || !(c is T t) || (type != null && !type.IsInstanceOfType(c))) continue;
				into.Add(t);
				if (!all) return into;
			}
			if (children)
				foreach (Transform ch in go.m_transform.m_children)
				{
					Collect(ch.gameObject, true, includeInactive, all, type, into);
					if (!all && into.Count > 0) break;
				}
			return into;
		}

		public void SendMessage(string methodName) { SendMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value) { SendMessage(methodName, value, SendMessageOptions.RequireReceiver); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (!Send(methodName, value) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}
		public void BroadcastMessage(string methodName) { BroadcastMessage(methodName, null, SendMessageOptions.RequireReceiver); }
		public void BroadcastMessage(string methodName, SendMessageOptions options) { BroadcastMessage(methodName, null, options); }
		public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
		{
			if (!Broadcast(methodName, parameter) && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
		}
		bool Broadcast(string methodName, object parameter)
		{
			bool any = Send(methodName, parameter);
			foreach (Transform t in m_transform.m_children.ToArray()) any |= t.gameObject.Broadcast(methodName, parameter);
			return any;
		}
		internal bool Send(string methodName, object value)
		{
			if (!activeInHierarchy) return false;
			bool any = false;
			foreach (Component c in m_components.ToArray())
				if (c is MonoBehaviour mb && Alive(mb) && MonoBehaviour.HasMessage(mb.GetType(), methodName, true))
				{
					any = true;
					mb.CallMessage(methodName, value, true);
				}
			return any;
		}

		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			foreach (GameObject go in EngineDriver.AllObjects())
			{
				if (!go.activeInHierarchy || go.name != parts[parts.Length - 1]) continue;
				Transform t = go.transform;
				bool ok = true;
				for (int i = parts.Length - 2; i >= 0 && ok; i--) { t = t.parent; ok = t != null && t.name == parts[i]; }
				if (ok && (!name.StartsWith("/") || t.parent == null)) return go;
			}
			return null;
		}
		public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
		public static GameObject FindGameObjectWithTag(string tag) { GameObject[] a = FindGameObjectsWithTag(tag); return a.Length > 0 ? a[0] : null; }
		/// <summary>
		/// A tag that is not defined gives an empty array in this stub, unlike Unity, which throws.
		/// </summary>
		public static GameObject[] FindGameObjectsWithTag(string tag)
		{
			List<GameObject> l = new List<GameObject>();
			foreach (GameObject go in EngineDriver.AllObjects()) if (go.activeInHierarchy && go.tag == tag) l.Add(go);
			return l.ToArray();
		}
	}

	public enum SendMessageOptions { RequireReceiver = 0, DontRequireReceiver = 1 }
}
