/// <summary>
/// Reads stats from a nested setup. The launcher's projectile carries an EnergyPool and a
/// Hardpoints child, and that child's first loadout prefab is a second launcher. The second
/// launcher's projectile supplies the area damage, and the pool's maximum is the second stat.
/// </summary>
public class UITooltip_Loadout_WarriorSpirits : UITooltip_Loadout
{
	/// <summary>
	/// If the projectile, the Hardpoints or the second launcher's projectile is missing, every row
	/// returns "---", including rows the base would otherwise fill. The Hardpoints search includes
	/// inactive children. The first hardpoint loadout is cast to LoadoutLauncher.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null); if (projectile == null) { return "---"; } EnergyPool component = projectile.GetComponent<EnergyPool>(); Hardpoints componentInChildren = Utilities.GetComponentInChildren<Hardpoints>(projectile.gameObject, true); if (componentInChildren == null) { return "---"; } LoadoutLauncher spiritLauncher = (LoadoutLauncher)componentInChildren.m_LoadoutPrefabs[0]; if (spiritLauncher.m_ProjectilePrefab == null) { return "---"; } switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == spiritLauncher.m_ProjectilePrefab)) ? spiritLauncher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage.ToString("G4") : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? component.m_Max.ToString("G4") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
