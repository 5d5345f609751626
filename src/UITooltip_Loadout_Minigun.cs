/*
 * Shows the energy damage of the projectile on a loadout's first launcher as stat 1, and the
 * loadout's fire rate as stat 2. Other fields are left to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_Minigun : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		// Searches the loadout object and all its descendants, inactive ones included, and takes
		// the first launcher found. This works whether the loadout is itself a launcher or only
		// holds one.
		LoadoutLauncher[]		LaunchersInstance	= LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher			LauncherInstance	= LaunchersInstance.Length > 0 ? LaunchersInstance[ 0 ] : null;
	
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(null == ProjectileInstance || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return ProjectileInstance.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			
			// The epsilon check stops the rate from dividing by zero or by a near-zero cooldown. A
			// cooldown of 0.25 gives 1 / 0.25 = "4/" plus the suffix.
			if(LoadoutInstance.m_Cooldown <= Mathf.Epsilon || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return (1.0f / LoadoutInstance.m_Cooldown).ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
