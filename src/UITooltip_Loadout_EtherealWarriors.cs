/*
 * Shows four stats of a launcher loadout whose projectile has an energy pool and a hardpoint
 * launcher of its own. The chain runs from the launcher to its projectile prefab, then to the
 * prefab's EnergyPool and Hardpoints, the first hardpoint launcher, and that launcher's
 * projectile. Each link is null when the one before it is missing.
 */
using UnityEngine;

public class UITooltip_Loadout_EtherealWarriors : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance )
		{
			return(null);
		}
		else{
            LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
            Projectile ProjectileSelf = !(null != Launcher) ? null : Launcher.m_ProjectilePrefab;
            EnergyPool HealthPoolSelf = !(null != ProjectileSelf) ? null : ProjectileSelf.GetComponent<EnergyPool>();
            // Hardpoints are looked up through the Utilities helper on the projectile's game
            // object with true, not on the projectile component itself as the EnergyPool is.
            Hardpoints ProjectileSelfDetonator = !(null != ProjectileSelf) ? null : 
              Utilities.GetComponentInChildren<Hardpoints>(ProjectileSelf.gameObject, true);
            LoadoutLauncher LauncherDetonate = !( ( null != ProjectileSelfDetonator ) && 
              (ProjectileSelfDetonator.m_LoadoutPrefabs.Length != 0) ) ? 
              null : (LoadoutLauncher)ProjectileSelfDetonator.m_LoadoutPrefabs[0];
            Projectile ProjectileDetonate = !(null != LauncherDetonate) ? null : LauncherDetonate.m_ProjectilePrefab;
            
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
                if (( null == ProjectileDetonate ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
                return (ProjectileDetonate.m_EnergyDamage.ToString("F0"));
			case UITooltip.StatFields.Text_Stats2:
                if ((null == HealthPoolSelf) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
                return (HealthPoolSelf.m_Max.ToString("F0"));
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder)
                {
                    return ("---");
                }
                // Only the placeholder flag is checked here; the successful cast above means
                // Launcher is not null.
                return (Launcher.m_MaxCharges.ToString("F0"));
            case UITooltip.StatFields.Text_Stats4:
				if( LoadoutInstance.m_IsPlaceholder || (ProjectileSelf == null) )
				{
					return( "---" );
				}
                // F0 rounds the lifetime to a whole number, so 7.6 shows as "8".
                return (ProjectileSelf.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s", null));
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
