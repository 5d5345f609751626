/// <summary>
/// Shows two stats from a launcher's projectile prefab. Stat 1 is the maximum of the EnergyPool on
/// that prefab. Stat 2 is the recharge duration of the first Portal found on the prefab or its
/// descendants, inactive ones included, followed by "/" and the translated suffix. A search that
/// finds no Portal, a missing pool or projectile, or a placeholder gives "---". Other fields use
/// the base class.
/// </summary>
public class UITooltip_Loadout_OmegaGate : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;
		
		EnergyPool EnergyPoolInstance = (null != ProjectileInstance) ? ProjectileInstance.GetComponent<EnergyPool>() : null;

		Portal[] PortalInstances = (null != ProjectileInstance) ?  ProjectileInstance.GetComponentsInChildren<Portal>(true) : null;
		Portal PortalInstance = null;

		if(null != PortalInstances)
		{
			PortalInstance = PortalInstances.Length > 0 ? PortalInstances[0] : null;
		}

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(LoadoutInstance.m_IsPlaceholder || null == EnergyPoolInstance)
			{
				return "---";
			}
			
			return EnergyPoolInstance.m_Max.ToString("G4");
			
			
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == PortalInstance)
			{
				return "---";
			}
			
			return PortalInstance.m_RechargeDuration.ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
