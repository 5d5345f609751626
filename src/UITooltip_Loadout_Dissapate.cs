/*
 * Shows the warp distance and the cloak time of a multi-loadout built from a cloak module and a
 * warp drive module. Its children are scanned once. A loadout with no children shows "---" for
 * every field, including the base-class fields.
 */
using UnityEngine;

public class UITooltip_Loadout_Dissapate : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutMulti Dissapate = (LoadoutMulti)LoadoutInstance; 
			
            LoadoutCloak Cloaking = null;
            LoadoutWarpDrive WarpDrive = null;
            if (Dissapate.transform.childCount > 0)
            {
                // A child with a LoadoutCloak sets Cloaking; any other child is read as the warp
                // drive, so the last non-cloak child decides WarpDrive.
                foreach (Transform module in Dissapate.transform)
                {
                    if (module.GetComponent<LoadoutCloak>() != null)
                    {
                        Cloaking = module.GetComponent<LoadoutCloak>();
                    }
                    else
                    {
                        WarpDrive = module.GetComponent<LoadoutWarpDrive>();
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
				if( LoadoutInstance.m_IsPlaceholder || (null == WarpDrive ))
				{
					return( "---" );
				}
                return (WarpDrive.m_MaxWarpDistance).ToString("F0");

            case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || (null == Cloaking ) )
				{
					return( "---" );
				}
				// G4 keeps up to four significant digits, so a cloak time of 12.5 stays "12.5"
				// before the suffix.
				return( (Cloaking.m_CloakTime).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null ) );
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
