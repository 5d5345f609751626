using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The bridge to the web page that hosts the game. Calls meant for the page (feed posts, purchase
/// prompts, reloads, errors, game state) go out through Application.ExternalCall. What the game
/// asks of it is answered from the game's own state: the login (account ID and token the web API
/// was set up with), the lobby address (the game record), the social inbox and friends (the web
/// API). One instance listens for the login questions; put it with the web API service.
/// </summary>
public class JavaScriptCommunicator : MonoBehaviour
{
	/// <summary> The player's name and sex as the hosting site knows them (for {name} and {gender:} tags). </summary>
	public class UserInfo
	{
		public string FirstName = string.Empty;
		public string LastName = string.Empty;
		public string Sex = string.Empty;
	}

	/// <summary>
	/// A request between players (gift, help, invite, ask), built from its option. title and
	/// message are the option's texts; titleReplacements and messageReplacements the same with
	/// the {tags} filled in. data carries "id" (the option ID) and the option's extras.
	/// </summary>
	public class SocialRequest
	{
		public Constants.SocialRequestType type = Constants.SocialRequestType.other;
		public int OptionID;
		public Dictionary<string, object> data = new Dictionary<string, object>();
		public string title = string.Empty;
		public string titleReplacements = string.Empty;
		public string message = string.Empty;
		public string messageReplacements = string.Empty;
		public string from = string.Empty;
		public string prompt = string.Empty;
		public string image = string.Empty;
	}

	/// <summary> The player's received requests by request ID. </summary>
	public class SocialInbox : Dictionary<string, SocialRequest>
	{
		public Dictionary<string, SocialRequest> GetRequestsByType(Constants.SocialRequestType type)
		{
			Dictionary<string, SocialRequest> found = new Dictionary<string, SocialRequest>();
			foreach (KeyValuePair<string, SocialRequest> item in this)
			{
				if (null != item.Value && item.Value.type == type)
				{
					found.Add(item.Key, item.Value);
				}
			}
			return found;
		}
	}

	public static bool m_InGame = false;
	public static UserInfo m_UserInfo = new UserInfo();

	// The account and token the web API was last set up with ("DrameLor:SetExternalInfo").
	private static long s_AccountID = 0;
	private static string s_UserToken = string.Empty;

	void OnEnable()
	{
		Messenger<string, long, string, string>.AddListener(gameObject, "DrameLor:SetExternalInfo", OnSetExternalInfo);
		Messenger<long, string, string>.AddListener(gameObject, MsgKeys.GetLoginInfo, OnGetLoginInfo);
	}

	void OnDisable()
	{
		Messenger<string, long, string, string>.RemoveListener(gameObject, "DrameLor:SetExternalInfo", OnSetExternalInfo);
		Messenger<long, string, string>.RemoveListener(gameObject, MsgKeys.GetLoginInfo, OnGetLoginInfo);
	}

	/// <summary>
	/// Keeps the account and token the web API is given, and tells the labels showing the login.
	/// A call without a token keeps the one known.
	/// </summary>
	void OnSetExternalInfo(ref string host, ref long endAccountID, ref string userToken, ref string language)
	{
		if (endAccountID > 0)
		{
			s_AccountID = endAccountID;
		}
		if (!string.IsNullOrEmpty(userToken))
		{
			s_UserToken = userToken;
		}

		string id = s_AccountID.ToString();
		string token = s_UserToken;
		string name = string.Empty;
		Messenger<string, string, string>.BroadcastToAllListeners(MsgKeys.SetLoginInfo, ref id, ref token, ref name);
	}

	/// <summary>
	/// The login the lobby and the game server check: the web API's local account and its token.
	/// The third value is left as the caller set it: the game server connection reads it as an
	/// address override.
	/// </summary>
	void OnGetLoginInfo(ref long accountID, ref string token, ref string extra)
	{
		long localAccountID = 0;
		Messenger<long>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref localAccountID);
		accountID = (localAccountID > 0) ? localAccountID : s_AccountID;
		token = s_UserToken;
	}

	#region Answers to the game
	/// <summary>
	/// The lobby address the game record names for multiplayer; null when it names none, so the
	/// lobby settings' default is used.
	/// </summary>
	public static string GetServerIP()
	{
		QuavaVoAPIModels.GameRecord record = null;
		Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref record);
		if (null == record || null == record.PlatformSettings || string.IsNullOrEmpty(record.PlatformSettings.MPServerIP))
		{
			return null;
		}
		return record.PlatformSettings.MPServerIP;
	}

	/// <summary>
	/// Asks the web API to load the friends; FriendsManager takes them when it reports the load.
	/// </summary>
	public static void GetFriends()
	{
		Messenger.BroadcastToAllListeners("DrameLor:LoadFriends");
	}

	/// <summary>
	/// The request an option describes; null for an unknown option.
	/// </summary>
	public static SocialRequest GetSocialRequest(int optionID, Hashtable extras = null, Locale locale = Locale.xx)
	{
		QuavaVoAPIModels.Option option;
		if (!EndGamesAPIUtilities.GetOption(optionID, out option, locale) || null == option)
		{
			return null;
		}

		SocialRequest request = new SocialRequest();
		request.OptionID = optionID;
		Constants.SocialRequestType type;
		Utilities.TryParse(Constants.SocialRequestType.other, option.GetExtra("type"), out type);
		request.type = type;
		request.title = option.Name;
		request.message = option.Description;
		request.titleReplacements = EndGamesAPIUtilities.ParseSocialTags(option.Name, extras);
		request.messageReplacements = EndGamesAPIUtilities.ParseSocialTags(option.Description, extras);
		request.prompt = option.LongName;
		request.image = option.ImageUrl;
		if (null != option.Extras)
		{
			foreach (KeyValuePair<string, string> extra in option.Extras)
			{
				request.data[extra.Key] = extra.Value;
			}
		}
		request.data["id"] = optionID;

		QuavaVoAPIModels.UserRecord user = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);
		request.from = (null != user) ? user.PlatformUserID : string.Empty;
		return request;
	}

	/// <summary>
	/// Sends the request to the players (platform user ID to language) through the web API,
	/// which keeps it for their inboxes.
	/// </summary>
	public static void SendRequest(SocialRequest request, Dictionary<string, Locale> to, EndGamesAPI.SocialRequestSource source)
	{
		if (null == request || null == to || 0 == to.Count)
		{
			return;
		}
		Dictionary<string, string> recipients = new Dictionary<string, string>();
		foreach (KeyValuePair<string, Locale> item in to)
		{
			recipients[item.Key] = item.Value.ToString();
		}
		Messenger<SocialRequest, Dictionary<string, string>, EndGamesAPI.SocialRequestSource>.BroadcastToAllListeners("DrameLor:LogSocialRequest", ref request, ref recipients, ref source);
	}

	/// <summary>
	/// Loads the player's received requests from the web API and sends them as MsgKeys.SocialInbox.
	/// </summary>
	public static void GetSocialInbox()
	{
		string requestID = null;
		QuavaVoAPIModels.ResponseDelegate callback = OnSocialRequests;
		Messenger<string, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:GetSocialRequests", ref requestID, ref callback);
	}

	private static void OnSocialRequests(object response)
	{
		QuavaVoAPIModels.GetSocialRequestsResponse requests = response as QuavaVoAPIModels.GetSocialRequestsResponse;
		if (null == requests || !requests.success)
		{
			return;
		}

		SocialInbox inbox = new SocialInbox();
		if (null != requests.SocialRequests)
		{
			foreach (QuavaVoAPIModels.SocialRequest record in requests.SocialRequests)
			{
				if (null == record || string.IsNullOrEmpty(record.requestID) || inbox.ContainsKey(record.requestID))
				{
					continue;
				}
				SocialRequest request = new SocialRequest();
				request.type = record.type;
				request.title = request.titleReplacements = record.title ?? string.Empty;
				request.message = request.messageReplacements = record.message ?? string.Empty;
				request.from = record.from ?? string.Empty;
				if (!string.IsNullOrEmpty(record.data))
				{
					try
					{
						Dictionary<string, object> data = JsonWrapper.Deserialize<Dictionary<string, object>>(record.data);
						if (null != data)
						{
							request.data = data;
						}
					}
					catch (Exception ex)
					{
						Debug.LogWarning("Social request " + record.requestID + " has unreadable data: " + ex.Message);
					}
				}
				// The option ID is read back as an int whatever number type the JSON gave.
				int optionID;
				object id;
				if (request.data.TryGetValue("id", out id) && null != id && int.TryParse(id.ToString(), out optionID))
				{
					request.OptionID = optionID;
					request.data["id"] = optionID;
					inbox.Add(record.requestID, request);
				}
			}
		}
		Messenger<SocialInbox>.BroadcastToAllListeners(MsgKeys.SocialInbox, ref inbox);
	}

	/// <summary>
	/// Answers a received request through the web API; an accepted one with a reply sends the
	/// reply back to its sender. The inbox is loaded again afterwards.
	/// </summary>
	public static void ProcessRequest(string requestID, EndGamesAPI.SocialRequestAction action, string from, EndGamesAPI.SocialRequestSource source, SocialRequest reply)
	{
		QuavaVoAPIModels.ResponseDelegate callback = delegate(object response) { GetSocialInbox(); };
		Messenger<string, EndGamesAPI.SocialRequestAction, QuavaVoAPIModels.ResponseDelegate>.BroadcastToAllListeners("DrameLor:AcceptSocialRequest", ref requestID, ref action, ref callback);

		if (null != reply && action != EndGamesAPI.SocialRequestAction.Ignore && !string.IsNullOrEmpty(from))
		{
			Dictionary<string, Locale> to = new Dictionary<string, Locale>();
			to[from] = Locale.xx;
			SendRequest(reply, to, source);
		}
	}

	/// <summary> No page, no videos. </summary>
	public static bool VideosAvailable()
	{
		return false;
	}
	#endregion

	#region Calls to the page
	public static void PostToFeed(int optionID, Hashtable extras = null)
	{
		SocialRequest post = GetSocialRequest(optionID, extras);
		if (null != post)
		{
			Application.ExternalCall("PostToFeed", optionID, post.titleReplacements, post.messageReplacements, post.image);
		}
	}

	public static void PostToFeed(string message)
	{
		Application.ExternalCall("PostToFeed", message);
	}

	/// <summary>
	/// The page runs real-money purchases; whatever it answers arrives through the web API.
	/// </summary>
	public static void PromptIapPurchase(int optionID)
	{
		Application.ExternalCall("PromptIapPurchase", optionID);
	}

	public static void PromptSocialAuth()
	{
		Application.ExternalCall("PromptSocialAuth");
	}

	public static void InviteFriends()
	{
		Application.ExternalCall("InviteFriends");
	}

	public static void ShowVideo()
	{
		Application.ExternalCall("ShowVideo");
	}

	public static void GetUpdatedClient()
	{
		Application.ExternalCall("GetUpdatedClient");
	}

	public static void ReloadPage()
	{
		Application.ExternalCall("ReloadPage");
	}

	public static void Kick(string title, string message)
	{
		Application.ExternalCall("Kick", title, message);
	}

	public static void DisplayError(string message, string title)
	{
		Application.ExternalCall("DisplayError", message, title);
	}

	public static void OnEnteredMenu()
	{
		m_InGame = false;
		Application.ExternalCall("OnEnteredMenu");
	}

	public static void OnInGame()
	{
		m_InGame = true;
		Application.ExternalCall("OnInGame");
	}

	public static void OnJoinedMatch(GameMode.GameModeEnum gameMode)
	{
		Application.ExternalCall("OnJoinedMatch", (int)gameMode);
	}

	public static void OnPreloadComplete()
	{
		Application.ExternalCall("OnPreloadComplete");
	}

	public static void OnTutorialPreloadComplete()
	{
		Application.ExternalCall("OnTutorialPreloadComplete");
	}
	#endregion
}
