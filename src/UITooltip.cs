/*
 * Fills a tooltip's child SpriteText labels from either a ship hull package or a loadout, showing
 * current stats, the next upgrade's differing stats and, for loadouts, a level requirement
 * warning. Each label is found as a child transform whose name comes from a string table indexed
 * by StatFields. Stat text comes from the virtual GetTooltipStatString overloads, which return
 * empty text here and are overridden per item type. For each stat index, the current value is
 * written first and kept in an array so that the next-level pass can compare against it.
 */
using UnityEngine;
using QuavaVo.Localization;

public class UITooltip : MonoBehaviour
{
    /// <summary>
    /// Each value is used as an index into both name tables and into the per-call value arrays, so
    /// the enum's order and count must match the arrays entry for entry.
    /// </summary>
    public enum StatFields
    {
        Text_Stats1 = 0,
        Text_Stats2,
        Text_Stats3,
        Text_Stats4,
        Text_Stats5,
        Text_Stats6,
        Text_Stats7,
        Text_StatsEnergy,
        Text_StatsMana,
        Text_StatsCooldown,
        Text_StatsCargo,
        Text_Name,
        Text_Hotkey,
        Text_Description,
        Text_LevelReq,
        Text_LevelReqNumber
    }

    // array strings must match the enum above.
    public static string[] sStatFieldStrings = new string[]{
        "Text_Stats1",
        "Text_Stats2",
        "Text_Stats3",
        "Text_Stats4",
        "Text_Stats5",
        "Text_Stats6",
        "Text_Stats7",
        "Text_StatsEnergy",
        "Text_StatsMana",
        "Text_StatsCooldown",
        "Text_StatsCargo",
        "Text_Name",
        "Text_Hotkey",
        "Text_Description",
        "Text_LevelReq",
        "Text_LevelReqNumber" };

    /// <summary>
    /// The "next" label names are used for the upgrade pass. The last five entries equal those in
    /// sStatFieldStrings, so name, hotkey, description and level requirement lookups through either
    /// table reach the same children.
    /// </summary>
    public static string[] sStatFieldNextStrings = new string[]{
        "Text_StatsNext1",
        "Text_StatsNext2",
        "Text_StatsNext3",
        "Text_StatsNext4",
        "Text_StatsNext5",
        "Text_StatsNext6",
        "Text_StatsNext7",
        "Text_StatsEnergyNext",
        "Text_StatsManaNext",
        "Text_StatsCooldownNext",
        "Text_StatsCargoNext",
        "Text_Name",
        "Text_Hotkey",
        "Text_Description",
        "Text_LevelReq",
        "Text_LevelReqNumber" };

    /// <summary>
    /// Indexed directly by an upgrade level, so that level must be 0 to 3; the Basic entry adds no
    /// prefix.
    /// </summary>
    public static string[] sLevelColorStrings = new string[4]
    {
        "",             // Basic
        "[#00FF00]",    // Pro
        "[#0066FF]",    // Elite
        "[#E20BE2]"    // Champion
    };

    public static string sPerkColorString = "[#7C3B00]";

    public static string sLevelRequirementString = "Upgrade requires level";

    /// <summary>
    /// Set by the hull overload of UpdateTooltipValues and read through GetLevel by subclasses
    /// while their stat strings are built.
    /// </summary>
    private int m_Level = 0;

    public int GetLevel()
    {
        return m_Level;
    }

