/// <summary>
/// Splits the stats across the first two launchers found on or under the loadout, inactive ones
/// included, in the order the search returns them. The second launcher gives stat 1, its area
/// damage divided by its area frequency as a per-second rate, and stat 2, its projectile lifetime;
/// a zero frequency shows "---" instead of dividing. The first launcher gives stat 3, its area
/// damage. The placeholder checks use each launcher's own flag, not the loadout's, and with fewer
/// than two launchers stats 1 and 2 show "---".
/// </summary>
public class UITooltip_Loadout_Lavaburst : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutLauncher[] LoadoutInstances = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher PrimaryLauncherInstance = (LoadoutInstances.Length == 0 ? null : LoadoutInstances[0]);
        LoadoutLauncher SecondaryLauncherInstance = (LoadoutInstances.Length <= 1 ? null : LoadoutInstances[1]);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return ((null == SecondaryLauncherInstance || SecondaryLauncherInstance.m_IsPlaceholder || null == SecondaryLauncherInstance.m_ProjectilePrefab) || SecondaryLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency == 0f ? "---" : (SecondaryLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage / SecondaryLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return ((null == SecondaryLauncherInstance || SecondaryLauncherInstance.m_IsPlaceholder || null == SecondaryLauncherInstance.m_ProjectilePrefab) ? "---" : SecondaryLauncherInstance.m_ProjectilePrefab.m_Lifetime.ToString("F0"));
            case StatFields.Text_Stats3:
                return ((null == PrimaryLauncherInstance || PrimaryLauncherInstance.m_IsPlaceholder || null == PrimaryLauncherInstance.m_ProjectilePrefab) ? "---" : PrimaryLauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
