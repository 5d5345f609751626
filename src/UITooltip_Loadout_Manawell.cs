/// <summary>
/// Builds three tooltip stats from a launcher's projectile prefab. Stat 1 is the projectile's
/// lifetime. Stat 2 is the first target status effect's delta adjust as a percentage, so 0.2 shows
/// "20%". Stat 3 is the maximum of an EnergyPool on the projectile. The length check and the `as`
/// cast turn an empty effect list, or a first effect of another type, into "---" for stat 2. A
/// missing pool or a placeholder also gives "---", and other fields go to the base class.
/// </summary>
public class UITooltip_Loadout_Manawell : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;

		StatusEffectEnergyDeltaAdjust EnergyDeltaAdjustInstance = (null != ProjectileInstance && 0 != ProjectileInstance.m_TargetStatusEffects.Length) ? ProjectileInstance.m_TargetStatusEffects[0] as StatusEffectEnergyDeltaAdjust : null;
		EnergyPool EnergyPoolInstance = (null != ProjectileInstance) ? ProjectileInstance.GetComponent<EnergyPool>() : null;

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return ProjectileInstance.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == EnergyDeltaAdjustInstance)
			{
				return "---";
			}
			
			return (EnergyDeltaAdjustInstance.m_DeltaAdjust * 100).ToString("G4") + "%";
		case UITooltip.StatFields.Text_Stats3:
			
			if(LoadoutInstance.m_IsPlaceholder || null == EnergyPoolInstance)
			{
				return "---";
			}
			
			return EnergyPoolInstance.m_Max.ToString("F0");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
