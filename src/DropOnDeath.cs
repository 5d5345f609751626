/*
 * Spawns copies of m_DropPrefab when the destroyed-spawnable message names this object, unless
 * this peer is a connected client. Each of the m_MaxDropCount tries rolls against m_ChanceToDrop.
 * Each drop is placed at the destroyed object's position and given the destroying team. It is kept
 * from colliding with the destroyed hierarchy and can inherit its velocity plus a random push.
 * Drops are network-instantiated on a server when the prefab has a NetworkView; otherwise they are
 * made through the pool manager.
 */
using UnityEngine;
using uLink;
using Network = uLink.Network;

[RequireComponent(typeof(Spawnable))]
public class DropOnDeath : uLink.MonoBehaviour
{
	public Spawnable m_DropPrefab = null;
	public int m_ChanceToDrop = 100;
	public int m_MaxDropCount = 5;
	public bool m_InheritVelocity = true;
	public bool m_InheritRotation = false;
	public bool m_RandomVelocity = true;
	public float m_MaxRandomVelocity = 30.0f;
	public bool m_InheritZ = false;
	
	public void Awake() 
	{
		// Clamping keeps the chance a percentage from 0, which never drops, to 100, which drops on
		// every try.
		m_ChanceToDrop = Mathf.Clamp(m_ChanceToDrop, 0, 100);
		m_MaxRandomVelocity = Mathf.Max(0.0f, m_MaxRandomVelocity);
	}
	
	public void OnEnable()
	{
		Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
	}
	
	public void OnDisable()
	{
		Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnSpawnableDestroyed);
	}
	
	private void OnSpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int DestroyingTeam) 
	{
		// Connected clients return early, so drops are created only by peers that are not
		// connected clients.
		if (null == Spawnable || (Network.isClient && Network.status == NetworkStatus.Connected) || null == m_DropPrefab)
			return;
		
		// Ignores messages about any object other than this one.
		if (Spawnable.GetInstanceID() != gameObject.GetInstanceID())
			return;
		
		Drop (Spawnable, DestroyingTeam);
	}
	
	private void Drop(GameObject DestroyedSpawnableGameObject, int DestroyingTeam)
	{	
		for (int dropIter = 0; dropIter < m_MaxDropCount; ++dropIter)
		{
			// Integer Random.Range excludes its upper bound, so the roll is 1 to 99. With
			// m_ChanceToDrop at 30, rolls of 31 and up skip, giving a 30 in 99 chance per try.
			int dropChance = Random.Range(1, 100);
			
			if (dropChance > m_ChanceToDrop)		
				continue;
			
			Quaternion dropRotation = Quaternion.identity;		
			if (m_InheritRotation == true)
			{
				dropRotation = DestroyedSpawnableGameObject.transform.rotation;
			}
			
			Vector3 dropPosition = DestroyedSpawnableGameObject.transform.position;
			// By default the drop is flattened to z = 0 regardless of the destroyed object's
			// depth.
			if (m_InheritZ == false)
			{
				dropPosition.z = 0.0f;
			}
			
			Spawnable newSpawnable = null;
			if( Network.isServerOrCellServer && m_DropPrefab.GetComponent<uLink.NetworkView>())
			{
				// instantiate this object over the network in single player OR when the player is hosting the game!
				// DONT do local single player instantiation here otherwise the objects may double instantiate when connecting to servers!
				newSpawnable = Network.Instantiate(m_DropPrefab, dropPosition, dropRotation, 0, DestroyingTeam) as Spawnable;
			}
			else
			{
				// local instantiation (ALWAYS instantiate clients like this)
				// instantiate through the instantiator so this is consistent with all other spawned items
				newSpawnable = GameObjectPoolManager.Instantiate(m_DropPrefab.gameObject, dropPosition, dropRotation).GetComponent<Spawnable>();
			}
			
			Messenger<int>.Broadcast(newSpawnable.gameObject, "SetTeam", ref DestroyingTeam);
			// Keeps the new drop from colliding with the object it came from.
			Utilities.IgnoreCollisionBetweenHierarchies(DestroyedSpawnableGameObject, newSpawnable.gameObject, true);
			
			Rigidbody newRigidbody = newSpawnable.gameObject.GetComponent<Rigidbody>();
			if (null != newRigidbody)
			{
				if(m_InheritVelocity)
				{
					Rigidbody DestroyedRigidbody = DestroyedSpawnableGameObject.GetComponent<Rigidbody>();
					if (null != DestroyedRigidbody)
					{
						newRigidbody.velocity = DestroyedRigidbody.velocity;
					}
				}
				
				if(m_RandomVelocity == true)
				{
					Vector3 newVelocity = new Vector3();
					// Each axis gets an independent value between plus and minus
					// m_MaxRandomVelocity, added on top of any inherited velocity. Awake keeps the
					// maximum at zero or above.
					newVelocity.x = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newVelocity.y = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newVelocity.z = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newRigidbody.velocity += newVelocity;
				}
			}
		}
	}
}
