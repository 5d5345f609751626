/*
 * Handles the loading side of the API component: dropping its message subscriptions on disable,
 * one-time setup, periodic upkeep, and per-account tracking of which load types are queued, in
 * progress or loaded. Init resets the API cache and rebuilds the user table with an entry under ID
 * 0. It then prepares the local user, optionally prefetches a socket policy, and calls Preload,
 * which either broadcasts PreloadComplete at once and starts only lazy loads, or first records the
 * PRELOAD types in m_Preloading and then starts every load that is not NEVER. All state is shared
 * through m_Users: GetUserInfo creates entries on demand, and the overloads without an account ID
 * act on account 0. DoUpdate, scheduled by Init when option saving is enabled, flushes expired
 * cache entries, sends batches and saves options.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Security.Cryptography;
using Ionic.Zlib;
using ENDGames.Localization;
using static QuavaVoAPIModels;


/** @class EndGamesAPI
 * @brief Manages interactions with Endgames web API by users
 */
# pragma warning disable 0108
public partial class EndGamesAPI : MonoBehaviour
{
    // Event Listeners
    void OnDisable()
    {
        // The removals run only while m_Enabled is set, and the flag is cleared once they are
        // done, so a second OnDisable with the flag still false does nothing. Each event name and
        // generic signature here has to match the one the handler was added with.
        if (m_Enabled)
        {
            Messenger<bool>.RemoveListener(gameObject, "DrameLor:Refresh", OnRefresh);
            Messenger.RemoveListener(gameObject, "DrameLor:RefreshLocalAccount", OnRefreshLocalAccount);
            Messenger<long>.RemoveListener(gameObject, "DrameLor:GetLocalAccountID", OnGetLocalAccountID);
            Messenger<bool>.RemoveListener(gameObject, "DrameLor:IsUserLoaded", OnIsUserLoaded);
            Messenger<bool>.RemoveListener(gameObject, "DrameLor:IsAwaitingSceneChangeRefresh", OnIsAwaitingSceneChangeRefresh);
            Messenger<string, long, string, string>.RemoveListener(gameObject, "DrameLor:SetExternalInfo", OnSetApiSettings);
            Messenger.RemoveListener(gameObject, "DrameLor:LoadFriends", OnLoadFriends);
            Messenger<long>.RemoveListener(gameObject, "DrameLor:LoadFriendsForUser", OnLoadFriendsForUser);
            Messenger<FriendList>.RemoveListener(gameObject, "DrameLor:GetFriends", OnGetFriends);
            Messenger<long, FriendList>.RemoveListener(gameObject, "DrameLor:GetFriendsForUser", OnGetFriendsForUser);
            Messenger<string, string>.RemoveListener(gameObject, "DrameLor:AddNeighborPlayer", OnAddNeighbor);
            Messenger<string, string>.RemoveListener(gameObject, "DrameLor:RemoveNeighborPlayer", OnRemoveNeighbor);

            // load data events
            Messenger<long, LoadAccountFlags>.RemoveListener(gameObject, "DrameLor:LoadAccount", OnLoadAccount);
            // These listeners cover data requests for the local or a given account, and the
            // option, purchase, match, forge, social and dragon-content calls that follow.
            Messenger<GameRecord>.RemoveListener(gameObject, "DrameLor:GetGameInfo", OnGetGameInfo);
            Messenger<Dictionary<short, GameLevel>>.RemoveListener(gameObject, "DrameLor:GetGameLevels", OnGetGameLevels);
            Messenger<short, GameLevel>.RemoveListener(gameObject, "DrameLor:GetGameLevel", OnGetGameLevel);
            Messenger<Dictionary<short, GameLevel>>.RemoveListener(gameObject, "DrameLor:GetMasteryLevels", OnGetMasteryLevels);
            Messenger<short, GameLevel>.RemoveListener(gameObject, "DrameLor:GetMasteryLevel", OnGetMasteryLevel);
            Messenger<UserRecord>.RemoveListener(gameObject, "DrameLor:GetUserInfo", OnGetUserInfo);
            Messenger<long, UserRecord>.RemoveListener(gameObject, "DrameLor:GetSpecificUserInfo", OnGetSpecificUserInfo);
            Messenger<int, UserMastery>.RemoveListener(gameObject, "DrameLor:GetUserMastery", OnGetUserMastery);
            Messenger<long, int, UserMastery>.RemoveListener(gameObject, "DrameLor:GetSpecificUserMastery", OnGetSpecificUserMastery);
            Messenger<Dictionary<int, UserMastery>>.RemoveListener(gameObject, "DrameLor:GetUserMasteries", OnGetUserMasteries);
            Messenger<long, Dictionary<int, UserMastery>>.RemoveListener(gameObject, "DrameLor:GetSpecificUserMasteries", OnGetSpecificUserMasteries);
            Messenger<List<UserAppointment>, int>.RemoveListener(gameObject, "DrameLor:GetUserAppointments", OnGetUserAppointments);
            Messenger<long, List<UserAppointment>, int>.RemoveListener(gameObject, "DrameLor:GetSpecificUserAppointments", OnGetSpecificUserAppointments);
            Messenger<long, UserRecentRequests>.RemoveListener(gameObject, "DrameLor:GetUserRecentRequests", OnGetUserRecentRequests);
            Messenger<long, string, string[]>.RemoveListener(gameObject, "DrameLor:SetUserRecentRequests", OnSetUserRecentRequests);
            Messenger<long, UserStreamLockouts>.RemoveListener(gameObject, "DrameLor:GetUserStreamLockouts", OnGetUserStreamLockouts);
            Messenger<long, List<UserDiscipline>>.RemoveListener(gameObject, "DrameLor:GetUserDisciplines", OnGetUserDisciplines);
            Messenger<long, Dictionary<int, UserForgeLoadout>>.RemoveListener(gameObject, "DrameLor:GetUserForgeLoadouts", OnGetUserForgeLoadouts);
            Messenger<long, int, string>.RemoveListener(gameObject, "DrameLor:GetUserForgeLoadout", OnGetUserForgeLoadout);
            Messenger<int, Option>.RemoveListener(gameObject, "DrameLor:GetOption", OnGetOption);
            Messenger<int, UserOption>.RemoveListener(gameObject, "DrameLor:GetUserOption", OnGetUserOption);
            Messenger<long, int, UserOption>.RemoveListener(gameObject, "DrameLor:GetSpecificUserOption", OnGetSpecificUserOption);
            Messenger<string, Dictionary<int, Option>>.RemoveListener(gameObject, "DrameLor:GetOptionsByType", OnGetOptionsByType);
            Messenger<Dictionary<int, Option>>.RemoveListener(gameObject, "DrameLor:GetAllOptions", OnGetAllOptions);
            Messenger<int, int, float, string>.RemoveListener(gameObject, "DrameLor:SetOption", OnSetOption);
            Messenger<int, int, float, string>.RemoveListener(gameObject, "DrameLor:SaveOption", OnSaveOption);
            Messenger<long, int, int, float, string>.RemoveListener(gameObject, "DrameLor:SetOptionForUser", OnSetOptionForUser);
            Messenger<int, int, CurrencyType>.RemoveListener(gameObject, "DrameLor:PurchaseOption", OnPurchaseOption);
            Messenger<int, int>.RemoveListener(gameObject, "DrameLor:SellbackOption", OnSellbackOption);
            Messenger<int, int>.RemoveListener(gameObject, "DrameLor:UseOption", OnUseOption);
            Messenger<int, int, bool>.RemoveListener(gameObject, "DrameLor:HasOption", OnHasOption);
            Messenger<long, int, int, bool>.RemoveListener(gameObject, "DrameLor:UserHasOption", OnUserHasOption);
            Messenger<Dictionary<int, UserOption>>.RemoveListener(gameObject, "DrameLor:GetUserOptions", OnGetUserOptions);
            Messenger<long, Dictionary<int, UserOption>>.RemoveListener(gameObject, "DrameLor:GetSpecificUserOptions", OnGetSpecificUserOptions);
            Messenger.RemoveListener(gameObject, "DrameLor:SaveUserOptions", SaveUserOptions);
            Messenger.RemoveListener(gameObject, "DrameLor:SaveAllUserOptions", SaveAllUserOptions);
            Messenger<long>.RemoveListener(gameObject, "DrameLor:SaveSpecificUserOptions", SaveSpecificUserOptions);
            Messenger<string, int?, int?, int, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:GetNewsByCategory", OnGetNewsByCategory);
            Messenger<int>.RemoveListener(gameObject, "DrameLor:InitPurchase", OnInitPurchase);
            Messenger<IapFinalizeRequest>.RemoveListener(gameObject, "DrameLor:FinalizePurchase", OnFinalizePurchase);
            Messenger<int, string>.RemoveListener(gameObject, "DrameLor:VerifyPurchase", OnVerifyPurchase);
            Messenger.RemoveListener(gameObject, "DrameLor:RefreshPurchase", OnRefreshPurchases);
            Messenger<string>.RemoveListener(gameObject, "DrameLor:RedeemPromoCode", OnUsePromoCode);
            Messenger<long>.RemoveListener(gameObject, "DrameLor:UnloadUser", OnUnloadUser);
            Messenger<string>.RemoveListener(gameObject, "DrameLor:SetAppSettings", OnSetAppSettings);
            Messenger<string>.RemoveListener(gameObject, "DrameLor:SetUserHandle", OnSetUserHandle);
            Messenger<long, QueuedRequest>.RemoveListener(gameObject, "DrameLor:SafeSaveUser", OnSafeSaveUser);
            Messenger<PlayerReportData>.RemoveListener(gameObject, "DrameLor:PlayerReport", OnPlayerReport);
            Messenger<int, int, bool>.RemoveListener(gameObject, "DrameLor:RequestOfflineAchievement", OnRequestOfflineAchievement);
            Messenger.RemoveListener(gameObject, "DrameLor:RequestOfflineMatchStart", OnRequestOfflineMatchStart);
            Messenger<bool, int, int, float, int, int>.RemoveListener(gameObject, "DrameLor:RequestOfflineMatchFinish", OnRequestOfflineMatchFinish);
            Messenger<long, int>.RemoveListener(gameObject, "DrameLor:RequestOnlineMatchFinish", OnRequestOnlineMatchFinish);
            Messenger<long, long, int>.RemoveListener(gameObject, "DrameLor:RequestHonorPlayer", OnRequestHonorPlayer);
            Messenger.RemoveListener(gameObject, "DrameLor:RequestDailyGame", OnRequestDailyGame);
            Messenger<int>.RemoveListener(gameObject, "DrameLor:RequestNewDailyGame", OnRequestNewDailyGame);
            Messenger<int[]>.RemoveListener(gameObject, "DrameLor:RequestCombineTech", OnRequestCombineTech);
            Messenger<long>.RemoveListener(gameObject, "DrameLor:RequestFinishTechCombine", OnRequestFinishTechCombine);
            Messenger<int>.RemoveListener(gameObject, "DrameLor:RequestCollectForgeElement", OnRequestCollectForgeElement);
            Messenger<int, int, int, int, int, int>.RemoveListener(gameObject, "DrameLor:RequestStageComplete", OnRequestStageComplete);
            Messenger<int, int, int, int>.RemoveListener(gameObject, "DrameLor:RequestStageContinue", OnRequestStageContinue);
            Messenger<int, int, int, int>.RemoveListener(gameObject, "DrameLor:RequestStageChest", OnRequestStageChest);
            Messenger<long, int, string>.RemoveListener(gameObject, "DrameLor:UpdateForgeLoadout", OnUpdateForgeLoadout);
            Messenger<long, int, string>.RemoveListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
            Messenger<long, int, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:GetForgeLoadout", OnGetForgeLoadout);
            Messenger<long, int, int, string>.RemoveListener(gameObject, "DrameLor:ForgeOption", OnForgeOption);
            Messenger<long, int, int>.RemoveListener(gameObject, "DrameLor:ForgeCombineOption", OnForgeCombineOption);
            Messenger<long, int>.RemoveListener(gameObject, "DrameLor:ForgeSmeltOption", OnForgeSmeltOption);
            Messenger<long, int, string, Dictionary<int, int>, List<string>>.RemoveListener(gameObject, "DrameLor:AutoForgeLoadout", OnAutoForgeLoadout);
            Messenger<string, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:GetSocialRequests", OnGetSocialRequests);
            Messenger<string, EndGamesAPI.SocialRequestAction, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:AcceptSocialRequest", OnAcceptSocialRequest);
            Messenger<JavaScriptCommunicator.SocialRequest, Dictionary<string, string>, SocialRequestSource>.RemoveListener(gameObject, "DrameLor:LogSocialRequest", OnLogSocialRequest);
            Messenger<CreateAccountRequest, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:CreateAccount", CreateAccount);
            Messenger<string, short>.RemoveListener(gameObject, "DrameLor:MetricsStartMatch", StartMetricsMatch);
            Messenger<SaveMatch, QueuedRequest>.RemoveListener(gameObject, "DrameLor:MetricsSaveMatch", SaveMetricsMatch);
            Messenger<int, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonShopDetail", DragonLoadShopDetail);
			Messenger<int, DragonShopDetail>.RemoveListener(gameObject, "DrameLor:GetDragonShopDetail", OnGetShopDetail);
            Messenger<long, int, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonPlayerStats", DragonLoadPlayerStats);
            Messenger<long, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonPlayerMatches", DragonLoadPlayerMatches);
            Messenger<long, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonPlayerAchievements", DragonLoadPlayerAchievements);
            Messenger<long, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonMatch", DragonLoadMatch);
            Messenger<ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonLeaderboard", DragonLoadLeaderboard);
            Messenger<ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDragonRotations", DragonLoadRotations);
            Messenger<int, bool>.RemoveListener(gameObject, "DrameLor:WakeUpRestingOption", OnRequestWakeUpRestingOption);
            Messenger<int, bool>.RemoveListener(gameObject, "DrameLor:RequestWakeUpRestingOption", OnRequestWakeUpRestingOptionElapsed);
            Messenger<long, int, int, string, PlatformExtraInfo.Platform>.RemoveListener(gameObject, "DrameLor:BanPlayer", OnBanPlayer);
            Messenger<int, int>.RemoveListener(gameObject, "DrameLor:FavoriteOptionChanged", OnFavoriteOptionChanged);
            Messenger<int, int>.RemoveListener(gameObject, "DrameLor:GetFavoriteOptions", OnGetFavoriteOptions);
            Messenger<string, Locale>.RemoveListener(gameObject, "DrameLor:LoadLocalOptions", LoadOptionsLocal);
            Messenger<string, ResponseFormat, int, ResponseDelegate>.RemoveListener(gameObject, "DrameLor:LoadDataFile", OnLoadDataFile);
            Messenger<System.DateTime>.RemoveListener(gameObject, "DrameLor:GetGameInfoTimeStamp", OnGetGameInfoTimeStamp);
            Messenger<long, int, int>.RemoveListener(gameObject, "DrameLor:RequestTierCombineOption", OnRequestTierCombineOption);
            Messenger.RemoveListener(gameObject, "DrameLor:ReconcileAdventureRewards", OnReconcileAdventureRewards);
            // Cleared only after every removal has run, so if a removal throws, the flag stays set
            // and a later OnDisable tries the whole list again.
            m_Enabled = false;
        }
    }

