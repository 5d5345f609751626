/*
 * Boots the game from its first scene and wraps web requests behind one interface. QuavaVoAPIWWW
 * sends a request through either Unity's WWW or an HTTP.Request, chosen by its Type, and keeps a
 * sticky error flag so callers can poll isDone and then read the error or hand the response to a
 * request model. QuavaVoStartup gathers readiness from messenger callbacks: user info, optional
 * remote global settings, the preload result, and optional player-data and news preloads. Each
 * callback funnels into Proceed, which returns early until every required flag is set. It then
 * shows an error, starts the tutorial scene, or additively loads the preload scenes with a
 * progress bar, followed by the lazy-load scenes. Static fields (m_Init, m_LoadedGlobalSettings,
 * sm_LoadingCounter, m_AdventureRewardsReconciled) keep their values when this scene is entered
 * again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using QuavaVo.Localization;

/// <summary>
/// Call Init before the other members. Each member switches on m_Type and uses only the matching
/// request field, so the other field stays null.
/// </summary>
public class QuavaVoAPIWWW
{
	public enum Type
	{
		WWW,
		HTTP,
		Default = WWW
	}

	/// <summary>
	/// After an error has been latched, this reports true so that polling loops end; they should
	/// then check HasError. An exception thrown while reading the flag is latched the same way.
	/// </summary>
	public bool isDone
	{
		get 
		{ 
			try
			{
				if (!m_HasError)
				{
					switch(m_Type)
					{
					case Type.WWW: return wwwReq.isDone;
					case Type.HTTP: return wwwReq2.isDone;
					}
				}
			}
            catch (Exception e)
            {
				m_HasError = true;
                m_ErrorMessage = "WWWIsDoneError: " + e;
            }
			return true;
		}
	}

	public QuavaVoAPIWWW(Type t)
	{
		m_Type = t;
	}

	protected Type m_Type;
	protected UnityEngine.WWW wwwReq;
	protected HTTP.Request wwwReq2;
	protected bool m_HasError;

	/// <summary>
	/// A GET request. If constructing the request throws, the exception text is stored with a
	/// "WWWInitError:" prefix, and every later call sees m_HasError.
	/// </summary>
	public void Init(string url)
	{
		try
		{
			switch(m_Type)
			{
			case Type.WWW: wwwReq = new UnityEngine.WWW(url); break;
			case Type.HTTP: wwwReq2 = new HTTP.Request("get", url); break;
			}
		}
		catch(Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWInitError: " + e;
		}
	}

	/// <summary>
	/// For HTTP, the form's raw data bytes become the POST body and each form header is copied onto
	/// the request. A null postData throws inside the try and is latched as an init error.
	/// </summary>
	public void Init(string url, UnityEngine.WWWForm postData)
	{
		try
		{
			switch(m_Type)
			{
			case Type.WWW: wwwReq = new UnityEngine.WWW(url, postData); break;
			case Type.HTTP: 
				wwwReq2 = new HTTP.Request("post", url, postData.data);
				foreach(string key in postData.headers.Keys)
				{
					wwwReq2.AddHeader(key, postData.headers[key]);
				}
				break;
			}
		}
		catch(Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWInitError: " + e;
		}
	}
	
	/// <summary>
	/// Only the HTTP request has a retry setting, so WWW ignores the count.
	/// </summary>
	public void SetRetryCount(int count)
	{
		if (!m_HasError)
		{
			switch(m_Type)
			{
			case Type.WWW: break;
			case Type.HTTP: wwwReq2.maximumRetryCount = count; break;
			}
		}
	}
	
	/// <summary>
	/// A Unity WWW starts when it is constructed, so only the HTTP request needs an explicit Send.
	/// </summary>
	public void Send()
	{
		try
		{
			if (!m_HasError)
			{
				switch(m_Type)				
				{
				case Type.WWW: break;
				case Type.HTTP: wwwReq2.Send(); break;
				}
			}
		}
		catch(Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWSendError: " + e;
		}
	}

	/// <summary>
	/// When nothing is latched, WWW counts a non-empty error string as an error, and HTTP uses
	/// HTTPHasError.
	/// </summary>
	public bool HasError()
	{
		if (m_HasError)
		{
			return true;
		}
		else
		{
			bool realError = false;
			switch(m_Type)
			{
			case Type.WWW: realError = !String.IsNullOrEmpty(wwwReq.error); break;
			case Type.HTTP: realError = HTTPHasError(wwwReq2); break;
			default: return false;
			}
			return realError;
		}
	}

	public bool HasErrorMessage()
	{
		if (m_HasError)
		{
			return true;
		}
		else
		{
			bool realError = false;
			switch(m_Type)
			{
			case Type.WWW: realError = !String.IsNullOrEmpty(wwwReq.error); break;
			case Type.HTTP: realError = (null != wwwReq2.response); break;
			default: return false;
			}
			return realError; 
		}
	}

	/// <summary>
	/// Holds text only once m_HasError is set; otherwise the message comes from the live request.
	/// </summary>
	protected string m_ErrorMessage = string.Empty;
	/// <summary>
	/// For HTTP, exception text takes precedence; otherwise the status message and the response
	/// body are joined with a colon.
	/// </summary>
	public string GetErrorMessage()
	{
		if (m_HasError)
		{
			return m_ErrorMessage;
		}
		else
		{
			switch(m_Type)
			{
			case Type.WWW: return wwwReq.error;
			case Type.HTTP: 
				if (null != wwwReq2.exception)
				{
					return wwwReq2.exception.ToString();
				}
				else
				{
					return wwwReq2.response.message + ":" + wwwReq2.response.Text;
				}
			}
			return string.Empty;
		}
	}

	/// <summary>
	/// For HTTP with no response yet, the request model is left untouched.
	/// </summary>
	public void SetRequestResponse(QuavaVoAPIModels.DrameLorRequest request)
	{
		switch(m_Type)
		{
		case Type.WWW: request.SetResponse(wwwReq); break;
		case Type.HTTP: 
			if (null != wwwReq2.response)
			{
				request.SetResponse(wwwReq2.response); 
			}
			break;
		}
	}

	/// <summary>
	/// Only the WWW request is disposed; the HTTP branch does nothing.
	/// </summary>
	public void Close()
	{
		try
		{
			switch(m_Type)
			{
			case Type.WWW: wwwReq.Dispose(); break;
			case Type.HTTP: break;
			}
		}
		catch(Exception e)
		{
			m_HasError = true;
			m_ErrorMessage = "WWWCloseError: " + e;
		}
	}

	/// <summary>
	/// Counts a null request, a missing response, a status outside 200–299, or a recorded exception
	/// as an error. For example, 204 passes, while 304 and 500 fail.
	/// </summary>
	public static bool HTTPHasError(HTTP.Request request)
	{
		if (null == request || null == request.response ||
		   !(request.response.status >= 200 && request.response.status <= 299) || 
		   null != request.exception)
		{
			return true;
		}
		return false;
	}
}

public class QuavaVoStartup : MonoBehaviour
{
    public string[] m_ScenesToPreload;
    public string[] m_ScenesToLazyload;
	public GameObject[] _DeleteObjs;
	public SpriteText m_loadingPercent;
	public UIProgressBar m_loadingBar;
	public GameObject m_loadingObject;
	public UIPanel m_loadingPanel;
	public SpriteText m_loadingStatusText;
	public string[] m_LoadingStatus;
	public WebUIImage m_LoadingImage;
	public SpriteText m_LoadingTipText;
	public float m_KeepLoadingPanelAfterPreload = 0.0f;
	public bool m_AlwaysFirstPlay = false;
	public bool m_DEBUG_ForceTutorial = false;
	public bool m_PreloadPlayerStats;
	public bool m_PreloadPlayerMatches;
	public bool m_PreloadPlayerAchievements;
	public bool m_PreloadNewsPanel;
	public bool m_WaitUntilWebUIImageQueueEmpty;
	public bool m_ReconcileAdventureRewards = false;
	private bool m_PlayerStatsPreloaded = false;
	private bool m_PlayerMatchesPreloaded = false;
	private bool m_PlayerAchievementsPreloaded = false;
	private bool m_NewsPanelPreloaded = false;
	
	public UIProgressBar m_LoadProgressBar;
	public UnityEngine.Camera m_BgCamera;
	
	/// <summary>
	/// Other code brackets its own loading with IncrementLoadingCount and DecrementLoadingCount;
	/// LoadScenes waits until the count reaches zero. Start resets it to 0 for each startup.
	/// </summary>
	private static int sm_LoadingCounter = 0;

	/// <summary>
	/// Static, so it survives re-entering this scene: the first instance calls Proceed directly,
	/// and later instances with preload scenes go through OnPreloadComplete instead.
	/// </summary>
	private static bool m_Init = false;
	private static bool m_LoadedGlobalSettings = false;
	private bool m_LoadingPanelBroughtIn = false;
	private bool m_PreloadComplete = false;
	private bool m_ScenePreloadComplete = false;
	private bool m_Loading = false;
	private bool m_UserLoaded = false;
	private bool m_RequestedTutorialLoad = false;
	/// <summary>
	/// Static, so the reconcile broadcast goes out at most once per run.
	/// </summary>
	private static bool m_AdventureRewardsReconciled = false;
	private Color m_cameraBgColor;

	public bool m_LoadGlobalSettingsRemotely = true;
	public bool m_CheckTutorial = true;
	public bool m_WaitUntilLoadingCounterFinished = true;
	public string m_PreloadFailedMessageBoxName = string.Empty;
	public string m_TutorialSceneName = "Zone-Tutorial";
	public TutorialManager.Type m_TutorialType = TutorialManager.Type.BASIC;
	public int m_TutorialAdventureAct = -1;
	public int m_TutorialAdventureStage = -1;
	public int m_TutorialAdventureDifficulty = -1;
	public int m_TutorialAdventureChallenge = -1;
	
	/// <summary>
	/// Filled by OnPreloadFailed. While it is non-empty, Proceed skips the player-data wait and
	/// shows the failure message instead of loading.
	/// </summary>
	private Dictionary<EndGamesAPI.LoadType, string> m_PreloadErrors = new Dictionary<EndGamesAPI.LoadType, string>();

	public bool m_LoadAndroidOBB = false;
	
	public static void IncrementLoadingCount()
	{
		++sm_LoadingCounter;
	}

	public static void DecrementLoadingCount()
	{
		--sm_LoadingCounter;
	}
	
	/// <summary>
	/// Listens for the preload result only when there are scenes to preload; with none, preload
	/// counts as already complete. The preload listeners are removed in Proceed, not in OnDisable.
	/// </summary>
	private void OnEnable()
	{
		if (m_ScenesToPreload.Length > 0)
		{
			Messenger.AddListener(gameObject, "DrameLor:PreloadComplete", OnPreloadComplete);
			Messenger<Dictionary<EndGamesAPI.LoadType, string>>.AddListener(gameObject, "DrameLor:PreloadFailed", OnPreloadFailed);
		}
		else
		{
			m_PreloadComplete = true;
		}
		
		Messenger.AddListener(gameObject, "NewsPanelLoaded", OnNewsPanelLoaded);
		Messenger<string>.AddListener(gameObject, "PreSceneLoad", OnPreSceneLoad);
		Messenger<string>.AddListener(gameObject, "DrameLor:LoadGameInfoError", OnLoadGameInfoError);
		Messenger.AddListener(gameObject, "SteamLoginError", OnSteamLoginError);
		Messenger<string>.AddListener(gameObject, "DrameLor:CreateAccountError", OnCreateAccountError);
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "NewsPanelLoaded", OnNewsPanelLoaded);
		Messenger<string>.RemoveListener(gameObject, "PreSceneLoad", OnPreSceneLoad);
		Messenger<string>.RemoveListener(gameObject, "DrameLor:LoadGameInfoError", OnLoadGameInfoError);
		Messenger.RemoveListener(gameObject, "SteamLoginError", OnSteamLoginError);
		Messenger<string>.RemoveListener(gameObject, "DrameLor:CreateAccountError", OnCreateAccountError);
	}
	
    /// <summary>
    /// Asks listeners by ref whether the user is loaded; with no listener the flag stays false. If
    /// the user is not loaded yet, or is loaded but settings must come from the server, this waits
    /// for LoadUserInfoComplete, running the handler at once if the user is already there.
    /// Otherwise the player-data preloads start unless the tutorial is due.
    /// </summary>
    private void Start()
    {
		Time.timeScale = 1.0f;
        sm_LoadingCounter = 0;
        Application.backgroundLoadingPriority = ThreadPriority.Low;

		if (null != m_BgCamera)
		{
			m_cameraBgColor = m_BgCamera.backgroundColor;
			m_BgCamera.backgroundColor = Color.black;
		}
		
		m_UserLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref m_UserLoaded);
		if (!m_UserLoaded || (m_UserLoaded && m_LoadGlobalSettingsRemotely))
		{
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoLoaded);
			if (m_UserLoaded) 
			{
				OnUserInfoLoaded();
			}
		}
		else if (!ShouldLoadTutorial())
		{
			CheckPreloads();
		}
        
        StartCoroutine(FinishStart());
    }		
	
	/// <summary>
	/// Waits for the OBB step. On the first run in the process it tries Proceed; on later runs with
	/// preload scenes it acts as if the preload message had arrived.
	/// </summary>
	private IEnumerator FinishStart()
    {
		// load android OBB
		yield return StartCoroutine(DownloadOBB());
		
		if (!m_Init)
        {
			m_Init = true;
			Debug.Log("Loading first time");
			Proceed();
        }
        else 
        {
            if (m_ScenesToPreload.Length != 0)
            {
                OnPreloadComplete();
            }
        }
    }
	
	/// <summary>
	/// On VK with a non-Russian locale, requests Russian local options for the "requests,feedposts"
	/// endpoints. With metrics enabled outside the web player and the user loaded, completion is
	/// deferred to StartSession until an account id exists.
	/// </summary>
	private void OnPreloadComplete()
    {
		PlatformExtraInfo.Platform platType = PlatformExtraInfo.GetPlatform(true);
		if (platType == PlatformExtraInfo.Platform.VK && LocalizationManager.GetLocaleCode () != Locale.ru) {
			string endpoints = "requests,feedposts";
			Locale locale = Locale.ru;
			Messenger<string, Locale>.BroadcastToAllListeners ("DrameLor:LoadLocalOptions", ref endpoints, ref locale);
		}

		if(platType == PlatformExtraInfo.Platform.STEAM)
		{
			Steamworks.ClientReady();
		}

		if (!Application.isWebPlayer && MetricsAPI.s_MetricsEnabled && m_UserLoaded)
        {
            StartSession();
        }
        else
        {
			m_PreloadComplete = true;
			SurfaceItems.Init ();
            Proceed();
        }
    }
	
	/// <summary>
	/// Copies each failure into m_PreloadErrors and marks preload complete, so that Proceed reaches
	/// its error branch instead of waiting.
	/// </summary>
	private void OnPreloadFailed(ref Dictionary<EndGamesAPI.LoadType, string> errors)
	{
		string message = string.Empty;
		foreach(KeyValuePair<EndGamesAPI.LoadType, string> pair in errors)
		{
			m_PreloadErrors.Add(pair.Key, pair.Value);
			message += pair.Value + "; ";
		}
		m_PreloadComplete = true;
		Proceed();
	}
	
	private void OnLoadingImageInfo(object response)
	{
		QuavaVoAPIModels.NewsList newsList = response as QuavaVoAPIModels.NewsList;
		if (newsList.success && newsList.NewsItems.Count > 0)
		{
			m_LoadingImage.LoadImage(newsList.NewsItems[0].Image);
		}
	}
	
	private void OnLoadingTipInfo(object response)
	{
		QuavaVoAPIModels.NewsList newsList = response as QuavaVoAPIModels.NewsList;
		if (newsList.success && newsList.NewsItems.Count > 0)
		{
			m_LoadingTipText.Text = newsList.NewsItems[0].Body;
		}
	}
	
	/// <summary>
	/// Uses a fixed English text when localization is not ready. The error detail is appended in
	/// parentheses, and "ReloadPage" is passed to DisplayError together with the message.
	/// </summary>
	private void ShowFailedMessage(string error)
	{
		string errorMessage = LocalizationManager.Translate("Error_Therewasanerrorconnectingtotheserver");
		if (!LocalizationManager.IsReady) errorMessage = "There was an error connecting to the server. Please try again.";

		JavaScriptCommunicator.DisplayError(errorMessage + " (" + error + ")", "ReloadPage");
	}

	public void OnPreloadFailConfirm()
	{
		JavaScriptCommunicator.ReloadPage();
	}
	
	/// <summary>
	/// One-shot: it unsubscribes first. Global settings are applied once per run because of the
	/// static flag, and m_AlwaysFirstPlay then overrides the login count to 1.
	/// </summary>
	private void OnUserInfoLoaded()
	{
		Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserInfoLoaded);
		if (m_LoadGlobalSettingsRemotely && !m_LoadedGlobalSettings)
		{
			m_LoadedGlobalSettings = true;
			QuavaVoAPIModels.UserRecord user = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
			if (null != user)
			{
				GlobalSettings.Load(user.AppSettings);
				GlobalSettings.IsDev = user.IsDeveloper;
				GlobalSettings.IsAdmin = user.IsAdmin;
				GlobalSettings.PlayerLoginCount = user.NumOfLogins;
			}

			if (m_AlwaysFirstPlay)
			{
				GlobalSettings.PlayerLoginCount = 1;
			}
		}
		
		m_UserLoaded = true;
		if (!ShouldLoadTutorial())
		{
			CheckPreloads();
		}
		Proceed();
	}
	
	/// <summary>
	/// Re-schedules itself through Invoke until a listener reports a positive account id; only then
	/// is preload marked complete.
	/// </summary>
	private void StartSession()
    {
        long accountId = -1;
        Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref accountId);
        if (accountId <= 0)
        {
            Invoke("StartSession", 0f);
        }
        else
        {
			m_PreloadComplete = true;
			SurfaceItems.Init ();
            Proceed();
        }
    }
	
	/// <summary>
	/// The single gate for the sequence; every readiness callback calls it again. It continues only
	/// when preload is complete, no load is running, and the user is loaded.
	/// </summary>
	private void Proceed()
	{
		if (!m_PreloadComplete || m_Loading)
		{
			Debug.Log("Preload:" + m_PreloadComplete + ",Loading:" + m_Loading);
			return;
		}

		if (!m_UserLoaded)
		{
			return;
		}

		MissionManager.Init();
		
		// Without a tutorial or errors, each enabled player-data preload must have answered. For
		// example, with stats and matches enabled and only stats back, this returns, and
		// OnLoadDragonPlayerMatches calls Proceed again later.
		bool loadTutorial = ShouldLoadTutorial();
		if ((loadTutorial == false && m_PreloadErrors.Count == 0) &&
		    ((m_PreloadPlayerStats && m_PlayerStatsPreloaded == false) ||
		     (m_PreloadPlayerMatches && m_PlayerMatchesPreloaded == false) ||
		     (m_PreloadPlayerAchievements && m_PlayerAchievementsPreloaded == false)))
		{
			return;
		}

		Debug.Log("Preload:" + m_PreloadComplete + ",Loading:" + m_Loading);
		// The first positive progress value also brings in the loading panel and shows the loading
		// object.
		UpdateProgress( 0.01f, true );
		
		// Builds a code from the text before the first colon of each error. For example,
		// "500:Server" and "404:Missing" give ":500:404"; errors without a colon add nothing.
		if (m_PreloadErrors.Count > 0)
		{
			string errorCode = string.Empty;
			foreach(string error in m_PreloadErrors.Values)
			{
				if (error.Contains(":"))
				{
					string[] errorArray = error.Split(':');
					errorCode += ":" + errorArray[0];
				}
			}
			ShowFailedMessage(errorCode);
		}
		else if (loadTutorial)
		{
			string[] usedScenes = null;
			// An adventure tutorial resolves the stage's challenge and prerequisites, and then
			// loads the adventure map with the sub map as its used scene in place of
			// m_TutorialSceneName.
			if (m_TutorialAdventureAct >= 0)
			{
				ChallengeBase challenges = null;
		        string path = "";
				if(null != ChallengeManager.Instance)
				{
					ChallengeManager.Instance.ParseChallenges(EndGamesAPIUtilities.GetStageOption(m_TutorialAdventureAct, m_TutorialAdventureStage), m_TutorialAdventureChallenge, m_TutorialAdventureDifficulty, out challenges, out path);
				}
				int[] reqs = (null != challenges) ? challenges.GetOptionPrereqs(path) : null;
				PanelActChallengeButton.SetGlobalAdventureSettings(m_TutorialAdventureAct, m_TutorialAdventureStage, m_TutorialAdventureDifficulty, m_TutorialAdventureChallenge, reqs);
				m_TutorialSceneName = GlobalSettings.sAdventureMapName;
				usedScenes = new string[] {GlobalSettings.sSubMapName};
				
				m_TutorialType = TutorialManager.Type.ADVENTURE;
			}
			
			// Intentionally skip the Daily Login and load the zone directly
			MainMenuManager.m_HadPlayedBasicTutorial = false;
			MainMenuManager.m_FirstTimeThisSession = false;
			
			TutorialManager.SetTutorialActive(true, m_TutorialType);
	        // Read by OnPreSceneLoad to report tutorial preload completion once, when this scene
	        // starts loading.
	        m_RequestedTutorialLoad = true;
			float streamingLoadTime = 0.0f;
			SceneLoadHelper.LoadCallbackDelegate loadDelegate = new SceneLoadHelper.LoadCallbackDelegate(LoadProgressUpdate);
			// The scene loader reports progress through LoadProgressUpdate, which drives the same
			// bar.
			Messenger<string, string[], float, SceneLoadHelper.LoadCallbackDelegate>.BroadcastToAllListeners("LoadGameScene", ref m_TutorialSceneName, ref usedScenes, ref streamingLoadTime, ref loadDelegate);				
		}
		else if (m_ScenesToPreload.Length != 0)
		{
			// Unsubscribing first prevents a later PreloadComplete message from starting a second
			// load; m_Loading, set in LoadScenes, also blocks re-entry.
			Messenger.RemoveListener(gameObject, "DrameLor:PreloadComplete", OnPreloadComplete);
			Messenger<Dictionary<EndGamesAPI.LoadType, string>>.RemoveListener(gameObject, "DrameLor:PreloadFailed", OnPreloadFailed);
            StartCoroutine(LoadScenes(m_ScenesToPreload,true));
		}
	}
	
	/// <summary>
	/// A debug flag forces the tutorial. With checking off, or when the player is not on the first
	/// mission, there is no tutorial. An adventure tutorial is due unless its stage has the star
	/// for the configured difficulty and challenge; a missing option or missing progress counts as
	/// not done.
	/// </summary>
	private bool ShouldLoadTutorial()
	{
		if (m_DEBUG_ForceTutorial)
		{
			return true;
		}
		else if (m_CheckTutorial)
	    {
			if (!MissionManager.IsFirstMission())
			{
				return false;
			}
			else if (m_TutorialAdventureAct >= 0)
			{
		        bool isComplete = false;
				QuavaVoAPIModels.Option option = EndGamesAPIUtilities.GetStageOption(m_TutorialAdventureAct, m_TutorialAdventureStage);
		        StageProgress sp = (null != option) ? option.GetSiblingValues(option.OptionID)?.DeserializeData<StageProgress>() : null;
		        if (sp != null)
		        {
		            isComplete = sp.Star(m_TutorialAdventureDifficulty, m_TutorialAdventureChallenge);
		        }
		        
		        return !isComplete;
			}
			else
			{
				return !PlayerHasPlayedTutorial();
			}
	    }
		
		return false;
	}
	
	/// <summary>
	/// The progress bar is split into bands: 0.01 base, 0.24 for bundle or stream download, 0.45
	/// for level loading, then the image queue from 0.7 to 0.9 and the loading counter from 0.9 to
	/// 1.0.
	/// </summary>
	private IEnumerator LoadScenes(string[] scenes, bool isPreload = false)
	{
		m_Loading = true;
	
		Queue scenesToLoad = new Queue(scenes);
		int totalScenes = scenes.Length;
		int loadedScenes = 0;
		
		UpdateProgress(0.01f, isPreload);

		while(scenesToLoad.Count > 0)
		{
			// Yields each pass so that a scene that cannot load yet is checked again next frame;
			// the scene stays at the head of the queue until it is loaded.
			yield return null;
			
            string curScene = (string)scenesToLoad.Peek();
                
			// Wait for the primary scene bundle before loading further scenes
			if (null != SceneBundleManager.Instance && 
			    SceneBundleManager.Instance.m_UsingPrimarySceneBundle && 
			    SceneBundleManager.Instance.PrimarySceneLoaded == false)
			{
				// Shows the average bundle download progress scaled into the 0.24 band, and holds
				// it at 0 while shaders are still loading.
				SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine ("primary"));
				
				while(SceneBundleManager.Instance.PreloadSceneInProgress)
				{
					float progress = AssetBundleManager.IsAnythingDownloading() ? AssetBundleManager.GetAverageDownloadProgress() : 0.0f;

					if (null != ShaderBundleLoader.Instance && ShaderBundleLoader.Instance.IsLoading)
					{
						progress = 0.0f;
					}

					float displayProgress = (progress * 0.24f); 
					displayProgress += 0.01f;
					UpdateProgress(displayProgress, isPreload);
					yield return null;
				}
			}

			// Dequeues only after the additive load finishes. For example, with 2 scenes, 1 done
			// and ao.progress 0.5: (0.225+0.24)/2 + 0.345 + 0.01 = 0.5875. Lazy loads skip these
			// updates because m_ScenePreloadComplete is already set.
			if (Application.CanStreamedLevelBeLoaded(curScene))
			{
				AsyncOperation ao = Application.LoadLevelAdditiveAsync(curScene);
				while (!ao.isDone)
				{
					if (!m_ScenePreloadComplete)
					{
						float displayProgress = ((ao.progress * 0.45f) + 0.24f)/totalScenes;
						displayProgress += ((float)loadedScenes/(float)totalScenes)*0.69f;
						displayProgress += 0.01f;
						UpdateProgress(displayProgress, isPreload);
					}
					yield return null;
				}
				scenesToLoad.Dequeue();
				++loadedScenes;
			}
			else
			{
				// Not streamable yet, so this shows streaming progress and retries the same scene
				// on the next loop.
				float progress = Application.GetStreamProgressForLevel(curScene);
				float displayProgress = (progress * 0.24f / totalScenes); 
				displayProgress += ((float)loadedScenes / (float) totalScenes) * 0.69f;
				displayProgress += 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}

		// Wait for the news panel unless the tutorial is being loaded
		if (!ShouldLoadTutorial())
		{
			// Polls every 0.05 s for OnNewsPanelLoaded; with m_PreloadNewsPanel off there is no
			// wait.
			while(m_PreloadNewsPanel && !m_NewsPanelPreloaded)
			{
				yield return new WaitForSeconds(0.05f);
			}
		}

		UpdateProgress (0.7f, isPreload);

		if (m_WaitUntilWebUIImageQueueEmpty)
		{
			// Uses the largest queue size seen so far as the denominator, and minProgress keeps
			// the bar from moving backward when new images are queued. For example, a peak of 4
			// with 1 left gives 0.75, shown as 0.85.
			int maxImageCount = WebUIImageLoader.LoadingCount;
			float minProgress = 0.0f;
			while(WebUIImageLoader.LoadingCount > 0)
			{
				yield return null;
				maxImageCount = Mathf.Max(WebUIImageLoader.LoadingCount, maxImageCount);
				float progress = (float)(maxImageCount - WebUIImageLoader.LoadingCount) / (float)maxImageCount;
				progress = Mathf.Max(minProgress, progress);
				minProgress = progress;

				float displayProgress = (progress * 0.2f) + 0.45f + 0.24f + 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}

		UpdateProgress (0.9f, isPreload);

		// Wait for any other in-flight loading
		if (m_WaitUntilLoadingCounterFinished)
		{
			// Same scheme as the image queue for the shared loading counter. For example, a peak
			// of 5 with 2 left gives 0.6, shown as 0.96.
			int maxLoadingCount = sm_LoadingCounter;
			float minProgress = 0.0f;
			while(sm_LoadingCounter > 0)
			{
				yield return null;	
				maxLoadingCount = Mathf.Max(sm_LoadingCounter, maxLoadingCount);
				float progress = (float)(maxLoadingCount - sm_LoadingCounter) / (float)maxLoadingCount;
				progress = Mathf.Max(minProgress, progress);
				minProgress = progress;

				float displayProgress = (progress * 0.1f) + 0.2f + 0.45f + 0.24f + 0.01f;
				UpdateProgress(displayProgress, isPreload);
			}
		}

		// Runs once, for the preload pass only. The panel is held at 100% for
		// m_KeepLoadingPanelAfterPreload seconds before it is removed. The lazy scenes then load
		// in a second pass with isPreload false.
		if (isPreload && !m_ScenePreloadComplete)
		{
			if (m_ReconcileAdventureRewards && !m_AdventureRewardsReconciled)
			{
				Messenger.BroadcastToAllListeners("DrameLor:ReconcileAdventureRewards");
				m_AdventureRewardsReconciled = true;
			}
			JavaScriptCommunicator.OnPreloadComplete();
			m_ScenePreloadComplete = true;

			if (m_KeepLoadingPanelAfterPreload > 0.0f)
			{
				UpdateProgress(1.0f, true);
				Invoke("RemoveLoadingPanel", m_KeepLoadingPanelAfterPreload);
			} 
			else 
			{
				RemoveLoadingPanel();
			}
			
			if (m_ScenesToLazyload.Length > 0)
			{
				StartCoroutine(LoadScenes(m_ScenesToLazyload, false));
			}
		}
	}

	/// <summary>
	/// A negative progress hides the bar, the panel and the loading object. The camera colour saved
	/// in Start is restored after _DeleteObjs are destroyed.
	/// </summary>
	private void RemoveLoadingPanel()
	{
		UpdateProgress(-1f, true);
		foreach(GameObject obj in _DeleteObjs)
		{
			Destroy(obj);
		}

		if (null != m_BgCamera)
		{
			m_BgCamera.backgroundColor = m_cameraBgColor;
		}
	}
	
	/// <summary>
	/// Any negative value hides the loading UI; any other value shows it and updates every assigned
	/// widget. The panel is brought in or dismissed only on a state change, tracked by
	/// m_LoadingPanelBroughtIn.
	/// </summary>
	private void UpdateProgress(float progress, bool isPreload)
	{
		if (progress < 0.0f) 
		{
			if (null != m_LoadProgressBar)
			{
				m_LoadProgressBar.gameObject.SetActive(false);
			}
			if (null != m_loadingPanel && m_LoadingPanelBroughtIn)
			{
				m_loadingPanel.Dismiss();
				m_LoadingPanelBroughtIn = false;
			}
			if (null != m_loadingObject && m_loadingObject.activeSelf)
			{
				m_loadingObject.SetActive(false);
			}
		}
		else 
		{
            // For example, 0.57 gives "57%".
            string progressString = (progress*100f).ToString("N0")+ "%";
			if (null != m_LoadProgressBar)
			{
				if (!m_LoadProgressBar.gameObject.activeSelf) 
				{
					m_LoadProgressBar.gameObject.SetActive(true);
				}
				m_LoadProgressBar.Text = progressString;
				m_LoadProgressBar.Value = progress;
			}
			if (null != m_loadingPanel && !m_LoadingPanelBroughtIn)
			{
				m_loadingPanel.BringIn();
				m_LoadingPanelBroughtIn = true;
			}
			if (null != m_loadingObject && !m_loadingObject.activeSelf)
			{
				m_loadingObject.SetActive(true);
			}
			if (null != m_loadingPercent)
			{
				m_loadingPercent.Text = progressString;
			}
			if (null != m_loadingBar)
			{
				m_loadingBar.Value = progress;
			}
			if (null != m_loadingStatusText &&
			    null != m_LoadingStatus && m_LoadingStatus.Length > 0)
			{
				// floor(progress*10), capped at the last entry. For example, 0.57 gives index 5,
				// or 2 when there are three entries. An empty entry leaves the previous text in
				// place.
				int textIndex = Mathf.Min(Mathf.FloorToInt(progress * 10f), m_LoadingStatus.Length - 1);
				if (m_LoadingStatus.Length > textIndex &&
				    !string.IsNullOrEmpty(m_LoadingStatus[textIndex]))
				{
					m_loadingStatusText.Text = m_LoadingStatus[textIndex];
				}
			}
		}
	}

	/// <summary>
	/// Either the basic-tutorial option or the Proven achievement counts as having played.
	/// </summary>
	private bool PlayerHasPlayedTutorial()
	{
		return EndGamesAPIUtilities.GetHasOption((int)Constants.Options.BasicTutorialComplete) ||
				EndGamesAPIUtilities.GetHasOption((int)Constants.Achievements.Proven);
	}

	/// <summary>
	/// The complete flag is ignored; progress is always shown in preload mode.
	/// </summary>
	private void LoadProgressUpdate(float progress, bool complete)
	{
		UpdateProgress(progress, true);
	}
	
	// for the load data starting while loading new scenes
	private void CheckPreloads()
	{
		// The same accountId, -1 unless a listener rewrites it through the ref, goes to each
		// request; stats are requested with a cache time of 0.
		long accountId = -1;
		if (m_PreloadPlayerStats)
		{
			QuavaVoAPIModels.ResponseDelegate statsDelegate = OnLoadDragonPlayerStats;
			int cacheTime = 0;
			Messenger<long, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerStats", ref accountId, ref cacheTime, ref statsDelegate);
		}
		if (m_PreloadPlayerMatches)
		{
			QuavaVoAPIModels.ResponseDelegate matchesDelegate = OnLoadDragonPlayerMatches;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerMatches", ref accountId, ref matchesDelegate);
		}
		if (m_PreloadPlayerAchievements)
		{
			QuavaVoAPIModels.ResponseDelegate achievementsDelegate = OnLoadDragonPlayerAchievements;
			Messenger<long, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDragonPlayerAchievements", ref accountId, ref achievementsDelegate);
		}
	}
	
	/// <summary>
	/// Any reply, whatever its content, counts as loaded. This and the two callbacks below retry
	/// Proceed.
	/// </summary>
	private void OnLoadDragonPlayerStats(object objResponse)
	{
		m_PlayerStatsPreloaded = true;
		Proceed();
	}
	
	private void OnLoadDragonPlayerMatches(object objResponse)
	{
		m_PlayerMatchesPreloaded = true;
		Proceed();
	}
	
	private void OnLoadDragonPlayerAchievements(object objResponse)
	{
		m_PlayerAchievementsPreloaded = true;
		Proceed();
	}
	
	/// <summary>
	/// Polled by LoadScenes while m_PreloadNewsPanel is set.
	/// </summary>
	private void OnNewsPanelLoaded()
	{
		m_NewsPanelPreloaded = true;	
	}
	
	/// <summary>
	/// Fires only once per tutorial request, when the requested tutorial scene starts loading.
	/// </summary>
	private void OnPreSceneLoad(ref string sceneName)
	{
		if (m_RequestedTutorialLoad && sceneName == m_TutorialSceneName)
		{
			m_RequestedTutorialLoad = false;
			JavaScriptCommunicator.OnTutorialPreloadComplete();
		}
	}
	
	private void OnLoadGameInfoError(ref string error)
	{
		ShowFailedMessage(error);
	}
	
	private void OnSteamLoginError()
	{
		ShowFailedMessage("(Steam Error)");
	}
	
	private void OnCreateAccountError(ref string error)
	{
		ShowFailedMessage(error);
	}
	
	private IEnumerator DownloadOBB()
	{
		yield return null;
	}
}
