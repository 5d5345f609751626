using UnityEngine;

/// <summary>
/// Reads an energy pool's maximum and a portal's recharge duration from the launcher's projectile
/// prefab, showing "---" when either component or the prefab is absent.
/// </summary>
public class UITooltip_Loadout_AlphaGate : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        // Each lookup is chained so that a missing prefab leaves the pool and portals null rather
        // than failing.
        Projectile prefab = (null == launcherInstance) ? null : launcherInstance.m_ProjectilePrefab;
        EnergyPool pool = (null == prefab) ? null : prefab.GetComponent<EnergyPool>();
        // Inactive children are included, and the first portal found is the one reported.
        Portal[] portals = (null == prefab) ? null : prefab.GetComponentsInChildren<Portal>(true);
        Portal portal = null;
        
        if(null != portals)
        {
            portal = (portals.Length == 0) ? null : portals[0];
        }

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == pool)
                    return "---";

                return pool.m_Max.ToString("G4");

            case StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == portal)
                    return "---";

                // The recharge duration is followed by "/" and then the translated "Tooltip_s"
                // text.
                return portal.m_RechargeDuration.ToString("G4") + "/"
                    + LocalizationManager.Translate("Tooltip_s");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
