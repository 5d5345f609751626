/*
 * Follows a chain of prefabs to fill the tooltip. The chain runs from the loadout's first child
 * launcher to its projectile, then to the sticky projectile that one spawns, the launcher on it
 * and that launcher's projectile. The EnergyPool and first hardpoint launcher on that last
 * projectile end the chain. Each link is null when the one before it is, so a break only blanks
 * the stats that depend on later links.
 */
using UnityEngine;

public class UITooltip_Loadout_TitansFury : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		Projectile projectile2 = ((null != projectile) ? projectile.m_SpawnStickyProjectile : null);
		LoadoutLauncher loadoutLauncher2 = ((null != projectile2) ? projectile2.GetComponent<LoadoutLauncher>() : null);
		Projectile projectile3 = ((null != loadoutLauncher2) ? loadoutLauncher2.m_ProjectilePrefab : null);
		EnergyPool energyPool = ((null != projectile3) ? projectile3.GetComponent<EnergyPool>() : null);
		Hardpoints component = ((null != projectile3) ? projectile3.GetComponent<Hardpoints>() : null);
		// Slot 0 of m_LoadoutPrefabs is cast directly to LoadoutLauncher.
		LoadoutLauncher loadoutLauncher3 = ((null != component) ? ((LoadoutLauncher)component.m_LoadoutPrefabs[0]) : null);
		Projectile projectile4 = ((null != loadoutLauncher3) ? loadoutLauncher3.m_ProjectilePrefab : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// The chance is a fraction: 0.15 shows 15%.
			return (projectile.m_ChanceToApplySticky * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == energyPool)
			{
				return "---";
			}
			// Maximum of the pool on the innermost projectile, rounded by F0.
			return energyPool.m_Max.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile4)
			{
				return "---";
			}
			// Area damage over frequency: values of 40 and 2 give 20, followed by "/" and the
			// Tooltip_s text.
			return (projectile4.m_AreaOfEffectEnergyDamage / projectile4.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
