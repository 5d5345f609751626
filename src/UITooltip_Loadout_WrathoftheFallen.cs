/*
 * Builds tooltip stats from the first status-effect originator, read as an energy delta-adjust
 * effect. Stat one is its life-steal percent, stat two its duration in seconds, and other fields
 * go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_WrathoftheFallen : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutStatusEffect LoadoutInstanceLauncher = (LoadoutStatusEffect)LoadoutInstance;
		// Stays null when the originator list is empty, which makes both stats show "---".
		StatusEffectEnergyDeltaAdjust SEEDA = null;
		if(null != LoadoutInstanceLauncher
		&& LoadoutInstanceLauncher.m_StatusEffectsOriginator.Length > 0)
		{
			SEEDA = (StatusEffectEnergyDeltaAdjust)LoadoutInstanceLauncher.m_StatusEffectsOriginator[0];
		}
		
		switch(EnumIndex)
		{				
		case StatFields.Text_Stats1:
			// For example, a life-steal value of 0.15 shows as "15%".
			return ( null == SEEDA || LoadoutInstance.m_IsPlaceholder ) ? "---" : ( SEEDA.m_LifeStealPercent * 100.0f ).ToString( "F0" ) + "%";
				
		case StatFields.Text_Stats2:
			return ( null == SEEDA || LoadoutInstance.m_IsPlaceholder ) ? "---" : SEEDA.m_Duration.ToString( "F0" ) + LocalizationManager.Translate( "Tooltip_s" );
				
		default:
			return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
		}
	}
}
