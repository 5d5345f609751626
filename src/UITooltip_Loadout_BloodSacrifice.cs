/*
 * Takes the first LoadoutLauncher found on the loadout or beneath it, inactive objects included,
 * and shows its projectile's energy damage negated and its lifetime; other fields use the base
 * tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BloodSacrifice : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length != 0) ? componentsInChildren[0] : null);
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// Subtracting from zero flips the sign, so -40 shows as "40".
			return (0f - projectile.m_EnergyDamage).ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// Lifetime is rounded to a whole number and followed by "/" and the Tooltip_s text.
			return projectile.m_Lifetime.ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
