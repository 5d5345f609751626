/*
 * Drives the matchmaking wait panel from lobby messages. Joining the queue shows it with the
 * default label, while cancelling, disconnecting outside offline mode or joining a room hides it.
 * Queue updates rebuild two elapsed-time gauges from the reported wait times and choose a label
 * from server availability and player counts. When launch is imminent, a countdown replaces the
 * wait gauge, and Update advances the main timer each frame between messages.
 */
using UnityEngine;
using System;




public class PanelSearchingForLobby : PanelUtility
{
    /// <summary>
    /// Seeds _IsActive, which SetActive compares against. If it differs from the panel's real
    /// starting visibility, the first SetActive call matching this value is skipped.
    /// </summary>
    public bool     _ActiveAtStart      = false;

    protected bool      _IsActive           = false;

    public UIGaugeTime  _gaugeTime          = null;
    public UIGaugeTime  _gaugeLastPlayer    = null;
    public SpriteText   _textGaugeTime      = null;
    public SpriteText   _textGaugeLastPlayer = null;
    public SpriteText   _textLabel          = null;
    public SpriteText   _textLabelShadow    = null;
    public UIButton     _closeButton        = null;

    protected SpriteText    _textTime         = null;

    /// <summary>
    /// Localization keys, translated whenever the label is set. _labelWaiting is formatted with the
    /// number of players still needed and the required total.
    /// </summary>
    public string _labelDefault = "UImainmenuassets_Searchingformatch";
    public string _labelNoServers = "UImainmenuassets_Currentlywaitingforgameserver";
    public string _labelSearching = "UImainmenuassets_Searchingforsimilarlyrankedplayers";
    public string _labelWaiting = "UImainmenuassets_Waitingformoreplayersforatotal";
    public string _labelStarting = "UImainmenuassets_HeadingtoBattle";

    /// <summary>
    /// Gauge texts captured in Start so a queue update can restore them after ClearTimerText blanks
    /// them.
    /// </summary>
    protected string        _defaultGaugeTimeText = string.Empty;
    protected string        _defaultGaugeLastPlayerText = string.Empty;
    protected Timer         _waitTimer          = null;
    protected Timer         _lastWaitTimer      = null;

