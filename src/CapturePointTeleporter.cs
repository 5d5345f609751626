/*
 * A team-owned teleporter that holds same-team players in its trigger for m_delayTime seconds and
 * then sends them to an exit. The exit comes from the capture point spawner that shares its ID. On
 * servers and offline, OnCapturePointCaptured applies team visuals, effects, exit and collider
 * state locally, and the server then pushes the same data to clients through UpdtTele. A player
 * entering an empty point triggers the charge-up effect via PlyChrg. Update accumulates time while
 * m_ObjectsInPoint is non-empty and teleports everyone inside once the delay passes.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;
using Network = uLink.Network;
using RPCMode = uLink.RPCMode;

public class CapturePointTeleporter : Teleporter
{
    public int m_SpawnerID = 0;

    public GameObject m_BlueTeamVisuals;
    public GameObject m_RedTeamVisuals;

    public BasicEffect m_StartTeleportRed;
    public BasicEffect m_EndTeleportRed;
    public BasicEffect m_StartTeleportBlue;
    public BasicEffect m_EndTeleportBlue;
    public BasicEffect m_ChargeUpEffectRed;
    public BasicEffect m_ChargeUpEffectBlu;

    public float m_delayTime = 2.0f;
    /// <summary>
    /// Reset to zero when the last collider leaves and after each teleport, so the wait restarts
    /// for the next group.
    /// </summary>
    private float m_accumulatedDelayTime = 0;

    /// <summary>
    /// Colliders of same-team players currently inside; entries are removed on exit or cleared
    /// after teleporting.
    /// </summary>
    private List<Collider> m_ObjectsInPoint = new List<Collider>();
    public void OnEnable()
    {
        Messenger<int, int, Transform>.AddListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
    }

    public void OnDisable()
    {
        Messenger<int, int, Transform>.RemoveListener(gameObject, MsgKeys.CapturePointCaptured, OnCapturePointCaptured);
    }

    public override void OnTriggerEnter(Collider other)
    {
        KillTag killTag = other.gameObject.GetComponent<KillTag>();

        if (null == killTag
            || killTag.m_KillTagType != KillTag.KillTagType.Player)
        {
            // no kill tag or it isn't marked as a player
            // so we don't respond
            return;
        }

        // Stays -1 if nothing answers GetTeam, which then matches only a teleporter whose team is
        // -1.
        int t = -1;
        Messenger<int>.Broadcast(other.gameObject, "GetTeam", ref t, true);
        if (t != m_Team)
        {
            return;
        }

        // The charge effect starts only for the first player entering an empty point, not for
        // later arrivals.
        if (m_ObjectsInPoint.Count == 0)
        {
            // The server relays the effect to other peers; a client calls PlyChrg itself, which
            // plays only on a connected client.
            if (Network.isServerOrCellServer)
            {
                NetworkManager.RPC(networkView, "PlyChrg", RPCMode.Others);
            }
            else
            {
                PlyChrg();
            }
        }

        m_ObjectsInPoint.Add(other);
    }

    public override void OnTriggerExit(Collider other)
    {
        m_ObjectsInPoint.Remove(other);

        if( m_ObjectsInPoint.Count==0)
        {
            m_accumulatedDelayTime = 0;
        }
    }

    public void Update()
    {
        if (m_ObjectsInPoint.Count > 0)
        {
            m_accumulatedDelayTime += Time.deltaTime;
        }
        // With m_delayTime 2.0, once players have been inside for a total of just over 2 s,
        // everyone in the list is teleported, including anyone who entered later.
        if (m_accumulatedDelayTime > m_delayTime)
        {
            //we've been sitting here long enough, let's get outta here!
            m_accumulatedDelayTime = 0;

            for(int i=0;i<m_ObjectsInPoint.Count;++i)
            {
                TeleportToExit(m_ObjectsInPoint[i]);
            }

            m_ObjectsInPoint.Clear();
        }
    }

    void OnCapturePointCaptured( ref int TeamCaptured, ref int spawnerID, ref Transform exit)
    {
        if (m_SpawnerID == spawnerID)
        {
            // Servers and offline games apply the change first; connected clients wait for
            // UpdtTele, as explained below.
            if (!(Network.isClient && (Network.status == NetworkStatus.Connected)))
            {
                UpdateTeleporterData( TeamCaptured, exit );
            }

            // update to clients immediately because the 
            // change implicatly teleports players that are representing
            // the local player on the clients
            // if we were to call the clients here it creates a race
            // condition so the UpdateTeleporterData should be called
            // on the server first
            if (Network.isServerOrCellServer)
            {
                NetworkManager.RPC(networkView, "UpdtTele", RPCMode.Others, m_Team, TeamCaptured, exit.position, exit.rotation, exit.localScale);
            }
        }
    }

	private void UpdateTeleporterData(int TeamCaptured, Transform exit )
	{
		bool enableTeleporter = false;
		Transform newExit = null;

		// The teleporter is enabled only when its own team captured. A capture by the other team
		// leaves the visuals as they were but clears the exit and disables the collider.
		if (TeamCaptured != -1 && m_Team == TeamCaptured)
		{
			enableTeleporter = true;
			newExit = exit;

			// Team 0 uses the blue visuals and effects, and any other team uses the red ones.
			if (m_Team == 0)
			{
				m_BlueTeamVisuals.SetActive(true);
				m_RedTeamVisuals.SetActive(false);
				SetStartTeleportEffect(m_StartTeleportBlue);
				SetEndTeleportEffect(m_EndTeleportBlue);
			}
			else
			{
				m_BlueTeamVisuals.SetActive(false);
				m_RedTeamVisuals.SetActive(true);
				SetStartTeleportEffect(m_StartTeleportRed);
				SetEndTeleportEffect(m_EndTeleportRed);
			}
		}
		else if (TeamCaptured == -1)
		{
			m_BlueTeamVisuals.SetActive(false);
			m_RedTeamVisuals.SetActive(false);
			SetStartTeleportEffect(null);
			SetEndTeleportEffect(null);
		}

		// newExit is null unless this teleporter's team captured, so any other outcome removes the
		// exit.
		SetExit(newExit);

		if (!(Network.isClient && (Network.status == NetworkStatus.Connected)))
		{
			BoxCollider box = GetComponent<BoxCollider>();

			// Only hit initially on server, 
			// do NOT touch collider data on client
			// these will causes teleporter object to be repositioned
			// ties into teleporter code block in rpc call below
			if (box != null)
			{
				box.enabled = enableTeleporter;
			}
		}
	}

    [RPC]
    protected void UpdtTele(int teleTeam, int TeamCaptured, Vector3 exitPosition, Quaternion exitRotation, Vector3 exitScale)
    {
        if (Network.isClient && (Network.status == NetworkStatus.Connected))
        {
            m_Team = teleTeam;
            // A new GameObject is built on each call to carry the received position, rotation and
            // scale as a Transform for UpdateTeleporterData.
            Transform exit = new GameObject().transform;
            exit.position = exitPosition;
            exit.rotation = exitRotation;
            exit.localScale = exitScale;
            UpdateTeleporterData( TeamCaptured, exit );
        }
    }

    [RPC]
    protected void PlyChrg()
    {
        if (Network.isClient && (Network.status == NetworkStatus.Connected))
        {
            // Team 0 plays the blue charge effect; every other team plays the red one.
            BasicEffect effect = (m_Team == 0) ? m_ChargeUpEffectBlu : m_ChargeUpEffectRed;

            if (effect != null)
            {
                PlayEffectAt(effect, gameObject, null, m_Team);
            }
        }
    }
}
