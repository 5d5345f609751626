using System;
using UnityEngine;

// Use category "HardPoint" for LoadoutHeals at the designer's discretion

public class LoadoutHeal : Loadout
{
	public bool				m_AllowFireWhenEnergyFull = true;
	public float			m_PotionFullCheckPercent = 0.9f;
	public EnergyPool.Type	m_EnergyHealType;
	public BasicEffect		m_EffectHeal;
	public float			m_PercentageHeal;
	public float			m_StaticHeal;
	public bool				m_FullCheckForPotion; // this is probably not the way this should be done, more robust would be to have a getter on the energypool.  

	//-------------// 
	// ActualFire  // 
	//-------------//
	// overrides Loadout.ActualFire(), which is called by the network if we're online
	public override void DoActualFire()
	{
		PlayEffect(m_EffectHeal);
		Heal();
		
		base.DoActualFire();
	}
	
	//-------------// 
	// Heal        // 
	//-------------//
	protected void Heal()
	{
		if ( null != m_Owner )
		{
			if ( null != m_EnergyPool )
			{
				float thisHealsIncreaseStatusEffectsIncrease = 0.0f;
				Messenger<float>.Broadcast(m_Owner, "GetHealIncrease", ref thisHealsIncreaseStatusEffectsIncrease, true);

				// Each term is clamped at zero on its own. For example, static 20, increase 0.5,
				// percentage 0.1 and max 200 give 30 + 200*0.15 = 60. A large negative increase
				// gives 0 rather than damage.
				float thisHealBonus = Mathf.Max(0.0f, m_StaticHeal + ( m_StaticHeal * thisHealsIncreaseStatusEffectsIncrease ));

				// heal the player.  
				float healAmount = Mathf.Max(0.0f, m_EnergyPool.GetMaxWithBonus() * ( m_PercentageHeal + ( m_PercentageHeal * thisHealsIncreaseStatusEffectsIncrease ) )) + thisHealBonus;
				
				EnergyPool.AlterEnergyParams converter = new EnergyPool.AlterEnergyParams();
				converter.EnergyType = m_EnergyHealType;
				converter.EnergyDelta = healAmount;
				converter.Instigator = null;
				converter.DamageDisplay = string.Empty;
				converter.ProjectileRef = null;
				converter.Team = -1;
                converter.IsAOE = false;
				Messenger<EnergyPool.AlterEnergyParams>.Broadcast(m_Owner, "AlterEnergy", ref converter, true );

				// Reported only when the heal actually ran, which needs an owner and an energy
				// pool.
				Messenger<int>.BroadcastToAllListeners("ConsumableFired", ref m_HardpointSlotIndex);
			}
		}
	}
	
	//-------------// 
	// CanFire     // 
	//-------------//
	protected override bool CanFire()
	{
		if ( !m_AllowFireWhenEnergyFull && IsEnergyFull() )
		{
			return false;
		}
		else
		{
			return base.CanFire();
		}
	}
	
	//-------------//
	// IsEnergyFull//
	//-------------//
	private bool IsEnergyFull()
	{
		if ( m_Owner == null )
		{
			// No owner counts as full, so with m_AllowFireWhenEnergyFull off the heal cannot fire.
			return true;
		}
		else
		{
			// get the player's health energy
			float currentEnergyPercent = 0.0f;
			// With no listener the percent stays 0 and reads as not full.
			Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref m_EnergyHealType, ref currentEnergyPercent, true);

			float fullCheck = 1f;	// health and specialty
			if (m_FullCheckForPotion)
			{
				// For example, with 0.9 the pool counts as full from 90% upward.
				fullCheck = m_PotionFullCheckPercent; // the potion uses slightly different code.  
			}

			if (currentEnergyPercent < fullCheck)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
	}
}
