/*
 * Drives the ballistas' charge and fire animations and fires every Hardpoints loadout during a
 * team's scrap deposit event. Until the event starts, each deposit update scrubs the paused
 * "Charge up" clip to the deposited share of the threshold. When the event begins for m_Team, each
 * non-null loadout slot gets a trigger-on pass and then a trigger-off pass, EndScrapDepositEvent
 * is broadcast, and "Fire" plays. m_EventInProgress blocks charge updates until the length of the
 * fire clip has passed.
 */
using System.Collections;
using UnityEngine;

public class DepositEventListener : MonoBehaviour
{
    /// <summary>
    /// A value of -1 accepts deposit updates from any team, but a begin message must carry exactly
    /// this value.
    /// </summary>
    public int m_Team = -1;

    public GameObject[] m_Ballistas;

    protected bool m_EventInProgress;

    private void Start()
    {
        for (int i = 0; i < m_Ballistas.Length; i++)
        {
            if (m_Ballistas[i] != null)
            {
                Animation component = m_Ballistas[i].GetComponent<Animation>();
                component.Play("Anim_Ballista Charge up");
                // Speed 0 freezes the clip so its position can be set by hand through
                // normalizedTime.
                component["Anim_Ballista Charge up"].speed = 0f;
            }
        }
    }

    private void OnEnable()
    {
        Messenger<int>.AddListener(base.gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
        Messenger<int>.AddListener(base.gameObject, "ClientBeginScrapDepositEvent", OnBeginScrapDepositEvent);
        Messenger<int, int, int, PlayerNode>.AddListener(base.gameObject, "TeamScrapDepositUpdate", OnPlayerDepositedScrap);
    }

    private void OnDisable()
    {
        Messenger<int>.RemoveListener(base.gameObject, "BeginScrapDepositEvent", OnBeginScrapDepositEvent);
        Messenger<int>.RemoveListener(base.gameObject, "ClientBeginScrapDepositEvent", OnBeginScrapDepositEvent);
        Messenger<int, int, int, PlayerNode>.RemoveListener(base.gameObject, "TeamScrapDepositUpdate", OnPlayerDepositedScrap);
    }

    private void OnBeginScrapDepositEvent(ref int teamBegan)
    {
        if (teamBegan != m_Team)
        {
            return;
        }
        Hardpoints component = GetComponent<Hardpoints>();
        // Without Hardpoints the event is ignored and m_EventInProgress stays false.
        if (!component)
        {
            return;
        }
        m_EventInProgress = true;
        int i;
        bool downGrade2;
        for (i = 0; i < component.m_LoadoutPrefabs.Length; i++)
        {
            if (!(component.m_LoadoutPrefabs[i] == null))
            {
                downGrade2 = false;
                bool Trigger = true;
                // In the first pass the server also sends the network trigger with true; every
                // build sends the local trigger.
                if (uLink.Network.isServerOrCellServer)
                {
                    Messenger<int, bool>.Broadcast(base.gameObject, "FireLoadoutNetwork", ref i, ref Trigger);
                }
                Messenger<int, bool, bool>.Broadcast(base.gameObject, "FireLoadoutTrigger", ref i, ref Trigger, ref downGrade2);
            }
        }
        // The second pass sends false for each slot, which releases the trigger from the first
        // pass; here the network copy comes only from a connected client.
        for (i = 0; i < component.m_LoadoutPrefabs.Length; i++)
        {
            if (!(component.m_LoadoutPrefabs[i] == null))
            {
                bool downGrade = false;
                bool Trigger2 = false;
                if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
                {
                    Messenger<int, bool>.Broadcast(base.gameObject, "FireLoadoutNetwork", ref i, ref Trigger2);
                }
                Messenger<int, bool, bool>.Broadcast(base.gameObject, "FireLoadoutTrigger", ref i, ref Trigger2, ref downGrade);
            }
        }
        Messenger.BroadcastToAllListeners("EndScrapDepositEvent");
        StartCoroutine(PlayFireAnimation());
    }

    private IEnumerator PlayFireAnimation()
    {
        CancelInvoke("PlayFireAnimation");
        float clipLength = 0f;
        for (int i = 0; i < m_Ballistas.Length; i++)
        {
            if (m_Ballistas[i] != null)
            {
                Animation animComp = m_Ballistas[i].GetComponent<Animation>();
                animComp["Anim_Ballista Fire"].normalizedTime = 0f;
                animComp.Play("Anim_Ballista Fire");
                m_Ballistas[i].GetComponent<Animation>()["Anim_Ballista Fire"].wrapMode = WrapMode.Once;
                // The wait uses the clip length from the last non-null ballista; if there is none,
                // it is zero.
                clipLength = animComp["Anim_Ballista Fire"].clip.length;
            }
        }
        // Deposit updates stay blocked until this wait ends.
        yield return new WaitForSeconds(clipLength);
        m_EventInProgress = false;
    }

    private void OnPlayerDepositedScrap(ref int Deposited, ref int Threshold, ref int TeamDeposited, ref PlayerNode player)
    {
        if (m_EventInProgress || (m_Team != -1 && m_Team != TeamDeposited))
        {
            return;
        }
        // The charge fraction is capped at 1; for example, 30 of 50 gives 0.6 and 80 of 50 gives
        // 1.
        float num = Mathf.Min(1f, (float)Deposited / (float)Threshold);
        for (int i = 0; i < m_Ballistas.Length; i++)
        {
            if (m_Ballistas[i] != null)
            {
                Animation component = m_Ballistas[i].GetComponent<Animation>();
                component.Play("Anim_Ballista Charge up");
                component["Anim_Ballista Charge up"].speed = 0f;
                component["Anim_Ballista Charge up"].normalizedTime = num;
            }
        }
    }
}
