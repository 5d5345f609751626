/// <summary>
/// Stat 1 shows the area-of-effect energy damage of the launcher's projectile prefab. Stat 2 shows
/// the AoE damage per frequency of the sticky projectile that prefab spawns, rounded to a whole
/// number and followed by "/" and the suffix, so 45 over 3 reads "15/". The placeholder flag is
/// read from the launcher. A missing projectile shows "---", and other fields use the base class.
/// </summary>
public class UITooltip_Loadout_NetherStrike : UITooltip_Loadout
{
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
	{
		if(null == LoadoutInstance)
		{
			return null;
		}
		
		
		LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
		
		Projectile ProjectileInstance = (null != LauncherInstance) ?  LauncherInstance.m_ProjectilePrefab : null;
		Projectile OrbitalProjectileInstance = (null != ProjectileInstance) ? ProjectileInstance.m_SpawnStickyProjectile : null;

		switch(EnumIndex)
		{
		case UITooltip.StatFields.Text_Stats1:
			
			if(null == ProjectileInstance || LauncherInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return ProjectileInstance.m_AreaOfEffectEnergyDamage.ToString("F0");
			
		case UITooltip.StatFields.Text_Stats2:
			
			if(null == OrbitalProjectileInstance || LauncherInstance.m_IsPlaceholder)
			{
				return "---";
			}
			
			return (OrbitalProjectileInstance.m_AreaOfEffectEnergyDamage / OrbitalProjectileInstance.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
