/*
 * Gathers tooltip stats for a multi-part loadout from two kinds of child. The first child with a
 * LoadoutLauncher supplies a main projectile. The loadout at index 0 of that projectile's
 * Hardpoints supplies a second, area-of-effect projectile. The first LoadoutStatusEffect child
 * with a non-empty originator list supplies a movement-adjust effect. Stats 2 to 4 come from the
 * AoE projectile, stat 5 from the main projectile and stat 6 from the movement effect. Stat 1 and
 * all other fields fall to the base class, and a loadout with no children shows "---" everywhere.
 */
using UnityEngine;

public class UITooltip_Loadout_Mindbreaker : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}


		LoadoutMulti LoadoutMultiInstance = (LoadoutMulti)LoadoutInstance;

		Projectile ProjectileInstance = null;
		Projectile AOEProjectileInstance = null;
		StatusEffectMovementAdjust MovementAdjustInstance = null;

		LoadoutLauncher LauncherInstance = null;
		LoadoutStatusEffect SEInstance = null;

		if (LoadoutMultiInstance.transform.childCount <= 0)
		{
			return "---";
		}


		// Both lookups run in one pass, and each is skipped once its own result is set. A child
		// may supply both the launcher and the status effect.
		foreach (Transform child in LoadoutMultiInstance.transform)
		{
			if(null == LauncherInstance)
			{
				LauncherInstance = child.GetComponent<LoadoutLauncher>();
				if(null != LauncherInstance)
				{
					ProjectileInstance = LauncherInstance.m_ProjectilePrefab;
					
					Hardpoints ProjectileHardpointsInstance = (null != ProjectileInstance) ? ProjectileInstance.GetComponent<Hardpoints>() : null;
					
					if (null != ProjectileHardpointsInstance)
					{
						// The hardpoint loadout is cast to a launcher, and its projectile prefab
						// becomes the AoE projectile read for stats 2 to 4. If the main projectile
						// has no Hardpoints, those stats show "---".
						LoadoutLauncher AOELauncherInstance = (LoadoutLauncher)ProjectileHardpointsInstance.GetPrefabLoadout(0);
						
						//Launcher AOE Instance
						if(null != AOELauncherInstance)
						{
							AOEProjectileInstance = AOELauncherInstance.m_ProjectilePrefab;
						}
					}
				}
			}
			
			// This search keeps going past children that have no LoadoutStatusEffect or have an
			// empty originator array. The first entry of the first non-empty array is cast to
			// StatusEffectMovementAdjust.
			if(null == MovementAdjustInstance)
			{
				SEInstance = child.GetComponent<LoadoutStatusEffect>();
				
				if(null != SEInstance && SEInstance.m_StatusEffectsOriginator != null && SEInstance.m_StatusEffectsOriginator.Length > 0)
				{
					MovementAdjustInstance = (StatusEffectMovementAdjust)SEInstance.m_StatusEffectsOriginator[0];
				}
			}
			
			
		}





		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats2:

			if(LoadoutInstance.m_IsPlaceholder ||  null == AOEProjectileInstance)
			{
				return "---";
			}
			
			return AOEProjectileInstance.m_AreaOfEffectRadius.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:

			if(LoadoutInstance.m_IsPlaceholder ||  null == AOEProjectileInstance)
			{
				return "---";
			}
			
			return AOEProjectileInstance.m_AreaOfEffectEnergyDamage.ToString("F0");
			
		case UITooltip.StatFields.Text_Stats4:

			if(LoadoutInstance.m_IsPlaceholder ||  null == AOEProjectileInstance)
			{
				return "---";
			}
			
			// Frequency is shown on its own here rather than divided into the damage, so a
			// frequency of 2 reads "2" plus the suffix.
			return AOEProjectileInstance.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats5:

			if(LoadoutInstance.m_IsPlaceholder ||  null == ProjectileInstance)
			{
				return "---";
			}
			
			return ProjectileInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats6:

			if(LoadoutInstance.m_IsPlaceholder ||  null == MovementAdjustInstance)
			{
				return "---";
			}

			return (MovementAdjustInstance.m_Duration).ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
