/*
 * Shows a launcher's projectile damage divided by the loadout cooldown, as a rate.
 */
using UnityEngine;

public class UITooltip_Loadout_EarthstarsLight : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutLauncher Launcher = (LoadoutLauncher)LoadoutInstance;
			Projectile Projectile = !(null != Launcher) ? null : Launcher.m_ProjectilePrefab;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder ||  (null == Projectile ) )
				{
					return( "---" );
				}
				// With 100 damage and a cooldown of 4, the result is "25" followed by "/" and the
				// translated suffix.
				return( (Projectile.m_EnergyDamage/LoadoutInstance.m_Cooldown).ToString( "G4" ) + "/" + LocalizationManager.Translate("Tooltip_s", null));

			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
		
	}
}
