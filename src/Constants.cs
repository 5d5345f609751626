/*
 * Holds the game's shared constants in one static class. It has numeric limits and math values,
 * and a far-off Vector3 used as an "unset" marker. It has the string names of key bindings in
 * three groups: plain, CTM-suffixed and JOY-suffixed. It also has enums whose explicit numbers
 * identify achievements, appointments, missions, options, requests and key bindings. Nothing here
 * runs logic or needs calls in any order; other code reads these values directly, as
 * ControllerBase does with Infinity.
 */
using UnityEngine;

public static class Constants
{
    public const int s_SafetyLoopCount = 32;
    public const float s_SmallDelta = 0.0001f;
    /// <summary>
    /// 0.30103 is the base-10 logarithm of 2, not the natural one (about 0.693), so it only fits
    /// formulas working in log10.
    /// </summary>
    public const float s_Log2 = 0.30103f;
    /// <summary>
    /// Float approximations of pi/2 and 2*pi, rounded to the nearest float, so they match Mathf.PI
    /// arithmetic rather than double precision.
    /// </summary>
    public const float s_HalfPi = 1.5707964f;
    public const float s_TwoPi = 6.2831855f;
    public const float s_DegreesInCircle = 360f;
    public const float s_HalfDegreesInCircle = 180f;
    /// <summary>
    /// Plain ints, not an enum, so any int compares against them; only 1 and 2 are named here.
    /// </summary>
    public const int s_AI = 1;
    public const int s_Player = 2;
    public const int s_CullDistance = 250000;
    /// <summary>
    /// The inclusive 0 to 255 range of one byte-sized colour channel, as used by Color32.
    /// </summary>
    public const int s_MinRGBA = 0;
    public const int s_MaxRGBA = 255;
    public const int s_ForgeSkinID = -99;

    /// <summary>
    /// A far-off point used as a marker for "not yet computed". ControllerBase starts its cached
    /// screen coordinates at this value and recomputes them in GetRelativePoint while they still
    /// compare equal to it. As a getter it builds a new Vector3 on each read, so callers cannot
    /// reassign it the way they can the static string fields below. Unity's Vector3 == is
    /// approximate, so a real point within a tiny distance of it would also read as unset.
    /// </summary>
    public static Vector3 Infinity
    {
        get { return new Vector3(-99999f, -99999f, -99999f); }
    }

    /// <summary>
    /// Key binding names for the plain scheme. The string values do not always match the field
    /// names, e.g. KeyUseSpellSlot1AxisName holds "KeyBind_UseSlot1Spell", so search by value when
    /// tracing a binding.
    /// </summary>
    public static string KeyUpgradeDragonPrimary = "KeyBind_UpgradeDragonPrimary";
    public static string KeyUpgradeDragonSecondary = "KeyBind_UpgradeDragonSecondary";
    public static string KeyUpgradeWeaponPrimary = "KeyBind_UpgradeWeaponPrimary";
    public static string KeyUpgradeWeaponSecondary = "KeyBind_UpgradeWeaponSecondary";
    public static string KeyUpgradeHull = "KeyBind_UpgradeHull";
    public static string KeyUseSpellSlot1AxisName = "KeyBind_UseSlot1Spell";
    public static string KeyUseSpellSlot2AxisName = "KeyBind_UseSlot2Spell";
    public static string KeyFireHome = "KeyBind_FireHome";
    public static string KeyFirePotionPrimary = "KeyBind_FirePotionPrimary";
    public static string KeyFirePotionSecondary = "KeyBind_FirePotionSecondary";
    public static string KeyThrustAxisName = "KeyBind_ThrustAxis";
    public static string KeyRotateAxisName = "KeyBind_RotateAxis";
    public static string KeyThrustName = "KeyBind_ThrustForward";
    public static string KeyReverseThrustName = "KeyBind_ThrustReverse";
    /// <summary>
    /// Keyboard-mode thrust entries exist only in this plain group; the CTM and JOY groups have no
    /// counterpart.
    /// </summary>
    public static string KeyKeyBoardModeThrust = "KeyBind_ThrustForwardKBMode";
    public static string KeyKeyBoardModeReverseThrust = "KeyBind_ThrustReverseKBMode";
    public static string KeyKeyBoardModeThrustAxisName = "KeyBind_ThrustKBModeAxisName";
    public static string KeyRotateLeft = "KeyBind_RotateLeft";
    public static string KeyRotateRight = "KeyBind_RotateRight";
    public static string KeyFireDragonPrimary = "KeyBind_FireDragonPrimary";
    public static string KeyFireDragonSecondary = "KeyBind_FireDragonSecondary";
    public static string KeyFireWeaponPrimary = "KeyBind_FireWeaponPrimary";
    public static string KeyFireWeaponSecondary = "KeyBind_FireWeaponSecondary";
    public static string KeyClickModifierPingMiniMap = "KeyBind_KeyClickModifier";
    public static string KeyToggleFullScreen = "KeyBind_ToggleFullScreen";
    public static string KeyToggleUI = "KeyBind_ToggleUI";
    public static string KeyTakeScreenshot = "KeyBind_TakeScreenShot";
    public static string KeyHelp = "KeyBind_Help";

