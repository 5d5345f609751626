/*
 * Reads rocket tooltip stats straight from the loadout, which must be a LoadoutLauncher. It shows
 * the projectile's damage, lifetime and safety timer, plus the launcher's charge count, and its
 * charge time in the cooldown field.
 */
using UnityEngine;
public class UITooltip_Loadout_Packfire_Rockets : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		// A loadout that is not a launcher makes this cast throw.
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString ("F0");
		// Charge count and cooldown need only the launcher, so they still show when the projectile
		// prefab is null.
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_MaxCharges.ToString ("F0");
		case UITooltip.StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		case UITooltip.StatFields.Text_Stats6:
			if (LoadoutInstance.m_IsPlaceholder || null == lpLoadoutGun.m_ProjectilePrefab) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_SafetyTimer.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		// The cooldown slot returns charge time here, so the base tooltip is never asked for it.
		case UITooltip.StatFields.Text_StatsCooldown:
			if (LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ChargeTime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
