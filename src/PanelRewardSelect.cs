/*
 * Shows the end-of-match reward choice. When the match-end message arrives, it computes the XP and
 * IGC earned. It then either skips straight to the scoreboard or the startup scene, or fills in
 * and brings in the panel for the player to skip, spend a battle mark or spend an epic war mark.
 * Each choice broadcasts a response code with the match's elapsed time, stores the matching reward
 * multipliers in a static field, dismisses the panel and forwards the saved stats and game data
 * strings to the scoreboard. Option updates for the mark option IDs refresh the counts and
 * buttons, and confirmation prompts call back into this class by method name.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

using VectorExtension;

using DataMap = System.Collections.Generic.Dictionary<string, object>;
using MatchStats = System.Collections.Generic.Dictionary< string, System.Collections.Generic.Dictionary<string, System.UInt64> >;

public class PanelRewardSelect : PanelUtility
{
    public SpriteText m_XpReward = null;
    public SpriteText m_IgcReward = null;
    public SpriteText m_BattleMarkCount = null;

    /// <summary>
    /// Displayed in m_BattleMarkCount. At zero the label turns red, and the battle mark button is
    /// disabled unless a confirmation message box name is set.
    /// </summary>
    private int _battleMarkCount = 1;

    public SpriteText m_EpicWarMarkCount = null;
    public SpriteText m_TimeRemaining = null;

    public UIButton m_BattleMarkButton = null;
    public UIButton m_EpicWarMarkButton = null;

    public string m_TimeRemainingMessage = "You have {0} seconds to make a decision";


    public UIPanel m_TitanPassRewards = null;
    public SpriteText m_TitanPassIgcReward = null;
    public SpriteText m_TitanPassDesc = null;

    /// <summary>
    /// Option ID passed to the purchase dialog when the player has no epic war marks. A value of
    /// zero or less means no purchase dialog is opened.
    /// </summary>
    public int m_EpicWarMarkPackOptionID = 129;
    /// <summary>
    /// When one of these names is set, its action opens a confirmation prompt instead of acting at
    /// once. For the mark buttons, a set name also keeps the button enabled at zero count.
    /// </summary>
    public string m_MessageBoxSkipName = null;
    public string m_MessageBoxBattleMarkName = null;
    public string m_MessageBoxEpicWarMarkName = null;

    /// <summary>
    /// Raw strings from the match-end message. They are kept so they can be parsed for the IGC
    /// reward and forwarded unchanged to the scoreboard.
    /// </summary>
    private string playerStatsString = null;
    private string gameDataString = null;

    private int _epicWarMarkCount = 0;

    /// <summary>
    /// Match length in seconds from MetricsManager. It is set in GetXpReward, used for the
    /// per-minute IGC floor and sent with the reward response.
    /// </summary>
    private float _elapsedTime = 0;

    private bool _titanPassExists = false;
    private bool _titanPassActive = false;


    /// <summary>
    /// Static, so it holds the multipliers for the player's choice. It is reset to a default
    /// instance each time the panel is shown and replaced in RequestEndResult.
    /// </summary>
    public static QuavaVoAPIModels.RewardMultipliers RewardMultiplers = null;

    public override void Awake()
    {
        base.Awake();

        // Read once here. Existence swaps the epic war mark button for the pass reward panel, and
        // activity picks the description text and the response code used by BattleMark_Success.
        _titanPassExists = TitanPassExcluder.DoesTitanPassExist();
        _titanPassActive = TitanPassExcluder.IsTitanPassActive();

        if ( m_EpicWarMarkButton != null )
        {
            m_EpicWarMarkButton.gameObject.SetActive(!_titanPassExists);
        }

        if ( m_TitanPassRewards != null )
        {
            m_TitanPassRewards.gameObject.SetActive(_titanPassExists);
        }

        if ( m_TitanPassDesc != null && _titanPassExists )
        {
            m_TitanPassDesc.Text = LocalizationManager.Translate(_titanPassActive ? "UI_tp_yourtitanpassgivesyou" : "UI_tp_withatitanpass");
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();

        Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayRewardSelectPanel, OnDisplayRewardSelectPanel);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    }

    public override void OnDisable()
    {
        base.OnDisable();

        Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayRewardSelectPanel, OnDisplayRewardSelectPanel);
        Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnOptionUpdate);
    }

    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);

        bool bFullScreenAllowed = false;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetIsFullScreenAllowed, ref bFullScreenAllowed);

        GlobalSettings.SetFullScreenTemporarily(bFullScreenAllowed);
    }


    /// <summary>
    /// Entry point of the match-end flow. The strings arrive by ref from the broadcaster and are
    /// stored before anything else, because both reward calculations and every later forward use
    /// them.
    /// </summary>
    private void OnDisplayRewardSelectPanel(ref string stats, ref string gamedata)
    {
        playerStatsString = stats;
        gameDataString = gamedata;

        // Order matters: GetXpReward stores _elapsedTime, which GetIgcReward then uses for its
        // per-minute minimum.
        int XpReward = GetXpReward();
        int IgcReward = GetIgcReward();

        RewardMultiplers = new QuavaVoAPIModels.RewardMultipliers();

        // notInOfflineMode is true only when offline mode is on and a listener reports no offline
        // match in progress. inProgress starts true, so an unanswered query leaves the flag false.
        bool notInOfflineMode = false;
        if (OfflineManager.IsOfflineMode())
        {
            bool inProgress = true;
            Messenger<bool>.BroadcastToAllListeners("IsOfflineMatchActive", ref inProgress);
            if (!inProgress)
            {
                notInOfflineMode = true;
            }
        }

        // There are three outcomes. The flag loads the startup scene, zero XP with zero IGC goes
        // straight to the scoreboard without showing this panel, and anything else fills the
        // labels and brings the panel in.
        if ((XpReward == 0 && IgcReward == 0) || notInOfflineMode)
        {
            if (notInOfflineMode)
            {
                Debug.Log("Skipping Reward Select Panel - Loading Main Menu (" + XpReward + ", " + IgcReward + ", " + notInOfflineMode + ")");
                UserPressedExit.LoadScene("Zone-Startup");
            }
            else
            {
                Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref playerStatsString, ref gameDataString);
            }
        }
        else
        {
            Utilities.UpdateTextOnParentAndChildren(m_XpReward, XpReward.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_IgcReward, IgcReward.ToString(), false);
            Utilities.UpdateTextOnParentAndChildren(m_TimeRemaining, string.Empty, false);

            if ( _titanPassExists )
            {
                // The pass panel previews IGC scaled by the pass multiplier, so 40 IGC with a
                // multiplier of 1.5 shows 60. A multiplier of zero or less leaves the base amount.
                int igc = IgcReward;

                QuavaVoAPIModels.RewardMultipliers rewards = EndGamesAPIUtilities.GetRewardMultipliers(5733);
                if ( rewards.IGC > 0 )
                {
                    igc = Mathf.RoundToInt( igc * rewards.IGC );
                }

                Utilities.UpdateTextOnParentAndChildren(m_TitanPassIgcReward, igc.ToString(), false);
            }

            // Counts are refreshed before the button states, which read them.
            UpdateMarkCounts();
            UpdateButtonStates();

            if (null != m_MyUIPanel)
            {
                m_MyUIPanel.BringIn();
            }
        }
    }

    /// <summary>
    /// Called after every choice, so the scoreboard always receives the same stats and game data
    /// this panel was given.
    /// </summary>
    private void DismissPanel()
    {
        if (null != m_MyUIPanel)
        {
            m_MyUIPanel.Dismiss();
        }

        Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref playerStatsString, ref gameDataString);
    }

    /// <summary>
    /// The response and elapsed time are broadcast by ref before the multipliers are looked up. A
    /// code of zero or less, as Skip sends, yields a default multipliers instance.
    /// </summary>
    private void RequestEndResult( int response )
    {
        Messenger<int, float>.BroadcastToAllListeners(MsgKeys.SendMatchRewardResponse, ref response, ref _elapsedTime);

        if ( response > 0 )
        {
            RewardMultiplers = EndGamesAPIUtilities.GetRewardMultipliers(response);
        }
        else
        {
            RewardMultiplers = new QuavaVoAPIModels.RewardMultipliers();
        }
    }

    private void UpdateMarkCounts()
    {
        // Only the epic war mark count is refreshed here; _battleMarkCount keeps its own value.
        _epicWarMarkCount = EndGamesAPIUtilities.GetOptionCount( 128 );
    }

    /// <summary>
    /// A zero count turns the label red and disables the button only when no confirmation message
    /// box is configured, so with one set a zero-count press can still open a prompt. A non-zero
    /// count restores white and re-enables the button.
    /// </summary>
    private void UpdateButtonStates()
    {
        Utilities.UpdateTextOnParentAndChildren(m_BattleMarkCount, _battleMarkCount.ToString(), false);

        if (_battleMarkCount == 0)
        {
            if (null != m_BattleMarkCount)
            {
                m_BattleMarkCount.Color = Color.red;
            }
            if (null != m_BattleMarkButton && (string.IsNullOrEmpty(m_MessageBoxBattleMarkName)))
            {
                m_BattleMarkButton.controlIsEnabled = false;
            }
        }
        else
        {
            if (null != m_BattleMarkCount)
            {
                m_BattleMarkCount.Color = Color.white;
            }
            if (null != m_BattleMarkButton)
            {
                m_BattleMarkButton.controlIsEnabled = true;
            }
        }

        Utilities.UpdateTextOnParentAndChildren(m_EpicWarMarkCount, _epicWarMarkCount.ToString(), false);

        if (_epicWarMarkCount == 0)
        {
            if (null != m_EpicWarMarkCount)
            {
                m_EpicWarMarkCount.Color = Color.red;
            }
            if (null != m_EpicWarMarkButton && (string.IsNullOrEmpty(m_MessageBoxEpicWarMarkName)))
            {
                m_EpicWarMarkButton.controlIsEnabled = false;
            }
        }
        else
        {
            if (null != m_EpicWarMarkCount)
            {
                m_EpicWarMarkCount.Color = Color.white;
            }
            if (null != m_EpicWarMarkButton)
            {
                m_EpicWarMarkButton.controlIsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Stops at the first update carrying either mark option ID, so counts and buttons are
    /// refreshed at most once per update list.
    /// </summary>
    private void OnOptionUpdate(ref QuavaVoAPIModels.UserOptionUpdateList optionList)
    {
        bool updateOptions = false;

        // look at Option ids in payload
        foreach (QuavaVoAPIModels.UserOptionUpdate optionUpdate in optionList.Updates)
        {
            QuavaVoAPIModels.UserOption option = optionUpdate.UserOption;

            // only care about battle marks
            if (option.OptionID == 127 || option.OptionID == 128)
            {
                updateOptions = true;
                break;
            }
        }

        // now update local cache of marks
        if (updateOptions)
        {
            UpdateMarkCounts();
            UpdateButtonStates();
        }
    }

    private void Skip()
    {
        if ( !string.IsNullOrEmpty(m_MessageBoxSkipName) )
        {
            // "Skip_Confirm" is passed as a method name string for the message box to call back,
            // so renaming Skip_Confirm breaks the confirmation.
            MonoBehaviour self = this;
            string btnName = m_MessageBoxSkipName;
            string method = "Skip_Confirm";
            string category = string.Empty;
            Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref btnName, ref self, ref method, ref category);
        }
        else
        {
            Skip_Confirm();        
        }
    }

    private void Skip_Confirm()
    {
        // Response 0 resets the multipliers to defaults before the panel is dismissed.
        RequestEndResult(0);

        DismissPanel();
    }

    private void BattleMark()
    {
        BattleMark_Success();
    }

    private void BattleMark_Success()
    {
        // The response code is 127 without an active pass and 5733 with one. The same 5733 is used
        // to preview the pass IGC when the panel opens.
        int reward = ! _titanPassActive ? 127 : 5733;
        RequestEndResult(reward);

        DismissPanel();
    }

    /// <summary>
    /// With marks available the choice applies at once. At zero with a message box name set, the
    /// prompt calls EpicWarMark_Purchase by name; at zero with no name, nothing happens.
    /// </summary>
    private void EpicWarMark()
    {
        if (_epicWarMarkCount == 0)
        {
            if (! string.IsNullOrEmpty(m_MessageBoxEpicWarMarkName))
            {
                MonoBehaviour self = this;
                string btnName = m_MessageBoxEpicWarMarkName;
                string method = "EpicWarMark_Purchase";
                string category = string.Empty;
                Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref btnName, ref self, ref method, ref category);
            }
        }
        else
        {
            EpicWarMark_Success();
        }
    }

    private void EpicWarMark_Purchase()
    {
        if (m_EpicWarMarkPackOptionID > 0)
        {
            PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
            // The option ID field is passed by ref, so a listener can overwrite it.
            Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_EpicWarMarkPackOptionID, ref currency);
        }
    }

    private void EpicWarMark_Success()
    {
        RequestEndResult(128);

        DismissPanel();
    }

    /// <summary>
    /// A win is decided by comparing the two broadcast team numbers. Both start at -1, so if
    /// neither query is answered they are equal and the match counts as won.
    /// </summary>
    private int GetXpReward()
    {
        int winningTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetWinningTeam, ref winningTeam);
        
        int localTeam = -1;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);

        bool bWon = false;

        if ( winningTeam == localTeam )
        {
            bWon = true;
        }

        _elapsedTime = MetricsManager.GetTimeElapsed();

        bool isPvp = false;
        Messenger<bool>.BroadcastToAllListeners("GetLastMatchPVP", ref isPvp);

        return MetricsManager.CalcXpForMatch(_elapsedTime, bWon, isPvp);
    }

    /// <summary>
    /// Adds a time floor to igcPossible: whole minutes times 4, capped at 80. For example, 150 s
    /// truncates to 2 minutes, giving 8, while 1500 s gives 25 minutes, 100, capped to 80; the cap
    /// is reached at 20 minutes.
    /// </summary>
    public static void CalculateMinimumRewards(ref int igcPossible, float elapsedTime)
    {
        int minimumPerMinute = 4;
        int maxMinimumEarned = 80;
        int minimumToEarn = (int)(elapsedTime / 60f) * minimumPerMinute;

        if (minimumToEarn > maxMinimumEarned)
        {
            minimumToEarn = maxMinimumEarned;
        }

        igcPossible += minimumToEarn;
    }

    /// <summary>
    /// Sums IgcValue over the local player's unlocked achievements whose option is repeatable, then
    /// adds the time floor. Without a user record, player node or achievement map, it returns 0 and
    /// no floor is added.
    /// </summary>
    private int GetIgcReward()
    {
        int IgcToReward = 0;

        QuavaVoAPIModels.UserRecord cachedLocalUser = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref cachedLocalUser);

        PlayerNode playerNode = null;

        if (cachedLocalUser != null)
        {
            playerNode = StatsKeeper.GetPlayerNode(cachedLocalUser.EndAccountID, StatsKeeper.UnserializePlayers(playerStatsString));
        }

        if (playerNode != null && playerNode.Metrics.UnlockedAchievements != null)
        {
            foreach (MetricsManager.UnlockedAchievement unlockedAchievements in playerNode.Metrics.UnlockedAchievements.Values)
            {
                QuavaVoAPIModels.Option optionData = null;
                // The achievement's OptionID is resolved through a broadcast. Achievements whose
                // option comes back null add nothing.
                Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref unlockedAchievements.OptionID, ref optionData);

                if (optionData != null)
                {
                    if (optionData.IsRepeatable)
                        IgcToReward += unlockedAchievements.IgcValue;
                }
            }
            // For example, repeatable achievements worth 10 and 15 in a 5-minute match give 25 +
            // 20 = 45.
            CalculateMinimumRewards(ref IgcToReward, _elapsedTime);
        }

        return IgcToReward;
    }
}
