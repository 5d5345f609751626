/*
 * Reads tooltip stats from child components of the loadout: the fire delay of its first
 * LoadoutWarpDrive, and the speed change of the first originator effect on its first
 * LoadoutStatusEffect. Both searches include inactive children. A missing component only blanks
 * the stat that needs it.
 */
using UnityEngine;

public class UITooltip_Loadout_TeleportHoard : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutWarpDrive[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutWarpDrive>(true);
		LoadoutWarpDrive loadoutWarpDrive = ((componentsInChildren.Length <= 0) ? null : componentsInChildren[0]);
		LoadoutStatusEffect[] componentsInChildren2 = LoadoutInstance.GetComponentsInChildren<LoadoutStatusEffect>(true);
		LoadoutStatusEffect loadoutStatusEffect = ((componentsInChildren2.Length <= 0) ? null : componentsInChildren2[0]);
		// Only slot 0 of m_StatusEffectsOriginator is used, and only when the array has entries.
		StatusEffect statusEffect = ((null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator.Length != 0) ? loadoutStatusEffect.m_StatusEffectsOriginator[0] : null);
		// An effect of any other type leaves this null, so Text_Stats2 shows "---".
		StatusEffectMovementAdjust statusEffectMovementAdjust = ((null != statusEffect && statusEffect is StatusEffectMovementAdjust) ? (statusEffect as StatusEffectMovementAdjust) : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == loadoutWarpDrive)
			{
				return "---";
			}
			// G3 keeps at most three significant digits: 0.3333 shows as 0.333.
			return loadoutWarpDrive.m_DelayOnFire.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// The value is not negated here, so 0.5 shows 50% and -0.5 shows -50%.
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("G3") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
