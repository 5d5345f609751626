/*
 * Shows the area energy damage of a multi-loadout's projectile, taken from the first child
 * carrying a LoadoutLauncher; other fields fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AstarothsEcho : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		LoadoutLauncher loadoutLauncher = null;
		if (null == loadoutMulti)
		{
			return "---";
		}
		// With no children the method returns "---" for every field, before the base tooltip is
		// consulted.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			// Only the first launcher child is kept; later launchers are ignored.
			if (null == loadoutLauncher)
			{
				loadoutLauncher = item.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
		}
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (!LoadoutInstance.m_IsPlaceholder && null != projectile)
			{
				return projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			return "---";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
