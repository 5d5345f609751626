using UnityEngine;

/// <summary>
/// Reports a launcher projectile's collider width, lifetime and damage in stat slots 1, 2 and 5,
/// with "---" for a missing prefab or a placeholder loadout.
/// </summary>
public class UITooltip_Loadout_Alpha_Cannons : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        LoadoutLauncher launcherInstance = (LoadoutLauncher)LoadoutInstance;

        switch (EnumIndex)
        {
            case StatFields.Text_Stats1:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                // The width comes from the BoxCollider's size on the x axis, rounded to a whole
                // number. For example, a size of (12.4, 3, 3) gives "12". A prefab without a
                // BoxCollider shows "---".
                BoxCollider collider = launcherInstance.m_ProjectilePrefab.GetComponent<BoxCollider>();

                if(null != collider)
                {
                    Vector3 extents = collider.size;
                    return extents.x.ToString("F0");
                }
                else
                {
                    return "---";
                }

            case StatFields.Text_Stats2:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

            // Slot 5 shows energy damage. Slots 3, 4 and 6 to 7 fall through to the loadout and
            // base handling.
            case StatFields.Text_Stats5:
                if (null == launcherInstance.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder)
                    return "---";

                return launcherInstance.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
        }

        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
