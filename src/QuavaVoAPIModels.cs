using System;
using System.Collections;
using System.Collections.Generic;
using System.Text.RegularExpressions;

using QuavaVo.Localization;

using MsgPack;

using HTTP;

using Ionic.Zlib;

using Pathfinding.Serialization.JsonFx;

/// <summary>
/// Classes used by EndGamesAPI to handle parsing of API functions.
/// </summary>
public class QuavaVoAPIModels
{
	/// <summary>
	/// The account/offlineaction oAction codes, numbered as EndGamesAPI.OfflineActions.
	/// </summary>
	public enum OfflineActionType
	{
		SINGLE_PLAYER_START = 0,
		SINGLE_PLAYER_FINISH = 1,
		ACHIEVEMENT = 2,
		MULTIPLAYER_FINISH = 3,
		PLAYER_HONOR = 4,
		START_DAILY_GAME = 5,
		COMBINE_TECH = 6,
		ADMIN_END_TECH_COMBINE = 7
	}

	/// <summary>
	/// DTO class that represents a general response from the API.
	/// </summary>
	public class DrameLorResponse
	{
		/// <summary>
		/// If true then the result was successful.
		/// </summary>
		public bool success = false;

		/// <summary>
		/// The error code from the server relating to the request. 1000 by default (unhandled server exception).
		/// </summary>
		public int error = 1000;

		/// <summary>
		/// The error description from the server. Usually empty unless there was an error.
		/// </summary>
		public string error_description = string.Empty;

		public DrameLorResponse()
		{
		}

		/// <summary>
		/// success follows the sign of the code. For example, error 0 gives success true and error
		/// -1 gives false.
		/// </summary>
		public DrameLorResponse(int iError, string iDescription)
		{
			this.error = iError;
			this.error_description = iDescription;
			this.success = iError >= 0;
		}

		public string ToJsonString()
		{
			return JsonWrapper.Serialize(this);
		}
	}

	/// <summary>
	/// Holds one service call: what to send, the reply bytes and the cache state. One instance
	/// serves one call, because the cache ID is worked out once and GetQueryString and GetPostForm
	/// add keys to the caller's Hashtables.
	/// </summary>
	public class DrameLorRequest
	{
		// Define required/optional parameters used to make the request
		public string Function;
		public Hashtable Parameters;
		public Hashtable PostData;
		public float CacheLifetime;
		public EndGamesAPI.ResponseFormat Format;
		public Locale? Language;
		public string EncryptionKey;
		public bool Encrypt;
		public bool Success;
		public string Message;
		public int MaxTries = 3;
		public bool Compressed;
		public float Version = 1;
		public string Client;
		public EndGamesAPI.Environment Environment;
		public ResponseDelegate Callback;

		// Holds the cache ID generated from the Function, Parameters, Format and Environment
		private byte[] ResponseBytes;
		private string CacheID;
		private bool LoadedFromCache;
		private string OutputHash;
		private bool OutputHashMatched;

		public DrameLorRequest( string function, Hashtable parameters, Hashtable postData, float cacheLifetime )
		{
			this.Function = function;
			this.Parameters = parameters;
			this.PostData = postData;
			// A CacheLifetime of 0 or less means the reply is never written to the cache.
			this.CacheLifetime = cacheLifetime;
		}

		public DrameLorRequest( string function, Hashtable parameters, Hashtable postData )
		{
			this.Function = function;
			this.Parameters = parameters;
			this.PostData = postData;
			// Without a lifetime, replies to this request are never cached.
			this.CacheLifetime = 0;
		}

		public DrameLorRequest( string function, Hashtable parameters )
		{
			this.Function = function;
			this.Parameters = parameters;
			this.PostData = null;
			this.CacheLifetime = 0;
		}

		/// <summary>
		/// Adds default keys to Parameters, creating the table if it is null. A key the caller
		/// already set is never overwritten, so caller values win and repeated calls add nothing
		/// new.
		/// </summary>
		public string GetQueryString()
		{
			if( this.Parameters == null ) {
				this.Parameters = new Hashtable();
			}

			if( !this.Parameters.ContainsKey( "PlatformKey" ) ) {
				this.Parameters.Add( "PlatformKey", PlatformExtraInfo.GetPlatform(true).ToString() );
			}

			// JSON requests carry no Format key. Only other formats are named in the query.
			if( this.Format != EndGamesAPI.ResponseFormat.JSON && !this.Parameters.ContainsKey("Format") ) {
				this.Parameters.Add( "Format", this.Format.ToString() );
			}

			if( this.Language.HasValue && !this.Parameters.ContainsKey("Lang") ) {
				// On a nullable enum, ToString gives the underlying Locale name.
				this.Parameters.Add( "Lang", this.Language.ToString() );
			}

			if( this.Compressed && !this.Parameters.ContainsKey("encoding") ) {
				this.Parameters.Add( "encoding", "gzip" );
			}

			if( this.Compressed && !this.Parameters.ContainsKey("encoding") ) {
				this.Parameters.Add( "encoding", "gzip" );
			}

			if( this.Encrypt && !this.Parameters.ContainsKey( "e" ) ) {
				this.Parameters.Add( "e", "1" );
			}

			// Version 1 or less sends no "v" key. For example, 1.5 sends v=1.5.
			if( this.Version > 1 && !this.Parameters.ContainsKey( "v" ) ) {
				this.Parameters.Add( "v", this.Version.ToString() );
			}

			// An empty string is still sent. Only null skips the key.
			if( this.Client != null && !this.Parameters.ContainsKey( "client" ) ) {
				this.Parameters.Add( "client", this.Client );
			}

			// Set only after IsCached(true) found a stored hash, or after an earlier reply carried
			// END-OUTPUT-HASH.
			if( !string.IsNullOrEmpty( this.OutputHash ) && !this.Parameters.ContainsKey( "hash" ) ) {
				this.Parameters.Add( "hash", this.OutputHash );
			}

			// The result always starts with "?", even when only PlatformKey is present.
			return "?" + EndGamesAPIUtilities.GetQueryString( this.Parameters );
		}

		/// <summary>
		/// Returns null when there is no post data. An empty table gets a "tdata" field with an
		/// empty value so the form is never empty. That field is added to PostData itself, so it
		/// persists across calls.
		/// </summary>
		public UnityEngine.WWWForm GetPostForm()
		{
			if( this.PostData == null ) {
				return null;
			}

			UnityEngine.WWWForm result = new UnityEngine.WWWForm();
			if( this.PostData.Count == 0 ) {
				this.PostData.Add( "tdata", string.Empty );
			}

			foreach( string key in this.PostData.Keys )
			{
				// Null values are sent as empty strings, and other values as their ToString text.
				result.AddField(key, this.PostData[key] != null ? this.PostData[key].ToString() : string.Empty);
			}

			return result;
		}

		/// <summary>
		/// After this HasResponse is false. The cache ID and flags are kept.
		/// </summary>
		public void ClearResponse()
		{
			this.ResponseBytes = null;
		}

		/// <summary>
		/// Builds reply bytes locally in the same format that Deserialize reads back: MSGPACK,
		/// encrypted JSON or plain JSON. Compressed is cleared because these bytes were never
		/// gzipped.
		/// </summary>
		public void SetResponse( object response )
		{
			if( this.Format == EndGamesAPI.ResponseFormat.MSGPACK ) {
				ObjectPacker packer = new ObjectPacker();
				this.ResponseBytes = packer.Pack( response );
			} else if( this.Encrypt ) {
				this.ResponseBytes = System.Text.Encoding.UTF8.GetBytes( EndGamesAPI.Encrypt( JsonWrapper.Serialize( response ), this.EncryptionKey ) );
			} else {
				this.ResponseBytes = System.Text.Encoding.UTF8.GetBytes( JsonWrapper.Serialize( response ) );
			}

			this.Compressed = false;
		}

		/// <summary>
		/// The bytes from this HTTP response are treated as not compressed whatever headers came
		/// with them. Only the END-OUTPUT-HASH header is read.
		/// </summary>
		public void SetResponse( Response response )
		{
			this.ResponseBytes = response.bytes;
			this.Compressed = false;
			this.SetOutputHash(response.GetHeader("END-OUTPUT-HASH"));
		}

		public void SetResponse(UnityEngine.WWW response)
		{
			this.ResponseBytes = response.bytes;
			// The bytes count as gzipped only when CONTENT-ENCODING is exactly "gzip". A missing
			// header or any other value leaves them as they are for Deserialize.
			this.Compressed = response.responseHeaders.ContainsKey("CONTENT-ENCODING") && response.responseHeaders["CONTENT-ENCODING"] == "gzip";
			// Compressed is set before the hash check, because a hash match inside SetOutputHash
			// replaces ResponseBytes with the cached copy.
			this.SetOutputHash(response.responseHeaders.ContainsKey("END-OUTPUT-HASH") ? response.responseHeaders["END-OUTPUT-HASH"] : null);
		}

		/// <summary>
		/// An empty array counts as no reply, the same as null.
		/// </summary>
		public bool HasResponse()
		{
			return this.ResponseBytes != null && this.ResponseBytes.Length > 0;
		}

