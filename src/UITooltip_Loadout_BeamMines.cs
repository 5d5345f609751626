/*
 * Shows the launcher's charge count and the damage of a second-stage projectile: the launcher's
 * projectile prefab carries Hardpoints, whose first loadout prefab is itself a launcher with its
 * own projectile. Other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BeamMines : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Hardpoints hardpoints = ((!(loadoutLauncher != null) || !(loadoutLauncher.m_ProjectilePrefab != null)) ? null : loadoutLauncher.m_ProjectilePrefab.GetComponent<Hardpoints>());
		// That first hardpoint prefab must be a LoadoutLauncher, or the cast throws; an empty list
		// leaves Stats2 at "---".
		LoadoutLauncher loadoutLauncher2 = ((!(hardpoints != null) || hardpoints.m_LoadoutPrefabs.Length <= 0) ? null : ((LoadoutLauncher)hardpoints.m_LoadoutPrefabs[0]));
		Projectile projectile = ((!(null != loadoutLauncher2)) ? null : loadoutLauncher2.m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (null == loadoutLauncher || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
