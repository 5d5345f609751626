/*
 * Single-value form of the event routing, with the broadcast split into two overloads: the short
 * one includes children, the long one lets the caller skip them. MessageBoxListener broadcasts
 * MessageBoxPanelChange through it with a bool telling whether its panel came in or was dismissed.
 */
using System.Collections.Generic;

public static class Messenger<Type1>
{
	# region definition

	# region Public Methods
	
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}

	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback<Type1> Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}

	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1)
	{
		return Messenger<Type1>.Broadcast(GameObject, EventName, ref Argument1, false);
	}

	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, ref Type1 Argument1, bool IgnoreChildren)
	{
		var bSuccess = false;
		
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			var callback = del as Callback<Type1>;
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			callback(ref Argument1);
			
			bSuccess = true;
		}
		
		if (IgnoreChildren == false)
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				// Recursion goes through the short overload, which passes false, so once children
				// are included the whole subtree below is visited at any depth.
				Messenger<Type1>.Broadcast(transform.GetChild(i).gameObject, EventName, ref Argument1);
			}
		}

		return bSuccess;
	}
	
	public static bool BroadcastToAllListeners(string EventName, ref Type1 Argument1)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		// MessengerInternal fills delegates and returns how many entries to use; only the first
		// numDelegates are called, in array order, each seeing the value left by the one before.
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates)
		{
			for (var i = 0; i < numDelegates; i++)
			{
				var callback = (Callback<Type1>)delegates[i];
				callback(ref Argument1);
			}

			// True whenever an array came back, even if numDelegates is zero.
			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	
	# endregion
	
	# endregion
	
}
