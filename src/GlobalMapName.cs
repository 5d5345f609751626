/*
 * Shows the map name for the current mode on a SpriteText and toggles the attached label renderers
 * with it. Message handlers store either the global vote map name or the single-player map name,
 * each resolved through EndGamesAPIUtilities.GetOption, and then call UpdateText. UpdateText
 * decides visibility from tutorial, adventure and offline state. Listeners exist only while the
 * component is enabled.
 */
using UnityEngine;
using static QuavaVoAPIModels;
using QuavaVo.Localization;

public class GlobalMapName : MonoBehaviour
{
    public Renderer[] m_AttachedLabels;
    public SpriteText m_MapNameText;
    /// <summary>
    /// Set only by the GlobalMapVoteEnabled message; online, the name shows only while this is
    /// true.
    /// </summary>
    protected bool m_GlobalMapVoteEnabled;
    protected string m_SinglePlayerMapName = string.Empty;
    protected string m_GlobalMapName = string.Empty;

    /// <summary>
    /// Falls back to a SpriteText on the same object when none was assigned.
    /// </summary>
    void Awake()
    {
        if (m_MapNameText == null)
            m_MapNameText = GetComponent<SpriteText>();
    }

    void OnEnable()
    {
        Messenger<bool>.AddListener(gameObject, MsgKeys.GlobalMapVoteEnabled, OnGlobalMapVoteEnabled);
        Messenger<int, int[], int[], float>.AddListener(gameObject, MsgKeys.GlobalMapVoteInformation, OnGlobalMapVoteInformation);
        Messenger<int>.AddListener(gameObject, "SinglePlayerMapSelected", OnSinglePlayerMapSelected);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);

        // A zero-delay Invoke defers the broadcast until after OnEnable returns; on the first
        // enable, Start queues a second request too.
        Invoke("RequestUpdate", .0f);
    }

    void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GlobalMapVoteEnabled, OnGlobalMapVoteEnabled);
        Messenger<int, int[], int[], float>.RemoveListener(gameObject, MsgKeys.GlobalMapVoteInformation, OnGlobalMapVoteInformation);
        Messenger<int>.RemoveListener(gameObject, "SinglePlayerMapSelected", OnSinglePlayerMapSelected);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
    }

    void Start()
    {
        Invoke("RequestUpdate", .0f);
    }

    void RequestUpdate()
    {
        Messenger.BroadcastToAllListeners("RequestGlobalMapVoteInfo");
    }

    void OnGlobalMapVoteEnabled(ref bool enabled)
    {
        m_GlobalMapVoteEnabled = enabled;
        UpdateText();
    }

    void OnGlobalMapVoteInformation(ref int currentMap, ref int[] mapsToVoteOn, ref int[] currentVotes, ref float timeRemaining)
    {
        Option candidateMap;
        // The stored name changes only when GetOption succeeds; on failure the previous name and
        // display stay.
        if (EndGamesAPIUtilities.GetOption(currentMap, out candidateMap, Locale.xx))
        {
            m_GlobalMapName = candidateMap.Name;
            UpdateText();
        }
    }

    void OnSinglePlayerMapSelected(ref int mapSelected)
    {
        Option candidateMap;
        if (EndGamesAPIUtilities.GetOption(mapSelected, out candidateMap, Locale.xx))
        {
            m_SinglePlayerMapName = candidateMap.Name;
            UpdateText();
        }
    }

    void OnJoinedPreRoom(ref bool joined)
    {
		// The joined flag is ignored; offline, the single-player name is cleared, so the label
		// hides until a map is selected again.
		if(OfflineManager.IsOfflineMode())
		{
        	m_SinglePlayerMapName = string.Empty;
		}

        UpdateText();
    }

    void UpdateText()
    {
        bool showInTutorial = TutorialManager.IsTutorialActive();
        bool showInAdventure = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
        bool offlineMode = OfflineManager.IsOfflineMode();
        bool show = false;

        // Example: offline, outside tutorial and adventure, with an empty single-player name, show
        // stays false and the label hides; an active tutorial or adventure map always hides it.
        if (!showInTutorial && !showInAdventure)
            show = offlineMode ? !string.IsNullOrEmpty(m_SinglePlayerMapName) : m_GlobalMapVoteEnabled && !string.IsNullOrEmpty(m_GlobalMapName);

        ShowHide(show);

        if (show)
        {
            string mapName = offlineMode ? m_SinglePlayerMapName : m_GlobalMapName;

            // Assigns only on change, so an unchanged name is not rewritten.
            if (m_MapNameText != null && m_MapNameText.Text != mapName)
                m_MapNameText.Text = mapName;
        }
    }

    void ShowHide(bool show)
    {
        if (m_MapNameText != null)
            m_MapNameText.Hide(!show); // @NOTE: Hide( true ) makes it invisible
    
        if (m_AttachedLabels != null)
        {
           for(int i = 0; i < m_AttachedLabels.Length; ++i)
                m_AttachedLabels[i].enabled = show;       
        }
    }
}
