/*
 * Supplies hull stat text by asking the hull package itself, passing the level recorded by the
 * last UpdateTooltipValues call.
 */
using UnityEngine;


public class UITooltip_Hull : UITooltip
{
    protected override string GetTooltipStatString(ShipUpgradePackage HullInstance, StatFields EnumIndex)
    {
        if (null == HullInstance)
        {
            return null;
        }

        return HullInstance.GetTooltipStatString(EnumIndex, base.GetLevel());
    }
}
