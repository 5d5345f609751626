// Stands in for the game's web API server (the "game_api" service the client, the game server and the
// lobby call through EndGamesAPI). It answers the same paths in the JSON shapes QuavaVoAPIModels reads,
// from gamedata.json (game info, levels, options) and accounts kept in memory, and it honours the
// request protocol: the signed `auth` query, `agent`, `encoding=gzip` and `e=1` (AES-encrypted answers).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameApi
{
	/// <summary>An answer with success false: the client throws "error:error_description".</summary>
	public class ApiError : Exception
	{
		public int Code;
		public ApiError( int code, string description ) : base( description ) { Code = code; }
	}

	/// <summary>One call: its function, its query and form values (names in any case) and its agent.</summary>
	public class Request
	{
		public string Function;
		public string Agent;
		public Dictionary<string, string> Params = new Dictionary<string, string>( StringComparer.OrdinalIgnoreCase );

		public string Get( string name, string fallback = null )
		{
			string value;
			return Params.TryGetValue( name, out value ) ? value : fallback;
		}
		public int Int( string name, int fallback = 0 )
		{
			int value;
			return int.TryParse( Get( name ), out value ) ? value : fallback;
		}
		public long Long( string name, long fallback = 0 )
		{
			long value;
			return long.TryParse( Get( name ), out value ) ? value : fallback;
		}
		public bool Bool( string name )
		{
			string value = Get( name );
			return value != null && (value.Equals( "true", StringComparison.OrdinalIgnoreCase ) || value == "1");
		}
		public bool IsServer { get { return string.Equals( Agent, "Server", StringComparison.OrdinalIgnoreCase ); } }
	}

	public partial class Server : IDisposable
	{
		public const string DefaultUrl = "http://127.0.0.1:8080/game_api/";
		public string ApiKey = "YOUR_API_KEY";
		public string SecretKey = "YOUR_SECRET_KEY";
		public string Url;

		private HttpListener m_Listener;
		private readonly object m_Lock = new object();
		private static readonly JsonSerializerSettings s_Json = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.Utc };

		public Server( string url = DefaultUrl, string dataFile = null )
		{
			Url = url.EndsWith( "/" ) ? url : url + "/";
			LoadData( dataFile ?? Path.Combine( AppContext.BaseDirectory, "gamedata.json" ) );
			m_Handlers = Handlers();
		}

		public void Start()
		{
			m_Listener = new HttpListener();
			m_Listener.Prefixes.Add( Url );
			m_Listener.Start();
			Task.Run( Loop );
		}

		public void Dispose()
		{
			try { m_Listener?.Close(); } catch( Exception ) { }
		}

		private async Task Loop()
		{
			while( m_Listener.IsListening ) {
				HttpListenerContext ctx;
				try { ctx = await m_Listener.GetContextAsync(); }
				catch( Exception ) { return; }
				_ = Task.Run( () => Serve( ctx ) );
			}
		}

		private void Serve( HttpListenerContext ctx )
		{
			try {
				Request req = new Request();
				req.Function = ctx.Request.Url.AbsolutePath.Substring( new Uri( Url ).AbsolutePath.Length ).Trim( '/' ).ToLowerInvariant();
				string raw = ctx.Request.RawUrl;
				string query = raw.IndexOf( '?' ) >= 0 ? raw.Substring( raw.IndexOf( '?' ) ) : string.Empty;
				ParseForm( query.TrimStart( '?' ), req.Params );
				if( ctx.Request.HasEntityBody )
					ReadBody( ctx.Request, req.Params );
				req.Agent = req.Get( "agent" );
				Console.WriteLine( ctx.Request.HttpMethod + " " + req.Function + " (" + req.Agent + ")" );

				if( !CheckAuth( query ) ) {
					Send( ctx, 403, Fail( 403, "Bad auth" ), false, false );
					return;
				}
				JObject answer;
				try {
					Func<Request, JObject> handler;
					if( !m_Handlers.TryGetValue( req.Function, out handler ) )
						throw new ApiError( 404, "Unknown function " + req.Function );
					lock( m_Lock )
						answer = handler( req );
				}
				catch( ApiError err ) { answer = Fail( err.Code, err.Message ); }
				Send( ctx, 200, answer, req.Get( "e" ) == "1", req.Get( "encoding" ) == "gzip" );
			}
			catch( Exception ex ) {
				Console.WriteLine( "GameApi: " + ex );
				try { Send( ctx, 500, Fail( 1000, ex.Message ), false, false ); } catch( Exception ) { }
			}
		}

		/// <summary>
		/// The client signs ApiKey + the lowercased query up to "&amp;auth=" (agent included) with
		/// HMAC-MD5(SecretKey), then inserts the message length after the hash's 5th character.
		/// </summary>
		private bool CheckAuth( string query )
		{
			int at = query.LastIndexOf( "&auth=", StringComparison.Ordinal );
			if( at < 0 )
				return false;
			string[] auth = WebUtility.UrlDecode( query.Substring( at + 6 ) ).Split( ':' );
			if( auth.Length != 2 || auth[0] != ApiKey )
				return false;
			return string.Equals( auth[1], GetAuthKey( ApiKey + query.Substring( 0, at ).ToLower(), SecretKey ), StringComparison.OrdinalIgnoreCase );
		}

		public static string GetAuthKey( string message, string key )
		{
			using( HMACMD5 hmac = new HMACMD5( Encoding.UTF8.GetBytes( key ) ) ) {
				string hash = Convert.ToHexString( hmac.ComputeHash( Encoding.UTF8.GetBytes( message ) ) ).ToLowerInvariant();
				return hash.Length <= 5 ? hash : hash.Insert( 5, message.Length.ToString() );
			}
		}

		/// <summary>AES CBC PKCS7 with key UTF8(key); the text is base64(IV || cipher), as EndGamesAPI reads it.</summary>
		public static string Encrypt( string text, string key )
		{
			using( Aes aes = Aes.Create() ) {
				aes.Key = Encoding.UTF8.GetBytes( key );
				aes.GenerateIV();
				byte[] cipher = aes.EncryptCbc( Encoding.UTF8.GetBytes( text ), aes.IV, PaddingMode.PKCS7 );
				return Convert.ToBase64String( aes.IV.Concat( cipher ).ToArray() );
			}
		}

		public static string Decrypt( string text, string key )
		{
			byte[] all = Convert.FromBase64String( text );
			using( Aes aes = Aes.Create() ) {
				aes.Key = Encoding.UTF8.GetBytes( key );
				return Encoding.UTF8.GetString( aes.DecryptCbc( all.Skip( 16 ).ToArray(), all.Take( 16 ).ToArray(), PaddingMode.PKCS7 ) );
			}
		}

		/// <summary>Payloads the client encrypts whenever its mode is not NONE (UserOptions, oBatch): plain JSON passes as it is.</summary>
		private JToken ReadPayload( string text )
		{
			if( string.IsNullOrEmpty( text ) )
				return null;
			string trimmed = text.TrimStart();
			if( !trimmed.StartsWith( "[" ) && !trimmed.StartsWith( "{" ) )
				text = Decrypt( text, SecretKey );
			return JToken.Parse( text );
		}

		private void Send( HttpListenerContext ctx, int status, JObject answer, bool encrypt, bool gzip )
		{
			string text = JsonConvert.SerializeObject( answer, s_Json );
			if( encrypt ) {
				try { text = Encrypt( text, SecretKey ); }
				catch( CryptographicException ex ) {
					status = 500;
					text = JsonConvert.SerializeObject( Fail( 1000, "e=1 but the secret key is no AES key: " + ex.Message ) );
				}
			}
			byte[] bytes = Encoding.UTF8.GetBytes( text );
			if( gzip ) {
				using( MemoryStream ms = new MemoryStream() ) {
					using( GZipStream gz = new GZipStream( ms, CompressionLevel.Fastest, true ) )
						gz.Write( bytes, 0, bytes.Length );
					bytes = ms.ToArray();
				}
				ctx.Response.AddHeader( "Content-Encoding", "gzip" );
			}
			ctx.Response.StatusCode = status;
			ctx.Response.ContentType = encrypt ? "text/plain" : "application/json";
			ctx.Response.ContentLength64 = bytes.Length;
			ctx.Response.OutputStream.Write( bytes, 0, bytes.Length );
			ctx.Response.Close();
		}

		private static void ParseForm( string text, Dictionary<string, string> into )
		{
			foreach( string pair in text.Split( '&', StringSplitOptions.RemoveEmptyEntries ) ) {
				int eq = pair.IndexOf( '=' );
				string name = WebUtility.UrlDecode( eq < 0 ? pair : pair.Substring( 0, eq ) );
				into[name] = eq < 0 ? string.Empty : WebUtility.UrlDecode( pair.Substring( eq + 1 ) );
			}
		}

		/// <summary>A WWWForm body: url-encoded, or multipart/form-data with one field a part.</summary>
		private static void ReadBody( HttpListenerRequest request, Dictionary<string, string> into )
		{
			string body;
			using( StreamReader reader = new StreamReader( request.InputStream, Encoding.UTF8 ) )
				body = reader.ReadToEnd();
			string type = request.ContentType ?? string.Empty;
			int b = type.IndexOf( "boundary=", StringComparison.OrdinalIgnoreCase );
			if( b < 0 ) {
				ParseForm( body, into );
				return;
			}
			string boundary = "--" + type.Substring( b + 9 ).Trim( '"', ' ' );
			foreach( string part in body.Split( boundary ) ) {
				int head = part.IndexOf( "\r\n\r\n", StringComparison.Ordinal );
				int n = part.IndexOf( "name=\"", StringComparison.Ordinal );
				if( head < 0 || n < 0 || n > head )
					continue;
				string name = part.Substring( n + 6, part.IndexOf( '"', n + 6 ) - n - 6 );
				string value = part.Substring( head + 4 );
				into[name] = value.EndsWith( "\r\n" ) ? value.Substring( 0, value.Length - 2 ) : value;
			}
		}

		public static JObject Ok( object fields = null )
		{
			JObject answer = new JObject { ["success"] = true, ["error"] = 0, ["error_description"] = string.Empty };
			if( fields != null )
				answer.Merge( fields as JObject ?? JObject.FromObject( fields, JsonSerializer.Create( s_Json ) ) );
			return answer;
		}

		public static JObject Fail( int code, string description )
		{
			return new JObject { ["success"] = false, ["error"] = code, ["error_description"] = description };
		}
	}
}
