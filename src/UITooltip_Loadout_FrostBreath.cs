/*
 * Fills the Frost Breath tooltip. Damage per second is computed from the launcher's projectile and
 * the loadout cooldown. A speed adjustment is read from the first status effect the projectile
 * applies to targets. Missing data or a placeholder loadout shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_FrostBreath : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		
		// The slow is only taken from slot 0, and only if that effect is a
		// StatusEffectMovementAdjust. Otherwise it stays null and Text_Stats2 shows "---".
		StatusEffectMovementAdjust SnowingAdjust = ( (null != ProjectilePrefab) && (ProjectilePrefab.m_TargetStatusEffects.Length > 0) ) ? ProjectilePrefab.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null;
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Damage per Second
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// 30 damage with a 0.5 cooldown shows "60/" plus the translated Tooltip_s text.
			return ( ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown ).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			// Speed Adjust
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == SnowingAdjust ) )
			{
				return "---";
			}
			
			// The sign is kept: an adjust of -0.3 shows "-30%", unlike the negated display in the
			// Flux Hole tooltip.
			return (SnowingAdjust.m_TopSpeedAdjust * 100.0f).ToString("G4") + "%";
		}
		
	}
	
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
