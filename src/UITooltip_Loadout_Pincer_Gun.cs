/*
 * Shows a launcher loadout's projectile damage, lifetime and speed as Stats 1 to 3. Each shows
 * "---" when the loadout is a placeholder or has no projectile prefab, and other fields use the
 * base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_Pincer_Gun : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		// The cast assumes the loadout is a LoadoutLauncher and throws otherwise.
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) {
				return "---"; }
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString ("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) {
				return "---"; }
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) {
				return "---"; }
			// Speed is rounded to a whole number with F0, e.g. 35.4 shows "35".
			return lpLoadoutGun.m_ProjectilePrefab.m_Speed.ToString ("F0");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
