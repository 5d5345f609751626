/*
 * Formats a launcher loadout's slowing projectile for the tooltip: collider radius, speed
 * reduction from the first target effect, and lifetime.
 */
using UnityEngine;

public class UITooltip_Loadout_TimeRift : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		projectile = loadoutLauncher.m_ProjectilePrefab;
		// When the array has entries, slot 0 of the target effects is cast to a movement
		// adjustment.
		if (null != projectile && projectile.m_TargetStatusEffects != null && projectile.m_TargetStatusEffects.Length != 0)
		{
			statusEffectMovementAdjust = (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0];
		}
		// This check comes before the switch, so a missing projectile or effect makes every field
		// show "---", including fields the base class would fill.
		if (null == projectile || null == statusEffectMovementAdjust)
		{
			return "---";
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The radius comes from the projectile's SphereCollider; without one, only this field
			// shows "---".
			SphereCollider component = projectile.GetComponent<SphereCollider>();
			if (null != component)
			{
				return component.radius.ToString("F0");
			}
			return "---";
		}
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Negated: m_TopSpeedAdjust -0.5 shows 50%.
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
