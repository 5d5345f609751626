/*
 * Applies status effects to the root object of this loadout's hierarchy when fired, and keeps
 * effects with no duration running until the next fire, a destroy or an interrupt. DoActualFire
 * first stops the previous lasting effects. It then creates pooled copies of either the build-up
 * set chosen by charge count or the regular list, and records each copy in a list so
 * UnapplyEffects can stop it later. Build-up charges work as in the launcher: a fire resets them
 * unless auto-fire-once is set, and in that mode each new charge fires at once.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LoadoutStatusEffect : Loadout
{
    [Serializable]
    public class StatusEffectList
    {
        public StatusEffect[] Effects;
    }

    public bool m_IsBuildUp = false;
    public StatusEffectList[] m_BuildUpEffectsOriginator = null;

    public StatusEffect[] m_StatusEffectsOriginator = null;
    public bool m_InterruptCancelsEffects = false;

    protected List<StatusEffect> m_ActivePermanentEffects = new List<StatusEffect>();
    protected List<StatusEffect> m_ActiveTempEffects = new List<StatusEffect>();

    protected override void OnDestroy()
    {
        // Stops lasting effects so they do not stay on the target once the loadout is gone.
        UnapplyPermanentEffects();
    }

    protected override void OnPoolDestroy()
    {
        UnapplyPermanentEffects();
    }

    public override void DoActualFire()
    {
        // Earlier lasting effects are stopped before new ones are applied, so repeated fires do
        // not stack them.
        UnapplyPermanentEffects();

        GameObject target = transform.root.gameObject;
        if (m_IsBuildUp && m_BuildUpEffectsOriginator.Length > 0 && m_NumCharges > 0)
        {
            // Clamps to the last set; e.g. 5 charges with 3 sets use index 2, and 1 charge uses
            // index 0.
            int index = Mathf.Min(m_NumCharges - 1, m_BuildUpEffectsOriginator.Length - 1);
            if (0 == m_BuildUpEffectsOriginator[index].Effects.Length)
            {
                // An empty set returns early, after the old lasting effects were already removed,
                // and skips the ConsumableFired broadcast and the base fire.
                return;
            }
            foreach (StatusEffect effect in m_BuildUpEffectsOriginator[index].Effects)
            {
                ApplyStatusEffect(effect, target);
            }
        }
        else
        {
            if (0 == m_StatusEffectsOriginator.Length)
            {
                return;
            }

            foreach (StatusEffect effect in m_StatusEffectsOriginator)
            {
                ApplyStatusEffect(effect, target);
            }
        }

        Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);

        base.DoActualFire();
    }

    protected override void DecrementChargesOnFire()
    {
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
        if (m_NumCharges < m_MaxCharges)
        {
            base.IncrementCharges();

            if (m_IsBuildUp && m_AutoFireOnce)
            {
                Fire();
            }
        }
    }

    protected void ApplyStatusEffect(StatusEffect prefab, GameObject target)
    {
        if (null == prefab)
        {
            return;
        }

        //create a new instance here so we don't lose anything (this is a little slimey, but will allow for the passive-versions of effect to exist (we would never use the passive versions)
        //this technique also preserves entropy
        StatusEffect actualEffect = GameObjectPoolManager.Instantiate(prefab.gameObject, transform.position, transform.rotation).GetComponent<StatusEffect>();
        actualEffect.SetOriginator(m_Owner, m_OwnerPlayerNode, this);
        actualEffect.Fire(target);

        // A duration of zero or less marks a lasting effect, which is always tracked; timed
        // effects are tracked only when interrupts may cancel them.
        if (actualEffect.m_Duration <= 0)
        {
            m_ActivePermanentEffects.Add(actualEffect);
        }
        else if (m_InterruptCancelsEffects)
        {
            //keep track of these effects so they can be disabled if interrupted
            m_ActiveTempEffects.Add(actualEffect);
        }
    }

    protected int UnapplyEffects(List<StatusEffect> effectList)
    {
        int effectsUnapplied = 0;
        foreach (StatusEffect effect in effectList)
        {
            // Counts only entries that still exist and are active; the list is cleared either way.
            if (null != effect && effect.gameObject.activeInHierarchy)
            {
                effect.CeaseFire();
                ++effectsUnapplied;
            }
        }

        effectList.Clear();
        return effectsUnapplied;
    }

    protected int UnapplyPermanentEffects()
    {
        return UnapplyEffects(m_ActivePermanentEffects);
    }

    protected int UnapplyTemporaryEffects()
    {
        return UnapplyEffects(m_ActiveTempEffects);
    }

    public override bool Interrupt()
    {
        bool bInterruptedStatusEffects = base.Interrupt();
        if (m_InterruptCancelsEffects)
        {
            // The result is true if the base interrupted anything or at least one effect was
            // stopped.
            bInterruptedStatusEffects |= (UnapplyPermanentEffects() > 0);
            bInterruptedStatusEffects |= (UnapplyTemporaryEffects() > 0);
        }

        return bInterruptedStatusEffects;
    }
}
