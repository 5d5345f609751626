/*
 * Connects a Unity game to Steam and checks whether Steam DLC is owned. The first Steam-platform
 * Awake creates the shared SteamInterface and the helper statics, then broadcasts "SteamLoggedIn"
 * or "SteamLoginError". Update pumps Steam each frame, and Cleanup releases it on destroy or quit.
 * ClientReady must run before MenuLoaded: it fills the DLC option cache that CheckAllDLC and
 * NeedsDlcUnlock need, and until then they return early.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ManagedSteam;
using ManagedSteam.CallbackStructures;
using SteamworksAPI;

public class Steamworks : MonoBehaviour
{
	/// <summary>
	/// The active instance of Steamworks.
	/// Will be null until Steamworks is initialized, so always perform a null-check when you are using this.
	/// </summary>
	public static Steam SteamInterface { get; private set; }
	
	/// <summary>
	/// Set only by the instance whose Awake initialized Steam, so a destroyed duplicate does not
	/// tear down the shared interface.
	/// </summary>
	private static Steamworks activeInstance = null;
	
	private string status;
	
	#region APIs
	public static Utils Utils;
	public static SteamworksAPI.Stats Stats;
	public static User User;
	
	
	#endregion

	/// <summary>
	/// Cache of "dlc" options that carry a "steamID" extra; null means not loaded yet.
	/// </summary>
	private static QuavaVoAPIModels.Option[] s_DlcOptions;
	/// <summary>
	/// Set once a full scan has run, so later MenuLoaded calls skip the DLC scan.
	/// </summary>
	private static bool s_DlcChecked;

	private void Awake()
	{
		// On other platforms the whole GameObject is removed, so none of the later steps run.
		if(PlatformExtraInfo.GetPlatform() != PlatformExtraInfo.Platform.STEAM)
		{
			DestroyImmediate(gameObject);
			return;
		}
		
		// A second instance removes only this component, not its GameObject, and leaves the shared
		// state alone.
		if(SteamInterface == null)
		{
			bool err = false;
			
			try
			{
				SteamInterface = Steam.Initialize();
			}
			catch(ManagedSteam.Exceptions.AlreadyLoadedException e)
			{
				status = "The native dll is already loaded, this should not happen if ReleaseManagedResources is used and Steam.Initialize() is only called once.";
				Debug.LogError(status, this);
				Debug.LogError(e.Message, this);
				err = true;
			}
			catch(ManagedSteam.Exceptions.SteamInitializeFailedException e)
			{
				status = "Could not initialize the native Steamworks API. This is usually caused by a missing steam_appid.txt file or if the Steam client is not running.";
				Debug.LogError(status, this);
				Debug.LogError(e.Message, this);
				err = true;
			}
			catch(ManagedSteam.Exceptions.SteamInterfaceInitializeFailedException e)
			{
				status = "Could not initialize the wanted versions of the Steamworks API. Make sure that you have the correct Steamworks SDK version. See the documentation for more info.";
				Debug.LogError(status, this);
				Debug.LogError(e.Message, this);
				err = true;
			}
			catch(DllNotFoundException e)
			{
				status = "Could not load a dll file. Make sure that the steam_api.dll/libsteam_api.dylib file is placed at the correct location. See the documentation for more info.";
				Debug.LogError(status, this);
				Debug.LogError(e.Message, this);
				err = true;
			}
			
			// After a failure SteamInterface stays null, so Update, ClientReady and MenuLoaded do
			// nothing. Because activeInstance is not set, a later Awake will try Initialize again.
			if(err)
			{
				// No Steam; fall back to offline mode when it is enabled.
				SteamInterface = null;
				if(DntOffline.Enabled)
				{
					status = "Steam indisponivel - usando identidade local (modo offline).";
					Messenger.BroadcastToAllListeners("SteamLoggedIn");
				}
				else
				{
					Messenger.BroadcastToAllListeners("SteamLoginError");
				}
			}
			else
			{
				status = "Steamworks initialized and ready to use.";
				
				DontDestroyOnLoad(this);
				activeInstance = this;
				
				Utils = new Utils();
				Stats = new SteamworksAPI.Stats();
				User = new User();
				
				// Steam callback errors surface through this event and are logged by
				// ExceptionThrown.
				SteamInterface.ExceptionThrown += ExceptionThrown;
				SteamInterface.Friends.GameOverlayActivated += OverlayToggle;
				
				SteamInterface.Utils.SetOverlayNotificationPosition(SteamTypes.NotificationPosition.BottomLeft);
				
				Messenger.BroadcastToAllListeners("SteamLoggedIn");
			}
			
		}
		else
		{
			// status is never set on this path, so the log below prints "Steam: " with nothing
			// after it.
			Destroy(this);
		}
		
		Debug.Log("Steam: " + status);
	}
	
	private void Update()
	{
		if(SteamInterface != null)
		{
			SteamInterface.Update();
		}
	}
	
	private void OnDestroy()
	{
		// Only the instance that initialized Steam runs Cleanup, so destroyed duplicates leave the
		// interface alone.
		if(activeInstance == this)
		{
			activeInstance = null;
			
			Cleanup();
		}
	}
	
	private void OnApplicationQuit()
	{
		Cleanup();
	}
	
	public static void ClientReady()
	{
		if(SteamInterface == null)
		{
			return;
		}
		
		// The cache must exist before the DlcInstalled handler or CheckAllDLC can match app IDs to
		// options.
		GetDlcOptions();
		
		SteamInterface.Apps.DlcInstalled += Apps_DlcInstalled;
		Stats.SyncAchievements();
	}
	
	public static void MenuLoaded()
	{
		if(SteamInterface == null)
		{
			return;
		}
		
		CheckAllDLC();
	}
	
	
	/// <summary>
	/// Reads SteamInterface without a null check, so call it only after initialization succeeded.
	/// It maps Steam's language name to a two-letter code: "koreana" gives "ko", both Chinese
	/// variants give "zh", and any unknown name gives "en".
	/// </summary>
	public static string GetCurrentLanguageCode()
	{
		var code = SteamInterface.Apps.GetCurrentGameLanguage();
		switch (code.ToLower())
		{
			case "brazilian":
				return "pt";
			case "bulgarian":
				return "bg";
			case "czech":
				return "cs";
			case "danish":
				return "da";
			case "dutch":
				return "nl";
			case "english":
				return "en";
			case "finnish":
				return "fi";
			case "french":
				return "fr";
			case "german":
				return "de";
			case "greek":
				return "el";
			case "hungarian":
				return "hu";
			case "italian":
				return "it";
			case "japanese":
				return "ja";
			case "koreana":
				return "ko";
			case "norwegian":
				return "no";
			case "polish":
				return "pl";
			case "portuguese":
				return "pt";
			case "romanian":
				return "ro";
			case "russian":
				return "ru";
			case "schinese": // Simple chinese
				return "zh";
			case "spanish":
				return "es";
			case "swedish":
				return "sv";
			case "tchinese":  // Traditional chinese
				return "zh";
			case "thai":
				return "th";
			case "turkish":
				return "tr";
			case "ukrainian":
				return "uk";

			default:
				return "en";
		}
	}
	
	/// <summary>
	/// A DLC installed while the game runs triggers an unlock request at once, because doUnlock is
	/// true.
	/// </summary>
	private static void Apps_DlcInstalled(DlcInstalled value)
	{
		NeedsDlcUnlock(value.AppID, null, true);
	}
	
	private void OverlayToggle(GameOverlayActivated value)
	{
		if(value.Active)
		{
			Debug.Log("Overlay shown");
		}
		else
		{
			Debug.Log("Overlay closed");
		}
	}
	
	private void OnSessionStarted(GetAuthSessionTicketResponse response)
	{
		// A ticket value of 0 counts as failure, and the result code is logged.
		if(response.AuthTicket.AsUInt32 == 0)
		{
			Debug.LogError("Steam session ticket failure: " + response.Result.ToString());
			Messenger.BroadcastToAllListeners("SteamLoginError");
		}
		else
		{
			Messenger.BroadcastToAllListeners("SteamLoggedIn");
		}
	}
	
	private void ExceptionThrown(Exception e)
	{
		Debug.LogError(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
	}
	
	/// <summary>
	/// If the backend returns null, the cache stays null and the next call tries again.
	/// </summary>
	private static void GetDlcOptions()
	{
		if(s_DlcOptions != null)
		{
			return;
		}
		
		var all_dlc = EndGamesAPIUtilities.GetOptionsByType("dlc");
		if(all_dlc == null)
		{
			return;
		}
		
		var buffer = new List<QuavaVoAPIModels.Option>();
		for(int i = 0, d = all_dlc.Length; i < d; ++i)
		{
			if(all_dlc[i].HasExtra("steamID"))
			{
				buffer.Add(all_dlc[i]);
			}
		}
		
		s_DlcOptions = buffer.ToArray();
	}
	
	private static void CheckAllDLC()
	{
		// The scan also waits until option 4544 is owned. s_DlcChecked stays false on any early
		// return, so a later call can retry.
		if(s_DlcChecked || s_DlcOptions == null || !EndGamesAPIUtilities.GetHasOption(4544))
		{
			return;
		}
		
		foreach(var dlc in s_DlcOptions)
		{
			ulong steamID;
			// The scan stops at the first installed but unowned DLC, because one refresh broadcast
			// covers every purchase. Example: A is not installed and B is installed but unowned,
			// so the loop broadcasts at B and stops.
			if(ulong.TryParse(dlc.GetExtra("steamID"), out steamID) && NeedsDlcUnlock(new SteamTypes.AppID(steamID), dlc, false))
			{
				// There is the potential that something of DLC was unlocked.
				Messenger.BroadcastToAllListeners("DrameLor:RefreshPurchase");
				break;
			}
		}
		
		s_DlcChecked = true;
	}
	
	/// <summary>
	/// Returns true only when the cache is loaded, an option matches, the option is not already
	/// owned, and Steam reports the DLC installed. When doUnlock is true, it also asks listeners to
	/// verify the purchase for that option ID.
	/// </summary>
	private static bool NeedsDlcUnlock(SteamTypes.AppID appID, QuavaVoAPIModels.Option option = null, bool doUnlock = false)
	{
		if(s_DlcOptions == null)
		{
			return false;
		}
		
		if(option == null)
		{
			option = GetOptionFromAppID(appID);
		}
		
		if(option == null)
		{
			return false;
		}
		if(EndGamesAPIUtilities.GetHasOption(option.OptionID))
		{
			return false;
		}
		
		if(SteamInterface.Apps.IsDlcInstalled(appID))
		{
			if(doUnlock)
			{
				string result = null;
				Messenger<int, string>.BroadcastToAllListeners("DrameLor:VerifyPurchase", ref option.OptionID, ref result);
			}
			
			return true;
		}
		
		return false;
	}
	
	private static QuavaVoAPIModels.Option GetOptionFromAppID(SteamTypes.AppID appID)
	{
		// Compares the stored "steamID" text with appID's string form. The first match wins, and
		// no match returns null.
		for(int d = 0, i = s_DlcOptions.Length; d < i; ++d)
		{
			if(s_DlcOptions[d].GetExtra("steamID") == appID.ToString())
			{
				return s_DlcOptions[d];
			}
		}
		
		return null;
	}
	
	private void Cleanup()
	{
		if(SteamInterface != null)
		{
			// Both branches set SteamInterface to null afterwards, so a second Cleanup, from
			// OnDestroy after OnApplicationQuit, does nothing.
			if(Application.isEditor)
			{
				// On editor your game might be started outside of steam (not through the Steam library).
				// To be able to start your game again properly you should release all managed resources before exiting the game.
				// All Steam objects are automatically recreated on demand and can be manually recreated by doing Steam.Initialize() again.
				SteamInterface.ReleaseManagedResources();
			}
			else
			{
				SteamInterface.Shutdown();
			}
			SteamInterface = null;
		}
	}
}
