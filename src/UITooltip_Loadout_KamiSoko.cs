/// <summary>
/// Shows one stat for a launcher loadout: the maximum of the EnergyPool component on its projectile
/// prefab, rounded to a whole number. If the prefab or that component is missing, or the loadout is
/// a placeholder, it shows "---". Every other field goes to the base class, and a null loadout
/// returns null.
/// </summary>
public class UITooltip_Loadout_KamiSoko : UITooltip_Loadout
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
        EnergyPool PoolInstance = (null != ProjectilePrefabInstance ? ProjectilePrefabInstance.GetComponent<EnergyPool>() : null);
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (null == PoolInstance || LoadoutInstance.m_IsPlaceholder ? "---" : PoolInstance.m_Max.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
