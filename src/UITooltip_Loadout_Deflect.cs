/*
 * Shows the energy delta adjustment of a status-effect loadout's first originator effect as a
 * whole percentage.
 */
using UnityEngine;

public class UITooltip_Loadout_Deflect : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutStatusEffect LoadoutSpecificInstance = (LoadoutStatusEffect)LoadoutInstance;
            if (LoadoutSpecificInstance != null)
            {
                // An empty originator array gives null and the stat shows "---"; a non-empty array
                // must start with a StatusEffectEnergyDeltaAdjust, because the cast requires it.
                StatusEffectEnergyDeltaAdjust TargetEffect = 
				  (LoadoutSpecificInstance.m_StatusEffectsOriginator.Length == 0 )? null : (StatusEffectEnergyDeltaAdjust)LoadoutSpecificInstance.m_StatusEffectsOriginator[0];
			
                switch( EnumIndex )
			    {
			    case UITooltip.StatFields.Text_Stats1:

			    if( LoadoutInstance.m_IsPlaceholder || (null == TargetEffect) )
				{
					return( "---" );
				}
				// A delta adjust of 0.25 becomes 25 and shows as "25%".
				return( (TargetEffect.m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%");

			    default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			    }
            }
            else
				return( null );
		}

	}
}
