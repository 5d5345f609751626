/*
 * Shows a calendar of daily rewards read from an option's "daily" properties and tracks whether
 * the current user may claim the next one. Start loads the option and the user's saved daily data;
 * only if both load does it build the day panels and start a 30-second status poll. m_CanClaim,
 * set by UpdateStatus, decides how RefreshUIAsync colours each day, which claim objects are
 * visible, and whether Update counts down to the next shifted midnight. The static CanClaimDaily
 * overloads answer the same question without an instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using ENDGames;
using UnityEngine;

public class PanelDailyCalendar : PanelUtility
{
    public int m_RewardsOptionID = 0;
    public PanelDailyCalendarDay[] m_DayPanels;
    public Color m_LockedColor;
    public Color m_UnlockedColor;
    public Color m_TodayColor;
    public GameObject[] m_HideForClaim;
    public GameObject[] m_ShowForClaim;
    public SpriteText m_TimerText;
    private QuavaVoAPIModels.Option m_Option;
    private QuavaVoAPIModels.DailyProperties m_DailyRewardProperties;
    /// <summary>
    /// The user's TimezoneOffset in minutes, subtracted from UTC times before days are compared.
    /// </summary>
    private int m_TimemzoneOffset;
    /// <summary>
    /// Days counts claims in the current cycle, and OnClaim stamps Last with the claim time.
    /// </summary>
    private QuavaVoAPIModels.UserDailyData m_UserData;
    private bool m_CanClaim;

    public override void Start()
    {
        base.Start();

        if (TryGetOption(m_RewardsOptionID, out m_Option, out m_DailyRewardProperties) &&
            TryGetUserData(m_Option, out m_UserData, out m_TimemzoneOffset))
        {
            SetupRewards();
            StartCoroutine(CheckStatus());
        }
    }

    private void Update()
    {
        // Update the timer.
        UpdateTimer();
    }
	/// <summary>
	/// Panel i stands for day i + 1. Panels whose day has no reward entry are destroyed and
	/// dropped, and the kept panels replace m_DayPanels in order. With rewards for days 1, 2 and 4
	/// and four panels, the third panel is removed and index 2 then shows day 4.
	/// </summary>
	private void SetupRewards()
	{
		if (m_DayPanels.Length == 0)
			return;

		var panels = new List<PanelDailyCalendarDay>(m_DayPanels.Length);
		for (int i = 0; i < m_DayPanels.Length; i++)
		{
			var dayPanel = m_DayPanels[i];
			var day = i + 1;
			if (m_DailyRewardProperties.Rewards.ContainsKey(day))
			{
				dayPanel.SetReward(day, m_DailyRewardProperties.Rewards[day], m_LockedColor);
				panels.Add(dayPanel);
			}
			else
			{
				Destroy(dayPanel.gameObject);
			}
		}

		m_DayPanels = panels.ToArray();
	}

    /// <summary>
    /// Every day is put in the locked look with its overlay shown and both claim groups are hidden,
    /// so the panel opens neutral before RefreshUI runs at the end of the transition.
    /// </summary>
    private void ResetUI()
    {
        for (int i = 0; i < m_DayPanels.Length; i++)
        {
            var dayPanel = m_DayPanels[i];
            dayPanel.SetStatus(m_LockedColor, true, false);
        }

        foreach (var obj in m_HideForClaim)
            obj.SetActive(false);

        foreach (var obj2 in m_ShowForClaim)
            obj2.SetActive(false);
    }

    private void RefreshUI()
    {
        // User data is null when Start could not load it, and nothing is drawn then.
        if (m_UserData == null)
            return;
        StartCoroutine(RefreshUIAsync());
    }

    /// <summary>
    /// While a claim is open, the days are revealed 0.05 seconds apart. Days before index Days are
    /// unlocked and the day at index Days is marked today if claimable; the rest stay locked. With
    /// Days 2 and a claim open, panels 0 and 1 are unlocked, panel 2 is today and the rest are
    /// locked.
    /// </summary>
    private IEnumerator RefreshUIAsync()
    {
        for (int i = 0; i < m_DayPanels.Length; i++)
        {
            if (m_CanClaim)
                yield return new WaitForSeconds(0.05f);

            PanelDailyCalendarDay dayPanel = m_DayPanels[i];
            if (i < m_UserData.Days)
                dayPanel.SetStatus(m_UnlockedColor, false, false);
            else if (i == m_UserData.Days && m_CanClaim)
                dayPanel.SetStatus(m_TodayColor, false, true);
            else
                dayPanel.SetStatus(m_LockedColor, true, false);
        }

        // m_HideForClaim is active exactly when no claim is open, and m_ShowForClaim exactly when
        // one is.
        foreach (var obj in m_HideForClaim)
            obj.SetActive(m_CanClaim==false);

        foreach (var obj2 in m_ShowForClaim)
            obj2.SetActive(m_CanClaim);
    }

    // Updates the timer that counts down to claiming another reward.
    private void UpdateTimer()
    {
        if (null == m_TimerText)
            return;
        if (!m_TimerText.gameObject.activeInHierarchy)
            return;     // not active, we dont need to update the timer text.	  

        // Time left is 24 hours minus the time of day on the shifted clock, so 18:30 shows
        // 5:30:00. It counts only while no claim is open.
        if (null != m_UserData && !m_CanClaim)
        {
            TimeSpan endTS = TimeSpan.FromDays(1.0);
            TimeSpan timeRemaining;

            DateTime theDay = DateTime.UtcNow;
            theDay = theDay.AddMinutes(-m_TimemzoneOffset);
            timeRemaining = endTS - theDay.TimeOfDay;

            m_TimerText.Text = Utilities.TimeSpanToHourMinSec(timeRemaining);
        }
    }

    /// <summary>
    /// CanClaimDaily may reset m_UserData.Days to 0 as a side effect.
    /// </summary>
    private void UpdateStatus()
    {
        m_CanClaim = CanClaimDaily(m_UserData, m_DailyRewardProperties, m_TimemzoneOffset);
    }

    /// <summary>
    /// Recomputes the claim state every 30 seconds for the component's lifetime but does not redraw
    /// the day panels.
    /// </summary>
    IEnumerator CheckStatus()
    {
        while (true)
        {
            UpdateStatus();
            yield return new WaitForSeconds(30);
        }
    }

    /// <summary>
    /// Parses the option's "daily" extra into DailyProperties. Any exception from that parse is
    /// swallowed and leaves properties null. When either value is null it logs an error and returns
    /// false, and option may still hold the looked-up value.
    /// </summary>
    public static bool TryGetOption(int optionID, out QuavaVoAPIModels.Option option, out QuavaVoAPIModels.DailyProperties properties)
    {
        option = null;
        properties = null;
        if (EndGamesAPIUtilities.GetOption(optionID, out option, ENDGames.Localization.Locale.xx))
        {
            if(option.HasExtra("daily"))
            {
                try
                {
                    properties = new QuavaVoAPIModels.DailyProperties(option.GetExtra("daily"));
                }
                catch
                {}
            }
        }
        if(option == null || properties == null)
        {
            Debug.LogError("Daily rewards option data could not be loaded.");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Takes the offset from the current user, then deserializes the option's per-user JSON.
    /// Malformed JSON logs an error and returns false with null data. Missing or empty JSON yields
    /// a new UserDailyData and true.
    /// </summary>
    static bool TryGetUserData(QuavaVoAPIModels.Option option, out QuavaVoAPIModels.UserDailyData userDailyData, out int timezoneOffset)
    {
        QuavaVoAPIModels.UserRecord user = EndGamesAPIUtilities.GetCurrentUser();
        timezoneOffset = user.TimezoneOffset;

        userDailyData = null;
        string json = option.UserValues!=null ? option.UserValues.Data : null;
        if (!string.IsNullOrEmpty(json))
        {
            try
            {
                userDailyData = JsonWrapper.Deserialize<QuavaVoAPIModels.UserDailyData>(json);
            }
            catch
            {
                Debug.LogError("User's daily game data is malformed");
                return false;
            }
        }

        if (userDailyData == null)
        {
            userDailyData = new QuavaVoAPIModels.UserDailyData();
        }

        return true;
    }

    /// <summary>
    /// Returns false whenever the option or the user data cannot be loaded.
    /// </summary>
    public static bool CanClaimDaily(int optionID)
    {
        QuavaVoAPIModels.Option option = null;
        QuavaVoAPIModels.DailyProperties properties = null;
        if (!TryGetOption(optionID, out option, out properties))
            return false;

        QuavaVoAPIModels.UserDailyData userData = null;
        int timeOffset = 0;
        if (!TryGetUserData(option, out userData, out timeOffset))
            return false;

        return CanClaimDaily(userData, properties, timeOffset);
    }

    /// <summary>
    /// A missing Last counts as day 0, making the gap large. A gap over one day, or a one-day gap
    /// once Days has reached the reward count, resets Days to 0 on the passed object. The result is
    /// true when the gap is one day or Days is 0: a claim yesterday with Days 3 of 7 gives true, a
    /// claim earlier today with Days 3 gives false, and a claim three days ago resets Days and
    /// gives true.
    /// </summary>
    public static bool CanClaimDaily(QuavaVoAPIModels.UserDailyData userData, QuavaVoAPIModels.DailyProperties properties, int timezoneOffset)
    {
        if (userData == null || properties == null)
            return false;

        // Set if the user is able to claim daily.
        int today = Utilities.GetTimeSinceCentury(DateTime.UtcNow.AddMinutes(-timezoneOffset)).Days;
        int lastP = userData.Last != null ? Utilities.GetTimeSinceCentury(userData.Last.Value.AddMinutes(-timezoneOffset)).Days : 0;

        int days = today - lastP;
        if (days > 1 || (days == 1 && userData.Days >= properties.Rewards.Count)) {
            userData.Days = 0;
        }
        return days == 1 || (userData.Days == 0);
    }

    #region Button Methods

    /// <summary>
    /// The local copy is advanced right after the broadcast. UpdateStatus then sees a zero-day gap
    /// with a nonzero Days, so m_CanClaim becomes false and the refresh shows the claimed day
    /// unlocked.
    /// </summary>
    public void OnClaim()
    {
        Messenger<int>.BroadcastToAllListeners("DrameLor:RequestNewDailyGame", ref m_RewardsOptionID);
        
        m_UserData.Days++;
        m_UserData.Last = DateTime.UtcNow;

        UpdateStatus();
        RefreshUI();
    }

    #endregion

    /// <summary>
    /// The status is recomputed and the days reset at the start of the transition; the staggered
    /// reveal waits for OnBringInEnd.
    /// </summary>
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        UpdateStatus();
        ResetUI();
    }
    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);
        RefreshUI();
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);
    }
}
