/*
 * Routes events that carry five values, passed by reference, to handlers keyed by a game object
 * together with the hash code of an event name, and hands registration and removal to
 * MessengerInternal. Broadcast runs the handler stored on one object and then repeats on each
 * child, depth first, so every handler in the subtree sees, and can change, the same five caller
 * variables. BroadcastToAllListeners asks MessengerInternal for every handler under the name,
 * whatever object it sits on. Handlers must be added with this same five-type signature, or
 * Broadcast throws.
 */
using System.Collections.Generic;

public static class Messenger<Type1, Type2, Type3, Type4, Type5>
{
	# region definition

	# region Public Methods
	
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5> Handler)
	{
		// The name is reduced to its hash code here, and Broadcast looks up the same hash, so
		// adding and broadcasting must use the exact same string.
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}
	
	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4, Type5> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5, bool ignoreChildren = false)
	{
		var bSuccess = false;
		
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			var callback = del as Callback<Type1, Type2, Type3, Type4, Type5>;
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			// Arguments go by reference, so a change a handler makes is seen by the caller and by
			// every child reached after this one.
			callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5);
			
			bSuccess = true;
		}
		
		if (ignoreChildren == false)
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				Messenger<Type1, Type2, Type3, Type4, Type5>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5, false);
			}
		}

		return bSuccess;
	}
	
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, ref Type5 Argument5)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates)
		{
			for (var i = 0; i < numDelegates; i++)
			{
				var callback = (Callback<Type1, Type2, Type3, Type4, Type5>)delegates[i];
				callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4, ref Argument5);
			}

			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	
	# endregion

	# endregion

}
