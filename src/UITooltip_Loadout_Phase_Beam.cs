/*
 * Shows a launcher's projectile radius, lifetime, area-of-effect frequency and area damage in
 * Stats 1, 2, 3 and 5. Each shows "---" for placeholders or a missing projectile.
 */
using UnityEngine;
public class UITooltip_Loadout_Phase_Beam : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			// The frequency gets an "x" prefix. N1 gives one decimal place with group separators,
			// e.g. 0.5 becomes "x0.5" and 1234.56 becomes "x1,234.6" where commas group digits.
			return "x" + lpLoadoutGun.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");
		// Stats4 has no case here, so the base tooltip fills it.
		case UITooltip.StatFields.Text_Stats5:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
