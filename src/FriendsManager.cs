/*
 * Keeps a cache of the player's friends keyed by PlatformUserID, together with their online,
 * invite and team state, and tells the rest of the game about changes. All input arrives through
 * Messenger listeners that are registered in OnEnable and removed in OnDisable. Some handlers
 * return a reply by writing into their ref arguments. A new friend list replaces the cache and
 * triggers RefreshFriendsList, which requests lobby status for app users that are due a check.
 * Status replies arrive in OnLobbyPlayerStatus, which records them and broadcasts
 * "FriendStatusUpdate" with the affected account IDs. UpdateAllStatus repeats the status polling
 * on a timer.
 */
using UnityEngine;
using System.Collections.Generic;
using static QuavaVoAPIModels;

public class FriendsManager : MonoBehaviour { 
    
    /// <summary>
    /// Per-friend state. Online and CanBeInvited hold the last lobby status received, and
    /// LastChecked is the Time.time of the last status request or reply. When NeedsStatus is set,
    /// the next reply is broadcast even if nothing in it changed.
    /// </summary>
    [System.Serializable]
    public class FriendInfo
    {
        public bool Online;
        public bool CanBeInvited;
        public float LastChecked;
        public bool NeedsStatus;
        public bool OnTeam;
        public FriendRecord Record;
    }

    public class AllFriendInfo
    {
        /// <summary>
        /// Refers to the live cache dictionary, not a copy, so callers see later changes and can
        /// modify it.
        /// </summary>
        public Dictionary<string, FriendInfo> List;
    }

    /// <summary>
    /// Minimum number of seconds between status requests for one friend. Plus one, it is also the
    /// polling interval (10 s).
    /// </summary>
    protected float _FriendStatusSpazTimer = 9.0f;
    /// <summary>
    /// Minimum number of seconds between platform GetFriends calls.
    /// </summary>
    protected float _FriendListSpazTimer = 10.0f;
    /// <summary>
    /// A value of 0 means no request has been made yet, which lets the first request through.
    /// </summary>
    protected float _LastFriendRequest;

    /// <summary>
    /// Locales already seen among friends, so the options for each locale are requested only once.
    /// </summary>
    protected List<ENDGames.Localization.Locale> _FriendLocales = new List<ENDGames.Localization.Locale>();
    protected Dictionary<string, FriendInfo> _CachedFriendsList = new Dictionary<string, FriendInfo>();
    /// <summary>
    /// Reverse lookup from account ID to the cache key. The shown code only adds to it and never
    /// removes anything.
    /// </summary>
    protected Dictionary<long, string> _EndAccountIDMap = new Dictionary<long, string>();
    /// <summary>
    /// The last ID list from RequestFriendStatus. SendFriendStatusUpdate uses it when no IDs are
    /// passed, and it is null until the first request arrives.
    /// </summary>
    protected long[] _RequestedStatusList;

    /// <summary>
    /// Keeps listeners from being registered or removed twice.
    /// </summary>
    protected bool _Enabled;
    protected bool m_LocalPlayerInTeam;

    //---------------------------------------
    private void Awake()
    {
      
    }

