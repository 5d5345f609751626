using UnityEngine;
using System;
using System.Collections.Generic;
using GameEndGame.AccountSystem;


/// <summary>
/// On return to the main menu, picks at most one popup, in the priority order of the if/else chain
/// below.
/// </summary>
public class PopupDirector : MonoBehaviour
{
    QuavaVoAPIModels.UserRecord userRecord;
    bool firstTimeThisSession;

    public class DirectorParameters
    {
        public QuavaVoAPIModels.UserRecord userRecord;
        public bool specialsAllowed;
        public bool leveledUp;
        public bool firstTimeThisSession;
        public bool newRotationOffer;
        public bool hasPlayedBasicTutorial;
        public bool hadPlayedBasicTutorial;
        public bool hasPassedAdvTutorial;
        public bool hadPassedAdvTutorial;
        public bool dailyOfferAvailable;
    }

    public class PreviousMatchInfo
    {
        public QuavaVoAPIModels.PlayerMatch match;
        public int unclaimedXP;
        public int unclaimedIGC;
    }

    public void OnEnable()
    {
        Messenger<DirectorParameters>.AddListener(gameObject, "OnReturnToMainMenu", OnReturnToMainMenu);
        Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }

    public void OnDisable()
    {
        Messenger<DirectorParameters>.RemoveListener(gameObject, "OnReturnToMainMenu", OnReturnToMainMenu);
        Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
    }

