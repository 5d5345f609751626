using UnityEngine;

/// <summary>
/// Builds tooltip stat text directly from a launcher's projectile prefab: negated area damage, area
/// radius and area frequency, each rounded to a whole number.
/// </summary>
public class UITooltip_Loadout_RegenMana : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		// The direct cast throws if the loadout is not a LoadoutLauncher.
		LoadoutLauncher aoeLauncher = (LoadoutLauncher) LoadoutInstance;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Rate
		{
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			// Subtracting from zero flips the sign, so an area damage of -12.4 shows as "12".
			return (0.0f - aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString( "F0" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Radius
		{
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString( "F0" );
		}
		
		case UITooltip.StatFields.Text_Stats3: // Duration
		{
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString( "F0" );
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
