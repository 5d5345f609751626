/*
 * Fills the Fire Breath tooltip from two projectiles. The first is the launcher's direct prefab.
 * The second is the sticky projectile that this prefab spawns, which lingers and does area damage.
 * The first field uses the direct hit, and the others use the sticky area.
 */
using UnityEngine;

public class UITooltip_Loadout_FireBreath : UITooltip_Loadout 
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		// Stays null when no prefab exists. The Text_Stats2 and Text_Stats3 guards then show
		// "---".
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
			
			// Hit damage per cooldown: 40 / 2 shows "20/" plus the translated Tooltip_s text.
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
			
			// Area damage per frequency interval of the sticky projectile: 8 / 0.25 shows "32/"
			// plus Tooltip_s.
			return (DamageAoeProjectile.m_AreaOfEffectEnergyDamage / DamageAoeProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats3:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == DamageAoeProjectile ) )
			{
				return "---";
			}
			
			// The Tooltip_s text is added straight after the number, with no "/", so a lifetime of
			// 4 reads as a duration.
			return DamageAoeProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
