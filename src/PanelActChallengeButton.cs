/*
 * Drives one entry in the act challenge list: SetFromOption parses the challenge for a stage,
 * challenge index and difficulty, shows its title and the thumbnails of the options it requires,
 * then RefreshStatus derives complete, locked and owned states from the stage's saved progress and
 * those options. The button re-checks its status whenever an option update changes the unlock
 * state of one of its required options. LoadStage writes the chosen act, stage, difficulty,
 * challenge and required options into GlobalSettings for the game scene and starts a single-player
 * game, while BuyNow opens a details or purchase dialog for a required option.
 */
using UnityEngine;

/// <summary>
/// Challenge button used for the Act Challenge Panel.  Used to set the game state for the chosen map/options and to load the game.
/// </summary>
public class PanelActChallengeButton : MonoBehaviour
{
	/// <summary>
	/// Each array holds objects toggled on or off by RefreshStatus for one state; Locked, DontOwn
	/// and Unlocked are never active together.
	/// </summary>
	public GameObject[]	m_ShowComplete;
	public GameObject[]	m_ShowIncomplete;
	public GameObject[]	m_ShowDontOwn;
	public GameObject[]	m_ShowLocked;
	public GameObject[]	m_ShowUnlocked;

	public SpriteText	m_TitleText;
	public SpriteText	m_OwnershipText;
	
	public PackedSprite		m_BgSprite;
	public WebUIImage	m_WebImage1;
	public WebUIImage	m_WebImage2;

	/// <summary>
	/// When false, a locked button uses the normal difficulty color instead of
	/// m_LockedDifficultyBgColor.
	/// </summary>
	public bool m_UseLockedDifficultyBgColor = true;
	public Color[] m_DifficultyBgColor;
	public Color[] m_LockedDifficultyBgColor;

	protected int						m_ActIndex;
	protected int						m_StageIndex;
	protected int						m_ChallengeIndex;
	protected int						m_Difficulty;
	protected QuavaVoAPIModels.Option	m_StageOption;
	protected StageProgress				m_StageProgress;
	protected ChallengeBase				m_Challenge;
	protected string					m_ChallengeData;
	/// <summary>
	/// Option IDs the parsed challenge requires; null or empty means the challenge needs nothing
	/// and never reacts to option updates.
	/// </summary>
	protected int[]						m_ChallengeOptionPrereqs;
	
