/*
 * Drives a fired projectile: it launches with optional inherited velocity, can steer toward a
 * target, and on a hit or when its lifetime ends it applies direct damage, area-of-effect pulses,
 * status effects, energy steal and sticky child projectiles. OnFired is the entry point after
 * spawning. It resolves the originator, its player node and its damage modifiers, then sets
 * velocity and team and schedules destruction, and only at its end sets m_OnFiredComplete, which
 * the collision handlers require. Hits flow through HandleCollision and OkToCollide, while
 * InflictAreaOfEffect gathers and filters colliders and passes each one to
 * ApplyAoEToColliderObject. Other components reach it through string-keyed Messenger messages, the
 * server mirrors hit effects, status effects and stickies to clients through the RPC methods, and
 * Init resets per-shot state so pooled instances can be reused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using NetworkStatus = uLink.NetworkStatus;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Unity adds a PrefabPointer whenever this component is added; SpawnSticky records the source
/// prefab on each new sticky through PrefabPointer.SetPrefab.
/// </summary>
[RequireComponent( typeof( PrefabPointer ) )]
public class Projectile : uLink.MonoBehaviour
{
    /// <summary>
    /// Exposes the list of objects a propagating sticky chain has already visited; SpawnSticky
    /// hands the parent's list to each new sticky through this setter, and
    /// ScanValidAoETargetColliders, ApplyAoEToColliderObject and SpawnSticky skip objects already
    /// in it.
    /// </summary>
    public List<GameObject> StickyPreviousTargets
    {
        get { return m_StickysPreviousTargets;  }
        set { m_StickysPreviousTargets = value;  }
    }

    /// <summary>
    /// Chooses how OnFired stops this projectile colliding with its originator: NONE leaves
    /// collisions on, SELF_ONLY ignores just the two objects, and SELF_AND_CHILDREN ignores both
    /// whole hierarchies, which is the field's default.
    /// </summary>
    public enum IgnoreCollisionType
    {
        NONE,
        SELF_ONLY,
        SELF_AND_CHILDREN,
    }

    /// <summary>
    /// Kind of source stored in m_MetricOriginator; UNKNOWN is an alias with the same underlying
    /// value as NONE, so the two compare equal.
    /// </summary>
    public enum OriginatorType
    {
        NONE, 
        UNKNOWN = NONE,
        TOWER, 
        AI, 
        SHIP, 
        WEAPON, 
        CHAOS, 
        SPELL,
    }

    /// <summary>
    /// Unity calls this once per instance. It caches components, captures the original damage and
    /// collider values that Init restores and ScaleColliderAndDamage lerps from, and ends by
    /// calling Init.
    /// </summary>
    public void Awake()
    {
        if ( m_AreaOfEffectFrequency > 0f && m_Lifetime > 0f )
        {
            // Caps the AoE pulses at the whole periods that fit in the lifetime, so a lifetime of
            // 5 with a frequency of 2 gives 2; the cap stays -1, meaning unlimited, when either
            // value is zero or negative.
            m_MaxTimesToProcAoE = Mathf.FloorToInt( m_Lifetime / m_AreaOfEffectFrequency );
        }

        m_RigidBody = GetComponent< Rigidbody >( );

        m_Spawnable = GetComponent< Spawnable>();

        // Captured before any lifetime scaling, so Init can restore the authored values on reuse
        // and ScaleColliderAndDamage always lerps from them rather than from an already scaled
        // value.
        m_OriginalEnergyDamage = m_EnergyDamage;
        m_OriginalEnergyDamagePercentCurrent = m_EnergyDamagePercentCurrent;
        m_OriginalUseDesiredAngleRotation = m_UseDesiredAngleRotation;

        // Distances, AoE centres and sticky spawn points are all read from the rigidbody's
        // transform when there is a rigidbody, otherwise from this object's transform.
        m_myTrans = ( null == m_RigidBody ) ? transform : m_RigidBody.transform;
        m_MyCollider = GetComponent< SphereCollider >( );
        if ( null != m_MyCollider )
        {
            // Kept so lifetime scaling of the radius always starts from the authored size instead
            // of compounding from frame to frame.
            m_OriginalColliderRadius = m_MyCollider.radius;
        }

        // Server-only projectiles skip collisions and aura pulses on connected clients; the server
        // resolves those and mirrors hit effects, status effects and stickies back through the RPC
        // methods.
        m_ServerOnly = !m_IgnoreServeronlyFlag && NetworkHelpers.IsServerOnlyCreation( gameObject );

        m_myThruster = GetComponent< Thruster >( );

        // Applies only on a client that is connected to a server; on the server or offline these
        // adjustments are skipped.
        if ( Network.isClient && Network.status == NetworkStatus.Connected )
        {
            if ( m_IgnoreCollisionOnClient )
            {
                int NoCollisionLayer = 0;
                // The layer is filled in by whichever listener answers GetNoCollisionLayer; if
                // none answers, the value stays 0.
                Messenger< int >.BroadcastToAllListeners( "GetNoCollisionLayer", ref NoCollisionLayer );

                gameObject.layer = NoCollisionLayer;
            }

            // Unguided projectiles without an AIControl have their thruster switched off on
            // clients, so their motion comes from the velocity set at launch.
            if ( null != m_myThruster && !m_Guided && null == GetComponent< AIControl >( ) )
            {
                m_myThruster.m_IsActive = false;
            }
        }

        if ( m_FindTargetToAttack )
        {
            // Builds one mask with a bit for each of the five named layers; UpdateBestTarget
            // passes it to Physics.OverlapSphere when it searches for a target.
            int ShipMask = LayerMask.NameToLayer( m_ShipLayerName );
            int DroneMask = LayerMask.NameToLayer( m_DeployableDroneLayerName );
            int MineMask = LayerMask.NameToLayer( m_MineLayerName );
            int SmashablesMask = LayerMask.NameToLayer( m_SmashablesLayerName );
            int ShieldMask = LayerMask.NameToLayer( m_ShieldLayerName );
            m_ShipLayerMask = ( 1 << ShipMask ) | ( 1 << DroneMask ) | ( 1 << MineMask ) | ( 1 << SmashablesMask ) | ( 1 << ShieldMask );
        }

        //Projectiles shoudln't be able to do attachments because it is really complicated to network objects that attach AND destroy.
        if ( null != m_DeathEffect && m_DeathEffect.m_Attach )
        {
            Debug.LogError( name + " Death Effect (" + m_DeathEffect.name + ") trying to attach - uncheck the attach box!" );
            // Clearing the flag means the death effect played in OnDisable never attaches to
            // anything.
            m_DeathEffect.m_Attach = false;
        }

        Init( );
    }

    /// <summary>
    /// Resets per-shot state through Init and removes trail effects still on this object, so a
    /// reused instance starts without the previous shot's state or trails.
    /// </summary>
    public void PoolAwake()
    {
        Init( );
        TrailEffect.KillExistingTrailEffects( gameObject );
    }

    /// <summary>
    /// Resets all per-shot state. It has to run before OnFired, because OnFired fills in the
    /// originator, modifiers and team that this clears, and the timers created here are the ones
    /// Update, FixedUpdate and ProcAura advance.
    /// </summary>
    public void Init()
    {
    	m_FiredTime = Time.time;

        // Recreated on every shot from m_AreaOfEffectFrequency and m_Lifetime; FixedUpdate
        // advances the AoE timer and Update advances the life timer.
        m_AoEFrequencyTimer = new Timer( m_AreaOfEffectFrequency, true );
        m_LifeTimer = new Timer( m_Lifetime, false );
        // The first AoE tick starts from the authored AoE damage; ApplyAoEToColliderObject
        // overwrites this value for each new target.
        m_AoEDamageLastTick = m_AreaOfEffectEnergyDamage;

        m_ReturnToFirer = false;
        m_CurrentTarget = null;
        m_NumberOfTimesAuraProcced = 0;
        m_IsStuckToSomething = false;
        m_StuckToObject = null;
        m_LastAoETargetInstanceID = 0;
        m_SpawnedStickyInstanceID = 0;
        m_Rotate = 0.0f;
        m_LastRotate = 0.0f;
        m_OriginatingGameObject = null;
        m_OriginatingPlayerNode = null;
        m_OriginatingLoadout = null;
        m_MyPrefab = null;
        m_MyPrefabProjectile = null;
        m_HealIncreaseModifier = 0f;
        m_DamageIncreaseModifier = 0f;

        // Holds one steal percentage per EnergyPool.Type value, indexed by the enum's integer
        // value; OnFired fills it from the firer's GetEnergySteal listeners.
        m_EnergyStealAddition = new float[ System.Enum.GetValues( typeof( EnergyPool.Type ) ).Length ];

        m_EnergyDamage = m_OriginalEnergyDamage;
        m_EnergyDamagePercentCurrent = m_OriginalEnergyDamagePercentCurrent;
        m_UseDesiredAngleRotation = m_OriginalUseDesiredAngleRotation;
        m_BestTarget = null;

        // Stays -1 until OnFired, UpdateSticky or a SetTeam message assigns a team.
        m_Team = -1;
        
        // A fresh dictionary on every shot, so collision cooldowns from an earlier pooled use do
        // not carry over.
        m_LastCollisionTimes = new Dictionary< int, float >( );
        m_CollisionCount = 0;

        m_SpeedAdjustPercent = 0f;
        m_RotateAdjustPercent = 0f;
        // At 1 the AoE timer runs at normal speed; SetAOEPulseAdjust messages add to this value.
        m_AOEPulseFrequencyAdjust = 1f;
        m_ParentProjectile = null;
        // The collision and trigger handlers ignore everything until OnFired finishes and sets
        // this to true.
        m_OnFiredComplete = false;

        m_HasHandledImpendingDestroy = false;

        m_StickysPreviousTargets = new List<GameObject>();
    }

    /// <summary>
    /// Runs one frame after OnEnable, so the retarget loop and the team query happen only after
    /// that frame's setup.
    /// </summary>
    private IEnumerator StartInit()
    {
        yield return null;

        // Target search runs everywhere except on a connected client, starting immediately and
        // repeating every m_FindTargetRefreshTime seconds.
        if ( m_FindTargetToAttack && !(Network.isClient && Network.status == NetworkStatus.Connected) )
        {
            InvokeRepeating("UpdateBestTarget", 0f, m_FindTargetRefreshTime);
        }

        if ( m_UseTeamFromSpawnable )
        {
            // Fills m_Team from whichever GetTeam listener on this object answers, replacing the
            // -1 set by Init.
            Messenger< int >.Broadcast( gameObject, "GetTeam", ref m_Team, true );
        }
    }

    /// <summary>
    /// Registers the message handlers this projectile answers. OnDisable removes the same set under
    /// the same conditions, so any listener added here needs a matching removal there.
    /// </summary>
    public void OnEnable()
    {
        Messenger< int, bool >.AddListener( gameObject, "DestroyProjectile", OnDestroyProjectile );
        Messenger< float >.AddListener( gameObject, MsgKeys.SetSpeedAdjust, new Callback< float >( OnSetSpeedAdjust ) );
        Messenger< float >.AddListener( gameObject, MsgKeys.SetRotateAdjust, new Callback< float >( OnSetRotateAdjust ) );
        Messenger< float >.AddListener( gameObject, MsgKeys.SetAOEPulseAdjust, new Callback< float >( OnSetAOEPulseFrequency ) );

        if ( m_ClearOnDepot )
        {
            Messenger< Depot.DepotDefinition, int, int >.AddListener( gameObject, "DepotEntered", OnSetInDepot );
        }

        Messenger.AddListener( gameObject, "ImpendingDestroy", OnImpendingDestroy );

        // Team queries are answered here only when the object has no Spawnable.
        if ( null == m_Spawnable )
        {
            Messenger< int >.AddListener( gameObject, "GetTeam", OnGetTeam );
            Messenger< int >.AddListener( gameObject, "SetTeam", OnSetTeam ); 
        }

        if ( m_StickyCanBeDispelled )
        {
            Messenger< bool, bool, bool, int >.AddListener( gameObject, "DispelStatus", OnDispelStatus );
        }

        StartCoroutine( StartInit( ) );
    }

    public void OnDisable()
    {
        // RemoveListener receives new delegate instances; C# delegates compare equal by target and
        // method, so these match the ones added in OnEnable.
        Messenger< int, bool >.RemoveListener( gameObject, "DestroyProjectile", OnDestroyProjectile );
        Messenger< float >.RemoveListener( gameObject, MsgKeys.SetSpeedAdjust, new Callback< float >( OnSetSpeedAdjust ) );
        Messenger< float >.RemoveListener( gameObject, MsgKeys.SetRotateAdjust, new Callback< float >( OnSetRotateAdjust ) );
        Messenger< float >.RemoveListener( gameObject, MsgKeys.SetAOEPulseAdjust, new Callback< float >( OnSetAOEPulseFrequency ) );

        if ( m_ClearOnDepot )
        {
            Messenger< Depot.DepotDefinition, int, int >.RemoveListener( gameObject, "DepotEntered", OnSetInDepot );
        }

        Messenger.RemoveListener( gameObject, "ImpendingDestroy", OnImpendingDestroy );

        if ( null == m_Spawnable )
        {
            Messenger< int >.RemoveListener( gameObject, "GetTeam", OnGetTeam );
            Messenger< int >.RemoveListener( gameObject, "SetTeam", OnSetTeam );   
        }

        if ( m_StickyCanBeDispelled )
        {
            Messenger< bool, bool, bool, int >.RemoveListener( gameObject, "DispelStatus", OnDispelStatus );
        }

        // Stops every pending Invoke and InvokeRepeating on this component, including the
        // scheduled SelfDestruct or ReturnToFiringShip and the UpdateBestTarget loop.
        CancelInvoke( );

        // The death effect plays only for projectiles that completed OnFired, and never while the
        // application is quitting.
        if ( null != m_DeathEffect && m_OnFiredComplete && !ActOnDisable.m_IsApplicationQuitting )
        {
            // Passes to the effect whether the originating player node is flagged m_IsMe.
            bool IsMyPlayerNode = m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_IsMe;
            BasicEffect.PlayEffect( gameObject, m_DeathEffect, null, false, m_Team, IsMyPlayerNode );
        }
    }

    public void OnDestroy()
    {
        HandleOnDestroy( );
    }

    public void OnPoolDestroy()
    {
        HandleOnDestroy( );
    }

    /// <summary>
    /// Shared by Unity destruction and pool destruction. It sends ProjectileReturned to the loadout
    /// for returning projectiles, and sends SetUserShipSkinType to the firer's ship when OnFired
    /// had changed its skin.
    /// </summary>
    private void HandleOnDestroy()
    {
        if ( ( m_ReturnAfterHit || m_ReturnOnDestroy ) && null != m_OriginatingLoadout )
        {
            Messenger.Broadcast( m_OriginatingLoadout.gameObject, "ProjectileReturned" );
        }

        if ( 0 != m_ChangeOriginatorSkin && null != m_OriginatingPlayerNode && null != m_OriginatingPlayerNode.m_SpawnedObject && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance )
        {
            // Sends the skin type held in the player's metrics, after OnFired had sent
            // SetSkinByOptionID with m_ChangeOriginatorSkin.
            Messenger<int>.Broadcast(m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetUserShipSkinType", ref m_OriginatingPlayerNode.Metrics.SkinType, true);
        }
    }

    /// <summary>
    /// The life timer advances on frame time, and the collider and damage scaling read its
    /// percentage every frame.
    /// </summary>
    public void Update()
    {
        m_LifeTimer.Update( Time.deltaTime );

        ScaleColliderAndDamage( );
    }

    public void FixedUpdate()
    {
        // Guided projectiles steer on every physics step by sending thrust and rotation messages.
        if ( m_Guided )
        {
            FlyToTarget();
        }

        // The pulse adjust scales how fast the timer runs, so at 1.5 a 2-second frequency pulses
        // about every 1.33 seconds.
        m_AoEFrequencyTimer.Update( Time.deltaTime * m_AOEPulseFrequencyAdjust );
        // Reflect-damage projectiles never pulse an aura here; their effect is the single
        // ReflectDamage call in OnFired.
        if ( !m_IsReflectDamage && m_AreaOfEffectFrequency > 0f &&
             m_AoEFrequencyTimer.GetIsElapsed() )
        {
            ProcAura();
        }

        // Projectiles with a thruster are not clamped here; all others are capped at the speed set
        // in OnFired.
        if ( !m_myThruster )
        {
            ClampSpeed( );
        }
    }

    /// <summary>
    /// Sends a share of the damage the loadout last took back to whoever dealt it. For example, a
    /// last delta of -40 with m_PercentDamageReflected 0.5 and a target distribution of 1 sends -20
    /// to the instigator.
    /// </summary>
    private void ReflectDamage()
    {
        //Apply our reflected damage
        EnergyPool.AlterEnergyParams LastDamageParams = null;
        // Nothing is reflected without a loadout to ask, or when no last attack with an instigator
        // is reported.
        if( m_OriginatingLoadout != null )
            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_OriginatingLoadout.gameObject, "GetLastAttackParams", ref LastDamageParams);
        if( LastDamageParams != null && LastDamageParams.Instigator != null )
        {
            float distPercent = GetTargetDistribution( LastDamageParams.Instigator );

            EnergyPool.AlterEnergyParams ReflectedDamageParams = new EnergyPool.AlterEnergyParams();
            ReflectedDamageParams.EnergyType = this.m_EnergyType;
            ReflectedDamageParams.EnergyDelta = LastDamageParams.EnergyDelta * this.m_PercentDamageReflected * distPercent;
            ReflectedDamageParams.Instigator = LastDamageParams.Instigator;
            ReflectedDamageParams.DamageDisplay = this.m_DamageDisplayName;
            ReflectedDamageParams.ProjectileRef = this;
            ReflectedDamageParams.Team = this.m_Team;
            // Marked as a direct hit rather than AoE; Destroyed starts false so the receiver can
            // set it.
            ReflectedDamageParams.IsAOE = false;
            ReflectedDamageParams.Destroyed = false;
            
            Messenger<EnergyPool.AlterEnergyParams>.Broadcast( LastDamageParams.Instigator, "AlterEnergy", ref ReflectedDamageParams, true );

            // The hit effect uses the instigator as its source and this projectile as its target.
            PlayHitEffect(LastDamageParams.Instigator, this.gameObject);
        }
    }

    /// <summary>
    /// Caps the rigidbody speed at m_normalMaxSpeed, which OnFired sets to the launch speed plus
    /// any inherited velocity; kinematic or missing bodies are left alone.
    /// </summary>
    private void ClampSpeed()
    {
        if ( null == m_RigidBody || m_RigidBody.isKinematic )
        {
            return;
        }
        
        // Compares squared magnitudes to avoid a square root on every physics step.
        float maxSpeedSqr = m_normalMaxSpeed * m_normalMaxSpeed;
        if ( m_RigidBody.velocity.sqrMagnitude > maxSpeedSqr )
        {
            m_RigidBody.velocity = m_RigidBody.velocity.normalized * m_normalMaxSpeed;
        }
    }

    /// <summary>
    /// Counts every accepted physical hit, then resolves it in HandleCollision.
    /// </summary>
    public void OnCollisionEnter( Collision CollisionInfo )
    {
        if ( !m_OnFiredComplete )
        {
            return;
        }
        
        // On a connected client, server-only projectiles leave collision handling to the server.
        if ( m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected )
        {
            return;
        }
        
        ++m_CollisionCount;

        GameObject GameObjectHit = CollisionInfo.gameObject;
        HandleCollision( GameObjectHit, CollisionInfo );
    }
    
    public void OnCollisionStay( Collision CollisionInfo )
    {
        // Continuous contact is processed only when a collision cooldown is set, so OkToCollide
        // limits repeat hits to one per cooldown per object; with no cooldown, only the entering
        // contact counts.
        if ( !m_OnFiredComplete || 0.0f == m_CollisionCooldown )
        {
            return;
        }
        
        if ( m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected )
        {
            return;
        }

        GameObject GameObjectHit = CollisionInfo.gameObject;
        HandleCollision( GameObjectHit, CollisionInfo );
    }

    private void OnTriggerEnter( Collider other )
    {
        // Map objects react to triggers even if OnFired was never called.
        if ( !m_OnFiredComplete && !m_IsMapObject )
        {
            return;
        }
        
        if ( m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected )
        {
            return;
        }

        // Trigger projectiles that are not stuck hit any non-trigger collider, and hit other
        // triggers only when m_CollidesWithOtherTriggers is set.
        if ( m_IsTrigger && !m_IsStuckToSomething &&
             ( ( null != other && m_CollidesWithOtherTriggers && other.isTrigger ) || !other.isTrigger ) )
        {
            GameObject GameObjectHit = other.gameObject;
            HandleCollision( GameObjectHit, null );
        }
        else
        {
            // Otherwise a trigger only counts when the other object is a projectile that absorbs
            // projectiles, which lets an absorbing trigger consume this one.
            Projectile OtherProjectile = other.GetComponent< Projectile >( );
            if ( null != OtherProjectile && OtherProjectile.m_TriggerAbsorbsProjectiles )
            {
                ++m_CollisionCount;
                GameObject GameObjectHit = other.gameObject;
                HandleCollision( GameObjectHit, null );
            }
        }
    }    

    private void OnTriggerExit( Collider other )
    {
        // Uses the same gating as the trigger branch of OnTriggerEnter before calling
        // CancelStatusEffects for the object that is leaving.
        if ( ( m_OnFiredComplete || m_IsMapObject ) && m_IsTrigger &&
             ( ( null != other && m_CollidesWithOtherTriggers && other.isTrigger ) || !other.isTrigger ) &&
             !( m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected ) )
        {
            GameObject go = other.gameObject;
            CancelStatusEffects( m_OriginatingGameObject, go );
        }
    }

    /// <summary>
    /// Self-destructs on a DepotEntered message whose depot heals or clears negative effects,
    /// provided the depot team is -1 or equals MyTeam.
    /// </summary>
    protected void OnSetInDepot( ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam )
    {
        if ( m_ClearOnDepot && ( DepotDef.healsShips || DepotDef.clearsNegativeEffects ) &&
             ( DepotTeam == MyTeam || DepotTeam == -1 ) )
        {
            SelfDestruct( );
        }
    }

    public void OnGetTeam(ref int Team)
    {
        Team = m_Team;
    }

    public void OnSetTeam(ref int Team)
    {
        m_Team = Team;
    }

    /// <summary>
    /// Dispels this sticky when the request covers its m_TargetEffectType, and increments
    /// ResultCount so the sender can count how many were removed.
    /// </summary>
    public void OnDispelStatus( ref bool DispelPositive, ref bool DispelNegative, ref bool DispelNeutral, ref int ResultCount )
    {
        if ( m_StickyCanBeDispelled &&
             ( ( DispelPositive && StatusEffect.Type.POSITIVE == m_TargetEffectType ) ||
               ( DispelNegative && StatusEffect.Type.NEGATIVE == m_TargetEffectType ) ||
               ( DispelNeutral && StatusEffect.Type.NEUTRAL == m_TargetEffectType ) ) )
        {
            ++ResultCount;
            SelfDestruct( );
        }
    }

    /// <summary>
    /// Called on spawn, by SpawnSticky, recursively for child projectiles, and on clients through
    /// RPCClientOnFired. Collisions count only after it returns, because m_OnFiredComplete is set
    /// on its last line.
    /// </summary>
    public void OnFired( Loadout OriginatingLoadout, GameObject OriginatingGameObject )
    {
        // A child projectile fired without an originator takes its parent projectile's object as
        // originator.
        if ( null == OriginatingGameObject && null != m_ParentProjectile )
        {
            OriginatingGameObject = m_ParentProjectile.gameObject;
        }

        // A sticky field that points at this very instance is replaced by the prefab from
        // SetMyPrefabProjectile, so further stickies are instantiated from the prefab and not from
        // this live object.
        if ( null != m_SpawnStickyProjectile && this == m_SpawnStickyProjectile )
        {
            m_SpawnStickyProjectile = m_MyPrefabProjectile;
        }

        m_OriginatingLoadout = OriginatingLoadout;
        m_OriginatingGameObject = OriginatingGameObject;
        if ( null != m_OriginatingGameObject )
        {
            // Resolves the owning player in this order: a GetPlayerNode listener on the
            // originator, then the originator's own originating player when the originator is a
            // projectile, then the loadout's owner.
            Messenger<PlayerNode>.Broadcast( m_OriginatingGameObject, "GetPlayerNode", ref m_OriginatingPlayerNode, true );

            if ( m_OriginatingPlayerNode == null )
            {
                Projectile tmp = m_OriginatingGameObject.GetComponent< Projectile >( );
                if ( null != tmp )
                {
                    m_OriginatingPlayerNode = tmp.GetOriginatingPlayerNode( );
                }

                if ( m_OriginatingPlayerNode == null && null != m_OriginatingLoadout )
                {
                    m_OriginatingPlayerNode = m_OriginatingLoadout.GetOwnerPlayerNode();
                }
            }

            // A nonzero m_ChangeOriginatorSkin is sent as a skin option to the firer's ship.
            if( 0 != m_ChangeOriginatorSkin && null != m_OriginatingPlayerNode && null != m_OriginatingPlayerNode.m_SpawnedObject && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance )
            {
                Messenger<int>.Broadcast(m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject, "SetSkinByOptionID", ref m_ChangeOriginatorSkin, true);
            }

            // Modifier queries go to the player's ship when one exists, otherwise to the
            // originating object itself.
            GameObject ShipInstance = (null != m_OriginatingPlayerNode && null != m_OriginatingPlayerNode.m_SpawnedObject && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance) ? m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject : m_OriginatingGameObject;

            // The base heal and damage increases are read first, then the boosts for this
            // loadout's hardpoint slot are added. For example, 0.1 plus a slot boost of 0.2 gives
            // 0.3, which the damage code later applies as damage × 1.3.
            Messenger< float >.Broadcast( ShipInstance, "GetHealIncrease", ref m_HealIncreaseModifier, true );

            Messenger< float >.Broadcast( ShipInstance, "GetDamageIncrease", ref m_DamageIncreaseModifier, true  );

            if ( null != OriginatingLoadout )
            {
                int loadoutIndex = OriginatingLoadout.GetHardpointSlotIndex();
                float healBoost = 0.0f;
                Messenger<float, int>.Broadcast(ShipInstance, "GetHealIncreaseByLoadoutIndex", ref healBoost, ref loadoutIndex, true);

                m_HealIncreaseModifier += healBoost;

                float DamageBoost = 0.0f;
                Messenger<float, int>.Broadcast(ShipInstance, "GetDamageIncreaseByLoadoutIndex", ref DamageBoost, ref loadoutIndex, true);

                m_DamageIncreaseModifier += DamageBoost;
            }

            Messenger< float[] >.Broadcast( ShipInstance, "GetEnergySteal", ref m_EnergyStealAddition, true );
            if( m_Spawnable != null ) {
                m_Spawnable.SetHealIncrease( m_HealIncreaseModifier );
                m_Spawnable.SetDamageIncrease( m_DamageIncreaseModifier );
                m_Spawnable.SetEnergySteal( m_EnergyStealAddition );
            }

            // Stops this projectile colliding with its firer, and also with any object that a
            // GetAttachedToCollision listener reports for the firer.
            if ( IgnoreCollisionType.NONE != m_IgnoreCollisionWithOriginator )
            {
                bool FullHierarchyIgnore = ( IgnoreCollisionType.SELF_AND_CHILDREN == m_IgnoreCollisionWithOriginator );
                if ( FullHierarchyIgnore )
                {
                    Utilities.IgnoreCollisionBetweenHierarchies( gameObject, OriginatingGameObject, true );
                }
                else
                {
                    Utilities.IgnoreCollisionBetweenGameObjects( gameObject, OriginatingGameObject, true );
                }
                GameObject CollisionObject = null;
                Messenger<GameObject, GameObject>.BroadcastToAllListeners("GetAttachedToCollision", ref OriginatingGameObject, ref CollisionObject);
                if ( null != CollisionObject )
                {
                    if ( FullHierarchyIgnore )
                    {
                        Utilities.IgnoreCollisionBetweenHierarchies( gameObject, CollisionObject, true );
                    }
                    else
                    {
                        Utilities.IgnoreCollisionBetweenGameObjects( gameObject, CollisionObject, true );
                    }
                }
            }

            // Launch velocity is set only for rigidbodies that are not kinematic.
            if ( null != m_RigidBody && !m_RigidBody.isKinematic )
            {
                Vector3 FireDir = new Vector3( );
                // Picks random x and y values between -1 and 1 and normalises them, giving a
                // direction in the XY plane.
                if ( m_RandomLaunchFacing )
                {
                    FireDir.x = Random.Range( -1.0f, 1.0f );
                    FireDir.y = Random.Range( -1.0f, 1.0f );
                    FireDir.z = 0.0f;
                    FireDir = FireDir.normalized;
                }
                else
                {
                    // Otherwise the loadout's local right axis, or the firer's when there is no
                    // loadout, serves as the forward direction.
                    FireDir = ( null != OriginatingLoadout ) ? OriginatingLoadout.transform.right : OriginatingGameObject.transform.right;
                }
                
                // Keeps movement in the XY plane by dropping any z component and renormalising the
                // direction.
                if ( !Mathf.Approximately( FireDir.z, 0.0f ) )
                {
                    FireDir.z = 0.0f;
                    FireDir = FireDir.normalized;    
                }
                
                if ( 0.0f != m_RandomFiringRotation )
                {
                    // Adds a random spread of up to ±m_RandomFiringRotation degrees around the z
                    // axis.
                    float RandomAngle = Random.Range( m_RandomFiringRotation * -1.0f, m_RandomFiringRotation );
                    Vector3 RandomFireDir = Quaternion.AngleAxis( RandomAngle, Vector3.forward ) * FireDir;
                    FireDir = RandomFireDir;   
                }
                
                // SpeedAdjust percentages already received scale the launch speed, so a speed of
                // 10 with +0.2 gives 12.
                float launchSpeed = m_Speed * (1 + m_SpeedAdjustPercent);
                
                m_RigidBody.velocity = FireDir * launchSpeed;

                // ClampSpeed later caps the speed at this value, unless inherited velocity below
                // raises it.
                m_normalMaxSpeed = launchSpeed;

                if ( null != OriginatingGameObject.GetComponent< Rigidbody >( ) )
                {
                    Vector3 InheritedLinearVelocity = Vector3.zero;
                    Vector3 OriginatingVelocity = OriginatingGameObject.GetComponent< Rigidbody >( ).velocity;
                    OriginatingVelocity.z = 0.0f;  // zero out the z component
                    float VelocityAlignment = Vector3.Dot( FireDir, OriginatingVelocity );
                    // Only the firer's motion along the fire direction is inherited, and only when
                    // that motion is forward. A firer moving 5 along the shot with
                    // m_InheritedVelocityScale 0.5 adds 2.5, while a firer moving backward adds
                    // nothing.
                    OriginatingVelocity = ( VelocityAlignment >= 0.0f ) ? FireDir * VelocityAlignment * m_InheritedVelocityScale : Vector3.zero;

                    Transform liveTarget = null;
                    // A live target reported for the firer feeds the extra inherited term computed
                    // below.
                    Messenger< Transform >.Broadcast( m_OriginatingGameObject, "GetLiveTarget", ref liveTarget, true );
                    if ( null != liveTarget )
                    {
                        Rigidbody TargetBody = liveTarget.GetComponent< Rigidbody >( );
                        if ( null != TargetBody )
                        {
                            // Now we multiply the firing ship's velocity (minus the thrust vector)
                            // by the scalar dot product of the targeting velocity vector and live target velocity vector
                            // giving us the straight linear velocity we wish to propagate forward.  If the targeting velocity
                            // is going away from the live target's velocity, then it is negative, and will subtract from
                            // our propagation vector.
                            Vector3 TargetBodyVelocity = TargetBody.velocity;
                            Vector3 InheritedVelocityMinusForward = ( OriginatingVelocity - FireDir * VelocityAlignment );
                            TargetBodyVelocity.z = InheritedVelocityMinusForward.z = 0.0f;
                            float velocityScalar = Vector3.Dot( TargetBodyVelocity, InheritedLinearVelocity );
                            if ( velocityScalar > 0.0f )
                            {
                                InheritedLinearVelocity = InheritedVelocityMinusForward * Mathf.Clamp01( velocityScalar );
                            }
                        }
                    }

                    // Inherited velocity is added to the launch velocity, and the speed cap
                    // becomes the resulting speed so ClampSpeed does not cancel it.
                    m_RigidBody.velocity += OriginatingVelocity + InheritedLinearVelocity;
                    m_normalMaxSpeed = m_RigidBody.velocity.magnitude;
                }
            }

            // Stuck projectiles keep the team UpdateSticky gave them. All others take the firer's
            // team, or -1 when no GetTeam listener answers, and copy it to the Spawnable.
            if ( !m_IsStuckToSomething )
            {
                int OriginatingTeam = -1;
                Messenger< int >.Broadcast( OriginatingGameObject, "GetTeam", ref OriginatingTeam, true );
                m_Team = OriginatingTeam;
                if ( null != m_Spawnable )
                {
                    m_Spawnable.m_Team = OriginatingTeam;
                }
            }

            if ( m_ReturnAfterHit )
            {
                // Returning projectiles steer toward the firer once ReturnToFiringShip turns
                // guidance on.
                m_CurrentTarget = m_OriginatingGameObject;
            }

            // Sends ForceFollow to this object with the loadout's firing point, falling back to
            // the firer when the loadout gives none.
            if ( m_FollowFirer )
            {
                GameObject firingPoint = null;
                if( null != OriginatingLoadout )
                {
                    firingPoint = OriginatingLoadout.GetFiringPointObject();
                }
                if( null == firingPoint )
                {
                    firingPoint = OriginatingGameObject;
                }
                Messenger<GameObject>.Broadcast( this.gameObject, "ForceFollow", ref firingPoint, true );
            }
        }

        if( null != OriginatingLoadout && m_Spawnable != null )
        {
            m_Spawnable.OnSpawned( OriginatingLoadout.gameObject );
        }

        // schedule self-destruction, or blow up right away when lifetime is 0
        if ( m_Lifetime > 0.0f )
        {
            // When the lifetime ends, returning projectiles turn back instead of exploding. A
            // negative lifetime schedules neither, so the projectile lasts until a hit or a
            // message destroys it.
            if ( m_ReturnAfterHit )
            {
                Invoke( "ReturnToFiringShip", m_Lifetime );
            }
            else
            {
                Invoke( "SelfDestruct", m_Lifetime );
            }
            // Restarts the life timer, so lifetime scaling and remaining-lifetime durations count
            // from the moment of firing.
            m_LifeTimer.Reset( );
        }
        else if ( m_Lifetime == 0.0f )
        {
            BlowUp( null, false );
        }

        // making sure I've got the info necessary to tell local clients what they're firing
        if ( Network.isServerOrCellServer && null != gameObject.GetComponent< NetworkView >( ) && ( m_FollowFirer || m_ServerOnly ) )
        {
            // One frame later, clients are told which originator and hardpoint fired this
            // projectile; this applies to projectiles that follow their firer or are server-only.
            StartCoroutine( DoClientOnFired( ) );
        }

        // Aura projectiles pulse once immediately instead of waiting for the first timer period.
        if ( m_AreaOfEffectFrequency > 0.0f && !IsInvoking( "ProcAura" ) )
        {
            ProcAura( );
        }

        if ( m_IsReflectDamage )
        {
            ReflectDamage();            
        }

        // propagate the firing onwards if this projectile has children
        Projectile[] ProjectileChildren = GetComponentsInChildren< Projectile >( );
        // GetComponentsInChildren includes this component, hence the self check; children receive
        // the originator but no loadout.
        foreach ( Projectile ProjectileChild in ProjectileChildren )
        {
            if ( ProjectileChild != this )
            {
                ProjectileChild.OnFired( null, OriginatingGameObject );
            }
        }
        // Set last, so any collisions that happen during firing are ignored until setup is
        // complete.
        m_OnFiredComplete = true;
    }
    
    private void OnCancelSelfDestruct()
    {
        // Cancels only the scheduled SelfDestruct and leaves any other invokes running.
        CancelInvoke( "SelfDestruct" );
    }

    /// <summary>
    /// Blows up when the message names this GameObject, unless the projectile survives player
    /// death; isSilent suppresses the SelfDestruct broadcast in BlowUp.
    /// </summary>
    protected void OnDestroyProjectile( ref int InstanceID, ref bool isSilent )
    {
        if ( !m_SurvivePlayerDeath && InstanceID == gameObject.GetInstanceID( ) )
        {
            BlowUp( null, isSilent );
        }
    }

    public void OnSetSpeedAdjust( ref float Percent )
    {
        // Rescales velocity from the old adjustment to the new one. With 0.2 already applied, a
        // velocity of 12 is divided back to 10, and adding 0.3 then multiplies it by 1.5 to give
        // 15. The division is skipped near -1, where 1 plus the adjustment is about zero.
        if (null == m_myThruster && null != m_RigidBody && !m_RigidBody.isKinematic && m_SpeedAdjustPercent > -0.999f) { 
            m_RigidBody.velocity /= (1 + m_SpeedAdjustPercent);
        }

        m_SpeedAdjustPercent += Percent;
        if (null == m_myThruster && null != m_RigidBody && !m_RigidBody.isKinematic)
        {
            m_RigidBody.velocity *= (1 + m_SpeedAdjustPercent);
        }
    }

    public void OnSetRotateAdjust(ref float Percent)
    {
        // Adjustments accumulate by addition, so +0.2 followed by +0.3 gives 0.5.
        m_RotateAdjustPercent += Percent;
    }

    public void OnSetAOEPulseFrequency(ref float Percent)
    {
        m_AOEPulseFrequencyAdjust += Percent;
    }

    /// <summary>
    /// Handles ImpendingDestroy at most once. A stuck projectile first unparents itself from the
    /// object it is stuck to, then self-destructs through its own BlowUp.
    /// </summary>
    private void OnImpendingDestroy()
    {
        if ( !m_HasHandledImpendingDestroy )
        {
            m_HasHandledImpendingDestroy = true;
            if ( m_IsStuckToSomething )
            {
                transform.parent = null;
                SelfDestruct( );
            }
        }
    }

    public bool IsReturningToFirer()
    {
        return m_ReturnToFirer;
    }

    /// <summary>
    /// Counts hits from OnCollisionEnter, plus triggers from projectiles that absorb projectiles.
    /// </summary>
    public int GetCollisionCount()
    {
        return m_CollisionCount;
    }

    public void SetMyPrefab(GameObject MyPrefab)
    {
        m_MyPrefab = MyPrefab;
    }

    public void SetMyPrefabProjectile( Projectile MyPrefabProjectile )
    {
        m_MyPrefabProjectile = MyPrefabProjectile;
    }

    public GameObject GetMyPrefab()
    {
        return m_MyPrefab;
    }

    public Projectile GetMyPrefabProjectile()
    {
        return m_MyPrefabProjectile;
    }

    public GameObject GetOriginatingGameObject( )
    {
        return m_OriginatingGameObject;
    }

    public PlayerNode GetOriginatingPlayerNode( )
    {
        return m_OriginatingPlayerNode;
    }

    /// <summary>
    /// Pulses the aura only while the originator exists or survival is enabled, and while lifetime
    /// remains or the projectile is infinite. The AoE timer resets either way, so a skipped pulse
    /// still waits a full period.
    /// </summary>
    public virtual void ProcAura()
    {
        if ( m_ServerOnly && Network.isClient && Network.status == NetworkStatus.Connected )
        {
            return;
        }

        if ( ( m_OriginatingGameObject != null || m_SurvivePlayerDeath )  && ( m_LifeTimer.GetRemaining() > 0.0f || m_Infinite ) )
        {
            InflictAreaOfEffect( null );
        }
        m_AoEFrequencyTimer.Reset();
    }
    
    /// <summary>
    /// Turns the projectile toward its firer once, with an impulse equal in size to the current
    /// speed and pointing at the firer. Guidance then steers it toward m_CurrentTarget, which
    /// OnFired set to the firer.
    /// </summary>
    public void ReturnToFiringShip()
    {
        if ( !m_ReturnToFirer )
        {
            if ( null != m_OriginatingGameObject && null != m_RigidBody )
            {
                Vector3 waypointDirection = m_OriginatingGameObject.transform.position - m_myTrans.position;
                waypointDirection.Normalize( );

                float velMag = m_RigidBody.velocity.magnitude;
                Vector3 returnVel = waypointDirection * velMag;

                m_RigidBody.AddForce( returnVel, ForceMode.Impulse );
            }
        }
	    m_ReturnToFirer = true;
        m_Guided = true;
        if ( null != m_OriginatingGameObject )
        {
            // Turns collisions back on with the firer's whole root hierarchy, so HandleCollision
            // can detect the arrival.
            Utilities.IgnoreCollisionBetweenHierarchies( gameObject, m_OriginatingGameObject.transform.root.gameObject, false );
        }
    }
    
    /// <summary>
    /// Aura damage per second: 5 per pulse every 0.5 seconds gives 10, and the result is 0 when
    /// there is no pulse frequency.
    /// </summary>
    public float CalculateDoTDamagePerSecond()
    {
        float returnDamage = 0f;
        if( m_AreaOfEffectFrequency > 0f )
        {
            returnDamage = m_AreaOfEffectEnergyDamage / m_AreaOfEffectFrequency;
        }
        return returnDamage;
    }
    
    public float CalculateDoTTotalDamage()
    {
        // Per-second damage multiplied by lifetime, so 10 per second over 3 seconds gives 30.
        return CalculateDoTDamagePerSecond()*m_Lifetime;
    }

    public Projectile GetParentProjectile( )
    {
        return m_ParentProjectile;
    }

    public void SetParentProjectile(Projectile ParentProjectile)
    {
        m_ParentProjectile = ParentProjectile;
    }

    /// <summary>
    /// Lerps the collider radius and direct damage from their authored values toward value × scale
    /// over the lifetime, so a radius of 1 scaled by 3 is 2 at half life. Once the timer has
    /// elapsed, the full scale applies.
    /// </summary>
    protected void ScaleColliderAndDamage()
    {
        float percentDone = 1.0f;
        if ( !m_LifeTimer.GetIsElapsed( ) )
        {
            percentDone = m_LifeTimer.GetElapsedAsPercent( );
        }
        
        if ( null != m_MyCollider && m_ScaleColliderOverLifetime != 1.0f )
        {
            m_MyCollider.radius = Mathf.Lerp( m_OriginalColliderRadius, m_OriginalColliderRadius * m_ScaleColliderOverLifetime, percentDone ); 
        }

        if ( m_ScaleDamageOverLifetime != 1.0f )
        {
            // all this stuff will get scaled to the same percentage as m_EnergyDamage
            m_EnergyDamage = Mathf.Lerp( m_OriginalEnergyDamage, m_OriginalEnergyDamage * m_ScaleDamageOverLifetime, percentDone ); 
            m_EnergyDamagePercentCurrent = Mathf.Lerp( m_OriginalEnergyDamagePercentCurrent, m_OriginalEnergyDamagePercentCurrent * m_ScaleDamageOverLifetime, percentDone ); 
        }
    }

    /// <summary>
    /// Ends the projectile in this order: blast damage, one ImpendingDestroy broadcast, a
    /// SelfDestruct broadcast unless silent, then removal. Removal goes through the network on a
    /// server when there is a network view, and through the pool otherwise.
    /// </summary>
    private void BlowUp( GameObject GameObjectHit, bool isSilent )
    {
        // inflict blow up damage
        InflictAreaOfEffect( GameObjectHit );

        // The flag is set before broadcasting, so this object's own OnImpendingDestroy does
        // nothing and BlowUp is not re-entered through SelfDestruct.
        if ( !m_HasHandledImpendingDestroy )
        {
            m_HasHandledImpendingDestroy = true;
            Messenger.Broadcast( gameObject, "ImpendingDestroy" );
        }

        if ( !isSilent )
        {
            Messenger.Broadcast( gameObject, "SelfDestruct" );
        }

        if ( null != networkView && Network.isServerOrCellServer )
        {
            Network.Destroy( gameObject );
        } else {
            GameObjectPoolManager.Destroy( gameObject, true );
        }
    }

    /// <summary>
    /// The flags choose which checks apply, with one exception: a target whose health pool exists
    /// but is empty is always rejected.
    /// </summary>
    private bool IsValidTarget(GameObject TestObject, bool CheckInvulnerability, bool CheckStealth, bool CheckEnergyPools, bool CheckTeam, bool CheckDistribution)
    {
        if ( null == TestObject || !TestObject.activeInHierarchy )
        {
            return false;
        }

        if ( CheckTeam && !CheckTargetTeam( TestObject ) )
        {
            return false;
        }

        if ( CheckInvulnerability && GetInvulnerable( TestObject ) )
        {
            return false;
        }

        if ( CheckStealth && GetStealth( TestObject ) )
        {
            return false;
        }

        if ( CheckEnergyPools && !GetEnergyPool( TestObject, EnergyPool.Type.HEALTH, false ) )
        {
            return false;
        }

        // With checkEmpty, GetEnergyPool returns false for an empty health pool, so this line
        // rejects depleted targets whatever CheckEnergyPools says.
        if ( GetEnergyPool( TestObject, EnergyPool.Type.HEALTH, false ) && !GetEnergyPool( TestObject, EnergyPool.Type.HEALTH, true ) )
        {
            return false;
        }

        if ( CheckDistribution && GetTargetDistribution( TestObject ) == 0.0f )
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The target team is preset to -2, so an object with no GetTeam listener is rejected. Allies
    /// match the same team, Originator matches the firer or its ship, and Enemies match any other
    /// team, including -1.
    /// </summary>
    private bool CheckTargetTeam( GameObject TestObject )
    {
        int TargetTeam = -2;
        Messenger<int>.Broadcast( TestObject, "GetTeam", ref TargetTeam, true );
        if ( TargetTeam == -2 )
        {
            return false;
        }

        if ( m_TargetTeam.Allies && TargetTeam == m_Team )
        {
            return true;
        }

        if ( m_TargetTeam.Originator &&
            ( TestObject == m_OriginatingGameObject ||
             ( m_OriginatingPlayerNode != null && 
              m_OriginatingPlayerNode.m_SpawnedObject != null && null != m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance &&
              TestObject == m_OriginatingPlayerNode.m_SpawnedObject.m_ShipInstance.gameObject
             )
            )
          )
        {
            return true;
        }

        if ( m_TargetTeam.Enemies &&
            ( TargetTeam == -1 || TargetTeam != m_Team ) )
        {
            return true;
        }

        return false;
    }

    private bool GetInvulnerable( GameObject TestObject )
    {
        bool isInvulnerable = false;
        EnergyPool.Type bypassType = EnergyPool.Type.HEALTH;
        Messenger<EnergyPool.Type, bool>.Broadcast( TestObject, MsgKeys.GetInvulnerable, ref bypassType, ref isInvulnerable, true );
        return isInvulnerable;
    }

    private bool GetStealth( GameObject TestObject )
    {
        bool isStealthed = false;
        Messenger<bool>.Broadcast( TestObject, "GetIsCloaked", ref isStealthed, true );
        return isStealthed;
    }

    private bool GetEnergyPool( GameObject TestObject, EnergyPool.Type PoolType, bool checkEmpty = false)
    {
        // Scans the pools in component order and answers for the first one of the requested type;
        // with checkEmpty set, that pool must also hold more than zero.
        EnergyPool[] EnergyPools = TestObject.GetComponents< EnergyPool >( );
        foreach ( EnergyPool Pool in EnergyPools )
        {
            if ( checkEmpty && Pool.m_EnergyType == PoolType && Pool.m_Current <= 0.0f )
            {
                return false;
            }
            if ( Pool.m_EnergyType == PoolType )
            {
                return true;
            }
        }

        return false;
    }

    private float GetTargetDistribution(GameObject TestObject)
    {
        return GetTargetDistribution( m_TargetDistribution, TestObject );
    }

    public static float GetTargetDistribution(TargetDistribution targetDistribution, GameObject TestObject )
    {
        // Picks the multiplier for the target's KillTag. The ChaosTitan and SpawnedByPlayer
        // subtypes are checked before the types, so a player-spawned creep gets Other rather than
        // Bogeys. Objects with no KillTag or an unlisted type also get Other.
        KillTag tag = TestObject.GetComponent< KillTag >( );
        if ( null != tag )
        {
            if ( tag.m_KillTagSubType == KillTag.KillTagSubType.ChaosTitan )
            {
                return targetDistribution.Special;
            }
            else if ( tag.m_KillTagSubType == KillTag.KillTagSubType.SpawnedByPlayer )
            {
                return targetDistribution.Other;
            }
            else if ( tag.m_KillTagType == KillTag.KillTagType.DotaCreep ||
                     tag.m_KillTagType == KillTag.KillTagType.Krill )
            {
                return targetDistribution.Bogeys;
            }
            else if ( tag.m_KillTagType == KillTag.KillTagType.Player )
            {
                return targetDistribution.Players;
            }
            else if ( tag.m_KillTagType == KillTag.KillTagType.DotaBase ||
                      tag.m_KillTagType == KillTag.KillTagType.DotaShield ||
                      tag.m_KillTagType == KillTag.KillTagType.DotaTower )
            {
                return targetDistribution.Structures;
            }
        }
        return targetDistribution.Other;
    }

    /// <summary>
    /// Finds the closest valid target within m_FindTargetDistance and prefers the firer's live
    /// target. An existing target narrows the search radius to its current distance, so only closer
    /// objects replace it.
    /// </summary>
    private void UpdateBestTarget( )
    {
        float BestTargetDistSQ = float.MaxValue;
        GameObject NewBestTarget = null;
        float FindTargetDistance = m_FindTargetDistance;

        if ( null != m_BestTarget )
        {
            NewBestTarget = m_BestTarget;

            BestTargetDistSQ = ( m_myTrans.position - m_BestTarget.transform.position ).sqrMagnitude;

            // A target at exactly zero distance is kept without a new search, as long as it is
            // still valid.
            if ( BestTargetDistSQ <= 0.0f )
            {
                if ( IsValidTarget( m_BestTarget, true, !m_CanTargetStealth, false, true, true ) )
                {
                    return;
                }
            }
            else
            {
                FindTargetDistance = Mathf.Sqrt( BestTargetDistSQ );
            }
        }
        
        Transform liveTarget = null;
        if( null != m_OriginatingGameObject ) 
        {
            Messenger< Transform >.Broadcast( m_OriginatingGameObject, "GetLiveTarget", ref liveTarget, true );
        }
        // A valid live target wins regardless of distance.
        if ( null != liveTarget && IsValidTarget( liveTarget.gameObject, true, !m_CanTargetStealth, true, true, true ) )
        {
            NewBestTarget = liveTarget.gameObject;
        }
        else
        {
            Collider[] ShipColliders = Physics.OverlapSphere( m_myTrans.position, FindTargetDistance, m_ShipLayerMask );

            foreach ( Collider currCollider in ShipColliders )
            {
                if ( null == currCollider || null == currCollider.gameObject )
                {
                    continue;
                }
                GameObject currGameObject = currCollider.gameObject;
                float TestDistanceSq = ( currGameObject.transform.position - m_myTrans.position ).sqrMagnitude;
                // The distance test comes first, so objects farther than the current best are
                // never validated.
                if ( TestDistanceSq < BestTargetDistSQ && IsValidTarget( currGameObject, true, !m_CanTargetStealth, true, true, true ) )
                {
                    BestTargetDistSQ = TestDistanceSq;
                    NewBestTarget = currGameObject;
                }
            }
        }
        SetBestTarget( NewBestTarget );
    }

    private void SetBestTarget( GameObject newTarget )
    {
        if ( m_BestTarget != newTarget )
        {
            m_BestTarget = newTarget;
        }
    }

    /// <summary>
    /// Steers in the XY plane: rotation follows the angle to the target, and thrust falls as the
    /// target moves to the side, with m_MinimumThrust as a floor. m_CurrentTarget, which is set for
    /// returning projectiles, takes priority over the searched m_BestTarget.
    /// </summary>
    private void FlyToTarget()
    {
        float thrust = 0.0f;
        bool boost = false;
        
        if ( null != m_CurrentTarget || null != m_BestTarget )
        {
            Transform RigidBodyTransform = ( null != m_RigidBody ) ? m_RigidBody.transform : this.transform;
            Vector3 toTarget = ( null != m_CurrentTarget ) ? m_CurrentTarget.transform.position - RigidBodyTransform.position : m_BestTarget.transform.position - RigidBodyTransform.position;
            toTarget.z = 0.0f; // zero out the z component
            m_DistanceToPlayer = Vector3.Magnitude( toTarget );
            toTarget.Normalize( );
            
            // The body's right axis is treated as forward, and its up axis as the side that
            // decides turn direction.
            m_RigidBodyForward = RigidBodyTransform.right;
            m_RigidBodyForward.z = 0.0f; // zero out the z component
            m_ToTargetDOT = Vector3.Dot( toTarget, m_RigidBodyForward );
            m_RigidBodyRight = RigidBodyTransform.up;
            m_RigidBodyRight.z = 0.0f; // zero out the z component
            m_TurnDOT = Vector3.Dot( m_RigidBodyRight, toTarget );
            
            //Shortest path to orient            
            m_Rotate = 1.0f - Mathf.Max( m_ToTargetDOT, 0.0f );
            if ( m_TurnDOT > 0.0f )
            {
                m_Rotate = 0.0f - m_Rotate;    
            }

            // When the value jumps from about -1 to about +1 between steps, as with a target
            // straight behind, the previous direction is kept so the projectile keeps turning one
            // way.
            if ( ( m_LastRotate <= -0.999f && m_Rotate >= 0.999f ) || ( m_LastRotate >= 0.999f && m_Rotate <= -0.999f ) )
            {
                m_Rotate = m_LastRotate;
            }
            
            m_LastRotate = m_Rotate;
            
            if ( m_UseDesiredAngleRotation )
            {
                // Vector2.Angle returns 0 to 180, so targets below are mirrored into 180 to 360; a
                // target straight down gives 90, which is stored as 270.
                float desiredAngle = Vector2.Angle( Vector2.right, new Vector2( toTarget.x, toTarget.y ) );
                if ( toTarget.y < 0.0f )
                {
                    desiredAngle = 360.0f - desiredAngle;
                }
                
                Messenger< float >.Broadcast( gameObject, "SetDesiredRotation", ref desiredAngle, true );
            }
            else
            {
                Messenger< float >.Broadcast( gameObject, "SetRotate", ref m_Rotate, true );
            }

            // With a magnetize distance, thrust is on only inside that range; otherwise it is
            // always on.
            if ( m_MagnetizeDistance > 0.0f )
            {
                thrust = ( m_DistanceToPlayer < m_MagnetizeDistance ) ? 1.0f : 0.0f;
            }
            else
            {
                thrust = 1.0f;
            }
            
            // A target directly to the side gives a heading of 0 and no thrust, while a target
            // ahead or behind gives 1.
            float heading = 1.0f - Mathf.Clamp( Mathf.Abs( m_TurnDOT ), 0.0f, 1.0f ); 
            thrust *= heading;
            
            // The floor is applied after the heading reduction, so a nonzero minimum keeps the
            // projectile moving.
            if ( thrust < m_MinimumThrust )
            {
                thrust = m_MinimumThrust;
            }
            
            Messenger< float, bool >.Broadcast( gameObject, "SetThrust", ref thrust, ref boost, true );
        }
        else if ( m_MinimumThrust > 0.0f)
        {
            // With no target at all, a positive minimum thrust still drives the projectile
            // forward.
            thrust = m_MinimumThrust;
            Messenger< float, bool >.Broadcast( gameObject, "SetThrust", ref thrust, ref boost, true );
        }
    }

    /// <summary>
    /// Applies the originator's on-hit effects, then the listed target effects, which are gated by
    /// chance and loadout level. When effects are chance-based or server-only, the server mirrors
    /// the outcome to clients through RPCStatus.
    /// </summary>
    private void ApplyStatusEffects(GameObject OriginatorObject, GameObject TargetObject, bool SkipTargetEffects = false, bool FromNetwork = false)
    {
        if ( null == TargetObject )
        {
            return;
        }

        bool AppliedEffect = false;
        
        // The originator's on-hit effects ignore m_ChanceToApplyStatusEffects; each is taken from
        // the pool at this projectile's position and fired at the target.
        if ( null != OriginatorObject )
        {
            StatusEffect[] OriginatorStatusEffects = null;
            StatusEffectApplyStatus.WhenToApply whenToApply = StatusEffectApplyStatus.WhenToApply.ON_HIT;
            Messenger< StatusEffect[], StatusEffectApplyStatus.WhenToApply >.Broadcast(
                OriginatorObject, "GetStatusEffectsToApply", ref OriginatorStatusEffects, ref whenToApply, true );
            if ( null != OriginatorStatusEffects )
            {
                foreach ( StatusEffect Effect in OriginatorStatusEffects )
                {
                    GameObject EffectPrefab = Effect.gameObject;
                    StatusEffect EffectInstantiated = GameObjectPoolManager.Instantiate( EffectPrefab, m_myTrans.position, m_myTrans.rotation ).GetComponent< StatusEffect >( );
                    EffectInstantiated.SetOriginator( m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout );
                    EffectInstantiated.Fire( TargetObject );

                    AppliedEffect = true;
                }
            }
        }

        bool skipTargetedEffects = SkipTargetEffects;
        if ( !SkipTargetEffects && m_ChanceToApplyStatusEffects < 1.0f )
        {
            // A connected client never rolls the chance itself: it applies effects only when the
            // call came from RPCStatus, which carries the server's decision. Elsewhere a random
            // value above the chance skips them, so a chance of 0.3 applies about 30 percent of
            // the time.
            skipTargetedEffects = ( Network.isClient && Network.status == NetworkStatus.Connected ) ?
                                      !FromNetwork :
                                      ( UnityEngine.Random.value > m_ChanceToApplyStatusEffects );
        }

        bool skipListedEffects = skipTargetedEffects;
        // With a loadout check set, the originator reports its level for that check; a level below
        // m_StatusEffectLoadoutLevelRequired applies no listed effects.
        if ( -1 != m_StatusEffectLoadoutCheck && !skipListedEffects )
        {
            int projectileLoadoutLevel = 0;
            if ( null != OriginatorObject )
            {
                Messenger< int, int >.Broadcast( OriginatorObject, "GetStatusEffectBoost", ref m_StatusEffectLoadoutCheck, ref projectileLoadoutLevel, true );
            }

            if ( projectileLoadoutLevel < m_StatusEffectLoadoutLevelRequired )
            {
                skipListedEffects = true;
            }
            else if ( m_StatusEffectUseLoadoutLevel )
            {
                // In level mode only one effect applies, indexed by how far the level exceeds the
                // requirement, so a requirement of 2 and a level of 3 picks index 1. A level past
                // the end of the list applies nothing.
                if ( m_TargetStatusEffects.Length > projectileLoadoutLevel - m_StatusEffectLoadoutLevelRequired )
                {
                    StatusEffect EffectPrefab = m_TargetStatusEffects[ projectileLoadoutLevel - m_StatusEffectLoadoutLevelRequired ];
                    if ( null == EffectPrefab )
                    {
                        Debug.LogWarning( "NULL effect in Projectile->TargetStatusEffects for object " + gameObject.name );
                    }
                    else
                    {
                        StatusEffect EffectInstantiated = GameObjectPoolManager.Instantiate( EffectPrefab.gameObject, m_myTrans.position, m_myTrans.rotation ).GetComponent< StatusEffect >( );
                        EffectInstantiated.SetOriginator( m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout );
                        EffectInstantiated.Fire( TargetObject );

                        AppliedEffect = true;
                    }
                }

                // Level mode never falls through to applying the whole list.
                skipListedEffects = true;
            }
        }

        if ( !skipListedEffects )
        {
            foreach ( StatusEffect EffectPrefab in m_TargetStatusEffects )
            {
                if ( null == EffectPrefab )
                {
                    Debug.LogWarning( "NULL effect in Projectile->TargetStatusEffects for object " + gameObject.name );
                }
                else
                {
                    StatusEffect EffectInstantiated = GameObjectPoolManager.Instantiate( EffectPrefab.gameObject, m_myTrans.position, m_myTrans.rotation ).GetComponent< StatusEffect >( );
                    // Effects can be set to last exactly as long as this projectile has left to
                    // live.
                    if ( m_StatusEffectsUseRemainingLifetime )
                    {
                        EffectInstantiated.SetDuration( m_LifeTimer.GetRemaining( ) );
                    }
                    EffectInstantiated.SetOriginator( m_OriginatingGameObject, m_OriginatingPlayerNode, m_OriginatingLoadout );
                    EffectInstantiated.Fire( TargetObject );

                    AppliedEffect = true;
                }
            }
        }

        // The server sends the skip decision with both view IDs so clients replay the same
        // outcome; an object without a NetworkView is sent as unassigned.
        if ( ( Network.isServerOrCellServer && ( m_ServerOnly || m_ChanceToApplyStatusEffects < 1.0f ) ) && AppliedEffect && null != networkView )
        {
            NetworkView OriginatorNetworkView = ( null != OriginatorObject ) ? OriginatorObject.GetComponent< NetworkView >( ) : null;
            NetworkView TargetNetworkView = ( null != TargetObject ) ? TargetObject.GetComponent< NetworkView >( ) : null;

            NetworkViewID OriginatorNetworkViewID = ( null != OriginatorNetworkView ) ? OriginatorNetworkView.viewID : NetworkViewID.unassigned;
            NetworkViewID TargetNetworkViewID = ( null != TargetNetworkView ) ? TargetNetworkView.viewID : NetworkViewID.unassigned;

            NetworkManager.RPC( networkView, "RPCStatus", RPCMode.Others, new object[] { OriginatorNetworkViewID, TargetNetworkViewID, skipTargetedEffects } );
		}
    }

    protected void CancelStatusEffects(GameObject OriginatorObject, GameObject TargetObject)
    {
    }

    /// <summary>
    /// The default blows up with no hit object and with the SelfDestruct broadcast; subclasses can
    /// override it.
    /// </summary>
    protected virtual void SelfDestruct()
    {
        BlowUp( null, false );
    }

    /// <summary>
    /// Waits a frame, then sends RPCClientOnFired, but only once this projectile's network view has
    /// an assigned ID and the originator has a network view.
    /// </summary>
    private IEnumerator DoClientOnFired()
    {
        yield return null;

        if ( null != m_OriginatingGameObject && null != networkView && NetworkViewID.unassigned != networkView.viewID )
        {
            NetworkView OriginatingNetworkView = m_OriginatingGameObject.GetComponent< NetworkView >( );
            if ( null != OriginatingNetworkView )
            {
                // -1 marks that there is no loadout; RPCClientOnFired then skips the hardpoint
                // lookup.
                short HardpointSlotIndex = ( null != m_OriginatingLoadout ) ? (short)m_OriginatingLoadout.GetHardpointSlotIndex() : (short)-1;
                short ChildLoadoutIndex = ( null != m_OriginatingLoadout ) ? (short)m_OriginatingLoadout.GetChildLoadoutIndex() : (short)-1;
                NetworkManager.RPC(
                    networkView, "RPCClientOnFired", RPCMode.Others, new object[] { OriginatingNetworkView.viewID, HardpointSlotIndex, ChildLoadoutIndex } );
            }
        }
    }

    private void PlayHitEffect( GameObject SourceGameObject, GameObject TargetGameObject )
    {
        PlayHitEffect( SourceGameObject, TargetGameObject, false );
    }

    /// <summary>
    /// Plays the hit effect, any special hit effect the target has, and the originator's hit
    /// effect. On the server it also sends RPCHitFX when anything played on the target.
    /// </summary>
    private void PlayHitEffect( GameObject SourceGameObject, GameObject TargetGameObject, bool UseTargetGameObjectPosition )
    {
        bool rpcEffectsPlayOnTarget = false;
        bool IsMyPlayerNode = m_OriginatingPlayerNode != null && m_OriginatingPlayerNode.m_IsMe;
        
        if ( null != SourceGameObject && null != m_HitEffect )
        {
            Vector3? HitEffectPosition = null;
            Quaternion HitEffectRotation = transform.rotation;
            if ( null != TargetGameObject )
            {
                Collider collider = SourceGameObject.GetComponent<Collider>();
                if( null != collider && collider is SphereCollider )
                {
                    SphereCollider SourceGameObjectCollider = collider as SphereCollider;
                    if (null != SourceGameObjectCollider)
                    {
                        Vector3 EffectOrigin = SourceGameObject.transform.position;
                        Vector3 contactPoint = TargetGameObject.transform.position;
                        Vector3 rawContactNormal = contactPoint - EffectOrigin;
                        float rawContactMag = rawContactNormal.magnitude;
                        Vector3 contactNormal = rawContactMag > Mathf.Epsilon ? rawContactNormal / rawContactMag : rawContactNormal;
                        // Places the effect on the source sphere's surface facing the target, or
                        // at the target itself when it lies inside the radius; with a radius of 2
                        // and a target 5 away, the effect sits 2 units along the line.
                        HitEffectPosition = ( rawContactMag <= SourceGameObjectCollider.radius ) ? contactPoint : ( EffectOrigin + contactNormal * SourceGameObjectCollider.radius );
                    }
                }
            }

            BasicEffect.PlayEffect( SourceGameObject, m_HitEffect, TargetGameObject, UseTargetGameObjectPosition, -2, IsMyPlayerNode, HitEffectPosition, HitEffectRotation );
            rpcEffectsPlayOnTarget = true;
        }

        if( null != TargetGameObject )
        {
            // OR-ed in so that a true result from the target's special hit effect broadcast also
            // triggers the RPC.
            rpcEffectsPlayOnTarget |= Messenger<GameObject>.Broadcast(TargetGameObject, MsgKeys.PlaySpecialHitEffect, ref SourceGameObject, true); // The target may have effects that need playing...
        }

        if ( Network.isServerOrCellServer && m_ServerOnly && rpcEffectsPlayOnTarget && null != networkView )
        {
            NetworkView SourceNetworkView = ( null != SourceGameObject ) ? SourceGameObject.GetComponent< NetworkView >( ) : null;
            NetworkView TargetNetworkView = ( null != TargetGameObject ) ? TargetGameObject.GetComponent< NetworkView >( ) : null;

            NetworkViewID SourceNetworkViewID = ( null != SourceNetworkView ) ? SourceNetworkView.viewID : NetworkViewID.unassigned;
            NetworkViewID TargetNetworkViewID = ( null != TargetNetworkView ) ? TargetNetworkView.viewID : NetworkViewID.unassigned;

            NetworkManager.RPC( networkView, "RPCHitFX", RPCMode.Others, new object[] { SourceNetworkViewID, TargetNetworkViewID } );
        }

        if ( null != m_HitEffectOriginator && null != m_OriginatingGameObject )
        {
            // The originator's own hit effect plays on the originator, with this projectile as its
            // target.
            BasicEffect.PlayEffect( m_OriginatingGameObject, m_HitEffectOriginator, gameObject, false, m_Team, IsMyPlayerNode );
        }
    }

    /// <summary>
    /// Filters the overlap results into the list of AoE victims, in the order of the checks below.
    /// </summary>
    private void ScanValidAoETargetColliders( GameObject GameObjectHit, ref Collider[] PossibleTargetColliders, ref ArrayList ValidTargetColliders )
    {
        if ( PossibleTargetColliders == null || ValidTargetColliders == null )
        {
            return;
        }

        foreach ( Collider Target in PossibleTargetColliders )
        {
            // Colliders on layer 16 or on the walls layer never take AoE.
            if ( Target.gameObject.layer == 16 ||
                 Target.gameObject.layer == m_WallsLayer )
            {
                continue;
            }

            // Unless a hit inflicts both damages, the object hit directly is left out of the
            // blast.
            if ( !m_HitInflictsBothDamages && null != GameObjectHit )
            {
                if ( null != GameObjectHit && Target.gameObject.GetInstanceID( ) == GameObjectHit.GetInstanceID( ) )
                {
                    continue;
                }
            }

            if ( m_AreaOfEffectIgnoreOriginator && Target.gameObject == m_OriginatingGameObject )
            {
                continue;
            }

            if ( null != m_SpawnStickyProjectile && Target.gameObject.GetInstanceID( ) == m_SpawnedStickyInstanceID )
            {
                continue;
            }

            // Propagating stickies skip every object already in the shared chain list.
            if ( m_StickyPropagationCharges > 0 && null != m_StickysPreviousTargets && m_StickysPreviousTargets.Contains( Target.gameObject ) )
            {
                continue;
            }

            GameObject PossibleTargetObject = Target.gameObject;
            if ( !IsValidTarget( PossibleTargetObject, true, !m_AreaOfEffectCanHitStealth, false, true, true ) )
            {
                continue;
            }

            // Negative AoE damage heals; towers and targets already at or above their maximum of
            // the projectile's energy type are skipped.
            if ( m_AreaOfEffectEnergyDamage < 0.0f )
            {
                // tower healing isn't allowed for regular projectile->AoE healing
                ENDTags RefTags = PossibleTargetObject.GetComponent<ENDTags>();
                if (null != RefTags && RefTags.IsA("tower"))
                {
                    continue;
                }

                float CurrentHealth = 0.0f;
                float MaxHealth = 0.0f;
                Messenger<EnergyPool.Type, float>.Broadcast( PossibleTargetObject, "GetMaxEnergy", ref m_EnergyType, ref MaxHealth, true );
                Messenger<EnergyPool.Type, float>.Broadcast( PossibleTargetObject, "GetCurrentEnergy", ref m_EnergyType, ref CurrentHealth, true );
                if ( CurrentHealth >= MaxHealth )
                {
                    continue;    
                }
            }

            // OkToCollide runs last because it records collision times, so targets rejected by
            // earlier checks never start a cooldown.
            if ( OkToCollide( PossibleTargetObject ) )
            {
                ValidTargetColliders.Add( Target );
            }
        }
        ValidTargetColliders.TrimToSize();
    }

    /// <summary>
    /// Applies one blast or pulse: it checks whether it may fire, optionally decloaks the firer,
    /// gathers the targets, and applies damage to each one up to m_AreaOfEffectMaxTargets.
    /// </summary>
    private void InflictAreaOfEffect( GameObject GameObjectHit )
    {
        // Returns early when the radius is not positive, unless the projectile is stuck with a
        // negative radius or m_ForceInflictSelf is set. Pulsing auras also return while the pulse
        // timer has not elapsed or once the pulse cap is reached; a cap of -1 is unlimited.
        if ( ( ( m_AreaOfEffectRadius <= 0 && !( m_AreaOfEffectRadius < 0 && m_IsStuckToSomething ) && !m_ForceInflictSelf ) ) ||
             ( m_AreaOfEffectFrequency > 0 &&
               ( !m_AoEFrequencyTimer.GetIsElapsed( ) || ( m_MaxTimesToProcAoE >= 0 && m_MaxTimesToProcAoE <= m_NumberOfTimesAuraProcced ) ) ) )
        {
            return;
        }

        ++m_NumberOfTimesAuraProcced;

        // Firing an AoE can break the firer's cloak, and the server also tells clients about the
        // decloak.
        if ( m_AreaOfEffectCancelsStealth && null != m_OriginatingGameObject )
        {
            bool SomethingIsStealthed = false;
            Messenger< bool >.Broadcast( m_OriginatingGameObject, "GetIsCloaked", ref SomethingIsStealthed, true );
            if ( SomethingIsStealthed )
            {
                LoadoutCloak.ECloakType Type = LoadoutCloak.ECloakType.FIRE; 
                m_OriginatingGameObject.BroadcastMessage("OnDecloak", Type, SendMessageOptions.DontRequireReceiver );

                if ( Network.isServerOrCellServer && null != NetworkObject.sm_Self )
                {
                    NetworkObject.sm_Self.SendClientDecloak( m_OriginatingGameObject, Type, true );
                }
            }
        }

        int ValidTargets = m_AreaOfEffectMaxTargets;
        bool AppliedEffect = false;
        GameObject CurrentFiringObject = m_OriginatingGameObject;

        Collider[] PossibleTargetColliders = null;

        // A negative radius means no sphere search: the target is the projectile's own collider
        // when forcing self, otherwise the parent it is stuck to, or nothing when there is no
        // parent.
        if ( m_AreaOfEffectRadius < 0 && ( m_IsStuckToSomething || m_ForceInflictSelf ) )
        {
            if ( m_ForceInflictSelf )
            {
                PossibleTargetColliders = new Collider[ 1 ] { transform.GetComponent< Collider >( ) };
            }
            else
            {
                PossibleTargetColliders = ( null != transform.parent ) ? new Collider [ 1 ] { transform.parent.GetComponent< Collider >( ) } : new Collider[ 0 ];
            }
        }
        else
        {
            Collider[] AoEColliders = Physics.OverlapSphere( m_myTrans.position, m_AreaOfEffectRadius, m_AreaOfEffectCollisionLayers.value );

            ArrayList ValidTargetCollidersArrayList = new ArrayList( AoEColliders.Length );
            ScanValidAoETargetColliders( GameObjectHit, ref AoEColliders, ref ValidTargetCollidersArrayList );

            PossibleTargetColliders = (Collider[])ValidTargetCollidersArrayList.ToArray(typeof(Collider));

            if ( m_RandomizeTargets )
            {
                Utilities.Shuffle<Collider>(PossibleTargetColliders);
            }
            // Swaps the first candidate with a player-owned energy pool to the front, so a
            // max-target limit reaches a player before anything else.
            if ( m_AreaOfEffectPrioritizePlayers && PossibleTargetColliders.Length > 0 )
            {
                for ( int i = 0; i < PossibleTargetColliders.Length; i++ )
                {
                    EnergyPool tmpPool = PossibleTargetColliders[i].GetComponent<EnergyPool>();
                    PlayerNode tmpNode = null;
                    if ( null != tmpPool )
                    {
                        tmpNode = tmpPool.GetPlayerNode();
                        if ( tmpNode != null )
                        {
                            Collider tmp = PossibleTargetColliders[i];
                            PossibleTargetColliders[i] = PossibleTargetColliders[0];
                            PossibleTargetColliders[0] = tmp;
                            break;
                        }
                    }
                }
            }
        }

        // RemainingTargets, the candidate count, goes into ApplyAoEToColliderObject's ValidTargets
        // parameter and divides damage, so three candidates each take a third. ValidTargets, which
        // starts at m_AreaOfEffectMaxTargets, goes into its RemainingTargets parameter and drops
        // by one per accepted hit, which ends the loop once the cap is reached.
        int RemainingTargets = PossibleTargetColliders.Length;
        foreach ( Collider CurrentCollidingCollider in PossibleTargetColliders )
        {
            AppliedEffect = ApplyAoEToColliderObject( CurrentCollidingCollider, ref RemainingTargets, ref ValidTargets, ref CurrentFiringObject, GameObjectHit );
            if ( m_AreaOfEffectMaxTargets > 0 && ValidTargets < 1 )
            {
                break;
            }
        }

        // When the last collider processed took nothing, the remembered target is cleared, so the
        // next pulse starts again from full damage.
        if ( !AppliedEffect )
        {
            m_LastAoETargetInstanceID = 0;
        }
    }

    /// <summary>
    /// Applies the AoE to one collider. It computes distance falloff, per-tick scaling on a
    /// repeated target, modifiers, target sharing and bonus, and distribution, then sends
    /// AlterEnergy and follows with the sticky, status effects, energy steal and hit effect.
    /// Returns whether the broadcast was accepted.
    /// </summary>
    protected virtual bool ApplyAoEToColliderObject( Collider CurrentCollidingCollider, ref int ValidTargets, ref int RemainingTargets, ref GameObject OriginatingGameObject, GameObject GameObjectHit )
    {
        if ( null == CurrentCollidingCollider )
        {
            return false;
        }

        if ( m_StickyPropagationCharges > 0 && null != m_StickysPreviousTargets && m_StickysPreviousTargets.Contains( CurrentCollidingCollider.gameObject ) )
        {
            return false;
        }

        GameObject CurrentCollidingObject = CurrentCollidingCollider.gameObject;

        // Distance is measured to the nearest point of the collider's bounds, so large targets
        // suffer less falloff.
        Vector3 ClosestPointOnBounds = CurrentCollidingCollider.ClosestPointOnBounds( m_myTrans.position );
        float distToObjectCenter = Vector3.Distance( ClosestPointOnBounds, m_myTrans.position );
        // With a falloff of 1, a radius of 10 and a distance of 4, damage is scaled by 0.6; a
        // falloff of 0 gives full damage everywhere.
        float DistanceScaleDamage = 1.0f - Mathf.Clamp01( distToObjectCenter / m_AreaOfEffectRadius ) * m_AreaOfEffectFalloff;

        float NewDamage = 0.0f;
        // The same target on consecutive calls has its damage multiplied each time, so 10 with a
        // scale of 1.5 becomes 15 and then 22.5; a new target restarts from the base.
        if ( m_LastAoETargetInstanceID == CurrentCollidingCollider.gameObject.GetInstanceID( ) )
        {
            m_AoEDamageLastTick *= m_AreaOfEffectScaleDamagePerTick;
        }
        else
        {
            m_LastAoETargetInstanceID = CurrentCollidingCollider.gameObject.GetInstanceID();
            // Within the safety window after firing, the safety AoE damage replaces the normal
            // amount.
            if (m_UseSafetyTimer && (Time.time - m_FiredTime) < m_SafetyTimer)
            {
                m_AoEDamageLastTick = m_SafetyTimerAOEDamage;
            }
            else
            {
                m_AoEDamageLastTick = m_AreaOfEffectEnergyDamage;
            }
            // Negative amounts heal and use the heal modifier, positive ones damage and use the
            // damage modifier, and each is clamped so no modifier can flip its sign: -20 with 0.5
            // becomes -30, and 10 with -2 becomes 0.
            if ( m_AoEDamageLastTick < 0f )
            {
                m_AoEDamageLastTick = Mathf.Min( 0f, m_AoEDamageLastTick + ( m_AoEDamageLastTick * m_HealIncreaseModifier ) );
            }
            else
            {
                m_AoEDamageLastTick = Mathf.Max( 0f, m_AoEDamageLastTick + ( m_AoEDamageLastTick * m_DamageIncreaseModifier ) );
            }
        }
        // Energy deltas are negative for damage, so positive AoE damage is negated here.
        NewDamage = DistanceScaleDamage * -m_AoEDamageLastTick;

        if ( m_AreaOfEffectDivideByTargets && ValidTargets > 0 )
        {
            NewDamage /= ValidTargets;
        }

        // With a bonus of 0.2 and 3 targets, -10 becomes -10 + (-10 × 0.2 × 2) = -14.
        if ( m_AreaOfEffectBonusDamagePerTarget > 0f && ValidTargets > 1 )
        {
            // Increase damage (i.e. the negative number) by the bonus damage percentage per extra target
            NewDamage += NewDamage * m_AreaOfEffectBonusDamagePerTarget * (ValidTargets - 1);
        }

        float distPercent = GetTargetDistribution( CurrentCollidingObject );
        NewDamage *= distPercent;

        bool appliedEffect = false;

        EnergyPool.AlterEnergyParams AoEDamageParams = new EnergyPool.AlterEnergyParams();
        AoEDamageParams.EnergyType = m_EnergyType;
        AoEDamageParams.EnergyDelta = NewDamage;
        AoEDamageParams.Instigator = OriginatingGameObject;
        AoEDamageParams.DamageDisplay = m_DamageDisplayName;
        AoEDamageParams.ProjectileRef = this;
        AoEDamageParams.Team = m_Team;
        AoEDamageParams.IsAOE = true;
        AoEDamageParams.Destroyed = false;

        // The follow-up steps run only when the AlterEnergy broadcast returns true.
        if (Messenger<EnergyPool.AlterEnergyParams>.Broadcast(CurrentCollidingObject, "AlterEnergy", ref AoEDamageParams, true))
        {
            // AoE spawns stickies only on pulses with no direct hit, since HandleCollision spawns
            // its own for direct hits; destroyed targets get none.
            if (null == GameObjectHit && null != m_SpawnStickyProjectile && !AoEDamageParams.Destroyed)
            {
                SpawnSticky( CurrentCollidingObject, null );
            }
            if ( !AoEDamageParams.Destroyed )
            {
                ApplyStatusEffects(OriginatingGameObject, CurrentCollidingObject);
            }
            --RemainingTargets;
            appliedEffect = true;
            
            bool IsTower = false;
            ENDTags RefTags = CurrentCollidingObject.GetComponent<ENDTags>();
            if (null != RefTags && RefTags.IsA("tower"))
            {
                IsTower = true;
            }
            
            // process our energy stealing.
            // note that it is done with negates or "effects" in mind, since
            // they should only happen if our AoE was an attack (we are negative
            // damage)
            if (null != OriginatingGameObject && NewDamage < 0 && !IsTower)
            {
                // Each pool type has its own steal percentage, and the projectile's own energy
                // type also adds m_PercentDmgReturned; -20 damage with 0.25 steal returns +5 to
                // the originator.
                for (int i = 0; i < m_EnergyStealAddition.Length; i++)
                {
                    float stealPercent = m_EnergyStealAddition[i];
                    if (i == (int)m_EnergyType)
                    {
                        stealPercent += this.m_PercentDmgReturned;
                    }

                    if (stealPercent > 0.0f)
                    {
                        AoEDamageParams.EnergyType = (EnergyPool.Type)i;
                        AoEDamageParams.EnergyDelta = NewDamage * stealPercent * -1;
                        AoEDamageParams.Instigator = OriginatingGameObject;
                        AoEDamageParams.DamageDisplay = m_DamageDisplayName;
                        AoEDamageParams.ProjectileRef = this;
                        AoEDamageParams.Team = m_Team;
                        AoEDamageParams.IsAOE = false;

                        Messenger<EnergyPool.AlterEnergyParams>.Broadcast(OriginatingGameObject, "AlterEnergy", ref AoEDamageParams, true);
                    }
                }
            }

            // Reflect-damage projectiles skip the per-target hit effect; ReflectDamage plays its
            // own.
            if ( !m_IsReflectDamage )
            {
                PlayHitEffect( CurrentCollidingCollider.gameObject, gameObject );
            }
        }

        return appliedEffect;
    }

    /// <summary>
    /// Decides whether a hit on this object may count now. The cooldown check records the hit time,
    /// so this should be called only once per real hit.
    /// </summary>
    private bool OkToCollide( GameObject GameObjectHit )
    {
        if ( m_UseSafetyTimer && m_SafetyTimerPreventsExplosion && ( Time.time - m_FiredTime ) < m_SafetyTimer )
        {
            return false;
        }

        // Detached stickies do not collide with the object they were placed on.
        if ( m_StickyIsDetached && null != m_StuckToObject && GameObjectHit == m_StuckToObject )
        {
            return false;
        }

        if ( m_CheckParentDepotInvulnerability && null != m_OriginatingGameObject)
        {
            bool IsInvulnerable = false;
            EnergyPool.Type t = EnergyPool.Type.HEALTH;
            Messenger<bool, EnergyPool.Type>.Broadcast( m_OriginatingGameObject, MsgKeys.GetDepotInvulnerable, ref IsInvulnerable, ref t, true );
            if ( IsInvulnerable )
            {
                return false;
            }
        }

        // A nonzero prefab cooldown lets the hit object veto the collision through its
        // CanProjectileCollide listeners.
        if ( 0.0f != m_PrefabCollisionCooldown )
        {
            Projectile ProjectileRef = this;
            bool CanCollide = true;
            Messenger<Projectile, EnergyPool.Type, bool>.Broadcast( GameObjectHit, "CanProjectileCollide", ref ProjectileRef, ref m_EnergyType, ref CanCollide, true );
            if ( !CanCollide )
            {
                return false;
            }
        }

        // A per-object cooldown keyed by instance ID: the first hit is recorded and allowed, later
        // hits within m_CollisionCooldown seconds are refused, and an allowed later hit updates
        // the stored time.
        if ( 0.0f != m_CollisionCooldown )
        {
            float LastCollisionTime = 0.0f;
            if ( !m_LastCollisionTimes.TryGetValue( GameObjectHit.GetInstanceID( ), out LastCollisionTime ) )
            {
                m_LastCollisionTimes.Add( GameObjectHit.GetInstanceID( ), Time.time );
            }
            else
            {
                if ( ( Time.time - LastCollisionTime ) < m_CollisionCooldown )
                {
                    return false;
                }
                else
                {
                    m_LastCollisionTimes[ GameObjectHit.GetInstanceID( )] = Time.time;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// A wall hit plays the hit effect at the wall's position, then blows up or turns back, and
    /// returns true so HandleCollision stops.
    /// </summary>
    private bool CheckForCollidedWithWall( GameObject GameObjectHit )
    {
        if ( m_CollidesWithWalls && GameObjectHit.layer == m_WallsLayer )
        {
            PlayHitEffect( GameObjectHit, gameObject, true );
            if ( !m_ReturnAfterHit )
            {
                BlowUp(GameObjectHit, false);
            }
            else
            {
                ReturnToFiringShip();
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Resolves one hit. A returning projectile that reaches its firer ends. Otherwise, after
    /// OkToCollide and the wall check, it computes damage and impact force, then either counts down
    /// m_HitsToKill against projectiles or damages the target and applies the follow-up steps.
    /// </summary>
    private void HandleCollision(GameObject GameObjectHit, Collision CollisionInfo)
    {
        if (m_ReturnToFirer && null != m_OriginatingGameObject && GameObjectHit == m_OriginatingGameObject)
        {
            BlowUp(GameObjectHit, false);
            if ( null != m_OriginatingLoadout )
            {
                Messenger.Broadcast( m_OriginatingLoadout.gameObject, "ProjectileReturned" );
            }
        }
        else if ( OkToCollide( GameObjectHit ) && !CheckForCollidedWithWall( GameObjectHit ) )
        {
            bool isWall = GameObjectHit.layer == m_WallsLayer;
            // Direct hits are checked only for team and distribution.
            bool isValidTarget = IsValidTarget( GameObjectHit, false, false, false, true, true );

            // Uses the same sign-preserving modifier rule as the AoE, so damage of 10 with a
            // damage increase of 0.3 gives 13.
            float healDamageAmt = ( m_EnergyDamage < 0f ) 
                ? Mathf.Min( 0f, m_EnergyDamage + ( m_EnergyDamage * m_HealIncreaseModifier ) )
                : Mathf.Max( 0f, m_EnergyDamage + ( m_EnergyDamage * m_DamageIncreaseModifier ) );

            // Adds a percentage of the target's current energy, so 10 percent of 200 adds 20.
            if( m_EnergyDamagePercentCurrent != 0)
            {
                float tempEnergy = 0;
                Messenger<EnergyPool.Type, float>.Broadcast( GameObjectHit, "GetCurrentEnergy", ref m_EnergyType, ref tempEnergy, true );
                healDamageAmt += tempEnergy * (m_EnergyDamagePercentCurrent/100f);
            }

            float baseDamage = -healDamageAmt;

            // During the safety window the safety damage replaces everything computed above;
            // distribution and distance falloff still apply to it.
            if ( m_UseSafetyTimer && ( Time.time - m_FiredTime ) < m_SafetyTimer )
            {
                baseDamage = -m_SafetyTimerEnergyDamage;
            }
			
            float distPercent = GetTargetDistribution( GameObjectHit );
            baseDamage *= distPercent;
			
            // Linear falloff between the minimum and maximum distances: with a minimum of 10, a
            // maximum of 30 and 50 percent falloff, a hit at 20 units is scaled by 0.75, and
            // anything beyond 30 stays at 0.5.
            if ( m_DamageFalloffPercent > 0.0f && m_DamageFalloffDistanceMax > 0.0f )
            {
                float dist = ( m_myTrans.position - GameObjectHit.transform.position ).magnitude;
                if ( dist > m_DamageFalloffDistanceMin )
                {
                    float result = 1.0f - m_DamageFalloffPercent;
                    if ( dist < m_DamageFalloffDistanceMax && m_DamageFalloffDistanceMax > m_DamageFalloffDistanceMin )
                    {
                        result = Mathf.Lerp( 1.0f, result, ( dist - m_DamageFalloffDistanceMin ) / ( m_DamageFalloffDistanceMax - m_DamageFalloffDistanceMin ) );
                    }
                    baseDamage *= result;
                }
            }

            GameObject OriginatingGameObject = m_OriginatingGameObject;

            Projectile OtherProjectile = GameObjectHit.GetComponent< Projectile >( );
            bool OtherIsProjectile = null != OtherProjectile;

            Rigidbody GameObjectHitRigidBody = GameObjectHit.GetComponent< Rigidbody >( );
            if ( isValidTarget && m_ImpactForce > 0.0f && null != GameObjectHitRigidBody )
            {
                Vector3 impactDir = GameObjectHit.transform.position - m_myTrans.position;
                impactDir.Normalize( );

                // Bodies with a mass above 0 and up to 1 receive a thousandth of the force.
                if ( GameObjectHitRigidBody.mass > 1.0f )
                {
                    impactDir *= m_ImpactForce;
                }
                else if ( GameObjectHitRigidBody.mass > 0.0f )
                {
                    impactDir *= ( m_ImpactForce * 0.001f );
                }
                else
                {
                    // If the mass is 0 (like for depots, they're at 0.000005) those depots hurl off into space
                    impactDir *= m_ImpactForce;
                }

                if ( null != OtherProjectile )
                {
                    impactDir *= OtherProjectile.m_ImpactForceReceiverScalar;
                }

                GameObjectHitRigidBody.AddForce( impactDir, m_ImpactForceMode );
            }

            // Projectiles with m_HitsToKill count down hits from ordinary projectiles and blow up
            // on the last one, without damaging those projectiles.
            if ( OtherIsProjectile && 0 < m_HitsToKill && !OtherProjectile.m_TriggerAbsorbsProjectiles && !OtherProjectile.m_DontDestroyCollidingProjectiles )
            {
                --m_HitsToKill;
                if ( 0 == m_HitsToKill )
                {
                    BlowUp( GameObjectHit, false );
                }
            }
            else if ( isValidTarget || isWall )
            {
                ENDTags triggerTags = GameObjectHit.GetComponent<ENDTags>( );
                bool isDepotTrigger = null != triggerTags && triggerTags.IsA("depot");

                EnergyPool.AlterEnergyParams DamageToTargetParams = new EnergyPool.AlterEnergyParams();
                DamageToTargetParams.EnergyType = m_EnergyType;
                DamageToTargetParams.EnergyDelta = baseDamage;
                DamageToTargetParams.Instigator = OriginatingGameObject;
                DamageToTargetParams.DamageDisplay = m_DamageDisplayName;
                DamageToTargetParams.ProjectileRef = this;
                DamageToTargetParams.Team = m_Team;
                DamageToTargetParams.IsAOE = false;
                DamageToTargetParams.Destroyed = false;

                bool appliedEffect = Messenger<EnergyPool.AlterEnergyParams>.Broadcast(GameObjectHit, "AlterEnergy", ref DamageToTargetParams, true);
                bool ObjectDestroyed = DamageToTargetParams.Destroyed;

                // Depot triggers and hits with no accepting listener stop here. With
                // m_InflictHitOnAnyCollision set, an unaccepted hit still goes on to the hit
                // effect and to the blow-up or return below.
                if (isDepotTrigger || (!appliedEffect && !m_InflictHitOnAnyCollision))
                {
                    return;
                }
                
                // On walls, status effects need an accepted change, and destroyed targets get none
                // at all.
                if ( ( !isWall || appliedEffect ) && !ObjectDestroyed )
                {
                    ApplyStatusEffects(OriginatingGameObject, GameObjectHit);
                }

                // process our energy stealing.
                // note that it is done with negates or "effects" in mind, since
                // they should only happen if our AoE was an attack (we are negative
                // damage)
                if ( appliedEffect )
                {
                    bool IsTower = false;
                    ENDTags RefTags = GameObjectHit.GetComponent<ENDTags>();
                    if ( null != RefTags && RefTags.IsA("tower") )
                    {
                        IsTower = true;
                    }

                    if ( null != m_OriginatingGameObject && baseDamage < 0 && !IsTower)
                    {
                        for (int i = 0; i < m_EnergyStealAddition.Length; i++)
                        {
                            float stealPercent = m_EnergyStealAddition[i];
                            if (i == (int)m_EnergyType)
                            {
                                stealPercent += this.m_PercentDmgReturned;
                            }

                            if (stealPercent > 0.0f)
                            {
                                DamageToTargetParams.EnergyType = (EnergyPool.Type)i;
                                DamageToTargetParams.EnergyDelta = baseDamage * stealPercent * -1;
                                DamageToTargetParams.Instigator = OriginatingGameObject;
                                DamageToTargetParams.DamageDisplay = m_DamageDisplayName;
                                DamageToTargetParams.ProjectileRef = this;
                                DamageToTargetParams.Team = m_Team;
                                DamageToTargetParams.IsAOE = true;
                                DamageToTargetParams.Destroyed = false;

                                Messenger<EnergyPool.AlterEnergyParams>.Broadcast(OriginatingGameObject, "AlterEnergy", ref DamageToTargetParams, true);
                            }
                        }
                    }
                }                

                // generic hit FX (don't use AoE-based collision handler hit FX name)
                PlayHitEffect( GameObjectHit, gameObject );
                
                // No stickies are spawned on walls or on destroyed targets.
                if ( null != m_SpawnStickyProjectile && !isWall && !ObjectDestroyed )
                {
                    SpawnSticky( GameObjectHit, CollisionInfo );
                }
                
                // Hitting a projectile that does not destroy colliders leaves this one alive.
                if ( OtherIsProjectile && OtherProjectile.m_DontDestroyCollidingProjectiles )
                {
                    return;
                }

                // Infinite projectiles keep flying after a hit, and returning projectiles turn
                // back instead of exploding.
                if ( !m_ReturnAfterHit )
                {
                    if ( !m_Infinite )
                    {
                        BlowUp( GameObjectHit, false );
                    }
                }
                else
                {
                    ReturnToFiringShip();
                }
            }
        }
    }

    /// <summary>
    /// Decides whether to spawn the sticky and where: at the first contact point, at this
    /// projectile's position for detached stickies, or otherwise at the target's centre with the
    /// target's rotation.
    /// </summary>
    protected virtual void SpawnSticky( GameObject GameObjectHit, Collision CollisionInfo )
    {
        if ( null == m_SpawnStickyProjectile )
        {
            return;
        }

        // Unity names instances with a "(Clone)" suffix, so this looks for an existing sticky of
        // the same prefab among the target's direct children.
        string NewObjStickyName = m_SpawnStickyProjectile.name + "(Clone)";
        // Spawns when stacking is on, or the target has none yet, or the target is a wall; for
        // propagating chains, the chain must also have charges left and must not have visited the
        // target.
        if (
            (m_StickyStacks || // Always spawn if stacks are enabled
                 null == GameObjectHit.transform.FindChild( NewObjStickyName ) || GameObjectHit.layer == m_WallsLayer ) &&
                // OR if it doesn't have this particular one, OR if it is a wall
                (!(m_StickyPropagationCharges > 0 && m_StickysPreviousTargets != null) || (m_StickysPreviousTargets.Count < m_StickyPropagationCharges && !m_StickysPreviousTargets.Contains(GameObjectHit)))
                // And if m_StickysPreviousTargets has room / doesn't contain that target
           )
        {
            if ( null != CollisionInfo && CollisionInfo.contacts.Length > 0 )
            {
                SpawnSticky( GameObjectHit, CollisionInfo.contacts[0].point - GameObjectHit.transform.position, m_myTrans.rotation );
            }
            else if ( m_SpawnStickyProjectile.m_StickyIsDetached )
            {
                SpawnSticky( GameObjectHit, m_myTrans.position - GameObjectHit.transform.position, m_myTrans.rotation );
            }
            else
            {
                SpawnSticky( GameObjectHit, Vector3.zero, GameObjectHit.transform.rotation );
            }
        }
    }
    
    /// <summary>
    /// Spawns the sticky at the given offset from the target and wires it up, after checking depot
    /// protection, validity and chance. RPCSticky also calls it on clients.
    /// </summary>
    protected virtual void SpawnSticky( GameObject GameObjectHit, Vector3 positionOffset, Quaternion rotation ) 
    {
        if ( null == m_SpawnStickyProjectile )
        {
            return;
        }

        // Stickies that depots clear are not applied to targets that are depot-invulnerable or
        // that refuse negative effects.
        if ( m_SpawnStickyProjectile.m_ClearOnDepot )
        {
            EnergyPool.Type t = EnergyPool.Type.HEALTH;
            bool isInvulnerable = false;
            Messenger<bool, EnergyPool.Type>.Broadcast( GameObjectHit, MsgKeys.GetDepotInvulnerable, ref isInvulnerable, ref t, true );
            if ( !isInvulnerable )
            {
                bool canApplyNegative = true;
                Messenger<bool>.Broadcast(GameObjectHit, "CanApplyNegativeEffect", ref canApplyNegative, true);
                isInvulnerable = !canApplyNegative;
            }
            if ( isInvulnerable )
            {
                return;
            }
        }

        // The check runs with the sticky prefab's own team and distribution settings, not with
        // this projectile's.
        if ( ( m_CheckStickyDistribution || m_InvulnPreventsSticky ) && !m_SpawnStickyProjectile.IsValidTarget( GameObjectHit, m_InvulnPreventsSticky, false, false, false, m_CheckStickyDistribution ) )
        {
            return;
        }

        // Chance-based stickies never spawn on connected clients; only the server rolls.
        if ( m_ChanceToApplySticky < 1.0f && ( (Network.isClient && Network.status == NetworkStatus.Connected) || Random.value > m_ChanceToApplySticky ) )
        {
            return;
        }

        NetworkView PrefabNetworkView = m_SpawnStickyProjectile.GetComponent< NetworkView >( );
        Projectile NewProjectile = null;
        // On the server a networked sticky prefab is created through the network, a connected
        // client returns without spawning one, and every other case is spawned locally from the
        // pool.
        if ( null != PrefabNetworkView && Network.isServerOrCellServer )
        {
            NewProjectile = Network.Instantiate< Projectile, int >( m_SpawnStickyProjectile, positionOffset + GameObjectHit.transform.position, rotation, 0, m_Team ); 
        }
        else if ( null != PrefabNetworkView && Network.isClient && Network.status == NetworkStatus.Connected )
        {
            return;
        }
        else
        {
            NewProjectile = GameObjectPoolManager.Instantiate (m_SpawnStickyProjectile.gameObject, positionOffset + GameObjectHit.transform.position, rotation ).GetComponent<Projectile>();
        }
        PrefabPointer.SetPrefab( NewProjectile.gameObject, m_SpawnStickyProjectile.gameObject );
        NewProjectile.SetMyPrefab( m_SpawnStickyProjectile.gameObject );
        NewProjectile.SetMyPrefabProjectile( m_SpawnStickyProjectile );
        NewProjectile.SetParentProjectile(this);

        if (NewProjectile.m_StickyPropagationCharges > 0)
        {
            // The child receives this projectile's own list object with the target added, so the
            // whole chain shares a single list.
            List<GameObject> stickysTargets = m_StickysPreviousTargets;
            stickysTargets.Add( GameObjectHit );
            NewProjectile.StickyPreviousTargets = stickysTargets;
        }

        // Runs before OnFired, so attached stickies are already marked stuck and OnFired keeps the
        // team set here.
        UpdateSticky( NewProjectile, GameObjectHit, m_Team, positionOffset );

        NewProjectile.OnFired( null, m_OriginatingGameObject );
        m_SpawnedStickyInstanceID = NewProjectile.GetInstanceID();

        // Non-networked stickies from server-only projectiles are recreated on clients through
        // RPCSticky, with the same offset and rotation.
        if ( Network.isServerOrCellServer && m_ServerOnly && null != networkView && null == PrefabNetworkView )
        {
            NetworkView HitNetworkView = GameObjectHit.GetComponent< NetworkView >( );
            if ( null != HitNetworkView )
            {
                NetworkManager.RPC( networkView, "RPCSticky", RPCMode.Others, new object[] { HitNetworkView.viewID, positionOffset, rotation } );
            }
        }

    }

    /// <summary>
    /// Attaches a new sticky unless it is detached: through FollowShip when present, otherwise by
    /// parenting it to the target and making its body kinematic and its collider a trigger. It then
    /// sets the stuck object and team, and on the server sends RPCUpdateSticky.
    /// </summary>
    private void UpdateSticky( Projectile NewProjectile, GameObject GameObjectHit, int Team, Vector3 Offset )
    {
        if ( !NewProjectile.m_StickyIsDetached )
        {
            bool tryRigidbodyMode = false;
            if( GameObjectHit != null )
            {
                FollowShip follow = NewProjectile.GetComponent<FollowShip>();
                if( follow != null )
                {
                    follow.m_PositionOffset = Offset;
                    follow.ForceFollow( GameObjectHit );
                }
                else
                {
                    NewProjectile.transform.position = GameObjectHit.transform.position + Offset;
                    NewProjectile.transform.parent = GameObjectHit.transform;
                    tryRigidbodyMode = true;
                }
            }
            if( tryRigidbodyMode && NewProjectile.GetComponent< Rigidbody >() != null )
            {
                NewProjectile.GetComponent< Rigidbody >().isKinematic = true;
                NewProjectile.GetComponent< Collider >().isTrigger = true;
            }
            
            NewProjectile.m_IsStuckToSomething = true;
        }
        NewProjectile.m_StuckToObject = GameObjectHit;

        // Sets the team on both the Spawnable and the projectile, as OnFired does for projectiles
        // that are not stuck.
        Spawnable TheSpawnable = NewProjectile.GetComponent<Spawnable>();
        if( TheSpawnable != null )
        {
            TheSpawnable.m_Team = Team;
        }
        NewProjectile.m_Team = Team;

        // Clients receive the attach target's view ID, or unassigned when it has none, and repeat
        // this method through RPCUpdateSticky.
        if ( Network.isServerOrCellServer )
        {
            NetworkView ProjectileNetworkView = NewProjectile.GetComponent< NetworkView >( );
            if ( null != ProjectileNetworkView )
            {
                NetworkView AttachNetworkView = GameObjectHit.GetComponent< NetworkView >( );
                NetworkViewID AttachViewID = ( null != AttachNetworkView ) ? AttachNetworkView.viewID : NetworkViewID.unassigned;
                NetworkManager.RPC( ProjectileNetworkView, "RPCUpdateSticky", RPCMode.Others, new object[] { AttachViewID, Team, Offset } );
            }
        }
    }

    /// <summary>
    /// Client side of DoClientOnFired: it resolves the originator from its view ID and the loadout
    /// from the hardpoint and child indices, then runs OnFired.
    /// </summary>
    [RPC]
    protected void RPCClientOnFired( NetworkViewID NViewID, short HardpointSlotIndex, short ChildLoadoutIndex )
    {
        if ( !Network.isClient || Network.status != NetworkStatus.Connected )
        {
            return;
        }

        GameObject OriginatingObject = null;
        Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewID, ref OriginatingObject );

        if ( null == OriginatingObject )
        {
            return;
        }

        Loadout OriginatingLoadout = null;
        if ( HardpointSlotIndex != -1 )
        {
            Hardpoints hardpoints = OriginatingObject.GetComponent< Hardpoints >( );
            if ( null != hardpoints )
            {
                OriginatingLoadout = hardpoints.GetLoadout( HardpointSlotIndex );
                if ( null != OriginatingLoadout )
                {
                    OriginatingLoadout = OriginatingLoadout.GetLoadoutByChildIndex( ChildLoadoutIndex );
                }
            }
        }

        // When the loadout has no originator object yet, OnFired is retried one frame later
        // through DelayedOnFired.
        if ( null != OriginatingLoadout && null == OriginatingLoadout.GetOriginatorObject( ) )
        {
            // Sometimes the client can get to the Loadout before it has been initialized with the hull loadouts...
            StartCoroutine( DelayedOnFired( OriginatingLoadout, OriginatingObject ) );
        }
        else
        {
            OnFired( OriginatingLoadout, OriginatingObject );
        }
    }

    private IEnumerator DelayedOnFired( Loadout OriginatingLoadout, GameObject OriginatingObject )
    {
        yield return null;
        OnFired( OriginatingLoadout, OriginatingObject );
    }

    /// <summary>
    /// Client replay of the server's sticky spawn on the object with the given view ID; it is
    /// ignored when that object cannot be found.
    /// </summary>
    [RPC]
    protected void RPCSticky( NetworkViewID NViewID, Vector3 positionOffset, Quaternion rotation )
    {
        if ( Network.isClient && Network.status == NetworkStatus.Connected )
        {
            GameObject GameObjectNetHit = null;
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewID, ref GameObjectNetHit );

            if ( null != GameObjectNetHit )
            {
                SpawnSticky( GameObjectNetHit, positionOffset, rotation );
            }
        }
    }

    /// <summary>
    /// Client side of UpdateSticky: an unassigned ID attaches to nothing, while an ID that resolves
    /// to no object destroys this projectile.
    /// </summary>
    [RPC]
    protected void RPCUpdateSticky( NetworkViewID NViewID, int Team, Vector3 Offset )
    {
        if ( !Network.isClient || Network.status != NetworkStatus.Connected )
        {
            return;
        }

        GameObject GameObjectNetHit = null;
        if ( NViewID != NetworkViewID.unassigned )
        {
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewID, ref GameObjectNetHit );
            if ( null == GameObjectNetHit )
            {
                Debug.LogError( "Received RPCUpdateSticky for invalid attach object.  Destroying self..." );
                DestroyObject( gameObject );
                return;
            }
        }

        UpdateSticky( this, GameObjectNetHit, Team, Offset );
    }

    /// <summary>
    /// Client replay of ApplyStatusEffects; FromNetwork is passed so chance-based effects follow
    /// the server's decision.
    /// </summary>
    [RPC]
    protected void RPCStatus( NetworkViewID NViewIDOriginator, NetworkViewID NViewIDTarget, bool SkipTargetedEffects )
    {
        if ( Network.isClient && Network.status == NetworkStatus.Connected )
        {
            GameObject GameObjectNetOriginator = null;
            GameObject GameObjectNetHitTarget = null;
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewIDOriginator, ref GameObjectNetOriginator );
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewIDTarget, ref GameObjectNetHitTarget );

            if ( null != GameObjectNetOriginator || null != GameObjectNetHitTarget )
            {
                ApplyStatusEffects( GameObjectNetOriginator, GameObjectNetHitTarget, SkipTargetedEffects, true );
            }
        }
    }

    /// <summary>
    /// Client replay of PlayHitEffect. m_UseSelfIfNetTargetIsNull lets this projectile stand in for
    /// a missing target, and reflect damage needs both ends to be resolved.
    /// </summary>
    [RPC]
    protected void RPCHitFX( NetworkViewID NViewIDSource, NetworkViewID NViewIDTarget )
    {
        if ( Network.isClient && Network.status == NetworkStatus.Connected )
        {
            GameObject GameObjectNetHitSource = null;
            GameObject GameObjectNetHitTarget = null;
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewIDSource, ref GameObjectNetHitSource );
            Messenger< NetworkViewID, GameObject >.BroadcastToAllListeners( "GetSpawnedFromInstance", ref NViewIDTarget, ref GameObjectNetHitTarget );
            
            if ( m_UseSelfIfNetTargetIsNull && GameObjectNetHitTarget == null )
            {
                GameObjectNetHitTarget = gameObject;
            }

            if ( ( null != GameObjectNetHitSource || null != GameObjectNetHitTarget ) &&  
                 ( !m_IsReflectDamage || ( null != GameObjectNetHitSource && null != GameObjectNetHitTarget ) ) )
            {
                PlayHitEffect( GameObjectNetHitSource, GameObjectNetHitTarget );
            }
        }
    }
    
    /// <summary>
    /// Which teams CheckTargetTeam accepts as targets; by default only enemies.
    /// </summary>
    [System.Serializable]
    public class TargetTeam
    {
        public bool Allies = false;
        public bool Originator = false;
        public bool Enemies = true;
    }

    /// <summary>
    /// Damage multipliers per target category, returned by GetTargetDistribution; a value of 0
    /// makes IsValidTarget reject that category whenever distribution is checked.
    /// </summary>
    [System.Serializable]
    public class TargetDistribution
    {
        public float Players = 1f;
        public float Bogeys = 1f;
        public float Structures = 1f;
        public float Special = 1f;
        public float Other = 1f;
    }

    protected const string m_ShipLayerName = "Ships";
    protected const string m_DeployableDroneLayerName = "DeployableDrone";
    protected const string m_MineLayerName = "Mine";
    protected const string m_SmashablesLayerName = "Smashables";
    protected const string m_ShieldLayerName = "Shield";

    /// <summary>
    /// Layer treated as walls by the wall check, the AoE filter and sticky placement.
    /// </summary>
    private const int m_WallsLayer = 13;

    /// <summary>
    /// Launch speed before SpeedAdjust; OnFired multiplies the fire direction by it.
    /// </summary>
    public float m_Speed = 1.0f;
    public float m_InheritedVelocityScale = 1.0f;
    
    public bool m_RandomLaunchFacing = false;
    public float m_RandomFiringRotation = 0.0f;

    public float m_ScaleColliderOverLifetime = 1.0f;
    public float m_ChanceToApplySticky = 1.0f;

    
    public float m_EnergyDamage = 1.0f;
    public float m_ScaleDamageOverLifetime = 1.0f;
    public float m_ImpactForceReceiverScalar = 1.0f;
    public ForceMode m_ImpactForceMode = ForceMode.Impulse;

    public float m_PercentDamageReflected = 0.5f;
    public bool m_IsReflectDamage = false;

    public StatusEffect.Type m_TargetEffectType = StatusEffect.Type.POSITIVE;

    public Projectile m_SpawnStickyProjectile = null;
    public int m_StickyPropagationCharges = 0;
    public bool m_StickyStacks = false;
    public bool m_CheckStickyDistribution = false;
    public bool m_InvulnPreventsSticky = false;
    public bool m_StickyCanBeDispelled = false;
    public bool m_StickyIsDetached = false;

    public float m_AreaOfEffectFalloff = 1.0f;
    public float m_AreaOfEffectScaleDamagePerTick = 1.0f;
    public bool m_AreaOfEffectCanHitStealth = true;
    public LayerMask m_AreaOfEffectCollisionLayers = -1;
    /// <summary>
    /// Seconds until SelfDestruct or the return; 0 blows up on firing, and a negative value means
    /// no timer.
    /// </summary>
    public float m_Lifetime = 0;
    public bool m_InflictHitOnAnyCollision = false;
    public bool m_IsTrigger = false;
    public bool m_TriggerAbsorbsProjectiles = false;
    public bool m_DontDestroyCollidingProjectiles = false;
    public bool m_CollidesWithOtherTriggers = false;
    public bool m_CollidesWithWalls = false;
    public bool m_IgnoreCollisionOnClient = false;
    public bool m_Infinite = false;
    public bool m_UseTeamFromSpawnable = false;

    /// <summary>
    /// Number of hits from other projectiles this one takes before blowing up; 0 turns the counting
    /// off.
    /// </summary>
    public int m_HitsToKill = 0;

    public bool m_IgnoreServeronlyFlag = false;

    public EnergyPool.Type m_EnergyType = EnergyPool.Type.HEALTH;
    public float m_EnergyDamagePercentCurrent = 0.0f;
    public float m_PercentDmgReturned = 0.0f;

    public float m_DamageFalloffPercent = 0.0f;
    public float m_DamageFalloffDistanceMin = 0.0f;
    public float m_DamageFalloffDistanceMax = 0.0f;

    public float m_ImpactForce = 0.0f;
    /// <summary>
    /// Blast radius: 0 disables the AoE, and a negative value targets the stuck-to object, or this
    /// projectile when m_ForceInflictSelf is set.
    /// </summary>
    public float m_AreaOfEffectRadius = 0.0f;
    /// <summary>
    /// Seconds between aura pulses; at 0, the AoE fires only when the projectile blows up.
    /// </summary>
    public float m_AreaOfEffectFrequency = 0.0f;
    public bool m_AreaOfEffectIgnoreOriginator = false;
    public bool m_AreaOfEffectDivideByTargets = false;
    public float m_AreaOfEffectEnergyDamage = 0.0f;
    public float m_AreaOfEffectBonusDamagePerTarget = 0.0f;
    public bool m_AreaOfEffectStacks = false;
    public bool m_AreaOfEffectCancelsStealth = false;
    public bool m_AreaOfEffectPrioritizePlayers = false;
    public bool m_HitInflictsBothDamages = false;
    /// <summary>
    /// 0 means no cap on the number of AoE victims.
    /// </summary>
    public int m_AreaOfEffectMaxTargets = 0;
    public bool m_RandomizeTargets = false;

    public string m_DamageDisplayName = string.Empty;

    /// <summary>
    /// Seconds before the same object can be hit again; a nonzero value also enables handling in
    /// OnCollisionStay.
    /// </summary>
    public float m_CollisionCooldown = 0.0f;
    public float m_PrefabCollisionCooldown = 0.0f;

    public bool m_CheckParentDepotInvulnerability = false;
    public bool m_ForceInflictSelf = false;  // like if an AoE projectile simulates a very large projectile like a beacon
    public bool m_ForceDecloak = false;

    public bool m_UseSafetyTimer = false;
    public float m_SafetyTimer = 1.0f;
    public float m_SafetyTimerEnergyDamage = 1.0f;
    public float m_SafetyTimerAOEDamage = 1.0f;
    public bool m_SafetyTimerPreventsExplosion = false;

    //ReturnAfterHit means that we bounce off and fly BACK at the player
    public bool m_ReturnAfterHit = false;
    public bool m_ReturnOnDestroy = false;

    public bool m_Guided = false;
    public bool m_FindTargetToAttack = false;
    public float m_FindTargetRefreshTime = 1.0f;
    public float m_FindTargetDistance = 200.0f;
    public bool m_CanTargetStealth = false;
    public bool m_UseDesiredAngleRotation = false;
    public float m_MinimumThrust = 0.0f;
    public float m_MagnetizeDistance = 0.0f;

    public bool m_FollowFirer = false;
    public bool m_SurvivePlayerDeath = false;
    public bool m_ClearOnDepot = false;

    public BasicEffect m_HitEffect = null;
    public BasicEffect m_HitEffectOriginator = null;
    public BasicEffect m_DeathEffect = null;
    public bool m_UseSelfIfNetTargetIsNull = false;

    public string m_MetricKey = "unknown";

    public IgnoreCollisionType m_IgnoreCollisionWithOriginator = IgnoreCollisionType.SELF_AND_CHILDREN;

    /// <summary>
    /// Probability from 0 to 1 of applying the listed target status effects.
    /// </summary>
    public float m_ChanceToApplyStatusEffects = 1.0f;
    /// <summary>
    /// -1 turns off the loadout-level gate in ApplyStatusEffects.
    /// </summary>
    public int m_StatusEffectLoadoutCheck = -1;
    public int m_StatusEffectLoadoutLevelRequired = -1;

    public TargetTeam m_TargetTeam = new TargetTeam( );

    public TargetDistribution m_TargetDistribution = new TargetDistribution( );

    public OriginatorType m_MetricOriginator = OriginatorType.NONE;

    public int m_MetricLevel = 0;


    public StatusEffect[] m_TargetStatusEffects = new StatusEffect[ 0 ];
    public bool m_StatusEffectsUseRemainingLifetime = false;
    public bool m_StatusEffectUseLoadoutLevel = false;

    public bool m_IsMapObject = false;

    /// <summary>
    /// Skin option sent to the firer's ship when firing; 0 leaves the skin unchanged.
    /// </summary>
    public int m_ChangeOriginatorSkin = 0;

    /// <summary>
    /// -1 means unlimited pulses; Awake derives the cap from lifetime and frequency.
    /// </summary>
    protected int m_MaxTimesToProcAoE = -1;


    protected bool m_ServerOnly = false;


    // movement
    protected bool m_ReturnToFirer = false;
    protected GameObject m_CurrentTarget = null;

    /// <summary>
    /// Steering state written by FlyToTarget; m_LastRotate is used to detect a flip from one full
    /// turn direction to the other.
    /// </summary>
    protected Vector3 m_RigidBodyForward;
    protected Vector3 m_RigidBodyRight;
    protected float m_DistanceToPlayer;
    protected float m_TurnDOT;
    protected float m_ToTargetDOT;
    protected float m_Rotate;
    protected float m_LastRotate;
    
    protected float m_OriginalEnergyDamage;
    protected float m_OriginalEnergyDamagePercentCurrent;
    protected bool m_OriginalUseDesiredAngleRotation;

    protected Timer m_LifeTimer;
    protected Timer m_AoEFrequencyTimer;
    /// <summary>
    /// Damage of the last AoE tick on m_LastAoETargetInstanceID, multiplied each tick while the
    /// same target repeats.
    /// </summary>
    protected float m_AoEDamageLastTick;

    protected float m_FiredTime;
    
    protected int m_NumberOfTimesAuraProcced = 0;
    protected bool m_IsStuckToSomething = false;
    protected GameObject m_StuckToObject = null;
    protected int m_LastAoETargetInstanceID = 0;
    protected int m_SpawnedStickyInstanceID = 0;

    protected GameObject m_OriginatingGameObject = null;
    protected PlayerNode m_OriginatingPlayerNode = null;
    protected Loadout m_OriginatingLoadout = null;
    protected float[] m_EnergyStealAddition = new float[ System.Enum.GetValues( typeof( EnergyPool.Type ) ).Length ];
    protected float m_HealIncreaseModifier = 0.0f;
    protected float m_DamageIncreaseModifier = 0.0f;

    protected GameObject m_MyPrefab = null;
    protected Projectile m_MyPrefabProjectile = null;

    protected LayerMask m_ShipLayerMask = 0;
    protected SphereCollider m_MyCollider = null;
    protected float m_OriginalColliderRadius = 0.0f;

    protected GameObject m_BestTarget = null;
    protected int m_Team = -1;

    /// <summary>
    /// Last hit time per hit object's instance ID, used by the collision cooldown in OkToCollide.
    /// </summary>
    protected Dictionary< int, float > m_LastCollisionTimes = new Dictionary< int, float >( );
    protected int m_CollisionCount = 0;

    protected Transform m_myTrans;
    protected Thruster m_myThruster;
    protected float m_SpeedAdjustPercent = 0f;
    protected float m_RotateAdjustPercent = 0f;
    /// <summary>
    /// Speed cap used by ClampSpeed, set in OnFired.
    /// </summary>
    protected float m_normalMaxSpeed;
    protected Rigidbody m_RigidBody;
    protected Spawnable m_Spawnable;
    /// <summary>
    /// False until OnFired finishes; collisions, triggers and the death effect all wait for it.
    /// </summary>
    protected bool m_OnFiredComplete = false;
    private Projectile m_ParentProjectile = null;
    private List<GameObject> m_StickysPreviousTargets = new List<GameObject>();

    private float m_AOEPulseFrequencyAdjust = 1f;

    /// <summary>
    /// Ensures ImpendingDestroy is handled only once per shot; Init clears it.
    /// </summary>
    private bool m_HasHandledImpendingDestroy = false;
}
