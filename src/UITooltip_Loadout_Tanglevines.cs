/*
 * Builds tooltip stat text for a loadout whose launcher fires a projectile that carries a launcher
 * of its own. The override follows a chain: the loadout's first child launcher, its projectile
 * prefab, that prefab's first child launcher, and that launcher's projectile. The stats come from
 * the second projectile's status effects and lifetime, plus a count of launchers under the
 * loadout. Fields not handled here go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Tanglevines : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// Only the first launcher found is used; an empty array leaves the whole chain null, so
		// the dependent stats show "---".
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		Projectile projectile2 = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if (null != projectile)
		{
			LoadoutLauncher[] componentsInChildren2 = projectile.GetComponentsInChildren<LoadoutLauncher>(true);
			LoadoutLauncher loadoutLauncher2 = ((componentsInChildren2.Length <= 0) ? null : componentsInChildren2[0]);
			if (null != loadoutLauncher2)
			{
				projectile2 = loadoutLauncher2.m_ProjectilePrefab;
				if (null != projectile2)
				{
					// The effects are read by slot: slot 0 is cast as the movement adjustment and
					// slot 1 as the energy delta adjustment.
					statusEffectMovementAdjust = (StatusEffectMovementAdjust)projectile2.m_TargetStatusEffects[0];
					statusEffectEnergyDeltaAdjust = (StatusEffectEnergyDeltaAdjust)projectile2.m_TargetStatusEffects[1];
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// The value is negated so a slowdown shows as a positive percent: m_TopSpeedAdjust
			// -0.25 gives 25%.
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Counts every LoadoutLauncher under the loadout, inactive ones included, because
			// GetComponentsInChildren is passed true.
			return componentsInChildren.Length.ToString("G4");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("G4") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
