/*
 * Drives one stage entry in an act's stage list. SetFromOption reads the act, stage and
 * prerequisite numbers from option extras, fills the labels, and calls RefreshStatus.
 * RefreshStatus shows the star count and switches between the play, unlock and locked object
 * groups. While enabled, the item refreshes again when its unlock state changes or its
 * prerequisite mission completes. LoadStage starts an act-0 stage as a delayed single-player match
 * and asks other acts for the challenge panel; UnlockNow opens a purchase dialog.
 */
using UnityEngine;
using System.Collections;

public class ActStageItem : MonoBehaviour
{
	public SpriteText m_StageTitle;
	public SpriteText m_StarProgress;
	public SpriteText m_UnlockPcCost;
	public PackedSprite m_BgSprite;
	public GameObject[] m_PlayMode;
	public GameObject[] m_UnlockMode;
	public GameObject[] m_LockStatus;
	public Color m_ColorStarProgressEmpty;
	public Color m_ColorStarProgressActive;
	public Color m_ColorStarProgressComplete;
	
	protected QuavaVoAPIModels.Option m_Option;
	protected int m_ActIndex;
	protected int m_StageIndex;
	protected StageProgress m_StageProgress;
	protected int m_OptionPrereq = 0;
	protected bool m_JoiningSinglePlayer = false;
	/// <summary>
	/// Shared by all items, so only one delayed join can be pending at a time. The instance field
	/// records which item set it, so disabling that item clears both flags.
	/// </summary>
	protected static bool sm_JoiningSinglePlayer = false;
	
