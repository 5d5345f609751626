/// <summary>
/// Fills the stat rows of a launcher loadout's tooltip from its projectile prefab and from the
/// sticky projectile that prefab spawns, and hands any other row to the base tooltip. Rows 1 to 3
/// read the spawned sticky projectile's area-effect frequency, lifetime and area energy damage.
/// Rows 4 and 5 read the projectile's own lifetime and area radius.
/// </summary>
public class UITooltip_Loadout_Trail_Blazers : UITooltip_Loadout
{
	/// <summary>
	/// The instance is cast straight to LoadoutLauncher, so a loadout of another type throws
	/// InvalidCastException here. Placeholders, a missing prefab or a missing sticky projectile
	/// show "---". G2 keeps two significant digits, so a frequency of 0.25 shows as 0.25 and 1.234
	/// as 1.2, each followed by the translated seconds suffix.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab) && !(null == loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)) ? (loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectFrequency.ToString("G2") + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab) && !(null == loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)) ? (loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats3: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab) && !(null == loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile)) ? loadoutLauncher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_AreaOfEffectEnergyDamage.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats4: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab)) ? (loadoutLauncher.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s")) : "---"); } case UITooltip.StatFields.Text_Stats5: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == loadoutLauncher.m_ProjectilePrefab)) ? loadoutLauncher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
