/*
 * Shows the area radius and area damage of a second-stage projectile reached from a multi
 * loadout's first launcher child. From that launcher's projectile prefab it reads Hardpoints,
 * casts the first loadout prefab there to LoadoutLauncher, and takes that launcher's projectile.
 * The child scan also keeps the first StatusEffectMovementAdjust from a LoadoutStatusEffect child.
 * Text_Stats1 and other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Supernova : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		// With no children every field shows "---", base-class ones included.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			// Only the first child with a launcher is followed, even if its chain ends in null.
			if (null == loadoutLauncher)
			{
				loadoutLauncher = item.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					Projectile projectilePrefab = loadoutLauncher.m_ProjectilePrefab;
					if (null != projectilePrefab)
					{
						Hardpoints component = projectilePrefab.GetComponent<Hardpoints>();
						if (null != component)
						{
							LoadoutLauncher loadoutLauncher2 = (LoadoutLauncher)component.m_LoadoutPrefabs[0];
							if (null != loadoutLauncher2)
							{
								projectile = loadoutLauncher2.m_ProjectilePrefab;
							}
						}
					}
				}
			}
			if (!(null == statusEffectMovementAdjust))
			{
				continue;
			}
			loadoutStatusEffect = item.GetComponent<LoadoutStatusEffect>();
			if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length != 0)
			{
				statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
			}
		}
		switch (EnumIndex)
		{
		// Both fields read the second-stage projectile, not the launcher's own projectile.
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