    /// <summary>
    /// The CTM group repeats the plain keys with a CTM suffix on both field and value. It adds
    /// commander, swivel-mode, closest-target and select-target entries that the plain group lacks.
    /// </summary>
    public static string KeyUpgradeDragonPrimaryCTM = "KeyBind_UpgradeDragonPrimaryCTM";
    public static string KeyUpgradeDragonSecondaryCTM = "KeyBind_UpgradeDragonSecondaryCTM";
    public static string KeyUpgradeWeaponPrimaryCTM = "KeyBind_UpgradeWeaponPrimaryCTM";
    public static string KeyUpgradeWeaponSecondaryCTM = "KeyBind_UpgradeWeaponSecondaryCTM";
    public static string KeyUpgradeHullCTM = "KeyBind_UpgradeHullCTM";
    public static string KeyUseSpellSlot1AxisNameCTM = "KeyBind_UseSlot1SpellCTM";
    public static string KeyUseSpellSlot2AxisNameCTM = "KeyBind_UseSlot2SpellCTM";
    public static string KeyFireHomeCTM = "KeyBind_FireHomeCTM";
    public static string KeyFirePotionPrimaryCTM = "KeyBind_FirePotionPrimaryCTM";
    public static string KeyFirePotionSecondaryCTM = "KeyBind_FirePotionSecondaryCTM";
    public static string KeyThrustAxisNameCTM = "KeyBind_ThrustAxisCTM";
    public static string KeyRotateAxisNameCTM = "KeyBind_RotateAxisCTM";
    public static string KeyThrustNameCTM = "KeyBind_ThrustForwardCTM";
    public static string KeyReverseThrustNameCTM = "KeyBind_ThrustReverseCTM";
    public static string KeyRotateLeftCTM = "KeyBind_RotateLeftCTM";
    public static string KeyRotateRightCTM = "KeyBind_RotateRightCTM";
    public static string KeyFireDragonPrimaryCTM = "KeyBind_FireDragonPrimaryCTM";
    public static string KeyFireDragonSecondaryCTM = "KeyBind_FireDragonSecondaryCTM";
    public static string KeyFireWeaponPrimaryCTM = "KeyBind_FireWeaponPrimaryCTM";
    public static string KeyFireWeaponSecondaryCTM = "KeyBind_FireWeaponSecondaryCTM";
    /// <summary>
    /// The field name and its value differ here: the value is "KeyBind_ClickToMoveCTM", not a
    /// "CommanderKey" string.
    /// </summary>
    public static string KeyCommanderKeyCTM = "KeyBind_ClickToMoveCTM";
    public static string KeyClickModifierPingMiniMapCTM = "KeyBind_KeyClickModifierCTM";
    public static string KeyToggleFullScreenCTM = "KeyBind_ToggleFullScreenCTM";
    public static string KeyToggleUICTM = "KeyBind_ToggleUICTM";
    public static string KeyTakeScreenshotCTM = "KeyBind_TakeScreenShotCTM";
    public static string KeyHelpCTM = "KeyBind_HelpCTM";
    public static string KeySwivelModeModifierCTM = "KeyBind_SwivelModeCTM";
    public static string KeyGetClosestTargetCTM = "KeyBind_GetClosestTargetCTM";
    public static string KeySelectTargetCTM = "KeyBind_SelectTargetCTM";

