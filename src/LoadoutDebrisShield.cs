using System;
using System.Collections;
using UnityEngine;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;
using NetworkView = uLink.NetworkView;

/// <summary>
/// Holds up to m_AccumulatedDebrisCapacity debris objects as children orbiting the owner. The
/// server or offline game owns the list. Connected clients mirror it through index-based collect
/// and remove messages, so client list order must match the server's.
/// </summary>
[RequireComponent(typeof(Collector))]
public class LoadoutDebrisShield : Loadout
{
	public string			m_LayerForCollectedDebris = "DebrisShield";
	public string			m_LayerForCollectedDebrisClient = "DebrisShieldClient";
	public float			m_OrbitDegreesPerSecond = 90.0f;
	public int				m_AccumulatedDebrisCapacity = 4;
	public BasicEffect		m_AccumulateStartEffect;
	public BasicEffect		m_AccumulateEffect;
	private float			m_DebrisRadius;
	private ArrayList		m_AccumulatedDebris = new ArrayList();	// <GameObject>, the debris shield; not a Projectile, since the projectile can be removed through use
	private BasicEffect		m_AccumulateEffectInstance;
	private float			m_LastOwnerLocalRotationZ;
	private int				m_AssumedFireIndex;

	//---------------------//
	//-- Awake  -----------//
	//---------------------//
	public override void Awake()
	{
		// RequireComponent ensures the Collector exists here.
		m_DebrisRadius = GetComponent<Collector>().m_Radius;

		base.Awake();
	}

	//---------------------//
	//-- Start  -----------//
	//---------------------//
	public override void Start()
	{
		base.Start();

		// Seeds the last rotation, so the first orbit update does not treat the owner's whole
		// rotation as a one-frame change.
		m_LastOwnerLocalRotationZ = GetOwnerLocalRotationZ();

		// For debris with network send
		if ( null != m_Owner && ( ( Network.isClient && Network.status == NetworkStatus.Connected ) || Network.isServerOrCellServer) )
		{
			// Only in networked games. This gives the owner the RPC entry points for client
			// collect and remove.
			m_Owner.AddComponent<LoadoutDebrisShieldNetwork>();
		}
	}

	//----------------------------------------------------------------------------//
	//-- OnEnable     ------------------------------------------------------------//
	//----------------------------------------------------------------------------//
	public override void OnEnable()
	{
		base.OnEnable();
		Messenger<GameObject>.AddListener(gameObject, "AttemptDebrisShieldCollect", OnAttemptDebrisShieldCollect);
		Messenger<GameObject>.AddListener(gameObject, "AttemptAutoDebrisShieldCollect", OnAttemptAutoDebrisShieldCollect);

		Messenger<int, Vector3, Quaternion>.AddListener(gameObject, "ClientDebrisShieldCollect", OnClientDebrisShieldCollect);
		Messenger<int, bool>.AddListener(gameObject, "ClientDebrisShieldRemove", OnClientDebrisShieldRemove);

		Messenger<bool>.AddListener(gameObject, "GetHasDebris", OnGetHasDebris);
		Messenger<Projectile>.AddListener(gameObject, "RetrieveDebris", OnRetrieveDebris);
	}

	//----------------------------------------------------------------------------//
	//-- OnDisable     -----------------------------------------------------------//
	//----------------------------------------------------------------------------//
	public override void OnDisable()
	{
		base.OnDisable();
		Messenger<GameObject>.RemoveListener(gameObject, "AttemptDebrisShieldCollect", OnAttemptDebrisShieldCollect);
		Messenger<GameObject>.RemoveListener(gameObject, "AttemptAutoDebrisShieldCollect", OnAttemptAutoDebrisShieldCollect);

		Messenger<int, Vector3, Quaternion>.RemoveListener(gameObject, "ClientDebrisShieldCollect", OnClientDebrisShieldCollect);
		Messenger<int, bool>.RemoveListener(gameObject, "ClientDebrisShieldRemove", OnClientDebrisShieldRemove);

		Messenger<bool>.RemoveListener(gameObject, "GetHasDebris", OnGetHasDebris);
		Messenger<Projectile>.RemoveListener(gameObject, "RetrieveDebris", OnRetrieveDebris);
	}

	//---------------------//
	//-- Update  ----------//
	//---------------------//
	public override void Update()
	{
		base.Update();

		// No update beyond this point if we don't have a owner
		if ( null == m_Owner)
			return;

		UpdateDebrisOrbit();
	}

