using UnityEngine;

/// <summary>
/// Finds a projectile among a multi-loadout's child launchers and reports its energy pool maximum,
/// along with the damage of the first projectile its hardpoints would fire.
/// </summary>
public class UITooltip_Loadout_Ambush : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // A direct cast: the loadout must be a LoadoutMulti.
        LoadoutMulti multiInstance = (LoadoutMulti)LoadoutInstance;

        Projectile prefab = null, InitialProjectilePrefab = null;
        EnergyPool poolPrefab = null;
        Hardpoints hardpointsPrefab = null;

        // Only direct children are scanned, and each match overwrites the last, so the last child
        // launcher with a projectile prefab is used.
        foreach (Transform child in multiInstance.transform)
        {
            LoadoutLauncher loadoutlauncher = child.GetComponent<LoadoutLauncher>();

            if (loadoutlauncher != null && loadoutlauncher.m_ProjectilePrefab != null)
            {
                prefab = loadoutlauncher.m_ProjectilePrefab;
            }
        }

        if (prefab != null)
        {
            poolPrefab = prefab.GetComponent<EnergyPool>();
            hardpointsPrefab = prefab.GetComponent<Hardpoints>();

            if (hardpointsPrefab != null && hardpointsPrefab.m_LoadoutPrefabs.Length > 0)
            {
                // Only the first hardpoint loadout prefab is read, and it is cast directly to
                // LoadoutLauncher.
                LoadoutLauncher loadoutlauncher = (LoadoutLauncher)hardpointsPrefab.m_LoadoutPrefabs[0];

                if (loadoutlauncher != null)
                {
                    InitialProjectilePrefab = loadoutlauncher.m_ProjectilePrefab;
                }
            }
        }

        switch (EnumIndex)
        {
            // These two cases check only for missing components and do not consult
            // m_IsPlaceholder.
            case StatFields.Text_Stats3:
                if (null == InitialProjectilePrefab)
                    return "---";

                return InitialProjectilePrefab.m_EnergyDamage.ToString("F0");
            case StatFields.Text_Stats4:
                if (null == poolPrefab)
                    return "---";

                return poolPrefab.m_Max.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
