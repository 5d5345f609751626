/*
 * Formats the tooltip for a multi-part loadout by scanning its direct children once. The first
 * child with a LoadoutLauncher supplies the main projectile for Stats1 and Stats5. The first
 * loadout in that projectile's Hardpoints supplies a secondary projectile for Stats2 to Stats4.
 * The first child whose LoadoutStatusEffect lists at least one originator supplies the movement
 * effect whose duration is Stats6. Any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_SolarFlare : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		Projectile projectilePrefab = null;
		Projectile projectilePrefab1 = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutStatusEffect loadoutStatusEffect = null;
		// Returns "---" for every field, including those the base tooltip would fill, when the
		// loadout has no children.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		// Iterating a Transform visits only its direct children, in hierarchy order; one child can
		// supply both the launcher and the status effect.
		foreach (Transform transforms1 in loadoutMulti.transform)
		{
			// Once a launcher is found it is kept, so later launcher children are ignored.
			if (null == loadoutLauncher)
			{
				loadoutLauncher = transforms1.GetComponent<LoadoutLauncher>();
				if (null != loadoutLauncher)
				{
					projectilePrefab = loadoutLauncher.m_ProjectilePrefab;
					Hardpoints component = (null != projectilePrefab) ? projectilePrefab.GetComponent<Hardpoints>() : null;
					if (null != component)
					{
						LoadoutLauncher prefabLoadout = (LoadoutLauncher)component.GetPrefabLoadout(0);
						if (null != prefabLoadout)
						{
							projectilePrefab1 = prefabLoadout.m_ProjectilePrefab;
						}
					}
				}
			}
			// After the movement effect is found, the rest of each later pass is skipped.
			if (null != statusEffectMovementAdjust)
			{
				continue;
			}
			loadoutStatusEffect = transforms1.GetComponent<LoadoutStatusEffect>();
			if (null != loadoutStatusEffect && null != loadoutStatusEffect.m_StatusEffectsOriginator && loadoutStatusEffect.m_StatusEffectsOriginator.Length != 0)
			{
				// The first originator is cast directly to StatusEffectMovementAdjust.
				statusEffectMovementAdjust = (StatusEffectMovementAdjust)loadoutStatusEffect.m_StatusEffectsOriginator[0];
			}
		}
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab)
				{
					return "---";
				}
				return projectilePrefab.m_EnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab1)
				{
					return "---";
				}
				return projectilePrefab1.m_AreaOfEffectRadius.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats3 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab1)
				{
					return "---";
				}
				return projectilePrefab1.m_AreaOfEffectEnergyDamage.ToString("F0");
			}
			case UITooltip.StatFields.Text_Stats4 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab1)
				{
					return "---";
				}
				return projectilePrefab1.m_AreaOfEffectFrequency.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats5 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == projectilePrefab)
				{
					return "---";
				}
				return projectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats6 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
				{
					return "---";
				}
				return statusEffectMovementAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
