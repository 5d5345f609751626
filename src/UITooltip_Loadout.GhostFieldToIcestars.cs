/*
 * Builds the stat strings shown in loadout tooltips for a set of specific loadouts, with one
 * subclass per loadout, and every subclass overrides GetTooltipStatString. Each override first
 * returns null when no loadout is given. It then reads numbers from the launcher's projectile
 * prefab or from prefabs nested under it, such as child transforms, hardpoint loadouts and sticky
 * spawn projectiles, and formats them for the requested Text_Stats field. A placeholder loadout or
 * a missing link in that chain yields "---" instead of a number, and most unhandled fields fall
 * through to the base tooltip. Signs are often flipped so that negative energy deltas read as
 * positive amounts.
 */
using System;
using UnityEngine;

public class UITooltip_Loadout_Ghost_Field : UITooltip_Loadout
{
    /// <summary>
    /// Three values feed the switch: the projectile's first and second target status effects, and
    /// the first status effect of the first child transform that carries a Projectile. The explicit
    /// casts throw if the instance is not a LoadoutLauncher or if a status-effect slot holds a
    /// different effect type, so the prefab must keep that slot ordering.
    /// </summary>
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        // A null loadout returns null rather than "---", which leaves the caller to decide what to
        // show.
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = thisLauncher.m_ProjectilePrefab;
        Projectile spawned = null;
        StatusEffectMovementAdjust spawnedMovementAdjust = null;
        StatusEffectMovementAdjust movementAdjust = null;
        StatusEffectEnergyDeltaAdjust energyAdjust = null;
        if (null != projectile)
        {
            if (projectile.m_TargetStatusEffects != null && projectile.m_TargetStatusEffects.Length > 0)
            {
                energyAdjust = (StatusEffectEnergyDeltaAdjust)projectile.m_TargetStatusEffects[0];
                // Slot 1 is optional. With a one-element array, movementAdjust stays null and
                // Stats3 shows "---".
                movementAdjust = (projectile.m_TargetStatusEffects.Length > 1) ? (StatusEffectMovementAdjust)projectile.m_TargetStatusEffects[1] : null;
            }
            // Iterating a Transform walks only its direct children in hierarchy order. The loop
            // stops at the first child with a Projectile component, so later children are never
            // inspected.
            foreach (Transform trans in projectile.transform)
            {
                if (null != spawned)
                {
                    break;
                }

                spawned = trans.GetComponent<Projectile>();

                if (null != spawned)
                {
                    if (spawned.m_TargetStatusEffects != null && spawned.m_TargetStatusEffects.Length > 0)
                    {
                        // Only the child's first status effect is read. A null or empty array
                        // leaves spawnedMovementAdjust null, which turns both Stats2 and Stats4
                        // into "---".
                        spawnedMovementAdjust = (StatusEffectMovementAdjust)spawned.m_TargetStatusEffects[0];
                    }

                    break;
                }
            }
        }

        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // Placeholder loadouts show "---" for every handled field, even when the prefab
                // data exists.
                if (LoadoutInstance.m_IsPlaceholder || null == energyAdjust) { return "---"; }
                // The delta is negated and scaled to a percentage: a delta adjust of -0.25 becomes
                // 25 and prints "25%". F0 rounds to a whole percent.
                return (energyAdjust.m_DeltaAdjust * -100).ToString("F0") + "%";

            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == spawnedMovementAdjust) { return "---"; }
                // The child's top speed gets the same sign flip, so -0.4 prints "40%".
                return (spawnedMovementAdjust.m_TopSpeedAdjust * -100).ToString("F0") + "%";

            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == movementAdjust) { return "---"; }
                // Rotation is scaled without negation, so 0.3 prints "30%" and a negative adjust
                // prints with a minus sign.
                return (movementAdjust.m_RotateAdjust * 100).ToString("F0") + "%";

            case UITooltip.StatFields.Text_Stats4:
                if (LoadoutInstance.m_IsPlaceholder || null == spawnedMovementAdjust) { return "---"; }
                // G4 keeps up to four significant digits, so a duration of 2.5 prints as "2.5"
                // followed by the text translated from the key Tooltip_s.
                return spawnedMovementAdjust.m_Duration.ToString("G4") + LocalizationManager.Translate("Tooltip_s");

            case UITooltip.StatFields.Text_Stats5:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                return projectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
        }

        // Fields not handled in the switch are formatted by the base tooltip.
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_GiftofVorp : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                // Energy damage is negated for display, so -40 prints "40" and a positive value
                // would print as negative.
                return (projectile.m_EnergyDamage * -1).ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_GlyphAscendant : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == projectile || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // Damage is divided by frequency to give the rate shown before "/" and the
                // translated suffix. For example, 30 divided by 2 prints "15/".
                return (projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats2:
                if (null == projectile || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // F0 rounds the lifetime to a whole number, so fractional lifetimes lose their
                // decimals here, unlike the G4 used elsewhere.
                return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_GoldenArmor : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        // The armor value comes from an EnergyPool on the projectile prefab's own object, not its
        // children. Without one, Stats1 shows "---".
        EnergyPool energyPool = (null != projectile) ? projectile.GetComponent<EnergyPool>() : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == energyPool || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return energyPool.m_Max.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_GrimHarvest : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        // The cast throws if the loadout is some other type. Both stats read the prefab directly
        // and show "---" when it is unassigned.
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == thisLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return thisLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == thisLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return thisLauncher.m_ProjectilePrefab.m_Speed.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_GrubaTurret : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        // Passing true includes inactive objects. Unity also includes the loadout's own object and
        // returns an empty array rather than null, so the Length checks below are enough.
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (launchers.Length > 0) ? launchers[0] : null;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        // First chain: the first launcher leads to its projectile, then to the first Hardpoints
        // under that projectile, then to the loadout prefab in slot 0. That loadout is kept only
        // if it is a LoadoutLauncher, because "as" yields null otherwise, and its cooldown drives
        // Stats3.
        Hardpoints[] hardpoints = (null != projectile) ? projectile.GetComponentsInChildren<Hardpoints>(true) : null;
        Hardpoints hardpoint = (hardpoints != null && hardpoints.Length > 0) ? hardpoints[0] : null;
        LoadoutLauncher spawnLauncher = (null != hardpoint) ? hardpoint.GetPrefabLoadout(0) as LoadoutLauncher : null;
        // The pool shown in Stats4 sits on the first launcher's projectile.
        EnergyPool energyPool = (null != projectile) ? projectile.GetComponent<EnergyPool>() : null;
        // The second chain repeats the hardpoint walk from the second launcher found, and
        // launcher3 with its projectile feeds Stats1 and Stats2. Which launcher counts as first or
        // second follows the order Unity returns for the hierarchy.
        LoadoutLauncher launcher2 = (launchers.Length > 1) ? launchers[1] : null;
        Projectile projectile2 = (null != launcher2) ? launcher2.m_ProjectilePrefab : null;
        Hardpoints[] hardpoints2 = (null != projectile2) ? projectile2.GetComponentsInChildren<Hardpoints>(true) : null;
        Hardpoints hardpoint2 = (hardpoints2 != null && hardpoints2.Length > 0) ? hardpoints2[0] : null;
        LoadoutLauncher launcher3 = (null != hardpoint2) ? hardpoint2.GetPrefabLoadout(0) as LoadoutLauncher : null;
        Projectile projectile3 = (null != launcher3) ? launcher3.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == projectile3 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return projectile3.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher3 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // The cooldown is turned into a rate: a cooldown of 0.25 gives 1 / 0.25 = 4 and
                // prints "4/" plus the translated suffix.
                return (1 / launcher3.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats3:
                if (null == spawnLauncher || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return (1 / spawnLauncher.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats4:
                if (null == energyPool || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return energyPool.m_Max.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_Gyrobomber : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        // This uses the same launcher layout as the turret tooltip but skips the first launcher's
        // hardpoint. The first launcher only supplies the EnergyPool for Stats3, while the second
        // launcher's hardpoint loadout supplies damage and fire rate.
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (launchers.Length > 0) ? launchers[0] : null;
        Projectile projectile = (null != launcher) ? launcher.m_ProjectilePrefab : null;
        EnergyPool energyPool = (null != projectile) ? projectile.GetComponent<EnergyPool>() : null;
        LoadoutLauncher launcher2 = (launchers.Length > 1) ? launchers[1] : null;
        Projectile projectile2 = (null != launcher2) ? launcher2.m_ProjectilePrefab : null;
        Hardpoints[] hardpoints2 = (null != projectile2) ? projectile2.GetComponentsInChildren<Hardpoints>(true) : null;
        Hardpoints hardpoint2 = (hardpoints2 != null && hardpoints2.Length > 0) ? hardpoints2[0] : null;
        LoadoutLauncher launcher3 = (null != hardpoint2) ? hardpoint2.GetPrefabLoadout(0) as LoadoutLauncher : null;
        Projectile projectile3 = (null != launcher3) ? launcher3.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == projectile3 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return projectile3.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher3 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // A cooldown of 0.5 prints "2/" followed by the translated suffix.
                return (1 / launcher3.m_Cooldown).ToString("G4") + "/" + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats3:
                if (null == energyPool || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return energyPool.m_Max.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_HammerChainLightning : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        // Charges default to 0, so when the projectile or its sticky spawn projectile is missing,
        // Stats2 prints "0" rather than "---".
        int chargeCount = 0;
        if (projectile != null)
        {
            // The charge count is read from the sticky projectile that the thrown projectile
            // spawns, not from the thrown projectile itself.
            Projectile spawnProjectile = projectile.m_SpawnStickyProjectile;
            if (spawnProjectile != null)
            {
                chargeCount = spawnProjectile.m_StickyPropagationCharges;
            }
        }
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                // G4 prints up to four significant digits, so 12.5 stays "12.5" where F0 would
                // round it.
                return projectile.m_AreaOfEffectEnergyDamage.ToString("G4");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return chargeCount.ToString("G4");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_HammerThrow : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                // This shows the direct energy damage of the launcher's prefab with up to four
                // significant digits and no sign change.
                return projectile.m_EnergyDamage.ToString("G4");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }

}

public class UITooltip_Loadout_Heal : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        // The launcher and the LoadoutHeal are looked up independently among the loadout's object
        // and its descendants, inactive ones included. Either one may be missing without affecting
        // the other's fields.
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (launchers.Length > 0) ? launchers[0] : null;
        LoadoutHeal[] loadoutHeals = LoadoutInstance.GetComponentsInChildren<LoadoutHeal>(true);
        LoadoutHeal loadoutHeal = (loadoutHeals.Length > 0) ? loadoutHeals[0] : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == loadoutHeal || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return loadoutHeal.m_StaticHeal.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher || null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // Area energy damage is negated, so -20 prints "20".
                return (-launcher.m_ProjectilePrefab.m_AreaOfEffectEnergyDamage).ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (null == launcher || null == launcher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // F0 rounds the radius to a whole number.
                return launcher.m_ProjectilePrefab.m_AreaOfEffectRadius.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_HealingSalve : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        // The sticky projectile spawned by the main projectile supplies the area value in Stats2.
        // It stays null when the main projectile is missing.
        Projectile spawned = (null != projectile) ? projectile.m_SpawnStickyProjectile : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                // Both energy values are negated for display, so a direct damage of -35 shows
                // "35".
                return (-projectile.m_EnergyDamage).ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == spawned) { return "---"; }
                return (-spawned.m_AreaOfEffectEnergyDamage).ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == thisLauncher) { return "---"; }
                // The charge count comes from the launcher itself, so it still shows when the
                // prefab is unassigned.
                return thisLauncher.m_MaxCharges.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_HealingStorm : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (null == projectile || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // Damage divided by frequency is negated: -30 / 2 = -15 prints "15/" plus the
                // translated suffix.
                return ((projectile.m_AreaOfEffectEnergyDamage / projectile.m_AreaOfEffectFrequency) * -1).ToString("F0") + "/" + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats2:
                if (null == projectile || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return projectile.m_Lifetime.ToString("F0") + LocalizationManager.Translate("Tooltip_s");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_Hoarfrost : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = (null != thisLauncher) ? thisLauncher.m_ProjectilePrefab : null;
        // The Hardpoints must be on the projectile prefab's own object, because GetComponent does
        // not search children.
        Hardpoints hardpoint = (null != projectile) ? projectile.GetComponent<Hardpoints>() : null;
        // Slot 0 of the hardpoint's prefabs is cast to LoadoutMulti. This throws if the slot holds
        // another loadout type, and the indexer throws if the collection is empty.
        LoadoutMulti loadout = (null != hardpoint) ? (LoadoutMulti)hardpoint.m_LoadoutPrefabs[0] : null;
        LoadoutLauncher[] launchers = (null != loadout) ? loadout.GetComponentsInChildren<LoadoutLauncher>(true) : null;
        Projectile spawnedProjectile = null;
        if (null != launchers)
        {
            foreach (LoadoutLauncher spawnLauncher in launchers)
            {
                // The first launcher with an assigned prefab whose object name ends in "a" is
                // chosen. Launchers are visited in the order returned, so renaming or reordering
                // children changes which projectile the tooltip describes.
                if (spawnLauncher.m_ProjectilePrefab != null && spawnLauncher.name.EndsWith("a"))
                {
                    spawnedProjectile = spawnLauncher.m_ProjectilePrefab;
                    break;
                }
            }

        }
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == spawnedProjectile) { return "---"; }
                // All three stats come from that single chosen projectile.
                return spawnedProjectile.m_EnergyDamage.ToString("G4");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == spawnedProjectile) { return "---"; }
                return spawnedProjectile.m_Lifetime.ToString("G4") + LocalizationManager.Translate("Tooltip_s");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == spawnedProjectile) { return "---"; }
                return spawnedProjectile.m_AreaOfEffectEnergyDamage.ToString("G4");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_Horns : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // The prefab is read straight from the cast launcher, and the cast throws if the
                // loadout is another type.
                if (null == thisLauncher.m_ProjectilePrefab || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return thisLauncher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_HyperionsEcho : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        // The cast throws if the loadout is not a LoadoutMulti.
        LoadoutMulti loadoutMulti = (LoadoutMulti)LoadoutInstance;
        Projectile projectile = null;
        LoadoutLauncher launcher = null;

        // With no child objects, every field returns "---", including fields the base tooltip
        // would otherwise handle.
        if (null == loadoutMulti) { return "---"; }
        else if (loadoutMulti.transform.childCount <= 0) { return "---"; }
        else
        {
            // Only direct children are checked. The first child carrying a LoadoutLauncher wins,
            // and the null check skips later children even if that launcher has no prefab.
            foreach (Transform trans in loadoutMulti.transform)
            {
                if (launcher == null)
                {
                    launcher = trans.GetComponent<LoadoutLauncher>();
                    if (null != launcher)
                    {
                        projectile = launcher.m_ProjectilePrefab;
                    }
                }
            }
            switch (EnumIndex)
            {
                case UITooltip.StatFields.Text_Stats1:
                    if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                    // Area damage is negated, so -60 prints "60".
                    return (projectile.m_AreaOfEffectEnergyDamage * -1).ToString("F0");
            }
            return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
        }
    }
}

public class UITooltip_Loadout_Iaido_Beam : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // Stats1 shows the energy damage of the first and last entries as a range, so 20
                // and 80 print "20-80". A single entry prints its value twice, for example
                // "50-50".
                if (thisLauncher.m_BuildUpProjectilePrefab == null || thisLauncher.m_BuildUpProjectilePrefab.Length <= 0 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                return thisLauncher.m_BuildUpProjectilePrefab[0].m_EnergyDamage.ToString("F0") + "-" + thisLauncher.m_BuildUpProjectilePrefab[thisLauncher.m_BuildUpProjectilePrefab.Length - 1].m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats5:
                if (thisLauncher.m_BuildUpProjectilePrefab == null || thisLauncher.m_BuildUpProjectilePrefab.Length <= 0 || LoadoutInstance.m_IsPlaceholder) { return "---"; }
                // Stats5 reads the x size of the first entry's BoxCollider, which is in the
                // collider's local space with no transform scale applied, rounded to a whole
                // number.
                UnityEngine.BoxCollider boxCollider = thisLauncher.m_BuildUpProjectilePrefab[0].GetComponent<UnityEngine.BoxCollider>();
                if (null != boxCollider)
                {
                    return boxCollider.size.x.ToString("F0");
                }
                return "---";
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_IceShard : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher thisLauncher = (LoadoutLauncher)LoadoutInstance;
        Projectile projectile = thisLauncher.m_ProjectilePrefab;
        Projectile item = null;
        Projectile shard = null;
        if (null != projectile)
        {
            // Launchers under the projectile prefab are split by name. Launchers whose names
            // contain "Shard" feed Stats3, the rest feed Stats2, and launchers without a prefab
            // are ignored. Because the loop never breaks, the last match of each kind wins.
            LoadoutLauncher[] launchers = projectile.GetComponentsInChildren<LoadoutLauncher>(true);
            foreach (LoadoutLauncher launcher in launchers)
            {
                if (null == launcher.m_ProjectilePrefab) { continue; }
                // Contains compares ordinally, so the match is case-sensitive.
                if (launcher.name.Contains("Shard"))
                {
                    shard = launcher.m_ProjectilePrefab;
                    continue;
                }
                item = launcher.m_ProjectilePrefab;
            }
        }
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                if (LoadoutInstance.m_IsPlaceholder || null == projectile) { return "---"; }
                return projectile.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (LoadoutInstance.m_IsPlaceholder || null == item) { return "---"; }
                return item.m_AreaOfEffectEnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats3:
                if (LoadoutInstance.m_IsPlaceholder || null == shard) { return "---"; }
                return shard.m_EnergyDamage.ToString("F0");
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}

public class UITooltip_Loadout_Icestars : UITooltip_Loadout
{
    protected override string GetTooltipStatString(Loadout LoadoutInstance, UITooltip.StatFields EnumIndex)
    {
        if (null == LoadoutInstance) { return null; }
        LoadoutLauncher[] launchers = LoadoutInstance.GetComponentsInChildren<LoadoutLauncher>(true);
        LoadoutLauncher launcher = (launchers.Length > 0) ? launchers[0] : null;
        switch (EnumIndex)
        {
            case UITooltip.StatFields.Text_Stats1:
                // Placeholder status is read from the first launcher found rather than from
                // LoadoutInstance, which can differ when the launcher sits on a child object.
                if (null == launcher || launcher.m_IsPlaceholder || null == launcher.m_ProjectilePrefab) { return "---"; }
                return launcher.m_ProjectilePrefab.m_EnergyDamage.ToString("F0");
            case UITooltip.StatFields.Text_Stats2:
                if (null == launcher || launcher.m_IsPlaceholder || null == launcher.m_ProjectilePrefab) { return "---"; }
                // The sticky chance is shown as a percentage: 0.15 becomes "15%", with up to four
                // significant digits.
                return (launcher.m_ProjectilePrefab.m_ChanceToApplySticky * 100.0f).ToString("G4") + "%";
            case UITooltip.StatFields.Text_Stats3:
                if (null == launcher || launcher.m_IsPlaceholder || null == launcher.m_ProjectilePrefab || null == launcher.m_ProjectilePrefab.m_SpawnStickyProjectile) { return "---"; }
                // Stats3 repeats this for the sticky projectile spawned by the main projectile,
                // and shows "---" when none is assigned.
                return (launcher.m_ProjectilePrefab.m_SpawnStickyProjectile.m_ChanceToApplySticky * 100.0f).ToString("G4") + "%";
        }
        return base.GetTooltipStatString(LoadoutInstance, EnumIndex);
    }
}
