/*
 * Lists two energy delta values for each build-up stage of a status-effect loadout as
 * slash-separated percentages. Each stage's Effects[0] feeds Stats1 and Effects[1] feeds Stats2;
 * other fields fall back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Avenger : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;
		if (null == loadoutStatusEffect)
		{
			return null;
		}
		// Both arrays are filled for every stage before the field is chosen, so each stage needs
		// at least two effects of type StatusEffectEnergyDeltaAdjust even when only a base field
		// is asked for.
		int buildUpCount = loadoutStatusEffect.m_BuildUpEffectsOriginator.Length;
		StatusEffectEnergyDeltaAdjust[] firstEffects = new StatusEffectEnergyDeltaAdjust[buildUpCount];
		StatusEffectEnergyDeltaAdjust[] secondEffects = new StatusEffectEnergyDeltaAdjust[buildUpCount];
		for (int i = 0; i < buildUpCount; i++)
		{
			firstEffects[i] = (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_BuildUpEffectsOriginator[i].Effects[0];
			secondEffects[i] = (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_BuildUpEffectsOriginator[i].Effects[1];
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (firstEffects == null || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Exactly five stages are printed; fewer than five throws and extra stages are
			// ignored. Deltas of 0.1 to 0.5 give "10%/20%/30%/40%/50%".
			return (firstEffects[0].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (firstEffects[1].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (firstEffects[2].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (firstEffects[3].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (firstEffects[4].m_DeltaAdjust * 100f).ToString("F0") + "%";
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (secondEffects == null || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return (secondEffects[0].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (secondEffects[1].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (secondEffects[2].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (secondEffects[3].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (secondEffects[4].m_DeltaAdjust * 100f).ToString("F0") + "%";
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
