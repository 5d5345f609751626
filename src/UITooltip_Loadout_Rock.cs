using UnityEngine;

/// <summary>
/// Builds tooltip stat text from the projectile prefab of the first LoadoutLauncher found on the
/// loadout or beneath it, inactive ones included. It shows direct damage, damage growth over
/// lifetime, and lifetime.
/// </summary>
public class UITooltip_Loadout_Rock : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// An empty search result leaves the projectile null, so every slot handled here shows
		// "---".
		LoadoutLauncher launcher = ( launchers.Length > 0 ) ? launchers[0] : null;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			return projectile.m_EnergyDamage.ToString( "F0" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Growth
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			// Growth is stored as a fraction, so 1.5 shows as "150%".
			return ( projectile.m_ScaleDamageOverLifetime * 100f ).ToString( "G4" ) + "%";
		}

		case UITooltip.StatFields.Text_Stats3: // Duration 
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}


			return projectile.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}

		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}

}
