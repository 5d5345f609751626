/*
 * Shows the damage and lifetime of the projectile fired by the first LoadoutLauncher among a multi
 * loadout's direct children. Other fields go to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Starfire : UITooltip_Loadout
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
		// With no children there is nothing to read, so every field shows "---", including
		// base-class ones.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		foreach (Transform item in loadoutMulti.transform)
		{
			// Only the first child with a launcher sets the projectile; later launchers are
			// skipped.
			if (null == loadoutLauncher)
			{
				loadoutLauncher = item.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectile = loadoutLauncher.m_ProjectilePrefab;
				}
			}
			if (!(null == statusEffectMovementAdjust))
			{
				continue;
			}
			loadoutStatusEffect = item.GetComponent<LoadoutStatusEffect>();
			// The first originator effect of the first qualifying LoadoutStatusEffect child is
			// cast to StatusEffectMovementAdjust. After that, later children skip this lookup.
			if (null != loadoutStatusEffect && loadoutStatusEffect.m_StatusEffectsOriginator != null && loadoutStatusEffect.m_StatusEffectsOriginator.Length != 0)
			{
				statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
			}
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			// G4 keeps up to four significant digits, so 1.25 shows as "1.25" before the
			// translated seconds suffix.
			return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
