/*
 * Shows chat and notification lines in two scroll lists, keeps the player-count labels and two
 * settings toggles in step, and scales text size with screen height. OnEnable subscribes to
 * Messenger events and OnDisable removes the same set. OnLogChatEntryLine sends each entry by type
 * either to the notification list, whose lines fade out, or to the chat list, which is capped at
 * m_MaxTextQueue lines. Update raycasts the mouse against this object's collider to reveal or hide
 * all chat lines, using isShowingAllLines and chatInputHasFocus as shared state. Awake captures
 * the prefab's text size as the baseline that resolution changes scale from.
 */
using System;
using UnityEngine;

//-----------------------------------------------------------------------------
public class ChatLog : MonoBehaviour
{
	//-------------------------------------------------------------------------
	public	UIScrollList		m_ChatScrollList			= null;
	public	UIScrollList		m_NotifyScrollList			= null;
	public	ChatLineContainer	chatLineContainerPrefab		= null;
	public	SpriteText			m_PlayersInLobbyLabel		= null;
	public	SpriteText			m_PlayersInMatchesLabel		= null;
	public	SpriteText			m_PlayersTotalLabel			= null;
	public	SpriteText			m_PlayersIdleLabel			= null;
	public	SpriteText			m_PlayersQueuedLabel		= null;
	public	SpriteText			m_PlayersInRoomsLabel		= null;
	public  SpriteText			m_PlayersSinglePlayerLabel	= null;
	public	SpriteText			m_PlayersMultiplayerLabel	= null;
	public  GameObject			languageFilterButton		= null;
	/// <summary>
	/// Seconds handed to FadeAndRemove for each notification line.
	/// </summary>
	public	float				m_NotifyLineFadeDelay		= 5.0f;
	/// <summary>
	/// When an insert pushes the chat list past this count, one item at the last index is removed;
	/// new lines go in at index 0, so that is the oldest.
	/// </summary>
	public	int					m_MaxTextQueue				= 50;
	/// <summary>
	/// When false, new lines keep the prefab's size, and resolution changes update m_characterSize
	/// without touching existing lines.
	/// </summary>
	public	bool				m_AutoResizeText			= true;
	
	//-------------------------------------------------------------------------
	public UIStateToggleBtn		m_ToggleIgnoreTeam = null;
	public UIStateToggleBtn		m_ToggleProfanityFilter = null;



	//-------------------------------------------------------------------------
	private	long		localAccountID = -1;
	/// <summary>
	/// Set by OnUnFadeAllMessages and cleared by OnHideAllMessages, so CheckForMouseOver broadcasts
	/// only when the hover state changes, not every frame.
	/// </summary>
	private bool		isShowingAllLines;
	/// <summary>
	/// While true, CheckForMouseOver does nothing, so lines stay revealed during typing.
	/// </summary>
	private bool		chatInputHasFocus;

	/// <summary>
	/// Baseline for resolution scaling; 6.5 remains only when no prefab is assigned.
	/// </summary>
	private	float		m_defaultCharacterSize = 6.5f;
	private	float		m_characterSize = 6.5f;
	
	//-------------------------------------------------------------------------
	private void Awake()
	{
		if( null != this.chatLineContainerPrefab )
		{
			// Both fields start at the prefab's size, so the first resolution change scales from
			// it.
			this.m_defaultCharacterSize = this.m_characterSize = this.chatLineContainerPrefab.GetTextCharacterSize();
		}
	}

