/*
 * Shows a launcher projectile's damage divided by the loadout's cooldown, as a rate per second.
 * Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Sunbeam : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			// For example, 50 damage with a cooldown of 2 shows "25" followed by "/" and the
			// translated seconds suffix.
			return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
