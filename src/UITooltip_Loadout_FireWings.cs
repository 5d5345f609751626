/*
 * Fills the Fire Wings tooltip from the first LoadoutLauncher found in the loadout's own
 * hierarchy. That launcher's projectile prefab supplies the damage and the duration.
 */
using UnityEngine;

public class UITooltip_Loadout_FireWings : UITooltip_Loadout 
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		// The search covers the loadout object itself and its inactive children. Unity returns an
		// empty array, not null, when nothing matches.
		LoadoutLauncher[] Launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>( true );
		// Only the first launcher is read. If there are several, they are assumed to share the
		// same stats.
		Projectile ProjectilePrefab = ( 0 == Launchers.Length ) ? null : Launchers[0].m_ProjectilePrefab;
		
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Damage
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			return ProjectilePrefab.m_EnergyDamage.ToString("F0");
		}
		
		case StatFields.Text_Stats2:	
		{
			// Duration
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// Lifetime with "G4" and the Tooltip_s suffix: 2.5 shows "2.5" followed by the suffix.
			return ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
	}
	
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
