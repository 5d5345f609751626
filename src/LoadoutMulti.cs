using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fires every Loadout found on its direct children together with its own fire.
/// </summary>
public class LoadoutMulti : Loadout
{
    public bool m_InterruptAppliesToChildren = false; //when false, the multi's interrupt is used (if there is one)

    public override void Awake()
    {
        base.Awake();

        // Numbering starts at 1 because index 0 means the multi itself in GetLoadoutByChildIndex.
        // Only direct children are scanned.
        int loadoutIndex = 1;
        foreach (Transform child in transform)
        {
            Loadout childLoadout = child.gameObject.GetComponent<Loadout>();
            if (null != childLoadout)
            {
                childrenLoadouts.Add(childLoadout);
                childLoadout.SetChildLoadoutIndex(loadoutIndex++);
            }
        }
    }

    public override void Start()
    {
        base.Start();

        // The trigger fallback below applies only to passive multis.
        if (false == m_Passive)
        {
            return;
        }

        //NOTE: I don't like this conditional fallback, but it will work for what we need today: passive multi's core and child work
        //the m_HasFiredOnAfterburner or control fire will also happen.
        if (m_IsTriggered)
        {
            //note that setting to false here is hacky; if someone adds a trigger to a passive multi-loadout,
            //it would get reset
            foreach (Loadout loadout in childrenLoadouts)
            {
                // A child with its own trigger makes the multi untriggered, so the child's trigger
                // drives firing.
                if (loadout.m_FireOnAfterburner || loadout.m_FireOnDeath || loadout.m_FireOnOthersDeath.DoesFireOnOthersDeath())
                {
                    m_IsTriggered = false;
                    break;
                }
            }
        }
    }

    public override void DoActualFire()
    {
        //note, we handle the only server, cooldown, etc for the Core BEFORE child loadouts are fired
        FireMultipleLoadouts(childrenLoadouts, true);

        base.DoActualFire();
    }

    public override bool IsChildLoadout(int LoadoutInstanceID)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            if (loadout.gameObject.GetInstanceID() == LoadoutInstanceID)
            {
                return true;
            }
        }

        return false;
    }

    public override void AddCooldownReduction(float reduction)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            loadout.AddCooldownReduction(reduction);
        }
        base.AddCooldownReduction(reduction);
    }

    public override void AddEnergyCostReduction(float reduction)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            loadout.AddEnergyCostReduction(reduction);
        }
        base.AddEnergyCostReduction(reduction);
    }

    public override void SetHardpointSlotIndex(int slot)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            loadout.SetHardpointSlotIndex(slot);
        }
        base.SetHardpointSlotIndex(slot);
    }

    public override Loadout GetLoadoutByChildIndex(int childIndex)
    {
        //If looking for 0 return this
        if (childIndex > 0)
        {
            //Otherwise return child with matching childLoadoutIndex
            foreach (Loadout loadout in childrenLoadouts)
            {
                if (loadout.GetChildLoadoutIndex() == childIndex)
                {
                    return loadout;
                }
            }
        }

        return this;
    }

    public override void InstallUpgrade(Loadout oldLoadout, bool isChild)
    {
        foreach (Loadout loadout in childrenLoadouts)
        {
            loadout.InstallUpgrade(oldLoadout, true);
        }

        base.InstallUpgrade(oldLoadout, isChild);
    }

    public override bool Interrupt()
    {
        bool bInterruptedSomething = false;

        if (m_InterruptAppliesToChildren)
        {
            foreach (Loadout loadout in childrenLoadouts)
            {
                bInterruptedSomething |= loadout.Interrupt();
            }
        }

        // The non-short-circuit | makes sure base.Interrupt always runs, even when a child already
        // reported an interrupt.
        return bInterruptedSomething | base.Interrupt();
    }

    List<Loadout> childrenLoadouts = new List<Loadout>();
}
