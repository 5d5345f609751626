/*
 * Ends the match when this object's energy pool is depleted. The depletion message is acted on
 * only when it names this object, and a shared IsGameOver query stops a second ending. A server or
 * cell server tells other peers through the GameOverTriggered RPC. Any peer that is not a
 * connected client then announces the winning team and asks for the match to end. Connected
 * clients only rebroadcast the RPC locally as KillGameOverTriggered.
 */
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

public class KillGameOver : uLink.MonoBehaviour
{
    /// <summary>
    /// Passed by reference to NotifyWinningTeam listeners, so a listener can change the stored
    /// value.
    /// </summary>
    public int m_WinningTeam = -1;
    private void OnEnable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnDying);
    }

    private void OnDisable()
    {
        Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnDying);
    }
    private void OnDying(ref GameObject Self, ref GameObject HighestDamager, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject)
    {
        // The message can carry a different Self, so depletions of other objects are ignored here.
        if (gameObject != Self)
            return;
        bool isGameOver = false;
        // Listeners set the flag by reference; if none answer, it stays false and the match counts
        // as still running.
        Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref isGameOver);
        if (isGameOver)
        {
            if (!Network.isClient ||
                Network.status != NetworkStatus.Connected)
                Utilities.LogDate("KillGameOver - " + gameObject.name + " was destroyed but game was already over!");
            return;
        }
        if (Network.isServerOrCellServer && null != networkView)
            NetworkManager.RPC(networkView, "GameOverTriggered", uLink.RPCMode.Others);

        // Connected clients stop here, while servers and peers that are not connected end the
        // match locally.
        if (!Network.isClient ||
            Network.status != NetworkStatus.Connected)
        {
            Utilities.LogDate("KillGameOver - " + gameObject.name + " was destroyed so game is over!");
            Messenger<int>.BroadcastToAllListeners("NotifyWinningTeam", ref m_WinningTeam);
            Messenger.BroadcastToAllListeners("RequestEndMatch");
        }
    }

    [RPC]
    private void GameOverTriggered()
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            GameObject self = gameObject;
            Messenger<GameObject>.BroadcastToAllListeners("KillGameOverTriggered", ref self);
        }
    }
}