	// MonoBehavior
	protected void OnEnable ()
	{
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
		Messenger<int>.AddListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);
	}
	
	protected void OnDisable ()
	{
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.MissionComplete, OnMissionComplete);
		
		if (m_JoiningSinglePlayer)
		{
			m_JoiningSinglePlayer = false;
			sm_JoiningSinglePlayer = false;
		}
	}
	
	protected void OnUserOptionsUpdated (ref QuavaVoAPIModels.UserOptionUpdateList list)
	{
		if (m_Option == null)
			return;
		
		for (int i = 0; i < list.Updates.Count; ++i)
		{
			if (list.Updates[i].UnlockChanged && list.Updates[i].UserOption.OptionID == m_Option.OptionID)
			{
				RefreshStatus();
				break;
			}
		}
	}
	
	protected void OnMissionComplete (ref int optionID)
	{
		if (m_Option == null)
			return;
		
		// A prerequisite of 0 means none.
		if (m_OptionPrereq > 0 && optionID == m_OptionPrereq)
		{ // If this is our pre-requisite, recalculate the status of this stage
			RefreshStatus();
		}
	}
	
	// Instance methods
	public void SetFromOption (QuavaVoAPIModels.Option option)
	{
		m_Option = option;
		if (m_Option.Parent != null)
		{
			// Without a parent, the act index keeps its previous value, which is 0 at first.
			m_ActIndex = int.Parse(m_Option.Parent.GetExtra("act"));
		}
		m_StageIndex = int.Parse(m_Option.GetExtra("stage"));
		
		m_OptionPrereq = m_Option.HasExtra("prereq") ? int.Parse(m_Option.GetExtra("prereq")) : 0;
		
		if (null != m_StageTitle)
		{
			// For example, act 2 and stage 3 produce "2-3 " followed by the long name.
			m_StageTitle.Text = m_ActIndex.ToString() + "-" + m_StageIndex.ToString() + " " + option.LongName;
		}
		
		if (null != m_UnlockPcCost)
		{
			m_UnlockPcCost.Text = m_Option.PcCost.ToString("F0");
		}

		RefreshStatus();
	}
	void LoadStage()
	{
		if (m_Option == null)
			return;

		// Only act 0 starts a match directly.
		if (m_ActIndex == 0)
		{ // Instant play the stage via starting a match
			if (sm_JoiningSinglePlayer)
				return;
			
			// If lobby group is occupied, early out
			bool isInLobby = false;
			Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
			if (!isInLobby)
			{
				// Fixed zero indices are used to resolve the challenge and its option
				// prerequisites.
				int missionIndex = 0;
				int stageIndex = 0;
				ChallengeBase challengeObject = null;
				string challengeName = string.Empty;
				if (null != ChallengeManager.Instance)
				{
					ChallengeManager.Instance.ParseChallenges(m_Option, stageIndex, missionIndex, out challengeObject, out challengeName);
				}
				// Null when there is no challenge manager or no challenge object was found.
				int[] optionPrereqs = null == challengeObject ? null : challengeObject.GetOptionPrereqs(challengeName);

				PanelActChallengeButton.SetGlobalAdventureSettings(m_ActIndex, m_StageIndex, missionIndex, stageIndex, optionPrereqs);
				MainMenuManager.Menu menu = MainMenuManager.Menu.None;
				Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);

				// delay join single player to let slide transition occur
				StartCoroutine("DelayJoinSinglePlayer");
			}
		}
		else
		{ // Display an ActChallengeSelection panel instead of starting him
			Messenger<int, int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("BringInActChallengePanel", ref m_ActIndex, ref m_StageIndex, ref m_Option);
		}
	}
	
	/// <summary>
	/// Holds the shared flag for 0.5 s, so LoadStage calls in that window return early. It then
	/// clears the flags and asks the main menu manager, if one exists, to join a single-player
	/// game.
	/// </summary>
	IEnumerator DelayJoinSinglePlayer()
	{
		sm_JoiningSinglePlayer = true;
		m_JoiningSinglePlayer = true;
		yield return new WaitForSeconds(0.5f);
		sm_JoiningSinglePlayer = false;
		m_JoiningSinglePlayer = false;
		
		// trigger again to avoid occupied early out
		MainMenuManager m_MainMenuManager = (MainMenuManager)FindObjectOfType(typeof(MainMenuManager));
		if (m_MainMenuManager != null)
		{
			// join game
			m_MainMenuManager.JoinGameBox_SinglePlayer();
		}
	}
	
	/// <summary>
	/// Waits three frames, then broadcasts BeginOfflineMatchImmediate.
	/// </summary>
	IEnumerator DelayBeginMatchImmediate()
	{
		yield return null;
		yield return null;
		yield return null;
		Messenger.BroadcastToAllListeners("BeginOfflineMatchImmediate");
	}
	
	void UnlockNow ()
	{
		if (null == m_Option || null == m_Option.UserValues)
			return;
		
		// Already owned or auto-granted, so only the display is refreshed instead of opening a
		// purchase.
		if (m_Option.AutoSet || m_Option.UserValues.Unlocked)
		{ // We've apparently already bought this, just update the client
			RefreshStatus();
		}
		else
		{ // Have them buy it
			PurchaseDialogListener.Currency behavior = PurchaseDialogListener.Currency.AUTO;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref m_Option.OptionID, ref behavior);
		}
	}
	void RefreshStatus()
	{
		bool bPlayMode = false;
		bool bUnlockMode = false;
		bool bLockedMode = false;
		
		// Without a prerequisite the stage passes this gate; with one, the user must own the
		// prerequisite option.
		bool bEvenNotLocked = true;
		if (m_OptionPrereq > 0)
		{
			bEvenNotLocked = EndGamesAPIUtilities.GetHasOption(m_OptionPrereq);
		}
		
		QuavaVoAPIModels.UserOption uo = m_Option == null ? null : m_Option.GetSiblingValues(m_Option.OptionID);
		m_StageProgress = null == uo ? null : uo.DeserializeData<StageProgress>();
		
		if (null != m_StarProgress)
		{
			int totalStars = m_StageProgress == null ? 0 : m_StageProgress.TotalCount();
			// Possible stars are difficulties times challenges for the act. For example, 3 × 4
			// gives labels like "5/12", colored empty at 0, complete at 12, and active otherwise.
			int totalPossibleStars = EndGamesAPIUtilities.GetNumDifficulties(m_ActIndex) * EndGamesAPIUtilities.GetNumChallenges(m_ActIndex);
			m_StarProgress.Text = totalStars.ToString() + "/" + totalPossibleStars.ToString();
			if (totalStars == 0)
			{
				m_StarProgress.Color = m_ColorStarProgressEmpty;
			}
			else if (totalStars == totalPossibleStars)
			{
				m_StarProgress.Color = m_ColorStarProgressComplete;
			}
			else
			{
				m_StarProgress.Color = m_ColorStarProgressActive;
			}
		}
		
		if (bEvenNotLocked)
		{
			// Owned or auto-granted stages go straight to play mode.
			if (m_Option.AutoSet || (null != uo && uo.Unlocked))
			{ // Everything is already bought so just play it
				bPlayMode = true;
			}
			else if (m_Option.Parent == null || m_Option.Parent.AutoSet || (null != m_Option.Parent.UserValues && m_Option.Parent.UserValues.Unlocked))
			{ // Parent act is unlocked
				// Unlock mode needs the act to be open, the previous stage owned, and at least one
				// star earned in it. If no previous stage option exists, the item stays locked.
				QuavaVoAPIModels.Option prevStage = EndGamesAPIUtilities.GetStageOption(m_ActIndex, m_StageIndex-1);
				QuavaVoAPIModels.UserOption prevData = null == prevStage ? null : prevStage.GetSiblingValues(prevStage.OptionID);
				if (prevStage != null && (prevStage.AutoSet || (null != prevData && prevData.Unlocked)))
				{ // Previous stage is unlocked
					StageProgress sp = null == prevData ? null : prevData.DeserializeData<StageProgress>();
					if (sp != null && sp.TotalCount() > 0)
					{ // Somehow has earned stars in previous stage
						bUnlockMode = true;
					}
				}
			}
		}
		
		// Locked whenever neither of the other modes applies, including when the prerequisite is
		// not owned.
		bLockedMode = !bUnlockMode && !bPlayMode;
		
		// Exactly one of the three groups ends up active; the arrays must not contain null
		// entries.
		for (int i = 0; i < m_PlayMode.Length; i++)
		{
			m_PlayMode[i].SetActive(bPlayMode);
		}
		for (int i = 0; i < m_UnlockMode.Length; i++)
		{
			m_UnlockMode[i].SetActive(bUnlockMode);
		}
		for (int i = 0; i < m_LockStatus.Length; i++)
		{
			m_LockStatus[i].SetActive(bLockedMode);
		}
	}
}
