using UnityEngine;

// <summary>
// This class notifies the tutorial when an enemy player walks into it.
// </summary>
public class TutorialPlayerListener : MonoBehaviour
{
    public float                            m_ColliderRadius = 300.0f;

    // <summary>
    // The Start function is called after awake, and before the first update.
    // </summary>
    private void Start()
    {
        // An existing collider is used as it is. Its own size and trigger setting apply, and
        // m_ColliderRadius is ignored.
        if (null == GetComponent<Collider>())
        {
            SphereCollider col = gameObject.AddComponent<SphereCollider>();
            col.isTrigger = true;
            col.radius = m_ColliderRadius;
        }
    }

    // <summary>
    // OnTriggerEnter
    // </summary>
    private void OnTriggerEnter(Collider other)
    {
        if (null == other)
        {
            return;
        }

        PlayerNode playerNode = null;
        Messenger<PlayerNode>.Broadcast(other.gameObject, "GetPlayerNode", ref playerNode, true);
        if (playerNode == null)
        {
            return; // It's not actually a player!
        }


        int localTeam = -2;
        Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref localTeam);

        // -2 stays in place when no listener answers GetLocalTeam.
        if (-2 == localTeam || playerNode.Metrics.Team == localTeam)
        {
            return; // Unknown local team or a friendly player! Our Environment tutorial goes off when enemies are found.
        }

        Messenger.BroadcastToAllListeners("TutorialEnemyPlayerEncountered");
        // Fires only once: the collider and this component are both turned off after the first
        // enemy.
        if (null != GetComponent<Collider>())
        {
            GetComponent<Collider>().enabled = false;
        }
        enabled = false;
    }
}
