/*
 * Mission objective panel that freezes game time while shown: bringing it in sets Time.timeScale
 * to 0 unless SkipPause is set, and time resumes when it finishes dismissing or when a
 * DestroyPreviousPanels message removes it.
 */
using UnityEngine;
using static QuavaVoAPIModels;
using QuavaVo.UI;
using QuavaVo.Localization;

public class PanelMissionObjective : PanelUtility
{
	public SpriteText MissionTextObjectText;
	public SpriteText MissionTitleObjectText;
	public SpriteText MissionActNumberText;
    public SpriteText MissionStageTitleText;
    public SpriteText MissionStageLongNameText;
    public UIButton MissionContinueButton;

    public GameObject PlaceholderGiverIcon;
    public GameObject PlaceholderOther01;
    public GameObject PlaceholderOther02;
    public GameObject PlaceholderOther03;
    public GameObject PlaceholderOther04;
    public GameObject PlaceholderOther05;

    protected bool m_SkipPause = false;
    protected bool m_Paused = false;

    public bool SkipPause
    {
        get { return m_SkipPause; }
        set { m_SkipPause = value; }
    }

    public override void Awake()
    {
		base.Awake ();
        // Listeners are added in Awake and removed in OnDestroy, so they stay registered across
        // disable and enable.
        Messenger.AddListener(gameObject, "DestroyPreviousPanels", OnDestroyPreviousPanels);
        Messenger.AddListener(gameObject, "ReviewObjectives", OnReviewObjectives);
	}

    public void OnDestroy()
    {
        Messenger.RemoveListener(gameObject, "DestroyPreviousPanels", OnDestroyPreviousPanels);
        Messenger.RemoveListener(gameObject, "ReviewObjectives", OnReviewObjectives);
    }
	
	private void OnClose()
    {
		Dismiss ();
	}

    private void OnDestroyPreviousPanels()
    {
        if (m_Paused)
        {
            // Unpauses first so that time is not left frozen when the panel is destroyed while
            // shown.
            SetPaused(false);
        }

        Destroy(gameObject);
    }

    private void OnReviewObjectives()
    {
        BringIn();
    }

    // __________
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        if (!m_SkipPause)
        {
            SetPaused(true);
        }
    }

    public override void OnDismissEnd(EZTransition EZTFinished)
    {
        base.OnDismissEnd(EZTFinished);

        if (m_Paused)
        {
            SetPaused(false);
        }
    }

    private void SetPaused(bool paused)
    {
        m_Paused = paused;

        // Resuming always sets the scale to 1, not to any value held before the pause.
        Time.timeScale = paused ? 0 : 1;
    }
}
