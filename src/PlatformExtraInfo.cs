/*
 * Holds process-wide platform settings in static fields: the first instance to wake copies its
 * inspector values into them, survives scene loads, and destroys any later instance's GameObject.
 * Static queries then resolve the effective platform from test mode, a runtime override and the
 * detected platform, and derive mobile, purchasing and abbreviation answers from it. Detection is
 * lazy, so GetPlatform works even before any instance has woken.
 */
using UnityEngine;
using System;

public class PlatformExtraInfo : MonoBehaviour
{
	public string m_BundleID = string.Empty;
	public string m_AppStoreUrl = string.Empty;
	public TestModeOptions m_TestMode = TestModeOptions.DISABLED;
	public Platform m_TestPlatform = Platform.EDITOR;
	public bool m_SimulateOffline = false;
	public Platform m_PlatformOverride = Platform.UNKNOWN;
	public string m_GooglePlayPublicKey = string.Empty;

	public enum Platform
	{
		UNKNOWN = -1,
		AUTO = 0,
		WEBPLAYER,
		FACEBOOK,
		KONGREGATE,
		IOS,
		ANDROID,
		AMAZON_ANDROID,
		EDITOR,
		STANDALONE_OSX,
		STANDALONE_WIN,
		/// <summary>
		/// Explicit values here and at VK leave 11 and 16 to 18 unused, so the numbers after AUTO
		/// are not contiguous.
		/// </summary>
		WEBPAGE = 12,
		FUHU,
		NACL,
		CONDUIT,
		ZYNGA,
		VK = 19,
		FACEBOOK_M,
		OK,
		STEAM,
		WIIU,
		XBOX_ONE,
		OUYA,
	};

	public enum TestModeOptions
	{
		DISABLED = 0,
		ENABLED,
		ONLY_IN_EDITOR,
	};

	private static bool				s_Init = false;
	private static string			s_BundleID = string.Empty;
	private static string			s_AppStoreUrl = string.Empty;
	private static string			s_GooglePlayPublicKey = string.Empty;
	private static Platform			s_Platform = Platform.UNKNOWN;
	private static Platform			s_TestPlatform = Platform.UNKNOWN;
	private static Platform			s_PlatformOverride = Platform.UNKNOWN;
	private static TestModeOptions	s_TestMode = TestModeOptions.DISABLED;
	private static bool				s_SimulateOffline = false;
	private static bool?			s_IsIpad = null;


	public static string	GetBundleID()				{ return s_BundleID; }
	public static string	GetAppStoreUrl()			{ return s_AppStoreUrl; }
	public static string	GetGooglePlayPublicKey()	{ return s_GooglePlayPublicKey; }
	/// <summary>
	/// True when ENABLED anywhere, or ONLY_IN_EDITOR while running in the editor; DISABLED is never
	/// test mode.
	/// </summary>
	public static bool		IsTestMode()				{ return( (s_TestMode == TestModeOptions.ENABLED) || ( (Application.isEditor) && (s_TestMode == TestModeOptions.ONLY_IN_EDITOR) ) ); }


	/// <summary>
	/// Precedence: the test platform (test mode on, useTestMode true, not AUTO), then
	/// s_PlatformOverride whenever it is neither UNKNOWN nor AUTO, then the detected platform.
	/// </summary>
	public static Platform GetPlatform( bool useTestMode = true )
	{
		// Detection runs lazily, so a call before any Awake still yields a concrete platform.
		if( ( s_Platform == Platform.UNKNOWN ) || ( s_Platform == Platform.AUTO ) )
		{
			SetPlatform();
		}

		if( ( IsTestMode() ) && ( useTestMode ) && ( s_TestPlatform != Platform.AUTO ) )
		{
			return s_TestPlatform;
		}
		else if( ( s_PlatformOverride != Platform.AUTO ) && ( s_PlatformOverride != Platform.UNKNOWN ) )
		{
			return s_PlatformOverride;
		}

		return s_Platform;
	}

	public static bool IsMobile( bool useTestMode = true )
	{
		Platform platform = GetPlatform( useTestMode );

		return IsMobile( platform );
	}

	public static bool IsMobile( Platform platform )
	{
		return( ( platform == Platform.IOS ) || ( platform == Platform.ANDROID ) || ( platform == Platform.AMAZON_ANDROID ) || ( platform == Platform.FACEBOOK_M ) );
	}

