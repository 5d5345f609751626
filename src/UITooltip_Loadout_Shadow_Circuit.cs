/*
 * Formats tooltip stats for a single-launcher loadout from its projectile prefab's area-of-effect
 * settings. Stats1 is the radius, Stats2 the pulse interval and lifetime, Stats3 the share of
 * damage returned with the pulse damage, and Stats5 the target cap. Stats4 and any other field go
 * to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Shadow_Circuit : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				// The prefab is tested before the placeholder flag, and every handled field shows
				// "---" when either test fails.
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// With a frequency of 0.5 and a lifetime of 4 this gives "x0.5s for 4" followed by
				// the translated Tooltip_s suffix; "N1" always shows one decimal place.
				return ("x" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + "s for " + loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// A returned fraction of 0.2 with 15 pulse damage reads "20%/15".
				return (loadoutLauncher.m_ProjectilePrefab.m_PercentDmgReturned * 100f).ToString("F0") + "%/" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats5 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// "D" prints the target cap as a whole number with no separators.
				return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectMaxTargets.ToString("D");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
	
}
