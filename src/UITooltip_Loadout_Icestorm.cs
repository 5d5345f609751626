/// <summary>
/// Builds tooltip stat text for a launcher loadout by following a chain: from the launcher to its
/// projectile prefab, then to the sticky projectile that prefab spawns, then to the sticky's first
/// target status effect, which is cast to StatusEffectMovementAdjust and so throws if it is another
/// type. Each link is null-guarded, so a missing piece shows "---" for the stats that need it, and
/// so does a placeholder loadout. Stat 1 is damage per second: damage 30 with a 1.5 cooldown gives
/// "20/" plus the translated seconds suffix. Stats 2 and 4 turn a fraction into a percent, so 0.25
/// shows "25%". A null loadout returns null, and other fields go to the base class.
/// </summary>
public class UITooltip_Loadout_Icestorm : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile ProjectilePrefabInstance = (null != LauncherInstance ? LauncherInstance.m_ProjectilePrefab : null);
        Projectile StickyProjectilePrefabInstance = (null != ProjectilePrefabInstance ? ProjectilePrefabInstance.m_SpawnStickyProjectile : null);
        StatusEffectMovementAdjust MovementStatusInstance = (null != StickyProjectilePrefabInstance && StickyProjectilePrefabInstance.m_TargetStatusEffects.Length > 0 ? (StatusEffectMovementAdjust)StickyProjectilePrefabInstance.m_TargetStatusEffects[0] : null);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance ? "---" : (ProjectilePrefabInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance ? "---" : (ProjectilePrefabInstance.m_ChanceToApplySticky * 100f).ToString("G4") + "%");
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder || null == MovementStatusInstance ? "---" : MovementStatusInstance.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats4:
                return (LoadoutInstance.m_IsPlaceholder || null == MovementStatusInstance ? "---" : (MovementStatusInstance.m_TopSpeedAdjust * 100f).ToString("G4") + "%");
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
