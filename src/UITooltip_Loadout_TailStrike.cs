/*
 * Shows area damage, two movement-effect durations and a sticky projectile's damage rate for a
 * multi loadout. It scans the direct children. The first launcher child supplies the projectile,
 * that projectile's first target status effect as a StatusEffectMovementAdjust, and its sticky
 * spawn projectile. The first LoadoutStatusEffect child with originator effects supplies a second
 * StatusEffectMovementAdjust. Placeholders or missing parts show "---", and other fields go to the
 * base class.
 */
using UnityEngine;
public class UITooltip_Loadout_TailStrike : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectile = null;
		Projectile projectile2 = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust2 = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		// With no children there is nothing to read, so every field shows "---".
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
					if (null != projectile)
					{
						statusEffectMovementAdjust2 = (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[0];
						projectile2 = projectile.m_SpawnStickyProjectile;
					}
				}
			}
			if (!(null == statusEffectMovementAdjust))
			{
				continue;
			}
			loadoutStatusEffect = item.GetComponent<LoadoutStatusEffect>();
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
			return projectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			// Text_Stats2 reads the effect from the status-effect child; Text_Stats3 reads the one
			// carried by the projectile.
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectMovementAdjust))
			{
				return "---";
			}
			return statusEffectMovementAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || !(null != statusEffectMovementAdjust2))
			{
				return "---";
			}
			return statusEffectMovementAdjust2.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile2))
			{
				return "---";
			}
			// The rate is area damage divided by m_AreaOfEffectFrequency, so 20 / 0.25 shows "80"
			// followed by "/" and the translated seconds suffix.
			return (projectile2.m_AreaOfEffectEnergyDamage / projectile2.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
