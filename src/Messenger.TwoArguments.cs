/*
 * Two-value form of the event routing, with the same add, remove and broadcast flow as the other
 * arities. MessageBoxListener registers IsMessageBoxOpen through it: the caller passes an ID and a
 * bool by reference, the handler on the box with the matching name writes its open state into the
 * bool, and the caller reads the answer from its own variable after Broadcast returns.
 */
using System.Collections.Generic;

public static class Messenger<Type1, Type2>
{
	# region definition

	# region Public Methods
	
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2> Handler)
	{
		// Example: AddListener(box, "IsMessageBoxOpen", handler) stores under box and the hash of
		// "IsMessageBoxOpen"; a broadcast with that name to box, or to any ancestor of box with
		// children included, reaches it.
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}
	
	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2)
	{
		return Messenger<Type1, Type2>.Broadcast(GameObject, EventName, ref Argument1, ref Argument2, false);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, bool IgnoreChildren)
	{
		var broadcastSuccessful = false;
		
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			var callback = del as Callback<Type1, Type2>;
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			// Because the arguments are by reference, when several objects in the subtree write
			// the same value, the last one visited decides what the caller sees.
			callback(ref Argument1, ref Argument2);
			
			broadcastSuccessful = true;
		}
		
		if (IgnoreChildren == false)
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				Messenger<Type1, Type2>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1, ref Argument2);
			}
		}

		return broadcastSuccessful;
	}

	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates)
		{
			for (var i = 0; i < numDelegates; i++)
			{
				var callback = (Callback<Type1, Type2>)delegates[i];
				callback(ref Argument1, ref Argument2);
			}

			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	
	# endregion
	
	# endregion
	
}