	//-------------------------------------------------------------------------
	void OnEnable()
	{
		// Each listener added here is removed in OnDisable under the same key; a new subscription
		// needs a matching removal there.
		Messenger<ChatEntry>.AddListener( this.gameObject, MsgKeys.LogChatEntryLine, OnLogChatEntryLine );
		Messenger<string>.AddListener( this.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered );
		Messenger<bool>.AddListener( this.gameObject, MsgKeys.ChatInputHasFocus, OnChatInputHasFocus );
		Messenger<float, float>.AddListener( this.gameObject, "ScreenResolutionChanged", OnScreenResolutionChanged );
		Messenger<int, int, int, int, int>.AddListener( this.gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated );
		Messenger<bool>.AddListener( this.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom );
		Messenger<string, Int64, string, string>.AddListener( this.gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings );
		Messenger.AddListener( this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}

	//-------------------------------------------------------------------------
	private void OnDisable()
	{
		Messenger<ChatEntry>.RemoveListener( this.gameObject, MsgKeys.LogChatEntryLine, OnLogChatEntryLine );
		Messenger<string>.RemoveListener( this.gameObject, MsgKeys.ChatInputEntered, OnChatInputEntered );
		Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.ChatInputHasFocus, OnChatInputHasFocus );
		Messenger<float, float>.RemoveListener( this.gameObject, "ScreenResolutionChanged", OnScreenResolutionChanged );	
		Messenger<int, int, int, int, int>.RemoveListener( this.gameObject, "NumInLobbyUpdated", OnNumInLobbyUpdated );
		Messenger<bool>.RemoveListener( this.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom );
		Messenger<string, Int64, string, string>.RemoveListener( this.gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings );
		Messenger.RemoveListener( this.gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}
	
	//-------------------------------------------------------------------------
	void Start()
	{
		// localAccountID is passed by ref so a listener can write the account ID into it.
		Messenger<Int64>.BroadcastToAllListeners( "DrameLor:GetLocalAccountID", ref this.localAccountID );
		// Brings the toggle buttons in line with the saved settings.
		this.UpdateToggles();
	}

	//-------------------------------------------------------------------------
	void Update()
	{
		this.CheckForMouseOver();
	}
	
    //-------------------------------------------------------------------------
    void ChatExpandButtonPressed()
    {
        // Jumps to the top, then repositions after 0.4 seconds through Invoke by name, so renaming
        // RepositionScrollListItems would break this call.
        m_ChatScrollList.ScrollPosition = 0.0f;
   		Invoke("RepositionScrollListItems", 0.4f);      
    }
	
	//-------------------------------------------------------------------------
	void CheckForMouseOver()
	{
		// Skips the hover test while the input has focus or when the collider, chat list or its
		// render camera is missing.
		if( this.chatInputHasFocus || null == this.GetComponent<Collider>() || null == this.m_ChatScrollList || null == this.m_ChatScrollList.renderCamera )
		{
			return;
		}

		// The mouse position becomes a ray through the chat list's camera, and only this object's
		// collider is tested against it.
		Vector3 cameraMousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
		Ray ray = this.m_ChatScrollList.renderCamera.ScreenPointToRay( cameraMousePosition );
		RaycastHit hit;
		bool mouseIsOverChat = this.GetComponent<Collider>().Raycast( ray, out hit, Mathf.Infinity );

		if( this.isShowingAllLines )
		{
			if( !mouseIsOverChat )
			{
				this.OnHideAllMessages();
			}
		}
		else if( mouseIsOverChat )
		{
			this.OnUnFadeAllMessages();
		}
	}
	
	//-------------------------------------------------------------------------
	void LogChatLine( ChatEntry newChatLine )
	{
		// only show languages that are supported/selected
		if( (newChatLine.LanguageCode == ENDGames.Localization.Locale.zz ||
				newChatLine.LanguageCode == ENDGames.Localization.Locale.xx ||
				newChatLine.LanguageCode == LocalizationManager.CurrentChatLocale ) )
		{
			// Only entries whose language code is zz, xx or the current chat locale are shown; any
			// other entry is dropped without a trace.
			ChatLineContainer container = ( ChatLineContainer )Instantiate( this.chatLineContainerPrefab );
			container.SetText( newChatLine );

			if( this.m_AutoResizeText )
			{
				container.SetTextCharacterSize( this.m_characterSize );
			}

			// Index 0 puts the newest line first.
			this.m_ChatScrollList.InsertItem( container, 0, true );

			Vector3 newPos = container.transform.position;
			// Subtracting -0.1 raises z by 0.1, e.g. a line at z 2.0 ends at 2.1.
			newPos.z -= -0.1f;
			container.transform.position = newPos;

			// Clean up any overflow
			if( this.m_ChatScrollList.Count > this.m_MaxTextQueue )
			{
				// With a cap of 50, the 51st line makes Count 51 and removes index 50.
				this.m_ChatScrollList.RemoveItem( this.m_ChatScrollList.Count - 1, true );
			}
			
			// Update Scroller for new line
			float pos = this.m_ChatScrollList.ScrollPosition;
			if( 0.0f != this.m_ChatScrollList.ScrollPosition )
			{
				this.m_ChatScrollList.ScrollPosition = pos;
			}
		}
	}
	
	//-------------------------------------------------------------------------
	void LogNotificationLine( ChatEntry newChatLine )
	{
		// Notification lines skip the language filter and the count cap; each removes itself after
		// m_NotifyLineFadeDelay.
		ChatLineContainer container = ( ChatLineContainer )Instantiate( this.chatLineContainerPrefab );
		container.SetText( newChatLine );
		
		if( m_AutoResizeText )
		{
			container.SetTextCharacterSize( this.m_characterSize );
		}		
		this.m_NotifyScrollList.InsertItem( container, 0, true );
		// Every notification scrolls the list back to the newest line.
		this.m_NotifyScrollList.ScrollPosition = 0.0f;
		container.FadeAndRemove( this.m_NotifyLineFadeDelay );
	}
	
    //-------------------------------------------------------------------------
    // this takes a little time to update, so we call it from a delayed function
    void RepositionScrollListItems()
    {
   		// UpdateCamera goes to this object and its children before the clipping rects are
   		// recomputed, and only then are items laid out again.
   		this.BroadcastMessage( "UpdateCamera" );
		this.m_ChatScrollList.CalcClippingRect();
		this.m_NotifyScrollList.CalcClippingRect();
        this.m_ChatScrollList.RepositionItems();
		this.m_NotifyScrollList.RepositionItems();
    }

	//-------------------------------------------------------------------------
	private void UpdateToggles()
	{
		if( null != this.m_ToggleIgnoreTeam )
		{
			// The saved bool becomes state 1 or 0; defaultState is set too, so a reset of the
			// button returns to the saved value.
			int state = GlobalSettings.GetIgnoreTeamInvites() ? 1 : 0;
			this.m_ToggleIgnoreTeam.defaultState = state;
			this.m_ToggleIgnoreTeam.SetToggleState( state );
		}
		if( null != this.m_ToggleProfanityFilter )
		{
			int state = GlobalSettings.GetProfanityFilterEnabled() ? 1 : 0;
			this.m_ToggleProfanityFilter.defaultState = state;
			this.m_ToggleProfanityFilter.SetToggleState( state );
		}
	}
	
    //-------------------------------------------------------------------------
    void OnLogChatEntryLine( ref ChatEntry newChatLine )
    {
		// With no notification list, every entry, notification types included, goes to the chat
		// list.
		if( null == this.m_NotifyScrollList )
		{
			this.LogChatLine( newChatLine );
			return;
		}
		
        switch( newChatLine.Type )
        {
			// These five types go to the notification list; all other types go to chat.
			case ChatManager.MessageType.CHAT_NOTIFY:
			case ChatManager.MessageType.CHAT_MATCHFOUND:
			case ChatManager.MessageType.CHAT_GAMESTART:
			case ChatManager.MessageType.CHAT_INVITERECEIVED:
			case ChatManager.MessageType.CHAT_INVITERESPONSE:
				this.LogNotificationLine( newChatLine );
				break;
			default:
				this.LogChatLine( newChatLine );
				break;
        }
    }
    
    //-------------------------------------------------------------------------
    // Someone has entered something into the log ( like from a console message )
    void OnChatInputEntered( ref string textInput )
    {
		// Proceeds only in the editor while uLink reports Disconnected; otherwise the input is
		// ignored here.
		if( !Application.isEditor || uLink.NetworkStatus.Disconnected != uLink.Network.status )
		{
			return;
		}
	
		bool	isConnectedToLobby = false;
		// A listener fills isConnectedToLobby by ref.
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.IsConnectedToLobby, ref isConnectedToLobby );
		
		// check for client slash commands first, unless we are connected to the server
		if( !isConnectedToLobby )
		{
			bool handledClient = false;
			// A listener may claim the text as a client slash command by setting handledClient;
			// the text is also passed by ref.
			Messenger<string, bool>.BroadcastToAllListeners( "CheckClientSlashCommand", ref textInput, ref handledClient );
			if( !handledClient )
			{
				// local chat
				ChatEntry chatEntry = new ChatEntry();
				chatEntry.Name = string.Empty;
				chatEntry.EndID = localAccountID;
				chatEntry.Text = textInput;
				chatEntry.Type = ChatManager.MessageType.CHAT_GLOBAL;
				this.OnLogChatEntryLine( ref chatEntry );
			}
		}
	}
	
