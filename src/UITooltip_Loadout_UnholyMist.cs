/// <summary>
/// Shows a launcher loadout's projectile damage per second of cooldown, and the share of damage its
/// projectile returns, as a percentage.
/// </summary>
public class UITooltip_Loadout_UnholyMist : UITooltip_Loadout
{
	/// <summary>
	/// Row 1 divides projectile damage by the loadout's cooldown, so 30 damage over a 2 s cooldown
	/// shows 15 per second. Because this is float division, a zero cooldown yields Infinity or NaN
	/// rather than throwing. Row 2 scales a fraction, so 0.25 shows as 25%.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? ((projectile.m_EnergyDamage / LoadoutInstance.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_PercentDmgReturned * 100f).ToString("G4") + "%" : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
