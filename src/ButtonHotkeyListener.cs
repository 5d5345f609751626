/*
 * Lets a key press activate a visible button, with a priority deciding which button wins when
 * several listen for the same key. In Update, each visible listener that sees its key go down
 * broadcasts its priority unless something at or above it was already heard this frame, and every
 * listener keeps the highest priority heard. In LateUpdate, the visible listener whose priority
 * equals that highest activates, then each resets to -1.
 */
using UnityEngine;

public class ButtonHotkeyListener : MonoBehaviour
{
	public KeyCode m_HotKey = KeyCode.Escape;
	public int m_PriorityIndex = 0;
	public string methodToCallOverride;

	protected UIButton m_MyButton;
	protected int m_HighestPriority = -1;



	//-------------------------------------------------------------------------
	void Awake()
	{
		m_MyButton = GetComponent<UIButton>();
	}


	//-------------------------------------------------------------------------
	void OnEnable()
	{
		Messenger<KeyCode, int>.AddListener( gameObject, "HotKeyAttempted", OnHotKeyAttempted );
	}


	//-------------------------------------------------------------------------
	void OnDisable()
	{
		Messenger<KeyCode, int>.RemoveListener( gameObject, "HotKeyAttempted", OnHotKeyAttempted );
	}


	//-------------------------------------------------------------------------
	void Update()
	{
		CheckForHotkeyAttempt();
	}


	//-------------------------------------------------------------------------
	void LateUpdate()
	{
		if ( m_HighestPriority == m_PriorityIndex && null != GetComponent<Renderer>() && GetComponent<Renderer>().isVisible == true )
		{
			ActivateButton();
		}

		// Reset every frame so a priority only counts in the frame it was broadcast.
		m_HighestPriority = -1;
	}


	//-------------------------------------------------------------------------
	void OnHotKeyAttempted( ref KeyCode Key, ref int PriorityIndex )
	{
		if ( Key == m_HotKey )
		{
			if ( PriorityIndex > m_HighestPriority )
			{
				m_HighestPriority = PriorityIndex;
			}
		}
	}


	//-------------------------------------------------------------------------
	void CheckForHotkeyAttempt()
	{
		if ( null != GetComponent<Renderer>() && GetComponent<Renderer>().isVisible == true )
		{
			if ( Input.GetKeyDown( m_HotKey ) )
			{
				// Example: buttons with priorities 0 and 2 on Escape; whichever goes first, both
				// end with highest 2, so only the priority-2 button activates. Two buttons with
				// equal priority would both activate.
				if ( m_HighestPriority < m_PriorityIndex )
				{
					Messenger<KeyCode, int>.BroadcastToAllListeners( "HotKeyAttempted", ref m_HotKey, ref m_PriorityIndex );
				}
			}
		}
	}


	//-------------------------------------------------------------------------
	void ActivateButton()
	{
		if ( null != m_MyButton )
		{

			// A non-empty override calls that method by name on the button's target script with no
			// delay; otherwise a made-up touchpad tap is fed to the button's input.
			if ( methodToCallOverride != null && methodToCallOverride.Length > 0 )
			{
				m_MyButton.scriptWithMethodToInvoke.Invoke( methodToCallOverride, 0.0F );
			}
			else
			{
				POINTER_INFO pointerState = new POINTER_INFO();
				pointerState.Reset( 0 );
				pointerState.evt = POINTER_INFO.INPUT_EVENT.TAP;
				pointerState.type = POINTER_INFO.POINTER_TYPE.TOUCHPAD;
				pointerState.isTap = true;
				m_MyButton.OnInput( pointerState );
			}
		}
	}
}
