/*
 * Listens for the victory-or-defeat message and reacts only when the outcome matches this panel's
 * isVictory setting. It then sets a team end message, mutes music, plays audio and brings the
 * panel in, after a delay if one is set. The stats and game-data strings from that message are
 * kept for OnDisplayMatchEndScoreboard, which may post to the feed and dismisses the panel. It
 * then prompts social sign-in or forwards the strings to reward selection.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PanelVictoryOrDefeat : MonoBehaviour
{
    public BasicEffect audioEffect;
	public float panelBringInDelay;
    public bool isVictory = true; // flipped for debugging mostly.
	public int   teamOverride = -1;

	public bool m_VictoryPanel = true;

	public SpriteText m_EndMessageText;			// Text Control on which the end message will be displayed
	/// <summary>
	/// Indexed by localTeam + victoryOffset and filled in Awake.
	/// </summary>
	private string[]  m_EndMessagesByTeam = new string[4];

	public UIStateToggleBtn m_SendToFacebookCheck;
	public int              m_FacebookFeedOptionID;

	public GameObject m_ContinueButton;

	public AnimationClip m_CameraAnim;

	public MenuState m_MenuState;

	private UIPanel m_MyUIPanel;
    private string playerStatsString;
    private string gameDataString;

	public void Awake()
	{
		Utilities.HideAllRecursively(m_ContinueButton);

		m_EndMessagesByTeam[0]	= LocalizationManager.Translate("UImainmenuassets_TheTitanHyperionDefeat");
		m_EndMessagesByTeam[1]	= LocalizationManager.Translate("UImainmenuassets_TheTitanAstarothDefeat");
		m_EndMessagesByTeam[2]	= LocalizationManager.Translate("UImainmenuassets_TheTitanHyperionisfreetorule");
		m_EndMessagesByTeam[3]	= LocalizationManager.Translate("UImainmenuassets_TheTitanAsterothisfreetorule");
	}

	public void Start()
	{
		m_MyUIPanel = GetComponent<UIPanel>();
	}

    public virtual void OnEnable()
    {
        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    }

	public virtual void OnDisable()
    {
        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    }

    private void OnDisplayVictoryOrDefeat( ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
    {
        int localTeam = teamOverride;
        // -1 means the local team is requested by message; if nothing answers it stays -1, and the
        // localTeam >= 0 check below then skips the end message.
        if( teamOverride == -1 )
	        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);

        // Is not a victory panel so flip victory
        if (((WinningTeam == localTeam) && isVictory) || ((WinningTeam != localTeam) && (!isVictory))) 
		{
			// Saved for OnDisplayMatchEndScoreboard, which forwards them later.
			playerStatsString = PlayerStatsString;
            gameDataString = GameDataString;

			// Set the end message
			int victoryOffset = 0;

			if (m_VictoryPanel)
			{
				// Victory panels read the upper pair. For example, team 1 reads index 3 here and
				// index 1 on a defeat panel. The Length check allows teams 0 and 1 here and 0 to 3
				// otherwise.
				victoryOffset = 2;
			}

			if (null != m_EndMessageText && localTeam >= 0 && m_EndMessagesByTeam.Length > localTeam + victoryOffset)
			{
				Utilities.UpdateTextOnParentAndChildren(m_EndMessageText, 
				                                        m_EndMessagesByTeam[localTeam + victoryOffset]);
			}

			// Passed as the muted value, so true asks listeners to mute.
			bool messageBounced = true;

			// Mute the background music.
			Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMusicMuted, ref messageBounced);

            BasicEffect.PlayEffect(gameObject, audioEffect);

			Utilities.HideAllRecursively(m_ContinueButton);

			// Hide if we can not publish to facebook
			SetShareState();

			if (0 < panelBringInDelay)
			{
				Invoke("BringInPanel", panelBringInDelay);
			}
			else
			{
				BringInPanel();
			}
        }
    }

	private void BringInPanel()
	{
		if (null != m_MyUIPanel)
		{
			m_MyUIPanel.BringIn();
		}

		if (null != m_ContinueButton)
		{
			// Stopping by name first keeps only one wait running if the panel is brought in again.
			StopCoroutine("CheckToShowContinue");
			StartCoroutine("CheckToShowContinue");
		}

		if( m_CameraAnim != null )
		{
			CameraAnimParams param = new CameraAnimParams();
			param.animClip = m_CameraAnim;
			param.relative = true;
			param.infinite = true;
			param.postAnimDampening = 5;

			Messenger<CameraAnimParams>.BroadcastToAllListeners("PlayCameraAnim", ref param);
		}
	}

	private IEnumerator CheckToShowContinue()
	{
		// Stop the window from appearing too quickly
		float TimeStarted = Time.time;

		// We wait for the server to save metrics in multiplayer
		while ( uLink.Network.status == uLink.NetworkStatus.Connected )
		{
			// Caps the wait at 20 seconds so the button still appears if the connection never
			// drops.
			if ((Time.time - TimeStarted) > 20f)
			{
				Debug.LogWarning("Continue Button Timed Out Waiting For Server To Save Metrics");
				break;
			}

			yield return null;
		}

		Utilities.HideAllRecursively(m_ContinueButton, false);
	}

	/// <summary>
	/// Posts to the feed if requested, dismisses this panel and shows either the social
	/// sign-in prompt or the reward selection panel.
	/// </summary>
	public void OnDisplayMatchEndScoreboard()
	{
		// If post to Facebook is enabled, send it off.
		if (isVictory && null != m_SendToFacebookCheck && m_SendToFacebookCheck.StateNum == 0 && m_FacebookFeedOptionID != 0 && EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
		{
            // Posts only for a victory panel whose checkbox is in state 0, with a nonzero feed
            // option the user may post.
            JavaScriptCommunicator.PostToFeed(m_FacebookFeedOptionID, null);
		}

		if (null != m_MyUIPanel)
		{
			m_MyUIPanel.Dismiss();

			// Show Social Auth Nag Panel for Anonymous Users
			if ( EndGamesAPIUtilities.IsUserAnonymous() )
			{
				JavaScriptCommunicator.PromptSocialAuth();
			}
			else
			{
				// These are the strings saved when the panel was shown; they are null if no
				// matching message arrived.
				Messenger<string, string>.BroadcastToAllListeners(MsgKeys.DisplayRewardSelectPanel, ref playerStatsString, ref gameDataString);
			}
		}
	}


	private void SetShareState()
	{
		if (null != m_SendToFacebookCheck)
		{
			// The checkbox is rechecked each time the panel shows, and stays hidden while posting
			// is not allowed.
			if (!EndGamesAPIUtilities.GetCanPostStream(-1, m_FacebookFeedOptionID))
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject);
			}
			else
			{
				Utilities.HideAllRecursively(m_SendToFacebookCheck.gameObject, false);
			}
		}
	}
}
