// Stand-in for GameAnalytics' GA_AdSupport: no ad network is present, so no ad is shown.
public class GA_AdSupport
{
	public enum GAEventType { Custom }
	public enum GAEventCat { Business }
	public enum GAAdNetwork { }

	public static void ShowAdStatic(GAEventType eventType, GAEventCat eventCat, string eventID)
	{
	}
}
