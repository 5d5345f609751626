// Stand-in for GameAnalytics' GA_Settings: the settings the game reads and sets.
public class GA_Settings
{
	public string CustomArea = string.Empty;
	public long ArchiveMaxFileSize = 2000;

	public void SetCustomArea(string customArea)
	{
		CustomArea = customArea;
	}
}
