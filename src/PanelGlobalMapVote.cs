/*
 * Shows the current global map and a countdown gauge for the map vote. It listens for events that
 * toggle its visibility and deliver vote information, and requests that information once after
 * enabling. Update advances its Timer every frame so the gauge follows.
 */
using ENDGames.Localization;
using UnityEngine;
using ENDGames;

public class PanelGlobalMapVote : PanelUtility
{
    public SpriteText m_CurrentMapName;
    public UIGaugeTime m_TimeRemaining;
    protected Timer m_TimeRemainingTimer;
    
    /// <summary>
    /// The gauge gets a zero-length Timer so Update has something to advance before any vote
    /// information arrives.
    /// </summary>
    public override void Awake()
    {
        base.Awake();
        if (null != m_TimeRemaining)
        {
            m_TimeRemainingTimer = new Timer(0f, true);
            m_TimeRemaining.SetTimer(m_TimeRemainingTimer);
        }
    }
    
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(gameObject, "GlobalMapVoteEnabled", OnGlobalMapVoteEnabled);
        Messenger<int, int[], int[], float>.AddListener(gameObject,
                                                        "GlobalMapVoteInformation",
                                                        OnGlobalMapVoteInformation);

        // A zero-delay Invoke sends the request on a later frame rather than inside OnEnable.
        Invoke("RequestUpdate", 0);
    }
    
    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(gameObject, "GlobalMapVoteEnabled", OnGlobalMapVoteEnabled);
        Messenger<int, int[], int[], float>.RemoveListener(gameObject,
                                                           "GlobalMapVoteInformation",
                                                           OnGlobalMapVoteInformation);
    }
    
    void Update()
    {
        if (m_TimeRemainingTimer != null)
        {
            m_TimeRemainingTimer.Update(Time.deltaTime);
            if (null != m_TimeRemaining)
                m_TimeRemaining.RefreshValueFromTimer();
        }
    }

    private void RequestUpdate()
    {
        Messenger.BroadcastToAllListeners("RequestGlobalMapVoteInfo");
    }
    
    /// <summary>
    /// The panel acts only when the requested visibility differs from m_IsVisible, so repeated
    /// events do not restart transitions.
    /// </summary>
    private void OnGlobalMapVoteEnabled(ref bool enabled)
    {
        if (m_IsVisible != enabled)
        {
            if (enabled)
                BringIn();
            else
                Dismiss();
        }
    }
    
    /// <summary>
    /// Runs only for a map the option lookup finds. The name is written only when it changed. A new
    /// Timer starting from timeRemaining replaces the old one, so the gauge counts down from the
    /// broadcast value.
    /// </summary>
    private void OnGlobalMapVoteInformation(ref int currentMap, ref int[] mapsToVoteOn, ref int[] currentVotes, ref float timeRemaining)
    {
        QuavaVoAPIModels.Option mapOption;

        if (EndGamesAPIUtilities.GetOption(currentMap, out mapOption, ENDGames.Localization.Locale.xx))
        {
            if (null != m_CurrentMapName && m_CurrentMapName.Text != mapOption.Name)
                m_CurrentMapName.Text = mapOption.Name;

            if (null != m_TimeRemaining)
            {
                m_TimeRemainingTimer = new Timer(timeRemaining, false);
                m_TimeRemaining.SetTimer(m_TimeRemainingTimer);
                m_TimeRemaining.RefreshValueFromTimer();
            }
        }
    }
}
