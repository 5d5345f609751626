/*
 * Shows a launcher's projectile damage, lifetime and speed in the first three stat slots. Other
 * slots are left to the loadout and base tooltips.
 */
using UnityEngine;

public class UITooltip_Loadout_AeroSlash : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // A direct cast, so any loadout given to this tooltip must be a LoadoutLauncher or the
        // cast throws.
        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            // Each of the three stats shows "---" when the projectile prefab is missing or the
            // loadout is a placeholder.
            case StatFields.Text_Stats1:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case StatFields.Text_Stats3:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_Speed.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