    /// <summary>
    /// The JOY group adds the joystick X/Y axes, one upgrade modifier button and menu and popup
    /// navigation. It keeps only the hull upgrade and has none of the dragon or weapon upgrade
    /// entries.
    /// </summary>
    public static string KeyJoystickXAxis = "KeyBind_JoystickXAxis";
    public static string KeyJoystickYAxis = "KeyBind_JoystickYAxis";
    public static string KeyUpgradeButtonModifierJOY = "KeyBind_UpgradeButtonModifierJOY";
    public static string KeyUpgradeHullJOY = "KeyBind_UpgradeHullJOY";
    public static string KeyUseSpellSlot1AxisNameJOY = "KeyBind_UseSlot1SpellJOY";
    public static string KeyUseSpellSlot2AxisNameJOY = "KeyBind_UseSlot2SpellJOY";
    public static string KeyFireHomeJOY = "KeyBind_FireHomeJOY";
    public static string KeyFirePotionPrimaryJOY = "KeyBind_FirePotionPrimaryJOY";
    public static string KeyFirePotionSecondaryJOY = "KeyBind_FirePotionSecondaryJOY";
    public static string KeyThrustAxisNameJOY = "KeyBind_ThrustAxisJOY";
    public static string KeyRotateAxisNameJOY = "KeyBind_RotateAxisJOY";
    public static string KeyThrustNameJOY = "KeyBind_ThrustForwardJOY";
    public static string KeyReverseThrustNameJOY = "KeyBind_ThrustReverseJOY";
    public static string KeyRotateLeftJOY = "KeyBind_RotateLeftJOY";
    public static string KeyRotateRightJOY = "KeyBind_RotateRightJOY";
    public static string KeyFireDragonPrimaryJOY = "KeyBind_FireDragonPrimaryJOY";
    public static string KeyFireDragonSecondaryJOY = "KeyBind_FireDragonSecondaryJOY";
    public static string KeyFireWeaponPrimaryJOY = "KeyBind_FireWeaponPrimaryJOY";
    public static string KeyFireWeaponSecondaryJOY = "KeyBind_FireWeaponSecondaryJOY";
    public static string KeySwivelModeModifierJOY = "KeyBind_SwivelModeJOY";
    public static string KeyGetClosestTargetJOY = "KeyBind_GetClosestTargetJOY";
    public static string KeyMainMenuNavigateUpJOY = "KeyBind_MainMenuNavigateUpJOY";
    public static string KeyMainMenuNavigateDownJOY = "KeyBind_MainMenuNavigateDownJOY";
    public static string KeyMainMenuNavigateLeftJOY = "KeyBind_MainMenuNavigateLeftJOY";
    public static string KeyMainMenuNavigateRightJOY = "KeyBind_MainMenuNavigateRightJOY";
    public static string KeyPopupNavigatePreviousJOY = "KeyBind_PopupNavigatePrevJOY";
    public static string KeyPopupNavigateNextJOY = "KeyBind_PopupNavigateNextJOY";
    public static string KeyNavigateConfirmJOY = "KeyBind_NavigateConfirmJOY";
    /// <summary>
    /// The field name ends in "Joy" while its value ends in "JOY", unlike the other fields in this
    /// group.
    /// </summary>
    public static string KeyNavigateCancelJoy = "KeyBind_NavigateCancelJOY";

