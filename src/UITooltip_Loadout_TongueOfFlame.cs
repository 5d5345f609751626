/*
 * Reads tooltip stats two launchers deep. The launcher found under the loadout's projectile prefab
 * gives the area damage of its own projectile. The sticky projectile that this projectile spawns
 * gives the damage rate and lifetime.
 */
using UnityEngine;

public class UITooltip_Loadout_TongueOfFlame : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The direct cast requires the loadout to be a LoadoutLauncher.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		LoadoutLauncher loadoutLauncher2 = null;
		Projectile projectile = null;
		if (loadoutLauncher != null && loadoutLauncher.m_ProjectilePrefab != null)
		{
			// The nested launcher and the sticky projectile stay null unless every earlier link
			// exists, and the cases below check for that.
			loadoutLauncher2 = Utilities.GetComponentInChildren<LoadoutLauncher>(loadoutLauncher.m_ProjectilePrefab.gameObject, true);
			if (loadoutLauncher2 != null && loadoutLauncher2.m_ProjectilePrefab != null)
			{
				projectile = loadoutLauncher2.m_ProjectilePrefab.m_SpawnStickyProjectile;
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher2 || null == loadoutLauncher2.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Raw area damage of the nested launcher's projectile, rounded to a whole number.
			return loadoutLauncher2.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Damage over frequency: values of 6 and 0.25 give 24, shown with "/" and the
			// Tooltip_s text.
			return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
