/*
 * Shows the vorpal line duration and the attack buff of a multi-loadout whose children hold a
 * LoadoutVorpalLine and a status-effect buff. Null input returns null. A placeholder or a loadout
 * without children shows "---" for every field, and the placeholder test runs before any child is
 * inspected.
 */
using UnityEngine;

public class UITooltip_Loadout_DiveofDevastation : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance )
		{
			return(null);
		}
		else if(LoadoutInstance.m_IsPlaceholder)
		{
			return("---");
		}
		else{
			LoadoutMulti Sword = (LoadoutMulti)LoadoutInstance;
			LoadoutVorpalLine VorpalLine = null;
			LoadoutStatusEffect DamageBuff = null;
			StatusEffectEnergyDeltaAdjust AttackBuff = null;
			if (Sword.transform.childCount > 0)
			{
				// Children without a vorpal line are read as the buff. A buff with an empty
				// originator array leaves AttackBuff unset, and otherwise its first originator
				// must be a StatusEffectEnergyDeltaAdjust.
				foreach (Transform module in Sword.transform)
				{
					if (module.GetComponent<LoadoutVorpalLine>() != null)
					{
						VorpalLine = module.GetComponent<LoadoutVorpalLine>();
					}
					else
					{
						DamageBuff = module.GetComponent<LoadoutStatusEffect>();
                        if (null != DamageBuff && DamageBuff.m_StatusEffectsOriginator.Length != 0)
                        {
                            AttackBuff = (StatusEffectEnergyDeltaAdjust)DamageBuff.m_StatusEffectsOriginator[0];
                        }
					}
				}
			}
			else
			{
				return "---";
			}
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:				
				if( (null == VorpalLine ) )
				{
					return( "---" );
				}
				return( VorpalLine.m_Duration.ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));
			case UITooltip.StatFields.Text_Stats2:						
				if( (null == AttackBuff ) )
				{
					return( "---" );
				}
				// The percentage is negated: a delta adjust of -0.2 shows as "20%".
				return( (-1*AttackBuff.m_DeltaAdjust * 100.0f).ToString( "F0" ) + "%");

			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