    /// <summary>
    /// Guarded by m_Ready, which is set only on the last step, so if a step outside the caught URL
    /// block throws, a later call repeats the whole setup, including the cache reset and the
    /// rebuilt user table.
    /// </summary>
    void Init()
	{
        if (m_Ready)
        {
            return;
        }

        // The disk-cache setting is applied before the reset and before any load below touches the
        // cache.
        QuavaVoAPICache.DiskCacheEnabled = m_AllowDiskCache;
        QuavaVoAPICache.Reset();

        // The table is rebuilt from scratch, discarding earlier entries; entry 0 is the shared
        // slot that IsLoading(type), HasLoaded(type), LoadStarted(type) and LoadFinished(type,
        // ...) use for loads not tied to one account.
        m_Users = new Dictionary<long, UserInfo>();
        m_Users.Add(0, new UserInfo());

        // setup local user
        m_LocalUser = GetUserInfo(m_LocalUserID);
        // The anonymous account is marked loaded locally with a fixed handle and is never
        // requested. A positive ID only gets the configured token copied onto its entry. Any other
        // ID leaves the local user as a bare table entry, and for ID 0 that is the shared slot.
        if (m_LocalUserID == AnonymousAccountID)
        {
			//setup the anonymous user account
            ApiLog(EndGamesAPI.LogLevel.WARNING, "Anonymous user");
            m_LocalUser = GetUserInfo(m_LocalUserID);
            m_LocalUser.AccountIsLoaded = true;
            m_LocalUser.m_UserInfo.Handle = "Dragonlord";
        }
        else if (m_LocalUserID > 0)
        {
            m_LocalUser.m_UserToken = m_LocalUserToken;
        }

        // dragon content does not rely on a web service, and thus does not need connection information to be set
        if (!string.IsNullOrEmpty(m_Url))
        {
            // URI parsing, address resolution and the prefetch all sit inside this try, so a
            // malformed m_Url or a failed lookup is logged as a URL init failure instead of
            // aborting Init; Preload still runs afterwards.
            try
            {
                // 1 << 30 is 1,073,741,824 bytes; the shift is done on an int literal, which fits
                // because 2^30 is below int.MaxValue, and the result is then widened to long.
                const long ONE_GB = 1 << 30;
                Caching.maximumAvailableDiskSpace = ONE_GB;

                // Prefetching the socket policy is necessary on Android so that the initial WWW calls to
                // attempt to load a policy also play nice.  More automatic handling of this used to exist in Unity
                // but before the policy was downloaded
                // return an error code.  Without the policy, Unity WWW loading will simply fail permanently, which is bad.
                // The cache will hold this data, so we only need to prefetch it once
                if (Application.webSecurityEnabled && m_RequestType != QuavaVoAPIWWW.Type.Default)
                {
                    // Prefetch the socket policy
                    System.Uri uri = new System.Uri(m_Url);
                    // The policy request goes to the resolved address string, not the host name
                    // taken from the URL.
                    System.Net.IPAddress address = uLink.NetworkUtility.ResolveAddress(uri.Host);
                    string address_string = address.ToString();

                    // Only actually prefetch the socket policy if it doesn't already exist
                    int k_MaxPrefetchTryCount = 5;
                    bool b_ConnectionSuccess = true;
                    // The loop makes up to five attempts and stops at the first one where
                    // PrefetchSocketPolicy returns true, which sets b_ConnectionSuccess to false.
                    // The flag therefore stays true only when all five attempts return false, and
                    // that case takes the error branch below. For example, results false, false,
                    // true end the loop after the third attempt and log success.
                    for (int i = 0; i < k_MaxPrefetchTryCount; ++i)
                    {
                        if (Security.PrefetchSocketPolicy(address_string, 843))
                        {
                            b_ConnectionSuccess = false;
                            break;
                        }
                    }

                    // Logging
                    if (b_ConnectionSuccess)
                    {
                        ApiLog(LogLevel.ERROR, "Socket Policy Prefetch Failure: " + address_string);
                    }
                    else
                    {
                        ApiLog(EndGamesAPI.LogLevel.NOTIFICATION, "Socket Policy Prefetch Success: " + address_string);
                    }
                }
            }
            catch (System.Exception e)
            {
                ApiLog(EndGamesAPI.LogLevel.ERROR, "URL Init Failure: " + e.ToString());
            }
        }

        // Preload runs whether or not the URL block succeeded, and before the anonymous finish
        // below, so m_Preloading already holds its types when that finish is reported.
        Preload();

        // the AnonymousID never occurs on the server and never even gets loaded.
        // so we should actually send the LOAD_FINISHED message back to the game.
        if (m_LocalUserID == AnonymousAccountID)
        {
            // Because the anonymous account is never fetched, this reports a successful USER_INFO
            // finish for it directly, with an empty message, so code waiting on that load can
            // proceed.
            LoadFinished(m_LocalUserID, EndGamesAPI.LoadType.USER_INFO, true, "");
        }

        // non-dragon friends are loaded all at once, dragon friends are loaded just like extended player data
        if (PlatformExtraInfo.IsTestMode() && m_LocalUserID > 0)
        {
            // The friend list is loaded here only in test mode and only for a positive local ID.
            LoadFriends(m_LocalUserID, m_LocalUserToken);
        }

        //see if we save on interval is defined
        if (m_SaveUserOptionsRemotely || m_SaveUserOptionsLocally)
        {
            // automatically set up save on time interval
            InvokeRepeating("DoUpdate", m_SaveUserOptionsInterval, m_SaveUserOptionsInterval);
        }

        // m_Ready is set before the Ready broadcast, so a listener that calls back into Init
        // during the broadcast returns at once instead of running setup again.
        m_Ready = true;
        Messenger.BroadcastToAllListeners("DrameLor:Ready");
	}

