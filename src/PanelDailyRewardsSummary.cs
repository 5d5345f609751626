/*
 * Shows the daily rewards summary with an optional toggle for posting to a Facebook feed. The
 * toggle is set up from whether posting is allowed when the panel comes in. When it leaves, a post
 * is made if the toggle is in state 0 and a feed option ID is set.
 */
using UnityEngine;
using ENDGames.GUI;

public class PanelDailyRewardsSummary : PanelUtility
{
		public UIStateToggleBtn m_SendToFacebookCheck;
		public int m_FacebookFeedOptionID;
    
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        SetShareState();
    }
    
    /// <summary>
    /// Re-applies the toggle's current state once the transition has finished.
    /// </summary>
    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);
        if (null != m_SendToFacebookCheck)

            m_SendToFacebookCheck.SetState(m_SendToFacebookCheck.StateNum);
    }
    
    public override void OnDismissStart(EZTransition EZTFinished)
    {
        base.OnDismissStart(EZTFinished);

        if (null != m_SendToFacebookCheck && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0)
            JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
    }
    
    /// <summary>
    /// When posting is allowed the toggle is shown, in state 0 on the web player and 1 elsewhere.
    /// Otherwise it is hidden and set to 1, which rules out a post on dismiss.
    /// </summary>
    private void SetShareState()
    {
        if (null != m_SendToFacebookCheck)
        {
						int Index = 0;
						if (EndGamesAPIUtilities.GetCanPostStream(-1L, m_FacebookFeedOptionID))
						{
								Index = Application.isWebPlayer ? 0 : 1;
								Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
						}
						else
						{
								Index = 1;
								Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
						}

            m_SendToFacebookCheck.SetState(Index);
        }
    }
}
