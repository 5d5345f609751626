/*
 * Shows only the launcher projectile's energy damage, to four significant digits, in the first
 * stat field; every other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_BattleThrow : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		UITooltip.StatFields enumIndex = EnumIndex;
		if (enumIndex == UITooltip.StatFields.Text_Stats1)
		{
			// A placeholder or a launcher without a projectile shows "---".
			if (!LoadoutInstance.m_IsPlaceholder && null != projectile)
			{
				return projectile.m_EnergyDamage.ToString("G4");
			}
			return "---";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
