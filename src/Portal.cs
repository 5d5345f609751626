/*
 * Teleports objects between linked portals fired by the same player. A collision on the server or
 * offline runs HandleCollision, which finds a partner through the "FetchPortals" broadcast, moves
 * the object with DoTeleport and spends charges on both portals. The server then sends RPCPortal
 * so connected clients replay the move and its effects. Portals share recharge timing through
 * UpdateTimeLastUsed and keep their particle emitters in step through CheckActiveEffects, which
 * runs again whenever any portal is destroyed.
 */
using UnityEngine;
using uLink;
using System.Collections.Generic;
using MonoBehaviour = uLink.MonoBehaviour;
using NetworkView = uLink.NetworkView;
using Network = uLink.Network;
using NetworkViewID = uLink.NetworkViewID;
using NetworkStatus = uLink.NetworkStatus;
using RPCMode = uLink.RPCMode;

public class Portal : MonoBehaviour
{
    /// <summary>
    /// A value of zero or below never counts down in CheckCharges, so the default of -1 gives
    /// unlimited uses.
    /// </summary>
    public int m_NumUses = -1;
    public Projectile m_Projectile;
    public BasicEffect m_StartTeleportEffect;
    public BasicEffect m_EndTeleportEffect;
    public BasicEffect m_PortalDestroyEffect;
    public float m_ActivationDuration = 1.0f;
    public bool m_RequireRechargeOnSpawn = true;
    public float m_RechargeDuration;
    public bool m_TeammatesOnly;
    public Collider[] m_Colliders = new Collider[0];
    public Collider m_PrimaryCollider;
    public ParticleEmitter[] m_ActiveEffects = new ParticleEmitter[0];
    protected int m_UsesRemaining;
    protected float m_TimeActivated;

    protected NetworkView m_NetworkView = null;
    /// <summary>
    /// Maps each object that has just arrived through this portal to its arrival time, so that its
    /// first collision here can be ignored.
    /// </summary>
    protected Dictionary<GameObject, float> m_IncomingObjs = new Dictionary<GameObject, float>();
    protected float m_TimeLastUsed = 0;

    void Awake()
    {
        if(null != m_Projectile)
        {
            // The network view is taken from the owning projectile first, then from the nearest
            // parent.
            m_NetworkView = m_Projectile.networkView;
        }
        if(null == m_NetworkView)
        {
            m_NetworkView = Utilities.GetComponentInParents<NetworkView>(gameObject);
        }

        if(Network.isServerOrCellServer)
        {
            // Emptying the array turns EnableActiveEffects into a no-op on the server.
            m_ActiveEffects = new ParticleEmitter[0]; // Not necessary on server
        }
        
        Init();
    }

    void PoolAwake()
    {
        // Resets state when a pooled instance is reused, because Awake does not run again.
        Init();
    }

    void Init()
    {
        m_UsesRemaining = m_NumUses;
        m_IncomingObjs.Clear();
        m_TimeActivated = Time.time;
        // With the recharge required, the portal waits the full recharge before first use;
        // otherwise the last use is backdated. Example: time 10 with a recharge of 3 gives 10,
        // usable at 13, or 7, usable at once.
        m_TimeLastUsed = m_RequireRechargeOnSpawn ? m_TimeActivated : m_TimeActivated - m_RechargeDuration;
        
        // Disable all colliders initially
        foreach(Collider col in m_Colliders)
        {
            col.enabled = false;
        }

        EnableActiveEffects(false);
    }

    void OnEnable()
    {
        Messenger<PlayerNode, Portal, Portal>.AddListener(gameObject, "FetchPortals", OnFetchPortals);
        Messenger<Portal>.AddListener(gameObject, "PortalDestroyed", OnPortalDestroyed);

        Invoke("EnableColliders", m_ActivationDuration);
        // A delay of 0 defers the check instead of running it inside OnEnable. The second Invoke
        // turns effects on once the spawn recharge ends.
        Invoke("CheckActiveEffects", 0); // Immediately
        if(m_RechargeDuration > 0)
        {
            Invoke("CheckActiveEffects", m_RechargeDuration);
        }
    }

    void OnDisable()
    {
        Messenger<PlayerNode, Portal, Portal>.RemoveListener(gameObject, "FetchPortals", OnFetchPortals);
        Messenger<Portal>.RemoveListener(gameObject, "PortalDestroyed", OnPortalDestroyed);

        // The listeners are removed before HandleDestroyed broadcasts, so this portal neither
        // answers its own destruction nor is fetched as a partner afterwards.
        CancelInvoke();

        HandleDestroyed();
    }

    void HandleDestroyed()
    {
        if(!ActOnDisable.m_IsApplicationQuitting)
        {
            Portal portal = this;
            Messenger<Portal>.BroadcastToAllListeners("PortalDestroyed", ref portal);

            GameObject portalObj = (null != m_Projectile) ? m_Projectile.gameObject : gameObject;                  
            PlayEffectAt(m_PortalDestroyEffect, portalObj, null);
        }
    }

