/// <summary>
/// Shows a vorpal-line loadout's temporary maximum speed, its duration, and its projectile's energy
/// damage.
/// </summary>
public class UITooltip_Loadout_Vorpal_Line : UITooltip_Loadout
{
	/// <summary>
	/// Rows 1 and 2 read fields of the loadout itself, so they need only a non-placeholder
	/// instance. Row 3 also needs a projectile prefab. The cast throws for other loadout types.
	/// </summary>
	protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex) { if ((null == LoadoutInstance)) { return null; } LoadoutVorpalLine loadoutVorpalLine = (LoadoutVorpalLine)LoadoutInstance; switch (EnumIndex) { case UITooltip.StatFields.Text_Stats1: { return LoadoutInstance.m_IsPlaceholder ? "---" : loadoutVorpalLine.m_TempMaxSpeed.ToString("F0"); } case UITooltip.StatFields.Text_Stats2: { return LoadoutInstance.m_IsPlaceholder ? "---" : (loadoutVorpalLine.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s")); } case UITooltip.StatFields.Text_Stats3: { return ((!(null == loadoutVorpalLine.m_ProjectilePrefab) && !LoadoutInstance.m_IsPlaceholder) ? loadoutVorpalLine.m_ProjectilePrefab.m_EnergyDamage.ToString("F0") : "---"); } default: { return base.GetTooltipStatString(LoadoutInstance, EnumIndex); } } }
}
