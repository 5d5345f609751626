/*
 * Reports a launcher's projectile direct damage, area damage, area radius and lifetime, plus the
 * launcher's maximum active uses. Other fields come from the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_Proton_Vorpedos : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance) return null;
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch (EnumIndex) {
		case UITooltip.StatFields.Text_Stats1:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString ("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString ("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString ("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			// Max active uses is a launcher value, yet it still shows "---" when the projectile
			// prefab is null.
			return lpLoadoutGun.m_MaxActiveUses.ToString ("F0");
		case UITooltip.StatFields.Text_Stats5:
			if (null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			// Lifetime keeps up to four significant digits and gets the translated "Tooltip_s"
			// suffix.
			return lpLoadoutGun.m_ProjectilePrefab.m_Lifetime.ToString ("G4") + LocalizationManager.Translate ("Tooltip_s");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
