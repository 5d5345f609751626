/*
 * Shows the area damage of a charge bolt and the distance of a warp drive, both taken from
 * children of a multi-loadout. A loadout without children shows "---" for every field, including
 * the base-class fields.
 */
using UnityEngine;

public class UITooltip_Loadout_ElectricCharge : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutMulti ElectricCharge = (LoadoutMulti)LoadoutInstance; 
			LoadoutLauncher Taser = null;
            LoadoutWarpDrive Render = null;
            Projectile ChargeBolt = null;

            if (ElectricCharge.transform.childCount > 0)
            {
                // A child with a LoadoutLauncher becomes Taser; any other child is read as the
                // warp drive, so the last non-launcher child decides Render.
                foreach (Transform module in ElectricCharge.transform)
                {
                    if (module.GetComponent<LoadoutLauncher>() != null)
                    {
                        Taser = module.GetComponent<LoadoutLauncher>();
                    }
                    else
                    {
                        Render = module.GetComponent<LoadoutWarpDrive>();
                    }
                }
            }
            else
            {
                return "---";
            }
            // The bolt is the projectile prefab of the last launcher found. Without a launcher
            // child it stays null and Stats1 shows "---".
            if (null != Taser)
            { ChargeBolt = Taser.m_ProjectilePrefab; }

			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || (null == ChargeBolt ) )
				{
					return( "---" );
				}
				return( ChargeBolt.m_AreaOfEffectEnergyDamage.ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || (null == Render) )
				{
					return( "---" );
				}
                return (Render.m_MaxWarpDistance.ToString("F0"));

			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
