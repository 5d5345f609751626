/*
 * Follows the launcher's projectile prefab to the first loadout on its hardpoints. It then
 * searches that loadout's launchers, inactive ones included, for the first projectile with
 * positive area damage and shows that damage as stat one. Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Rollover_MeteorShower : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutLauncher LoadoutInstanceLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile ProjectilePrefab = LoadoutInstanceLauncher.m_ProjectilePrefab;
		
		LoadoutMulti LoadoutMultiPrefab = null;
    	if (ProjectilePrefab!=null)
    	{
	    	Hardpoints Hardpoints = ProjectilePrefab.GetComponent<Hardpoints>();
			if(Hardpoints!=null)
			{
				// Only the first hardpoint loadout prefab is inspected, and the cast requires it
				// to be a multi loadout.
				LoadoutMultiPrefab = (LoadoutMulti)Hardpoints.m_LoadoutPrefabs[0];
			}
		}
		
		Projectile SpawnedProjectilePrefab = null;
		if( null != LoadoutMultiPrefab)
		{
			LoadoutLauncher[] LoadoutLaunchers = LoadoutMultiPrefab.GetComponentsInChildren<LoadoutLauncher>(true);
			// Ends holding the first launcher projectile with area damage above zero. A projectile
			// without area damage resets the variable to null, so it is never left set to a
			// zero-damage projectile when the loop runs out.
			foreach( LoadoutLauncher LoadoutLauncher in LoadoutLaunchers)
			{
				SpawnedProjectilePrefab = LoadoutLauncher.m_ProjectilePrefab;
				if(SpawnedProjectilePrefab != null)
				{
					if(SpawnedProjectilePrefab.m_AreaOfEffectEnergyDamage > 0)
					{
						break;
					}
					else
					{
						SpawnedProjectilePrefab = null;
					}
				}
			}
		}
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			if( null == SpawnedProjectilePrefab || LoadoutInstanceLauncher.m_IsPlaceholder )
			{
				return "---";
			}
			else
			{
				// "F0" rounds to a whole number, so 37.6 shows as "38".
				return SpawnedProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
