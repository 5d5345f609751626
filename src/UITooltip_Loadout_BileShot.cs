/*
 * Shows the projectile's energy damage to four significant digits and the launcher's maximum
 * charges; other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BileShot : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("G4");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Unlike Stats1 this needs no projectile, so a launcher without one still shows its
			// charge count.
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