	/// <summary>
	/// Cache expiry and batch sending run on every call, before the save flags are checked, so a
	/// direct call with saving disabled still does that work.
	/// </summary>
	public void DoUpdate()
	{
		QuavaVoAPICache.FlushExpired();
        SendBatches();

        if (!m_SaveUserOptionsRemotely && !m_SaveUserOptionsLocally)
        {
			return;
		}else if (m_Agent == Agent.Server) {
			SaveAllUserOptions();
		}
		else {
			// m_LocalUser is assigned in Init, so DoUpdate needs Init to have run first; the
			// repeating schedule is only created there.
			if (m_LocalUser.IsDirty) {
				SaveUserInfo(m_LocalUser.m_UserInfo.EndAccountID, false);
			}
			SaveUserOptions();
		}
	}

    /** @brief sends any queued up request batches */
    public void SendBatches()
    {
        // Offline achievements are the only batched request sent from here.
        SendBatchedOfflineAchievements();
    }


    #region private-methods

    /// <summary>
    /// Lookup-or-create: an unknown ID gets a new UserInfo stamped with that ID, and it is stored
    /// before being returned. This means every query below adds an entry as a side effect; for
    /// example, HasLoaded(42, OPTIONS) on a table without 42 creates that entry before checking it.
    /// m_Users must already exist, and Init is what creates it.
    /// </summary>
    private UserInfo GetUserInfo(long EndAccountID)
    {
        UserInfo userInfo;
        if (!m_Users.TryGetValue(EndAccountID, out userInfo))
        {
            userInfo = new UserInfo();
            userInfo.m_UserInfo.EndAccountID = EndAccountID;
            m_Users.Add(EndAccountID, userInfo);
        }

        return userInfo;
    }

