using UnityEngine;
using uLink;
using Network = uLink.Network;

/// <summary>
/// Drops scrap based on the current amount in a scrap pool
/// </summary>
[RequireComponent(typeof(ScrapPool))]
public class DropScrapPoolOnDeath : uLink.MonoBehaviour
{
	public ScrapCollectable[] m_ScrapCollectablePrefabs;
	public float m_FractionOfPoolToDrop = 1.0f;
	public bool m_InheritVelocity = true;
	public bool m_InheritRotation = false;
	public bool m_RandomVelocity = true;
	public float m_MaxRandomVelocity = 30.0f;

	private ScrapPool m_ScrapPool = null;
	private ScrapCollectable[] m_ScrapCollectablePrefabsSortedByWorth = null;
    
	public void Awake() 
	{
		m_FractionOfPoolToDrop = Mathf.Clamp(m_FractionOfPoolToDrop, 0.0f, 1.0f);
		m_MaxRandomVelocity = Mathf.Max(0.0f, m_MaxRandomVelocity);
		m_ScrapPool = gameObject.GetComponent<ScrapPool>();
		
		BuildScrapCollectablePrefabsSortedByWorth();
	}
	
	public void OnEnable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
	}
	
	public void OnDisable()
	{
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(gameObject, MsgKeys.EnergyPoolDepleted, OnEnergyPoolDepleted);
	}
	
	/// <summary>
	/// Sorts by descending m_Worth, so the drop loop tries the most valuable piece first.
	/// </summary>
	private static int CompareScrapCollectablePrefabs(ScrapCollectable A, ScrapCollectable B)
	{
		return B.m_Worth.CompareTo(A.m_Worth);
	}
	
	private void BuildScrapCollectablePrefabsSortedByWorth()
	{
		// Sorting a clone leaves the order assigned in the inspector untouched.
		m_ScrapCollectablePrefabsSortedByWorth = (ScrapCollectable[])m_ScrapCollectablePrefabs.Clone();
		System.Array.Sort(m_ScrapCollectablePrefabsSortedByWorth, CompareScrapCollectablePrefabs);
	}
	
	public void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile) 
	{
		if (null == DepletedGameObject || (Network.isClient && Network.status == NetworkStatus.Connected) 
			|| 0 == m_ScrapCollectablePrefabs.Length)
		{
			return;
		}
			
		if (DepletedGameObject.GetInstanceID() != gameObject.GetInstanceID())
		{
			return;
		}
		
		int DestroyingTeam = 0;
		// Stays 0 if nothing on this object answers GetTeamKilledBy.
		Messenger<int>.Broadcast(gameObject, "GetTeamKilledBy", ref DestroyingTeam);
		
		Drop (DepletedGameObject, DestroyingTeam);
	}
	
	private void Drop(GameObject DestroyedSpawnableGameObject, int DestroyingTeam)
	{	
		Quaternion DropRotation = Quaternion.identity;		
		if (m_InheritRotation == true)
		{
			DropRotation = DestroyedSpawnableGameObject.transform.rotation;
		}
		
		// drop scrap collectables as close to the max scrap amount as possible (high worth first)
		int TotalAmountToDrain = Mathf.FloorToInt(m_ScrapPool.GetCurrentScrapInCargo() * m_FractionOfPoolToDrop);
		int ChangeInATOMCount = -TotalAmountToDrain;
		// The pool loses the full amount here, before any piece is spawned.
		Messenger<int>.Broadcast(DestroyedSpawnableGameObject, MsgKeys.AlterATOMs, ref ChangeInATOMCount);

		int ScrapCollectableIter = 0;
		while (TotalAmountToDrain > 0)
		{
			// Skip pieces worth more than what remains. The index only moves forward, which is
			// enough because the remainder only shrinks.
			while (ScrapCollectableIter < m_ScrapCollectablePrefabsSortedByWorth.Length
				&& null != m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter]
				&& TotalAmountToDrain < m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter].m_Worth)
			{
				++ScrapCollectableIter;
			}
			
			// No piece fits the remainder, so the rest is dropped as nothing. With worths 10 and
			// 5, draining 28 spawns 10, 10 and 5, and 3 is lost.
			if (ScrapCollectableIter >= m_ScrapCollectablePrefabsSortedByWorth.Length)
			{
				TotalAmountToDrain = 0;
				break;
			}
			
			ScrapCollectable NewScrapCollectable = null;
			if( Network.isServerOrCellServer && m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter].GetComponent<uLink.NetworkView>())
			{
				// instantiate this object over the network in single player OR when the player is hosting the game!
				// DONT do local single player instantiation when the server is hosted because other bots that need to be damaged by the scrap
				// may only be known by the server and the projectile collider will fail to find it (since this is a different instantiation)!
				NewScrapCollectable = Network.Instantiate(m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter], DestroyedSpawnableGameObject.transform.position, DropRotation, 0, DestroyingTeam) as ScrapCollectable;
			}
			else
			{
				// local instantiation (ALWAYS instantiate clients like this)
				// instantiate through the instantiator so this is consistent with all other spawned items
				NewScrapCollectable = GameObjectPoolManager.Instantiate(m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter].gameObject, DestroyedSpawnableGameObject.transform.position, DropRotation).GetComponent<ScrapCollectable>();
			}
			
			Messenger<int>.Broadcast(NewScrapCollectable.gameObject, "SetTeam", ref DestroyingTeam);
			Utilities.IgnoreCollisionBetweenHierarchies(DestroyedSpawnableGameObject, NewScrapCollectable.gameObject, true);
			
			Rigidbody newRigidbody = NewScrapCollectable.gameObject.GetComponent<Rigidbody>();
		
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
					Vector3 newVelocity= new Vector3();
					newVelocity.x = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newVelocity.y = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newVelocity.z = Random.Range(-m_MaxRandomVelocity, m_MaxRandomVelocity);
					newRigidbody.velocity += newVelocity;
				}
			}
			
			// The same index is reused while the remainder still covers it. Each worth must be
			// above zero for the loop to end.
			TotalAmountToDrain -= m_ScrapCollectablePrefabsSortedByWorth[ScrapCollectableIter].m_Worth;
		}
	}
}