	//-------------------------------------------------------------------------
	void OnChatInputHasFocus( ref bool hasFocus )
	{
		// Gaining focus reveals all lines; losing focus hides nothing here, and CheckForMouseOver
		// takes over on later frames.
		if( this.chatInputHasFocus != hasFocus )
		{
			this.chatInputHasFocus = hasFocus;
			
			if( this.chatInputHasFocus )
			{
				this.OnUnFadeAllMessages();
			}
		}
	}
	
    //-------------------------------------------------------------------------
    void OnUnFadeAllMessages()
    {
        if (this.m_ChatScrollList != null) {
            // Sent to the chat list's object, not to this one.
            Messenger.Broadcast(this.m_ChatScrollList.gameObject, MsgKeys.UnFadeAllMessages);
            this.isShowingAllLines = true;
        }
    }

    //-------------------------------------------------------------------------
    void OnHideAllMessages()
    {
        if (this.m_ChatScrollList != null) {
            Messenger.Broadcast(this.m_ChatScrollList.gameObject, MsgKeys.HideAllMessages);
            this.isShowingAllLines = false;
        }
    }
    
    //-------------------------------------------------------------------------
	void OnScreenResolutionChanged( ref float newX, ref float newY )
	{
		// Max(newY, 1) avoids dividing by zero. For a height of 1080, 768/1080 is below 1, so the
		// ratio clamps to 1 and the size stays 6.5. For 600, 1.28 halves its excess to 1.14,
		// giving about 7.41, so text only grows on screens under 768 high.
		float ratio = Mathf.Max( 768.0f / Mathf.Max( newY, 1.0f ), 1.0f );
		
		// Less of a script response that makes it smaller for larger res screens
		ratio = 1.0f + ( ( ratio - 1.0f ) * 0.5f );
	
		float newCharacterSize = ratio * this.m_defaultCharacterSize;
	
		// An unchanged size skips the costly walk over all lines.
		if( Mathf.Approximately( this.m_characterSize, newCharacterSize ) )
		{
			return;
		}

		// Stored before the auto-resize check, so new lines use it once m_AutoResizeText is true.
		this.m_characterSize = newCharacterSize;

		if( this.m_AutoResizeText )
		{
			// Passing true includes inactive children.
			ChatLineContainer[] chatLines = this.m_ChatScrollList.GetComponentsInChildren<ChatLineContainer>( true );
			
			for( int i=0; i<chatLines.Length; ++i )
			{
				chatLines[i].SetTextCharacterSize( this.m_characterSize );
			}
		
			chatLines = ( null != this.m_NotifyScrollList ) ? this.m_NotifyScrollList.GetComponentsInChildren<ChatLineContainer>( true ) : new ChatLineContainer[0];
			
			for( int i=0; i<chatLines.Length; ++i )
			{
				chatLines[i].SetTextCharacterSize( this.m_characterSize );
			}
			
			// FindOuterEdges recalculates each item's bounds after its text size changed, before
			// RepositionItems lays them out.
			UIListItemContainer[] listItemContainers = this.m_ChatScrollList.GetComponentsInChildren<UIListItemContainer>( true );
			
			for( int i=0; i<listItemContainers.Length; ++i )
			{
				listItemContainers[i].FindOuterEdges();
			}
			
			UIListItemContainer[] listNotificationItemContainers = ( null != this.m_NotifyScrollList ) ? this.m_NotifyScrollList.GetComponentsInChildren<UIListItemContainer>( true ) : new UIListItemContainer[0];
			
			for( int i=0; i<listNotificationItemContainers.Length; ++i )
			{
				listNotificationItemContainers[i].FindOuterEdges();
			}
			
			this.m_ChatScrollList.RepositionItems();
			if( null != this.m_NotifyScrollList )
			{
				this.m_NotifyScrollList.RepositionItems();
			}
		}
	}

