using UnityEngine;

/// <summary>
/// Counts the launchers beneath a multi-loadout and reports the first one's projectile damage and
/// the percentage of damage it returns.
/// </summary>
public class UITooltip_Loadout_Ancients_Presence : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutMulti multiInstance = (LoadoutMulti)LoadoutInstance;

        // Inactive launchers are included, as is one on the multi-loadout's own object. The first
        // launcher found supplies the projectile used for slots 1 and 3.
        LoadoutLauncher[] subgrenades = multiInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        Projectile prefab = (subgrenades.Length == 0) ? null : subgrenades[0].m_ProjectilePrefab;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == prefab)
                    return "---";

                return prefab.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder)
                    return "---";

                // Shows the number of launchers found, for example "3" for three. This is shown
                // even when none have a projectile.
                return subgrenades.Length.ToString();
            case StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == prefab)
                    return "---";

                // The fraction is scaled and rounded to a whole percentage, for example 0.333
                // becomes "33%".
                return (prefab.m_PercentDmgReturned * 100.0f).ToString("F0") + "%";
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
