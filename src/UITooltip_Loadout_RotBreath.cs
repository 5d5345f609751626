using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab and the sticky projectile it
/// spawns. It shows damage per second of cooldown, the chance to apply the sticky projectile, and
/// the sticky projectile's area damage.
/// </summary>
public class UITooltip_Loadout_RotBreath : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher aoeLauncher = (LoadoutLauncher) LoadoutInstance;
		Projectile aoeProjectile = ( null != aoeLauncher ) ? aoeLauncher.m_ProjectilePrefab : null;
		Projectile stickyProjectile = ( null != aoeProjectile ) ? aoeProjectile.m_SpawnStickyProjectile : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // DPS
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			
			// Divides damage by the loadout's cooldown; for example, 40 damage with a 0.5 cooldown
			// gives "80/" plus the seconds suffix. A zero cooldown gives an infinity string.
			return ( aoeProjectile.m_EnergyDamage / LoadoutInstance.m_Cooldown ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		}

		case UITooltip.StatFields.Text_Stats2: // Chance
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			
			return ( aoeProjectile.m_ChanceToApplySticky * 100.0f ).ToString( "G4" ) + "%";
		}

		case UITooltip.StatFields.Text_Stats3: // DOT
		{
			// Slot 3 depends only on the sticky projectile, which exists only when both the
			// launcher's prefab and its sticky reference are set.
			if ( LoadoutInstance.m_IsPlaceholder || null == stickyProjectile )
			{
				return "---";
			}
			
			return stickyProjectile.m_AreaOfEffectEnergyDamage.ToString( "G4" );
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
