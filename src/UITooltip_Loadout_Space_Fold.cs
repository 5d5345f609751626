/*
 * Builds the tooltip stat strings for a multi loadout whose children hold a launcher and a warp
 * drive. It casts the loadout to LoadoutMulti and scans its direct children once to find both
 * parts. It then fills the requested field from the warp drive, the loadout itself or the
 * launcher's projectile prefab, and passes unhandled fields to the base class.
 */
using UnityEngine;
public class UITooltip_Loadout_Space_Fold : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
		LoadoutLauncher loadoutLauncher = null;
		LoadoutWarpDrive loadoutWarpDrive = null;
		Projectile projectile = null;
		// A multi loadout with no children has no parts to read, so every field shows "---", even
		// the ones the base class would handle.
		if (loadoutMulti.transform.childCount <= 0)
		{
			return "---";
		}
		// A child with a launcher sets the launcher. Any other child overwrites the warp drive
		// with its own LoadoutWarpDrive, so the last such child decides it.
		foreach (Transform item in loadoutMulti.transform)
		{
			if (item.GetComponent<LoadoutLauncher>() != null)
			{
				loadoutLauncher = item.GetComponent<LoadoutLauncher>();
			}
			else
			{
				loadoutWarpDrive = item.GetComponent<LoadoutWarpDrive>();
			}
		}
		if (null != loadoutLauncher)
		{
			projectile = loadoutLauncher.m_ProjectilePrefab;
		}
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || !(null != loadoutWarpDrive))
			{
				return "---";
			}
			return loadoutWarpDrive.m_MaxWarpDistance.ToString("F0");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			// The energy cost is shown negated, so a cost of 25 reads "-25".
			return (0f - LoadoutInstance.m_EnergyCostPerShot).ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return LoadoutInstance.m_MaxCharges.ToString("F0");
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats5:
			if (LoadoutInstance.m_IsPlaceholder || !(null != projectile))
			{
				return "---";
			}
			return projectile.m_Lifetime.ToString("G4") + "s";
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
