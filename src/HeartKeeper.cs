using LocaleConstants = ENDGames.Localization.Locale;
using UnityEngine;

/// <summary>
/// Keeps track of lives and what to do when the player runs out of lives
/// </summary>
public class HeartKeeper : MonoBehaviour
{
		// Controls the number of time the player can die before the challenge has ended
		public int m_NumberOfLives = 3;
		// Array of hearts that will be displayed representing the number of lives
		public GameObject[] m_Hearts;
		// Basic effect to play when the player loses a  life
		public BasicEffect m_HeartRemoveEffect;
		// UIPanel to display when the player has lives remaining
		public UIPanel m_DiedPanel;
		// UIPanel to display when the player has no lives remaining
		public UIPanel m_OutOfLivesPanel;
		public UIPanel m_TimeFailedPanel;
		// Custom text that gets set when tutorial fails
		public SpriteText m_DefeatMessage;
		public SpriteText m_ReviveMessage;

		// Used to restore time scale
		private float m_PreviousTimeScale = 0.0f;

		/// <summary>
		/// Counts down from m_NumberOfLives and can reach -1. With 3 lives, deaths one to three
		/// show m_DiedPanel (2, 1, 0 left), and the fourth shows m_OutOfLivesPanel.
		/// </summary>
		private int m_CurrentNumLives;

		// Holds response variable for tutorial fail event
		private string m_TutorialEventResponse;

		// Default out of lives text
		private string m_DefaultDefeatText;
		private string m_DefaultReviveText;
		
		/// <summary>
		/// True while a continue request is outstanding. It blocks a second request and makes
		/// OnStageContinueResponse ignore replies it did not ask for.
		/// </summary>
		private bool m_WaitingOnStageContinue = false;

		// Store the current panel we have active
		// So we don't have issues if triggers like player dying,
		// timer finishing and achievements achieved are waiting
		// during an animation of a panel being displayed
		private UIPanel m_ActivePanel = null;
		
		private bool m_Paused = false;


		/// <summary>
		/// Initialize
		/// </summary>
		protected void Awake()
		{
			m_CurrentNumLives = m_NumberOfLives;

			if (null != m_DefeatMessage)
			{
				// Captured here so a normal death can restore the inspector text after a tutorial
				// fail replaced it.
				m_DefaultDefeatText = m_DefeatMessage.Text;
			}
			if (null != m_ReviveMessage)
			{
				m_DefaultReviveText = m_ReviveMessage.Text;
			}
		}

		/// <summary>
		/// Register events
		/// </summary>
		public void OnEnable()
		{
			Messenger<string, string, string>.AddListener(this.gameObject, "TutorialFailEvent", OnTutorialFailEvent);
			Messenger.AddListener(this.gameObject, "LocalPlayerDied", OnPlayerDied);
			Messenger<QuavaVoAPIModels.StageContinueResponse>.AddListener(this.gameObject, "StageContinueResponse", OnStageContinueResponse);
			Messenger.AddListener(this.gameObject, "ChallengeTimeFailed", OnChallengeTimeFailed);
			Messenger<bool>.AddListener(this.gameObject, "PauseAdventureGame", OnSetPause);
			Messenger.AddListener(this.gameObject, "ShowLoading", OnShowLoading);
		}

		/// <summary>
		/// Unregister events
		/// </summary>
		public void OnDisable()
		{
			Messenger<string, string, string>.RemoveListener(this.gameObject, "TutorialFailEvent", OnTutorialFailEvent);
			Messenger.RemoveListener(this.gameObject, "LocalPlayerDied", OnPlayerDied);
			Messenger<QuavaVoAPIModels.StageContinueResponse>.RemoveListener(this.gameObject, "StageContinueResponse", OnStageContinueResponse);
			Messenger.RemoveListener(this.gameObject, "ChallengeTimeFailed", OnChallengeTimeFailed);
			Messenger<bool>.RemoveListener(this.gameObject, "PauseAdventureGame", OnSetPause);
			Messenger.RemoveListener(this.gameObject, "ShowLoading", OnShowLoading);
		}

