// Stands in for the game's web API server: `dotnet run --project stubs/GameApi [url] [-apikey K] [-secret S] [-data file]`
// listens at url (default http://127.0.0.1:8080/game_api/, EndGamesAPI's LOCAL environment) until stopped.
using System;
using System.Threading;

namespace GameApi
{
	public static class Program
	{
		public static void Main( string[] args )
		{
			string url = Server.DefaultUrl, apiKey = null, secret = null, data = null;
			for( int i = 0; i < args.Length; i++ ) {
				if( args[i] == "-apikey" && i + 1 < args.Length ) apiKey = args[++i];
				else if( args[i] == "-secret" && i + 1 < args.Length ) secret = args[++i];
				else if( args[i] == "-data" && i + 1 < args.Length ) data = args[++i];
				else url = args[i];
			}
			using( Server server = new Server( url, data ) ) {
				server.ApiKey = apiKey ?? server.ApiKey;
				server.SecretKey = secret ?? server.SecretKey;
				server.Start();
				Console.WriteLine( "GameApi listening at " + server.Url );
				ManualResetEvent stop = new ManualResetEvent( false );
				Console.CancelKeyPress += ( s, e ) => { e.Cancel = true; stop.Set(); };
				stop.WaitOne();
			}
		}
	}
}
