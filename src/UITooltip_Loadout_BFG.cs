/*
 * Shows the launcher projectile's direct energy damage, area energy damage and area radius as
 * whole numbers in the first three stat fields; any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BFG : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The explicit cast requires a LoadoutLauncher, and a missing projectile prefab or a
		// placeholder loadout gives "---" in each of the three fields.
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
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats3:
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
