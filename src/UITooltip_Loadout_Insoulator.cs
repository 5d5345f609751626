/// <summary>
/// Shows stats for a loadout that must be a LoadoutStatusEffect, or the cast throws. Stat 1 is the
/// duration of the first originator status effect, shown as "---" when the array or its first entry
/// is null. Stat 2 is the loadout cooldown to three significant digits, so 2.456 shows "2.46"
/// before the seconds suffix.
/// </summary>
public class UITooltip_Loadout_Insoulator : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutStatusEffect StatusInstance = (LoadoutStatusEffect)LoadoutInstance;
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || StatusInstance.m_StatusEffectsOriginator == null || null == StatusInstance.m_StatusEffectsOriginator[0] ? "---" : StatusInstance.m_StatusEffectsOriginator[0].m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder ? "---" : LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
