/*
 * Shows the launcher projectile's energy damage and a heal percentage taken from the LoadoutMulti
 * set as the launcher's FireOnOthersDeath loadout; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BattleChop : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// When LoadoutToFire is set, the cast requires it to be a LoadoutMulti.
		LoadoutMulti loadoutMulti = ((!(null != loadoutLauncher && null != loadoutLauncher.m_FireOnOthersDeath.LoadoutToFire)) ? null : ((LoadoutMulti)loadoutLauncher.m_FireOnOthersDeath.LoadoutToFire));
		LoadoutHeal loadoutHeal = null;
		float healPercent = 0f;
		if (null != loadoutMulti)
		{
			foreach (Transform item in loadoutMulti.transform)
			{
				if (null == loadoutHeal)
				{
					loadoutHeal = item.GetComponent<LoadoutHeal>();
					if (null != loadoutHeal)
					{
						// Only the first child carrying a LoadoutHeal counts; a fraction of 0.25
						// becomes 25.
						healPercent = loadoutHeal.m_PercentageHeal * 100f;
					}
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("G4");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// With no heal child found the value stays 0 and shows "0%", not "---".
			return healPercent.ToString("G4") + "%";
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