    /// <summary>
    /// Only the first matching branch runs. The had/has tutorial pairs fire only on the change from
    /// not done to done in this return.
    /// </summary>
    void OnReturnToMainMenu(ref DirectorParameters parameters)
    {
        userRecord = parameters.userRecord;
        firstTimeThisSession = parameters.firstTimeThisSession;

        // When specials are not allowed, this branch still wins but ShowNewRotationOffer shows
        // nothing, so the lower popups are skipped.
        if (parameters.firstTimeThisSession && parameters.newRotationOffer)
        {
            ShowNewRotationOffer(parameters.specialsAllowed, userRecord);
        }
        else if (!parameters.hadPassedAdvTutorial && parameters.hasPassedAdvTutorial)
        {
            MainMenuManager.Menu advTutCompleteSubMenu = MainMenuManager.Menu.AdvTutorialComplete;
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref advTutCompleteSubMenu);
        }
        else if (!parameters.hadPlayedBasicTutorial && parameters.hasPlayedBasicTutorial)
        {
            MainMenuManager.Menu advTutCompleteSubMenu = MainMenuManager.Menu.BasicTutorialComplete;
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref advTutCompleteSubMenu);
        }
        else if (parameters.leveledUp)
        {
            // Equal next and current level XP means no level-up panel and no rune combiner
            // attempt.
            if (userRecord.NextLvlXP != userRecord.CurrentLvlXP)
            {
                MainMenuManager.Menu levelUpSubMenu = MainMenuManager.Menu.LevelUp;
                UIPanel tmpPanel = null;
                Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref levelUpSubMenu, ref tmpPanel);
                if (tmpPanel != null)
                {
                    Messenger.Broadcast(tmpPanel.gameObject, "LevelUpdated");

                    //when the user levels up their rune pages might have new room for dust converted to runes
                    Messenger.BroadcastToAllListeners("AttemptAutoPopulateRuneCombiner");
                }
            }
        }
        else if (CheckMasteriesGained(!userRecord.PremiumUser && parameters.specialsAllowed))
        {
        }
    }

    //We want to store off the last used ship and weapon so in case this guy is successfull at claiming a match
    void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo playerInfo)
    {
        // Turns the selected ship and weapon indices into option IDs kept in statics shared by all
        // instances. Each stays -1 until the first lobby update.
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref playerInfo.SelectedShip, ref m_LastUsedDragonOptionID);
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref playerInfo.SelectedWeapon, ref m_LastUsedWeaponOptionID);
        m_LastDragonMasteryRank = EndGamesAPIUtilities.GetMasteryLevel(m_LastUsedDragonOptionID);
        m_LastWeaponMasteryRank = EndGamesAPIUtilities.GetMasteryLevel(m_LastUsedWeaponOptionID);
    }

    List<PreviousMatchInfo> sortedUnclaimedMatches = new List<PreviousMatchInfo>(); //always gets sorted before it's used
    List<long> matchIDsForLeveling = new List<long>();
    public static int m_LastUsedWeaponOptionID = -1;
    public static int m_LastWeaponMasteryRank = -1;
    public static int m_LastUsedDragonOptionID = -1;
    public static int m_LastDragonMasteryRank = -1;

    /// <summary>
    /// The request is asynchronous, and the result arrives in OnLoadDragonPlayerMatches.
    /// </summary>
    void CheckUnclaimedMatches()
    {
        long AccountID = userRecord.EndAccountID;
        QuavaVoAPIModels.ResponseDelegate responseDelegate = new QuavaVoAPIModels.ResponseDelegate(OnLoadDragonPlayerMatches);
        Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerMatches", ref AccountID, ref responseDelegate);
    }

    void OnLoadDragonPlayerMatches(object objResponse)
    {
        QuavaVoAPIModels.PlayerMatchesResponse response = objResponse as QuavaVoAPIModels.PlayerMatchesResponse;
        
        //get unclaimed matches
        sortedUnclaimedMatches.Clear();
        matchIDsForLeveling = new List<long>();
        // Example: current 900 and next 1000 give xpLeft 100.
        int xpLeft = userRecord.NextLvlXP - userRecord.CurrentLvlXP;
        foreach (QuavaVoAPIModels.PlayerMatch match in response.Matches)
        {
            // Matches with this reward option are left out of the claim and the XP total.
            if (match.RewardOptionID == (int)Constants.Options.EpicWarMark)
                continue;

            PreviousMatchInfo matchInfo = new PreviousMatchInfo();
            matchInfo.match = match; 
            bool ignoredRewardFlag;
            Utilities.CalculatePreviousRewards(match, out matchInfo.unclaimedIGC, out matchInfo.unclaimedXP, out ignoredRewardFlag);
            sortedUnclaimedMatches.Add(matchInfo);
        }

        //sort them by how much they give
        sortedUnclaimedMatches.Sort((match1, match2) => match2.unclaimedXP.CompareTo(match1.unclaimedXP));

        //get the total amount and figure out which ones to claim
        int unclaimedXPForLeveling = 0;
        int unclaimedIGCForLeveling = 0;
        // Every listed match is added, so the claim covers all of them, not only enough to reach
        // the next level.
        for (int i = 0; i < sortedUnclaimedMatches.Count && sortedUnclaimedMatches[i].match != null; ++i)
        {
            unclaimedXPForLeveling += sortedUnclaimedMatches[i].unclaimedXP;
            unclaimedIGCForLeveling += sortedUnclaimedMatches[i].unclaimedIGC;
            matchIDsForLeveling.Add(sortedUnclaimedMatches[i].match.MatchID);
        }

        // Don't show the auto claim if the new user tutorial is playing
        // Don't show auto claim if the player isn't leveling up from this match as well, this is to handle the case of when a user
        // claims games, closes game, matches update online, reopens game, and gets shown the collect screen again.
        if (!firstTimeThisSession && xpLeft > 0 && userRecord.NextLvlXP > 0 && unclaimedXPForLeveling >= xpLeft)
        {
            Messenger<List<long>, QuavaVoAPIModels.UserRecord, int, int>.BroadcastToAllListeners("ShowCollectUnclaimed", ref matchIDsForLeveling, ref userRecord, ref unclaimedXPForLeveling, ref unclaimedIGCForLeveling);
        }
        else
        {
            RequestShowComboPack(userRecord.PremiumUser);
        }
    }

    // true, if message sent to show a pop-up
    bool CheckMasteriesGained(bool showSpecialOffer)
    {
        return false;
    }

    bool CheckIfNewRotationAvailable()
    {
        // Check if user is loaded, don't want to check before user is loaded and sometimes this function
        // returns true because we're checking before the user is loaded and the last login date hasn't been set yet.
        bool waitForUserLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref waitForUserLoaded);
        // Until the user is loaded this returns false and leaves the stored date untouched.
        if (!waitForUserLoaded) return false;

        String lastLoginDateString = GlobalSettings.GetLastLoginDate();
        bool newWeekAvailable = false;

        //this time is in UTC because the last login date was UTC
        DateTime todaysTime = DateTime.UtcNow;
        // The weekly reset is Monday 16:00 UTC. DayOfWeek puts Sunday at 0, so Sunday gives -1 and
        // a Monday before 16:00 gives 0; both are moved back a week. Wednesday 10:00 gives 2, and
        // the week started on Monday at 16:00.
        int daysSinceLastReset = (int)todaysTime.DayOfWeek - 1;

        if (daysSinceLastReset < 0 || (daysSinceLastReset == 0 && todaysTime.Hour < 16))
            daysSinceLastReset += GlobalConstants.DAYS_IN_WEEK;

        DateTime weekStartTime = todaysTime.Date.AddDays(-1 * daysSinceLastReset).AddHours(16);
        DateTime loginDateTime;
        if (DateTime.TryParse(lastLoginDateString, out loginDateTime))
        {
            // A login exactly at the reset time still counts as before it.
            if (weekStartTime >= loginDateTime)
            {
                newWeekAvailable = true;
            }
        }

        // No stored date counts as a new week. A stored date that fails to parse does not.
        if (lastLoginDateString == null)
        {
            newWeekAvailable = true;
        }

        DateTime lastLoginDateTime = DateTime.UtcNow;
        // Now is stored on every call past the loaded check, so only the first call after a reset
        // reports a new week.
        GlobalSettings.SetLastLoginDate(lastLoginDateTime.ToString());
        return newWeekAvailable;
    }

    void RequestShowComboPack(bool isPremium)
    {
        TimeSpan spanOfTime = Utilities.GetTimeSinceCentury(DateTime.Now);
        // This day count uses local time, unlike the UTC weekly check. On a new day the last shown
        // combo pack is reset to -1.
        if (GlobalSettings.GetLastComboPackDay() != spanOfTime.Days)
        {
            GlobalSettings.SetLastComboPackDay(spanOfTime.Days);
            GlobalSettings.SetLastShowedComboPack(-1);
        }

        MainMenuManager.Menu comboPackSubMenu = MainMenuManager.Menu.None;
        if (isPremium)
        {
            comboPackSubMenu = MainMenuManager.Menu.Home;
        }
        else
        {
            comboPackSubMenu = MainMenuManager.Menu.FacebookPromo;
        }

        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref comboPackSubMenu);
    }

    void ShowNewRotationOffer(bool showSpecialOffer, QuavaVoAPIModels.UserRecord currentUserRecord)
    {
        // Nothing is shown when special offers are not allowed, so NewRotationAvailable is only
        // ever sent with true.
        if(showSpecialOffer)
        {
            // Display The New Rotation sub menu
            MainMenuManager.Menu iapSubMenu = MainMenuManager.Menu.SurfaceNewRotation;
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref iapSubMenu);

            Messenger<bool>.BroadcastToAllListeners("NewRotationAvailable", ref showSpecialOffer);
        }
    }
}
