/*
 * Scans a multi-loadout's children once to find the first launcher's projectile and the first
 * movement adjust among child status-effect loadouts, then reports projectile damage, slow
 * percentage and projectile lifetime. Stats1, Stats2 and Stats5 are handled here; other fields go
 * to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Bindu_Bolts : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		// No children means "---" for every field, base ones included.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			if (null == loadoutLauncher)
			{
				loadoutLauncher = item.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
			// Both searches run in the same pass, and each stops once its value is found, so later
			// children cannot replace it.
			if (null == statusEffectMovementAdjust)
			{
				loadoutStatusEffect = item.GetComponent<LoadoutStatusEffect>();
				if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length != 0)
				{
					// The first originator effect must be a StatusEffectMovementAdjust, or the
					// cast throws.
					statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
				}
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
			{
				return "---";
			}
			// Negated so a top speed adjust of -0.25 shows as "25%".
			return (statusEffectMovementAdjust.m_TopSpeedAdjust * -100f).ToString("F0") + "%";
		}
		case UITooltip.StatFields.Text_Stats5:
		{
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
