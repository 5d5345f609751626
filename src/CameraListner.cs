/*
 * Lets a key hide and restore everything the camera renders, and tells the custom cursor handler
 * about each change. m_default holds whether normal rendering is on. Toggling swaps the culling
 * mask between 0 and the mask saved in Start, then broadcasts the new state.
 * m_CustomCursorDisabled remembers when the cursor was turned off, so OnDestroy can turn it back
 * on.
 */
using UnityEngine;

public class CameraListner : MonoBehaviour
{
	public string m_ToggleUIAxisName = "Toggle UI";
	public bool m_AllowToggleUI = true;
	public bool m_DevsCanToggleUI = true;
	public bool m_WorksWhileChatting = false;
	
	private Camera m_Camera;
	private bool m_default = true;
	private int m_CameraDefaultCulling;
	
	private bool m_CustomCursorDisabled = false;
	
	public void Start()
	{
		m_Camera = this.GetComponent<Camera>();
		if(null != m_Camera)
		{
			m_CameraDefaultCulling = m_Camera.cullingMask;
			
			if(m_AllowToggleUI)
			{
				Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref m_default);
				// m_default is passed by ref, so the flag is taken from it after the listeners
				// have run.
				m_CustomCursorDisabled = !m_default;
			}
		}
	}
	
	public void OnDestroy()
	{
		//if we are destoyed while the custom cursor is disabled, re-enable it
		if(m_CustomCursorDisabled)
		{
			bool enable = true;
			Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref enable);
			m_CustomCursorDisabled = false;
		}
	}

	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "ToggleUIRender", OnToggleUIRender);
		Messenger<bool>.AddListener(gameObject, "IsUIRendering", OnIsUIRendering);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "ToggleUIRender", OnToggleUIRender);
		Messenger<bool>.RemoveListener(gameObject, "IsUIRendering", OnIsUIRendering);
	}
	
	public void Update()
	{
		
		if(!m_WorksWhileChatting)
		{
			// While a chat input reports typing, the key check is skipped entirely.
			bool IsChatting = false;
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref IsChatting);
	
			// this is unconventional, but is nessecary for the performance required for regular input listening
			if(IsChatting)
				return;
		}
		
		if(InputAdapter.GetKeyDown(Constants.KeyBindID.KeyToggleUI))
			OnToggleUIRender();
	}
	
	private void OnToggleUIRender()
	{
		if(null == m_Camera)
			return;
		
		// Toggling is permitted when it is allowed here, or when m_DevsCanToggleUI is set and
		// GlobalSettings.IsDev holds.
		if((m_AllowToggleUI || (m_DevsCanToggleUI && GlobalSettings.IsDev)) //allow for toggling per trademark, or the metagame client
		&& null != m_Camera)
		{
			m_default = !m_default;
			
			if(!m_default)
			{
				m_Camera.cullingMask = 0;
			}
			else
			{
				m_Camera.cullingMask = m_CameraDefaultCulling;
			}
			
			Messenger<bool>.BroadcastToAllListeners("EnableCustomCursor", ref m_default);
			m_CustomCursorDisabled = !m_default;
		}
	}
	
	private void OnIsUIRendering(ref bool isUIRendering)
	{
		isUIRendering = m_default;
	}
}