    void OnCollisionEnter(Collision CollisionInfo)
    {
        if(null == m_PrimaryCollider || CollisionInfo.collider == m_PrimaryCollider)
        {
            HandleCollision(CollisionInfo.gameObject);
        }
    }

    void OnTriggerEnter(Collider other)
    {
        HandleCollision(other.gameObject);
    }

    void HandleCollision(GameObject collidingObj)
    {
        // Connected clients never start a teleport themselves; they wait for RPCPortal. Collisions
        // are also ignored during the activation delay and during recharge.
        if((Network.isClient && Network.status == NetworkStatus.Connected) ||
            (Time.time - m_TimeActivated < m_ActivationDuration) ||
            (Time.time - m_TimeLastUsed < m_RechargeDuration)) return;

        float outgoingTime;
        if(m_IncomingObjs.TryGetValue(collidingObj, out outgoingTime))
        {
            m_IncomingObjs.Remove(collidingObj);
            // The entry is removed on the first collision, so only a contact within 0.5 s of
            // arrival is ignored. This stops an object from bouncing straight back.
            if(Time.time - outgoingTime < 0.5f) return;
        }

        PlayerNode owner = (null != m_Projectile) ? m_Projectile.GetOriginatingPlayerNode() : null;
        if(null == owner) return;

        PlayerNode requester = null;
        Messenger<PlayerNode>.Broadcast(collidingObj, "GetPlayerNode", ref requester);
        // On the server the requester needs an assigned view ID, because the RPC below sends it to
        // clients.
        if(null == requester || (Network.isServerOrCellServer && requester.m_PlayerViewID == NetworkViewID.unassigned) ||
            (m_TeammatesOnly && owner.Metrics.Team != requester.Metrics.Team)) return;

        Portal requestPortal = this;
        Portal fetchedPortal = null;
        // Every listener that matches overwrites fetchedPortal, so the partner is the last
        // matching portal to respond.
        Messenger<PlayerNode, Portal, Portal>.BroadcastToAllListeners("FetchPortals", ref owner, ref requestPortal, ref fetchedPortal);
        if(null != fetchedPortal )
        {
            if(Network.isServerOrCellServer && null != m_NetworkView && null != fetchedPortal.m_NetworkView)
            {
                NetworkManager.RPC(m_NetworkView, "RPCPortal", RPCMode.Others, new object[] { requester.m_PlayerViewID, fetchedPortal.m_NetworkView.viewID });
            }

            // The destination is told about the arrival before the move, so the collision at the
            // destination is skipped.
            fetchedPortal.IncomingPortalObject(collidingObj);
            DoTeleport(collidingObj, fetchedPortal);
            fetchedPortal.CheckCharges();            
            CheckCharges();
        }
    }

    void DoTeleport(GameObject obj, Portal otherPortal)
    {
        GameObject portalObj = (null != m_Projectile) ? m_Projectile.gameObject : gameObject;
        GameObject otherPortalObj = (null != otherPortal.m_Projectile) ? otherPortal.m_Projectile.gameObject : otherPortal.gameObject;
        float extraSpeed = 0.0f;
        bool appendSpeed = false;
        Vector3 destPos = otherPortalObj.transform.position;
        // Listeners on the moved object may change destPos, which is passed by ref, before the
        // position is set.
        Messenger<Vector3, float, bool>.Broadcast(obj, "Warped", ref destPos, ref extraSpeed, ref appendSpeed, true);
        
        // The start effect plays at this portal, then the object moves, then the partner's end
        // effect plays at the destination.
        PlayEffectAt(m_StartTeleportEffect, portalObj, obj);
        obj.transform.position = destPos;
        PlayEffectAt(otherPortal.m_EndTeleportEffect, otherPortalObj, obj);

        UpdateTimeLastUsed();
        otherPortal.UpdateTimeLastUsed();
    }

    void UpdateTimeLastUsed()
    {
        // A recharge of zero leaves m_TimeLastUsed unchanged. Otherwise effects go off now and are
        // checked again when the recharge ends.
        if(m_RechargeDuration > 0)
        {
            m_TimeLastUsed = Time.time;
            CheckActiveEffects();
            Invoke("CheckActiveEffects", m_RechargeDuration);
        }
    }

