/*
 * Reads the first LoadoutLauncher found on or under the loadout, inactive ones included, and
 * reports the slow and energy adjustments its projectile applies to targets, plus the projectile's
 * lifetime. The two status effects are taken by fixed position in the projectile's target effect
 * list.
 */
using UnityEngine;

public class UITooltip_Loadout_AstralWardNew : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length != 0) ? componentsInChildren[0] : null);
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != projectile)
		{
			// Requires at least two target effects, a movement adjust at index 0 and an energy
			// delta adjust at index 1; other layouts throw.
			statusEffectMovementAdjust = (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0];
			statusEffectEnergyDeltaAdjust = (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[1];
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// Negated so a slow shows as a positive figure: an adjust of -0.3 becomes "30%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		}
		case UITooltip.StatFields.Text_Stats3:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		case UITooltip.StatFields.Text_Stats4:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			// G4 keeps fractions, so a delta of 0.125 shows as "12.5%".
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("G4") + "%";
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
