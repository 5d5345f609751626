/// <summary>
/// Shows stats for a loadout that must be a LoadoutLauncher, or the cast throws. Every stat
/// requires the projectile prefab to be set and the loadout not to be a placeholder. Stats 1 to 3
/// come from the prefab: damage and magnetize distance rounded to whole numbers, and lifetime to
/// four significant digits with the seconds suffix. Stat 4 is the launcher's maximum charges
/// formatted with "F0", so 3 shows "3".
/// </summary>
public class UITooltip_Loadout_Livingflame : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_MagnetizeDistance.ToString("F0"));
            case StatFields.Text_Stats4:
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_MaxCharges.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
