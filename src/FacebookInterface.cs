using UnityEngine;

/// <summary>
/// The game's calls to Facebook, which the hosting page holds: they go to the page.
/// </summary>
public static class FacebookInterface
{
	/// <summary>
	/// Removes the game's authorization from the player's Facebook account.
	/// </summary>
	public static void Deauthorize()
	{
		Application.ExternalCall("FacebookDeauthorize");
	}
}
