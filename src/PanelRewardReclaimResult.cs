/*
 * Result dialog that, on a show event, displays the reclaimed currency and experience, shows or
 * hides a share toggle depending on whether posting is allowed, and comes in. Continue may post to
 * a feed and then closes the panel.
 */
using UnityEngine;

public class PanelRewardReclaimResult : MonoBehaviour
{
	public SpriteText m_IgcReward;
	public SpriteText m_XpReward;
	public UIButton m_BtnContinue;
	public UIStateToggleBtn m_SendToFacebookCheck;
	public int m_FacebookFeedOptionID = 0;

	protected int m_XpAmount = -1;
	protected int m_IgcAmount = -1;

	private void Awake()
	{
		// Continue is wired by method name, so this string must match OnContinue.
		if(null != m_BtnContinue) { m_BtnContinue.scriptWithMethodToInvoke = this; m_BtnContinue.methodToInvoke = "OnContinue"; }
	}

	private void OnEnable()
	{
		Messenger<int, int>.AddListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);
	}
	private void OnDisable()
	{
		Messenger<int, int>.RemoveListener(gameObject, "ShowRewardReclaimResult", OnShowRewardReclaimResult);
	}

	private void OnShowRewardReclaimResult(ref int IgcReward, ref int XpReward)
	{
		m_XpAmount = XpReward;
		m_IgcAmount = IgcReward;

		if(null != m_IgcReward) m_IgcReward.Text = IgcReward.ToString();
		if(null != m_XpReward) m_XpReward.Text = XpReward.ToString();

		// Share state is set before bringing the panel in, so the toggle's visibility is already
		// right when it appears.
		SetShareState();
		BringInSelf();
	}

	private void OnContinue()
	{
		//----SHOW CUSTOM FEED 
		if(null != m_SendToFacebookCheck && 
		     m_SendToFacebookCheck.StateNum == 0 &&
		     0 != m_FacebookFeedOptionID &&
		     EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
		{
			// Posting needs the toggle in state 0, a non-zero option ID and the feed option to be
			// postable. An ID of 0 turns posting off.
			JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
		}

		DismissSelf();
	}

	private void DismissSelf() { UIPanel myPan = this.GetComponent<UIPanel>(); if(null != myPan) myPan.Dismiss(); }
	private void BringInSelf() { UIPanel myPan = this.GetComponent<UIPanel>(); if(null != myPan) myPan.BringIn(); }

	private void SetShareState()
	{
		if(null != m_SendToFacebookCheck)
		{
			//----CHECK IF SHARE IS POSSIBLE FIRST
			if( ! EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, true);
			}
			else
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}
		}
	}
}
