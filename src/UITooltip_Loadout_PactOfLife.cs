/*
 * Shows, as Stats1, the static heal amount of a LoadoutHeal that Utilities finds from the
 * loadout's game object. Every other field comes from the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_PactOfLife : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance){
            return null;
        }
        LoadoutHeal componentInChildren = Utilities.GetComponentInChildren<LoadoutHeal>(LoadoutInstance.gameObject,true);
        if(EnumIndex==UITooltip.StatFields.Text_Stats1) 
        {
            // A loadout with no LoadoutHeal, or a placeholder, shows "---".
            if (null == componentInChildren ||  LoadoutInstance.m_IsPlaceholder){
                return "---";
            }
            return componentInChildren.m_StaticHeal.ToString ("F0");
        }
        return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
    }
}
