/// <summary>
/// Builds stats for a loadout that must be a LoadoutLauncher, or the cast throws. It searches the
/// projectile prefab's projectile components, inactive ones included, skips the prefab itself and
/// takes the sticky projectile spawned by the first one that has any. Stat 1 is the main lifetime
/// in whole seconds. Stats 2 and 3 divide area damage by area frequency for the main and sticky
/// projectiles, showing "---" when the frequency is zero; for example, 8 with a frequency of 0.25
/// gives "32/" plus the seconds suffix. Stats 4 and 5 are the loadout's maximum charges and charge
/// time.
/// </summary>
public class UITooltip_Loadout_LightningStorm : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        // Always cast to the object you are trying to display
        LoadoutLauncher LauncherInstance = (LoadoutLauncher)LoadoutInstance;
        Projectile ProjectilePrefabInstance = (null != LauncherInstance.m_ProjectilePrefab ? LauncherInstance.m_ProjectilePrefab : null);
        Projectile[] ChildProjectiles = (null != ProjectilePrefabInstance ? ProjectilePrefabInstance.GetComponentsInChildren<Projectile>(true) : null);
        Projectile StickyInstance = null;
        if (ChildProjectiles != null && ChildProjectiles.Length != 0)
        {
            foreach (Projectile Child in ChildProjectiles)
            {
                if (Child != ProjectilePrefabInstance && null != Child.m_SpawnStickyProjectile)
                {
                    StickyInstance = Child.m_SpawnStickyProjectile;
                    break;
                }
            }
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                return (LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance ? "---" : ProjectilePrefabInstance.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats2:
                return ((LoadoutInstance.m_IsPlaceholder || null == ProjectilePrefabInstance) || ProjectilePrefabInstance.m_AreaOfEffectFrequency == 0f ? "---" : (ProjectilePrefabInstance.m_AreaOfEffectEnergyDamage / ProjectilePrefabInstance.m_AreaOfEffectFrequency).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats3:
                return ((LoadoutInstance.m_IsPlaceholder || null == StickyInstance) || StickyInstance.m_AreaOfEffectFrequency == 0f ? "---" : (StickyInstance.m_AreaOfEffectEnergyDamage / StickyInstance.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s"));
            case StatFields.Text_Stats4:
                return (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance ? "---" : LoadoutInstance.m_MaxCharges.ToString());
            case StatFields.Text_Stats5:
                return (LoadoutInstance.m_IsPlaceholder || null == LoadoutInstance ? "---" : LoadoutInstance.m_ChargeTime.ToString("G4") + LocalizationManager.Translate("Tooltip_s"));
            default:
                return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}
