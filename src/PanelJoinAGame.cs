/*
 * Holds the join and invite-to-party buttons, shown while the player is outside a lobby room and
 * dismissed once inside one. The buttons are enabled when user info is loaded, as reported by
 * "DrameLor:IsUserLoaded" at Start or by a later load or refresh message. Party messages toggle
 * the leave-party control and the invite button's panel. Inviting first checks the lobby
 * connection, then opens a confirmation box whose accept handler requests the invite. Cancelling
 * the queue or losing the lobby online shows the panel again.
 */
using UnityEngine;

public class PanelJoinAGame : PanelUtility
{
	public bool _ActiveAtStart = true;

	public UIButton _JoinButton;

	public UIButton _InviteToPartyButton;

	public UIButton _LeavePartyButton;

	public UIPanel _LeavePartyPanel;

	protected bool _IsActive;

	protected bool _ShipViewed;

	public override void OnEnable()
	{
		Messenger.AddListener(base.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
		Messenger.AddListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool, bool>.AddListener(base.gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.AddListener(base.gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger.AddListener(base.gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.AddListener(base.gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
		base.OnEnable();
	}

	public override void OnDisable()
	{
		Messenger.RemoveListener(base.gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
		Messenger.RemoveListener(base.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
		Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool, bool>.RemoveListener(base.gameObject, "PartyCreate", OnPartyCreate);
		Messenger<int>.RemoveListener(base.gameObject, "ShowPartyInvite", OnShowPartyInvite);
		Messenger.RemoveListener(base.gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.RemoveListener(base.gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
		base.OnDisable();
	}

	public override void Start()
	{
		// SetActive skips values equal to _IsActive, so this seed decides whether the first
		// BringIn or Dismiss is actually applied.
		_IsActive = _ActiveAtStart;
		base.Start();
		bool isLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isLoaded);
		SetButtonEnableState(isLoaded);
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		// Handles a lobby room joined before this panel was listening; when not in a lobby nothing
		// is changed here.
		if (isInLobby)
		{
			OnJoinedLobbyRoom(ref isInLobby);
		}
	}

	public void SetActive(bool Active)
	{
		// Repeating the current value does nothing, so transitions are not replayed.
		if (_IsActive == Active)
		{
			return;
		}
		_IsActive = Active;
		if (Active)
		{
			m_MyUIPanel.BringIn();
		}
		else
		{
			m_MyUIPanel.Dismiss();
		}
	}

	public void SetButtonEnableState(bool enabled)
	{
		if ((bool)_JoinButton)
		{
			_JoinButton.controlIsEnabled = enabled;
		}
		if ((bool)_InviteToPartyButton)
		{
			_InviteToPartyButton.controlIsEnabled = enabled;
		}
	}

	private void OnInviteToParty()
	{
		bool isConnected = false;
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.IsConnectedToLobby, ref isConnected);
		if (!isConnected)
		{
			// Not connected: shows a yes/no style box with the error text and an OK label; message
			// and callback are empty, so no method is named for a reply.
			string type = "MessageBox_YesNo";
			MonoBehaviour sender = this;
			string message = string.Empty;
			string callback = string.Empty;
			string content = LocalizationManager.Translate("Error_Thegamemustbeconnectedtotheserver", null);
			string tags = "|" + LocalizationManager.Translate("UImainmenuassets_OK", null);
			Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom", ref type, ref sender, ref message, ref callback, ref content, ref tags);
		}
		else
		{
			MonoBehaviour sender2 = this;
			// Connected: opens the invite panel and names InviteToParty_Accept as the method to
			// call on this sender.
			string function = "InviteToParty_Accept";
			string callback2 = string.Empty;
			string screenName = "Panel - Invite To Party";
			Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners("MessageBox", ref screenName, ref sender2, ref function, ref callback2);
		}
	}

	private void InviteToParty_Accept()
	{
		long inviteGUID = 0L;
		Messenger<long>.BroadcastToAllListeners("GetPartyInviteRequestID", ref inviteGUID);
		// Only positive IDs are sent; the 0 default stays when no listener supplies one.
		if (inviteGUID > 0)
		{
			Messenger<long>.BroadcastToAllListeners("RequestInviteToParty", ref inviteGUID);
		}
	}

	protected void OnLeaveParty()
	{
		Messenger.BroadcastToAllListeners("RequestLeaveParty");
	}

	protected void ShowLeavePartyButton(bool show)
	{
		// An assigned leave-party panel takes priority; the button is hidden directly only when no
		// panel is set.
		if ((bool)_LeavePartyPanel)
		{
			if (show)
			{
				_LeavePartyPanel.BringIn();
			}
			else
			{
				_LeavePartyPanel.Dismiss();
			}
		}
		else if ((bool)_LeavePartyButton)
		{
			_LeavePartyButton.Hide(!show);
		}
	}

	public void OnLoadUserInfoComplete()
	{
		SetButtonEnableState(enabled: true);
	}

	public void OnJoinedLobbyRoom(ref bool joined)
	{
		// Outside a lobby room the leave-party control is hidden and the panel shown; once joined
		// the panel is dismissed.
		if (!joined)
		{
			ShowLeavePartyButton(show: false);
			SetActive(Active: true);
		}
		else
		{
			SetActive(Active: false);
		}
	}

	public void OnPartyCreate(ref bool created, ref bool partyLeader)
	{
		ShowLeavePartyButton(created);
	}

	public void OnShowPartyInvite(ref int show)
	{
		// Example: 2 brings the invite panel in; 0 or 1 dismisses it.
		ShowPartyInvite(show > 1);
	}

	protected void ShowPartyInvite(bool show)
	{
		if (!_InviteToPartyButton)
		{
			return;
		}
		UIPanel component = _InviteToPartyButton.GetComponent<UIPanel>();
		// Nothing happens if the invite button has no UIPanel.
		if ((bool)component)
		{
			if (show)
			{
				component.BringIn();
			}
			else
			{
				component.Dismiss();
			}
		}
	}

	public void OnCancelledLobbyQueue()
	{
		SetActive(Active: true);
	}

	public void OnDisconnectedFromLobby()
	{
		if (!OfflineManager.IsOfflineMode())
		{
			OnCancelledLobbyQueue();
		}
		// The invite panel is dismissed on every disconnect, offline included, while the panel
		// itself is reshown only online.
		ShowPartyInvite(show: false);
	}
}
