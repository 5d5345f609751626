using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Sent an chosen act index, sets up the window, transitions and sound calls for a popup window of a particular Act's stages
/// </summary>
public class PanelAct : PanelUtility
{
	public SpriteText	m_ActTitle;			// Name of the current Act
	public ActStageList	m_ActStageList;		// Act Stage List
	public GameObject	m_UnlockTimer;		// Timer GameObject
	public SpriteText	m_UnlockTimerText;	// Timer Text
	public GameObject	m_ComingSoonObjs;
	public GameObject	m_MainEntryObjs;
	public GameObject	m_ReplayTextTip;
	public int m_StageOptionCompletedForPopup = 4462;

	public UIPanel m_AdventuringPopup;

	/// <summary>
	/// Zero means no unlock countdown is tracked, and option updates are then ignored.
	/// </summary>
	protected int	m_UnlockTimerOptionID = 0;		// Option ID of the timer being tracked
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		//register Act panel messages
		Messenger<int>.AddListener(gameObject, MsgKeys.BringInActPanel, OnBringInActPanel);				// Register and open the Act panel with a given act index
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);			// Wait for multiplayer join before dismissing act panel
	}

	public override void OnDisable()
	{
		base.OnDisable();
		
		//unregister Act panel messages
		Messenger<int>.RemoveListener(gameObject, MsgKeys.BringInActPanel, OnBringInActPanel);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}

	
	private void OnBringInActPanel(ref int actIndex)
	{
		// Get the act option object based on the passed act index
		QuavaVoAPIModels.Option actOption = EndGamesAPIUtilities.GetActOption(actIndex);
		if(actOption == null)
		{
			Debug.LogWarning("Trying to open panel for nonexistent Act (" + actIndex.ToString() + ")");
			return;
		}
		
		if(null != m_ComingSoonObjs)
		{
			// The coming-soon and main-entry groups are always in opposite states, both driven by
			// the act's Visible flag.
			m_ComingSoonObjs.SetActive(!actOption.Visible);
		}
		
		if(null != m_MainEntryObjs)
		{
			m_MainEntryObjs.SetActive(actOption.Visible);
		}
		
		// Set the act title and the talk label based off the act option information
		if(null != m_ActTitle)
		{
			// Act 0 shows only its long name. Other acts show "Name - LongName".
			m_ActTitle.Text = (actIndex > 0) ? (actOption.Name + " - " + actOption.LongName) : actOption.LongName;
		}
		
		// Load the stage nodes that belong to this act
		if(null != m_ActStageList && actOption.Visible)
		{
			// Stage nodes are loaded only for visible acts, so a coming-soon act keeps whatever
			// the list last held.
			m_ActStageList.LoadAct(actIndex);		
		}

		if(null != m_ReplayTextTip)
		{
			Utilities.HideAllRecursively(m_ReplayTextTip, actIndex == 0);
		}

		// Runs on every open, so the countdown restarts from the current appointment data.
		RefreshUnlockTimer();

		// Bring in the panel
		if(m_MyUIPanel != null)
		{
			m_MyUIPanel.BringIn();
		}
		
		// Play the Act 'info' bubble popup sound + dim the main menu background
		MainMenuManager.Menu menu = MainMenuManager.Menu.Act;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);

		CheckExplanationPopup();
	}

	// if the user does not have adventuring and has never seen this cutscene, play it
	private void CheckExplanationPopup()
	{
		// check to see if they have dash-shop tutorial run
		bool doesntNeedTut = false;
		QuavaVoAPIModels.Option option = EndGamesAPIUtilities.GetStageOption(1, 1);
		// The popup counts as needed once stage 1-1 is auto-set or the user's value for it is
		// unlocked.
		QuavaVoAPIModels.UserOption userOption = option == null ? null : option.GetSiblingValues(option.OptionID);
		if (option != null && (option.AutoSet || ( userOption != null && userOption.Unlocked ) ) )
			doesntNeedTut = true;

		bool alreadyShown = GlobalSettings.GetAdventuringPopupShown();

		if(doesntNeedTut && !alreadyShown && m_AdventuringPopup != null)
		{
			// The shown flag is stored right after the popup opens, so it appears at most once.
			m_AdventuringPopup.BringIn();

			// don't show it again
			GlobalSettings.SetAdventuringPopupShown(true);
		}
	}

	private void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList list)
	{
		// Without a tracked option, no update can affect the countdown.
		if(m_UnlockTimerOptionID <= 0)
		{
			return;
		}
		
		for(int i = 0; i < list.Updates.Count; ++i)
		{
			if(list.Updates[i].UserOption.OptionID == m_UnlockTimerOptionID)
			{
				// Invoke will allow any other delegates for this option update to run first, allowing for changes to sink in
				Invoke("RefreshUnlockTimer", 0f);
				// The first match is enough to schedule a single refresh.
				return;
			}
		}
	}

	
	private void OnJoinedLobbyRoom(ref bool joined)
	{
		// Dismisses whatever the joined flag is.
		if(m_MyUIPanel != null)
		{
			m_MyUIPanel.Dismiss();
		}
	}
	
	
	private void RefreshUnlockTimer()
	{
		// Cleared first so the timer hides and updates stop being tracked when no appointment
		// qualifies.
		m_UnlockTimerOptionID = 0;
		bool displayUnlockTimer = false;
		int userID = 9;
		List<QuavaVoAPIModels.UserAppointment> userAppointments = null;
		// A listener fills the list through the ref. It stays null if nobody answers.
		Messenger<List<QuavaVoAPIModels.UserAppointment>, int>.BroadcastToAllListeners("DrameLor:GetUserAppointments", ref userAppointments, ref userID);
		if(userAppointments != null)
		{
			System.DateTime curTime = System.DateTime.UtcNow;
			System.TimeSpan timeUntilFinish = new System.TimeSpan(0);
			
			for(int i = 0; i < userAppointments.Count; ++i)
			{
				QuavaVoAPIModels.UserAppointment userAppointment = userAppointments[i];
				// Only appointments whose extra option the user doesn't own yet and that finish in
				// the future are counted.
				if(!EndGamesAPIUtilities.GetHasOption(userAppointment.ExtraOptionID) && userAppointment.FinishTime > curTime)
				{
					System.TimeSpan tempTime = userAppointment.FinishTime - curTime;
					// A zero span means nothing has been picked yet, so the soonest finish wins.
					// With finishes in 2h and 30m, the 30m appointment's option is tracked.
					if(timeUntilFinish.Ticks == 0 || tempTime < timeUntilFinish)
					{
						m_UnlockTimerOptionID = userAppointment.ExtraOptionID;
						timeUntilFinish = tempTime;
						displayUnlockTimer = true;
					}
				}
			}
			
			if(displayUnlockTimer)
			{
				// Stopping by name first keeps a single countdown running. This needs the string
				// form of StartCoroutine.
				StopCoroutine("UnlockTimerUpdate");
				StartCoroutine("UnlockTimerUpdate", timeUntilFinish);
			}
		}
		
		if(null != m_UnlockTimer)
		{
			m_UnlockTimer.SetActive(displayUnlockTimer);
		}
	}
	
	
	private System.Collections.IEnumerator UnlockTimerUpdate(System.TimeSpan timeUntilFinish)
	{
		if(null == m_UnlockTimerText)
		{
			yield break;
		}
		
		// Each pass subtracts the game time that really passed, not a fixed second. A 1.3 s gap
		// removes 1300 ms.
		float prevTime = Time.time;
		
		while(true)
		{
			float curTime = Time.time;
			float deltaTime = curTime - prevTime;
			prevTime = curTime;
			
			// Truncated to whole milliseconds.
			System.TimeSpan elapsedSpan = new System.TimeSpan(0, 0, 0, 0, (int)(deltaTime * 1000.0f));
			
			// On expiry the text shows zero, the timer hides and tracking stops. The unlock itself
			// comes from a later option update.
			if(timeUntilFinish <= elapsedSpan)
			{
				break;
			}
			
			timeUntilFinish = timeUntilFinish.Subtract(elapsedSpan);
			
			m_UnlockTimerText.Text = Utilities.TimeSpanToHourMinSec(timeUntilFinish);
			
			yield return new WaitForSeconds(1.0f);
		}
		
		timeUntilFinish = new System.TimeSpan(0);
		m_UnlockTimerText.Text = Utilities.TimeSpanToHourMinSec(timeUntilFinish);
		if(null != m_UnlockTimer)
		{
			m_UnlockTimer.SetActive(false);
		}
		
		m_UnlockTimerOptionID = 0;
	}
	
	
	/// <summary>
	/// When the panel starts its bring in transition, disable the map controls.
	/// </summary>
	/// <param name="EZTFinished"></param>
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		bool bMapControlsEnabled = false;
		Messenger<bool>.BroadcastToAllListeners("MapControlsEnabled", ref bMapControlsEnabled);
	}
	
	
	public override void OnDismissStart(EZTransition EZTFinished)
	{
		base.OnDismissStart(EZTFinished);
	}
}
