/*
 * Drives the daily dice panel. It reads the current user's record to decide whether a roll is
 * available, then shows either the roll panel or the waiting panel. It asks for a daily game over
 * the Messenger bus, animates the returned dice and then shows the rewards panel. CheckRollStatus
 * writes m_DailyMode and m_CurrentDayIndex, and UpdateDailyStatus and DisplayProperPanel render
 * from those fields, so they run in that order. Bringing the panel in defers the first refresh
 * until the user is loaded and starts a coroutine that repeats it when the local day changes;
 * dismissing stops both.
 */
using UnityEngine;
using ENDGames;
using System;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using ENDGames.Localization;

public class PanelDaily : PanelUtility
{
    private int m_CrystalReward = 123;
    private int m_DragonBucksReward = 321;

    public UIPanel m_TimeUntilReady;
    public UIPanel m_RollTheDice;
    public UIPanel m_RewardsSummary;
    public DailyGameDie[] m_Dice;

    public SpriteText[] m_DayLabels;
    public SpriteText[] m_DailyStatus;
    public string[] m_DailyStatusLocalKeys;

    public GameObject m_LoadingIndicator;

    public SpriteText m_CrystalRewardText;
    public SpriteText m_DragonBucksRewardText;

    /// <summary>
    /// -1 when no user record is available, 1 when today's roll is used, 0 when a roll is
    /// available; assigned only from CheckRollStatus.
    /// </summary>
    private int m_DailyMode;
    /// <summary>
    /// Position in the play streak, capped at 6; UpdateDailyStatus shifts the status labels by it.
    /// </summary>
    private int m_CurrentDayIndex;
    private int[] m_DiceValues;
    private string[] m_DailyStatusValues;
    /// <summary>
    /// Panel last brought in by BringInPanel, or null when none is showing.
    /// </summary>
    private UIPanel m_CurrentPanel;
    

