/*
 * Builds the tooltip stat text for a status-effect loadout whose build-up effects each adjust
 * energy delta. The first stat lists each effect's adjustment as a whole percentage joined by
 * slashes, and every other field falls back to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Wrath : UITooltip_Loadout
{  
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutStatusEffect LoadoutInstanceLauncher = (LoadoutStatusEffect)LoadoutInstance;
		
		if(null == LoadoutInstanceLauncher)
		{
			return null;
		}
		
		// Only the first effect of each build-up originator is read, and the cast requires that
		// effect to be an energy delta-adjust effect.
		int NumEffects = LoadoutInstanceLauncher.m_BuildUpEffectsOriginator.Length;
		StatusEffectEnergyDeltaAdjust[] SEEDAs = new StatusEffectEnergyDeltaAdjust[NumEffects];
		for(int Index = 0; Index < NumEffects; Index++)
		{
			SEEDAs[Index] = (StatusEffectEnergyDeltaAdjust)LoadoutInstanceLauncher.m_BuildUpEffectsOriginator[Index].Effects[0];
		}
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			if( ( SEEDAs != null ) && ( SEEDAs.Length > 0 ) && !LoadoutInstance.m_IsPlaceholder )
			{
				string StatsString = string.Empty;
				for(int Index = 0; Index < SEEDAs.Length; Index++)
				{
					if(null != SEEDAs[Index])
					{		
						if(Index > 0)
						{
							StatsString += "/";
						}
						// Values are scaled by 100 and rounded by "F0", so adjustments of 0.25 and
						// 0.5 give "25%/50%".
						StatsString += (SEEDAs[Index].m_DeltaAdjust * 100.0f).ToString("F0") + "%";
					}
				}	
				
				return StatsString;
			}
			else
			{
				// Placeholder loadouts and loadouts with no build-up effects show dashes.
				return "---";
			}
			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
