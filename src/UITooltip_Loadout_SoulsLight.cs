/*
 * Formats the tooltip for a multi-part loadout whose direct child launchers are sorted by the sign
 * of their projectile's damage. A positive-damage launcher gives the Stats1 rate, and a
 * negative-damage one gives the Stats2 rate, shown as a positive number. A loadout with no
 * children shows "---" for every field, and any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_SoulsLight : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectilePrefab = null;
		Projectile projectilePrefab1 = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutLauncher loadoutLauncher1 = null;

		if (loadoutMulti.transform.childCount <= 0) {
			return "---";
		}

		foreach (Transform transforms1 in loadoutMulti.transform)
		{
			LoadoutLauncher component = transforms1.GetComponent<LoadoutLauncher>();
			if (null == component)
			{
				continue;
			}
			Projectile mProjectilePrefab = component.m_ProjectilePrefab;
			if (null != mProjectilePrefab)
			{
				// Zero-damage projectiles fit neither group and are ignored; when several
				// launchers share a sign, the last one visited is used.
				if (mProjectilePrefab.m_EnergyDamage > 0f)
				{
					projectilePrefab1 = mProjectilePrefab;
					loadoutLauncher1 = component;
				}
				else if (mProjectilePrefab.m_EnergyDamage < 0f)
				{
					projectilePrefab = mProjectilePrefab;
					loadoutLauncher = component;
				}
			}
		}
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab1)
				{
					return "---";
				}
				return (projectilePrefab1.m_EnergyDamage / loadoutLauncher1.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab)
				{
					return "---";
				}
				// Negating the damage turns it positive, so -20 over a 4 cooldown gives "5/"
				// followed by the Tooltip_s suffix.
				return (projectilePrefab.m_EnergyDamage * -1f / loadoutLauncher.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
