using UnityEngine;
using System;
using System.Collections.Generic;

// Individual loadout components should extend this class and be part of a LoadoutCollection
public class Loadout : uLink.MonoBehaviour
{
    public virtual void Awake()
    {
        // PoolAwake restores this enabled state when the object is reused from the pool.
        m_EnabledAtAwake = enabled;
        // s_CooldownMinimum is 0.1, so a cooldown of 0 or 0.05 becomes 0.1. The warning is skipped
        // for nested, auto-fire-once and placeholder loadouts.
        if (m_Cooldown < s_CooldownMinimum)
        {
            m_Cooldown = s_CooldownMinimum;
            if (null == transform.parent && !m_AutoFireOnce && !m_IsPlaceholder)
            {
                Debug.LogWarning("Loadout '"+name+"' has cooldown smaller than the minimum ("+s_CooldownMinimum+") - forcing it up");
            }
        }
        // A charge time of 0 means charges never regenerate on a timer, so only positive values
        // are raised.
        if (m_ChargeTime > 0f && m_ChargeTime < s_CooldownMinimum)
        {
            m_ChargeTime = s_CooldownMinimum;
            if (null == transform.parent && !m_AutoFireOnce && !m_IsPlaceholder)
            {
                Debug.LogWarning("Loadout '" + name + "' has charge time smaller than the minimum (" + s_CooldownMinimum + ") - forcing it up");
            }
        }
        m_Perk = GetComponent<Perk>();

        if(OfflineManager.IsOfflineMode() && !Application.loadedLevelName.ToLower().Contains("main menu"))
        {
            // One copy per second of fire, clamped to 1 to 5. For example, a cooldown of 0.1 gives
            // 10, clamped to 5; 0.5 gives 2; 2.0 gives 0, raised to 1.
            int maxCopiesPreCached = Mathf.Clamp((int)(1.0f/m_Cooldown), 1, 5);
            BasicEffect.PreCacheBasicEffect(m_FireEffect, maxCopiesPreCached);
            BasicEffect.PreCacheBasicEffect(m_FireOwnerEffect, maxCopiesPreCached);
            BasicEffect.PreCacheBasicEffect(m_FireWeaponEffect, maxCopiesPreCached);

            if(m_ExtraFireEffects != null)
            {
                foreach(BasicEffect basicEffect in m_ExtraFireEffects)
                {
                    BasicEffect.PreCacheBasicEffect(basicEffect, maxCopiesPreCached);
                }
            }

            BasicEffect.PreCacheBasicEffect(m_FireFailureEffect, 1);
            BasicEffect.PreCacheBasicEffect(m_EquipEffect, 1);
            BasicEffect.PreCacheBasicEffect(m_CooldownElapsedEffect, 1);
        }
        Init();
    }

    public virtual void PoolAwake()
    {
        // We intentionally don't reset m_IsConsumed here.
        
        Init();

        // restore initial state
        if (enabled != m_EnabledAtAwake)
        {
            enabled = m_EnabledAtAwake;
        }
        if (enabled)
        {
            // Unity runs Start only once per component, so a pooled reuse calls it again here.
            Invoke("DelayedStart", 0.0f);
        }
    }

    public bool isConsumed
    {
        get { return m_IsConsumed; }
        set { m_IsConsumed = value; }
    }

    protected virtual void Init()
    {
        m_HardpointSlotIndex = 0;
        m_ChildLoadoutIndex = 0;
        m_IsTriggered = false;
        m_NumActiveUses = 0;
        m_EnergyPool = null;
        m_Owner = null;
        m_OwnerProjectile = null;
        m_OwnerPlayerNode = null;
        m_FiringPointObject = null;
        m_DelayedFireTimer = null;
        m_CooldownReduction = 0.0f;
        m_CooldownTimerModifier = 1.0f;
        m_ChargesTimerModifier = 1.0f;
        m_EnergyCostReduction = 0.0f;
        m_ModifiedEnergyCostPerShot = 0.0f;
        m_FiredOnDeath = false;
        m_ChargesTimer = null;
        m_NumCharges = 0;
        m_CooldownTimer = new Timer(m_Cooldown, true);
        // Flooring at 0.0001 keeps the failure timer's length above zero.
        m_FireFailureEffectSpazTime = Mathf.Max(m_FireFailureEffectSpazTime, 0.0001f);
        m_FireFailureSpazTimer = new Timer(m_FireFailureEffectSpazTime, true);
        // The cost is reset to base here, and any reductions must be applied again through
        // AddEnergyCostReduction.
        m_ModifiedEnergyCostPerShot = m_EnergyCostPerShot;
        if(m_UseCharges && m_ChargeTime > 0f)
        {
            // This exists only when both charges and a positive charge time are set. Otherwise
            // charges come only from IncrementCharges via actions or upgrades.
            m_ChargesTimer = new Timer(m_ChargeTime, false);
        }
    }

    private void DelayedStart()
    {
        Start();
    }

    public virtual void Start()
    {
        AttachToOwner();

        m_FiringPointObject = FetchFiringPoint();

        // Passive loadouts with no event trigger stay triggered, so UpdateAutoFiring fires them
        // whenever CanFire passes.
        if (m_Passive && 
            !m_FireOnAfterburner &&
            !m_FireOnDeath && 
            !m_FireOnOthersDeath.DoesFireOnOthersDeath() &&
            !m_FireOnHit)
        {
            m_IsTriggered = true;
        }

        if (m_AutoFireOnce)
        {
            // The call is deferred by Invoke. It goes through Fire, which skips CanFire and
            // cooldown.
            Invoke("Fire", 0.0f);
        }
    }