		/// <summary>
		/// The order matters. The reply is cached first, in its received form, then decompressed.
		/// Only then is it decoded: MSGPACK, then encrypted JSON, then plain JSON. Encrypt is
		/// ignored for MSGPACK.
		/// </summary>
		public T Deserialize<T>()
		{
			this.SaveToCache();
			this.Decompress();

			if( this.Format == EndGamesAPI.ResponseFormat.MSGPACK ) {
				ObjectPacker packer = new ObjectPacker();
				return packer.Unpack<T>( this.ResponseBytes );
			} else if( this.Encrypt ) {
				return JsonWrapper.Deserialize<T>( EndGamesAPI.Decrypt( this.GetResponseText(), this.EncryptionKey ) );
			}

			return JsonWrapper.Deserialize<T>( this.GetResponseText() );
		}

		/// <summary>
		/// Nothing is decoded or cached unless a callback is set. Without one, the reply is dropped
		/// and SaveToCache never runs.
		/// </summary>
		public void DoCallback<T>()
		{
			if( this.Callback != null ) {
				T rObj = this.Deserialize<T>();
				this.DoCallback(rObj);
			}
		}

		public void DoCallback( object response )
		{
			if( this.Callback != null ) {
				this.Callback( response );
			}
		}

		/// <summary>
		/// The ID is computed on the first call and kept. Later changes to Function, Parameters,
		/// Format or Environment do not change it. It must first be computed before OutputHash is
		/// set, or a "hash" key would enter the query string and so the ID.
		/// </summary>
		public string GetCacheID()
		{
			if( string.IsNullOrEmpty( this.CacheID ) ) {
				// GetQueryString adds its default keys here, so the ID covers the keys actually
				// sent, such as PlatformKey, Format, Lang and encoding. Two requests for the same
				// call with different flags therefore cache apart.
				this.CacheID = Utilities.Md5Sum( this.Environment.ToString() + Function + GetQueryString() + Format.ToString() );
			}
			return this.CacheID;
		}

		/// <summary>
		/// With checkHash, a cached reply that has a stored ".hash" entry is reported as not
		/// cached. The call then goes to the server with that hash in the query, and SetOutputHash
		/// decides whether the cached bytes are used.
		/// </summary>
		public bool IsCached(bool checkHash = false)
		{
			// Check that there is a cached response against this request
			string cacheID = this.GetCacheID();

			bool result = QuavaVoAPICache.IsCached( cacheID );
			if( checkHash && result ) {
				QuavaVoAPICache.TryGetFromCache( cacheID + ".hash", out this.OutputHash );
				if( !string.IsNullOrEmpty( this.OutputHash ) ) {
					result = false;
				}
			}
			return result;
		}

		/// <summary>
		/// This stores nothing when the bytes came from the cache, whether loaded directly or after
		/// a hash match, so reusing them does not write them back. It also stores nothing when
		/// CacheLifetime is 0 or less, when Success was not set by the caller, or when the reply is
		/// empty.
		/// </summary>
		private void SaveToCache()
		{
			if( !this.LoadedFromCache && this.CacheLifetime > 0 && !this.OutputHashMatched && this.Success && this.HasResponse() ) {
				string cacheID = this.GetCacheID();
				// The bytes are stored as received, before Decompress runs. A request later filled
				// from the cache unpacks them only if its own Compressed flag is set.
				QuavaVoAPICache.Cache( cacheID, this.ResponseBytes, this.CacheLifetime );
				if( !string.IsNullOrEmpty( this.OutputHash ) ) {
					// The hash lives under the same ID plus ".hash", with the same lifetime, so
					// IsCached(true) can find it next time.
					QuavaVoAPICache.Cache( cacheID + ".hash", this.OutputHash, this.CacheLifetime );
				}
			}
		}

		/// <summary>
		/// Success and LoadedFromCache are both set only when the cache returned non-null bytes. If
		/// the lookup fails, both keep their earlier values.
		/// </summary>
		public void LoadFromCache()
		{
			if( this.IsCached() ) {
				UnityEngine.Debug.Log( "==LoadFromCache: " + this.GetCacheID() );
				if( QuavaVoAPICache.TryGetFromCache( this.GetCacheID(), out this.ResponseBytes ) ) {
					this.Success = (this.LoadedFromCache = ( this.ResponseBytes != null ));
				}
			}
		}

		/// <summary>
		/// Does nothing unless Compressed is set and bytes exist.
		/// </summary>
		public void Decompress()
		{
			if( !this.Compressed || this.ResponseBytes == null ) {
				return;
			}

			try
			{
				this.ResponseBytes = GZipStream.UncompressBuffer( this.ResponseBytes );
			}
			catch
			{
			}
		}

		/// <summary>
		/// The bytes are read as UTF-8. They must not be null.
		/// </summary>
		public string GetResponseText()
		{
			return System.Text.Encoding.UTF8.GetString( this.ResponseBytes );
		}

		/// <summary>
		/// The header value is trimmed and lower-cased before comparing, so " ABC " and "abc"
		/// match. An empty or missing header changes nothing, and a hash loaded by IsCached stays
		/// in place.
		/// </summary>
		private void SetOutputHash( string hash )
		{
			if( !string.IsNullOrEmpty( hash ) ) {
				hash = hash.ToLower().Trim();

				// This compares against the hash loaded by IsCached(true) before overwriting it.
				// On a match the server's hash agrees with the stored one, and the body is taken
				// from the cache in place of the reply.
				this.OutputHashMatched = this.OutputHash == hash;
				this.OutputHash = hash;

				if( this.OutputHashMatched ) {
					this.LoadFromCache();
				}
			}
		}
	}

	/// <summary>
	/// A bare success flag with a message, separate from DrameLorResponse.
	/// </summary>
	public class ResponseObj
	{
		public bool Success;
		public string Message;
	}

	#region General API

	/// <summary>
	/// DTO class for the response to GetGameInfo
	///	</summary>
	public class GameInfoResponse : DrameLorResponse
	{
		/// <summary>
		/// Generic information about the game.
		/// </summary>
		public GameRecord GameInfo;

		/// <summary>
		/// Player leveling definitions.
		/// </summary>
		public GameLevel[] Levels;

		/// <summary>
		/// Mastery leveling definitions.
		/// </summary>
		public GameLevel[] MasteryLevels;

		/// <summary>
		/// The current datetime on the server. Used by the client to judge local time.
		/// </summary>
		public DateTime ServerUTCTime = DateTime.UtcNow;
	}

	/// <summary>
	/// Represents a unique application registered on the API
	/// </summary>
	public class GameRecord
	{
		/// <summary>
		/// A API ID that represents a unique application.
		/// </summary>
		public int GameID { get; set; }
		
		/// <summary>
		/// Internal game currency code (what is stored in database).
		/// </summary>
		public string IgcName { get; set; }

		/// <summary>
		/// This is no longer used. Game currency is by default 3 decimals so 1 = 0.001 IGC.
		/// </summary>
		public double MaxDailyIgcReward { get; set; }

		/// <summary>
		/// The name used when describing the game to a user.
		/// </summary>
		public string PlayerLevelName { get; set; }

		/// <summary>
		/// The unsecure CDN path, ending in /.
		/// </summary>
		public string CdnPath { get; set; }

		/// <summary>
		/// The secure CDN path (NOT USED).
		/// </summary>
		public string SecureCdnPath { get; set; }

		/// <summary>
		/// The path to use when loading the scene localization files. Typically /eng/ in the platform's CDN. Must end in /.
		/// </summary>
		public string LanguageFile { get; set; }

		/// <summary>
		/// Platform specific settings, determined per request.
		/// </summary>
		public GamePlatform PlatformSettings { get; set; }
	}

	/// <summary>
	/// Represents platform specific settings inside the GameRecord class.
	/// </summary>
	public class GamePlatform
	{
		/// <summary>
		/// The server IP to connect to for multiplayer.
		/// </summary>
		public string MPServerIP { get; set; }

		/// <summary>
		/// (NOT USED)
		/// </summary>
		public string GameCDNPath { get; set; }

		/// <summary>
		/// (NOT USED)
		/// </summary>
		public string GameCDNPathSecure { get; set; }

		/// <summary>
		/// (NOT USED)
		/// </summary>
		public string SceneBundle { get; set; }
	}

	/// <summary>
	/// Represents a leveling definition, including: the level number, the xp required and any rewards. Progressive.
	/// </summary>
	public class GameLevel
	{
		/// <summary>
		/// The level number. Also referred to a base level in EndGamesAPIUtilities.
		/// </summary>
		public short Lvl { get; set; }

		/// <summary>
		/// The XP required to earn this level (not the XP added to the next level).
		/// </summary>
		public int XP { get; set; }

		/// <summary>
		/// The reward in IGC for earning this level.
		/// </summary>
		public double IgcReward { get; set; }
	}
	#endregion

	#region Option API

	/// <summary>
	/// Class mapping a response from the Option API that contains a list of options.
	/// </summary>
	public class OptionList : DrameLorResponse
	{
		/// <summary>
		/// The option records.
		/// </summary>
		public Option[] Options;

