/*
 * Reads the first status effect that the launcher's projectile applies to targets. Stat one is
 * that effect's delta adjustment, negated and shown as a percentage. Stat two is the energy cost
 * per shot divided by the cooldown, shown per second. Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITootip_Loadout_WudengsMantle : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutLauncher LoadoutInstanceLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile ProjectilePrefab = ( null != LoadoutInstanceLauncher ) ? LoadoutInstanceLauncher.m_ProjectilePrefab : null;
		// Stays null when there is no projectile or it applies no target effects. The cast
		// requires the first effect to be an energy delta-adjust effect.
		StatusEffectEnergyDeltaAdjust SEEDA = ( null != ProjectilePrefab && ProjectilePrefab.m_TargetStatusEffects.Length > 0 ) ? (StatusEffectEnergyDeltaAdjust)ProjectilePrefab.m_TargetStatusEffects[0] : null;
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			// The sign is flipped, so an adjustment of -0.3 reads as "30%".
			return ( null == SEEDA || LoadoutInstance.m_IsPlaceholder ) ? "---" : ( - SEEDA.m_DeltaAdjust * 100.0f ).ToString( "F0" ) + "%";
			
		case StatFields.Text_Stats2:
			// For example, a cost of 10 per shot and a cooldown of 4 give "2.5/" followed by the
			// seconds suffix. Only the placeholder flag guards this stat.
			return ( LoadoutInstance.m_IsPlaceholder ) ? "---" : ( LoadoutInstance.m_EnergyCostPerShot / LoadoutInstance.m_Cooldown ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
