/*
 * Shows the energy damage of a LoadoutLauncher's projectile prefab in field 1, or "---" when the
 * loadout is a placeholder or has no prefab. Every other field goes to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_BoulderBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// G4 keeps fractions, so 12.5 shows as "12.5".
			return projectile.m_EnergyDamage.ToString("G4");
		}
		else
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
