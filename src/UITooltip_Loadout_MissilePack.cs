/*
 * Builds tooltip stats for a multi-part loadout from the projectile prefab of its first child
 * carrying a LoadoutLauncher. Stat 1 is energy damage and stat 2 lifetime. Stat 3 is the number of
 * child transforms, and stat 4 the damage-over-lifetime scale as a percentage. A loadout with no
 * children shows "---" for every field. A placeholder or a missing launcher also shows "---", and
 * other fields use the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_MissilePack : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutMulti LoadoutMultiInstance = (LoadoutMulti)LoadoutInstance;
		
		Projectile ProjectileInstance = null;
		LoadoutLauncher LauncherInstance = null;
		
		if (LoadoutMultiInstance.transform.childCount <= 0)
		{
			return "---";
		}


		// Once a launcher is found, later children are skipped; children without one leave the
		// search running.
		foreach (Transform child in LoadoutMultiInstance.transform)
		{
			if(null == LauncherInstance)
			{
				LauncherInstance = child.GetComponent<LoadoutLauncher>();
				if(null != LauncherInstance)
				{
					ProjectileInstance = LauncherInstance.m_ProjectilePrefab;
					
				}
			}
			
		}
		
		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return ProjectileInstance.m_EnergyDamage.ToString("F0");
			
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return ProjectileInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			
		case UITooltip.StatFields.Text_Stats3:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			// Counts every child transform, whether or not it holds a launcher.
			return LoadoutMultiInstance.transform.childCount.ToString("G4");
			
		case UITooltip.StatFields.Text_Stats4:

			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			// A scale of 0.5 becomes "50%".
			return (ProjectileInstance.m_ScaleDamageOverLifetime * 100).ToString("G4") + "%";
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
