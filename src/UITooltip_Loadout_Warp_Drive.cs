/// <summary>
/// Formats fire delay, cooldown and energy cost straight from the base loadout fields, with no
/// projectile lookup.
/// </summary>
public class UITooltip_Loadout_Warp_Drive : UITooltip_Loadout
{
	/// <summary>
	/// Rows 2 and 3 fall through to the base tooltip. G3 keeps three significant digits, so a 1.25
	/// s cooldown shows as 1.25 and 12.34 shows as 12.3.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return LoadoutInstance.m_IsPlaceholder ? "---" : (LoadoutInstance.m_DelayOnFire.ToString("G3") + LocalizationManager.Translate("Tooltip_s")); } case UITooltip.StatFields.Text_Stats4: { return LoadoutInstance.m_IsPlaceholder ? "---" : (LoadoutInstance.m_Cooldown.ToString("G3") + LocalizationManager.Translate("Tooltip_s")); } case UITooltip.StatFields.Text_StatsEnergy: { return LoadoutInstance.m_IsPlaceholder ? "---" : LoadoutInstance.m_EnergyCostPerShot.ToString("F0"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
