/*
 * Shows the first launcher's projectile damage and the number of launchers the loadout holds.
 */
using UnityEngine;

public class UITooltip_Loadout_DragonBlossom : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance )
		{
			return(null);
		}
		else{
			// Passing true includes inactive children and the loadout itself, so the Stats2 count
			// covers every LoadoutLauncher found that way; an empty result shows "0".
			LoadoutLauncher[] Launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
			Projectile ProjectileSelf = 
			  !(( Launchers.Length != 0 )&& (null != Launchers[0])) ? null : Launchers[0].m_ProjectilePrefab;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( (null == ProjectileSelf ) || LoadoutInstance.m_IsPlaceholder )
				{
					return( "---" );
				}
				return( ProjectileSelf.m_EnergyDamage.ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder )
				{
					return( "---" );
				}
				return( Launchers.Length.ToString() );
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
