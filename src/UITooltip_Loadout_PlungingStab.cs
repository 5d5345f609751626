/*
 * Reads the loadout as a launcher and reports its projectile's damage and lifetime. Fields other
 * than Stats1 and Stats2 go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_PlungingStab : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) return null;
        LoadoutLauncher lpLoadoutGun = (LoadoutLauncher)LoadoutInstance;
        Projectile lpProjectile = null != lpLoadoutGun ? lpLoadoutGun.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
                // Damage uses G4 rather than F0, so fractional values keep up to four significant
                // digits, e.g. 12.5 stays "12.5".
                return lpProjectile.m_EnergyDamage.ToString("G4");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
                return lpProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
