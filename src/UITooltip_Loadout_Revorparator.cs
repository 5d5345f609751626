using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab: area radius, lifetime, area
/// frequency, and negated area damage shown as a cost. A placeholder or a missing prefab shows
/// "---". Cases without braces return on every path, so none falls through.
/// </summary>
public class UITooltip_Loadout_Revorparator : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher aoeLauncher = (LoadoutLauncher) LoadoutInstance;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Radius
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}

			return aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString( "F0" );
		
		case UITooltip.StatFields.Text_Stats2: // Duration
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}

			return aoeLauncher.m_ProjectilePrefab.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
			
		case UITooltip.StatFields.Text_Stats3: // Frequency
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}

			// N1 keeps one decimal and adds group separators, so a frequency of 0.5 shows as
			// "x0.5" followed by the seconds suffix.
			return "x" + aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString( "N1" ) + LocalizationManager.Translate( "Tooltip_s" );

		case UITooltip.StatFields.Text_Stats5: // Cost
			if ( null == aoeLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			// Subtracting from zero flips the sign, so an area damage of -25 shows as a cost of
			// "25".
			return ( 0.0f - aoeLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage ).ToString( "F0" );
		}

		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
