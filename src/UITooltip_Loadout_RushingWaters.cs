using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab and the projectiles found under it.
/// It shows initial area damage, a delta change from a projectile with negative area damage,
/// lifetime, and a drain percentage taken from a projectile's first target status effect.
/// </summary>
public class UITooltip_Loadout_RushingWaters : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		Projectile deltaChangeProjectile = null;
		StatusEffectEnergyDeltaAdjust statusEffect = null;
		
		if ( null != projectile )
		{
			// The search includes the projectile itself and inactive children, and the last match
			// of each kind wins.
			Projectile[] childProjectiles = projectile.GetComponentsInChildren<Projectile>(true);
			foreach (Projectile childProjectile in childProjectiles) 
			{
				// Negative area damage marks the delta projectile; only projectiles without it are
				// checked for status effects.
				if (childProjectile.m_AreaOfEffectEnergyDamage < 0)
				{
					deltaChangeProjectile = childProjectile;
				}
				else if (childProjectile.m_TargetStatusEffects.Length > 0)
				{
					// The first target effect is cast directly, which throws if it is not a
					// StatusEffectEnergyDeltaAdjust.
					statusEffect = (StatusEffectEnergyDeltaAdjust) childProjectile.m_TargetStatusEffects[0];
				}
			}
		}
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Initial Damage
		{
			if ( null == projectile || LoadoutInstance.m_IsPlaceholder )
			{
				return "---";
			}
			
			return projectile.m_AreaOfEffectEnergyDamage.ToString( "F0" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Delta Change
		{
			if ( null == deltaChangeProjectile || LoadoutInstance.m_IsPlaceholder )
			{
				return "---";
			}
			
			// The value is negated, so an area damage of -8 shows as "8".
			return ( deltaChangeProjectile.m_AreaOfEffectEnergyDamage * -1.0f  ).ToString( "F0" );
		}
			
		case UITooltip.StatFields.Text_Stats3: // Duration
		{
			if ( null == projectile || LoadoutInstance.m_IsPlaceholder )
			{
				return "---";
			}
			
			return projectile.m_Lifetime.ToString( "F0" );
		}
			
		case UITooltip.StatFields.Text_Stats4: // Drain
		{
			if ( null == statusEffect || LoadoutInstance.m_IsPlaceholder )
			{
				return "---";
			}
			
			// A delta adjust of -0.25 times -100 shows as "25%".
			return ( statusEffect.m_DeltaAdjust * -100.0f ).ToString( "F0" ) + "%";
		}
		
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
