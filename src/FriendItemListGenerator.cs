/*
 * Builds and refreshes a scrolling list of FriendItem rows from the friend data that a Messenger
 * listener returns for "GetAllFriendInfo". Rows are kept in _CachedFriendsList and reused on each
 * rebuild, while rows of friends who have left the data are destroyed. Each rebuild hides every
 * cached row, then re-adds only those that pass the teammate, empty-list and handle filters,
 * sorted by FriendListSortComparer and capped at _MaxFriendsInList. Listeners are registered in
 * OnEnable and removed in OnDisable. The same component keeps a text field and add button in step
 * and sends party invites when rows are clicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FriendItemListGenerator : MonoBehaviour
{
	public UIScrollList _ScrollList;
	public FriendItem _FriendItemPrefab;
	public GameObject _AddFriendItemPrefab;

	/// <summary>
	/// When set, the generator takes over each row's name text and writes the handle with a status
	/// suffix and colour from the fields below.
	/// </summary>
	public bool _OverrideNameText = false;

	public Color _OnlineColor = Color.green;
	public Color _OfflineColor = new Color( 0.25f, 0.25f, 0.25f, 1 );
	public Color _BusyColor = new Color( 0, 0.3f, 0.51f, 1 );

	public bool _ShowTeammates = true;
	
	public UITextField _TextField;
	public bool _TextFieldIsUserEditable = false;
	public UIButton _AddButton;
	public Color _DisabledAddButtonColor = new Color( 0.25f, 0.25f, 0.25f, 1 );
	public Color _DisabledAddTextColor = new Color( 0.25f, 0.25f, 0.25f, 1 );
	protected Color _EnabledAddButtonColor;
	protected SpriteText _TextAdd;
	protected Color _EnabledAddTextColor;

	public bool _SendInviteWhenClicked = false;
	public bool _CloseOnInvite = false;
	public UIPanel _MyPanel = null;
	
	protected bool _PanelVisible = false;

	public int _MaxFriendsInList = 50;

	protected string _HandleFilter = string.Empty;

	/// <summary>
	/// Cache entry for one friend. Added marks that the row was put into the scroll list during the
	/// current rebuild. Text is set only when _OverrideNameText is on.
	/// </summary>
	public class FriendInfo
	{
		public FriendsManager.FriendInfo Info;
		public bool Added;

		public IUIListObject ListObj;
		public SpriteText Text;
	}

	/// <summary>
	/// Keyed the same way as the friend data's list. OnFriendItemInviteStatusUpdate looks entries
	/// up by PlatformUserID, so it finds them only when the keys are those IDs.
	/// </summary>
	protected Dictionary< string, FriendInfo > _CachedFriendsList = new Dictionary< string, FriendInfo >();
	
	/// <summary>
	/// Filled by FriendSelect and returned to "GetPartyInviteRequestID" requests. It stays 0 until
	/// a row is selected.
	/// </summary>
	protected long _SelectedPlayerID;

	/// <summary>
	/// Guards against registering or removing the listeners twice for one enable or disable.
	/// </summary>
	protected bool _Enabled;

	protected GameObject _AddFriendItemInstance;

	protected bool _ListShouldBeEmpty;

	private void Awake()
	{
		if( null != _TextField )
		{
			_TextField.AddValueChangedDelegate( TextFieldChangedDelegate );
		}
		if( null != _AddButton )
		{
			// Captures the editor-set colours so SetAddButtonEnabled can restore them after
			// greying the button.
			_EnabledAddButtonColor = _AddButton.Color;
			_TextAdd = _AddButton.GetComponentInChildren< SpriteText >();
			if( null != _TextAdd )
			{
				_EnabledAddTextColor = _TextAdd.Color;
			}
		}
	}

	private void OnEnable()
	{
		if( !_Enabled )
		{
			_Enabled = true;
			Messenger< long[] >.AddListener( gameObject, "FriendStatusUpdate", OnFriendStatusUpdate );
			Messenger< long >.AddListener( gameObject, "GetPartyInviteRequestID", OnGetPartyInviteRequestID );
			Messenger< bool >.AddListener( gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange );
			Messenger< long >.AddListener( gameObject, "RequestInviteToParty", OnRequestInviteToParty );
			Messenger< long >.AddListener( gameObject, "OnRemoveFriend", OnRemoveFriend );
		}
	}

	private void OnDisable()
	{
		if( _Enabled )
		{
			_Enabled = false;
			Messenger< long[] >.RemoveListener( gameObject, "FriendStatusUpdate", OnFriendStatusUpdate );
			Messenger< long >.RemoveListener( gameObject, "GetPartyInviteRequestID", OnGetPartyInviteRequestID );
			Messenger< bool >.RemoveListener( gameObject, "MessageBoxPanelChange", OnMessageBoxPanelChange );
			Messenger< long >.RemoveListener( gameObject, "RequestInviteToParty", OnRequestInviteToParty );
			Messenger< long >.RemoveListener( gameObject, "OnRemoveFriend", OnRemoveFriend );
		}
	}

	private void Start()
	{
		// Empties the scroll list's prefab items so that only rows added by this generator appear.
		_ScrollList.prefabItems = new PrefabListItem[ 0 ];
        _ScrollList.ScrollPosition = 0;

		PopulateFriendsList();
	}

	private void OnFriendStatusUpdate( ref long[] friendIDs )
	{
		PopulateFriendsList();
	}

	public void SetListEmptyState( bool empty )
	{
		// Rebuilds only when the state actually changes.
		if( _ListShouldBeEmpty != empty )
		{
			_ListShouldBeEmpty = empty;
			PopulateFriendsList();
		}
	}

	private void PopulateFriendsList()
	{
		FriendsManager.AllFriendInfo allFriends = null;
		// The listener answers through the ref argument. With no answer, the current list stays as
		// it is.
		Messenger<FriendsManager.AllFriendInfo>.BroadcastToAllListeners("GetAllFriendInfo", ref allFriends);

		if( null == allFriends )
		{
			return;
		}

		// Raised here and lowered at the end. No return comes between them, so the loading count
		// stays balanced.
		QuavaVoStartup.IncrementLoadingCount();

		// Saved so the rebuild does not jump the view back to the top.
		float curScroll = _ScrollList.ScrollPosition;

		_ScrollList.ClearList( false );

		// Get the set of friends in the cache that are no longer on the list
		List< string > toBeRemoved = new List< string >();
		// IDs to drop are gathered first because the dictionary cannot be changed while its keys
		// are being enumerated.
		foreach( string id in _CachedFriendsList.Keys )
		{
			if( !allFriends.List.ContainsKey( id ) )
			{
				toBeRemoved.Add( id );
			}
		}

		// Remove the friends no longer on the list from the cached set
		foreach( string id in toBeRemoved )
		{
			FriendInfo info = null;
			if( _CachedFriendsList.TryGetValue( id, out info ) )
			{
				if( null != info.ListObj )
				{
					Destroy( ( ( IUIObject )info.ListObj ).gameObject );
					info.ListObj = null;
				}
				_CachedFriendsList.Remove( id );
			}
		}

		// Add the missing friends from the list as they don't exist in the cache
		foreach( KeyValuePair< string, FriendsManager.FriendInfo > kvp in allFriends.List )
		{
			// Only app users are cached and shown. Entries that are already cached keep the info
			// object they were created with.
			if( kvp.Value.Record.IsAppUser && !_CachedFriendsList.ContainsKey( kvp.Key ) )
			{
				FriendInfo info = new FriendInfo();
				info.Info = kvp.Value;
				info.Added = false;
				info.ListObj = null;
				info.Text = null;
				_CachedFriendsList.Add( kvp.Key, info );
			}
		}

		// Build an array list, so we can sort the cached friends
		ArrayList sortedFriends = new ArrayList();

		foreach( FriendInfo info in _CachedFriendsList.Values )
		{
			// Every cached row is hidden and marked not added, so only the rows that pass the
			// filter below come back.
			info.Added = false;
			if( null != info.ListObj )
			{
				( ( IUIObject )info.ListObj ).gameObject.SetActive( false );
			}
			if( ( _ShowTeammates || !info.Info.OnTeam ) && PassesCurrentFilter( info ) && !info.Info.NeedsStatus )
			{
				sortedFriends.Add( info );
			}
		}

		FriendListSortComparer comparer = new FriendListSortComparer();
		sortedFriends.Sort( comparer );

		// re-add existing cached list items and create new list items for the new additions
		int numAdd = 0;
		foreach( FriendInfo info in sortedFriends )
		{
			AddFriendToList( info );
			// Counted after adding, so the default of 50 shows exactly 50 rows. A value of 0 or
			// below means no cap.
			if( _MaxFriendsInList > 0 && ++numAdd >= _MaxFriendsInList )
			{
				break;
			}
		}

		// The add-friend row is created once and kept, and it is never created on the standalone
		// client.
		if( null != _AddFriendItemPrefab && null == _AddFriendItemInstance && !PlatformExtraInfo.IsStandaloneClient() )
		{
			_AddFriendItemInstance = Instantiate( _AddFriendItemPrefab ) as GameObject;
		}

		if( null != _AddFriendItemInstance )
		{
			// Added after the friend rows, so it always sits at the end of the list.
			_ScrollList.AddItem( _AddFriendItemInstance );
		}

		_ScrollList.ScrollPosition = curScroll;

		QuavaVoStartup.DecrementLoadingCount();
	}

	private void AddFriendToList( FriendInfo info )
	{
		if( null == _FriendItemPrefab )
		{
			return;
		}

		// A row object is made only once per cached friend. The invite callbacks are hooked up
		// only at that moment, so _SendInviteWhenClicked must be set before the first rebuild.
		if( null == info.ListObj )
		{
			GameObject go = Instantiate( _FriendItemPrefab.gameObject ) as GameObject;
			info.ListObj = ( IUIListObject )go.GetComponent( typeof( IUIListObject ) );

			if( _SendInviteWhenClicked )
			{
				FriendItem item = ( ( IUIObject )info.ListObj ).gameObject.GetComponent< FriendItem >();
				item.SetCallback( OnFriendItemClicked );
				item.SetInviteStatusCallback( OnFriendItemInviteStatusUpdate );
			}
		}

		if( !info.Added && null != info.ListObj )
		{
			( ( IUIObject )info.ListObj ).gameObject.SetActive( true );
			_ScrollList.AddItem( info.ListObj );

			Vector3 pos = ( ( IUIObject )info.ListObj ).transform.localPosition;
			// Zeroes the offset across the scroll direction so rows line up: x for a vertical list
			// and y for a horizontal one.
			if( _ScrollList.orientation == UIScrollList.ORIENTATION.VERTICAL )
			{
				pos.x = 0;
			}
			else if( _ScrollList.orientation == UIScrollList.ORIENTATION.HORIZONTAL )
			{
				pos.y = 0;
			}
			( ( IUIObject )info.ListObj ).transform.localPosition = pos;

			FriendItem item = ( ( IUIObject )info.ListObj ).gameObject.GetComponent< FriendItem >();
			item.SetFromFriendInfo( info.Info );

			if( _OverrideNameText && info.Text != item.m_FriendName )
			{
				info.Text = item.m_FriendName;
			}

			info.Added = true;
		}

		// Runs even for rows already added and does nothing when Text is null, which is whenever
		// _OverrideNameText is off.
		SetDefaultHandleText( info.Text, info.Info );
	}

	private void SetDefaultHandleText( SpriteText Text, FriendsManager.FriendInfo Info )
	{
		if( null != Text )
		{
			// Falls back to the first name when there is no handle. For example, an online friend
			// who cannot be invited, with handle "Kai", shows "Kai (Busy)" in _BusyColor, while an
			// offline one shows "Kai (Offline)".
			string handle = ( !string.IsNullOrEmpty( Info.Record.Handle ) ? Info.Record.Handle : Info.Record.FirstName );
			string nameStr = handle + ( Info.Online ? !Info.CanBeInvited ? " (Busy)" : string.Empty : " (Offline)" );
			Color colStr = Info.Online ? !Info.CanBeInvited ? _BusyColor : _OnlineColor : _OfflineColor;

			if( Text.Text != nameStr )
			{
				Text.Text = nameStr;
			}
			if( Text.Color != colStr )
			{
				Text.Color = colStr;
			}
		}
	}

	private void FriendSelect()
	{
		if( null == _ScrollList.LastClickedControl || null == _ScrollList.LastClickedControl.Container )
		{
			return;
		}

		IUIContainer container = _ScrollList.LastClickedControl.Container;

		foreach( KeyValuePair< string, FriendInfo > kvp in _CachedFriendsList )
		{
			FriendInfo info = kvp.Value;
			// Matches the clicked control's container to a cached row. Only invitable friends can
			// be selected.
			if( null != info.ListObj && container == info.ListObj && info.Info.CanBeInvited )
			{
				if( null != _TextField && _TextField.Text != info.Info.Record.Handle )
				{
					_TextField.Text = info.Info.Record.Handle;
				}
				_SelectedPlayerID = kvp.Value.Info.Record.EndAccountID;
				break;
			}
		}
	}
	
	private void OnGetPartyInviteRequestID( ref long playerID )
	{
		// Answers the request through the ref parameter.
		playerID = _SelectedPlayerID;
	}
	
	private void OnMessageBoxPanelChange( ref bool bringIn )
	{
		_PanelVisible = bringIn;
		if( _PanelVisible )
		{
			// When the panel comes in, a refresh is requested and the field is cleared. The add
			// button stays off until text is typed, because both branches disable it.
			Messenger.BroadcastToAllListeners( "RequestFriendRefresh" );

			if( null != _TextField )
			{
				_TextField.Text = string.Empty;
				_TextField.controlIsEnabled = _TextFieldIsUserEditable;
				if( _TextFieldIsUserEditable )
				{
					UIManager.instance.FocusObject = _TextField;
				}
			}
			
			SetAddButtonEnabled( false );
		}
		else
		{
			if( null != _TextField )
			{
				_TextField.controlIsEnabled = false;
			}
			SetAddButtonEnabled( false );
		}
	}

	private void OnRequestInviteToParty( ref long invitee )
	{
		if( null != _TextField )
		{
			_TextField.Text = string.Empty;
		}
		
		SetAddButtonEnabled( false );
	}
	
	private void TextFieldChangedDelegate( IUIObject obj )
	{
		if( null != _AddButton )
		{
			// The add button is enabled exactly when the field holds at least one character.
			bool enable = _TextField.Text.Length > 0;
			SetAddButtonEnabled( enable );
		}
	}

	private void SetAddButtonEnabled( bool enable )
	{
		// Skips the work when the state is unchanged. Enabling restores the colours captured in
		// Awake.
		if( null != _AddButton && _AddButton.controlIsEnabled != enable )
		{
			_AddButton.controlIsEnabled = enable;
			_AddButton.Color = enable ? _EnabledAddButtonColor : _DisabledAddButtonColor;
			if( null != _TextAdd )
			{
				_TextAdd.Color = enable ? _EnabledAddTextColor : _DisabledAddTextColor;
			}
		}
	}

	private void OnFriendItemClicked( FriendItem item, FriendsManager.FriendInfo info )
	{
		// Uses the same test as the row's own callback button: online, invitable and not on the
		// team.
		if( info.Online && info.CanBeInvited && !info.OnTeam )
		{        
			Messenger< long >.BroadcastToAllListeners( "RequestInviteToParty", ref info.Record.EndAccountID );
			// Marking the row invited makes it call OnFriendItemInviteStatusUpdate back through
			// its status delegate.
			item.SetInviteStatus( true );
	
			if( _CloseOnInvite && null != _MyPanel )
			{
				_MyPanel.Dismiss();
			}
		}
	}
	
	private void OnFriendItemInviteStatusUpdate( FriendItem item, FriendsManager.FriendInfo info )
	{
		FriendInfo friendInfo;
		if( _CachedFriendsList.TryGetValue( info.Record.PlatformUserID, out friendInfo ) )
		{
			if( null != friendInfo.Text )
			{
				// The "(Invited)" label in busy colour holds for the row's invite window. After
				// that, the default handle text returns.
				if( item.GetInviteStatus() )
				{
					friendInfo.Text.Text = info.Record.Handle + " (Invited)";
					friendInfo.Text.SetColor( _BusyColor );
				}
				else
				{
					SetDefaultHandleText( friendInfo.Text, friendInfo.Info );
				}
			}
		}
	}

	private bool PassesCurrentFilter( FriendInfo fInfo )
	{
		if( _ListShouldBeEmpty )
		{
			return false;
		}

		// The filter is stored in lower case by SetFilter and matched as a substring of the
		// lower-cased handle. For example, "Dra" becomes "dra" and matches the handle "SkyDrake".
		if( !string.IsNullOrEmpty( _HandleFilter ) && !fInfo.Info.Record.Handle.ToLower().Contains( _HandleFilter ) )
		{
			return false;
		}

		return true;
	}

	public void SetFilter( string filter )
	{
		_HandleFilter = filter.ToLower();

		PopulateFriendsList();
	}

	private void OnRemoveFriend( ref long endIDToRemove )
	{
	}
}
