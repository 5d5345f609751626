/*
 * Builds tooltip stat text for a launcher loadout whose projectile prefab may spawn a sticky
 * projectile. Slot 1 shows the main projectile's area damage, and slots 2 and 3 show the sticky
 * projectile's area damage and its chance to apply. A placeholder loadout or a missing prefab
 * shows "---", and all other slots go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_PutridBlast : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		
		// The direct cast throws InvalidCastException if the loadout is not a LoadoutLauncher.
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		Projectile aoeProjectile = ( null != projectile ) ? projectile.m_SpawnStickyProjectile : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			return projectile.m_AreaOfEffectEnergyDamage.ToString( "G4" );
		}
			
		case UITooltip.StatFields.Text_Stats2: // AoE Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			
			return aoeProjectile.m_AreaOfEffectEnergyDamage.ToString( "G4" );
		}

		case UITooltip.StatFields.Text_Stats3: // Chance
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			
			// The chance is stored as a fraction, so 0.35 shows as "35%".
			return ( aoeProjectile.m_ChanceToApplySticky * 100.0f ).ToString( "G4" ) + "%";
		}
			
		}

		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
