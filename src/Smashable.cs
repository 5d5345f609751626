/*
 * Handles the network lifetime of a smashable object. Networked copies without a NetworkView are
 * destroyed after a short grace period. When the server destroys its copy, it tells connected
 * clients to destroy theirs. Offline destruction sends a tutorial message instead.
 */
using UnityEngine;
using System.Collections;

public class Smashable : uLink.MonoBehaviour
{
	int m_NullNetViewFrameCounter = 0;

	void OnEnable()
	{
		// The NetworkView check applies only to a connected client or a server; offline copies
		// skip it.
		if ((uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		    || (uLink.Network.isServerOrCellServer))
		{
			if (null == GetComponent<uLink.NetworkView>())
			{
				StartCoroutine(CheckForNullNetworkView());
			}
		}
	}

	void OnDestroy()
	{
		if (uLink.Network.isServerOrCellServer && networkView.viewID != uLink.NetworkViewID.unassigned)
		{
			// Only a server whose view has an assigned ID sends the destroy RPC to the other
			// peers.
			NetworkManager.RPC(networkView, "RPCClientDestroy", uLink.RPCMode.Others);
		}
		
		// This runs only when the object is neither on a connected client nor on a server, which
		// is the offline tutorial case.
		if ((!uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected)
		    && !uLink.Network.isServerOrCellServer)
		{
			Messenger.BroadcastToAllListeners("TutorialKilledSmashable");
		}
	}
	
	IEnumerator CheckForNullNetworkView()
	{
		while (null == GetComponent<uLink.NetworkView>())
		{
			m_NullNetViewFrameCounter++;

			// Some particular scenarios cause us to spawn Mod Robots before out NetworkView's Added RPC is broadcasted,
			// so wait a couple of frames to check for NULL
			const int MaxNullFrameCount = 3;
			// The counter reaches 3 on the third check, so the object is destroyed after waiting
			// two frames without a NetworkView.
			if (m_NullNetViewFrameCounter >= MaxNullFrameCount)
			{
				Debug.Log("Destroying Smashable due to null GetComponent<uLink.NetworkView>()");
				Destroy(gameObject);
				break;
			}
			yield return null;
		}
	}

	[RPC]
	protected void RPCClientDestroy()
	{
		// The RPC is acted on only by connected clients.
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			Destroy(gameObject);
		}
	}
}