    /// <summary>
    /// Status labels are filled before the panel is first shown, and the loading indicator starts
    /// hidden until PlayDice shows it.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        this.SetDailyStatusText();
        Utilities.HideAllRecursively(m_LoadingIndicator, true);
    }

    /// <summary>
    /// The three handlers are registered only while enabled and OnDisable removes the same three,
    /// so replies arriving while disabled are not handled.
    /// </summary>
    public override void OnEnable()
    {
			base.OnEnable();
			Messenger<string>.AddListener(gameObject,  "DrameLor:DailyGameSuccess", OnDailyGameSuccess);
			Messenger.AddListener(gameObject, "DrameLor:DailyGameFailure", OnDailyGameFailure);
			Messenger<ENDGames.Localization.Locale>.AddListener(gameObject, "LocaleChanged", OnLocaleChanged);
    }

    public override void OnDisable()
    {
			base.OnDisable();
			Messenger<string>.RemoveListener(gameObject, "DrameLor:DailyGameSuccess", OnDailyGameSuccess);
			Messenger.RemoveListener(gameObject, "DrameLor:DailyGameFailure", OnDailyGameFailure);
			Messenger<ENDGames.Localization.Locale>.RemoveListener(gameObject, "LocaleChanged", OnLocaleChanged);
    }

    public override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The cached status strings depend on the locale, so they are rebuilt, which also recomputes
    /// the roll status.
    /// </summary>
    private void OnLocaleChanged(ref ENDGames.Localization.Locale NewLocaleCode)
    {
        this.SetDailyStatusText();
    }

    /// <summary>
    /// Compares whole days since the century on clocks shifted by the user's TimezoneOffset in
    /// minutes. With DailyConsecutive 3, a play earlier today gives index 2 and a play yesterday
    /// gives 3, both capped at 6. A gap of two or more days, or no previous play, leaves the index
    /// at 0.
    /// </summary>
    private int CheckRollStatus()
    {
        m_CurrentDayIndex = 0;
        QuavaVoAPIModels.UserRecord user = null;
        // The record is passed by reference for a listener to fill; with no answer it stays null
        // and the method returns -1.
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
        if (user == null)
            return -1;
        if (user.LastDailyPlay != null)
        {
            int today = Utilities.GetTimeSinceCentury(DateTime.UtcNow.AddMinutes(-user.TimezoneOffset)).Days;
            int lastPlayed = Utilities.GetTimeSinceCentury(user.LastDailyPlay.Value.AddMinutes(-user.TimezoneOffset)).Days;
            if (today <= lastPlayed)
            {
                // A zero streak skips the subtraction so the index never becomes -1.
                if(user.DailyConsecutive > 0)
                    m_CurrentDayIndex = Mathf.Min(user.DailyConsecutive - 1, 6);
                return 1;
            }
            if (today == lastPlayed + 1)
            {
                m_CurrentDayIndex = Mathf.Min((int)user.DailyConsecutive, 6);       
            }
        }
        return 0;
    }

    /// <summary>
    /// Every slot is first set to an empty string so the array matches m_DailyStatus even before
    /// localization is ready. Translation then runs only up to the shorter of the two arrays, and a
    /// null translation leaves its slot empty.
    /// </summary>
    private void SetDailyStatusText()
    {
        m_DailyStatusValues = new string[m_DailyStatus.Length];
        for (int i = 0; i < m_DailyStatus.Length; i++)
            m_DailyStatusValues[i] = string.Empty;

        if (!LocalizationManager.IsReady)
            return;

        for (int i = 0; i < m_DailyStatus.Length && i<m_DailyStatusLocalKeys.Length; i++)
        {
            string str = LocalizationManager.Translate(m_DailyStatusLocalKeys[i]);
            if (str != null) m_DailyStatusValues[i] = str;
        }

        m_DailyMode = this.CheckRollStatus();
        this.UpdateDailyStatus();
    }

    /// <summary>
    /// Labels before the current day index are blanked and later labels take strings from the start
    /// of the list, so with index 2, label 2 shows string 0 and label 3 shows string 1.
    /// </summary>
    private void UpdateDailyStatus()
    {
        if (m_DailyStatusValues == null)
            return;

        for (int i = 0; i < m_DailyStatus.Length; i++)
        {
            m_DailyStatus[i].Text = i >= m_CurrentDayIndex ? m_DailyStatusValues[i - m_CurrentDayIndex] : string.Empty;
        }
    }

    /// <summary>
    /// Mode 0 brings in the roll panel and mode 1 the waiting panel; -1 or any other value
    /// dismisses whichever is showing.
    /// </summary>
    private void DisplayProperPanel()
    {
        switch (m_DailyMode)
        {
            case 0:
                this.BringInPanel(m_RollTheDice);
                break;
           
            case 1:
                this.BringInPanel(m_TimeUntilReady);
                break;

            default:
                this.DismissPanels();
                break;
        }
    }

    /// <summary>
    /// A null panel or the current one is ignored; otherwise the previous panel is dismissed first,
    /// so at most one of these panels is current.
    /// </summary>
    private void BringInPanel(UIPanel panel)
    {
        if (null != panel && m_CurrentPanel != panel)
        {
            this.DismissPanels();
            m_CurrentPanel = panel;
            m_CurrentPanel.BringIn();
        }
    }

    private void DismissPanels()
    {
        if (null != m_CurrentPanel)
        {
            m_CurrentPanel.Dismiss();
            m_CurrentPanel = null;
        }
    }

    /// <summary>
    /// The loading indicator stays visible until OnDailyGameSuccess or OnDailyGameFailure hides it.
    /// </summary>
    private void PlayDice()
    {
        this.DismissPanels();
        Messenger.BroadcastToAllListeners("DrameLor:RequestDailyGame");
        Utilities.HideAllRecursively(m_LoadingIndicator, false);
    }

    private void ShowResults()
    {
        if (null != m_CrystalRewardText)
            m_CrystalRewardText.Text = m_CrystalReward.ToString();

        if (null != m_DragonBucksRewardText)
            m_DragonBucksRewardText.Text = m_DragonBucksReward.ToString();

        this.BringInPanel(m_RewardsSummary);
    }

    /// <summary>
    /// Each character is parsed as one digit. Values below 5 add value + 1 crystals and values of 5
    /// or more add 25, so "045" gives 1 + 5 + 25 = 31. A non-digit character makes int.Parse throw.
    /// </summary>
    private void GetGamePlayData(string results)
    {
        m_CrystalReward = 0;
        m_DragonBucksReward = 0;
        m_DiceValues = new int[results.Length];
        for (int i = 0; i < results.Length; i++)
        {
            m_DiceValues[i] = int.Parse(results[i].ToString());
            if (m_DiceValues[i] < 5)
            {
                m_CrystalReward += m_DiceValues[i] + 1;
            }
            else
            {
                m_CrystalReward += 25;
            }
        }
    }

    /// <summary>
    /// Broadcasts a custom message box request carrying this component, empty button and parameter
    /// names, the text, and a replacement string made of "|" followed by the translated OK label.
    /// </summary>
    protected void DialogOK(string customMessage)
    {
        MonoBehaviour instance = this;
        string ButtonName = string.Empty;
        string Param = string.Empty;
        string msgType = "MessageBox_YesNo";
        string NoTextReplace = "|" + LocalizationManager.Translate("UImainmenuassets_OK");
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref msgType, ref instance, ref ButtonName, ref Param, ref customMessage, ref NoTextReplace);
    }

    private void OnDailyGameSuccess(ref string results)
    {
        Utilities.HideAllRecursively(m_LoadingIndicator, true);

        this.GetGamePlayData(results);

        int i = 0;
        for (; i < m_DiceValues.Length && i < m_Dice.Length; i++)
        {
            m_Dice[i].gameObject.SetActive(true);

            // Digits start at 0 and die faces at 1, so digit 0 is thrown as face 1.
            int diceFace = m_DiceValues[i] + 1;
            m_Dice[i].ThrowDie(diceFace);
        }
        for (; i < m_Dice.Length; i++)
            m_Dice[i].gameObject.SetActive(false);

        // The delay grows with the share of dice used: 3 values on 6 dice gives t = 0.5 and 4.5
        // seconds. Mathf.Lerp clamps t, so more values than dice still gives 6 seconds, and Max
        // guards an empty dice array.
        float delayTime = Mathf.Lerp(3f, 6f, (float)m_DiceValues.Length / (float)Mathf.Max(m_Dice.Length, 1));

        // A ShowResults still pending from an earlier reply is cancelled, so the summary appears
        // once.
        base.CancelInvoke("ShowResults");
        this.Invoke("ShowResults", delayTime);
    }

    private void OnDailyGameFailure()
    {
        Utilities.HideAllRecursively(m_LoadingIndicator, true);
       this.DialogOK(LocalizationManager.Translate("Error_Sorryyouveplayedtoorecently"));
    }

    /// <summary>
    /// Polls every frame until the user is loaded and a record comes back. From then on it checks
    /// every 5 seconds whether the day of the month on the shifted clock has changed, and on a
    /// change recomputes the status and redisplays the panel. It runs until DoBringIn restarts it
    /// or OnDismissStart stops it.
    /// </summary>
    private IEnumerator CheckCurrentDate()
    {
        // Get user
        QuavaVoAPIModels.UserRecord userInfo = null;
        while(true)
        {
            bool userLoaded = false;
            Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
            if(userLoaded)
            {
                Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);
                if(userInfo != null)
                    break;
            }
            yield return null;
        }

        // The offset from the first record is kept for the whole run.
        int StartDay = GetCurrentDay(userInfo.TimezoneOffset);
        while (true)
        {
            yield return new WaitForSeconds(5f);
            int CurrentDay = GetCurrentDay(userInfo.TimezoneOffset);
            if (CurrentDay != StartDay)
            {
                StartDay = CurrentDay;
                m_DailyMode = this.CheckRollStatus();
                this.UpdateDailyStatus();
                this.DisplayProperPanel();
            }
        }
    }

    /// <summary>
    /// Returns the day of the month, which is enough to notice that the date moved between two
    /// checks 5 seconds apart.
    /// </summary>
    private int GetCurrentDay(int timezoneOffset)
    {
        DateTime currentTime = DateTime.UtcNow;
        currentTime = currentTime.AddMinutes(-timezoneOffset);
        return currentTime.Day;
    }

    /// <summary>
    /// The dice are hidden and the labels cleared before the transition; the refresh itself is
    /// deferred to DoBringIn.
    /// </summary>
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        for (int i = 0; i < m_Dice.Length; i++)
            m_Dice[i].gameObject.SetActive(false);

        for (int i = 0; i < m_DailyStatus.Length; i++)
        {
            m_DailyStatus[i].Text = string.Empty;
        }
        base.CancelInvoke("DoBringIn");
        base.Invoke("DoBringIn", 0f);
    }

    /// <summary>
    /// Re-invokes itself with zero delay until the user is loaded, so the first status check waits
    /// for the user. Afterwards it refreshes the panel and restarts the date coroutine, stopping
    /// any earlier run first.
    /// </summary>
    private void DoBringIn()
    {
        bool userLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
        if (!userLoaded)
        {
            base.Invoke("DoBringIn", 0f);
            return;
        }
            m_DailyMode = this.CheckRollStatus();
            this.UpdateDailyStatus();
            this.DisplayProperPanel();

            base.StopCoroutine("CheckCurrentDate");
            base.StartCoroutine("CheckCurrentDate");
    }

    /// <summary>
    /// Stops a pending DoBringIn retry and the date watcher, so neither changes the panel while it
    /// leaves.
    /// </summary>
    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
        base.CancelInvoke("DoBringIn");
        base.StopCoroutine("CheckCurrentDate");
    }
}
