using UnityEngine;

/// <summary>
/// Builds tooltip stat text for a launcher whose projectile prefab holds child launchers. Those
/// children are sorted into two secondary projectiles by their object names. Slot 1 reads the main
/// projectile, and slots 2 and 3 read the secondary ones.
/// </summary>
public class UITooltip_Loadout_RazorShard : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		// The direct cast throws if the loadout is not a LoadoutLauncher.
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = launcher.m_ProjectilePrefab;
		Projectile shrapnelProjectile = null;
		Projectile aoeProjectile = null;

		if ( null != projectile )
		{
			// Searches the projectile prefab itself and all its children, inactive ones included;
			// child launchers without a projectile prefab are skipped.
			LoadoutLauncher[] childLaunchers = projectile.GetComponentsInChildren<LoadoutLauncher>(true);
			foreach (LoadoutLauncher childLauncher in childLaunchers) 
			{
				if (null == childLauncher.m_ProjectilePrefab)
				{
					continue;
				}

				// A launcher whose name contains "Shard" (an ordinal, case-sensitive match) fills
				// aoeProjectile, and any other launcher fills shrapnelProjectile. When several
				// launchers match the same kind, the last one found wins.
				if (childLauncher.name.Contains("Shard"))
				{
					aoeProjectile = childLauncher.m_ProjectilePrefab;
				}
				else
				{
					shrapnelProjectile = childLauncher.m_ProjectilePrefab;
				}
			}
		}
		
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

		case UITooltip.StatFields.Text_Stats2: // AOE Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == shrapnelProjectile )
			{
				return "---";
			}
			
			// Slot 2 reads area damage from shrapnelProjectile, while slot 3 reads direct energy
			// damage from aoeProjectile.
			return shrapnelProjectile.m_AreaOfEffectEnergyDamage.ToString( "F0" );
		}

		case UITooltip.StatFields.Text_Stats3: // Shrapnel Damage
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == aoeProjectile )
			{
				return "---";
			}
			
			return aoeProjectile.m_EnergyDamage.ToString( "F0" );
		}

		}

		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
