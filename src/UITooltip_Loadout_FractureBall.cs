/*
 * Fills the Fracture Ball tooltip. The explode damage is read from the fragment projectile fired
 * by a launcher inside the ball's prefab. The lifetime is read from the ball itself. Fields not
 * handled here go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_FractureBall : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		// Requires the loadout to be a LoadoutLauncher. The cast result is used without a null
		// check.
		Projectile ProjectilePrefab = ThisLoadout.m_ProjectilePrefab;
		
		LoadoutLauncher FracturingLoadout = null;
		Projectile FracturingProjectile = null;
		
		if( null != ProjectilePrefab )
		{
			// Utilities looks up the launcher in the prefab's GameObject. The true flag is passed
			// to that helper.
			FracturingLoadout = Utilities.GetComponentInChildren<LoadoutLauncher>( ProjectilePrefab.gameObject, true );
			if( null != FracturingLoadout )
			{
				FracturingProjectile = FracturingLoadout.m_ProjectilePrefab;
			}
		}
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Explode Damage
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == FracturingProjectile ) )
			{
				return "---";
			}
			
			// Area damage of the fragment projectile, rounded to a whole number.
			return FracturingProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
		
		
		case StatFields.Text_Stats2:
		{
			// Lifetime
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// "F0" rounds the lifetime, so 2.4 shows "2" followed by "/" and Tooltip_s.
			return ProjectilePrefab.m_Lifetime.ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		}

		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
