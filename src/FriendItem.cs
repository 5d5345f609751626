/*
 * Drives one friend row in a friends list: it shows the friend's name, status and portrait, and
 * turns the row's buttons on or off from the friend's state. Its actions go out as Messenger
 * broadcasts or through delegates set by the list that owns the row. SetFromFriendInfo stores the
 * info and redraws the row. SetInviteStatus, its timed follow-up UpdateInviteStatus and
 * GetInviteStatus share m_Invited and m_InviteTime, so a row that has just been invited keeps its
 * invite button off for m_DisableButtonAfterInviteDuration seconds.
 */
using System;
using UnityEngine;

public class FriendItem : MonoBehaviour
{
	public SpriteText m_FriendName;
	public SpriteText m_FriendStatus;
	public WebUIImage m_FriendPortrait;
	public UIPanelManager m_PopupManager;
	public UIButton m_BtnAddFriend;
	public UIButton m_BtnParty;
	public UIButton m_BtnGift;
	public UIButton m_BtnRequest;
	public UIButton m_BtnRemove;
	public UIButton m_BtnFriendPopupMenu;
	public UIButton m_BtnCallback;

	/// <summary>
	/// Compared with the current panel's name, ignoring case, by ClosePopup, so it has to match the
	/// popup panel's object name.
	/// </summary>
	public string m_PopupPanel = "Options-Panel";
	public string m_StatusOnline = "[#55ffff]UIMainMenuAssets_online";
	public string m_StatusBusy = "[#ffff55]UIMainMenuAssets_busy";
	public string m_StatusOffline = "[#888888]UImainmenuassets_Offline";
	public string m_StatusOnTeam = "[#55ff55]UIMainMenuAssets_onteam";

	public string m_NamePrefixOnline = "[#55ffff]";
	public string m_NamePrefixBusy = "[#ffff55]";
	public string m_NamePrefixOffline = "[#888888]";
	public string m_NamePrefixOnTeam = "[#55ff55]";

	public Color m_OfflinePortraitColor = Color.gray;

	/// <summary>
	/// Seconds after an invite that GetInviteStatus keeps reporting true. At 0 or below, no
	/// follow-up redraw is scheduled and GetInviteStatus is never true.
	/// </summary>
	public float m_DisableButtonAfterInviteDuration = 10f;

	protected FriendsManager.FriendInfo m_FriendInfo;
	protected ButtonPressDelegate m_BtnPressDelegate;
	protected ButtonPressDelegate m_InviteStatusDelegate;

	protected bool m_Invited = false;
	protected float m_InviteTime = 0f;

	private void Awake()
	{
		if( null != m_BtnAddFriend )
		{
			// The buttons call these methods by their string names, so renaming any of the private
			// OnBtn methods silently breaks its button.
			m_BtnAddFriend.scriptWithMethodToInvoke = this;
			m_BtnAddFriend.methodToInvoke = "OnBtnAddFriend";
		}
		if( null != m_BtnParty )
		{
			m_BtnParty.scriptWithMethodToInvoke = this;
			m_BtnParty.methodToInvoke = "OnBtnParty";
		}
		if( null != m_BtnGift )
		{
			m_BtnGift.scriptWithMethodToInvoke = this;
			m_BtnGift.methodToInvoke = "OnBtnGift";
		}
		if( null != m_BtnRequest )
		{
			m_BtnRequest.scriptWithMethodToInvoke = this;
			m_BtnRequest.methodToInvoke = "OnBtnRequest";
		}
		if( null != m_BtnRemove )
		{
			m_BtnRemove.scriptWithMethodToInvoke = this;
			m_BtnRemove.methodToInvoke = "OnBtnRemove";
		}
		if ( null != m_BtnCallback )
		{
			m_BtnCallback.scriptWithMethodToInvoke = this;
			m_BtnCallback.methodToInvoke = "OnBtnCallback";
		}
		if( m_BtnFriendPopupMenu != null )
		{
			// Starts off and is enabled by SetFromFriendInfo only for online friends.
			m_BtnFriendPopupMenu.controlIsEnabled = false;
		}
	}

