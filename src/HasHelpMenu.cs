/*
 * Shows a help panel once per component lifetime: on Start, or at the start or end of this panel's
 * bring-in transition, depending on WhenToShow. The help panel is shown only when user info is
 * loaded. Otherwise the check is queued and run on the next load or refresh message. It appears
 * only if the user lacks the option UtilityOptionToTestForOnlyShowOnce. The tutorial-complete
 * handler sets and saves that option so the help isn't shown again, and can queue a lobby
 * notification that is sent on the next user-info message.
 */
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class HasHelpMenu : PanelUtility
{
	public enum When
	{
		OnTransitionBegin,
		OnTransitionEnd,
		OnStart
	}
	
	public When WhenToShow = When.OnTransitionEnd;
	/// <summary>
	/// Zero disables both showing the help panel and recording its completion.
	/// </summary>
	public int UtilityOptionToTestForOnlyShowOnce;
	public UIPanelManager HelpPanelManager;
	public bool SendLobbyNotification;

	/// <summary>
	/// Set before the user-info check, so a declined or queued attempt still counts as the single
	/// attempt.
	/// </summary>
	protected bool Showed;
	protected bool QueueHelpCheck;
	protected bool QueueLobbyNotification;

	/// <summary>
	/// Register events
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		Messenger.AddListener(this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger.AddListener(this.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
	}

	/// <summary>
	/// Unregister events
	/// </summary>
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger.RemoveListener(this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
		Messenger.RemoveListener(this.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
	}

	public override void Start()
	{
		base.Start();
		
		if (WhenToShow == When.OnStart)
		{
			DoHelpPanel();
		}
	}

	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);
		
		if (WhenToShow == When.OnTransitionBegin)
		{
			DoHelpPanel();
		}
	}

	public override void OnBringInEnd(EZTransition EZTFinished)
	{
		base.OnBringInEnd(EZTFinished);
		
		if (WhenToShow == When.OnTransitionEnd)
		{
			DoHelpPanel();
		}
	}
	
	public void DoHelpPanel()
	{
		if (!Showed && enabled)
		{
			Showed = true;

			bool userInfoLoaded = false;
			// Stays false if no listener answers, which queues the check.
			Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userInfoLoaded);
			if (userInfoLoaded)
			{
				HelpPanelCheckFinal();
			}
			else
			{
				QueueHelpCheck = true;
			}
		}
	}

	private void OnLoadUserInfo()
	{
		if (QueueHelpCheck)
		{
			// Cleared first so a later refresh message doesn't show the panel a second time.
			QueueHelpCheck = false;
			HelpPanelCheckFinal();
		}

		if (QueueLobbyNotification)
		{
			QueueLobbyNotification = false;
			Messenger.BroadcastToAllListeners("SendLobbyPurchaseNotification");
		}
	}

	private void HelpPanelCheckFinal()
	{
		// All three conditions are needed: an inactive manager or a zero option id shows nothing.
		if (null != HelpPanelManager &&
			HelpPanelManager.gameObject.activeInHierarchy  &&
			0 != UtilityOptionToTestForOnlyShowOnce)
		{
			if (! EndGamesAPIUtilities.GetHasOption(UtilityOptionToTestForOnlyShowOnce))
			{
				HelpPanelManager.BringIn(0);
			}
		}
	}
	
	private void OnMarkTutorialComplete()
	{
		if (0 != UtilityOptionToTestForOnlyShowOnce)
		{
			if (! EndGamesAPIUtilities.GetHasOption(UtilityOptionToTestForOnlyShowOnce))
			{
				int Id						= UtilityOptionToTestForOnlyShowOnce;
				int Value					= 0;
				// The option is stored with value 0 and the completed-progress contribution, so
				// GetHasOption returns true afterwards.
				float ProgressContribution	= QuavaVoAPIModels.UserOption.s_ProgressCompleted;
				string Description			= null;
				
				Messenger<int, int, float, string>.BroadcastToAllListeners("DrameLor:SetOption", ref Id, ref Value, ref ProgressContribution, ref Description);
				
				Messenger.BroadcastToAllListeners("DrameLor:SaveUserOptions");
				
				if (SendLobbyNotification)
				{
					// Deferred until OnLoadUserInfo runs on the next load or refresh message, not
					// broadcast immediately.
					QueueLobbyNotification = true;
				}
			}
		}
	}
}
