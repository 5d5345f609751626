/*
 * Sends adventure-stage and forge requests to the server and keeps the client's cached user state
 * in line with the replies. Most operations come in pairs: an On handler with ref parameters
 * starts a coroutine, and that coroutine builds a Hashtable of parameters, waits on ApiGet or
 * ApiPost, then decodes the reply inside a try. An unsuccessful reply is thrown as an exception
 * and logged as a warning. Results reach the rest of the game through Messenger broadcasts and
 * through shared UserInfo data. Forge loadouts, forged counts and stage data are patched locally
 * either before or after the server answers.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using ENDGames;
using ENDGames.Localization;

public partial class EndGamesAPI : MonoBehaviour {	
    /// <summary>
    /// Sends one offline-action request with the local user's offline match token, the fixed
    /// oAction value 8 and the chosen option ID. The reply is only checked for success, and a
    /// failure is logged; no local state changes and nothing is broadcast.
    /// </summary>
    IEnumerator RequestCollectForgeElement(int optionID) {
        // The local user supplies the token, so without it the coroutine logs an error and ends
        // before any request is built.
        if (m_LocalUser == null) {
            ApiLog(LogLevel.ERROR, "Cannot request collect forge element without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
        parameters.Add("oAction", 8);
        parameters.Add("optionID", optionID);

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction", parameters, null) {
            MaxTries = 1
        };
        // Yielding on the nested ApiGet coroutine suspends this one until the request finishes, so
        // apiReq holds the reply when decoding begins.
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.OfflineActionResponse response = apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();

            // Throwing here sends an unsuccessful reply through the same catch as a decoding
            // failure, so both end as one warning log line.
            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestCollectForgeElementError: "+err);
        }
    }

    /// <summary>
    /// The values arrive by ref only to fit the delegate shape; ints are copied into the coroutine,
    /// so later changes by the caller do not reach the request.
    /// </summary>
    void OnRequestStageComplete(ref int act, ref int stage, ref int difficulty, ref int challenge, ref int ShipOptionID, ref int WeaponOptionID) {
        StartCoroutine(RequestStageComplete(act, stage, difficulty, challenge, ShipOptionID, WeaponOptionID));
    }
    /// <summary>
    /// Reports a finished stage and stores the server's UpdatedData in the cached user option for
    /// that stage, so progress shows without a full reload. It then broadcasts the reply and, on
    /// success, refreshes options and appointments.
    /// </summary>
    IEnumerator RequestStageComplete(int act, int stage, int difficulty, int challenge, int ShipOptionID, int WeaponOptionID) {
        if (m_LocalUser == null) {
            ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
        parameters.Add("act", act);
        parameters.Add("stage", stage);
        parameters.Add("difficulty", difficulty);
        parameters.Add("challenge", challenge);
        parameters.Add("ShipOptionID", ShipOptionID);
        parameters.Add("WeaponOptionID", WeaponOptionID);

        // Encryption is requested only when the component is set to SENSITIVE_REQUESTS. No
        // MaxTries is given, so the request's default applies.
        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("adventure/stagecomplete", parameters, null) {
            Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.StageCompleteResponse response = apiReq.Deserialize<QuavaVoAPIModels.StageCompleteResponse>();
            // Local patching runs only when the server succeeded and sent non-empty UpdatedData;
            // an empty string leaves the cached data as it was.
            if (response.success && !String.IsNullOrEmpty(response.UpdatedData)) {
                // The stage option is looked up by act and stage. If none matches, patching is
                // skipped, but the broadcast and refresh below still happen.
                QuavaVoAPIModels.Option stageOption = EndGamesAPIUtilities.GetStageOption(act, stage);
                if (stageOption != null) {
                    QuavaVoAPIModels.Option parentOption = stageOption.Parent;
                    // A null result means no user values are stored for this stage yet, so an
                    // entry may have to be created under the parent.
                    QuavaVoAPIModels.UserOption userOption = stageOption.GetSiblingValues(stageOption.OptionID);

                    // patch the local copy of data
                    if (parentOption != null && parentOption.UserValues != null && userOption == null) {
                        // Children is created on demand so the TryGetValue below never reads a
                        // null dictionary.
                        if (parentOption.UserValues.Children == null)
                            parentOption.UserValues.Children = new Dictionary<int, QuavaVoAPIModels.UserOption>();

                        // The parent's Children is checked directly before creating anything; an
                        // entry found there is reused rather than replaced.
                        if (!parentOption.UserValues.Children.TryGetValue(stageOption.OptionID, out userOption)) {
                            userOption = new QuavaVoAPIModels.UserOption {
                                OptionID = stageOption.OptionID,
                                ParentOptionID = stageOption.ParentOptionID
                            };
                            BindUserOptionToParent(userOption, parentOption.UserValues);
                        }
                    }

                    // userOption stays null when the stage has no parent or the parent has no user
                    // values, and then the server data is not stored locally.
                    if (userOption != null) {
                        userOption.Data = response.UpdatedData;
                    }
                }
            }

            // The broadcast comes before the success check, so listeners also receive failed
            // replies and can read success and error themselves.
            Messenger<QuavaVoAPIModels.StageCompleteResponse>.BroadcastToAllListeners("StageCompleteResponse", ref response);

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            // XpReward and IgcReward are only logged here; granting anything to the player is left
            // to listeners and the refresh.
            ApiLog(LogLevel.NOTIFICATION, "DrameLor:RequestStageComplete Success!: "+response.XpReward.ToString()+", "+response.IgcReward.ToString());

            // Both constructor flags are false, and only Options and Appointments are then
            // switched on, so the refresh reloads just those parts of the account.
            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            flags.Options = true;
            flags.Appointments = true;
            Refresh(flags);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestStageCompleteError: "+err);
        }
    }

    /// <summary>
    /// Starts the stage-continue coroutine with copies of the ref values.
    /// </summary>
    void OnRequestStageContinue(ref int act, ref int stage, ref int difficulty, ref int challenge) {
        StartCoroutine(RequestStageContinue(act, stage, difficulty, challenge));
    }
    /// <summary>
    /// Requests a stage continue with ID, act, stage, difficulty and challenge, but without the
    /// offline match token that stage complete and stage chest send. The reply is broadcast before
    /// its success check, and success triggers a Refresh with the constructed flags.
    /// </summary>
    IEnumerator RequestStageContinue(int act, int stage, int difficulty, int challenge) {
        if (m_LocalUser == null) {
            ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("act", act);
        parameters.Add("stage", stage);
        parameters.Add("difficulty", difficulty);
        parameters.Add("challenge", challenge);

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("adventure/stagecontinue", parameters, null) {
            MaxTries = 1
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.StageContinueResponse response = apiReq.Deserialize<QuavaVoAPIModels.StageContinueResponse>();

            Messenger<QuavaVoAPIModels.StageContinueResponse>.BroadcastToAllListeners("StageContinueResponse", ref response);

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            ApiLog(LogLevel.NOTIFICATION, "DrameLor:RequestStageContinue Success!");

            // The flags keep their constructed values, unlike the stage-complete refresh, which
            // switches on Options and Appointments.
            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            Refresh(flags);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestStageContinueError: "+err);
        }
    }

    /// <summary>
    /// Starts the stage-chest coroutine with copies of the ref values.
    /// </summary>
    void OnRequestStageChest(ref int act, ref int stage, ref int difficulty, ref int challenge) {
        StartCoroutine(RequestStageChest(act, stage, difficulty, challenge));
    }

    /// <summary>
    /// Claims a stage chest using the token and stage coordinates. The StageChestResponse is
    /// broadcast whatever its outcome, and on success only the Options part of the account is
    /// refreshed.
    /// </summary>
    IEnumerator RequestStageChest(int act, int stage, int difficulty, int challenge) {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
        parameters.Add("act", act);
        parameters.Add("stage", stage);
        parameters.Add("difficulty", difficulty);
        parameters.Add("challenge", challenge);

        // No MaxTries or Encrypt initializer is given, so the request uses DrameLorRequest's
        // defaults for both.
        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("adventure/stagechest", parameters, null);
        yield return StartCoroutine(ApiGet(apiReq));

        try
        {
            QuavaVoAPIModels.StageChestResponse response = apiReq.Deserialize<QuavaVoAPIModels.StageChestResponse>();

            Messenger<QuavaVoAPIModels.StageChestResponse>.BroadcastToAllListeners("StageChestResponse", ref response);

            if (!response.success)
                throw new Exception(response.error.ToString() + ":" + response.error_description);

            ApiLog(LogLevel.NOTIFICATION, "DrameLor:RequestStageChest Success!");

            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            flags.Options = true;
            Refresh(flags);
        }
        catch (Exception ex)
        {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestStageChestError: " + err);
        }
    }

    // Meant to handle retroactively unlocking a locked reward if conditions were previously met but the reward wasn't initially granted, due to a client crash or something
    void ReconcileAdventureRewards(UserInfo info) {
        // A missing key, or a value of zero or less, skips all reconciliation, so the checks run
        // only when CheckAdventureRewards holds a positive number. The value is then written back
        // as 1.
        if (!PlayerPrefs.HasKey("CheckAdventureRewards") || PlayerPrefs.GetInt("CheckAdventureRewards") <= 0) {
            return;
        }
        PlayerPrefs.SetInt("CheckAdventureRewards", 1);

        string type = "stage";
        Dictionary<int, QuavaVoAPIModels.Option> options = null;
        // The options come from a Messenger query: a listener fills the dictionary passed by ref,
        // and it stays null if no listener answers.
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref options);
        if (options != null && options.Count > 0) {
            foreach (QuavaVoAPIModels.Option stageOption in options.Values) { // iterate over all stage options
                // Only stages with a "reward" extra take part. Its value is parsed as the reward
                // option ID, and int.Parse throws on a non-numeric value, which this method does
                // not catch.
                if (!stageOption.HasExtra("reward")) {
                    continue;
                }
                int rewardOptionID = int.Parse(stageOption.GetExtra("reward"));
                QuavaVoAPIModels.Option rewardOption;
                // Rewards whose option cannot be found, or that are already unlocked, are skipped.
                // A reward option with null UserValues counts as still locked.
                if (!EndGamesAPIUtilities.GetOption(rewardOptionID, out rewardOption, Locale.xx) || (rewardOption.UserValues != null && rewardOption.UserValues.Unlocked))
                {
                    continue;
                }
                QuavaVoAPIModels.UserOption uo = stageOption.GetSiblingValues(stageOption.OptionID);
                // A check starts only when the stored stage data decodes to progress with at least
                // one collectable. For example, a TotalCount of 2 starts one
                // RequestStageRewardCheck for that stage, while 0 starts none.
                if (uo != null && !string.IsNullOrEmpty(uo.Data)) {
                    StageProgress progress = uo.DeserializeData<StageProgress>();
                    if (progress != null && progress.TotalCount() > 0) { // if the player has collectables for the stage
                        StartCoroutine(RequestStageRewardCheck(stageOption.OptionID)); // we should make sure the stage reward is unlocked
                    }
                }
            }
        }

        type = "act";
        // options is reset to null so the stage dictionary is not reused if no listener answers
        // the act query.
        options = null;
        Messenger<string, Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetOptionsByType", ref type, ref options);
        if (options == null || options.Count < 1)
            return;
        // For each act, the collectables of its stage children are summed, and that total sets how
        // many numbered reward tags are examined.
        foreach (QuavaVoAPIModels.Option actOption in options.Values) { // iterate over all act options
            if (actOption.Children == null)
                continue;
            int actCollectables = 0;
            foreach (QuavaVoAPIModels.Option stageOption in actOption.Children.Values) { // count collectables
                // Children of any other type are ignored, so only stage progress counts toward the
                // act total.
                if (stageOption.Type != "stage")
                    continue;
                QuavaVoAPIModels.UserOption uo = stageOption.GetSiblingValues(stageOption.OptionID);
                if (uo != null && !string.IsNullOrEmpty(uo.Data)) {
                    StageProgress progress = uo.DeserializeData<StageProgress>();
                    if (progress != null && progress.TotalCount() > 0) {
                        actCollectables += progress.TotalCount();
                    }
                }
            }
            // Tags run from r1 to rN, where N is the act's collectable total; with 3 collectables,
            // the extras r1, r2 and r3 are read. A missing tag is skipped, and each tag whose
            // reward is still locked starts its own RequestActRewardCheck for the same act.
            for (int i = 1; i < actCollectables + 1; i++) {
                string rTag = "r" + i;
                string actRewardString = actOption.GetExtra(rTag);
                if (actRewardString != null) {
                    int rewardOptionID = int.Parse(actRewardString);
                    QuavaVoAPIModels.Option rewardOption;
                    if (!EndGamesAPIUtilities.GetOption(rewardOptionID, out rewardOption, Locale.xx) || (rewardOption.UserValues != null && rewardOption.UserValues.Unlocked)) {
                        continue;
                    }
                    StartCoroutine(RequestActRewardCheck(actOption.OptionID));
                }
            }
        }
    }

    /// <summary>
    /// Asks the server to re-check the reward of one stage option and merges the returned user
    /// options into local state with SetUserOptions. It then broadcasts ShowItemsUnlocked with the
    /// items whose count went up.
    /// </summary>
    IEnumerator RequestStageRewardCheck(int stageOption) {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        // Only the user ID and the stage option ID are sent; no token is included.
        parameters.Add("option", stageOption);

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("adventure/stagerewardcheck", parameters, null) {
            MaxTries = 1
        };
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            QuavaVoAPIModels.UserOptionsResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserOptionsResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            ApiLog(LogLevel.NOTIFICATION, "DrameLor:RequestStageRewardCheck Success!");

            if (!response.success)
                yield break;

            // SetUserOptions applies the returned options for the local user and reports what
            // changed. A null list ends the coroutine with no broadcast.
            QuavaVoAPIModels.UserOptionUpdateList updateList = SetUserOptions(m_LocalUserID, response.UserOptions);
            if (updateList == null)
                yield break;

            Dictionary<string, int> unlocks = new Dictionary<string, int>();
            // Keys take the form optionID#parentID, so option 42 under parent 7 becomes "42#7". An
            // option whose Parent is null gets "#0" whatever its ParentOptionID holds.
            for (int i = 0; i < updateList.Updates.Count; i++) {
                QuavaVoAPIModels.UserOptionUpdate updateItem = updateList.Updates[i];
                string optionIDString = updateItem.UserOption.OptionID.ToString();
                optionIDString = optionIDString + "#" + (updateItem.UserOption.Parent == null ? "0" : updateItem.UserOption.ParentOptionID.ToString());
                int countDelta = updateItem.CountDelta;

                // Only positive count changes are reported. Dictionary.Add throws on a repeated
                // key; the catch below then logs a warning and the broadcast is skipped.
                if (countDelta > 0)
                    unlocks.Add(optionIDString, countDelta);
            }

            // ShowItemsUnlocked is broadcast even when unlocks is empty.
            Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref unlocks);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestStageRewardCheckError: "+err);
        }
    }

    /// <summary>
    /// Works like RequestStageRewardCheck but for an act: it sends the act option ID to
    /// adventure/actrewardcheck, merges the returned user options, and broadcasts the positive
    /// count changes keyed optionID#parentID.
    /// </summary>
    IEnumerator RequestActRewardCheck(int actOptionID) {
        if (m_LocalUser == null)
        {
            ApiLog(LogLevel.ERROR, "Cannot request stage complete without local user!");
            yield break;
        }

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", m_LocalUserID.ToString());
        parameters.Add("actOptionID", actOptionID);

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("adventure/actrewardcheck", parameters, null) {
            MaxTries = 1
        };
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            QuavaVoAPIModels.UserOptionsResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserOptionsResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            ApiLog(LogLevel.NOTIFICATION, "DrameLor:RequestActRewardCheck Success!");

            if (!response.success)
                yield break;

            QuavaVoAPIModels.UserOptionUpdateList updateList = SetUserOptions(m_LocalUserID, response.UserOptions);
            if (updateList == null)
                yield break;

            // Same key rule as the stage check: optionID#parentID, with "#0" for options that have
            // no Parent.
            Dictionary<string, int> unlocks = new Dictionary<string, int>();
            for (int i = 0; i < updateList.Updates.Count; i++) {
                QuavaVoAPIModels.UserOptionUpdate updateItem = updateList.Updates[i];
                string optionIDString = updateItem.UserOption.OptionID.ToString();
                optionIDString = optionIDString + "#" + (updateItem.UserOption.Parent == null ? "0" : updateItem.UserOption.ParentOptionID.ToString());
                int countDelta = updateItem.CountDelta;

                if (countDelta > 0)
                    unlocks.Add(optionIDString, countDelta);
            }

            Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref unlocks);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestActRewardCheckError: "+err);
        }
    }

    /// <summary>
    /// Starts the server update of a forge loadout. The coroutine changes the local copy at once,
    /// before the request is sent.
    /// </summary>
    void OnUpdateForgeLoadout(ref long endAccountID, ref int optionID, ref String loadout) {
        StartCoroutine(RequestUpdateForgeLoadout(endAccountID, optionID, loadout));
    }

    /// <summary>
    /// Writes a loadout string into the user's cached forge loadouts and returns the entry and its
    /// previous value so callers can restore it. A negative account ID means the local user.
    /// </summary>
    void UpdateUserForgeLoadoutLocally(long endAccountID, int optionID, string loadout, out QuavaVoAPIModels.UserForgeLoadout uLoadout, out string originalLoadout)
    {
        if (endAccountID < 0) 
            endAccountID = m_LocalUserID;

        // The out parameters get defaults first. If GetUserInfo returns null, the caller receives
        // a null entry and an empty original, and nothing is changed.
        originalLoadout = String.Empty;
        uLoadout = null;

        UserInfo info = GetUserInfo(endAccountID);
        if (info != null)
        {
            // The dictionary and any missing entry are created on demand, so the first update for
            // an option starts from an empty original loadout.
            if (info.m_UserForgeLoadouts == null)
                info.m_UserForgeLoadouts = new Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>();

            if (!info.m_UserForgeLoadouts.TryGetValue(optionID, out uLoadout))
            {
                uLoadout = new QuavaVoAPIModels.UserForgeLoadout();
                uLoadout.OptionID = optionID;
                uLoadout.Loadout = String.Empty;
                info.m_UserForgeLoadouts.Add(optionID, uLoadout);
            }

            // The old value is saved before it is overwritten so a failed server call can put it
            // back.
            originalLoadout = uLoadout.Loadout;
            uLoadout.Loadout = loadout;
        }
    }

    /// <summary>
    /// Applies the new loadout locally, then sends it as post data with ID and OptionID as
    /// parameters. If the call or the success check fails, the entry is restored to its earlier
    /// loadout.
    /// </summary>
    IEnumerator RequestUpdateForgeLoadout(long endAccountID, int optionID, string loadout)
    {
        if (endAccountID < 0)
            endAccountID = m_LocalUserID;

        QuavaVoAPIModels.UserForgeLoadout uLoadout = null;
        string originalLoadout = string.Empty;
        // The negative-ID mapping above has already run, so the helper receives the resolved ID.
        UpdateUserForgeLoadoutLocally(endAccountID, optionID, loadout, out uLoadout, out originalLoadout);

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("OptionID", optionID);

        Hashtable postData = new Hashtable();
        postData.Add("Loadout", loadout);

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/updateforgeloadout", parameters, postData) {
            MaxTries = 1
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.DrameLorResponse response = apiReq.Deserialize<QuavaVoAPIModels.DrameLorResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);
        } catch (Exception ex) {
            Exception exc = ex;

            String err = exc.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestUpdateForgeLoadoutError: "+err);

            // Perform rollback
            if (uLoadout != null)
                uLoadout.Loadout = originalLoadout;
        }
    }

    /// <summary>
    /// Applies the loadout to the cache with no server call. The returned entry and original value
    /// are discarded, so nothing is rolled back.
    /// </summary>
    void OnUpdateForgeLoadoutLocal(ref long endAccountID, ref int optionID, ref string loadout)
    {
        QuavaVoAPIModels.UserForgeLoadout uLoadout = null;
        string originalLoadout = string.Empty;
        UpdateUserForgeLoadoutLocally(endAccountID, optionID, loadout, out uLoadout, out originalLoadout);
    }

    /// <summary>
    /// unlocks and modified are reference types, so the coroutine uses the caller's own dictionary
    /// and list, and modified is handed back to listeners on success.
    /// </summary>
    void OnAutoForgeLoadout(ref long endAccountID, ref int optionID, ref string loadout, ref Dictionary<int, int> unlocks, ref List<string> modified)
    {
        StartCoroutine(RequestAutoForgeLoadout(endAccountID, optionID, loadout, unlocks, modified));
    }

    /// <summary>
    /// Applies the same local loadout update as RequestUpdateForgeLoadout and also sends the
    /// requested unlocks as JSON through ApiPost. It merges the returned user options and
    /// broadcasts AutoForgeComplete with the positive count changes. Any failure restores the
    /// earlier loadout and broadcasts nothing.
    /// </summary>
    IEnumerator RequestAutoForgeLoadout(long endAccountID, int optionID, string loadout, Dictionary<int, int> unlocks, List<string> modified)
    {
        if (endAccountID < 0)
            endAccountID = m_LocalUserID;

        QuavaVoAPIModels.UserForgeLoadout uLoadout = null;
        string originalLoadout = string.Empty;
        UpdateUserForgeLoadoutLocally(endAccountID, optionID, loadout, out uLoadout, out originalLoadout);

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("OptionID", optionID);

        Hashtable postData = new Hashtable();
        postData.Add("Loadout", loadout);
        // The unlocks map of int to int travels as one JSON string field of the POST body.
        postData.Add("Unlocks", JsonWrapper.Serialize<Dictionary<int, int>>(unlocks));

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/autoforgeloadout", parameters, postData) {
            MaxTries = 1
        };
        yield return StartCoroutine(ApiPost(apiReq));
        try {
            QuavaVoAPIModels.UserOptionsTransactionResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserOptionsTransactionResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            QuavaVoAPIModels.UserOptionUpdateList updateList = SetUserOptions(endAccountID, response.UserOptions);
            // A null update list ends the coroutine: the new loadout is kept and AutoForgeComplete
            // is not sent.
            if (updateList == null)
                yield break;
            
            Dictionary<string, int> newUnlocks = new Dictionary<string, int>();
            for (int i = 0; i < updateList.Updates.Count; i++) {
                QuavaVoAPIModels.UserOptionUpdate updateItem = updateList.Updates[i];
                // Unlike in the reward checks, keys here are the bare option ID with no parent
                // suffix.
                string optionIDString = updateItem.UserOption.OptionID.ToString();
                int countDelta = updateItem.CountDelta;
                
                if (countDelta > 0) {
                    newUnlocks.Add(optionIDString, countDelta);
                }
            }

            Messenger<long, int, Dictionary<string, int>, List<string>>.BroadcastToAllListeners("AutoForgeComplete", ref endAccountID, ref optionID, ref newUnlocks, ref modified);
        } catch (Exception ex) {
            Exception exc = ex;

            String err = exc.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:RequestAutoForgeLoadoutError: "+err);
            
            // Perform rollback
            if (uLoadout != null)
                uLoadout.Loadout = originalLoadout;
        }
    }

    /// <summary>
    /// Starts the loadout fetch; the caller's callback receives the result when the coroutine
    /// completes.
    /// </summary>
    void OnGetForgeLoadout(ref long endAccountID, ref int optionID, ref QuavaVoAPIModels.ResponseDelegate callback)
    {
        StartCoroutine(GetForgeLoadoutAsync(endAccountID, optionID, callback));
    }

    /// <summary>
    /// Fetches one forge loadout from the server and passes the reply to the callback without
    /// writing it into the local cache.
    /// </summary>
    IEnumerator GetForgeLoadoutAsync(long endAccountID, int optionID, QuavaVoAPIModels.ResponseDelegate callback)
    {
        // Here zero and negative IDs both mean the local user, whereas the update paths remap only
        // negative IDs.
        if (endAccountID <= 0) 
            endAccountID = m_LocalUserID;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("optionID", optionID.ToString());

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/getforgeloadout", parameters, null) {
            Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
        };
        if (callback != null)
            apiReq.Callback = (QuavaVoAPIModels.ResponseDelegate)Delegate.Combine(apiReq.Callback, callback);
        yield return StartCoroutine(ApiGet(apiReq));

        try {
            // DoCallback is given GetForgeLoadoutResponse as the reply type. Exceptions from it
            // are logged here rather than passed to the caller.
            apiReq.DoCallback<QuavaVoAPIModels.GetForgeLoadoutResponse>();
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:GetForgeLoadoutAsyncError: " + err);
        }
    }

    /// <summary>
    /// Marks the user option completed and unlocked and adds delta to its count before calling the
    /// server. On success, the server's NewCount replaces the local count, and a positive delta on
    /// an option with a "bundle" extra reloads the account's options.
    /// </summary>
    IEnumerator ForgeOptionAsync(long endAccountID, int optionID, int delta, string extra) {
        // An unknown account ends the coroutine before any state change or request.
        UserInfo info = GetUserInfo(endAccountID);
        if (info == null)
            yield break;

        QuavaVoAPIModels.UserOption uOption;
        // A user option missing from the table is created and added, so its count starts at 0 plus
        // delta.
        if (!info.m_UserOptions.TryGetValue(optionID, out uOption)) {
            uOption = new QuavaVoAPIModels.UserOption {
                OptionID = optionID
            };
            info.m_UserOptions.Add(optionID, uOption);
        }
        uOption.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
        uOption.Unlocked = true;
        // For example, Count 2 with delta 3 shows 5 at once; if the server then returns NewCount
        // 4, the count becomes 4. A failed call only logs, and the local 5 stays.
        uOption.Count += delta;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("optionID", optionID.ToString());
        parameters.Add("delta", delta.ToString());

        Hashtable postData = null;
        // extra is sent as post data only when it is non-empty; otherwise postData stays null.
        if (!String.IsNullOrEmpty(extra)) {
            postData = new Hashtable();
            postData.Add("extra", extra);
        }

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/forgeoption", parameters, postData) {
            MaxTries = 1, Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS),
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.ForgeOptionResponse response = apiReq.Deserialize<QuavaVoAPIModels.ForgeOptionResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString()+":"+response.error_description);

            uOption.Count = response.NewCount;
            if (delta > 0) {
                QuavaVoAPIModels.Option option = null;
                // OnGetOption fills option by ref; a null result or a missing bundle extra skips
                // the reload.
                OnGetOption(ref optionID, ref option);
                if (option != null && option.HasExtra("bundle")) {
                    QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
                    flags.Options = true;
                    LoadAccount(endAccountID, flags);
                }
            }
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:ForgeOptionAsyncError: "+err);
        }
    }

    void OnForgeOption(ref long endAccountID, ref int optionID, ref int delta, ref string extra) {
        StartCoroutine(ForgeOptionAsync(endAccountID, optionID, delta, extra));
    }

    /// <summary>
    /// Starts the combine coroutine with copies of the ref values.
    /// </summary>
    void OnForgeCombineOption(ref long endAccountID, ref int optionID, ref int delta) {
        StartCoroutine(ForgeCombineOptionAsync(endAccountID, optionID, delta));
    }

    /// <summary>
    /// Makes the same optimistic local update as ForgeOptionAsync and then calls
    /// forge/forgecombinedeductoption without post data. The reply's count is not applied; success
    /// instead broadcasts ReloadUserOptions for the account.
    /// </summary>
    IEnumerator ForgeCombineOptionAsync(long endAccountID, int optionID, int delta) {
        UserInfo info = GetUserInfo(endAccountID);
        if (info == null)
            yield break;

        QuavaVoAPIModels.UserOption uOption;
        if (!info.m_UserOptions.TryGetValue(optionID, out uOption)) {
            uOption = new QuavaVoAPIModels.UserOption {
                OptionID = optionID
            };
            info.m_UserOptions.Add(optionID, uOption);
        }
        uOption.Progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
        uOption.Unlocked = true;
        // delta is added as given, so a negative value lowers the cached count at once. A failed
        // call only logs and keeps the changed count.
        uOption.Count += delta;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("optionID", optionID.ToString());
        parameters.Add("delta", delta.ToString());

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/forgecombinedeductoption", parameters) {
            MaxTries = 1, Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS),
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.CombineTierResponse response = apiReq.Deserialize<QuavaVoAPIModels.CombineTierResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString() + ":" + response.error_description);

            Messenger<long>.BroadcastToAllListeners("ReloadUserOptions", ref endAccountID);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:ForgeCombineOptionAsyncError: "+err);
        }
    }

    /// <summary>
    /// Starts the smelt coroutine with copies of the ref values.
    /// </summary>
    void OnForgeSmeltOption(ref long endAccountID, ref int optionID) {
        StartCoroutine(OnForgeSmeltOptionAsync(endAccountID, optionID));
    }

    /// <summary>
    /// Smelts an option without changing anything locally before the call. The server's user
    /// options are merged, positive count changes are broadcast as ShowItemsUnlocked keyed by bare
    /// option ID, and the account is reloaded with default flags.
    /// </summary>
    IEnumerator OnForgeSmeltOptionAsync(long endAccountID, int optionID) {
        UserInfo info = GetUserInfo(endAccountID);
        if (info == null)
            yield break;

        Hashtable parameters = new Hashtable();
        parameters.Add("ID", endAccountID.ToString());
        parameters.Add("optionIDToSmelt", optionID.ToString());

        QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("forge/smeltoption", parameters) {
            MaxTries = 1, Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS),
        };
        yield return StartCoroutine(ApiGet(apiReq));
        try {
            QuavaVoAPIModels.CombineTierResponse response = apiReq.Deserialize<QuavaVoAPIModels.CombineTierResponse>();

            if (!response.success)
                throw new Exception(response.error.ToString() + ":" + response.error_description);

            QuavaVoAPIModels.UserOptionUpdateList updateList = SetUserOptions(endAccountID, response.UserOptions);
            // A null update list skips only the broadcast; LoadAccount still runs afterwards.
            if (updateList != null)
            {
                Dictionary<String, int> unlocks = new Dictionary<String, int>();
                for (int i = 0; i < updateList.Updates.Count; i++)
                {
                    QuavaVoAPIModels.UserOptionUpdate updateItem = updateList.Updates[i];
                    string optionIDString = updateItem.UserOption.OptionID.ToString();
                    int countDelta = updateItem.CountDelta;

                    if (countDelta > 0)
                        unlocks.Add(optionIDString, countDelta);
                }

                Messenger<Dictionary<string, int>>.BroadcastToAllListeners("ShowItemsUnlocked", ref unlocks);
            }

            QuavaVoAPIModels.LoadAccountFlags flags = new QuavaVoAPIModels.LoadAccountFlags(false, false);
            LoadAccount(endAccountID, flags);
        } catch (Exception ex) {
            String err = ex.Message;
            ApiLog(LogLevel.WARNING, "DrameLor:SmeltOptionAsyncError: "+err);
        }
    }

    /// <summary>
    /// Starts LoadAllDragonShopDetailsAsync as a coroutine on this component and returns without
    /// waiting for it.
    /// </summary>
    public void LoadAllDragonShopDetails() {
        StartCoroutine(LoadAllDragonShopDetailsAsync());
    }
}