	//---------------------//
	//-- Collect Msgs -----//
	//---------------------//
	private void OnAttemptDebrisShieldCollect(ref GameObject CandidateGameObject)
	{
		AttemptDebrisShieldCollect(CandidateGameObject);
	}
	
	private void OnAttemptAutoDebrisShieldCollect(ref GameObject AutoAccumulateDebrisPrefab)
	{
		AttemptAutoDebrisShieldCollect(AutoAccumulateDebrisPrefab);
	}

	//---------------------//
	//-- AccumulateDebris -//
	//---------------------//
	private bool CanAccumulateDebris()
	{
		// A capacity of zero or less means nothing is ever collected.
		return m_AccumulatedDebris.Count < m_AccumulatedDebrisCapacity;
	}

	//---------------------//
	//-- HasDebris        -//
	//---------------------//
	private bool HasDebris()
	{
		return m_AccumulatedDebris.Count > 0;
	}

	//---------------------//
	//-- AttemptClean     -//
	//---------------------//
	private void HousecleanAccumulatedDebris()
	{
		// Clients never prune, because their list positions must stay aligned with the indices the
		// server sends in removals.
		if ( Network.isClient && Network.status == NetworkStatus.Connected )
			return;

		// Walks backwards so RemoveAt does not skip an entry. Destroyed objects compare equal to
		// null through Unity's equality operator.
		for( int k=m_AccumulatedDebris.Count-1; k >=0 ; k-- )
		{
			if ( null == m_AccumulatedDebris[k] as GameObject )
			{
				m_AccumulatedDebris.RemoveAt(k);
			}
		}
	}

	//---------------------//
	//-- AttemptCollect  --//
	//---------------------//
	private void AttemptDebrisShieldCollect( GameObject CandidateGameObject)
	{
		if ( null == m_Owner ) // Can't collect without a owner
			return;

		DebrisShieldCollectable debrisShieldCollectable = CandidateGameObject.GetComponent<DebrisShieldCollectable>();
		if ( null == debrisShieldCollectable ) // Must be an actual piece of debris
			return;

		// A connected client destroys its local candidate without adding it, and the server's
		// collect RPC adds the shield copy. When full, the candidate is left in the world.
		if ( Network.isClient && Network.status == NetworkStatus.Connected )
		{
			// The server will tell us whether we want to really collect it, so we'll just dispose of the local copy
			if ( CanAccumulateDebris() )
			{
				// Dispose of prefab local version
				Messenger.Broadcast(CandidateGameObject, "PrepareForSilentDeath");
				Destroy(CandidateGameObject);
			}
		}
		else
		{
			// Prunes first so destroyed entries do not count toward capacity.
			HousecleanAccumulatedDebris();
			
			if ( CanAccumulateDebris() )
			{
				Utilities.AssignHierarchyLayer( CandidateGameObject, m_LayerForCollectedDebris );

				OnNewDebrisAdded(CandidateGameObject);

				if ( Network.isServerOrCellServer && null != m_Owner.GetComponent<NetworkView>() )
				{
					int prefabIndex = -1;
					Messenger<int>.Broadcast(CandidateGameObject, "GetPrefabIndexCached", ref prefabIndex);
				}
			}
		}
	}
	
	//--------------------------------//
	//-- AttemptAutoCollect          //
	//-------------------------------//
	private void AttemptAutoDebrisShieldCollect( GameObject AutoAccumulateDebrisPrefab )
	{
		HousecleanAccumulatedDebris();
		if ( CanAccumulateDebris() )
		{
			// What we'll do this time is spawn prefabs at an orbit around the owner
			
			// Get local position offset
			Vector3 localPosition = transform.position;
			
			// Select a location
			float angleLocation = UnityEngine.Random.Range(0.0f, Mathf.PI*2.0f);
			
			// Use that location to put the prisms correctly about the circle
			localPosition.x += Mathf.Cos(angleLocation)*m_DebrisRadius;
			localPosition.y += Mathf.Sin(angleLocation)*m_DebrisRadius;
			
			GameObject debris = Instantiate( AutoAccumulateDebrisPrefab, localPosition, transform.rotation) as GameObject;
			
			// Goes through the normal collect path, so the prefab needs a DebrisShieldCollectable.
			// Without one, the spawned copy stays in the world uncollected.
			AttemptDebrisShieldCollect( debris.gameObject );
		}
	}
	
	//------------------------//
	//-- GetHasDebris       --//
	//------------------------//
	private void OnGetHasDebris( ref bool HasDebrisReturned )
	{
		HousecleanAccumulatedDebris();

		HasDebrisReturned = HasDebris();
	}

