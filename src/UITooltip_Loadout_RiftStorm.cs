using UnityEngine;

/// <summary>
/// Builds tooltip stat text for a multi-loadout. The tick value comes from the projectile prefab of
/// its first child that carries a LoadoutLauncher, and the charge count comes from the
/// multi-loadout itself.
/// </summary>
public class UITooltip_Loadout_RiftStorm : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		LoadoutMulti multiLauncher =  (LoadoutMulti) LoadoutInstance;
		Projectile projectile = null;
		LoadoutLauncher singleLauncher = null;

		if( multiLauncher.transform.childCount <= 0 )
		{	
			return "---";
		}

		foreach(Transform child in multiLauncher.transform)
		{
			// After the first launcher is found, the loop keeps walking but skips every remaining
			// child.
			if(null != singleLauncher) 
			{
				continue;
			}
			
			singleLauncher = child.GetComponent<LoadoutLauncher>();

			if(null != singleLauncher) 
			{
				projectile = singleLauncher.m_ProjectilePrefab;
			}
		}

		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Tick Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			
			// Divides area damage by frequency and rounds to a whole number; for example, 30 every
			// 0.5 gives "60/" plus the seconds suffix.
			return ( projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency ).ToString( "F0" ) + "/" + LocalizationManager.Translate( "Tooltip_s" );
		}

		case UITooltip.StatFields.Text_Stats2: // Max Charges
		{
			// Charges need no projectile, so only the placeholder flag hides them.
			if ( LoadoutInstance.m_IsPlaceholder )
			{
				return "---";
			}
			
			return multiLauncher.m_MaxCharges.ToString("F0");
		}

		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
