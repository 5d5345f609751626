using System;

using uLink;
using UnityEngine;

using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;
using NetworkViewID = uLink.NetworkViewID;
using RPCMode = uLink.RPCMode;

//  The ScrapDepositListener class keeps track of how much Scrap a team has deposited in a 
//  scrap drop zone.  It messages *all* GUI elements in other teams with this information.
//  Right now only a single drop zone per team is supported since we use the congratulions
//  message to hide the drop zone hilite.  C70BB
//  If you turn this off, please either make sure this is resolved somehow (different message) or it'll break the level!
public class ScrapDepositListener : uLink.MonoBehaviour {
    //  This class listens for players depositing scrap and sends out
    //  notifications with the total amount deposited.

    public int m_Team = -1; //  -1 == Anyone.
    /// <summary>
    /// Alert percentages are deposit / m_EventThreshold, so this must be above zero.
    /// </summary>
    public int m_EventThreshold = 10000;

    public bool m_ResetOnEvent = true;
    public bool m_ResetOnlyIfTeamMatches = false;
    public bool m_ImmediateReset = false;

    [Serializable]
    public class AlertPercent
    {
        public Alert alert;
        public float percentFull;
    }
    public AlertPercent[] m_AlertAtPercentages;

    protected int m_Deposited = 0;
    protected int m_ActiveTeam = -1;
    protected bool m_EventInProgress = false;


    void OnEnable () {
        Messenger<int>.AddListener(this.gameObject, "BeginScrapDepositEvent", new Callback<int>(OnBeginScrapDepositEvent));
        Messenger.AddListener(this.gameObject, "EndScrapDepositEvent", new Callback(OnEndScrapDepositEvent));
        Messenger<int, PlayerNode>.AddListener(this.gameObject, "PlayerDepositedScrap", new Callback<int, PlayerNode>(OnPlayerDepositedScrap));
        Messenger<NetworkPlayerWrapper, bool>.AddListener(this.gameObject, "ListenForPlayer", new Callback<NetworkPlayerWrapper, bool>(OnListenForPlayer));
    }

    void OnDisable () {
        Messenger<int>.RemoveListener(this.gameObject, "BeginScrapDepositEvent", new Callback<int>(OnBeginScrapDepositEvent));
        Messenger.RemoveListener(this.gameObject, "EndScrapDepositEvent", new Callback(OnEndScrapDepositEvent));
        Messenger<int, PlayerNode>.RemoveListener(this.gameObject, "PlayerDepositedScrap", new Callback<int, PlayerNode>(OnPlayerDepositedScrap));
        Messenger<NetworkPlayerWrapper, bool>.RemoveListener(this.gameObject, "ListenForPlayer", new Callback<NetworkPlayerWrapper, bool>(OnListenForPlayer));
    }


    /// <summary>
    /// While an event is in progress, OnPlayerDepositedScrap ignores all deposits until
    /// EndScrapDepositEvent arrives.
    /// </summary>
    private void OnBeginScrapDepositEvent(ref int teamBegan)
    {
        m_EventInProgress = true;
        m_ActiveTeam = teamBegan;
    }

    /// <summary>
    /// The total is reset only as configured. The event flag and active team are cleared in every
    /// case. Clients get the zero total with no player.
    /// </summary>
    private void OnEndScrapDepositEvent()
    {
        if (m_ResetOnEvent && (!m_ResetOnlyIfTeamMatches || m_ActiveTeam == m_Team))
        {
            m_Deposited = 0;
            SendScrapDepositUpdate(null);

            if (Network.isServerOrCellServer && null != networkView)
            {
                NetworkManager.RPC(networkView, "PDS", RPCMode.Others, new object[] { m_Deposited, NetworkViewID.unassigned });
            }
        }

        m_EventInProgress = false;
        m_ActiveTeam = -1;
    }

    //  We listen for the PlayerDepositedScrap message and if we need to
    //  and there is one, we spawn in a bunch of crap all over.
    private void OnPlayerDepositedScrap(ref int Deposited, ref PlayerNode player)
    {
        //  SUPER KLUDGE ALERT!!!!
        //  I don't really get these messages because I'm a CLIENT running
        //  on a SERVER :)  WOOT.
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            // Connected clients take their totals from the PDS and BSDE RPCs instead of counting
            // deposits locally.
            return;
        }

        // && binds tighter than ||. This reads as: wrong team (when m_Team is not -1), or an event
        // already running.
        if (m_Team != -1 && m_Team != player.Metrics.Team || m_EventInProgress)
        {
            return;
        }

        bool thresholdMet = false;
        int oldDeposited = m_Deposited;

        m_Deposited += Deposited;

        //  Broadcast individual scrap deposited message
        Messenger<int, int, PlayerNode>.BroadcastToAllListeners("ScrapDepositedWithThreshold", ref m_Deposited, ref m_EventThreshold, ref player);

