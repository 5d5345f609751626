/*
 * Keeps per-account user data on the partial EndGamesAPI MonoBehaviour. It saves account info,
 * loads and saves user options through PlayerPrefs and the server, merges option lists into a
 * parent/child option tree, answers option queries, and sends ban, neighbor, tier-combine and
 * social-request calls. Each network operation is a coroutine that builds a DrameLorRequest,
 * yields on ApiGet or ApiPost, then deserializes the reply and turns any failure into a logged
 * warning. Loads and saves are bracketed by LoadStarted/LoadFinished per account and LoadType, and
 * IsLoading/QueueLoad stop two option saves for one account from overlapping. Shared state is
 * m_Users keyed by account ID, with the local player in m_LocalUserID and m_LocalUser.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using static QuavaVoAPIModels;

public partial class EndGamesAPI : MonoBehaviour {

    /// <summary>
    /// Event handler for a queued save. An unknown account is logged and the request is marked
    /// finished at once, so whoever waits on it is not left hanging. Otherwise SafeSaveUser marks
    /// it finished after both saves end.
    /// </summary>
    private void OnSafeSaveUser(ref long EndAccountID, ref QueuedRequest request) {
        if (m_Users.TryGetValue(EndAccountID, out UserInfo user) == false) {
            ApiLog(LogLevel.WARNING, "DrameLor: Trying to save non-existant user (" + EndAccountID + ")");
            if (null != request) { request.finished = true; }
            return;
        }
        StartCoroutine(SafeSaveUser(EndAccountID, request));
    }

    private IEnumerator SafeSaveUser(long EndAccountID, QueuedRequest request) {
        ApiLog(LogLevel.NOTIFICATION, "Safe save started for:" + EndAccountID);

        // Account info goes first, with SaveHandle false, so the handle is never sent on this
        // path.
        yield return StartCoroutine(SaveUserInfoAsync(EndAccountID, false));

        // make sure no other requests are hogging the user options.
        while (IsLoading(EndAccountID, LoadType.SAVE_USER_OPTIONS)) {  
            yield return null;
        }
        // The wait above matters because SaveUserOptionsAsync only queues itself when an options
        // save is already running. Without it, request.finished would be set before these options
        // were written.
        yield return StartCoroutine(SaveUserOptionsAsync(EndAccountID));

        if (null != request) { request.finished = true; }
        ApiLog(LogLevel.NOTIFICATION, "Safe save completed for:" + EndAccountID);
    }

    //--------------------------------------------------------------------------------
    // Save User Info
    //--------------------------------------------------------------------------------
    public void SaveUserInfo(long EndAccountID, bool SaveHandle) {
        StartCoroutine(SaveUserInfoAsync(EndAccountID, SaveHandle));
    }

    /// <summary>
    /// An account missing from m_Users ends the coroutine silently, with no request and no
    /// LoadFinished call.
    /// </summary>
    private IEnumerator SaveUserInfoAsync(long EndAccountID, bool SaveHandle) {
        if (m_Users.TryGetValue(EndAccountID, out UserInfo user) == false) { yield break; }

        Hashtable parameters = new Hashtable() { { "ID", EndAccountID.ToString() } };
        // AppSettings is posted on every save. The handle is added only when the caller asks for
        // it.
        Hashtable postData   = new Hashtable() { { "AppSettings", user.m_UserInfo.AppSettings } };

        if (SaveHandle) postData.Add("Handle", user.m_UserInfo.Handle);
        // Only the Server agent posts the progression fields XP, XPCount, IgcCount and Rating.
        // Other agents send just settings and, optionally, the handle.
        if (m_Agent == Agent.Server) {
            postData.Add("XP", user.m_UserInfo.XP);
            postData.Add("XPCount", user.m_UserInfo.XPCount);
            postData.Add("IgcCount", user.m_UserInfo.IgcCount);
            postData.Add("Rating", user.m_UserInfo.Rating);
        }

        DrameLorRequest apiReq = new DrameLorRequest("account/modify", parameters, postData) {
            Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
        };
        yield return StartCoroutine(ApiPost(apiReq));

        try {
            // A deserialize exception and a success=false reply both land in the catch below. Both
            // give one failure path: a warning plus LoadFinished(false).
            AccountModifyResponse response = apiReq.Deserialize<AccountModifyResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
            // update server response
            user.m_UserInfo = response.UserInfo;
            // The server's UserInfo replaces the local copy, so server-computed fields win, and
            // the user is no longer dirty.
            user.IsDirty = false;

            LoadFinished(EndAccountID, LoadType.SAVE_USER_INFO, true, null);

            if (response.DidLevelUp) {
                // The level-up event fires only after LoadFinished has reported success.
                Messenger<long>.BroadcastToAllListeners("DrameLor:UserLeveledUp", ref EndAccountID);
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:SaveUserInfoError:" + EndAccountID + " " + err);
            LoadFinished(EndAccountID, LoadType.SAVE_USER_INFO, false, null);
        }
    }

    //--------------------------------------------------------------------------------
    // Load User Options
    //--------------------------------------------------------------------------------
    public void LoadUserOptions(long EndAccountID) {
        StartCoroutine(LoadUserOptionsAsync(EndAccountID));
    }

    /// <summary>
    /// If a load is already running for this account, the call does nothing and is not queued,
    /// unlike saves. The local load runs first, then the remote one writes into the same resp. A
    /// remote failure therefore marks the whole load failed even when the local copy loaded. When
    /// the remote step is skipped, the local result stands.
    /// </summary>
    private IEnumerator LoadUserOptionsAsync(long EndAccountID) {
        if (!IsLoading(EndAccountID, LoadType.USER_OPTIONS)) {
            LoadStarted(EndAccountID, LoadType.USER_OPTIONS);

            ResponseObj resp = new ResponseObj();
            LoadUserOptionsLocally(EndAccountID, resp);
            yield return StartCoroutine(LoadUserOptionsRemotely(EndAccountID, resp));

            LoadFinished(EndAccountID, LoadType.USER_OPTIONS, resp.Success, resp.Message);
        }
        yield return null;
    }

    // load method 1:  local PlayerPrefs
    private void LoadUserOptionsLocally(long EndAccountID, ResponseObj resp) {
        try {
            // Uses the same PlayerPrefs key that SaveUserOptionsLocally writes. Nothing happens,
            // and resp is untouched, when local saving is off or the key is absent.
            if (m_SaveUserOptionsLocally && PlayerPrefs.HasKey("DrameLor:UserOptions:" + EndAccountID)) {
                List<UserOption> userOptions = Utilities.DeserializeList<UserOption>(Utilities.Load<string>("DrameLor:UserOptions:" + EndAccountID));
                ApiLog(LogLevel.NOTIFICATION, "===== loaded user options locally (" + EndAccountID + "): " + userOptions.Count);
                // Local options are merged before the remote reply, so server values later
                // overwrite them in place.
                SetUserOptions(EndAccountID, userOptions);
                resp.Success = true;
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:LoadUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;
        }
    }

    // load method 2: EndGames server
    private IEnumerator LoadUserOptionsRemotely(long EndAccountID, ResponseObj resp) {
        // Skipped when remote saving is off or the account ID is zero or negative. In that case
        // resp keeps whatever the local step left.
        if (!m_SaveUserOptionsRemotely || EndAccountID <= 0) { yield break; }
        
        DrameLorRequest apiReq = new DrameLorRequest("account/options", new Hashtable() { { "ID", EndAccountID.ToString() }}) {
                Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS) };
        yield return StartCoroutine(ApiGet(apiReq));
        
        try {
            UserOptionsResponse response = apiReq.Deserialize<UserOptionsResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
            // An empty or missing option list counts as error -10001. An account with no options
            // on the server therefore reports a failed load.
            if (null == response.UserOptions || response.UserOptions.Count == 0) {
                throw new Exception("-10001:No User Options returned");
            }
            SetUserOptions(EndAccountID, response.UserOptions);
            resp.Success = true;
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:LoadUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;
        }
    }

    //--------------------------------------------------------------------------------
    // Save User Options
    //--------------------------------------------------------------------------------
    public void SaveUserOptions() {
        // Saves only the local player's options, and only once a positive local ID is set.
        if (m_LocalUserID > 0) {
            StartCoroutine(SaveUserOptionsAsync(m_LocalUserID));
        }
    }

    public void SaveSpecificUserOptions(ref long endAccountID) {
        if (endAccountID > 0) { StartCoroutine(SaveUserOptionsAsync(endAccountID)); }
    }

    public void SaveAllUserOptions() {
        if (null == m_Users) { return; }
        // Starts one coroutine per positive account ID. They run side by side, and each is guarded
        // only by its own account's SAVE_USER_OPTIONS state.
        foreach (long endAccountID in m_Users.Keys) {
            if (endAccountID > 0) {
                StartCoroutine(SaveUserOptionsAsync(endAccountID));
            }
        }
    }

    private IEnumerator SaveUserOptionsAsync(long EndAccountID) {
        ApiLog(LogLevel.NOTIFICATION, "DrameLor: Saving User Options: " + EndAccountID);
        // Only one options save runs per account. A second request while one is in flight is
        // queued below instead.
        if (!IsLoading(EndAccountID, LoadType.SAVE_USER_OPTIONS)) {

            LoadStarted(EndAccountID, LoadType.SAVE_USER_OPTIONS);

            // resp starts as success, so a save where both the local and remote steps are skipped
            // reports success.
            ResponseObj resp = new ResponseObj { Success = true };
            SaveUserOptionsLocally(EndAccountID, resp);
            yield return StartCoroutine(SaveUserOptionsRemotely(EndAccountID, resp));

            LoadFinished(EndAccountID, LoadType.SAVE_USER_OPTIONS, resp.Success, resp.Message);

            // "Updated" is set only by a successful remote save. The account is reloaded only
            // after a real server write, and only when m_ReloadAfterSaveUserOptions is on.
            if (m_ReloadAfterSaveUserOptions && resp.Message == "Updated") {
                LoadAccount(EndAccountID);
            }

            // A save requested while this one ran is started now, so options dirtied during the
            // request still get sent.
            if (IsLoadQueued(EndAccountID, LoadType.SAVE_USER_OPTIONS, true)) {
                StartCoroutine(SaveUserOptionsAsync(EndAccountID));
            }
        }
        else {
            // The queued save picks up whatever is dirty when it finally runs, so repeated
            // requests collapse into one later save.
            QueueLoad(EndAccountID, LoadType.SAVE_USER_OPTIONS);
        }
    }

    // Save method 1:  local PlayerPrefs
    private void SaveUserOptionsLocally(long EndAccountID, ResponseObj resp) {
        try {
            if (m_SaveUserOptionsLocally) {
                // resp is set to failure before the write and back to success after it. An empty
                // option dictionary writes nothing but still succeeds, leaving any older
                // PlayerPrefs entry in place.
                resp.Success = false;
                UserInfo user = GetUserInfo(EndAccountID);
                if (null != user.m_UserOptions && user.m_UserOptions.Count > 0) {
                    // Only the values of the top-level dictionary are handed to the serializer,
                    // copied into a new list.
                    Utilities.Save("DrameLor:UserOptions:" + EndAccountID, Utilities.SerializeList<UserOption>(new List<UserOption>(user.m_UserOptions.Values)));
                    ApiLog(LogLevel.NOTIFICATION, "DrameLor: User Option Local Save (" + EndAccountID + ")");
                }
                resp.Success = true;
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:SaveUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;
        }
    }

    // Save method 2:  EndGames server
    private IEnumerator SaveUserOptionsRemotely(long EndAccountID, ResponseObj resp) {
        // The remote step is skipped for non-positive IDs or when remote saving is off.
        if (!m_SaveUserOptionsRemotely || EndAccountID <= 0) {
            yield break;
        }
        List<UserOption> dirtyOptions = null;
        // With nothing dirty, no request is sent and resp keeps the local step's result.
        if (!GetDirtyUserOptions(EndAccountID, ref dirtyOptions)) {
            yield break;
        }
        // From here on, the step counts as failed unless the server confirms the save.
        resp.Success = false;

        // save off all of these dirty options for offline mode, but mark them clean right now.
        if (null != dirtyOptions && dirtyOptions.Count > 0) {
            // Options are marked clean before the request is sent. Edits made while it is in
            // flight set Dirty again and are caught by the queued save, and the catch block
            // re-marks these ones dirty if the send fails.
            foreach (UserOption uOption in dirtyOptions) { uOption.Dirty = false; }
        }
        // The same dirty list is merged into offline storage whether or not the send later
        // succeeds.
        if (DntOffline.Enabled) {
            DntOffline.MergeUserOptions(dirtyOptions);
        }

        Hashtable parameters = new Hashtable() { { "ID", EndAccountID.ToString() } };
        // The options payload is encrypted with m_SecretKey in any mode except NO_REQUESTS.
        // Whole-request encryption below applies only to SENSITIVE_REQUESTS, so that mode uses
        // both.
        string saveData      = JsonWrapper.Serialize(dirtyOptions);

        if (RequestEncryption.NO_REQUESTS != m_RequestEncryption) {
            saveData = Encrypt(saveData, m_SecretKey);
        }

        Hashtable postData = new Hashtable() { { "UserOptions", saveData } };

        // One attempt only. A failed send is recovered by re-marking options dirty rather than by
        // retrying.
        DrameLorRequest apiReq = new DrameLorRequest("account/saveoptions", parameters, postData) { 
                MaxTries = 1,
                Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
        };
        yield return StartCoroutine(ApiPost(apiReq));

        try {
            UserOptionsResponse response = apiReq.Deserialize<UserOptionsResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
            if (null == response.UserOptions || response.UserOptions.Count == 0) {
                throw new Exception("-10001:No User Options returned");
            }
            SetUserOptions(EndAccountID, response.UserOptions);
            resp.Success = true;
            // This message is what SaveUserOptionsAsync checks before reloading the account.
            resp.Message = "Updated";
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:SaveUserOptionsError:" + EndAccountID + " " + err);
            resp.Success = false;
            resp.Message = err;

            // mark all the options back to dirty so they will get resent later
            if (null != dirtyOptions && dirtyOptions.Count > 0) {
                // Restoring Dirty means the next GetDirtyUserOptions pass collects these options
                // again.
                foreach (UserOption uOption in dirtyOptions) { uOption.Dirty = true; }
            }

        }
    }

    //--------------------------------------------------------------------------------
    // Utility Functions 
    //--------------------------------------------------------------------------------
    private UserOptionUpdateList SetUserOptions(long EndAccountID, List<UserOption> userOptions) {
        // Merges an incoming option list into the user's option tree and reports what changed. It
        // returns null when the list is null. It also returns null, and broadcasts nothing, when
        // USER_OPTIONS is not yet in m_HasLoaded, so the first load does not announce every option
        // as a change.
        if (null == userOptions) { return null; }
        UserInfo user = GetUserInfo(EndAccountID);
        Dictionary<int, UserOption> dict;

        UserOptionUpdateList updateList = null;
        if (user.m_HasLoaded.Contains(LoadType.USER_OPTIONS)) {
            updateList = new UserOptionUpdateList() { Updates = new List<UserOptionUpdate>() };
        }

        UserOption newOption, oldOption, parentOption;
        for (var i = 0; i < userOptions.Count; i++) {
            newOption = userOptions[i];
            bool newlyUnlockedItem = false;

            // A child option is stored in its parent's Children. A parent not yet known is created
            // as a bare UserOption(ParentOptionID) placeholder.
            if (newOption.ParentOptionID > 0) {
                if (false == user.m_UserOptions.TryGetValue(newOption.ParentOptionID, out parentOption)) {
                    parentOption = new UserOption(newOption.ParentOptionID);
                    user.m_UserOptions.Add(newOption.ParentOptionID, parentOption);
                }

                if (null == parentOption.Children) {
                    parentOption.Children = new Dictionary<int, UserOption>();
                }
                dict = parentOption.Children;

            }
            else {
                dict = user.m_UserOptions;
                parentOption = null;
            }

            // For a known option, the change is measured and the fields are copied into the
            // existing object. Anything holding that object, such as Option.UserValues, sees the
            // new values. Example: old Count 3, new Count 5, same Progress and Unlocked gives
            // CountDelta 2 and one update entry.
            if (dict.TryGetValue(newOption.OptionID, out oldOption)) {
                int countDelta = newOption.Count - oldOption.Count;
                bool progressChanged = newOption.Progress != oldOption.Progress;
                bool unlockChanged = newOption.Unlocked != oldOption.Unlocked;

                if (null != updateList && (countDelta != 0 || progressChanged || unlockChanged)) {
                    UserOptionUpdate uUpdate = new UserOptionUpdate();
                    uUpdate.UserOption = newOption;
                    uUpdate.CountDelta = countDelta;
                    uUpdate.ProgressChanged = progressChanged;
                    uUpdate.UnlockChanged = unlockChanged;
                    updateList.Updates.Add(uUpdate);
                }
                oldOption.Count = newOption.Count;
                oldOption.Progress = newOption.Progress;
                oldOption.Unlocked = newOption.Unlocked;
                oldOption.Data = newOption.Data;
                oldOption.DateObtained = newOption.DateObtained;
            }
            else {
                // For a new option, the whole count is the delta. Example: Count 1, Progress 0,
                // Unlocked true gives CountDelta 1, ProgressChanged false, UnlockChanged true.
                if (null != updateList) {
                    UserOptionUpdate uUpdate = new UserOptionUpdate();
                    uUpdate.UserOption = newOption;
                    uUpdate.CountDelta = newOption.Count;
                    uUpdate.ProgressChanged = newOption.Progress != 0.0f;
                    uUpdate.UnlockChanged = newOption.Unlocked;
                    updateList.Updates.Add(uUpdate);
                }

                // For children, dict is the parent's Children. BindUserOptionToParent inserts the
                // option there and also sets its Parent link.
                if (null != parentOption) {
                    BindUserOptionToParent(newOption, parentOption);
                }
                else {
                    dict.Add(newOption.OptionID, newOption);
                }
                // Any option not seen before counts as new here, whether or not it is unlocked.
                newlyUnlockedItem = true;
            }

            // if this is the local player, update the options
            if (EndAccountID == m_LocalUserID && null != m_Options && newlyUnlockedItem) {
                if (null != parentOption) {
                    if (m_Options.TryGetValue(parentOption.OptionID, out Option option)) {
                        option.UserValues = parentOption;
                    }
                }
                else {
                    if (m_Options.TryGetValue(newOption.OptionID, out Option option)) {
                        option.UserValues = newOption;
                    }
                }

            }
            // Incoming data is marked clean so it is not sent back on the next options save.
            newOption.Dirty = false;
        }

        if (null != updateList) {
            // The local player gets UserOptionsUpdated. Any other account gets
            // UserOptionsUpdatedForUser with its ID.
            if (EndAccountID == m_LocalUserID) {
                Messenger<UserOptionUpdateList>.BroadcastToAllListeners("DrameLor:UserOptionsUpdated", ref updateList);
            }
            else {
                Messenger<long,UserOptionUpdateList>.BroadcastToAllListeners("DrameLor:UserOptionsUpdatedForUser", ref EndAccountID, ref updateList);
            }
        }
        return updateList;
    }

    /// <summary>
    /// Sets the back-link to the parent and inserts the option into the parent's Children,
    /// replacing any entry with the same OptionID.
    /// </summary>
    private void BindUserOptionToParent(UserOption uOption, UserOption uParent) {
        uOption.Parent = uParent;
        if (null == uOption.Parent.Children) {
            uOption.Parent.Children = new Dictionary<int, UserOption>();
        }
        if (uOption.Parent.Children.ContainsKey(uOption.OptionID)) {
            uOption.Parent.Children[uOption.OptionID] = uOption;

        }
        else {
            uOption.Parent.Children.Add(uOption.OptionID, uOption);
        }
    }

    /// <summary>
    /// Returns true only when at least one dirty option was found. The list may come in null or
    /// already partly filled.
    /// </summary>
    private bool GetDirtyUserOptions(long EndAccountID, ref List<UserOption> options) {
        UserInfo user = GetUserInfo(EndAccountID);
        GetDirtyUserOptions(ref options, ref user.m_UserOptions);
        return (null != options) && options.Count > 0;
    }

    private void GetDirtyUserOptions(ref List<UserOption> dirtyList, ref Dictionary<int, UserOption> checkList) {
        if (null == checkList || checkList.Count < 0) { return; }

        // A user with no option dictionary returns above, leaving the caller's list null.
        if (null == dirtyList) { dirtyList = new List<UserOption>(); }

        foreach (UserOption uOption in checkList.Values) {
            if (uOption.Dirty) {
                bool addOption = true;
                // Duplicates are found by the pair of OptionID and ParentOptionID through a linear
                // scan. An option already in the list is not added twice.
                foreach (UserOption existOpt in dirtyList) {
                    if (existOpt.OptionID == uOption.OptionID && existOpt.ParentOptionID == uOption.ParentOptionID) {
                        addOption = false;
                        break;
                    }
                }
                if (addOption) {
                    dirtyList.Add(uOption);
                }
            }

            // The walk recurses into children whether or not the parent is dirty, so a dirty child
            // under a clean parent is still sent.
            if (null != uOption.Children) {
                GetDirtyUserOptions(ref dirtyList, ref uOption.Children);
            }
        }
    }

    //--------------------------------------------------------------------------------
    // Event handling
    //--------------------------------------------------------------------------------
    private void OnGetUserOptions(ref Dictionary<int, UserOption> userOptions) {
        // Hands out the local user's live dictionary, not a copy. Without a local user, the
        // caller's reference is left unchanged.
        if (null == m_LocalUser) {
            ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserOptions before setting Account ID");
            return;
        }
        // Changes a caller makes to this dictionary change the stored options directly.
        userOptions = m_LocalUser.m_UserOptions;
    }

    private void OnGetSpecificUserOptions(ref long EndAccountID, ref Dictionary<int, UserOption> userOptions) {
        UserInfo user = GetUserInfo(EndAccountID);
        if (null != user) {
            userOptions = user.m_UserOptions;
        }
    }

    /// <summary>
    /// Same check as OnUserHasOption, for the local player.
    /// </summary>
    private void OnHasOption(ref int optionID, ref int parentID, ref bool unlocked) {
        OnUserHasOption(ref m_LocalUserID, ref optionID, ref parentID, ref unlocked);
    }

    /// <summary>
    /// Always returns a Children dictionary. If the parent is missing, a placeholder parent is
    /// added to the passed dictionary first, so this call can grow the caller's option map.
    /// </summary>
    public static Dictionary<int, UserOption> GetUserOptionChildren(int parentOptionID, ref Dictionary<int, UserOption> userOptions) {
        if (userOptions.ContainsKey(parentOptionID)) {
            UserOption parentOption = userOptions[parentOptionID];
            if (null == parentOption.Children) {
                parentOption.Children = new Dictionary<int, UserOption>();
            }
            return parentOption.Children;
        }

        UserOption uParent = new UserOption(parentOptionID);
        userOptions.Add(parentOptionID, uParent);
        uParent.Children = new Dictionary<int, UserOption>();
        return uParent.Children;
    }

    /// <summary>
    /// Sets unlocked only when the option is in the m_Options catalogue and every check below
    /// passes. AutoSet options skip the user lookup entirely.
    /// </summary>
    private void OnUserHasOption(ref long EndAccountID, ref int optionID, ref int parentID, ref bool unlocked) {
        unlocked = false;
        if (null == m_Options || false == m_Options.TryGetValue(optionID, out Option opt)) {
            return;
        }
        UserInfo user = null;

        // find the option requested
        if (false == opt.AutoSet) {
            user = GetUserInfo(EndAccountID);
            // find the option - check the parent if sepcified or exists    
            UserOption uOption = null;
            // parentID above zero searches only under that parent. parentID zero searches only the
            // top level. A negative parentID uses the catalogue's ParentOptionID when it is
            // positive, then falls back to the top level. Example: parentID -1, catalogue parent 7
            // checks user option 7's Children first, then the top-level entry.
            if (parentID > 0 || (parentID < 0 && opt.ParentOptionID > 0)) {
                if (user.m_UserOptions.TryGetValue(parentID > 0 ? parentID : opt.ParentOptionID, out UserOption uParent)) {
                    uParent.Children?.TryGetValue(optionID, out uOption);
                }
            }
            if (parentID <= 0 && null == uOption) {
                user.m_UserOptions.TryGetValue(optionID, out uOption); 
            }

            // The option must exist and be unlocked. A repeatable one also needs Count of at least
            // 1.
            if (null == uOption || false == uOption.Unlocked || (opt.IsRepeatable && uOption.Count < 1)) { return; }
        }
        // see if it has a parent, and if that is unlocked
        if (null != opt.Parent) {
            // A parent that is AutoSet passes. Otherwise the user's top-level entry for
            // ParentOptionID must exist and be unlocked.
            bool parentOK = opt.Parent.AutoSet;
            // also if we didnt already get our user info - get it now
            if (!parentOK) {
                if (null == user) { user = GetUserInfo(EndAccountID); }
                if (null != user && null != user.m_UserOptions && user.m_UserOptions.TryGetValue(opt.ParentOptionID, out UserOption parentValues) && parentValues.Unlocked) {
                    parentOK = true;
                }
            }
            // dont set the value if it has a parent that isnt unlocked
            if (!parentOK) { return; }
        }
        unlocked = true;
    }

    private void OnUnloadUser(ref long endAccountID) {
        // Dictionary.Remove returns false for an absent key rather than throwing, so unloading an
        // unknown account is harmless.
        m_Users.Remove(endAccountID);
    }

    /// <summary>
    /// Changes the balance only in memory. No request is sent, and listeners are told the info was
    /// refreshed.
    /// </summary>
    private void ModifyUserIgcBalance(long endAccountID, double delta) {
        UserInfo user = GetUserInfo(endAccountID);
        user.m_UserInfo.IgcBalance += delta;
        Messenger.BroadcastToAllListeners("DrameLor:UserInfoRefreshed");
    }

    //--------------------------------------------------------------------------------
    // Ban Player 
    //--------------------------------------------------------------------------------
    private void OnBanPlayer(ref long endAccountID, ref int banMinutes, ref int disciplineAction, ref string banMessage, ref PlatformExtraInfo.Platform platform) {
        StartCoroutine(BanPlayerAsync(endAccountID, banMinutes, disciplineAction, banMessage, platform));
    }

    /// <summary>
    /// PlatformKey is sent only for a concrete platform, never for AUTO or UNKNOWN. The request is
    /// tried once.
    /// </summary>
    private IEnumerator BanPlayerAsync(long endAccountID, int banMinutes, int disciplineAction, string banMessage, PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.AUTO) {
        Hashtable parameters = new Hashtable() { { "id", endAccountID }, { "BanTimeMinutes", banMinutes }, { "DisciplineAction", disciplineAction } };
        if (PlatformExtraInfo.Platform.AUTO != platform && PlatformExtraInfo.Platform.UNKNOWN != platform) {
            parameters.Add("PlatformKey", platform.ToString());
        }

        Hashtable postData = new Hashtable() { { "BanMessage", banMessage } };

        DrameLorRequest apiReq = new DrameLorRequest("account/AddDisciplineLog", parameters, postData) { MaxTries = 1 };
        yield return StartCoroutine(ApiPost(apiReq));

        try {
            DrameLorResponse response = apiReq.Deserialize<DrameLorResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
            // OnBannedPlayer is broadcast only after the server reports success.
            Messenger<long>.BroadcastToAllListeners("OnBannedPlayer", ref endAccountID);
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:BanPlayerAsync: " + err);
        }
    }

    //--------------------------------------------------------------------------------
    // Add Neighbor
    //--------------------------------------------------------------------------------
    private void OnAddNeighbor(ref string receiverPlatformID, ref string senderPlatformID) {
        StartCoroutine(AddNeighborAsync(m_LocalUserID, receiverPlatformID, senderPlatformID));
    }

    /// <summary>
    /// Always runs for the local account. A failure is only logged, and no event is raised either
    /// way.
    /// </summary>
    private IEnumerator AddNeighborAsync(long endAccountID, string receiverPlatformID, string senderPlatformID) {
        Hashtable parameters = new Hashtable() {
            { "id", endAccountID },
            { "SenderPlatformID", senderPlatformID },
            { "ReceiverPlatformID", receiverPlatformID }
        };

        DrameLorRequest apiReq = new DrameLorRequest("friends/addneighbor", parameters, null) { MaxTries = 1 };
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            DrameLorResponse response = apiReq.Deserialize<DrameLorResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:AddNeighborAsync: " + err);
        }
    }


    //--------------------------------------------------------------------------------
    // Remove Neighbor
    //--------------------------------------------------------------------------------
    private void OnRemoveNeighbor(ref string receiverPlatformID, ref string senderPlatformID) {
        StartCoroutine(RemoveNeighborAsync(m_LocalUserID, receiverPlatformID, senderPlatformID));
    }

    private IEnumerator RemoveNeighborAsync(long endAccountID, string receiverPlatformID, string senderPlatformID) {
        Hashtable parameters = new Hashtable() {
            { "id", endAccountID },
            { "SenderPlatformID", senderPlatformID },
            { "ReceiverPlatformID", receiverPlatformID }
        };

        // Unlike the add call, MaxTries is not set here, so the request keeps its default.
        DrameLorRequest apiReq = new DrameLorRequest("friends/removeneighbor", parameters, null);
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            DrameLorResponse response = apiReq.Deserialize<DrameLorResponse>();
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RemoveNeighborAsync: " + err);
        }
    }

    //--------------------------------------------------------------------------------
    // Favorite Option
    //--------------------------------------------------------------------------------
    private void OnFavoriteOptionChanged(ref int newFavoriteWeapon, ref int newFavoriteDragon) {
        // The favorites are stored in memory only, and m_LocalUser must already be set.
        m_LocalUser.m_UserInfo.FavoriteDragonOption = newFavoriteDragon;
        m_LocalUser.m_UserInfo.FavoriteWeaponOption = newFavoriteWeapon;
    }

    private void OnGetFavoriteOptions(ref int favoriteWeaponOption, ref int favoriteDragonOption) {
        // The nullable fields default to -1 when unset.
        favoriteWeaponOption = m_LocalUser.m_UserInfo.FavoriteWeaponOption ?? -1;
        favoriteDragonOption = m_LocalUser.m_UserInfo.FavoriteDragonOption ?? -1;
    }

    //--------------------------------------------------------------------------------
    // Combine Tiers
    //--------------------------------------------------------------------------------
    private void OnRequestTierCombineOption(ref long endAccountID, ref int optionIDToCombine, ref int parentOptionID) {
        StartCoroutine(CombineTierAsync(endAccountID, optionIDToCombine, parentOptionID));
    }

    private IEnumerator CombineTierAsync(long endAccountID, int optionIDToCombine, int parentOptionID) {
        Hashtable parameters = new Hashtable() {
            { "id", endAccountID },
            { "CombineTierOptionID", optionIDToCombine },
            { "ParentOptionID", parentOptionID }
        };

        DrameLorRequest apiReq = new DrameLorRequest("account/CombineTier", parameters) { MaxTries = 1 };
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            CombineTierResponse response = apiReq.Deserialize<CombineTierResponse>();
            // Options are merged and the response is broadcast before success is checked, so
            // listeners also receive failed responses. A null option list makes SetUserOptions
            // return without doing anything.
            SetUserOptions(endAccountID, response.UserOptions);


            Messenger<CombineTierResponse, long, int, int>.BroadcastToAllListeners("DrameLor:CombineTierResponse",
                ref response, ref endAccountID, ref optionIDToCombine, ref parentOptionID);


            // This throw only produces the warning log. The broadcast above has already happened.
            if (!response.success) {
                throw new Exception(response.error + ":" + response.error_description);
            }
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestTierCombineOption: " + err);
        }
    }
    

    //--------------------------------------------------------------------------------
    // reconcile adventure rewards
    //--------------------------------------------------------------------------------
    public void OnReconcileAdventureRewards() {
        // Does nothing until a local user exists.
        if (m_LocalUser != null) {
            this.ReconcileAdventureRewards(m_LocalUser);
        }
    }

    #region SocialRequests
    //--------------------------------------------------------------------------------
    // Get Social Requests
    //--------------------------------------------------------------------------------
    public void OnGetSocialRequests(ref string requestID, ref ResponseDelegate callback) {
        StartCoroutine(GetSocialRequests(requestID, m_LocalUserID, callback));
    }

    /// <summary>
    /// RequestID is sent only when non-empty. Any callback is attached to the request so DoCallback
    /// can hand it the deserialized GetSocialRequestsResponse.
    /// </summary>
    private IEnumerator GetSocialRequests(string requestID, long endAccountID, ResponseDelegate callback = null) {
        Hashtable paramList = new Hashtable();

        if (!string.IsNullOrEmpty(requestID)) {
            paramList.Add("RequestID", requestID);
        }

        paramList.Add("ID", endAccountID);

        DrameLorRequest apiReq = new DrameLorRequest("account/getsocialrequests", paramList, null, 0f) { MaxTries = 1 };

        if (null != callback) {
            apiReq.Callback += callback;
        }

        yield return StartCoroutine(ApiGet(apiReq));

        try {
            // Exceptions raised while deserializing the reply or inside the callback are caught
            // and logged, not rethrown.
            apiReq.DoCallback<GetSocialRequestsResponse>();
        }
        catch (Exception ex) {
            string err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:GetSocialRequestError: " + err);
        }
    }


    //--------------------------------------------------------------------------------
    // Log Social Requests
    //--------------------------------------------------------------------------------
    public void OnLogSocialRequest(ref JavaScriptCommunicator.SocialRequest request, ref Dictionary<string, string> to, ref SocialRequestSource source) {
        // Needs m_LocalUser set, because the sender is the local user's PlatformUserID.
        StartCoroutine(LogSocialRequest(request, m_LocalUser.m_UserInfo.PlatformUserID, to, source));
    }
    #endregion
}
