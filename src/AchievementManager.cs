using UnityEngine;
using System.Collections;

// Singleton class to manage achievement system. If we want to send this
// over the network this into a different class that can create requests for adding
// and checking achievements that live on the server.
// component should live on GUI object.
public class AchievementManager : MonoBehaviour
{
	// The master panel that contains the panel that we want to slide in and out.
	public UIPanel m_MasterPanel = null;
	public SpriteText m_TextHeader = null;
	public SpriteText m_TextBangAmount = null;
    public GameObject m_BangAwardedIcon = null;

	/// <summary>
	/// Holds an achievement and its first-time flag until the pop-up currently showing is finished.
	/// </summary>
	protected class QueuedAchievement
	{
		public Achievement achievement;
		public bool firstTime;

		public QueuedAchievement(Achievement a, bool ft)
		{
			achievement = a;
			firstTime = ft;
		}
	}
	/// <summary>
	/// Non-generic queue of QueuedAchievement entries, cast back on dequeue. Played in arrival
	/// order, one per FinishAchievement call.
	/// </summary>
	Queue m_Backlog = new Queue();

	AchievementList m_AchievementList = null;

	// The achievement that's currently being displayed.
	Achievement m_Current = null;
	/// <summary>
	/// Null whenever no pop-up is being timed. Update only ticks it while it is set.
	/// </summary>
	Timer m_DisplayTimer = null;

	void Start()
	{
		// Get the one and only achievement list from the server class.
		Messenger<AchievementList>.BroadcastToAllListeners("GetAchievementList", ref m_AchievementList);
	}

	void OnEnable()
	{
		Messenger<int, bool>.AddListener(gameObject, "DoClientUIAchievement", OnDoClientUIAchievement);
		Messenger.AddListener(gameObject, "CloseAchievement", OnCloseAchievement);
	}

	void OnDisable()
	{
		Messenger<int, bool>.RemoveListener(gameObject, "DoClientUIAchievement", OnDoClientUIAchievement);
		Messenger.RemoveListener(gameObject, "CloseAchievement", OnCloseAchievement);
	}

	void Update()
	{
		if (null != m_DisplayTimer)
		{
			m_DisplayTimer.Update(Time.deltaTime);

			if (m_DisplayTimer.GetIsElapsed())
			{
				// Clears the timer and starts the next queued achievement, if any.
				FinishAchievement();
			}
		}
	}

	void OnDoClientUIAchievement(ref int ListIndex, ref bool FirstTime)
	{
		// Find the achievement specified by the list index.  If we can't find the achievement, just return.
		Achievement achievement =  m_AchievementList.GetAchievementFromIndex(ListIndex);
		if (achievement != null)
		{
			DoAchievement(achievement, FirstTime);
		}
	}

	void DoAchievement(Achievement NewAchievement, bool FirstTime)
	{
	    QuavaVoAPIModels.Option achievement      = null;
        int                      optionID         = (int)NewAchievement.m_OptionIndex;
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref achievement);

        // An achievement whose option can't be found is dropped entirely: no pop-up, no queueing,
        // no reward message and no Steam report.
        if (achievement == null) return;

	    Messenger.BroadcastToAllListeners("RebuildAchievementTable");

