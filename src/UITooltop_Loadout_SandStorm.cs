/*
 * Reads the projectile prefab of a launcher loadout. Stat one is area damage divided by area
 * frequency per second, stat two the area radius and stat three the lifetime in seconds, all
 * rounded to whole numbers. Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltop_Loadout_SandStorm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		// The cast requires the loadout itself to be a launcher.
		LoadoutLauncher LoadoutInstanceLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile ProjectilePrefab = LoadoutInstanceLauncher.m_ProjectilePrefab;
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			// A zero area frequency shows "---" instead of dividing. Otherwise, damage 30 with
			// frequency 0.5 gives "60/" followed by the seconds suffix.
			return ( null == ProjectilePrefab || !( ProjectilePrefab.m_AreaOfEffectFrequency != 0 ) || LoadoutInstance.m_IsPlaceholder ) ? "---" : ( ProjectilePrefab.m_AreaOfEffectEnergyDamage / ProjectilePrefab.m_AreaOfEffectFrequency ).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
			
		case StatFields.Text_Stats2:
			return ( null == ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) ? "---" : ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			
		case StatFields.Text_Stats3:
			return ( null == ProjectilePrefab || LoadoutInstance.m_IsPlaceholder ) ? "---" : ProjectilePrefab.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
				
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}	
	}
}
