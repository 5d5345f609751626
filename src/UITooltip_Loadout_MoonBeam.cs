/// <summary>
/// For stat 1 only, divides a launcher projectile's energy damage by the loadout's cooldown. Damage
/// 20 with cooldown 0.5 shows "40/" plus the translated suffix. A placeholder or a missing
/// projectile shows "---", and other fields use the base class.
/// </summary>
public class UITooltip_Loadout_MoonBeam : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;
		
		if(EnumIndex == UITooltip.StatFields.Text_Stats1)
		{
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return (ProjectileInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
