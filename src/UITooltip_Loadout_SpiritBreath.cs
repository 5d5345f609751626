/*
 * Reports the damage of a multi loadout's damaging projectile and the size of its other
 * projectile's non-positive energy damage. It scans the LoadoutMulti's children and sorts each
 * launcher that has a projectile prefab by its damage: above zero goes to the first slot, anything
 * else to the second. Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_SpiritBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutLauncher loadoutLauncher2 = null;
		Projectile projectile = null;
		Projectile projectile2 = null;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			// Assignment stops once both slots are filled. Until then, a later launcher of the
			// same kind replaces the earlier one.
			if (null == loadoutLauncher || null == loadoutLauncher2)
			{
				LoadoutLauncher component = item.GetComponent<LoadoutLauncher>();
				if (!(null != component) || !(null != component.m_ProjectilePrefab))
				{
					continue;
				}
				if (component.m_ProjectilePrefab.m_EnergyDamage > 0f)
				{
					loadoutLauncher = component;
					projectile = component.m_ProjectilePrefab;
				}
				else
				{
					loadoutLauncher2 = component;
					projectile2 = component.m_ProjectilePrefab;
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile2))
			{
				return "---";
			}
			// The value is negated for display, so -40 shows as "40".
			return (-1f * projectile2.m_EnergyDamage).ToString("F0");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
