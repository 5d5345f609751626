/*
 * Button handler that broadcasts the next team POI move request.
 */
using UnityEngine;

public class PanelRespawn : MonoBehaviour
{

	public void OnNextTeamPOI()
	{
		Messenger.BroadcastToAllListeners(MsgKeys.RequestMoveNextTeamPOI);
	}
	
}
