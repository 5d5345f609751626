/*
 * Opens a popup listing the challenges of one stage in an act: a BringInActChallengePanel message
 * supplies the act, stage and stage option, which are stored and used to fill the title and
 * per-difficulty progress labels before the panel is brought in. When the panel's bring-in starts,
 * the default difficulty radio button is re-selected, and the difficulty-changed delegate rebuilds
 * the scroll list with five challenge buttons for that difficulty from the stored stage fields.
 * Joining a lobby room dismisses the panel.
 */
using UnityEngine;

public class PanelActChallenge : PanelUtility
{	
	public UIPanelManager				m_PanelManager;
	public PanelActChallengeButton		m_ChallengeButtonPrefab;
	public UIScrollList					m_ChallengeList;
	public SpriteText[]					m_CompletionProgress;
	public UIRadioBtn[]					m_DifficultyBtns;
	public int							m_DefaultDifficulty;
	public SpriteText					m_TitleText;
	
	/// <summary>
	/// Set from each BringInActChallengePanel message and read later when buttons are created, so
	/// they must be stored before the panel is brought in.
	/// </summary>
	protected int						m_ActIndex = 0;
	protected int						m_StageIndex = 0;
	protected StageProgress				m_StageProgress;
	protected QuavaVoAPIModels.Option	m_StageOption;	
	/// <summary>
	/// Index into m_DifficultyBtns of the selected button; -1 means none yet, and
	/// PopulateChallengeList does nothing until a button sets it.
	/// </summary>
	protected int						m_CurrentDifficulty = -1;
	
	
	public override void Awake()
	{
		base.Awake();

		for(int i = 0; i < m_DifficultyBtns.Length; ++i)
		{
			if(null != m_DifficultyBtns[i])
			{
				m_DifficultyBtns[i].AddValueChangedDelegate(OnDifficultyChanged);
			}
		}
	}

	
	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger<int, int, QuavaVoAPIModels.Option>.AddListener(gameObject, MsgKeys.BringInActChallengePanel, OnBringInActChallengePanel);		// Bring in this panel
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);			// Wait for multiplayer join before dismissing act panel
	}
	

	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger<int, int, QuavaVoAPIModels.Option>.RemoveListener(gameObject, MsgKeys.BringInActChallengePanel, OnBringInActChallengePanel);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
	}
	
	
	public override void OnBringInStart(EZTransition EZTFinished)
	{
		base.OnBringInStart(EZTFinished);

		// Clearing the default button first means setting it to true is always a change from
		// false, so its value-changed delegate runs and the list is rebuilt even when that
		// difficulty was already selected.
		if(m_DifficultyBtns.Length > m_DefaultDifficulty && null != m_DifficultyBtns[m_DefaultDifficulty])
		{
			if(m_DifficultyBtns[m_DefaultDifficulty].Value)
			{
				m_DifficultyBtns[m_DefaultDifficulty].Value = false;
			}

			m_DifficultyBtns[m_DefaultDifficulty].Value = true;
		}
	}
	
	
	/// <summary>
	/// Bring the challenge panel in and set up the stage and its challenges
	/// </summary>
	private void OnBringInActChallengePanel(ref int actIndex, ref int stageIndex, ref QuavaVoAPIModels.Option stageOption)
	{
		m_ActIndex = actIndex;
		m_StageIndex = stageIndex;
		m_StageOption = stageOption;
		QuavaVoAPIModels.UserOption userOption = m_StageOption == null ? null : m_StageOption.GetSiblingValues(m_StageOption.OptionID);
		// Null when there is no stage option or no user values for it; the labels below then show
		// "0".
		m_StageProgress = userOption == null ? null : userOption.DeserializeData<StageProgress>();
		
		if(null != m_TitleText && null != m_StageOption)
		{
			m_TitleText.Text = m_ActIndex.ToString() + "-" + m_StageIndex.ToString() + " " + m_StageOption.LongName;
		}

		for(int i = 0; i < m_CompletionProgress.Length; ++i)
		{
			if(null != m_CompletionProgress[i])
			{
				// Label i shows StageProgress.Count(i) over 5, matching the five challenges per
				// difficulty, e.g. a count of 3 gives "3/5".
				m_CompletionProgress[i].Text = 	(null == m_StageProgress ? "0" : m_StageProgress.Count(i).ToString()) 
												+ "/" 
												+ 5.ToString();
			}
		}
		
		BringInActChallengePanel();
	}
	
	
	private void OnJoinedLobbyRoom(ref bool joined)
	{
		if(joined)
		{
			DismissActChallengePanel();
		}
	}
	
	
	private void BringInActChallengePanel()
	{
		if(null != m_MyUIPanel)
		{
			m_MyUIPanel.BringIn();
		}
	}
	
	
	private void DismissActChallengePanel()
	{
		if(null != m_MyUIPanel)
		{
			m_MyUIPanel.Dismiss();
		}
	}
	
	
	private void OnDifficultyChanged(IUIObject obj)
	{
		UIRadioBtn radioBtn = (UIRadioBtn)obj;
		
		// Radio buttons also report being deselected; only the newly selected button goes on to
		// rebuild the list.
		if(!radioBtn.Value)
		{
			return;
		}
		
		for(int i = 0; i < m_DifficultyBtns.Length; ++i)
		{
			if(radioBtn == m_DifficultyBtns[i])
			{
				m_CurrentDifficulty = i;
				PopulateChallengeList();
			}
		}
	}


	// Show the list of challenges
	private void PopulateChallengeList()
	{
		if(null == m_ChallengeButtonPrefab || null == m_ChallengeList || m_CurrentDifficulty < 0)
		{
			return;
		}
		
		// Old buttons are cleared so switching difficulty replaces the five entries rather than
		// adding to them.
		m_ChallengeList.ClearList(true);

		for(int i = 0; i < 5; ++i)
		{
			PanelActChallengeButton toAdd = (PanelActChallengeButton)GameObject.Instantiate(m_ChallengeButtonPrefab);
			
			// Set up the toAdd based off its stage and position in the list to determine whether it's locked/unlocked/completed
			toAdd.SetFromOption(m_StageOption, m_ActIndex, m_StageIndex, i, m_CurrentDifficulty);
			
			// Add the button to the scroll list
			m_ChallengeList.AddItem(toAdd.gameObject);
		}
	}
}