    /// <summary>
    /// Members are listed alphabetically, not by value, and every one has an explicit number. A new
    /// member must get its own number: left implicit after VorpAde it would take 66 and collide
    /// with MadDoctor.
    /// </summary>
    public enum Achievements
    {
        FiftyShadesOfDrone = 28,
        Advanced = 173,
        ALittleStabby = 48,
        ATOMHound = 35,
        AttackOfTheDrones = 43,
        BaseHunter = 27,
        BestPractices = 69,
        BouncetheDroneys = 41,
        BronzeMedal = 36,
        CleanFinish = 31,
        CoreStrength = 60,
        CriticalHeal = 4528,
        DimeBank = 25,
        Domination = 4527,
        DominoEffect = 26,
        DroneWars = 34,
        DroneySeeDroneyDie = 44,
        FirstWinOfTheDay = 57,
        FiveOfAKind = 4524,
        ForTheWin = 64,
        FullyOperational = 46,
        GetDroneOnIt = 42,
        GoldMedal = 30,
        HitSquad = 67,
        HoardSweetHoard = 4525,
        InTheBlack = 32,
        KeepsOnGoing = 61,
        KillingSpree = 49,
        KindOfABigDeal = 56,
        Legend = 68,
        MadDoctor = 66,
        Massacre = 4526,
        MyLittleDroney = 40,
        NiceGuy = 50,
        OneShotOneKill = 47,
        Peacebringer = 4523,
        Proven = 94,
        PvP = 4424,
        Recreational = 51,
        SemiPro = 52,
        ShieldSapper = 38,
        ShieldStriker = 62,
        Sidekick = 58,
        SilverMedal = 37,
        SkillsToPayTheBills = 54,
        Stalker = 29,
        StayinAlive = 55,
        TheDronePercent = 45,
        TopGun = 33,
        TowerDefense = 59,
        TowerDestroyerI = 4530,
        TowerDestroyerII = 4531,
        TowerDestroyerIII = 4532,
        TowerTickler = 63,
        Veteran = 53,
        VictoryMedal = 39,
        VorpAde = 65,
    }

    /// <summary>
    /// The explicit values leave gaps (2, 5, 6, 7, 9), so members can't be treated as contiguous
    /// indexes.
    /// </summary>
    public enum Appointments
    {
        BattleMark = 2,
        TechCombineL1 = 5,
        TechCombineL2 = 6,
        TechCombineL3 = 7,
        AdventureStageUnlock = 9,
    }

    /// <summary>
    /// Numbers run contiguously from 1 to 47, with -1 and 0 as the two non-binding values.
    /// default(KeyBindID) is NoKey (0), not InvalidKeyBind.
    /// </summary>
    public enum KeyBindID
    {
        /// <summary>
        /// InvalidKeyBind (-1) and NoKey (0) are distinct, so code testing for "no binding" has to
        /// say which of the two it means.
        /// </summary>
        InvalidKeyBind = -1,
        NoKey = 0,
        KeyUpgradeDragonPrimary = 1,
        KeyUpgradeDragonSecondary = 2,
        KeyUpgradeWeaponPrimary = 3,
        KeyUpgradeWeaponSecondary = 4,
        KeyUpgradeHull = 5,
        KeyUseSpellSlot1AxisName = 6,
        KeyUseSpellSlot2AxisName = 7,
        KeyFireHome = 8,
        KeyFirePotionPrimary = 9,
        KeyFirePotionSecondary = 10,
        KeyThrustAxisName = 11,
        KeyRotateAxisName = 12,
        KeyThrustName = 13,
        KeyReverseThrustName = 14,
        KeyRotateLeft = 15,
        KeyRotateRight = 16,
        KeyFireDragonPrimary = 17,
        KeyFireDragonSecondary = 18,
        KeyFireWeaponPrimary = 19,
        KeyFireWeaponSecondary = 20,
        KeyClickModifierPingMiniMap = 21,
        KeyToggleFullScreen = 22,
        KeyToggleUI = 23,
        KeyTakeScreenshot = 24,
        KeyHelp = 25,
        /// <summary>
        /// The only member with a CTM suffix. Entries from 26 on do not pair one-to-one with the
        /// plain string fields, e.g. KeySwivelModeModifier (31) has only CTM and JOY string names.
        /// </summary>
        KeyCommanderKeyCTM = 26,
        KeyFireDragonPrimaryAxisName = 27,
        KeyFireDragonSecondaryAxisName = 28,
        KeyFireWeaponPrimaryAxisName = 29,
        KeyFireWeaponSecondaryAxisName = 30,
        KeySwivelModeModifier = 31,
        KeyGetClosestTarget = 32,
        KeyJoystickXAxis = 33,
        KeyJoystickYAxis = 34,
        KeyJoystickUpgradeButtonModifier = 35,
        KeySelectTarget = 36,
        KeyKeyboardModeThrust = 37,
        KeyKeyboardModeReverseThrust = 38,
        KeyKeyboardThrustAxisName = 39,
        KeyJoystickMainMenuUp = 40,
        KeyJoystickMainMenuDown = 41,
        KeyJoystickMainMenuLeft = 42,
        KeyJoystickMainMenuRight = 43,
        KeyJoystickPopupPrev = 44,
        KeyJoystickPopupNext = 45,
        KeyJoystickConfirm = 46,
        KeyJoystickCancel = 47,
    }

