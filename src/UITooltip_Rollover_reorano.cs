/*
 * Reads the first child launcher's projectile and the sticky projectile that it spawns. Stat one
 * is the direct energy damage of the launcher's projectile. Stat two is the sticky projectile's
 * area damage divided by its area frequency, and stat three is its lifetime in seconds. Other
 * fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Rollover_reorano : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutLauncher[] LoadoutLaunchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher LoadoutInstanceLauncher = LoadoutLaunchers.Length == 0 ? null : LoadoutLaunchers[0];
		Projectile ProjectilePrefab = ( null != LoadoutInstanceLauncher ) ? LoadoutInstanceLauncher.m_ProjectilePrefab : null;
		// Stats two and three come from this spawned projectile. If the launcher, its projectile
		// or the sticky field is missing, this is null and those stats show "---".
		Projectile SpawnedProjectilePrefab = ( null != ProjectilePrefab ) ? ProjectilePrefab.m_SpawnStickyProjectile : null;
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			return ( ( null == LoadoutInstanceLauncher || LoadoutInstanceLauncher.m_IsPlaceholder ) || ( null == LoadoutInstanceLauncher.m_ProjectilePrefab ) ) ? "---" : LoadoutInstanceLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString( "F0" );
						
		case StatFields.Text_Stats2:
			// Area damage is divided by the area frequency and shown per second with four
			// significant digits, so 20 and 0.5 give "40".
			return ( LoadoutInstance.m_IsPlaceholder || null == SpawnedProjectilePrefab ) ? "---" : ( SpawnedProjectilePrefab.m_AreaOfEffectEnergyDamage / SpawnedProjectilePrefab.m_AreaOfEffectFrequency ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
			
		case StatFields.Text_Stats3:
			// "G4" keeps up to four significant digits, so a lifetime of 7.25 shows as "7.25" plus
			// the seconds suffix.
			return ( LoadoutInstance.m_IsPlaceholder || null == SpawnedProjectilePrefab ) ? "---" : SpawnedProjectilePrefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
