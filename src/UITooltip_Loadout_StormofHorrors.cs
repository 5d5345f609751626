/*
 * Shows lifetime, area damage rates and charge data for a launcher's projectile and for a sticky
 * projectile found through its child projectiles. The main projectile is the launcher's prefab.
 * Its Projectile components, including inactive ones and itself, are searched for the first one
 * other than the main projectile that has a sticky spawn. That spawn's area damage rate fills the
 * third field.
 */
using UnityEngine;
public class UITooltip_Loadout_StormofHorrors : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher.m_ProjectilePrefab) ? loadoutLauncher.m_ProjectilePrefab : null);
		Projectile[] array = ((null != projectile) ? projectile.GetComponentsInChildren<Projectile>(true) : null);
		Projectile projectile2 = null;
		if (array != null && array.Length != 0)
		{
			foreach (Projectile projectile3 in array)
			{
				if (projectile3 != projectile && null != projectile3.m_SpawnStickyProjectile)
				{
					projectile2 = projectile3.m_SpawnStickyProjectile;
					break;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			// The rate is area damage divided by m_AreaOfEffectFrequency, so 30 / 0.5 shows "60"
			// followed by "/" and the translated seconds suffix. A zero value shows "---" instead
			// of dividing.
			if (!LoadoutInstance.m_IsPlaceholder && !(null == projectile) && !(0f == projectile.m_AreaOfEffectFrequency))
			{
				return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			return "---";
		case UITooltip.StatFields.Text_Stats3:
			if (!LoadoutInstance.m_IsPlaceholder && !(null == projectile2) && !(0f == projectile2.m_AreaOfEffectFrequency))
			{
				// This is the same rate for the sticky projectile, but rounded with F0 rather than
				// G4.
				return (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			return "---";
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance)
			{
				return "---";
			}
			return LoadoutInstance.m_MaxCharges.ToString();
		case UITooltip.StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance)
			{
				return "---";
			}
			return LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
