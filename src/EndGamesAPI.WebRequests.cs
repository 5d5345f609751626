/*
 * Wraps the game's web API: each public entry point starts a coroutine that builds a
 * DrameLorRequest, runs it through ApiGet, then deserializes the result and hands it to a
 * callback, a broadcast or cached state. ApiGet prepares the request from shared settings, chooses
 * between the network and the local cache, and turns any failure into a -1000 error response.
 * DoWebRequest puts requests on a shared queue and starts worker coroutines up to m_MaxRequests.
 * Each worker drains the queue, retrying a request up to its MaxTries with a timeout. Query
 * strings are signed by AddAuthParam, and static helpers encrypt and decrypt strings with Rijndael
 * in CBC mode.
 */
using UnityEngine;
using ENDGames.Localization;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Text;
using System.Security.Cryptography;
using System.IO;
using static QuavaVoAPIModels;
using System.Linq;

public partial class EndGamesAPI : MonoBehaviour
{
	/// <summary>
	/// Its name, not its number, goes into every signed query string through AddAuthParam; Server
	/// also makes PrepareRequest look up the user's platform.
	/// </summary>
	public enum Agent
	{
		User = 0x0,
		Server = 0x1,
		PcStore = 0x2,
		IgcStore = 0x3,
		UNITY_WEB_OR_EDITOR = 0x4,
	}

	public enum CurrencyType : int
	{
		IGC = 0x0,
		PC = 0x1,
		IAP = 0x2,
		NONE = 0x3,
	}

	/// <summary>
	/// finished is set by the worker that handled the request, and DoWebRequest polls it each frame
	/// to know when to resume its caller.
	/// </summary>
	public class QueuedRequest
	{
		public bool finished;
	}
	/// <summary>
	/// Pairs the final URL, auth suffix included, with the request that receives the result, so a
	/// worker can dequeue both together.
	/// </summary>
	private class QueuedURLRequest : QueuedRequest
	{
		public string url;
		public QuavaVoAPIModels.DrameLorRequest request;
	}

	/// <summary>
	/// Cached account state for one user; PrepareRequest reads m_Platform from it through
	/// GetUserInfo when acting as the server agent.
	/// </summary>
	private class UserInfo
	{
		public QuavaVoAPIModels.UserRecord m_UserInfo = new QuavaVoAPIModels.UserRecord();
		public string m_UserToken = string.Empty;
		public string m_OfflineMatchToken = string.Empty;
		public Dictionary<int, QuavaVoAPIModels.UserOption> m_UserOptions = new Dictionary<int, QuavaVoAPIModels.UserOption>();
		public Dictionary<int, QuavaVoAPIModels.UserMastery> m_UserMasteries = new Dictionary<int, QuavaVoAPIModels.UserMastery>();
		public List<QuavaVoAPIModels.UserAppointment> m_UserAppointments = new List<QuavaVoAPIModels.UserAppointment>();
		public QuavaVoAPIModels.UserRecentRequests m_UserRecentRequests = new QuavaVoAPIModels.UserRecentRequests();
		public QuavaVoAPIModels.UserStreamLockouts m_UserStreamLockouts = new QuavaVoAPIModels.UserStreamLockouts();
		public List<QuavaVoAPIModels.UserDiscipline> m_UserDisciplines = new List<QuavaVoAPIModels.UserDiscipline>();
		public Dictionary<int, QuavaVoAPIModels.UserForgeLoadout> m_UserForgeLoadouts = new Dictionary<int, QuavaVoAPIModels.UserForgeLoadout>();

		public bool AccountIsLoaded;
		public List<EndGamesAPI.LoadType> m_HasLoaded = new List<EndGamesAPI.LoadType>();
		public List<EndGamesAPI.LoadType> m_IsLoading = new List<EndGamesAPI.LoadType>();
		public HashSet<EndGamesAPI.LoadType> m_QueueLoading = new HashSet<EndGamesAPI.LoadType>();
		public QuavaVoAPIModels.FriendList m_FriendList;
		public bool IsDirty;
		/// <summary>
		/// Stays UNKNOWN until set; while UNKNOWN, PrepareRequest adds no PlatformKey for this
		/// user.
		/// </summary>
		public PlatformExtraInfo.Platform m_Platform = PlatformExtraInfo.Platform.UNKNOWN;
	}

