using UnityEngine;

/// <summary>
/// Level loading that others can see: while a level is loading, objects being torn down (effects,
/// popups, tutorial listeners) know not to spawn or announce anything. A loader running its own
/// asynchronous load sets isLoadingLevel itself around it.
/// </summary>
public static class LoadLevelUtility
{
	private static bool s_IsLoading = false;
	// The frame whose end unloads the scene for a LoadLevel call.
	private static int s_LoadFrame = -1;

	public static bool isLoadingLevel
	{
		get { return s_IsLoading || s_LoadFrame == Time.frameCount || Application.isLoadingLevel; }
		set { s_IsLoading = value; }
	}

	public static void LoadLevel(string levelName)
	{
		s_LoadFrame = Time.frameCount;
		Application.LoadLevel(levelName);
	}
}
