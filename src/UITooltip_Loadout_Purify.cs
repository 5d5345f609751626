/*
 * Shows a launcher's projectile area radius, negated area damage and maximum area targets as Stats
 * 1 to 3. Each shows "---" for placeholders or a missing projectile.
 */
using UnityEngine;
public class UITooltip_Loadout_Purify : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		Projectile lpProjectile = null != lpLoadoutGun ? lpLoadoutGun.m_ProjectilePrefab : null;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
			return lpProjectile.m_AreaOfEffectRadius.ToString ("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
			// The area damage is negated for display, e.g. -40 shows "40" and 40 shows "-40".
			return (0f - lpProjectile.m_AreaOfEffectEnergyDamage).ToString ("G4");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
			// Max targets uses the default ToString with no format string.
			return lpProjectile.m_AreaOfEffectMaxTargets.ToString();
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
