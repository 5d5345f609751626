/*
 * When pressed, asks main-menu listeners to display the options menu.
 */
using UnityEngine;

public class UserPressedOptions : MonoBehaviour 
{
	public void OnPress()
	{
        MainMenuManager.Menu currMenu = MainMenuManager.Menu.Options;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref currMenu);
	}
}
