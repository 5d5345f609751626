/// <summary>
/// Reads stats from the launchers and vorpal lines found on or under the loadout, inactive ones
/// included, using only the first of each in the order the search returns them. This means the
/// loadout itself can be any Loadout type. An empty search leaves the projectile or vorpal line
/// null, which shows "---", as does a placeholder loadout. Stats 1 and 2 are the first launcher's
/// projectile damage and lifetime; stats 3 and 4 are the vorpal line's temporary top speed and its
/// duration in seconds. A null loadout returns null.
/// </summary>
public class UITooltip_Loadout_Kickstart : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutLauncher[] LoadoutInstances = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutVorpalLine[] VorpalInstances = LoadoutInstance.GetComponentsInChildren<LoadoutVorpalLine>(true);
        Projectile ProjectilePrefabInstance = (LoadoutInstances.Length == 0 ? null : LoadoutInstances[0].m_ProjectilePrefab);
        LoadoutVorpalLine VorpalInstance = (VorpalInstances.Length == 0 ? null : VorpalInstances[0]);

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (null == ProjectilePrefabInstance || LoadoutInstance.m_IsPlaceholder ? "---" : ProjectilePrefabInstance.m_EnergyDamage.ToString("F0"));
            case StatFields.Text_Stats2:
                return (null == ProjectilePrefabInstance || LoadoutInstance.m_IsPlaceholder ? "---" : ProjectilePrefabInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder || null == VorpalInstance ? "---" : VorpalInstance.m_TempMaxSpeed.ToString("F0"));
            case StatFields.Text_Stats4:
                return (LoadoutInstance.m_IsPlaceholder || null == VorpalInstance ? "---" : VorpalInstance.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
