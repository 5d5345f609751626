/*
 * Shows damage, two top-speed adjustments and a sticky projectile's damage rate for a loadout
 * whose parts can sit anywhere below it. Utilities.GetComponentInChildren finds the launcher and
 * the LoadoutStatusEffect. The launcher's projectile supplies the damage, its sticky spawn
 * projectile and its first target status effect. The status-effect part's first originator effect
 * supplies the other speed value.
 */
using UnityEngine;
public class UITooltip_Loadout_TailThrash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher componentInChildren = Utilities.GetComponentInChildren<LoadoutLauncher>(LoadoutInstance.gameObject, true);
		LoadoutStatusEffect componentInChildren2 = Utilities.GetComponentInChildren<LoadoutStatusEffect>(LoadoutInstance.gameObject, true);
		// The as-casts leave a value null when the first effect is not a
		// StatusEffectMovementAdjust, and that field then shows "---".
		StatusEffectMovementAdjust statusEffectMovementAdjust = ((null != componentInChildren2 && componentInChildren2.m_StatusEffectsOriginator.Length != 0) ? (componentInChildren2.m_StatusEffectsOriginator[0] as StatusEffectMovementAdjust) : null);
		Projectile projectile = ((null != componentInChildren) ? componentInChildren.m_ProjectilePrefab : null);
		Projectile projectile2 = ((null != projectile) ? projectile.m_SpawnStickyProjectile : null);
		StatusEffectMovementAdjust statusEffectMovementAdjust2 = ((null != projectile && projectile.m_TargetStatusEffects.Length != 0) ? (projectile.m_TargetStatusEffects[0] as StatusEffectMovementAdjust) : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectMovementAdjust))
			{
				return "---";
			}
			// A plus sign is prepended, so 0.15 shows as "+15%". The Text_Stats3 value below gets
			// no added sign.
			return "+" + (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectMovementAdjust2))
			{
				return "---";
			}
			return (statusEffectMovementAdjust2.m_TopSpeedAdjust * 100f).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile2))
			{
				return "---";
			}
			return (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
