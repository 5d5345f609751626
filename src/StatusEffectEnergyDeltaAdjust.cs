/*
 * Applies one signed fractional adjustment to a target object's energy-related stats, plus an
 * optional energy steal, and removes them again. Apply broadcasts the same m_DeltaAdjust value to
 * the target for each enabled category. UnApply broadcasts its negation through the same messages,
 * so the two cancel only if the flags, energy types and loadout list are unchanged between the
 * calls. CompareToOther decides how an effect of the same status name meets an existing one, and
 * GetDescriptor builds tooltip text from the same fields. Effects with dynamic modifiers also
 * register themselves with the target's StatusEffectList.
 */
using UnityEngine;

public class StatusEffectEnergyDeltaAdjust : StatusEffect 
{
	/// <summary>
	/// Zero skips every category in Apply, UnApply and GetDescriptor, though energy steal still
	/// runs on its own.
	/// </summary>
	public float		m_DeltaAdjust;						// Delta adjust 0.1 = +10%, 0.15 = -15%
	public bool			m_AppliesToDamage = true;		// Damage?
	public EnergyPool.Type	m_DamageEnergyType;				// Damage type
	public bool			m_AppliesToRepair;				// Repair?
	public EnergyPool.Type	m_RepairEnergyType;				// Repair type
	public bool			m_AppliesToDamageDealt;			// Increases damage output
	public bool			m_AppliesToHealingDealt;		// Increases healing output
	public bool			m_AppliesToCooldownReduction;	// Reduces cooldown
	public bool			m_AppliesToRespawnReduction;	// Reduces respawn time
	/// <summary>
	/// Fraction, so 0.05 is shown as 5%; any nonzero value is broadcast, but GetDescriptor lists it
	/// only when positive.
	/// </summary>
	public float		m_LifeStealPercent;				// Percent of damage dealt to steal
	public EnergyPool.Type	m_LifeStealEnergyType;		// Type of energy


	public override CompareResult CompareToOther( StatusEffect OtherEffect )
	{
		// Add is returned at once when there is no other effect, when the other one does not
		// stack, or when this one stacks; only a stacking other against a non-stacking this
		// reaches the comparisons below.
		if(null == OtherEffect || false == OtherEffect.m_Stacks || m_Stacks == true)
		{
			return CompareResult.Add;
		}

		// Only the same class with the same status name is compared; anything else falls through
		// to Add.
		if(OtherEffect is StatusEffectEnergyDeltaAdjust && m_StatusName.Equals(OtherEffect.m_StatusName))
		{
			StatusEffectEnergyDeltaAdjust OtherEffectEnergy = (StatusEffectEnergyDeltaAdjust)OtherEffect;
			
			// The delta path needs both deltas nonzero and at least one category enabled on both
			// sides; damage and healing-dealt also need matching damage energy types, and repair
			// needs matching repair types.
			if(0 != m_DeltaAdjust && 0 != OtherEffectEnergy.m_DeltaAdjust && (
				  (m_AppliesToDamage && OtherEffectEnergy.m_AppliesToDamage && (m_DamageEnergyType == OtherEffectEnergy.m_DamageEnergyType))
				|| (m_AppliesToHealingDealt && OtherEffectEnergy.m_AppliesToHealingDealt && (m_DamageEnergyType == OtherEffectEnergy.m_DamageEnergyType))
				|| (m_AppliesToRepair && OtherEffectEnergy.m_AppliesToRepair && (m_RepairEnergyType == OtherEffectEnergy.m_RepairEnergyType))
				|| (m_AppliesToDamageDealt && OtherEffectEnergy.m_AppliesToDamageDealt)
				|| (m_AppliesToCooldownReduction && OtherEffectEnergy.m_AppliesToCooldownReduction)
				|| (m_AppliesToRespawnReduction && OtherEffectEnergy.m_AppliesToRespawnReduction)))
			{
				// Magnitude decides and sign is ignored: this 0.1 against other -0.15 gives 0.1 <
				// 0.15, so Replace; this -0.2 against other 0.1 gives Ignore.
				if(Mathf.Abs(m_DeltaAdjust) < Mathf.Abs(OtherEffectEnergy.m_DeltaAdjust))
				{
					return CompareResult.Replace;
				}
				else if(Mathf.Abs(m_DeltaAdjust) > Mathf.Abs(OtherEffectEnergy.m_DeltaAdjust))
				{
					return CompareResult.Ignore;
				}

				// Equal magnitudes fall back to steal percent, then to remaining duration, so an
				// exact tie on all three returns Ignore.
				if( m_LifeStealPercent < OtherEffectEnergy.m_LifeStealPercent)
				{
					return CompareResult.Replace;
				}
				else if( m_LifeStealPercent > OtherEffectEnergy.m_LifeStealPercent)
				{
					return CompareResult.Ignore;
				}
				else if(m_DurationTimer.GetRemaining() < OtherEffectEnergy.m_DurationTimer.GetRemaining())
				{
					return CompareResult.Replace;	// If other effect has more time remaining, use that one
				}

				return CompareResult.Ignore;
			}
			else if(0 != m_LifeStealPercent && 0 != OtherEffectEnergy.m_LifeStealPercent)
			{
				if( m_LifeStealPercent < OtherEffectEnergy.m_LifeStealPercent)
				{
					return CompareResult.Replace;
				}
				else if( m_LifeStealPercent > OtherEffectEnergy.m_LifeStealPercent)
				{
					return CompareResult.Ignore;
				}
				else if(m_DurationTimer.GetRemaining() < OtherEffectEnergy.m_DurationTimer.GetRemaining())
				{
					return CompareResult.Replace;	// If other effect has more time remaining, use that one
				}

				return CompareResult.Ignore;
			}
		}

		return CompareResult.Add;
	}

