/*
 * Each frame, toggles fullscreen when the bound key goes down, optionally ignoring the key while
 * chat input is being typed.
 */
using UnityEngine;

public class ToggleFullscreen : MonoBehaviour 
{
    public string m_ToggleFullscreenAxisName = "Toggle Fullscreen";
    public bool m_WorksWhileChatting = true;
    
    private void Update()
    {
        // don't do anything if still typing, just exit
        if ( !m_WorksWhileChatting )
        {
            bool isTypingChat = false;
            // Listeners fill the ref flag; if none answers, it stays false and the toggle
            // proceeds.
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref isTypingChat);

            if ( isTypingChat )
            {
                return;
            }
        }

        if ( InputAdapter.GetKeyDown(Constants.KeyBindID.KeyToggleFullScreen) )
        {
            GlobalSettings.ToggleFullScreenInGame();
        }
    }
}
