/// <summary>
/// Reads four stats straight from the launcher's projectile prefab each time, without keeping it in
/// a local. Stat 1 is the AoE radius and stat 2 the lifetime with the suffix. Stat 3 is the AoE
/// frequency prefixed with "x", shown to one decimal place and followed by the suffix, so 2 gives
/// "x2.0" in an English culture. Stat 5 is the AoE energy damage. Stat 4 and every other field use
/// the base class, and a placeholder or a missing projectile shows "---".
/// </summary>
public class UITooltip_Loadout_Nectron_Overload : UITooltip_Loadout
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
			
			return  LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");

		case UITooltip.StatFields.Text_Stats2:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return  LauncherInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
			
		case UITooltip.StatFields.Text_Stats3:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return  "x" + LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectFrequency.ToString("N1") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats5:
			
			if(null == LauncherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return LauncherInstance.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0");

		}

		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
