/*
 * Reads a LoadoutLauncher's projectile prefab and scans its target status effects for a movement
 * adjustment and an energy-delta adjustment. Field 1 shows the area radius and field 2 the
 * lifetime. Fields 3 and 4 show percentages derived from those two adjustments.
 */
using UnityEngine;
public class UITooltip_Loadout_Chronoshift : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != projectile)
		{
			StatusEffect[] m_TargetStatusEffects = projectile.m_TargetStatusEffects;
			// Every effect is checked, and a later effect of the same type replaces an earlier
			// one, so the last of each type wins.
			foreach (StatusEffect statusEffect in m_TargetStatusEffects)
			{
				if (statusEffect is StatusEffectMovementAdjust)
				{
					statusEffectMovementAdjust = statusEffect as StatusEffectMovementAdjust;
				}
				else if (statusEffect is StatusEffectEnergyDeltaAdjust)
				{
					statusEffectEnergyDeltaAdjust = statusEffect as StatusEffectEnergyDeltaAdjust;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats3:
			if (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// A literal "+" is prefixed to the scaled value, so 0.25 shows as "+25%".
			return "+" + (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			// Converts the adjustment into the matching increase. A delta of 0.5 gives 100 / 0.5 -
			// 100 = 100, shown as "+100%". A delta of 0.2 gives 125 - 100, shown as "+25%".
			return "+" + (100f / (1f - statusEffectEnergyDeltaAdjust.m_DeltaAdjust) - 100f).ToString("F0") + "%";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
