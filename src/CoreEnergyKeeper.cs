/*
 * Shows a UI panel while a chosen team's capital shields are at zero or below, and hides it once
 * they rise above zero. The team is either fixed in m_TeamID or, when m_TeamIsRelative is set,
 * worked out from the local team: 0 means the local team, and any other value means the opposite
 * team among teams 0 and 1. Start fetches the local team and then calls GetCore, which looks
 * through the scene for that team's base KillTag and retries until it finds one. GetCore then
 * passes the base to the inherited MonitorObject and reads the current shield value once. After
 * that, CapitalShieldsAltered messages keep the panel up to date.
 */
using UnityEngine;

public class CoreEnergyKeeper : EnergyKeeper
{
    protected int m_LocalTeamID = -1;

    public int m_TeamID;
    public bool m_TeamIsRelative;

    public UIPanel m_UIPanel;

    public bool m_PanelEnabled;

    public override void OnEnable()
    {
        // Listeners are added only while m_Enabled is false, which keeps them matched with the
        // removal guarded the same way in OnDisable.
        if (!m_Enabled)
        {
            Messenger<int, float, float>.AddListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
            Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
            base.OnEnable();
        }
    }

    public override void OnDisable()
    {
        if (m_Enabled)
        {
            Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.CapitalShieldsAltered, OnCapitalShieldsAltered);
            Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
            base.OnDisable();
        }
    }

    public override void Start()
    {
        base.Start();
        // The local team must be known before GetCore runs, because a relative team is resolved
        // from it; if no listener answers, it stays -1.
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_LocalTeamID);
        GetCore();
    }

    private void OnCapitalShieldsAltered(ref int teamID, ref float Current, ref float Max)
    {
        // Three cases reach UpdatePanel: a fixed team whose ID matches; a relative team 0 with a
        // message for the local team; or a relative team 1 with a message for any other team. For
        // example, with relative team 1 and local team 0, a message for team 1 updates the panel.
        if (m_TeamIsRelative || m_TeamID != teamID)
        {
            if (!m_TeamIsRelative || m_TeamID != 0 || m_LocalTeamID != teamID)
            {
                if (!m_TeamIsRelative || m_TeamID != 1 || m_LocalTeamID == teamID)
                {
                    return;
                }
            }
        }
        UpdatePanel(Current);
    }

    private void OnSetLocalTeam(ref int LocalTeam)
    {
        if (m_LocalTeamID != LocalTeam)
        {
            m_LocalTeamID = LocalTeam;
            if (m_TeamIsRelative)
            {
                // Only a relative keeper is watching a different base after the local team
                // changes, so only it searches again.
                GetCore();
            }
        }
    }

    private void UpdatePanel(float Current)
    {
        // With no panel assigned, shield changes are ignored.
        if (!(null != m_UIPanel))
        {
            return;
        }
        // BringIn and Dismiss are called only when m_PanelEnabled changes, so a repeated value
        // such as 0 then 0 opens the panel once.
        if (Current <= 0f)
        {
            if (!m_PanelEnabled)
            {
                m_UIPanel.BringIn();
                m_PanelEnabled = true;
            }
        }
        else if (m_PanelEnabled)
        {
            m_UIPanel.Dismiss();
            m_PanelEnabled = false;
        }
    }

    private void GetCapitalShieldValues(out float Current, out float Max)
    {
        int teamID = m_TeamID;
        if (m_TeamIsRelative)
        {
            // With local team 0, relative team 0 resolves to 0 and relative team 1 resolves to 1;
            // with local team 1, they resolve to 1 and 0.
            teamID = ((m_TeamID != 0) ? ((m_LocalTeamID != 0) ? 0 : 1) : m_LocalTeamID);
        }
        Current = 0f;
        // Max is seeded from the gauge, or 1500, and Current from 0 before the query, so listeners
        // can overwrite both. If no one answers, Current stays 0 and the panel is brought in.
        Max = ((!(null != m_UIGaugeNumber)) ? 1500f : m_UIGaugeNumber.m_MaxValue);
        Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.GetCapitalShields, ref teamID, ref Current, ref Max);
    }

    private void GetCore()
    {
        int teamID = m_TeamID;
        if (m_TeamIsRelative)
        {
            teamID = ((m_TeamID != 0) ? ((m_LocalTeamID != 0) ? 0 : 1) : m_LocalTeamID);
        }
        bool foundCore = false;
        // Every attempt scans all KillTag objects in the scene and keeps the first DotaBase whose
        // team matches.
        KillTag[] killTags = Object.FindObjectsOfType(typeof(KillTag)) as KillTag[];
        float Current;
        foreach (KillTag killTag in killTags)
        {
            if (killTag.m_KillTagType == KillTag.KillTagType.DotaBase)
            {
                int TeamID = -1;
                // TeamID stays -1 if the object does not answer, so that object never matches.
                Messenger<int>.Broadcast(killTag.gameObject, "GetTeam", ref TeamID);
                if (TeamID == teamID)
                {
                    foundCore = true;
                    MonitorObject(killTag.gameObject);
                    break;
                }
            }
        }
        if (!foundCore)
        {
            // Calls itself again by name after 0.01 seconds and keeps polling until a base for the
            // team exists.
            Invoke("GetCore", 0.01f);
        }
        else
        {
            GetCapitalShieldValues(out Current, out var Max);
            UpdatePanel(Current);
        }
    }
}
