/*
 * Shows the maximum of an EnergyPool on the launcher's projectile prefab and the projectile's
 * lifetime; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BlastWall : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// The pool is only sought when a projectile exists, so a missing projectile or one without
		// an EnergyPool gives "---" in Stats1.
		EnergyPool energyPool = ((!(null != projectile)) ? null : projectile.GetComponent<EnergyPool>());
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == energyPool)
			{
				return "---";
			}
			return energyPool.m_Max.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