	/// <summary>
	/// Appends one line per category to the base descriptor, each only for the sign that category
	/// shows: damage taken only for negative deltas, the rest only for positive ones. Values become
	/// whole percents, e.g. -0.25 on HEALTH damage gives "+25% Armor" and on MANA gives "-25% Mana
	/// Cost".
	/// </summary>
	public override string GetDescriptor(string separator)
	{
		string retVal = base.GetDescriptor(separator);

		if(0 != m_DeltaAdjust)
		{
			if( m_AppliesToDamage && m_DeltaAdjust < 0)
			{
				// Damage energy types other than HEALTH and MANA add no line.
				if(m_DamageEnergyType == EnergyPool.Type.HEALTH)
				{
					AddToStringWithSeparator(ref retVal, separator, "+" + ((-m_DeltaAdjust) * 100).ToString("F0") + "% Armor");
				}
				else if(m_DamageEnergyType == EnergyPool.Type.MANA)
				{
					AddToStringWithSeparator(ref retVal, separator, "-" + ((-m_DeltaAdjust) * 100).ToString("F0") + "% Mana Cost");
				}
			}
			if( m_AppliesToRepair && m_DeltaAdjust > 0)
			{
				if(m_RepairEnergyType == EnergyPool.Type.HEALTH)
				{
					AddToStringWithSeparator(ref retVal, separator, "+" + ((m_DeltaAdjust) * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_HealthRegen"));
				}
				else if(m_RepairEnergyType == EnergyPool.Type.MANA)
				{
					AddToStringWithSeparator(ref retVal, separator, "+" + ((m_DeltaAdjust) * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_ManaRegen"));
				}
			}
			if(m_AppliesToDamageDealt && m_DeltaAdjust > 0)
			{
				AddToStringWithSeparator(ref retVal, separator, "+" + (m_DeltaAdjust * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Damage"));
			}			
			if(m_AppliesToHealingDealt && m_DeltaAdjust > 0)
			{
				AddToStringWithSeparator(ref retVal, separator, "+" + (m_DeltaAdjust * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Healing"));
			}
			if(m_AppliesToCooldownReduction && m_DeltaAdjust > 0)
			{
				AddToStringWithSeparator(ref retVal, separator, "-" + (m_DeltaAdjust * 100).ToString("F0") + "% " + LocalizationManager.Translate("Tooltip_Cooldown"));
			}
			if (m_AppliesToRespawnReduction && m_DeltaAdjust > 0)
			{
				AddToStringWithSeparator(ref retVal, separator, "-" + (m_DeltaAdjust * 100).ToString("F0") + "% Faster Respawn");
			}
		}
		// A negative steal value adds no text here.
		if(m_LifeStealPercent > 0)
		{
			if(m_LifeStealEnergyType == EnergyPool.Type.HEALTH)
			{
				AddToStringWithSeparator(ref retVal, separator, "+" + (m_LifeStealPercent * 100).ToString("F0") + "% Health Steal");
			}
			else if(m_LifeStealEnergyType == EnergyPool.Type.MANA)
			{
				AddToStringWithSeparator(ref retVal, separator, "+" + (m_LifeStealPercent * 100).ToString("F0") + "% Mana Steal");
			}
		}

		return retVal;
	}

	protected override void Apply()
	{
		// base.Apply runs before any of this effect's own messages reach the target.
		base.Apply();

		if(0 != m_DeltaAdjust)
		{
			if(m_AppliesToDamage)
			{
				// Broadcast takes ref arguments, so the listener receives the field variable
				// itself rather than a copy.
				Messenger<EnergyPool.Type, float>.Broadcast( m_TargetGameObject, "AddDamageAdjust", ref m_DamageEnergyType, ref m_DeltaAdjust);
			}
			if(m_AppliesToRepair)
			{
				Messenger<EnergyPool.Type, float>.Broadcast( m_TargetGameObject, "AddRepairAdjust", ref m_RepairEnergyType, ref m_DeltaAdjust);
			}
			if(m_AppliesToDamageDealt)
			{
				// In per-loadout mode one message goes out per true entry of
				// m_LoadoutsToApplyEffect with its index, e.g. {true,false,true} sends indices 0
				// and 2, and the plain AddDamageIncrease is not sent.
				if( false == m_UseLoadoutIndexStatusEffect )
				{
					Messenger<float>.Broadcast( m_TargetGameObject, "AddDamageIncrease", ref m_DeltaAdjust);
				}
				else
				{
					int UseLoadoutIndex;

					for(UseLoadoutIndex = 0; UseLoadoutIndex < m_LoadoutsToApplyEffect.Length; UseLoadoutIndex++)
					{
						if(m_LoadoutsToApplyEffect[UseLoadoutIndex])
						{
							Messenger<float, int>.Broadcast( m_TargetGameObject, "AddDamageIncreaseByLoadoutIndex", ref m_DeltaAdjust, ref UseLoadoutIndex);
						}
					}
				}
			}			
			if(m_AppliesToHealingDealt)
			{
				if( false == m_UseLoadoutIndexStatusEffect )
				{
					Messenger<float>.Broadcast( m_TargetGameObject, "AddHealIncrease", ref m_DeltaAdjust);
				}
				else
				{
					int UseLoadoutIndex;

					for(UseLoadoutIndex = 0; UseLoadoutIndex < m_LoadoutsToApplyEffect.Length; UseLoadoutIndex++)
					{
						if(m_LoadoutsToApplyEffect[UseLoadoutIndex])
						{
							Messenger<float, int>.Broadcast( m_TargetGameObject, "AddHealIncreaseByLoadoutIndex", ref m_DeltaAdjust, ref UseLoadoutIndex);
						}
					}
				}
			}
			if(m_AppliesToCooldownReduction)
			{
				Messenger<float>.Broadcast( m_TargetGameObject, "AddCooldownReduce", ref m_DeltaAdjust);
			}
			if(m_AppliesToRespawnReduction)
			{
				Messenger<float>.Broadcast( m_TargetGameObject, "AddRespawnTimeReduce", ref m_DeltaAdjust);
			}
		}
		// Steal does not depend on m_DeltaAdjust, so an effect with zero delta can still add
		// steal.
		if(0 != m_LifeStealPercent)
		{
			// Add lifesteal
			Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddEnergySteal", ref m_LifeStealEnergyType, ref m_LifeStealPercent);
		}

		// Registers this effect with the target's StatusEffectList, whose listener adds it to a
		// list others can query; the locals exist because this and a literal cannot be passed by
		// ref.
		if(null != m_DynamicModifiers && m_DynamicModifiers.Length > 0)
		{
			StatusEffectEnergyDeltaAdjust effect = this;
			bool adding = true;
			Messenger<StatusEffectEnergyDeltaAdjust, bool>.Broadcast( m_TargetGameObject, "ModifierEffectEnergyDeltaAdjust", ref effect, ref adding);
		}
	}

	protected override void UnApply()
	{
		// base.UnApply runs before the null check, so base cleanup happens even when the target is
		// gone and no removal messages follow.
		base.UnApply();

		// Check object still exists
		if((null == m_TargetGameObject))
		{
		  	return;
		}

		if(0 != m_DeltaAdjust)
		{
			// A local negated copy leaves m_DeltaAdjust unchanged for later descriptions and
			// comparisons; a listener summing values gets back to its prior total, e.g. 0.15 then
			// -0.15.
			float NegativeDeltaAdjust = 0-m_DeltaAdjust;
			if(m_AppliesToDamage)
			{
				Messenger<EnergyPool.Type, float>.Broadcast( m_TargetGameObject, "AddDamageAdjust", ref m_DamageEnergyType, ref NegativeDeltaAdjust);
			}
			if(m_AppliesToRepair)
			{
				Messenger<EnergyPool.Type, float>.Broadcast( m_TargetGameObject, "AddRepairAdjust", ref m_RepairEnergyType, ref NegativeDeltaAdjust);
			}
			if(m_AppliesToDamageDealt)
			{
				if( false == m_UseLoadoutIndexStatusEffect )
				{
					Messenger<float>.Broadcast( m_TargetGameObject, "AddDamageIncrease", ref NegativeDeltaAdjust);
				}
				else
				{
					int UseLoadoutIndex;
					
					// Uses the same m_UseLoadoutIndexStatusEffect and loadout flags as Apply, so
					// the indexed removals match the indexed additions only if those are
					// unchanged.
					for(UseLoadoutIndex = 0; UseLoadoutIndex < m_LoadoutsToApplyEffect.Length; UseLoadoutIndex++)
					{
						if(m_LoadoutsToApplyEffect[UseLoadoutIndex])
						{
							Messenger<float, int>.Broadcast( m_TargetGameObject, "AddDamageIncreaseByLoadoutIndex", ref NegativeDeltaAdjust, ref UseLoadoutIndex);
						}
					}
				}
			}
			if(m_AppliesToHealingDealt)
			{
				if( false == m_UseLoadoutIndexStatusEffect )
				{
					Messenger<float>.Broadcast( m_TargetGameObject, "AddHealIncrease", ref NegativeDeltaAdjust);
				}
				else
				{
					int UseLoadoutIndex;
					
					for(UseLoadoutIndex = 0; UseLoadoutIndex < m_LoadoutsToApplyEffect.Length; UseLoadoutIndex++)
					{
						if(m_LoadoutsToApplyEffect[UseLoadoutIndex])
						{
							Messenger<float, int>.Broadcast( m_TargetGameObject, "AddHealIncreaseByLoadoutIndex", ref NegativeDeltaAdjust, ref UseLoadoutIndex);
						}
					}
				}
			}
			if(m_AppliesToCooldownReduction)
			{
				Messenger<float>.Broadcast( m_TargetGameObject, "AddCooldownReduce", ref NegativeDeltaAdjust);
			}
			if(m_AppliesToRespawnReduction)
			{
				Messenger<float>.Broadcast( m_TargetGameObject, "AddRespawnTimeReduce", ref NegativeDeltaAdjust);
			}
		}
		if(0 != m_LifeStealPercent)
		{
			// Remove lifesteal
			float LifeStealDelta = -1 * m_LifeStealPercent;
			Messenger<EnergyPool.Type, float>.Broadcast(m_TargetGameObject, "AddEnergySteal", ref m_LifeStealEnergyType, ref LifeStealDelta);
		}

		// adding false makes StatusEffectList drop this effect from its modified list, matching
		// the registration in Apply.
		if(null != m_DynamicModifiers && m_DynamicModifiers.Length > 0)
		{
			StatusEffectEnergyDeltaAdjust effect = this;
			bool adding = false;
			Messenger<StatusEffectEnergyDeltaAdjust, bool>.Broadcast( m_TargetGameObject, "ModifierEffectEnergyDeltaAdjust", ref effect, ref adding);
		}
	}
}
