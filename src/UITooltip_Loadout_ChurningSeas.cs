/*
 * Reports a launcher projectile's energy damage and lifetime. It also shows the size of a negative
 * area-of-effect damage found on that projectile or one of its child projectiles.
 */
using UnityEngine;
public class UITooltip_Loadout_ChurningSeas : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		Projectile projectile2 = null;
		if (null != projectile)
		{
			// Unity's GetComponentsInChildren also returns the component on the object itself, and
			// the true argument includes inactive children. The last projectile found with
			// negative area damage is kept.
			Projectile[] componentsInChildren = projectile.GetComponentsInChildren<Projectile>(true);
			foreach (Projectile projectile3 in componentsInChildren)
			{
				if (projectile3.m_AreaOfEffectEnergyDamage < 0f)
				{
					projectile2 = projectile3;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile2 || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Negated for display, so -15 shows as "15".
			return (projectile2.m_AreaOfEffectEnergyDamage * -1f).ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Rounded to a whole number with no Tooltip_s text, unlike the lifetime fields in the
			// other tooltips.
			return projectile.m_Lifetime.ToString("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
