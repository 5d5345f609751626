using UnityEngine;

public class UITooltip_Loadout_Avenger : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// The loadout must be a LoadoutStatusEffect, otherwise this cast throws.
		LoadoutStatusEffect loadoutStatusEffect = (LoadoutStatusEffect)LoadoutInstance;
		if (null == loadoutStatusEffect)
		{
			return null;
		}
		// Each build-up entry supplies two effects. Effect 0 feeds slot 1 and effect 1 feeds slot
		// 2.
		int num = loadoutStatusEffect.m_BuildUpEffectsOriginator.Length;
		StatusEffectEnergyDeltaAdjust[] array = new StatusEffectEnergyDeltaAdjust[num];
		StatusEffectEnergyDeltaAdjust[] array2 = new StatusEffectEnergyDeltaAdjust[num];
		for (int i = 0; i < num; i++)
		{
			array[i] = (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_BuildUpEffectsOriginator[i].Effects[0];
			array2[i] = (StatusEffectEnergyDeltaAdjust)loadoutStatusEffect.m_BuildUpEffectsOriginator[i].Effects[1];
		}
		UITooltip.StatFields statFields = EnumIndex;
		switch (statFields)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (array == null || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Lists five build-up stages: 0.1, 0.2, 0.3, 0.4 and 0.5 give "10%/20%/30%/40%/50%".
			// At least five entries are required.
			return (array[0].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array[1].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array[2].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array[3].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array[4].m_DeltaAdjust * 100f).ToString("F0") + "%";
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (array2 == null || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return (array2[0].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array2[1].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array2[2].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array2[3].m_DeltaAdjust * 100f).ToString("F0") + "%/" + (array2[4].m_DeltaAdjust * 100f).ToString("F0") + "%";
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
