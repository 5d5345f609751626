/*
 * Field 1 shows the projectile prefab's area-of-effect energy damage with up to four significant
 * digits. Placeholders and missing prefabs show "---", and other fields go to the base tooltip.
 */
using UnityEngine;
public class UITooltip_Loadout_Briarthrash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Direct cast, so only LoadoutLauncher instances are accepted.
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		if (EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_AreaOfEffectEnergyDamage.ToString("G4");
		}
		else
		{
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
