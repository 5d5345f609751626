using UnityEngine;

/// <summary>
/// Shows one tooltip stat: the maximum of an EnergyPool on the sticky projectile spawned by a
/// launcher's projectile prefab. Any break in that chain, or a placeholder, shows "---".
/// </summary>
public class UITooltip_Loadout_RubyShield : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		Projectile buildupProjectile = ( null != projectile ) ? projectile.m_SpawnStickyProjectile : null;
		EnergyPool energyPool = null;
		
		if ( null != buildupProjectile )
		{
			// The pool is looked up only on the sticky projectile's own object.
			energyPool = buildupProjectile.GetComponent<EnergyPool>();
		}
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Rate
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == energyPool )
			{
				return "---";
			}
			
			// The maximum uses default formatting, with no rounding.
			return energyPool.m_Max.ToString();
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
