/*
 * Formats the area-effect stats of a launcher loadout's projectile prefab for the tooltip: radius,
 * lifetime, frequency and area energy damage. Each field needs a projectile prefab and a loadout
 * that is not a placeholder; otherwise it shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Territory_Defense : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The direct cast requires the loadout to be a LoadoutLauncher.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Prefixed with x and shown with one decimal: a frequency of 0.5 shows x0.5, then the
			// translated Tooltip_s text.
			return "x" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats5:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The sign is flipped for display, so an area damage of -12 shows 12.
			return (0f - loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
		// Text_Stats4 has no case here, so it falls through to the base class.
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
