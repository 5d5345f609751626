/*
 * Dismisses its panel when a tooltip ability is selected and brings it back when the full-screen
 * tooltip closes. It listens for these two Messenger events only while enabled.
 */
using UnityEngine;
using ENDGames;

public class PanelDetailsModeOverlay : MonoBehaviour
{
    public UIPanel m_MyPanel;

    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "ToolTipAbilitySelected", OnTooltipAbilitySelected);
        Messenger.AddListener(gameObject, "FullScreenToolTipClosed", OnFullScreenToolTipClosed);
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "ToolTipAbilitySelected", OnTooltipAbilitySelected);
        Messenger.RemoveListener(gameObject, "FullScreenToolTipClosed", OnFullScreenToolTipClosed);
    }

    private void OnTooltipAbilitySelected()
    {
        if (m_MyPanel != null)
            m_MyPanel.Dismiss();
    }

    private void OnFullScreenToolTipClosed()
    {
        if (m_MyPanel != null)
            m_MyPanel.BringIn();
    }
}
