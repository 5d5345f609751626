/*
 * Formats a single-launcher loadout's tooltip stats: Stats1 is projectile damage divided by the
 * loadout cooldown, Stats2 is the sticky chance as a percentage, and any other field goes to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Screech : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectile)
				{
					return "---";
				}
				// "G4" keeps four significant digits, so 30 damage over a 2 cooldown gives "15/"
				// followed by the translated Tooltip_s suffix.
				return (projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectile)
				{
					return "---";
				}
				// The chance is stored as a fraction, so 0.25 becomes "25%".
				return (projectile.m_ChanceToApplySticky * 100f).ToString("G4") + "%";
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