    /// <summary>
    /// Does nothing unless the local ID is positive, so the flags reach LoadAccount only for a real
    /// local account.
    /// </summary>
    private void Refresh(LoadAccountFlags loadFlags)
    {
        if (m_LocalUserID > 0)
        {
            LoadAccount(m_LocalUserID, loadFlags);
        }
    }

    /// <summary>
    /// The ref value is only read. When it is true, the whole API cache is cleared first, so the
    /// reloads below start from an empty cache. Options are reloaded only if loading is not NEVER
    /// and options have already loaded once on account 0. The local account refresh always follows.
    /// </summary>
    private void OnRefresh(ref bool forceWebLoad)
    {
        if (forceWebLoad) { QuavaVoAPICache.Reset(); }
        if (LoadStyle.NEVER != m_OptionsLoading && HasLoaded(LoadType.OPTIONS)) { LoadOptions(); }

        OnRefreshLocalAccount();
    }

    private void OnRefreshLocalAccount()
    {
        // load me
        if (m_LocalUserID > 0)
        {
            // Uses the same flags as Preload's account load, except that recent requests are
            // switched off for a refresh.
            LoadAccountFlags loadFlags = new LoadAccountFlags(true, m_LoadForgeLoadouts);
            loadFlags.RecentRequests = false;
            LoadAccount(m_LocalUserID, loadFlags);
        }
    }

