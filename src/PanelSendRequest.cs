/*
 * Drives a two-list picker for sending a social request: friends appear in a source list, tapping
 * one moves it to a send list, and sending passes the chosen platform IDs and locales to
 * JavaScriptCommunicator. A "SetSendRequestType" message must come first, because it resets both
 * lists, fetches the request details and recent recipients, and then applies the filter. Each
 * friend is held in one RequestListEntry whose List field records which list shows it.
 * MoveEntryToList moves the items and keeps m_SendToIDList in step with the send list. The filter
 * radios, filter text, request type and blacklist together decide which entries the source list
 * shows.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using ENDGames.Localization;

/// <summary>
/// Panels send request.
/// This panel works with the sendrequest panels (from previous system) it has logic to send a popup to send a request to someone
/// e.g. Gifts, requests to friends, awards, etc... 
/// This is used with PromptTypeToMessageData, it uses the JavaScriptCommunicator.GetSocialRequest( ); function to get the details (For Facebook).
/// </summary>
public class PanelSendRequest : PanelUtility
{
    #region Fields

    /// <summary>
    /// Determine if we use the main menu manager to going back and to the previous panel.
    /// This is used to dismiss this panel.
    /// If set to it will go back to the previous panel. 
    /// </summary>
    public bool m_UseMainMenuManager = true;

    public UIScrollList m_SourceList;
    public UIScrollList m_SendList;

    public SendRequestItem m_SourceItemPrefab;
    public SendRequestItem m_SendItemPrefab;

    public SpriteText m_Prompt;
    public SpriteText m_Title;
    public SpriteText m_Message;
    public WebUIImage m_Image;

    public UIButton m_SendAllButton;
    public UIButton m_SendButton;
    public UIButton m_CloseButton;

    public UIPanelManager m_PanelManager;

    public UITextField m_FilterTextField;
    public SpriteText m_FilterTextFieldLabel;
    public UIRadioBtn m_FilterAll;
    public UIRadioBtn m_FilterGameFriends;

    /// <summary>
    /// Holds one entry per known friend and is kept across resets. GetRequestEntry matches and
    /// reuses entries instead of recreating them.
    /// </summary>
    protected List<RequestListEntry>  m_RequestEntries = 
        new List<RequestListEntry>();

    /// <summary>
    /// Maps platform user ID to locale for every entry currently in the send list. Its count
    /// enables the send button, and its contents are what gets sent.
    /// </summary>
    protected Dictionary<string, ENDGames.Localization.Locale>    m_SendToIDList = 
        new Dictionary<string, ENDGames.Localization.Locale>();

    protected int m_CurrentType          = 0;
    protected int m_PendingType          = 0;

    /// <summary>
    /// Parent for inactive items that are in neither scroll list; it is created in Awake under this
    /// panel.
    /// </summary>
    protected Transform                 m_UnassignedListItemHolder           = null;

    protected JavaScriptCommunicator.SocialRequest    m_Request            = null;
    /// <summary>
    /// Platform user IDs excluded from the source list, where null means no exclusion. It is filled
    /// from recent requests for the current option and extended after each send.
    /// </summary>
    protected List<string>              m_Blacklist          = null;

    #endregion Fields

    #region Methods

    public override void  Awake( )
    {
        base.Awake( );

       // Connect the delegates on the buttons
       if ( null != m_SendAllButton )
       {
           // The buttons call these methods by name, so renaming OnSendAll, OnSend, OnClose or the
           // filter handlers breaks the wiring.
           m_SendAllButton.scriptWithMethodToInvoke = this;
           m_SendAllButton.methodToInvoke           = "OnSendAll";
       }
       if ( null != m_SendButton )
       {
           m_SendButton.scriptWithMethodToInvoke = this;
           m_SendButton.methodToInvoke           = "OnSend";
       }
       if ( null != m_CloseButton )
       {
           m_CloseButton.scriptWithMethodToInvoke = this;
           m_CloseButton.methodToInvoke           = "OnClose";
       }

       // Update filter radio button delegates
       if ( null != m_FilterAll )
       {
           m_FilterAll.scriptWithMethodToInvoke = this;
           m_FilterAll.methodToInvoke = "OnFilterAll";
       }
       if ( null != m_FilterGameFriends )
       {
           m_FilterGameFriends.scriptWithMethodToInvoke = this;
           m_FilterGameFriends.methodToInvoke = "OnFilterGameFriends";
       }
       if ( null != m_FilterTextField )
       {
           m_FilterTextField.AddValueChangedDelegate( OnFilterTextChanged );
       }

       // Items that leave both lists are parked here inactive, so they are reused rather than
       // instantiated again.
       GameObject holderObject        = new GameObject( "Unassigned List Items" );
       m_UnassignedListItemHolder     = holderObject.transform;
       m_UnassignedListItemHolder.parent = transform;

       if ( null != m_SourceList )
       {
           // With no prefab items the lists start empty and are filled only through
           // MoveEntryToList.
           m_SourceList.prefabItems = new PrefabListItem[ 0 ];
           m_SourceList.ClearList( true );
       }

       if ( null != m_SendList )
       {
           m_SendList.prefabItems = new PrefabListItem[ 0 ];
           m_SendList.ClearList( true );
       }
    }

    /// <summary>
    /// This is the way how to enable the event. 
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();
        // Listeners are added here and removed in OnDisable, so type and target messages reach the
        // panel only while it is enabled.
        Messenger< int >.AddListener( gameObject, "SetSendRequestType", OnSetSendRequestType );
        Messenger< string >.AddListener(gameObject, "SetSendRequestTarget", OnSetSendRequestTarget);
    }

    /// <summary>
    /// This is the way how to disable the event. 
    /// </summary>
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger< int >.RemoveListener( gameObject, "SetSendRequestType", OnSetSendRequestType );
        Messenger< string >.RemoveListener(gameObject, "SetSendRequestTarget", OnSetSendRequestTarget);
    }

    /// <summary>
    /// Receives notification that a request type is being set. 
    /// This function should be the first function called when initializing this object, 
    /// so that subsequent calls can use the same valid request.
    /// </summary>
    /// <param name="type">Request type</param>
    void OnSetSendRequestType( ref int type )
    {
        m_CurrentType           = type;

        // Reset must run first because it sets m_Blacklist to null. The blacklist for the new type
        // is loaded afterwards and applied by RecheckFilter at the end.
        Reset();

        m_Request               = JavaScriptCommunicator.GetSocialRequest( type );
        // requestLists is filled by reference only if a listener sets it; if it stays null, no
        // blacklist is applied.
        long accountID = -1;
        QuavaVoAPIModels.UserRecentRequests requestLists = null;
        Messenger<long, QuavaVoAPIModels.UserRecentRequests>.BroadcastToAllListeners("DrameLor:GetUserRecentRequests", 
            ref accountID, ref requestLists);

        // Recent recipients are keyed by the option ID as a string, so option 12 uses key "12".
        if (m_Request != null && requestLists != null && requestLists.ContainsKey(m_Request.OptionID.ToString()))
        {
            m_Blacklist = new List<string>(requestLists[m_Request.OptionID.ToString()]);
        }

        // With no request for this type, the prompt, title, message and image keep whatever they
        // showed before.
        if ( m_Request != null )
        {
            if ( null != m_Prompt )
            {
                m_Prompt.Text = m_Request.prompt;
            }
            if ( null != m_Title )
            {
                m_Title.Text  = m_Request.title;
            }
            if ( null != m_Message )
            {
                m_Message.Text = m_Request.message;
            }
            if ( null != m_Image )
            {
                m_Image.LoadImage(m_Request.image);
            }

        }

        // Removes newly blacklisted entries from the source list, which Reset filled before the
        // blacklist was known.
        RecheckFilter();
    }

	/// <summary>
    /// Function for telling SendRequestPanel to select a particular friend.
    /// </summary>
    /// <param name="targetID">Platform user ID of the friend</param>
    void OnSetSendRequestTarget( ref string targetID )
    {
		// Traverse list of all social contacts.
		foreach ( RequestListEntry entry in m_RequestEntries ) 
        {
	        // Compare user account ID to requested friend ID.
	        if ( entry.Record.PlatformUserID == targetID && PassesCurrentFilter( entry ))
	        {
		        //Select/ Add it to the send list.
				MoveEntryToList( entry, m_SendList );
				
                // Update the send button's visibility status.
				UpdateSendAllButtonVisibility();

                // After the friend is found and selected, break the loop.
				break;
		    }
        }
    }

    /// <summary>
    /// Clears the filter text, selects the all-friends radio and drops the blacklist before
    /// refreshing friends, so every entry is tested against a fresh filter. Passing entries go to
    /// the source list, and all others go back to the holder, which empties the send list.
    /// </summary>
    private void Reset()
    {
        m_FilterTextField.Text = string.Empty;
        m_FilterAll.Value = true;
        m_Blacklist = null;

        UpdateFriends();
        foreach (RequestListEntry entry in m_RequestEntries)
        {
            if (PassesCurrentFilter(entry))
            {
                MoveEntryToList(entry, m_SourceList);
            }
            else
            {
                MoveEntryToList(entry, null);
            }
        }

        m_SendToIDList.Clear();
        UpdateSendAllButtonVisibility();
    }

    /// <summary>
    /// Update the Friends in the list
    /// </summary>
    private void UpdateFriends()
    {
        // Friend data comes from a broadcast whose null slot a listener fills by reference; if
        // there is no answer, nothing changes.
        FriendsManager.AllFriendInfo list = null;
        Messenger< FriendsManager.AllFriendInfo >.BroadcastToAllListeners("GetAllFriendInfo", ref list);
        if (list == null)
        {
            return;
        }

        // Index follows the enumeration order of the friend collection and is reassigned on every
        // call. Both lists sort by it through AddItemToScrollListInOrder.
        int i = 0;
        foreach (KeyValuePair<string, FriendsManager.FriendInfo> pair in list.List)
        {
            RequestListEntry entry;
            // A known friend keeps its existing items and stays in whichever list holds it. Only
            // its record, index and displayed data are refreshed.
            if (GetRequestEntry(pair.Value.Record, out entry ))
            {
                entry.Index                         = ( i++ );
                entry.Record                        = pair.Value.Record;
                entry.SourceItem.Index              = entry.Index;
                entry.SourceItem.SetFromFriendRecord( pair.Value.Record );
                entry.SendItem.Index                = entry.Index;
                entry.SendItem.SetFromFriendRecord( pair.Value.Record );
            }
            else
            {
                entry            = new RequestListEntry();
                entry.Record     = pair.Value.Record;
                entry.Index      = ( i++ );

                // A new friend gets one item per list, both created inactive under the holder,
                // with button delegates that route back to this panel.
                entry.SourceItem = Instantiate(m_SourceItemPrefab) as SendRequestItem;
                entry.SourceItem.transform.parent = m_UnassignedListItemHolder;
                entry.SourceItem.SetFromFriendRecord( pair.Value.Record );
                entry.SourceItem.Index = entry.Index;
                entry.SourceItem.gameObject.SetActive( false );
                entry.SourceItem.SetListButtonDelegate( OnSourceItemButton );

                entry.SendItem   = Instantiate(m_SendItemPrefab) as SendRequestItem;
                entry.SendItem.transform.parent = m_UnassignedListItemHolder;
                entry.SendItem.SetFromFriendRecord( pair.Value.Record );
                entry.SendItem.Index = entry.Index;
                entry.SendItem.gameObject.SetActive( false );
                entry.SendItem.SetListButtonDelegate( OnSendItemButton );
                m_RequestEntries.Add( entry );

                // A new entry goes straight to the source list only if it passes the filter;
                // otherwise List stays null and it remains hidden.
                if ( PassesCurrentFilter( entry ))
                {
                    MoveEntryToList( entry, m_SourceList );
                }
            }
        }
        UpdateSendAllButtonVisibility();
    }

    /// <summary>
    /// Matches when the stored EndAccountID is not -1 and equal, or when either stored platform
    /// user ID is non-empty and equal; the first match wins. For example, a stored record with
    /// EndAccountID -1 and PlatformUserID "p1" matches any incoming record whose PlatformUserID is
    /// "p1".
    /// </summary>
    private bool    GetRequestEntry( QuavaVoAPIModels.FriendRecord record, out RequestListEntry entry )
    {
        foreach( RequestListEntry listEntry in m_RequestEntries )
        {
            if (( listEntry.Record.EndAccountID != -1 && 
                listEntry.Record.EndAccountID == record.EndAccountID ) ||
                ( ! string.IsNullOrEmpty(listEntry.Record.PlatformUserID) &&
                listEntry.Record.PlatformUserID == record.PlatformUserID ) ||
                ( ! string.IsNullOrEmpty( listEntry.Record.PlatformUserID2 ) &&
                listEntry.Record.PlatformUserID2 == record.PlatformUserID2 ))
            {
                entry = listEntry;
                return true;
            }
        }

        entry = null;
        return false;
    }

    /// <summary>
    /// A target of null means hidden. The method detaches the item shown in the old list and drops
    /// the entry's ID from the recipient map. It then shows the matching item in the new list and,
    /// for the send list only, records the ID with its locale.
    /// </summary>
    private void    MoveEntryToList( RequestListEntry entry, UIScrollList list )
    {
        // Moving an entry to the list it is already in does nothing, so its item is not removed
        // and reinserted.
        if ( entry.List == list )
        {
            return;
        }

        if ( null != entry.List )
        {
            if ( entry.List == m_SourceList )
            {
                entry.List.RemoveItem( entry.SourceItem.GetComponent( typeof( IUIListObject ) ) as IUIListObject, false );
                entry.SourceItem.gameObject.SetActive( false );
                entry.SourceItem.transform.parent = m_UnassignedListItemHolder;
            }
            else if ( entry.List == m_SendList )
            {
                entry.List.RemoveItem( entry.SendItem.GetComponent( typeof( IUIListObject ) ) as IUIListObject, false );
                entry.SendItem.gameObject.SetActive( false );
                entry.SendItem.transform.parent = m_UnassignedListItemHolder;
            }
        }
        if ( null != entry.Record.PlatformUserID ) m_SendToIDList.Remove( entry.Record.PlatformUserID );

        entry.List = list;

        if ( entry.List == m_SourceList )
        {
            // The item leaves the holder and is activated before the scroll list adds it in index
            // order.
            entry.SourceItem.transform.parent = null;
            entry.SourceItem.gameObject.SetActive( true );
            AddItemToScrollListInOrder( entry.SourceItem.gameObject, entry.Index, list );
        }
        else if ( entry.List == m_SendList )
        {
            entry.SendItem.transform.parent = null;
            entry.SendItem.gameObject.SetActive( true );
            AddItemToScrollListInOrder( entry.SendItem.gameObject, entry.Index, list );
            m_SendToIDList.Add( entry.Record.PlatformUserID,
                LocalizationManager.GetLocaleFromString( entry.Record.Locale ));
        }
    }

    /// <summary>
    /// Inserts before the first existing item with a larger Index, or appends if there is none,
    /// keeping the list sorted. For example, with indices 0, 2, 5, position 3 inserts at slot 2
    /// before 5, and position 7 appends. Slots that are not containers or lack a SendRequestItem
    /// are skipped.
    /// </summary>
    private void    AddItemToScrollListInOrder( GameObject item, int position, UIScrollList list )
    {
        bool added = false;
        for ( int i = 0; i < list.Count; i++ )
        {
            UIListItemContainer container = list.GetItem( i ) as UIListItemContainer;
            if( null == container )
            {
                continue;
            }
            SendRequestItem entry = container.GetComponent<SendRequestItem>( );
            if( null == entry )
            {
                continue;
            }
            if ( position < entry.Index )
            {
                list.InsertItem(item.GetComponent(typeof(IUIListObject)) as IUIListObject, i );
                added = true;
                break;
            }
        }

        if ( ! added )
        {
            list.AddItem( item );
        }
    }

    /// <summary>
    /// An entry passes only if every check holds. The game-friends radio, when set, requires an app
    /// user. Non-empty filter text must appear in the name ignoring case, so "an" matches "Dana".
    /// Friend invites exclude app users, and blacklisted platform IDs are excluded.
    /// </summary>
    private bool    PassesCurrentFilter( RequestListEntry entry )
    {
        // Get only game friends parameter
        if ( null != m_FilterGameFriends && m_FilterGameFriends.Value && ! entry.Record.IsAppUser )
        {
            return false;
        }

        if ( null != m_FilterTextField )
        {
            if ( ! string.IsNullOrEmpty( m_FilterTextField.Text ))
            {
                // Get only friends whose name contains the specified text
                if ( ! SendRequestItem.GetName( entry.Record ).ToLower().Contains( m_FilterTextField.Text.ToLower() ))
                {
                    return false;
                }
            }
        }

        if( m_CurrentType == (int)Constants.Requests.FriendInvite && entry.Record.IsAppUser )
        {
            return false;
        }

        if ( (object) m_Blacklist != null && m_Blacklist.Contains(entry.Record.PlatformUserID))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Moves entries only between the source list and hidden. Entries already in the send list stay
    /// there even if they no longer pass.
    /// </summary>
    private void    RecheckFilter()
    {
        bool changedList = false;
        foreach( RequestListEntry entry in m_RequestEntries )
        {
            if  ( entry.List == m_SourceList && ! PassesCurrentFilter( entry ))
            {
                MoveEntryToList( entry, null );
                changedList = true;
            }
            else if ( null == entry.List && PassesCurrentFilter( entry ))
            {
                MoveEntryToList( entry, m_SourceList );
                changedList = true;
            }
        }

        if ( changedList )
        {
            UpdateSendAllButtonVisibility();
        }
    }

    /// <summary>
    /// The send-all button is hidden on every call, and the send button is enabled only while at
    /// least one recipient is chosen.
    /// </summary>
    private void    UpdateSendAllButtonVisibility( )
    {
        bool sendToNoone = ( m_SendToIDList.Count == 0 );

        if ( null != m_SendAllButton )
        {
            m_SendAllButton.Hide( true );
        }
        if ( null != m_SendButton )
        {
            m_SendButton.controlIsEnabled = ! sendToNoone;
        }
    }

    private void    OnSelectAll( )
    {
        foreach ( RequestListEntry entry in m_RequestEntries )
        {
            if ( PassesCurrentFilter( entry ))
            {
                MoveEntryToList( entry, m_SendList );
            }
        }
    }

    /// <summary>
    /// Moves every entry that passes the filter to the send list, then sends and closes.
    /// </summary>
    private void    OnSendAll( )
    {
        OnSelectAll( );
        OnSend( );
    }

    /// <summary>
    /// Sends to every recipient and adds them to the blacklist without duplicates. It then
    /// broadcasts the whole blacklist with the option ID as a string. The panel closes even when
    /// nothing was chosen.
    /// </summary>
    private void    OnSend( )
    {
        if ( m_SendToIDList.Count > 0 )
        {
            JavaScriptCommunicator.SendRequest( m_Request, m_SendToIDList, EndGamesAPI.SocialRequestSource.MFS );

            if ((object) m_Blacklist == null)
            {
                m_Blacklist = new List<string>();
            }

            foreach (string platformUserId in m_SendToIDList.Keys)
            {
                if (!m_Blacklist.Contains(platformUserId))
                {
                    m_Blacklist.Add(platformUserId);
                }
            }

            if (m_Request != null)
            {
                long accountID = -1;
                string optionId = m_Request.OptionID.ToString();
                string[] blacklist = m_Blacklist.ToArray();
                Messenger<long, string, string[]>.BroadcastToAllListeners("DrameLor:SetUserRecentRequests", 
                    ref accountID, ref optionId, ref blacklist);
            }

            // The recipients are cleared, but their items stay in the send list until the next
            // Reset.
            m_SendToIDList.Clear();
        }
        OnClose( );
    }

    /// <summary>
    /// In main-menu mode it closes by broadcasting Menu.None. Otherwise, with a panel manager that
    /// has a current panel, it dismisses only if that panel's name matches this one ignoring case;
    /// with no manager or no current panel, it dismisses this panel directly. Without m_MyUIPanel,
    /// that non-menu path does nothing.
    /// </summary>
    private void OnClose()
    {
        if (m_UseMainMenuManager)
        {
            MainMenuManager.Menu menu_id = MainMenuManager.Menu.None;
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu_id);
        }
        else
        {
            if (null == m_MyUIPanel)
            {
                return;
            }
            else
            {
                if (null != m_PanelManager && null != m_PanelManager.CurrentPanel)
                {
                    // Only go back to the previous panel if this is the current panel
                    // this choice is unique on dismissing this panel to the previous menu.
                    if (string.Equals(m_PanelManager.CurrentPanel.name, m_MyUIPanel.name, System.StringComparison.CurrentCultureIgnoreCase))
                    {
                        m_PanelManager.Dismiss();
                    }
                }
                else
                {
                    m_MyUIPanel.Dismiss();
                }
            }
        }
    }

    // Update Filter Radio Button
    private void    OnFilterAll()
    {
        RecheckFilter( );
    }
    private void    OnFilterGameFriends()
    {
        RecheckFilter( );
    }
    /// <summary>
    /// The label hides while the field has text and shows again once the field is emptied; the
    /// filter then reruns on each change.
    /// </summary>
    private void OnFilterTextChanged( IUIObject obj )
    {
        if ( null != m_FilterTextField && obj == m_FilterTextField )
        {
            if ( null != m_FilterTextFieldLabel )
            {
                m_FilterTextFieldLabel.Hide( ! string.IsNullOrEmpty( m_FilterTextField.Text ));
            }
            RecheckFilter( );
        }
    }

    /// <summary>
    /// Tapping a source item moves its entry to the send list; OnSendItemButton does the reverse.
    /// </summary>
    private void OnSourceItemButton( SendRequestItem item )
    {
        foreach( RequestListEntry entry in m_RequestEntries )
        {
            if ( entry.SourceItem == item )
            {
                MoveEntryToList( entry, m_SendList );
                UpdateSendAllButtonVisibility();
                break;
            }
        }
    }

    private void OnSendItemButton( SendRequestItem item )
    {
        foreach( RequestListEntry entry in m_RequestEntries )
        {
            if ( entry.SendItem == item )
            {
                MoveEntryToList( entry, m_SourceList );
                UpdateSendAllButtonVisibility();
                break;
            }
        }
    }

    #endregion Methods

    #region Members: Sub-Classes

    /// <summary>
    /// Holds one friend's record and both of its items. List is the scroll list currently showing
    /// it, or null when hidden, and Index is its sort position.
    /// </summary>
    protected class RequestListEntry
    {
        public QuavaVoAPIModels.FriendRecord   Record      = null;
        public SendRequestItem                  SourceItem  = null;
        public SendRequestItem                  SendItem    = null;

        public UIScrollList                     List        = null;
        public int                              Index       = 0;
    }

    #endregion Members: Sub-Classes

}
