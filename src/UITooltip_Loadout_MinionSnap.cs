/// <summary>
/// Reads the first two target status effects of a launcher's projectile prefab as
/// StatusEffectEnergyDeltaAdjust. Stat 1 shows the first effect's delta plus one as a percentage,
/// so 0.5 gives "150%". Stat 2 shows the second effect's delta negated, with a leading plus, so
/// -0.25 gives "+25%". Stat 3 shows the first effect's duration with the suffix. Only a missing
/// projectile yields "---", because the placeholder flag is not consulted here. Other fields use
/// the base class.
/// </summary>
public class UITooltip_Loadout_MinionSnap : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;

		StatusEffectEnergyDeltaAdjust EnergyDeltaAdjustInstanceTarget = (null != ProjectileInstance) ? (StatusEffectEnergyDeltaAdjust)ProjectileInstance.m_TargetStatusEffects[0] : null;
		StatusEffectEnergyDeltaAdjust EnergyDeltaAdjustInstanceSelf = (null != ProjectileInstance) ? (StatusEffectEnergyDeltaAdjust)ProjectileInstance.m_TargetStatusEffects[1] : null;

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(null == EnergyDeltaAdjustInstanceTarget)
			{
				return "---";
			}
			
			
			return ((EnergyDeltaAdjustInstanceTarget.m_DeltaAdjust + 1.0f ) * 100 ).ToString("F0") + "%";
			
		case UITooltip.StatFields.Text_Stats2:
			
			if(null == EnergyDeltaAdjustInstanceSelf)
			{
				return "---";
			}
			
			return "+" + ((EnergyDeltaAdjustInstanceSelf.m_DeltaAdjust * -1.0f) * 100).ToString("F0") + "%";

		case UITooltip.StatFields.Text_Stats3:
			
			if(null == EnergyDeltaAdjustInstanceTarget)
			{
				return "---";
			}
			
			return  EnergyDeltaAdjustInstanceTarget.m_Duration.ToString("F0") +
			LocalizationManager.Translate("Tooltip_s");
		}
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}		
	
}
