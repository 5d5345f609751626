/*
 * Fires projectiles from a loadout and tracks each one it spawned by instance ID, with an option
 * to call the last one back to the firer. Awake fills the object pools in offline scenes that are
 * not the main menu, and Init resets the tracking state. OnEnable and OnDisable subscribe and
 * unsubscribe this game object to spawn, destroy, return and debris-shield messages. DoActualFire
 * creates a projectile through CreateProjectile, or, for server-only prefabs on a connected
 * client, only counts the use. Spawn messages fill m_ListSpawned, and HandleProjectileDestroyed
 * trims that list and lowers m_NumActiveUses. Build-up mode picks the prefab by charge count, and
 * the return settings drive a recall cycle through TestForReturnFire and ForceReturn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class LoadoutLauncher : Loadout
{
    /// <summary>
    /// Chooses how CreateProjectile orients a new projectile: NONE gives identity, FULL the world
    /// rotation, ONLY_Z only the world Z angle, LOCAL the local rotation, and RANDOM a small random
    /// angle around Z.
    /// </summary>
    public enum RotationInheritValue
    {
        NONE,
        FULL,
        ONLY_Z,
        LOCAL,
        RANDOM
    };

    public Projectile m_ProjectilePrefab = null;
    public RotationInheritValue m_ProjectileRotationInherit = RotationInheritValue.ONLY_Z;

    public bool m_ReturnAfterHit = false;
    public float m_ReturnDrag = 0;
    public float m_ReturnRotatePowerPercentChange = 0; //positive indicates increase in power, negative decrease
    public float m_ReturnThrustPowerPercentChange = 0; //positive indicates increase in power, negative decrease
    public bool m_ReturnOnSecondFire = false;
    public bool m_ReturnOnSecondFireDestroy = false;
    public bool m_ReturnUsesInstantRotation = false;
    public float m_ForceReturnAfterTime = 0; //0 to never force return

    public bool m_FireOnGoldPickup = false;

    public bool m_IsBuildUp = false;
    /// <summary>
    /// Indexed by charge count minus one in CreateProjectile; when the array is shorter than that,
    /// the plain m_ProjectilePrefab is used instead.
    /// </summary>
    public Projectile[] m_BuildUpProjectilePrefab = null;

    public bool m_PreloadProjectile = true;
    public bool m_PreloadProjectileSticky = true;

    /// <summary>
    /// Multiplies a positive gold amount in OnAlterATOMs to get the health added to the live
    /// projectile; e.g. 10 gold at 1.5 adds 15.
    /// </summary>
    public float m_GoldPickupModifier = 1.0f;
    /// <summary>
    /// Set in Start when the prefab may only be created by the server; a connected client then only
    /// counts the fire in DoActualFire and skips the destroy in second-fire handling.
    /// </summary>
    protected bool m_OnlyServer = false;

    public override void Awake()
    {
        base.Awake();

        // Preloading runs only offline and only in scenes whose name does not contain "main menu",
        // ignoring case.
        if (OfflineManager.IsOfflineMode() && !Application.loadedLevelName.ToLower().Contains("main menu"))
        {
        PreloadProjectile(m_ProjectilePrefab);
        }
    }

    public void PreloadProjectile(Projectile prefab)
    {
        if (null == prefab)
        {
            return;
        }

        if (m_PreloadProjectile == false)
        {
            return;
        }

        // Pool size is about shots per second, clamped to 1..5; e.g. a cooldown of 0.5 gives 2, a
        // cooldown of 0.1 gives 10 clamped to 5, and a cooldown of 2 gives 0 clamped to 1.
        int numObjects = Mathf.Clamp((int)(1.0f / m_Cooldown), 1, 5);

        BasicEffect.PreCacheBasicEffect(prefab.m_HitEffect, numObjects);
        BasicEffect.PreCacheBasicEffect(prefab.m_HitEffectOriginator, numObjects);
        BasicEffect.PreCacheBasicEffect(prefab.m_DeathEffect, numObjects);

        // Networked prefabs are pooled only offline; online, the server creates them through
        // network instantiation in CreateProjectile.
        if (null == prefab.GetComponent<uLink.NetworkView>() || OfflineManager.IsOfflineMode())
        {
            GameObjectPoolManager.Preallocate(prefab.gameObject, numObjects, false);
        }

        //see if there's a sticky version
        if (null != prefab.m_SpawnStickyProjectile && prefab.m_SpawnStickyProjectile != prefab && m_PreloadProjectileSticky)
        {
            // Recurses into the sticky variant; the self-check stops a prefab that points at
            // itself from recursing forever.
            PreloadProjectile(prefab.m_SpawnStickyProjectile);
        }
    }

    protected override void Init()
    {
        // m_HasReturned starts true so the first CanFire check is not blocked, and the spawn list
        // starts empty.
        m_OnlyServer = false;
        m_ListSpawned = new ArrayList();
        m_projectileFired = null;
        m_HasReturned = true;
        m_ReturnFired = false;
        base.Init();
    }

    public override void Start()
    {
        if (null != m_ProjectilePrefab)
        {
            // Decided once from the prefab at Start, so changing m_ProjectilePrefab later does not
            // update this flag.
            m_OnlyServer = NetworkHelpers.IsServerOnlyCreation(m_ProjectilePrefab.gameObject);
        }

        base.Start();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        // Listeners are bound to this game object's own channel and removed in OnDisable, so a
        // disabled, pooled launcher stops reacting.
        Messenger<GameObject, GameObject>.AddListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
        Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.AddListener(gameObject, "DestroyAutoFire", OnDestroyAutoFire);
        Messenger.AddListener(gameObject, "ProjectileReturned", OnProjectileReturned);
		Messenger<GameObject, GameObject, Loadout>.AddListener(gameObject, "PreAddedToDebrisShield", OnPreAddedToDebrisShield);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<GameObject, GameObject>.RemoveListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
        Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
        Messenger.RemoveListener(gameObject, "DestroyAutoFire", OnDestroyAutoFire);
        Messenger.RemoveListener(gameObject, "ProjectileReturned", OnProjectileReturned);
		Messenger<GameObject, GameObject, Loadout>.RemoveListener(gameObject, "PreAddedToDebrisShield", OnPreAddedToDebrisShield);
        // Drops any pending timed recall scheduled by DoActualFire so it cannot run while
        // disabled.
        CancelInvoke("ForceReturn");
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Sends a destroy request for each tracked projectile, then empties the list whether or
        // not those requests already trimmed it.
        DestroyAllofMyProjectiles();
        m_ListSpawned.Clear();
    }

    protected override void OnPoolDestroy()
    {
        base.OnPoolDestroy();
        DestroyAllofMyProjectiles();
        m_ListSpawned.Clear();
    }

    public override bool HasAnySpecialFireTriggers()
    {
        return base.HasAnySpecialFireTriggers() || m_FireOnGoldPickup;
    }

    public override void OnCloak()
    {
        // Cloaking goes through the same path as a timed forced return: it recalls or destroys
        // outstanding projectiles if any are tracked.
        ForceReturn();
    }

    //returns true if target is fired on.
    protected override bool TestForReturnFire()
    {
        // Second-fire handling applies only while a shot has not reported its return. Destroy mode
        // takes precedence over return mode when both are set and at least one projectile is
        // tracked.
        if (m_ReturnOnSecondFire && !m_HasReturned)
        {
            //destroy on secondary fire
            if (m_ReturnOnSecondFireDestroy && m_ListSpawned.Count > 0)
            {
                if (m_ReturnFired == false)
                {
                    //fire the return fire only once
                    m_ReturnFired = true;

                    //actually destroy all projectiles
                    if (false == (m_OnlyServer && uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
                    {
                        // Skipped on a connected client for server-only prefabs; the method still
                        // returns true there, so the press is used up.
                        DestroyAllofMyProjectiles();
                    }
                }
                return true;
            }

            //return on secondary fire
            if (m_projectileFired != null)
            {
                if (m_ReturnFired == false)
                {
                    //fire the return fire only once
                    m_ReturnFired = true;

                    //change drag
                    if (null != m_projectileFired.GetComponent<Rigidbody>())
                    {
                        m_projectileFired.GetComponent<Rigidbody>().drag = m_ReturnDrag;
                    }

                    //modify thruster values
                    Thruster thruster = m_projectileFired.GetComponent<Thruster>();
                    if (thruster != null)
                    {
                        //rotate power
                        if (m_ReturnRotatePowerPercentChange != 0)
                        {
                            // Applied once per shot because m_ReturnFired guards it; e.g. rotate
                            // power 200 with +50 becomes 300, and with -25 becomes 150.
                            thruster.m_RotatePower += thruster.m_RotatePower * (m_ReturnRotatePowerPercentChange / 100);
                        }

                        //thrust power
                        if (m_ReturnThrustPowerPercentChange != 0)
                        {
                            // The same percentage math raises or lowers the thruster's maximum
                            // normal speed.
                            thruster.m_MaxNormalSpeed += thruster.m_MaxNormalSpeed * (m_ReturnThrustPowerPercentChange / 100);
                        }

                        //rotation style and time
                        if (m_ReturnUsesInstantRotation == true)
                        {
                            // Zero auto-rotate time together with desired-angle rotation selects
                            // the instant rotation style for the return trip.
                            thruster.m_AutoRotateTime = 0;
                            m_projectileFired.m_UseDesiredAngleRotation = true;
                        }
                    }
                }


                //fire return fire
                if (m_projectileFired.IsReturningToFirer() == false)
                {
                    // The return is requested only once; if the projectile is already returning,
                    // control falls through to the base test.
                    m_projectileFired.ReturnToFiringShip();
                    return true;
                }
            }
        }

        // Reached when no second-fire action applies, so the base class decides whether return
        // fire happened.
        return base.TestForReturnFire();
    }

    protected override bool CanFire()
    {
        //if we are retuning, can't fire
        if (m_HasReturned == false)
        {
            // With m_ReturnAfterHit set, firing stays blocked from DoActualFire until
            // OnProjectileReturned sets the flag back.
            return false;
        }

        return base.CanFire();
    }

    //used primarily for when we reinable after changing the transform: we want an immediate fire
    //lots of cached variables (i..e OwnerPlayerNode) will **not** be set, so avoidit unless your intentions are known
    public override void DoActualFire()
    {
        // The client branch leaves m_projectileFired unchanged and only counts the use, so return
        // handling on this client keeps using whatever projectile it tracked before.
        if (m_OnlyServer && uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            m_FireFailureSpazTimer.Reset();

            //don't let clients fire on server-only created projectiles
            //send to server: create the projectile, soldier!
            //this has to be done because only the server has m_CycleUses right, etc
            ++m_NumActiveUses;
        }
        else
        {
            m_projectileFired = CreateProjectile();

            if (null != m_projectileFired)
            {
                // Cycling removes the oldest tracked projectile, the first in m_ListSpawned, once
                // active uses reach the maximum; e.g. with a maximum of 3 and 3 alive, the fourth
                // shot destroys the first, with m_CycleUsesSilently as the signal flag.
                if (m_CycleUses && m_ListSpawned.Count > 0 && m_NumActiveUses >= m_MaxActiveUses)
                {
                    int firstID = (int)m_ListSpawned[0]; //cycle uses, but silently
                    Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref firstID, ref m_CycleUsesSilently);
                }

                // When no owner is attached, the launcher's own game object is given as the firer.
                m_projectileFired.OnFired(this, null == m_Owner ? gameObject : m_Owner);
                ++m_NumActiveUses;

                if (m_ForceReturnAfterTime > 0)
                {
                    CancelInvoke("ForceReturn");
                    // Each shot restarts the recall timer, so only the latest shot's timer is
                    // pending.
                    Invoke("ForceReturn", m_ForceReturnAfterTime);
                }
            }
        }

        if (m_ReturnAfterHit == true)
        {
            // Cleared after every fire while returning is enabled, the client-only branch
            // included, so CanFire waits for a ProjectileReturned message.
            m_HasReturned = false;
        }
        if (m_ReturnOnSecondFire == true)
        {
            // Re-arms the one-time second-fire setup for the new shot.
            m_ReturnFired = false;
        }

        base.DoActualFire();
    }

    protected override void DecrementChargesOnFire()
    {
        // Build-up fire does not spend charges one at a time: a manual fire resets them to zero,
        // and auto-fire-once leaves them as they are.
        if (m_IsBuildUp)
        {
            if (false == m_AutoFireOnce)
            {
                m_NumCharges = 0; //reset
            }
            return;
        }

        base.DecrementChargesOnFire();
    }

    protected override void IncrementCharges()
    {
        // Charges never go past m_MaxCharges; at the cap this does nothing and does not fire.
        if (m_NumCharges < m_MaxCharges)
        {
            base.IncrementCharges();
            
            // In build-up auto mode each charge gained fires at once, and because charges are not
            // decremented in that mode, each shot reads a higher count and picks the next build-up
            // prefab.
            if (m_IsBuildUp && m_AutoFireOnce)
            {
                Fire();
            }
        }
    }

    //virtual so inherited loadouts can change this
    public override bool ShouldAIFire(bool targetLocked, float distanceToTarget, float targetDOT)
    {
        return base.ShouldAIFire(targetLocked, distanceToTarget, targetDOT);
    }

    //virtual so we can easily override the spawn behavior
    protected virtual Projectile CreateProjectile()
    {
        Projectile projectile = null;
        Projectile projectilePrefab = m_ProjectilePrefab;
        // The prefab comes from index charges minus one; e.g. 3 charges with 4 build-up prefabs
        // use index 2, while 3 charges with 2 prefabs fall back to m_ProjectilePrefab.
        if (m_IsBuildUp && m_NumCharges > 0 && m_BuildUpProjectilePrefab.Length > (m_NumCharges - 1))
        {
            projectilePrefab = m_BuildUpProjectilePrefab[m_NumCharges - 1]; //these charges aren't cleared right away?
        }

        if (null != projectilePrefab)
        {
            Quaternion missileRotation = Quaternion.identity;
            if (m_ProjectileRotationInherit == RotationInheritValue.ONLY_Z)
            {
                missileRotation = Quaternion.Euler(0, 0, transform.eulerAngles.z);
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.FULL)
            {
                missileRotation = transform.rotation;
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.LOCAL)
            {
                missileRotation = transform.localRotation;
            }
            else if (m_ProjectileRotationInherit == RotationInheritValue.RANDOM)
            {
                // Gives an angle between 0.2 and 1.0 degrees, since AngleAxis takes degrees,
                // around the Z axis.
                float randomAngle = 0.2f + (UnityEngine.Random.value * (1.0f - 0.2f));
                missileRotation = Quaternion.AngleAxis(randomAngle, Vector3.forward);
            }

            // Spawns at the firing point when one is set, otherwise at the launcher itself.
            Vector3 missileSpawnPosition = (null != m_FiringPointObject) ? m_FiringPointObject.transform.position : transform.position;

            //hmm, this breaks the encapsulation a little bit, but will do for now
            int firingTeam = -1;
            // The team stays -1 without an owner; otherwise the owner's GetTeam handlers can fill
            // it in.
            if (null != m_Owner)
            {
                Messenger<int>.Broadcast(m_Owner, "GetTeam", ref firingTeam, true);
            }

            uLink.NetworkView nv = projectilePrefab.GetComponent<uLink.NetworkView>();
            // Only a server or cell server instantiates networked prefabs over the network and
            // passes the team as data; every other case, networked prefabs on clients included,
            // takes an instance from the local pool.
            if (null != nv && (uLink.Network.isServerOrCellServer))
            {
                projectile = uLink.Network.Instantiate<Projectile, int>(projectilePrefab, missileSpawnPosition, missileRotation, (uLink.NetworkGroup)0, firingTeam) as Projectile;
            }
            else
            {
                projectile = GameObjectPoolManager.Instantiate(projectilePrefab.gameObject, missileSpawnPosition, missileRotation).GetComponent<Projectile>();
            }

            // Records the source prefab on the instance; later prefab comparisons, such as
            // GetMyPrefab in derived loadouts, depend on it.
            PrefabPointer.SetPrefab(projectile.gameObject, projectilePrefab.gameObject);

            //...so inefficient
            projectile.SetMyPrefab(projectilePrefab.gameObject);
            projectile.SetMyPrefabProjectile(projectilePrefab);
            projectile.SetParentProjectile(m_OwnerProjectile);

            // Pushes the firing team, possibly -1, onto the new projectile.
            Messenger<int>.Broadcast(projectile.gameObject, "SetTeam", ref firingTeam);
        }

        return projectile;
    }

    /// <summary>
    /// Instance IDs of the game objects this launcher spawned, added by OnSpawnableCreated and
    /// removed by HandleProjectileDestroyed; they are stored boxed, so reads cast back to int.
    /// </summary>
    protected ArrayList m_ListSpawned = new ArrayList();
    private void OnSpawnableCreated(ref GameObject Spawnable, ref GameObject SpawnerOrigin)
    {
        //I want to know only if it's mine?.... don't like this
        if (null != SpawnerOrigin && gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID())
        {
            // Only spawns that report this game object as their spawner are recorded, with no
            // duplicate check.
            m_ListSpawned.Add(Spawnable.GetInstanceID());
        }
    }

    private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
    {
        //I want to know only if it's mine?.... don't like this
        if (null != SpawnerOrigin && gameObject.GetInstanceID() == SpawnerOrigin.GetInstanceID())
        {
            HandleProjectileDestroyed(Spawnable.GetInstanceID());
        }
    }

    private void OnDestroyAutoFire()
    {
        // Only auto-fire-once launchers respond to this message.
        if (false == m_AutoFireOnce)
        {
            return;
        }

        // Copies the IDs first, because the destroy broadcasts can reach HandleProjectileDestroyed
        // and remove entries from m_ListSpawned while the loop runs.
        List<int> destroyThese = new List<int>();
        foreach (int spawnedID in m_ListSpawned)
        {
            int procSpawnedID = spawnedID;
            destroyThese.Add(procSpawnedID);
        }
        foreach (int destroyThisID in destroyThese)
        {
            int destroyCopy = destroyThisID; //because of "ref" keyword below
            bool signalerOnly = false;
            Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref destroyCopy, ref signalerOnly);
        }
    }

    /// <summary>
    /// False while a shot is out under m_ReturnAfterHit; CanFire refuses until a ProjectileReturned
    /// message sets it back to true.
    /// </summary>
    private bool m_HasReturned = true;
    private void OnProjectileReturned()
    {
        m_ReturnFired = false;

        m_HasReturned = true;

        // An auto-fire-once launcher fires again once it has returned and no tracked projectile is
        // left.
        if (m_AutoFireOnce && m_ListSpawned.Count == 0)
        {
            Fire();
        }
    }

    private void OnPreAddedToDebrisShield(ref GameObject GameObjectBeingAdded, ref GameObject DebrisShieldLoadoutOwningGameObject, ref Loadout DebrisShieldLoadout)
    {
        //see if it's our projectile
        foreach (int spawnedID in m_ListSpawned)
        {
            // Stops at the first match because HandleProjectileDestroyed removes from the
            // ArrayList, and changing it during foreach would throw.
            if (GameObjectBeingAdded.GetInstanceID() == spawnedID)
            {
                HandleProjectileDestroyed(spawnedID);
                break;
            }
        }
    }

    private void DestroyAllofMyProjectiles()
    {
        // Walks backward so entries removed by the destroy broadcasts do not shift indices that
        // have not been visited yet.
        for (int count = m_ListSpawned.Count - 1; count >= 0; --count)
        {
            int element = (int)m_ListSpawned[count];
            bool signalerOnly = false;
            Messenger<int, bool>.BroadcastToAllListeners("DestroyProjectile", ref element, ref signalerOnly);
        }
    }

    private void HandleProjectileDestroyed(int ProjectileInstanceID)
    {
        // Forgets the return target only when it is the destroyed object. The ID is then removed,
        // which does nothing if unknown, and active uses drop by one in every case.
        if (null != m_projectileFired)
        {
            if (m_projectileFired.gameObject.GetInstanceID() == ProjectileInstanceID)
            {
                m_projectileFired = null;
            }
        }

        m_ListSpawned.Remove(ProjectileInstanceID);
        --m_NumActiveUses;

        Loadout thisLoadout = this;
        Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref thisLoadout);

        // Cooldown-on-death loadouts get a second broadcast so listeners can start the cooldown
        // now that the projectile is gone.
        if (m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.BroadcastToAllListeners("HandledProjectileDestroyed", ref thisLoadout);
        }
    }

    protected override void OnOwnerAttached()
    {
        base.OnOwnerAttached();

        if (null != m_Owner)
        {
            // The gold listener is added only when this option is set, and OnOwnerDetaching
            // removes it under the same check, so the flag must not change while an owner is
            // attached.
            if (m_FireOnGoldPickup)
            {
                Messenger<int>.AddListener(m_Owner, MsgKeys.AlterATOMs, OnAlterATOMs);
            }
        }
    }

    protected override void OnOwnerDetaching()
    {
        base.OnOwnerDetaching();

        if (null != m_Owner)
        {
            if (m_FireOnGoldPickup)
            {
                Messenger<int>.RemoveListener(m_Owner, MsgKeys.AlterATOMs, OnAlterATOMs);
            }
        }
    }

    protected void OnAlterATOMs(ref int atoms)
    {
        // Only gains count. With no live projectile it calls DoActualFire directly rather than
        // Fire; otherwise it heals the live projectile.
        if (atoms > 0)
        {
            if (null == m_projectileFired)
            {
                DoActualFire();
            }
            else
            {
                //add health
				EnergyPool.Type type = EnergyPool.Type.HEALTH;
                float amount = (float)atoms * m_GoldPickupModifier;
                Messenger<EnergyPool.Type,float>.Broadcast(m_projectileFired.gameObject, "AddEnergy", ref type, ref amount);
            }
        }
    }

    protected override bool CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, string damageDisplayName)
    {
        //here we are just checking the projectile
        if (OthersDeath.MustBeKiller == FireOnOthersDeathValues.Killer.DIRECT_KILLER_WITH_LOADOUT)
        {
            if (null != m_ProjectilePrefab && null != m_ProjectilePrefab.m_DamageDisplayName && null != damageDisplayName
                && m_ProjectilePrefab.m_DamageDisplayName.Equals(damageDisplayName))
            {
                return true;
            }
            return false;
        }

        //before we added killer status, `this` would have been true always
        return true;
    }

    protected void ForceReturn()
    {
        // Recalls only when something is still out; TestForReturnFire then chooses between destroy
        // and return.
        if (null != m_projectileFired || m_ListSpawned.Count > 0)
        {
            TestForReturnFire();
        }
    }
    /// <summary>
    /// Set once the second-fire setup has run for the current shot, and cleared on each fire and
    /// each return.
    /// </summary>
    private bool m_ReturnFired = false;

    private Projectile m_projectileFired = null; //the projectile that was fired.  The one guy I need to know about.  May not be the first element in spawned (can't think of a case - yet - unless I reimplement the return behavior - but still...
}
