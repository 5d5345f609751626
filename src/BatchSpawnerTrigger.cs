using UnityEngine;

/*For the batch spawner trigger to function, it requires a trigger collider where the
 * player must enter to activate the spawners, and leave to deactivate them.*/
public class BatchSpawnerTrigger : MonoBehaviour {
	public BatchSpawner[] m_SpawnerToTriggers; //Set in editor
    public bool m_OnlyPlayerTrigger = true; //Set in editor?

	/// <summary>
	/// A null array is ignored. With m_OnlyPlayerTrigger set, only colliders carrying a Player
	/// component count. Every array element must be non-null.
	/// </summary>
	void OnTriggerEnter(Collider other) //trigger the spawners when the player enters, or anything if not restricted to players. 
	{	
		if(m_SpawnerToTriggers == null)
		{}
		else if(m_OnlyPlayerTrigger)
		{
			Player player = other.gameObject.GetComponent<Player>();
			if(player != null)
			{
				foreach(BatchSpawner spawner in m_SpawnerToTriggers)
				{
					spawner.TriggerSpawn(true);	
				}
			}
		}
		else
		{
			foreach(BatchSpawner spawner in m_SpawnerToTriggers)
			{
				spawner.TriggerSpawn(true);
			}
		}
	}
	
	/// <summary>
	/// There is no occupant count, so the first qualifying collider to leave switches the spawners
	/// off.
	/// </summary>
	void OnTriggerExit(Collider other) //disable the spawners
	{
		if(m_SpawnerToTriggers == null)
		{}
		else if(m_OnlyPlayerTrigger)
		{
			Player player = other.gameObject.GetComponent<Player>();
			if(player != null)
			{
				foreach(BatchSpawner spawner in m_SpawnerToTriggers)
				{
					spawner.TriggerSpawn(false);	
				}
			}
		}
		else
		{
			foreach(BatchSpawner spawner in m_SpawnerToTriggers)
			{
				spawner.TriggerSpawn(false);
			}
		}
	}
}
