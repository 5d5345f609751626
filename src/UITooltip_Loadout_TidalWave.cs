/*
 * Shows the energy damage and lifetime of a launcher loadout's projectile prefab in the tooltip,
 * both rounded to whole numbers.
 */
using UnityEngine;

public class UITooltip_Loadout_TidalWave : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// F0 also rounds the lifetime, so 2.6 shows 3 followed by the translated Tooltip_s
			// text.
			return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
