/*
 * Shows a launcher projectile's energy damage and speed, then the top speed adjustment and
 * duration of the first status effect it applies to targets. Stats3 and Stats4 need that effect as
 * well as the projectile; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BindingStrike : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		if (null != projectile)
		{
			// An empty target effect list leaves the adjust null; a non-empty one must start with
			// a StatusEffectMovementAdjust, or the cast throws.
			statusEffectMovementAdjust = ((projectile.m_TargetStatusEffects.Length <= 0) ? null : ((StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0]));
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats3:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// Not negated here, so an adjust of -0.4 shows as "-40%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		}
		case UITooltip.StatFields.Text_Stats4:
		{
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// Duration keeps one decimal, e.g. 3.04 gives "3.0", before the Tooltip_s text.
			return statusEffectMovementAdjust.m_Duration.ToString("F1") + LocalizationManager.Translate("Tooltip_s");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
