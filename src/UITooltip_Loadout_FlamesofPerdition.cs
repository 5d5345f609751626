/*
 * Fills the Flames of Perdition tooltip in the same way as Fire Breath. Direct hit damage per
 * cooldown comes from the launcher's prefab. Area damage rate and lifetime come from the sticky
 * projectile that the prefab spawns. Unhandled fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_FlamesofPerdition : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		// The sticky projectile is the lingering area that Text_Stats2 and Text_Stats3 describe.
		Projectile DamageAoeProjectile = ( null == ProjectilePrefab ) ? null : ProjectilePrefab.m_SpawnStickyProjectile;
		
		
		
		
		switch( EnumIndex )
		{
		
		case StatFields.Text_Stats1:	
		{
			// DPS
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// 60 damage with a 1.5 cooldown shows "40/" plus the translated Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			// DPS
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == DamageAoeProjectile ) )
			{
				return "---";
			}
			
			// Area damage over frequency: 10 / 0.5 shows "20/" plus Tooltip_s.
			return (DamageAoeProjectile.m_AreaOfEffectEnergyDamage / DamageAoeProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats3:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == DamageAoeProjectile ) )
			{
				return "---";
			}
			
			// The lifetime is shown as a duration, so no "/" is used.
			return DamageAoeProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
		}
		// Only Text_Stats1 to Text_Stats3 are handled above.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
