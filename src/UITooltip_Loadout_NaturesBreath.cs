/// <summary>
/// Stat 1 is the launcher projectile's energy damage over the loadout cooldown. Stat 2 joins two
/// values from the spawned sticky projectile into one string: its AoE damage per frequency and its
/// lifetime. AoE damage 10, frequency 2 and lifetime 4 give "(5/" suffix ") / 4" suffix. Stat 3 is
/// the main projectile's chance to apply status effects as a percentage, so 0.25 gives "25%". A
/// placeholder or a missing projectile shows "---", and other fields go to the base class.
/// </summary>
public class UITooltip_Loadout_NaturesBreath : UITooltip_Loadout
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

			return (ProjectileInstance.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
		case UITooltip.StatFields.Text_Stats2:
			
			if(LoadoutInstance.m_IsPlaceholder || null == SpawnStickyProjectile)
			{
				return "---";
			}
			return "(" + (SpawnStickyProjectile.m_AreaOfEffectEnergyDamage / SpawnStickyProjectile.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s") + ") / " + SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

		case UITooltip.StatFields.Text_Stats3:
			
			if(LoadoutInstance.m_IsPlaceholder || null == ProjectileInstance)
			{
				return "---";
			}

			return (ProjectileInstance.m_ChanceToApplyStatusEffects * 100).ToString() + "%";
		}
		
		return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
	}
}
