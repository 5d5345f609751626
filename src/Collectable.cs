/*
 * Implements a pickup that decides who may take it, hides itself from players it is not meant for,
 * and removes itself when taken or when its lifetime runs out. The listeners registered in
 * OnEnable receive "Collect" messages, and Collect checks the account or team rule and the
 * collector's capacity, then marks the pickup as taken. The server, or a game with no connection,
 * then tells clients through RPCCollected or a one-off and self-destructs. An optional lifetime
 * schedules SelfDestruct and, through m_ExpiringTimer, a warning effect shortly before it.
 * PoolAwake reruns Init and Start so a pooled instance starts again from a clean state.
 */
using System;
using UnityEngine;
using uLink;
using NetworkView = uLink.NetworkView;

[RequireComponent(typeof(Spawnable))]
public class Collectable : ActOnDisable
{
	/// <summary>
	/// A negative value means no lifetime, so Init creates no timer and OnEnable schedules no
	/// SelfDestruct.
	/// </summary>
	public float m_Lifetime = -1f;
	public BasicEffect m_CollectEffect;
	public BasicEffect m_ExpireEffect;
	public BasicEffect m_ExpiringEffect;
	public float m_ExpiringDuration;
	public float m_CantPickUpColorMultiplyer = 0.2f;
	//A value of -1 indicates that this collectable is for everybody.
	//Any other value should point to a specific player. This value is set by the collectable's spawner
	//NOTE that this is only for collectables spawned by SP. 
	//MP collectables don't have a visualization on all the clients
	public long m_ForAccountID = -1;
	public string	m_MessageSendOnCollect = string.Empty;
	protected bool	m_IsCollected;
	protected bool m_EnabledAtAwake = true;
	protected Timer m_ExpiringTimer;
	protected int m_CachedTeam = -1;
	/// <summary>
	/// Set only by RPCCollected on a connected client and compared with the local ship's view in
	/// OnDisableAction.
	/// </summary>
	protected NetworkViewID m_WhoCollectedMeID;
	
	
	#region Mono
	public override void Awake()
	{
		base.Awake();
		// The enabled state is kept so that PoolAwake can restore it on each reuse from the pool.
		m_EnabledAtAwake = enabled;
		m_ExpiringDuration = Mathf.Max(m_ExpiringDuration, 0.0f);
		
		// On a connected client the layer becomes whatever the "GetNoShipCollisionLayer" query
		// returns, or 0 if no listener answers.
		if (Network.isClient && Network.status == NetworkStatus.Connected)
		{
			int cLayer = 0;
			Messenger<int>.BroadcastToAllListeners("GetNoShipCollisionLayer", ref cLayer);
			gameObject.layer = cLayer;
		}
		
		Init();
	}
	
	
	public void PoolAwake()
	{
		Init();
		
		if (enabled != m_EnabledAtAwake)
		{
			enabled = m_EnabledAtAwake;
		}
		
		if (enabled)
		{
			// Unity runs Start only once per object, so a zero-delay Invoke runs it again on the
			// next frame for the reused instance.
			Invoke("Start", 0.0f);
		}
	}
	
	
	private void Init()
	{
		if (m_Lifetime >= 0.0f)
		{
			// Example: a lifetime of 10 and an expiring duration of 3 give a 7 s timer, so the
			// expiring effect plays at 7 s and SelfDestruct runs at 10 s. A duration of 15 is
			// clamped to 10, which gives a 0 s timer.
			m_ExpiringDuration = Mathf.Min(m_ExpiringDuration, m_Lifetime);
			m_ExpiringTimer = new Timer(m_Lifetime - m_ExpiringDuration, false);
		}

		m_IsCollected = false;
		// Reset to -1 so that Start asks for the team again; -1 means no team restriction.
		m_CachedTeam = -1;
		m_WhoCollectedMeID = NetworkViewID.unassigned;
	}
	
	
	public override void OnEnable()
	{
		base.OnEnable();
		
		Messenger<GameObject>.AddListener(gameObject, "Collect", OnCollect);
		Messenger<bool>.AddListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);
		Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
		Messenger<Int64>.AddListener(gameObject, "SetCollectablePlayer", OnSetCollectablePlayer);
		
