/*
 * Brings a UI panel in when the player joins the lobby or pre-room, and dismisses it when leaving
 * or when a countdown signals an imminent launch. Lobby messages arrive through Messenger
 * listeners that are registered while the component is enabled. UpdatePanelState is the single
 * point that compares the wanted state with m_IsVisible from PanelUtility.
 */
using UnityEngine;

public class ShowPanelInLobby : PanelUtility
{
	protected bool isEnabled = false;

	public override void OnEnable()
	{
		// The isEnabled flag keeps repeated OnEnable calls from registering the listeners twice or
		// calling the base more than once. OnDisable mirrors this.
		if (!isEnabled)
		{
			isEnabled = true;
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
			Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			
			base.OnEnable();
		}
	}
	
	public override void OnDisable()
	{
		if (isEnabled)
		{
			isEnabled = false;
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);	
			Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			
			base.OnDisable();
		}
	}
	
	public override void Start()
	{
		bool _inLobby = false;
		// Asks listeners whether the player is already in the lobby. If so, the panel is shown at
		// start without waiting for a JoinedLobbyRoom message.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref _inLobby);
		if (_inLobby)
			OnJoinedLobbyRoom(ref _inLobby);
	}
	
	public void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		UpdatePanelState(joinedLobby);
	}
	
	public void OnJoinedPreRoom(ref bool joinedPreRoom)
	{
		UpdatePanelState(joinedPreRoom);
	}
	
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// The panel is dismissed only when the countdown is active and launch is imminent. Other
		// countdown updates leave it alone.
		if (Active && ImminentLaunch)
		{
			UpdatePanelState(false);
		}
	}
	
	protected void UpdatePanelState (bool bringInPanels) 
	{
		// Checking m_IsVisible first means a panel that is already shown is not brought in again,
		// and a hidden one is not dismissed again.
		if (bringInPanels)
		{
			if(!m_IsVisible)
				m_MyUIPanel.BringIn();
		}
		else
		{
			if (m_IsVisible)
				m_MyUIPanel.Dismiss();
		}
	}
		
}
