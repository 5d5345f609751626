/*
 * Shows the damage and lifetime of a launcher's projectile, and the damage of a second-stage
 * projectile reached through a chain of prefabs. The chain goes from the projectile to its sticky
 * spawn projectile, then to that object's LoadoutLauncher, that launcher's projectile, its
 * Hardpoints, and the first loadout prefab there, whose projectile is the second stage. A null
 * link anywhere leaves the second stage null, and its field shows "---".
 */
using UnityEngine;
public class UITooltip_Loadout_SpiritAttack : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		Projectile projectile2 = null;
		if (projectile != null)
		{
			Projectile spawnStickyProjectile = projectile.m_SpawnStickyProjectile;
			if (spawnStickyProjectile != null)
			{
				LoadoutLauncher component = spawnStickyProjectile.GetComponent<LoadoutLauncher>();
				if (component != null)
				{
					Projectile projectilePrefab = component.m_ProjectilePrefab;
					if (projectilePrefab != null)
					{
						Hardpoints component2 = projectilePrefab.GetComponent<Hardpoints>();
						if (component2 != null && component2.m_LoadoutPrefabs.Length != 0)
						{
							LoadoutLauncher loadoutLauncher2 = (LoadoutLauncher)component2.m_LoadoutPrefabs[0];
							if (loadoutLauncher2 != null)
							{
								projectile2 = loadoutLauncher2.m_ProjectilePrefab;
							}
						}
					}
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Lifetime is formatted with F0, so 2.6 shows as "3" followed by the translated
			// seconds suffix.
			return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (null == projectile2 || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile2.m_EnergyDamage.ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
