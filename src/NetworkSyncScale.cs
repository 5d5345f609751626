/*
 * Copies the server's local scale to clients. Start sends it once to all, and each ListenForPlayer
 * message with Enabled true resends it to that player. Both sends happen only on a server whose
 * networkView has an assigned view ID. ScaleSync applies it.
 */
using UnityEngine;

public class NetworkSyncScale : uLink.MonoBehaviour
{
    public void OnEnable()
    {
        Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    public void OnDisable()
    {
        Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    public void Start()
    {
        if (uLink.Network.isServerOrCellServer && (null != networkView) && (networkView.viewID != uLink.NetworkViewID.unassigned))
        {
            NetworkManager.RPC(networkView, "ScaleSync", uLink.RPCMode.All, transform.localScale);
        }
    }

    public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
    {
        if (Enabled && uLink.Network.isServerOrCellServer && (null != networkView) && (networkView.viewID != uLink.NetworkViewID.unassigned))
        {
            NetworkManager.RPC(networkView, "ScaleSync", Player.np, transform.localScale);
        }
    }

    [RPC]
    void ScaleSync(Vector3 scale)
    {
        // Applies the received scale directly, without checking the network role.
        transform.localScale = scale;
    }
}
