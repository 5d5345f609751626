using UnityEngine;

/// <summary>
/// Builds tooltip stat text from a launcher's projectile prefab and the SphereCollider on it, plus
/// the loadout's own charge count and charge time.
/// </summary>
public class UITooltip_Loadout_RoSkid : UITooltip_Loadout 
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
	{
		if ( null == LoadoutInstance ) { return null; }
		
		LoadoutLauncher launcher = (LoadoutLauncher) LoadoutInstance;
		Projectile projectile = ( null != launcher ) ? launcher.m_ProjectilePrefab : null;
		// Only a collider on the projectile's own object is read, not one on its children.
		SphereCollider sphereCollider = ( null != projectile ) ? projectile.GetComponent<SphereCollider>() : null;
		
		switch( EnumIndex )
		{	
		case UITooltip.StatFields.Text_Stats1: // Radius
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == sphereCollider )
			{
				return "---";
			}
			
			// Shows the collider's local radius rounded to a whole number, without scaling by the
			// object's transform.
			return sphereCollider.radius.ToString( "F0" );
		}
		
		case UITooltip.StatFields.Text_Stats2: // Duration
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == projectile )
			{
				return "---";
			}
			
			return projectile.m_Lifetime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
			
		case UITooltip.StatFields.Text_Stats3: // Max Charges
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance )
			{
				return "---";
			}
			
			// Max charges uses default formatting, unlike the fixed formats used by the other
			// slots.
			return LoadoutInstance.m_MaxCharges.ToString();
		}
			
		case UITooltip.StatFields.Text_Stats4: // Charge Rate
		{
			if ( LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance )
			{
				return "---";
			}
			
			// Charge time keeps up to four significant digits, so 2.5 gives "2.5" plus the
			// translated seconds suffix.
			return LoadoutInstance.m_ChargeTime.ToString( "G4" ) + LocalizationManager.Translate( "Tooltip_s" );
		}
			
		}
		
		return base.GetTooltipStatString( LoadoutInstance, EnumIndex );
	}
}
