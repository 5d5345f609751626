/*
 * Fills the Gas Breath tooltip. Direct damage per cooldown comes from the launcher's projectile.
 * The radius and area damage come from the sticky gas cloud that the projectile spawns. A
 * placeholder loadout or a missing projectile shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_GasBreath : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		// The gas cloud is the spawned sticky projectile. It is null when the prefab is null or
		// spawns nothing.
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
			
			// 24 damage with a 0.8 cooldown shows "30/" plus the translated Tooltip_s text.
			return (ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			// Radius
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == DamageAoeProjectile ) )
			{
				return "---";
			}
			
			// Radius of the cloud with up to four significant digits, for example "4.5".
			return DamageAoeProjectile.m_AreaOfEffectRadius.ToString("G4") ;
		}
		
		case StatFields.Text_Stats3:	
		{
			// Damage per second
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == DamageAoeProjectile ) )
			{
				return "---";
			}
			
			// The cloud's area damage is shown as stored, not divided by any frequency, and has no
			// unit suffix.
			return DamageAoeProjectile.m_AreaOfEffectEnergyDamage.ToString("G4");
		}
		
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
