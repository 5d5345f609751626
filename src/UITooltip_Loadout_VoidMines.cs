/// <summary>
/// Shows a mine launcher's maximum active uses, its projectile's energy damage, and the top-speed
/// adjustment of the projectile's first target status effect when that effect is a
/// StatusEffectMovementAdjust.
/// </summary>
public class UITooltip_Loadout_VoidMines : UITooltip_Loadout
{
	/// <summary>
	/// The as-cast leaves the effect null for any other effect type, and row 3 then shows "---".
	/// The speed adjustment is not negated, so -0.5 shows as -50%. Row 1 reads m_MaxActiveUses from
	/// the loadout itself and uses default formatting.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher loadoutLauncher = (LoadoutLauncher)LoadoutInstance; Projectile projectile = ((null != loadoutLauncher) ? loadoutLauncher.m_ProjectilePrefab : null); StatusEffectMovementAdjust statusEffectMovementAdjust = ((null != projectile && projectile.m_TargetStatusEffects.Length != 0) ? (projectile.m_TargetStatusEffects[0] as StatusEffectMovementAdjust) : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return LoadoutInstance.m_IsPlaceholder ? "---" : LoadoutInstance.m_MaxActiveUses.ToString(); } case UITooltip.StatFields.Text_Stats2: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == projectile)) ? projectile.m_EnergyDamage.ToString("F0") : "---"); } case UITooltip.StatFields.Text_Stats3: { return ((!LoadoutInstance.m_IsPlaceholder && !(null == statusEffectMovementAdjust)) ? ((statusEffectMovementAdjust.m_TopSpeedAdjust * 100f).ToString("G3") + "%") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
