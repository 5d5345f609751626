// Stands in for UnityEngine.MonoBehaviour: the messages Unity calls by name (found by reflection, private and
// overridden ones included), coroutines and their yield instructions, Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public partial class MonoBehaviour : Behaviour
	{
		internal bool m_awoken, m_started, m_onEnabled;

		static readonly Dictionary<(Type, string, bool), MethodInfo> s_methods = new Dictionary<(Type, string, bool), MethodInfo>();
		// The most derived method of that name, private ones included. Messages the engine sends take no parameter
		// (Unity skips an `Update(float)`); SendMessage and by-name coroutines also take a one-parameter method.
		internal static MethodInfo FindMethod(Type type, string name, bool withArg)
		{
			lock (s_methods)
			{
				if (s_methods.TryGetValue((type, name, withArg), out MethodInfo found)) return found;
				for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
					foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (m.Name == name && m.GetParameters().Length <= (withArg ? 1 : 0) && !m.ContainsGenericParameters) { found = m; break; }
				s_methods[(type, name, withArg)] = found;
				return found;
			}
		}
		internal static bool HasMessage(Type type, string name, bool withArg = false) { return FindMethod(type, name, withArg) != null; }

		// Calls a message by name; an exception is logged, as Unity does, and the frame goes on.
		internal object CallMessage(string name, object arg, bool hasArg)
		{
			MethodInfo m = FindMethod(GetType(), name, hasArg);
			if (m == null) return null;
			ParameterInfo[] ps = m.GetParameters();
			object[] args = ps.Length == 0 ? null : new object[] { hasArg || !ps[0].ParameterType.IsValueType ? arg : Activator.CreateInstance(ps[0].ParameterType) };
			try
			{
				object r = m.Invoke(this, args);
				if (r is IEnumerator e && Alive(this)) return StartCoroutine(e);
				return r;
			}
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, this); }
			catch (ArgumentException ex) { Debug.LogException(ex, this); }
			return null;
		}

		internal void CallAwakeAndEnable()
		{
			if (!m_awoken) { m_awoken = true; CallMessage("Awake", null, false); }
			if (m_enabled && Alive(this) && gameObject.activeInHierarchy) CallEnable();
		}
		internal void CallEnable() { if (m_onEnabled) return; m_onEnabled = true; CallMessage("OnEnable", null, false); }
		internal void CallDisable() { if (!m_onEnabled) return; m_onEnabled = false; CallMessage("OnDisable", null, false); }

		public Coroutine StartCoroutine(IEnumerator routine) { return StartCoroutine(routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = FindMethod(GetType(), methodName, true);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator e = (IEnumerator)m.Invoke(this, m.GetParameters().Length == 0 ? null : new object[] { value });
			return StartCoroutine(e, methodName);
		}
		Coroutine StartCoroutine(IEnumerator routine, string name)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + gameObject.name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine { m_owner = this, m_routine = routine, m_name = name };
			EngineDriver.s_coroutines.Add(c);
			c.Step();
			return c;
		}
		public void StopCoroutine(string methodName) { foreach (Coroutine c in EngineDriver.s_coroutines) if (c.m_owner == this && c.m_name == methodName) c.m_done = true; }
		public void StopAllCoroutines() { foreach (Coroutine c in EngineDriver.s_coroutines) if (c.m_owner == this) c.m_done = true; }

		public void Invoke(string methodName, float time) { EngineDriver.s_invokes.Add(new EngineDriver.InvokeEntry { m_owner = this, m_name = methodName, m_time = Time.time + time, m_rate = -1f }); }
		public void InvokeRepeating(string methodName, float time, float repeatRate) { EngineDriver.s_invokes.Add(new EngineDriver.InvokeEntry { m_owner = this, m_name = methodName, m_time = Time.time + time, m_rate = repeatRate }); }
		public void CancelInvoke() { EngineDriver.s_invokes.RemoveAll(i => i.m_owner == this); }
		public void CancelInvoke(string methodName) { EngineDriver.s_invokes.RemoveAll(i => i.m_owner == this && i.m_name == methodName); }
		public bool IsInvoking(string methodName) { return EngineDriver.s_invokes.Exists(i => i.m_owner == this && i.m_name == methodName); }
	}

	public partial class YieldInstruction { }
	public abstract partial class CustomYieldInstruction : IEnumerator
	{
		public abstract bool keepWaiting { get; }
		public object Current { get { return null; } }
		public bool MoveNext() { return keepWaiting; }
		public void Reset() { }
	}
	public sealed partial class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}
	public sealed partial class WaitForEndOfFrame : YieldInstruction { }

	public sealed partial class Coroutine : YieldInstruction
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal string m_name;
		internal bool m_done;
		internal object m_wait;
		internal float m_resumeAt;
		internal int m_frame;

		internal void Step()
		{
			if (m_done) return;
			bool more;
			try { more = m_routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e, m_owner); more = false; }
			if (!more || !Object.Alive(m_owner))
			{
				m_done = true;
				// A coroutine waiting on this one (yield return StartCoroutine(...)) goes on at once, as in Unity.
				foreach (Coroutine c in EngineDriver.s_coroutines.ToArray()) if (c.m_wait == this && !c.m_done) c.Step();
				return;
			}
			object y = m_routine.Current;
			if (y is IEnumerator inner && !(y is CustomYieldInstruction)) y = m_owner.StartCoroutine(inner);
			if (y is WaitForSeconds w) m_resumeAt = Time.time + w.m_Seconds;
			m_wait = y;
			m_frame = Time.frameCount;
		}
		internal bool Ready(bool endOfFrame)
		{
			object w = m_wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (w is Coroutine c) return c.m_done;
			if (endOfFrame || Time.frameCount <= m_frame) return false;
			if (w is WaitForSeconds) return Time.time >= m_resumeAt;
			if (w is AsyncOperation a) return a.isDone;
			if (w is WWW www) return www.isDone;
			if (w is CustomYieldInstruction cy) return !cy.keepWaiting;
			return true;
		}
	}

	public partial class AsyncOperation : YieldInstruction
	{
		internal bool m_isDone;
		public bool isDone { get { return m_isDone; } }
		/// <summary>
		/// This stub reports only 0 or 1. Unity's progress also takes values in between while the
		/// operation runs.
		/// </summary>
		public float progress { get { return m_isDone ? 1f : 0f; } }
	}
}