		/// <summary>
		/// A server generated hash that represents the checksum of the options. Can be passed to prevent passing options down again that haven't changed. Used primarily by the master list of options.
		/// </summary>
		public string Hash;
	}

	/// <summary>
	/// Class mapping to an option record (a unique piece of content such as a weapon, dragon, achievement, etc)
	/// </summary>
	public class Option
	{
		/// <summary>
		/// The unique ID for the option. This can be sent back to the API on the option API or in many other API calls to specifically reference this option.
		/// </summary>
		public int OptionID = -1;

		/// <summary>
		/// The type string indicating what type of option this is. The most important types are location, weapon, ship, dragon, award. The type values are case sensitive.
		/// </summary>
		public string Type = string.Empty;

		/// <summary>
		/// The internal name of this option. This is typically used in the game when looking up a option since this value is unique for this option. Aka 'handle'.
		/// </summary>
		public string Name = string.Empty;

		/// <summary>
		/// The long name, if needed, longer when using the internal name. Aka 'title'.
		/// </summary>
		public string LongName = string.Empty;

		/// <summary>
		/// A description of the option. Typically a short tagline about the unlock value or purchase value of the option.
		/// </summary>
		public string Description = string.Empty;

		/// <summary>
		/// Extra parameters attached to the option needed for the game. All parameters should use a key=value pair, for example: weapon_type=gatling|weapon_marksman=4|weapon_attack=2|weapon_payload=0.
		/// </summary>
		public string Extra = string.Empty;
		
		/// <summary>
		/// The parsed Extra field, stored as a dictionary of all key=values. Every key in the extra field is stored in all lower-case characters.
		/// </summary>
		public Dictionary<string, string> Extras
		{
			// Parsed once, on first read, then kept. Changing Extra afterwards does not re-parse.
			// An empty or null Extra gives null rather than an empty dictionary.
			get
			{
				if( this._extras == null && !string.IsNullOrEmpty( this.Extra ) ) {
					_extras = new Dictionary<string, string>();
					// The whole string is lower-cased, values as well as keys. So
					// "Weapon_Type=Gatling|Rare" becomes {weapon_type: gatling, rare: rare}.
					string[] pairs = this.Extra.ToLower().Split('|');
					foreach( string pair in pairs )
					{
						string[] parts = pair.Split('=');
						// Only a pair with exactly one "=" is split. A flag like "rare", or
						// "a=b=c", is stored with the whole pair as both key and value.
						if( parts.Length == 2 ) {
							// Dictionary.Add throws ArgumentException when the same key appears
							// twice after lower-casing, for example "A=1|a=2".
							this._extras.Add( parts[0], parts[1] );
						} else {
							this._extras.Add( pair, pair );
						}
					}
				}

				return this._extras;
			}
		}
		
		/// <summary>
		/// String representing the URL to the full size hi-res image of the option. This URL is relative to the GameRecord CDN path. The image must be a Texture in the game.
		/// </summary>
		public string ImageUrl = string.Empty;

		/// <summary>
		/// String representing the URL to a 64 x 64 thumbnail sized image of the option. This URL is relative to the GameRecord CDN path. If it is not set, then we must load the full hi-res image. The image must be a Texture2D in the game.
		/// </summary>
		public string ThumbnailUrl = string.Empty;

		/// <summary>
		/// The IGC cost based on in-game currency in ENDless hundredths. For example 50 = 0.50 IGC. If 0 or less, the option cannot be purchased.
		/// </summary>
		public double IapCost = 0;

		/// <summary>
		/// The IGC cost based on in-game currency in ENDless tenths of a cent. For example, 500 = $0.50 IGC. If 0 or less, the option cannot be purchased.
		/// </summary>
		public double IgcCost = 0;

		/// <summary>
		/// The PC cost based on premium credits in ENDless tenths of a cent. For example, 500 = $0.50 PC. If 0 or less, the option cannot be purchased.
		/// </summary>
		public double PcCost = 0;

		/// <summary>
		/// The cost in premium credits to purchase when on-sale. Cannot be on sale unless IsOnSale is also true.
		/// </summary>
		public double PcSaleCost = 0;

		/// <summary>
		/// The IGC reward based in ENDless hundredths upon unlocking or earning this option. For example 100 = 1 IGC.
		/// </summary>
		public double IgcReward = 0;

		/// <summary>
		/// The PC reward based on premium credits in ENDless hundredths upon unlocking or earning this option. For example 100 = 1 PC.
		/// </summary>
		public double PcReward = 0;

		/// <summary>
		/// The parent OptionID used when determining unlocking such as achievements and awards. 
		/// </summary>
		public int ParentOptionID = 0;

		/// <summary>
		/// The progress amount required in order to unlock this option when nested under a parent option (used for optioned unlocks or achievements).
		/// </summary>
		public double AchievementAmount = 0;

		/// <summary>
		/// The score added to the total achievement score for this option, typically the same as the bang reward.
		/// </summary>
		public double AchievementScore = 0;

		/// <summary>
		/// True if this option is visible, otherwise it is hidden per the server.
		/// </summary>
		public bool Visible = true;

		/// <summary>
		/// If true then the options is settable by the user (users define what option they want for their progress, rather than auto assigned based on progress).
		/// </summary>
		public bool UserSettable = false;

		/// <summary>
		/// If true then the option progress is automatically the amount of progress until it is unlocked (auto set on unlock). If false then you must manually add progress. 
		/// For example a sword that is unlocked after earning total 1000 kills v AI. The sword has no user settable progress, so the platform would add kills v AI every time the user
		/// destroys an AI target, until the sword is unlocked.
		/// </summary>
		public bool AutoSet = false;

		/// <summary>
		/// If true then the user progress for this option is repeatable, in other words its 'count' is capped. An example of this is an Enhancement who's progress should start at 0 and
		/// go up to a maximum repeat count, such as +20% attack. It would show a message of +4% x5 instead of just 20% x5.
		/// </summary>
		public bool IsRepeatable = false;

		/// <summary>
		/// If true then this option is currently on sale, you must also pass the IsOnSale flag when determing if an option can be purchased.
		/// </summary>
		public bool IsOnSale = false;

		/// <summary>
		/// The maximum count of this option that a user can purchase or accumulate (typically on an IsRepeatable option).
		/// </summary>
		public int MaxCount = 0;

		/// <summary>
		/// The last time the option will see a discount applied.
		/// </summary>
		public DateTime EndTime = DateTime.MinValue;

		/// <summary>
		/// A reference to the parent option (when loaded by OptionAPIUtilities).
		/// </summary>
		public Option Parent;
		
		/// <summary>
		/// A reference to the child options of this option (when loaded by OptionAPIUtilities).
		/// </summary>
		public Dictionary<int, Option> Children;

		/// <summary>
		/// The 'user options' or 'user achievement' for this option. Can be null if the parent option or the user options have not been loaded.
		/// </summary>
		public UserOption UserValues;

		/// <summary>
		/// An identifier that points to which metric this option is associated with. For example 'chip'.
		/// </summary>
		public string MetricKey = string.Empty;

		/// <summary>
		/// The currency to use with this option. Typically 'igc' or 'bang'.
		/// </summary>
		public string Currency = string.Empty;

		private Dictionary<string, string> _extras;

		public Option()
		{
		}

		/// <summary>
		/// Determines if the option can be purchased with IAP (when also IsOnSale is false, or with IsOnSale == true if it is on sale).
		/// </summary>
		/// <returns>Returns true if IapCost greater than 0.</returns>
		public bool IsPurchasableViaIap()
		{
			return this.IapCost > 0;
		}

		/// <summary>
		/// Determines if the option can be purchased with IGC (when also IsOnSale is false, or with IsOnSale == true if it is on sale).
		/// </summary>
		/// <returns>Returns true when IgcCost is greater than 0.</returns>
		public bool IsPurchasableViaIgc()
		{
			return this.IgcCost > 0;
		}

		/// <summary>
		/// Determines if the option can be purchased with PC (when also IsOnSale is false, or with IsOnSale == true if it is on sale).
		/// </summary>
		/// <returns>Returns true when PcCost is greater than 0.</returns>
		public bool IsPurchasableViaPc()
		{
			return this.PcCost > 0;
		}

		/// <summary>
		/// Determines if the option can be unlocked (has a parent option).
		/// </summary>
		/// <returns>True when Parent is not null.</returns>
		public bool IsUnlockable()
		{
			return this.Parent != null;
		}

		/// <summary>
		/// Determines if the parent option is unlocked (does not check unlockable since the parent option could be null).
		/// </summary>
		/// <returns>Returns true if UserValues is null, or if it is not null then the value of UserValues.Unlocked.</returns>
		public bool IsParentUnlocked()
		{
			// Returns true when there is no parent or its user values are not loaded yet. Callers
			// cannot tell "unlocked" from "unknown".
			if( this.Parent == null || this.Parent.UserValues == null ) {
				return true;
			}

			return this.Parent.UserValues.Unlocked;
		}