    public virtual void OnEnable()
    {
        Messenger<bool, bool>.AddListener(gameObject, "FireLoadout", OnFireLoadout);
        Messenger.AddListener(gameObject, "CeaseFire", OnCeaseFire);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.AddListener(gameObject, "DepotExited", OnSetOutDepot);

        Messenger<EnergyPool.AlterEnergyParams>.AddListener(gameObject, "GetLastAttackParams", OnGetLastAttackParams);

        // Each condition here must match the one in OnDisable. Changing these flags while enabled
        // would leave a listener registered or try to remove one that was never added.
        if(m_FireOnAfterburner || m_ChargeOnActions.OnAfterburner)
        {
            Messenger<bool>.AddListener(gameObject, "AfterburnersToggled", OnAfterburnersToggled);
        }

        if(m_FireOnDeath || m_ChargeOnActions.OnSelfDeath)
        {
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
            Messenger.AddListener(gameObject, "SelfDestruct", OnSelfDestruct);
        }

        // The LoadoutToFire test is needed because DoesFireOnOthersDeath returns false whenever
        // LoadoutToFire is set.
        if(m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
        {
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.AddListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<int>.AddListener(gameObject, "ChargesUpdated", OnChargesUpdated);
        }

        if(m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.AddListener(gameObject, "HandledProjectileDestroyed", OnHandledProjectileDestroyed);
        }

        if(m_ChargeOnActions.OnDispel.FireOnDispel)
        {
            Messenger<Dictionary<GameObject, int>>.AddListener(gameObject, "DispelResults", OnDispelResults);
        }
    }

    public virtual void OnDisable()
    {
        Messenger<bool, bool>.RemoveListener(gameObject, "FireLoadout", OnFireLoadout);
        Messenger.RemoveListener(gameObject, "CeaseFire", OnCeaseFire);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotEntered", OnSetInDepot);
        Messenger<Depot.DepotDefinition, int, int>.RemoveListener(gameObject, "DepotExited", OnSetOutDepot);
        Messenger<EnergyPool.AlterEnergyParams>.RemoveListener(gameObject, "GetLastAttackParams", OnGetLastAttackParams);

        if (m_FireOnAfterburner || m_ChargeOnActions.OnAfterburner)
        {
            Messenger<bool>.RemoveListener(gameObject, "AfterburnersToggled", OnAfterburnersToggled);
        }

        if (m_FireOnDeath || m_ChargeOnActions.OnSelfDeath)
        {
            Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
            Messenger.RemoveListener(gameObject, "SelfDestruct", OnSelfDestruct);
        }

        if (m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
        {
            Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.RemoveListener(gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent);
            Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
            Messenger<int>.RemoveListener(gameObject, "ChargesUpdated", OnChargesUpdated);
        }

        if (m_StartCoolDownOnProjectileDeath)
        {
            Messenger<Loadout>.RemoveListener(gameObject, "HandledProjectileDestroyed", OnHandledProjectileDestroyed);
        }

        if(m_ChargeOnActions.OnDispel.FireOnDispel)
        {
            Messenger<Dictionary<GameObject, int>>.RemoveListener(gameObject, "DispelResults", OnDispelResults);
        }

        // DetachOwner also removes the AlterEnergy listener that AttachToOwner put on the owner.
        DetachOwner();
    }

    protected virtual void OnDestroy()
    {
    }

    protected virtual void OnPoolDestroy()
    {
    }

    public virtual void Update()
    {
        UpdateTimers();
        UpdateAutoFiring();
    }

    public PlayerNode GetOwnerPlayerNode()
    {
        return m_OwnerPlayerNode;
    }

    public GameObject GetOriginatorObject()
    {
        return m_Owner;
    }

    // Returns true if this is a manually triggered loadout that is currently triggered.
    // Returns false for passive loadouts, placeholders and loadouts with special fire triggers.
    public bool IsLoadoutFiring()
    {
        if (!m_Passive && !HasAnySpecialFireTriggers() && !m_IsPlaceholder)
        {
            return m_IsTriggered;
        }
        return false;
    }

    // action to take after being equipped - play a sound, maybe trigger something for the player's ship, etc.
    public virtual void OnEquip(bool IsStartingEquip)
    {
        AttachToOwner();
        if (!IsStartingEquip && null != m_Owner)
        {
            bool IsLocalPlayer = false;
            Messenger<bool>.Broadcast(m_Owner, "GetIsLocalPlayer", ref IsLocalPlayer, true);
            if (IsLocalPlayer)
            {
                BasicEffect.PlayEffect(gameObject, m_EquipEffect);
            }
        }
    }
    
    protected virtual void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile)
    {
        // This function gets called when any energy pool depletes - but only if this loadout fires or charges on its own death.
        if (null != m_EnergyPool && DepletedGameObject == m_EnergyPool.gameObject)
        {
            // m_FiredOnDeath is shared with OnSelfDestruct, so depletion and self-destruct
            // arriving together fire or charge only once. Only Init clears it.
            if (!m_FiredOnDeath)
            {
                if (m_FireOnDeath)
                {
                    Fire();
                }
                if (m_ChargeOnActions.OnSelfDeath)
                {
                    IncrementCharges();
                }

                m_FiredOnDeath = true;
            }
        }
    }

    protected virtual void OnSelfDestruct()
    {
        if(!m_FiredOnDeath)
        {
            // With m_IgnoreFireOnDeathByDepot, a self-destruct skips the fire but still adds the
            // charge and marks the death as handled.
            if (m_FireOnDeath && !m_IgnoreFireOnDeathByDepot)
            {
                Fire();
            }
            if(m_ChargeOnActions.OnSelfDeath)
            {
                IncrementCharges();
            }

            m_FiredOnDeath = true;
        }
    }

    protected virtual void OnFireLoadout(ref bool TriggeringOn, ref bool IgnoreFireCheck)
    {
        // A repeated trigger state is ignored, so holding the button or re-sending "on" never
        // fires twice from this path.
        if (HasAnySpecialFireTriggers() || m_Passive || m_IsPlaceholder || TriggeringOn == m_IsTriggered)
        {
            // Do nothing if I ignore this kind of instruction, or if it didn't change the state (avoids effect spamming)
            return;
        }

        m_IsTriggered = TriggeringOn;
        if (!TriggeringOn)
        {
            return;
        }
        if (TestForReturnFire())
        {
            m_IsTriggered = false;
        }
        else if (!m_DepotLocked)
        {
            if (IgnoreFireCheck || CanFire())
            {
                // When the cooldown starts on projectile death, OnHandledProjectileDestroyed
                // restarts it instead of this line.
                if (!m_StartCoolDownOnProjectileDeath)
                {
                    m_CooldownTimer.Reset();
                }
                Fire();

                // The shot has already fired here. A count of 0 or less marks the perk consumed
                // without sending the use to the service.
                if (m_Perk != null && m_Perk.m_OptionID != 0 && m_Perk.m_IsConsumable)
                {
                    if(EndGamesAPIUtilities.GetOptionCount(m_Perk.m_OptionID) <= 0)
                    {
                        m_IsConsumed = true;
                        m_IsTriggered = false;
                        return;
                    }

                    // These values are passed by ref to the "DrameLor" listeners and are then saved
                    // for the owner's account.
                    int useCount = -1;
                    long endAccount = m_OwnerPlayerNode.Metrics.EndAccountID;
                    float progressUsed = QuavaVoAPIModels.UserOption.s_ProgressUsed;
                    string none = null;
                    Messenger<long, int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOptionForUser", ref endAccount, ref m_Perk.m_OptionID, ref useCount, ref progressUsed, ref none);
                    Messenger<long>.BroadcastToAllListeners("DrameLor:SaveSpecificUserOptions", ref endAccount);

                    if (m_Perk.m_IsConsumable)
                    {
                        m_IsConsumed = true;
                        m_IsTriggered = false;
                    }
                }
            }
            else
            {
                OnFireFailure();
            }
        }
    }

    protected virtual void OnCeaseFire()
    {
        m_IsTriggered = false;
    }

    protected void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        if (DepotDef.locksLoadouts)
        {
            m_DepotLocked = true;
        }
    }

    protected void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
    {
        if (DepotDef.locksLoadouts)
        {
            m_DepotLocked = false;
        }
    }

    protected void OnGetLastAttackParams(ref EnergyPool.AlterEnergyParams lastAttack)
    {
        lastAttack = m_LastAttackReceived;
    }

    protected virtual void OnAfterburnersToggled(ref bool AfterburnersOn)
    {
        if(m_FireOnAfterburner)
        {
            m_IsTriggered = AfterburnersOn;
        }

        if(m_ChargeOnActions.OnAfterburner && AfterburnersOn)
        {
            IncrementCharges();
        }
    }

    protected void OnPlayerDestroyedEvent(ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List<AggroList.DamagerInfo> assists)
    {
        CheckOnOthersDeathActions(Destroyed, Instigator, assists, DamageDisplay);
    }