    /// <summary>
    /// The ref parameter lets the code that sends the message read the local ID back out of the
    /// handler.
    /// </summary>
    private void OnGetLocalAccountID(ref long ID)
    {
        ID = m_LocalUserID;
    }

    private bool NeedsToPreload()
    {
        // True when any of the three categories (game info, options, user) is set to PRELOAD.
        return (LoadStyle.PRELOAD == m_GameInfoLoading || LoadStyle.PRELOAD == m_OptionsLoading || LoadStyle.PRELOAD == m_UserLoading);
    }

    private void Preload()
    {
        // With no PRELOAD category, completion is broadcast before any load starts, and only
        // LAZYLOAD categories begin here. Options and shop details load only when the local ID is
        // 0, and the account loads only when it is positive.
        if (!NeedsToPreload())
        {
            Messenger.BroadcastToAllListeners("DrameLor:PreloadComplete");

            if (LoadStyle.LAZYLOAD == m_GameInfoLoading)
            {
                LoadGameInfo();
            }

            if (LoadStyle.LAZYLOAD == m_OptionsLoading && m_LocalUserID == 0)
            {
                LoadOptions();
                LoadAllDragonShopDetails();
            }

            if (LoadStyle.LAZYLOAD == m_UserLoading && m_LocalUserID > 0)
            {
                LoadAccount(m_LocalUserID, new LoadAccountFlags(true, m_LoadForgeLoadouts));
            }
        }
        else
        {
            // With at least one PRELOAD category, the types to wait on are recorded first, and
            // then every category that is not NEVER starts, lazy ones included. For example, game
            // info set to PRELOAD, options set to LAZYLOAD and a local ID of 0 put only GAME_INFO
            // into m_Preloading, then start game info, options and shop details.
            if (LoadStyle.PRELOAD == m_GameInfoLoading)
            {
                m_Preloading.Add(LoadType.GAME_INFO);
            }

            if (LoadStyle.PRELOAD == m_OptionsLoading)
            {
                m_Preloading.Add(LoadType.OPTIONS);
                // Preloading options also waits on DRAGON_SHOP_DETAILS, matching the
                // LoadAllDragonShopDetails call that always follows LoadOptions in both branches.
                m_Preloading.Add(LoadType.DRAGON_SHOP_DETAILS);
            }

            if (LoadStyle.PRELOAD == m_UserLoading)
            {
                m_Preloading.Add(LoadType.USER_INFO);
            }

            if (LoadStyle.NEVER != m_GameInfoLoading) { LoadGameInfo(); }
            // The same ID split as in the lazy branch applies: options and shop details only for
            // local ID 0, and the account only for a positive ID.
            if (LoadStyle.NEVER != m_OptionsLoading && m_LocalUserID == 0)
            {
                LoadOptions();
                LoadAllDragonShopDetails();
            }
            if (LoadStyle.NEVER != m_UserLoading && m_LocalUserID > 0)
            {
                LoadAccount(m_LocalUserID, new LoadAccountFlags(true, m_LoadForgeLoadouts));
            }
        }
    }

