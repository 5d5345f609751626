/*
 * Reports the projectile's damage and its chance to apply status effects. The first target status
 * effect, read as a movement adjustment, gives top-speed and rotation factors as percents and a
 * duration.
 */
using UnityEngine;
public class UITooltip_Loadout_PoisonSpit : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance)return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		Projectile lpProjectile = null != lpLoadoutGun ? lpLoadoutGun.m_ProjectilePrefab : null;
		// Whenever a projectile is present, index 0 of m_TargetStatusEffects must exist and be a
		// StatusEffectMovementAdjust or null, or this line throws.
		StatusEffectMovementAdjust seMovAdjust = null != lpProjectile ? (StatusEffectMovementAdjust)lpProjectile.m_TargetStatusEffects [0] : null;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile){ return "---"; }
			return lpProjectile.m_EnergyDamage.ToString ("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == seMovAdjust){ return "---"; }
			// The factor is scaled to a percent, e.g. -0.3 shows "-30%" and 0.5 shows "50%".
			return (seMovAdjust.m_TopSpeedAdjust * 100f).ToString ("G4") + "%";
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == seMovAdjust){ return "---"; }
			return (seMovAdjust.m_RotateAdjust * 100f).ToString ("G4") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == seMovAdjust){ return "---"; }
			return seMovAdjust.m_Duration.ToString ("G4") + "/" + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile){ return "---"; }
			// A chance of 0.25 shows "25%".
			return (lpProjectile.m_ChanceToApplyStatusEffects * 100f).ToString ("G4") + "%";
	
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
