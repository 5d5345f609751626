/*
 * Shows the damage rate of the sticky projectile spawned by the launcher's projectile, and the
 * launcher projectile's own area radius; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BalladOfPower : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = ((!(null != projectile)) ? null : projectile.m_SpawnStickyProjectile);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			// Area damage is negated and divided by the frequency: -20 with a frequency of 0.5
			// gives "40", then "/" and the Tooltip_s text. A zero frequency gives an infinite
			// float rather than an exception.
			return (projectile2.m_AreaOfEffectEnergyDamage * -1f / projectile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_AreaOfEffectRadius.ToString("G4");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
