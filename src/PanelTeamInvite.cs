/*
 * Keeps the team-invite panel in step with lobby and party messages. Handlers registered in
 * OnEnable update shared fields: in-team, leader, in-queue, queue type, party size and maximum
 * party size. They call UpdateTeamState only when a value actually changes. UpdateTeamState then
 * recomputes every widget's visibility and enablement from those fields alone. Start asks for the
 * current lobby and party state, because those events may have fired before this panel existed.
 * Button presses and filter edits go out as Messenger broadcasts or straight to the friend list.
 */
using UnityEngine;

public class PanelTeamInvite : PanelUtility
{
	public UIScrollList m_ScrollListCurrentTeam;
	public SendRequestItem m_CurrentTeamItemPrefab;
	
	public SendRequestItem m_FriendsItemPrefab;
	public FriendItemListGenerator m_FriendItemList;
	public UIRadioBtn m_GameMode_Pvp;
	public UIRadioBtn m_GameMode_Coop;
	public UIStateToggleBtn m_ToggleBots;
	public UIButton m_BtnLeaveParty;
	public UITextField m_EditFilter;
	public SpriteText m_EditFilterLabel;
	public SpriteText m_DescriptionLeader;
	public SpriteText m_DescriptionNotLeader;
	public GameObject m_InstructionsQueue;
	public GameObject m_InstructionsFullTeam;
	public GameObject m_InstructionsGameModeNoTeam;
	public GameObject m_InstructionsGameModeLeaderOnly;
	public GameObject m_ModeSelectBlock;
	public GameObject m_ModeFixedBlock;
	public SpriteText m_SelectedGameMode_Pvp;
	public SpriteText m_SelectedGameMode_Coop;
	public Color m_LeaveTeamDisabledColor;
	/// <summary>
	/// Captured in Awake from the label's starting color and restored whenever leaving becomes
	/// possible; the disabled color above comes from the inspector.
	/// </summary>
	protected Color m_LeaveTeamActiveColor;
	protected SpriteText m_LeaveTeamText;
	protected int m_MaxPartySize = 5;	// Really, we should poll for this... but 5 is a good default in case we don't get the call.
	protected bool m_InTeam = false;
	protected bool m_IsTeamLeader = false;
	protected bool m_InQueue = false;
	protected NetworkLobbyBase.MatchTypes m_CurrentQueueType;
	protected int m_CurrentPartySize = 0;

    public override void Awake()
    {
        base.Awake();
 
        if(null != m_BtnLeaveParty)
        {
            // The button finds its handler by this method-name string, so renaming OnBtnLeaveParty
            // means updating the string too.
            m_BtnLeaveParty.scriptWithMethodToInvoke = this;
            m_BtnLeaveParty.methodToInvoke = "OnBtnLeaveParty";
			m_LeaveTeamText = m_BtnLeaveParty.GetComponentInChildren<SpriteText>();
			if(null != m_LeaveTeamText)
			{
				m_LeaveTeamActiveColor = m_LeaveTeamText.Color;
			}
        }

		if(null != m_EditFilter)
		{
			m_EditFilter.AddValueChangedDelegate(OnFilterTextChanged);
		}
		if(null != m_GameMode_Pvp)
		{
			m_GameMode_Pvp.scriptWithMethodToInvoke = this;
			m_GameMode_Pvp.methodToInvoke = "OnGameModePvp";
		}
		if(null != m_GameMode_Coop)
		{
			m_GameMode_Coop.scriptWithMethodToInvoke = this;
			m_GameMode_Coop.methodToInvoke = "OnGameModeCoop";
		}
    }