		// Only the server or an offline game schedules the timed self-destruct, because connected
		// clients wait for the networked destroy.
		if (!Network.isClient || Network.status != NetworkStatus.Connected)
		{
			if (m_Lifetime >= 0.0f)
			{
				Invoke("SelfDestruct", m_Lifetime);
			}
		}
	}
	
	
	public override void OnDisable()
	{
		base.OnDisable();
		
		Messenger<GameObject>.RemoveListener(gameObject, "Collect", OnCollect);
		Messenger<bool>.RemoveListener(gameObject, "SetDestroyFlag", OnSetDestroyFlag);
		Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);	
		Messenger<Int64>.RemoveListener(gameObject, "SetCollectablePlayer", OnSetCollectablePlayer);
		
		// Cancels the pending SelfDestruct and the deferred UpdateMaterial so a disabled or pooled
		// instance does not fire them later.
		CancelInvoke();
	}
	
	
	public void Start()
	{
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_CachedTeam, true);
				
		if (!Network.isServerOrCellServer)
		{
			UpdateMaterial();	
			
			//unfortunately, we can't get the team until a few frames have passed...
			if (null != GetComponent<SpawnChildObjects>())
			{
				// Runs UpdateMaterial again on the next frame, once the team has had time to
				// become available.
				Invoke("UpdateMaterial", 0.0f);
			}
		}
	}
	
	public void Update()
	{
		UpdateExpiringTimer();
	}
	
	protected void UpdateMaterial()
	{
		int cLocalPlayersTeam = -1;		
		Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref cLocalPlayersTeam);
		UpdateMaterial(cLocalPlayersTeam);
	}
	
	protected void UpdateMaterial(int PlayersTeam)
	{
		// Visibility rule: a pickup with no owner is hidden only when both teams are known and
		// differ. For example, team 1 against a local team of 2 is hidden, and if either team is
		// -1 it stays visible.
		if(m_ForAccountID==-1)
		{	// there is no specific player asigned to me. So
			// check the teams...			
			if(m_CachedTeam != -1 && PlayersTeam != -1 && m_CachedTeam != PlayersTeam)
			{
				SetVisibleRecursively(false);				
			}
			else
			{
				SetVisibleRecursively(true);
			}
		}
		else
		{
			//this collectable is for a specific player...
			long cEndID = -1;
			// If no listener answers, cEndID stays -1, and this never matches an assigned account,
			// so the pickup stays hidden.
			Messenger<Int64>.BroadcastToAllListeners("DrameLor:GetLocalAccountID", ref cEndID);
			if(m_ForAccountID != cEndID)
			{
				SetVisibleRecursively(false);			
			}
			else
			{
				SetVisibleRecursively(true);
			}
		}
	}
	
	
	protected void SetVisibleRecursively(bool visible)
	{
		// Passing true includes inactive children, so their renderers are hidden or shown as well.
		Renderer[] cRenderers = GetComponentsInChildren<Renderer>(true);
		
		foreach(Renderer cRenderer in cRenderers)
		{
			cRenderer.enabled = visible;	
		}
	}
	#endregion
	
	protected override void  OnDisableAction()
	{
		//A collectable will only expire for the client who collected it
		if (m_IsCollected && Network.isClient && Network.status == NetworkStatus.Connected)
		{
			GameObject PlayerShip = null;
			Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref PlayerShip);
			if (null != PlayerShip)
			{
				NetworkView cView = PlayerShip.GetComponent<NetworkView>();
				// On a connected client the collected flag only counts if the local ship is the
				// recorded collector; for everyone else the disappearance plays as an expiry.
				if (null != cView && cView.viewID != m_WhoCollectedMeID)
				{
					m_IsCollected = false;
				}
			}
		}
		
		if (!m_IsCollected)
		{
			BasicEffect.PlayEffect(gameObject, m_ExpireEffect, null, false, -2, false, null, null);
		}
		else
		{
			BasicEffect.PlayEffect(gameObject, m_CollectEffect, null, false, -2, false, null, null);
		}
		
		// The base action runs after the effect has been chosen and started.
		base.OnDisableAction();
	}
	
	
	#region collectable
	
	
	/// <summary>
	/// Checks if Collector is full.
	/// </summary>
	/// <returns><c>true</c> if the collector can't take this collectable; the base implementation returns <c>false</c>.</returns>
	protected virtual bool TestifFull(GameObject Collector)
	{
		return false;
	}
	
	/// <summary>
	/// Handles Collection. Use Collector to apply the collectable to.
	/// May be overriden for special collectables.
	/// </summary>
	/// <returns><c>true</c> if applied; <c>false</c> if denied.</returns>
	protected virtual bool Collect(GameObject Collector)
	{
		// A pickup that is already collected cannot be claimed again.
		if (m_IsCollected)
			return false;
		
		//Check if this collectible is "personal"
		bool cIsForMe = false;
		// A personal pickup is accepted only when the collector's PlayerNode reports the same
		// account id; if no node answers, the collector is refused.
		if(m_ForAccountID != -1)
		{
			PlayerNode cPlayerNode = null;
			Messenger<PlayerNode>.Broadcast(Collector, "GetPlayerNode", ref cPlayerNode, true);
			if(cPlayerNode != null && m_ForAccountID == cPlayerNode.Metrics.EndAccountID)
			{
				cIsForMe = true;
			}
		}
		else
		{
			bool cProceed = true;
	        // With a known pickup team, a collector whose team query goes unanswered keeps -1 and
	        // is refused.
	        if (m_CachedTeam != -1)
	        {
	            int collectorTeam = -1;
	            Messenger<int>.Broadcast(Collector, "GetTeam", ref collectorTeam, true);
	            cProceed = (collectorTeam == m_CachedTeam);
	        }
			
			if(cProceed)
			{
				cIsForMe = true;
			}
		}
		
		
		//wasn't for me...
		if(!cIsForMe)
			return false;
		
		
		if (TestifFull(Collector))
        {
            return false;
        }

		if(m_ExpiringTimer != null)
		{
			// Elapsing the timer stops UpdateExpiringTimer from advancing it, so the expiring
			// effect cannot fire after the pickup is taken.
			m_ExpiringTimer.Elapse();
		}

        m_IsCollected = true;
		if(!string.IsNullOrEmpty(m_MessageSendOnCollect))
			Messenger.BroadcastToAllListeners(m_MessageSendOnCollect);
        // This object's own OnSetDestroyFlag also receives the message, which sets m_IsCollected
        // to true again.
        Messenger<bool>.Broadcast(gameObject, "SetDestroyFlag", ref m_IsCollected);
        // The tutorial message is sent only offline, meaning neither on a server nor on a
        // connected client.
        if (!Network.isServerOrCellServer && !(Network.isClient && Network.status == NetworkStatus.Connected))
        {
	        Messenger.BroadcastToAllListeners("TutorialCollectableObtained");
		}
		
		if (!Network.isClient || Network.status != NetworkStatus.Connected)
        {
			if (Network.isServerOrCellServer)
			{
				NetworkView CollectorView = Collector.GetComponent<NetworkView>();
				if (null != CollectorView)
				{
		            if (null != networkView)
					{
						// Clients receive the collector's view id in RPCCollected, which
						// OnDisableAction later compares with their own ship.
						NetworkManager.RPC(networkView, "RPCCollected", RPCMode.Others, CollectorView.viewID);
					}
					else if(null != NetworkObject.sm_Self) //server-only object
					{
						// A pickup that exists only on the server has no network view, so clients
						// are told through its one-off unique id instead.
						NetworkOneOff cOneOff = GetComponent<NetworkOneOff>();
						if(null != cOneOff)
						{
							NetworkObject.sm_Self.ClientOneOffCollected(cOneOff.GetUniqueID(), CollectorView.viewID);
						}
					}
				}
			}
			
	        SelfDestruct();
        }
		
		return true;
        
	}
	
	
	private void SelfDestruct()
	{
		// A networked object on the server is removed on every peer; any other object goes back to
		// the pool.
		if (Network.isServerOrCellServer && null != networkView) 
		{
			Network.Destroy(gameObject);
		}
		else
		{
			GameObjectPoolManager.Destroy(gameObject, true);
		}	
	}
	
	
	private void OnCancelSelfDestruct()
	{
		CancelInvoke("SelfDestruct");
	}
	
	
	private void OnCollect(ref GameObject CollectorGameObject)
	{
		Collect(CollectorGameObject);
	}
	
	
	private void UpdateExpiringTimer()
	{
		// A timer exists only when there is a lifetime, and the effect fires once, on the frame
		// the timer first reports elapsed.
		if (null != m_ExpiringTimer && !m_ExpiringTimer.GetIsElapsed())
		{
			m_ExpiringTimer.Update(Time.deltaTime);
			if (m_ExpiringTimer.GetIsElapsed())
			{
				BasicEffect.PlayEffect(gameObject, m_ExpiringEffect, null, false, -2, false, null, null);
			}
		}	
	}
	
	
	public void OnSetDestroyFlag(ref bool DestroyFlag)
	{
		m_IsCollected = DestroyFlag;
	}
	
	
	[RPC]
	public void RPCCollected(NetworkViewID CollectorID)
	{
		// Ignored on the server and offline, where Collect has already set the state.
		if (Network.isClient && Network.status == NetworkStatus.Connected)
		{
			m_IsCollected = true;
			m_WhoCollectedMeID = CollectorID;
		}
	}
	
	
	#endregion
	
	#region messages
	
	public void OnSetLocalTeam(ref int LocalTeam)
	{
		UpdateMaterial(LocalTeam);
	}
	/// <summary>
	/// Visibility is not updated here; it changes on the next call to UpdateMaterial.
	/// </summary>
	public void OnSetCollectablePlayer(ref long player)
	{
		m_ForAccountID = player;
	}
	#endregion
}
