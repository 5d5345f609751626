/*
 * Shows three area-of-effect values of a LoadoutLauncher's projectile prefab: energy damage,
 * radius, and frequency with the translated Tooltip_s text. Each shows "---" for placeholders or a
 * missing prefab, and other fields go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_CavernBite : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Direct cast, so any other loadout type throws.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || loadoutLauncher.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_AreaOfEffectEnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || loadoutLauncher.m_IsPlaceholder)
			{
				return "---";
			}
			// Unlike the frequency, the radius is shown without the Tooltip_s text.
			return projectile.m_AreaOfEffectRadius.ToString("G4");
		case UITooltip.StatFields.Text_Stats3:
			if (null == projectile || loadoutLauncher.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
