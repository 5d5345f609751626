using UnityEngine;

/// <summary>
/// Reads the first launcher under the loadout, assumed to match the rest, and shows its
/// projectile's area energy damage and area falloff.
/// </summary>
public class UITooltip_Loadout_Arrowstorm : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Includes inactive children and a launcher on the loadout's own object. No cast is
        // needed, so any Loadout type is accepted.
        LoadoutLauncher[] launcherInstances = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcherInstance = (launcherInstances.Length == 0) ? null : launcherInstances[0];     // Assume all launchers are the same.

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                // Placeholder status is checked on the found launcher, not on the loadout passed
                // in.
                if (null == launcherInstance || launcherInstance.m_IsPlaceholder || null == launcherInstance.m_ProjectilePrefab)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");

            case StatFields.Text_Stats2:
                if (null == launcherInstance || launcherInstance.m_IsPlaceholder || null == launcherInstance.m_ProjectilePrefab)
                    return "---";

                // The falloff is multiplied by 100 and kept to three significant digits, for
                // example 0.125 becomes "12.5", with no suffix added.
                return (launcherInstance.m_ProjectilePrefab.m_AreaOfEffectFalloff * 100.0f).ToString("G3");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
