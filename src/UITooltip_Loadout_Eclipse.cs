/*
 * Reads six stats of a multi-loadout made of a movement snare and a launcher whose projectile
 * carries a parasite launcher. One pass over the children finds both parts. The main projectile
 * feeds Stats1 and Stats5, the parasite projectile feeds Stats2 to Stats4, and the snare feeds
 * Stats6. A loadout without children shows "---" for every field.
 */
using UnityEngine;

public class UITooltip_Loadout_Eclipse : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance,UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
		{
			return(null);
		}
		else{
			LoadoutMulti LoadoutEclipse = (LoadoutMulti)LoadoutInstance; 
			Projectile EclipseProjectile = null;
			Projectile EclipsenParasite = null;
			StatusEffectMovementAdjust SnareEffect = null;
			LoadoutLauncher LauncherEclipse = null;
			LoadoutStatusEffect LaunchSnareEffect = null;
			if (LoadoutEclipse.transform.childCount > 0)
			{
				foreach (Transform module in LoadoutEclipse.transform)
				{
					// Only the first child with a LoadoutLauncher is used; once it is set, later
					// children are skipped for this part.
					if(null == LauncherEclipse )
					{
						LauncherEclipse = module.GetComponent<LoadoutLauncher>(); 
						if( null != LauncherEclipse)
						{
							EclipseProjectile = LauncherEclipse.m_ProjectilePrefab;
							Hardpoints EclipseProjectileHardpoints = (null != EclipseProjectile) ? EclipseProjectile.GetComponent<Hardpoints>() : null;
							if( null != EclipseProjectileHardpoints )
							{
							// The parasite comes from hardpoint slot 0 of the main projectile, and
							// that loadout must be a LoadoutLauncher for the cast.
							LoadoutLauncher ParasiteLauncher = (LoadoutLauncher)EclipseProjectileHardpoints.GetPrefabLoadout(0 );
								if( null != ParasiteLauncher )	{	
								EclipsenParasite = ParasiteLauncher.m_ProjectilePrefab;
								}
							}
						}
					}
					// The snare search runs apart from the launcher search, so one child can
					// supply both. The first status effect with a non-empty originator array wins,
					// and its first originator must be a StatusEffectMovementAdjust.
					if( null == SnareEffect)
					{
					 LaunchSnareEffect = module.GetComponent<LoadoutStatusEffect>();
						if((null != LaunchSnareEffect)&&(LaunchSnareEffect.m_StatusEffectsOriginator != null)
						  && (LaunchSnareEffect.m_StatusEffectsOriginator.Length!=0))
						{
							SnareEffect = (StatusEffectMovementAdjust)LaunchSnareEffect.m_StatusEffectsOriginator[0];						
						}
					}
				}	
			}
			else
			{
				return "---";
			}
			switch( EnumIndex )
			{
			case UITooltip.StatFields.Text_Stats1:
				if( LoadoutInstance.m_IsPlaceholder || (null == EclipseProjectile ) )
				{
					return( "---" );
				}
				return( (EclipseProjectile.m_AreaOfEffectEnergyDamage).ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats2:
				if( LoadoutInstance.m_IsPlaceholder || (null == EclipsenParasite ) )
				{
					return( "---" );
				}
				return( (EclipsenParasite.m_AreaOfEffectRadius).ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats3:
				if( LoadoutInstance.m_IsPlaceholder || (null == EclipsenParasite ) )
				{
					return( "---" );
				}
				return( (EclipsenParasite.m_AreaOfEffectEnergyDamage ).ToString( "F0" ) );
			case UITooltip.StatFields.Text_Stats4:
				if( LoadoutInstance.m_IsPlaceholder || (null == EclipsenParasite ) )
				{
					return( "---" );
				}
				// The frequency is shown with up to four significant digits and the suffix, so 0.5
				// shows as "0.5".
				return( ( EclipsenParasite.m_AreaOfEffectFrequency ).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));
			case UITooltip.StatFields.Text_Stats5:
				if( LoadoutInstance.m_IsPlaceholder || (null == EclipseProjectile ) )
				{
					return( "---" );
				}
				return( ( EclipseProjectile.m_Lifetime ).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));
			case UITooltip.StatFields.Text_Stats6:
				if( LoadoutInstance.m_IsPlaceholder || (null == SnareEffect ) )
				{
					return( "---" );
				}
				return( ( SnareEffect.m_Duration).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));

			default:	return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
		
	}
}
