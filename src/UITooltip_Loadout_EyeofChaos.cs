/*
 * Fills the Eye of Chaos tooltip's stat fields from the launcher's projectile prefab and its child
 * projectiles. The prefab and one child with negative area damage are found once, before the
 * switch, and every case reads from them. A placeholder loadout, a missing projectile or a zero
 * frequency shows "---". Any field not handled here is passed to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_EyeofChaos : UITooltip_Loadout 
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		Projectile NegativeDamageProjectile = null;
		if ( null != ProjectilePrefab )
		{
			// GetComponentsInChildren also returns the Projectile on the prefab itself and, with
			// true, those on inactive children.
			Projectile[] AllProjectiles = ProjectilePrefab.GetComponentsInChildren<Projectile>( true );
			// If several projectiles have negative area damage, the last one in the array wins.
			for( int i = 0; (AllProjectiles != null) && (i < AllProjectiles.Length); ++i )
			{
				if ( AllProjectiles[i].m_AreaOfEffectEnergyDamage < 0.0f )
				{
					NegativeDamageProjectile = AllProjectiles[i];
				}
			}
		}
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			if( ( LoadoutInstance.m_IsPlaceholder == true ) ||
				( null == ProjectilePrefab ) ||
				( ProjectilePrefab.m_AreaOfEffectFrequency == 0.0f ) )
			{
				return "---";
			}
			
			// Area damage divided by frequency: 30 / 0.5 gives "60", then "/" and the translated
			// Tooltip_s text. A zero frequency is caught above, before this division.
			return (ProjectilePrefab.m_AreaOfEffectEnergyDamage / ProjectilePrefab.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			return ProjectilePrefab.m_Lifetime.ToString("F0");
			
		}
		
		case StatFields.Text_Stats3:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			return ProjectilePrefab.m_AreaOfEffectRadius.ToString("G4");
		}
		
		case StatFields.Text_Stats4:
		{
			if( ( LoadoutInstance.m_IsPlaceholder == true) ||
				( null == NegativeDamageProjectile ) ||
				( NegativeDamageProjectile.m_AreaOfEffectFrequency == 0.0f ) )
			{
				return "---";
			}
			
			// The damage is negated so that the shown rate is positive: -20 * -1 / 0.5 gives "40".
			return ( NegativeDamageProjectile.m_AreaOfEffectEnergyDamage * -1.0f / NegativeDamageProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		}
		
		// Text_Stats2 and Text_Stats3 do not need the negative projectile. Other fields go to the
		// base class.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
