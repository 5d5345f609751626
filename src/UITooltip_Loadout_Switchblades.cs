/*
 * Shows the damage and lifetime of the projectile prefab of the first LoadoutLauncher found in the
 * loadout or its children, including inactive ones. Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Switchblades : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// With no launcher, or a launcher without a prefab, the projectile stays null and both
		// fields show "---".
		Projectile projectile = ((componentsInChildren.Length == 0) ? null : componentsInChildren[0].m_ProjectilePrefab);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
