/// <summary>
/// Shows stats for a loadout that must itself be a LoadoutVorpalLine. They come from its projectile
/// prefab and from that prefab's first target status effect, which is used only if it is a
/// StatusEffectMovementAdjust, since "as" gives null otherwise. Stat 1 flips the sign of the
/// top-speed change and makes it a percent, so -0.4 shows "40%". Stat 2 is that effect's duration
/// in seconds and stat 3 the projectile damage. Missing pieces or a placeholder loadout show "---".
/// </summary>
public class UITooltip_Loadout_Landslide : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutVorpalLine VorpalInstance = (LoadoutVorpalLine)LoadoutInstance;
        Projectile ProjectilePrefabInstance = (null != VorpalInstance ? VorpalInstance.m_ProjectilePrefab : null);
        StatusEffectMovementAdjust MovementStatusInstance = (null != ProjectilePrefabInstance && ProjectilePrefabInstance.m_TargetStatusEffects.Length > 0 ? ProjectilePrefabInstance.m_TargetStatusEffects[0] as StatusEffectMovementAdjust : null);
        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == MovementStatusInstance ? "---" : (MovementStatusInstance.m_TopSpeedAdjust * -1 * 100).ToString("F0") + "%");
            case StatFields.Text_Stats2:
                return (LoadoutInstance.m_IsPlaceholder || null == MovementStatusInstance ? "---" : MovementStatusInstance.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return (LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance ? "---" : ProjectilePrefabInstance.m_EnergyDamage.ToString("F0"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
