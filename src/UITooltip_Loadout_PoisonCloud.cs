/*
 * Shows a launcher's direct projectile damage and lifetime. It then reports on the sticky
 * projectile that projectile spawns: its area damage divided by area frequency, and its lifetime.
 */
using UnityEngine;
public class UITooltip_Loadout_PoisonCloud : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab){ return "---"; }
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString ("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab){ return "---"; }
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			// Both the projectile and its sticky projectile are checked, because Stats3 and Stats4
			// read the sticky one through the projectile.
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab || null == lpLoadoutGun.m_ProjectilePrefab.m_SpawnStickyProjectile){ return "---"; }
			// G3 keeps three significant digits, e.g. 10 divided by 0.3 is 33.33 and shows "33.3".
			// A zero frequency gives an infinite float, not an exception.
			return (lpLoadoutGun.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectEnergyDamage / lpLoadoutGun.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectFrequency).ToString ("G3") + "/" + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab || null == lpLoadoutGun.m_ProjectilePrefab.m_SpawnStickyProjectile){ return "---"; }
			return lpLoadoutGun.m_ProjectilePrefab.m_SpawnStickyProjectile.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
	
		}
		// Stats5, Stats6 and any field not matched above come from the base tooltip.
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
