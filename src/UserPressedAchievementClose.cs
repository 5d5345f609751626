/*
 * When pressed, broadcasts a request to close the achievement display.
 */
using UnityEngine;

public class UserPressedAchievementClose : MonoBehaviour 
{
	public void OnPress()
	{
		Messenger.BroadcastToAllListeners("CloseAchievement");
	}
}
