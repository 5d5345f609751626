/*
 * Shows a single loadout stat, damage per cooldown, for example 40 damage over a 4 cooldown giving
 * "10/" plus the Tooltip_s suffix; every other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ShockBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
