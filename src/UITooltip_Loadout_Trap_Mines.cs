/// <summary>
/// Reports five stats of a mine launcher loadout: its projectile's direct energy damage, area
/// damage, area radius and lifetime, and the launcher's maximum active uses. Rows it does not
/// handle go to the base tooltip.
/// </summary>
public class UITooltip_Loadout_Trap_Mines : UITooltip_Loadout
{
	/// <summary>
	/// Every row needs both a projectile prefab and a non-placeholder instance, even row 4, which
	/// reads only the launcher's m_MaxActiveUses. The direct cast to LoadoutLauncher throws for
	/// other loadout types. Lifetime uses G4 plus the translated seconds suffix, so 2.5 shows as
	/// 2.5 followed by that suffix.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats3: { return ((!(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats4: { return ((!(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutLauncher.m_MaxActiveUses.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats5: { return ((!(null == loadoutLauncher.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? (loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
