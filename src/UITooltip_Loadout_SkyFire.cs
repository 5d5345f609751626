/*
 * Formats tooltip stats for a multi-part loadout, taking the first launcher among its children
 * (inactive ones included) that has a projectile prefab. Stats1 is that projectile's damage.
 * Stats2 and Stats3 are the damage rate and lifetime of the sticky projectile it spawns. The
 * switch has no default, so every other field falls through to the base call after it.
 */
using UnityEngine;

public class UITooltip_Loadout_SkyFire :UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher[] componentsInChildren = loadoutMulti.GetComponentsInChildren<LoadoutLauncher>(true);
		Projectile projectilePrefab = null;
		int launcherIndex = 0;
		// Launchers without a projectile prefab are skipped, and the loop stops at the first
		// launcher that has one; if none has one, every handled field shows "---".
		while (launcherIndex < componentsInChildren.Length)
		{
			if (componentsInChildren[launcherIndex].m_ProjectilePrefab != null)
			{
				projectilePrefab = componentsInChildren[launcherIndex].m_ProjectilePrefab;
				break;
			}
			else
			{
				launcherIndex++;
			}
		}
		Projectile spawnStickyProjectile = (null == projectilePrefab ? null : projectilePrefab.m_SpawnStickyProjectile);

		switch(EnumIndex){
		    case UITooltip.StatFields.Text_Stats1:
				if(LoadoutInstance.m_IsPlaceholder || null == projectilePrefab ){
					return "---";
				} else {
		    		return projectilePrefab.m_EnergyDamage.ToString("G4");
				}
		    case UITooltip.StatFields.Text_Stats2:
				if(LoadoutInstance.m_IsPlaceholder || null == spawnStickyProjectile ){
					return "---";
				} else {
		    		// Pulse damage divided by the pulse interval, so 6 damage every 0.25 gives
		    		// "24/" followed by the Tooltip_s suffix.
		    		return (spawnStickyProjectile.m_AreaOfEffectEnergyDamage/spawnStickyProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
				}
			case UITooltip.StatFields.Text_Stats3:
				if(LoadoutInstance.m_IsPlaceholder || null == spawnStickyProjectile ){
					return "---";
				} else {
		    		return spawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