	//------------------------//
	//-- NewDebrisAdded     --//
	//------------------------//
	private void OnNewDebrisAdded( GameObject GameObjectBeingAdded )
	{
		// Tell Debris its being picked up
		GameObjectBeingAdded.BroadcastMessage( "OnCancelSelfDestruct", SendMessageOptions.DontRequireReceiver );
		
		// Tell the mines collected that they pre-exist in a debrisShield
		GameObject ownerGameObject = m_Owner;
		Loadout loadoutGameObject = this;
		Messenger<GameObject, GameObject, Loadout>.BroadcastToAllListeners( "PreAddedToDebrisShield", ref GameObjectBeingAdded, ref ownerGameObject, ref loadoutGameObject );

		// Ignore Collisions with owner
		Utilities.IgnoreCollisionBetweenHierarchies(m_Owner.transform.gameObject, GameObjectBeingAdded, true );
		
		// Place collected as a child of the debr ishield
		GameObjectBeingAdded.transform.parent = this.gameObject.transform;
		
		// Apply pickup effect, and accumulation effect
		BasicEffect.PlayEffect(GameObjectBeingAdded, m_AccumulateStartEffect, null, false, -2);
		// Only the latest accumulate effect is tracked, so firing stops only that one.
		m_AccumulateEffectInstance = BasicEffect.PlayEffect(GameObjectBeingAdded, m_AccumulateEffect, null, false, -2);
		
		// Appended last, so the list is in collection order and index 0 is the oldest piece.
		m_AccumulatedDebris.Add(GameObjectBeingAdded);

		// Disable Any LoadoutMines if we're actually mines
		Messenger.Broadcast( GameObjectBeingAdded, "ForGameVisualOnly");
	}

	//-------------------------//
	//-- OnClientDebrisShield -//
	//-------------------------//
	protected void OnClientDebrisShieldCollect(ref int PrefabIndex, ref Vector3 Position, ref Quaternion Rotation )
	{
		GameObject prefab = null;
		Messenger<int, GameObject>.BroadcastToAllListeners("GetPrefabFromIndex", ref PrefabIndex, ref prefab);
		GameObject newInstance = GameObject.Instantiate(prefab) as GameObject;
		Utilities.AssignHierarchyLayer(newInstance, m_LayerForCollectedDebrisClient);
		OnNewDebrisAdded(newInstance);


		// Place it in the correct Position/Rotation
		newInstance.transform.localPosition = Position;
		newInstance.transform.localRotation = Rotation;
	}
	
	//-------------------------//
	//-- OnClientDebrisShield -//
	//-------------------------//
	private void OnClientDebrisShieldRemove( ref int Index, ref bool RemoveDeathEffect )
	{
		// Index is a position in the server's list and must be within this list.
		GameObject removalGameObject = m_AccumulatedDebris[Index] as GameObject;
		
		if ( null != removalGameObject)
		{
			// If we are not removing due to a direct use of the debris, indicate it being done
			if ( RemoveDeathEffect)
			{
				Messenger.Broadcast(removalGameObject, "PrepareForSilentDeath");
			}
			
			Destroy(removalGameObject);
		}
		
		// Remove it from the array
		m_AccumulatedDebris.RemoveAt(Index);
		
		// Keeps the assumed index on the same unfired entry. For example, assumed 2 with index 0
		// removed gives 1, never below 0.
		if ( Index <= m_AssumedFireIndex )
		{
			// Shift the assumed index back if necessary
			m_AssumedFireIndex = Mathf.Max(0, m_AssumedFireIndex-1);
		}
	}

	//--------------------------//
	//-- RetrieveDebris       --//
	//-------------------------//
	private void OnRetrieveDebris( ref Projectile RetrievedDebrisProjectile )
	{
		RetrievedDebrisProjectile = RetrieveDebrisProjectile();
	}

	//----------------------------//
	//-- GetFireIndex (network) --//
	//---------------------------//
	// For server, this is the zero'th element
	// For network clients, this is the "assumed fire element", so that each time the player fires, the 
	// next debris shows up firing from the client perspective
	// returns true if it got a fire index, false otherwise
	private bool GetFireIndex(ref int FireIndex)
	{
		if ( Network.isClient && Network.status == NetworkStatus.Connected )
		{
			// The client has already shown every piece it holds as fired, and waits for the
			// server's removals.
			if ( m_AssumedFireIndex >= m_AccumulatedDebris.Count )  // assumed rendering catching up the server
				return false;

			FireIndex = m_AssumedFireIndex;
		}
		else
		{
			FireIndex = 0;
		}

		return true;
	}