		/// <summary>
		/// Determines if the option contains the Extra key, not case sensitive.
		/// </summary>
		/// <param name="extra">The key to check for.</param>
		/// <returns>True if the Extra field/array contains the key, otherwise false.</returns>
		public bool HasExtra( string extra )
		{
			// A null Extras means Extra was empty, so no key can be present. The extra argument
			// must not be null, because it is lower-cased before the lookup.
			if( this.Extras == null ) {
				return false;
			}

			return this.Extras.ContainsKey( extra.ToLower() );
		}

		/// <summary>
		/// Gets the value for an Extra key field.
		/// </summary>
		/// <param name="extra">The key to pull from the Extra field/arrays.</param>
		/// <returns>The value of the Extra field/array key, otherwise null if the key is not found.</returns>
		public string GetExtra( string extra )
		{
			// Returns null for a missing key. Values come back lower-cased, as parsed.
			if( this.Extras == null || !this.HasExtra( extra ) ) {
				return null;
			}

			return this.Extras[extra.ToLower()];
		}

		public override string ToString()
		{
			return "Option: [" + this.OptionID + "] " + this.Name + ",d:" + this.Description + ",c:" + this.IapCost + ",a:" + this.AutoSet + ",r:" + this.IsRepeatable;
		}

		/// <summary>
		/// Gets a reference to the child user option (user achievement) by the child OptionID (as specified in OptionAPI/GetOptionList).
		/// </summary>
		/// <param name="optionID">The OptionID for the option, must be a child option of this option.</param>
		/// <returns>The UserOption</returns>
		public UserOption GetSiblingValues( int optionID )
		{
			// Looks in the parent's user children, so it returns null until both the parent and
			// its UserValues are linked.
			if( this.Parent == null || this.Parent.UserValues == null ) {
				return null;
			}

			return this.Parent.UserValues.GetChild( optionID );
		}
	}

	/// <summary>
	/// DTO for a option override, these are parsed from the OptionAPI/GetOptionList method, and must be manually parsed against the master option list. Option overrides can occur for sales, free weekends, temporary changes, etc.
	/// </summary>
	public class OptionOverride
	{
		/// <summary>
		/// The unique ID for this override.
		/// </summary>
		public int OverrideID {get;set;}
		
		/// <summary>
		/// The OptionID that this option override overrides.
		/// </summary>
		public int OptionID {get;set;}

		/// <summary>
		/// The IGC cost in hundredths IGC, for example 500 = 5.00 IGC.
		/// </summary>
		public double IapCost {get;set;}
		
		/// <summary>
		/// The IGC cost in tenths of a cent IGC, for example 5.000 = $5.00 IGC.
		/// </summary>
		public double IgcCost {get;set;}
		
		/// <summary>
		/// The PC cost in tenths of a cent PC, for example 5.000 = $5.00 PC.
		/// </summary>
		public double PcCost {get;set;}
		
		/// <summary>
		/// The IGC that is rewarded or unlocked in hundredths of IGC, for example 500 = 5.00 IGC.
		/// </summary>
		public double IgcReward {get;set;}
		
		/// <summary>
		/// The PC that is rewarded or unlocked in tenths of a cent, for example 5.000 = $5.00 PC.
		/// </summary>
		public double PcReward {get;set;}
		
		/// <summary>
		/// The extra field to override for an option. Splits by | then = to key=value.
		/// </summary>
		public string Extra {get;set;}
		
		public bool IsOnSale {get;set;}
		
		/// <summary>
		/// The priority, higher priority overrides the lower priority. A higher priority
		/// will override repeatable counts and other values. A higher prioiroty will simply 
		/// replace the master option information (the OptionAPI master list data).
		/// </summary>
		public int Priority {get;set;}

		/// <summary>
		/// True if this option is visible/enabled, otherwise it the option should be ignored/hidden.
		/// </summary>
		public bool Enabled {get;set;}
		
		/// <summary>
		/// If true then the option progress should be auto added against its parent.
		/// </summary>
		public bool AutoSet {get;set;}
		
		/// <summary>
		/// Specifies when the override starts.
		/// </summary>
		public DateTime StartTime {get;set;}

		/// <summary>
		/// Specifies when the override expires.
		/// </summary>
		public DateTime EndTime {get;set;}
	}

	/// <summary>
	/// Mapping class for the response from the API call to OptionAPI/GetOptionOverride.
	/// </summary>
	public class OptionOverrideResponse : DrameLorResponse
	{
		public OptionOverride[] overrides;
	}
	#endregion

	#region Daily Login
	/// <summary>
	/// An iteration of properties that are MetricValue.Properties form the login reward.
	/// </summary>
	public class RewardMultipliers
	{
		/// <summary>
		/// The multiplier applied to any reward, XP in matches (combat end, win, etc).
		/// </summary>
		public float XP;

		/// <summary>
		/// The multiplier, currently not used.
		/// </summary>
		public float IGC;
	}

	/// <summary>
	/// Represents the MetricData properties for daily rewards.
	/// </summary>
	public class DailyProperties
	{
		/// <summary>
		/// The rewards grouped by the days, where key is the day number. Contains a OptionID and a count.
		/// </summary>
		public Dictionary<int,DayReward> Rewards;
		
		/// <summary>
		/// Mapping class for a single day, contains the OptionId, the parent Option id and the count of the item.
		/// </summary>
		public class DayReward
		{
			public int OptionID;
			public int ParentOptionID;
			public int Count;
		}
		
		/// <summary>
		/// Default constructor, no initialization of values.
		/// </summary>
		public DailyProperties()
		{
			this.Rewards = new Dictionary<int, DayReward>();
		}

