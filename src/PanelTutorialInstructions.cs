using EndGames.UI;
using UnityEngine;

/// <summary>
/// Two-step tips. The hide-tips panel shows first; closing it shows the after-close panel, which
/// dismisses itself after m_SecondsToShowAfterClosePanel.
/// </summary>
public class PanelTutorialInstructions : MonoBehaviour
{
	public float m_SecondsToShowAfterClosePanel = 5.0f;

	public UIPanel m_PanelHideTips;
	public UIPanel m_PanelAfterClose;

	/// <summary>
	/// NO_PANEL is the default value, so nothing shows unless Start picks HIDE_TIPS.
	/// </summary>
	protected enum State
	{
		NO_PANEL,
		HIDE_TIPS,
		AFTER_CLOSE
	}

	// The current state
	protected State m_CurrentState;

	#region Unity Functions

	private void Start()
	{
		// If tips are enabled and we are not in the tutorial on first load
		if (GlobalSettings.GetTutorialTipsEnabled() && !TutorialManager.IsTutorialActive())
		{
			m_CurrentState = State.HIDE_TIPS;

			// Show the first panel
			if (null != m_PanelHideTips)
			{
				m_PanelHideTips.BringIn();
			}
		}
	}

    private void OnEnable()
    {
        Messenger<bool>.AddListener( gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled );
    }

	private void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "TutorialTipsEnabled", OnTutorialTipsEnabled);
	}

	#endregion

	#region Stated event that triggered changes
    private void OnTutorialTipsEnabled( ref bool enabled )
    {
		// If we are running and it was disabled
        if (enabled == false && m_CurrentState == State.HIDE_TIPS )
        {
			// Close this panel
	        if (null != m_PanelHideTips)
	        {
		        m_PanelHideTips.Dismiss();
	        }

	        // Only the first panel is closed here; an after-close panel already showing keeps its
	        // timer.
	        m_CurrentState = State.NO_PANEL;
        }
    }

	private void OnClose()
	{
		// If we are on the first panel, goto after close panel
		if (m_CurrentState == State.HIDE_TIPS)
		{
			// Acts only from HIDE_TIPS, so repeated closes cannot queue more timers.
			m_CurrentState = State.AFTER_CLOSE;

			// Close the first panel
			if (null != m_PanelHideTips)
			{
				m_PanelHideTips.Dismiss();
			}

			// Open the end panel
			if (null != m_PanelAfterClose)
			{
				m_PanelAfterClose.BringIn();
			}

			// Actually close it after a short time
			Invoke("FinishAfterClose", m_SecondsToShowAfterClosePanel);
		}
	}

	private void OnHideTips()
	{
		OnClose();

		// Keep this setting so it doesn't actually show the the next time we run
		if (GlobalSettings.GetTutorialTipsEnabled())
		{
			GlobalSettings.SetTutorialTipsEnabled(false);
			GlobalSettings.Save();
		}
	}

	private void FinishAfterClose()
	{
		// close the panel only if it is still open
		if (m_CurrentState == State.AFTER_CLOSE)
		{
			// If the state changed before the timer fired, nothing is dismissed.
			if (null != m_PanelAfterClose)
			{
				m_PanelAfterClose.Dismiss();
			}

			m_CurrentState = State.NO_PANEL;
		}
	}
	#endregion

}
