/// <summary>
/// Reads the first target status effect of a launcher's projectile prefab as a
/// StatusEffectEnergyDeltaAdjust. Stat 1 shows its delta adjust times 100 with default number
/// formatting, so 0.25 gives "25%". Stat 2 shows its duration as plain text, with no unit suffix. A
/// placeholder or a missing effect shows "---", and other fields use the base class.
/// </summary>
public class UITooltip_Loadout_MarkMadeFlesh : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;

		StatusEffectEnergyDeltaAdjust EnergyDeltaAdjustInstance = (null != ProjectileInstance) ? (StatusEffectEnergyDeltaAdjust)ProjectileInstance.m_TargetStatusEffects[0] : null;

		switch(EnumIndex)
		{
		
		// Display target's Energy Damage Multiplier
		case UITooltip.StatFields.Text_Stats1:
			if(null == EnergyDeltaAdjustInstance || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return (EnergyDeltaAdjustInstance.m_DeltaAdjust * 100) + "%";
			
			// Effect duration in seconds
		case UITooltip.StatFields.Text_Stats2:
			if(null == EnergyDeltaAdjustInstance || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			return EnergyDeltaAdjustInstance.m_Duration.ToString();
        }
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
