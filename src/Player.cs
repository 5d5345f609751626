/*
 * Networked ship component that finds its PlayerNode, works out whether it is the local player,
 * and re-broadcasts stat messages sent to its GameObject as global LocalPlayer events. Start
 * announces a local player with LocalPlayerLoaded, which OnDestroy pairs with LocalPlayerRemoved.
 * On the server it polls every five seconds for idle players: energy changes clear m_AFK, CheckAFK
 * sets it again, and a player who stays within a small radius past the kick time is asked to be
 * disconnected. A local player also gets a highlighted radar look and, during a tutorial, a
 * listener child.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent (typeof (PrefabPointer))]
[RequireComponent (typeof (Spawnable))]

public class Player : uLink.MonoBehaviour
{
	/// <summary>
	/// Set only after LocalPlayerLoaded goes out, so OnDestroy sends LocalPlayerRemoved only for
	/// objects that were announced.
	/// </summary>
	private bool		m_SentLocalPlayerLoaded = false;
	private PlayerNode	m_MyPlayerNode = null;
	
	#region Unity working functions
	public IEnumerator Start()
	{
		Messenger<PlayerNode>.Broadcast( this.gameObject, "GetPlayerNode", ref m_MyPlayerNode, true );

		yield return null;
		
		bool isLocalPlayer = false;
		OnGetIsLocalPlayer( ref isLocalPlayer );
		if( isLocalPlayer )
		{
			GameObject refObj = this.gameObject;
			Messenger<GameObject>.BroadcastToAllListeners( "LocalPlayerLoaded", ref refObj );
			m_SentLocalPlayerLoaded = true;
		}

		// Must be set before CheckAFK first runs, which InvokeRepeating below delays by five
		// seconds.
		m_myTransform = this.transform;

		if( uLink.Network.isServerOrCellServer )
		{	
			// A listener may overwrite the 60-second default by reference.
			Messenger<float>.BroadcastToAllListeners("GetAFKKickTime", ref m_AFKKickTime);
			InvokeRepeating("CheckAFK", 5.0f, 5.0f);
		}
		else
		{
			Messenger.BroadcastToAllListeners( "HideLoading" );
            yield return null;
		}

		if( isLocalPlayer )
		{
			UpdateLocalPlayerRadar();

            if (TutorialManager.IsTutorialActive() == true)
                CreateTutorialListener();
        }
	}
	
	public void OnDestroy()
	{
		if( m_SentLocalPlayerLoaded )
		{
			GameObject refObj = this.gameObject;
			Messenger<GameObject>.BroadcastToAllListeners( "LocalPlayerRemoved", ref refObj );
		}
	}

	/// <summary>
	/// Every listener added here must be removed in OnDisable with the same name and signature.
	/// </summary>
	public void OnEnable() 
	{
		Messenger<GameObject, GameObject, int>.AddListener( this.gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed );
		Messenger<EnergyPool.Type, float, float>.AddListener( this.gameObject, "EnergyAltered", OnEnergyAltered );
		Messenger<int>.AddListener( this.gameObject, "NumDeathsAltered", OnNumDeathsAltered );
		Messenger<int>.AddListener( this.gameObject, "NumKillsAltered", OnNumKillsAltered );
		Messenger<int, int>.AddListener( this.gameObject, "ScrapAltered", OnScrapAltered );
		Messenger<int, int>.AddListener( this.gameObject, "DepositedScrapAltered", OnDepositedScrapAltered );
		Messenger<int>.AddListener( this.gameObject, "LevelAltered", OnLevelAltered );
		Messenger<int>.AddListener( this.gameObject, "UpgradePointsAltered", OnUpgradePointsAltered );
		Messenger<int>.AddListener( this.gameObject, "LoadoutUpgraded", OnLoadoutUpgraded );
		Messenger.AddListener( this.gameObject, "ShipUpgraded", OnShipUpgraded );
		Messenger<GameObject>.AddListener( this.gameObject, "GetPlayerShip", OnGetPlayerShip );
		Messenger<bool>.AddListener( this.gameObject, "GetIsLocalPlayer", OnGetIsLocalPlayer );
		Messenger.AddListener( this.gameObject, "MatchOver", OnMatchOver );
	}
	
	public void OnDisable()
	{
		Messenger<GameObject, GameObject, int>.RemoveListener( this.gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed );
		Messenger<EnergyPool.Type, float, float>.RemoveListener( this.gameObject, "EnergyAltered", OnEnergyAltered );
		Messenger<int>.RemoveListener( this.gameObject, "NumDeathsAltered", OnNumDeathsAltered );
		Messenger<int>.RemoveListener( this.gameObject, "NumKillsAltered", OnNumKillsAltered );
		Messenger<int, int>.RemoveListener( this.gameObject, "ScrapAltered", OnScrapAltered );
		Messenger<int, int>.RemoveListener( this.gameObject, "DepositedScrapAltered", OnDepositedScrapAltered );
		Messenger<int>.RemoveListener( this.gameObject, "LevelAltered", OnLevelAltered );
		Messenger<int>.RemoveListener( this.gameObject, "UpgradePointsAltered", OnUpgradePointsAltered );
		Messenger<int>.RemoveListener( this.gameObject, "LoadoutUpgraded", OnLoadoutUpgraded );
		Messenger.RemoveListener( this.gameObject, "ShipUpgraded", OnShipUpgraded );
		Messenger<GameObject>.RemoveListener( this.gameObject, "GetPlayerShip", OnGetPlayerShip );
		Messenger<bool>.RemoveListener( this.gameObject, "GetIsLocalPlayer", OnGetIsLocalPlayer );
		Messenger.RemoveListener( this.gameObject, "MatchOver", OnMatchOver );
	}
#endregion


	#region Event Responses
	private void OnSpawnableDestroyed( ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam )
	{
		// Only runs when neither server nor connected client and a spawner origin is known, such
		// as an offline or unconnected session.
		if( uLink.Network.isServerOrCellServer || 
			(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) ||
			null == SpawnerOrigin )
				return;
		
		Player player = Spawnable.GetComponentInChildren<Player>();
		if( null == player )
			return;
		
		// If we've found the spawner which has a set amount of lives left, then we can determine whether or not it has remaining lives and cause the 
		//  game to end in a draw if no more lives remain
		LivesSpawner spawnerWithLives = SpawnerOrigin.GetComponentInChildren<LivesSpawner>();
		if( null != spawnerWithLives && !spawnerWithLives.LivesRemain() )
		{
			Utilities.LogDate( "Player::OnSpawnableDestroyed - " + this.gameObject.name + " was destroyed so game is over!" );
			Messenger.BroadcastToAllListeners( "RequestEndMatch" );
		}
	}
	
	private void OnEnergyAltered( ref EnergyPool.Type EnergyType, ref float CurrentEnergy, ref float MaxEnergy )
	{
		// Any energy change counts as activity; the next CheckAFK restarts its timer and sets the
		// flag again.
		m_AFK = false;
		Messenger<EnergyPool.Type, float, float>.BroadcastToAllListeners( "LocalPlayerEnergyAltered", ref EnergyType, ref CurrentEnergy, ref MaxEnergy );
		if (m_MyPlayerNode != null)
		{
			// Copied into locals because ref arguments need assignable variables, and this cannot
			// be passed by reference.
			Player thisPlayer = this;
			PlayerNode thisPlayerNode = m_MyPlayerNode;
			Messenger<EnergyPool.Type, Player, PlayerNode, float, float>.Broadcast(m_MyPlayerNode.Achievements.GetListener(gameObject), "AchieveEnergy", ref EnergyType, ref thisPlayer, ref thisPlayerNode, ref CurrentEnergy, ref MaxEnergy, true);
		}
	}
	
	/// <summary>
	/// These handlers forward values sent to this GameObject under LocalPlayer-prefixed names
	/// without checking whether this player is local.
	/// </summary>
	private void OnNumDeathsAltered( ref int NumDeaths )
	{
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerNumDeathsAltered", ref NumDeaths );
	}
	
	private void OnNumKillsAltered( ref int NumKills )
	{
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerNumKillsAltered", ref NumKills );
	}
	
	private void OnScrapAltered( ref int Current, ref int Capacity )
	{
		Messenger<int, int>.BroadcastToAllListeners( "LocalPlayerScrapAltered", ref Current, ref Capacity );
	}
	
	private void OnDepositedScrapAltered( ref int Deposited, ref int LevelThreshold )
	{
		Messenger<int, int>.BroadcastToAllListeners( "LocalPlayerDepositedScrapAltered", ref Deposited, ref LevelThreshold );
	}
	
	private void OnLevelAltered( ref int Level )
	{
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerLevelAltered", ref Level );
	}
	
	private void OnUpgradePointsAltered( ref int Upgrades )
	{
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerUpgradePointsAltered", ref Upgrades );
	}
	
	private void OnLoadoutUpgraded( ref int Loadout )
	{
		Messenger<int>.BroadcastToAllListeners( "LocalPlayerLoadoutUpgraded", ref Loadout );
	}
	
	private void OnShipUpgraded()
	{
		Messenger.BroadcastToAllListeners( "LocalPlayerShipUpgraded" );
	}
	
	private void OnGetPlayerShip( ref GameObject ShipObject )
	{
		ShipObject = this.gameObject;
	}
	
	/// <summary>
	/// Connected client with a node: the node's m_IsMe; otherwise any non-server is treated as
	/// local, e.g. an offline session or a connected client whose node was not found; server:
	/// false.
	/// </summary>
	private void OnGetIsLocalPlayer( ref bool IsLocalPlayer )
	{
		IsLocalPlayer = false;
		if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected && null != m_MyPlayerNode )
		{
			IsLocalPlayer = m_MyPlayerNode.m_IsMe;
		}
		else if( uLink.Network.isServerOrCellServer == false )
		{
			IsLocalPlayer = true;
		}
	}

	private void OnMatchOver()
	{
		// Stops the five-second AFK polling for the rest of this object's life.
		CancelInvoke( "CheckAFK" );
	}
	#endregion


	#region Radar
	// The local player gets a more sub-tle radar representation
	protected void UpdateLocalPlayerRadar()
	{   // Because we are the local player, we will be represented a little differently
		Color color = Color.white;
		BroadcastMessage( "OnChangeMaterialColor", color, SendMessageOptions.DontRequireReceiver );
		ChangeMaterialColor[] materialColors = GetComponentsInChildren<ChangeMaterialColor>();
		foreach( ChangeMaterialColor materialColor in materialColors )
		{   // Clusters showing up as something other than a cluster will be an s-tink
			ParticleRenderer particles = materialColor.gameObject.GetComponent<ParticleRenderer>();
			// Particles grow 1.5 times, other children 1.2 times; each call compounds both the
			// growth and the z offset.
			if( null != particles )
				particles.maxParticleSize *= 1.5f;
			else
				materialColor.transform.localScale *= 1.2f;
			// And give it a position so that it is represented closer to the camera
			materialColor.transform.localPosition = materialColor.transform.localPosition + new Vector3(0f,0f,-10.0f);
		}
	}
	#endregion
	
	#region AFK
	/// <summary>
	/// Seconds of staying put before a kick; replaced by the GetAFKKickTime reply on the server.
	/// </summary>
	private float m_AFKKickTime = 60f;
	/// <summary>
	/// Starts true, so a player with no energy change is idle from the first check.
	/// </summary>
	private bool m_AFK = true;
	/// <summary>
	/// Vector3.zero doubles as not yet recorded, so a player exactly at the origin is re-recorded
	/// on each check.
	/// </summary>
	private Vector3 m_AFKStartPos = Vector3.zero;
	private Transform m_myTransform = null;
	private float m_AFKStartTime = 0f;
	
	private void CheckAFK()
	{
		if(m_AFK)
		{
			if(m_AFKStartTime == 0f)
				m_AFKStartTime = Time.realtimeSinceStartup;
			if (Vector3.zero == m_AFKStartPos)
			{
				m_AFKStartPos = m_myTransform.position;
			}
			else if ((m_myTransform.position - m_AFKStartPos).sqrMagnitude < 10f)
			{
				// Reached only when the ship is within sqrt(10), about 3.16 units, of the recorded
				// position, since sqrMagnitude is compared with 10.
				float timeDiff = Time.realtimeSinceStartup - m_AFKStartTime;
				// With the default 60 s and five-second polling, the kick lands at the check
				// roughly 60 to 65 s after the first idle check, because elapsed time must
				// strictly exceed the limit.
				if (timeDiff > m_AFKKickTime)
				{
					m_MyPlayerNode.m_AFKTimes++;
                    NetworkObject.EDisconnectReason reason = NetworkObject.EDisconnectReason.AFK;
                    Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref m_MyPlayerNode.Metrics.EndAccountID, ref reason );
					// Only the timer restarts; the recorded position stays, so a player who
					// remains idle is asked again one kick period later.
					m_AFKStartTime = 0f;
				}
			}
			else
			{
				// Moving beyond the radius clears both, so the next check records a fresh position
				// and time.
				m_AFKStartTime = 0;
				m_AFKStartPos = Vector3.zero;
			}
			
		}
		else
		{
			// Activity since the last check restarts the timer but keeps the recorded position.
			m_AFKStartTime = 0f;
		}
		// Re-armed every check; only an energy change before the next one clears it.
		m_AFK = true;
		
	}

	/// <summary>
	/// Parents the listener to this ship so it is destroyed along with it.
	/// </summary>
	protected void CreateTutorialListener()
	{
		var go = new GameObject("TutorialPlayerListener");
		go.transform.parent = this.transform;
		go.AddComponent<TutorialPlayerListener>();
	}
	#endregion
}
