using UnityEngine;

/// <summary>
/// Input positions on stereoscopic (side-by-side 3D) displays: each eye gets half the screen, so
/// a mouse or touch position must be mapped back to the full screen the UI cameras see. On a
/// normal display positions are returned unchanged.
/// </summary>
public static class RealDUtilities
{
	// True while the display shows side-by-side stereo. This build drives no 3D displays.
	private static bool s_SideBySide = false;

	public static Vector3 GetStereoscopicCameraMousePosition()
	{
		Vector3 position = Input.mousePosition;
		GetStereoscopicCameraScreenPosition(ref position);
		return position;
	}

	/// <summary>
	/// Maps a screen position in either eye's half to the full screen, in place.
	/// </summary>
	public static void GetStereoscopicCameraScreenPosition(ref Vector3 position)
	{
		if (!s_SideBySide || Screen.width <= 0)
		{
			return;
		}
		float halfWidth = Screen.width * 0.5f;
		position.x = (position.x % halfWidth) * 2f;
	}
}
