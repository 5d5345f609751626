using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using UnityEngine;
using Xunit;
using static TestHarness;

// The web API client (EndGamesAPI) on its own request path, against an answer from a loopback
// HTTP listener on a free port.
[Collection("Engine")]
public class ApiTests : IDisposable
{
	const string ApiKey = "test-key";
	const string Secret = "0123456789abcdef";
	readonly HttpListener m_Listener = new HttpListener();
	readonly string m_Url;
	readonly List<string> m_Requests = new List<string>();
	Func<string, string> m_Answer;

	public ApiTests()
	{
		Reset();
		// HttpListener prefixes must end with a slash, and the client builds request paths under
		// /game_api/.
		m_Url = "http://127.0.0.1:" + FreePort() + "/game_api/";
		m_Listener.Prefixes.Add(m_Url);
		m_Listener.Start();
		// The thread is a background thread so it cannot keep the test process alive. It ends when
		// Dispose closes the listener and GetContext throws.
		new Thread(Serve) { IsBackground = true }.Start();
	}

	void Serve()
	{
		while (true)
		{
			HttpListenerContext ctx;
			try { ctx = m_Listener.GetContext(); } catch { return; }
			lock (m_Requests) m_Requests.Add(ctx.Request.RawUrl);
			// m_Answer is read on every request, so each test sets it before StartApi lets the
			// client send anything.
			byte[] body = Encoding.UTF8.GetBytes(m_Answer(ctx.Request.RawUrl));
			ctx.Response.OutputStream.Write(body, 0, body.Length);
			ctx.Response.Close();
		}
	}

	public void Dispose()
	{
		m_Listener.Close();
		Reset();
	}

	/// <summary>The client's start: an EndGamesAPI whose LOCAL environment is the listener, anonymous user, game info loaded lazily.</summary>
	EndGamesAPI StartApi(EndGamesAPI.RequestEncryption encryption, QuavaVoAPIWWW.Type transport)
	{
		ForgetEndGamesAPI();
		EndGamesAPI api = new GameObject("EndGamesAPI").AddComponent<EndGamesAPI>();
		api.m_ApiKey = ApiKey;
		api.m_SecretKey = Secret;
		api.m_ApiUrls[EndGamesAPI.Environment.LOCAL] = m_Url;
		api.m_RequestEncryption = encryption;
		api.m_RequestType = transport;
		api.m_GameInfoLoading = EndGamesAPI.LoadStyle.LAZYLOAD;
		api.m_OptionsLoading = api.m_UserLoading = EndGamesAPI.LoadStyle.NEVER;
		api.m_TestEndAccountIDs = new int[] { (int)EndGamesAPI.AnonymousAccountID };
		return api;
	}

	/// <summary>What a server expects in auth: key:HMAC-MD5(secret, key + lower-cased query up to auth), its length after the 5th character.</summary>
	static string ExpectedAuth(string rawUrl)
	{
		string query = rawUrl.Substring(rawUrl.IndexOf('?'));
		// The message is the key plus the query from '?' up to &auth=. Only the query is
		// lower-cased, not the key.
		string message = ApiKey + query.Substring(0, query.IndexOf("&auth=")).ToLower();
		using (HMACMD5 hmac = new HMACMD5(Encoding.UTF8.GetBytes(Secret)))
		{
			string hash = Convert.ToHexString(hmac.ComputeHash(Encoding.UTF8.GetBytes(message))).ToLower();
			// The message length is spliced in after the fifth hex digit. For a 40-character
			// message, "abcdef..." becomes "abcde40f...".
			return ApiKey + ":" + hash.Insert(5, message.Length.ToString());
		}
	}

	/// <summary>The e=1 answer: base64 of IV and AES-CBC cipher text under the secret.</summary>
	static string EncryptAnswer(string json)
	{
		using (Aes aes = Aes.Create())
		{
			// The 16-character secret gives a 16-byte key, so this is AES-128.
			aes.Key = Encoding.UTF8.GetBytes(Secret);
			byte[] cipher = aes.EncryptCbc(Encoding.UTF8.GetBytes(json), aes.IV);
			// The first 16 bytes hold the IV, one AES block, and the cipher text follows.
			byte[] all = new byte[16 + cipher.Length];
			aes.IV.CopyTo(all, 0);
			cipher.CopyTo(all, 16);
			return Convert.ToBase64String(all);
		}
	}

	const string GameJson = "{\"success\":true,\"error\":0,\"GameInfo\":{\"GameID\":7,\"IgcName\":\"Gold\"},\"Levels\":[{\"Lvl\":1,\"XP\":0}]}";

	[Fact]
	public void GameInfoLoadsThroughASignedEncryptedRequest()
	{
		// A plaintext request gets an error answer, so the test only passes if the client really
		// encrypted the request.
		m_Answer = url => url.Contains("e=1") ? EncryptAnswer(GameJson) : "{\"success\":false,\"error\":1,\"error_description\":\"not encrypted\"}";
		GameObject listener = new GameObject("listener");
		bool complete = false;
		Messenger.AddListener(listener, "DrameLor:LoadGameInfoComplete", () => complete = true);
		StartApi(EndGamesAPI.RequestEncryption.ALL_REQUESTS, QuavaVoAPIWWW.Type.HTTP);

		StepUntil(() => complete);

		Assert.True(complete);
		Assert.Equal(7, EndGamesAPI.m_GameInfo.GameID);
		Assert.Equal("Gold", EndGamesAPI.m_GameInfo.IgcName);
		string request;
		lock (m_Requests) request = m_Requests.Find(r => r.StartsWith("/game_api/game?"));
		Assert.NotNull(request);
		Assert.Contains("&agent=UNITY_WEB_OR_EDITOR&auth=", request);
		// ExpectedAuth hashes everything before &auth=, so this also requires auth to be the last
		// parameter.
		Assert.EndsWith("&auth=" + ExpectedAuth(request), request);
	}

	[Fact]
	public void FailedResponseReachesTheCallersErrorPath()
	{
		m_Answer = url => "{\"success\":false,\"error\":42,\"error_description\":\"no game\"}";
		GameObject listener = new GameObject("listener");
		string error = null;
		Messenger<string>.AddListener(listener, "DrameLor:LoadGameInfoError", (ref string msg) => error = msg);
		StartApi(EndGamesAPI.RequestEncryption.PLAINTEXT, QuavaVoAPIWWW.Type.WWW);

		StepUntil(() => error != null);

		Assert.Equal("42:no game", error);
		Assert.Null(EndGamesAPI.m_GameInfo);
	}

	[Fact]
	public void OfflineModeNeverAnswersAPurchase()
	{
		// The flag is static, so the finally block turns it off again for the other tests in the
		// Engine collection.
		DntOffline.Enabled = true;
		try
		{
			DntOffline.MergeUserOptions(new List<QuavaVoAPIModels.UserOption> { new QuavaVoAPIModels.UserOption { OptionID = 5, Count = 1 } });
			Assert.False(DntOffline.ServeRequest(new QuavaVoAPIModels.DrameLorRequest("iap/purchase", new Hashtable { { "OptionID", 5 } })));
			QuavaVoAPIModels.DrameLorRequest save = new QuavaVoAPIModels.DrameLorRequest("account/saveoptions", new Hashtable());
			Assert.True(DntOffline.ServeRequest(save));
			Assert.Equal(5, save.Deserialize<QuavaVoAPIModels.UserOptionsResponse>().UserOptions[0].OptionID);
		}
		finally { DntOffline.Enabled = false; }
	}
}
