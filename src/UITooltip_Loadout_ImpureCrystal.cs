/*
 * Fills the tooltip stats of a loadout whose child launchers fire one main projectile and some
 * number of secondary ones. Launchers are sorted by whether their name contains "Small". Stat 1 is
 * the main projectile's damage, stat 2 the secondary damage and stat 3 how many secondary
 * launchers were found.
 */
using System;

public class UITooltip_Loadout_ImpureCrystal : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        Projectile PrimaryProjPrefab = null;
        Projectile SecondaryProjPrefab = null;
        int NumSecondaries = 0;

        // Always cast to the object you are trying to display
        LoadoutLauncher[] Launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        foreach (LoadoutLauncher Launcher in Launchers)
        {
            if (null == Launcher.m_ProjectilePrefab)
            {
                continue;
            }

            // Every launcher with "Small" in its name raises the count, but all of them share one
            // prefab slot, so the last one found supplies the damage. Any other launcher
            // overwrites the primary, so with several of them the last in search order is shown.
            if (Launcher.name.Contains("Small"))
            {
                SecondaryProjPrefab = Launcher.m_ProjectilePrefab;
                NumSecondaries++;
            }
            else
            {
                PrimaryProjPrefab = Launcher.m_ProjectilePrefab;
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == PrimaryProjPrefab ? "---" : PrimaryProjPrefab.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                // A loadout with no secondaries shows "0" damage here rather than "---".
                return (LoadoutInstance.m_IsPlaceholder ? "---" : (null == SecondaryProjPrefab || NumSecondaries == 0) ? "0" : SecondaryProjPrefab.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder ? "---" : NumSecondaries.ToString());
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
