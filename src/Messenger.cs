//================================================================================
//
// This Messenger class code is intended to provide similar functionality to the
// google code/trac UI event library: http://www.google.com/codesearch/p?hl=en#JbkxO1tqRG0/trunk/UnityLibrary/ui/uievent/UIMessenger.cs&q=UIMessenger.cs
//
// in particular, it hopes to simulate some of the useful functions of EventDelegate in the NGUI codebase.
//
// These event bus classes are intended to decouple observers of events from the direct effecting of immediate target GUIs/Game Objects.
// Instead they are intended to allow potentially many elements of a system to respond to the change in state of an object (such as a button).
//
// The EventDispatcher classes hope to be generic and re-useable for any system or message that can be identified with a simple string.  Using
// simple Delegates for references to the callback methods we should note incur excessive GC while maintaining some type safety.
//
// One of the primary goals of an event dispatcher system like this is to conceivably change the way many of the scripts in our game integrate / not have to in the first place by encapsulating their behaviour in a pub/sub methodology.
// One example may be a 'Donate' or 'Play Now' text element that may want to notify the touchscreen buttons for an event.  Theres also a menu system that may not currently support donation stuff
// that is showing menu options that will do something simply by themselves at a later point (i.e. purchasing flows).
//
//================================================================================

using System.Collections.Generic;

/// <summary>
/// Listeners are keyed by (GameObject, event name hash). A broadcast must use the same object and
/// name that the listener registered with.
/// </summary>
public static class Messenger
{
	# region definition
	
	# region Public Methods
	
	public static void AddListener(UnityEngine.GameObject GameObject, string EventName, Callback Handler)
	{
		// The name's GetHashCode is the key, so the exact same string must be used to add, remove
		// and broadcast.
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerAdding(key, Handler);
	}
	
	public static void RemoveListener(UnityEngine.GameObject GameObject, string EventName, Callback Handler)
	{
		var key = new System.Collections.Generic.KeyValuePair<UnityEngine.GameObject, int>(GameObject, EventName.GetHashCode());
		MessengerInternal.OnListenerRemoving(key, Handler);
	}
	
	// A listener without a GameObject is global: only BroadcastToAllListeners reaches it.
	public static void AddListener(string EventName, Callback Handler)
	{
		AddListener(null, EventName, Handler);
	}
	
	public static void RemoveListener(string EventName, Callback Handler)
	{
		RemoveListener(null, EventName, Handler);
	}
	
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName, bool ignoreChildren)
	{
		var broadcastSuccessful = false;
		MessengerInternal.GameObjectEvents events;
		System.Delegate del;
		// Only the listener registered on this exact object runs here. Children are handled by the
		// recursion below.
		if (MessengerInternal.s_EventRegistry.TryGetValue(GameObject, out events) && events.map.TryGetValue(EventName.GetHashCode(), out del))
		{			
			var callback = del as Callback;
			// A listener registered with another argument list fails the cast. It throws instead
			// of being skipped, and any children not yet visited get nothing.
			if (callback == null)
			{
				throw new System.Exception("Broadcasting message " + EventName + " but listeners have a different signature than the broadcaster.");
			}
			callback();
			
			broadcastSuccessful = true;
		}
		
		// The return value reflects only this object's own listener. Successes among the children
		// are not counted.
		if (null != GameObject && ignoreChildren == false )
		{
			var transform = GameObject.transform;
			for (var i = 0; i < transform.childCount; i++)
			{
				// The two-argument overload always recurses, so the whole subtree is visited depth
				// first.
				Broadcast(transform.GetChild(i).gameObject, EventName);
			}
		}

		return broadcastSuccessful;
	}
	
	/// <summary>
	/// This is a shortcut function to make unspecified broadcasting less copy/pasted around.
	/// </summary>
	public static bool Broadcast(UnityEngine.GameObject GameObject, string EventName)
	{
		return Broadcast(GameObject, EventName, false);
	}

	/// <summary>
	/// Broadcasts to all listeners, regardless of which game object the listener is attached to.
	/// Shouldn't do this often - typically where a menu needs to close everything and doesn't know what listeners might be in use.
	/// </summary>
	/// <returns><c>true</c>, if to all listeners was broadcast, <c>false</c> otherwise.</returns>
	/// <param name="EventName">Event name.</param>
	public static bool BroadcastToAllListeners(string EventName)
	{
		var broadcastSuccessful = false;
		System.Delegate[] delegates = null;
		// Only the first numDelegates entries are used. The array may be left null, meaning no
		// listener.
		var numDelegates = MessengerInternal.OnBroadcastToAll(EventName, ref delegates);
		if ( null != delegates )
		{
			for (var i = 0; i < numDelegates; i++)
			{
				// A direct cast, so a listener with a different signature throws
				// InvalidCastException here.
				var callback = (Callback)delegates[i];
				callback();
			}

			// True whenever an array came back, even if numDelegates is 0.
			broadcastSuccessful = true;
		}

		return broadcastSuccessful;
	}
	
	# endregion
	
	# endregion
	
}
