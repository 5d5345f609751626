/*
 * Three-value form of the event routing: AddListener and RemoveListener hand a pair of game object
 * and event-name hash to MessengerInternal, Broadcast runs the handler stored for that object and
 * name and then walks down through its children, and BroadcastToAllListeners runs every handler
 * MessengerInternal returns for the name.
 */
using System.Collections.Generic;

public static class Messenger<Type1, Type2, Type3>
{
	# region definition
	
	# region Public Methods
	
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}
	
	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1, Type2, Type3> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3, bool ignoreChildren = false)
	{
		var bSuccess = false;
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			// The stored delegate is tested with as, so a handler registered under this name with
			// a different argument list yields null and raises the exception below instead of a
			// cast failure.
			var callback = del as Callback<Type1, Type2, Type3>;
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			callback(ref Argument1, ref Argument2, ref Argument3);
			
			bSuccess = true;
		}
		
		if (ignoreChildren == false)
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				// Children are reached with ignoreChildren set to false, so grandchildren are
				// visited too; the parent's handler runs before any child's.
				Messenger<Type1, Type2, Type3>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1, ref Argument2, ref Argument3, false);
			}
		}
		
		return bSuccess;
	}
	
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1, ref Type2 Argument2, ref Type3 Argument3)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates)
		{
			for (var i = 0; i < numDelegates; i++)
			{
				// A direct cast is used here, so a handler with a mismatched signature throws
				// InvalidCastException rather than the message thrown in Broadcast.
				var callback = (Callback<Type1, Type2, Type3>)delegates[i];
				callback(ref Argument1, ref Argument2, ref Argument3);
			}

			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	
	# endregion
	
	# endregion
	
}
