/*
 * Shows the first originator status effect's energy delta as a whole percentage, e.g. 0.15 as
 * "15%"; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AuraOfAuthority : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The type test makes a loadout of another type show "---" rather than throw.
		LoadoutStatusEffect loadoutStatusEffect = ((LoadoutInstance is LoadoutStatusEffect) ? ((LoadoutStatusEffect)LoadoutInstance) : null);
		// The first originator entry must be a StatusEffectEnergyDeltaAdjust, or the cast throws.
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = ((!(null != loadoutStatusEffect) || loadoutStatusEffect.m_StatusEffectsOriginator.Length <= 0) ? null : ((StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0]));
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (!LoadoutInstance.m_IsPlaceholder && null != statusEffectEnergyDeltaAdjust)
			{
				return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("F0") + "%";
			}
			return "---";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
