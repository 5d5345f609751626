using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// QuavaVo API Wrapper Class.
/// </summary>
public partial class EndGamesAPI : MonoBehaviour
{
	/// <summary> Called when a type of data has been finished loading. </summary>
	void LoadFinished(long EndAccountID, LoadType type, bool success, string msg)
	{
		ApiLog(LogLevel.NOTIFICATION, "API: LoadFinished: " + type.ToString() + ", Success: " + success.ToString() + ", Msg: " + msg);
		UserInfo info = GetUserInfo(EndAccountID);
		// A failed load is recorded in m_HasLoaded too, so m_HasLoaded means the load was
		// attempted and finished, not that it succeeded.
		info.m_IsLoading.Remove(type);
		if (!info.m_HasLoaded.Contains(type))
			info.m_HasLoaded.Add(type);

		switch (type)
		{
			case LoadType.GAME_INFO:
				if (success)
					Messenger.BroadcastToAllListeners("DrameLor:LoadGameInfoComplete");
				else
					Messenger<string>.BroadcastToAllListeners("DrameLor:LoadGameInfoError", ref msg);
				break;
			case LoadType.OPTIONS:
				if (success)
					Messenger.BroadcastToAllListeners("DrameLor:LoadOptionsComplete");
				else
					Messenger<string>.BroadcastToAllListeners("DrameLor:LoadOptionsError", ref msg);
				break;
			case LoadType.USER_INFO:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("DrameLor:LoadUserInfoCompleteForUser", ref EndAccountID);
					// IDs of zero or below are treated as the local user. SetHasLoaded(type) uses
					// account 0.
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("DrameLor:LoadUserInfoComplete");
						LocalizationManager.SetCurrency(m_LocalUser.m_UserInfo.CurrencyInfo);
					}
					// Game options and shop details are fetched only after a successful local user
					// load while m_Options is still null and options loading is enabled.
					if (EndAccountID == m_LocalUserID && m_OptionsLoading != LoadStyle.NONE && m_Options == null)
					{
						LoadOptions();
						LoadAllDragonShopDetails();
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("DrameLor:LoadUserInfoError", ref EndAccountID, ref msg);
				}
				break;
			case LoadType.USER_INFO_REFRESH:
			case LoadType.SAVE_USER_INFO:
				// A refresh or save result for an account not yet loaded is only logged here, with
				// no type-specific message. The generic error and preload handling below still
				// run.
				if (!info.AccountIsLoaded)
				{
					ApiLog(LogLevel.WARNING, "Got a " + type + " message before account was loaded!");
				}
				else if (success)
				{
					Messenger<long>.BroadcastToAllListeners("DrameLor:UserInfoRefreshedForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("DrameLor:UserInfoRefreshed");
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("DrameLor:LoadUserInfoError", ref EndAccountID, ref msg);
				}
				break;
			case LoadType.USER_OPTIONS:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("DrameLor:LoadUserOptionsCompleteForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("DrameLor:LoadUserOptionsComplete");
					}
				}
				else
				{
					Messenger<long, string>.BroadcastToAllListeners("DrameLor:LoadUserOptionsError", ref EndAccountID, ref msg);
				}
				break;
			case LoadType.SAVE_USER_OPTIONS:
				if (success)
					Messenger<long>.BroadcastToAllListeners("DrameLor:UserOptionsSaved", ref EndAccountID);
				else
					Messenger<long, string>.BroadcastToAllListeners("DrameLor:SaveUserOptionsError", ref EndAccountID, ref msg);
				break;
			case LoadType.FRIENDS:
				if (success)
				{
					Messenger<long>.BroadcastToAllListeners("DrameLor:LoadFriendsCompleteForUser", ref EndAccountID);
					if (EndAccountID == m_LocalUserID || EndAccountID <= 0)
					{
						Messenger.BroadcastToAllListeners("DrameLor:LoadFriendsComplete");
					}
				}
				else
				{
					// Unlike the other failures, this one carries no account ID.
					Messenger<string>.BroadcastToAllListeners("DrameLor:LoadFriendsError", ref msg);
				}
				break;
		}

		if (!success)
		{
			// FRIENDS failures are logged only as warnings, because an empty friends list is also
			// reported as a failure.
			ApiLog(type == LoadType.FRIENDS ? LogLevel.WARNING : LogLevel.ERROR, string.Format("API: LoadFailed [{0}] {1}", type, msg));
			Messenger<LoadType, string>.BroadcastToAllListeners("DrameLor:LoadError", ref type, ref msg);

			// If we're preloading, add this error to the list
			if (m_Preloading.Contains(type))
				m_PreloadError.Add(type, msg);
		}

