/*
 * Keeps the client's view of option definitions and the local user's option progress, and sends
 * news, metrics, report, achievement, match, daily-game and tech requests to the server. The
 * option handlers work on in-memory state: m_Options holds the definitions, m_OptionsByType caches
 * per-type filters of it, and each user's m_UserOptions holds progress records, which may be
 * nested under a parent. The network handlers take ref arguments, copy them into a coroutine,
 * build a Hashtable of parameters, yield on ApiGet, and then read the response inside try/catch,
 * so failures become warning logs or Messenger events rather than exceptions. Achievement counts
 * can pile up in m_BatchedAchievements and are flushed before an offline match finish is sent.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using Hashtable = System.Collections.Hashtable;
using Ionic.Zlib;

public partial class EndGamesAPI : MonoBehaviour
{		
	#region options

	/// <summary>
	/// The first call for a type scans all of m_Options and caches the result under the lowercased
	/// type; later calls reuse that cached dictionary without scanning again.
	/// </summary>
	void OnGetOptionsByType(ref string type, ref Dictionary<int, 
	                          QuavaVoAPIModels.Option> options)
	{
		// If option definitions are not loaded, options is left exactly as the caller passed it.
		if (m_Options == null) return;
						
		if (m_OptionsByType == null) m_OptionsByType = new 
			Dictionary<string, Dictionary<int, QuavaVoAPIModels.Option>>();
			
		Dictionary<int, QuavaVoAPIModels.Option> foundOptions = null;
		// Lookup and match are both case-insensitive, so "Weapon" and "WEAPON" share one cache
		// entry.
		if (!m_OptionsByType.TryGetValue(type.ToLower(), out foundOptions)) 

		{
			foundOptions = new Dictionary<int, QuavaVoAPIModels.Option>();
		
			foreach(QuavaVoAPIModels.Option o in m_Options.Values)
			{
				if (o.Type.Equals(type, StringComparison.InvariantCultureIgnoreCase)) 
					foundOptions.Add(o.OptionID, o);
			}		
			
			m_OptionsByType.Add(type.ToLower(), foundOptions);
		}
		
		// A null options receives the cached dictionary itself, not a copy, so anything the caller
		// adds to it also changes what later calls for this type return.
		if (options == null) options = foundOptions;
		else
		{
			// Merges into the caller's dictionary; Dictionary.Add throws if the caller already
			// holds one of these option IDs.
			foreach(KeyValuePair<int, QuavaVoAPIModels.Option> kvp in foundOptions)
				options.Add(kvp.Key, kvp.Value);
		}				
	}
	
	/// <summary>
	/// Hands out the live m_Options reference, which is null if definitions have not been loaded.
	/// </summary>
	void OnGetAllOptions(ref Dictionary<int, QuavaVoAPIModels.Option> options) 
	{
		options = m_Options;
	}
	
	void OnSetOption(ref int optionID, ref int parentOptionID, ref float progress, ref string data)
	{	
		//default set option data based on local user id
	    OnSetOptionForUser(ref m_LocalUserID, ref optionID, ref parentOptionID, ref progress, ref data);
	}
	
	/// <summary>
	/// Update first, then save, so the persisted state includes this change.
	/// </summary>
	void OnSaveOption(ref int optionID, ref int parentOptionID, ref float progress, ref string data) 
	{
		OnSetOptionForUser(ref m_LocalUserID, ref optionID, ref parentOptionID, ref progress, ref data);
		SaveUserOptions();
	}
		
	/// <summary>
	/// Finds the user's existing record for optionID, either top-level or as a child of
	/// parentOptionID, then applies progress. The s_ProgressUsed sentinel only consumes one count
	/// from an existing record. Any other value may create the record, is turned into
	/// s_ProgressCompleted when it is a purchase or reaches AchievementAmount, and is then stored
	/// clamped to AchievementAmount. An unknown optionID is ignored.
	/// </summary>
	private void OnSetOptionForUser(
  		ref long EndAccountID, 
		ref int optionID, 
		ref int parentOptionID, 
		ref float progress, 
		ref string data)
	{				
		QuavaVoAPIModels.Option option = null;
		m_Options.TryGetValue(optionID, out option);
		
		// Unknown option IDs return silently, leaving the user's data untouched.
		if (option == null) 
		{
			return;
		}
		
		QuavaVoAPIModels.UserOption uo = null;
		UserInfo user = GetUserInfo(EndAccountID);
		
		// A positive parentOptionID means the record lives in the parent's Children; if the parent
		// record is missing, uo stays null here.
		if (parentOptionID > 0)
		{			
			QuavaVoAPIModels.UserOption parent = null;
			user.m_UserOptions.TryGetValue(parentOptionID, out parent);

			if (parent != null)
				parent.Children.TryGetValue(optionID, out uo);
		}
		else
		{
			user.m_UserOptions.TryGetValue(optionID, out uo);
		}
		
		// Consuming never creates a record: with no existing record, nothing happens.
		if (progress == QuavaVoAPIModels.UserOption.s_ProgressUsed) 
		{
			//consume an item from the user option	
			if (uo != null) 
			{
				// Clamped at zero, so consuming from Count 0 leaves 0 instead of going negative.
				uo.Count = Math.Max(uo.Count - 1, 0);
				uo.Dirty = true;
			}
		}		
		else
		{
			//server hook so use known totals
			if (progress == QuavaVoAPIModels.UserOption.s_ProgressPurchased)
			{
				// A purchase counts as completion and charges the option's cost; for example,
				// IgcCost 50 calls ModifyUserIgcBalance with -50.
				progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
				ModifyUserIgcBalance(EndAccountID, option.IgcCost * -1);
			}
			else if (progress >= option.AchievementAmount)
			{
				//server hook so use known totals
				progress = QuavaVoAPIModels.UserOption.s_ProgressCompleted;
			}
				
			//get or create option
			if (uo == null) 
			{
				// If the parent record was not found above, the check below fails too, so the new
				// record goes top-level under optionID even though ParentOptionID is still set to
				// parentOptionID.
				uo = new QuavaVoAPIModels.UserOption(optionID);
				
				if (parentOptionID > 0 && user.m_UserOptions.ContainsKey(parentOptionID))
					BindUserOptionToParent(uo, user.m_UserOptions[parentOptionID]);
				else
					user.m_UserOptions.Add(optionID, uo);					
			}
						
			//update option
			uo.Progress = (float) Math.Min(progress, option.AchievementAmount);
			// Unlocked only when the stored, clamped progress equals the completed sentinel
			// exactly.
			uo.Unlocked = uo.Progress == QuavaVoAPIModels.UserOption.s_ProgressCompleted;
			uo.ParentOptionID = parentOptionID;
			if (data != null) uo.Data = data;
			// The count grows each time a repeatable option is unlocked, but a non-repeatable one
			// stops at 1. For example, completing a non-repeatable option with Count 1 leaves 1,
			// while a repeatable one goes to 2.
			if (uo.Unlocked && (option.IsRepeatable || uo.Count == 0)) uo.Count++;
			// Dirty marks the record as changed; callers such as OnSaveOption then persist it.
			uo.Dirty = true;			
		}
	}
	

	#endregion

	#region news
	
	/// <summary>
	/// Iterators cannot take ref parameters, so the values are copied into the coroutine;
	/// isFeatured is always left unset on this path.
	/// </summary>
	public void OnGetNewsByCategory(ref string category, ref int? maxResults, ref int? newsID, ref int cacheLifetime, ref QuavaVoAPIModels.ResponseDelegate callback)
	{
		StartCoroutine(LoadNewsAsync(maxResults, newsID, category, null, cacheLifetime, callback));
	
	}
	/// <summary>
	/// Adds only the filters that were given, as strings, sends the news request, and then passes
	/// the reply to the callback typed as NewsList.
	/// </summary>
	private IEnumerator LoadNewsAsync(int? maxResults = null, int? newsID = null, string category = null, bool? isFeatured = null, int cacheLifetime = -1,
		QuavaVoAPIModels.ResponseDelegate callback = null)//custom delegate type for the news
	{
		Hashtable paramList = new Hashtable();
		//NULLABLE INT!!!
		if (maxResults.HasValue){ paramList.Add("MaxResults", maxResults.ToString());} 
		if(newsID.HasValue){paramList.Add("NewsID", newsID.ToString());}
		if (! string.IsNullOrEmpty(category)){paramList.Add("Category", category);}
		if(isFeatured.HasValue){paramList.Add("Featured", isFeatured.ToString());}
		// Cache lifetime: 0 when m_CacheNews is off; otherwise cacheLifetime, or m_CacheMaxSeconds
		// when cacheLifetime is -1. With caching on and m_CacheMaxSeconds 300, -1 gives 300 and 60
		// gives 60.
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("news".ToString(), paramList, null, m_CacheNews ? (cacheLifetime != -1 ? cacheLifetime : m_CacheMaxSeconds) : 0);
		
		// The callback must be attached before the request runs so DoCallback has a target.
		if (callback != null) apiReq.Callback += callback;
		
		/*
		 * News Update 
		 * Need coroutine to track the flow of events.
		 * start the api request and programmatically check for the result
		 * only develop the news after the associated core data is accessible
		 */
		yield return StartCoroutine(ApiGet(apiReq));
		// Any exception from deserializing or from the callback itself is logged as a warning, not
		// rethrown.
		try
		{	
			//execute the index http data callback
			apiReq.DoCallback<QuavaVoAPIModels.NewsList>();
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:LoadNewsError: " + err);
		}
	}
	

	#endregion
	
	#region metrics

	/// <summary>
	/// Fire-and-forget: the result reaches MetricsAPI, not the caller.
	/// </summary>
	public void StartMetricsMatch(ref string gameType, ref short mapID) 
	{
		StartCoroutine(StartMetricsMatchAsync(gameType, mapID));
	}
	
	private IEnumerator StartMetricsMatchAsync(string gameType, short mapID)
	{
		Hashtable paramList = new Hashtable();		
		paramList.Add("gameType", gameType);
		paramList.Add("mapID", mapID);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("metrics/dragon/startmatch".ToString(), paramList, null);
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{					
			//now update the dependent objects
			QuavaVoAPIModels.VorpMatchStartResponse response = apiReq.Deserialize<QuavaVoAPIModels.VorpMatchStartResponse>();
			
			// A server-side failure is turned into an "error:description" exception so it takes
			// the same logging path as transport or parse failures.
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
	
			// Zero is rejected because SaveMetricsMatchAsync uses SetMatchID(0) to mean no current
			// match.
			if (response.MatchID == 0) 
				throw new Exception("-10004:Metrics MatchID invalid");
			
			ApiLog(LogLevel.NOTIFICATION, "Setting Metrics MatchID: " + response.MatchID);
			
			//save only the ID
			MetricsAPI.SetMatchID(response.MatchID);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:StartMetricsMatchError: " + err);
		}
	}

	/// <summary>
	/// The QueuedRequest is passed through so its finished flag can be set once the save attempt
	/// ends.
	/// </summary>
	public void SaveMetricsMatch(ref QuavaVoAPIModels.SaveMatch match, ref QueuedRequest request) 
	{
		StartCoroutine(SaveMetricsMatchAsync(match, request));
	}
	
	private IEnumerator SaveMetricsMatchAsync(QuavaVoAPIModels.SaveMatch match, QueuedRequest request)
	{
		Hashtable getParams = new Hashtable();		
		// The match ID goes in the query parameters and the whole match is serialized to JSON in
		// the post body.
		getParams.Add("MatchID", match.MatchID);
		
		Hashtable postParams = new Hashtable();
		postParams.Add("match", JsonWrapper.Serialize(match));
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("metrics/dragon/savematch".ToString(), getParams, postParams);
		// A single attempt only, so a failed save is not resent by the request layer.
		apiReq.MaxTries = 1;//don't retry
	
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{					
			//now update the dependent objects
			QuavaVoAPIModels.DrameLorResponse response = apiReq.Deserialize<QuavaVoAPIModels.DrameLorResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
	
			ApiLog(LogLevel.NOTIFICATION, "Metrics Match Saved - Clearing ID");
			
			//clear the current match ID
			MetricsAPI.SetMatchID(0);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:SaveMetricsMatchError: " + err);
		}
		
		// Set after the try/catch, so the request is marked finished on success and failure alike,
		// and the match ID is cleared only on success.
		request.finished = true;
	}
	#endregion

	#region offline_achievements

	public void OnPlayerReport(ref QuavaVoAPIModels.PlayerReportData reportData)
	{
		StartCoroutine(PlayerReportAsync(reportData));
	}
	
	/// <summary>
	/// Each optional report field is posted only when it has a value, and the offline match token
	/// only when one is held; Type and Message are always sent.
	/// </summary>
	private IEnumerator PlayerReportAsync(QuavaVoAPIModels.PlayerReportData reportData)
	{
		
		Hashtable getParams = new Hashtable();		
		getParams.Add("ID", m_LocalUserID.ToString());
		
		Hashtable postParams = new Hashtable();
        if (reportData.ReportedEndAccountID != null) postParams.Add("ReportedEndAccountID", reportData.ReportedEndAccountID.ToString());
        if (reportData.MatchID != null) postParams.Add("MatchID", reportData.MatchID.ToString());
        if(reportData.SessionID != null) postParams.Add("SessionID", reportData.SessionID.ToString());
        if (reportData.Subtype != null) postParams.Add("Subtype", reportData.Subtype.ToString());
        if (!string.IsNullOrEmpty(m_LocalUser.m_OfflineMatchToken)) postParams.Add("OfflineMatchToken", m_LocalUser.m_OfflineMatchToken);        
		postParams.Add("Type", reportData.Type.ToString());
 		postParams.Add("Message", reportData.Message);
         
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("metrics/dragon/playerreport".ToString(), getParams, postParams);
		apiReq.MaxTries = 1;//don't retry
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{					
			//now update the dependent objects
			QuavaVoAPIModels.DrameLorResponse response = apiReq.Deserialize<QuavaVoAPIModels.DrameLorResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
				
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:PlayerReportAsyncError: " + err);
		}
	}
	
	/// <summary>
	/// m_UseBatching decides between counting the achievement locally for a later flush and sending
	/// it at once.
	/// </summary>
	private void OnRequestOfflineAchievement(ref int OptionID, ref int ListIndex, ref bool FirstTime)
	{
		if (m_UseBatching)
			RequestOfflineAchievementBatched(OptionID,ListIndex,FirstTime);
		else
			StartCoroutine(RequestOfflineAchievementAsync(OptionID,ListIndex,FirstTime));
	}
	
	/// <summary>
	/// Tallies requests per option, for example option 12 requested three times becomes {12: 3}.
	/// The UI event fires at once, with no server round trip, whereas the unbatched path fires it
	/// only after the server succeeds.
	/// </summary>
	private void RequestOfflineAchievementBatched(int OptionID, int ListIndex, bool FirstTime)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline achievement without local user!");
			return;
		}
		
		if (m_BatchedAchievements == null)
			m_BatchedAchievements = new Dictionary<int, int>();
		if (m_BatchedAchievements.ContainsKey(OptionID))
			m_BatchedAchievements[OptionID]++;
		else
			m_BatchedAchievements.Add(OptionID,1);
			
        Messenger<int,bool>.BroadcastToAllListeners("DoClientUIAchievement",ref ListIndex, ref FirstTime);
	}

	private IEnumerator RequestOfflineAchievementAsync(int OptionID, int ListIndex, bool FirstTime)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline achievement without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		// The token comes from RequestOfflineMatchStartAsync; before a start succeeds it holds
		// whatever m_OfflineMatchToken was set to.
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.ACHIEVEMENT);
		parameters.Add("optionID",OptionID.ToString());
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		// Whole-request encryption is turned on only in SENSITIVE_REQUESTS mode.
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			// Checked again because the local user may change while the request is pending.
			if (m_LocalUser != null && m_LocalUser.m_UserInfo != null)
			{
				// The server's IGC award is added to the local balance, and the returned option
				// state replaces the local copy through SetUserOptions.
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				SetUserOptions(m_LocalUserID, response.UserOptions);
			}

            Messenger<int,bool>.BroadcastToAllListeners("DoClientUIAchievement",ref ListIndex, ref FirstTime);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestOfflineAchievementError: " + err);
		}
	}

	/// <summary>
	/// Starts a flush only when counts are pending, so an empty batch sends nothing.
	/// </summary>
	private void SendBatchedOfflineAchievements()
	{
		if (m_BatchedAchievements != null && m_BatchedAchievements.Count > 0)
			StartCoroutine(SendBatchedOfflineAchievementsAsync());
	}
	
	private IEnumerator SendBatchedOfflineAchievementsAsync()
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot send offline achievement without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.ACHIEVEMENT);
		
		// The batch is snapshotted and cleared before sending, so achievements counted while the
		// request is pending go into the next batch, and a failed send does not restore the
		// cleared counts.
		string saveData = JsonWrapper.Serialize(m_BatchedAchievements);
		m_BatchedAchievements.Clear();
		
		// The batch payload is encrypted with m_SecretKey in any mode but NONE; SENSITIVE_REQUESTS
		// also encrypts the whole request below.
		if (m_RequestEncryption != RequestEncryption.NONE)
			saveData = Encrypt(saveData, m_SecretKey);

		Hashtable postParams = new Hashtable() { {"oBatch", saveData} };

		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, postParams);
		apiReq.MaxTries = 1; //don't retry		
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			if (m_LocalUser != null && m_LocalUser.m_UserInfo != null)
			{
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				SetUserOptions(m_LocalUserID, response.UserOptions);
			}
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:SendBatchedOfflineAchievementsAsync: " + err);
		}
	}
		
	private void OnRequestOfflineMatchStart()
	{
		StartCoroutine(RequestOfflineMatchStartAsync());
	}
	
	/// <summary>
	/// Asks the server to start a single-player session and stores the returned MatchToken, which
	/// later achievement and finish requests send as "token".
	/// </summary>
	private IEnumerator RequestOfflineMatchStartAsync()
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline match start without local user!");
			yield break;
		}
				
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.SINGLE_PLAYER_START);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
            m_LocalUser.m_OfflineMatchToken = response.MatchToken;
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestOfflineMatchStartError: " + err);
		}
	}
	
	private void OnRequestOfflineMatchFinish(ref bool WonMatch, ref int Score, ref int RewardResponse, ref float ElapsedTime, ref int ShipOptionID, ref int WeaponOptionID)
	{
		StartCoroutine(RequestOfflineMatchFinishAsync(WonMatch, Score, RewardResponse, ElapsedTime, ShipOptionID, WeaponOptionID));
	}
	
	/// <summary>
	/// Flushes pending batched achievements and waits for that to finish before sending the result,
	/// so they go out under the same token first. The success event asks listeners to reload from
	/// the web.
	/// </summary>
	private IEnumerator RequestOfflineMatchFinishAsync(bool WonMatch, int Score, int RewardResponse, float ElapsedTime, int ShipOptionID, int WeaponOptionID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request offline match finish without local user!");
			yield break;
		}
				
		if (m_BatchedAchievements != null && m_BatchedAchievements.Count > 0)
			yield return StartCoroutine(SendBatchedOfflineAchievementsAsync());
		
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("token", m_LocalUser.m_OfflineMatchToken);
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.SINGLE_PLAYER_FINISH);
		// Reported match outcome; RewardResponse is sent under "mark".
		parameters.Add("won", WonMatch);
		parameters.Add("score", Score);
		parameters.Add("mark", RewardResponse);
		parameters.Add("elapsed", ElapsedTime);
		parameters.Add("ShipOptionID", ShipOptionID);
		parameters.Add("WeaponOptionID", WeaponOptionID);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			// forceWebLoad is a local because BroadcastToAllListeners takes its argument by ref.
			bool forceWebLoad = true;

			Messenger<bool>.BroadcastToAllListeners("DrameLor:Refresh", ref forceWebLoad);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestOfflineMatchFinishError: " + err);
		}
	}

	private void OnRequestOnlineMatchFinish(ref long MatchID, ref int RewardResponse)
	{
		StartCoroutine(RequestOnlineMatchFinishAsync(MatchID, RewardResponse));
	}
		
	/// <summary>
	/// Once the request runs, listeners get either OnlineMatchFinished with the server's Igc and
	/// XP, or OnlineMatchFinishError; with no local user, neither event fires.
	/// </summary>
	private IEnumerator RequestOnlineMatchFinishAsync(long MatchID, int RewardResponse)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request online match finish without local user!");
			yield break;
		}
				
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.MULTIPLAYER_FINISH);
		parameters.Add("matchID", MatchID);
		parameters.Add("mark", RewardResponse);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			// The local account is refreshed before the finish event is broadcast.
			OnRefreshLocalAccount();
			
			Messenger<long,int,double,int>.BroadcastToAllListeners("DrameLor:OnlineMatchFinished", ref MatchID, ref RewardResponse, ref response.Igc, ref response.XP);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestOnlineMatchFinishError: " + err);
			
			// Also reached when refreshing or broadcasting the success event throws, not only when
			// the server reports failure.
			Messenger<long,int>.BroadcastToAllListeners("DrameLor:OnlineMatchFinishError", ref MatchID, ref RewardResponse);
		}
	}

	private void OnRequestHonorPlayer(ref long TargetAccountID, ref long MatchID, ref int HonorOptionID)
	{
		StartCoroutine(RequestHonorPlayerAsync(TargetAccountID, MatchID, HonorOptionID));
	}
	
	/// <summary>
	/// Sends the honor with no local state change; failures are only logged.
	/// </summary>
	private IEnumerator RequestHonorPlayerAsync(long TargetAccountID, long MatchID, int HonorOptionID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request honor player without local user!");
			yield break;
		}
				
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.PLAYER_HONOR);
		parameters.Add("matchID", MatchID);
		parameters.Add("optionID", HonorOptionID);
		parameters.Add("targetAccountID", TargetAccountID);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestHonorPlayerError: " + err);
		}
	}
	
	private void OnRequestDailyGame()
	{
		StartCoroutine(RequestDailyGameAsync());
	}
	
	private void OnRequestNewDailyGame(ref int optionID)
	{
		StartCoroutine(RequestDailyGameAsync(optionID));
	}
	
	/// <summary>
	/// The default -1 means a plain daily game; a positive optionID is also sent to the server, and
	/// its response is then handled as a purchase.
	/// </summary>
	private IEnumerator RequestDailyGameAsync(int optionID = -1)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request daily game without local user!");
			yield break;
		}

		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.START_DAILY_GAME);
		
		if (optionID > 0)
			parameters.Add("optionID", optionID.ToString());
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		apiReq.Encrypt = m_RequestEncryption == RequestEncryption.SENSITIVE_REQUESTS;
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			// With an optionID, the response goes through ProcessPurchaseResponse with no price
			// and currency NONE, the same path a consumable purchase takes.
			if (optionID > 0) 
			{
				//Process as if a consumable option is being used/returned
				ProcessPurchaseResponse(m_LocalUserID, -1, EndGamesAPI.CurrencyType.NONE, response);
			}
			else
			{
				// The plain daily result is applied locally: play time is set to now, the
				// consecutive count is taken from the length of the returned MatchToken string,
				// Igc is added to IgcBalance and XP to PcBalance.
				m_LocalUser.m_UserInfo.LastDailyPlay = DateTime.UtcNow;			
				m_LocalUser.m_UserInfo.DailyConsecutive = (short) response.MatchToken.Length;			
				m_LocalUser.m_UserInfo.IgcBalance += response.Igc;
				m_LocalUser.m_UserInfo.PcBalance += response.XP;				
			}

			// A refresh notice is broadcast before the success event, which carries the
			// MatchToken.
			Messenger.BroadcastToAllListeners("DrameLor:UserInfoRefreshed");			
			Messenger<string>.BroadcastToAllListeners("DrameLor:DailyGameSuccess", ref response.MatchToken);
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestDailyGameError: " + err);
			Messenger.BroadcastToAllListeners("DrameLor:DailyGameFailure");
		}
	}
	
	/// <summary>
	/// The array reference is copied into the coroutine because iterators cannot take ref
	/// parameters.
	/// </summary>
	private void OnRequestCombineTech(ref int[] techToCombine)
	{
		StartCoroutine(RequestCombineTech(techToCombine));
	}
	
	private IEnumerator RequestCombineTech(int[] techToCombine)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request combine tech without local user!");
			yield break;
		}
		
		// Exactly three tech IDs are required, since they are sent as TechID0 to TechID2.
		if (techToCombine.Length != 3) 
		{
			ApiLog(LogLevel.WARNING, "Tech Combine requires exactly 3!");
			yield break;
		}

		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.COMBINE_TECH);
		parameters.Add("TechID0", techToCombine[0]);
		parameters.Add("TechID1", techToCombine[1]);
		parameters.Add("TechID2", techToCombine[2]);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		apiReq.MaxTries = 1; //don't retry		
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);

			//Reload Appointments so we get the requirements and completed techs in accurate spots
			Refresh(new QuavaVoAPIModels.LoadAccountFlags() { Appointments = true, Options = true});
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestCombineTechError: " + err);
		}
	}
	
	private void OnRequestFinishTechCombine(ref long userAppointmentID)
	{
		StartCoroutine(RequestFinishTechCombine(userAppointmentID));
	}
	
	/// <summary>
	/// Ends a tech combine on the server, then reloads appointments and options as the combine
	/// request does; the log message is the same text as the combine error.
	/// </summary>
	private IEnumerator RequestFinishTechCombine(long userAppointmentID)
	{
		if (m_LocalUser == null)
		{
			ApiLog(LogLevel.ERROR, "Cannot request combine tech without local user!");
			yield break;
		}
		
		Hashtable parameters = new Hashtable();		
		parameters.Add("ID", m_LocalUserID.ToString());
		parameters.Add("oAction", (int)QuavaVoAPIModels.OfflineActionType.ADMIN_END_TECH_COMBINE);
		// The appointment ID is sent under the "TargetAccountID" key.
		parameters.Add("TargetAccountID", userAppointmentID);
		
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest("account/offlineaction".ToString(), parameters, null);
		
		yield return StartCoroutine(ApiGet(apiReq));
		try
		{	
			QuavaVoAPIModels.OfflineActionResponse response = 
				apiReq.Deserialize<QuavaVoAPIModels.OfflineActionResponse>();
			
			if (!response.success) 
				throw new Exception(response.error.ToString() + ":" + response.error_description);
			
			//Reload Appointments so we get the requirements and completed techs in accurate spots
			Refresh(new QuavaVoAPIModels.LoadAccountFlags() { Appointments = true, Options = true});
		}
		catch(Exception ex)
		{
			string err = ex.Message;
			ApiLog(LogLevel.WARNING, "DrameLor:RequestCombineTechError: " + err);
		}
	}
	
	/// <summary>
	/// Passes a copy of optionID to the RequestCollectForgeElement coroutine.
	/// </summary>
	private void OnRequestCollectForgeElement(ref int optionID)
	{
		StartCoroutine(RequestCollectForgeElement(optionID));
	}
    #endregion
}
