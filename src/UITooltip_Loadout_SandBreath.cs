using UnityEngine;

/// <summary>
/// Shows one tooltip stat, the projectile prefab's energy damage per second of loadout cooldown,
/// and leaves all other slots to the base class.
/// </summary>
public class UITooltip_Loadout_SandBreath : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Rate
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			// For example, 15 damage over a 2 second cooldown gives "7.5/" plus the translated
			// seconds suffix.
			return ( projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown ).ToString( "G4" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
