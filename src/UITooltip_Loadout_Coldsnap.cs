/*
 * Shows the lifetime and the energy pool size of the sticky projectile that a launcher's
 * projectile spawns. The code casts the loadout to LoadoutLauncher, then fills in the projectile
 * prefab, its sticky projectile and that object's EnergyPool step by step. Each is left null when
 * the link before it is missing.
 */
using UnityEngine;

public class UITooltip_Loadout_Coldsnap : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
            Projectile Projectile = (!(null != Launcher)) ? null : Launcher.m_ProjectilePrefab;
            Projectile StickyProjectile = null;
            EnergyPool TrapEnergy = null;
            if (null != Projectile)
            {
                StickyProjectile = Projectile.m_SpawnStickyProjectile;
                if (null != StickyProjectile)
                {
                    TrapEnergy = StickyProjectile.GetComponent<EnergyPool>();
                }
            }
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || (((null == StickyProjectile)) )  )
				{
					return( "---" );
				}
				// F1 keeps one decimal, so a lifetime of 2.5 shows as "2.5" followed by the
				// translated suffix.
				return( (StickyProjectile.m_Lifetime).ToString( "F1" ) + LocalizationManager.Translate("Tooltip_s", null));

			case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || (((null == TrapEnergy)))  )
				{
					return( "---" );
				}
                return (TrapEnergy.m_Max).ToString();
			default:
				return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
