using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab and the sticky projectile it
/// spawns. It shows a per-second tick value from the sticky projectile and the main projectile's
/// radius.
/// </summary>
public class UITooltip_Loadout_RhymeOfLife : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		Projectile stickyProjectile = ( null != projectile ) ? projectile.m_SpawnStickyProjectile : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Tick Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == stickyProjectile )
			{
				return "---";
			}
			
			// Divides the negated area damage by the frequency; for example, damage of -10 every
			// 0.5 gives "20" per second. A frequency of zero yields an infinity or NaN string
			// rather than an exception.
			return ( ( stickyProjectile.m_AreaOfEffectEnergyDamage * -1.0f ) / stickyProjectile.m_AreaOfEffectFrequency ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Radius
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			return projectile.m_AreaOfEffectRadius.ToString( "G4" );
		}

		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
