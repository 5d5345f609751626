/*
 * Builds tooltip stat text from two components found anywhere under the loadout, inactive ones
 * included. The first status-effect loadout supplies a bonus-damage percentage, and the first
 * launcher supplies pulse area damage. A missing part or a placeholder shows "---", and all other
 * slots go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Rage : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutStatusEffect statusEffectLauncher = LoadoutInstance.gameObject.GetComponentInChildren<LoadoutStatusEffect>(true);
		LoadoutLauncher aoeLauncher = LoadoutInstance.gameObject.GetComponentInChildren<LoadoutLauncher>(true);
		// Only the first originator effect is read, and the result is null unless that effect is a
		// StatusEffectEnergyDeltaAdjust.
		StatusEffectEnergyDeltaAdjust deltaAdjustComponent = ( null != statusEffectLauncher && statusEffectLauncher.m_StatusEffectsOriginator.Length > 0 ) ? statusEffectLauncher.m_StatusEffectsOriginator[0] as StatusEffectEnergyDeltaAdjust : null;
		Projectile aoeProjectile = ( null != aoeLauncher ) ? aoeLauncher.m_ProjectilePrefab : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Bonus Damage
		{
			if ( null == deltaAdjustComponent || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			float deltaAdjustAtMin = deltaAdjustComponent.m_DeltaAdjust;
			float deltaAdjustAtMax = deltaAdjustComponent.m_DeltaAdjust;
			
			// Only the first dynamic modifier is used. Its smaller scalar sets the low end and its
			// larger scalar sets the high end, whichever order the two are stored in.
			if ( deltaAdjustComponent.m_DynamicModifiers.Length > 0 )
			{
				deltaAdjustAtMin *= Mathf.Min( deltaAdjustComponent.m_DynamicModifiers[0].ScalarAtMin, deltaAdjustComponent.m_DynamicModifiers[0].ScalarAtMax );
				deltaAdjustAtMax *= Mathf.Max( deltaAdjustComponent.m_DynamicModifiers[0].ScalarAtMin, deltaAdjustComponent.m_DynamicModifiers[0].ScalarAtMax );
			}

			// A range is shown only when the two ends differ by more than Mathf.Epsilon. For
			// example, a delta of 0.2 with scalars 1 and 2 gives "20% - 40%", while equal scalars
			// give a single "20%".
			if ( deltaAdjustAtMax > deltaAdjustAtMin + Mathf.Epsilon )
			{
				return ( deltaAdjustAtMin * 100f ).ToString( "F0" ) + "%" + " - " + ( deltaAdjustAtMax * 100f ).ToString( "F0" ) + "%";
			}
			else
			{
				return ( deltaAdjustAtMin * 100f ).ToString( "F0" ) + "%";
			}
		}
		
		case UITooltip.StatFields.Text_Stats2: // Pulse Damage
		{
			if ( null == aoeProjectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return aoeProjectile.m_AreaOfEffectEnergyDamage.ToString( "F0" );
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