	//	Called from FriendItemListGenerator
	public void SetFromFriendInfo( FriendsManager.FriendInfo info )
	{
		m_FriendInfo = info;

		string prefix;
		// On team wins over online. An online friend who cannot be invited gets the busy look. For
		// example, Online true, OnTeam false and CanBeInvited false gives m_NamePrefixBusy and
		// m_StatusBusy.
		if( info.OnTeam )
		{
			prefix = m_NamePrefixOnTeam;
		}
		else if( info.Online )
		{
			prefix = info.CanBeInvited ? m_NamePrefixOnline : m_NamePrefixBusy;
		}
		else
		{
			prefix = m_NamePrefixOffline;
		}

		string statString;
		if( info.OnTeam )
		{
			statString = m_StatusOnTeam;
		}
		else if( info.Online )
		{
			statString = info.CanBeInvited ? m_StatusOnline : m_StatusBusy;
		}
		else
		{
			statString = m_StatusOffline;
		}
		string lozalizedStatString = LocalizationManager.TryTranslate( statString );

		if( null != m_FriendName )
		{
			string nameStr;
			// The handle is used only for app users who have a non-empty one. Everyone else is
			// shown by first and last name joined with a space.
			if(info.Record.IsAppUser && !string.IsNullOrEmpty(info.Record.Handle))
			{
				nameStr = prefix + info.Record.Handle;
			}
			else
			{
				nameStr = prefix + info.Record.FirstName + " " + info.Record.LastName;
			}
			// Assigning only on change avoids rewriting the text each time the list redraws the
			// row.
			if( m_FriendName.Text != nameStr )
			{
				m_FriendName.Text = nameStr;
			}
		}

		if( null != m_FriendStatus && m_FriendStatus.Text != lozalizedStatString )
		{
			m_FriendStatus.Text = lozalizedStatString;
		}

		if( null != m_FriendPortrait )
		{
			m_FriendPortrait.EndColor = info.Online ? Color.white : m_OfflinePortraitColor;
			m_FriendPortrait.LoadImage( info.Record.ImageUrl );
		}

		if( m_BtnFriendPopupMenu != null )
		{
			m_BtnFriendPopupMenu.controlIsEnabled = info.Online;
		}

		if( null != m_BtnRemove )
		{
			m_BtnRemove.controlIsEnabled = info.Record.IsNeighborOnly;
		}

		if (null != m_BtnCallback)
		{
			// Besides being online, off the team and invitable, the friend must not have been
			// invited within the last m_DisableButtonAfterInviteDuration seconds.
			m_BtnCallback.controlIsEnabled = (info.Online && !info.OnTeam && info.CanBeInvited && !GetInviteStatus());
		}
		
		if( null != m_BtnRequest )
		{
			m_BtnRequest.controlIsEnabled = !info.Record.IsNeighborOnly;
			if( !m_BtnRequest.controlIsEnabled )
			{
				// Disabled buttons are faded to 0.4 alpha on the button and all its child sprites
				// and text.
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText( m_BtnRequest.gameObject, 0.4f );
			}
		}
		if( null != m_BtnGift )
		{
			m_BtnGift.controlIsEnabled = !info.Record.IsNeighborOnly;
			if( !m_BtnGift.controlIsEnabled )
			{
				Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText( m_BtnGift.gameObject, 0.4f );
			}
		}
	}

	public void SetCallback( ButtonPressDelegate callback )
	{
		m_BtnPressDelegate = callback;
	}
	
	public void SetInviteStatus( bool invited )
	{
		m_Invited = invited;
		if( invited )
		{
			// The invite window starts here. Passing false clears the flag but keeps the old time,
			// which GetInviteStatus then ignores.
			m_InviteTime = Time.time;
		}
		if( m_FriendInfo != null )
		{
			SetFromFriendInfo( m_FriendInfo );
		}
		// Cancelling first leaves only one pending recheck, so repeated invites restart the window
		// rather than stacking timers.
		CancelInvoke( "UpdateInviteStatus" );
		if( m_DisableButtonAfterInviteDuration > 0 )
		{
			// The extra 0.1 s puts the recheck just past the window's end. With the default 10,
			// the recheck runs at 10.1 s, Time.time minus m_InviteTime is not below 10, and the
			// callback button comes back on.
			Invoke( "UpdateInviteStatus", m_DisableButtonAfterInviteDuration + 0.1f );
		}
		if( m_InviteStatusDelegate != null )
		{
			m_InviteStatusDelegate.Invoke( this, m_FriendInfo );
		}
	}
	
