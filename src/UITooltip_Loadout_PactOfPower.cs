/*
 * Puts the static heal value of a LoadoutHeal found under the loadout into Stats1, rounded to a
 * whole number. Other fields go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_PactOfPower : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance)
			return null;
		LoadoutHeal componentInChildren = Utilities.GetComponentInChildren<LoadoutHeal>(LoadoutInstance.gameObject,true);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1) {
			// A missing heal component or a placeholder loadout yields "---".
			if (null == componentInChildren || LoadoutInstance.m_IsPlaceholder) {
				return "---";
			}
			return componentInChildren.m_StaticHeal.ToString ("F0");
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
