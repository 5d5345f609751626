/*
 * Fills the AshBurst tooltip's first four stat fields from the launcher's projectile prefab:
 * direct energy damage, area energy damage, speed and area radius, each rounded to a whole number.
 * Any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AshBurst : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The cast requires a LoadoutLauncher; any other Loadout type throws here instead of
		// producing "---".
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// F0 rounds to a whole number, so a damage of 37.6 shows as "38".
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats3:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats4:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
