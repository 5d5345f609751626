/*
 * Builds tooltip stats for a multi-part loadout from the projectile prefab of its first child that
 * carries a LoadoutLauncher. Stat 1 is that projectile's energy damage, stat 2 its lifetime and
 * stat 3 the number of child transforms. A loadout with no children shows "---" for every field,
 * including ones the base class would handle. A placeholder or a missing launcher also shows
 * "---", and other fields go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_ManaBolt : UITooltip_Loadout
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


		// Once LauncherInstance is set, later children are skipped, so reordering the children can
		// change which projectile is shown. A child without a LoadoutLauncher leaves the search
		// running.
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
			
			// Counts every child transform, with or without a launcher; three children give "3".
			return LoadoutMultiInstance.transform.childCount.ToString("G4");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
