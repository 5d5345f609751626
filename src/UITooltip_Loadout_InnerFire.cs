/// <summary>
/// Builds tooltip text for a launcher loadout from its projectile prefab and from the sticky
/// projectile that prefab spawns; each step is null-guarded, so a missing piece shows "---". Stat 1
/// is hit damage divided by the loadout cooldown, and stat 2 is the sticky's area damage divided by
/// its area frequency. Both are shown as a per-second rate, so 12 over 0.5 gives "24/" plus the
/// translated seconds suffix. Stat 3 is the sticky's lifetime in seconds. A null loadout returns
/// null, and other fields fall to the base class.
/// </summary>
public class UITooltip_Loadout_InnerFire : UITooltip_Loadout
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

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance ? "---" : (ProjectilePrefabInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder || null == StickyProjectilePrefabInstance ? "---" : (StickyProjectilePrefabInstance.m_AreaOfEffectEnergyDamage / StickyProjectilePrefabInstance.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder || null == StickyProjectilePrefabInstance ? "---" : StickyProjectilePrefabInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
