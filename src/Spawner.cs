using UnityEngine;

/// <summary>
/// Base of the spawners (AI players, batches, lives, capture points). A spawner instantiates
/// Spawnable prefabs (over the network on a server when the prefab has a network view), gives
/// them its team, and counts them: spawned ever and still alive. Spawnables report their death
/// with "OnSpawnableDestroyed" naming the spawner that made them; the spawner counts it and calls
/// OnSpawnableDestroyed. "PlayersConnected" and PlayerLevelUp reach the overridable handlers.
/// </summary>
public abstract class Spawner : MonoBehaviour
{
	/// <summary> Team given to everything spawned; -1 is none. </summary>
	public int m_Team = -1;

	/// <summary> Names this spawner for tagged messages; an empty tag in a message means every spawner. </summary>
	public string m_SpawnerTag = string.Empty;

	/// <summary> What Spawn picks from, at random. </summary>
	public Spawnable[] m_SpawnablePrefabs = new Spawnable[0];

	protected int m_NumSpawnablesAlive = 0;
	protected int m_NumSpawnablesSpawned = 0;

	public virtual void Awake()
	{
	}

	public virtual void Start()
	{
	}

	protected virtual void OnEnable()
	{
		Messenger<GameObject, GameObject, int>.AddListener(gameObject, "OnSpawnableDestroyed", OnAnySpawnableDestroyed);
		Messenger<int>.AddListener(gameObject, "PlayersConnected", OnPlayersConnected);
		Messenger<int>.AddListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
	}

	protected virtual void OnDisable()
	{
		Messenger<GameObject, GameObject, int>.RemoveListener(gameObject, "OnSpawnableDestroyed", OnAnySpawnableDestroyed);
		Messenger<int>.RemoveListener(gameObject, "PlayersConnected", OnPlayersConnected);
		Messenger<int>.RemoveListener(gameObject, MsgKeys.PlayerLevelUp, OnPlayerLevelUp);
	}

	/// <summary>
	/// Every spawnable's death is heard; only this spawner's own are counted and passed on.
	/// </summary>
	private void OnAnySpawnableDestroyed(ref GameObject Spawnable, ref GameObject SpawnerOrigin, ref int KillingTeam)
	{
		if (SpawnerOrigin != gameObject)
		{
			return;
		}
		if (m_NumSpawnablesAlive > 0)
		{
			m_NumSpawnablesAlive--;
		}
		OnSpawnableDestroyed(ref Spawnable);
	}

	/// <summary> Called after Spawn made an object, and by subclasses for the ones they make themselves. </summary>
	protected virtual void OnSpawnableSpawned(GameObject NewObject)
	{
	}

	/// <summary> Called when one of this spawner's spawnables is destroyed (already counted). </summary>
	protected virtual void OnSpawnableDestroyed(ref GameObject Spawnable)
	{
	}

	protected virtual void OnPlayersConnected(ref int Players)
	{
	}

	public virtual void OnPlayerLevelUp(ref int Level)
	{
	}

	/// <summary>
	/// Spawns one of the prefabs, picked at random, placed by AssignNewObjectPosition.
	/// </summary>
	public virtual void Spawn()
	{
		if (null == m_SpawnablePrefabs || 0 == m_SpawnablePrefabs.Length)
		{
			return;
		}
		Spawnable prefab = m_SpawnablePrefabs[Random.Range(0, m_SpawnablePrefabs.Length)];
		if (null == prefab)
		{
			return;
		}
		GameObject newObject = SpawnPrefab(prefab);
		if (null != newObject)
		{
			OnSpawnableSpawned(newObject);
		}
	}

	/// <summary>
	/// A spot within fRadius of the spawner, in its plane (z stays the spawner's).
	/// </summary>
	protected virtual Vector3 GetNewObjectPosition(float fRadius)
	{
		Vector2 offset = Random.insideUnitCircle * fRadius;
		return transform.position + new Vector3(offset.x, offset.y, 0f);
	}

	/// <summary>
	/// Places a new object: by default on the spawner itself, turned as the spawner is.
	/// </summary>
	protected virtual void AssignNewObjectPosition(GameObject NewObject)
	{
		NewObject.transform.position = GetNewObjectPosition(0f);
		NewObject.transform.rotation = transform.rotation;
	}

	/// <summary>
	/// Makes the prefab at the world origin, then lets AssignNewObjectPosition place it.
	/// </summary>
	public GameObject SpawnPrefab(Spawnable prefab)
	{
		GameObject newObject = SpawnPrefab(prefab, Vector3.zero, Quaternion.identity);
		if (null != newObject)
		{
			AssignNewObjectPosition(newObject);
		}
		return newObject;
	}

	public GameObject SpawnPrefab(Spawnable prefab, Vector3 position)
	{
		return SpawnPrefab(prefab, position, transform.rotation);
	}

	/// <summary>
	/// On a server a prefab with a network view is made on every peer; anything else is made
	/// here only, a fresh instance (a pooled one would keep what its last user added or
	/// removed). The new object gets this spawner's team and learns who spawned it.
	/// </summary>
	public GameObject SpawnPrefab(Spawnable prefab, Vector3 position, Quaternion rotation)
	{
		if (null == prefab)
		{
			return null;
		}

		Spawnable spawnable;
		if (uLink.Network.isServerOrCellServer && null != prefab.GetComponent<uLink.NetworkView>())
		{
			spawnable = uLink.Network.Instantiate(prefab, position, rotation, 0, m_Team) as Spawnable;
		}
		else
		{
			spawnable = Object.Instantiate(prefab, position, rotation) as Spawnable;
		}
		if (null == spawnable)
		{
			return null;
		}

		m_NumSpawnablesSpawned++;
		m_NumSpawnablesAlive++;

		GameObject newObject = spawnable.gameObject;
		Messenger<int>.Broadcast(newObject, "SetTeam", ref m_Team);
		spawnable.OnSpawned(gameObject);
		return newObject;
	}
}
