/*
 * When clicked, first toggles the given panel, then sends the configured method name to the target
 * component. Either step is skipped if its reference is missing.
 */
using UnityEngine;

public class UserPressedPlayAgain : MonoBehaviour 
{
	public string m_MethodToCall = string.Empty;
	public Component m_ScriptToCall;
	public UIPanel m_UIPanelToToggle;
	
	void ClickedPlay()
	{
		// toggle self first
		if( null != m_UIPanelToToggle )
		{
			m_UIPanelToToggle.SendMessage("OnToggle");
		}
		
		// call the method
		if( ( null != m_ScriptToCall ) && ( m_MethodToCall.Length > 0 ) )
		{
			m_ScriptToCall.SendMessage( m_MethodToCall );
		}
	}
}
