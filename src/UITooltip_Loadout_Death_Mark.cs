/*
 * Reports the total pulse damage, the projectile lifetime and the pulse lifetime of a
 * multi-loadout. Only child 0 is inspected: its LoadoutLauncher gives a projectile prefab, whose
 * sticky projectile is the pulse read by Stats1 and Stats5, while the outer projectile feeds
 * Stats3. A loadout with no children shows "---" for every field, including fields the base class
 * would otherwise fill.
 */
using UnityEngine;

public class UITooltip_Loadout_Death_Mark : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex )
	{
		if( null == LoadoutInstance )
		{
			return(null);
		}
		else{
			LoadoutMulti Aura = (LoadoutMulti)LoadoutInstance;

            Projectile Projectile = null;
            Projectile AuraPulse = null;
            LoadoutLauncher PulseLauncher = null;

            if (Aura.transform.childCount > 0)
            {
                Transform LoadoutTransform = Aura.transform.GetChild(0);
                if (null != LoadoutTransform)
                {
                    PulseLauncher = LoadoutTransform.GetComponent<LoadoutLauncher>();
                }
                if (null != PulseLauncher)
                {
                    Projectile = PulseLauncher.m_ProjectilePrefab;
                    if (null != Projectile)
                    {
                        AuraPulse = Projectile.m_SpawnStickyProjectile;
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
                    if (LoadoutInstance.m_IsPlaceholder ||  (( null == AuraPulse))||  (AuraPulse.m_AreaOfEffectFrequency <= 0))
				{
					return( "---" );
				}
                // Counts the whole ticks that fit in the pulse lifetime; the frequency check above
                // keeps this division away from zero and negative values. A lifetime of 5 at
                // frequency 1 gives 5 ticks, while a lifetime of 0.5 at frequency 1 gives 0 and
                // the tooltip shows "0".
                int TickCount = Mathf.FloorToInt(AuraPulse.m_Lifetime / AuraPulse.m_AreaOfEffectFrequency);
                if (TickCount <= 0)
                {
                    return (0f).ToString("F0");
                }
                // Each tick's damage is the previous tick's damage times the scale factor, and
                // every tick is added to the total. With damage 10, scale 1.5 and 5 ticks: 10 + 15
                // + 22.5 + 33.75 + 50.625 = 131.875, shown as "132".
                float[] Damages = new float[TickCount];
                Damages[0] = AuraPulse.m_AreaOfEffectEnergyDamage;
                float TotalDamage = Damages[0];
                for( int i = 1; i < Damages.Length; ++i )
                {
                    Damages[i] = Damages[i - 1] * AuraPulse.m_AreaOfEffectScaleDamagePerTick;
                    TotalDamage += Damages[i];
                }
                return TotalDamage.ToString("F0");

				case UITooltip.StatFields.Text_Stats3:
				    if( LoadoutInstance.m_IsPlaceholder || (null == Projectile) )
				    {
					   return( "---" );
				    }
				    return( (Projectile.m_Lifetime).ToString( "G4" ) + LocalizationManager.Translate("Tooltip_s", null));
			    case UITooltip.StatFields.Text_Stats5:
				    if( LoadoutInstance.m_IsPlaceholder || (null == AuraPulse ) )
				    {
					   return( "---" );
				    }
				    return( (AuraPulse.m_Lifetime).ToString( "F0" ) + LocalizationManager.Translate("Tooltip_s", null));
			default:
				return( base.GetTooltipStatString( LoadoutInstance, EnumIndex ) );
			}
		}
	}
}
