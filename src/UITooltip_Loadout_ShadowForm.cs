/*
 * Formats the tooltip for a loadout built from status-effect children, telling them apart by name.
 * A child whose lowercased name ends in "invuln" supplies the Stats1 delay, and one ending in
 * "speed" supplies the movement adjustment for Stats2. Only children whose first originator entry
 * is set are considered, and a later match replaces an earlier one. Any other field goes to the
 * base tooltip.
 */
using System;
using UnityEngine;

public class UITooltip_Loadout_ShadowForm : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if ((null == LoadoutInstance))
		{
			return null;
		}
		LoadoutStatusEffect loadoutStatusEffect = null;
		StatusEffectMovementAdjust statusEffectMovementAdjust = null;
		LoadoutStatusEffect[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutStatusEffect>(true);
		foreach (LoadoutStatusEffect loadoutStatusEffect1 in componentsInChildren)
		{
			if (null != loadoutStatusEffect1 && loadoutStatusEffect1.m_StatusEffectsOriginator.Length != 0 && null != loadoutStatusEffect1.m_StatusEffectsOriginator[0])
			{
				// The name test ignores case, so "Form_Invuln" and "form_invuln" both match.
				string lower = loadoutStatusEffect1.name.ToLower();
				if (lower.EndsWith("invuln"))
				{
					loadoutStatusEffect = loadoutStatusEffect1;
				}
				else if (lower.EndsWith("speed"))
				{
					// The "as" cast leaves the value null when the first originator is another
					// kind of effect, and Stats2 then shows "---".
					statusEffectMovementAdjust = loadoutStatusEffect1.m_StatusEffectsOriginator[0] as StatusEffectMovementAdjust;
				}
			}
		}
		switch (EnumIndex)
		{
			case UITooltip.StatFields.Text_Stats1 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == loadoutStatusEffect)
				{
					return "---";
				}
				return loadoutStatusEffect.m_DelayOnFire.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			}
			case UITooltip.StatFields.Text_Stats2 :
			{
				if (LoadoutInstance.m_IsPlaceholder || null == statusEffectMovementAdjust)
				{
					return "---";
				}
				// The top-speed fraction is shown as a signed percentage, so 0.3 becomes "+30%".
				return "+" + (statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("G4") + "%";
			}
			default :
			{
				return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
			}
		}
	}
}
