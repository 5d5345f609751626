/*
 * Sorts a multi-loadout's launcher children by the sign of their projectile's energy damage: a
 * positive value marks the damaging projectile, and zero or negative marks the other. Stats1 shows
 * the damage and Stats2 the other value negated; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BloodBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutLauncher loadoutLauncher2 = null;
		Projectile projectile = null;
		Projectile projectile2 = null;
		// No children gives "---" for every field, base fields included.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			// The scan stops once both slots are filled; until then a later child of the same sign
			// replaces the earlier one.
			if (null != loadoutLauncher && null != loadoutLauncher2)
			{
				continue;
			}
			LoadoutLauncher component = item.GetComponent<LoadoutLauncher>();
			if (!(null != component) || !(null != component.m_ProjectilePrefab))
			{
				continue;
			}
			if (component.m_ProjectilePrefab.m_EnergyDamage > 0f)
			{
				loadoutLauncher = component;
				projectile = component.m_ProjectilePrefab;
			}
			else
			{
				loadoutLauncher2 = component;
				projectile2 = component.m_ProjectilePrefab;
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			// Negated so a value of -15 shows as "15".
			return (-1f * projectile2.m_EnergyDamage).ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
