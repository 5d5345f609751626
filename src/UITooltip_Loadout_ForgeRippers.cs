/*
 * Fills the Forge Rippers tooltip. It finds the first direct child transform that carries a
 * LoadoutLauncher and reads impact damage from that launcher's projectile. The charge count comes
 * from the multi-loadout itself. A loadout with no children shows "---" for every field.
 */
using UnityEngine;

public class UITooltip_Loadout_ForgeRippers : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		// Requires a LoadoutMulti. The childCount access below uses this cast result without a
		// null check.
		LoadoutMulti ThisLoadout = LoadoutInstance as LoadoutMulti;
		
		Projectile RipperProjectile = null;
		LoadoutLauncher ChildLoadout = null;
		
		// The return happens before the switch, so no field reaches the base class when there are
		// no children.
		if( ThisLoadout.transform.childCount <= 0 )
		{
			return "---";
		}
		
		// Only direct children are visited, not deeper descendants.
		foreach( Transform AttachmentPoint in ThisLoadout.transform )
		{
			if( null == ChildLoadout )
			{
				// After the first child with a launcher is found, the null check skips every later
				// child.
				ChildLoadout = AttachmentPoint.GetComponent<LoadoutLauncher>();
				if( null != ChildLoadout )
				{
					RipperProjectile = ChildLoadout.m_ProjectilePrefab;
				}
			}
		}
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:	
		{
			// Impact Damage on Hit
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == RipperProjectile ) )
			{
				return "---";
			}
			
			return RipperProjectile.m_EnergyDamage.ToString("F0");
		}

		
		// This case has no braces, but it returns on both paths, so it cannot fall through.
		case StatFields.Text_Stats4:
			if ( (LoadoutInstance.m_IsPlaceholder == true) )
			{
				return "---";
			}
			
			// "F0" on a whole count prints it with no decimals, for example "3".
			return ThisLoadout.m_MaxCharges.ToString("F0");
	    
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
