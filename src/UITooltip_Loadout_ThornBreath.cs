/*
 * Shows the projectile's energy damage as the first tooltip stat for a launcher loadout and leaves
 * every other field to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_ThornBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			// Placeholder loadouts and launchers without a projectile prefab show "---".
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("G4");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
