/// <summary>
/// Shows a mine loadout's maximum active uses and its projectile's energy damage, both taken from
/// the first LoadoutLauncher found under the loadout, inactive children included.
/// </summary>
public class UITooltip_Loadout_TrapMines : UITooltip_Loadout
{
	/// <summary>
	/// Each row checks the child launcher's own placeholder flag, not the parent's. With no child
	/// launcher both rows show "---". F0 rounds to a whole number, so 12.6 damage shows as 13.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutLauncher[] componentsInChildren = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true); LoadoutLauncher loadoutLauncher = ((componentsInChildren.Length != 0) ? componentsInChildren[0] : null); switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return ((null != loadoutLauncher) && !loadoutLauncher.m_IsPlaceholder) ? loadoutLauncher.m_MaxActiveUses.ToString("F0") : "---"; } case UITooltip.StatFields.Text_Stats2: { return ((!(null == loadoutLauncher) && !loadoutLauncher.m_IsPlaceholder) && !(null == loadoutLauncher.m_ProjectilePrefab)) ? loadoutLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0") : "---"; } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
