/*
 * Shows the percentage and the duration of the first energy delta adjustment that a status-effect
 * loadout originates; both stats need that effect and show "---" without it.
 */
using UnityEngine;

public class UITooltip_Loadout_DragoonsFocus : UITooltip_Loadout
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
                // An empty originator array gives null; a non-empty array must start with a
                // StatusEffectEnergyDeltaAdjust, because the cast requires it.
                StatusEffectEnergyDeltaAdjust TargetEffect = 
				  (LoadoutSpecificInstance.m_StatusEffectsOriginator.Length == 0 )? null : (StatusEffectEnergyDeltaAdjust)LoadoutSpecificInstance.m_StatusEffectsOriginator[0];
			
                switch( EnumIndex )
			    {
			    case UITooltip.StatFields.Text_Stats1:

			    if( LoadoutInstance.m_IsPlaceholder || (null == TargetEffect) )
				{
					return( "---" );
				}
				// A delta adjust of 0.15 shows as "15%".
				return( (TargetEffect.m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%" );
				
				case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || (null == TargetEffect) )
				{
					return( "---" );
				}
				return( (TargetEffect.m_Duration).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));
			    default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			    }
            }
            else
				return( null );
		}

	}
}
