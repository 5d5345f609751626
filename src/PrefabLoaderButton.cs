/*
 * When pressed, asks the main menu to show a set menu and may broadcast a custom message; it can
 * first dismiss a panel.
 */
using UnityEngine;

public class PrefabLoaderButton : MonoBehaviour
{
    public MainMenuManager.Menu   m_MenuToLoadOnPress;
    public UIPanel                m_PanelToDismiss      = null;
    public PanelUtility           m_PanelToDismissUtil  = null;
    public string                 m_MessageToSendOnPress;
    public bool                   m_SendDisplayMenu     = true;

    void OnPress()
    {
        if(m_SendDisplayMenu)
        {
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m_MenuToLoadOnPress);
        }
        ProcessOnPressed();
    }
    
    /// <summary>
    /// The panel utility is used only when m_PanelToDismiss is also set; the utility alone is
    /// ignored.
    /// </summary>
    void OnDismissSelf()
    {
        if(m_PanelToDismiss != null)
        {
            if (m_PanelToDismissUtil != null)
            {
                m_PanelToDismissUtil.DismissIfVisible();
            }
            else
            {
                m_PanelToDismiss.Dismiss();
            }
        }
        if(m_SendDisplayMenu)
        {
            Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref m_MenuToLoadOnPress);
        }
        ProcessOnPressed();
    }

    void ProcessOnPressed()
    {
        // A null or empty message name sends nothing.
        if(!string.IsNullOrEmpty(m_MessageToSendOnPress))
        {
            Messenger.BroadcastToAllListeners(m_MessageToSendOnPress);
        }
    }
}
