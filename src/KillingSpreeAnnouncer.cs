/*
 * Shows a killing spree announcement on connected clients by bringing in a panel and playing an
 * effect. On a server or cell server, announce and abort requests go to other peers as RPCs, and
 * each client rebroadcasts them on its own messenger so the same handlers run locally. The spaz
 * timer limits how often a new announcement can start. The show timer dismisses the panel once its
 * time runs out. Both timers advance only in Update on a connected client.
 */
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

public class KillingSpreeAnnouncer : uLink.MonoBehaviour
{
    /// <summary>
    /// Minimum seconds between announcements; a request that arrives sooner is dropped, not queued.
    /// </summary>
    public float m_AnnounceSpazTime = 1f;
    public BasicEffect m_AnnounceEffect;
    public UIPanel m_AnnouncePanel;
    public float m_AnnounceShowTime = 2f;

    private Timer m_AnnounceSpazTimer;
    private BasicEffect m_AnnounceEffectInstance = null;
    private Timer m_AnnounceShowTimer;
    public void Awake()
    {
        // Clamped to a tiny positive value so the timer never gets a zero or negative length.
        m_AnnounceSpazTime = Mathf.Max(m_AnnounceSpazTime, 0.0001f);
        // Starting elapsed lets the first announcement through at once.
        m_AnnounceSpazTimer = new Timer(m_AnnounceSpazTime, true); // start elapsed

        m_AnnounceShowTime = Mathf.Max(m_AnnounceShowTime, 0.0001f);
        // Starting elapsed means nothing is showing, so Update does no work until BeginAnnounce
        // resets the timer.
        m_AnnounceShowTimer = new Timer(m_AnnounceShowTime, true); // start elapsed
    }
    public void OnEnable()
    {
        Messenger<string>.AddListener(gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
        Messenger.AddListener(gameObject, "AbortKillingSpreeAnnounce", OnAbortKillingSpreeAnnounce);
    }
    public void OnDisable()
    {
        Messenger<string>.RemoveListener(gameObject, "KillingSpreeAnnounce", OnKillingSpreeAnnounce);
        Messenger.RemoveListener(gameObject, "AbortKillingSpreeAnnounce", OnAbortKillingSpreeAnnounce);
    }


    public void Update()
    {
        if (!Network.isClient || Network.status != NetworkStatus.Connected)
            return;

        m_AnnounceSpazTimer.Update(Time.deltaTime);

        // The show timer advances only while an announcement is up, and EndAnnounce runs once, on
        // the frame the timer crosses its length.
        if (!m_AnnounceShowTimer.GetIsElapsed())
        {
            m_AnnounceShowTimer.Update(Time.deltaTime);

            if (m_AnnounceShowTimer.GetIsElapsed())
                EndAnnounce();
        }
    }

    private void OnKillingSpreeAnnounce(ref string Message)
    {
        KillingSpreeAnnounce(Message);
    }

    private void KillingSpreeAnnounce(string Message)
    {
        if (Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "RPCKillingSpreeAnnounce", uLink.RPCMode.Others, Message);
        }
        else if (m_AnnounceSpazTimer.GetIsElapsed())
        {
            // Resetting here starts the cooldown, and requests during it are ignored.
            m_AnnounceSpazTimer.Reset();
            BeginAnnounce();
        }
    }

    [RPC]
    private void RPCKillingSpreeAnnounce(string Message)
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
            Messenger<string>.BroadcastToAllListeners("KillingSpreeAnnounce", ref Message);
    }
    private void OnAbortKillingSpreeAnnounce()
    {
        AbortKillingSpreeAnnounce();
    }

    private void AbortKillingSpreeAnnounce()
    {
        if (Network.isServerOrCellServer)
        {
            NetworkManager.RPC(networkView, "RPCAbortKillingSpreeAnnounce", uLink.RPCMode.Others);
        }
        else
        {
            EndAnnounce();
            // Elapsing the timer after EndAnnounce stops Update from ending the announcement again
            // when the show time would have run out.
            m_AnnounceShowTimer.Elapse();
        }
    }
    [RPC]
    private void RPCAbortKillingSpreeAnnounce()
    {
        if (Network.isClient && Network.status == NetworkStatus.Connected)
            Messenger.BroadcastToAllListeners("AbortKillingSpreeAnnounce");
    }

    private void BeginAnnounce()
    {
        if (null != m_AnnouncePanel)
            m_AnnouncePanel.BringIn();
        // Any instance still playing is stopped first so repeated announcements do not stack
        // effects.
        BasicEffect.StopEffect(ref m_AnnounceEffectInstance);
        m_AnnounceEffectInstance = BasicEffect.PlayEffect(gameObject, m_AnnounceEffect, null, false, -2, false);
        // Each new announcement restarts the timer, giving it a full show time of its own.
        m_AnnounceShowTimer.Reset();
    }
    private void EndAnnounce()
    {
        BasicEffect.StopEffect(ref m_AnnounceEffectInstance);
        if (null != m_AnnouncePanel)
            m_AnnouncePanel.Dismiss();
    }
}
