/// <summary>
/// Shows negated damage figures for a loadout: the first child launcher's projectile damage, the
/// area damage of the sticky projectile that projectile spawns, and the number of LoadoutLauncher
/// components under the loadout.
/// </summary>
public class UITooltip_Loadout_Treat : UITooltip_Loadout
{
	/// <summary>
	/// Subtracting from zero flips the sign, so a stored -40 shows as 40 and a stored 40 shows as
	/// -40. Each lookup is chained so that a missing launcher or projectile leaves the later ones
	/// null. Row 3 counts every child launcher, inactive ones included, so three launchers show 3.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true); LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length != 0) ? componentsInChildren[0] : null); Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null); Projectile projectile2 = ((null != projectile) ? projectile.m_SpawnStickyProjectile : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (0f - projectile.m_EnergyDamage).ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile2)) ? (0f - projectile2.m_AreaOfEffectEnergyDamage).ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats3: { return ((!LoadoutInstance.m_IsPlaceholder && componentsInChildren != null) ? componentsInChildren.Length.ToString("F0") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
