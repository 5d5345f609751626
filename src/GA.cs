// Stand-in for GameAnalytics' GA entry class (the old GA Unity SDK); it lives beside GA_Business, which it hands
// out. Events go to GA_Queue, which records them and sends nothing.
using UnityEngine;

public class GA
{
	public static GA_Settings SettingsGA = new GA_Settings();

	public static class API
	{
		public static GA_Design Design = new GA_Design();
		public static GA_Business Business = new GA_Business();
	}

	public static void LogWarning(string message)
	{
		Debug.LogWarning(message);
	}
}
