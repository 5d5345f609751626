/*
 * Formats a single-launcher loadout's tooltip from its projectile prefab's area-of-effect settings
 * and from the first status effect that the projectile applies to its target. Stats1 to Stats4 are
 * the radius, pulse interval with lifetime, returned-damage share with pulse damage, and target
 * cap. Stats5 is the effect's turn-rate change as a percentage, and any other field goes to the
 * base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Soul_Siphon : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		// The "as" cast yields null when the first target effect is another kind, and Stats5 then
		// shows "---" while the other fields are unaffected.
		StatusEffectMovementAdjust statusEffectMovementAdjust = (null != projectile && projectile.m_TargetStatusEffects.Length != 0 ? projectile.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null);
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// A frequency of 0.5 and a lifetime of 4 give "x0.5s for 4" followed by the
				// Tooltip_s suffix.
				return ("x" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + "s for " + loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				// A returned fraction of 0.2 with 15 pulse damage reads "20%/15".
				return (loadoutLauncher.m_ProjectilePrefab.m_PercentDmgReturned * 100f).ToString("F0") + "%/" + loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats4 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectMaxTargets.ToString("D");
			}
			case UITooltip.StatFields.Text_Stats5 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
				{
					return "---";
				}
				// The rotate fraction is scaled to a percentage, so -0.5 becomes "-50%".
				return (statusEffectMovementAdjust.m_RotateAdjust * 100f).ToString("G4") + "%";
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
