/*
 * Shows the area damage of one launcher child's projectile in a multi-loadout. Only Stats1 is
 * handled here and every other field goes to the base class. A loadout without children shows
 * "---" for all fields.
 */
using UnityEngine;

public class UITooltip_Loadout_Echolocation : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutMulti EchoclaciationLoudout = (LoadoutMulti)LoadoutInstance;
			Projectile Ping = null;
			LoadoutLauncher Pinger = null;
			
			if( null == EchoclaciationLoudout)
			{
				return( "---" );
			}
			else if( EchoclaciationLoudout.transform.childCount > 0 )
			{
				Pinger = null;
				// Each child's launcher is checked, and only projectiles with area damage above
				// 100 qualify. The last qualifying child wins, so 150 in one child and then 120 in
				// a later child shows "120".
				foreach (Transform module in EchoclaciationLoudout.transform)
				{
					Pinger = module.GetComponent<LoadoutLauncher>();
					if( ( null != Pinger ) && ( null != Pinger.m_ProjectilePrefab )
					          && (Pinger.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage > 100.0f) )
					{
						  Ping = Pinger.m_ProjectilePrefab;
					}
				}
			}
			else
			{
				return( "---" );
			}
			if( EnumIndex == UITooltip.StatFields.Text_Stats1 )
			{
				if( LoadoutInstance.m_IsPlaceholder || (null == Ping ) )
				{
					return( "---" );
				}
				return( (Ping.m_AreaOfEffectEnergyDamage).ToString( "F0" ) );
			}
			else{	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );	}
		}
	}
}