	/// <summary>
	/// Returns at once if this load is already running, so overlapping calls share one request. The
	/// cache lifetime of 2592000 seconds is 30 days × 86400 when m_CacheOptions is set; otherwise
	/// it is 0.
	/// </summary>
	IEnumerator LoadAllDragonShopDetailsAsync()
	{
		if( IsLoading( LoadType.DRAGON_SHOP_DETAILS ) )
			yield break;
		LoadStarted( LoadType.DRAGON_SHOP_DETAILS );

		Hashtable parameters = new Hashtable() { { "getText", false } };
		DrameLorRequest apiReq = new DrameLorRequest( "games/dragon/shopdetail".ToString(), parameters, null, m_CacheOptions ? 2592000 : 0 );
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			var response = apiReq.Deserialize<QuavaVoAPIModels.DragonShopDetailsModel>();
			if( !response.success )
				throw new Exception( response.error + ":" + response.error_description );
			// An empty list counts as a failure with code -10002, so LoadFinished reports false
			// instead of leaving an empty map.
			if( response.Details == null || response.Details.Length == 0 )
				throw new Exception( "-10002:No shop details returned" );

			// The old map is only replaced after the response checks pass. A duplicate OptionID
			// makes Add throw, which lands in the catch and reports failure, with the map keeping
			// the entries added before it.
			m_ShopDetails = new Dictionary<int, DragonShopDetail>();
			foreach( var detail in response.Details )
				m_ShopDetails.Add( detail.OptionID, detail );

			LoadFinished( LoadType.DRAGON_SHOP_DETAILS, true, null );
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadAllDragonShopDetailsError: " + ex );
			LoadFinished( LoadType.DRAGON_SHOP_DETAILS, false, err );
		}
	}
	/// <summary>
	/// When the map is null the ref detail is left as the caller passed it; when the ID is missing,
	/// TryGetValue sets it to the type's default.
	/// </summary>
	private void OnGetShopDetail( ref int optionID, ref DragonShopDetail detail )
	{
		if( m_ShopDetails != null )
			m_ShopDetails.TryGetValue( optionID, out detail );
	}

	// games/dragon/shopdetail
	public void DragonLoadShopDetail( ref int optionID, ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		StartCoroutine( DragonLoadShopDetailAsync( optionID, callback ) );
	}
	/// <summary>
	/// Fetches one option with text included, cached for 9999 seconds. DoCallback deserializes and
	/// invokes the callback, and exceptions thrown there are only logged.
	/// </summary>
	IEnumerator DragonLoadShopDetailAsync( int optionID, QuavaVoAPIModels.ResponseDelegate callback )
	{
		var parameters = new Hashtable() { { "optionID", optionID.ToString() }, { "getText", true } };
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/shopdetail".ToString(), parameters, null, 9999 );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.DragonShopDetailsModel>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadShopDetailError: " + err );
		}
	}
	/// <summary>
	/// An endAccountID of -1 means the local user. The resolved ID is written back through the ref
	/// parameter, and the call is dropped with a warning if there is no local user yet.
	/// </summary>
	public void DragonLoadPlayerStats( ref long endAccountID, ref int leaderboardID, ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		if( endAccountID == -1 && m_LocalUser == null )
		{
			ApiLog( LogLevel.WARNING, "DrameLor: Trying to LoadPlayerStats before setting Account ID" );
			return;
		}
		if( endAccountID == -1 )
			endAccountID = m_LocalUserID;
		StartCoroutine( DragonLoadPlayerStatsAsync( endAccountID, leaderboardID, callback ) );
	}
	IEnumerator DragonLoadPlayerStatsAsync( long endAccountID, int leaderboardID, ResponseDelegate callback )
	{
		var parameters = new Hashtable() { { "endAccountID", endAccountID.ToString() }, { "leaderboardID", leaderboardID.ToString() } };
		// Player stats, matches, achievements, a single match and free rotations are cached for 60
		// seconds, and the leaderboard for 14.
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/playerstats".ToString(), parameters, null, 60f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.PlayerStatsResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadPlayerStatsError: " + err );
		}
	}
	public void DragonLoadPlayerMatches( ref long endAccountID, ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		if( endAccountID == -1 && m_LocalUser == null )
		{
			ApiLog( LogLevel.WARNING, "DrameLor: Trying to LoadPlayerMatches before setting Account ID" );
			return;
		}
		if( endAccountID == -1 )
			endAccountID = m_LocalUserID;
		StartCoroutine( DragonLoadPlayerMatchesAsync( endAccountID, callback ) );
	}
	IEnumerator DragonLoadPlayerMatchesAsync( long endAccountID, ResponseDelegate callback )
	{
		var parameters = new Hashtable() { { "endAccountID", endAccountID.ToString() } };
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/playermatches".ToString(), parameters, null, 60f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.PlayerMatchesResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadPlayerMatchesError: " + err );
		}
	}
	public void DragonLoadPlayerAchievements( ref long endAccountID, ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		if( endAccountID == -1 && m_LocalUser == null )
		{
			ApiLog( LogLevel.WARNING, "DrameLor: Trying to LoadPlayerAchievements before setting Account ID" );
			return;
		}
		if( endAccountID == -1 )
			endAccountID = m_LocalUserID;
		StartCoroutine( DragonLoadPlayerAchievementsAsync( endAccountID, callback ) );
	}
	IEnumerator DragonLoadPlayerAchievementsAsync( long endAccountID, ResponseDelegate callback )
	{
		var parameters = new Hashtable() { { "endAccountID", endAccountID.ToString() } };
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/playerachievements".ToString(), parameters, null, 60f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.PlayerAchievementsResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadPlayerAchievementsError: " + err );
		}
	}
	public void DragonLoadMatch( ref long matchID, ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		StartCoroutine( DragonLoadMatchAsync( matchID, callback ) );
	}
	IEnumerator DragonLoadMatchAsync( long matchID, ResponseDelegate callback )
	{
		var parameters = new Hashtable() { { "matchID", matchID.ToString() } };
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/match".ToString(), parameters, null, 60f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.MatchResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadMatchError: " + err );
		}
	}
	public void DragonLoadLeaderboard( ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		StartCoroutine( DragonLoadLeaderboardAsync( callback ) );
	}
	IEnumerator DragonLoadLeaderboardAsync( QuavaVoAPIModels.ResponseDelegate callback )
	{
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/leaderboard".ToString(), null, null, 14f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.LeaderboardResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadLeaderboardError: " + err );
		}
	}
	public void DragonLoadRotations( ref QuavaVoAPIModels.ResponseDelegate callback )
	{
		StartCoroutine( DragonLoadRotationsAsync( callback ) );
	}
	IEnumerator DragonLoadRotationsAsync( QuavaVoAPIModels.ResponseDelegate callback )
	{
		QuavaVoAPIModels.DrameLorRequest apiReq = new QuavaVoAPIModels.DrameLorRequest( "games/dragon/freerotation".ToString(), null, null, 60f );
		if( callback != null )
			apiReq.Callback += callback;
		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			apiReq.DoCallback<QuavaVoAPIModels.FreeRotationResponse>();
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadRotationsError: " + err );
		}
	}

	/// <summary>
	/// The ref values are copied into the coroutine when it is created, so later changes by the
	/// caller don't reach the request.
	/// </summary>
	private void OnRequestWakeUpRestingOption( ref int restingOptionID, ref bool isDragon )
	{
		StartCoroutine( RequestWakeUpRestingOption( restingOptionID, isDragon ) );
	}
	/// <summary>
	/// The request carries the local user's ID. On success the response is stamped with the option
	/// ID it was made for, so listeners of the broadcast can tell which option woke. Then only the
	/// options part of the account is refreshed.
	/// </summary>
	IEnumerator RequestWakeUpRestingOption( int restingOptionID, bool isDragon )
	{
		if( m_LocalUser == null )
		{
			ApiLog( LogLevel.ERROR, "Cannot awaken resting option without local user" );
			yield break;
		}

		var parameters = new Hashtable()
		{
			{ "ID", m_LocalUserID.ToString() },
			{ "restingOptionID", restingOptionID },
			{ "isDragon", isDragon },
		};
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "adventure/AwakeRestingOption".ToString(),
			parameters, null );

		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			var response = apiReq.Deserialize<QuavaVoAPIModels.AwakenOptionResponse>();
			if( !response.success )
				throw new Exception( response.error + ":" + response.error_description );

			response.OptionIDAwoken = restingOptionID;

			Messenger<AwakenOptionResponse>.BroadcastToAllListeners( "AwakenOptionResponse", ref response );

			ApiLog( LogLevel.NOTIFICATION, "DrameLor:RequestWakeUpRestingOption Success!" );
			Refresh( new LoadAccountFlags( false, false ) { Options = true } );
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:RequestWakeUpRestingOptionError: " + err );
		}
	}

	private void OnRequestWakeUpRestingOptionElapsed( ref int restingOptionID, ref bool isDragon )
	{
		StartCoroutine( RequestWakeUpRestingOptionElapsed( restingOptionID, isDragon ) );
	}
	/// <summary>
	/// Same flow as RequestWakeUpRestingOption against a different endpoint, with its own log text.
	/// </summary>
	IEnumerator RequestWakeUpRestingOptionElapsed( int restingOptionID, bool isDragon )
	{
		if( m_LocalUser == null )
		{
			ApiLog( LogLevel.ERROR, "Cannot awaken resting option without local user" );
			yield break;
		}

		var parameters = new Hashtable()
		{
			{ "ID", m_LocalUserID.ToString() },
			{ "restingOptionID", restingOptionID },
			{ "isDragon", isDragon },
		};
		var apiReq = new QuavaVoAPIModels.DrameLorRequest( "adventure/RequestAwakeRestingOption".ToString(),
			parameters, null );

		yield return StartCoroutine( ApiGet( apiReq ) );

		try
		{
			var response = apiReq.Deserialize<QuavaVoAPIModels.AwakenOptionResponse>();
			if( !response.success )
				throw new Exception( response.error + ":" + response.error_description );

			response.OptionIDAwoken = restingOptionID;

			Messenger<AwakenOptionResponse>.BroadcastToAllListeners( "AwakenOptionResponse", ref response );

			ApiLog( LogLevel.NOTIFICATION, "DrameLor:RequestWakeUpRestingOptionElapsed Success!" );
			Refresh( new LoadAccountFlags( false, false ) { Options = true } );
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:RequestWakeUpRestingOptionElapsedError: " + err );
		}
	}



	public void OnLoadDataFile( ref string url, ref ResponseFormat format, ref int cacheLifetime, ref ResponseDelegate callback )
	{
		StartCoroutine( LoadDataFileAsync( url, format, cacheLifetime, callback ) );
	}
	/// <summary>
	/// Loads an arbitrary URL without PrepareRequest or AddAuthParam, so no shared settings or auth
	/// are added. A cacheLifetime of -1 selects m_CacheMaxSeconds. The network is used only when
	/// reachable and the request is not cached; otherwise the cache is read.
	/// </summary>
	IEnumerator LoadDataFileAsync( string url, ResponseFormat format = ResponseFormat.JSON, int cacheLifetime = -1, ResponseDelegate callback = null )
	{
		var request = new DrameLorRequest( url, null, null, cacheLifetime != -1 ? cacheLifetime : m_CacheMaxSeconds );
		request.Format = format;
		if( callback != null )
			request.Callback += callback;

		if( PlatformExtraInfo.IsInternetReachable() && !request.IsCached( false ) )
		{
			yield return StartCoroutine( DoWebRequest( url, request ) );
		}

		if( !request.HasResponse() )
			request.LoadFromCache();

		// A failure replaces whatever was loaded with a -1000 error carrying the request's
		// message. The empty check after it covers a request that reports success but holds
		// nothing, so the callback always receives some response.
		if( !request.Success )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Load data file error: " + request.Message ) );
		}

		if( !request.HasResponse() )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Load data file response empty" ) );
		}

		try
		{
			request.DoCallback( request );
		}
		catch( Exception ex )
		{
			string err = ex.Message;
			ApiLog( LogLevel.WARNING, "DrameLor:LoadDataFile: " + err );
		}
	}

	/// <summary>
	/// Copies the shared format, locale, compression, version, environment and lobby client version
	/// onto the request. Encryption is forced under ALL_REQUESTS; otherwise the request keeps its
	/// own Encrypt flag, and the secret key is attached only when encrypting.
	/// </summary>
	private void PrepareRequest( QuavaVoAPIModels.DrameLorRequest request )
	{
		request.Format = m_ResponseFormat;
		request.Language = LocalizationManager.GetLocaleCode();
		request.Compressed = m_CompressResponses;
		request.Version = m_ApiVersion;
		request.Environment = m_Environment;
		if( m_NetworkLobbySettings != null )
			request.Client = m_NetworkLobbySettings.m_LobbyVersion;

		if( m_RequestEncryption == EndGamesAPI.RequestEncryption.ALL_REQUESTS )
		{
			request.Encrypt = true;
		}

		if( request.Encrypt )
		{
			request.EncryptionKey = m_SecretKey;
		}

		// If this is a server agent, we must grab the platform from the user info
		//	since it isn't set by default
		long tempID;
		// Only applies when the ID parameter parses as a long and the caller gave no PlatformKey,
		// so an explicit key is never overwritten.
		if( m_Agent == EndGamesAPI.Agent.Server && request.Parameters != null && request.Parameters.ContainsKey( "ID" ) && !request.Parameters.ContainsKey( "PlatformKey" ) && long.TryParse( request.Parameters["ID"].ToString(), out tempID ) )
		{
			var userInfo = GetUserInfo( tempID );
			if( userInfo != null && userInfo.m_Platform != PlatformExtraInfo.Platform.UNKNOWN )
			{
				request.Parameters.Add( "PlatformKey", userInfo.m_Platform.ToString() );
			}
		}
	}

	/// <summary>
	/// PrepareRequest must run before GetQueryString, since it can add PlatformKey to the
	/// parameters the query string is built from. ClearResponse drops any earlier response, so the
	/// HasResponse checks below only see this call's result.
	/// </summary>
	private IEnumerator ApiGet( QuavaVoAPIModels.DrameLorRequest request )
	{
		PrepareRequest( request );

		string url = m_Url + request.Function;
		request.ClearResponse();

		// With DntOffline enabled the request goes through DoWebRequest even when offline or
		// cached, because the worker can answer it through DntOffline.ServeRequest.
		if( DntOffline.Enabled || (PlatformExtraInfo.IsInternetReachable() && !request.IsCached( true )) )
		{
			yield return StartCoroutine( DoWebRequest( url + AddAuthParam( request.GetQueryString() ), request ) );
		}

		// A network attempt that produced nothing, or a request that was skipped, falls back to
		// the cache.
		if( !request.HasResponse() )
			request.LoadFromCache();

		if( !request.Success )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Web request error: " + request.Message ) );
		}

		if( !request.HasResponse() )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Response empty" ) );
		}
	}

	/// <summary>
	/// Unlike ApiGet there is no cache lookup or fallback: the request always goes through
	/// DoWebRequest, and its outcome is normalized the same way.
	/// </summary>
	private IEnumerator ApiPost( QuavaVoAPIModels.DrameLorRequest request )
	{
		if( !PlatformExtraInfo.IsInternetReachable() )
		{
			request.SetResponse( new DrameLorResponse( -1000, "No internets" ) );
		}

		PrepareRequest( request );

		yield return StartCoroutine( DoWebRequest( m_Url + request.Function + AddAuthParam( request.GetQueryString() ), request ) );

		if( !request.Success )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Web request error: " + request.Message ) );
		}

		if( !request.HasResponse() )
		{
			request.SetResponse( new DrameLorResponse( -1000, "Response empty" ) );
		}
	}

	/// <summary>
	/// Queues the request, then starts a new worker if none is running, or if more than one request
	/// is waiting, a request has succeeded and the worker count is under m_MaxRequests. With
	/// m_MaxRequests at 3, one worker running and two queued, a second worker starts. Any worker
	/// may handle this request; this coroutine only waits for finished.
	/// </summary>
	private IEnumerator DoWebRequest( string url, QuavaVoAPIModels.DrameLorRequest request )
	{
		QueuedURLRequest requestPack = new QueuedURLRequest()
		{
			request = request,
			url = url,
		};

		m_QueuedRequests.Enqueue( requestPack );

		if( m_CurrentRequests == 0 ||
			(m_QueuedRequests.Count > 1 && m_PolicySuccess && m_CurrentRequests < m_MaxRequests) )
		{
			StartCoroutine( DoWebRequestInternal() );
		}

		yield return null;

		while( !requestPack.finished )
		{
			yield return null;
		}
	}

	/// <summary>
	/// Counts itself in m_CurrentRequests for as long as it runs, and keeps dequeuing until the
	/// queue is empty.
	/// </summary>
	private IEnumerator DoWebRequestInternal()
	{
		m_CurrentRequests++;

		bool keepRunning = true;
		while( keepRunning )
		{
			if( m_QueuedRequests.Count > 0 )
			{
				QueuedURLRequest requestPack = m_QueuedRequests.Dequeue();
				QuavaVoAPIModels.DrameLorRequest request = requestPack.request;
				string url = requestPack.url;

				// In test mode the full URL with the auth suffix is logged; otherwise the log line
				// is rebuilt from the base URL, function and query string without it.
				if( PlatformExtraInfo.IsTestMode() )
					ApiLog( LogLevel.NOTIFICATION, "DrameLorWebRequest: " + url );
				else
					ApiLog( LogLevel.NOTIFICATION, "DrameLorWebRequest: " + m_Url + request.Function + request.GetQueryString() );

				// A request answered by DntOffline counts as a success without any network call.
				if( DntOffline.ServeRequest( request ) )
				{
					request.Success = true;
					m_PolicySuccess = true;
				} else
				{
					// Each attempt waits one frame and then sends a fresh QuavaVoAPIWWW, posting a
					// form if the request has PostData. With MaxTries 3, two error replies
					// followed by a good one use all three attempts.
					for( int retry = 0; retry < request.MaxTries; retry++ )
					{
						yield return null;
						QuavaVoAPIWWW wwwReq = new QuavaVoAPIWWW( m_RequestType );
						if( request.PostData != null )
						{
							WWWForm form = request.GetPostForm();
							wwwReq.Init( url, form );
						} else
						{
							wwwReq.Init( url );
						}

						wwwReq.Send();

						// realtimeSinceStartup is used so the timeout does not follow
						// Time.timeScale.
						float timeStart = Time.realtimeSinceStartup;
						bool timeout = false;
						while( !wwwReq.isDone && !timeout )
						{
							yield return null;
							timeout = Time.realtimeSinceStartup - timeStart > m_WebTimeoutSeconds;
						}

						// A request that is not done here timed out; it is reported as "no
						// response" unless the request object has an error message.
						if( wwwReq.HasError() || !wwwReq.isDone )
						{
							string error = "no response";
							if( wwwReq.HasErrorMessage() )
								error = wwwReq.GetErrorMessage();

							request.Success = false;
							request.Message = error;
						} else
						{
							wwwReq.SetRequestResponse( request );
							request.Success = true;

							m_PolicySuccess = true;
						}

						wwwReq.Close();

						// A timeout ends the retries at once; only requests that completed with an
						// error are tried again.
						if( request.Success || timeout )
							break;
					}
				}

				// Set whether the request succeeded or not, so the waiting DoWebRequest resumes
				// and its caller reads Success.
				requestPack.finished = true;
			} else
			{
				keepRunning = false;
			}
		}

		m_CurrentRequests--;
	}

	/// <summary>
	/// Appends the agent name, then signs the API key followed by the lowercased query string,
	/// agent included, with the secret key. A query Q becomes Q + "&amp;agent=User", and the
	/// message signed is m_ApiKey + the lowercase of that. The auth value is the API key, a colon
	/// and the signature.
	/// </summary>
	private string AddAuthParam( string queryString )
	{
		queryString = queryString + "&agent=" + m_Agent.ToString();
		return queryString + "&auth=" + m_ApiKey + ":" + GetAuthKey( m_ApiKey + queryString.ToLower(), m_SecretKey );
	}

	/// <summary>
	/// Takes the HMAC-MD5 of the message from Utilities and inserts the message's length after its
	/// fifth character: for a 42-character message, "abcdefgh" becomes "abcde42fgh". A hash of five
	/// characters or fewer is returned unchanged.
	/// </summary>
	public static string GetAuthKey( string message, string key )
	{
		string hash = Utilities.HMACMD5( key, message );
		return hash.Length <= 5 ? hash : hash.Insert( 5, message.Length.ToString() );
	}

	/// <summary>
	/// The key is the UTF-8 bytes of the string, so it must come to a length Rijndael accepts, such
	/// as 16, 24 or 32 bytes, or setting Key throws. The IV is the one RijndaelManaged generates
	/// for this instance.
	/// </summary>
	public static string Encrypt(string toEncrypt, string key)
	{
		using (var rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.Key = Encoding.UTF8.GetBytes(key);
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;

			using (var cryptoTransform = rijndaelManaged.CreateEncryptor())
			{
				byte[] encrypted;

				using (var memoryStream = new MemoryStream())
				{
					// The 16-byte IV goes in front of the ciphertext, since Decrypt reads it back
					// from there; 16 bytes matches the default 128-bit block size.
					memoryStream.Write(rijndaelManaged.IV, 0, 16);

					using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Write))
					{
						using (var streamWriter = new StreamWriter(cryptoStream))
						{
							streamWriter.Write(toEncrypt);
						}

						// This is read after the writer is disposed, which closes the CryptoStream
						// and writes the final padded block. MemoryStream.ToArray still works
						// after the stream is closed.
						encrypted = memoryStream.ToArray();
					}
				}

				// return base 64 string
				return Convert.ToBase64String(encrypted, 0, encrypted.Length);
			}
		}
	}

	/// <summary>
	/// Reverses Encrypt: the first 16 decoded bytes are the IV, and the rest is decrypted with the
	/// same UTF-8 key. Input that is not Base64 throws FormatException, and a wrong key or damaged
	/// data is likely to fail the PKCS7 padding check with a CryptographicException.
	/// </summary>
	public static string Decrypt(string toDecrypt, string key)
	{
		var buffer = Convert.FromBase64String(toDecrypt);

		using (var rijndaelManaged = new RijndaelManaged())
		{
			rijndaelManaged.Key = Encoding.UTF8.GetBytes(key);
			rijndaelManaged.Mode = CipherMode.CBC;
			rijndaelManaged.Padding = PaddingMode.PKCS7;

			using (var memoryStream = new MemoryStream(buffer))
			{
				var iv = new byte[16];

				memoryStream.Read(iv, 0, 16);

				rijndaelManaged.IV = iv;

				using (var cryptoTransform = rijndaelManaged.CreateDecryptor())
				{
					using (var cryptoStream = new CryptoStream(memoryStream, cryptoTransform, CryptoStreamMode.Read))
					{
						using (var streamReader = new StreamReader(cryptoStream))
						{
							return streamReader.ReadToEnd();
						}
					}
				}
			}
		}
	}

}
