/*
 * Takes the projectile of the first child of a LoadoutMulti that carries a LoadoutLauncher. Field
 * 1 reports that projectile's energy damage and field 2 the maximum of its EnergyPool component,
 * while other fields are handled by the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_BuzzBombs : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		// With no children there is nothing to inspect, so every field, base ones included, shows
		// "---".
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform transform in loadoutMulti.transform)
		{
			if (null != transform.GetComponent<LoadoutLauncher>())
			{
				loadoutLauncher = transform.GetComponent<LoadoutLauncher>();
				// Stops at the first launcher, so later launcher children are not read.
				break;
			}
		}
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		EnergyPool energyPool = (!(null != projectile)) ? null : projectile.GetComponent<EnergyPool>();
		switch (EnumIndex)
		{
        case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (null == energyPool || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return energyPool.m_Max.ToString("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
