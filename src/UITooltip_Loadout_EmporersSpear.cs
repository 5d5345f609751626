/*
 * Shows the damage and the lifetime of a launcher loadout's projectile prefab, and falls back to
 * the base class for other fields.
 */
using UnityEngine;

public class UITooltip_Loadout_EmporersSpear : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			// The loadout must be a LoadoutLauncher for this cast.
			LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( (null == Launcher.m_ProjectilePrefab ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
				return( Launcher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats2:
				if( (null == Launcher.m_ProjectilePrefab ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
				// F1 rounds to one decimal, so a lifetime of 3.04 shows as "3.0" before the
				// suffix.
				return( Launcher.m_ProjectilePrefab.m_Lifetime.ToString( "F1" ) + LocalizationManager.Translate( "Tooltip_s", null ) );
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