	/// <summary>
	/// Register with EndGames API for updates to the unlockables.  When an update occurs, we'll refresh our locked/unlocked/completed status.
	/// </summary>
	protected void OnEnable()
	{
		// Register for Endgames API updates
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
	}
	
	
	/// <summary>
	/// Removes delegates from the Endgame status update messages
	/// </summary>
	protected void OnDisable()
	{
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
	}
	
	
	protected void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList list)
	{
		if(null == m_ChallengeOptionPrereqs || m_ChallengeOptionPrereqs.Length == 0)
		{
			return;
		}
		
		bool anyUpdates = false;
		for(int i = 0; i < list.Updates.Count; ++i)
		{
			// Only updates that change an option's unlock state can alter this button, so others
			// are skipped.
			if(!list.Updates[i].UnlockChanged)
			{
				continue;
			}
			
			for(int j = 0; j < m_ChallengeOptionPrereqs.Length; ++j)
			{
				if(m_ChallengeOptionPrereqs[j] == list.Updates[i].UserOption.OptionID)
				{
					anyUpdates = true;
					break;
				}
			}
			
			// One matching prerequisite is enough; this leaves the outer loop as soon as the inner
			// one finds it.
			if(anyUpdates)
			{
				break;
			}
		}
		
		if(anyUpdates)
		{
			RefreshStatus();
		}
	}

	
	public void SetFromOption(QuavaVoAPIModels.Option option, int actIndex, int stageIndex, int challengeIndex, int difficulty)
	{
		m_StageOption = option;
		m_ActIndex = actIndex;
		m_StageIndex = stageIndex;
		m_ChallengeIndex = challengeIndex;
		m_Difficulty = difficulty;
		m_Challenge = null;

		if(null != ChallengeManager.Instance)
		{
			// Fills m_Challenge and m_ChallengeData; without a ChallengeManager m_Challenge stays
			// null, so the title is empty and there are no prerequisites.
			ChallengeManager.Instance.ParseChallenges(option, challengeIndex, difficulty, out m_Challenge, out m_ChallengeData);
		}

		m_ChallengeOptionPrereqs = null != m_Challenge ? m_Challenge.GetOptionPrereqs(m_ChallengeData) : null;

		if(null != m_TitleText)
		{
			m_TitleText.Text = null != m_Challenge ? m_Challenge.GetTitle(m_ChallengeData) : string.Empty;
		}
		
		if(null != m_OwnershipText)
		{
			Utilities.SetAlphaOnParentAndChildrenText(m_OwnershipText.gameObject, (null != m_Challenge && null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0) ? 1.0f : 0.0f);
		}

		if(null != m_WebImage1)
		{
			// Both images start transparent; SetOptionThumbnail turns one white only when its
			// option is found.
			m_WebImage1.EndColor = Color.clear;
		}

		if(null != m_WebImage2)
		{
			m_WebImage2.EndColor = Color.clear;
		}

		if(null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0)
		{
			// Thumbnails come from the end of the list, e.g. prereqs [10, 20, 30] shows option 30
			// in the first image and 20 in the second.
			SetOptionThumbnail(m_WebImage1, m_ChallengeOptionPrereqs[m_ChallengeOptionPrereqs.Length - 1]);
			if(m_ChallengeOptionPrereqs.Length > 1)
			{
				SetOptionThumbnail(m_WebImage2, m_ChallengeOptionPrereqs[m_ChallengeOptionPrereqs.Length - 2]);
			}
		}

		RefreshStatus();
	}

	
	/// <summary>
	/// Set the background color based off difficulty
	/// </summary>
	/// <param name="isLocked"></param>
	public void UpdateColorFromDifficulty(bool isLocked)
	{
		if(null != m_BgSprite)
		{
			// Falls back to the normal difficulty color when the locked one is off or out of
			// range, and leaves the color unchanged when m_Difficulty is outside both arrays.
			if (isLocked && m_UseLockedDifficultyBgColor && m_Difficulty < m_LockedDifficultyBgColor.Length)
				m_BgSprite.Color = m_LockedDifficultyBgColor[m_Difficulty];
			else if (m_Difficulty < m_DifficultyBgColor.Length)
				m_BgSprite.Color = m_DifficultyBgColor[m_Difficulty];
		}
	}


	public static void SetGlobalAdventureSettings(int act, int stage, int difficulty, int challenge, int[] prereqs)
	{
		// Set the global state, this will be used upon game loading to determine map rules
		GlobalSettings.sSubMapName = ("Act" + act.ToString() + "-" + stage.ToString());
		GlobalSettings.sAdventureMapName = ("Act" + act.ToString() + "-BG");
		if ( PlatformExtraInfo.IsMobile ( true ) )
		{
			string mobileSceneName = GlobalSettings.sAdventureMapName + "-Mobile";
			if ( ( null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene ( mobileSceneName ) ) || Application.CanStreamedLevelBeLoaded ( mobileSceneName ) )
				GlobalSettings.sAdventureMapName = mobileSceneName;
			// else use the normal world scene name set above
		}
		GlobalSettings.sAdventureAct = act;
		GlobalSettings.sAdventureStage = stage;
		GlobalSettings.sAdventureDifficulty = difficulty;
		GlobalSettings.sAdventureChallenge = challenge;
		GlobalSettings.sAdventureRequiredOptions = prereqs;
	}

	
	/// <summary>
	/// Load the game scene, if all checks were successful.
	/// </summary>
	public void LoadStage()
	{
		if(m_StageOption != null)
		{
			{
				// The globals are written before starting the single-player join, since the game
				// scene reads them when it loads.
				SetGlobalAdventureSettings(m_ActIndex, m_StageIndex, m_Difficulty, m_ChallengeIndex, m_ChallengeOptionPrereqs);

				MainMenuManager mainMenu = (MainMenuManager)FindObjectOfType(typeof(MainMenuManager));
				if(mainMenu != null)
				{
					mainMenu.JoinGameBox_SinglePlayer();
				}
			}
		}
	}
	
	
	public void BuyNow()
	{
		if(null == m_ChallengeOptionPrereqs || m_ChallengeOptionPrereqs.Length == 0)
		{
			return;
		}
		
		// Acts on the first prerequisite found whose HasAnyTier check on its user values passes,
		// then stops, so at most one dialog opens.
		for(int i = 0; i < m_ChallengeOptionPrereqs.Length; ++i)
		{
			QuavaVoAPIModels.Option option = null;
			if(EndGamesAPIUtilities.GetOption(m_ChallengeOptionPrereqs[i], out option, ENDGames.Localization.Locale.xx))
			{
				if(EndGamesAPIUtilities.HasAnyTier(option.UserValues))
				{
					// Ships and weapons open their web details; any other option type opens the
					// purchase dialog with automatic currency.
					if(option.Type == "ship" || option.Type == "weapon")
					{
						int optionID = option.OptionID;
						Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref optionID);
					}
					else
					{
						int optionId = option.OptionID;
						PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
						Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionId, ref currency);
					}
					break;
				}
			}
		}
	}
	
	
	/// <summary>
	/// Determine all the necessary information for the challenge's completion, lock and unlock status.  Set the UI appropriately.
	/// </summary>
	private void RefreshStatus()
	{
		bool isComplete = false;
		bool isUnlocked = true;
		bool isLocked = true;
		
	//	Stage complete state
		QuavaVoAPIModels.UserOption userOption = m_StageOption == null ? null : m_StageOption.GetSiblingValues(m_StageOption.OptionID);
		m_StageProgress = userOption == null ? null : userOption.DeserializeData<StageProgress>();
		
		if(null != m_StageProgress)
		{
			isComplete = m_StageProgress.Star(m_Difficulty, m_ChallengeIndex);
		}

		// A challenge is playable when it is complete, is challenge 0, or challenge 0 at this
		// difficulty has a star, e.g. challenge 3 at difficulty 1 is unlocked once Star(1, 0) is
		// true.
		if(isComplete || m_ChallengeIndex == 0 || (null != m_StageProgress && m_StageProgress.Star(m_Difficulty, 0)))
		{
			isLocked = false;
		}
		
	//	Unlock status
		if(null != m_ChallengeOptionPrereqs && m_ChallengeOptionPrereqs.Length > 0)
		{
			for(int i = 0; i < m_ChallengeOptionPrereqs.Length; ++i)
			{
				QuavaVoAPIModels.Option prerequisite = null;
				if(!EndGamesAPIUtilities.GetOption(m_ChallengeOptionPrereqs[i], out prerequisite, ENDGames.Localization.Locale.xx))
				{
					// If any prerequisite option cannot be found, no display object is changed and
					// the button keeps its previous state.
					return;
				}

				bool unlocked = false;
				// A ship counts as owned with any user values or a highest tier above 1, a weapon
				// only with user values, and any other type by its Unlocked flag; other types with
				// no user values count as not owned.
				if (prerequisite.Type == "ship"
					&& ((prerequisite.UserValues != null && prerequisite.UserValues.Count > 0) || EndGamesAPIUtilities.GetHighestTier(prerequisite.OptionID) > 1))
				{
					unlocked = true;
				}
				else if (prerequisite.Type == "weapon" && prerequisite.UserValues != null && prerequisite.UserValues.Count > 0)
				{
					unlocked = true;
				}
				else if (prerequisite.UserValues != null)
				{
					unlocked = prerequisite.UserValues.Unlocked;
				}

				if(!unlocked)
				{
					isUnlocked = false;
					break;
				}
			}
		}
		
		for(int i = 0; i < m_ShowComplete.Length; ++i)
		{
			m_ShowComplete[i].SetActive(isComplete);
		}
		
		for(int i = 0; i < m_ShowIncomplete.Length; ++i)
		{
			m_ShowIncomplete[i].SetActive(!isComplete);
		}
		
		for(int i = 0; i < m_ShowDontOwn.Length; ++i)
		{
			// Shown only for a playable challenge missing at least one required option.
			m_ShowDontOwn[i].SetActive(!isUnlocked && !isLocked);
		}

		for(int i = 0; i < m_ShowLocked.Length; ++i)
		{
			m_ShowLocked[i].SetActive(isLocked);
		}

		for(int i = 0; i < m_ShowUnlocked.Length; ++i)
		{
			m_ShowUnlocked[i].SetActive(isUnlocked && !isLocked);
		}

		UpdateColorFromDifficulty(isLocked);
	}


	private void SetOptionThumbnail(WebUIImage webImage, int optionID)
	{
		if(null != webImage)
		{
			QuavaVoAPIModels.Option option;
			if(EndGamesAPIUtilities.GetOption(optionID, out option, ENDGames.Localization.Locale.xx))
			{
				webImage.EndColor = Color.white;
				webImage.LoadImage(option.ThumbnailUrl);
			}
		}
	}
}
