/*
 * Builds tooltip stat text for a multi-loadout by reading the projectile prefab of its first child
 * that carries a LoadoutLauncher, then formats that prefab's damage, speed and lifetime.
 */
using UnityEngine;

public class UITooltip_Loadout_Quantling_Guns : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }


		LoadoutMulti multiLauncher = (LoadoutMulti) LoadoutInstance;
		Projectile projectile = null;
		LoadoutLauncher singleLauncher = null;

		// A multi-loadout with no children has no launcher to read, so every slot shows "---",
		// including slots the base class would otherwise handle.
		if( multiLauncher.transform.childCount <= 0 )
		{
			return "---";
		}

		// Stops at the first child that has a LoadoutLauncher and ignores later children; if no
		// child has one, the projectile stays null.
		foreach(Transform child in multiLauncher.transform)
		{
			singleLauncher = child.GetComponent<LoadoutLauncher>();

			if(null != singleLauncher) 
			{
				projectile = singleLauncher.m_ProjectilePrefab;
				break;
			}
		}
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			
			return projectile.m_EnergyDamage.ToString( "F0" );
		}
			
		case UITooltip.StatFields.Text_Stats3: // Speed
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			
			return projectile.m_Speed.ToString( "F0" );
		}

		case UITooltip.StatFields.Text_Stats5: // Lifetime
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			
			// Lifetime keeps up to four significant digits and is followed by the translated
			// seconds suffix.
			return projectile.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
			
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
