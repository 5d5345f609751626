/*
 * Reports the direct projectile damage spread over the loadout cooldown. It also shows the damage
 * rate and lifetime of the sticky projectile that the launched projectile spawns.
 */
using UnityEngine;
public class UITooltip_Loadout_PoisonBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		Projectile lpProjectile = null != lpLoadoutGun ? lpLoadoutGun.m_ProjectilePrefab : null;
		// This is null when there is no projectile or no sticky projectile, and Stats2 and Stats3
		// then show "---".
		Projectile lpProjectileCloud = (null != lpProjectile) ? lpProjectile.m_SpawnStickyProjectile : null;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile){ return "---"; }
			// Damage divided by cooldown, e.g. 30 over a cooldown of 2 gives "15". A zero cooldown
			// yields an infinite float.
			return (lpProjectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString ("G4") + "/" + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectileCloud){ return "---"; }
			// G2 keeps two significant digits, e.g. 8 divided by 0.3 is 26.67 and shows "27".
			return (lpProjectileCloud.m_AreaOfEffectEnergyDamage / lpProjectileCloud.m_AreaOfEffectFrequency).ToString ("G2") + "/" + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectileCloud){ return "---"; }
			return lpProjectileCloud.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