        if (m_Deposited >= m_EventThreshold)
        {
            // Any surplus is discarded. E.g. with a threshold of 10000, 9500 plus a deposit of 800
            // stores 10000, not 10300.
            m_Deposited = m_EventThreshold;

            Messenger<int>.BroadcastToAllListeners("BeginScrapDepositEvent", ref m_Team);

            //  We could use a database of objects to spawn, but for now this
            //  is good enough.
            BatchSpawner spawner = GetComponent<BatchSpawner>();

            if (null != spawner)
            {
                spawner.Spawn();
            }

            //  Send a message to our clients...
            if (Network.isServerOrCellServer && null != networkView)
            {
                NetworkManager.RPC(networkView, "BSDE", RPCMode.Others, new object[] { m_Team });
            }

            thresholdMet = true;
        }

        SendScrapDepositUpdate(player);

        // CheckAlerts returns at once on a server, so here it acts only when not running as
        // server.
        CheckAlerts(oldDeposited, m_Deposited);

        //  Send a message to our clients...
        if (Network.isServerOrCellServer && null != networkView)
        {
            // When the player has no spawned ship, clients receive an unassigned ID for the
            // player.
            NetworkViewID playerViewID = NetworkViewID.unassigned;
            if (null != player.m_SpawnedObject && null != player.m_SpawnedObject.m_ShipInstance)
            {
                playerViewID = player.m_SpawnedObject.m_ShipInstance.networkView.viewID;
            }

            NetworkManager.RPC(networkView, "PDS", RPCMode.Others, new object[] { m_Deposited, playerViewID });
        }

        // The event is ended in the same call, after clients have already received the clamped
        // total.
        if (thresholdMet && m_ImmediateReset)
        {
            Messenger.BroadcastToAllListeners("EndScrapDepositEvent");
        }
    }

    [UnityEngine.RPC]
    void BSDE(int team)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            Messenger<int>.BroadcastToAllListeners("ClientBeginScrapDepositEvent", ref team);
        }
    }

    [UnityEngine.RPC]
    void PDS(int deposited, NetworkViewID playerViewID)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
        {
            PlayerNode player = NetworkObject.sm_Self.GetPlayerNodeFromID(playerViewID);

            int oldDeposited = m_Deposited;
            m_Deposited = deposited;

            SendScrapDepositUpdate(player);
            CheckAlerts(oldDeposited, m_Deposited);
        }
    }

    /// <summary>
    /// Only the highest newly reached alert fires. Levels skipped in one jump do not fire, and a
    /// drop such as a reset fires nothing.
    /// </summary>
    void CheckAlerts(int previous, int current)
    {
        //  Alerts are only triggered on clients.
        if (!Network.isServerOrCellServer)
        {
            if (null != m_AlertAtPercentages && m_AlertAtPercentages.Length > 0)
            {
                int previousIndex = GetAlertIndex(previous);
                int currentIndex = GetAlertIndex(current);

                if (currentIndex > previousIndex)
                {
                    if (null != m_AlertAtPercentages[currentIndex].alert)
                    {
                        Alert instance = (Alert)UnityEngine.Object.Instantiate(m_AlertAtPercentages[currentIndex].alert);

                        instance.victim = gameObject;
                        instance.teamID = m_Team;

                        Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref instance);
                    }
                }
            }
        }
    }
    /// <summary>
    /// This returns the index of the highest percentFull at or below the deposit fraction, with
    /// ties going to the later entry, or -1 if none match. The array need not be sorted. E.g.
    /// entries 0.5, 0.25, 0.75 with 6000 of 10000 deposited give 0.6, which selects index 0.
    /// </summary>
    int GetAlertIndex(int deposit)
    {
        float percent = ((float)deposit / (float)m_EventThreshold);
        int currentIndex = -1;
        float highestPercent = 0.0f;

        for (int i = 0; i < m_AlertAtPercentages.Length; ++i)
        {
            if (percent >= m_AlertAtPercentages[i].percentFull && m_AlertAtPercentages[i].percentFull >= highestPercent)
            {
                currentIndex = i;
                highestPercent = m_AlertAtPercentages[i].percentFull;
            }
        }

        return currentIndex;
    }

    void SendScrapDepositUpdate(PlayerNode player)
    {
        Messenger<int, int, int, PlayerNode>.BroadcastToAllListeners("TeamScrapDepositUpdate",
                                                                      ref m_Deposited,
                                                                      ref m_EventThreshold,
                                                                      ref m_Team,
                                                                      ref player);
    }

    /// <summary>
    /// When a player starts being listened to, the current total is sent to that one player, so
    /// late joiners see it.
    /// </summary>
    void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
    {
        if (Enabled && Network.isServerOrCellServer && null != networkView)
        {
            NetworkManager.RPC(networkView, "PDS", Player.np, new object[] { m_Deposited, NetworkViewID.unassigned });
        }
    }
}
