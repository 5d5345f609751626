/*
 * Keeps one lobby team's teammate slots in step with lobby messages. A player added to this team
 * fills the first slot with no player, a removed player clears their slot, and joining a lobby
 * room resets every slot. isEnabled guards listener registration in OnEnable and OnDisable so
 * repeated calls neither double-register nor double-remove. After each change, UpdateEmptyStatus
 * toggles the hideWhenEmpty objects.
 */
using UnityEngine;

public class PanelTeam : PanelUtility
{
	public PanelTeammate[] teammatePanels;
	public GameObject[] hideWhenEmpty;
	public UIButton leaveTeamButton;
	public int teamNumber = 0;
    protected bool allowTeammateGaps = true;
	
	protected bool isEnabled = false;

	public override void OnEnable()
	{
		if(false == isEnabled)
		{
			isEnabled = true;
			Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener( this.gameObject, MsgKeys.PlayerAddedToTeam, new Callback<NetworkLobby_Client.PlayerInfo,int>( OnPlayerAddedToTeam ));
			Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener( this.gameObject, MsgKeys.PlayerRemovedFromTeam, new Callback<NetworkLobby_Client.PlayerInfo,int>( OnPlayerRemovedFromTeam ));
            Messenger<bool>.AddListener(this.gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));
            // Lets another component replace teammatePanels for a matching team number.
            Messenger<int, PanelTeammate[]>.AddListener(this.gameObject, "AddTeammatePanels", new Callback<int, PanelTeammate[]>(OnAddTeammatePanels));
			base.OnEnable();
		}
	}

	public override void OnDisable()
	{
		if(true == isEnabled)
		{
			isEnabled = false;
			Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener( this.gameObject, MsgKeys.PlayerAddedToTeam, new Callback<NetworkLobby_Client.PlayerInfo,int>( OnPlayerAddedToTeam ));
			Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener( this.gameObject, MsgKeys.PlayerRemovedFromTeam, new Callback<NetworkLobby_Client.PlayerInfo,int>( OnPlayerRemovedFromTeam ));
            Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.JoinedLobbyRoom, new Callback<bool>(OnJoinedLobbyRoom));
            Messenger<int, PanelTeammate[]>.RemoveListener(this.gameObject, "AddTeammatePanels", new Callback<int, PanelTeammate[]>(OnAddTeammatePanels));
			base.OnDisable();
		}
	}

    /// <summary>
    /// When already in a lobby, applies the same setup as the joined message.
    /// </summary>
    public override void Start()
    {
        bool isInlobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInlobby);
        if (isInlobby)
        {
           OnJoinedLobbyRoom(ref isInlobby);
        }
    }

	public void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo newPlayerInfo, ref int partySize)
	{
		// Players on other teams are ignored.
		if(newPlayerInfo.TeamRelative != teamNumber)
		{
			return;
		}
		// When every slot is taken, the player is not placed and the empty status is not
		// refreshed.
		for(int slot=0; slot < teammatePanels.Length; ++slot)
		{
			if(null == teammatePanels[slot].myPlayer)
			{
				teammatePanels[slot].myPlayer = newPlayerInfo;
                if (!teammatePanels[slot].gameObject.activeSelf)
                {
                    teammatePanels[slot].gameObject.SetActive(true);
                }
				teammatePanels[slot].RefreshControls();
                UpdateEmptyStatus();
				return;
			}
		}
	}
	
	public void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerInfo, ref int size)
	{
		if(playerInfo.TeamRelative != teamNumber)
		{
			return;
		}
		// Only the first slot whose player compares equal is cleared.
		for(int slot = 0; slot < teammatePanels.Length; ++slot)
		{
			if(playerInfo == teammatePanels[slot].myPlayer)
			{
				teammatePanels[slot].myPlayer = null;
                if (!teammatePanels[slot].gameObject.activeSelf)
                {
                    teammatePanels[slot].gameObject.SetActive(true);
                }
				teammatePanels[slot].RefreshControls();			
                UpdateEmptyStatus();
                break;
			}
		}
	}
	
    /// <summary>
    /// Empty slots are shown and the leave button hidden before UpdatePanelState clears the slots
    /// or dismisses the panel.
    /// </summary>
    public void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        allowTeammateGaps = true;
        ShowEmptySlots(true);
        ShowLeaveTeamButton(false);

        UpdatePanelState(joinedLobby);
    }

    private void OnAddTeammatePanels(ref int team, ref PanelTeammate[] myTeamPanels)
    {
        if (teamNumber == team)
        {
            teammatePanels = myTeamPanels;
        }
    }
	
	/// <summary>
	/// Bringing in clears, activates and refreshes every slot; dismissing only clears the players.
	/// </summary>
	protected void UpdatePanelState(bool bringInPanels)
	{
		if(bringInPanels)
		{
			m_MyUIPanel.BringIn();
            for (int i = 0; i < teammatePanels.Length; i++)
            {
                teammatePanels[i].myPlayer = null;
                if (!teammatePanels[i].gameObject.activeSelf)
                {
                    teammatePanels[i].gameObject.SetActive(true);
                }
                teammatePanels[i].RefreshControls();
            }
            
		} 
		else 
		{
			m_MyUIPanel.Dismiss();
            for (int i = 0; i < teammatePanels.Length; i++)
            {
                teammatePanels[i].myPlayer = null;
            }
		}
        UpdateEmptyStatus();
	}
	
	protected void ShowEmptySlots(bool show)
	{
		for(int i=0; i < teammatePanels.Length; ++i)
		{
			// Only slots active in the hierarchy get the call.
			if(teammatePanels[i].gameObject.activeInHierarchy)
			{
				teammatePanels[i].ShowEmptySlots(show);
			}
		}
		UpdateEmptyStatus();
	}
	
	protected void ShowLeaveTeamButton(bool show)
	{
		if(null != leaveTeamButton)
		{
			leaveTeamButton.Hide(false == show);
		}
	}
	
	protected void OnLeaveTeam()
	{
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
	}

    /// <summary>
    /// The team counts as non-empty if any slot has a player or, outside offline mode, any slot is
    /// showing empty slots; null entries in hideWhenEmpty are skipped.
    /// </summary>
    protected void UpdateEmptyStatus()
    {
        bool foundPlayers = false;
        for (int i = 0; i < teammatePanels.Length; i++)
        {
            if ((teammatePanels[i].myPlayer != null) || (!OfflineManager.IsOfflineMode() && teammatePanels[i].IsShowingEmptySlots()))
            {
                foundPlayers = true;
                break;
            }
        }
        for (int i = 0; i < hideWhenEmpty.Length; i++)
        {
            if (null != hideWhenEmpty[i])
            {
                hideWhenEmpty[i].SetActive(foundPlayers);
            }
        }
    }
}
