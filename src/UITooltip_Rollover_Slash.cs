/*
 * Shows the direct energy damage of the projectile fired by the first launcher found under the
 * loadout, inactive children included, as stat one. Other fields go to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Rollover_Slash : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		LoadoutLauncher[] LoadoutLaunchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
		// An empty search gives a null launcher, which shows "---" rather than throwing.
		LoadoutLauncher LoadoutInstanceLauncher = LoadoutLaunchers.Length == 0 ? null : LoadoutLaunchers[0];
		Projectile ProjectilePrefab = ( null != LoadoutInstanceLauncher ) ? LoadoutInstanceLauncher.m_ProjectilePrefab : null;
		
		switch(EnumIndex)
		{
		case StatFields.Text_Stats1:
			// The placeholder flag checked here belongs to the child launcher, not to the loadout
			// passed in.
			if( ( null == LoadoutInstanceLauncher || LoadoutInstanceLauncher.m_IsPlaceholder ) || ( null == LoadoutInstanceLauncher.m_ProjectilePrefab ) )
			{
				return "---";
			}
			else
			{
				return LoadoutInstanceLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
			}
			
		default:
			return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
		}
	}
}
