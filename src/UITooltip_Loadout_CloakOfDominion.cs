/*
 * Field 1 shows the energy-delta adjustment of a LoadoutStatusEffect's first originator status
 * effect as a whole percentage. Other fields go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_CloakOfDominion : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The as-cast gives null for other loadout types, which leads to "---" instead of a throw.
		LoadoutStatusEffect loadoutStatusEffect = LoadoutInstance as LoadoutStatusEffect;
		// The first originator effect is cast directly, so an effect of another type throws.
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = (!(null != loadoutStatusEffect) || loadoutStatusEffect.m_StatusEffectsOriginator.Length <= 0) ? null : ((StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0]);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectEnergyDeltaAdjust)
			{
				return "---";
			}
			// Scales the fraction to a percentage, so 0.15 becomes "15%".
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("F0") + "%";
		}
		else
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
