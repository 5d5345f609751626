/*
 * Plays start, loop and stop effects on a ship when its killing spree begins or ends. Clients get
 * the owner's network view ID by RPC, look up that player's ship and send the begin or end message
 * to that ship alone, so that ship's own handler plays the effects. A spree also ends when the
 * spawnable this component sits on is destroyed. The m_IsOnKillingSpree flag makes a repeated
 * begin or end message do nothing.
 */
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

[RequireComponent(typeof(Spawnable))]
public class KillingSpreeHandler : uLink.MonoBehaviour
{
    public BasicEffect m_KillingSpreeStartEffect;
    public BasicEffect m_KillingSpreeStopEffect;
    public BasicEffect m_KillingSpreeEffect;

    /// <summary>
    /// Guards the effects: the loop instance starts only while this is false and stops only while
    /// it is true.
    /// </summary>
    private bool m_IsOnKillingSpree = false;
    private BasicEffect m_KillingSpreeEffectInstance = null;

    public void OnEnable()
    {
        Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.AddListener(gameObject, "KillingSpreeEnded", OnKillingSpreeEnded);
        Messenger.AddListener(gameObject, "KillingSpreeBegun", OnKillingSpreeBegun);
    }
    public void OnDisable()
    {
        Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.RemoveListener(gameObject, "KillingSpreeEnded", OnKillingSpreeEnded);
        Messenger.RemoveListener(gameObject, "KillingSpreeBegun", OnKillingSpreeBegun);
    }
    
    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
    {
        // Instance IDs are compared so that only this object's own destruction ends its spree.
        if(null != Spawnable && Spawnable.GetInstanceID() == gameObject.GetInstanceID())
            OnKillingSpreeEnded();
    }

    [RPC]
    private void RPCOnKillingSpreeEnded(uLink.NetworkViewID KillingSpreeOwnerNetworkViewID)
    {
        // The player lookup needs the local network object, and without it the RPC is dropped.
        if (!Network.isClient || Network.status != NetworkStatus.Connected || null == NetworkObject.sm_Self)
            return;

        PlayerNode enderNode = NetworkObject.sm_Self.GetPlayerNodeFromID(KillingSpreeOwnerNetworkViewID);
        if(null != enderNode)
        {
            GameObject shipInstance = enderNode.m_SpawnedObject.m_ShipInstance.gameObject;
            if(null != shipInstance)
                Messenger.Broadcast(shipInstance, "KillingSpreeEnded");
        }
    }
    private void OnKillingSpreeEnded()
    {
        if(m_IsOnKillingSpree)
        {
            // The stop effect is played once and its instance is not kept.
            BasicEffect.PlayEffect(gameObject, m_KillingSpreeStopEffect, null, false, -2, false);
            BasicEffect.StopEffect(ref m_KillingSpreeEffectInstance);
            
            m_IsOnKillingSpree = false;
        }
    }

    [RPC]
    private void RPCOnKillingSpreeBegun(uLink.NetworkViewID KillingSpreeOwnerNetworkViewID)
    {
        if (!Network.isClient || Network.status != NetworkStatus.Connected || null == NetworkObject.sm_Self)
            return;

        PlayerNode starterNode = NetworkObject.sm_Self.GetPlayerNodeFromID(KillingSpreeOwnerNetworkViewID);
        if (null != starterNode)
        {
            GameObject shipInstance = starterNode.m_SpawnedObject.m_ShipInstance.gameObject;
            if (null != shipInstance)
                Messenger.Broadcast(shipInstance, "KillingSpreeBegun");
        }
    }
    private void OnKillingSpreeBegun()
    {
        if(!m_IsOnKillingSpree)
        {
            BasicEffect.PlayEffect(gameObject, m_KillingSpreeStartEffect, null, false, -2, false);
            // Only the looping effect's instance is stored, so OnKillingSpreeEnded can stop it
            // later.
            m_KillingSpreeEffectInstance = BasicEffect.PlayEffect(gameObject, m_KillingSpreeEffect, null, false, -2, false);

            m_IsOnKillingSpree = true;
        }
    }
}
