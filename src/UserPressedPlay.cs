/*
 * When clicked, sends a configured method name to a target component. It also treats Enter or
 * Return pressed anywhere in the scene as a release on its own button.
 */
using UnityEngine;

public class UserPressedPlay : MonoBehaviour {

	public UITextField m_HandleText;
	public string m_MethodToCall = string.Empty;
	public Component m_ScriptToCall;
	public int m_MaxNameLength = 32;
	
	private string m_Name;
	
	void ClickedPlay()
	{
		// Nothing is sent unless both a target and a non-empty method name are set.
		if( ( null != m_ScriptToCall ) && ( m_MethodToCall.Length > 0 ) )
		{
			m_ScriptToCall.SendMessage( m_MethodToCall );
		}
	}
	
	void OnGUI()
	{
		// there is a delay in event capture
		// capture this key at the scene level
		if( Event.current.type == EventType.KeyDown 
		 && ( Event.current.character == '\n' || Event.current.character == '\r' ) )
		{
			UIButton UIButton = GetComponent<UIButton>();
			if(null != UIButton)
			{
				// Sends a release event to the button so that it acts as if clicked.
				UIButton.OnInput( new POINTER_INFO() { evt = POINTER_INFO.INPUT_EVENT.RELEASE } );
			}
		}
	}
}
