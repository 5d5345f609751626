/*
 * Reports mine tooltip stats from the loadout's LoadoutLauncher components. Damage and lifetime
 * come from the first launcher's projectile, and the mine count is the number of launchers found.
 */
using UnityEngine;
public class UITooltip_Loadout_PackMines : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) return null;
        // Inactive children count too, and so does a launcher on the loadout's own object.
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        Projectile lpProjectile = launchers.Length == 0 ? null : launchers[0].m_ProjectilePrefab;
        switch (EnumIndex){
        case UITooltip.StatFields.Text_Stats1:
                if(LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
            return lpProjectile.m_EnergyDamage.ToString("F0");
        case UITooltip.StatFields.Text_Stats2:
            if (LoadoutInstance.m_IsPlaceholder) return "---";
            // e.g. three launchers give "3"; zero launchers give "0" rather than "---".
            return launchers.Length.ToString("G4");
        case UITooltip.StatFields.Text_Stats3:
            if (LoadoutInstance.m_IsPlaceholder || null == lpProjectile) return "---";
            return lpProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
