/*
 * Fills the Flux Hole tooltip. It reads the launcher's projectile prefab and the first status
 * effect that this prefab applies to targets, if that effect is a movement adjustment. Both must
 * exist before any field is filled. Otherwise every field, base ones included, shows "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Flux_Hole : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = null;
		StatusEffectMovementAdjust MovementAdjust = null;
		
		// Requires the loadout to be a LoadoutLauncher. The cast result is used here without a
		// null check.
		ProjectilePrefab = ThisLoadout.m_ProjectilePrefab;
		if( null != ProjectilePrefab )
		{
			if ( (ProjectilePrefab.m_TargetStatusEffects != null) &&
				 (ProjectilePrefab.m_TargetStatusEffects.Length > 0) )
			{
				// Only slot 0 is read. If that effect is of a different type, the cast gives null.
				MovementAdjust = ProjectilePrefab.m_TargetStatusEffects[0] as StatusEffectMovementAdjust;
			}
		}
		
		// This early return comes before the switch, so in this case even fields the base class
		// would fill show "---".
		if ( (null == ProjectilePrefab) || (null == MovementAdjust) )
		{
			return "---";
		}
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			if ( LoadoutInstance.m_IsPlaceholder == true )
			{
				return "---";
			}
			
			// The radius comes from a SphereCollider on the prefab root, not from a projectile
			// field. "F0" shows 7.6 as "8".
			SphereCollider FluxExplosionTrigger = ProjectilePrefab.GetComponent<SphereCollider>();
			if( null != FluxExplosionTrigger )
			{
				return FluxExplosionTrigger.radius.ToString("F0");
			}
			return "---";

		}
		
		
		case StatFields.Text_Stats2:
		{
			// Flux Post Speed Loss Percentage
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// A slowdown stored as -0.4 is negated and shown as "40%".
			return ( MovementAdjust.m_TopSpeedAdjust * -100.0f ).ToString("F0") + "%";
		}
		
		
		case StatFields.Text_Stats3:	
		{
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// Lifetime of the hole, shown as a duration with the Tooltip_s suffix.
			return ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
	}
	
		// Text_Stats4 and later fields are passed to the base class.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
