/*
 * Follows a chain of prefabs to reach the numbers shown: the first LoadoutLauncher under the
 * loadout, its projectile, that projectile's Hardpoints, the first loadout prefab there, and that
 * prefab's projectile. Field 1 shows the inner projectile's EnergyPool maximum and field 2 its
 * lifetime. Any broken link in the chain yields "---".
 */
using UnityEngine;
public class UITooltip_Loadout_Boobytrap : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The true argument includes inactive children in the search.
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = (componentsInChildren.Length <= 0) ? null : componentsInChildren[0];
		Projectile projectile = (!(loadoutLauncher != null)) ? null : loadoutLauncher.m_ProjectilePrefab;
		Hardpoints hardpoints = (!(projectile != null)) ? null : projectile.GetComponent<Hardpoints>();
		// The first hardpoint prefab is cast directly to LoadoutLauncher, so a prefab of another
		// type throws.
		LoadoutLauncher loadoutLauncher2 = (!(hardpoints != null) || hardpoints.m_LoadoutPrefabs.Length <= 0) ? null : ((LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0]);
		Projectile projectile2 = (!(loadoutLauncher2 != null)) ? null : loadoutLauncher2.m_ProjectilePrefab;
		EnergyPool energyPool = (!(projectile2 != null)) ? null : projectile2.GetComponent<EnergyPool>();
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// The placeholder flag is read from the child launcher rather than from
			// LoadoutInstance.
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder || null == energyPool)
			{
				return "---";
			}
			return energyPool.m_Max.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			// F0 rounds to a whole number, so a lifetime of 4.6 shows as "5" before the translated
			// Tooltip_s text.
			return projectile2.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
