/// <summary>
/// Shows three stats from a launcher's projectile and the sticky projectile it spawns. Stat 1 is
/// the main projectile's energy damage divided by the loadout cooldown, so 30 over 1.5 gives "20/".
/// Stat 2 is the sticky projectile's area-of-effect damage divided by its AoE frequency. Stat 3 is
/// the sticky projectile's lifetime. The two rates get "/" and the translated suffix, while
/// lifetime gets only the suffix. A placeholder or a missing projectile shows "---", and other
/// fields use the base class.
/// </summary>
public class UITooltip_Loadout_NapalmBreath : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ? LauncherInstance.m_ProjectilePrefab : null;

		Projectile SpawnStickyProjectile = (null != ProjectileInstance) ? ProjectileInstance.m_SpawnStickyProjectile : null;


		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}
			
			return (ProjectileInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == SpawnStickyProjectile)
			{
				return "---";
			}
			
			return (SpawnStickyProjectile.m_AreaOfEffectEnergyDamage / SpawnStickyProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" +
				LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats3:
			
			if(LoadoutInstance.m_IsPlaceholder || null == SpawnStickyProjectile)
			{
				return "---";
			}
			
			return SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
