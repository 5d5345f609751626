using UnityEngine;

/// <summary>
/// 	@NOTE: DO NOT require Collider on this!
/// 	See Collectable: It uses BroadcastToAllListeners to tell us
/// 	what layer to turn the collider-box on.
/// 	This way we can set the firing layer accessible collider for
/// 	online mode as well as set it to see collisions for objects in 
/// 	SincronizedOwner layer in SP.
/// </summary>
public class CollectorWorker : MonoBehaviour 
{
	private string m_CollectMessage = "Collect";
	private Collector.CollectorFilter[] m_CollectorFilters;
    public void SetCollectorFilters(Collector.CollectorFilter[] CollectorFilters)
    {
        m_CollectorFilters = CollectorFilters;
    }

	public void SetCollectMessage(string CollectMessage)
	{
		m_CollectMessage = CollectMessage;
	}

	public void OnTriggerEnter(Collider OtherCollider)
	{
		HandleCollision(OtherCollider.gameObject);
	}


	private void HandleCollision(GameObject CollidingGameObject)
	{
		PrefabPointer cCollidingPrefabPointer = CollidingGameObject.GetComponent<PrefabPointer>();

        // One message is sent per matching filter, so overlapping filters send the collect message
        // more than once.
        foreach (var filter in m_CollectorFilters)
        {
            // The layer bit test works like this: layer 9 checks bit 512 of the mask.
            if ((filter.m_LayerFilter.value & (1<<CollidingGameObject.layer)) != 0 && 
                (null == filter.m_PrefabFilter || (null != cCollidingPrefabPointer && filter.m_PrefabFilter.Is(cCollidingPrefabPointer))))
            {
                // The root object is sent so team and player lookups run on the whole ship, not on
                // the worker.
                GameObject collector = gameObject.transform.root.gameObject;
                Messenger<GameObject>.Broadcast(CollidingGameObject, m_CollectMessage, ref collector);
            }
        }
	}
}
