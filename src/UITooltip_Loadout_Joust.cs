/// <summary>
/// Shows stats from the LoadoutVorpalLine that Utilities.GetComponentInChildren returns for the
/// loadout's object, so the loadout itself need not be that type. Stat 1 is its temporary top speed
/// with no decimals, stat 2 its duration in seconds and stat 3 the damage of its projectile prefab.
/// A placeholder loadout or any missing piece shows "---".
/// </summary>
public class UITooltip_Loadout_Joust : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutVorpalLine VorpalInstance = Utilities.GetComponentInChildren<LoadoutVorpalLine>(LoadoutInstance.gameObject, true);
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == VorpalInstance ? "---" : VorpalInstance.m_TempMaxSpeed.ToString("F0"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder || null == VorpalInstance ? "---" : VorpalInstance.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder || null == VorpalInstance || null == VorpalInstance.m_ProjectilePrefab ? "---" : VorpalInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