	public static bool IsPlatform( bool useTestMode, params Platform[] platforms )
	{
		Platform platform = GetPlatform( useTestMode );
		// A null or empty list yields false.
		if( platforms != null )
		{
			for( int i = 0, max = platforms.Length; i < max; i++ )
			{
				if( platforms[i] == platform )
				{
					return true;
				}
			}
		}
		return false;
	}

#region Unity working functions
	private void Awake()
	{
		if( !s_Init )
		{
			// Only the first instance is kept across scene loads; its inspector values are copied
			// once and later instances never change the statics.
			DontDestroyOnLoad( this.gameObject );
			s_Init = true;

			s_BundleID = m_BundleID;
			s_AppStoreUrl = m_AppStoreUrl;
			s_TestMode = m_TestMode;
			s_TestPlatform = m_TestPlatform;
			s_SimulateOffline = m_SimulateOffline;
			s_GooglePlayPublicKey = m_GooglePlayPublicKey;

			// Applied before detection; an UNKNOWN or AUTO inspector value leaves the override
			// unset.
			SetPlatformOverride( m_PlatformOverride );

			SetPlatform();
		}
		else
		{
			// Destroys the duplicate's whole GameObject immediately, including any other
			// components on it.
			DestroyImmediate( this.gameObject );
		}
	}

	public static void SetPlatformOverride( Platform platform, bool force = false )
	{
		// UNKNOWN and AUTO are ignored, so the override cannot be cleared through this method; an
		// unchanged value is skipped unless force is set, which avoids repopulating supported
		// languages.
		if( ( ( force ) || ( s_PlatformOverride != platform ) ) && ( platform != Platform.UNKNOWN ) && ( platform != Platform.AUTO ) )
		{
			Debug.Log( "Set Platform Override: " + s_PlatformOverride.ToString() + " to " + platform.ToString() );
			s_PlatformOverride = platform;
			LocalizationManager.PopulateSupportedLanguages( );
		}
	}

	public static void SetPlatformOverride( string platform, bool force = false )
	{
		try
		{
			// Parsing ignores case, e.g. "steam" sets STEAM; a name that does not parse is
			// swallowed and leaves the override as it was.
			SetPlatformOverride( (Platform)Enum.Parse( typeof(Platform), platform, true ), force );
		}
		catch (Exception e)
		{

		}
	}
#endregion

	private static void SetPlatform()
	{
		// Detection always reports STANDALONE_WIN, so GetPlatform falls back to it when neither
		// test platform nor override applies.
		s_Platform = Platform.STANDALONE_WIN;
	}

	public static bool IsInternetReachable()
	{
		// Reports unreachable only when offline simulation was enabled on the first instance.
		if( s_SimulateOffline )
			return false;

		return true;
	}
	public static bool IsIpad()
	{
		if(s_IsIpad == null)
			s_IsIpad = false;

		return false;
	}

	public static bool AllowPcPurchasing()
	{
		// Uses the test-mode-aware platform, so a STEAM test platform or override also disables PC
		// purchasing.
		return !(GetPlatform() == Platform.STEAM);
	}

	public static bool IsStandaloneClient()
	{
		return true;
	}

	private static string GetInstallerPackageName()
	{
		string packageName = string.Empty;
		try
		{
		}
		catch(Exception e)
		{
			Debug.LogError("Error getting installer package: " + e.Message);
		}

		Debug.Log("InstallerPackage: " + packageName);
		return packageName;
	}
	
	/// <summary>
	/// Platforms without a case, such as EDITOR or WEBPLAYER, map to an empty string.
	/// </summary>
	public static string GetPlatformAbbrev(Platform platform)
	{
        switch (platform)
        {
            case Platform.FACEBOOK: return "FB";
            case Platform.STEAM: return "ST";
            case Platform.KONGREGATE: return "KO";
            case Platform.AMAZON_ANDROID: return "AM";
            case Platform.ANDROID: return "AN";
            case Platform.IOS: return "IOS";
            case Platform.OK: return "OK";
            case Platform.VK: return "VK";
			case Platform.WIIU: return "WU";
			case Platform.XBOX_ONE: return "XO";
            default: return string.Empty;
        }
	}
}