    public override void OnEnable()
    {
        base.OnEnable();
		// Each listener added here has a matching removal in OnDisable with the same key and
		// delegate; a new message needs both.
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger.AddListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
		Messenger.AddListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger<bool,bool>.AddListener(gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.AddListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
    }

    public override void OnDisable()
    {
        base.OnDisable();
		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
		Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger.RemoveListener(gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
		Messenger.RemoveListener(gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger<bool,bool>.RemoveListener(gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.RemoveListener(gameObject, "ShowPartyInvite", OnShowPartyInvite);
    }

    public override void Start()
    {
        base.Start();

        Reset();

		// Check for state changes that may have occurred before we were instantiated
		bool bIsInLobby = false;
		// A responder fills the ref flag; if none answers it stays false and the lobby-room
		// handler is skipped.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref bIsInLobby);
		if(bIsInLobby)
		{
			OnJoinedLobbyRoom(ref bIsInLobby);
		}
		GameObject obj = gameObject;
		// OnEnable runs before Start in Unity, so the handlers for any replies to this request are
		// already registered.
		Messenger<GameObject>.BroadcastToAllListeners("RequestPartyInfo", ref obj);
    }

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);
        // Runs on every bring-in, so the panel reopens with the state reapplied and the filter
        // text cleared.
        Reset();
    }

	public void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo newPlayerInfo, ref int partySize)
	{
		// Local player already displayed in party view
		if(false == newPlayerInfo.IsLocalPlayer)
		{
			if(null != m_ScrollListCurrentTeam && null != m_CurrentTeamItemPrefab)
			{
				SendRequestItem item = GameObject.Instantiate(m_CurrentTeamItemPrefab) as SendRequestItem;
				item.SetFromPlayerInfo(newPlayerInfo);
				// Each row gets OnCancelTeamMember as its close-button delegate.
				item.SetCloseButtonDelegate(OnCancelTeamMember);
				m_ScrollListCurrentTeam.AddItem(item.gameObject);
			}
		}

		// Rows change on every message, but the state refresh runs only when the size changes;
		// UpdateTeamState uses this size for its full-team check.
		if(m_CurrentPartySize != partySize)
		{
			m_CurrentPartySize = partySize;
			UpdateTeamState();
		}
	}

	public void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerInfo, ref int partySize)
	{
		// Local player already displayed in party view
		if(false == playerInfo.IsLocalPlayer)
		{
			if(null != m_ScrollListCurrentTeam)
			{
				// Searches for the row by player ID and removes only the first match, then stops
				// because RemoveItem shifts the later indices.
				for(int itemIndex = 0; itemIndex < m_ScrollListCurrentTeam.Count; ++itemIndex)
				{
					IUIListObject obj = m_ScrollListCurrentTeam.GetItem(itemIndex);
					SendRequestItem currentTeamItem = obj.gameObject.GetComponent<SendRequestItem>();
					if(null != currentTeamItem && currentTeamItem.GetPlayerInfo().ID == playerInfo.ID)
					{
						m_ScrollListCurrentTeam.RemoveItem(itemIndex, true);
						break;
					}
				}
			}
		}

		if(m_CurrentPartySize != partySize)
		{
			m_CurrentPartySize = partySize;
			UpdateTeamState();
		}
	}

