/*
 * Holds the game's current UI locale, chat locale, currency and loaded string table, and turns
 * string keys into display text. The first instance to wake persists and copies its inspector
 * settings into static fields, and everything else is static. SetLocale picks the formatting
 * culture and the matching LocaleOverrides entry, then broadcasts "LocaleChanged".
 * LoadLanguageFile broadcasts a request whose callback, OnLanguageFileLoaded, fills
 * s_LocalizedStrings and sends the same message, so listeners such as Localized re-read their
 * text. Translate looks keys up in the loaded table and falls back to a built-in English table
 * when the key is missing, the table isn't loaded or the lookup throws.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class LocalizationManager : MonoBehaviour {
	#region member_vars
	public UnityEngine.SystemLanguage m_Language = UnityEngine.SystemLanguage.English;	// Localization based on Unity System Language
	public ENDGames.Localization.Locale	m_DebugLocaleCode = ENDGames.Localization.Locale.en;
	/// <summary>
	/// Read directly by Localized and LocalizedExcluder. Change it through SetLocale so that the
	/// culture, the override and the broadcast stay in step.
	/// </summary>
	public static ENDGames.Localization.Locale CurrentLocale = ENDGames.Localization.Locale.en;
	/// <summary>
	/// xx means "not chosen yet": SetLocale copies the UI locale into it while it is still xx, and
	/// SetChatLocale maps xx to the UI locale.
	/// </summary>
	public static ENDGames.Localization.Locale CurrentChatLocale = ENDGames.Localization.Locale.xx;
	public bool m_UseDebugLocale = false;
	/// <summary>
	/// Null until Awake or GetCurrency fills it with the USD default.
	/// </summary>
	public static QuavaVoAPIModels.Currency Currency = null;

	public bool m_LogErrors = false;
	public LocaleOverrides[] m_LocaleOverrides;
	/// <summary>
	/// Copied from the first instance's m_LocaleOverrides in Awake. SetLocale searches it, so calls
	/// made before that leave s_CurrentOverride null.
	/// </summary>
	private static LocaleOverrides[] s_LocaleOverrides;
	/// <summary>
	/// Override for CurrentLocale, or null when none matches. Localized starts from it before
	/// checking its own per-component list.
	/// </summary>
	public static LocaleOverrides s_CurrentOverride;

	/// <summary>
	/// Static, so it survives scene loads and records that a persistent instance already exists.
	/// </summary>
	static private bool s_Init = false;
	/// <summary>
	/// Null until the first successful OnLanguageFileLoaded. While it is null, IsReady is false and
	/// Translate uses only the offline table.
	/// </summary>
	static Dictionary<string, string>	s_LocalizedStrings = null; 	// string lookup for current locale
	static public bool s_LogErrors = false;
	/// <summary>
	/// Maps each locale to its display name for chat. PopulateSupportedLanguages builds it lazily.
	/// </summary>
	static Dictionary<ENDGames.Localization.Locale, string> s_ChatLanguages = new Dictionary<ENDGames.Localization.Locale, string>();
	/// <summary>
	/// Culture passed to string.Format for translations. It stays null until the first SetLocale,
	/// and string.Format treats null as the current thread culture.
	/// </summary>
	static System.Globalization.CultureInfo s_Culture = null;
    
    static public bool IsReady
    {
        get { return s_LocalizedStrings != null; }
    }

	static public Dictionary<ENDGames.Localization.Locale, string> SupportedChatLanguages
	{
		get
		{
			// Builds the table on the first read. Later reads reuse it unless
			// PopulateSupportedLanguages(true) rebuilds it.
			PopulateSupportedLanguages();
			return s_ChatLanguages;
		}
	}

	public static string CurrentChatLocaleName
	{
		get
		{
			string output;
			// Returns an empty string when the chat locale is missing from the supported list, as
			// with the initial xx.
			return SupportedChatLanguages.TryGetValue(CurrentChatLocale, out output) ? output : string.Empty;
		}
	}

	#endregion

	#region offline strings
	/// <summary>
	/// English fallback table used by OfflineTranslate. The {0}/{1} placeholders are filled only
	/// when replacements are passed.
	/// </summary>
	static private Dictionary<string, string> s_OfflineStrings = new Dictionary<string, string>()
	{
		{ "Discipline_MutedForMinutes", "You have been muted for {0} minutes." },
		{ "Error_DuplicateLogin", "This account has already logged in from another location." },
		{ "Error_Gameisoutofdate", "Your game is out of date. Please update the game and try again." },
		{ "Error_GameisoutofdateMobile", "Your game is out of date. Please update the game and try again." },
		{ "Error_IfyoubegintheAdvancedTraining", "If you begin the Advanced Training you will lose your current progress. Are you sure you want to continue?" },
		{ "Error_IfyoujoinSinglePlayermode", "If you join Single Player mode you will abandon your current match. Are you sure you want to continue?" },
		{ "Error_invalidname", "That name is invalid. Please choose another name." },
		{ "Error_NoServerConnection", "No server connection." },
		{ "Error_ReloadToReconnect", "Please reload the page to reconnect." },
		{ "Error_Reloadyourbrowsertocontinue", "Please reload your browser to continue." },
		{ "Error_ServersAreBeingUpdated", "The servers are being updated. Please try again later." },
		{ "Error_Sorrytherewasanerrorupdatedthereward", "Sorry, there was an error updating the reward." },
		{ "Error_Sorryyoucannotbeginforging", "Sorry, you cannot begin forging right now." },
		{ "Error_SorryyouneedtobuyanEpicWarMark", "Sorry, you need to buy an Epic War Mark." },
		{ "Error_Sorryyouveplayedtoorecently", "Sorry, you have played too recently. Please wait a while before playing again." },
		{ "Error_Thegamemustbeconnectedtotheserver", "The game must be connected to the server." },
		{ "Error_Thereisaproblemwithyoursession", "There is a problem with your session." },
		{ "Error_Thereisnoconnectionwiththeserver", "There is no connection with the server." },
		{ "Error_Thereisnoconnectionwiththeserverrightnow", "There is no connection with the server right now." },
		{ "Error_Therewasanerrorconnectingtotheserver", "There was an error connecting to the server." },
		{ "Error_Therewasanerrorloggingin", "There was an error logging in." },
		{ "Error_ToCompleteThisAct", "To complete this Act, you must first complete Act {0}." },
		{ "Error_UnabletoconnecttotheLobbyServer", "Unable to connect to the Lobby Server." },
		{ "Error_Unabletorejoinmatch", "Unable to rejoin the match." },
		{ "Error_Weresorry", "We're sorry, an unexpected error has occurred. Please try again." },
		{ "Error_Youmustbeconnected", "You must be connected to do that." },
		{ "Error_YouNeed3RunestoCombine", "You need 3 runes to combine." },
		{ "Error_Youneedtocreateateambefore", "You need to create a team before you can invite other players." },
		{ "Error_Youneedtohaveatleast1", "You need to have at least 1 {0}." },
		{ "Error_Youneedtowaitafewseconds", "You need to wait a few seconds." },
		{ "Error_Youraccounthasloggedin", "Your account has logged in from another location." },
		{ "Error_Youraccountisactively", "Your account is actively logged in from another location." },
		{ "Error_Youraccountiscurrentlymutedbecause", "Your account is currently muted because {0}." },
		{ "Error_Youraccountiscurrentlymutedfor", "Your account is currently muted for repeated violations." },
		{ "Error_Yourbanwillexpireontime", " Your ban will expire on {0}." },
		{ "Misc_Bot", "Bot" },
		{ "Misc_DevMapChange", "{0} changed the map to {1}." },
		{ "Misc_DragonRewardGlobal", "{0} won a {1}!" },
		{ "Misc_NA", "N/A" },
		{ "Misc_PleaseWait", "Please wait..." },
		{ "Misc_RewardUnlocked", "{0} unlocked! You have been awarded {1} gold." },
		{ "Misc_withWeapon", "{0} with weapon" },
		{ "Purchasing_areyousureyouwanttobuyforcrystals", "Are you sure you want to buy {0} for {1} crystals?" },
		{ "Purchasing_areyousureyouwanttobuyforDragonBucks", "Are you sure you want to buy {0} for {1} Dragon Bucks?" },
		{ "Purchasing_Itemcannotbepurchasedatthistime", "This item cannot be purchased at this time." },
		{ "Purchasing_Itemisalreadyowned", "You already own this item." },
		{ "Purchasing_Itemisnotpurchasable", "This item is not purchasable." },
		{ "Purchasing_namechangecostscrystals", "Changing your name costs {0} crystals." },
		{ "Purchasing_namechangecostsdragonbucks", "Changing your name costs {0} Dragon Bucks." },
		{ "Purchasing_Rankupwindowwillappearwhen", "The rank up window will appear when your rating is high enough." },
		{ "Purchasing_Viewcustomavatarstoenhance", "View custom avatars to enhance {0}." },
		{ "Purchasing_Viewskinsforname", "View skins for name {0}." },
		{ "Purchasing_Youdonthaveenoughcrystals", "You don't have enough crystals." },
		{ "Purchasing_YoudonthaveenoughDragonBucks", "You don't have enough Dragon Bucks." },
		{ "Purchasing_Youdonthaveenoughmoney", "You don't have enough money." },
		{ "TeamingMatches_Playerdeclinedyourinvitation", "{0} declined your invitation." },
		{ "TeamingMatches_Playerhasinvitedyou", "{0} has invited you to a team." },
		{ "TeamingMatches_Playerisalreadyinateam", "{0} is already in a team." },
		{ "TeamingMatches_Playerisunavailabletojoin", "{0} is unavailable to join." },
		{ "TeamingMatches_Playerstillhasamatchpending", "{0} still has a match pending." },
		{ "TeamingMatches_Thatplayer", "That player" },
		{ "TeamingMatches_Theteamisalreadyfull", "The team is already full." },
		{ "TeamingMatches_Therewasaprobleminviting", "There was a problem inviting {0}." },
		{ "TeamingMatches_Thepartyhasdisbanded", "The party has disbanded." },
		{ "TeamingMatches_Youarealreadyinateam", "You are already in a team." },
		{ "TeamingMatches_Youcantinviteyourselftoateam", "You can't invite yourself to a team." },
		{ "TeamingMatches_Youhaveamatchinprogress", "You have a match in progress." },
		{ "TeamingMatches_Youstillhaveamatchpending", "You still have a match pending." },
		{ "Tooltip_Cooldown", "Cooldown" },
		{ "Tooltip_Damage", "Damage" },
		{ "Tooltip_Healing", "Healing" },
		{ "Tooltip_HealthRegen", "Health Regen" },
		{ "Tooltip_LMouse", "Left Mouse" },
		{ "Tooltip_ManaRegen", "Mana Regen" },
		{ "Tooltip_or", "or" },
		{ "Tooltip_Passive", "Passive" },
		{ "Tooltip_RMouse", "Right Mouse" },
		{ "Tooltip_s", "s" },
		{ "Tooltip_Speed", "Speed" },
		{ "UI_btn_Reload", "Reload" },
		{ "UI_btn_Update", "Update" },
		{ "UImainmenuassets_Accept", "Accept" },
		{ "UImainmenuassets_AcceptAndSend", "Accept and Send" },
		{ "UImainmenuassets_AskFriends", "Ask Friends" },
		{ "UImainmenuassets_Avg", "Avg" },
		{ "UImainmenuassets_AwardedXTimes", "Awarded {0} times" },
		{ "UImainmenuassets_BuyNewPage", "Buy New Page" },
		{ "UImainmenuassets_Cancel", "Cancel" },
		{ "UImainmenuassets_None", "None" },
		{ "UImainmenuassets_Bronze", "Bronze" },
		{ "UImainmenuassets_Silver", "Silver" },
		{ "UImainmenuassets_Gold", "Gold" },
		{ "UImainmenuassets_Platinum", "Platinum" },
		{ "UImainmenuassets_Today", "Today" },
		{ "UIMainMenuAssets_CompleteActReward", "Complete {0} Reward" },
		{ "UIMainMenuAssets_CompleteChallengeActReward", "Complete Challenge {0} Reward" },
		{ "UIMainMenuAssets_ConfirmSmeltRequest", "Are you sure you want to send this Smelt request?" },
		{ "UImainmenuassets_Crystals", "Crystals" },
		{ "UImainmenuassets_CurrencyOK", "OK" },
		{ "UImainmenuassets_CurrentLevel", "Current Level: {0}" },
		{ "UImainmenuassets_DayX", "Day {0}" },
		{ "UImainmenuassets_Dragrunesherefromthelist", "Drag runes here from the list." },
		{ "UImainmenuassets_EmptyRuneSocket", "Empty Rune Socket" },
		{ "UIMainMenuAssets_EvolveRequiredNum", "Requires {0} identical dragons" },
		{ "UIMainMenuAssets_EvolveRequiredNumTier1", "To evolve you need 3 identical Tier I dragons. Continue?" },
		{ "UIMainMenuAssets_EvolveRequiredNumTier2", "To evolve you need 3 identical Tier II dragons. Continue?" },
		{ "UIMainMenuAssets_EvolveRequiredNumTier3", "To evolve you need 3 identical Tier III dragons. Continue?" },
		{ "UImainmenuassets_FPSXLatencyX", "Latency" },
		{ "UImainmenuassets_help", "Help" },
		{ "UImainmenuassets_Level", "Level" },
		{ "UImainmenuassets_LockedRuneSocket", "Locked Rune Socket" },
		{ "UIMainMenuAssets_MapPrefsInstructionsMulti", "Vote for the map you want to play. The map with the most votes wins." },
		{ "UIMainMenuAssets_MapPrefsInstructionsSingle", "Vote for the next map to play." },
		{ "UImainmenuassets_Newmapvoted", "A new map has been voted." },
		{ "UImainmenuassets_Newmapvotedis", "The new map voted is {0}." },
		{ "UImainmenuassets_No", "No" },
		{ "UImainmenuassets_OK", "OK" },
		{ "UImainmenuassets_OpenSpots", "Open Spots" },
		{ "UIMainMenuAssets_PanelCombineDragonTitle", "Combine Dragons" },
		{ "UImainmenuassets_percentForged", "{0}% Forged" },
		{ "UImainmenuassets_Rejoin", "Rejoin" },
		{ "UIMainMenuAssets_RerollsRemaining", "{0} Rerolls Remaining" },
		{ "UImainmenuassets_Restock", "Restock" },
		{ "UIMainMenuAssets_SellBackDragonConfirm", "Sell this dragon back for {0}?" },
		{ "UImainmenuassets_Shop", "Shop" },
		{ "UImainmenuassets_TeamisFull", "Team is Full" },
		{ "UImainmenuassets_TheTitanAstarothDefeat", "Astaroth the Titan has been defeated!" },
		{ "UImainmenuassets_TheTitanAsterothisfreetorule", "Asteroth is free to rule!" },
		{ "UImainmenuassets_TheTitanHyperionDefeat", "Hyperion the Titan has been defeated!" },
		{ "UImainmenuassets_TheTitanHyperionisfreetorule", "Hyperion is free to rule!" },
		{ "UImainmenuassets_ThisStageHasValuable", "This Stage has valuable rewards. Skip it anyway?" },
		{ "UImainmenuassets_Unlockedon", "Unlocked on {0}" },
		{ "UImainmenuassets_Yes", "Yes" },
		{ "UImainmenuassets_YourDragonLordRank", "Your Dragon Lord Rank: {0}" },
		{ "UI_tp_withatitanpass", "Without a Titan Pass" },
		{ "UI_tp_yourtitanpassgivesyou", "Your Titan Pass gives you" },
	};
	#endregion

	#region mono_functions

	public void Awake()
	{
		// The first instance to wake becomes the persistent manager; inspector values on later
		// instances are never read.
		if(!s_Init)
		{
			// Kept across scene loads. The flag set next stops any later copy from overwriting the
			// statics.
			DontDestroyOnLoad(gameObject);
			s_Init = true;

			s_LogErrors = this.m_LogErrors;
			s_LocaleOverrides = this.m_LocaleOverrides;

			// Fills Currency with the USD default so price formatting works before SetCurrency
			// receives a real currency.
			SetCurrency(null);
		}
		else if(UnityEngine.Application.isPlaying)
		{
			// Only while playing, so a duplicate in a scene being edited is left alone.
			DestroyImmediate(gameObject);  // we need to just destroy object in Awake, not in start.
		}		
	}
	#endregion

	#region public_static_functions

	public static void SetLocale(ENDGames.Localization.Locale LocaleIndex)
	{
		// Compared before assignment so the broadcast below fires only on a real change.
		bool changed = CurrentLocale != LocaleIndex;
		CurrentLocale = LocaleIndex;

		// Chat follows the UI locale until a chat locale has been chosen. SetChatLocale still
		// rejects locales missing from SupportedChatLanguages.
		if(CurrentChatLocale == ENDGames.Localization.Locale.xx)
		{
			SetChatLocale(LocaleIndex);
		}

		// An empty name gives the invariant culture, so only ru gets locale-specific number
		// formatting in translated strings.
		string cultureLanguageName = string.Empty;
        if(CurrentLocale == ENDGames.Localization.Locale.ru)
        {
            cultureLanguageName = "ru-RU";
        }

		s_Culture = new System.Globalization.CultureInfo(cultureLanguageName);

		// Reset first so that a locale with no entry clears the previous override. If several
		// entries share a locale, the first one wins.
		s_CurrentOverride = null;
		if(s_LocaleOverrides != null)
		{
			int index = 0, length = s_LocaleOverrides.Length;
			for(; index < length; ++index)
			{
				if(s_LocaleOverrides[index].m_Locale == CurrentLocale)
				{
					s_CurrentOverride = s_LocaleOverrides[index];
					break;
				}
			}
		}
		// Calls made before Awake, or with the same locale, change state without sending
		// LocaleChanged.
		if(s_Init && changed)
		{
			Messenger<ENDGames.Localization.Locale>.BroadcastToAllListeners("LocaleChanged", ref CurrentLocale);
		}
	}
	public static void SetLocale(string localeString)
	{
		ENDGames.Localization.Locale localeCode = LocalizationManager.CurrentLocale;
		// SetLocale runs only when TryParse reports success; otherwise nothing changes.
		if(Utilities.TryParse(localeCode, localeString, out localeCode))
		{
			SetLocale(localeCode);
		}
	}

	/// <summary>
	/// gets locale code for the language currently set in LocalizationManager
	/// Textures etc can use this to decide which culture they should be using
	/// </summary>
	/// <returns> locale code enum </returns>
	public static ENDGames.Localization.Locale GetLocaleCode()
	{
		return LocalizationManager.CurrentLocale;
	}

	/// <summary>
	/// Null resets to a USD default whose Format puts Symbol before the price with two decimals,
	/// e.g. 4.5 gives "$4.50".
	/// </summary>
	public static void SetCurrency(QuavaVoAPIModels.Currency currency)
	{
		if(currency == null)
		{
			currency = new QuavaVoAPIModels.Currency()
			{
				Code = "USD",
				MinorUnit = 2,
				Symbol = "$",
				Format = "{0}{1:n2}"
			};
		}
		Currency = currency;
	}

	public static QuavaVoAPIModels.Currency GetCurrency()
	{
		// Covers Currency having been set to null through the public field.
		if(Currency == null)
		{
			SetCurrency(null);
		}
		return Currency;
	}

	public static string TryTranslate(string KeyString, string RootKeyString = null, params object[] replacements)
	{
		// Like translate but if nothing is found will just use the text it was given.

		string output = Translate(KeyString, RootKeyString, replacements);
		// Translate returns empty when neither table has the key, so the raw key is shown instead,
		// e.g. TryTranslate("Hello") gives "Hello".
		if(string.Empty == output)
		{
			output = KeyString;
		}

		return output;
	}
	
	public static string Translate(string KeyString, string RootKeyString = null, params object[] replacements)
	{
		if(IsReady)
		{
			try
			{
				string o = string.Empty;

				// Greedy prefix match: "[b]Misc_Bot" splits into the prefix "[b]" and the key
				// "Misc_Bot", and the prefix is prepended unchanged to the result.
				string pattern = @"(\[.+\])(.+)";
				// A key of ["] is a placeholder meaning "use RootKeyString". On its own it yields
				// an empty string.
				string error = "[\"]";
				if(KeyString.Equals(error))
				{
					return string.Empty;
				}
				// this has to be done here because a console command may be the source of localization 
				//  and doesn't require a Localized component to fetch the correct string

				System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(pattern);

				System.Text.RegularExpressions.Match m = re.Match(KeyString);
				if(m.Success && m.Groups.Count >= 3)
				{
					o = m.Groups[1].Value;
					// So "[b]["]" looks up RootKeyString and returns "[b]" plus that translation.
					// Button state labels rely on this to reuse the component's key.
					KeyString = !m.Groups[2].Value.Equals(error) ? m.Groups[2].Value : RootKeyString;
				}
				// A null key (a placeholder with no RootKeyString), or a key absent from the
				// loaded table, falls through to the offline table.
				if(KeyString != null && s_LocalizedStrings.ContainsKey(KeyString))
				{
					string translation = s_LocalizedStrings[KeyString];
					if(replacements != null && replacements.Length > 0)
					{
						// Formats with s_Culture. A placeholder count that doesn't match the
						// arguments throws, and the catch then leads to the offline lookup.
						translation = string.Format(s_Culture, translation, replacements);
					}

					return (o + translation);
				}

				if(s_LogErrors)
					UnityEngine.Debug.LogWarning("No localization string defined for " + KeyString + " in Locale " + LocalizationManager.CurrentLocale.ToString());
			}
			catch(Exception ex)
			{
				UnityEngine.Debug.LogError("Exception applying localization for " + KeyString + " in Locale " + LocalizationManager.CurrentLocale.ToString() + "[" + ex.Message + "]");
			}
		}

		// Reached when the table isn't loaded, the key is missing or an exception occurred.
		// KeyString may already have been replaced by RootKeyString above.
		return OfflineTranslate(KeyString, RootKeyString, replacements);
	}

	/// <summary>
	/// Repeats Translate's prefix and placeholder handling against s_OfflineStrings. Any failure
	/// here ends in an empty string instead of an exception.
	/// </summary>
	private static string OfflineTranslate(string KeyString, string RootKeyString, object[] replacements)
	{
		if(string.IsNullOrEmpty(KeyString))
		{
			return string.Empty;
		}
		try
		{
			string output = string.Empty;

			System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(KeyString, @"(\[.+\])(.+)");
			if(m.Success && m.Groups.Count >= 3)
			{
				output = m.Groups[1].Value;
				KeyString = !m.Groups[2].Value.Equals("[\"]") ? m.Groups[2].Value : RootKeyString;
			}

			string translation;
			if(KeyString != null && s_OfflineStrings.TryGetValue(KeyString, out translation))
			{
				// Formats only text that contains a brace. On a FormatException the text is kept
				// unformatted, e.g. "{0} won a {1}!" with one argument comes back as written.
				if(replacements != null && replacements.Length > 0 && translation.IndexOf('{') >= 0)
				{
					try
					{
						translation = string.Format(s_Culture, translation, replacements);
					}
					catch(FormatException)
					{
					}
				}
				return (output + translation);
			}
		}
		catch(Exception)
		{
		}
		return string.Empty;
	}

	/// <summary>
	/// Gets the localized price by adding localized currency symbol to price string
	/// </summary>
	public static string GetLocalizedPrice(double price)
	{
		// Worth customly localizing the price for VK and OK
        if(PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.VK)
        {
			// A price of 3 or less picks the singular vote key and more picks the plural key. N0
			// shows whole numbers, e.g. 2 gives "2 " followed by the translation.
			string contextString = (price <= 3) ? "UImainmenuassets_Vote" : "UImainmenuassets_Votes";
            return price.ToString("N0") + " " + LocalizationManager.Translate(contextString);
        }
        else if(PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.OK)
        {
            // Same whole-number form, followed by the translated OK currency label.
            return price.ToString("N0") + " " + LocalizationManager.Translate("UImainmenuassets_CurrencyOK");
        }
        else
        {
            QuavaVoAPIModels.Currency currency = LocalizationManager.GetCurrency();
            // Format receives the symbol as {0} and the price as {1}. This call uses the thread's
            // current culture, not s_Culture.
            return string.Format(currency.Format, currency.Symbol, price);
        }
	}

	public static string GetLocalizedPrice(string price)
	{
		double priceVal = 0;
		// An unparsable string leaves priceVal at 0, so it shows as a zero price.
		double.TryParse(price, out priceVal);
		return GetLocalizedPrice(priceVal);
	}

	#endregion

	public static void LoadLanguageFile(string path)
	{
		UnityEngine.Debug.Log("LoadLanguageFile: " + path);
		var format = EndGamesAPI.ResponseFormat.JSON;
		// 30 days in seconds (2,592,000), passed with the request to whichever listener handles
		// the load.
		int seconds = 30 * 24 * 60 * 60; // One month
		QuavaVoAPIModels.ResponseDelegate onResult = OnLanguageFileLoaded;
		// Only broadcasts the request. The table changes later, when the listener calls
		// OnLanguageFileLoaded with the response.
		Messenger<string, EndGamesAPI.ResponseFormat, int, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:LoadDataFile", ref path, ref format, ref seconds, ref onResult);
	}

	#region Chat languages

	public static void SetChatLocale(ENDGames.Localization.Locale LocaleIndex)
	{
		// xx means "same as the UI locale".
		if(LocaleIndex == ENDGames.Localization.Locale.xx)
		{
			LocaleIndex = CurrentLocale;
		}
		// An unsupported locale keeps the previous chat locale and sends no SetChatLanguage
		// broadcast.
		if(!SupportedChatLanguages.ContainsKey(LocaleIndex))
		{
			UnityEngine.Debug.LogWarning("Locale not supported " + LocaleIndex.ToString());
			return;
		}
		CurrentChatLocale = LocaleIndex;
		Messenger<ENDGames.Localization.Locale>.BroadcastToAllListeners(MsgKeys.SetChatLanguage, ref CurrentChatLocale);
	}

	public static void SetChatLocale(string localeString)
	{
		ENDGames.Localization.Locale localeCode = LocalizationManager.CurrentLocale;
		if(Utilities.TryParse(localeCode, localeString, out localeCode))
		{
			SetChatLocale(localeCode);
		}
	}

	public static ENDGames.Localization.Locale GetLocaleFromString(string str)
	{
		// Null, empty or unknown input returns en.
		ENDGames.Localization.Locale ret = ENDGames.Localization.Locale.en;
		if(str != null)
		{
			// Keeps the part before the first _ or -, so "pt_BR" and "PT-br" both parse as pt;
			// case is ignored.
			string[] strings = str.Split(new char[] { '_', '-' });
			if(strings.Length > 0)
			{
				str = strings[0];
			}
			try
			{
				ret = (ENDGames.Localization.Locale)Enum.Parse(typeof(ENDGames.Localization.Locale), str, true);
			}
			catch
			{
			}
		}
		return ret;
	}
	#endregion

	public static void OnLanguageFileLoaded(object response)
	{
		// Replaces the whole table, so keys missing from the new file fall back to the offline
		// English text.
		QuavaVoAPIModels.DrameLorRequest request = response as QuavaVoAPIModels.DrameLorRequest;
		if(request.Success)
		{
			s_LocalizedStrings = request.Deserialize<Dictionary<string, string>>();
			// after we load new language file we need to refresh displayed strings
			Messenger<ENDGames.Localization.Locale>.BroadcastToAllListeners("LocaleChanged", ref CurrentLocale);
		}
		else
		{
			// On failure, any previously loaded table stays in use.
			UnityEngine.Debug.LogError("Language File failed to load");
		}
	}

	public static void PopulateSupportedLanguages(bool forceUpdate = false)
	{
		// Cached after the first build; pass true to rebuild.
		if(forceUpdate || s_ChatLanguages.Count == 0)
		{
			s_ChatLanguages = new Dictionary<ENDGames.Localization.Locale, string>();
			s_ChatLanguages.Add(ENDGames.Localization.Locale.en, "English");
			s_ChatLanguages.Add(ENDGames.Localization.Locale.ru, "Русский");
			// Platform.VK gets only English and Russian, so the list holds 2 entries there and 7
			// on other platforms.
			if(PlatformExtraInfo.GetPlatform(true) != PlatformExtraInfo.Platform.VK)
			{
				s_ChatLanguages.Add(ENDGames.Localization.Locale.pt, "Português");
				s_ChatLanguages.Add(ENDGames.Localization.Locale.es, "Español");
				s_ChatLanguages.Add(ENDGames.Localization.Locale.fr, "Français");
				s_ChatLanguages.Add(ENDGames.Localization.Locale.de, "Deutsch");
				s_ChatLanguages.Add(ENDGames.Localization.Locale.pl, "Polski");
			}
		}
	}
}