    /// <summary>
    /// Adding a type that is already queued changes nothing, so a type appears at most once in an
    /// account's queue.
    /// </summary>
    private void QueueLoad(long EndAccountID, LoadType type)
    {
        UserInfo userInfo = GetUserInfo(EndAccountID);
        if (!userInfo.m_QueueLoading.Contains(type))
        {
            userInfo.m_QueueLoading.Add(type);
        }
    }

    /// <summary>
    /// With removeEntry true this is a test-and-clear: after one QueueLoad, the first call returns
    /// true and removes the entry, and a second call returns false.
    /// </summary>
    private bool IsLoadQueued(long EndAccountID, LoadType type, bool removeEntry)
    {
        UserInfo userInfo = GetUserInfo(EndAccountID);
        bool queued = userInfo.m_QueueLoading.Contains(type);
        if (removeEntry && queued)
        {
            userInfo.m_QueueLoading.Remove(type);
        }

        return queued;
    }

    /// <summary>
    /// Overloads without an account ID check and record state on entry 0, the shared slot created
    /// in Init.
    /// </summary>
    private bool IsLoading(LoadType type)
    {
        return IsLoading(0, type);
    }

    private bool IsLoading(long EndAccountID, LoadType type)
    {
        // Reads m_IsLoading, which is separate from m_HasLoaded, so a load in progress does not
        // count as loaded.
        UserInfo user = GetUserInfo(EndAccountID);
        return user.m_IsLoading.Contains(type);
    }

    private bool HasLoaded(LoadType type)
    {
        return HasLoaded(0, type);
    }

    private bool HasLoaded(long EndAccountID, LoadType type)
    {
        UserInfo user = GetUserInfo(EndAccountID);
        return user.m_HasLoaded.Contains(type);
    }

    /// <summary>
    /// Records the start on account 0; the account overload adds the type to that account's
    /// m_IsLoading set.
    /// </summary>
    private void LoadStarted(LoadType type)
    {
        LoadStarted(0, type);
    }

    private void LoadStarted(long EndAccountID, LoadType type)
    {
        UserInfo user = GetUserInfo(EndAccountID);
        // Only m_IsLoading changes here; m_HasLoaded is untouched until the load finishes.
        user.m_IsLoading.Add(type);
    }

    /// <summary>
    /// Forwards to the account overload with ID 0, the same overload Init calls directly for the
    /// anonymous account.
    /// </summary>
    private void LoadFinished(LoadType type, bool success, string msg)
    {
        LoadFinished(0, type, success, msg);
    }

    #endregion
}
# pragma warning restore 0108
