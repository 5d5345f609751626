using UnityEngine;

/// <summary>
/// Shows one tooltip stat: the maximum of an EnergyPool on the projectile prefab of the first
/// LoadoutLauncher on or under the loadout, inactive ones included.
/// </summary>
public class UITooltip_Loadout_SapphireArmor : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher launcher = ( launchers.Length > 0 ) ? launchers[0] : null;
		Projectile projectile = ( null != launcher) ? launcher.m_ProjectilePrefab : null;
		EnergyPool buildupEnergyPool = ( null != projectile) ? projectile.GetComponent<EnergyPool> () : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Rate
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == buildupEnergyPool )
			{
				return "---";
			}

			// F0 rounds to a whole number, so a fractional maximum is never shown.
			return buildupEnergyPool.m_Max.ToString( "F0" );
		}
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
