/*
 * Builds the stat strings for a launcher loadout whose projectile carries a hardpoint launcher of
 * its own. The override follows a chain: loadout, first launcher, that launcher's projectile
 * prefab, the prefab's Hardpoints, the first hardpoint launcher, and that launcher's projectile.
 * Each later link is null when an earlier one is missing. Stats1 and Stats2 show the outer
 * projectile's damage and lifetime, Stats3 shows the inner projectile's damage, and other fields
 * go to the base class.
 */
using UnityEngine;

public class UITooltip_Loadout_ColdRazor : UITooltip_Loadout
{
	protected override string GetTooltipStatString( Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance )
		{
			return(null);
		}
		else{
			// Searching children with true includes inactive objects and the loadout's own object;
			// only the first launcher found is used.
			LoadoutLauncher[] LauncherSelf = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>( true );
			LoadoutLauncher LauncherSelfInstance = LauncherSelf.Length == 0 ? null : LauncherSelf[0];
			Projectile ProjectileSelf = !(LauncherSelfInstance != null) ? null : LauncherSelfInstance.m_ProjectilePrefab;
			Hardpoints ProjectileSelfDetonator = !(ProjectileSelf != null) ? null : ProjectileSelf.GetComponent<Hardpoints>();
			// The first hardpoint prefab must be a LoadoutLauncher, because the explicit cast
			// requires it.
			LoadoutLauncher LauncherDetonate = !( ProjectileSelfDetonator != null && (ProjectileSelfDetonator.m_LoadoutPrefabs.Length != 0) )? 
			  null : (LoadoutLauncher)ProjectileSelfDetonator.m_LoadoutPrefabs[0];
			Projectile ProjectileDetonate = !(LauncherDetonate != null) ? null : LauncherDetonate.m_ProjectilePrefab;
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( LauncherSelfInstance == null || LauncherSelfInstance.m_IsPlaceholder || ProjectileSelf == null )
				{
					return("---");
				}
				return(ProjectileSelf.m_EnergyDamage.ToString("F0"));			
			case UITooltip.StatFields.Text_Stats2:
				if( LauncherSelfInstance == null || LauncherSelfInstance.m_IsPlaceholder || ProjectileSelf == null )
				{
					return("---");
				}
				return(ProjectileSelf.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s", null));			
			case UITooltip.StatFields.Text_Stats3:
				// This stat needs the inner projectile, so a launcher without hardpoints shows
				// "---" here even when Stats1 and Stats2 have values.
				if( LauncherSelfInstance == null || LauncherSelfInstance.m_IsPlaceholder || ProjectileDetonate == null )
				{
					return("---");
				}
				return(ProjectileDetonate.m_EnergyDamage.ToString("F0"));		
			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
		
	}
}