    public virtual void UpdateTooltipValues(ShipUpgradePackage HullInstance, int Level, int OptionID)
    {
        // Stored before the null check, so GetLevel reports the requested level even when no hull
        // is given.
        m_Level = Level;

        if(null == HullInstance)
        {
            return;
        }

        Transform tempObj = null;
        SpriteText spriteText = null;

        string[] names = null;
        string[] currentValues = null;
        string[] nextValues = null;

        // The hull's component references are checked before any stat is read from it; the next
        // package gets the same call before its own pass.
        HullInstance.CheckComponentReferences();

        // Current ship stats.
        {
            names = sStatFieldStrings;
            currentValues = new string[names.Length];

            // OptionOverride
            QuavaVoAPIModels.Option option = null;
            // A negative OptionID skips the lookup, and a failed lookup also leaves option null,
            // which blanks the name label below.
            if (OptionID < 0 || !EndGamesAPIUtilities.GetOption(OptionID, out option, Locale.xx))
                option = null;

            // Name
            tempObj = transform.Find(names[(int)StatFields.Text_Name]);

            if (null != tempObj)
            {
                spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                // The name is prefixed with the colour for the hull's own upgrade level, so
                // m_UpgradeLevel must stay within 0 to 3.
                if (null != option)
                    spriteText.Text = sLevelColorStrings[HullInstance.m_UpgradeLevel] + option.Name;
                else
                    spriteText.Text = string.Empty;
            }

            // Stats
            for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
            {
                tempObj = transform.Find(names[(int)index]);

                if (null != tempObj)
                {
                    spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                    // The current value is saved per index so the next-level pass can hide values
                    // that do not change. It stays null when the label is missing.
                    currentValues[(int)index] = GetTooltipStatString(HullInstance, index);
                    spriteText.Text = currentValues[(int)index];
                }
            }
        }

        // Next ship stats. Color for player info.
        {
            names = sStatFieldNextStrings;
            nextValues = new string[names.Length];

            // With no next package, every next-stat label is cleared instead, so stale text from
            // an earlier hull does not remain.
            if (null != HullInstance.m_NextUpgradePackagePrefab)
            {
                string strColor = string.Empty;
                string strCloser = string.Empty;

                // Next values are wrapped as colour + "(" + value + ")". For example, a next
                // package at level 1 with value "15" shows sLevelColorStrings[1] + "(15)".
                strColor = sLevelColorStrings[HullInstance.m_NextUpgradePackagePrefab.m_UpgradeLevel] + "(";
                strCloser = ")";

                HullInstance.m_NextUpgradePackagePrefab.CheckComponentReferences();

                for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
                {
                    tempObj = transform.Find(names[(int)index]);

                    if (null == tempObj)
                    {
                        continue;
                    }

                    spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                    nextValues[(int)index] = GetTooltipStatString(HullInstance.m_NextUpgradePackagePrefab, index);

                    // Hide identical values.
                    if(null != nextValues[(int)index] && nextValues[(int)index].Length > 0)
                    {
                        // An unchanged value is blanked. For example, current "12" and next "12"
                        // give "", while next "15" is wrapped. If the current label was missing,
                        // its entry is null, Equals returns false and the next value is shown.
                        if(nextValues[(int)index].Equals(currentValues[(int)index]))
                        {
                            nextValues[(int)index] = string.Empty;
                        }
                        else
                        {
                            nextValues[(int)index] = strColor + nextValues[(int)index] + strCloser;
                        }
                    }

                    spriteText.Text = nextValues[(int)index];
                }
            }
            else
            {
                // Clear out empty extra values.
                for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
                {
                    tempObj = transform.Find(names[(int)index]);

                    if (null != tempObj)
                    {
                        spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                        spriteText.Text = string.Empty;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Works like the hull overload but also fills hotkey and description and handles the level
    /// requirement. When OwnerNode is left at its default it is null, and the player level is
    /// fetched by message instead.
    /// </summary>
    public virtual void UpdateTooltipValues(Loadout LoadoutInstance, PlayerNode OwnerNode = default(PlayerNode), int HardpointSlotIndex = -1)
    {
        if (null == LoadoutInstance)
        {
            return;
        }

        Transform tempObj = null;
        SpriteText spriteText = null;

        string[] names = null;
        string[] currentValues = null;
        string[] nextValues = null;

        {
            names = sStatFieldStrings;
            currentValues = new string[names.Length];

            // Name
            tempObj = transform.Find(names[(int)StatFields.Text_Name]);

            if (null != tempObj)
            {
                spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                spriteText.Text = sLevelColorStrings[LoadoutInstance.m_UpgradeLevel] + LoadoutInstance.m_DisplayName;
            }

            // Hotkey
            tempObj = transform.Find(names[(int)StatFields.Text_Hotkey]);

            if (null != tempObj)
            {
                spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                // HardpointSlotIndex is passed through as given; -1 is the default when no slot is
                // specified.
                spriteText.Text = LoadoutInstance.GetHotkeyDisplayString(false, HardpointSlotIndex);
            }

            // Description
            tempObj = transform.Find(names[(int)StatFields.Text_Description]);

            if (null != tempObj)
            {
                spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                spriteText.Text = LoadoutInstance.m_DisplayDescription;
            }

            // Stats
            for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
            {
                tempObj = transform.Find(names[(int)index]);

                if (null != tempObj)
                {
                    spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                    currentValues[(int)index] = GetTooltipStatString(LoadoutInstance, index);
                    spriteText.Text = currentValues[(int)index];
                }
            }
        }

        // Next ship stats. Color for player info.
        {
            names = sStatFieldNextStrings;
            nextValues = new string[names.Length];

            // The level requirement labels are handled only inside this branch. The else branch
            // clears them, so they never show for a loadout without a next level.
            if (null != LoadoutInstance.m_NextLevelLoadoutPrefab)
            {
                string strColor = string.Empty;
                string strCloser = string.Empty;

                strColor = sLevelColorStrings[LoadoutInstance.m_NextLevelLoadoutPrefab.m_UpgradeLevel] + "(";
                strCloser = ")";

                for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
                {
                    tempObj = transform.Find(names[(int)index]);

                    if (null == tempObj)
                    {
                        continue;
                    }

                    spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                    nextValues[(int)index] = GetTooltipStatString(LoadoutInstance.m_NextLevelLoadoutPrefab, index);

                    // Hide identical values.
                    if (null != nextValues[(int)index] && nextValues[(int)index].Length > 0)
                    {
                        if(nextValues[(int)index].Equals(currentValues[(int)index]))
                        {
                            nextValues[(int)index] = string.Empty;
                        }
                        else
                        {
                            nextValues[(int)index] = strColor + nextValues[(int)index] + strCloser;
                        }
                    }

                    spriteText.Text = nextValues[(int)index];
                }

                { // Level Req
                    // Starts at -1, so if no node is given and nothing supplies a level, the check
                    // below treats the player as under-levelled for any minimum of 0 or more.
                    int playerLevel = -1;

                    // Tooltips on From Player panel use provided Node.
                    if(null != OwnerNode)
                    {
                        playerLevel = OwnerNode.Metrics.Level;
                    }
                    else // Default to active player.
                    {
                        Transform parent = LoadoutInstance.transform.parent;

                        if (null != parent)
                        {
                            // playerLevel is passed by ref so a receiver on the parent object can
                            // write the level into it. If the loadout has no parent, no message is
                            // sent and the value stays -1.
                            Messenger<int>.Broadcast(LoadoutInstance.transform.parent.gameObject, MsgKeys.GetPlayerLevel, ref playerLevel);
                        }
                    }

                    // Highlight if insufficient level.
                    if (playerLevel < LoadoutInstance.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel)
                    {
                        const string levelReqCol = "[#FFA200]";

                        tempObj = transform.Find(names[(int)StatFields.Text_LevelReq]);

                        if(null != tempObj)
                        {
                            spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                            spriteText.Text = levelReqCol + sLevelRequirementString;
                        }

                        tempObj = transform.Find(names[(int)StatFields.Text_LevelReqNumber]);

                        if (null != tempObj)
                        {
                            spriteText = tempObj.gameObject.GetComponent<SpriteText>();
                            // The int minimum level is concatenated straight after the colour tag,
                            // for example levelReqCol + "6".
                            spriteText.Text = levelReqCol + LoadoutInstance.m_NextLevelLoadoutPrefab.m_MinUpgradeLevel;
                        }
                    }
                    else
                        HideLevelRequirement(names);
                }
            }
            else
            {
                // Clear out empty extra values.
                for (StatFields index = StatFields.Text_Stats1; index <= StatFields.Text_Stats7; ++index)
                {
                    tempObj = transform.Find(names[(int)index]);

                    if (null != tempObj)
                    {
                        spriteText = tempObj.gameObject.GetComponent<SpriteText>();

                        spriteText.Text = string.Empty;
                    }
                }

                // Uses the next-name table, which holds the same level requirement names as the
                // current one.
                HideLevelRequirement(names);
            }
        }
    }

    /// <summary>
    /// Sets only the name label. loadoutUpgradeLevel indexes sLevelColorStrings and must be 0 to 3.
    /// </summary>
    public void UpdateTooltipName(string name, int loadoutUpgradeLevel)
    {
        Transform tempObj = transform.Find(sStatFieldStrings[(int)StatFields.Text_Name]);

        if (null != tempObj)
        {
            SpriteText spriteText = tempObj.gameObject.GetComponent<SpriteText>();
            spriteText.Text = sLevelColorStrings[loadoutUpgradeLevel] + name;
        }
    }

    public void UpdateTooltipDescription(string description)
    {
        Transform tempObj = transform.Find(sStatFieldStrings[(int)StatFields.Text_Description]);

        if (null != tempObj)
        {
            SpriteText spriteText = tempObj.gameObject.GetComponent<SpriteText>();
            spriteText.Text = description;
        }

    }

    /// <summary>
    /// Base version: null for a null hull, otherwise an empty string, so a plain UITooltip shows
    /// blank stats. An empty next value is shown as is, without the brackets.
    /// </summary>
    protected virtual string GetTooltipStatString(ShipUpgradePackage HullInstance, StatFields EnumIndex)
    {
        if(null == HullInstance)
        {
            return null;
        }

        string strValue = string.Empty;

        return strValue;
    }

    /// <summary>
    /// Base version for loadouts: null for a null loadout, otherwise empty. Subclasses return their
    /// own text for the indices they handle and call this for the rest.
    /// </summary>
    protected virtual string GetTooltipStatString(Loadout LoadoutInstance, StatFields EnumIndex)
    {
        if (null == LoadoutInstance)
        {
            return null;
        }

        string strValue = string.Empty;

        return strValue;
    }

    /// <summary>
    /// Blanks both level requirement labels. The caller's name table is indexed with the two level
    /// requirement fields, and a missing child is skipped.
    /// </summary>
    protected virtual void HideLevelRequirement(string[] FieldNames)
    {
        Transform tempObj = null;
        SpriteText spriteText = null;

        tempObj = transform.Find(FieldNames[(int)StatFields.Text_LevelReq]);

        if (null != tempObj)
        {
            spriteText = tempObj.gameObject.GetComponent<SpriteText>();
            spriteText.Text = string.Empty;
        }

        tempObj = transform.Find(FieldNames[(int)StatFields.Text_LevelReqNumber]);

        if (null != tempObj)
        {
            spriteText = tempObj.gameObject.GetComponent<SpriteText>();
            spriteText.Text = string.Empty;
        }
    }
}
