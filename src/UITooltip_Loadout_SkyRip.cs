/*
 * Formats the tooltip by following a three-stage chain. The first launcher found on the loadout
 * fires a projectile whose EnergyPool gives Stats1. The first loadout prefab in that projectile's
 * Hardpoints is a second launcher, whose use cap gives Stats2 and whose projectile's EnergyPool
 * gives Stats4. That projectile's Hardpoints lead in the same way to a third launcher, whose
 * projectile damage gives Stats3.
 */
using UnityEngine;

public class UITooltip_Loadout_SkyRip : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = (componentsInChildren.Length == 0 ? null : componentsInChildren[0]);
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		EnergyPool component = ((null == projectile) ? null : projectile.GetComponent<EnergyPool>());
		Hardpoints hardpoint = ((null == projectile) ? null : projectile.GetComponent<Hardpoints>());
		// Only the first entry of each Hardpoints list is followed, and it is cast directly to
		// LoadoutLauncher.
		LoadoutLauncher launcher = null != hardpoint && hardpoint.m_LoadoutPrefabs.Length != 0 ? (LoadoutLauncher)hardpoint.m_LoadoutPrefabs[0] : null;
		// Without a second-stage launcher the cap stays 0, and Stats2 still prints "0" because it
		// checks only the first launcher.
		int maxActiveUses = ((null != launcher) ? launcher.m_MaxActiveUses : 0);
		Projectile projectile1 = ((null == launcher) ? null : launcher.m_ProjectilePrefab);
		EnergyPool energyPool = ((null == projectile1) ? null : projectile1.GetComponent<EnergyPool>());
		Hardpoints hardpoint1 = ((null == projectile1) ? null : projectile1.GetComponent<Hardpoints>());
		LoadoutLauncher loadoutLauncher1 = (null != hardpoint1 && hardpoint1.m_LoadoutPrefabs.Length != 0 ? (LoadoutLauncher)hardpoint1.m_LoadoutPrefabs[0] : null);
		Projectile projectile2 = ((null == loadoutLauncher1) ? null : loadoutLauncher1.m_ProjectilePrefab);
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				// Each field checks the placeholder flag on the first launcher found, not on the
				// loadout passed in.
				if ((null == loadoutLauncher ? false : !loadoutLauncher.m_IsPlaceholder) && null != component)
				{
					return component.m_Max.ToString("F0");
				}
				return "---";
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if ((null == loadoutLauncher ? false : !loadoutLauncher.m_IsPlaceholder))
				{
					return maxActiveUses.ToString("F0");
				}
				return "---";
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if ((null == loadoutLauncher ? false : !loadoutLauncher.m_IsPlaceholder) && null != projectile2)
				{
					return projectile2.m_EnergyDamage.ToString("F0");
				}
				return "---";
			}
			case UITooltip.StatFields.Text_Stats4 :
			{
				if ((null == loadoutLauncher ? false : !loadoutLauncher.m_IsPlaceholder) && null != energyPool)
				{
					return energyPool.m_Max.ToString("F0");
				}
				return "---";
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