    public override void OnEnable()
    {
        Messenger<bool>.AddListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.AddListener( gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
        Messenger.AddListener( gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger.AddListener( gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
        Messenger<NetworkLobbyBase.QueuedClientInfo>.AddListener( gameObject, MsgKeys.LobbyQueueUpdated, OnLobbyQueueUpdated);
        Messenger<bool,bool,float>.AddListener( gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

        base.OnEnable();
    }
    public override void OnDisable()
    {
        Messenger<bool>.RemoveListener( gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger.RemoveListener( gameObject, MsgKeys.JoinedLobbyQueue, OnJoinedLobbyQueue);
        Messenger.RemoveListener( gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
        Messenger.RemoveListener( gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
        Messenger<NetworkLobbyBase.QueuedClientInfo>.RemoveListener( gameObject, MsgKeys.LobbyQueueUpdated, OnLobbyQueueUpdated);
        Messenger<bool,bool,float>.RemoveListener( gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

        base.OnDisable();
    }

    public override void Start()
    {
        _IsActive = _ActiveAtStart;

        if ( null != _gaugeTime )
        {
            _textTime = _gaugeTime.GetComponent<SpriteText>();
        }

        if ( null != _textGaugeTime )
        {
            _defaultGaugeTimeText = _textGaugeTime.text;
        }
        if (null != _textGaugeLastPlayer)
        {
            _defaultGaugeLastPlayerText = _textGaugeLastPlayer.text;
        }

        SetLabel( string.Empty );

        // The message for "joined lobby room" may have already executed,
        // so test for being in a lobby manually to make sure the screen isn't
        // still up.
        bool isInLobby = false;
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
        if (isInLobby)
        {
            OnJoinedLobbyRoom(ref isInLobby);
        }

        base.Start();
    }


    /// <summary>
    /// Only _waitTimer is ticked and only _gaugeTime refreshed here. The last-player gauge changes
    /// only when a queue update arrives.
    /// </summary>
    public void Update()
    {
        if ( _waitTimer != null )
        {
            _waitTimer.Update( Time.deltaTime );
            if ( null != _gaugeTime )
            {
                _gaugeTime.RefreshValueFromTimer();
            }
        }
    }


    /// <summary>
    /// Returns early when already in the requested state. m_MyUIPanel must be assigned, because it
    /// is used without a check.
    /// </summary>
    public void SetActive( bool Active )
    {
        if ( _IsActive == Active )
        {
            return;
        }

        _IsActive = Active;

        if ( Active )
        {
            m_MyUIPanel.BringIn();
        }
        else
        {
            m_MyUIPanel.Dismiss();
        }
    }

    /// <summary>
    /// Writes only when the text differs, keeping the label and its shadow identical.
    /// </summary>
    public void SetLabel( string label )
    {
        if ( null != _textLabel && _textLabel.Text != label )
        {
            _textLabel.Text = label;
        }
        if ( null != _textLabelShadow && _textLabelShadow.Text != label )
        {
            _textLabelShadow.Text = label;
        }
    }


    public void OnJoinedLobbyRoom( ref bool joinedLobby )
    {
        SetActive( false );
    }


    public void OnJoinedLobbyQueue()
    {
        SetLabel( LocalizationManager.Translate( _labelDefault ) );
        ClearTimerText();
        SetActive( true );
    }

    public void OnCancelledLobbyQueue()
    {
        SetLabel( string.Empty );
        ClearTimerText();
        SetActive( false );
    }

    /// <summary>
    /// In offline mode, a disconnect leaves the panel and its label as they are.
    /// </summary>
    public void OnDisconnectedFromLobby()
    {
        if(!OfflineManager.IsOfflineMode())
            OnCancelledLobbyQueue();
    }

    /// <summary>
    /// Dropping the timers stops Update from ticking the gauge. Every gauge text, including the
    /// SpriteText cached in _textTime, is blanked.
    /// </summary>
    public void ClearTimerText()
    {
        if ( _waitTimer != null )
        {
            _waitTimer = null; //timer does not impliment IDisposable, so do not call Dispose()
        }
        
        if ( null != _textGaugeTime )
        {
            _textGaugeTime.Text = string.Empty;
        }

        if ( _lastWaitTimer != null )
        {
            _lastWaitTimer = null; //timer does not impliment IDisposable, so do not call Dispose()
        }
        
        if ( null != _textGaugeLastPlayer )
        {
            _textGaugeLastPlayer.Text = string.Empty;
        }

        if ( null != _gaugeTime )
        {
            SpriteText cmp = _gaugeTime.GetComponent<SpriteText>();
            if ( null != cmp )
            {
                cmp.Text = string.Empty;
            }
        }
        if (null != _gaugeLastPlayer)
        {
            SpriteText cmp = _gaugeLastPlayer.GetComponent<SpriteText>();
            if (null != cmp)
            {
                cmp.Text = string.Empty;
            }
        }
    }

    public void OnLobbyQueueUpdated(ref NetworkLobbyBase.QueuedClientInfo queueInfo)
    {
        // Each gauge gets a large timer whose consumed time equals the reported wait. With maxTime
        // 100000 and a 30 s wait, the remaining time is set to 99970, and m_ShowElapsed sets the
        // gauge to show elapsed time.
        float maxTime = 100000.0f;
        if ( null != _gaugeTime )
        {
            _waitTimer = new Timer( maxTime, false );
            _waitTimer.SetRemaining( maxTime - queueInfo.YourWaitTime );

            _gaugeTime.m_CountdownStartsAt = -1.0f;
            _gaugeTime.m_ShowElapsed = true;
            _gaugeTime.SetTimer( _waitTimer );
            _gaugeTime.RefreshValueFromTimer();
        }

        if ( null != _gaugeLastPlayer )
        {
            _lastWaitTimer = new Timer( maxTime, false );
            _lastWaitTimer.SetRemaining( maxTime - queueInfo.LastWaitTime );

            _gaugeLastPlayer.m_CountdownStartsAt = -1.0f;
            _gaugeLastPlayer.m_ShowElapsed = true;
            _gaugeLastPlayer.SetTimer( _lastWaitTimer );
            _gaugeLastPlayer.RefreshValueFromTimer();
        }

        if ( null != _textGaugeTime && _defaultGaugeTimeText != _textGaugeTime.text )
        {
            _textGaugeTime.Text = _defaultGaugeTimeText;
        }
        if ( null != _textGaugeLastPlayer && _defaultGaugeLastPlayerText != _textGaugeLastPlayer.text)
        {
            _textGaugeLastPlayer.Text = _defaultGaugeLastPlayerText;
        }

        bool isPVP = false;
        NetworkLobbyBase.MatchTypes currentQueueType = NetworkLobbyBase.MatchTypes.PVP;//use a PVP type to make sure old servers always return a PVP match when PvE is requested.
        Messenger<NetworkLobbyBase.MatchTypes>.BroadcastToAllListeners("GetCurrentQueueType", ref currentQueueType);
        isPVP = (currentQueueType == NetworkLobbyBase.MatchTypes.PVP || currentQueueType == NetworkLobbyBase.MatchTypes.PVP_WITH_AI);

        // Ensure we have enough to go around the whole party
        int partySize = 0;
        Messenger<int>.BroadcastToAllListeners("GetPartySize", ref partySize);

        // For PVP, the required count is raised to twice the party size when that is larger; for
        // example, party 3 with required 4 becomes 6. The change is written into the ref argument.
        if ((partySize * 2) > queueInfo.RequiredClientsForRoom && isPVP)
        {
            queueInfo.RequiredClientsForRoom = partySize * 2;
        }

        // PVP compares only players in the same tier, while other modes count all queued clients.
        int playerMax = (isPVP ? queueInfo.PlayersInSameTier : queueInfo.QueuedClientCount);

        // Label priority runs from no empty servers, to enough players, to waiting. For example, 4
        // players against 6 required gives the waiting text with 2 and 6.
        if ( queueInfo.EmptyServers == 0 )
        {
            SetLabel( LocalizationManager.Translate( _labelNoServers ) );
        }
        else if ( playerMax >= queueInfo.RequiredClientsForRoom )
        {
            SetLabel( LocalizationManager.Translate(_labelSearching) );
        }
        else
        {
            int needed = queueInfo.RequiredClientsForRoom - playerMax;
            SetLabel( LocalizationManager.Translate( _labelWaiting, null, needed, queueInfo.RequiredClientsForRoom ) );
        }
    }

    public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
    {
        // Acts only when the countdown is active, launch is imminent and the main gauge exists.
        // Any other combination leaves the panel unchanged.
        if ( Active && ImminentLaunch && null != _gaugeTime )
        {
            // start a 10 second countdown
            ClearTimerText();
            SetLabel( LocalizationManager.Translate( _labelStarting ) );

            //This is done after clear so that the gauges visuals still display during the countdown.
            if ( null != _closeButton )
            {
                _closeButton.gameObject.SetActive(false);
            }

            // Created after ClearTimerText so it isn't discarded; Update then ticks it down. The
            // close button hidden above is not shown again anywhere in this class.
            _waitTimer = new Timer( TimeRemaining, false );

            _gaugeTime.m_CountdownStartsAt = 10.0f;
            _gaugeTime.SetTimer( _waitTimer );
            _gaugeTime.RefreshValueFromTimer();

            if ( null != _textTime )
            {
                // _textTime is the SpriteText on the main gauge, turned red for the countdown.
                // ClearTimerText clears its text but not this color.
                _textTime.Color = Color.red;
            }
        }
    }

}
