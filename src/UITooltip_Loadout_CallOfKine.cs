/*
 * Resolves a nested chain before choosing a field. The loadout's first child launcher gives an
 * outer projectile with an EnergyPool and Hardpoints. The first hardpoint prefab gives an inner
 * launcher, a launcher inside that launcher's projectile gives a third projectile, and that
 * projectile's sticky spawn supplies field 2. Each field then reads one link of the chain and
 * shows "---" when that link is missing.
 */
using UnityEngine;
public class UITooltip_Loadout_CallOfKine : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher componentInChildren = Utilities.GetComponentInChildren<LoadoutLauncher>(loadoutMulti.gameObject, true);
		LoadoutLauncher loadoutLauncher = null;
		Projectile projectile = null;
		Projectile projectile2 = null;
		EnergyPool energyPool = null;
		Hardpoints hardpoints = null;
		LoadoutLauncher loadoutLauncher2 = null;
		if (componentInChildren != null)
		{
			projectile = componentInChildren.m_ProjectilePrefab;
			if (projectile != null)
			{
				energyPool = projectile.GetComponent<EnergyPool>();
				hardpoints = projectile.GetComponent<Hardpoints>();
				if (hardpoints != null)
				{
					// Only the first hardpoint prefab is used, and it is cast directly to
					// LoadoutLauncher.
					loadoutLauncher2 = (LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0];
				}
				if (loadoutLauncher2 != null && loadoutLauncher2.m_ProjectilePrefab != null)
				{
					loadoutLauncher = Utilities.GetComponentInChildren<LoadoutLauncher>(loadoutLauncher2.m_ProjectilePrefab.gameObject, true);
					if (loadoutLauncher != null && loadoutLauncher.m_ProjectilePrefab != null)
					{
						projectile2 = loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile;
					}
				}
			}
		}
		// Checked after the chain is built and before the switch, so placeholders show "---" in
		// every field, base ones included.
		if (loadoutMulti.m_IsPlaceholder)
		{
			return "---";
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher || null == loadoutLauncher.m_ProjectilePrefab)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile2)
			{
				return "---";
			}
			// Area damage divided by area frequency gives a rate. For example, 10 damage with a
			// frequency of 0.5 gives "20", followed by "/" and the translated Tooltip_s text.
			return (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats3:
			if (null == energyPool)
			{
				return "---";
			}
			// Reads the pool's current value, not its maximum.
			return energyPool.m_Current.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (null == projectile)
			{
				return "---";
			}
			// Lifetime of the outer projectile, not of the inner ones.
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
