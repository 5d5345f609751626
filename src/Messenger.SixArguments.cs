/*
 * Routes six-argument events to callbacks stored in MessengerInternal's registry, keyed by a
 * GameObject plus the hash code of an event name. AddListener and RemoveListener build that same
 * key pair and pass the handler to MessengerInternal. Broadcast looks up the object's entry and
 * calls the stored delegate with all six arguments by reference, so a callback can change the
 * caller's values, then repeats the lookup on each child. BroadcastToAllListeners skips the object
 * lookup and calls the delegates MessengerInternal returns for the name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Messenger<Type1, Type2, Type3, Type4, Type5, Type6>
{
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5, Type6> Handler)
	{
		// The key holds only the event name's hash code, so two names with equal hash codes share
		// one entry. A null EventName throws here.
		KeyValuePair<UnityEngine.GameObject, int> gameObject = new KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(gameObject, Handler);
	}

	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5, Type6> Handler)
	{
		KeyValuePair<UnityEngine.GameObject, int> gameObject = new KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(gameObject, Handler);
	}

	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5, ref Type6 Argument6, bool ignoreChildren)
	{
		bool bSuccess = false;
		MessengerInternal.GameObjectEvents events;
		Delegate del;
		// Both lookups must succeed. An unknown object or name is not an error; it only leaves
		// bSuccess false.
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{
			Callback<Type1, Type2, Type3, Type4, Type5, Type6> callback = del as Callback<Type1, Type2, Type3, Type4, Type5, Type6>;
			// The as cast gives null when the listener was stored with another delegate type, for
			// example a five-argument callback.
			if (callback == null)
			{
				throw new Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5, ref Argument6);
			bSuccess = true;
		}
		if (!ignoreChildren)
		{
			Transform transform = GameObject.transform;
			for (int i = 0; i < transform.childCount; i++)
			{
				// This call goes through the overload that passes ignoreChildren false, so the
				// whole subtree is visited depth first. The children's results are discarded, so
				// the return value reports only the starting object.
				Messenger<Type1, Type2, Type3, Type4, Type5, Type6>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5, ref Argument6);
			}
		}
		return bSuccess;
	}

	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5, ref Type6 Argument6)
	{
		// Children are included by default.
		return Messenger<Type1, Type2, Type3, Type4, Type5, Type6>.Broadcast(GameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5, ref Argument6, false);
	}

	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5, ref Type6 Argument6)
	{
		bool broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		// Only the first numDelegates entries are invoked. The result is true whenever an array comes back,
		// even if numDelegates is zero.
		int numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if (delegates != null)
		{
			// Each delegate is cast with as, so each one must match this six-argument signature.
			for (int i = 0; i < numDelegates; i++)
			{
				(delegates[i] as Callback<Type1, Type2, Type3, Type4, Type5, Type6>)(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5, ref Argument6);
			}
			broadcastSuccessful = true;
		}
		return broadcastSuccessful;
	}
}
