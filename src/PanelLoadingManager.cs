/*
 * Creates a loading panel on demand. The first "UpdateLoadingShip" or "ShowLoading" message
 * instantiates a prefab picked from the game state and forwards that same message to the new
 * instance's object. While an instance exists, these handlers do nothing more.
 */
using UnityEngine;

public class PanelLoadingManager : MonoBehaviour 
{
    public bool m_CurrentlyInGame = true;

    public PanelLoading m_MatchPanel;
    public PanelLoading m_AdventurePanel;
    public PanelLoading m_MainMenuPanel;

    protected PanelLoading m_PanelInstance;

    private void OnEnable()
    {
        Messenger<PanelLoading.Parameters>.AddListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
        Messenger.AddListener(gameObject, "ShowLoading", OnShowLoading);
    }

    private void OnDisable()
    {
        Messenger<PanelLoading.Parameters>.RemoveListener(gameObject, "UpdateLoadingShip", OnUpdateLoadingShip);
        Messenger.RemoveListener(gameObject, "ShowLoading", OnShowLoading);
    }

    /// <summary>
    /// Checked in order: m_CurrentlyInGame true gives m_MainMenuPanel; otherwise an empty adventure
    /// map name gives m_MatchPanel, and a set one gives m_AdventurePanel.
    /// </summary>
    private PanelLoading GetDesiredPanel()
    {
        if(m_CurrentlyInGame) return m_MainMenuPanel;
        if (string.IsNullOrEmpty(GlobalSettings.sAdventureMapName)) return m_MatchPanel;
        return m_AdventurePanel;
    }

    private void OnUpdateLoadingShip(ref PanelLoading.Parameters p)
    {
        // The panel destroys its own object on dismissal, and Unity compares destroyed objects
        // equal to null, so the next message builds a fresh panel.
        if (null == m_PanelInstance)
        {
            m_PanelInstance = InstantiatePanel(GetDesiredPanel());

            if (null != m_PanelInstance)
            {
                Messenger<PanelLoading.Parameters>.Broadcast(m_PanelInstance.gameObject, "UpdateLoadingShip", ref p);
            }
        }
    }

    private void OnShowLoading()
    {
        if (null == m_PanelInstance)
        {
            m_PanelInstance = InstantiatePanel(GetDesiredPanel());

            if (null != m_PanelInstance)
            {
                Messenger.Broadcast(m_PanelInstance.gameObject, "ShowLoading");
            }
        }
    }

    private PanelLoading InstantiatePanel(PanelLoading prefab)
    {
        if (null == prefab) return null;

        // instantiate load panel
        return Instantiate(prefab) as PanelLoading;
    }
}
