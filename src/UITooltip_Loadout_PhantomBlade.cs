/*
 * Treats the loadout as a LoadoutLauncher and shows its projectile's damage and the share of
 * damage returned. Other fields use the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_PhantomBlade : UITooltip_Loadout
{
	protected override string GetTooltipStatString (Loadout LoadoutInstance, UITooltip.StatFields EnumIndex){
		if (null == LoadoutInstance){
			return null;
		}
		LoadoutLauncher lpLoadoutGun = (LoadoutLauncher) LoadoutInstance;
		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			return lpLoadoutGun.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if(null == lpLoadoutGun.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) return "---";
			// The fraction is scaled to a percent and rounded, e.g. 0.333 gives "33%".
			return (lpLoadoutGun.m_ProjectilePrefab.m_PercentDmgReturned * 100f).ToString("F0") + "%";
		}
		return base.GetTooltipStatString (LoadoutInstance, EnumIndex);
	}
}
