/*
 * Describes a launcher whose projectile carries its own Hardpoints, where the first prefab loadout
 * on those hardpoints is an inner launcher. Most fields read the inner launcher's projectile, but
 * fields 2 and 4 read the outer launcher. Field 1 turns inner damage and cooldown into a rate,
 * fields 3 and 5 read the inner projectile's BoxCollider size, and field 6 reports the
 * damage-over-time total of the inner projectile's sticky spawn.
 */
using UnityEngine;
public class UITooltip_Loadout_CLaW : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		LoadoutLauncher loadoutLauncher2 = null;
		if (null != loadoutLauncher.m_ProjectilePrefab)
		{
			Hardpoints component = loadoutLauncher.m_ProjectilePrefab.GetComponent<Hardpoints>();
			if (null != component)
			{
				loadoutLauncher2 = (LoadoutLauncher)component.GetPrefabLoadout(0);
			}
		}
		// Returned before the switch, so without an inner launcher every field, including those
		// the base would fill, shows "---".
		if (null == loadoutLauncher2)
		{
			return "---";
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher2.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			float num = 0f;
			// A cooldown of zero or less leaves the rate at 0 instead of dividing by zero. For
			// example, 20 damage with a 0.5 cooldown gives 20 × 2 = "40".
			if (loadoutLauncher2.m_Cooldown > 0f)
			{
				num = loadoutLauncher2.m_ProjectilePrefab.m_EnergyDamage * (1f / loadoutLauncher2.m_Cooldown);
			}
			return num.ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats2:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats3:
			if (!(null != loadoutLauncher2.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == loadoutLauncher2.m_ProjectilePrefab.GetComponent<BoxCollider>())
			{
				return "---";
			}
			BoxCollider component2 = loadoutLauncher2.m_ProjectilePrefab.GetComponent<BoxCollider>();
			Vector3 size = component2.size;
			// Size on the x axis, rounded to a whole number.
			return size.x.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The gate checks the outer projectile prefab, but the value shown is the outer
			// launcher's charge count.
			return loadoutLauncher.m_MaxCharges.ToString("F0");
		case UITooltip.StatFields.Text_Stats5:
			if (!(null != loadoutLauncher2.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == loadoutLauncher2.m_ProjectilePrefab.GetComponent<BoxCollider>())
			{
				return "---";
			}
			BoxCollider component3 = loadoutLauncher2.m_ProjectilePrefab.GetComponent<BoxCollider>();
			Vector3 size2 = component3.size;
			// One decimal place, so a y size of 1.46 shows as "1.5".
			return size2.y.ToString("F1");
		case UITooltip.StatFields.Text_Stats6:
			if (!(null != loadoutLauncher2.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == loadoutLauncher2.m_ProjectilePrefab.GetComponent<BoxCollider>() || null == loadoutLauncher2.m_ProjectilePrefab.m_SpawnStickyProjectile)
			{
				return "---";
			}
			// The value comes from CalculateDoTTotalDamage on the sticky projectile and is
			// formatted as a whole number followed by "/" and the translated Tooltip_s text.
			return loadoutLauncher2.m_ProjectilePrefab.m_SpawnStickyProjectile.CalculateDoTTotalDamage().ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
