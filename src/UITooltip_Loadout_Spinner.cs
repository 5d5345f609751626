/*
 * Fills tooltip stat fields from the first LoadoutLauncher found in the loadout or its children,
 * including inactive ones. That launcher supplies the projectile prefab, and the projectile's
 * first target status effect supplies an energy-delta adjustment. Other fields fall through to the
 * base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Spinner : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length == 0) ? null : componentsInChildren[0]);
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		// The effect stays null only when there is no projectile or the effect list is null.
		// Otherwise element 0 is cast to StatusEffectEnergyDeltaAdjust.
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = ((!(null != projectile) || projectile.m_TargetStatusEffects == null) ? null : ((StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[0]));
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return LoadoutInstance.m_MaxActiveUses.ToString();
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectEnergyDeltaAdjust))
			{
				return "---";
			}
			// The adjustment is a fraction shown as a percentage, so 0.25 becomes "25%".
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * 100f).ToString("F0") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
