/*
 * Shows one stat for this loadout: the first launcher's area-of-effect damage per pulse interval,
 * found among the loadout and its children, inactive ones included. Every other field goes to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Shatter : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = (componentsInChildren.Length == 0 ? null : componentsInChildren[0]);
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			// Unlike most loadouts, the placeholder flag is read from the first launcher found
			// rather than from the loadout passed in.
			if ((null == loadoutLauncher ? false : !loadoutLauncher.m_IsPlaceholder) && null != loadoutLauncher.m_ProjectilePrefab)
			{
				// Damage is divided by the pulse interval to give a rate, so 10 damage every 0.5
				// gives "20/" followed by the Tooltip_s suffix.
				return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			return "---";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