	public bool GetInviteStatus()
	{
		// True only while the invite flag is set and less than the window's length has passed
		// since the invite.
		return (m_Invited && Time.time - m_InviteTime < m_DisableButtonAfterInviteDuration);
	}

	public void SetInviteStatusCallback( ButtonPressDelegate callback )
	{
		m_InviteStatusDelegate = callback;
	}

	private void ClosePopup()
	{
		// Dismisses only when the popup manager is currently showing the panel named m_PopupPanel,
		// so a click made while other panels are up leaves them alone.
		if( 	null != m_PopupManager &&
			!string.IsNullOrEmpty( m_PopupPanel ) &&
			null != m_PopupManager.CurrentPanel &&
			string.Equals( m_PopupManager.CurrentPanel.name, m_PopupPanel, StringComparison.CurrentCultureIgnoreCase )
		)
		{
			m_PopupManager.Dismiss( UIPanelManager.MENU_DIRECTION.Forwards );
		}
	}
	
	private void UpdateInviteStatus()
	{
		if( m_FriendInfo != null )
		{
			SetFromFriendInfo( m_FriendInfo );
		}
		if( m_InviteStatusDelegate != null )
		{
			m_InviteStatusDelegate.Invoke( this, m_FriendInfo );
		}
	}

	private void OnBtnAddFriend()
	{
		Messenger.BroadcastToAllListeners("DisplayFriendInvite");
		ClosePopup();
	}

	private void OnBtnParty()
	{
		// The invite goes out only for an online, invitable friend. The popup closes in any case.
		if( null != m_FriendInfo && m_FriendInfo.Online && m_FriendInfo.CanBeInvited )
		{
			Messenger< long >.BroadcastToAllListeners( "RequestInviteToParty", ref m_FriendInfo.Record.EndAccountID );
		}
		ClosePopup();
	}

	private void OnBtnGift()
	{
		if( null != m_FriendInfo )
		{
			Messenger< string >.BroadcastToAllListeners( "RequestFriendGift", ref m_FriendInfo.Record.PlatformUserID );
		}
		ClosePopup();
	}

	private void OnBtnRequest()
	{
		if( null != m_FriendInfo )
		{
			Messenger< string >.BroadcastToAllListeners( "RequestFriendEndorsement", ref m_FriendInfo.Record.PlatformUserID );
		}
		ClosePopup();
	}

	private void OnBtnRemove()
	{
		ClosePopup();

		MonoBehaviour sender = this;
		// The message box is handed this behaviour as sender and the name RemoveFriend, which
		// matches the private method below, so the two must be renamed together.
		string sendBackMessage = "RemoveFriend";
		string messageType = string.Empty;
		string boxTitle = "MessageBox_YesNo";
		string boxMessage = "Remove this player from your Dragons and Titans Friend?";
		string yesNoButtons = "Yes|No";

		Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners( "MessageBoxCustom", ref boxTitle, ref sender, ref sendBackMessage, ref messageType, ref boxMessage, ref yesNoButtons );
	}

	private void OnBtnCallback()
	{
		if (m_BtnPressDelegate != null)
		{
			m_BtnPressDelegate.Invoke(this, m_FriendInfo);
		}
	}
	
	private void RemoveFriend()
	{
		string PlatformPlayerID = string.Empty;

		QuavaVoAPIModels.UserRecord GetUserRecordResult = null;
		// The Messenger listener fills GetUserRecordResult through the ref argument with the local
		// player's record.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref GetUserRecordResult);
		PlatformPlayerID = GetUserRecordResult.PlatformUserID;

		// Sends the friend's platform ID first and the local player's second, then announces the
		// removal by the friend's end account ID.
		Messenger<string, string>.BroadcastToAllListeners("DrameLor:RemoveNeighborPlayer", ref m_FriendInfo.Record.PlatformUserID, ref PlatformPlayerID);
		Messenger<long>.BroadcastToAllListeners("OnRemoveFriend", ref m_FriendInfo.Record.EndAccountID);
	}

	/// <summary>
	/// Signature shared by the click callback and the invite status callback. It receives the row
	/// and the friend info it currently shows.
	/// </summary>
	public delegate void ButtonPressDelegate( FriendItem item, FriendsManager.FriendInfo info );
}
