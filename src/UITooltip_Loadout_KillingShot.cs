/*
 * Takes tooltip stats from the launcher among a multi loadout's direct children. Stat 1 is its
 * projectile's damage and stat 2 the projectile's lifetime, both rounded to whole numbers.
 */
using UnityEngine;

public class UITooltip_Loadout_KillingShot : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutMulti MultiInstance = (LoadoutMulti)LoadoutInstance;

        LoadoutLauncher LauncherInstance = null;

        // With no children, every field returns "---", including the ones the base class would
        // handle.
        if (MultiInstance.transform.childCount <= 0)
        {
            return "---";
        }

        // Only direct children are checked, and each launcher found overwrites the previous one,
        // so the last child with a launcher wins.
        foreach (Transform T in MultiInstance.transform)
        {
            if (T.GetComponent<LoadoutLauncher>() != null)
            {
                LauncherInstance = T.GetComponent<LoadoutLauncher>();
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (null == LauncherInstance || null == LauncherInstance.m_ProjectilePrefab || MultiInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                return (null == LauncherInstance || null == LauncherInstance.m_ProjectilePrefab || MultiInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_Lifetime.ToString("F0"));
            default:
                return base.GetTooltipStatString(MultiInstance, EnumIndex);
        }
    }
}
