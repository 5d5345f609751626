/*
 * Fills the Firey Death tooltip from the launcher's projectile prefab and the sticky projectile it
 * spawns. The first three fields need the sticky projectile. The cooldown, the radius and the
 * energy field need only the prefab. A placeholder or a missing object in the chain shows "---"
 * for that field.
 */
using UnityEngine;

public class UITooltip_Loadout_Firey_Death : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		switch( EnumIndex )
		{
		
		
		// Each guard walks the chain loadout → prefab → sticky projectile, so none of the
		// dereferences below can hit null.
		case StatFields.Text_Stats1:	
		{
			// Attack Rate per/sec
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) ||
				 (null == ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile) )
			{
				return "---";
			}
			
			// "G2" keeps two significant digits: 0.25 shows "0.25" and 1.234 shows "1.2".
			return ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectFrequency.ToString("G2") + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			// Duration
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) ||
				 (null == ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile) )
			{
				return "---";
			}
			
			// Lifetime of the sticky area, shown as a duration with the Tooltip_s suffix.
			return ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats3:	
		{
			// Damage
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) ||
				 (null == ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile) )
			{
				return "---";
			}
			
			return ThisLoadout.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
		
		case StatFields.Text_Stats4:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) )
			{
				return "---";
			}
			
			// The value is read from the loadout and not the prefab. Still, the guard needs the
			// prefab to be present. "G3" turns 1.25 into "1.25" and 12.34 into "12.3".
			return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
		}
		
		
		case StatFields.Text_Stats5:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) )
			{
				return "---";
			}
			
			// The radius comes from the outer prefab, not from the sticky projectile.
			return ThisLoadout.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		}
		
		
		// Unlike Text_Stats3, this field reads the outer prefab's own area damage.
		case StatFields.Text_StatsEnergy:
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout) ||
				 (null == ThisLoadout.m_ProjectilePrefab) )
			{
				return "---";
			}
			
			return ThisLoadout.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
	}
	
		// Text_Stats6 and any other field not listed go to the base tooltip.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
