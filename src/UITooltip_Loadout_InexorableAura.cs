/// <summary>
/// Shows aura stats for a loadout that must be a LoadoutLauncher, or the cast throws. Stat 1
/// negates the area damage and divides it by m_AreaOfEffectFrequency, so -10 with a frequency of
/// 0.5 gives "20/" plus the seconds suffix. Stat 2 is the area radius with no decimals. A missing
/// prefab or a placeholder loadout shows "---".
/// </summary>
public class UITooltip_Loadout_InexorableAura : UITooltip_Loadout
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
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : (LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage * -1 / LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return (null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ? "---" : LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
