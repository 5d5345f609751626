/*
 * Fills tooltip stat text for a LoadoutMulti by taking the projectile prefab from its first child
 * that carries a LoadoutLauncher. Field 1 shows that projectile's energy damage, field 2 the
 * number of children, and all other fields go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_Boneshards : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// A direct cast, so a loadout that is not a LoadoutMulti throws instead of returning
		// "---".
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		LoadoutLauncher loadoutLauncher = null;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		// Only the first launcher found is kept, and later launcher children are ignored.
		foreach (Transform transform in loadoutMulti.transform)
		{
			if (null == loadoutLauncher)
			{
				loadoutLauncher = transform.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
		}
		switch (EnumIndex)
		{
        case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// Counts every child transform, launcher or not, so three children give "3".
			return loadoutMulti.transform.childCount.ToString("F0");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
