/*
 * When pressed, broadcasts the leaver-hide message with false.
 */
using UnityEngine;

public class UserPressedDontBanMe : MonoBehaviour 
{	
	public void OnPress()
	{
		bool didNotPress = false;
		Messenger<bool>.BroadcastToAllListeners("OnLeaverHide", ref didNotPress);
	}
}
