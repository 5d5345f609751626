/*
 * Builds tooltip stats for a launcher whose projectile carries hardpoints of its own. The nested
 * launcher in hardpoint slot 0 supplies damage and a movement effect, while the outer launcher
 * supplies lifetime and charge count. Without that nested launcher, every field returns "---",
 * including the fields the base class would otherwise fill.
 */
using UnityEngine;

public class UITooltip_Loadout_Thresher : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		LoadoutLauncher loadoutLauncher2 = null;
		if (null != loadoutLauncher.m_ProjectilePrefab)
		{
			Hardpoints component = loadoutLauncher.m_ProjectilePrefab.GetComponent<Hardpoints>();
			if (null != component)
			{
				// GetPrefabLoadout(0) is cast straight to LoadoutLauncher, so the first hardpoint
				// prefab must be a launcher.
				loadoutLauncher2 = (LoadoutLauncher)component.GetPrefabLoadout(0);
			}
		}
		// This return comes before the switch, so no field reaches the base class when the nested
		// launcher is missing.
		if (null == loadoutLauncher2)
		{
			return "---";
		}
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		// Slot 0 of the target effects is cast to a movement adjustment; an empty array leaves it
		// null.
		if (loadoutLauncher2.m_ProjectilePrefab != null && loadoutLauncher2.m_ProjectilePrefab.m_TargetStatusEffects.Length != 0)
		{
			statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutLauncher2.m_ProjectilePrefab.m_TargetStatusEffects[0];
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher2.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher2.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The charge count comes from the outer launcher; F0 prints it as a whole number.
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (null == statusEffectMovementAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Shown without negation: -0.3 prints -30%.
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats5:
			if (null == statusEffectMovementAdjust || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return statusEffectMovementAdjust.m_Duration.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
