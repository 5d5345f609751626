/*
 * Reads three values straight from a LoadoutLauncher's projectile prefab: energy damage, lifetime
 * with the translated Tooltip_s text, and speed. Each shows "---" when the prefab is missing or
 * the loadout is a placeholder.
 */
using UnityEngine;
public class UITooltip_Loadout_Boomer_Blade : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Direct cast, so a loadout of another type throws.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
        case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// G4 keeps up to four significant digits, so 1.25 stays "1.25" where F0 would round it
			// away.
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
