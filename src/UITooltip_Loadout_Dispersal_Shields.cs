/*
 * Formats the duration, the cooldown and the inverted delta adjustment of a status-effect loadout.
 * Stats1 and Stats5 first check the originator array and its first entry, then call
 * CheckReferences to store that entry in a field before reading it. This way the field holds the
 * effect of the loadout passed in the current call. Stats2 reads the loadout's own cooldown with
 * three significant digits.
 */
using UnityEngine;

public class UITooltip_Loadout_Dispersal_Shields : UITooltip_Loadout
{
    /// <summary>
    /// This field is shared between calls and overwritten by each CheckReferences call, so it must
    /// be refreshed before every read.
    /// </summary>
    private StatusEffectEnergyDeltaAdjust m_TargetEffectSpecific = null;
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutStatusEffect LoadoutSpecificInstance = (LoadoutStatusEffect)LoadoutInstance;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:

			if( LoadoutInstance.m_IsPlaceholder || (LoadoutSpecificInstance.m_StatusEffectsOriginator == null) || 
				(null == LoadoutSpecificInstance.m_StatusEffectsOriginator[0]) )
				{
					return( "---" );
				}
				CheckReferences( LoadoutSpecificInstance );
                if (null != m_TargetEffectSpecific)
                {
                    return (m_TargetEffectSpecific.m_Duration).ToString("G4") + LocalizationManager.Translate("Tooltip_s", null);
                }
                return string.Empty;

			case UITooltip.StatFields.Text_Stats2:

				if( LoadoutInstance.m_IsPlaceholder )
				{
					return( "---" );
				}
				return( (LoadoutInstance.m_Cooldown).ToString( "G3" ) + LocalizationManager.Translate("Tooltip_s", null));
			case UITooltip.StatFields.Text_Stats5:

			if( LoadoutInstance.m_IsPlaceholder || (LoadoutSpecificInstance.m_StatusEffectsOriginator == null) || 
				(null == LoadoutSpecificInstance.m_StatusEffectsOriginator[0]) )
				{
					return( "---" );
				}
				CheckReferences( LoadoutSpecificInstance );
                if (null != m_TargetEffectSpecific)
                {
                    // The sign is flipped: a delta adjust of -0.3 shows as "30%".
                    return (m_TargetEffectSpecific.m_DeltaAdjust * -100.0f).ToString("F0") + "%";
                }
                return string.Empty;
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
		
	}
	/// <summary>
	/// Casts the first originator effect and stores it; the entry must be a
	/// StatusEffectEnergyDeltaAdjust.
	/// </summary>
	private void CheckReferences( LoadoutStatusEffect LoadoutSpecificInstance )
	{
		m_TargetEffectSpecific = (StatusEffectEnergyDeltaAdjust)LoadoutSpecificInstance.m_StatusEffectsOriginator[0];
		return;
	}
}
