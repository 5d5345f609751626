/*
 * Builds the stat strings for a multi-launcher loadout's tooltip from every LoadoutLauncher on the
 * loadout or its children, inactive ones included. Stats1 shows the first launcher's projectile
 * damage, Stats2 the launcher count and Stats3 the widest angle between any two launchers; any
 * other field goes to the base tooltip.
 */
using UnityEngine;

public class UITooltip_Loadout_ScatterCannon :  UITooltip_Loadout{


	protected override string GetTooltipStatString(  Loadout LoadoutInstance , UITooltip.StatFields EnumIndex  ){

		if(null == LoadoutInstance){
			return null;
		}

		LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);

		// Only the first launcher's projectile is read for damage, so the launchers are assumed to
		// share one projectile.
		Projectile property = launchers.Length == 0 ? null : launchers[0].m_ProjectilePrefab;


		switch(EnumIndex){
		    case UITooltip.StatFields.Text_Stats1:
				if(LoadoutInstance.m_IsPlaceholder || null == property ){
					return "---";
				} else {
		    		return property.m_EnergyDamage.ToString("F0");
				}
		    case UITooltip.StatFields.Text_Stats2:
				if(LoadoutInstance.m_IsPlaceholder ){
					return "---";
				} else {
		    		return launchers.Length.ToString();
				}
		    case UITooltip.StatFields.Text_Stats3:
				if(LoadoutInstance.m_IsPlaceholder ){
					return "---";
				} else {  
					
					float angleSpan = 0.0f;

					// Compares each pair once and keeps the largest rotation difference: launchers
					// at -15°, 0° and +15° give 30, and with zero or one launcher the loop never
					// runs and "0" is shown.
					for( int i=0; i < launchers.Length - 1 ; i++){						

						for( int j = i+1 ; j < launchers.Length ; j++ ){							

							float currentAngle = Quaternion.Angle( launchers[i].transform.rotation, launchers[j].transform.rotation );

							if ( currentAngle > angleSpan ){
								angleSpan = currentAngle;
							}

						}
					}
		    		return angleSpan.ToString("F0");				
				}
		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
