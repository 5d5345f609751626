/*
 * Formats a single-launcher loadout's tooltip: Stats1 is a fixed "100%" shown only once the
 * loadout is upgraded, and Stats2 is the projectile damage.
 */
using UnityEngine;

public class UITooltip_Loadout_Sharper_Edges : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				// All three tests must hold (prefab set, not a placeholder, upgrade level other
				// than zero); at level 0 the field reads "---" even though the prefab exists.
				if ((null == loadoutLauncher.m_ProjectilePrefab ? false : !LoadoutInstance.m_IsPlaceholder) && LoadoutInstance.m_UpgradeLevel != 0)
				{
					return "100%";
				}
				return "---";
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
