/*
 * Tracks capture points that register and unregister themselves through Messenger, keeping a list
 * plus an array snapshot rebuilt on each change. Once a second from Start, it counts the points
 * owned by team 0 and team 1 and broadcasts the two totals, stopping when GameOver runs. Outside
 * the tutorial it retries ShowLoading each frame until the broadcast returns true.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;


public class GameModeCapture : GameMode
{
    private List<CapturePoint> m_RegisteredCapPoints = new List<CapturePoint>();
    /// <summary>
    /// Rebuilt only when the list changes and handed out as-is by GetCapturePoints, so every caller
    /// shares the same array.
    /// </summary>
    private CapturePoint[] m_CapPointArray = new CapturePoint[0];

    public override void Awake()
    {
        m_GameModeTypeIndex = GameModeEnum.Capture;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        InvokeRepeating("SendCapturePointUpdates", 0f, 1f);
        if(!TutorialManager.IsTutorialActive())
        {
            StartCoroutine(ShowLoadingPanel());
        }
    }

    protected override void GameOver()
    {
        // Stops the once-a-second updates before the base game-over broadcasts.
        CancelInvoke("SendCapturePointUpdates");

        base.GameOver();
    }

    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<CapturePoint>.AddListener(gameObject, MsgKeys.RegisterCapturePoint, OnRegisterCapturePoint);
        Messenger<CapturePoint>.AddListener(gameObject, MsgKeys.UnregisterCapturePoint, OnUnregisterCapturePoint);
        Messenger<CapturePoint[]>.AddListener(gameObject, "GetCapturePoints", OnGetCapturePoints);
        Messenger<int, CapturePoint>.AddListener(gameObject, "GetCapturePointBySpawnerID", OnGetCapturePointBySpawnerID);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<CapturePoint>.RemoveListener(gameObject, MsgKeys.RegisterCapturePoint, OnRegisterCapturePoint);
        Messenger<CapturePoint>.RemoveListener(gameObject, MsgKeys.UnregisterCapturePoint, OnUnregisterCapturePoint);
        Messenger<CapturePoint[]>.RemoveListener(gameObject, "GetCapturePoints", OnGetCapturePoints);
        Messenger<int, CapturePoint>.RemoveListener(gameObject, "GetCapturePointBySpawnerID", OnGetCapturePointBySpawnerID);
    }

    private void OnRegisterCapturePoint(ref CapturePoint cp)
    {
        // Duplicate registrations are ignored, and unregistering an unknown point does nothing.
        if (!m_RegisteredCapPoints.Contains(cp))
        {
            m_RegisteredCapPoints.Add(cp);
            m_CapPointArray = m_RegisteredCapPoints.ToArray();
        }
    }

    private void OnUnregisterCapturePoint(ref CapturePoint cp)
    {
        if (m_RegisteredCapPoints.Contains(cp))
        {
            m_RegisteredCapPoints.Remove(cp);
            m_CapPointArray = m_RegisteredCapPoints.ToArray();
        }
    }

    private void OnGetCapturePoints(ref CapturePoint[] capturePoints)
    {
        capturePoints = m_CapPointArray;
    }

    private void OnGetCapturePointBySpawnerID(ref int spawnerID, ref CapturePoint cp)
    {
        for (int i = 0; i < m_RegisteredCapPoints.Count; ++i)
        {
            // Skips null entries and returns the first point whose spawner ID matches; cp becomes
            // null when there is none.
            if ((null != m_RegisteredCapPoints[i]) && (m_RegisteredCapPoints[i].GetSpawnerID() == spawnerID))
            {
                cp = m_RegisteredCapPoints[i];
                return;
            }
        }
        cp = null;
    }


    private void SendCapturePointUpdates()
    {
        int numTeam1 = 0;
        int numTeam2 = 0;

        for (int i = 0; i < m_CapPointArray.Length; ++i)
        {
            CapturePoint point = m_CapPointArray[i];
            // Team 0 counts toward numTeam1 and team 1 toward numTeam2; points with any other
            // owner value are not counted.
            if (point.m_OwningTeam == 0) ++numTeam1;
            else if (point.m_OwningTeam == 1) ++numTeam2;
        }

        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.CapturePointUpdate, ref numTeam1, ref numTeam2);
    }

    IEnumerator ShowLoadingPanel()
    {
        while (false == Messenger.BroadcastToAllListeners("ShowLoading"))
        {
            yield return null;
        }
    }

}
