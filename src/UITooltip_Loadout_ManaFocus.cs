/// <summary>
/// For stat 1 only, shows a launcher projectile's area-of-effect energy damage per frequency with
/// its sign flipped, followed by "/" and the translated suffix; damage -10 at frequency 2 reads
/// "5/". A placeholder or a missing projectile gives "---", and every other field uses the base
/// class.
/// </summary>
public class UITooltip_Loadout_ManaFocus : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = LauncherInstance != null ? LauncherInstance.m_ProjectilePrefab : null;

		if(EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return (ProjectileInstance.m_AreaOfEffectEnergyDamage * -1.0f / ProjectileInstance.m_AreaOfEffectFrequency ).ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
