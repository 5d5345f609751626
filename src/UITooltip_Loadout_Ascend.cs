using UnityEngine;

/// <summary>
/// Reads the second target status effect of a launcher's projectile and shows its duration and its
/// energy delta as a percentage.
/// </summary>
public class UITooltip_Loadout_Ascend : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        Projectile prefab = (null == launcherInstance) ? null : launcherInstance.m_ProjectilePrefab;
        // The prefab must have at least two target status effects, and the second must be a
        // StatusEffectEnergyDeltaAdjust, because the direct cast throws for any other type.
        StatusEffectEnergyDeltaAdjust idleAdjust = (null == prefab) ? null : (StatusEffectEnergyDeltaAdjust)prefab.m_TargetStatusEffects[1];

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == idleAdjust)
                    return "---";

                return idleAdjust.m_Duration.ToString("G4");
            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == idleAdjust)
                    return "---";

                // The delta is negated and scaled, so -0.3 is shown as "30%".
                return (idleAdjust.m_DeltaAdjust * -100.0f).ToString("G4") + "%";
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
