/// <summary>
/// Shows four values read directly from the launcher's projectile prefab, each rounded to a whole
/// number with "F0". Stat 1 is direct energy damage, stat 2 area-of-effect energy damage, stat 3
/// speed and stat 4 AoE radius; a speed of 12.6 shows "13". None of them gets a unit suffix. A
/// placeholder or a missing prefab shows "---", and other fields use the base class.
/// </summary>
public class UITooltip_Loadout_Netherburst : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return LauncherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");

		case UITooltip.StatFields.Text_Stats3:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return LauncherInstance.m_ProjectilePrefab.m_Speed.ToString("F0");

		case UITooltip.StatFields.Text_Stats4:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
