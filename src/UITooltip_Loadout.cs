/*
 * Adds the stat text shared by all loadout tooltips: cooldown and energy cost, or "---" for
 * placeholders. Every other index falls through to the base class, which returns empty text.
 */
using UnityEngine;

public class UITooltip_Loadout : UITooltip
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Text_Stats4 and Text_StatsCooldown both show the cooldown, and Text_StatsEnergy and
        // Text_StatsMana both show energy cost per shot. Subclasses that handle Text_Stats4
        // themselves take precedence over this.
        switch (EnumIndex)
        {
            case StatFields.Text_Stats4:
            case StatFields.Text_StatsCooldown:
                if (LoadoutInstance.m_IsPlaceholder)
                    return "---";

                // "G4" keeps at most four significant digits, so a cooldown of 1.23456 becomes
                // "1.235" before the translated "Tooltip_s" suffix is added.
                return LoadoutInstance.m_Cooldown.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case StatFields.Text_StatsEnergy:
            case StatFields.Text_StatsMana:
                if (LoadoutInstance.m_IsPlaceholder)
                    return "---";

                // "F0" rounds to a whole number, for example 20.6 becomes "21".
                return LoadoutInstance.m_EnergyCostPerShot.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
