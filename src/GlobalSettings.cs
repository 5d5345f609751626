using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System.IO;
using System;
using static QuavaVoAPIModels;
using QuavaVo.Localization;

//------------------------------------------
//--    GlobalSettings.cs                 --
//-- Manages player settings that persist --
//-- between sessions (via PlayPref)      --
//-- Handles loading/writing the client   --
//--  config file (via config file/api)   --
//------------------------------------------
public class GlobalSettings : MonoBehaviour
{
	public class PlayerSettings
	{
		public bool sIsUsingFullScreenInGame = false;
		public bool sIsRightClickThrusts = true;
		public bool sIsAudioMuted = false;
		public bool sIsMusicMuted = false;
		public bool sTutorialTipsEnabled = false;
		public bool sIgnoreTeamInvites = false;
		public bool sProfanityFilter = true;
		public bool showWelcomeOnStartup = true;
		public bool sMobileJoystick = true;
		public bool sMobileAutoFire = false;
		public short currentTechPage = 0;
		public List<string> sTechPages = new List<string>();
		public List<string> sTechPageNames = new List<string>();
		public int sOp1 = 0;
		public int sOp2 = 1;
		public string sUserLanguage = string.Empty;
		public Locale sChatLanguage = Locale.xx;
		public int iLastShowedComboPack = -1;
		public int iLastComboPackDay = -1;
		public int sLastUsedAvatar = 0;
		public string sLastLoginDate = string.Empty;
		public int sCurrentMission = 0;
		public string sMapPreferences = string.Empty;
		public int sLastNews = 0;
		public int sClickToMove = -1;
		public bool sAdventuringPopupShown = false;
		public bool sRestingPopupShown = false;

		// Keep track of each device that has used this account
		public Dictionary<string, GraphicsSettings> sGraphicsDict = new Dictionary<string, GraphicsSettings>();

		public static string DeviceIdentifier { get { return SystemInfo.deviceUniqueIdentifier; } }
		
		public GraphicsSettings sGraphics
		{
			get
			{
				string deviceIdentifier = DeviceIdentifier;
				
				// This getter adds an entry the first time a device reads it. Each device that
				// uses the account keeps its own graphics entry in the serialized dictionary.
				if( false == sGraphicsDict.ContainsKey( deviceIdentifier ) )
				{
					GraphicsSettings graphics = new GraphicsSettings();
					
					// On Steam a new entry starts from the current Unity quality level with VSync
					// on. Elsewhere it starts at level 0 with VSync off.
					if( PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM )
					{
						graphics.sRenderQualityLevel = QualitySettings.GetQualityLevel();
						graphics.sVSyncEnabled = true;
					}
					
					sGraphicsDict.Add( deviceIdentifier, graphics );
				}
				
				return sGraphicsDict[deviceIdentifier];
			}
		}
	}
	
	public class GraphicsSettings
	{
		public int sRenderQualityLevel = 0;
		public bool sVSyncEnabled = false;
	}

	[HideInInspector]
	public static int sNumberOfQualityLevels = 1;

	private static bool s_Init = false; // special version of s_LoadedFromApi for general init
	private static bool s_LoadedFromApi = false; // when api data has been given to us
	private static bool s_ForceRefresh = false; // when we receive new api data, force everything to be set with the new data
	private static bool s_RefreshingSettings = false; // when refreshing player settings

	////////////////////////////////////////
	private const string sKeyIsUsingFullScreenInGame = "IsUsingFullScreenInGame";
	private const string sKeyIsRightClickThrusts = "IsRightClickThrusts";
	private const string sKeyIsAudioMuted = "IsAudioMuted";
	private const string sKeyIsMusicMuted = "IsMusicMuted";
	private const string sKeyRenderQualityLevel = "QualityLevel";
	private const string sKeyVSyncEnabled = "VSyncEnabled";
	private const string sKeyTutorialTipsEnabled = "TutorialTipsEnabled";
	private const string sKeyIgnoreTeamInvites = "IgnoreTeamInvites";
	private const string sKeyProfanityFilter = "ProfanityFilter";
	private const string sKeyShowWelcomeOnStartup = "ShowWelcomeOnStartup";
	private const string sKeyMobileJoystick = "MobileJoystick";
	private const string sKeyMobileAutoFire = "MobileAutoFire";
	private const string sKeyUserLanguage = "UserLanguage";
	private const string sKeyChatLanguage = "ChatLanguage";
	private const string sKeyLastComboPack = "LastComboPack";
	private const string sKeyLastComboPackDay = "LastComboPackDay";
	private const string sKeyLastUsedAvatar = "LastUsedAvatar";
	private const string sKeyLastLoginDate = "LastLoginDate";
	private const string sKeyMapPreferences = "KeyMapPreferences";
	private const string sKeyLastNews = "KeyLastNews";
	private const string sKeyClickToMove = "ClickToMove";
	private const string sKeyAdventuringPopupShown = "AdventuringPopupShown";
	private const string sKeyRestingPopupShown = "RestingPopupShown";

	public static bool IsDev = false;
	public static bool IsAdmin = false;
	public static bool IsDevOrAdmin { get { return IsDev || IsAdmin; } }
	public static int PlayerLoginCount = 0;
	/// <summary>
	/// A login count of 0 or 1 counts as first play.
	/// </summary>
	public static bool IsFirstPlay { get { return PlayerLoginCount < 2; } }

	private static PlayerSettings m_PlayerSettings = new PlayerSettings();
	private bool m_PromptedForFullScreen = false;

	private static GlobalSettings mySelf = null;  //this is needed to allow us to call the starts coroutine.
	private static bool sLastFrameWasFullScreen = false;
	private static int sInitialScreenWidth = 0;
	private static int sInitialScreenHeight = 0;

	////////////////////////////////////////
	// Some application level data used to carry around state of where the player
	// has picked to go in the adventure.
	public static string sAdventureMapName = string.Empty;
	public static string sSubMapName = string.Empty;
	public static int sAdventureAct = 0;
	public static int sAdventureStage = 0;
	public static int sAdventureDifficulty = 0;
	public static int sAdventureChallenge = 0;
	public static int[] sAdventureRequiredOptions = null;
	public static StageCompleteResponse sAdventureRecentComplete = null;

