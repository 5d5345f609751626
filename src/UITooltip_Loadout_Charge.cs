/*
 * Takes a launcher from a LoadoutMulti's children and reports its projectile lifetime in field 1.
 * Field 2 shows the top-speed change of the projectile's first target status effect as a
 * percentage.
 */
using UnityEngine;
public class UITooltip_Loadout_Charge : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		LoadoutLauncher loadoutLauncher = null;
		// Each iteration overwrites the variable, so the result is the last child's
		// LoadoutLauncher. It is null when the last child has none, even if an earlier child does.
		foreach (Transform transform in loadoutMulti.transform)
		{
			loadoutLauncher = transform.GetComponent<LoadoutLauncher>();
		}
		float num = 0f;
		// Only the first status effect is considered. When it is not a StatusEffectMovementAdjust,
		// the as-cast gives null and the percentage stays 0, shown as "0%".
		if (loadoutLauncher != null && loadoutLauncher.m_ProjectilePrefab != null && loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects.Length > 0 && loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects[0] != null)
		{
			StatusEffectMovementAdjust statusEffectMovementAdjust = loadoutLauncher.m_ProjectilePrefab.m_TargetStatusEffects[0] as StatusEffectMovementAdjust;
			if (statusEffectMovementAdjust != null)
			{
				// Scales a fraction to a percentage, so -0.3 gives -30, shown as "-30%".
				num = statusEffectMovementAdjust.m_TopSpeedAdjust * 100f;
			}
		}
		switch (EnumIndex)
		{
        case UITooltip.StatFields.Text_Stats1:
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder || null == loadoutLauncher.m_ProjectilePrefab)
			{
				return "---";
			}
			return loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s", null, new object[0]);
		case UITooltip.StatFields.Text_Stats2:
			// Unlike field 1, this does not require a projectile prefab, and without one it shows
			// "0%".
			if (null == loadoutLauncher || loadoutLauncher.m_IsPlaceholder)
			{
				return "---";
			}
			return num.ToString("G4") + "%";
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
