using UnityEngine;
using ENDGames;

/// <summary>
/// Opens the send-request panel with a fixed request type, either directly or through a broadcast.
/// </summary>
public class PanelForgeCurrencies : MonoBehaviour
{
	public UIPanel m_SendRequestMenu;
	public UIPanelManager m_PanelManager;
	
	#region Request Forge Elements
	
	private void RequestForgeElement()
	{
        this.OpenSendRequestMenu((int)Constants.Requests.ForgeElementReqeust);
	}
	
	private void OpenSendRequestMenu(int requestType)
	{
		// If we are able, bring in the send a request panel, and specify type of request.
		if (m_SendRequestMenu != null && m_PanelManager != null)
		{	
			m_PanelManager.BringIn(m_SendRequestMenu, UIPanelManager.MENU_DIRECTION.Auto);
			Messenger<int>.BroadcastToAllListeners("SetSendRequestType", ref requestType);
		}
		else // Otherwise just send that message and assume something else will bring in the send a request panel.
		{
			Messenger<int>.BroadcastToAllListeners(MsgKeys.OpenSendRequestMenu, ref requestType);
		}
	}

    #endregion
    
}
