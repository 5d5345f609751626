/*
 * Four-value form of the same event routing: handlers are stored under a pair of game object and
 * event-name hash, and broadcasts pass all four values by reference so handlers can write results
 * back. MessageBoxListener registers its MessageBox handler through this class, taking the box ID,
 * the invoking script and the accept and cancel method names. RemoveListener builds the same key
 * as AddListener, so it must be given the same object and name.
 */
using System.Collections.Generic;

public static class Messenger<Type1, Type2, Type3, Type4>
{
	# region definition

	# region Public Methods

	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}
	
	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3, Type4> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4, bool ignoreChildren = false)
	{
		var bSuccess = false;
		
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		// Both lookups must succeed: the object needs a registry entry and that entry needs the
		// name's hash; otherwise nothing runs on this object and bSuccess stays false, though the
		// children are still visited.
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			var callback = del as Callback<Type1, Type2, Type3, Type4>;
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
			
			bSuccess = true;
		}
		
		if (ignoreChildren == false)
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				Messenger<Type1, Type2, Type3, Type4>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, ref Argument4, false);
			}
		}
		
		// The result reflects only this object's own handler; the results of the recursive calls
		// for children are discarded, so a handler found only on a child still returns false.
		return bSuccess;
	}
	
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, ref Type4 Argument4)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates)
		{
			for (var i = 0; i < numDelegates; i++)
			{
				var callback = (Callback<Type1, Type2, Type3, Type4>)delegates[i];
				callback(ref Argument1, ref Argument2, ref Argument3, ref Argument4);
			}

			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	# endregion

	# endregion

}
