/// <summary>
/// Shows the first child launcher's projectile damage and that projectile's chance to apply status
/// effects, as a percentage.
/// </summary>
public class UITooltip_Loadout_Trick : UITooltip_Loadout
{
	/// <summary>
	/// The chance is stored as a fraction and scaled by 100, so 0.35 shows as 35%. Damage uses G4,
	/// keeping up to four significant digits. With no child launchers the projectile stays null and
	/// both rows show "---".
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true); Projectile projectile = ((componentsInChildren.Length != 0) ? componentsInChildren[0].m_ProjectilePrefab : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_EnergyDamage.ToString("G4") : "---"); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? (projectile.m_ChanceToApplyStatusEffects * 100f).ToString("F0") + "%" : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