		/// <summary>
		/// Tutorial fail event means player explicity set to die
		/// </summary>
		private void OnTutorialFailEvent(ref string response, ref string defeatText, ref string reviveText)
		{
			// Show custom defeat message if defined
			if (null != m_DefeatMessage)
			{
				// Null or empty custom text falls back to the defaults captured in Awake.
				m_DefeatMessage.Text = (! string.IsNullOrEmpty(defeatText)) ? defeatText : m_DefaultDefeatText;
			}
			if (null != m_ReviveMessage)
			{
				m_ReviveMessage.Text = (! string.IsNullOrEmpty(reviveText)) ? reviveText : m_DefaultReviveText;
			}
			// response is a message name, broadcast only after the player resumes or a continue
			// succeeds.
			m_TutorialEventResponse = response;
			ProcessPlayerDeath();		
		}
		
		/// <summary>
		/// Player death event
		/// </summary>
		private void OnPlayerDied()
		{
			// Player died so make sure to restore the default text
			if (null != m_DefeatMessage)
			{
				m_DefeatMessage.Text = m_DefaultDefeatText;
			}
			if (null != m_ReviveMessage)
			{
				m_ReviveMessage.Text = m_DefaultReviveText;
			}
			// Cleared so a later continue does not fire a stale tutorial response.
			m_TutorialEventResponse = null;

			// Process player death
			ProcessPlayerDeath();
		}

		private void OnStageContinueResponse(ref QuavaVoAPIModels.StageContinueResponse response)
		{
			if (m_WaitingOnStageContinue)
			{
				m_WaitingOnStageContinue = false;
				
				// On failure, the death panel stays up and lives are unchanged. The pending flag
				// is already cleared, so the player can try again.
				if (response.success)
				{
					DismissDeathPanel();
					ResetLives();
					SendTutorialEventResponse();
				}
			}
		}

		/// <summary>
		/// Show the defeat screen because challenge time reached
		/// </summary>
		private void OnChallengeTimeFailed()
		{
			BringInDeathPanel(m_TimeFailedPanel);
		}


		/// <summary>
		/// Process player death event
		/// </summary>
		private void ProcessPlayerDeath()
		{
			// Scrub a heart from the GUI
			if (m_CurrentNumLives > 0 && m_Hearts.Length > (m_CurrentNumLives - 1) && null != m_Hearts[m_CurrentNumLives - 1])
			{
				m_Hearts[m_CurrentNumLives - 1].GetComponent<Renderer>().enabled = false;
			
				if (null != m_HeartRemoveEffect)
				{
					BasicEffect.PlayEffect(m_Hearts[m_CurrentNumLives - 1],m_HeartRemoveEffect);
				}
			}
			
			// Subtract a life
			m_CurrentNumLives--;
			
			// Provide feedback as to whether they've died or they are out of lives
			if (m_CurrentNumLives < 0)
			{
				BringInDeathPanel(m_OutOfLivesPanel);
			}
			else
			{
				BringInDeathPanel(m_DiedPanel);
			}
		}
		
		/// <summary>
		/// Reset the GUI lives and the lives count to the initial value
		/// </summary>
		private void ResetLives()
		{
			m_CurrentNumLives = m_NumberOfLives;
			UpdateHearts();
		}
		
		/// <summary>
		/// Display the heart GUI according to the lives count
		/// </summary>
		private void UpdateHearts()
		{
			// Update the GUI - Enable or disable the GUI element that represents the player's life count
			for (int c = 0; c < m_Hearts.Length; c++)
			{
				if (null != m_Hearts[c])
				{
					m_Hearts[c].GetComponent<Renderer>().enabled = (c < (m_CurrentNumLives));	
				}
			}
		}
		
		/// <summary>
		/// Bring in the given defeat (loss) panel and pause game
		/// </summary>
		/// <param name="whichDeathPanel">Panel to show</param>
		private void BringInDeathPanel(UIPanel whichDeathPanel)
		{
			// Are we already showing this panel?
			if (m_ActivePanel == whichDeathPanel)
				return;

			// Dismiss the current panel
			DismissDeathPanel();

			// Bring in the requested panel
			if (whichDeathPanel != null)
			{
				m_ActivePanel = whichDeathPanel;
				whichDeathPanel.BringIn();
			
				// Pause game every time we die
				SetPause(true);
			}
		}
		