	//-------------------------------------------------------------------------
	void OnNumInLobbyUpdated( ref int numIdle, ref int numQueued, ref int numInRooms, ref int numInMatches, ref int numInSolo )
	{
		// E.g. idle 3, queued 2, rooms 4, matches 5, solo 1 gives lobby 6, matches 9, total 15.
		string	totalInLobby = ( numIdle + numQueued + numInSolo ).ToString();
		string	totalInMatches = ( numInRooms + numInMatches ).ToString();
		string	total = ( numIdle + numQueued + numInRooms + numInMatches + numInSolo ).ToString();
		// numIdle of -1 turns every label into "?"; only numIdle is checked, and the per-category
		// labels below use the same test.
		if( -1 == numIdle )
		{
			totalInLobby = "?";
			totalInMatches = "?";
			total = "?";
		}
		if( null != this.m_PlayersInLobbyLabel )
		{
			this.m_PlayersInLobbyLabel.Text = ( totalInLobby.ToString() );
		}
		if( null != this.m_PlayersInMatchesLabel )
		{
			this.m_PlayersInMatchesLabel.Text = ( totalInMatches.ToString() );
		}
		if( null != this.m_PlayersTotalLabel )
		{
			this.m_PlayersTotalLabel.Text = ( total.ToString() );
		}
		if( null != this.m_PlayersIdleLabel )
		{
			this.m_PlayersIdleLabel.Text = ( ( -1 != numIdle ) ? numIdle.ToString() : "?" );
		}
		if( null != this.m_PlayersQueuedLabel )
		{
			this.m_PlayersQueuedLabel.Text = ( ( -1 != numIdle ) ? numQueued.ToString() : "?" );
		}
		if( null != this.m_PlayersInRoomsLabel )
		{
			this.m_PlayersInRoomsLabel.Text = ( ( -1 != numIdle ) ? numInRooms.ToString() : "?" );
		}
		if( null != this.m_PlayersSinglePlayerLabel )
		{
			this.m_PlayersSinglePlayerLabel.Text = ( ( -1 != numIdle ) ? numInSolo.ToString() : "?" );
		}
		if( null != this.m_PlayersMultiplayerLabel )
		{
			this.m_PlayersMultiplayerLabel.Text = ( ( -1 != numIdle ) ? numInMatches.ToString() : "?" );
		}
	}
	
