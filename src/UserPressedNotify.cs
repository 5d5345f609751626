/*
 * When pressed, broadcasts whether match notification is on, taken as the toggle button's state
 * number being above zero.
 */
using UnityEngine;

public class UserPressedNotify : MonoBehaviour 
{
  	// Cached vars.
  	UIStateToggleBtn m_Button;
	
	
	public void Awake()
	{  
		// Cache vars.
		m_Button = GetComponent<UIStateToggleBtn>();
	}
	
	
	public void OnPress()
	{
		// This relies on Awake having found a toggle button on the same object.
		bool state = m_Button.StateNum > 0;
		Messenger<bool>.BroadcastToAllListeners("SetNotifyMatch", ref state);
	}
}
