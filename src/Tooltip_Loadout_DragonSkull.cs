/*
 * Fills the first stat line of a loadout tooltip with a status effect's energy delta adjustment as
 * a percentage, and defers every other field to the base tooltip.
 */
using UnityEngine;

public class Tooltip_Loadout_DragonSkull : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutStatusEffect dragonSkull = (LoadoutStatusEffect)LoadoutInstance;
        if (dragonSkull != null)
        {
            // The first originator is treated as the energy adjust effect; an empty array leaves
            // it null, which shows "---".
            StatusEffectEnergyDeltaAdjust statusEffect = (dragonSkull.m_StatusEffectsOriginator.Length == 0) ? null : (StatusEffectEnergyDeltaAdjust)dragonSkull.m_StatusEffectsOriginator[0];

            if (EnumIndex == StatFields.Text_Stats1)
            {
                if (LoadoutInstance.m_IsPlaceholder || null == statusEffect)
                {
                    return "---";
                }
                else
                {
                    // F0 rounds to whole percent: a delta adjust of 0.256 shows "26%".
                    return (statusEffect.m_DeltaAdjust * 100.0f).ToString("F0") + "%";
                }
            }
            return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
        return null;
    }
}
