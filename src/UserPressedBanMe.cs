/*
 * When pressed, broadcasts the leaver-hide message with true.
 */
using UnityEngine;

public class UserPressedBanMe : MonoBehaviour 
{	
	public void OnPress()
	{
		bool didPress = true;
		Messenger<bool>.BroadcastToAllListeners("OnLeaverHide", ref didPress);
	}
}
