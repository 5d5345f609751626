/*
 * Shows a launcher loadout's projectile damage and lifetime, both rounded to whole numbers. Other
 * fields use the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_PreciseArrow : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString ("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			// Lifetime uses F0 with no translated suffix, so 2.6 shows "3".
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString ("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
