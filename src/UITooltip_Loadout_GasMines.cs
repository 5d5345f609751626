/*
 * Fills the Gas Mines tooltip. It walks from the launcher's mine projectile, to the Hardpoints on
 * that mine, to the first loadout prefab in it, to that loadout's gas projectile. Each link
 * becomes null if the one before it is missing, so a broken chain shows "---" for the gas fields.
 * The holding count still shows, because it comes from the loadout itself.
 */
using UnityEngine;

public class UITooltip_Loadout_GasMines : UITooltip_Loadout 
{
	
	protected override string GetTooltipStatString( Loadout LoadoutInstance, StatFields EnumIndex )
	{
		if ( null == LoadoutInstance )
		{
			return null;
		}
		
		LoadoutLauncher ThisLoadout = LoadoutInstance as LoadoutLauncher;
		
		Projectile ProjectilePrefab = ( null == ThisLoadout ) ? null : ThisLoadout.m_ProjectilePrefab;
		// Each ternary passes null forward, so no link in the chain is dereferenced while it is
		// null.
		Hardpoints Attachments = ( null == ProjectilePrefab ) ? null : ProjectilePrefab.GetComponent<Hardpoints>();
		// An empty m_LoadoutPrefabs array gives null and not an index error. Only entry 0 is read.
		LoadoutLauncher GasLoadout = ( null == Attachments || Attachments.m_LoadoutPrefabs.Length == 0 ) ? null : Attachments.m_LoadoutPrefabs[0] as LoadoutLauncher;
		Projectile GasProjectile = ( null == GasLoadout ) ? null : GasLoadout.m_ProjectilePrefab;
		
		switch( EnumIndex )
		{
		
		
		case StatFields.Text_Stats1:
		{
			// Max Holding
			if ( (LoadoutInstance.m_IsPlaceholder == true) )
			{
				return "---";
			}
			
			// A plain ToString with no format string, so the count is shown as a bare integer.
			return LoadoutInstance.m_MaxActiveUses.ToString();
		}
		
		
		case StatFields.Text_Stats2:
		{
			// DPS
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == GasProjectile ) )
			{
				return "---";
			}
			
			// Gas area damage, rounded to a whole number.
			return GasProjectile.m_AreaOfEffectEnergyDamage.ToString("F0");
		}
		
		case StatFields.Text_Stats3:	
		{
			// Radius
			if ( (LoadoutInstance.m_IsPlaceholder == true) ||
				 (null == GasProjectile ) )
			{
				return "---";
			}
			
			// "G3" keeps three significant digits: 12.345 shows "12.3".
			return GasProjectile.m_AreaOfEffectRadius.ToString("G3");
		}
		
	}
	
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex );
	}
}
