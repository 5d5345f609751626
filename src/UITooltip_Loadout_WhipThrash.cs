/// <summary>
/// Shows a launcher projectile's area damage per second and its lifetime.
/// </summary>
public class UITooltip_Loadout_WhipThrash : UITooltip_Loadout
{
	/// <summary>
	/// Area damage is divided by the frequency field, so 20 damage over 0.5 gives 40 per second.
	/// Neither row checks the placeholder flag. Lifetime uses F0, so 0.4 s shows as 0.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((null != projectile) ? ((projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((null != projectile) ? (projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s")) : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
