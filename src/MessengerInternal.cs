using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The registry behind Messenger and Messenger&lt;...&gt;: listeners keyed by (GameObject, event name hash).
/// Several listeners of one event on one object are combined into one delegate, called in the order
/// they were added. A listener added without a GameObject (a null key) is global: only
/// BroadcastToAllListeners reaches it.
/// </summary>
public static class MessengerInternal
{
	public class GameObjectEvents
	{
		public Dictionary<int, Delegate> map = new Dictionary<int, Delegate>();
	}

	public static Dictionary<GameObject, GameObjectEvents> s_EventRegistry = new Dictionary<GameObject, GameObjectEvents>();

	// The listeners registered without a GameObject.
	private static GameObjectEvents s_GlobalEvents = new GameObjectEvents();

	public static void OnListenerAdding(KeyValuePair<GameObject, int> key, Delegate listener)
	{
		if (listener == null)
		{
			return;
		}

		GameObjectEvents events;
		if (ReferenceEquals(key.Key, null))
		{
			events = s_GlobalEvents;
		}
		else if (!s_EventRegistry.TryGetValue(key.Key, out events))
		{
			events = new GameObjectEvents();
			s_EventRegistry.Add(key.Key, events);
		}

		Delegate current;
		if (events.map.TryGetValue(key.Value, out current) && current != null)
		{
			// One event on one object has one argument list. A second listener with another one
			// would make every later broadcast of the event fail.
			if (current.GetType() != listener.GetType())
			{
				throw new Exception(string.Format("Attempting to add listener with inconsistent signature for event {0} on {1}. Current listeners have type {2} and listener being added has type {3}",
					key.Value, ReferenceEquals(key.Key, null) ? "(global)" : key.Key.name, current.GetType().Name, listener.GetType().Name));
			}
			events.map[key.Value] = Delegate.Combine(current, listener);
		}
		else
		{
			events.map[key.Value] = listener;
		}
	}

	public static void OnListenerRemoving(KeyValuePair<GameObject, int> key, Delegate listener)
	{
		GameObjectEvents events;
		if (ReferenceEquals(key.Key, null))
		{
			events = s_GlobalEvents;
		}
		else if (!s_EventRegistry.TryGetValue(key.Key, out events))
		{
			return;
		}

		Delegate current;
		if (!events.map.TryGetValue(key.Value, out current))
		{
			return;
		}

		// Removing a listener that was never added (or another signature) leaves the rest alone.
		current = (current != null && listener != null && current.GetType() == listener.GetType()) ? Delegate.Remove(current, listener) : current;
		if (current == null)
		{
			events.map.Remove(key.Value);
			if (events.map.Count == 0 && events != s_GlobalEvents)
			{
				s_EventRegistry.Remove(key.Key);
			}
		}
		else
		{
			events.map[key.Value] = current;
		}
	}

	/// <summary>
	/// Gathers the listeners of EventName on every object, and the global ones, into a new array.
	/// Returns how many there are; the array stays null when there are none.
	/// </summary>
	public static int OnBroadcastToAll(string EventName, ref Delegate[] delegates)
	{
		var hash = EventName.GetHashCode();
		List<Delegate> found = null;
		Delegate del;
		foreach (var events in s_EventRegistry.Values)
		{
			if (events.map.TryGetValue(hash, out del) && del != null)
			{
				(found ?? (found = new List<Delegate>())).Add(del);
			}
		}
		if (s_GlobalEvents.map.TryGetValue(hash, out del) && del != null)
		{
			(found ?? (found = new List<Delegate>())).Add(del);
		}

		if (found == null)
		{
			return 0;
		}
		delegates = found.ToArray();
		return delegates.Length;
	}
}
