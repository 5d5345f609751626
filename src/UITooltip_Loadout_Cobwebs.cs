/*
 * Shows a LoadoutLauncher's maximum active uses, plus the top-speed change and duration of its
 * projectile's first target status effect. Field 2 has no case here, so it goes to the base
 * tooltip along with the remaining fields.
 */
using UnityEngine;
public class UITooltip_Loadout_Cobwebs : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = (!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		if (null != projectile)
		{
			// Only the first status effect is read, and it is cast directly to
			// StatusEffectMovementAdjust, so another type throws.
			statusEffectMovementAdjust = ((projectile.m_TargetStatusEffects.Length <= 0) ? null : ((StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0]));
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			// Needs no projectile prefab, since the value comes from the launcher itself.
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder)
			{
				return "---";
			}
			return loadoutLauncher.m_MaxActiveUses.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("F0") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (!(null != loadoutLauncher.m_ProjectilePrefab) || LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// One decimal place plus the translated Tooltip_s text, so 2.46 shows as "2.5".
			return statusEffectMovementAdjust.m_Duration.ToString("F1") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
