/*
 * Formats a single-launcher loadout's tooltip from its projectile and the first status effect that
 * the projectile applies to its target. Stats1 and Stats2 are the projectile's damage and speed.
 * Stats3 and Stats4 are that effect's top-speed change and duration, and they show "---" when the
 * projectile lists no target effects. Any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ShieldBash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((null == loadoutLauncher) ? null : loadoutLauncher.m_ProjectilePrefab);
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		if (null != projectile)
		{
			// Only the first target effect is read, and it is cast directly to
			// StatusEffectMovementAdjust.
			statusEffectMovementAdjust = (projectile.m_TargetStatusEffects.Length == 0 ? null : (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0]);
		}
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (null == loadoutLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
				{
					return "---";
				}
				return loadoutLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if ((null == loadoutLauncher.m_ProjectilePrefab ? true : LoadoutInstance.m_IsPlaceholder) || null == statusEffectMovementAdjust)
				{
					return "---";
				}
				// The fraction becomes a whole percentage, so a slow of -0.4 reads "-40%".
				return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
			}
			case UITooltip.StatFields.Text_Stats4 :
			{
				if ((null == loadoutLauncher.m_ProjectilePrefab ? true : LoadoutInstance.m_IsPlaceholder) || null == statusEffectMovementAdjust)
				{
					return "---";
				}
				// "F0" rounds the duration to whole units before the Tooltip_s suffix, so 2.6
				// shows as "3".
				return statusEffectMovementAdjust.m_Duration.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
