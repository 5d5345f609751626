/*
 * Static helpers that sit in front of a message bus: most queries broadcast a named "DrameLor:"
 * request with ref arguments and read back whatever a listener wrote into them. When nothing comes
 * back, most of them fall back to a default such as null, 0, false or tier 1. Option lookups build
 * on each other: GetOption fetches an option and may swap in a localized copy, GetHasOption adds
 * the ownership query, and GetCanUseOption adds a caller-supplied condition broadcast. Count
 * changes go out as "DrameLor:SetOption" records followed by an "OptionCountIncremented" or
 * "OptionCountDecremented" notice, and SaveOptions persists them through a separate broadcast.
 * Other regions cover UI alpha and hiding, query strings, mastery levels, tiers read from option
 * extras, appointments, discipline, subscriptions, social tag substitution and reward multipliers.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using ENDGames.Localization;

public static class EndGamesAPIUtilities 
{
    public enum InvalidButtonBehavior
    {
        Hide,
        Disable,
    }

    #region Generic
    /// <summary>
    /// Writes only the alpha channel of every SpriteRoot and SpriteText on Control and its
    /// children, leaving RGB as it was; a null Control does nothing. For example, Alpha 128 becomes
    /// 128/255, about 0.502.
    /// </summary>
    public static void SetControlAlpha(GameObject Control, int Alpha)
    {
        if (null != Control)
        {
            Alpha = Mathf.Clamp(Alpha, 0, 255);

            SpriteRoot[] uiSprites = Control.GetComponentsInChildren<SpriteRoot>();
            foreach(SpriteRoot sprite in uiSprites)
            {
                Color color = sprite.Color;
                color.a = ColorRGBAToScalar(Alpha);
                sprite.SetColor(color);
            }
            SpriteText[] textSprites = Control.GetComponentsInChildren<SpriteText>();
            foreach (SpriteText text in textSprites)
            {
                Color color = text.Color;
                color.a = ColorRGBAToScalar(Alpha);
                text.SetColor(color);
            }
        }
    }

    // 0-255 -> 0-1
    public static float ColorRGBAToScalar(int RGBA)
    {
        // Out-of-range input is clamped before dividing, so 300 gives 1.0 and -5 gives 0.
        return (Mathf.Clamp(RGBA, 0, 255)/255.0f);
    }

    // 0-1 -> 0-255
    public static float ColorScalarToRGBA(float Scalar)
    {
        // The result is not rounded, so 0.5 gives 127.5.
        return (Mathf.Clamp(Scalar, 0.0f, 1.0f) * 255.0f);
    }

    /// <summary>
    /// Hides or shows in separate passes: auto sprite controls, SpriteBase and SpriteText Hide
    /// calls, then alpha, then Renderer.enabled. A null Control does nothing.
    /// </summary>
    public static void HideControl(GameObject Control, bool DoHide)
    {
        if(null != Control)
        {
            // Hide auto sprites
            AutoSpriteControlBase[] randomShader = Control.GetComponentsInChildren<AutoSpriteControlBase>();
            foreach (AutoSpriteControlBase control in randomShader)
            {
                control.Hide(DoHide);
            }

            // Hide 2-D sprites
            SpriteBase[] uiSprites = Control.GetComponentsInChildren<SpriteBase>();
            foreach(SpriteBase sprite in uiSprites)
            {
                sprite.Hide(DoHide);
            }

            // Hide 2-D text
            SpriteText[] textSprites = Control.GetComponentsInChildren<SpriteText>();
            foreach (SpriteText text in textSprites)
            {
                text.Hide(DoHide);
            }

            // Showing forces alpha to 255, so any partial alpha set earlier with SetControlAlpha
            // is lost when the control is unhidden.
            SetControlAlpha(Control, (!DoHide ? 255 : 0));

            // Hide Renderers
            Renderer[] renderers = Control.GetComponentsInChildren<Renderer>();
            foreach(Renderer renderer in renderers)
            {
                renderer.enabled = !DoHide;
            }
        }
    }

    #endregion Generic

    #region EndGames API Helpers

    public static void SaveOptions()
    {
        // Only broadcasts the request; the listener does the persisting. AttemptToUse calls this
        // right after DecrementOptionCount.
        Messenger.BroadcastToAllListeners("DrameLor:SaveUserOptions");
    }

    // returns current user's options
    // this Option's user value will contain this user's value if applicable.
    public static bool GetOption(int OptionID, out QuavaVoAPIModels.Option Option, out bool HasOption)
    {
        // The return value says whether the option exists, while HasOption says whether the user
        // owns it. The ownership query runs only when the option was found; otherwise HasOption
        // stays false.
        HasOption = false;
        if (GetOption(OptionID, out Option))
        {
            int invalid = -1;
            Messenger<int, int, bool>.BroadcastToAllListeners("DrameLor:HasOption", ref OptionID, ref invalid, ref HasOption);
            return true;
        }

        return false;
    }

    // find option given Locale
    public static bool GetOption(int OptionID, out QuavaVoAPIModels.Option Option, Locale locale = Locale.xx)
    {
        // Option starts null so that, when no listener fills it, the method returns false; an ID
        // of -1 skips the broadcast.
        Option = null;
        if (OptionID != -1)
        {
            Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref OptionID, ref Option);

            // translate the option
            if (Option != null && EndGamesAPI.m_OptionsLocal != null && EndGamesAPI.m_OptionsLocal.ContainsKey(locale) && EndGamesAPI.m_OptionsLocal[locale].ContainsKey(OptionID))
            {
                // The swap happens only when the localized map has both the locale and the ID. The
                // object returned is the instance stored in m_OptionsLocal, so its UserValues are
                // overwritten there as well.
                QuavaVoAPIModels.Option localOption = EndGamesAPI.m_OptionsLocal[locale][OptionID];
                localOption.UserValues = Option.UserValues; // clone the values

                Option = localOption;
            }
        }

        // True for any option that came back, whether or not a localized copy replaced it.
        return Option != null;
    }

    /// <summary>
    /// Flattens the returned dictionary's values into an array in enumeration order; with no result
    /// it returns an empty array, not null.
    /// </summary>
    public static QuavaVoAPIModels.Option[] GetOptionsByType(string type)
    {
        List<QuavaVoAPIModels.Option> options = new List<QuavaVoAPIModels.Option>();
        Dictionary<int, QuavaVoAPIModels.Option> allOptions = null;

        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref allOptions);
        if (allOptions != null)
        {
            options.AddRange(allOptions.Values);    
        }

        return options.ToArray();
    }

    // See if an option exists, whether we have it or don't
    public static bool DoesOptionExist(int OptionID)
    {
        // Unlike GetOption, this does no locale swap and no ownership query, so it reports
        // existence alone.
        QuavaVoAPIModels.Option option = null;
        if (OptionID != -1)
        {
            Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref OptionID, ref option);
        }
        return option != null;
    }

    // See if we have an option or not, ignoring unlocked
    public static bool GetHasOption(int OptionID, out QuavaVoAPIModels.Option Option)
    {
        bool hasOption;
        // True only when the option was found and the HasOption listener set hasOption to true.
        if (GetOption(OptionID, out Option, out hasOption) && Option != null && hasOption)
        {
            return true;
        }

        return false;
    }

    public static bool GetHasOption(int OptionID)
    {
        QuavaVoAPIModels.Option option;
        return GetHasOption(OptionID, out option);
    }

    /// <summary>
    /// Ownership is checked first, so the condition message is never broadcast for an option the
    /// user lacks.
    /// </summary>
    public static bool GetCanUseOption(int OptionID, string ConditionCheckMessage, out QuavaVoAPIModels.Option Option)
    {
        // see if we have our option
        if (!GetHasOption(OptionID, out Option))
        {
            return false;
        }

        // check extra conditions using ConditionCheckMessage
        if (ConditionCheckMessage != string.Empty)
        {
            bool canUse = false;
            // canUse is respected only when the broadcast returns true. When it returns false, the
            // condition is treated as passed and the option counts as usable.
            if (Messenger<bool>.BroadcastToAllListeners(ConditionCheckMessage, ref canUse))
            {
                if (!canUse) return false;
            }
        }

        return true;
    }

    public static bool GetCanUseOption(int OptionID, string ConditionCheckMessage)
    {
        QuavaVoAPIModels.Option option;
        return GetCanUseOption(OptionID, ConditionCheckMessage, out option);
    }

    /// <summary>
    /// Reads the current user's record; a missing record reports locked.
    /// </summary>
    public static bool GetOptionUnlocked(int OptionID)
    {
        bool unlocked = false;

        QuavaVoAPIModels.UserOption uo = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref OptionID, ref uo);
        if (uo != null)
        {
            unlocked = uo.Unlocked;
        }

        return unlocked;
    }

    public static int GetOptionCount(int OptionID)
    {
        int count = 0;

        QuavaVoAPIModels.UserOption uo = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref OptionID, ref uo);
        if (uo != null)
        {
            // Zero or negative counts both report as 0.
            if (uo.Count > 0) count = uo.Count;
        }

        return count;
    }

    public static int GetOptionCount(long AccountID, int OptionID)
    {
        int count = 0;

        QuavaVoAPIModels.UserOption uo = null;

        // A negative AccountID means the current user, so -1 goes to "DrameLor:GetUserOption" and
        // 0 or above goes to the specific-account query.
        if (AccountID < 0)
        {
            Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref OptionID, ref uo);
        }
        else
        {
            Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref AccountID, ref OptionID, ref uo);
        }

        if (uo != null)
        {
            if (uo.Count > 0) count = uo.Count;
        }

        return count;
    }

    public static bool GetOptionUnlocked(long AccountID, int OptionID)
    {
        bool unlocked = false;

        QuavaVoAPIModels.UserOption uo = null;

        // Same account split as GetOptionCount: negative means the current user.
        if (AccountID < 0)
        {
            Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref OptionID, ref uo);
        }
        else
        {
            Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref AccountID, ref OptionID, ref uo);
        }

        if (uo != null)
        {
            unlocked = uo.Unlocked;
        }

        return unlocked;
    }

    /// <summary>
    /// Sends one "DrameLor:SetOption" purchase record per unit, so Count 3 sends three. A Count of 0
    /// or less sends none, but "OptionCountIncremented" is still broadcast. The count is read after
    /// the loop.
    /// </summary>
    public static void IncrementOptionCount(int OptionID, int Count)
    {
        // Option is fetched before the loop so the count reported afterwards can be read from the
        // same instance.
        QuavaVoAPIModels.Option option;
        GetOption(OptionID, out option, Locale.xx); // clone is NOT acceptable

        for (int i = 0; i < Count; ++i )
        {
            string unlockMessage = null;
            int purchasedUsageType = 0;
            float purchasedProgressType = QuavaVoAPIModels.UserOption.s_ProgressPurchased;
            Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref OptionID, ref purchasedUsageType, ref purchasedProgressType, ref unlockMessage);
        }

        // The number comes from the Option fetched before the loop, so it reflects the SetOption
        // records only if listeners update that same instance. If the ID was not found, option is
        // null here.
        int count = option.UserValues.Count;
        Messenger<int, int>.BroadcastToAllListeners("OptionCountIncremented", ref OptionID, ref count);
    }

    public static void IncrementOptionCount(int OptionID)
    {
        // Adds a single unit.
        IncrementOptionCount(OptionID, 1);
    }

    /// <summary>
    /// Sends exactly one "used" record regardless of the current count, then reports the count read
    /// from the Option fetched at the start.
    /// </summary>
    public static void DecrementOptionCount(int OptionID)
    {
        QuavaVoAPIModels.Option option;
        GetOption(OptionID, out option, Locale.xx); // clone is NOT acceptable

        int usedUsageType = 0;
        float usedProgressType = QuavaVoAPIModels.UserOption.s_ProgressUsed;
        string dummy = null;

        Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref OptionID, ref usedUsageType, ref usedProgressType, ref dummy);

        int count = option.UserValues.Count;
        Messenger<int, int>.BroadcastToAllListeners("OptionCountDecremented", ref OptionID, ref count);
    }
    #endregion EndGames API Helpers

    #region WWW helpers
    /// <summary>
    /// Joins key=value pairs with '&amp;', escaping values but not keys; each key must be a string
    /// because of the foreach cast. The order follows Hashtable enumeration, and an empty table
    /// gives an empty string.
    /// </summary>
    public static string GetQueryString(Hashtable query)
    {
        string queryString = string.Empty;

        foreach (string key in query.Keys)
        {
            queryString += key + "=" + WWW.EscapeURL(query[key].ToString()) + "&";
        }

        if (queryString.Length > 0)
        {
            // Drops the trailing '&' left by the loop, so {a:1, b:2} gives "a=1&b=2" in some
            // order.
            queryString = queryString.Remove(queryString.Length - 1, 1);
        }

        return queryString;
    }
    #endregion WWW helpers

    #region Mastery
    /// <summary>
    /// Picks the highest Lvl whose XP threshold is at or below XP; PrevXP is that threshold. With
    /// levels 1:0, 2:100 and 3:250, XP 180 gives Level 2, PrevXP 100 and NextXP 250, while XP 300
    /// gives Level 3, PrevXP 250 and NextXP 0.
    /// </summary>
    public static void GetMasteryInfo(int XP, out int Level, out int PrevXP, out int NextXP)
    {
        Level = PrevXP = NextXP = 0;
        Dictionary<short, QuavaVoAPIModels.GameLevel> masterys = null;
        Messenger<Dictionary<short, QuavaVoAPIModels.GameLevel>>.BroadcastToAllListeners("DrameLor:GetMasteryLevels", ref masterys);
        if(masterys == null)
            return;

        // find our current level
        foreach(QuavaVoAPIModels.GameLevel level in masterys.Values)
        {            
            if(level.XP <= XP && level.Lvl >= Level)
            {
                Level = level.Lvl;
                PrevXP = level.XP;
            }
        }

        // find next level if applicable
        QuavaVoAPIModels.GameLevel next = null;
        // The next level is looked up by key Level+1, so the dictionary must be keyed by level
        // number; when no next level exists, NextXP stays 0.
        if (masterys.TryGetValue((short)(Level+1), out next))
        {
            NextXP = next.XP;
        }
    }

    /// <summary>
    /// Everything stays 0 when the current user has no mastery record for this option; otherwise XP
    /// is the stored value and the level data comes from the XP overload.
    /// </summary>
    public static void GetMasteryInfo(int OptionID, out int XP, out int Level, out int PrevXP, out int NextXP)
    {
        Level = PrevXP = NextXP = XP = 0;
        QuavaVoAPIModels.UserMastery usermastery = null;
        Messenger<int, QuavaVoAPIModels.UserMastery>.BroadcastToAllListeners("DrameLor:GetUserMastery", ref OptionID, ref usermastery);

        if(usermastery != null)
        {            
            XP = usermastery.XP;
            GetMasteryInfo(usermastery.XP, out Level, out PrevXP, out NextXP);
        }
    }

    /// <summary>
    /// Only the level is kept; the other outputs are discarded.
    /// </summary>
    public static int GetMasteryLevel(int OptionID)
    {
        int level, xp, privxp, nextxp;
        GetMasteryInfo(OptionID, out xp, out level, out privxp, out nextxp);
        return level;
    }

    /// <summary>
    /// Same as the option overload, but it asks for a specific account's mastery record.
    /// </summary>
    public static void GetMasteryInfo(long EndAccountID, int OptionID, out int XP, out int Level, out int PrevXP, out int NextXP)
    {
        Level = PrevXP = NextXP = XP = 0;
        QuavaVoAPIModels.UserMastery usermastery = null;
        Messenger<long, int, QuavaVoAPIModels.UserMastery>.BroadcastToAllListeners("DrameLor:GetSpecificUserMastery", ref EndAccountID, ref OptionID, ref usermastery);

        if (usermastery != null)
        {
            XP = usermastery.XP;
            GetMasteryInfo(usermastery.XP, out Level, out PrevXP, out NextXP);
        }
    }

    public static int GetMasteryLevel(long EndAccountID, int OptionID)
    {
        int level, xp, privxp, nextxp;
        GetMasteryInfo(EndAccountID, OptionID, out xp, out level, out privxp, out nextxp);
        return level;
    }

    /// <summary>
    /// Reads the current user's record for the ship and hands it to CalculateHighestTier, so a
    /// missing record gives 1.
    /// </summary>
    public static int GetHighestTier(int OptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref OptionID, ref shipOption);
        return CalculateHighestTier(shipOption);
    }
    
    public static int GetHighestTier(long EndAccountID, int OptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref EndAccountID, ref OptionID, ref shipOption);
        return CalculateHighestTier(shipOption);
    }

    /// <summary>
    /// Starts at 1 and raises the result to the highest "tier" extra among the ship's children that
    /// have a positive Count and appear among the "dragontier" options. For example, children with
    /// tier 2 (count 1) and tier 3 (count 0) give 2.
    /// </summary>
    public static int CalculateHighestTier(QuavaVoAPIModels.UserOption shipOption)
    {
        int tier = 1;
        if (shipOption != null)
        {
            string type = "dragontier";
            Dictionary<int, QuavaVoAPIModels.Option> dragonTierOptions = null;
            Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref dragonTierOptions);

            if (dragonTierOptions != null)
            {
                if (shipOption.Children != null)
                {
                    foreach (QuavaVoAPIModels.UserOption val in shipOption.Children.Values)
                    {
                        // Children that are not held, or are not tier options, are ignored.
                        if (val.Count <= 0) continue;
                        if (!dragonTierOptions.ContainsKey(val.OptionID)) continue;

                        QuavaVoAPIModels.Option option = null;
                        if (!dragonTierOptions.TryGetValue(val.OptionID, out option))
                            continue;

                        // A child whose tier option has no "tier" extra is skipped; a present one
                        // must be numeric for int.Parse.
                        string tierStr = option.GetExtra("tier");
                        if (tierStr != null)
                        {
                            int entityTier = int.Parse(tierStr);
                            if (entityTier > tier)
                            {
                                tier = entityTier;
                            }
                        }
                    }
                }
            }
        }

        return tier;
    }

    /// <summary>
    /// Returns 1 when the option is not found.
    /// </summary>
    public static int GetTierFromOptionID(int tierOptionID)
    {
        QuavaVoAPIModels.Option option;
        if (GetOption(tierOptionID, out option, Locale.xx))
        {
            return GetTierFromOption(option);
        }

        return 1;
    }

    /// <summary>
    /// A non-null option must carry a numeric "tier" extra because it is parsed directly; a null
    /// option gives 1.
    /// </summary>
    public static int GetTierFromOption(QuavaVoAPIModels.Option tierOption)
    {
        if (tierOption != null)
        {
            return int.Parse(tierOption.GetExtra("tier"));
        }

        return 1;
    }

    /// <summary>
    /// Reverse lookup over the "dragontier" options. It returns the first ID in enumeration order
    /// whose tier matches, or -1 when none does.
    /// </summary>
    public static int GetOptionIDFromTier(int tier)
    {
        string type = "dragontier";
        Dictionary<int, QuavaVoAPIModels.Option> dragonTierOptions = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref dragonTierOptions);

        if (dragonTierOptions != null)
        {
            foreach (QuavaVoAPIModels.Option option in dragonTierOptions.Values)
            {
                // Options with a missing or empty tier are skipped rather than parsed.
                string tierStr = option.GetExtra("tier");
                if (!string.IsNullOrEmpty(tierStr))
                {
                    if (int.Parse(tierStr) == tier)
                        return option.OptionID;
                }
            }
        }

        return -1;
    }

    /// <summary>
    /// Empty when the ship option is not found; otherwise the localized Name, a space and
    /// Utilities.ToRoman(tier).
    /// </summary>
    public static string GetTieredName(int shipOptionID, int tier, Locale locale = Locale.xx)
    {
        string tieredName = string.Empty;

        QuavaVoAPIModels.Option option = null;
        if (GetOption(shipOptionID, out option, locale))
        {
            // The numeral comes from the tier argument, not from anything the user holds.
            tieredName = option.Name + " " + Utilities.ToRoman(tier);
        }        

        return tieredName;
    }

    /// <summary>
    /// Looks up the current user's ship record and applies the shared checks below.
    /// </summary>
    public static bool HasAnyTier(int shipOptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref shipOptionID, ref shipOption);
        return HasAnyTier(shipOption);
    }

    public static bool HasAnyTier(long endAccountID, int shipOptionID)
    {
        QuavaVoAPIModels.UserOption shipOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref shipOptionID, ref shipOption);
        return HasAnyTier(shipOption);
    }

    /// <summary>
    /// Null means no ship, and a positive Count means the ship is held outright.
    /// </summary>
    public static bool HasAnyTier(QuavaVoAPIModels.UserOption shipOption)
    {
        if (shipOption == null)
        {
            return false; // do we have this ship?
        }
        else if (shipOption.Count > 0)
        {
            return true; // base player always has tier 1
        }

        // A ship record with no count still qualifies when a held tier child above 1 exists.
        return CalculateHighestTier(shipOption) > 1;
    }
    #endregion Mastery

    #region Appointments
    // if there isn't an appointment, it will return an empty TimeSpan
    public static TimeSpan GetTimeUntilAppointmentFinish(int appointmentID)
    {
        // Only the first appointment in the returned list is used; a finish time already past also
        // gives zero.
        TimeSpan time = new TimeSpan(0);

        List<QuavaVoAPIModels.UserAppointment> appointment = null;
        Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("DrameLor:GetUserAppointments", ref appointment, ref appointmentID);
        if (appointment != null && appointment.Count > 0)
        {
            // FinishTime is compared with DateTime.UtcNow, so it is treated as UTC.
            QuavaVoAPIModels.UserAppointment ua = appointment[0];
            DateTime now = DateTime.UtcNow;
            if (ua.FinishTime > now)
            {
                return ua.FinishTime - now;
            }
        }

        return time;
    }
    #endregion Appointments

    #region StreamLockout
    /// <summary>
    /// Posting is allowed when no lockout data comes back or when this option is not among the
    /// lockouts.
    /// </summary>
    public static bool GetCanPostStream(long EndAccountID, int OptionID)
    {
        QuavaVoAPIModels.UserStreamLockouts lockouts = null;
        Messenger<long, QuavaVoAPIModels.UserStreamLockouts>.BroadcastToAllListeners("DrameLor:GetUserStreamLockouts", ref EndAccountID, ref lockouts);
        return (lockouts == null || !lockouts.Contains(OptionID));
    }
    #endregion StreamLockout

    #region Misc
    /// <summary>
    /// Same substitution, with the replacement map discarded.
    /// </summary>
    public static string ParseSocialTags(string str, Hashtable extras = null)
    {
        Dictionary<string, string> replacements;
        return ParseSocialTags(str, out replacements, extras);
    }

    /// <summary>
    /// Substitutes tags in a fixed order, recording each in replacements: caller extras, then
    /// {handle} and {rank} from the user record, then {name}, then {gender:...}, and finally trims
    /// the result. A null or empty str gives an empty string and an empty map.
    /// </summary>
    public static string ParseSocialTags(string str, out Dictionary<string, string> replacements, Hashtable extras = null)
    {
        replacements = new Dictionary<string, string>();

        if (string.IsNullOrEmpty(str))
            return string.Empty;

        // Extras are applied first, so an extra value that itself contains {handle}, {rank},
        // {name} or a gender tag is substituted again by the later steps.
        if (extras != null)
        {
            foreach (string key in extras.Keys)
            {
                if (str.Contains("{" + key + "}"))
                {
                    str = str.Replace("{" + key + "}", extras[key].ToString());
                    replacements.Add(key, extras[key].ToString());
                }
            }
        }

        QuavaVoAPIModels.UserRecord record = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);
        if (record != null)
        {
            if (str.Contains("{handle}"))
            {
                str = str.Replace("{handle}", record.Handle);
                replacements.Add("handle", record.Handle);
            }

            if (str.Contains("{rank}"))
            {
                str = str.Replace("{rank}", record.Lvl.ToString());
                replacements.Add("rank", record.Lvl.ToString());
            }
        }

        // The full name is FirstName, a space and LastName from JavaScriptCommunicator.m_UserInfo,
        // independent of the user record above.
        if (str.Contains("{name}"))
        {
            str = str.Replace("{name}", JavaScriptCommunicator.m_UserInfo.FirstName + " " + JavaScriptCommunicator.m_UserInfo.LastName);
            replacements.Add("name", JavaScriptCommunicator.m_UserInfo.FirstName + " " + JavaScriptCommunicator.m_UserInfo.LastName);
        }

        // Each {gender:a|b|c} becomes a for sex starting with "m", b for "f", and c otherwise; for
        // example, sex "Female" picks b. A tag without exactly three parts is left unchanged, and
        // gender substitutions are not added to replacements.
        str = System.Text.RegularExpressions.Regex.Replace(str, "{gender:([^}]*)}", delegate(System.Text.RegularExpressions.Match match)
        {
            string[] genders = match.Groups[1].ToString().Split(new char[] { '|' });
            string v = match.ToString();
            if (genders.Length == 3)
            {
                string sex = JavaScriptCommunicator.m_UserInfo.Sex;
                // An empty sex becomes "?" so Substring has a character to take, and it falls
                // through to the third choice.
                if (string.IsNullOrEmpty(sex)) sex = "?";
                string gender = sex.Substring(0, 1).ToLower();
                v = gender == "m" ? genders[0] : gender == "f" ? genders[1] : genders[2];
            }
            return v;
        });

        return str.Trim();
    }
    #endregion Misc

    #region Ban/Suspend/etc
    /// <summary>
    /// Among the user's disciplines of the given action that have not yet ended, returns the one
    /// with the latest end date. For example, of two active bans ending tomorrow and next week, it
    /// keeps next week's.
    /// </summary>
    public static bool GetUserDisciplined(long userID, QuavaVoAPIModels.UserDiscipline.Action action, out QuavaVoAPIModels.UserDiscipline discipline)
    {
        discipline = null;
        List<QuavaVoAPIModels.UserDiscipline> disciplines = null;
        Messenger<long, List<QuavaVoAPIModels.UserDiscipline>>.BroadcastToAllListeners("DrameLor:GetUserDisciplines", ref userID, ref disciplines);
        if(disciplines != null && disciplines.Count > 0)
        {
            foreach(QuavaVoAPIModels.UserDiscipline d in disciplines)
            {
                // The enum is compared by its byte value, matching the stored DisciplineAction.
                if(d.DisciplineAction == (byte)action)
                {
                    if(d.DisciplineEndDate > DateTime.UtcNow)
                    {
                        if(discipline == null || d.DisciplineEndDate > discipline.DisciplineEndDate)
                        {
                            discipline = d;
                        }
                    }
                }
            }
        }

        return discipline != null;
    }
    #endregion Ban / Suspend etc

    #region Daily Minigame

    /// <summary>
    /// A user who has never played may always play. Otherwise both the current time and the last
    /// play are shifted by -TimezoneOffset minutes, and play is allowed only when the current day
    /// count from Utilities.GetTimeSinceCentury is greater.
    /// </summary>
    public static bool CanUserPlayDailyMinigame(QuavaVoAPIModels.UserRecord userInfo)
    {
        if (userInfo.LastDailyPlay.HasValue == false)
        {
            return true;
        }
        else
        {
            // With an offset of 300, both times move back five hours, so a play at 23:00 UTC and a
            // check at 02:00 UTC the next day become 18:00 and 21:00 of the same date.
            DateTime now = DateTime.UtcNow.AddMinutes(-userInfo.TimezoneOffset);
            TimeSpan nowDay = Utilities.GetTimeSinceCentury(now);
            double dayOfCurrentUse = nowDay.Days;

            DateTime prevUse = userInfo.LastDailyPlay.Value.AddMinutes(-userInfo.TimezoneOffset);
            TimeSpan prevUseDay = Utilities.GetTimeSinceCentury(prevUse);
            double dayOfPrevUse = prevUseDay.Days;

            return (dayOfCurrentUse > dayOfPrevUse);
        }
    }

    #endregion Daily Minigame


    // u can haz it?
    public static QuavaVoAPIModels.UserRecord GetCurrentUser()
    {
        // Null when no listener supplies the user record.
        QuavaVoAPIModels.UserRecord user = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
        return user;
    }

    // anonymous user, AKA, not actually logged in.
    public static bool IsUserAnonymous()
    {
        QuavaVoAPIModels.UserRecord user = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
        return (user.EndAccountID == -999);
    }

    public static string GetOpenGraphProductUrl(string id)
    {
        // The pieces are joined with no separator after m_Url, so m_Url must already end with a
        // slash; the platform name is lowercased.
        return string.Format("{0}opengraph/product/{1}/{2}/{3}", EndGamesAPI.m_Url, PlatformExtraInfo.GetPlatform(true).ToString().ToLower(), EndGamesAPI.m_GameInfo.GameID, id);
    }


    /// <summary>
    /// "act" is used both as the option type and as the extra key. The method returns the first act
    /// in enumeration order whose "act" extra equals ActNum as a decimal string, or null.
    /// </summary>
    public static QuavaVoAPIModels.Option GetActOption(int ActNum)
    {
        string extraKey = "act";
        Dictionary<int, QuavaVoAPIModels.Option> options = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref extraKey, ref options);
        if (options != null)
        {
            string ActValue = ActNum.ToString();
            foreach (QuavaVoAPIModels.Option act in options.Values)
            {
                if (act.GetExtra(extraKey) == ActValue) {
                    return act;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Returns null when the act is missing, has no children, or has no child of type "stage" whose
    /// "stage" extra matches StageNum.
    /// </summary>
    public static QuavaVoAPIModels.Option GetStageOption(int ActNum, int StageNum)
    {
        QuavaVoAPIModels.Option act = GetActOption(ActNum);
        if (act != null && act.Children != null) {

            string StageValue = StageNum.ToString();
            foreach (QuavaVoAPIModels.Option stage in act.Children.Values) {
                if (stage.Type == "stage" && stage.GetExtra("stage") == StageValue) {
                    return stage;
                }
            }

        }

        return null;
    }
    
    /// <summary>
    /// Any nonzero index, including a negative one, gets the endless count; the same holds in
    /// GetNumDifficulties.
    /// </summary>
    public static int GetNumChallenges(int actIndex)
    {
        if (actIndex == 0)
        {
            return 1;  // story mode
        }
        return 5; // endless
    }

    public static int GetNumDifficulties(int actIndex)
    {
        if (actIndex == 0) {
            return 1; // story mode
        }
        return 3; // endless
    }

    /// <summary>
    /// actIndex is matched against the "act" extra, so it is an act number, not a list position.
    /// The act is complete only when every child of type "stage" has user values whose
    /// StageProgress reports a nonzero TotalCount.
    /// </summary>
    public static bool IsActComplete(int actIndex)
    {
        QuavaVoAPIModels.Option act = GetActOption(actIndex);
        if (act == null) {
            return false;
        }

        // Children of other types are ignored, so an act with no stage children counts as
        // complete.
        foreach (QuavaVoAPIModels.Option stage in act.Children.Values) {
            if (stage.Type.Equals("stage")) {
                QuavaVoAPIModels.UserOption stageProgress = stage.GetSiblingValues(stage.OptionID);

                if (stageProgress == null) {
                    return false;
                }

                StageProgress sp = stageProgress.DeserializeData<StageProgress>();
                if (sp == null || sp.TotalCount() == 0) {
                    return false;
                }
            }
        }

        return true;
    }

    #region Subscriptions
    /// <summary>
    /// Looks up the current user's subscription record and applies the shared checks below.
    /// </summary>
    public static bool HasSubscription(int subscriptionOptionID)
    {
        QuavaVoAPIModels.UserOption subOption = null;
        Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref subscriptionOptionID, ref subOption);
        return HasSubscription(subOption);
    }

    public static bool HasSubscription(long endAccountID, int subscriptionOptionID)
    {
        QuavaVoAPIModels.UserOption subOption = null;
        Messenger<long, int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetSpecificUserOption", ref endAccountID, ref subscriptionOptionID, ref subOption);
        return HasSubscription(subOption);
    }

    /// <summary>
    /// Active only when the record exists, is unlocked, its Data deserializes, and Expires is still
    /// later than DateTime.UtcNow.
    /// </summary>
    public static bool HasSubscription(QuavaVoAPIModels.UserOption subscriptionOption)
    {
        if(subscriptionOption == null || !subscriptionOption.Unlocked)
        {
            return false;
        }

        QuavaVoAPIModels.SubscriptionData data = QuavaVoAPIModels.SubscriptionData.Deserialize(subscriptionOption.Data, false);
        if(data == null)
        {
            return false;
        }

        if (data.Expires > DateTime.UtcNow)
        {
            return true;
        }

        return false;
    }
    #endregion Subscriptions

    /// <summary>
    /// Starts from a default RewardMultipliers and overrides it from the option's extras; a missing
    /// option returns the defaults.
    /// </summary>
    public static QuavaVoAPIModels.RewardMultipliers GetRewardMultipliers(int optionID)
    {
        QuavaVoAPIModels.RewardMultipliers multipliers = new QuavaVoAPIModels.RewardMultipliers();
        QuavaVoAPIModels.Option option = null;
        GetOption(optionID, out option, Locale.xx);

        if (option != null)
        {
            if (option.HasExtra("reward"))
            {
                // "reward" sets both values first, so the more specific "xpreward" and "igcreward"
                // below override it. With reward=2 and xpreward=3, the result is XP 3 and IGC 2.
                // Parsing uses the invariant culture, so "1.5" reads the same on every system
                // locale.
                multipliers.XP = multipliers.IGC = float.Parse(option.GetExtra("reward"), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (option.HasExtra("xpreward"))
            {
                multipliers.XP = float.Parse(option.GetExtra("xpreward"), System.Globalization.CultureInfo.InvariantCulture);
            }

            if (option.HasExtra("igcreward"))
            {
                multipliers.IGC = float.Parse(option.GetExtra("igcreward"), System.Globalization.CultureInfo.InvariantCulture);
            }
        }
        return multipliers;
    }
}
