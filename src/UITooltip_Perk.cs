/*
 * Shows a perk's cooldown in seconds for the energy stat field and defers every other field to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Perk : UITooltip
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		switch(EnumIndex)
		{
		case StatFields.Text_StatsEnergy:
			// "G3" keeps three significant digits, so a cooldown of 12.345 shows as "12.3",
			// followed by the translated seconds suffix.
			return LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s");
			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
