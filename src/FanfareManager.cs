using UnityEngine;

/// <summary>
/// Keeps the fanfare (celebration) that the menu plays when the player next gets there, after a
/// tutorial or a match that earned one. A newer one replaces an older one.
/// </summary>
public class FanfareManager : MonoBehaviour
{
	private static string s_PendingFanfare = string.Empty;

	public static void SetPendingFanfare(string fanfare)
	{
		s_PendingFanfare = fanfare ?? string.Empty;
	}
}
