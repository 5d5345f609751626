/*
 * Fills tooltip stats from the first LoadoutLauncher under the loadout: its projectile's area
 * damage and radius, and the launcher's own fire delay. Other fields use the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_OrbitalNuke : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) return null;
            // The true argument includes inactive children. With none found, launcher and
            // projectile stay null and Stats 1 to 3 show "---".
            LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
            LoadoutLauncher lpLoadoutGun = launchers.Length == 0 ? null : launchers[0];
            Projectile lpProjectile = null != lpLoadoutGun ? lpLoadoutGun.m_ProjectilePrefab : null;
            switch (EnumIndex){
            case UITooltip.StatFields.Text_Stats1:
                if (null == lpProjectile || LoadoutInstance.m_IsPlaceholder) return "---";
                return lpProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == lpProjectile || LoadoutInstance.m_IsPlaceholder) return "---";
                return lpProjectile.m_AreaOfEffectRadius.ToString("F0");
			case UITooltip.StatFields.Text_Stats3:
				if(null == lpLoadoutGun || LoadoutInstance.m_IsPlaceholder) return "---";
				// G4 keeps up to four significant digits, e.g. 1.23456 becomes "1.235".
				return lpLoadoutGun.m_DelayOnFire.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
            return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
