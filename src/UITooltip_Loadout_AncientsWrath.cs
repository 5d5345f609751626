using UnityEngine;

/// <summary>
/// Shows projectile damage, lifetime, sticky chance, launcher charges and the spawned sticky
/// projectile's area damage in stat slots 1 to 5. Placeholders and missing prefabs show "---".
/// </summary>
public class UITooltip_Loadout_AncientsWrath : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        Projectile prefab = (null == launcherInstance) ? null : launcherInstance.m_ProjectilePrefab;
        // The sticky projectile is reached through the launcher's projectile prefab. It stays null
        // when either is missing, and slot 5 then shows "---".
        Projectile stickyPrefab = (null == prefab) ? null : prefab.m_SpawnStickyProjectile;

        switch (EnumIndex)
        {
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

                // The chance is scaled to a percentage, for example 0.25 becomes "25%".
                return (launcherInstance.m_ProjectilePrefab.m_ChanceToApplySticky * 100.0f).ToString("G4") + "%";
            case StatFields.Text_Stats4:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                // The charge count belongs to the launcher itself, but it is still hidden when the
                // launcher has no projectile prefab.
                return launcherInstance.m_MaxCharges.ToString("F0");
            case StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == stickyPrefab)
                    return "---";

                // "G4" keeps up to four significant digits of the sticky projectile's area energy
                // damage.
                return stickyPrefab.m_AreaOfEffectEnergyDamage.ToString("G4");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