		/// <summary>
		/// Close the loss (defeat) panel and unpause game
		/// </summary>
		private void DismissDeathPanel()
		{
			// See if there is an active death panel open
			if (m_ActivePanel != null)
			{
				m_ActivePanel.Dismiss();
				m_ActivePanel = null;
				SetPause(false);
			}
		}
		
		// Pause or unpause AI at the game requester's decree
		private void OnSetPause(ref bool pause)
		{
			SetPause(pause);
		}

		// Pause or unpause AI at the game requester's decree
		private void SetPause(bool Pause)
		{
			// It's already paused
			if (m_Paused == Pause)
				return;

			m_Paused = Pause;
			Messenger<bool>.BroadcastToAllListeners("SetPlayerControlsLocked", ref Pause);
			Messenger<bool>.BroadcastToAllListeners("PauseAI", ref Pause);
			if (Pause)
			{
				// store the old time scale
				m_PreviousTimeScale = Time.timeScale;
				// While a level is loading, controls and AI are still locked, but timeScale is
				// left untouched.
				if(!LoadLevelUtility.isLoadingLevel)
				{
					// set the time scale to 0 to pause the game
					Time.timeScale = 0;
				}
			}
			else if (m_PreviousTimeScale > 0)
			{
				// restore the previous time scale
				Time.timeScale = m_PreviousTimeScale;
			}
		}

		// Handle message to send tutorial response
		private void SendTutorialEventResponse()
		{
			if (! string.IsNullOrEmpty(m_TutorialEventResponse))
			{
				Messenger.BroadcastToAllListeners(m_TutorialEventResponse);
			}
		}

		private void OnShowLoading()
		{
			// Bring in transition that takes us offscreen and may get obscured by UI level(s)
			Vector3 pos = this.transform.position;
			// Each call moves the object 10 more units along z, so repeated calls add up.
			pos.z += 10f;
			this.transform.position = pos;
		}

		// Send message to resume play
		private void ResumePlay()
		{
			DismissDeathPanel();
			SendTutorialEventResponse();
		}

		/// <summary>
		/// The user chooses to restart the challenge
		/// </summary>
		private void PlayerRestart()
		{
			if (m_WaitingOnStageContinue)
			{
				return;
			}
	
			QuavaVoAPIModels.UserRecord userRecord = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);

			QuavaVoAPIModels.Option option = null;
			// The continue cost is read from option 4513. If the user record or the option is
			// missing, nothing happens.
			EndGamesAPIUtilities.GetOption(4513, out option, LocaleConstants.xx);
			
			if (userRecord != null && option != null && userRecord.PcBalance >= option.PcCost)
			{
				// Request a replay (will return a seed)
				m_WaitingOnStageContinue = true;
				// Lives are reset and the panel dismissed only when OnStageContinueResponse
				// reports success.
				Messenger<int, int, int, int>.BroadcastToAllListeners("DrameLor:RequestStageContinue", ref GlobalSettings.sAdventureAct, ref GlobalSettings.sAdventureStage, ref GlobalSettings.sAdventureDifficulty, ref GlobalSettings.sAdventureChallenge);
			}
			else if (userRecord != null && option != null)
			{
				// The shortfall is at least 1. For example, cost 50 with balance 30 asks for a
				// purchase option covering 20.
				QuavaVoAPIModels.Option purchaseOption = Utilities.GetDragonbucksOptionsForRequiredNumber(Mathf.Max((int)(option.PcCost - userRecord.PcBalance), 1));
				if (null != purchaseOption)
				{
					PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
					Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref purchaseOption.OptionID, ref currency);
				}
				else Debug.LogError("Missing DB Option For Adventure Continue Purchase (" + option.PcCost + ", " + userRecord.PcBalance + ")");
			}
		}

    void ReloadCurrentScene()
    {
        // Clearing the flag makes a late continue response be ignored.
        m_WaitingOnStageContinue = false;
		
        DismissDeathPanel();
        SceneLoader.GetInstance().LoadScene(Application.loadedLevelName, false, true, true, false);
    }

    void LoadMainMenu()
    {
        m_WaitingOnStageContinue = false;

        DismissDeathPanel();
        UserPressedExit.LoadScene("UI - Main Menu");
    }

}
