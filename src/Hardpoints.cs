/*
 * Manages the loadouts mounted on a ship. It instantiates loadout prefabs, keeps one live instance
 * per slot in a nine-entry array, and answers messages that fire, disable, upgrade, cloak and
 * adjust cooldowns for them. Awake fills the weapon slots. Once the player node is set,
 * RestoreStats adds perks, the home loadout, tier loadouts and boosts from saved data, and
 * OnDestroy writes perk cooldowns back. Every slot write goes through EquipLoadout, which carries
 * the old instance's upgrades over before destroying it. Cooldown changes made on a server are
 * mirrored to other peers through the SCDR RPC.
 */
using System;
using UnityEngine;
using uLink;

public class Hardpoints : uLink.MonoBehaviour
{
    [NonSerialized]
    public const int NumSlots = 4;
    public enum Slot { Primary, Secondary, Special, Ultimate, }
    /// <summary>
    /// PerkSlot and BoostSlot continue numbering after Slot, so every value of these three enums is
    /// a direct index into m_LoadoutGameObjects: 0–3 weapons, 4–6 perks, 7–8 boosts.
    /// </summary>
    public enum PerkSlot { First = 4, Second, Third }
    public enum BoostSlot { First = 7, Second }
    /// <summary>
    /// Tier values 9–11 lie past the end of m_LoadoutGameObjects; they are only handed to tier
    /// loadouts as their slot index by EquipTierLoadout.
    /// </summary>
    public enum TierSlot { Tier2 = 9, Tier3, Tier4 }
    public enum ShipSlot { SHIP_ENHANCEMENT = 10 }  // the ship itself, as loadout upgrades count it
    /// <summary>
    /// One prefab per weapon slot, indexed by Slot; Awake instantiates each non-null entry.
    /// </summary>
    public Loadout[] m_LoadoutPrefabs = new Loadout[Enum.GetValues(typeof(Slot)).Length];
    /// <summary>
    /// A loadout counts as having a cooldown in OnHasCoolDownRemaining only when more than this
    /// many seconds remain.
    /// </summary>
    public float m_MinimumCooldownForPotion = 0.5f;
    /// <summary>
    /// Tier loadout prefabs, where entry i belongs to ship tier i + 2.
    /// </summary>
    public Loadout[] m_TierLoadouts = new Loadout[2];
    /// <summary>
    /// Instances created by EquipTierLoadout; they are kept apart from m_LoadoutGameObjects, so
    /// cooldown, cloak, fire and visibility handlers never reach them.
    /// </summary>
    private Loadout[] m_ActiveTierLoadout = new Loadout[3];
    public ShipUpgradePackage m_ShipUpgradePackagePrefab;
    /// <summary>
    /// 4 + 3 + 2 = 9 live loadouts indexed by the Slot, PerkSlot and BoostSlot values; empty slots
    /// hold null.
    /// </summary>
    private Loadout[] m_LoadoutGameObjects = new Loadout[Enum.GetValues(typeof(Slot)).Length + Enum.GetValues(typeof(PerkSlot)).Length + Enum.GetValues(typeof(BoostSlot)).Length];
    /// <summary>
    /// Per-slot disable counter: each disable request adds one and each release subtracts one,
    /// floored at 0, and any value above 0 blocks turning the slot on.
    /// </summary>
    private short[] m_DisabledLoadouts = new short[Enum.GetValues(typeof(Slot)).Length + Enum.GetValues(typeof(PerkSlot)).Length + Enum.GetValues(typeof(BoostSlot)).Length];
    private PlayerNode m_PlayerNode;
    /// <summary>
    /// Set once a ship upgrade package has been installed, so Start skips the install and later
    /// upgrades pass Initial = false.
    /// </summary>
    private bool m_AppliedUpgrade;
    public virtual void Awake()
    {
        // Enum values here are 0–3, so each prefab lands in the slot with its own index; a shorter
        // prefab array leaves the remaining slots empty.
        foreach (int hardpointSlot in Enum.GetValues(typeof(Slot)))
        { 
            if (m_LoadoutPrefabs.Length > hardpointSlot && null != m_LoadoutPrefabs[hardpointSlot])
            {
                Loadout Loadout = UnityEngine.Object.Instantiate(m_LoadoutPrefabs[hardpointSlot]) as Loadout;
                EquipLoadout(hardpointSlot, ref Loadout, true);
            }
           
        }
    }
    public virtual void Start()
    {
        // Skips the install if an upgrade was already applied before Start, e.g. by
        // UpgradeShipUpgradePackage.
        if (null != m_ShipUpgradePackagePrefab && !m_AppliedUpgrade)
        {
            EquipShipUpgrade(true);
        }
    }
    public void OnSetPlayerNode(ref PlayerNode Node)
    {
        m_PlayerNode = Node;
    }
    /// <summary>
    /// Rebuilds perks, home, tier and boost loadouts from saved player data. The final check reads
    /// m_PlayerNode, not Node, so OnSetPlayerNode must have run first.
    /// </summary>
    public void OnRestoreStats(ref PlayerNode Node)
    {

        if (Node == null) return;

        PerkSlot TaggedPerkSlot = PerkSlot.First;
        // Only the first two saved perks are restored, into slots 4 and 5; a third saved entry is
        // ignored because PerkSlot.Third holds the home loadout.
        for (int PerkIndex = 0; PerkIndex < Node.m_Perks.Length && TaggedPerkSlot <= PerkSlot.Second; TaggedPerkSlot++, PerkIndex++)
        {
            PlayerNode.PerkData PerkData = Node.m_Perks[PerkIndex];
            // An Index of -1 marks an empty saved perk, and that slot is left as it is.
            if (PerkData.Index != -1)
            {
                AddPerkLoadout(PerkData.Index, TaggedPerkSlot);
                if(null != m_LoadoutGameObjects[(int)TaggedPerkSlot] )
                {
                    // Restores the saved cooldown that OnDestroy stored for this perk.
                    m_LoadoutGameObjects[(int)TaggedPerkSlot].SetCooldownRemaining(PerkData.CoolDown);
                }
            }
        }

        AddHomeLoadout();
        EquipTierLoadout(Node.Metrics.ShipTier);

        BoostSlot TaggedBoostSlot = BoostSlot.First;
        // Saved boosts fill slots 7 and 8 in order; any further entries are ignored.
        for (int BoostIndex = 0; BoostIndex < Node.m_Boosts.Length && TaggedBoostSlot <= BoostSlot.Second; TaggedBoostSlot++, BoostIndex++)
        {
            PlayerNode.BoostData BoostData = Node.m_Boosts[BoostIndex];
            if (BoostData.Index != -1)
            {
                AddBoostLoadout(BoostData.Index, TaggedBoostSlot);
            }
        }

        if (m_PlayerNode.m_IsMe)
        {
            Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
        }
    }
    /// <summary>
    /// Mirror of the perk restore: copies the remaining cooldowns of slots 4 and 5 back into perk
    /// entries 0 and 1, so OnRestoreStats can reapply them on the next spawn.
    /// </summary>
    private void OnDestroy()
    {
        if (m_PlayerNode == null)
            return;

        int playerNodeIdx = 0;
        for (int idx = 4; idx <= 5; ++idx)
        {
            if (null != m_LoadoutGameObjects[idx] && m_PlayerNode.m_Perks.Length > playerNodeIdx && null != m_PlayerNode.m_Perks[playerNodeIdx])
            {
                m_PlayerNode.m_Perks[playerNodeIdx].CoolDown = m_LoadoutGameObjects[idx].GetCooldownRemaining();
            }

            ++playerNodeIdx;
        }
    }
    /// <summary>
    /// Every listener is scoped to this GameObject. OnDisable removes the same set with matching
    /// signatures, so both lists must change together.
    /// </summary>
    public virtual void OnEnable()
    {
        Messenger<int, bool, bool>.AddListener(gameObject, "FireLoadoutTrigger", OnFireLoadoutTrigger);
        Messenger<bool>.AddListener(gameObject, "IsAnyLoadoutFiring", OnIsAnyLoadoutFiring);
        Messenger<Loadout>.AddListener(gameObject, "LoadoutFired", OnLoadoutFired);
		Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<PlayerNode>.AddListener(gameObject, "RestoreStats", OnRestoreStats);
		Messenger<int, float>.AddListener(gameObject, "SetCooldownRemaining", OnSetCooldownRemaining);
        Messenger<bool>.AddListener(gameObject, "ResetCooldowns", OnResetCooldowns);
        Messenger<float, bool>.AddListener(gameObject, "ReduceCooldowns", OnReduceCooldowns);
        Messenger<float>.AddListener(gameObject, "AddCooldownReduce", OnAddCooldownReduce);
        Messenger<float, int>.AddListener(gameObject, "AddSlotCooldownReduce", OnAddSlotCooldownReduce);
        Messenger<float>.AddListener(gameObject, "AddOpCooldownReduce", OnAddOpCooldownReduce);
        Messenger<float>.AddListener(gameObject, "AddEnergyCostReduce", OnAddEnergyCostReduce);
        Messenger<bool, int>.AddListener(gameObject, MsgKeys.DisableLoadout, OnDisableLoadout);
        Messenger<int>.AddListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<bool>.AddListener(gameObject, "HasCooldownRemaining", OnHasCoolDownRemaining);
        Messenger.AddListener(gameObject, "Cloak", OnCloak);
	}
    public virtual void OnDisable()
    {
        Messenger<int, bool, bool>.RemoveListener(gameObject, "FireLoadoutTrigger", OnFireLoadoutTrigger);
        Messenger<bool>.RemoveListener(gameObject, "IsAnyLoadoutFiring", OnIsAnyLoadoutFiring);
        Messenger<Loadout>.RemoveListener(gameObject, "LoadoutFired", OnLoadoutFired);
        Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
        Messenger<PlayerNode>.RemoveListener(gameObject, "RestoreStats", OnRestoreStats);
        Messenger<int, float>.RemoveListener(gameObject, "SetCooldownRemaining", OnSetCooldownRemaining);
        Messenger<bool>.RemoveListener(gameObject, "ResetCooldowns", OnResetCooldowns);
        Messenger<float, bool>.RemoveListener(gameObject, "ReduceCooldowns", OnReduceCooldowns);
        Messenger<float>.RemoveListener(gameObject, "AddCooldownReduce", OnAddCooldownReduce);
        Messenger<float, int>.RemoveListener(gameObject, "AddSlotCooldownReduce", OnAddSlotCooldownReduce);
        Messenger<float>.RemoveListener(gameObject, "AddOpCooldownReduce", OnAddOpCooldownReduce);
        Messenger<float>.RemoveListener(gameObject, "AddEnergyCostReduce", OnAddEnergyCostReduce);
        Messenger<bool, int>.RemoveListener(gameObject, MsgKeys.DisableLoadout, OnDisableLoadout);
        Messenger<int>.RemoveListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
        Messenger<bool>.RemoveListener(gameObject, "HasCooldownRemaining", OnHasCoolDownRemaining);
        Messenger.RemoveListener(gameObject, "Cloak", OnCloak);
    }
    /// <summary>
    /// The flag adds to the disable counter when true and subtracts when false. Example: two true
    /// calls followed by one false leave 1, so the slot stays blocked. Indices at or beyond the
    /// counter array are ignored.
    /// </summary>
    private void OnDisableLoadout(ref bool enabled, ref int index)
    {
        if (index < m_DisabledLoadouts.Length)
        {
            m_DisabledLoadouts[index] += (short)(enabled ? 1 : -1);
            if (m_DisabledLoadouts[index] < 0)
            {
                m_DisabledLoadouts[index] = 0;
            }
            // As long as the slot remains blocked after the change, the loadout is told to stop
            // firing at once instead of waiting for the trigger release.
            if (m_DisabledLoadouts[index] > 0 && m_LoadoutGameObjects.Length > index && null != m_LoadoutGameObjects[index])
            {
                Messenger.Broadcast(m_LoadoutGameObjects[index].gameObject, "CeaseFire", true);
            }
        }
    }
    /// <summary>
    /// Replaces the Special and Ultimate slots (2 and 3) with the first two loadouts of the weapon
    /// prefab returned for this type index. If no prefab is returned, nothing changes.
    /// </summary>
    private void OnSetUserWeaponType(ref int Type)
    {
        GameObject prefab = null;
        Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref Type, ref prefab);
        if (null == prefab) return;
        Weapon weapon = prefab.GetComponent<Weapon>();
        if (null != weapon)
        {
            // EquipLoadout moves the upgrades of the old slot occupant onto each new instance
            // before destroying it.
            Loadout Loadout = UnityEngine.Object.Instantiate(weapon.m_Loadouts[0]) as Loadout;
            EquipLoadout(2, ref Loadout, true);
            Loadout = UnityEngine.Object.Instantiate(weapon.m_Loadouts[1]) as Loadout;
            EquipLoadout(3, ref Loadout, true);

            if (m_PlayerNode != null && m_PlayerNode.m_IsMe)
            {
                Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
            }
        }
    }

    /// <summary>
    /// Asks a listener for the perk prefab at PerkIndex and equips an instance of it. If no
    /// listener supplies one, the slot is left unchanged.
    /// </summary>
    public void AddPerkLoadout(int PerkIndex, PerkSlot NewSlot)
    {
        Loadout prefab = null;
        Messenger<int, Loadout>.BroadcastToAllListeners("GetPerkFromIndex", ref PerkIndex, ref prefab);
        if (null != prefab)
        {
            Loadout Loadout = UnityEngine.Object.Instantiate(prefab) as Loadout;
            // The bang cost is copied from the prefab onto the new instance explicitly rather than
            // relying on the instantiated value.
            Loadout.SetBangCost(prefab.GetBangCost());
            EquipLoadout((int)NewSlot, ref Loadout, true);
        }
    }
    public void AddBoostLoadout(int BoostIndex, BoostSlot NewSlot)
    {
        Loadout prefab = null;
        Messenger<int, Loadout>.BroadcastToAllListeners("GetBoostFromIndex", ref BoostIndex, ref prefab);
        if (null != prefab)
        {
            Loadout Loadout = UnityEngine.Object.Instantiate(prefab) as Loadout;
            EquipLoadout((int)NewSlot, ref Loadout, true);
        }
    }
    /// <summary>
    /// Fetches the perk at index -1 and always places it in slot 6, PerkSlot.Third.
    /// </summary>
    public void AddHomeLoadout()
    {
        Loadout prefab = null;
        int index = -1;
        Messenger<int, Loadout>.BroadcastToAllListeners("GetPerkFromIndex", ref index, ref prefab);
        if (null != prefab)
        {
            Loadout Loadout = UnityEngine.Object.Instantiate(prefab) as Loadout;
            Loadout.SetBangCost(prefab.GetBangCost());
            EquipLoadout(6, ref Loadout, true);
        }
    }

    /// <summary>
    /// Installs LoadoutToEquip in a slot and parents it to the ship. Indices outside 0–8 do
    /// nothing, which leaves the passed instance unparented.
    /// </summary>
    public void EquipLoadout(int LoadoutSlotIndex, ref Loadout LoadoutToEquip, bool IsStartingEquip)
    {
        if (LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length)
        {
            if (null != m_LoadoutGameObjects[LoadoutSlotIndex])
            {
                // The new loadout takes over the upgrades of the one it replaces before the old
                // GameObject is destroyed.
                LoadoutToEquip.InstallUpgrade(m_LoadoutGameObjects[LoadoutSlotIndex], false);
                UnityEngine.Object.Destroy(m_LoadoutGameObjects[LoadoutSlotIndex].gameObject);
            }
            m_LoadoutGameObjects[LoadoutSlotIndex] = LoadoutToEquip;
            if (m_LoadoutGameObjects.Length > LoadoutSlotIndex && null != m_LoadoutGameObjects[LoadoutSlotIndex])
            {
                // Assigning transform.parent keeps the world pose and changes the local values.
                // Saving and restoring them keeps the prefab's own offset, relative to the ship.
                Vector3 m_LocalPosition = m_LoadoutGameObjects[LoadoutSlotIndex].transform.localPosition;
                Quaternion m_LocalRotation = m_LoadoutGameObjects[LoadoutSlotIndex].transform.localRotation;
                m_LoadoutGameObjects[LoadoutSlotIndex].transform.parent = gameObject.transform;
                m_LoadoutGameObjects[LoadoutSlotIndex].transform.localPosition = m_LocalPosition;
                m_LoadoutGameObjects[LoadoutSlotIndex].transform.localRotation = m_LocalRotation;
                m_LoadoutGameObjects[LoadoutSlotIndex].OnEquip(IsStartingEquip);
                m_LoadoutGameObjects[LoadoutSlotIndex].SetHardpointSlotIndex(LoadoutSlotIndex);
            }
        }
    }
    /// <summary>
    /// Instantiates every tier loadout up to the given tier. Example: tier 3 gives index 1, so
    /// prefabs 1 and 0 are created with slot indices 10 and 9. Tier 4 asks for prefab 2, which is
    /// skipped while m_TierLoadouts has two entries. Tiers below 2 create nothing.
    /// </summary>
    public void EquipTierLoadout(int shipTier)
    {
        if (shipTier == 1)
        {
            return;
        }

        int index = shipTier - 2;

        for (int i = index; i >= 0; --i)
        {
            if (i < m_TierLoadouts.Length && m_TierLoadouts[i] != null)
            {
                m_ActiveTierLoadout[i] = UnityEngine.Object.Instantiate(m_TierLoadouts[i]) as Loadout;
                m_ActiveTierLoadout[i].transform.parent = gameObject.transform;
                // The TierSlot value at position i supplies the slot index, so tier loadouts get 9
                // and up.
                int slotIdx = (int)System.Enum.GetValues(typeof(TierSlot)).GetValue(i);
                m_ActiveTierLoadout[i].SetHardpointSlotIndex(slotIdx);
            }
        }
    }
    /// <summary>
    /// Replaces the loadout in a slot with its next upgrade prefab when the player's level is at
    /// least the upgrade's minimum. Returns false when the slot is empty or out of range, there is
    /// no next prefab, or the level is too low. m_PlayerNode must be set.
    /// </summary>
    public bool UpgradeLoadout(int LoadoutSlotIndex, bool SendNotification)
    {
        if (LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length &&
            null != m_LoadoutGameObjects[LoadoutSlotIndex])
        {
            Loadout UpgradePackage = m_LoadoutGameObjects[LoadoutSlotIndex].GetNextUpgradePrefab();
            if (null != UpgradePackage && m_PlayerNode.Metrics.Level >= UpgradePackage.m_MinUpgradeLevel)
            {
                Loadout Loadout = UnityEngine.Object.Instantiate(UpgradePackage) as Loadout;
                // The upgrade goes through EquipLoadout with IsStartingEquip false, so existing
                // upgrades are carried over onto the new instance.
                EquipLoadout(LoadoutSlotIndex, ref Loadout, false);

                if (SendNotification)
                {
                    Messenger<int>.Broadcast(gameObject, "LoadoutUpgraded", ref LoadoutSlotIndex);
                    if (m_PlayerNode.m_IsMe)
                    {
                        Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
                        if (TutorialManager.IsTutorialActive())
                        {
                            Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
                        }
                    }
                 
                    // The achievement reports the level of the package just installed.
                    int LoadoutLevel = UpgradePackage.m_UpgradeLevel;
                    SendUpgradeAchievementNotification(LoadoutLevel,LoadoutSlotIndex);
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Installs the current package onto the ship; m_ShipUpgradePackagePrefab must be non-null.
    /// </summary>
    public void EquipShipUpgrade(bool Initial)
    {
        m_ShipUpgradePackagePrefab.InstallUpgrades(gameObject, Initial);
        m_AppliedUpgrade = true;
    }
    public bool UpgradeShipUpgradePackage(bool SendNotification)
    {
        if (null != m_ShipUpgradePackagePrefab && null != m_PlayerNode)
        {
            ShipUpgradePackage UpgradePackage = m_ShipUpgradePackagePrefab.GetNextUpgradePrefab();
            if (null != UpgradePackage)
            {
                m_ShipUpgradePackagePrefab = UpgradePackage;
                // Initial is true only when no package had been installed yet, e.g. when the first
                // upgrade happens before Start ran.
                EquipShipUpgrade(!m_AppliedUpgrade);
                if (SendNotification)
                {
                    Messenger.Broadcast(gameObject, "ShipUpgraded");
                    if (m_PlayerNode.m_IsMe)
                    {
                        Messenger.BroadcastToAllListeners("UpdateUpgradeButtons");
                        if (TutorialManager.IsTutorialActive())
                        {
                            Messenger.BroadcastToAllListeners("TutorialUpgradePointSpent");
                        }
                    }
                   
                    int UpgradeLevel = UpgradePackage.m_UpgradeLevel;
                    // Uses 4, the number of Slot values, as the loadout index for the ship in the
                    // achievement message.
                    int LoadoutIndex = Enum.GetValues(typeof(Slot)).Length;
                    SendUpgradeAchievementNotification(UpgradeLevel, LoadoutIndex);
                }
                return true;
            }
        }
        return false;
    }
    /// <summary>
    /// Counts slots, not equipped loadouts: empty slots are included.
    /// </summary>
    public int GetLoadoutCount()
    {
        return m_LoadoutGameObjects.Length;
    }
    public Loadout GetLoadout(int LoadoutSlotIndex)
    {
        if (LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutGameObjects.Length)
        {
            return m_LoadoutGameObjects[LoadoutSlotIndex];
        }
        return null;
    }
    /// <summary>
    /// Only weapon slots 0–3 have prefabs; higher indices return null under the default prefab
    /// array length.
    /// </summary>
    public Loadout GetPrefabLoadout(int LoadoutSlotIndex)
    {
        if (LoadoutSlotIndex >= 0 && LoadoutSlotIndex < m_LoadoutPrefabs.Length)
        {
            return m_LoadoutPrefabs[LoadoutSlotIndex];
        }
        return null;
    }
    public ShipUpgradePackage GetUpgradePackage()
    {
        return m_ShipUpgradePackagePrefab;
    }
    public void SendDecloakToAllHardpoints()
    {
        for (int HardpointIndex = 0; HardpointIndex < m_LoadoutGameObjects.Length; HardpointIndex++)
        {
            if (null != m_LoadoutGameObjects[HardpointIndex])
            {
				LoadoutCloak.ECloakType type = LoadoutCloak.ECloakType.CHAIN;
				// DontRequireReceiver lets loadouts and child objects without an OnDecloak handler
				// be skipped silently.
				m_LoadoutGameObjects[HardpointIndex].BroadcastMessage("OnDecloak", type, SendMessageOptions.DontRequireReceiver);
            }
        }
    }
    public void SetAllHardpointsVisible(bool Visible)
    {
        for (int HardpointIndex = 0; HardpointIndex < m_LoadoutGameObjects.Length; HardpointIndex++)
        {
            // Only the renderer on each loadout's own GameObject is changed; renderers on child
            // objects keep their state.
            if (null != m_LoadoutGameObjects[HardpointIndex] &&
                null != m_LoadoutGameObjects[HardpointIndex].GetComponent<Renderer>())
            {
                m_LoadoutGameObjects[HardpointIndex].GetComponent<Renderer>().enabled = Visible;
            }
        }
    }
    public void SetAllHardpointsMaterial(ref Material HPMaterial)
    {
        for (int HardpointIndex = 0; HardpointIndex < m_LoadoutGameObjects.Length; HardpointIndex++)
        {
            if (null != m_LoadoutGameObjects[HardpointIndex] &&
                null != m_LoadoutGameObjects[HardpointIndex].GetComponent<Renderer>())
            {
                m_LoadoutGameObjects[HardpointIndex].GetComponent<Renderer>().material = HPMaterial;
            }
        }
    }
    /// <summary>
    /// Maps a fired loadout back to its slot and relays the slot over the network. A child loadout
    /// inside a slot returns quietly without a relay. An unknown loadout is logged along with every
    /// equipped slot.
    /// </summary>
    private void OnLoadoutFired(ref Loadout LoadoutBeingFired)
    {
        int InstanceID = LoadoutBeingFired.gameObject.GetInstanceID();
        int HardpointSlotIndex = -1;
        bool ChildLoadoutFired = false;

        // The search stops at the first slot that either is the loadout or owns it as a child.
        for (int LoadoutIndex = 0; LoadoutIndex < m_LoadoutGameObjects.Length; LoadoutIndex++)
        {
            if (null != m_LoadoutGameObjects[LoadoutIndex])
            {
                if (m_LoadoutGameObjects[LoadoutIndex].gameObject.GetInstanceID() == InstanceID)
                {
                    HardpointSlotIndex = LoadoutIndex;
                    break;
                }
                else if (m_LoadoutGameObjects[LoadoutIndex].IsChildLoadout(InstanceID))
                {
                    ChildLoadoutFired = true;
                    break;
                }
            }
        }

        if (HardpointSlotIndex != -1)
        {
            bool TriggeringOn = true;
            Messenger<int, bool>.Broadcast(gameObject, "FireLoadoutOverNetwork", ref HardpointSlotIndex, ref TriggeringOn);
            return;
        }
        else if (ChildLoadoutFired)
        {
            return;
        }

        Debug.Log("Loadout not found in hardpoints (" + LoadoutBeingFired.name + ")");
        for (int index = 0; index < m_LoadoutGameObjects.Length; index++)
        {
            if (null != m_LoadoutGameObjects[index])
            {
                Debug.Log("Printing " + index + ", " + m_LoadoutGameObjects[index]);
            }
        }
    }
    /// <summary>
    /// The disable counter blocks only turning a trigger on; releases always pass, so a disabled
    /// loadout can still be switched off. The index must be 0–8 because it reads both arrays
    /// directly.
    /// </summary>
    private void OnFireLoadoutTrigger(ref int LoadoutSlotIndex, ref bool TriggeringOn, ref bool IgnoreFireCheck)
    {   
        if (TriggeringOn)
        {
            if (m_DisabledLoadouts[LoadoutSlotIndex] > 0)
            {
                return;
            }
        }

        if (null != m_LoadoutGameObjects[LoadoutSlotIndex])
        {
            Messenger<bool, bool>.Broadcast(m_LoadoutGameObjects[LoadoutSlotIndex].gameObject, "FireLoadout", ref TriggeringOn, ref IgnoreFireCheck, true);
        }
        else
        {
            Debug.LogError("Tried to fire a Loadout that does not exist:" + LoadoutSlotIndex + "," + gameObject.name);
        }
    }
    /// <summary>
    /// Disabled slots are not counted as firing even if their loadout reports it, and the search
    /// ends at the first firing slot.
    /// </summary>
    private void OnIsAnyLoadoutFiring(ref bool IsFiring)
    {
        IsFiring = false;

        for (int LoadoutIndex = 0; LoadoutIndex < m_LoadoutGameObjects.Length; LoadoutIndex++)
        {
            if (m_DisabledLoadouts[LoadoutIndex] <= 0 && null != m_LoadoutGameObjects[LoadoutIndex] && m_LoadoutGameObjects[LoadoutIndex].IsLoadoutFiring())
            {
                IsFiring = true;
                return;
            }
        }
    }

    /// <summary>
    /// Passes the whole slot array, so the achievement listener can inspect every equipped loadout.
    /// </summary>
    private void SendUpgradeAchievementNotification(int LoadoutLevel,int LoadoutIndex)
    {
         Messenger<int, int, Loadout[]>.Broadcast(m_PlayerNode.Achievements.GetListener(gameObject), "AchieveUpgradeLoadout", ref LoadoutIndex, ref LoadoutLevel, ref m_LoadoutGameObjects, false); 
    }

    private void OnSetCooldownRemaining(ref int slot, ref float cooldown)
    {
        // Equal values are skipped, so repeated identical requests cause no RPC.
        if (slot < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[slot] && cooldown != m_LoadoutGameObjects[slot].GetCooldownRemaining())
        {
            m_LoadoutGameObjects[slot].SetCooldownRemaining(cooldown);
            // Only a server or cell server relays the new value; other peers then apply it in
            // SCDR.
            if (uLink.Network.isServerOrCellServer && networkView != null)
            {
                NetworkManager.RPC(networkView, "SCDR", uLink.RPCMode.Others, slot, cooldown);
            }
        }
    }

    /// <summary>
    /// Without ops this resets slots 0–3; with ops it resets 0–6, including the home loadout in
    /// slot 6. Only slots with time left are reset and sent, which keeps idle slots off the
    /// network.
    /// </summary>
    private void OnResetCooldowns(ref bool includeOps)
    {
        int slotCount = Enum.GetValues(typeof(Slot)).Length;
        if (includeOps)
        {
            slotCount += Enum.GetValues(typeof(PerkSlot)).Length;
        }
        for (int i = 0, count = m_LoadoutGameObjects.Length; i < count && i < slotCount; ++i)
        {   
            if (null != m_LoadoutGameObjects[i] && m_LoadoutGameObjects[i].GetCooldownRemaining() > 0.0F)
            {
                m_LoadoutGameObjects[i].SetCooldownRemaining(0.0F);
                if (uLink.Network.isServerOrCellServer && networkView != null)
                {
                    NetworkManager.RPC(networkView, "SCDR", uLink.RPCMode.Others, i, 0.0F);
                }
            }
        }
    }

    private void OnReduceCooldowns(ref float reduction, ref bool includeOps)
    {
        int slotCount = Enum.GetValues(typeof(Slot)).Length;
        if (includeOps)
        {
            slotCount += Enum.GetValues(typeof(PerkSlot)).Length;
        }

        // Example: 3 s remaining and a reduction of 5 give Max(0, -2) = 0, so a cooldown never
        // goes negative.
        for (int i = 0, count = m_LoadoutGameObjects.Length; i < count && i < slotCount; ++i)
        {
            if (null != m_LoadoutGameObjects[i] && m_LoadoutGameObjects[i].GetCooldownRemaining() > 0.0F)
            {
                float newRemaining = Mathf.Max(0.0F, m_LoadoutGameObjects[i].GetCooldownRemaining() - reduction);
                m_LoadoutGameObjects[i].SetCooldownRemaining(newRemaining);
                if (uLink.Network.isServerOrCellServer && networkView != null)
                {
                    NetworkManager.RPC(networkView, "SCDR", uLink.RPCMode.Others, i, newRemaining);
                }
            }
        }
    }

    /// <summary>
    /// Receives the cooldown sent by the server; it is applied only on a connected client and only
    /// to an existing slot.
    /// </summary>
    [UnityEngine.RPC]
    private void SCDR(int LoadoutSlotIndex, float CooldownRemaining)
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected && LoadoutSlotIndex < m_LoadoutGameObjects.Length && null != m_LoadoutGameObjects[LoadoutSlotIndex])
        {
            m_LoadoutGameObjects[LoadoutSlotIndex].SetCooldownRemaining(CooldownRemaining);
        }
    }
    /// <summary>
    /// Weapon slots 0–3 get the reduction. OnAddOpCooldownReduce covers only perk slots 4 and 5, so
    /// the home loadout in slot 6 is left out.
    /// </summary>
    private void OnAddCooldownReduce(ref float reduction)
    {
        ApplyCooldownReductionToLoadoutRange((int)Slot.Primary, (int)Slot.Ultimate, reduction);
    }
    private void OnAddSlotCooldownReduce(ref float reduction, ref int slot)
    {
        ApplyCooldownReductionToLoadoutRange(slot, slot, reduction);
    }
    private void OnAddOpCooldownReduce(ref float reduction)
    {
        ApplyCooldownReductionToLoadoutRange((int)PerkSlot.First, (int)PerkSlot.Second, reduction);
    }
    /// <summary>
    /// Both ends are inclusive. Indices past the array or empty slots are skipped, so a single
    /// out-of-range slot from OnAddSlotCooldownReduce does nothing.
    /// </summary>
    private void ApplyCooldownReductionToLoadoutRange(int first, int last, float reduction)
    {
        for (int i = first; i <= last; ++i)
        {
            if (m_LoadoutGameObjects.Length > i && null != m_LoadoutGameObjects[i])
            {
                m_LoadoutGameObjects[i].AddCooldownReduction(reduction);
            }
        }
    }
    /// <summary>
    /// Energy cost reduction reaches only the weapon slots 0–3.
    /// </summary>
    private void OnAddEnergyCostReduce(ref float reduction)
    {
        for (int i = (int)Slot.Primary, loadoutCount = m_LoadoutGameObjects.Length; i <= (int)Slot.Ultimate; ++i)
        {
            if (loadoutCount > i && null != m_LoadoutGameObjects[i])
            {
                m_LoadoutGameObjects[i].AddEnergyCostReduction(reduction);
            }
        }
    }
    
    /// <summary>
    /// Checks slots 0–6 and only ever sets the flag to true, so the caller must start it at false.
    /// </summary>
    private void OnHasCoolDownRemaining(ref bool hasCooldowns)
    {
        int slotCount = Enum.GetValues(typeof(Slot)).Length + Enum.GetValues(typeof(PerkSlot)).Length;
        for (int i = 0, count = m_LoadoutGameObjects.Length; i < count && i < slotCount; ++i)
        {
            if (null != m_LoadoutGameObjects[i] && m_LoadoutGameObjects[i].GetCooldownRemaining() > m_MinimumCooldownForPotion)
            {
                hasCooldowns = true;
                break;
            }
        }
    }
    /// <summary>
    /// Cloak reaches every equipped slot, 0–8, but not the tier loadouts held in
    /// m_ActiveTierLoadout.
    /// </summary>
    private void OnCloak()
    {
        for (int LoadoutIndex = 0; LoadoutIndex < m_LoadoutGameObjects.Length; LoadoutIndex++)
        {
            if (m_LoadoutGameObjects[LoadoutIndex] != null)
            {
                m_LoadoutGameObjects[LoadoutIndex].OnCloak();
            }
        }
    }
}