    //---------------------------------------
    private void OnEnable()
    {
        if (!_Enabled)
        {
            _Enabled = true;
            
            Messenger<AllFriendInfo>.AddListener(gameObject, MsgKeys.GetAllFriendInfo, OnGetAllFriendInfo);
            Messenger.AddListener(gameObject, MsgKeys.DrameLor_LoadFriendsComplete, OnLoadFriendsComplete);
            Messenger<long, bool, bool, string, string>.AddListener(gameObject, MsgKeys.LobbyPlayerStatus, OnLobbyPlayerStatus);
            Messenger<long[]>.AddListener(gameObject, MsgKeys.RequestFriendStatus, OnRequestFriendStatus);
            Messenger.AddListener(gameObject, MsgKeys.RequestFriendRefresh, OnRequestFriendRefresh);
            Messenger<FriendRecord[]>.AddListener(gameObject, MsgKeys.SetFriendList, OnSetFriendList);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
            Messenger<bool, bool>.AddListener(gameObject, MsgKeys.PartyCreate, OnPartyCreate);
            Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);            
            Messenger<long, bool>.AddListener(gameObject, MsgKeys.OnGetAlreadyFriend, OnGetAlreadyFriend);
                        
            RequestFriendRefresh();
            // The first poll runs 10 s after enabling. RequestFriendRefresh above handles the
            // immediate refresh.
            InvokeRepeating("UpdateAllStatus", _FriendStatusSpazTimer + 1.0f, _FriendStatusSpazTimer + 1.0f);
        }
    }

    //---------------------------------------
    private void OnDisable()
    {
        if (_Enabled)
        {
            _Enabled = false;

            Messenger<AllFriendInfo>.RemoveListener(gameObject, MsgKeys.GetAllFriendInfo, OnGetAllFriendInfo);
            Messenger.RemoveListener(gameObject, MsgKeys.DrameLor_LoadFriendsComplete, OnLoadFriendsComplete);
            Messenger<long, bool, bool, string, string>.RemoveListener(gameObject, MsgKeys.LobbyPlayerStatus, OnLobbyPlayerStatus);
            Messenger<long[]>.RemoveListener(gameObject, MsgKeys.RequestFriendStatus, OnRequestFriendStatus);
            Messenger.RemoveListener(gameObject, MsgKeys.RequestFriendRefresh, OnRequestFriendRefresh);
            Messenger<FriendRecord[]>.RemoveListener(gameObject, MsgKeys.SetFriendList, OnSetFriendList);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);
            Messenger<bool, bool>.RemoveListener(gameObject, MsgKeys.PartyCreate, OnPartyCreate);
            Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);            
            Messenger<long, bool>.RemoveListener(gameObject, MsgKeys.OnGetAlreadyFriend, OnGetAlreadyFriend);

            // Stops the UpdateAllStatus polling.
            CancelInvoke();            
        }
    }

    //---------------------------------------
    private void OnGetAllFriendInfo(ref AllFriendInfo all)
    {
        all = new AllFriendInfo();
        all.List = _CachedFriendsList;
    }

    //---------------------------------------
    private void OnLoadFriendsComplete()
    {
        FriendList friendList = null;
        // Asks other listeners to fill friendList through the ref argument. If nobody answers, it
        // stays null and nothing changes.
        Messenger<FriendList>.BroadcastToAllListeners("DrameLor:GetFriends", ref friendList);

        // cache list of friends
        if ((friendList != null) && (friendList.FriendInfo != null))
        {            
            FriendRecord[] friends = friendList.FriendInfo.ToArray();
            OnSetFriendList(ref friends);
        }
    }

    //---------------------------------------
    private void OnSetFriendList(ref FriendRecord[] friendList)
    {
        Debug.Log("Setting Friend List: " + (friendList != null ? friendList.Length : 0) + " friends");

        List<string> friendKeys = new List<string>();
        if (friendList != null)
        {           
            foreach (FriendRecord record in friendList)
            {
                FriendInfo friendInfo;
                // A known ID keeps its existing FriendInfo and Record, so its status, team flag
                // and handle survive a reload; the incoming record is used only for new IDs. A
                // duplicate ID in the input is added once.
                if (!_CachedFriendsList.TryGetValue(record.PlatformUserID, out friendInfo))
                {
                    friendInfo = new FriendInfo();
                    friendInfo.Record = record;
                    _CachedFriendsList.Add(record.PlatformUserID, friendInfo);
                }

                friendKeys.Add(record.PlatformUserID);
            }
        }

        // cleanup
        List<string> allKeys = new List<string>(_CachedFriendsList.Keys);
        // Drops cached friends that are missing from the new list, so a null list empties the
        // cache. The account-ID map is not cleaned here.
        foreach (string key in allKeys)
        {
            if (!friendKeys.Contains(key))
            {
                _CachedFriendsList.Remove(key);
            }
        }

        RefreshFriendsList();
    }

    //---------------------------------------
    private void OnLobbyPlayerStatus(ref long accountID, ref bool online, ref bool canBeInvited, ref string platformUserID, ref string handle)
    {
        FriendInfo friendInfo;
        // The lookup uses the platform ID if one is given, otherwise the account ID through the
        // map.
        if (TryGetFriendInfo(accountID, platformUserID, out friendInfo))
        {
            friendInfo.LastChecked = Time.time;

            // only update handle if we have new information
            if (!string.IsNullOrEmpty(handle))
            {
                friendInfo.Record.Handle = handle;
            }

            // only update accountID if we have new information
            if (accountID > 0 && (friendInfo.Record.EndAccountID != accountID))
            {
                friendInfo.Record.EndAccountID = accountID;
            }

            // cache EndAccountID for this friend
            if ((friendInfo.Record.EndAccountID > 0) && (!_EndAccountIDMap.ContainsKey(friendInfo.Record.EndAccountID)))
            {
                _EndAccountIDMap.Add(friendInfo.Record.EndAccountID, friendInfo.Record.PlatformUserID);
            }
  
            // only send an update if something has changed
            if (friendInfo.NeedsStatus || (friendInfo.Online != online) || (friendInfo.CanBeInvited != canBeInvited))
            {
                friendInfo.NeedsStatus = false;
                friendInfo.Online = online;
                friendInfo.CanBeInvited = canBeInvited;

                // send update
                SendFriendStatusUpdate(new long[] { friendInfo.Record.EndAccountID });
            }
        }
    }

    //---------------------------------------
    private bool TryGetFriendInfo(long endAccountID, string platformUserID, out FriendInfo friendInfo)
    {
        friendInfo = null;

        // Resolution: (42, null) maps 42 to its platform ID and then looks that up in the cache.
        // (0, null) returns false. A given platform ID is looked up directly, without using the
        // map.
        if ((endAccountID > 0) && (string.IsNullOrEmpty(platformUserID)))
        {
            _EndAccountIDMap.TryGetValue(endAccountID, out platformUserID);
        }

        if (platformUserID != null)
        {
            return _CachedFriendsList.TryGetValue(platformUserID, out friendInfo);
        }

        return false;
    }

    //---------------------------------------
    private void OnRequestFriendStatus(ref long[] friends)
    {
        // RefreshFriendsList ends by broadcasting this list.
        _RequestedStatusList = friends;
        RefreshFriendsList();
    }

    //---------------------------------------
    private void OnRequestFriendRefresh()
    {
        RequestFriendRefresh();
    }

    //---------------------------------------
    private void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo pInfo, ref int partySize)
    {
        FriendInfo friendInfo;
        // Team events identify players by Uid, which is treated as an account ID. A broadcast is
        // sent only when the flag actually changes.
        if (TryGetFriendInfo(pInfo.Uid, null, out friendInfo) && !friendInfo.OnTeam)
        {
            friendInfo.OnTeam = true;
            SendFriendStatusUpdate(new long[] { pInfo.Uid } );
        }
    }

    //---------------------------------------
    private void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo pInfo, ref int partySize)
    {
        FriendInfo friendInfo;
        if (TryGetFriendInfo(pInfo.Uid, null, out friendInfo) && friendInfo.OnTeam)
        {
            friendInfo.OnTeam = false;
            SendFriendStatusUpdate(new long[] { pInfo.Uid });
        }
    }

    //---------------------------------------
    private void OnPartyCreate(ref bool partyJoined, ref bool teamLeader)
    {
        // Every OnTeam flag is cleared whatever partyJoined is, and only the IDs that changed are
        // broadcast.
        m_LocalPlayerInTeam = partyJoined;

        List<long> updatedIDList = new List<long>();
        foreach (FriendInfo friendInfo in _CachedFriendsList.Values)
        {
            if (friendInfo.OnTeam) // just clear all out
            {
                friendInfo.OnTeam = false;
                updatedIDList.Add(friendInfo.Record.EndAccountID);
            }
        }

        if (updatedIDList.Count > 0)
        {
            SendFriendStatusUpdate(updatedIDList.ToArray());
        }
    }

    //---------------------------------------
    private void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        // when leaving the lobby, make sure we clear out all of pre-existing "OnTeam" flags
        if (!joinedLobby)
        {
            // Passing false also sets m_LocalPlayerInTeam to false when the player leaves the
            // lobby.
            bool unused1 = false;
            bool unused2 = false;
            OnPartyCreate(ref unused1, ref unused2); 
        }
    }
   
    //---------------------------------------
    private void OnGetAlreadyFriend(ref long endID, ref bool isFriended)
    {
        // The reply goes back through the ref argument and is true only if the account ID resolves
        // to a cached friend.
        isFriended = false;

        FriendInfo friendInfo;

        if( TryGetFriendInfo( endID, null, out friendInfo ) )
        {
            isFriended = true;
        }
    }

    //---------------------------------------
    private void RequestFriendRefresh()
    {        
        // Throttles the platform call. Example: a call at 3 s goes through, one at 8 s is skipped
        // and one at 13 s goes through. The cached list is still refreshed below whenever the user
        // is loaded.
        if ((_LastFriendRequest <= Mathf.Epsilon) || (Time.time - _LastFriendRequest >= _FriendListSpazTimer))
        {
            _LastFriendRequest = Time.time;
            JavaScriptCommunicator.GetFriends();
        }

        bool isUserLoaded = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isUserLoaded);
        if (isUserLoaded)
        {
            RefreshFriendsList();
        }
    }

    //---------------------------------------
    private void RefreshFriendsList()
    {
        if (_CachedFriendsList != null)
        {
            float currentTime = Time.time;
            foreach (FriendInfo friend in _CachedFriendsList.Values)
            {
                // Options are loaded only for a new locale that differs from the current one, and
                // "requests,feedposts" names the option types to load.
                ENDGames.Localization.Locale userLocale = LocalizationManager.GetLocaleFromString(friend.Record.Locale);
                if (!_FriendLocales.Contains(userLocale))
                {
                    _FriendLocales.Add(userLocale);

                    // Look for locale options on friends when first logging in 
                    if (userLocale != LocalizationManager.CurrentLocale)
                    {
                        string types = "requests,feedposts";
                        Messenger<string, ENDGames.Localization.Locale>.BroadcastToAllListeners("DrameLor:LoadLocalOptions", ref types, ref userLocale);                        
                    }
                }

                if (friend.Record.IsAppUser)
                {
                    // Example: LastChecked 0 and time 12 gives 12 ≥ 9, so a request is sent and
                    // LastChecked becomes 12. A friend who is not due gets NeedsStatus cleared.
                    friend.NeedsStatus = (currentTime - friend.LastChecked >= _FriendStatusSpazTimer);
                    if (friend.NeedsStatus)
                    {
                        RequestLobbyPlayerStatus(friend.Record.EndAccountID, friend.Record.PlatformUserID);
                        friend.LastChecked = currentTime;
                    }
                }
            }
        }

        // This always broadcasts _RequestedStatusList, which can be null, even when no status
        // changed.
        SendFriendStatusUpdate();
    }

    //---------------------------------------
    void UpdateAllStatus()
    {
        // Unlike RefreshFriendsList, it leaves NeedsStatus alone and sends no broadcast, so
        // replies to these polls are broadcast only when the online or invite state changes.
        if (_CachedFriendsList == null)
        {
            return;
        }

        float currentTime = Time.time;

        foreach (KeyValuePair<string, FriendInfo> pair in _CachedFriendsList)
        {
            if (pair.Value.Record.IsAppUser)
            {
                FriendInfo friend = pair.Value;

                if (currentTime - friend.LastChecked >= _FriendStatusSpazTimer)
                {
                    RequestLobbyPlayerStatus(friend.Record.EndAccountID, friend.Record.PlatformUserID);
                    friend.LastChecked = currentTime;
                }
            }
        }
    }

    //---------------------------------------
    private void RequestLobbyPlayerStatus(long endAccountID, string platformUserID)
    {
        // The account ID is preferred. A value of 0 or less falls back to the platform ID.
        if (endAccountID > 0)
        {
            Messenger<long>.BroadcastToAllListeners("RequestLobbyPlayerStatus", ref endAccountID);
        } else
        {
            Messenger<string>.BroadcastToAllListeners("RequestLobbyPlayerStatusByPlatformID", ref platformUserID);
        }
    }

    //---------------------------------------
    private void SendFriendStatusUpdate(long[] idList = null)
    {
        // Callers with no IDs rebroadcast whatever list was last requested.
        if (idList == null)
        {
            idList = _RequestedStatusList;
        }

        Messenger<long[]>.BroadcastToAllListeners("FriendStatusUpdate", ref idList);
    }
}