		// If we're preloading, remove load type and see if we're done
		if (m_Preloading.Count > 0)
		{
			m_Preloading.Remove(type);
			if (m_Preloading.Count == 0)
			{
				if (m_PreloadError.Count > 0)
				{
					ApiLog(LogLevel.WARNING, "API: PreloadFailed");
					// Passed by ref, so listeners get the stored error dictionary itself, not a
					// copy.
					Messenger<Dictionary<LoadType, string>>.BroadcastToAllListeners("DrameLor:PreloadFailed", ref m_PreloadError);
				}
				else
				{
					ApiLog(LogLevel.NOTIFICATION, "API: PreloadComplete");
					Messenger.BroadcastToAllListeners("DrameLor:PreloadComplete");
				}
			}
		}
	}

	/// <summary> Something that doesn't have data but should be considered complete </summary>
	/// <param name = "type">The type.</param>
	void SetHasLoaded(LoadType type)
	{
		// Account ID 0 is the key used for loads not tied to a player.
		SetHasLoaded(0, type);
	}

	/// <summary> Something that doesn't have data but should be considered complete </summary>
	/// <param name = "type">The type.</param>
	void SetHasLoaded(long EndAccountID, LoadType type)
	{
		UserInfo info = GetUserInfo(EndAccountID);
		info.m_HasLoaded.Add(type);
	}

	/// <summary>Sets the API endpoint (host), default user information (accountID, userToken), and default language.</summary>
	/// <param name="host">URL of an QuavaVo API endpoint or a <code>EndGamesAPI.Environment</code>. Leaving it null or empty will leave it unchanged.</param>
	/// <param name="endAccountID">Default <code>UserRecord</code> account ID on QuavaVo to load when the game needs to load a user, such as displaying stats on the main menu.</param>
	/// <param name="userToken">User token of the account, which is a random security token for low-security authentication. Can be null to leave it unchanged.</param>
	/// <param name="language">Language of the game.  Defined in LanguageTable. Can be null to leave it unchanged.</param>
	void OnSetApiSettings(ref string host, ref long endAccountID, ref string userToken, ref string language)
	{
		// The token is masked only when it has a value; a null or empty token is logged as is.
		ApiLog(LogLevel.IMPORTANT, String.Format("API Settings: url: {0}, endAccountID: {1}, userToken: {2}, language: {3}", host, endAccountID, string.IsNullOrEmpty(userToken) ? userToken : "***", language));

		// This is reset on every call, so a custom URL from an earlier call is not kept. An empty
		// host, or one naming an environment, resolves to that environment's entry in m_ApiUrls.
		m_Url = null;
		if (!string.IsNullOrEmpty(host))
		{
			Environment env = Environment.DEFAULT;
			// The host is upper-cased before parsing, so environment names match in any case.
			// Anything that does not parse is used as a literal URL with its original case. A host
			// parsing to DEFAULT keeps the current environment.
			if (Utilities.TryParse<Environment>(env, host.ToUpper(), out env))
			{
				if (env != Environment.DEFAULT)
					m_Environment = env;
			}
			else
				m_Url = host;
		}
		if (string.IsNullOrEmpty(m_Url))
			m_Url = m_ApiUrls[m_Environment];

		bool accountChanged = false;
		// Any other value, such as 0 or an unlisted negative ID, leaves the local account as it
		// was.
		if (endAccountID == AnonymousAccountID || endAccountID == PendingAccountID || endAccountID > 0)
		{
			accountChanged = (endAccountID != m_LocalUserID);
			m_LocalUserID = endAccountID;
		}

		if (!string.IsNullOrEmpty(userToken))
			m_LocalUserToken = userToken;

		if (!string.IsNullOrEmpty(language))
			LocalizationManager.SetLocale(language);

		// A direct reload happens only when already ready and the account really changed. Every
		// other call, including a repeat with the same account, goes through Init().
		if (m_Ready && accountChanged)
		{
			// The local user entry is switched before loading, so local queries read the new
			// account's cache from this point on.
			m_LocalUser = GetUserInfo(m_LocalUserID);
			LoadAccount(m_LocalUserID, new QuavaVoAPIModels.LoadAccountFlags(true, m_LoadForgeLoadouts));
			m_LocalUser.m_UserToken = m_LocalUserToken;
		}
		else
		{
			Init();
		}
	}

	#region "Games"
	/// <summary>Loads data for the current game.</summary>
	void LoadGameInfo()
	{
		StartCoroutine(LoadGameInfoAsync(m_LoadGameLevels, m_LoadMasteryLevels));
	}

	/// <summary> Async loading of game data. </summary>
	/// <param name="getLevels">Should we load game levels?</param>
	/// <param name="getMasteryLevels">Should we load game mastery levels?</param>
	IEnumerator LoadGameInfoAsync(bool getLevels, bool getMasteryLevels)
	{
		// If we're already loading, exit.
		if (IsLoading(LoadType.GAME_INFO))
			yield break;
		LoadStarted(LoadType.GAME_INFO);

		Hashtable parameters = new Hashtable() { { "GetLevels", getLevels }, { "GetMasteryLevels", getMasteryLevels } };
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("game", parameters);
		yield return StartCoroutine(ApiGet(apiReq));

		// Process Data
		QuavaVoAPIModels.GameInfoResponse response;
		try
		{
			response = apiReq.Deserialize<QuavaVoAPIModels.GameInfoResponse>();
			if (!response.success)
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			if (response.GameInfo == null)
				throw new Exception("-10005:No Game Info returned");

			m_GameInfo = response.GameInfo;
			m_ServerTimeAtLoadFinished = response.ServerUTCTime;

			// This is rebuilt as a new dictionary on each load, so references handed out earlier
			// by OnGetGameLevels keep the old table. Dictionary.Add throws on a repeated Lvl,
			// failing the whole GAME_INFO load.
			m_GameLevels = new Dictionary<short, QuavaVoAPIModels.GameLevel>();
			if (response.Levels != null)
			{
				foreach (QuavaVoAPIModels.GameLevel level in response.Levels)
					m_GameLevels.Add(level.Lvl, level);
			}

			// Same rules as the game levels: a new instance per load, and a repeated Lvl fails the
			// load.
			m_MasteryLevels = new Dictionary<short, QuavaVoAPIModels.GameLevel>();
			if (response.MasteryLevels != null)
			{
				foreach (QuavaVoAPIModels.GameLevel level in response.MasteryLevels)
					m_MasteryLevels.Add(level.Lvl, level);
			}
		}
		catch (Exception exc)
		{
			// Error text follows "code:description". Server errors use the response code, and
			// local failures use negative codes such as -10005.
			string err = exc.Message;
			ApiLog(LogLevel.ERROR, "DrameLor:LoadGameInfoError: " + err);
			LoadFinished(LoadType.GAME_INFO, false, err);
			yield break;
		}

		// Load language file if it's specified
		if (!string.IsNullOrEmpty(response.GameInfo.LanguageFile))
		{
			// Assume game info's path
			QuavaVoAPIModels.ResponseDelegate callback = (QuavaVoAPIModels.ResponseDelegate)LocalizationManager.OnLanguageFileLoaded;
			// GAME_INFO is reported finished only after this coroutine ends. The CDN path and the
			// file name are joined with Path.Combine.
			yield return StartCoroutine(LoadDataFileAsync(Path.Combine(response.GameInfo.SecureCdnPath,response.GameInfo.LanguageFile),
				ResponseFormat.JSON, 2592000, callback));
		}

		ApiLog(LogLevel.NOTIFICATION, "DrameLor: Game Info Load");
		LoadFinished(LoadType.GAME_INFO, true, null);
	}

	/// <summary>Retrieves the <code>GameRecord</code> for the current game.</summary>
	/// <param name="gameInfo"><code>GameRecord</code> of the current game.</param>
	void OnGetGameInfo(ref QuavaVoAPIModels.GameRecord gameInfo)
	{
		if (m_GameInfo == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get GameInfo but it doesn't exist.");
		else
			gameInfo = m_GameInfo;
	}

	/// <summary>Retrieves all <code>GameLevel</code>s for the current game.</summary>
	/// <param name="levels">Dictionary of all the <code>GameLevel</code>s of the current game.</param>
	void OnGetGameLevels(ref Dictionary<short, QuavaVoAPIModels.GameLevel> levels)
	{
		// Hands out the stored instance, which is null until game info has loaded.
		levels = m_GameLevels;
	}

	/// <summary>Retrieves one <code>GameLevel</code> for the current game.</summary>
	/// <param name="lvl">Specific level to retrieve.</param>
	/// <param name="level">Specific <code>GameLevel</code> of the current game.</param>
	void OnGetGameLevel(ref short lvl, ref QuavaVoAPIModels.GameLevel level)
	{
		// Before the tables load, level is left as passed in. Once they are loaded, a missing
		// level sets it to null through TryGetValue.
		if (m_GameLevels != null)
			m_GameLevels.TryGetValue(lvl, out level);
	}

	/// <summary>Retrieves all <code>GameLevel</code>s defining the levels in the currency mastery system.</summary>
	/// <param name="levels">Dictionary of all the <code>GameLevel</code>s of the current game.</param>
	void OnGetMasteryLevels(ref Dictionary<short, QuavaVoAPIModels.GameLevel> levels)
	{
		levels = m_MasteryLevels;
	}

	/// <summary>Retrieves one <code>GameLevel</code> defining a level in the currency mastery system.</summary>
	/// <param name="lvl">Specific level to retrieve.</param>
	/// <param name="level">Specific <code>GameLevel</code> of the current game.</param>
	void OnGetMasteryLevel(ref short lvl, ref QuavaVoAPIModels.GameLevel level)
	{
		if (m_MasteryLevels != null)
			m_MasteryLevels.TryGetValue(lvl, out level);
	}

	/// <summary>Retrieves the date corresponding with when we got the game info.</summary>
	/// <param name="getGameInfoTimeStamp">Timestamp of the server when the game info finished downloading</param>
	void OnGetGameInfoTimeStamp(ref DateTime getGameInfoTimeStamp)
	{
		getGameInfoTimeStamp = m_ServerTimeAtLoadFinished;
	}
	#endregion

	#region "Account Management"
	/// <summary>Event to save recent requests.</summary>
	/// <param name="EndAccountID">QuavaVo account ID.  If not provided, takes from currently logged in user.</param>
	/// <param name="RequestID">Type of recent request (e.g. item sets).</param>
	/// <param name="Requests">The request value to save.</param>
	void OnSetUserRecentRequests(ref long EndAccountID, ref string RequestID, ref string[] Requests)
	{
		// A negative ID means the local user, and the caller's variable is rewritten to that ID.
		// Nothing is stored if the account is not loaded.
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			if (!info.m_UserRecentRequests.ContainsKey(RequestID))
			{
				info.m_UserRecentRequests.Add(RequestID, Requests);
			}
			else
			{
				info.m_UserRecentRequests[RequestID] = Requests;
			}
		}
	}

	/// <summary>Creates a new QuavaVo account.</summary>
	/// <param name="request"> Specifies the requested account request parameters. </param>
	/// <param name="callback"> Direct callback that is called when the API request is completed. </param>
	void CreateAccount(ref QuavaVoAPIModels.CreateAccountRequest request, ref QuavaVoAPIModels.ResponseDelegate callback)
	{
		StartCoroutine(CreateAccountAsync(request, callback));
	}

	/// <summary>Coroutine to create an account.</summary>
	/// <remarks>This is an asynchronous operation.</remarks>
	public IEnumerator CreateAccountAsync(QuavaVoAPIModels.CreateAccountRequest request, QuavaVoAPIModels.ResponseDelegate callback = null)
	{
		Hashtable paramList = new Hashtable
		{
			{ "PlatformUserID", request.PlatformUserID},
			{ "GetRecord", request.GetRecord.ToString() }
		};

		if (!String.IsNullOrEmpty(request.UserToken))
			paramList.Add("UserToken", request.UserToken);
		if (request.PlatformUserID2 != null)
			paramList.Add("PlatformUserID2", request.PlatformUserID2);

		// The handle is sent Base64-encoded under Handle64, not as plain text.
		Hashtable postData = new Hashtable() {
				{ "Handle64", Utilities.Base64Encode(request.Handle) }
		};

		if (!string.IsNullOrEmpty(request.ImageUrl))
			postData.Add("ImageUrl", request.ImageUrl);
		if (request.TimezoneOffset != null)
			postData.Add("TimezoneOffset", request.TimezoneOffset.ToString());
		if (request.Email != null)
			postData.Add("Email", request.Email);
		if (request.Locale != null)
			postData.Add("Locale", request.Locale);
		if (request.IpAddress != null)
			postData.Add("IP", request.IpAddress);

		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/create", paramList, postData, 0f)
		{
			MaxTries = 1,
			Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
		};
		// Unlike the loads, account creation has no in-progress guard, so each call sends its own
		// request.
		if (callback != null)
		{
			apiReq.Callback += callback;
		}
		yield return StartCoroutine(ApiGet(apiReq));

		// Process Data
		try
		{
			// Any exception thrown by DoCallback becomes an DrameLor:CreateAccountError broadcast
			// instead of ending the coroutine.
			apiReq.DoCallback<QuavaVoAPIModels.AccountCreateResponse>();
		}
		catch (Exception exc)
		{
			string err = exc.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:CreateAccountError: " + err);
			Messenger<string>.BroadcastToAllListeners("DrameLor:CreateAccountError", ref err);
		}
	}

	#region "User Information"
	/// <summary> Load the user information async. </summary>
	/// <param name = "EndAccountID">Account ID</param>
	/// <param name="loadFlags">QuavaVoAPIModels.LoadAccountFlags enum as to what should be loaded for the account.</param>
	void LoadAccount(long EndAccountID, QuavaVoAPIModels.LoadAccountFlags loadFlags)
	{
		StartCoroutine(LoadAccountAsync(EndAccountID, loadFlags));
	}

	/// <summary> Load the user information async. </summary>
	/// <param name = "EndAccountID">Account ID</param>
	void LoadAccount(long EndAccountID)
	{
		LoadAccount(EndAccountID, new QuavaVoAPIModels.LoadAccountFlags(false, false));
	}

	/// <summary> Async load the user profile </summary>
	/// <param name = "EndAccountID">Account ID</param>
	/// <param name="loadFlags">QuavaVoAPIModels.LoadAccountFlags enum as to what should be loaded for the account.</param>
	/// <remarks>Caches file to be used while offline</remarks>
	IEnumerator LoadAccountAsync(long EndAccountID, QuavaVoAPIModels.LoadAccountFlags loadFlags)
	{
		UserInfo info = GetUserInfo(EndAccountID);
		// The first load of an account reports USER_INFO and later ones report USER_INFO_REFRESH,
		// which LoadFinished handles differently. The in-progress guard is per account and type.
		LoadType loadType = (!info.AccountIsLoaded) ? LoadType.USER_INFO : LoadType.USER_INFO_REFRESH;

		// If we're already loading, exit.
		if (IsLoading(EndAccountID, loadType))
			yield break;
		LoadStarted(EndAccountID, loadType);

		Hashtable parameters = new Hashtable(){
			{"ID", EndAccountID.ToString()},
			{"GetOptions", loadFlags.Options},
			{"GetMasteries", loadFlags.Masteries},
			{"GetAppointments", loadFlags.Appointments},
			{"GetRecentRequests", loadFlags.RecentRequests},
			{"GetStreamLockouts", loadFlags.StreamLockouts},
			{"GetDisciplines", loadFlags.Disciplines},
			{"GetForgeLoadouts", loadFlags.ForgeLoadouts}
		};
		// A known platform from the flags replaces the cached one. UNKNOWN keeps whatever was
		// stored before.
		if (loadFlags.Platform != PlatformExtraInfo.Platform.UNKNOWN)
			info.m_Platform = loadFlags.Platform;

		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account", parameters, null)
		{
			Encrypt = (m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS)
		};
		yield return StartCoroutine(ApiGet(apiReq));
		m_SceneChangeAwaitingRefresh = false;	// I don't think we want m_SceneChangeAwaitingRefresh and also don't want to
												//  wait until we've processed request before setting it false.

		// Process Data
		try
		{
			QuavaVoAPIModels.UserInfoResponse response = apiReq.Deserialize<QuavaVoAPIModels.UserInfoResponse>();
			if (!response.success)
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			if (response.UserInfo == null)
				throw new Exception("-10006:No User Info returned");

			info.m_UserInfo = response.UserInfo;
			// The server record's Platform is overwritten with the cached value, which may still
			// be UNKNOWN.
			info.m_UserInfo.Platform = info.m_Platform;
			// This is set before the optional sections are copied. If one of them throws, the
			// account still counts as loaded while the load itself is reported as failed.
			info.AccountIsLoaded = true;

			if (loadFlags.Masteries)
			{
				//Clear out out to prevent extrenuous storage.
				info.m_UserMasteries.Clear();

				//Fill it in, if we have usermasteries to fill in with.
				if (response.UserMasteries != null && response.UserMasteries.Count > 0)
				{
					foreach (QuavaVoAPIModels.UserMastery mastery in response.UserMasteries)
					{
						// Indexer assignment, so a repeated OptionID overwrites the earlier entry
						// rather than throwing.
						info.m_UserMasteries[mastery.OptionID] = mastery;
					}
				}
			}

			if (loadFlags.Appointments)
			{
				//Clear out out to prevent extrenuous storage.
				info.m_UserAppointments.Clear();

				//Fill it in, if we have userappointments to fill in with.
				if (response.UserAppointments != null && response.UserAppointments.Count > 0)
				{
					foreach (QuavaVoAPIModels.UserAppointment appointment in response.UserAppointments)
					{
						// The server sends a remaining duration in seconds, and it becomes an
						// absolute UTC time when the response is processed. For example,
						// FinishDuration 90 handled at 12:00:00 gives 12:01:30. Time spent on the
						// request itself is not subtracted.
						appointment.FinishTime = DateTime.UtcNow.AddSeconds(appointment.FinishDuration);
						info.m_UserAppointments.Add(appointment);
					}
				}
			}

			// Recent requests and stream lockouts are replaced only when the server sends them. A
			// null leaves the old cache, unlike masteries and loadouts, which are cleared first.
			if (loadFlags.RecentRequests && response.UserRecentRequests != null)
			{
				info.m_UserRecentRequests = response.UserRecentRequests;
			}

			if (loadFlags.StreamLockouts && response.UserStreamLockouts != null)
			{
				info.m_UserStreamLockouts = response.UserStreamLockouts;
			}

			if (loadFlags.Disciplines)
			{
				//Fill it in, if we have userdisciplines to fill in with.
				if (response.UserDisciplines != null && response.UserDisciplines.Count > 0)
				{
					info.m_UserDisciplines = response.UserDisciplines;
				}
				else
				{
					// This clears the cached list in place, so a list a caller got earlier from
					// OnGetUserDisciplines is the same instance and is emptied too. A non-empty
					// response replaces the reference instead.
					info.m_UserDisciplines.Clear();
				}
			}

			if (loadFlags.ForgeLoadouts)
			{
				info.m_UserForgeLoadouts.Clear();
				if (response.UserForgeLoadouts != null && response.UserForgeLoadouts.Count > 0)
				{
					foreach (QuavaVoAPIModels.UserForgeLoadout fl in response.UserForgeLoadouts)
					{
						// Dictionary.Add throws on a repeated OptionID, which fails the whole
						// account load. Masteries above use the indexer and keep the last
						// duplicate instead.
						info.m_UserForgeLoadouts.Add(fl.OptionID, fl);
					}
				}
			}

			if (loadFlags.Options)
			{
				// USER_OPTIONS is marked loaded directly here, without LoadStarted or LoadFinished
				// being called for it.
				SetUserOptions(EndAccountID, response.UserOptions);

				if (!info.m_HasLoaded.Contains(LoadType.USER_OPTIONS))
				{
					info.m_HasLoaded.Add(LoadType.USER_OPTIONS);
				}
			}

			// Kept inside the try: if LoadFinished or any listener it broadcasts to throws, the
			// catch below calls LoadFinished again for the same load with success false. Listeners
			// can then get both a complete and an error message for one request.
			LoadFinished(EndAccountID, loadType, true, null);
			ApiLog(LogLevel.NOTIFICATION, "DrameLor: User Info Load (" + EndAccountID + ")-" + loadType);
		}
		catch (Exception exc)
		{
			string err = exc.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:LoadUserInfoError:" + EndAccountID.ToString() + " " + err);
			LoadFinished(EndAccountID, loadType, false, err);
		}
	}

	/// <summary> Async load the user profile </summary>
	/// <param name = "EndAccountID">Account ID</param>
	IEnumerator LoadAccountAsync(long EndAccountID)
	{
		return LoadAccountAsync(EndAccountID, new QuavaVoAPIModels.LoadAccountFlags(false, false));
	}

	/// <summary>Is the local user fully loaded?</summary>
	/// <param name="isLoaded">If the user is fully loaded.</param>
	void OnIsUserLoaded(ref bool isLoaded)
	{
		isLoaded = (m_LocalUser != null && m_LocalUser.AccountIsLoaded);
	}

	/// <summary>Is the game going to refresh userinfo?</summary>
	/// <param name="isAwaiting">If it's awaiting refreshed user info.</param>
	void OnIsAwaitingSceneChangeRefresh(ref bool isAwaiting)
	{
		isAwaiting = m_SceneChangeAwaitingRefresh;
	}

	#endregion

	#region "Friends List"

	/// <summary>Load all User friends</summary>
	/// <param name = "EndAccountID">Account ID</param>
	public void LoadFriends(long EndAccountID, string UserToken)
	{
		StartCoroutine(LoadFriendsAsync(EndAccountID, UserToken));
	}

	/// <summary> Load all user friends</summary>
	/// <param name = "EndAccountID">Account ID</param>
	/// <param name = "UserToken">User Token - Required for all secured requests.</param>
	IEnumerator LoadFriendsAsync(long EndAccountID, string UserToken)
	{
		// If we're already loading, exit.
		if (IsLoading(LoadType.FRIENDS))
			yield break;
		LoadStarted(LoadType.FRIENDS);

		Hashtable parameters = new Hashtable() { { "ID", EndAccountID }, { "UserToken", UserToken } };
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("friends", parameters, null)
		{
			MaxTries = 1
		};
		yield return StartCoroutine(ApiGet(apiReq));

		// Process data
		try
		{
			QuavaVoAPIModels.FriendList response = apiReq.Deserialize<QuavaVoAPIModels.FriendList>();
			if (!response.success)
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			// An empty list counts as a failure, and the previously cached list is left in place.
			if (response.FriendInfo == null || response.FriendInfo.Count == 0)
				throw new Exception("-10007:No friends returned");

			UserInfo info = GetUserInfo(EndAccountID);
			info.m_FriendList = response;
			LoadFinished(LoadType.FRIENDS, true, null);
		}
		catch (Exception exc)
		{
			string err = exc.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:LoadFriendsError: " + err);
			LoadFinished(LoadType.FRIENDS, false, err);
		}
	}
	#endregion
	#endregion

	#region "Notification/Event Receivers"

	/// <summary>Sets the local user's security token for low-security authentication.</summary>
	/// <param name="userToken">Token to set.</param>
	void SetUserToken(ref string userToken)
	{
		ApiLog(LogLevel.NOTIFICATION, "SetUserToken");
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to set UserToken before setting Account ID");
		else
			m_LocalUser.m_UserToken = userToken;
	}

	/// <summary>Loads friends of the current user.</summary>
	void OnLoadFriends()
	{
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to LoadFriends before setting Account ID");
		else
			LoadFriends(m_LocalUserID, m_LocalUserToken);
	}

	/// <summary>Loads friends of the current user.</summary>
	void OnLoadFriendsForUser(ref long endAccountID)
	{
		// Other users' friends are requested with an empty token.
		LoadFriends(endAccountID, string.Empty);
	}

	/// <summary> Load the user profile </summary>
	/// <param name = "EndAccountID">Account ID</param>
	/// <param name="loadFlags">QuavaVoAPIModels.LoadAccountFlags enum as to what should be loaded for the account.</param>
	void OnLoadAccount(ref long endAccountID, ref QuavaVoAPIModels.LoadAccountFlags loadFlags)
	{
		LoadAccount(endAccountID, loadFlags);
	}

	/// <summary>Returns the current user's friends.</summary>
	/// <param name="friendsList">Current user's friends list.</param>
	void OnGetFriends(ref QuavaVoAPIModels.FriendList friendsList)
	{
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to GetFriends before setting Account ID");
		else
			friendsList = m_LocalUser.m_FriendList;
	}

	/// <summary>Returns the friends account list for a user</summary>
	/// <param name="endAccountID">QuavaVo account ID relevant to the query.</param>
	/// <param name="friendsList">Current querries friends list.</param>
	void OnGetFriendsForUser(ref long endAccountID, ref QuavaVoAPIModels.FriendList friendsList)
	{
		UserInfo info = GetUserInfo(endAccountID);
		friendsList = info.m_FriendList;
	}

	/// <summary>Returns data about the current user.</summary>
	/// <param name="userInfo">Data about the current user.</param>
	void OnGetUserInfo(ref QuavaVoAPIModels.UserRecord userInfo)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserInfo before setting Account ID");
			userInfo = new QuavaVoAPIModels.UserRecord();
		}
		else
			userInfo = m_LocalUser.m_UserInfo;
	}

	/// <summary>Returns data about a specified user.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of user to retrieve.</param>
	/// <param name="userInfo">Data about queried user.</param>
	void OnGetSpecificUserInfo(ref long EndAccountID, ref QuavaVoAPIModels.UserRecord userInfo)
	{
		UserInfo info;
		// Unlike OnGetUserInfo, this returns null rather than an empty record when the account is
		// missing or not loaded.
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			userInfo = info.m_UserInfo;
		else
			userInfo = null;
	}

	/// <summary>Returns data about the user's level of mastery over a given currency, specified by <c>OptionID</c>.</summary>
	/// <param name="optionID">OptionID of the currency. Refer to GameConstants.cs</param>
	/// <param name="mastery">User's mastery level for the currency in question.</param>
	void OnGetUserMastery(ref int optionID, ref QuavaVoAPIModels.UserMastery mastery)
	{
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserMastery before setting Account ID");
		// TryGetValue sets mastery to null on a miss, so the fallback here gives the caller a
		// non-null UserMastery in every case.
		if (m_LocalUser == null || !m_LocalUser.m_UserMasteries.TryGetValue(optionID, out mastery))
			mastery = new QuavaVoAPIModels.UserMastery();
	}

	/// <summary>Returns data about a specified user's level of mastery over a given currency, specified by <c>OptionID</c>.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="optionID">OptionID of the currency. Refer to GameConstants.cs</param>
	/// <param name="mastery">Queried user's mastery level for the currency in question.</param>
	void OnGetSpecificUserMastery(ref long EndAccountID, ref int optionID, ref QuavaVoAPIModels.UserMastery mastery)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			if (!info.m_UserMasteries.TryGetValue(optionID, out mastery))
				mastery = new QuavaVoAPIModels.UserMastery();
		}
		else
			mastery = new QuavaVoAPIModels.UserMastery();
	}

	/// <summary>Returns an array of all user masteries.</summary>
	/// <param name="userMasteries">Current users dictionary of user masteries.</param>
	void OnGetUserMasteries(ref Dictionary<int, QuavaVoAPIModels.UserMastery> userMasteries)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserMasteries before setting Account ID");
			userMasteries = new Dictionary<int, QuavaVoAPIModels.UserMastery>();
		}
		else
			userMasteries = m_LocalUser.m_UserMasteries;
	}

	/// <summary>Returns an array of all user masteries for the specified user.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="userMasteries">Queried users set of user masteries.</param>
	void OnGetSpecificUserMasteries(ref long EndAccountID, ref Dictionary<int, QuavaVoAPIModels.UserMastery> userMasteries)
	{
		UserInfo info;
		// Returns the cached dictionary itself, so changes made by the caller alter the cache.
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			userMasteries = info.m_UserMasteries;
		else
			userMasteries = null;
	}

	/// <summary>Returns a collection of user appointments.</summary>
	/// <param name="userAppointments">User appointments dictated by appointmentID.</param>
	/// <param name="appointmentID">ID of appintment, if set at zero the full list of user appointments will be queried. The value is changed to the index of the queried appointment.</param>
	void OnGetUserAppointments(ref List<QuavaVoAPIModels.UserAppointment> userAppointments, ref int appointmentID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserMasteries before setting Account ID");
			userAppointments = new List<QuavaVoAPIModels.UserAppointment>();
		}
		else
			OnGetSpecificUserAppointments(ref m_LocalUser.m_UserInfo.EndAccountID, ref userAppointments, ref appointmentID);
	}

	/// <summary>Returns a collection of user appointments for the specified user.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="userAppointments">Queried user's user appointments dictated by appointmentID.</param>
	/// <param name="appointmentID">ID of appintment, if set at zero the full list of user appointments will be queried. The value is changed to the index of the queried appointment.</param>
	void OnGetSpecificUserAppointments(ref long EndAccountID, ref List<QuavaVoAPIModels.UserAppointment> userAppointments, ref int appointmentID)
	{
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
		{
			// A non-zero ID returns a new filtered list, which may be empty or hold several
			// entries. Zero returns the cached list itself.
			if (appointmentID != 0)
			{
				userAppointments = new List<QuavaVoAPIModels.UserAppointment>();
				foreach (QuavaVoAPIModels.UserAppointment appt in info.m_UserAppointments)
				{
					if (appt.AppointmentID == appointmentID)
					{
						userAppointments.Add(appt);
					}
				}
			}
			else
				userAppointments = info.m_UserAppointments;
		}
		else
			userAppointments = null;
	}

	/// <summary>Returns data about a user's recent requests, such as item sets, for the current user.  Uses "null"string for no requests, so call sparingly.</summary>
	/// <param name="EndAccountID">QuavaVo account ID, e.g. of querying user. If not provided, takes from currently logged in user.</param>
	/// <param name="recentRequests">Dictionary of recent requests.</param>
	void OnGetUserRecentRequests(ref long EndAccountID, ref QuavaVoAPIModels.UserRecentRequests recentRequests)
	{
		// A negative ID is replaced by the local user ID. Because it is passed by ref, the caller
		// sees the resolved ID.
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			recentRequests = info.m_UserRecentRequests;
		else
			recentRequests = null;
	}

	/// <summary>Returns the locked out status of a user for anyone who streams their games.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="streamLockouts">User's lockout status for streamers.</param>
	void OnGetUserStreamLockouts(ref long EndAccountID, ref QuavaVoAPIModels.UserStreamLockouts streamLockouts)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			streamLockouts = info.m_UserStreamLockouts;
		else
			streamLockouts = null;
	}

	/// <summary>Get the user's disciplines. Passing a -1 for EndAccountID will retrieve the current user.</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="userDisciplines">User's disciplines.</param>
	void OnGetUserDisciplines(ref long EndAccountID, ref List<QuavaVoAPIModels.UserDiscipline> userDisciplines)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			userDisciplines = info.m_UserDisciplines;
		else
			userDisciplines = null;
	}

	/// <summary>Get forge loadouts for current user</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="userForgeLoadouts">User's forge loadouts.</param>
	/// <remarks>Call OnLoadAccount on QuavaVoApi.prefab to load account with forge loadouts</remarks>
	void OnGetUserForgeLoadouts(ref long EndAccountID, ref Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> userForgeLoadouts)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded)
			userForgeLoadouts = info.m_UserForgeLoadouts;
		else
			userForgeLoadouts = null;
	}

	/// <summary>Get specific forge loadout for option ID</summary>
	/// <param name="EndAccountID">QuavaVo account ID of the queried user.</param>
	/// <param name="OptionID">Use the forge loadout class ID</param>
	/// <param name="Loadout">Out string of the loadout or empty string if not found.</param>
	void OnGetUserForgeLoadout(ref long EndAccountID, ref int OptionID, ref string Loadout)
	{
		if (EndAccountID < 0)
		{
			EndAccountID = m_LocalUserID;
		}
		// Reset first so a miss returns an empty string rather than the caller's previous value.
		Loadout = String.Empty;

		UserInfo info;
		if (m_Users.TryGetValue(EndAccountID, out info) && info.AccountIsLoaded && info.m_UserForgeLoadouts != null)
		{
			QuavaVoAPIModels.UserForgeLoadout fl = null;

			if (info.m_UserForgeLoadouts.TryGetValue(OptionID, out fl) && fl != null && !String.IsNullOrEmpty(fl.Loadout))
			{
				Loadout = fl.Loadout;
			}
		}
	}
	
	/// <summary>Sets the app settings string (sent encrypted with the next API save).</summary>
	/// <param name="appSettings">Inserts settings into the string in the database.</param>
	void OnSetAppSettings(ref string appSettings)
	{
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserInfo before setting Account ID");
		else
		{
			// This is only marked dirty here and sent with a later save, unlike the handle below,
			// which is saved at once.
			m_LocalUser.m_UserInfo.AppSettings = appSettings;
			m_LocalUser.IsDirty = true;
		}
	}

	/// <summary>Sets the user's display name.</summary>
	/// <param name="handle">Display name to use.</param>
	void OnSetUserHandle(ref string handle)
	{
		if (m_LocalUser == null)
			ApiLog(LogLevel.WARNING, "DrameLor: Trying to get UserInfo before setting Account ID");
		else
		{
			m_LocalUser.m_UserInfo.Handle = handle;
			m_LocalUser.IsDirty = true;
			SaveUserInfo(m_LocalUser.m_UserInfo.EndAccountID, true);
		}
	}
	#endregion
}
