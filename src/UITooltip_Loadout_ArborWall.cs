using UnityEngine;

/// <summary>
/// Reports a launcher projectile's pool size, area damage rates for the projectile, its sticky
/// spawn and a child that deals negative area damage, plus a healing status percentage. Each rate
/// divides damage by the area-effect frequency, and a frequency of zero shows "---" instead of
/// dividing.
/// </summary>
public class UITooltip_Loadout_ArborWall : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        Projectile prefab = (null == launcherInstance) ? null : launcherInstance.m_ProjectilePrefab;
        EnergyPool pool = (null == prefab) ? null : prefab.GetComponent<EnergyPool>();
        Projectile stickyPrefab = (null == prefab) ? null : prefab.m_SpawnStickyProjectile;
        Projectile damagePrefab = null, healingPrefab = null;
        StatusEffectEnergyDeltaAdjust idleHealingDeltaStatus = null;
        Projectile[] projectiles = null;
        if (null != prefab)
        {
            // GetComponentsInChildren includes the prefab's own Projectile and inactive children.
            projectiles = prefab.GetComponentsInChildren<Projectile>(true);
        }
        if (null != projectiles)
        {
            // Any projectile with target status effects becomes the healing one. Otherwise, a
            // negative area damage marks it as the damage one. When several match, the last one
            // wins.
            for (int i = 0; i < projectiles.Length; i++)
            {
                if (projectiles[i].m_TargetStatusEffects.Length > 0)
                {
                    healingPrefab = projectiles[i];
                    // Only the first status effect is read. It is null if that effect is not a
                    // StatusEffectEnergyDeltaAdjust, and slot 5 then shows "---".
                    idleHealingDeltaStatus = healingPrefab.m_TargetStatusEffects[0] as StatusEffectEnergyDeltaAdjust;
                }
                else if (projectiles[i].m_AreaOfEffectEnergyDamage < 0.0f)
                {
                    damagePrefab = projectiles[i];
                }
            }
        }
        
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == pool)
                    return "---";

                return pool.m_Max.ToString("G4");

            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == prefab || 0.0f == prefab.m_AreaOfEffectFrequency)
                    return "---";

                // Uses default formatting, not "G4". For example, damage 10 at frequency 0.5 gives
                // "20", then "/" and the translated "Tooltip_s" text.
                return (prefab.m_AreaOfEffectEnergyDamage / prefab.m_AreaOfEffectFrequency).ToString() + "/"
                    + LocalizationManager.Translate("Tooltip_s");

            case StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == stickyPrefab || 0.0f == stickyPrefab.m_AreaOfEffectFrequency)
                    return "---";

                // Shows the sticky rate in brackets, then " / " and its lifetime. For example,
                // damage 6, frequency 2 and lifetime 5 give "(3/" + suffix + ") / 5" + suffix.
                return "(" + (stickyPrefab.m_AreaOfEffectEnergyDamage / stickyPrefab.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") + ") / " + stickyPrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

            case StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder || null == damagePrefab || 0.0f == damagePrefab.m_AreaOfEffectFrequency)
                    return "---";

                // The damage is negative for this projectile, so it is negated for display. For
                // example, -8 at frequency 0.5 shows "16".
                return ((damagePrefab.m_AreaOfEffectEnergyDamage * -1.0f) / damagePrefab.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");

            case StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == idleHealingDeltaStatus)
                    return "---";

                // The delta adjust is scaled to a percentage, for example 0.15 becomes "15%".
                return (idleHealingDeltaStatus.m_DeltaAdjust * 100.0f).ToString("G4") + "%";
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
