/*
 * Produces tooltip text for a launcher loadout from its projectile prefab: the speed and energy
 * adjustments it applies to targets, its lifetime, and the radius of its sphere collider. Effects
 * are matched by type rather than by slot, so their order in m_TargetStatusEffects does not
 * matter. Each field shows "---" when its source is missing or the loadout is a placeholder.
 */
using UnityEngine;

public class UITooltip_Loadout_Tekeli : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The direct cast requires the loadout to be a LoadoutLauncher.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		SphereCollider sphereCollider = ((null != loadoutLauncher.m_ProjectilePrefab) ? loadoutLauncher.m_ProjectilePrefab.GetComponent<SphereCollider>() : null);
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = null;
		if ((null != loadoutLauncher.m_ProjectilePrefab) && (loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects != null))
		{
			StatusEffect[] targetStatusEffects = loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects;
			// If several effects share a type, the last one in the array wins; effects of other
			// types are ignored.
			foreach (StatusEffect obj in targetStatusEffects)
			{
				if (obj is StatusEffectMovementAdjust)
				{
					statusEffectMovementAdjust = obj as StatusEffectMovementAdjust;
				}
				else if (obj is StatusEffectEnergyDeltaAdjust)
				{
					statusEffectEnergyDeltaAdjust = obj as StatusEffectEnergyDeltaAdjust;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher.m_ProjectilePrefab || null == statusEffectMovementAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The value is negated, then scaled: m_TopSpeedAdjust -0.4 becomes 40%.
			return ((0f - statusEffectMovementAdjust.m_TopSpeedAdjust) * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || null == statusEffectEnergyDeltaAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Not negated, and F0 rounds to a whole percent: m_DeltaAdjust 0.3 shows 30%.
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4:
			if (null == loadoutLauncher.m_ProjectilePrefab || null == sphereCollider || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Shows the collider radius as set on the prefab, rounded to a whole number with F0.
			return sphereCollider.radius.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
