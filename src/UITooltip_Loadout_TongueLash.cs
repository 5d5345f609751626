/*
 * Gathers tooltip stats from a launcher loadout's projectile and from two branches off it. One
 * branch is the launcher in the projectile's first hardpoint slot; the other is the launcher in
 * the first hardpoint slot of the sticky projectile it spawns. Each branch yields a projectile
 * whose energy damage is shown, and each shows "---" on its own when that branch is absent.
 */
using UnityEngine;

public class UITooltip_Loadout_TongueLash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if (null == LoadoutInstance)
		{
			return null;
		}
		// Using as means a loadout that is not a launcher gives null, and the stats show "---"
		// instead of throwing.
		LoadoutLauncher loadoutLauncher = LoadoutInstance as LoadoutLauncher;
		Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null);
		Hardpoints hardpoints = ((null != projectile) ? projectile.GetComponent<Hardpoints>() : null);
		// The length check and the as cast leave this null for an empty array or a prefab that is
		// not a launcher.
		LoadoutLauncher loadoutLauncher2 = ((null != hardpoints && hardpoints.m_LoadoutPrefabs.Length != 0) ? (hardpoints.m_LoadoutPrefabs[0] as LoadoutLauncher) : null);
		Projectile projectile2 = ((null != loadoutLauncher2) ? loadoutLauncher2.m_ProjectilePrefab : null);
		Projectile projectile3 = ((null != projectile) ? projectile.m_SpawnStickyProjectile : null);
		Hardpoints hardpoints2 = ((null != projectile3) ? projectile3.GetComponent<Hardpoints>() : null);
		LoadoutLauncher loadoutLauncher3 = ((null != hardpoints2 && hardpoints2.m_LoadoutPrefabs.Length != 0) ? (hardpoints2.m_LoadoutPrefabs[0] as LoadoutLauncher) : null);
		Projectile projectile4 = ((null != loadoutLauncher3) ? loadoutLauncher3.m_ProjectilePrefab : null);
		switch (EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			return projectile.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats2:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile2)
			{
				return "---";
			}
			return projectile2.m_EnergyDamage.ToString("G4");
		case UITooltip.StatFields.Text_Stats3:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile)
			{
				return "---";
			}
			// The chance fraction is shown as a percent with up to four significant digits: 0.125
			// shows 12.5%.
			return (projectile.m_ChanceToApplySticky * 100f).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats4:
			if (LoadoutInstance.m_IsPlaceholder || null == projectile4)
			{
				return "---";
			}
			// The sign is flipped for display: -8 shows 8.
			return (0f - projectile4.m_EnergyDamage).ToString("G4");
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
