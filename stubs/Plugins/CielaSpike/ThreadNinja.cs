// Stand-in for the CielaSpike "Thread Ninja" Unity asset: a coroutine started with
// StartCoroutineAsync runs on a background thread; yielding Ninja.JumpToUnity moves it onto the
// main thread's coroutine (stepped by the engine each frame), Ninja.JumpBack moves it back.
using System;
using System.Collections;
using System.Threading;
using UnityEngine;

namespace CielaSpike
{
	public enum TaskState
	{
		Running,
		Done,
		Error
	}

	public static class Ninja
	{
		public static readonly object JumpBack = new object();
		public static readonly object JumpToUnity = new object();
	}

	public static class ThreadNinjaMonoBehaviourExtensions
	{
		/// <summary>
		/// Starts routine on a background thread; the returned coroutine ends when routine does.
		/// </summary>
		public static Coroutine StartCoroutineAsync(this MonoBehaviour behaviour, IEnumerator routine, out Task task)
		{
			task = new Task(routine);
			return behaviour.StartCoroutine(task);
		}
	}

	/// <summary>
	/// The engine steps this like any coroutine. While a background thread owns the routine it
	/// yields null (waits a frame); otherwise it steps the routine on the main thread.
	/// </summary>
	public sealed class Task : IEnumerator
	{
		readonly IEnumerator m_Routine;
		bool m_Started;
		bool m_InBackground;
		int m_State = (int)TaskState.Running;
		object m_Current;

		public Task(IEnumerator routine)
		{
			m_Routine = routine;
		}

		public TaskState State
		{
			get { return (TaskState)Volatile.Read(ref m_State); }
		}

		public object Current
		{
			get { return m_Current; }
		}

		public void Reset()
		{
			throw new NotSupportedException();
		}

		public bool MoveNext()
		{
			if (!m_Started)
			{
				m_Started = true;
				GoBackground();
			}

			m_Current = null;
			if (Volatile.Read(ref m_InBackground))
			{
				return true;
			}

			while (State == TaskState.Running)
			{
				object yielded;
				if (!Step(out yielded))
				{
					return false;
				}
				if (yielded == Ninja.JumpToUnity)
				{
					continue;
				}
				if (yielded == Ninja.JumpBack)
				{
					GoBackground();
					return true;
				}
				m_Current = yielded;
				return true;
			}
			return false;
		}

		void GoBackground()
		{
			Volatile.Write(ref m_InBackground, true);
			Thread thread = new Thread(RunBackground);
			thread.IsBackground = true;
			thread.Name = "Thread Ninja";
			thread.Start();
		}

		void RunBackground()
		{
			object yielded;
			while (Step(out yielded) && yielded != Ninja.JumpToUnity)
			{
				// Other yields have no frame to wait for off the main thread: a short pause.
				if (yielded != Ninja.JumpBack)
				{
					Thread.Sleep(1);
				}
			}
			Volatile.Write(ref m_InBackground, false);
		}

		bool Step(out object yielded)
		{
			yielded = null;
			try
			{
				if (!m_Routine.MoveNext())
				{
					Volatile.Write(ref m_State, (int)TaskState.Done);
					return false;
				}
				yielded = m_Routine.Current;
				return true;
			}
			catch (Exception e)
			{
				Volatile.Write(ref m_State, (int)TaskState.Error);
				Debug.LogError("[Thread Ninja] " + e);
				return false;
			}
		}
	}
}
