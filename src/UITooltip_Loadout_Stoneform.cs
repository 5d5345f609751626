/*
 * Shows the duration and size of the energy-delta adjustment that a launcher's projectile carries
 * as its second target status effect. Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Stoneform : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		// Whenever a projectile exists, element 1 of its target status effects is taken and cast
		// to StatusEffectEnergyDeltaAdjust.
		StatusEffectEnergyDeltaAdjust statusEffectEnergyDeltaAdjust = ((null != projectile) ? ((StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[1]) : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectEnergyDeltaAdjust))
			{
				return "---";
			}
			return statusEffectEnergyDeltaAdjust.m_Duration.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectEnergyDeltaAdjust))
			{
				return "---";
			}
			// Multiplying by -100 gives a percentage of the opposite sign, so -0.3 shows as "30%".
			return (statusEffectEnergyDeltaAdjust.m_DeltaAdjust * -100f).ToString("G4") + "%";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
