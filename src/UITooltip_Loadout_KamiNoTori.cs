/// <summary>
/// Shows the damage and lifetime of the projectile prefab fired by a loadout that must be a
/// LoadoutLauncher, or the cast throws. Damage is rounded to a whole number, while lifetime keeps
/// up to four significant digits, so 2.75 shows "2.75" before the seconds suffix. A placeholder
/// loadout or a missing prefab shows "---".
/// </summary>
public class UITooltip_Loadout_KamiNoTori : UITooltip_Loadout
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
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (null == ProjectilePrefabInstance || LoadoutInstance.m_IsPlaceholder? "---" : ProjectilePrefabInstance.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                return (null == ProjectilePrefabInstance || LoadoutInstance.m_IsPlaceholder ? "---" : ProjectilePrefabInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
