/*
 * Shows the energy damage of the first LoadoutLauncher found in the loadout or its children,
 * including inactive ones. Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Spreadshot : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length == 0) ? null : componentsInChildren[0]);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			// The placeholder flag is read from the found launcher, not from the loadout passed
			// in.
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder || !(null != loadoutLauncher.m_ProjectilePrefab))
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