	public void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		// Entering a lobby room clears both queue and team. m_IsTeamLeader is left as is, but
		// every leader-gated widget also requires m_InTeam, so the old value has no effect.
		if(m_InQueue || m_InTeam)
		{
			m_InQueue = false;
			m_InTeam = false;
			UpdateTeamState();
		}
	}

	public void OnJoinedLobbyQueue()
	{
		// Seeded with the current type so that if no listener answers, only a change in m_InQueue
		// can trigger a refresh.
		NetworkLobbyBase.MatchTypes queueType = m_CurrentQueueType;
		Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("GetCurrentQueueType", ref queueType);

		if(false == m_InQueue || queueType != m_CurrentQueueType)
		{
			m_InQueue = true;
			m_CurrentQueueType = queueType;
			UpdateTeamState();
		}
	}

	public void OnCancelledLobbyQueue()
	{
		if(m_InQueue)
		{
			m_InQueue = false;
			UpdateTeamState();
		}
	}

	public void OnPartyCreate(ref bool joinedParty, ref bool partyLeader)
	{
		// Both flags are replaced together, so a change to either one refreshes the panel.
		if(joinedParty != m_InTeam || partyLeader != m_IsTeamLeader)
		{
			m_InTeam = joinedParty;
			m_IsTeamLeader = partyLeader;
			UpdateTeamState();
		}
	}

	public void OnShowPartyInvite(ref int maxPartySize)
	{
		// Replaces the default of 5 once the real maximum arrives.
		if(m_MaxPartySize != maxPartySize)
		{
			m_MaxPartySize = maxPartySize;
			UpdateTeamState();
		}
	}

    private void Reset()
    {
		UpdateTeamState();
		if(null != m_EditFilter)
		{
			if(m_EditFilter.Text != string.Empty)
			{
				m_EditFilter.Text = string.Empty;
			}
		}
    }

	private void UpdateTeamState()
	{
		// Only a team can be full: with a maximum of 5, a size of 5 gives true and 4 gives false;
		// outside a team it is always false.
		bool isTeamFull = m_InTeam ? (m_CurrentPartySize >= m_MaxPartySize) : false;

		if(null != m_ScrollListCurrentTeam)
		{
			if(false == m_InTeam)
			{
				// Leaving the team drops every row; rows return only through later
				// PlayerAddedToTeam messages.
				m_ScrollListCurrentTeam.ClearList(true);
			}
		}
		if(null != m_FriendItemList)
		{
			// Puts the friend list into its empty state while queued.
			m_FriendItemList.SetListEmptyState(m_InQueue);
		}

		if(null != m_InstructionsQueue)
		{
			m_InstructionsQueue.SetActive(m_InQueue);
		}
		if(null != m_InstructionsFullTeam)
		{
			// The full-team hint gives way to the queue hint while queued.
			m_InstructionsFullTeam.SetActive(isTeamFull && false == m_InQueue);
		}
		if(null != m_InstructionsGameModeNoTeam)
		{
			m_InstructionsGameModeNoTeam.SetActive(false == m_InTeam);
		}
		if(null != m_InstructionsGameModeLeaderOnly)
		{
			m_InstructionsGameModeLeaderOnly.SetActive(m_InTeam && false == m_IsTeamLeader && false == m_InQueue);
		}

		if(null != m_GameMode_Pvp)
		{
			// Non-leaders and non-members have the mode radio forced off, so no selection shows.
			// Only a leader who is not queued can press it, and the tooltip follows that
			// enablement.
			if(false == m_InTeam || false == m_IsTeamLeader)
			{
				m_GameMode_Pvp.Value = false;
			}
			m_GameMode_Pvp.controlIsEnabled = m_InTeam && m_IsTeamLeader && false == m_InQueue;	// Always disable the other party members' widgets, always disable when queued
			HasTooltip tooltip = m_GameMode_Pvp.GetComponent<HasTooltip>();
			if(null != tooltip)
			{
				tooltip.enabled = m_GameMode_Pvp.controlIsEnabled;
			}
		}
		if(null != m_GameMode_Coop)
		{
			if(false == m_InTeam || false == m_IsTeamLeader)
			{
				m_GameMode_Coop.Value = false;
			}
			m_GameMode_Coop.controlIsEnabled = m_InTeam && m_IsTeamLeader && false == m_InQueue;	// Always disable the other party members' widgets, always disable when queued
			HasTooltip tooltip = m_GameMode_Coop.GetComponent<HasTooltip>();
			if(null != tooltip)
			{
				tooltip.enabled = m_GameMode_Coop.controlIsEnabled;
			}
		}
		if(null != m_ToggleBots)
		{
			if(false == m_InTeam || false == m_IsTeamLeader)
			{
				// State 0 is the one OnGameModeCoop reads as team-only.
				m_ToggleBots.SetToggleState(0);
			}
			m_ToggleBots.controlIsEnabled = m_InTeam && m_IsTeamLeader && false == m_InQueue;	// Always disable the other party members' widgets
		}

		if(null != m_BtnLeaveParty)
		{
			m_BtnLeaveParty.controlIsEnabled = m_InTeam && false == m_InQueue;
		}
		if(null != m_LeaveTeamText)
		{
			// The label color follows the same rule as the button's enablement just above.
			m_LeaveTeamText.Color = (m_InTeam && false == m_InQueue) ? m_LeaveTeamActiveColor : m_LeaveTeamDisabledColor;
		}
		if(null != m_DescriptionLeader)
		{
			// Hide takes true to hide. With not-queued, the leader text shows when out of team or
			// leader, and the non-leader text shows only for a member who is not leader. So
			// exactly one shows when not queued, and neither shows while queued.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DescriptionLeader.gameObject, (m_InTeam && false == m_IsTeamLeader) || m_InQueue);
		}
		if(null != m_DescriptionNotLeader)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_DescriptionNotLeader.gameObject, (false == m_InTeam || m_IsTeamLeader) || m_InQueue);
		}

		if(null != m_ModeSelectBlock)
		{
			// These two blocks complement each other: the fixed block shows only for a queued team
			// member, and the select block shows in every other case.
			bool show = (false == m_InTeam || false == m_InQueue);
			m_ModeSelectBlock.SetActive(show);
		}
		if(null != m_ModeFixedBlock)
		{
			bool show = m_InTeam && m_InQueue;
			m_ModeFixedBlock.SetActive(show);
		}
		bool pvpInQueue = false;
		bool coopInQueue = false;
		// m_CurrentQueueType is set only in OnJoinedLobbyQueue and is not cleared on cancel, so
		// these labels follow the last queued type. Match types not listed here hide both labels.
		switch(m_CurrentQueueType)
		{
			case NetworkLobbyBase.MatchTypes.RO_FIGHT:
			case NetworkLobbyBase.MatchTypes.RO_FIGHT_BOTS:
			{
				pvpInQueue = true;
			}
			break;
			case NetworkLobbyBase.MatchTypes.RO_BOSS_BERSERK:
			case NetworkLobbyBase.MatchTypes.RO_BOSS_BERSERK_2P_BOTS:
			case NetworkLobbyBase.MatchTypes.RO_BOSS_BERSERK_2P_HUMAN:
			{
				coopInQueue = true;
			}
			break;
		}
		if(null != m_SelectedGameMode_Pvp)
		{
			m_SelectedGameMode_Pvp.Hide(false == pvpInQueue);
		}
		if(null != m_SelectedGameMode_Coop)
		{
			m_SelectedGameMode_Coop.Hide(false == coopInQueue);
		}
	}

    private void RecheckFilter()
    {
		if(null != m_FriendItemList)
		{
			if(null != m_EditFilter)
			{
				// The raw field text is handed to the friend list on every change.
				m_FriendItemList.SetFilter(m_EditFilter.Text);
			}
		}
	}

	private void OnBtnLeaveParty()
	{
		// No local flag changes here; the panel updates only when the resulting party or lobby
		// messages arrive.
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
	}

	private void OnGameModePvp()
	{
		// Repeats the leader check, because the radio's enabled state may lag behind the flags.
		if(m_IsTeamLeader)
		{
			string defaultConfirmPopupMessage = "MPModePVPConfirmed";	// PVP
			bool showCoopOptions = true;
			Messenger<bool,string>.BroadcastToAllListeners("ShowMapVotePanel", ref showCoopOptions, ref defaultConfirmPopupMessage);
		}
	}

	private void OnGameModeCoop()
	{
		if(m_IsTeamLeader)
		{
			string defaultConfirmPopupMessage = "MPModeCOOPConfirmed";	// Coop
			// Bots toggle in state 0 selects the team-only confirm message; without the toggle the
			// plain co-op message stays.
			if(null != m_ToggleBots && m_ToggleBots.StateNum == 0)
			{
				defaultConfirmPopupMessage = "MPModeCOOPTeamOnlyConfirmed"; // Coop with team only
			}
			bool showCoopOptions = true;
			Messenger<bool,string>.BroadcastToAllListeners("ShowMapVotePanel", ref showCoopOptions, ref defaultConfirmPopupMessage);
		}
	}

	private void OnFilterTextChanged(IUIObject obj)
	{
		// Ignores value-changed calls from any other control. The placeholder label hides as soon
		// as the field has any text.
		if(null != m_EditFilter && obj==m_EditFilter)
		{
			if(null != m_EditFilterLabel)
			{
				m_EditFilterLabel.Hide(string.IsNullOrEmpty(m_EditFilter.Text) == false);
			}
			RecheckFilter();
		}
	}

	private void OnCancelTeamMember(SendRequestItem item)
	{
	}
}
