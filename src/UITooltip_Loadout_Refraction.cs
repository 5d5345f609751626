using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab and from a second projectile. The
/// second projectile is reached through the first loadout prefab of a Hardpoints component under
/// that projectile. Slot 1 shows the main projectile's lifetime, and slot 2 shows the percent of
/// damage the second projectile reflects.
/// </summary>
public class UITooltip_Loadout_Refraction : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		Hardpoints hardpointsComp = ( null != projectile ) ? projectile.gameObject.GetComponentInChildren<Hardpoints>(true) : null;
		// Only the first hardpoint loadout prefab is read, and the direct cast throws if it is not
		// a LoadoutLauncher.
		LoadoutLauncher aoeLauncher = ( null != hardpointsComp && hardpointsComp.m_LoadoutPrefabs.Length > 0 ) ? (LoadoutLauncher) hardpointsComp.m_LoadoutPrefabs[0] : null;
		Projectile aoeProjectile = ( null != aoeLauncher ) ? aoeLauncher.m_ProjectilePrefab : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Duration
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			return projectile.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Refraction
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			// The fraction is scaled to a percentage, so 0.5 shows as "50%".
			return ( aoeProjectile.m_PercentDamageReflected * 100.0f ).ToString( "G4" ) + "%";
		}

		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