	//this is a bit of weirdness we have to do to support command line params.  Non-standalone needs to source most of its config settings from
	//the website's API.  But Standalone needs some settings to be determined before the config file can be retrieved.  So this class holds
	//the values that need to be set determined by the commandline with accessors below.
	public class LaunchConfig
	{
		/// <summary>
		/// "default" is used unless the config file or command line names another environment.
		/// </summary>
		public string Environment = "default";	//the environment value we're running under
	}
	
	
	public static LaunchConfig m_LaunchConfig = new LaunchConfig();

	// Use this for initialization
	void Awake()
	{
		// Only the first instance becomes mySelf and persists across scenes. Later copies are
		// destroyed only when not in play mode.
		if( null == mySelf )
		{
			mySelf = this;
			DontDestroyOnLoad( this.gameObject);
			
			Init();
		}
		else if( false == UnityEngine.Application.isPlaying )
		{
			DestroyImmediate( this.gameObject );
		}
	}
	
	void Start()
	{
		CheckResolutionFix();
	}
	
	void OnEnable()
	{
		// A re-enabled object may prompt again.
		m_PromptedForFullScreen = false;
	}

	// Update is called once per frame
	public void Update()
	{
		if( false == UnityEngine.Application.isWebPlayer ) { return; }
		
		// check to see if the user has switched to fullscreen (happens automatically with fullscreen plugin when user hits F11)
		if( false == Screen.fullScreen == sLastFrameWasFullScreen )
		{
			// This needs mySelf, which is set only in the first Awake.
			mySelf.StartCoroutine( EZGUIHandleScreenChange() );
			
			sLastFrameWasFullScreen = Screen.fullScreen;
		}

		// if the player has said fullscreen in game and is allowed to switch
		// then show a message asking if the user will accept to toggle, so as NOT to break
		// the user security style model of fullscreen toggling
		bool DoFullScreenInGame = m_PlayerSettings.sIsUsingFullScreenInGame;
		bool IsFullScreenAllowed = false;
		// If no listener answers, fullscreen counts as not allowed.
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.GetIsFullScreenAllowed, ref IsFullScreenAllowed );
		if( true == DoFullScreenInGame && false == IsFullScreenAllowed )
		{
			DoFullScreenInGame = false;
		}
		