		/// <summary>
		/// Constructor that takes in the MetricData.Properties dictionary containing daily login rewards.
		/// </summary>
		/// <param name="toParse">A string of MetricData.Properties, typically AppSettings/MetricAPI GetRawProperties.</param>
		public DailyProperties( string toParse )
		{
			this.Rewards = new Dictionary<int, DayReward>();


			// Each entry is day:option, an optional /parent, then ^count. Entries are found
			// anywhere in the value, so the separator between them does not matter. For example,
			// "1:101^1,2:205/200^3" gives day 1 option 101 parent 0 count 1, and day 2 option 205
			// parent 200 count 3.
			Regex pattern = new Regex( "([0-9]+):([0-9]+)\\/?([0-9]+)?\\^([0-9]+)" );
			string[] dataset = toParse.Split( '*' );
			foreach( string all in dataset )
			{
				string[] values = all.Split( '@' );
				if( values.Length != 2 || values[0] != "rewards" ) {
					continue;
				}

				foreach( System.Text.RegularExpressions.Match i in pattern.Matches( values[1] ) )
				{
					int day = 0;
					int optionID = 0;
					int parentOptionID = 0;
					int count = 0;

					// An entry is dropped if day, option or count does not fit in an int.
					if( int.TryParse( i.Groups[1].ToString(), out day ) && int.TryParse( i.Groups[2].ToString(), out optionID ) && int.TryParse( i.Groups[4].ToString(), out count ) ) {
						// A missing or too-large parent leaves ParentOptionID at 0.
						int.TryParse( i.Groups[3].ToString(), out parentOptionID );

						// The first entry for a day wins. Later entries for the same day are
						// ignored.
						if( !this.Rewards.ContainsKey( day ) ) {
							this.Rewards.Add( day, new DayReward(){OptionID = optionID, ParentOptionID = parentOptionID, Count = count} );
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Represents the result that occurred from an action requested by. Client->Server request, Server responds with this class. 
	/// This represents the results of a action taken against a user.
	/// </summary>
	public class UserDailyData
	{
		/// <summary>
		/// If reset to null then the last login will be now.
		/// </summary>
		public DateTime? Last { get; set; }

		/// <summary>
		/// Will reset back to 1 unless set by the request since the user logged in every day.
		/// </summary>
		public int Days { get; set; }

		/// <summary>
		/// Defaults to existing TotalDays but can be override.
		/// </summary>
		public int TotalDays { get; set; }
	}
	#endregion

	#region News API

	/// <summary>
	/// DTO class for most API responses that return News items. This class maps to the NewsAPI/GetFeaturedNews and NewsAPI/GetNewsItems methods.
	/// </summary>
	public class NewsList : DrameLorResponse
	{
		/// <summary>
		/// The list of news items queued up by the query.
		/// </summary>
		public List<NewsItem> NewsItems;
	}

	/// <summary>
	/// The DTO class to map a News Item record from the NewsAPI. A News Item is an announcement, update or news topic that will be shown to users in using the given platform and game. News Items can have
	/// a publish date and an expiration date.
	/// </summary>
	public class NewsItem
	{
		/// <summary>
		/// The unique ID for this news item.
		/// </summary>
		public int NewsID = -1;

		/// <summary>
		/// The news category. Examples include maintenance, news, update, tip, promotion, motd, new, sale, bug, etc
		/// </summary>
		public string Category = string.Empty;

		/// <summary>
		/// The subject or title of the news item (all strings for XML are in UTF-8 format).
		/// </summary>
		public string Subject = string.Empty;

		/// <summary>
		/// A plain text description of the news item. This typically used in requests that want less detail such as a news feed on the main menu or a tooltip.
		/// </summary>
		public string Summary = string.Empty;

		/// <summary>
		/// The entire body of the news item in HTML format. The client must parse this as it could include HTML elements. (all strings for XML are in UTF-8 format).
		/// </summary>
		public string Body = string.Empty;

		/// <summary>
		/// The thumbnail relative to the game CDN path. Typically only requested on featured items.
		/// </summary>
		public string Thumbnail = string.Empty;

		/// <summary>
		/// The full size image of the news item relative to the game CDN path.
		/// </summary>
		public string Image = string.Empty;

		/// <summary>
		/// Any custom data attached to the news item as per the API manager. Custom data is a string serialized as an array: like option=163|other_data=1|blah=grr.
		/// </summary>
		public string Extra = string.Empty;
		
		/// <summary>
		/// The datetime this news item was released.
		/// </summary>
		public DateTime PostDate;

		/// <summary>
		/// If true then this news item is featured.
		/// </summary>
		public bool IsFeatured;

		public override string ToString()
		{
			return "NewsItem: [" + this.NewsID + "] " + this.Subject + ",e:" + this.Extra;
		}
	}
	#endregion

	#region Social (Friend Requests)
	/// <summary>
	/// DTO representation of a list of social requests (friend requests).
	/// </summary>
	public class GetSocialRequestsResponse : DrameLorResponse
	{
		/// <summary>
		/// An array of social requests.
		/// </summary>
		public SocialRequest[] SocialRequests;
	}

	/// <summary>
	/// DTO representation of a social request (friend request).
	/// </summary>
	public class SocialRequest
	{
		/// <summary>
		/// The type of social request, corresponds to a type in the platform API.
		/// </summary>
		/// <seealso cref="Constants.SocialRequestType"/>
		public Constants.SocialRequestType type{get;set;}
		
		
		/// <summary>
		/// The message from the sender to the receiver.
		/// </summary>
		public string message{get;set;}

		/// <summary>
		/// The title string of the social request.
		/// </summary>
		public string title{get;set;}
		
		/// <summary>
		/// A html or json encoded string that can be parsed for client specific data. Not used by API, only passed along.
		/// </summary>
		public string data{get;set;}
		
		/// <summary>
		/// The ID of the request. Used by the client to acknowledge and remove the request.
		/// </summary>
		public string requestID {get;set;}

		/// <summary>
		/// The datetime of when the request was made.
		/// </summary>
		public DateTime timestamp {get;set;}

		/// <summary>
		/// The user who made the request.
		/// </summary>
		public string from {get;set;}
	}
	#endregion

	#region User API

	public class CreateAccountRequest
	{
		public string PlatformUserID;

		/// <summary>
		/// The latest platform userid. Used when the user is linking multiple social networks together.
		/// </summary>
		public string PlatformUserID2;

		public string Handle;
		public string Email;

		/// <summary>
		/// Some platform tokens (Facebook) are exchanged with our servers for verification.
		/// </summary>
		public string UserToken;

		/// <summary>
		/// The users image.
		/// </summary>
		public string ImageUrl;
		public int? TimezoneOffset;
		public string Locale;
		public string IpAddress;

		/// <summary>
		/// If true then return the user record.
		/// </summary>
		public bool GetRecord;
		
	}

	/// <summary>
	/// Account creation reply. It also carries user options and a transaction, through
	/// UserOptionsTransactionResponse.
	/// </summary>
	public class AccountCreateResponse : UserOptionsTransactionResponse
	{
		/// <summary>
		/// The unique ID to the user account.
		/// </summary>
		public long EndAccountID;

		/// <summary>
		/// If true then the account is newly created, otherwise it was existing.
		/// </summary>
		public bool IsNew;

		/// <summary>
		/// The user record from GetUserRecord. If null it was not requested.
		/// </summary>
		public UserRecord UserInfo;
	}
	#endregion

	#region UserInfoAPI

	/// <summary>
	/// Chooses which parts of the account a load returns. Every flag is off unless set by the
	/// constructor or by hand.
	/// </summary>
	public class LoadAccountFlags
	{
		public bool Options;
		public bool Masteries;
		public bool Appointments;
		public bool RecentRequests;
		public bool StreamLockouts;
		public bool Disciplines;
		public bool ForgeLoadouts;
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;

		public LoadAccountFlags() {}

		/// <summary>
		/// loadAll turns on Options, Masteries, Appointments, RecentRequests and StreamLockouts.
		/// ForgeLoadouts is on only when loadForgeLoadouts is also true. Disciplines is never set
		/// here and stays false unless set by hand.
		/// </summary>
		public LoadAccountFlags( bool loadAll, bool loadForgeLoadouts = false )
		{
			if( loadAll ) {
				this.StreamLockouts = this.RecentRequests = this.Appointments = this.Masteries = this.Options = true;
				this.ForgeLoadouts = loadForgeLoadouts;
			}
		}
	}

	public class UserInfoResponse : DrameLorResponse
	{
		/// <summary>
		/// The users unique information.
		/// </summary>
		public UserRecord UserInfo;

		/// <summary>
		/// The user options, if requested.
		/// </summary>
		public List<UserOption> UserOptions;

		/// <summary>
		/// The user masteries, if requested.
		/// </summary>
		public List<UserMastery> UserMasteries;

		/// <summary>
		/// Any active user appointments if requested.
		/// </summary>
		public List<UserAppointment> UserAppointments;

		/// <summary>
		/// The recent friend requests, so you don't send spam. If requested.
		/// </summary>
		public UserRecentRequests UserRecentRequests;

		/// <summary>
		/// If the user is stream locked out ,and if requested.
		/// </summary>
		public UserStreamLockouts UserStreamLockouts;

		/// <summary>
		/// If the user is being disciplined for inappropriate actions.
		/// </summary>
		public List<UserDiscipline> UserDisciplines;

		public List<UserForgeLoadout> UserForgeLoadouts;
	}
	#endregion

	#region  UserManagerAPI

	public class AccountModifyResponse : DrameLorResponse
	{
		public UserRecord UserInfo {get;set;}
		public bool DidLevelUp {get;set;}

	}
	#endregion

	#region User API

	/// <summary>
	/// DTO class representing a mapping from a users user account record.
	/// </summary>
	public class UserRecord
	{
		/// <summary>
		/// The unique ID for the user account.
		/// </summary>
		public long EndAccountID;
		
		public string Handle = "Anonymous";
		
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
		
		public double IgcBalance;

		public double PcBalance;

		/// <summary>
		/// The current image url, as stored by the API managers (when updated by AccountModify it can be changed).
		/// </summary>
		public string ImageUrl {get;set;}

		public string PlatformUserID {get;set;}

		/// <summary>
		/// If the user is an administrator (granted access to admin on the front-end).
		/// </summary>
		public bool IsAdmin {get;set;}

		/// <summary>
		/// If the user is a developer (granted developer access), typically on dev builds only.
		/// </summary>
		public bool IsDeveloper {get;set;}

		public string AppSettings {get;set;}

		public int NumOfLogins {get;set;}

		public short Lvl {get; set;}
		public int XP {get;set;}
		public int CurrentLvlXP {get; set;}
		public int NextLvlXP {get; set;}
		public int XPCount {get;set;}
		public DateTime? XPExpire {get;set;}

		public int IgcCount {get; set;}
		public DateTime? IgcExpire {get;set;}

		public short Rating {get; set;}
		public int TimezoneOffset {get; set;}
		public short Bonus {get; set;}
		public DateTime? LastDailyPlay {get;set;}
		public short DailyConsecutive {get;set;}
		public string Locale {get;set;}
		public Currency CurrencyInfo {get;set;}
		public bool PremiumUser {get;set;}
		public int? FavoriteWeaponOption {get;set;}
		public int? FavoriteDragonOption {get;set;}
	}
	#endregion

	#region User Options API
	public class UserOptionsResponse : DrameLorResponse
	{
		public List<UserOption> UserOptions;
	}

	/// <summary>
	/// User options plus the transaction that changed them.
	/// </summary>
	public class UserOptionsTransactionResponse : UserOptionsResponse
	{
		public TransactionResult Transaction;
	}

	public class IapFinalizeRequest
	{
		/// <summary>
		/// The order ID from the platforms IAP API.
		/// </summary>
		public string OrderID{get;set;}

		/// <summary>
		/// The OptionID that will be executed when the order is finished (currency is added typically).
		/// </summary>
		public int OptionID{get;set;}

		/// <summary>
		/// The serializable data from the platform (such as receipt data, stores, etc). The order ID is required for this data object.
		/// </summary>
		public string Data{get;set;}
		
		/// <summary>
		/// The time of when the order completed.
		/// </summary>
		public DateTime? Timestamp {get;set;}
	}

	/// <summary>
	/// TransactionID stays -1 and CurrencyType stays NONE when the reply does not fill them.
	/// </summary>
	public class TransactionResult
	{
		public long TransactionID = -1;

		public EndGamesAPI.CurrencyType CurrencyType = EndGamesAPI.CurrencyType.NONE;

		public int ResultCode;

		public double IgcAmount;
		
		public double PcAmount;

		/// <summary>
		/// 'New' unlocks.
		/// </summary>
		public Dictionary<string, int> Unlocks;

		/// <summary>
		/// 'Repeated' unlocks.
		/// </summary>
		public Dictionary<string, int> Unlocked;
		
	}

	/// <summary>
	/// DTO class representing a user option (or user achievement) update. The server determines when these updates on client so that we only need to transfer changed values to the client.
	/// </summary>
	public class UserOptionUpdate
	{
		/// <summary>
		/// The updated user option record.
		/// </summary>
		public UserOption UserOption;

		/// <summary>
		/// The change in count.
		/// </summary>
		public int CountDelta;

		/// <summary>
		/// If true then the progress was updated (UserOption.Progress).
		/// </summary>
		public bool ProgressChanged;

		/// <summary>
		/// If true then the lock state was changed (UserOption.Unlocked).
		/// </summary>
		public bool UnlockChanged;
	}

	/// <summary>
	/// DTO class representing a list of user option updates.
	/// </summary>
	public class UserOptionUpdateList
	{
		/// <summary>
		/// The actual list of updates
		/// </summary>
		public List<UserOptionUpdate> Updates;
	}

	/// <summary>
	/// DTO class for the user achievement/option, maps each user option/achievement from UserOptionAPI/GetUserOptions.
	/// </summary>
	[Serializable]
	public class UserOption
	{
		/// <summary>
		/// The unique ID of the option. Note that all options are parsed from the option record each time the client gets them.
		/// </summary>
		public int OptionID = -1;

		/// <summary>
		/// The datetime this option was unlocked, set on Unlock on server. MinValue if never unlocked.
		/// </summary>
		public DateTime DateObtained = DateTime.MinValue;

		/// <summary>
		/// The parent unlock ID. If this option has a parent, then this property will be the OptionID of the parent.
		/// </summary>
		public int ParentOptionID;

		// The progress towards an unlock, or a negative number where some state is changed.
		public float Progress;

		/// <summary>
		/// If true then the option is unlocked.
		/// </summary>
		public bool Unlocked;

		/// <summary>
		/// The count, or repeat count. Typically used for an "enhancement" option where the count of repeats determine the power of the enhancement (5/5 would be +25% damage vs structures).
		/// </summary>
		public int Count;

		/// <summary>
		/// Any user data attached to this user option.
		/// </summary>
		public string Data;

		/// <summary>
		/// A reference to the parent option (when loaded by OptionAPIUtilities) of the same user type.
		/// </summary>
		[JsonIgnore]
		public UserOption Parent;

		/// <summary>
		/// A reference to the child user options of this option (when loaded by OptionAPIUtilities) of the same user type.
		/// </summary>
		[JsonIgnore]
		public Dictionary<int, UserOption> Children;

		/// <summary>
		/// If true then this option is dirty, and should be sent onto the server.
		/// </summary>
		[JsonIgnore]
		public bool Dirty;

		/// <summary>
		/// The progress value that is set when it should be completed - exceeded max required progress.
		/// </summary>
		public static float s_ProgressCompleted = -1f;
		
		/// <summary>
		/// The progress value for purchased is set on server when the option is completed via IAP.
		/// </summary>
		public static float s_ProgressPurchased = -2f;

		/// <summary>
		/// The progress value for scenario completed is set when a player has unlocked this option by winning a scenario.
		/// </summary>
		public static float s_ProgressScenarioCompleted = -3f;
		
		/// <summary>
		/// The progress value for when an option is used.
		/// </summary>
		public static float s_ProgressUsed = -4f;

		public UserOption()
		{
		}

		/// <summary>
		/// Creates a new instance of a user option with the ID defined.
		/// </summary>
		/// <param name="optionID">The OptionID to set on this instance.</param>
		public UserOption(int optionID)
		{
			this.OptionID = optionID;
		}

		/// <summary>
		/// Clones an instance (without child or parent elements).
		/// </summary>
		/// <param name="clone">The user option to being cloned.</param>
		public UserOption(UserOption clone)
		{
			this.OptionID = clone.OptionID;
			this.ParentOptionID = clone.ParentOptionID;
			this.Progress = clone.Progress;
			this.Unlocked = clone.Unlocked;
			this.Count = clone.Count;
			this.DateObtained = clone.DateObtained;
		}

		/// <summary>
		/// Gets the child user option (or user achievement) by the child OptionID (as specified in OptionAPI/GetOptionList).
		/// </summary>
		/// <param name="optionID">The child OptionID.</param>
		/// <returns>The UserOption ref.</returns>
		public UserOption GetChild( int optionID )
		{
			if( this.Children == null || !this.Children.ContainsKey( optionID ) ) {
				return null;
			}

			return this.Children[optionID];
		}

		public override string ToString()
		{
			return "UserOption: [" + this.OptionID + "] ,p:" + this.Progress + ",u:" + this.Unlocked + ",c:" + this.Count + ",d:" + this.Dirty + ",dt:" + this.DateObtained;
		}


		/// <summary>
		/// Deserializes the user data field into a generic type (typically a class defined in the game that knows what this data represents, otherwise this method is not useful).
		/// </summary>
		/// <typeparam name="T">The type of class to deserialize; the class must be mappable by json fx.</typeparam>
		/// <returns>The deserialized type.</returns>
		public T DeserializeData<T>()
		{
			// A null or empty Data gives default(T), which is null for class types, so callers
			// must check the result.
			if( !string.IsNullOrEmpty( this.Data ) ) {
				return JsonWrapper.Deserialize<T>( this.Data );
			}
			return default( T );
		}
	}

	/// <summary>
	/// DTO for user mastery data.
	/// </summary>
	[Serializable]
	public class UserMastery
	{
		/// <summary>
		/// The optionid of the mastery.
		/// </summary>
		public int OptionID = -1;

		/// <summary>
		/// The amount of xp earner for this mastery.
		/// </summary>
		public int XP;
	}
	#endregion

	#region User Appointments API
	[Serializable]
	public class UserAppointment {
		/// <summary>
		/// ID of the appointment
		/// </summary>
		public int AppointmentID {get;set;}
		/// <summary>
		/// ID of the user appoinment
		/// </summary>
		public long UserAppointmentID {get;set;}
		/// <summary>
		/// ID of the Option connected to the appointment
		/// </summary>
		public int OptionID {get;set;}
		/// <summary>
		/// Finish time for the appointment that is constant
		/// </summary>
		public DateTime FinishTime {get;set;}

		/// <summary>
		/// Length of the appointment in minutes
		/// </summary>
		public int Length {get;set;} 

		/// <summary>
		/// ID of any extra option added to the appointment
		/// </summary>
		public int ExtraOptionID {get;set;}

		/// <summary>
		/// Current time remaining on the appointment
		/// </summary>
		public float FinishDuration {get;set;}
		
	}
	#endregion

	#region Recent Requests API
	/// <summary>
	/// The UserRecentRequests is sent down from the login command and contains a set of cooldown
	/// timers so the client doesn't continuely send requests. We return a uint for the total number 
	/// of seconds to wait. The Dictionary key should be an md5 hash to make it more difficult to hacks.
	/// Since this is sent down as a hash map we cannot use a 'user_requests' key but will just parse
	/// the hash map in the login call. So the login call will respond with this:
	/// user-info :{ . . . }, user_options:{. . . .}, requests: {"NewFriendRequest":UNIXTimeStamp+ExpireAddSecs . . . }
	/// Why use md5? When a non admin views a users profile they shouldn't be able to see the 
	/// query parameters that would have been sent down which included the cooldown key. 
	/// But this is not secure from hacks.
	/// A better solution would be to add this to the AES security of the form data values.
	/// </summary>
	[Serializable]
	public class UserRecentRequests : Dictionary<string, string[]>
	{
	}

	[Serializable]
	public class UserStreamLockouts : List<int>
	{
	}

	[Serializable]
	public class UserDiscipline
	{
	 	/// <summary>
	 	/// The numbers are fixed because DisciplineAction carries them as raw bytes.
	 	/// </summary>
	 	public enum Action
		{
	        HARD_BANNED = 1,
	        SOFT_BANNED = 2,
	        MUTED = 3,
	        CHEATER = 4
		};

	    /// <summary>
	    /// Holds one of the Action values, 1 to 4, as a byte. Cast before comparing with the enum.
	    /// </summary>
	    public byte DisciplineAction { get; set; }
	    public DateTime DisciplineEndDate { get; set; }
	    public string DisciplineMessage { get; set; }
	}
	#endregion

	#region Offline Action API
	/// <summary>
	/// An offline action result, with options and a transaction as well as IGC, XP and a match
	/// token.
	/// </summary>
	public class OfflineActionResponse : UserOptionsTransactionResponse
	{
		/// <summary>
		/// The amount of Igc gained from the offline action.
		/// </summary>
		public double Igc;

		/// <summary>
		/// The generated token to be sent with SaveMatch if the offline action is playing an AI match.
		/// </summary>
		public string MatchToken;
		
		/// <summary>
		/// The amount of Xp gained from the offline action.
		/// </summary>
		public int XP;
	}
	#endregion

	#region Friend API
	/// <summary>
	/// DTO class representing the response from the GetFriendRecords method.
	/// </summary>
	public class FriendList : DrameLorResponse
	{
		/// <summary>
		/// The list of friends, could be empty or null.
		/// </summary>
		public List<FriendRecord> FriendInfo;
	}

	/// <summary>
	/// DTO class representing the metadata around a single friend that will be returned from the GetFriendRecords method.
	/// </summary>
	[Serializable]
	public class FriendRecord
	{
		/// <summary>
		/// The EndAccount ID for the friend.
		/// </summary>
		public long EndAccountID = -1;
		
		public string PlatformUserID;
		public string PlatformUserID2;
		public string Handle;
		public string FirstName;
		public string LastName;
		public string ImageUrl;
		public short Lvl;
		
		/// <summary>
		/// If true then the friend is also playing the game. Otherwise they are just tied in via the platform and could be a different game.
		/// </summary>
		public bool IsAppUser;

		/// <summary>
		/// If true then the friend is both a friend and a neighbor.
		/// </summary>
		public bool IsFriend = true;

		/// <summary>
		/// The neighbor status of the friend. If they are both friend and neighbor, both flags would be true. If the person is not a friend, IsFriend would be false and IsNeighbor would be true.
		/// </summary>
		public bool IsNeighbor;

		/// <summary>
		/// The locale of the user.
		/// </summary>
		public string Locale;

		[JsonIgnore]
		public bool IsNeighborOnly
		{
			get
			{
				return (!this.IsFriend && this.IsNeighbor) || (!this.IsFriend && !this.IsNeighbor);
			}
		}
	}
	#endregion

	public class Currency
	{
		//The ISO4217 3 character code.
		public string Code {get;set;}

		//The symbol to use.
		public string Symbol {get;set;}

		//The number of decimals that are part of this currency.
		public byte MinorUnit {get;set;}

		//The format to use, typically isn't used.
		public string Format {get;set;}
	}

	public class SubscriptionData
	{
		public DateTime Expires = DateTime.UtcNow; //UTC DateTime, this sets a default in case the forge doesn't write it out.
		public int Months;

		/// <summary>
		/// An empty or null string gives null, unless newIfEmpty is set. Then a new instance is
		/// returned with Months 0 and Expires set to the moment it was made.
		/// </summary>
		public static SubscriptionData Deserialize( string data, bool newIfEmpty = false )
		{
			if( string.IsNullOrEmpty( data ) ) {
				return newIfEmpty ? new SubscriptionData() : null;
			}
			return JsonWrapper.Deserialize<SubscriptionData>( data );
		}

		public string Serialize()
		{
			return JsonWrapper.Serialize( this );
		}
	}

	#region Stage API
	public class StageCompleteResponse : DrameLorResponse
	{
		/// <summary>
		/// True if the user had already completed the constructor and received rewards.
		/// </summary>
		public bool AlreadyComplete {get;set;}

		/// <summary>
		/// The total time of the scenario (Info), appended to start time of the scenario on client to calc delta.
		/// </summary>
		public int ThisTime {get;set;}

		/// <summary>
		/// The best time, if the user beat it.
		/// </summary>
		public int BestTime {get;set;}

		/// <summary>
		/// The xp reward for completing it in a record time (the one thats sent).
		/// </summary>
		public int XpReward {get;set;}

		/// <summary>
		/// The IGC reward for completing a record time (the one thats sent).
		/// </summary>
		public int IgcReward {get;set;}

		/// <summary>
		/// The updated stage data.
		/// </summary>
		public string UpdatedData {get;set;}

		public int[] ExtraRewards {get;set;}
		
		public int ExtraIgc {get;set;}
	}

	public class StageContinueResponse : DrameLorResponse
	{
	}
	
	public class StageChestResponse : DrameLorResponse
	{
		/// <summary>
		/// If true, then the chest was already open and there is nothing.
		/// </summary>
		public bool AlreadyOpened {get;set;}

		/// <summary>
		/// The options in the chest from the server, send to the client
		/// </summary>
		public int[] RewardOptionIDs {get;set;}
	}

	public class StageRewardCheckResponse : DrameLorResponse
	{
		/// <summary>
		/// List of the rewards in the chest if queried
		/// </summary>
		public int[] RewardOptionIDs { get; set;}
	}

	public class AwakenOptionResponse : DrameLorResponse
	{
		/// <summary>
		/// The option IDs in the difference between the awaken option and those in the final
		/// product
		/// </summary>
		public int OptionIDAwoken { get; set;}
	}

	#endregion

	public class WeaponExtraData : DrameLorResponse
	{
		/// <summary>
		/// The date the weapon resting progression was last used
		/// </summary>
		public DateTime AdventureLastUsed {get;set;}
		/// <summary>
		/// The finished date of the weapons resting progression
		/// </summary>
		public DateTime AdventureRestingFinished {get;set;}
	}

	public class ShipExtraData : DrameLorResponse
	{
		/// <summary>
		/// The date rhe ship resting progression was last used
		/// </summary>
		public DateTime AdventureLastUsed {get;set;}
		/// <summary>
		/// The finished date of the ships resting progression
		/// </summary>
		public DateTime AdventureRestingFinished {get;set;}
	}

	#region Forge API
	public class GetForgeLoadoutResponse : DrameLorResponse
	{
		public int OptionID {get;set;}
		public string Loadout {get;set;}
	}

	public class ForgeOptionResponse : DrameLorResponse
	{
		public int OptionID{get;set;}

		public int NewCount{get;set;}
	}

	/// <summary>
	/// One loadout string per OptionID, as returned with the account when ForgeLoadouts is
	/// requested.
	/// </summary>
	public class UserForgeLoadout
	{
		public int OptionID {get;set;}
		public string Loadout{get;set;}
	}
	#endregion

	#region Combine Tier
		
	public class CombineTierRequest
	{
		public int CombineTierOptionID{get;set;}

		public int ParentOptionID{get;set;}
	}

	/// <summary>
	/// Result is a string, either new or repeated, and ResultOptionID is the option produced.
	/// </summary>
	public class CombineTierResponse : UserOptionsResponse
	{
		/// <summary>
		/// Can be new or repeated.
		/// </summary>
		public string Result{get;set;}

		public int ResultOptionID{get;set;}
	}
	#endregion

	#region Battle API

	public class VorpSessionStartResponse : DrameLorResponse{

	    /// <summary>
	    /// The id for the current session
	    /// </summary>
	    public long SessionID;

	}

	public class VorpMatchStartResponse : DrameLorResponse
	{
		/// <summary>
		/// The returned match id generated by the API 
		/// </summary>
		public long MatchID {get;set;}
	}
	#endregion

	public class PlayerReportData
	{
		public long? ReportedEndAccountID {get;set;}
		public long? MatchID {get;set;}
		public long? SessionID {get;set;}
		
		public byte Type {get;set;}
		public short? Subtype {get;set;}

		public string Message {get;set;}
	}

	#region Dragon Shop Details Model
	public class DragonShopDetailsModel : DrameLorResponse
	{
		public DragonShopDetail[] Details{get;set;}
	}

	/// <summary>
	/// All in one information DTO about a specific dragon option.
	/// </summary>
	public class DragonShopDetail
	{
		/// <summary>
		/// The option ID of the dragon this relates to
		/// </summary>
		public int OptionID {get;set;}
		/// <summary>
		/// The amount that a dragon has from 1-5 that is rendered as a star rating
		/// </summary>
		public byte StatAttack {get;set;}
		public byte StatDefense {get;set;}
		public byte StatSkills {get;set;}
		public byte StatDifficulty {get;set;}
		public byte StatHealth {get;set;}
		
		/// <summary>
		/// The long form and short form of content related to this specific dragon
		/// </summary>
		public string Lore {get;set;}
		public string ShortLore {get;set;}
		public string Tips {get;set;}
		public string Role {get;set;}
		
		/// <summary>
		/// If the dragons name has a title to it this is the title (ex Vorgath the *Fiery*)
		/// </summary>
		public string NamePart {get;set;}

		/// <summary>
		/// Array of sub details most commonly used for the abilities but is a generic object
		/// </summary>
		public DragonShopSubDetail[] SubDetails {get;set;}
	}

	/// <summary>
	/// A class designed to hold as much (or simple depending from your point of view) information about a 
	/// sub detail. The sub details will vary slightly per detail type but provide all the needed information
	/// that isn't held within the option information for con
	/// </summary>
	public class DragonShopSubDetail
	{
		/// <summary>
		/// The name of the option that the options image is associated with
		/// </summary>
		public string Name {get;set;}
		/// <summary>
		/// The asset path for the image for this specific option
		/// </summary>
		public string ImageUrl {get;set;}
		/// <summary>
		/// The description for the dragon (different from the main description in the option itself)
		/// </summary>
		public string Description {get;set;}
		/// <summary>
		/// The short description for an option (options that do not have a short description it can be 
		/// retrieved by checking the length of the regular description (in which case a manual ellipsis string
		/// should be applied separately)
		/// </summary>
		public string ShortDescription {get;set;}
	}
	#endregion

	#region Match and Player Stats API	
	public class PlayerStatsResponse : DrameLorResponse
	{
		public PlayerStats Stats {get;set;}
	}

	public class PlayerStats
	{

		/// <summary>
		/// ID of the account these stats are for
		/// </summary>
		public long EndAccountID {get;set;}
		/// <summary>
		/// The total number of kills the player has against other players
		/// </summary>
		public int KillsPlayer {get;set;}
		/// <summary>
		/// The total number of deaths the player has had against other players
		/// </summary>
		public int DeathsPlayer {get;set;}
		/// <summary>
		/// The total number of assists the player has for other players deaths
		/// </summary>
		public int AssistsPlayer {get;set;}

		/// <summary>
		/// The total number of kills against NPCs
		/// </summary>
		public int KillsAI {get;set;}
		/// <summary>
		/// The total number of deaths by NPCs
		/// </summary>
		public int DeathsAI {get;set;}
		/// <summary>
		/// The total number of assists on NPC kills
		/// </summary>
		public int AssistsAI {get;set;}

		/// <summary>
		/// The total number of kills against towers and nexus
		/// </summary>
		public int KillsStructures {get;set;}
		/// <summary>
		/// The total number of deaths by towers and nexus
		/// </summary>
		public int DeathsStructures {get;set;}
		/// <summary>
		/// The total number of assists on NPC kills
		/// </summary>
		public int AssistsStructures {get;set;}


		/// <summary>
		/// Total combined deaths
		/// </summary>
		public int DeathsTotal {get;set;}

		/// <summary>
		/// Total number of matches for which current players has played for
		/// </summary>
		public int Matches {get;set;}

		/// <summary>
		/// The total number of games the player has won across all played matches
		/// </summary>
		public int Wins {get;set;}

		/// <summary>
		/// The total number of games the player has left prior to match completion
		/// </summary>
		public int Leaves {get;set;}

		/// <summary>
		/// The total deaths divided by the total kills players made in an averaged statistic
		/// </summary>
		public decimal KdRatio {get;set;}

		/// <summary>
		/// The total player wins divided by the number of matches the player has made averaged and
		/// presented as a floating point 
		/// </summary>
		public decimal WinRatio {get;set;}

		/// <summary>
		/// The total score accumulated across matches
		/// </summary>
		public int TotalScore {get;set;}

		/// <summary>
		/// The average score accouonted across matches calculated by playher totalscore/matches
		/// </summary>
		public int AvgScore {get;set;}

		public short AfkScore {get;set;}
	}
	#endregion
		
	#region Player Match API
	/// <summary>
	/// Holds a player matches api response
	/// </summary>
	public class PlayerMatchesResponse : DrameLorResponse
	{
		public PlayerMatch[] Matches{ get; set; }
	}
	#endregion

	#region Match API
	/// <summary>
	/// A response that contains match data including player listings and the MVP
	/// </summary>
	public class MatchResponse : DrameLorResponse
	{
		public Match Match;
		public MatchPlayer[] Team0;
		public MatchPlayer[] Team1;
		public long MvpID;
	}

	/// <summary>
	/// The team sizes default to 5 when the reply leaves them out.
	/// </summary>
	public class Match
	{
		public long MatchID;
		public DateTime TimeEnded;
		public double MatchLength;
		public string GameType = "PVP";
		public short WinningTeam;
		public bool Conceded;
		public short MapID;
	    public short Team0Players = 5; //default to esports
	    public short Team1Players = 5;
	}

	/// <summary>
	/// A class designed to hold the essential detail of a players match
	/// </summary>
	public class PlayerMatch : Match
	{
		public short Team;
		public int KillsPlayer;
		public int DeathsTotal;
		public short Score;

		public double IgcReward;
		public int RewardOptionID= 127;
	}

	/// <summary>
	/// A class that encompasses the details of a player in a match as well as the data related to their
	/// performance in the match
	/// </summary>
	public class MatchPlayer
	{
	    public string Handle = string.Empty;
	    public string ImageUrl = string.Empty;
	    public short Rating = 1200;
	    public short Lvl = 1;

		/// <summary>
		/// This players in match ranking, 1-5 based on where they sit in the comparison cascade of other players
		/// </summary>
		public int MatchRank;

		/// <summary>
		/// The total kills this player has
		/// </summary>
		public int KillsPlayer;

		/// <summary>
		/// The total structures this player has destroyed
		/// </summary>
		public int KillsStructures;

		/// <summary>
		/// The total amount of times this player has died
		/// </summary>
		public int DeathsTotal;
		
		/// <summary>
		/// The score this player achieved in the match
		/// </summary>
		public short Score;
		
		public int ShipOptionID;
		
		public int WeaponOptionID;

		public byte ShipMasteryLevel;
		
		public byte WeaponMasteryLevel;

		public short Afk = 1;
	}
	#endregion

	#region Player Achievements API

	public class PlayerAchievementsResponse : DrameLorResponse
	{
		public List<Achievement> Achievements {get;set;}
		/// <summary>
		/// Counts unlocked entries. Achievements must not be null.
		/// </summary>
		public int TotalUnlocked
		{
			get
			{
				int count = 0;
				foreach (Achievement a in this.Achievements) {
					if (a.IsUnlocked) {
						count++;
					}
				}
		
				return count;
			}
		}
		/// <summary>
		/// Adds IgcReward over all achievements, locked or not. For example, rewards 5 and 10 with
		/// only the first unlocked give 15.
		/// </summary>
		public float TotalIgc
		{
			get
			{
				float sum = 0.0f;
				foreach (Achievement a in this.Achievements) {
					sum = sum + a.IgcReward;
				}
				return sum;
			}
		}
		/// <summary>
		/// Adds IgcReward only for unlocked achievements. In the example above that gives 5.
		/// </summary>
		public float TotalBangRewarded
		{
			get
			{
				float sum = 0.0f;
				foreach (Achievement a in this.Achievements) {
					if (a.IsUnlocked) {
						sum = sum + a.IgcReward;
					}
				}
				return sum;
			}
		}
	}

	public class Achievement
	{
		public int OptionID {get;set;}
		public bool IsRepeatable {get;set;}
		public int AchievementAmount{get;set;}
		public float IgcReward {get;set;}
		public DateTime? DateObtained {get;set;}
		public int Progress{get;set;}

		public int Unlocks {get;set;}
		/// <summary>
		/// Unlocked when Progress is -1, the same value as UserOption.s_ProgressCompleted. It is
		/// also unlocked when a positive AchievementAmount has been reached, or after any unlock.
		/// For example, amount 10 with progress 10 is unlocked. Amount 0 with progress 5 is not,
		/// unless Unlocks is above 0.
		/// </summary>
		public bool IsUnlocked
		{
			get
			{
				return ((Progress == -1) || (AchievementAmount > 0 && Progress >= AchievementAmount)) || Unlocks > 0;
			}
		}
	}
	#endregion

	#region Leaderboard API

	/// <summary>
	/// A response that contains sets of data per leader
	/// </summary>
	public class LeaderboardResponse : DrameLorResponse
	{
		public Leader[] Leaders {get;set;}
	}

	/// <summary>
	/// A class designed to hold all relevant leaderboard info
	/// </summary>
	public class Leader
	{
		/// <summary>
		/// The rank of this player within the leaderboards
		/// </summary>
		public long Rank;

		/// <summary>
		/// The name of the player
		/// </summary>
		public string Handle = string.Empty;

		public int KillsPlayer;

		public int DeathsTotal;

		/// <summary>
		/// The total matches this player has played
		/// </summary>
		public int Matches;

		/// <summary>
		/// How many matches the player has won
		/// </summary>
		public int Wins;

		/// <summary>
		/// The kills and deaths of the top of the leaderboards
		/// </summary>
		public decimal KdRatio = 1;
		public decimal WinRatio = 1;
		
		/// <summary>
		/// The average score the player has adhered within their leaderboards
		/// </summary>
		public int AvgScore;

		/// <summary>
		/// The players multiplayer rating
		/// </summary>
		public short Rating = 1200;
	}

	#endregion

	#region Match and Player Stats API
	public class FreeRotationResponse : DrameLorResponse
	{
		public int[] ThisWeek {get;set;}
		public int[] LastWeek {get;set;}
	}
	#endregion

	#region Unity specific DTO classes

	/// <summary>
	/// Receives the decoded reply as object. DoCallback&lt;T&gt; passes a T, so the handler casts
	/// back to the type it asked for.
	/// </summary>
	public delegate void ResponseDelegate(object response);

	//Saves a match result to pull down later (XPv3)
	public class SaveMatch
	{
		public long MatchID;
		public int WinningTeam = -1;
		public int Length; //time passed in the match
		public bool Conceded;
		public List<SaveMatchPlayer> Players;
	}

	/// <summary>
	/// Fields left at -1 were never assigned. RatingDelta is filled by the server, not the client.
	/// </summary>
	public class SaveMatchPlayer
	{
		public long ID = -1;
		public string Handle;
		public short Team = -1;
		public int Ship = -1;
		public byte ShipMastery;
		public int Weapon = -1;
		public byte WeaponMastery;
		public short Rank = 1;
		public short Rating;
		public short RatingDelta; //assigned on server, added to the match player record
		public byte Lvl = 1;
		public int Score;
		public short Afk;
		public bool IsBot;
		public short Speedhacks;
		public short AvgLatency;
		public float Igc;
		public int Xp;
		public MetricsManager.MetricsData Metrics;
	}
	#endregion
}
