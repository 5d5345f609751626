/*
 * Builds tooltip stats for a multi-part loadout that holds a cloak child and a warp-drive child.
 * Stat 1 is the warp drive's maximum warp distance and stat 2 the cloak time with the suffix. A
 * loadout with no children shows "---" for every field, and other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Ninvisible : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutMulti LoadoutMultiInstance = (LoadoutMulti)LoadoutInstance;
		
		LoadoutCloak CloakInstance = null;
		LoadoutWarpDrive WarpInstance = null;

		if (LoadoutMultiInstance.transform.childCount <= 0)
		{
			return "---";
		}

		// Any child with a LoadoutCloak becomes the cloak, and any other child replaces the
		// warp-drive reference. The last non-cloak child therefore decides stat 1, and it leaves
		// that reference null if it has no LoadoutWarpDrive.
		foreach (Transform child in LoadoutMultiInstance.transform)
		{
			if(child.GetComponent<LoadoutCloak>() != null)
			{
				CloakInstance = child.GetComponent<LoadoutCloak>();
			}
			else
			{
				WarpInstance = child.GetComponent<LoadoutWarpDrive>();
			}
				
		}

		switch(EnumIndex)
		{ 
        case UITooltip.StatFields.Text_Stats1:
			
			if(LoadoutInstance.m_IsPlaceholder || null == WarpInstance)
			{
				return "---";
			}
			
			return WarpInstance.m_MaxWarpDistance.ToString("F0");
			
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == CloakInstance)
			{
				return "---";
			}
			
			return CloakInstance.m_CloakTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
