/*
 * Reads tooltip stats from a multi loadout. Its first child that carries a launcher fires a row
 * projectile, and that projectile prefab in turn holds a launcher for an explosion projectile.
 * Stat 1 shows the row projectile's damage and stat 2 the explosion's area damage, each with no
 * decimals.
 */
using UnityEngine;

public class UITooltip_Loadout_IronFist : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutMulti MultiInstance = (LoadoutMulti)LoadoutInstance;

        Projectile RowProj = null;
        Projectile ExplosionProj = null;
        LoadoutLauncher LauncherInstance = null;
        LoadoutLauncher ExplosionLauncher = null;

        // A multi loadout with no children returns "---" for every field, including those the base
        // class would otherwise handle.
        if (MultiInstance.transform.childCount <= 0)
        {
            return "---";
        }

        foreach (Transform T in MultiInstance.transform)
        {
            // we only count on having one launcher for this displayer
            if (null != LauncherInstance)
            {
                continue;
            }

            LauncherInstance = T.GetComponent<LoadoutLauncher>();

            if (null == LauncherInstance)
            {
                continue;
            }

            RowProj = LauncherInstance.m_ProjectilePrefab;
            if (RowProj != null)
            {
                // The explosion launcher is looked up under the row prefab; if none is returned,
                // stat 2 falls back to "---".
                ExplosionLauncher = Utilities.GetComponentInChildren<LoadoutLauncher>(RowProj.gameObject, true);
                if (ExplosionLauncher)
                {
                    ExplosionProj = ExplosionLauncher.m_ProjectilePrefab;
                }
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == RowProj ? "---" : RowProj.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder || null == ExplosionProj ? "---" : ExplosionProj.m_AreaOfEffectEnergyDamage.ToString("F0"));
            default:
                return base.GetTooltipStatString(MultiInstance, EnumIndex);
        }
    }
}
