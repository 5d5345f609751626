/*
 * Formats the tooltip for a launcher whose projectile leaves a sticky projectile behind and also
 * carries child launchers. The direct projectile feeds Stats1. Its sticky spawn feeds Stats2 and
 * Stats4, and the projectile fired by a child launcher whose name contains "Pool" feeds Stats3.
 * Any missing link in this chain leaves only its own fields as "---", and any other field goes to
 * the base tooltip.
 */
using System;
using UnityEngine;

public class UITooltip_Loadout_Shoggspurt :  UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile spawnStickyProjectile = (null == projectile ? null : projectile.m_SpawnStickyProjectile);
		Projectile projectile1 = null;
		if (null != projectile)
		{
			// Searches the projectile prefab's own hierarchy, inactive objects included; the name
			// test is case-sensitive and the last matching launcher wins.
			LoadoutLauncher[] componentsInChildren = projectile.GetComponentsInChildren<LoadoutLauncher>(true);
			for (int i = 0; i < componentsInChildren.Length; i++)
			{
				LoadoutLauncher loadoutLauncher1 = componentsInChildren[i];
				if (!(null == loadoutLauncher1.m_ProjectilePrefab) && loadoutLauncher1.name.Contains("Pool"))
				{
					projectile1 = loadoutLauncher1.m_ProjectilePrefab;
				}
			}
		}
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectile)
				{
					return "---";
				}
				return projectile.m_EnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == spawnStickyProjectile)
				{
					return "---";
				}
				// "G2" keeps two significant digits, so 7 damage every 0.5 gives "14", while a
				// rate of 123 switches to "1.2E+02".
				return (spawnStickyProjectile.m_AreaOfEffectEnergyDamage / spawnStickyProjectile.m_AreaOfEffectFrequency).ToString("G2") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectile1)
				{
					return "---";
				}
				// The pool rate uses "F0" instead, so a rate of 12.6 reads "13".
				return (projectile1.m_AreaOfEffectEnergyDamage / projectile1.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats4 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == spawnStickyProjectile)
				{
					return "---";
				}
				return spawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
