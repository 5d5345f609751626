using UnityEngine;

/// <summary>
/// Builds a single tooltip line that lists five build-up projectile area damages, separated by
/// slashes. The values come from the first child of a multi-loadout that carries a LoadoutLauncher.
/// </summary>
public class UITooltip_Loadout_Retribution : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }

		LoadoutMulti multiLauncher =  (LoadoutMulti) LoadoutInstance;
		LoadoutLauncher singleLauncher = null;

		if( multiLauncher.transform.childCount <= 0 )
		{	
			return "---";
		}
			
		// Holds at most five prefabs, so any extra entries in the launcher's array are not copied.
		Projectile[] buildUpProjectiles = new Projectile[5];

		foreach(Transform child in multiLauncher.transform)
		{
			// Once a launcher has been found, the remaining children are skipped, so only the
			// first launcher's build-up prefabs are copied.
			if(null != singleLauncher) 
			{
				continue;
			}

			singleLauncher = child.GetComponent<LoadoutLauncher>();

			if(null == singleLauncher)
			{
				continue;
			}

			for(int i = 0; i < singleLauncher.m_BuildUpProjectilePrefab.Length && i < buildUpProjectiles.Length; ++i)
			{
				buildUpProjectiles[i] = singleLauncher.m_BuildUpProjectilePrefab[i];
			}
		}


		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: 
		{
			// Requires exactly five build-up prefabs; any other count shows "---" instead of a
			// partial list.
			if ( null == singleLauncher || singleLauncher.m_BuildUpProjectilePrefab.Length != 5 || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			// For example, damages of 10, 20.4, 30.6, 40 and 50 show as "10/20/31/40/50".
			return buildUpProjectiles[0].m_AreaOfEffectEnergyDamage.ToString( "F0" ) + "/" +
				buildUpProjectiles[1].m_AreaOfEffectEnergyDamage.ToString( "F0" )+ "/" +
				buildUpProjectiles[2].m_AreaOfEffectEnergyDamage.ToString( "F0" )+ "/" +
				buildUpProjectiles[3].m_AreaOfEffectEnergyDamage.ToString( "F0" )+ "/" +
				buildUpProjectiles[4].m_AreaOfEffectEnergyDamage.ToString( "F0" ) + "";
		}
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