    void PlayEffectAt(BasicEffect effect, GameObject portalObj, GameObject teleportedObj)
    {
        // Client and Editor only.
        if(Network.isServerOrCellServer || null == effect) return;
        
        // With no teleported object, as for the destroy effect, the effect is treated as local and
        // is never culled.
        bool isLocal = false;
        if(null != teleportedObj)
        {
            Messenger<bool>.Broadcast(teleportedObj, "GetIsLocalPlayer", ref isLocal);
        }
        else
        {
            isLocal = true;
        }

        Vector3 position = portalObj.transform.position;
        if((isLocal || effect.m_DoNotCull || BasicEffect.CheckCulling(effect, position, portalObj)))
        {
            BasicEffect nextEffect = BasicEffect.GetEffect(effect, position, portalObj.transform.rotation);
            if(null != nextEffect)
            {
                nextEffect.Play(portalObj);
            }
        }
    }

    public void CheckCharges()
    {
        // Returns when no uses remain or uses are unlimited. Example: m_NumUses 2 falls to 1 on
        // the first teleport, then to 0 on the second, which destroys the portal.
        if(m_UsesRemaining <= 0) return;

        --m_UsesRemaining;
        if(m_UsesRemaining <= 0)
        {
            // A projectile portal removes itself through the projectile without a spawn effect.
            // Otherwise it is network-destroyed on a server that has a view, or returned to the
            // pool.
            if(null != m_Projectile)
            {
                int projIntanceID = m_Projectile.gameObject.GetInstanceID();
                bool spawnEffect = false;
                Messenger<int, bool>.Broadcast(m_Projectile.gameObject, "DestroyProjectile", ref projIntanceID, ref spawnEffect);
            }
            else if(Network.isServerOrCellServer && null != networkView)
            {
                Network.Destroy(gameObject);
            }
            else
            {
                GameObjectPoolManager.Destroy(gameObject, true);
            }        
        }
    }

    public void IncomingPortalObject(GameObject incoming)
    {
        m_IncomingObjs[incoming] = Time.time;
    }

    // No arguments to enable use with Invoke
    public void EnableColliders()
    {        
        foreach(Collider col in m_Colliders)
        {
            col.enabled = true;
        }
    }

    // No arguments to enable use with Invoke
    // Enables / Disables ActiveEffects based on existence of other portal
    public void CheckActiveEffects()
    {
        // Portals without a projectile skip the check, so their active effects stay as Init left
        // them.
        if(null == m_Projectile) return; //No interactions with other portals
        if(null == m_Projectile.GetOriginatingPlayerNode()) return; // Not yet filled in

        PlayerNode owner = m_Projectile.GetOriginatingPlayerNode();
        Portal requestPortal = this;
        Portal fetchedPortal = null;
        Messenger<PlayerNode, Portal, Portal>.BroadcastToAllListeners("FetchPortals", ref owner, ref requestPortal, ref fetchedPortal);
        if(null != fetchedPortal)
        {        
            // Both ends of a found pair are refreshed; with no partner, only this portal turns its
            // effects off.
            CheckActiveEffectsFollowup(true);
            fetchedPortal.CheckActiveEffectsFollowup(true);
        }
        else
        {
            CheckActiveEffectsFollowup(false);
        }
    }

    public void CheckActiveEffectsFollowup(bool ShouldEnableEffects)
    {
        // The 0.05 s margin lets the check scheduled exactly one recharge after use still switch
        // effects on.
        if(Time.time - m_TimeLastUsed < m_RechargeDuration - .05f)
        {
            ShouldEnableEffects = false;
        }
        EnableActiveEffects(ShouldEnableEffects);
    }

    public void EnableActiveEffects(bool enable)
    {        
        foreach(ParticleEmitter emitter in m_ActiveEffects)
        {
            // Emitters are written only when their state differs.
            if(emitter.emit != enable)
            {
                emitter.emit = enable;
            }
        }
    }

    void OnFetchPortals(ref PlayerNode owner, ref Portal requester, ref Portal fetched)
    {
        if(this == requester) return;
        // A portal without a projectile matches any owner.
        if(null != m_Projectile && m_Projectile.GetOriginatingPlayerNode() != owner) return; //This was not fired by the same player, so the target cannot be this portal
        fetched = this;
    }

    void OnPortalDestroyed(ref Portal destroyed)
    {
        // Deferred to a later frame through Invoke.
        Invoke("CheckActiveEffects", 0);
    }

    [UnityEngine.RPC]
    void RPCPortal(NetworkViewID objViewID, NetworkViewID otherPortalID)
    {
        // Runs only on connected clients. It resolves both view IDs to objects and replays
        // DoTeleport; charges are not spent here.
        if(!Network.isClient || Network.status != NetworkStatus.Connected) return;

        GameObject obj = null;
        GameObject otherPortalObj = null;
        Messenger<NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref objViewID, ref obj);
        Messenger<NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref otherPortalID, ref otherPortalObj);
        if(null != obj && null != otherPortalObj)
        {
            Portal[] portals = otherPortalObj.GetComponentsInChildren<Portal>(true);
            if(portals.Length > 0)
            {
                DoTeleport(obj, portals[0]);
            }
        }
    }
}