	//-------------------------------------------------------------------------
	void OnJoinedRoom( ref bool joinedRoom )
	{
		if( joinedRoom )
		{
			// The language filter button is hidden while in a room and shown otherwise; it is not
			// null-checked.
			languageFilterButton.SetActive( false );
		}
		else
		{
			languageFilterButton.SetActive( true );
		}
	}
	
	//-------------------------------------------------------------------------
	void OnSetApiSettings( ref string host, ref Int64 endAccountID, ref string userToken, ref string lang )
	{
		// Only the account ID is kept; the other arguments go unused.
		this.localAccountID = endAccountID;
	}
	
	//-------------------------------------------------------------------------
	void OnLoadUserInfo()
	{
		// A zero-delay Invoke runs UpdateToggles later rather than inside this message.
		Invoke( "UpdateToggles", 0.0f );
	}
	
	//-------------------------------------------------------------------------
	void OnToggleIgnoreTeamInvites()
	{
		// Flips the setting, saves it, then refreshes both buttons from the saved values.
		GlobalSettings.ToggleIgnoreTeamInvites();
		GlobalSettings.Save();
		this.UpdateToggles();
	}
	
	//-------------------------------------------------------------------------
	void OnToggleProfanityFilter()
	{
		// Same flip, save and refresh as for team invites.
		GlobalSettings.ToggleProfanityFilterEnabled();
		GlobalSettings.Save();
		this.UpdateToggles();
	}
}
