/*
 * Turns a launcher loadout into tooltip text: hit damage per second of cooldown from its
 * projectile, and the area damage rate and lifetime of the sticky projectile that projectile
 * spawns.
 */
using UnityEngine;

public class UITooltip_Loadout_TarBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The direct cast requires the loadout to be a LoadoutLauncher; any other type throws
		// InvalidCastException.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		Projectile projectile2 = ((null != projectile) ? projectile.m_SpawnStickyProjectile : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// Damage divided by cooldown: 30 energy damage with a 2 s cooldown shows 15, then "/"
			// and the translated Tooltip_s text.
			return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			// m_AreaOfEffectEnergyDamage divided by m_AreaOfEffectFrequency, so values of 10 and
			// 0.5 give 20.
			return (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