	    if (FirstTime == false)
	    {
			// Already unlocked so just process the reward.  Don't do any animating.  This is used for pre-loaded profile achievements.
			ProcessReward(NewAchievement);
	    }
	    else
		{
			// Only one pop-up shows at a time. Later first-time achievements wait in the backlog
			// and get their reward and Steam report only when dequeued.
			if (m_Current == null)
			{
				// Without a master panel m_Current stays null, so nothing is ever queued and every
				// achievement is rewarded and reported immediately.
				if (null != m_MasterPanel)
				{
					if (null != m_TextHeader)
					{
						m_TextHeader.Text = achievement.Name;
					}

					int igcReward = GetFinalIgcReward(achievement, false);

					if (null != m_TextBangAmount)
					{
						m_TextBangAmount.Text = igcReward.ToString();
						m_TextBangAmount.Hide(igcReward <= 0);
					}

					if (null != m_BangAwardedIcon)
					{
						m_BangAwardedIcon.SetActive(igcReward > 0);
					}
	
					WebUIImage img = m_MasterPanel.GetComponentInChildren<WebUIImage>();
					if (null != img)
					{
						img.LoadImage(achievement.ImageUrl);
					}

					m_MasterPanel.BringIn();

					BasicEffect.PlayEffect(m_MasterPanel.gameObject, NewAchievement.m_DisplayEffect);

					m_Current = NewAchievement;
					m_DisplayTimer = new Timer(NewAchievement.m_DisplayTime, false);
				}

				// HAX for Limited achivement system.
				ProcessReward(NewAchievement);

                // Check if we need to send a stats feedback message to Steam
                if (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM)
                {
                    // The Steam achievement name is the option ID as a decimal string, e.g. option
                    // 42 is reported as "42".
                    Steamworks.Stats.SetAchievement(optionID.ToString());
                }
			}
			else
			{
				m_Backlog.Enqueue(new QueuedAchievement(NewAchievement, FirstTime));
			}
		}
	}

	// IGC + Win/Boost information is defined in this method.
    public static int GetFinalIgcReward(int OptionID, long EndAccountID, bool IncludeBoost)
	{
		QuavaVoAPIModels.Option achievement = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref OptionID, ref achievement);

		if (achievement == null) return 0;

		QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<long, QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetSpecificUserInfo", ref EndAccountID, ref userInfo);
		if (userInfo == null)
		{
			// Without a user record, no multiplier applies and the base reward is rounded.
			return Mathf.RoundToInt((float)achievement.IgcReward);
		}

		return GetFinalIgcReward(achievement, userInfo, IncludeBoost);
	}

    public static int GetFinalIgcReward(QuavaVoAPIModels.Option option, bool IncludeBoost)
	{
        QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);
        if (userInfo == null)
        {
            return Mathf.RoundToInt((float)option.IgcReward);
        }

        return GetFinalIgcReward(option, userInfo, IncludeBoost);
	}

    public static int GetFinalIgcReward(QuavaVoAPIModels.Option option, QuavaVoAPIModels.UserRecord userInfo, bool IncludeBoost)
	{
		// With IncludeBoost false this is 1.0, so an active boost then gives the plain reward and
		// the bonus branch is skipped.
		float boostMultiplier = (IncludeBoost && MetricsManager.BoostSystemEnabled) ? XpRewards.WIN_BOOST : 1.0f;
		float rewardMultiplier = 1.0f;

		// Non-repeatable achievements always pay the base reward.
		if (option.IsRepeatable)
		{
			// A boost counts as active while its expiry is in the future or while IgcCount is
			// above zero.
			if (MetricsManager.BoostSystemEnabled && ((userInfo.IgcExpire.HasValue && userInfo.IgcExpire.Value > System.DateTime.UtcNow) || userInfo.IgcCount > 0))
			{
				rewardMultiplier = boostMultiplier;
			}
			else if (MetricsManager.BonusSystemEnabled)
			{
				// XP bonus reward is based on bonus pool.  Divide by 1000 because we are going from Int to float and max out at 1.0.
				rewardMultiplier = Mathf.Min(userInfo.Bonus * 0.001f, 0.25f) / 0.25f;
			}
		}

		// The 0.001 offset keeps float error from rounding exact products up, e.g. 0.4 * 50 =
		// 20.0000003 still gives 20, while 0.4 * 51 = 20.4 gives 21.
		return Mathf.CeilToInt(rewardMultiplier * (float)option.IgcReward - 0.001f);
	}

	void OnCloseAchievement()
	{
		FinishAchievement();
	}

	void ProcessReward(Achievement ach)
	{
        QuavaVoAPIModels.Option achievement      = null;
        int                      optionID         = (int)ach.m_OptionIndex;
        Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref achievement);

        if (achievement != null)
        {
            // send a log message to chat that we earned an achievement because it can't
            // be copy and pasted into the main display panel like other feedback.
			int igcReward = GetFinalIgcReward(achievement, false);
            // Zero or negative rewards post no chat line.
            if (igcReward > 0)
            {
                ChatEntry rewardMessage = new ChatEntry();
                rewardMessage.Type = ChatManager.MessageType.NOTIFICATION_REWARD;
					rewardMessage.Text = LocalizationManager.Translate("Misc_RewardUnlocked", null, achievement.Name, igcReward);
                Messenger<ChatEntry>.BroadcastToAllListeners(MsgKeys.LogChatEntryLine, ref rewardMessage);
            }
        }
	}

	/// <summary>
	/// Can be called with nothing showing. It still clears the timer and advances the backlog.
	/// </summary>
	public void FinishAchievement()
	{
		// If we're not already transitioning out, start the transition.
		if (null != m_Current )
		{
			if (null != m_MasterPanel )
			{
				m_MasterPanel.Dismiss();
			}

			m_Current = null;
		}

		// Null out the timer.
		m_DisplayTimer = null;

		// Check for queued achievements.
		if (m_Backlog.Count > 0)
		{
			QueuedAchievement queued = (QueuedAchievement)m_Backlog.Dequeue();
			DoAchievement(queued.achievement, queued.firstTime);
		}
	}
}