    protected void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
        {
            // On the client, the DamageDisplay and AggroList won't be available when the new PlayerDestroyedEvent message is broadcasted, since those get sent with the Server -> Client RecieveImpact command,
            //     so just pass in Nulls to tell this method to ignore that info
            CheckOnOthersDeathActions(DeadPlayer, null, null, null);
        }
    }

    protected void OnChargesUpdated(ref int newCharges)
    {
        // This only ever raises the local count. A lower value from the server is ignored.
        if(newCharges != m_NumCharges && newCharges > m_NumCharges)
        {
            m_NumCharges = newCharges;
            Loadout loadout = this;
            Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref loadout);
        }
    }

    protected void CheckOnOthersDeathActions(GameObject Destroyed, GameObject Instigator, List<AggroList.DamagerInfo> assists, string damageDisplayName = null)
    {
        // The owner's own death is never handled here. OnEnergyPoolDepleted and OnSelfDestruct
        // cover it.
        if (Destroyed != m_Owner)
        {
            if (m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_FireOnOthersDeath.LoadoutToFire != null)
            {
                if (!(CheckTargetTeamForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed) && CheckTargetDistanceForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed) && CheckTargetKillerForFireOnOthersDeath(m_FireOnOthersDeath, Destroyed, Instigator, assists)
                    && CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(m_FireOnOthersDeath, damageDisplayName)))
                {
                    return;
                }

                if (m_FireOnOthersDeath.DoesFireOnOthersDeath())
                {
                    Fire();
                }
                if (m_FireOnOthersDeath.LoadoutToFire != null)
                {
                    FireLoadoutOnOthersDeath();
                }
            }

            if(m_ChargeOnActions.OnOthersDeath.DoesFireOnOthersDeath() && 
               CheckTargetTeamForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed) && 
               CheckTargetDistanceForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed) && 
               CheckTargetKillerForFireOnOthersDeath(m_ChargeOnActions.OnOthersDeath, Destroyed, Instigator, assists) &&
               CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(m_FireOnOthersDeath, damageDisplayName))
            {
                IncrementCharges();

                // we need to propagate this back to the server, since we need the number of charges to persist and the server is authoritative,
                //     so we can't just leave it up to the client when loadouts change
                if (uLink.Network.isServerOrCellServer && NetworkObject.sm_Self != null && m_OwnerPlayerNode != null)
                {
                    NetworkObject.sm_Self.SendChargesUpdated(m_NumCharges, m_OwnerPlayerNode);
                }
            }
        }
    }

    private bool CheckTargetKillerForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject, GameObject Instigator, List<AggroList.DamagerInfo> assists)
    {
        if (OthersDeath.MustBeKiller != FireOnOthersDeathValues.Killer.NO)
        {
            bool isKiller = (Instigator == m_Owner);
            bool isAssist = false;
            if(assists != null && assists.Count > 0)
            {
                foreach(AggroList.DamagerInfo damageInfo in assists)
                {
                    if(damageInfo.Damager == m_Owner)
                    {
                        isAssist = true;
                        break;
                    }
                }
            }

            // DIRECT_KILLER_WITH_LOADOUT falls through to true. Any loadout-specific test is left
            // to CheckTargetKillerForLoadoutSpecificFireOnOthersDeath.
            return OthersDeath.MustBeKiller == FireOnOthersDeathValues.Killer.ASSISTER_ONLY ? isAssist :
                   OthersDeath.MustBeKiller == FireOnOthersDeathValues.Killer.DIRECT_KILLER_ONLY ? isKiller :
                   OthersDeath.MustBeKiller == FireOnOthersDeathValues.Killer.KILLER_OR_ASSISTER ? isKiller || isAssist :
                   true;
        }
        else
        {
            return true;
        }
    }

    // over-ride in subclass to add output based on the damage display name of the kill. Otherwise it can't recognize between specific pets
    protected virtual bool CheckTargetKillerForLoadoutSpecificFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, string damageDisplayName)
    {
        return true;
    }

    private bool CheckTargetDistanceForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        // A WithinDistance of 0 or less (default -1) means unlimited range. Without an owner,
        // every distance passes.
        if (null != m_Owner && OthersDeath.WithinDistance > 0.0f)
        {
            Vector3 Diff = m_Owner.transform.position - TestObject.transform.position;
            float Distance = Diff.magnitude;
            if (Distance > OthersDeath.WithinDistance)
            {
                return false;
            }
        }

        return true;
    }

    private bool CheckTargetTeamForFireOnOthersDeath(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        // -2 is what remains when nothing answers "GetTeam". If neither side answers, both are -2,
        // so ALLY passes and ENEMY fails.
        int TestTeam = -2;
        Messenger<int>.Broadcast(TestObject, "GetTeam", ref TestTeam, true);
        int MyTeam = -2;
        if (null != m_Owner)
        {
            Messenger<int>.Broadcast(m_Owner, "GetTeam", ref MyTeam, true);
        }
        switch (GetFireOnOthersDeathTypeForTarget(OthersDeath, TestObject))
        {
            case FireOnOthersDeathValues.Type.ALLY:
                return TestTeam == MyTeam;
            case FireOnOthersDeathValues.Type.ENEMY:
                return TestTeam != MyTeam;
            case FireOnOthersDeathValues.Type.ANY_TEAM:
                return true;
            case FireOnOthersDeathValues.Type.NONE:
            default:
                return false;
        }
    }

    private FireOnOthersDeathValues.Type GetFireOnOthersDeathTypeForTarget(FireOnOthersDeathValues OthersDeath, GameObject TestObject)
    {
        // Check the target for the kill
        KillTag KillTag = TestObject.GetComponent<KillTag>();
        if (null != KillTag)
        {
            if (KillTag.m_KillTagType == KillTag.KillTagType.DotaCreep || KillTag.m_KillTagType == KillTag.KillTagType.Krill)
            {
                return OthersDeath.FireOnDroneDeath;
            }
            if (KillTag.m_KillTagType == KillTag.KillTagType.Player)
            {
                return OthersDeath.FireOnPlayerDeath;
            }
            if (KillTag.m_KillTagType == KillTag.KillTagType.DotaBase || KillTag.m_KillTagType == KillTag.KillTagType.DotaShield || KillTag.m_KillTagType == KillTag.KillTagType.DotaTower)
            {
                return OthersDeath.FireOnStructureDeath;
            }
        }

        // Default
        return OthersDeath.FireOnOtherDeath;
    }
            
    protected void OnHandledProjectileDestroyed(ref Loadout projectileDestroyedForLoadout)
    {
        if(m_StartCoolDownOnProjectileDeath && projectileDestroyedForLoadout == this)
        {
            m_CooldownTimer.Reset();
        }
    }

    protected void OnDispelResults(ref Dictionary<GameObject, int> targetsDispelled)
    {
        if(m_ChargeOnActions.OnDispel.FireOnDispel)
        {
            // Delay processing it by a frame so that charges don't get eaten up immediately after dispelling
            Invoke("IncrementCharges", 0f);
        }
    }

    // Hook to check if we've been damaged and should take some defensive measure
    private void OnAlterEnergy(ref EnergyPool.AlterEnergyParams p)
    {
        // This reacts only to HEALTH loss from someone other than the owner. The listener exists
        // only while attached and m_InterruptOnDamage or m_FireOnHit is set.
        if (p.EnergyDelta < 0.0f && p.EnergyType == EnergyPool.Type.HEALTH && p.Instigator != m_Owner)
        {
            m_LastAttackReceived = p;
            if (m_InterruptOnDamage && (!m_InterruptOnlyWhenDelaying || m_DelayedFireTimer != null))
            {
                DoInterrupt();
            }
            if (m_FireOnHit && CanFire())
            {
                // A fire on hit must still pass CanFire, then restarts the cooldown like a normal
                // shot.
                m_CooldownTimer.Reset();
                Fire();
            }
        }
    }

    // Hook to check if our object has decloaked and we're a loadout that should interrupt on that.
    // Named this way to fit into LoadoutCloak's system of sending messages to objects with certain loadouts.
    private void Decloaked()
    {
        if (m_InterruptOnDecloak && (!m_InterruptOnlyWhenDelaying || m_DelayedFireTimer != null))
        {
            DoInterrupt();
        }
    }

    public void DoInterrupt()
    {
        // We lookup a root loadout here because we want to defer to that loadout's delay,
        // as we assume the user has configured something like the Delay that way.
        Loadout loadout = m_InterruptAppliesToRootLoadout ? GetRootLoadout() : this;
        // The network message is sent only when something was actually interrupted. Interrupting
        // nothing stays local and silent.
        if (loadout.Interrupt())
        {
            loadout.SendInterruptMessage();
        }
    }
            
    // If anything needs to happen before the fire occurs in subclasses, do it here...
    public virtual void DoPreFire()
    {
        PayEnergyCost();
    }

    // Does the loadout fire or what... when the conditions are all right. Call DoPreFire() first.
    public virtual void DoActualFire()
    {
        Animation anim = gameObject.GetComponentInChildren<Animation>();
        if (null != anim)
        {
            anim.Play();
        }

        bool IsLocalPlayer = (m_OwnerPlayerNode != null) && m_OwnerPlayerNode.m_IsMe;
        // -2 is passed to effects when there is no owner or nothing answers "GetTeam".
        int TeamID = -2;
        if (null != m_Owner)
        {
            Messenger<int>.Broadcast(m_Owner, "GetTeam", ref TeamID, true);

            // Effect on my owner
            BasicEffect FireOwnerPlayedEffect = BasicEffect.PlayEffect(m_Owner, m_FireOwnerEffect, null, false, TeamID, IsLocalPlayer);
            // Effects are only tracked when they can be interrupted by damage.
            if (null != FireOwnerPlayedEffect && m_InterruptOnDamage)
            {
                m_ActiveEffects.Add(FireOwnerPlayedEffect);
            }

            // Show/hide weapon and fire weapon effect, if any...
            if (null != m_FireWeaponEffect || m_WeaponVisualStatus != VisualStatus.IGNORE)
            {
                GameObject AttachedWeapon = null;
                Messenger<GameObject>.Broadcast(m_Owner, "GetAttachedWeapon", ref AttachedWeapon);
                if (null != AttachedWeapon)
                {
                    // Effect on my weapon
                    if (null != m_FireWeaponEffect)
                    {
                        BasicEffect FireWeaponPlayedEffect = BasicEffect.PlayEffect(AttachedWeapon, m_FireWeaponEffect, null, false, TeamID, IsLocalPlayer);
                        if (null != FireWeaponPlayedEffect && m_InterruptOnDamage)
                        {
                            m_ActiveEffects.Add(FireWeaponPlayedEffect);
                        }
                    }

                    // Show/hide weapon
                    if (m_WeaponVisualStatus == VisualStatus.SHOW)
                    {
                        Utilities.HideAllRecursively(AttachedWeapon, false);
                    }
                    else if (m_WeaponVisualStatus == VisualStatus.HIDE)
                    {
                        Utilities.HideAllRecursively(AttachedWeapon);
                    }
                }
            }
        }

        // Effect on my position
        BasicEffect FirePlayedEffect = BasicEffect.PlayEffect(m_FiringPointObject, m_FireEffect, null, false, TeamID, IsLocalPlayer);
        if (null != FirePlayedEffect && m_InterruptOnDamage)
        {
            m_ActiveEffects.Add(FirePlayedEffect);
        }

        // Extra effects on my position
        if(m_ExtraFireEffects != null)
        {
            foreach(BasicEffect FireEffect in m_ExtraFireEffects)
            {
                BasicEffect ExtraFirePlayedEffect = BasicEffect.PlayEffect(m_FiringPointObject, FireEffect, null, false, TeamID, IsLocalPlayer);
                if (null != ExtraFirePlayedEffect && m_InterruptOnDamage)
                {
                    m_ActiveEffects.Add(ExtraFirePlayedEffect);
                }
            }
        }

        // Send message to owner for statistic tracking etc.
        if (null != m_Owner)
        {
            // Statistics are only reported on the server.
            if (uLink.Network.isServerOrCellServer)
            {
                Loadout thisLoadout = this;
                Messenger<Loadout>.Broadcast(m_Owner, "LoadoutFired", ref thisLoadout, true);
            }

            if(m_DestroyAutoFireOnce)
            {
                Messenger.Broadcast(m_Owner, "DestroyAutoFire");
            }

            // Tutorial messages go out only for perks when not a server and not a connected
            // client.
            if (m_Perk != null && !uLink.Network.isServerOrCellServer && (uLink.Network.isClient == false || uLink.Network.status != uLink.NetworkStatus.Connected))
            {
                if (TutorialManager.IsTutorialActive())
                {
                    Messenger.BroadcastToAllListeners("TutorialOnFired_" + m_DisplayName);
                }
            }

            // This message gets sent to special destroyables to make them face in the direction of the thrust.
            // E.g. when a plane blows up it shouldn't spin wildly or do other natural things it would with a thrust action -
            //  they should just fly in a straight line and drop
            if (m_FaceThrustDirectionWhenFired)
            {
                Messenger.Broadcast(m_Owner, "FaceThrustDirection", true);
            }
        }

        // Use up a charge
        UseCharge();
        // UseCharge runs on every shot and broadcasts the UI refresh even when charges are off.
        SendDecloak();
    }

    public int GetBangCost()
    {
        return m_BangCost;
    }

    public void SetBangCost(int Cost)
    {
        m_BangCost = Cost;
    }

    public virtual GameObject GetIconPrefab()
    {
        return m_Icon;
    }

    public virtual UITooltip GetTooltipPrefab()
    {
        return m_TooltipPrefab;
    }

    public void SetCooldownRemaining(float Remaining)
    {
        if (null != m_CooldownTimer)
        {
            m_CooldownTimer.SetRemaining(Remaining);
        }
    }

    public virtual float GetCooldownRemaining()
    {
        if(m_UseCharges == true)
        {
            // If using charges and the last charge is regenerating, we want to show the last charge's cooldown progress in the UI.
            return m_ChargesTimer != null && m_ChargesTimerModifier > 0f ? m_ChargesTimer.GetRemaining() / m_ChargesTimerModifier : 0f;
        }
        else
        {
            if (null != m_CooldownTimer && m_CooldownTimerModifier > 0.0f)
            {
                // For example, a cooldown of 2.0 with 25% reduction has modifier 2.0 / 1.5 ≈ 1.33,
                // so a full timer reads 2.0 / 1.33 = 1.5 seconds.
                return m_CooldownTimer.GetRemaining() / m_CooldownTimerModifier;
            }
        }
        return 0.0f;
    }

    public virtual bool GetIsCooldownElapsed()
    {
        if(m_UseCharges == true)
        {
            // If we have charges, we don't care about cooldown/charge regeneration times, since we can keep shooting till the last charge
            return m_ChargesTimer == null ? true : m_ChargesTimer.GetIsElapsed();
        }
        else
        {
            return m_CooldownTimer == null ? true : m_CooldownTimer.GetIsElapsed();
        }
    }

    public virtual float GetTotalCooldown()
    {
        if(m_UseCharges == true)
        {
            return m_ChargesTimer != null && m_ChargesTimerModifier > 0f ? m_ChargesTimer.GetLength() / m_ChargesTimerModifier : 0f;
        }
        else
        {
            return m_CooldownTimer != null && m_CooldownTimerModifier > 0f ? m_CooldownTimer.GetLength() / m_CooldownTimerModifier : 0f;
        }
    }

    public virtual int GetUpgradeLevel()
    {
        return m_UpgradeLevel;
    }

    public virtual Loadout GetNextUpgradePrefab()
    {
        return m_NextLevelLoadoutPrefab;
    }

    public virtual bool CanBeUpgraded()
    {
        return m_UpgradeLevel < m_MaxUpgradeLevel && null != m_NextLevelLoadoutPrefab;
    }

    public virtual bool IsActiveUsesLimited()
    {
        // A value of -1 or below means unlimited uses.
        return m_MaxActiveUses >= 0;
    }

    public virtual bool HasAnyCharges()
    {
        // With m_CycleUses set, uses are never exhausted.
        if(m_CycleUses == false && IsActiveUsesLimited() && m_NumActiveUses >= m_MaxActiveUses)
        {
            return false;
        }
        else
        {
            return true;
        }
    }

    public virtual int GetUsesRemaining()
    {
        // This also returns 0 when uses are unlimited, since max(-1 - 0, 0) is 0. Check
        // IsActiveUsesLimited first.
        return HasAnyCharges() ? Mathf.Max(m_MaxActiveUses - m_NumActiveUses, 0) : 0;
    }

    public virtual void GetChargesInfo(ref bool usesCharges, ref int numChargesRemaining)
    {
        usesCharges = m_UseCharges;
        numChargesRemaining = m_NumCharges;
    }

    public virtual Color GetTimerColor()
    {
        return m_UseCharges ? Color.yellow : Color.red;
    }

    public virtual string GetHotkeyDisplayString(bool compactMode = false, int hardpointsIndex = -1)
    {
        if (m_DisplayHotkeyOverride != null && m_DisplayHotkeyOverride.Length > 0)
        {
            // The override is shown only in full mode. Compact mode shows nothing.
            return compactMode == false ? m_DisplayHotkeyOverride : string.Empty;
        }
        else
        {
            return GetHotkeyDisplayStringForMouseMode(compactMode, hardpointsIndex);
        }
    }

    public virtual bool IsChildLoadout(int LoadoutInstanceID)
    {
        // GetComponentsInChildren includes this object itself and skips inactive children. The
        // match is against GameObject instance IDs.
        Loadout[] AllLoadouts = GetComponentsInChildren<Loadout>();
        foreach (Loadout l in AllLoadouts)
        {
            if (l.gameObject.GetInstanceID() == LoadoutInstanceID)
            {
                return true;
            }
        }
        return false;
    }

    public virtual void AddCooldownReduction(float reduction)
    {
        m_CooldownReduction += reduction;
        // Reductions accumulate across calls, but only up to m_MaxCoolDownReduction counts, and
        // the result is floored at s_CooldownMinimum. The timers then run faster by the modifier
        // rather than being shortened. For example, a cooldown of 1.0 with reduction 0.3 gives
        // 0.7, so the modifier is 1.0 / 0.7 ≈ 1.43. With the default cap of 0.5, a cooldown never
        // drops below half.
        float value = Mathf.Max(s_CooldownMinimum, m_Cooldown - (m_Cooldown * Mathf.Min(m_CooldownReduction, m_MaxCoolDownReduction)));
        m_CooldownTimerModifier = m_Cooldown / value;
        // When m_ChargeTime is 0, value floors to 0.1 and the modifier becomes 0 / 0.1 = 0. The
        // charge getters treat a modifier of 0 as having no timer.
        value = Mathf.Max(s_CooldownMinimum, m_ChargeTime - (m_ChargeTime * Mathf.Min(m_CooldownReduction, m_MaxCoolDownReduction)));
        m_ChargesTimerModifier = m_ChargeTime / value;
    }

    public virtual void AddEnergyCostReduction(float reduction)
    {
        m_EnergyCostReduction += reduction;
        m_ModifiedEnergyCostPerShot = Mathf.Max(0f, m_EnergyCostPerShot - (m_EnergyCostPerShot * m_EnergyCostReduction));
    }

    // Some loadouts have fire triggers other than timed re-use and being in passive effect mode.
    // If they do, then doing things like a fire check from code checking for the cooldown status
    // is not valid.
    public virtual bool HasAnySpecialFireTriggers()
    {
        // A LoadoutToFire alone does not count, because DoesFireOnOthersDeath is false whenever it
        // is set.
        return m_AutoFireOnce || m_FireOnDeath || m_FireOnAfterburner || m_FireOnOthersDeath.DoesFireOnOthersDeath() || m_FireOnHit;
    }

    public virtual bool ShouldAIFire(bool hasTarget, float distanceToTarget, float targetDOT)
    {
        // Check health and mana before we check target-specific stuff
        if (m_Owner != null)
        {
            // When nothing answers "GetEnergyPercent", Percent stays 0, so any positive threshold
            // fires.
            if (m_AIFireHealthPercent > 0)
            {
                float Percent = 0.0f;
                EnergyPool.Type HealthType = EnergyPool.Type.HEALTH;
                Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref HealthType, ref Percent, true);
                if (Percent < m_AIFireHealthPercent)
                {
                    return true;
                }
            }
            if (m_AIFireManaPercent > 0)
            {
                float Percent = 0.0f;
                EnergyPool.Type ManaType = EnergyPool.Type.MANA;
                Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref ManaType, ref Percent, true);
                if (Percent < m_AIFireManaPercent)
                {
                    return true;
                }
            }
        }

        if (hasTarget && distanceToTarget < m_AIMaxFireDistance)
        {
            // A radius of 0 means any direction. A positive radius needs targetDOT above it (0.85
            // by default). A negative one needs it below.
            if (m_AITacArcRadius == 0.0f)
            {
                return true;
            }

            if (m_AITacArcRadius > 0.0f && targetDOT > m_AITacArcRadius)
            {
                return true;
            }
            if (m_AITacArcRadius < 0.0f && targetDOT < m_AITacArcRadius)
            {
                return true;
            }
        }

        return false;
    }

    public GameObject GetFiringPointObject()
    {
        return m_FiringPointObject;
    }

    public virtual void SetHardpointSlotIndex(int slot)
    {
        m_HardpointSlotIndex = slot;
        // Index 0 is left for the slot itself. Direct children get 1, 2, and so on in transform
        // order. Each child numbers its own children first, then gets its index from here.
        int nextChildIndex = 1;
        foreach (Transform child in transform)
        {
            // Do this for children as well, since the Loadout's systems (cast type etc.) want
            //  a convenient way to refer to a particular Loadout (including its child loadouts)
            //  by index
            Loadout pLoadout = child.gameObject.GetComponent<Loadout>();
            if (null != pLoadout)
            {
                pLoadout.SetHardpointSlotIndex(slot);
                pLoadout.SetChildLoadoutIndex(nextChildIndex++);
            }
        }
    }

    public int GetHardpointSlotIndex()
    {
        return m_HardpointSlotIndex;
    }

    public void SetChildLoadoutIndex(int index)
    {
        m_ChildLoadoutIndex = index;
    }

    public int GetChildLoadoutIndex()
    {
        return m_ChildLoadoutIndex;
    }

    public virtual Loadout GetLoadoutByChildIndex(int childIndex)
    {
        // Find the child component with this index and return it
        if (childIndex > 0)
        {
            foreach (Transform child in transform)
            {
                Loadout pChildLoadout = child.gameObject.GetComponent<Loadout>();
                if (null != pChildLoadout && pChildLoadout.GetChildLoadoutIndex() == childIndex)
                {
                    return pChildLoadout;
                }
            }
        }

        // no child was valid, just return 'this' object
        return this;
    }

    public virtual void InstallUpgrade(Loadout oldLoadout, bool isChild)
    {
        // Pass along charge info if we have it.
        if (m_UseCharges == true)
        {
            // Clamp the charges to the new max charges - for example, if we own 2 charges but the max charges on the upgrade is 1. We don't want to be able to buy and upgrade and suddenly have 2 charges again.
            m_NumCharges = Mathf.Min(oldLoadout.m_NumCharges, m_MaxCharges);

            // Preserve timing info - for example if the previous timer was at 50% we don't want to let the player reset the timer by executing an upgrade - they should be the same.
            if (m_ChargeTime > 0f && oldLoadout.m_ChargeTime > 0f && m_ChargesTimer != null && oldLoadout.m_ChargesTimer != null && oldLoadout.m_ChargesTimer.GetIsRunning(false))
            {
                // The old remaining time is clamped to the new charge length, so a shorter upgrade
                // can't start with more than a full timer.
                float elapsedTime = Mathf.Min(oldLoadout.m_ChargesTimer.GetRemaining(), m_ChargeTime);
                m_ChargesTimer.SetRemaining(elapsedTime);
            }
        }

        // Preserve cooldown timing info - for example if the previous cooldown at 50% we don't want to let the player reset the cooldown by executing an upgrade - they should be the same.
        if (m_Cooldown > 0f && oldLoadout.m_Cooldown > 0f && m_CooldownTimer != null && oldLoadout.m_CooldownTimer != null && oldLoadout.m_CooldownTimer.GetIsRunning(false))
        {
            float remainingCooldown = Mathf.Min(oldLoadout.m_CooldownTimer.GetRemaining(), m_Cooldown);
            m_CooldownTimer.SetRemaining(remainingCooldown);
        }

        // Preserve cooldown / energy reductions
        AddCooldownReduction(oldLoadout.m_CooldownReduction - m_CooldownReduction);
        AddEnergyCostReduction(oldLoadout.m_EnergyCostReduction - m_EnergyCostReduction);

        // Preserve depot state
        m_DepotLocked = oldLoadout.m_DepotLocked;

        if (!isChild)
        {
            // Only the root copies the trigger state, so child loadouts of an upgrade start
            // untriggered.
            m_IsTriggered = oldLoadout.m_IsTriggered;
        }
    }

    // Clients can't interrupt a loadout on objects controlled by remote players
    public bool CanBeInterrupted()
    {
        // A connected client returns false for any owner that has a NetworkView.
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected && null != m_Owner && null != m_Owner.GetComponent<uLink.NetworkView>())
        {
            return false;
        }
        return true;
    }

    // Check status, and return whether we were interrupted
    public virtual bool Interrupt()
    {
        bool didInterrupt = false;
        // Effects are only recorded in m_ActiveEffects while m_InterruptOnDamage is set, so
        // without it only a pending delay can be interrupted.
        foreach (BasicEffect active in m_ActiveEffects)
        {
            if (null != active && active.gameObject.activeInHierarchy)
            {
                BasicEffect effect = active; 
                BasicEffect.InterruptEffect(ref effect);
                didInterrupt = true;
            }
        }
        // The list is cleared even for effects that had already finished, so each interrupt only
        // sees effects from shots fired since the last one.
        m_ActiveEffects.Clear();

        // Also cancel the effect if we're currently counting down to apply it
        if (null != m_DelayedFireTimer)
        {
            m_DelayedFireTimer = null;
            didInterrupt = true;
        }

        // Play an interrupt effect if there is one
        if (null != m_InterruptEffect && didInterrupt)
        {
            BasicEffect.PlayEffect(m_FiringPointObject, m_InterruptEffect);
        }
        return didInterrupt;
    }

    protected void SendInterruptMessage()
    {
        // Tell network clients about the interrupt. (Changes made by clients should just be ignored, since it's authoritative on the server).
        if (uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self && null != m_Owner && null != m_Owner.GetComponent<uLink.NetworkView>())
        {
            // The slot and child indexes identify the sub-loadout on the receiving side, which is
            // why SetHardpointSlotIndex numbers children.
            NetworkObject.sm_Self.SendLoadoutInterrupt(m_Owner.GetComponent<uLink.NetworkView>().viewID, m_HardpointSlotIndex, m_ChildLoadoutIndex);
        }
    }

    public virtual void OnCloak()
    {
        // Do nothing, default is no cloak action
    }

    ///
    /// Protected
    ///

    // Determine energy usage for the fire action
    protected virtual void PayEnergyCost()
    {
        if (null != m_EnergyPool)
        {
            float EnergyDelta = 0.0f - m_ModifiedEnergyCostPerShot;
            // This drains the pool to zero instead of taking the full cost. For example, a pool at
            // 4 with a cost of 10 sends a delta of -4.
            if(m_StillFiresWithoutEnoughEnergy && m_EnergyPool.m_Current < m_ModifiedEnergyCostPerShot)
            {
                EnergyDelta = 0.0f - m_EnergyPool.m_Current;
            }
            EnergyPool.AlterEnergyParams p = new EnergyPool.AlterEnergyParams();
            p.EnergyType = m_EnergyCostType;
            p.EnergyDelta = EnergyDelta;
            // The instigator is the pool's own object. When the owner is that object,
            // OnAlterEnergy's p.Instigator != m_Owner test keeps a HEALTH cost from counting as an
            // incoming hit.
            p.Instigator = m_EnergyPool.gameObject;
            p.DamageDisplay = string.Empty;
            p.ProjectileRef = null;
            p.Team = -1;
            p.IsAOE = false;
            p.Destroyed = false;
            Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_EnergyPool.gameObject, "AlterEnergy", ref p, true);
            // The decloak happens here, at payment time, and DoActualFire sends it again when the
            // shot lands. A delayed shot therefore uncloaks before it fires.
            SendDecloak();
        }
    }

    protected void SendDecloak()
    {
        if (null == m_Owner)
        {
            return;
        }

        // Check for cloaked status, and broadcast a decloak
        bool IsCloaked = false;
        Messenger<bool>.Broadcast(m_Owner, "GetIsCloaked", ref IsCloaked, true);
        if (IsCloaked)
        {
            // We are currently cloaked - DECLOAK!
            LoadoutCloak.ECloakType ReCloakType = LoadoutCloak.ECloakType.FIRE;
            m_Owner.BroadcastMessage("OnDecloak", ReCloakType, SendMessageOptions.DontRequireReceiver);

            // Also send message and to other clients that I have now decloaked.
            if (uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self)
            {
                NetworkObject.sm_Self.SendClientDecloak(m_Owner, ReCloakType, true);
            }
        }
    }

    protected virtual void UseCharge()
    {
        if(m_UseCharges)
        {
            DecrementChargesOnFire();
            if (m_ChargesTimer != null)
            {
                m_ChargesTimer.Reset();
            }
        }

        Loadout loadout = this;
        Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref loadout);
    }

    protected virtual void DecrementChargesOnFire()
    {
        m_NumCharges--;
    }

    protected virtual void IncrementCharges()
    {
        // A loadout with m_MaxCharges 0 never gains charges.
        if (m_NumCharges < m_MaxCharges)
        {
            m_NumCharges++;
            // The timer restarts only while still below the cap, so regeneration stops once full.
            // For example, with max 3, going from 1 to 2 restarts it, but going from 2 to 3 does
            // not.
            if(m_NumCharges < m_MaxCharges && m_ChargesTimer != null)
            {
                m_ChargesTimer.Reset();
            }
            OnChargeTimerElapsed();

            Loadout loadout = this;
            Messenger<Loadout>.BroadcastToAllListeners("CheckChargesForUI", ref loadout);
        }
    }

    protected virtual void OnChargeTimerElapsed()
    {
    }

    protected virtual string GetHotkeyDisplayStringForMouseMode(bool compactMode = false, int hardpointsIndex = -1)
    {
        // Check for passive mode
        string HotkeyDisplayString = string.Empty;
        if (m_Passive)
        {
            return compactMode == false ? ("[ " + LocalizationManager.Translate("Tooltip_Passive") + " ]") : string.Empty;
        }

        // All the below cases are three-button loadouts (always Mouse1, Mouse2, and another button).
        if (hardpointsIndex < 0)
        {
            hardpointsIndex = m_HardpointSlotIndex;
        }

        // Slots above 5 get an empty string.
        switch (hardpointsIndex)
        {
            case 0:
                {
                    // Slot 0 shows whichever mouse button is not used for thrust.
                    string RightLeftClick = !GlobalSettings.GetIsRightClickThrusts() ? LocalizationManager.Translate("Tooltip_RMouse") : LocalizationManager.Translate("Tooltip_LMouse");
                    HotkeyDisplayString = compactMode == false ? string.Format("[ Q {0} {1} ]", LocalizationManager.Translate("Tooltip_or"), RightLeftClick) : "[Q]";
                    break;
                }
            case 1:
                HotkeyDisplayString = compactMode == false ? "[ W ]" : "[W]";
                break;
            case 2:
                HotkeyDisplayString = compactMode == false ? "[ E ]" : "[E]";
                break;
            case 3:
                HotkeyDisplayString = compactMode == false ? "[ R ]" : "[R]";
                break;
            case 4:
                HotkeyDisplayString = compactMode == false ? "[ D ]" : "[D]";
                break;
            case 5:
                HotkeyDisplayString = compactMode == false ? "[ F ]" : "[F]";
                break;
        }
        return HotkeyDisplayString;
    }

    protected virtual string GetHotkeyDisplayStringForKeyMode(bool compactMode = false, int hardpointsIndex = -1)
    {
        if (hardpointsIndex < 0)
        {
            hardpointsIndex = m_HardpointSlotIndex;
        }

        string HotkeyDisplayString = string.Empty;
        switch (hardpointsIndex)
        {
            case 0:
                {
                    string RightLeftClick = !GlobalSettings.GetIsRightClickThrusts() ? LocalizationManager.Translate("Tooltip_RMouse") : LocalizationManager.Translate("Tooltip_LMouse");
                    HotkeyDisplayString = compactMode == false ? string.Format("[ Z {0} CTRL {0} {1} ]", LocalizationManager.Translate("Tooltip_or"), RightLeftClick) : "[CTRL]";
                    break;
                }
            case 1:
                HotkeyDisplayString = compactMode == false ? string.Format("[ X {0} ALT ]", LocalizationManager.Translate("Tooltip_or")) : "[ALT]";
                break;
            case 2:
                HotkeyDisplayString = compactMode == false ? string.Format("[ C {0} SHIFT ]", LocalizationManager.Translate("Tooltip_or")) : "[SHIFT]";
                break;
            case 3:
                HotkeyDisplayString = compactMode == false ? string.Format("[ V {0} TAB ]", LocalizationManager.Translate("Tooltip_or")) : "[TAB]";
                break;
            case 4:
                HotkeyDisplayString = compactMode == false ? string.Format("[ O {0} N ]", LocalizationManager.Translate("Tooltip_or")) : "[O]";
                break;
            case 5:
                HotkeyDisplayString = compactMode == false ? string.Format("[ P {0} M ]", LocalizationManager.Translate("Tooltip_or")) : "[P]";
                break;
        }
        return HotkeyDisplayString;
    }

    protected virtual void UpdateTimers()
    {
        // The charge timer advances at the reduced rate, scaled by m_ChargesTimerModifier.
        if(m_UseCharges == true && m_ChargesTimer != null)
        {
            m_ChargesTimer.Update(Time.deltaTime * m_ChargesTimerModifier);
            if(m_ChargesTimer.GetIsElapsed() == true)
            {
                // At the cap, IncrementCharges does nothing and the timer stays elapsed until
                // UseCharge resets it.
                IncrementCharges();
            }
        }

        m_FireFailureSpazTimer.Update(Time.deltaTime);
        m_CooldownTimer.Update(Time.deltaTime * m_CooldownTimerModifier);
        // Only run a delayed fire timer if it's in use
        if (null != m_DelayedFireTimer)
        {
            // The delay runs on unscaled frame time, so cooldown reductions never shorten it.
            m_DelayedFireTimer.Update(Time.deltaTime);
            if (m_DelayedFireTimer.GetIsElapsed())
            {
                DoActualFire();
                // This is cleared after firing, so the timer reference stays non-null for the
                // whole delay. m_InterruptOnlyWhenDelaying relies on that.
                m_DelayedFireTimer = null;
            }
        }
    }

    // Check if there should be a "special trigger" return fire, i.e. are alarms going off on the depot so that the uber-turrets are returning fire?
    protected virtual bool TestForReturnFire()
    {
        // Default is automatic return fire handling off
        return false;
    }

    // Check if we are able to fire, or if we are firing, wait until next cooldown?
    protected virtual bool CanFire()
    {
        // Charges, minimum energy and consumption are checked before the upgrade level, uses,
        // cooldown and energy cost.
        if(m_UseCharges == true && m_NumCharges == 0)
        {
            return false;
        }
        if(null != m_EnergyPool && m_EnergyPool.GetPercentFull() < m_MinEnergyToActivate)
        {
            return false;
        }
        if(m_IsConsumed == true)
        {
            return false;
        }
        // Energy must be strictly greater than the cost. For example, a pool at 10 with a cost of
        // 10 fails unless m_StillFiresWithoutEnoughEnergy is set. An upgrade level of 0 never
        // fires.
        if (HasAnyCharges() && m_UpgradeLevel > 0 && m_CooldownTimer.GetIsElapsed() && ((null == m_EnergyPool) || m_EnergyPool.m_Current > m_ModifiedEnergyCostPerShot || m_StillFiresWithoutEnoughEnergy))
        {
            return true;
        }
        return false;
    }

    protected virtual void Fire()
    {
        // Energy is paid at once, even when the actual fire is delayed. Interrupt only drops the
        // delay timer and returns no energy.
        DoPreFire();
        // Restarting the failure timer keeps the failure effect from playing right after a
        // successful shot.
        m_FireFailureSpazTimer.Reset();
        // The delayed shot is completed by UpdateTimers. Interrupt clears m_DelayedFireTimer to
        // cancel it.
        if (m_DelayOnFire > 0.0f)
        {
            m_DelayedFireTimer = new Timer(m_DelayOnFire, false);
        }
        else
        {
            DoActualFire();
        }
    }

    protected virtual void OnFireFailure()
    {
        if (m_FireFailureSpazTimer.GetIsElapsed() && !m_Passive && null != m_Owner)
        {
            bool IsLocalPlayer = false;
            Messenger<bool>.Broadcast(m_Owner, "GetIsLocalPlayer", ref IsLocalPlayer, true);
            if (IsLocalPlayer)
            {
                m_FireFailureSpazTimer.Reset();
                BasicEffect.PlayEffect(gameObject, m_FireFailureEffect);
            }
        }
    }

    protected virtual void PlayEffect(BasicEffect EffectToPlay, Vector3 AtPosition = new Vector3())
    {
        if (null == EffectToPlay)
        {
            return;
        }

        // A zero AtPosition means "use this transform". An explicit world position of exactly the
        // origin is treated the same way. The effect prefab's own position is always added as an
        // offset.
        Vector3 pos = AtPosition + EffectToPlay.transform.position;
        if (AtPosition == new Vector3()) pos += this.transform.position;
        if (!EffectToPlay.m_DoNotCull && !BasicEffect.CheckCulling(EffectToPlay, pos, null))
        {
            return;
        }
        else
        {
            BasicEffect FiredEffect = BasicEffect.GetEffect(EffectToPlay, pos, transform.rotation);
            if (null != FiredEffect)
            {
                if (m_OwnerPlayerNode != null)
                {
                    FiredEffect.m_TeamID = m_OwnerPlayerNode.Metrics.Team;
                    FiredEffect.SetEffectBelongsToLocalPlayer(m_OwnerPlayerNode.m_IsMe);
                }
                FiredEffect.Play(this.gameObject);
            }
        }
    }

    protected void FireMultipleLoadouts(List<Loadout> childrenLoadouts, bool skipSpecialTriggers)
    {
        // Loop through each child loadout and call Fire on it... unless the flag is set to skip special triggers, in which case skip the child loadout if it has a special param (like automatic on-depot firing).
        foreach (Loadout l in childrenLoadouts)
        {
            // Fire skips CanFire, so children fire regardless of cooldown, charges or energy.
            if (!skipSpecialTriggers || !l.HasAnySpecialFireTriggers())
            {
                l.Fire();
            }
        }
    }

    protected GameObject FetchFiringPoint()
    {
        // Only search for it if we're on an object under the control of a player
        if (m_FiringPoint.Length > 0 && null != m_Owner)
        {
            GameObject FP = null;
            // m_FiringPoint is passed by ref and may be changed by the listener.
            Messenger<string, GameObject>.Broadcast(m_Owner, "GetFiringPoint", ref m_FiringPoint, ref FP);
            if (null != FP)
            {
                return FP;
            }
        }
        // else, if we don't have a firing point label or couldn't find the firing point, just use this object's transform
        return gameObject;
    }
            
    protected Loadout GetRootLoadout()
    {
        Loadout returnLoadout = this;
        // The walk stops at the first ancestor without a Loadout, so the root is the topmost
        // unbroken Loadout.
        for (Transform childTransform = transform; null != childTransform; childTransform = childTransform.parent)
        {
            Loadout parentLoadout = childTransform.GetComponent<Loadout>();
            if (null == parentLoadout)
            {
                break;
            }
            returnLoadout = parentLoadout;
        }
        return returnLoadout;
    }

    protected void FireLoadoutOnOthersDeath()
    {
        if(m_FireOnOthersDeath != null && m_FireOnOthersDeath.LoadoutToFire != null)
        {
            m_FireOnOthersDeath.LoadoutToFire.Fire();
        }
    }

    private void AttachToOwner()
    {
        DetachOwner();
        if (null != transform.parent)
        {
            Projectile OwnerProjectile = Utilities.GetComponentInParents<Projectile>(gameObject);
            m_EnergyPool = null;
            EnergyPool[] ExistingEnergyPIs = Utilities.GetComponentsInParents<EnergyPool>(gameObject);
            if (ExistingEnergyPIs.Length > 0)
            {
                foreach (EnergyPool epp in ExistingEnergyPIs)
                {
                    // The first pool up the hierarchy that matches the cost type is used, and it
                    // becomes the owner when no Spawnable is found.
                    if (epp.m_EnergyType == m_EnergyCostType)
                    {
                        // found!
                        m_EnergyPool = epp;
                        break;
                    }
                }
            }

            Spawnable spawnable = Utilities.GetComponentInParents<Spawnable>(gameObject);
            // Owner priority is Spawnable, then the matching energy pool, then the projectile.
            if (null != spawnable)
            {
                m_Owner = spawnable.gameObject;
            }
            else if (null != m_EnergyPool)
            {
                m_Owner = m_EnergyPool.gameObject;
            }
            else if (null != OwnerProjectile)
            {
                m_Owner = OwnerProjectile.gameObject;
            }
            else
            {
                Debug.LogWarning(name + " has no associated Projectile or EnergyPool or Spawnable components!");
            }

            if(m_Owner != null && (m_InterruptOnDamage || m_FireOnHit))
            {
                Messenger<EnergyPool.AlterEnergyParams>.AddListener(m_Owner, "AlterEnergy", OnAlterEnergy);
            }

            // Also look up the projectile info
            if (null != OwnerProjectile)
            {
                m_OwnerProjectile = OwnerProjectile;
            }
            else if (null != m_Owner)
            {
                m_OwnerProjectile = m_Owner.GetComponent<Projectile>();
            }
            // A projectile's originating player is preferred over asking the owner.
            if (null != m_OwnerProjectile && null != m_OwnerProjectile.GetOriginatingPlayerNode())
            {
                m_OwnerPlayerNode = m_OwnerProjectile.GetOriginatingPlayerNode();
            }
            else if (null != m_Owner)
            {
                Messenger<PlayerNode>.Broadcast(m_Owner, "GetPlayerNode", ref m_OwnerPlayerNode, true);
            }
            // This is the fallback when the owner query leaves the player node null.
            if (m_OwnerPlayerNode == null && OwnerProjectile != null && OwnerProjectile.GetOriginatingPlayerNode() != null)
            {
                m_OwnerPlayerNode = OwnerProjectile.GetOriginatingPlayerNode();
            }

            OnOwnerAttached();
        }
        else
        {
            // A loadout without a parent has no owner and is switched off.
            gameObject.SetActive(false);
        }
    }

    private void DetachOwner()
    {
        if (null != m_Owner)
        {
            // These conditions must match the ones used in AttachToOwner.
            if (m_InterruptOnDamage || m_FireOnHit)
            {
                Messenger<EnergyPool.AlterEnergyParams>.RemoveListener(m_Owner, "AlterEnergy", OnAlterEnergy);
            }

            OnOwnerDetaching();
            m_Owner = null;
        }
    }
    
    protected virtual void OnOwnerAttached()
    {
        // Other Loadouts might need to register for events here if they don't have their own GameObjects.  (subclasses of subclasses of Loadout can can do things in this function)
    }

    protected virtual void OnOwnerDetaching()
    {
    }

    private void UpdateAutoFiring()
    {
        if (m_IsTriggered && !m_DepotLocked && m_IsConsumed == false)
        {
            if (CanFire())
            {
                // The cooldown restarts before the shot, so subclasses reading it inside Fire see
                // a full timer.
                m_CooldownTimer.Reset();
                Fire();
            }
            else if(m_Passive == false)
            {
                OnFireFailure();
            }
        }
    }

    /// <summary>
    /// Shared by all loadouts. Awake raises cooldowns and positive charge times to this.
    /// </summary>
    private static float s_CooldownMinimum = 0.1f;
    /// <summary>
    /// -1 means unlimited uses.
    /// </summary>
    public int m_MaxActiveUses = -1;
    public int m_MinUpgradeLevel;
    public int m_UpgradeLevel = 1;
    public int m_MaxUpgradeLevel = 3;
    public FireOnOthersDeathValues m_FireOnOthersDeath = new FireOnOthersDeathValues();
    public float m_Cooldown = 1.0f;
    /// <summary>
    /// The cap on accumulated cooldown reduction, as a fraction of the base cooldown.
    /// </summary>
    public float m_MaxCoolDownReduction = 0.5f;
    public float m_EnergyCostPerShot = 10.0f;
    public float m_FireFailureEffectSpazTime = 0.5f;
    public string m_DisplayName = string.Empty;
    public string m_DisplayHotkeyOverride = string.Empty;
    public string m_DisplayDescription = string.Empty;
    public string m_DetailedDescription = string.Empty;
    public ChargeOnAction m_ChargeOnActions = new ChargeOnAction();

    // AI target params
    public float m_AITacArcRadius = 0.85f;
    public float m_AIMaxFireDistance = 75.0f;

    [Serializable]
    public class FireOnOthersDeathValues
    {
        public FireOnOthersDeathValues()
        {
        }

        public bool DoesFireOnOthersDeath()
        {
            // FireOnOtherDeath is not part of this test. Setting only that type does not register
            // the death listeners or count as a special trigger.
            return (FireOnPlayerDeath != Type.NONE || FireOnDroneDeath != Type.NONE || FireOnStructureDeath != Type.NONE) && LoadoutToFire == null;
        }

        public enum Type
        {
            NONE,
            ENEMY,
            ALLY,
            ANY_TEAM,
        }

        public enum Killer
        {
            NO,
            KILLER_OR_ASSISTER,
            DIRECT_KILLER_ONLY,
            ASSISTER_ONLY,
            DIRECT_KILLER_WITH_LOADOUT,
        }

        public Type FireOnPlayerDeath;
        public Type FireOnDroneDeath;
        public Type FireOnStructureDeath;
        public Type FireOnOtherDeath;
        public Loadout LoadoutToFire;
        public Killer MustBeKiller = Killer.KILLER_OR_ASSISTER;
        public float WithinDistance = -1.0f;
    }

    [Serializable]
    public class FireOnDispelValues
    {
        public bool FireOnDispel;
    }

    [Serializable]
    public class ChargeOnAction
    {
        public bool OnSelfDeath;
        public bool OnAfterburner;
        public FireOnOthersDeathValues OnOthersDeath = new FireOnOthersDeathValues();
        public FireOnDispelValues OnDispel = new FireOnDispelValues();
    }

    public enum VisualStatus
    {
        IGNORE,
        SHOW,
        HIDE,
    }

    protected bool m_EnabledAtAwake = true;
    protected bool m_IsConsumed = false;
    public bool m_IsPlaceholder = false;
    public bool m_CycleUses = false;                       // if CycleUses is true (and MaxActiveUses > -1), this Loadout can be used infinite times, re-using the same Uses.
    public bool m_CycleUsesSilently = false;
    public bool m_Passive = false;                       // Effect loadouts are passive, in that they just gets applied by whatever uses them and not used directly by the player.
    public bool m_AutoFireOnce = false;                    // If true, this loadout will fire the first time it's added to an object, and not do much if anything after that, even for subsequent instances of that object. Good for uber turrets.
    public bool m_DestroyAutoFireOnce = false;
    public bool m_FireOnDeath = false;
    public bool m_IgnoreFireOnDeathByDepot = false;
    public bool m_FireOnAfterburner = false;
    public string m_FiringPoint = string.Empty;            // can be empty - if there is no firing point, just use the transform
    public float m_DelayOnFire = 0.0f;
    public bool m_StartCoolDownOnProjectileDeath = false;                // if true, the projectile death callback needs to be called to reset the cooldown
    public float m_MinEnergyToActivate = 0.0f;
    public bool m_StillFiresWithoutEnoughEnergy = false;
    public EnergyPool.Type m_EnergyCostType = EnergyPool.Type.MANA;
    public BasicEffect m_FireEffect;                   // played at its own position
    public BasicEffect m_FireOwnerEffect;              // played on its owner (e.g. boost through the ship)
    public BasicEffect m_FireWeaponEffect;             // played at the ship's currently equipped weapon
    public BasicEffect[] m_ExtraFireEffects;
    public BasicEffect m_FireFailureEffect;
    public VisualStatus m_WeaponVisualStatus = VisualStatus.IGNORE;
    public GameObject m_Icon;
    public UITooltip m_TooltipPrefab = null;
    public Loadout m_NextLevelLoadoutPrefab = null;       // next level of this loadout, e.g. attached to GameObject to spawn in this original loadout's place
    public BasicEffect m_EquipEffect;  // played when Player equips this loadout
    public BasicEffect m_CooldownElapsedEffect;

    // Charges
    public bool m_UseCharges = false;
    public float m_ChargeTime = 0.0f;
    public int m_MaxCharges = 0;

    // AI target params
    public float m_AIFireHealthPercent = 0.0f;                 // If > 0, the AI can fire this loadout when the Player is below this percent of total health. If < 0, they can fire it when the player is ABOVE this percent of tot0l health.
    public float m_AIFireManaPercent = 0.0f;                   // If > 0, the AI can fire this loadout when the Player is below this percent of total mana. If < 0, they can fire it when the player is ABOVE this percent of tot0l health.
    public float m_FireFriendlyDistance = 0.0f;                // If > 0, the AI NOT fire this loadout if within the given distance to other friendlies to avoid ffires
    public bool m_InterruptOnDamage = false;
    public bool m_InterruptOnDecloak = false;
    public bool m_InterruptOnlyWhenDelaying = false;        // apply the interrupt rules only when this loadout is delaying its firing
    public bool m_InterruptAppliesToRootLoadout = false;    // If true, when we get interrupted, check if the root loadout has a delay set and defer the interrupt to the root loadout
    public BasicEffect m_InterruptEffect;             // Played if the loadout is interrupted
    protected Timer m_DelayedFireTimer;                 // Timer for when we actually Fire()

    public bool m_FireOnHit = false;

    protected int m_HardpointSlotIndex = 0;                    // this loadout's index within the array of hardpoints parsed by LoadoutCollection, or 0 if STANDALONE and not from a collection
    public bool m_FaceThrustDirectionWhenFired;     // When fired, the parent GameObject will be notified that it should face in the direction of the thrust (because we're ejecting from a vehicle or other scenario where the ship isn't ACTUALLY thrusting but we should still be facing that way)

    protected int m_ChildLoadoutIndex = 0;                 // index within the hardpoint parent, or 0 if not a child slot
    protected bool m_IsTriggered = false;                       // do we constantly attempt pulsing?
    protected bool m_DepotLocked = false;                       // Is this loadout disabled because we're in a ship depot?
    protected int m_NumActiveUses = 0;
    protected EnergyPool m_EnergyPool = null;

    protected GameObject m_Owner = null;                     // root GameObject that owns this loadout
    protected Projectile m_OwnerProjectile = null;
    protected PlayerNode m_OwnerPlayerNode = null;
    protected GameObject m_FiringPointObject = null;         // object to fire from
    protected Timer m_CooldownTimer = null;
    protected float m_CooldownTimerModifier = 1.0f;
    protected Timer m_FireFailureSpazTimer = null;
    private int m_BangCost = 0;
    protected float m_CooldownReduction = 0.0f;
    protected float m_ChargesTimerModifier = 1.0f;
    protected float m_EnergyCostReduction = 0.0f;
    protected float m_ModifiedEnergyCostPerShot = 0.0f;
    protected List<BasicEffect> m_ActiveEffects = new List<BasicEffect>();
    protected bool m_FiredOnDeath = false;
    protected Perk m_Perk = null;
    protected EnergyPool.AlterEnergyParams m_LastAttackReceived;

    // Charges
    protected Timer m_ChargesTimer = null;
    protected int m_NumCharges = 0;                    // Number of charges currently left for this loadout - only used if m_UseCharges is true.
}
