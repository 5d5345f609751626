/*
 * Shows four raw values of the Fireball launcher's projectile prefab, each rounded to a whole
 * number. Each case checks the same guard: the loadout must be a LoadoutLauncher with a prefab and
 * must not be a placeholder, or the case shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_FireBall : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		// The as-cast yields null for loadouts that are not launchers. The guards check for this,
		// so such a loadout shows "---" and does not throw.
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			if ( (null != ThisLoadout) &&
				 (null != ThisLoadout.m_ProjectilePrefab) &&
				 (LoadoutInstance.m_IsPlaceholder == false) )
			{
				// "F0" rounds to a whole number, so a damage of 12.6 shows as "13".
				return ThisLoadout.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			}
			
			return "---";
		}
		
		case StatFields.Text_Stats2:	
		{
			if ( (null != ThisLoadout) &&
				 (null != ThisLoadout.m_ProjectilePrefab) &&
				 (LoadoutInstance.m_IsPlaceholder == false) )
			{
				return ThisLoadout.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			
			return "---";
		}
		
		case StatFields.Text_Stats3:	
		{
			if ( (null != ThisLoadout) &&
				 (null != ThisLoadout.m_ProjectilePrefab) &&
				 (LoadoutInstance.m_IsPlaceholder == false) )
			{
				return ThisLoadout.m_ProjectilePrefab.m_Speed.ToString("F0");
			}
			
			return "---";
		}
		
		case StatFields.Text_Stats4:	
		{
			if ( (null != ThisLoadout) &&
				 (null != ThisLoadout.m_ProjectilePrefab) &&
				 (LoadoutInstance.m_IsPlaceholder == false) )
			{
				return ThisLoadout.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			}
			
			return "---";
		}
		
	}
	
		// Fields without a case here, including Text_Stats5 and later, get the base tooltip text.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