		if( false == m_PromptedForFullScreen && false == Screen.fullScreen &&
			 true == DoFullScreenInGame )
		{
			MonoBehaviour MessageBoxContinuationObject = this;
			string MessageBoxContinuationOnAccept = "MessageBox_FullScreen";
			string MessageBoxContinuationOnCancel = "MessageBox_Windowed";
			string MessageBoxMsg = "MessageBox_FullScreenPrompt";
			
			// The flag is set only when some listener accepted the request. Otherwise the prompt
			// is retried on the next frame.
			if( true == Messenger<string, MonoBehaviour, string, string>.BroadcastToAllListeners( "MessageBox", ref MessageBoxMsg, ref MessageBoxContinuationObject, ref MessageBoxContinuationOnAccept, ref MessageBoxContinuationOnCancel ) )
			{
				m_PromptedForFullScreen = true;
			}
		}
		else if( true == m_PromptedForFullScreen &&
				  ( true == Screen.fullScreen ||
				    false == DoFullScreenInGame ) )
		{
			// a failsafe -- the prompt is still up although we are already in full screen
			// or no longer want it, so we don't have dangling messages
			string MessageBoxMsg = "MessageBox_FullScreenPrompt";
			Messenger<string>.BroadcastToAllListeners("DismissMessageBox", ref MessageBoxMsg); // in case this message didn't open it!
			
			// clear local flag
			m_PromptedForFullScreen = false;
		}
	}

	//only called from the communication manager messenger
	public void MessageBox_FullScreen()
	{
		m_PromptedForFullScreen = false;

		SetFullScreenInGame( true );
	}

	//only called from the communication manager messenger
	public void MessageBox_Windowed()
	{
		m_PromptedForFullScreen = false;
		SetFullScreenInGame( false );
	}


	//==============================================
	// Setup => all setup should be done via a Set*
	//       => all value read access should be done via a Get*
	//==============================================

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetFullScreenInGame( bool DoFullScreenInGame )
	{
		if( DoFullScreenInGame != m_PlayerSettings.sIsUsingFullScreenInGame )
		{
			m_PlayerSettings.sIsUsingFullScreenInGame = DoFullScreenInGame;
			SetPlayerPref( sKeyIsUsingFullScreenInGame, m_PlayerSettings.sIsUsingFullScreenInGame );
		}
		
		// The temporary mode is applied even when the stored choice is unchanged. This method does
		// not call Save.
		SetFullScreenTemporarily( m_PlayerSettings.sIsUsingFullScreenInGame );
	}

	public static void SetFullScreenTemporarily( bool DoFullScreen )
	{
		// This does nothing in the editor or when the screen is already in the requested mode.
		// Switching to fullscreen also needs a listener to report that it is allowed.
		if( true == Application.isEditor ) { return; }
		if( DoFullScreen == Screen.fullScreen ) { return; }

		bool IsFullScreenAllowed = false;
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.GetIsFullScreenAllowed, ref IsFullScreenAllowed );

		if( ( true == DoFullScreen ) &&
		    ( false == IsFullScreenAllowed ) )
		{
			return;
		}
		
		int DisplayWidth = 0;
		int DisplayHeight = 0;

		if( true == DoFullScreen )
		{
			DisplayWidth = Screen.currentResolution.width;
			DisplayHeight = Screen.currentResolution.height;
		}
		else
		{
			// Going windowed uses the size captured at the first Init.
			DisplayWidth = sInitialScreenWidth;
			DisplayHeight = sInitialScreenHeight;
		}

		Debug.Log( "SetResolution: " + DisplayWidth + ", " + DisplayHeight + ", " + DoFullScreen );		
		Screen.SetResolution( DisplayWidth, DisplayHeight, DoFullScreen );
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetRightClickThrusts( bool DoRightClickThrusts )
	{
		// Without a forced refresh, setting the same value is a no-op with no write and no
		// broadcast. The other setters follow this pattern.
		if( DoRightClickThrusts == m_PlayerSettings.sIsRightClickThrusts && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sIsRightClickThrusts = DoRightClickThrusts;

		SetPlayerPref( sKeyIsRightClickThrusts, m_PlayerSettings.sIsRightClickThrusts );
		
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.SetRightClickThrusts, ref m_PlayerSettings.sIsRightClickThrusts );
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMuteAudio( bool DoMuteAudio )
	{
		if( DoMuteAudio == m_PlayerSettings.sIsAudioMuted && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sIsAudioMuted = DoMuteAudio;

		if (m_PlayerSettings.sIsAudioMuted)
		{
			// NOT using pause => we need to stop all audio, not pause it.
			// The volume is never set to zero, so we use 0.0001
			AudioListener.volume = 0.0001f;
		}
		else
		{
			AudioListener.volume = 1.0f;
		}

		SetPlayerPref( sKeyIsAudioMuted, m_PlayerSettings.sIsAudioMuted );
		
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.SetAudioMuted, ref m_PlayerSettings.sIsAudioMuted);
	}
	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMuteMusic( bool DoMuteMusic )
	{
		if( DoMuteMusic == m_PlayerSettings.sIsMusicMuted && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sIsMusicMuted = DoMuteMusic;
		SetPlayerPref( sKeyIsMusicMuted, m_PlayerSettings.sIsMusicMuted );
		
		Messenger<bool>.BroadcastToAllListeners( MsgKeys.SetMusicMuted, ref m_PlayerSettings.sIsMusicMuted );
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetRenderQualityLevel( int NewQualityLevel )
	{
		// No range check is done here. The level goes straight to QualitySettings.SetQualityLevel.
		if( NewQualityLevel == m_PlayerSettings.sGraphics.sRenderQualityLevel && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sGraphics.sRenderQualityLevel = NewQualityLevel;
		QualitySettings.SetQualityLevel( m_PlayerSettings.sGraphics.sRenderQualityLevel );
		if( false == Application.isEditor )
		{
			// Each Unity quality level carries its own vSync count, so SetQualityLevel can
			// overwrite it. The stored VSync choice is re-applied straight after.
			QualitySettings.vSyncCount = ( m_PlayerSettings.sGraphics.sVSyncEnabled ? 1 : 0 );
		}

		PlayerPrefs.SetInt( DeviceSpecificKey(sKeyRenderQualityLevel), m_PlayerSettings.sGraphics.sRenderQualityLevel );
		
		Messenger<int>.BroadcastToAllListeners( MsgKeys.SetRenderQualityLevel, ref m_PlayerSettings.sGraphics.sRenderQualityLevel );

		// re-run ShouldDisableDueToQuality() on all instances of the GlowEffect class
		// we need to be able to toggle it on AND off
		CheckEffects();
	}

	private static void CheckEffects()
	{
		// Every GlowEffect in the scene is re-checked, so raising or lowering quality can switch
		// each one either way.
		GlowEffect[] CurrentEffectsArray = FindObjectsOfType<GlowEffect>() as GlowEffect[];
		foreach( GlowEffect Effect in CurrentEffectsArray )
		{
			bool ShouldMakeEnabledInQualityMode = ( false == Effect.ShouldDisableDueToQuality() );

			// Only effects flagged as turned off by quality are turned back on, so effects
			// disabled for other reasons stay off.
			if( false == Effect.enabled && true == Effect.DisabledBecauseOfQualitySettings && true == ShouldMakeEnabledInQualityMode )
			{
				Effect.DisabledBecauseOfQualitySettings = false;
				Effect.enabled = true;
			}
			else if( true == Effect.enabled && false == ShouldMakeEnabledInQualityMode )
			{
				Effect.DisabledBecauseOfQualitySettings = true;
				Effect.enabled = false;
			}
		}
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetVSyncEnabled( bool Enabled )
	{
		if( Enabled == m_PlayerSettings.sGraphics.sVSyncEnabled && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sGraphics.sVSyncEnabled = Enabled;
		if( false == Application.isEditor )
		{
			QualitySettings.vSyncCount = ( m_PlayerSettings.sGraphics.sVSyncEnabled ? 1 : 0 );
		}
		
		SetPlayerPref( DeviceSpecificKey(sKeyVSyncEnabled), m_PlayerSettings.sGraphics.sVSyncEnabled );
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetTutorialTipsEnabled( bool Enabled )
	{
		if( Enabled == m_PlayerSettings.sTutorialTipsEnabled && false == s_ForceRefresh ) { return; }

		m_PlayerSettings.sTutorialTipsEnabled = Enabled;

		SetPlayerPref(sKeyTutorialTipsEnabled, m_PlayerSettings.sTutorialTipsEnabled);
		
		// The message name is the PlayerPrefs key string, so renaming the key also renames the
		// message listeners must use. The same holds for IgnoreTeamInvites, MobileJoystick and
		// MobileAutoFire.
		Messenger<bool>.BroadcastToAllListeners(sKeyTutorialTipsEnabled, ref Enabled);
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetIgnoreTeamInvites( bool Ignore )
	{
		if( Ignore == m_PlayerSettings.sIgnoreTeamInvites && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sIgnoreTeamInvites = Ignore;
		
		SetPlayerPref(sKeyIgnoreTeamInvites, m_PlayerSettings.sIgnoreTeamInvites);
		
		Messenger<bool>.BroadcastToAllListeners(sKeyIgnoreTeamInvites, ref Ignore);
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetProfanityFilterEnabled( bool Enabled )
	{
		if( Enabled == m_PlayerSettings.sProfanityFilter && false == s_ForceRefresh ) { return; }
		
		m_PlayerSettings.sProfanityFilter = Enabled;
		SetPlayerPref( sKeyProfanityFilter, m_PlayerSettings.sProfanityFilter );
		Messenger<bool>.BroadcastToAllListeners("ProfanityFilterEnabled", ref Enabled);
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetUserLanguage( string lang )
	{
		// Null or empty is ignored, so the language can never be cleared through this method. A
		// replay with an empty stored language leaves it as is.
		if( string.IsNullOrEmpty( lang ) ) { return; }
		if( lang == m_PlayerSettings.sUserLanguage && false == s_ForceRefresh) { return; }

		Debug.Log("Set User Language To '"+lang+"'");
		m_PlayerSettings.sUserLanguage = lang;
		PlayerPrefs.SetString(GlobalSettings.sKeyUserLanguage, m_PlayerSettings.sUserLanguage);
		Save();
	}
	
	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetChatLanguage( Locale lang )
	{
		if( lang == m_PlayerSettings.sChatLanguage && false == s_ForceRefresh) { return; }

		Debug.Log("Set Chat Language To '"+lang.ToString()+"'");
		m_PlayerSettings.sChatLanguage = lang;
		// The locale is stored as its int value. On local load, a missing key or -1 keeps the
		// default Locale.xx.
		PlayerPrefs.SetInt(GlobalSettings.sKeyChatLanguage, (int)m_PlayerSettings.sChatLanguage);
		LocalizationManager.SetChatLocale(m_PlayerSettings.sChatLanguage);
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetLastShowedComboPack( int optionID )
	{
		// Writes and saves only on change, but the broadcast below is sent on every call.
		if( optionID != m_PlayerSettings.iLastShowedComboPack || s_ForceRefresh )
		{
			Debug.Log("Set Last Combo Pack to " + optionID);
			m_PlayerSettings.iLastShowedComboPack = optionID;
			PlayerPrefs.SetInt(GlobalSettings.sKeyLastComboPack, m_PlayerSettings.iLastShowedComboPack);

			Save();
		}

		Messenger<int>.BroadcastToAllListeners( "ComboPackIDChanged", ref m_PlayerSettings.iLastShowedComboPack);
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetLastComboPackDay( int curDay )
	{
		if( curDay == m_PlayerSettings.iLastComboPackDay && false == s_ForceRefresh ) { return; }

		m_PlayerSettings.iLastComboPackDay = curDay;
		PlayerPrefs.SetInt(GlobalSettings.sKeyLastComboPackDay, m_PlayerSettings.iLastComboPackDay);
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetLastUsedAvatar( int lastUsedAvatar )
	{
		if( lastUsedAvatar == m_PlayerSettings.sLastUsedAvatar && false == s_ForceRefresh ) { return; }

		m_PlayerSettings.sLastUsedAvatar = lastUsedAvatar;
		PlayerPrefs.SetInt(GlobalSettings.sKeyLastUsedAvatar, m_PlayerSettings.sLastUsedAvatar);
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetLastLoginDate( string lastLoginDate )
	{
		if( lastLoginDate == m_PlayerSettings.sLastLoginDate && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetLastLoginDate: " + lastLoginDate);
		m_PlayerSettings.sLastLoginDate = lastLoginDate;
		PlayerPrefs.SetString(GlobalSettings.sKeyLastLoginDate, m_PlayerSettings.sLastLoginDate.ToString());
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMapPreferences( string mapPrefs )
	{
		// mapPrefs must not be null, because Equals is called on it.
		if( false == mapPrefs.Equals(m_PlayerSettings.sMapPreferences) || s_ForceRefresh )
		{
			Debug.Log("SetMapPreferences: " + mapPrefs);
			m_PlayerSettings.sMapPreferences = mapPrefs;
			PlayerPrefs.SetString(GlobalSettings.sKeyMapPreferences, m_PlayerSettings.sMapPreferences);
			Save();
		}
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMapPreferences( List<int> mapPrefsInts )
	{
		// For example [3, 7, 12] becomes "3,7,12", and an empty list becomes "", which clears the
		// preferences.
		string mapPrefsString = string.Empty;
		for( int i = 0; i < mapPrefsInts.Count; i++ )
		{
			mapPrefsString += ( i == ( mapPrefsInts.Count - 1 ) ) ? 
				mapPrefsInts[i].ToString() : 
				mapPrefsInts[i].ToString() + ",";
		}

		SetMapPreferences( mapPrefsString );
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetLastNews( int lastNews )
	{
		if( lastNews == m_PlayerSettings.sLastNews && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetLastNews: " + lastNews);
		m_PlayerSettings.sLastNews = lastNews;
		PlayerPrefs.SetInt(GlobalSettings.sKeyLastNews, m_PlayerSettings.sLastNews);
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetCurrentMission( int currentMission )
	{
		// This is stored only in the API object. There is no PlayerPrefs key for it, so a
		// local-only load never restores it.
		if( false == currentMission.Equals(m_PlayerSettings.sCurrentMission) || s_ForceRefresh )
		{
			Debug.Log("SetCurrentMission: " + currentMission);
			m_PlayerSettings.sCurrentMission = currentMission;
			Save();
		}
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetShowWelcomeOnStartup( bool value )
	{
		if( value == m_PlayerSettings.showWelcomeOnStartup && false == s_ForceRefresh ) { return; }

		m_PlayerSettings.showWelcomeOnStartup = value;
		SetPlayerPref(sKeyShowWelcomeOnStartup, m_PlayerSettings.showWelcomeOnStartup);
		Save();
	}


	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMobileJoystick( bool value )
	{
		if( value == m_PlayerSettings.sMobileJoystick && false == s_ForceRefresh ) { return; }

		Debug.Log("SetMobileJoystick: " + value);
		m_PlayerSettings.sMobileJoystick = value;
		SetPlayerPref(sKeyMobileJoystick, m_PlayerSettings.sMobileJoystick);
		Messenger<bool>.BroadcastToAllListeners(sKeyMobileJoystick, ref value);
		Save();
	}
	
	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetAdventuringPopupShown( bool value )
	{
		if( value == m_PlayerSettings.sAdventuringPopupShown && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetAdventuringPopupShown: " + value);
		m_PlayerSettings.sAdventuringPopupShown = value;
		SetPlayerPref( sKeyAdventuringPopupShown, m_PlayerSettings.sAdventuringPopupShown );
		Save();
	}
	
	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetRestingPopupShown( bool value )
	{
		if( value == m_PlayerSettings.sRestingPopupShown && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetRestingPopupShown: " + value);
		m_PlayerSettings.sRestingPopupShown = value;
		SetPlayerPref( sKeyRestingPopupShown, m_PlayerSettings.sRestingPopupShown );
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetMobileAutoFire( bool value )
	{
		if( value == m_PlayerSettings.sMobileAutoFire && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetMobileAutoFire: " + value);
		m_PlayerSettings.sMobileAutoFire = value;
		SetPlayerPref(sKeyMobileAutoFire, m_PlayerSettings.sMobileAutoFire);
		Messenger<bool>.BroadcastToAllListeners(sKeyMobileAutoFire, ref value);
		Save();
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetClickToMove( bool bValue )
	{
		// true maps to 1 and false to 0, so after any toggle the raw value is never -1 again.
		int iValue = bValue ? 1 : 0;
		SetClickToMove( iValue );
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	protected static void SetClickToMove( int value )
	{
		if( value == m_PlayerSettings.sClickToMove && false == s_ForceRefresh ) { return; }
		
		Debug.Log("SetClickToMove: " + value);
		m_PlayerSettings.sClickToMove = value;

		PlayerPrefs.SetInt(GlobalSettings.sKeyClickToMove, m_PlayerSettings.sClickToMove);
		bool broadcastValue = GetClickToMove();
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref broadcastValue);
		Save();
	}

	//==============================================
	// Getters => all setup should be done via a Set*
	//       => all value read access should be done via a Get*
	//==============================================
	/************ UPDATED TO NEW API OBJECT **************/
	public static bool GetIsFullScreenInGame()
	{
		Init();
		return m_PlayerSettings.sIsUsingFullScreenInGame;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static bool GetIsRightClickThrusts()
	{
		Init();
		return m_PlayerSettings.sIsRightClickThrusts;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetIsAudioMuted()
	{
		Init();
		return m_PlayerSettings.sIsAudioMuted;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetIsMusicMuted()
	{
		Init();
		return m_PlayerSettings.sIsMusicMuted;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetShowWelcomeOnStartup()
	{
		Init();
		return m_PlayerSettings.showWelcomeOnStartup;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetMobileJoystick()
	{
		Init();
		// non-mobile platforms default to the standard setting.

		if( false == PlatformExtraInfo.IsMobile(true) ) { return false; }

		return m_PlayerSettings.sMobileJoystick;
	}

	public static bool GetMobileAutoFire()
	{
		Init();
		if( false == PlatformExtraInfo.IsMobile(true) ) { return false; }

		return m_PlayerSettings.sMobileAutoFire;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static int GetRenderQualityLevel()
	{
		Init();
		return m_PlayerSettings.sGraphics.sRenderQualityLevel;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetVSyncEnabled()
	{
		Init();
		return m_PlayerSettings.sGraphics.sVSyncEnabled;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetTutorialTipsEnabled()
	{
		Init();
		return m_PlayerSettings.sTutorialTipsEnabled;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetIgnoreTeamInvites()
	{
		Init();
		return m_PlayerSettings.sIgnoreTeamInvites;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetProfanityFilterEnabled()
	{
		Init();
		return m_PlayerSettings.sProfanityFilter;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static string GetUserLanguage()
	{
		Init();
		return m_PlayerSettings.sUserLanguage;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static int GetLastComboPack()
	{
		Init();
		return m_PlayerSettings.iLastShowedComboPack;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static int GetLastComboPackDay()
	{
		Init();
		return m_PlayerSettings.iLastComboPackDay;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static string GetLastLoginDate()
	{
		Init();
		return m_PlayerSettings.sLastLoginDate;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static List<int> GetMapPreferences()
	{
		Init();

		string mapPrefsString = m_PlayerSettings.sMapPreferences;

		// Entries that don't parse are dropped. For example "3,7,x" gives [3, 7], and "" gives an
		// empty list.
		string[] split = mapPrefsString.Split(new Char [] {','});
		List<int> mapIds = new List<int>(split.Length);
		for(int i = 0; i < split.Length; ++i)
		{
			int id = -1;
			if(int.TryParse(split[i], out id))
			{
				mapIds.Add(id);
			}
		}

		return mapIds;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static string GetMapPreferencesString()
	{
		Init();
		
		return m_PlayerSettings.sMapPreferences;
	}
	
	public static string GetAllMaps()
	{
		string option_type = "zone";

		Dictionary<int, Option> zones = null;
		Messenger<string, Dictionary<int, Option>>.BroadcastToAllListeners( MsgKeys.APIGetOptionsByType, ref option_type, ref zones );

		string mapsString = string.Empty;
		if(zones != null)
		{
			foreach (Option opt in zones.Values) 
			{
				// Builds a list of visible zones that carry neither the "random" nor the
				// "no_campaign" extra, for example "4,9,15". It is empty if no listener returned
				// zones. Order follows the dictionary's enumeration.
				if(opt.Visible && !opt.HasExtra("random") && !opt.HasExtra("no_campaign"))
				{
					mapsString += opt.OptionID.ToString() + ",";
				}
			}
			mapsString = mapsString.TrimEnd(",".ToCharArray());
		}

		return mapsString;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static int GetLastNews()
	{
		Init();
		return m_PlayerSettings.sLastNews;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static int GetCurrentMission()
	{
		Init();
		return m_PlayerSettings.sCurrentMission;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static int GetLastUsedAvatar()
	{
		Init();
		return m_PlayerSettings.sLastUsedAvatar;
	}

	public static short GetLastTechPage()
	{
		// Unlike the other getters, this does not run Init.
		return m_PlayerSettings.currentTechPage;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static string GetTechPage( int pageIndex )
	{
		Init();

		// The index is recorded as current even when it is out of range. It is cast to short, so
		// values above 32767 wrap. A negative index throws.
		m_PlayerSettings.currentTechPage = (short)pageIndex;
		if( pageIndex < m_PlayerSettings.sTechPages.Count ) 
		{ 
			return m_PlayerSettings.sTechPages[pageIndex];
		}

		return string.Empty;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetTechPage( int pageIndex, string page )
	{
		Init();

		// if this tech page doesn't get populated starting from zero, we cannot
		// assume that this is the original page and should fill in all the blank pages
		// before to be safe
		while( false == ( pageIndex < m_PlayerSettings.sTechPages.Count ) )
		{
			m_PlayerSettings.sTechPages.Add( string.Empty );
		}
		
		if( pageIndex < m_PlayerSettings.sTechPages.Count && ( true == s_ForceRefresh || page != m_PlayerSettings.sTechPages[pageIndex] ) )
		{
			m_PlayerSettings.sTechPages[pageIndex] = page;
		}
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static string GetTechPageName( int pageIndex )
	{
		Init();

		if( pageIndex < m_PlayerSettings.sTechPageNames.Count ) 
		{
			return m_PlayerSettings.sTechPageNames[pageIndex];
		}

		return string.Empty;
	}

	/************ UPDATED TO NEW API OBJECT **************/
	public static void SetTechPageName( int pageIndex, string page )
	{
		Init();

		// if this page doesn't get populated starting from zero, we cannot
		// assume that this is the original page and should fill in all the blank pages
		// before to be safe
		while( false == ( pageIndex < m_PlayerSettings.sTechPageNames.Count ) )
		{
			m_PlayerSettings.sTechPageNames.Add( string.Empty );
		}
		
		if( pageIndex < m_PlayerSettings.sTechPageNames.Count && ( true == s_ForceRefresh || page != m_PlayerSettings.sTechPageNames[pageIndex] ) )
		{
			m_PlayerSettings.sTechPageNames[pageIndex] = page;
		}
	}
	
	/************ UPDATED TO NEW API OBJECT **************/		
	public static int GetOp( int index )
	{
		Init();
		// Index 0 selects sOp1. Any other index, including negatives, selects sOp2.
		return ( 0 == index ) ? m_PlayerSettings.sOp1 : m_PlayerSettings.sOp2;
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static void SetOp( int index, int op )
	{
		Init();
		
		if( GetOp( index ) != op || s_ForceRefresh )
		{
			if( 0 == index ) { m_PlayerSettings.sOp1 = op; }
			else { m_PlayerSettings.sOp2 = op; }
		}
	}
	
	/************ UPDATED TO NEW API OBJECT **************/
	public static bool GetClickToMove()
	{
		Init();
		if(PlatformExtraInfo.IsMobile(true))
		{
			// On mobile only a positive stored value means on. Elsewhere any non-zero value does.
			// With the default of -1, click-to-move therefore reads as off on mobile and on on
			// other platforms.
			return ( m_PlayerSettings.sClickToMove > 0 );
		}

		return ( m_PlayerSettings.sClickToMove != 0 );
	}

	/************ UPDATED TO NEW API OBJECT **************/	
	public static bool GetAdventuringPopupShown()
	{
		Init();
		return m_PlayerSettings.sAdventuringPopupShown;
	}

	public static bool GetRestingPopupShown()
	{
		Init();
		return m_PlayerSettings.sRestingPopupShown;
	}

	public static int GetClickToMoveRaw()
	{
		// This returns the raw value without Init, which may be -1 for unset.
		return m_PlayerSettings.sClickToMove;
	}

	//==============================================
	// Options page updates hit these
	//==============================================
	public static void ToggleFullScreenInGame()
	{
		SetFullScreenInGame( !GetIsFullScreenInGame() );
	}

	public static void ToggleFullScreenTemporarily()
	{
		SetFullScreenTemporarily( !Screen.fullScreen );
	}

	public static void ToggleRightClickThrusts()
	{
		SetRightClickThrusts( !GetIsRightClickThrusts() );
	}

	public static void ToggleAudioMuted()
	{
		SetMuteAudio( !GetIsAudioMuted() );
	}

	public static void ToggleMusicMuted()
	{
		SetMuteMusic( !GetIsMusicMuted() );
	}

	public static void ToggleVSync()
	{
		SetVSyncEnabled( !GetVSyncEnabled() );
	}

	public static void ToggleTutorialTipsEnabled()
	{
		SetTutorialTipsEnabled( !GetTutorialTipsEnabled() );
	}

	public static void ToggleIgnoreTeamInvites()
	{
		SetIgnoreTeamInvites( !GetIgnoreTeamInvites() );
	}

	public static void ToggleProfanityFilterEnabled()
	{
		SetProfanityFilterEnabled( !GetProfanityFilterEnabled() );
	}

	public static void ToggleMobileJoystick()
	{
		SetMobileJoystick( !GetMobileJoystick() );
	}

	public static void ToggleMobileAutoFire()
	{
		SetMobileAutoFire( !GetMobileAutoFire() );
	}

	public static void ToggleClickToMove()
	{
		// The toggle flips the platform-dependent reading. On mobile an unset -1 reads false, so
		// the toggle stores 1.
		SetClickToMove( !GetClickToMove() );
	}


	//==============================================
	// Load from API
	//==============================================
	public static void Load( string serializedSettings )
	{
		try
		{
			if( string.IsNullOrEmpty(serializedSettings) )
			{
				Debug.Log("==== Player prefs loaded from api (empty).");
				m_PlayerSettings = new PlayerSettings();
			}
			else
			{
				Debug.Log("==== Player prefs loaded from api." );
				// The deserialized object replaces the current one outright. Null or empty input
				// gives a fresh object with class defaults.
				m_PlayerSettings = JsonWrapper.Deserialize<PlayerSettings>( serializedSettings );
			}
			// This is set before the refresh, so a later Init will not overwrite API values with
			// local prefs.
			s_LoadedFromApi = true;
			RefreshSettings( true );
		}
		catch (System.Exception ex)
		{
			Debug.LogError("Error loading player prefs from api: " + ex.Message);
			s_RefreshingSettings = false;
			s_ForceRefresh = false;
		}
	}

	public static void Save()
	{
		if( false == s_RefreshingSettings )
		{
			// The whole object is sent, including every device's graphics entry, tech pages and
			// ops.
			string apiSettingsString = JsonWrapper.Serialize( m_PlayerSettings );
			Messenger<string>.BroadcastToAllListeners( "DrameLor:SetAppSettings", ref apiSettingsString );
		}
	}


	//==============================================
	// Private functions
	//==============================================
	private static void Init()
	{
		// Init runs once per process. Every getter calls it, so the first read triggers it even
		// before Awake.
		if( s_Init ) { return; }
		s_Init = true;

		// The initial size is captured before anything can change the mode, and windowed restores
		// use it.
		sLastFrameWasFullScreen = Screen.fullScreen;
		sInitialScreenWidth = Screen.width;
		sInitialScreenHeight = Screen.height;

		LoadConfigFile();
		ReadSettingsFromPlayerPrefs();
	}

	public static void ReportMemoryUsage()
	{
	}

	public static bool UseTouch()
	{
		// We should only use touch behaviour in builds on mobile devices.
		// Any Unity app like the iPad Simulator
		// or Unity Remote we want it to behave like the web player (mouse clicks)
		return !Application.isEditor && (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android);
	}

	private static void ReadSettingsFromPlayerPrefs()
	{
		// If we've already loaded from the API, the local prefs are not used
		if( false == s_LoadedFromApi )
		{
			// Each read passes the current field as the default, so a missing key keeps the
			// PlayerSettings default.
			m_PlayerSettings.sIsUsingFullScreenInGame = GetPlayerPref( sKeyIsUsingFullScreenInGame, m_PlayerSettings.sIsUsingFullScreenInGame );
			m_PlayerSettings.sIsRightClickThrusts = GetPlayerPref( sKeyIsRightClickThrusts, m_PlayerSettings.sIsRightClickThrusts );
			m_PlayerSettings.sIsAudioMuted = GetPlayerPref( sKeyIsAudioMuted, m_PlayerSettings.sIsAudioMuted );
			m_PlayerSettings.sIsMusicMuted = GetPlayerPref( sKeyIsMusicMuted, m_PlayerSettings.sIsMusicMuted );
			m_PlayerSettings.sGraphics.sVSyncEnabled = GetPlayerPref( DeviceSpecificKey(sKeyVSyncEnabled), m_PlayerSettings.sGraphics.sVSyncEnabled );
			m_PlayerSettings.sTutorialTipsEnabled = GetPlayerPref( sKeyTutorialTipsEnabled, m_PlayerSettings.sTutorialTipsEnabled );
			m_PlayerSettings.sIgnoreTeamInvites = GetPlayerPref( sKeyIgnoreTeamInvites, m_PlayerSettings.sIgnoreTeamInvites );
			m_PlayerSettings.sProfanityFilter = GetPlayerPref( sKeyProfanityFilter, m_PlayerSettings.sProfanityFilter );
			m_PlayerSettings.sMobileJoystick = GetPlayerPref( sKeyMobileJoystick, m_PlayerSettings.sMobileJoystick );
			m_PlayerSettings.sMobileAutoFire = GetPlayerPref( sKeyMobileAutoFire, m_PlayerSettings.sMobileAutoFire );
			m_PlayerSettings.sUserLanguage = PlayerPrefs.GetString(sKeyUserLanguage, m_PlayerSettings.sUserLanguage);
			m_PlayerSettings.iLastShowedComboPack = PlayerPrefs.GetInt(sKeyLastComboPack, m_PlayerSettings.iLastShowedComboPack);
			m_PlayerSettings.iLastComboPackDay = PlayerPrefs.GetInt(sKeyLastComboPackDay, m_PlayerSettings.iLastComboPackDay);
			m_PlayerSettings.sLastUsedAvatar = PlayerPrefs.GetInt( sKeyLastUsedAvatar, m_PlayerSettings.sLastUsedAvatar );
			m_PlayerSettings.sLastLoginDate = PlayerPrefs.GetString( sKeyLastLoginDate, m_PlayerSettings.sLastLoginDate );
			m_PlayerSettings.sLastNews = PlayerPrefs.GetInt(sKeyLastNews, m_PlayerSettings.sLastNews);
			m_PlayerSettings.sMapPreferences = PlayerPrefs.GetString( sKeyMapPreferences, m_PlayerSettings.sMapPreferences );
			m_PlayerSettings.sClickToMove = PlayerPrefs.GetInt( sKeyClickToMove, m_PlayerSettings.sClickToMove );

			// Chat language is not set to valid language by default
			int iChatLanguage = -1;
			iChatLanguage = PlayerPrefs.GetInt(GlobalSettings.sKeyChatLanguage, iChatLanguage);
			if( iChatLanguage > -1)
			{
				m_PlayerSettings.sChatLanguage = (Locale)iChatLanguage;
			}

			m_PlayerSettings.sGraphics.sRenderQualityLevel = PlayerPrefs.GetInt( DeviceSpecificKey(sKeyRenderQualityLevel), m_PlayerSettings.sGraphics.sRenderQualityLevel );
			
			Debug.Log("==== Player prefs loaded from local.");			
			RefreshSettings( true );
		}
	}

	private static void RefreshSettings( bool forceUpdate )
	{
		// With the force flag set, each setter below writes its PlayerPrefs key and broadcasts
		// even when the value is unchanged, so listeners get the full state after a load.
		// SetFullScreenInGame does not check this flag. Current mission, tech pages and ops are
		// not replayed here.
		s_ForceRefresh = forceUpdate;
		s_RefreshingSettings = true;
		
		SetFullScreenInGame( m_PlayerSettings.sIsUsingFullScreenInGame );
		SetRightClickThrusts( m_PlayerSettings.sIsRightClickThrusts );
		SetMuteAudio( m_PlayerSettings.sIsAudioMuted );
		SetMuteMusic( m_PlayerSettings.sIsMusicMuted );

		// sNumberOfQualityLevels must be filled in before SetRenderQualityLevel runs, so listeners
		// of its broadcast see the count for this build.
		string[] QualityLevels = QualitySettings.names;
		sNumberOfQualityLevels = QualityLevels.Length;

		SetRenderQualityLevel( m_PlayerSettings.sGraphics.sRenderQualityLevel );
		
		SetVSyncEnabled( m_PlayerSettings.sGraphics.sVSyncEnabled );
		SetTutorialTipsEnabled( m_PlayerSettings.sTutorialTipsEnabled );
		SetIgnoreTeamInvites( m_PlayerSettings.sIgnoreTeamInvites );
		SetProfanityFilterEnabled( m_PlayerSettings.sProfanityFilter );
		
		SetMobileJoystick( m_PlayerSettings.sMobileJoystick );
		SetMobileAutoFire ( m_PlayerSettings.sMobileAutoFire );
		
		SetUserLanguage( m_PlayerSettings.sUserLanguage );
		SetChatLanguage( m_PlayerSettings.sChatLanguage );
		SetLastShowedComboPack( m_PlayerSettings.iLastShowedComboPack );
		SetLastComboPackDay( m_PlayerSettings.iLastComboPackDay );
		SetLastUsedAvatar( m_PlayerSettings.sLastUsedAvatar );
		SetLastLoginDate( m_PlayerSettings.sLastLoginDate );
		SetMapPreferences( m_PlayerSettings.sMapPreferences );
		SetLastNews( m_PlayerSettings.sLastNews );

		// The raw int is replayed, so an unset -1 survives a refresh.
		SetClickToMove( m_PlayerSettings.sClickToMove );

		SetAdventuringPopupShown( m_PlayerSettings.sAdventuringPopupShown );
		SetRestingPopupShown( m_PlayerSettings.sRestingPopupShown );
        // Save is suppressed while this flag is set. Every setter below would otherwise push the
        // whole object back to the API once per field during a replay. The flag has to be cleared
        // before any caller relies on Save again.
        s_RefreshingSettings = false;
		s_ForceRefresh = false;
	}
	
	private static bool GetPlayerPref( string Key, bool Default )
	{
		// Only a stored 1 counts as true. A stray 2 reads as false, not as the default.
		return PlayerPrefs.GetInt( Key, Default ? 1 : 0 ) == 1;
	}
	private static void SetPlayerPref( string Key, bool Pref )
	{
		PlayerPrefs.SetInt( Key, Pref ? 1 : 0 );
	}


	// EZGUI API functions
	private static IEnumerator EZGUIHandleScreenChange()
	{
		// Waits one frame, so SetCamera runs in the frame after the change was detected.
		yield return null;

		EZScreenPlacement[] EZScreenPlacements = FindObjectsOfType(typeof(EZScreenPlacement)) as EZScreenPlacement[];
		foreach( EZScreenPlacement CurrentEZScreenPlacement in EZScreenPlacements )
		{
			CurrentEZScreenPlacement.SetCamera();
		}
	}

	public static string DeviceSpecificKey( string key )
	{
		// On Steam a key is suffixed, for example "QualityLevel" becomes "QualityLevel_Steam_".
		// Steam builds therefore keep graphics prefs apart from other builds on the same machine.
		if( PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.STEAM )
		{
			return key + "_Steam_";
		}

		return key;
	}

	private static void LoadConfigFile()
	{
		// Config-file and command-line options apply only to standalone clients.
		if (false == PlatformExtraInfo.IsStandaloneClient())
		return;
		
		string fileName = ConfigHelper.GetStandaloneClientConfig();

		try
		{
			if (File.Exists(fileName))
			{
				StreamReader sr = File.OpenText(fileName);
				
				if (null != sr)
				{
					while (false == sr.EndOfStream)
					{	
						string linetxt = sr.ReadLine();
						// Only lines with exactly one '=' are used. For example
						// "environment=staging" sets Environment, but "a=b=c" and blank lines are
						// skipped.
						string[] parts = linetxt.Split(new char[]{'='});

						if (parts.Length == 2)
						{
							ProcessConfigSetting(parts[0], parts[1]);	
						}
					}
					
					sr.Close();
				}
			}

		}
		catch (System.Exception ex)
		{
			Debug.Log("Error reading config file: " + ex.Message);
		}

		try
		{
			// Arguments are read after the file, so a command-line value overrides the same key
			// from the file.
			List<string> cmdargs = new List<string>(Environment.GetCommandLineArgs());

			int count = cmdargs.Count;
			for (int index = 0; index < count; index++)
			{
				if (cmdargs[index].StartsWith("-"))
				{
					string command = cmdargs[index].TrimStart(new char[]{'-'});
					string setting = string.Empty;

					// A flag followed by another flag, or by nothing, gets an empty setting. For
					// example "-environment live" sets "live", but "-environment -x" sets "".
					if (cmdargs.Count > index +1 && !cmdargs[index+1].StartsWith("-"))
					{
						setting = cmdargs[++index];
					}

					ProcessConfigSetting(command, setting);
				}
			}
		}
		catch (System.Exception ex)
		{
			Debug.Log("Error reading command line args:" + ex.Message);
		}
	}

	private static void ProcessConfigSetting(string command, string setting)
	{
		Debug.Log("Config ["+command+"]:" + setting);

		// Key matching ignores case but not spaces. "environment = live" yields the key
		// "environment " and is ignored. Unknown keys are only logged.
		switch ( command.ToLower() ) 
		{
			case "environment":
			{
				m_LaunchConfig.Environment = setting;
			}
			break;
		}
	}

	void CheckResolutionFix()
	{
	}
}
