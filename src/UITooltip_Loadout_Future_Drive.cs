/*
 * Fills the Future Drive tooltip by walking a chain. It goes from the LoadoutVorpalLine's
 * projectile, to the Hardpoints on that projectile, to the launcher in prefab slot 0, to that
 * launcher's projectile. From there it reads the sticky trap and the first target debuff. Movement
 * fields come from the vorpal loadout itself. If no launcher is found in slot 0, every field shows
 * "---".
 */
using UnityEngine;

public class UITooltip_Loadout_Future_Drive : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutVorpalLine ThisLoadout = LoadoutInstance as LoadoutVorpalLine;
		
		LoadoutLauncher BasicWeapon = null;
		Projectile ProjectilePrefab = null;
		Projectile TrapProjectile = null;
		StatusEffectMovementAdjust TrapDebuff = null;
		
		// ProjectilePrefab first holds the line's own projectile and is overwritten later with the
		// basic weapon's projectile.
		ProjectilePrefab = ThisLoadout.m_ProjectilePrefab;
		if( null != ProjectilePrefab )
		{
			Hardpoints AvailableLoadout = ProjectilePrefab.GetComponent<Hardpoints>();
			if( null != AvailableLoadout )
			{
				// Only prefab slot 0 is used, and only if it is a LoadoutLauncher.
				BasicWeapon = AvailableLoadout.GetPrefabLoadout(0) as LoadoutLauncher;
			}
		}
		
		// This return comes before the switch, so in this case no field falls back to the base
		// class either.
		if( null == BasicWeapon )
		{
			return "---";
		}
		 
		// From here on, ProjectilePrefab means the weapon's projectile, not the line's.
		ProjectilePrefab = BasicWeapon.m_ProjectilePrefab;
		if( null != ProjectilePrefab )
		{
			// The trap is the sticky projectile spawned by the weapon's projectile. It can be
			// null, and the trap cases check for that.
			TrapProjectile = ProjectilePrefab.m_SpawnStickyProjectile;
			if ( (ProjectilePrefab.m_TargetStatusEffects != null) &&
				 (ProjectilePrefab.m_TargetStatusEffects.Length > 0) )
			{
				// The debuff is read from slot 0 only. If the effect in that slot is not a
				// movement adjust, the debuff stays null.
				TrapDebuff = ProjectilePrefab.m_TargetStatusEffects[0] as StatusEffectMovementAdjust;
			}
		}
		
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Trap Damage over Duration
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == TrapProjectile ) )
			{
				return "---";
			}
			
			// Damage per tick times the number of ticks in the lifetime: 5 * (3 / 0.5) = 30.
			return ( TrapProjectile.m_AreaOfEffectEnergyDamage * ( TrapProjectile.m_Lifetime / TrapProjectile.m_AreaOfEffectFrequency ) ).ToString("F0");
		}
		
		
		case StatFields.Text_Stats2:
		{
			// Movement Speed Post Jump
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout ) )
			{
				return "---";
			}
			
			// Max speed held after the jump, rounded to a whole number.
			return ThisLoadout.m_TempMaxSpeed.ToString("F0");
		}
		
		
		case StatFields.Text_Stats3:	
		{
			// Trap Speed Reduction
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == TrapDebuff ) )
			{
				return "---";
			}
			
			// The reduction is stored as a negative fraction, so -0.5 is shown as "50%".
			return ( TrapDebuff.m_TopSpeedAdjust * -100.0f ).ToString("F0") + "%";
		}
		
		case StatFields.Text_Stats4:	
		{
			// Speed Reduction Duration
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == TrapDebuff ) )
			{
				return "---";
			}
			
			// How long the slow lasts, shown as a duration.
			return TrapDebuff.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		}
		

		
		case StatFields.Text_Stats5:	
		{
			// Movement Duration
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ThisLoadout ) )
			{
				return "---";
			}
			
			// Duration of the vorpal loadout's movement, taken from the loadout and not the
			// projectile.
			return ThisLoadout.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		}
		
		
		case StatFields.Text_Stats6:
		{
			// Duration to Apply the Debuff
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == TrapProjectile ) )
			{
				return "---";
			}
			
			// The trap's lifetime, shown as a duration.
			return TrapProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
	}
	
		// Only Text_Stats1 to Text_Stats6 are handled above.
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
