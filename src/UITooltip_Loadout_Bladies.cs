/*
 * Shows the launcher projectile's energy damage, lifetime and magnetize distance, and the
 * launcher's maximum active uses; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Bladies : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// G4 keeps up to four significant digits, so a lifetime of 2.75 shows as "2.75" rather
			// than being rounded; the Tooltip_s text follows.
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		case UITooltip.StatFields.Text_Stats3:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_MagnetizeDistance.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats4:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The use count comes from the launcher, not the projectile, yet it still shows "---"
			// when the projectile prefab is missing.
			return loadoutLauncher.m_MaxActiveUses.ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
