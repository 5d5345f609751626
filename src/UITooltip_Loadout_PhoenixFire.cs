/*
 * Follows a two-level prefab chain to reach the damage values. It starts at the first child
 * launcher with a projectile and goes to that projectile's Hardpoints slot 0 multi-loadout. From
 * there it takes that loadout's first launcher's projectile and the sticky projectile it spawns.
 * Any break in the chain before the switch returns "---" for every field, base fields included.
 */
using UnityEngine;
public class UITooltip_Loadout_PhoenixFire : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutMulti multi = (LoadoutMulti) LoadoutInstance;
		LoadoutLauncher[] componentsInChildren = multi.GetComponentsInChildren<LoadoutLauncher> (true); Projectile projectilePrefab = null;
		// Launchers with a null projectile prefab are skipped, and the loop stops at the first one
		// with a prefab.
		foreach (LoadoutLauncher loadoutLauncher in componentsInChildren) { 
		if (loadoutLauncher.m_ProjectilePrefab != null) { projectilePrefab = loadoutLauncher.m_ProjectilePrefab; break; }}
		if (projectilePrefab == null) return "---"; Hardpoints component = projectilePrefab.GetComponent<Hardpoints>();
		if (component == null) return "---";
		// m_LoadoutPrefabs needs an entry at index 0 holding a LoadoutMulti or null; another
		// Loadout type makes the cast throw.
		LoadoutMulti loadoutMulti = (LoadoutMulti)component.m_LoadoutPrefabs[0];
		if (loadoutMulti == null) return "---";
		LoadoutLauncher[] componentsInChildren2 = loadoutMulti.GetComponentsInChildren<LoadoutLauncher>(true);
		// The inner loadout needs at least one LoadoutLauncher, because index 0 is read directly.
		if (componentsInChildren2[0].m_ProjectilePrefab == null) return "---";
		Projectile projectilePrefab2 = componentsInChildren2[0].m_ProjectilePrefab;
		Projectile projectile = (null != projectilePrefab2) ? projectilePrefab2.m_SpawnStickyProjectile : null;
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if(LoadoutInstance.m_IsPlaceholder || null == projectilePrefab2) return "---";
			return projectilePrefab2.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if(LoadoutInstance.m_IsPlaceholder || null == projectile) return "---";
			// Area damage divided by frequency, e.g. 20 and 0.5 give "40" before the "/" and
			// suffix. A zero frequency yields an infinite float rather than an exception.
			return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if(LoadoutInstance.m_IsPlaceholder || null == projectile) return "---";
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
