/*
 * Formats four area-of-effect stats of a launcher's projectile prefab; each one shows "---" when
 * the prefab is missing or the loadout is a placeholder.
 */
using UnityEngine;

public class UITooltip_Loadout_Electrocute : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			// The loadout must be a LoadoutLauncher, because the explicit cast requires it.
			LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( (null == Launcher.m_ProjectilePrefab ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
				return( Launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats2:
				if( (null == Launcher.m_ProjectilePrefab ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
                return (Launcher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate( "Tooltip_s", null ));
            
            case UITooltip.StatFields.Text_Stats3:
				if( (null == Launcher.m_ProjectilePrefab ) || LoadoutInstance.m_IsPlaceholder)
				{
					return( "---" );
				}
				// N1 gives one decimal with group separators, so a frequency of 0.5 shows as
				// "x0.5" before the suffix.
				return( "x" + Launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString( "N1" ) + LocalizationManager.Translate( "Tooltip_s", null ) );
            case UITooltip.StatFields.Text_Stats4:
                if ((null == Launcher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || 
				(Launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency == 0 ))
				{
					return( "---" );
				}
					// Area damage is divided by frequency, which the check above keeps nonzero: 50
					// damage at frequency 0.5 gives "100" followed by "/" and the suffix.
					return( ( Launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage/Launcher.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString( "F0" ) + "/" + LocalizationManager.Translate( "Tooltip_s", null ));

			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
