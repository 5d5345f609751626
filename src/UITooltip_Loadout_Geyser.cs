/*
 * Fills the Geyser tooltip. The damage rate comes from the launcher's projectile. The charge count
 * and charge time come from the loadout itself. A placeholder loadout shows "---", and fields not
 * handled here go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Geyser : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		// Requires the loadout to be a LoadoutLauncher. The cast result is used without a null
		// check.
		Projectile GeyserProjectile = ThisLoadout.m_ProjectilePrefab;
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == GeyserProjectile ) || (GeyserProjectile.m_AreaOfEffectFrequency == 0.0f) )
			{
				return "---";
			}
			
			// A zero frequency is caught above. Otherwise 20 / 0.5 shows "40/" plus the translated
			// Tooltip_s text.
			return (GeyserProjectile.m_AreaOfEffectEnergyDamage / GeyserProjectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		}

		
		case StatFields.Text_Stats2:	
		{
			if ( LoadoutInstance.m_IsPlaceholder == true )
			{
				return "---";
			}
			
			// The charge count needs no projectile, so only the placeholder flag is checked.
			return LoadoutInstance.m_MaxCharges.ToString("F0");
		}

		
		case StatFields.Text_Stats3:
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) )
			{
				return "---";
			}
			
			// "F0" rounds the charge time, so 12.6 shows "13" followed by the Tooltip_s suffix.
			return LoadoutInstance.m_ChargeTime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		}

	}
	
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
