/*
 * Fills two Fearswarm tooltip fields from the launcher's projectile prefab. A placeholder or a
 * missing prefab shows "---", and any other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_Fearswarm : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Damage per Second
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// Hit damage over the loadout cooldown: 50 / 2 gives "25/" plus the translated
			// Tooltip_s text.
			return ( ProjectilePrefab.m_EnergyDamage / LoadoutInstance.m_Cooldown ).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		case StatFields.Text_Stats2:	
		{
			// Chance to Apply Status Effects %
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == ProjectilePrefab ) )
			{
				return "---";
			}
			
			// The chance is stored as a fraction, so 0.35 is shown as "35%".
			return ( ProjectilePrefab.m_ChanceToApplyStatusEffects * 100.0f ).ToString("G4") + "%" ;
		}
		
	}
	
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