    /// <summary>
    /// A single member, Act01, with value 4538.
    /// </summary>
    public enum Missions
    {
        Act01 = 4538,
    }

    /// <summary>
    /// Listed out of numeric order, e.g. HonorTeamwork (259) comes after HonorOpponent (261). Only
    /// the explicit values, not the order, define each member.
    /// </summary>
    public enum Options
    {
        Founder = 280,
        BattleMark = 127,
        EpicWarMark = 128,
        BasicTutorialComplete = 172,
        RuneTutorialComplete = 244,
        WarTitanTutorialComplete = 245,
        StoreDragonsTutorialComplete = 246,
        StoreWeaponsTutorialComplete = 247,
        StoreBundlesTutorialComplete = 248,
        StoreWarMarksTutorialComplete = 249,
        StoreDragonBucksTutorialComplete = 250,
        StoreSkinsTutorialComplete = 251,
        HonorFriendly = 258,
        HonorHelpful = 260,
        HonorOpponent = 261,
        HonorTeamwork = 259,
        ForgeIngot = 4342,
        AdventureDifficultyAdjustMobile = 4446,
        AdventureContinue = 4513,
        Settings = 4537,
        TitanPass = 5733,
        TitanPass1YearSubscribe = 5734,
    }

    /// <summary>
    /// The member name ForgeElementReqeust is spelled this way, so references must use it as
    /// written.
    /// </summary>
    public enum Requests
    {
        IgcGift = 105,
        EndorsementGift = 176,
        IgcRequest = 177,
        EndorsementRequest = 174,
        FriendInvite = 175,
        ForgeElementReqeust = 4349,
    }

    /// <summary>
    /// Members are lowercase and contiguous from 0 to 5, so ToString() yields the lowercase names
    /// and a cast from 0 to 5 always gives a named member.
    /// </summary>
    public enum SocialRequestType
    {
        invite = 0,
        gift = 1,
        help = 2,
        other = 3,
        ask = 4,
        science = 5,
    }

    /// <summary>
    /// Only these two negative markers are named. A C# enum still accepts any other int cast to it,
    /// so other zone numbers are valid ZoneMapID values without a member name.
    /// </summary>
    public enum ZoneMapID
    {
        ZoneAny = -1,
        ZoneUninitialized = -2,
    }

    /// <summary>
    /// A lobby player's selected avatar and skins are option indexes held as ints; Unset (-1) is
    /// no selection.
    /// </summary>
    public static class AvatarType { public const int Unset = -1; }
    /// <summary>
    /// Follow the same -1 "no selection" rule as AvatarType above, for avatar skins, ship skins and
    /// weapon skins.
    /// </summary>
    public static class AvatarSkinType { public const int Unset = -1; }
    public static class ShipSkinType { public const int Unset = -1; }
    public static class WeaponSkinType { public const int Unset = -1; }
}
