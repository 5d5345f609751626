/*
 * Splits a LoadoutMulti's launcher children into two groups by their ENDTags. A child tagged
 * "burst" supplies the first projectile, and any other launcher child supplies the second. Field 1
 * shows the first projectile's area damage, and fields 2 to 5 show the second projectile's area
 * damage, radius, frequency and lifetime.
 */
using UnityEngine;
public class UITooltip_Loadout_Capacitor_Overcharge : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		Projectile projectile2 = null;
		LoadoutLauncher loadoutLauncher = null;
		// No children means nothing to classify, so every field, base ones included, shows "---".
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform transform in loadoutMulti.transform)
		{
			// Children are checked in order and later matches overwrite earlier ones, so with two
			// "burst" children the last one's projectile is used.
			loadoutLauncher = transform.GetComponent<LoadoutLauncher>();
			if (null != loadoutLauncher)
			{
				ENDTags endTags = transform.GetComponent<ENDTags>();
				if (endTags != null && endTags.IsA("burst"))
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
				else
				{
					projectile2 = loadoutLauncher.m_ProjectilePrefab;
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
			// F0 rounds to a whole number, so 37.6 shows as "38".
			return projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_AreaOfEffectRadius.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
