/// <summary>
/// Shows two stats for a loadout that must be a LoadoutLauncher, or the cast throws. The first is
/// the maximum of the EnergyPool on its projectile prefab, rounded to a whole number; the second is
/// the loadout's maximum active uses. The pool stat shows "---" when the prefab or pool is missing,
/// while the uses stat only needs the loadout not to be a placeholder.
/// </summary>
public class UItooltip_Loadout_IceWall : UITooltip_Loadout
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
        EnergyPool PoolInstance = null;
        if (null != ProjectilePrefabInstance)
        {
            PoolInstance = ProjectilePrefabInstance.GetComponent<EnergyPool>();
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || PoolInstance == null ? "---" : PoolInstance.m_Max.ToString("F0"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder ? "---" : LoadoutInstance.m_MaxActiveUses.ToString());
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
