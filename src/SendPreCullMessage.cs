/*
 * Broadcasts the configured message to all listeners each time Unity calls OnPreCull, before the
 * camera on this object culls.
 */
using UnityEngine;

public class SendPreCullMessage : MonoBehaviour 
{
    public string m_MessageToSend;

	void OnPreCull()
	{
		Messenger.BroadcastToAllListeners(m_MessageToSend);
	}
}
