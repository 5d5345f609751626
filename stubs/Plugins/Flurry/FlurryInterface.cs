// Stand-in for the Flurry analytics SDK wrapper (FlurryInterface): a plain stand-in that starts
// no session and sends nothing.
using System.Collections.Generic;

public static class FlurryInterface
{
	public static void StartSession(string apiKey) { }

	public static void LogEvent(string name, Dictionary<string, string> values) { }
}
