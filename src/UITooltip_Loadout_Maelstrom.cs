/// <summary>
/// Builds tooltip stat text for a launcher loadout from its projectile prefab. Stat 1 is the
/// area-of-effect energy damage divided by the AoE frequency, followed by "/" and the translated
/// "Tooltip_s" text; damage 30 at frequency 2 gives "15/". Stat 2 is the AoE radius and stat 3 the
/// lifetime, both rounded with "F0". A placeholder or a missing projectile shows "---", as does a
/// zero frequency for stat 1. Other fields fall through to the base class.
/// </summary>
public class UITooltip_Loadout_Maelstrom : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}


		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;

		Projectile ProjectileInstance = LauncherInstance.m_ProjectilePrefab;

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(null == ProjectileInstance || ProjectileInstance.m_AreaOfEffectFrequency == 0 || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return (ProjectileInstance.m_AreaOfEffectEnergyDamage / ProjectileInstance.m_AreaOfEffectFrequency ).ToString("F0") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			
			if(null == ProjectileInstance || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return ProjectileInstance.m_AreaOfEffectRadius.ToString("F0");
		case UITooltip.StatFields.Text_Stats3:
			
			if(null == ProjectileInstance || LoadoutInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return ProjectileInstance.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