	//-------------------------//
	//-- RetrieveDebris      --//
	//-------------------------//
	// Called by LoadoutDebrisAccelerator when the user fires, and gets raw projectile debris to fire from his device
	private Projectile RetrieveDebrisProjectile()
	{
		Projectile rawDebris = null;

		HousecleanAccumulatedDebris();
		
		if ( HasDebris() )
		{
			// Use the assumption that the next debris is the zero'th
			int DebrisIndex = 0;
			
			if ( GetFireIndex( ref DebrisIndex  ) )
			{
				// Convert it to GameObject from array stored
				GameObject debrisGameObject = m_AccumulatedDebris[DebrisIndex] as GameObject;
				if (null != debrisGameObject)
				{
					// Messenger to the debris before it gets de-parented
					GameObject ownerGameObject = m_Owner;
					Loadout loadoutGameObject = this;

					Messenger<GameObject, GameObject, Loadout>.Broadcast(debrisGameObject, "PreFiredFromDebrisShield", ref debrisGameObject, ref ownerGameObject, ref loadoutGameObject, false);

					// Stop the accumulate effect
					BasicEffect.StopEffect(ref m_AccumulateEffectInstance);

					// NETWORK: 
					if ( ( Network.isClient && Network.status == NetworkStatus.Connected ) || Network.isServerOrCellServer)
					{
						// Server or client in network game
						if ( !NetworkHelpers.IsServerOnlyCreation(debrisGameObject) || Network.isServerOrCellServer )
						{
							// Get Prefab information from it, for network instantiation
							int prefabIndex = -1;
							Messenger<int>.Broadcast(debrisGameObject, "GetPrefabIndexCached", ref prefabIndex);
							
							GameObject prefab = null;
							Messenger<int, GameObject>.BroadcastToAllListeners("GetPrefabFromIndex", ref prefabIndex, ref prefab);

							// Instantiate a raw one to shoot
							GameObject newObject = Instantiate(prefab, m_Owner.transform.position, m_Owner.transform.rotation) as GameObject;

							rawDebris = newObject.GetComponent<Projectile>();
						}
					}
					else
					{
						// Offline game
						Projectile debrisPrefab = debrisGameObject.GetComponent<Projectile>();
						if ( null != debrisPrefab)
						{
							debrisPrefab.transform.parent = debrisPrefab.transform;

							// Instantiate an offline
							rawDebris = Instantiate( debrisPrefab, m_Owner.transform.position, m_Owner.transform.rotation) as Projectile;
						}
					}

					// Dispose of accumulated one
					if ( !Network.isClient || Network.status != NetworkStatus.Connected)
					{
						Messenger.Broadcast(debrisGameObject, "PrepareForSilentDeath");
						Destroy( debrisGameObject );
						m_AccumulatedDebris.RemoveAt(DebrisIndex);
					}
					else // CLIENT: On a networked client, force the client to retain the items until is gets removal message from the server
					{
						m_AssumedFireIndex++;
					}
				}
			}
		}

		
		return rawDebris;
	}

	//------------------------//
	//-- GetOwnerRotationZ  --//
	//-----------------------//
	private float GetOwnerLocalRotationZ()
	{
		if ( null == m_Owner )
			return 0f;
		
		return m_Owner.transform.localRotation.eulerAngles.z;
	}
	
	//------------------------//
	//-- UpdateDebrisOrbit  --//
	//-----------------------//
	private void UpdateDebrisOrbit()
	{
		// Rotate Debris shield as a whole
		
		// I don't know why this has to be done, but there is a small z rotation imparted to the debris Shield, even if the parent does not have one, and seemingy, even if the rotation has been stripped from the hierarchy.
		// To remedy this: calculate the current rotation, subtract the last frame's rotation, and factor it in as a degrees/second rotation as well
		
		float ownerLocalRotationZ = GetOwnerLocalRotationZ();
		// Subtracting the owner's own z change cancels it. For example, 90 deg/s over 0.02 s is
		// 1.8 deg, and with the owner turning 0.5 deg the shield rotates 1.3 deg. Crossing the
		// 0/360 wrap is off by exactly one full turn, which gives the same orientation.
		float ownerDeltaRotation = ownerLocalRotationZ - m_LastOwnerLocalRotationZ;
		
		transform.Rotate(0.0f,0.0f,( m_OrbitDegreesPerSecond*Time.deltaTime ) - ownerDeltaRotation, Space.World );

		// Store for next calculation
		m_LastOwnerLocalRotationZ = ownerLocalRotationZ;

	}
}
