using System;
using UnityEngine;

[RequireComponent(typeof(UIButton))]
public class ButtonControl : MonoBehaviour
{
	[Serializable]
	public class InputEvent
	{
		// type of event that needs to occur to invoke method
		public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
		
		// object that contains method to be invoked
		public MonoBehaviour scriptWithMethodToInvoke;
		
		// method name to invoke
		public string methodToInvoke            = string.Empty;
		
		// optional sound to play
		public AudioSource soundOnEvent;
		
		// delay before method is invoked
		public float methodInvokeDelay;
	}
			
	// array of input events
	public InputEvent[] _events;
		
	// the button
	protected UIButton _button;
	/// <summary>
	/// Set on PRESS. A later release, tap or release-off produces a single RELEASE only if a press
	/// came first.
	/// </summary>
	protected bool _pressed;

	void Awake()
	{
		_button = GetComponent(typeof(UIButton)) as UIButton;
		_button.AddInputDelegate( InputDelegate );
	}
	
	void InputDelegate(ref POINTER_INFO info)
	{
		
		// These frequent events never reach ProcessEvent.
		if( info.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE ||
			info.evt == POINTER_INFO.INPUT_EVENT.MOVE      ||
			info.evt == POINTER_INFO.INPUT_EVENT.DRAG )
		{
			return;
		}

		bool doTap = false;
		
		switch( info.evt )
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
				_pressed = true;
				break;
			
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
				if( _pressed )
				{
					_pressed = false;
					doTap = true;
				}
				break;
		}

		if( doTap )
		{
			// TAP and RELEASE_OFF also end up here, so RELEASE handlers run once per press.
			ProcessEvent(POINTER_INFO.INPUT_EVENT.RELEASE);
		}

		// RELEASE was already sent above, or dropped because no press came before it. TAP and
		// RELEASE_OFF also fire their own handlers.
		if( info.evt != POINTER_INFO.INPUT_EVENT.RELEASE )
		{
			ProcessEvent(info.evt);
		}
	}
	
	// used to check for all events specified in the inspector
	protected void ProcessEvent( POINTER_INFO.INPUT_EVENT type )
	{
		// check event list for specified type of execution
		foreach( InputEvent evt in _events )
		{
			if( evt.whenToInvoke == type && evt.scriptWithMethodToInvoke != null )
			{
				if( evt.soundOnEvent != null )
				{
					evt.soundOnEvent.PlayOneShot( evt.soundOnEvent.clip, AudioListener.volume );
				}
				
				evt.scriptWithMethodToInvoke.Invoke( evt.methodToInvoke, evt.methodInvokeDelay );
			}
		}
	}
}
