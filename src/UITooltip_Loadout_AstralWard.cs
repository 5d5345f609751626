/*
 * Shows the ward projectile's lifetime to one decimal and the height of a box collider found under
 * the projectile's object; other fields use the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_AstralWard : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance;
		Projectile projectile = ((!(null != loadoutLauncher)) ? null : loadoutLauncher.m_ProjectilePrefab);
		// The collider is only looked up when a projectile exists, so a missing prefab leaves both
		// fields at "---".
		BoxCollider boxCollider = ((!(null != projectile)) ? null : Utilities.GetComponentInChildren<BoxCollider>(projectile.gameObject, true));
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
		{
			if (null == projectile || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("F1") + LocalizationManager.Translate("Tooltip_s");
		}
		case UITooltip.StatFields.Text_Stats2:
		{
			if (null == boxCollider || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			Vector3 size = boxCollider.size;
			// Only the collider's y size is shown, rounded to a whole number.
			return size.y.ToString("F0");
		}
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
