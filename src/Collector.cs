/*
 * At Awake, builds a child trigger sphere that carries a CollectorWorker, configured with this
 * component's collect message and filters, so objects entering the sphere are sent that message
 * naming the collector's root object.
 */
using System;
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

public class Collector : MonoBehaviour
{
	[Serializable]
	public class CollectorFilter
	{
		public LayerMask m_LayerFilter;
		public PrefabPointer m_PrefabFilter;
	}

	public float m_Radius = 0f;
	public Vector3 m_Offset = Vector3.zero;
	public string m_CollectMessage = "Collect";
	public string m_WorkerLayer = "Collector";
	public bool m_ServerOnly = true;
	public float m_OnlineRadiusFactor = 2f;
	public CollectorFilter[] m_CollectorFilters;

	public void Awake()
	{
		// When m_ServerOnly is set, a connected client builds no sphere, so collection happens
		// only on the server or offline.
		if (!m_ServerOnly || !(Network.isClient && Network.status == NetworkStatus.Connected))
		{
			GameObject cCollectWorker = new GameObject("CollectorWorker");
			cCollectWorker.layer = LayerMask.NameToLayer(m_WorkerLayer);
	
			SphereCollider cCollectWorkerSphere = cCollectWorker.AddComponent<SphereCollider>();
			cCollectWorkerSphere.isTrigger = true;
	
			Arbiter.PlayerMode cPlayerMode = Arbiter.PlayerMode.Singleplayer;
			Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref cPlayerMode);
			// Example: a radius of 3 with the default factor of 2 becomes 6 in multiplayer.
			if (cPlayerMode == Arbiter.PlayerMode.Multiplayer)
				m_Radius *= m_OnlineRadiusFactor;
			cCollectWorkerSphere.radius = m_Radius;
	
			CollectorWorker cCollectorWorkerScript = cCollectWorker.AddComponent<CollectorWorker>();
			cCollectorWorkerScript.SetCollectMessage(m_CollectMessage);
			cCollectorWorkerScript.SetCollectorFilters(m_CollectorFilters);
	
			cCollectWorker.transform.parent = gameObject.transform;
			// Placing the child under this transform at m_Offset keeps the sphere moving with the
			// collector.
			cCollectWorker.transform.localPosition = m_Offset;
		}
	}
}
