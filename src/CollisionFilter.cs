/*
 * Makes the physics engine ignore collisions between this object and spawnables, chosen by each
 * spawnable's team compared with m_Team. Start goes through every existing Spawnable, and
 * OnSpawnableCreated handles those created later, using the same ProcessObject rule.
 */
using UnityEngine;

[RequireComponent(typeof(Collider))]
public class CollisionFilter : MonoBehaviour
{
	public enum CollideType
	{
		NONE,
		ALL,
		PLAYERS_ONLY,
		SHIPS_ONLY,

	}

	public GameObject m_TeamObject = null;
	public int m_Team = -1;
	public CollideType m_IgnoreCollisionWithTeammates = CollideType.NONE;
	public CollideType m_IgnoreCollisionWithEnemies = CollideType.NONE;
	public CollideType m_IgnoreCollisionWithNeutrals = CollideType.NONE;
	protected bool m_EnabledAtAwake = true;


	#region


	private void Awake()
	{
		// The enabled state is stored so PoolAwake can restore it and rerun Start for reused
		// instances.
		m_EnabledAtAwake = enabled;
	}


	private void OnEnable()
	{
		Messenger<GameObject, GameObject>.AddListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
	}


	private void OnDisable() 
	{
		Messenger<GameObject, GameObject>.RemoveListener(gameObject, "OnSpawnableCreated", OnSpawnableCreated);
	}


	private void PoolAwake()
	{
		if (enabled != m_EnabledAtAwake)
		{
			enabled = m_EnabledAtAwake;
		}
		
		if (enabled)
		{
			Invoke("Start", 0.0f);
		}
	}
	
	
	private void Start()
	{
		if (null != m_TeamObject)
		{
			// m_Team keeps its inspector value unless the team object answers the query.
			Messenger<int>.Broadcast(m_TeamObject, "GetTeam", ref m_Team, true);
		}
	
        // FindObjectsOfType returns only active objects, so inactive spawnables are not processed
        // here.
        Spawnable[] cSpawnables = FindObjectsOfType(typeof(Spawnable)) as Spawnable[];
        foreach (Spawnable cSpawnable in cSpawnables)
        {
            ProcessObject(cSpawnable.gameObject);
        }
	}


    private void ProcessObject(GameObject obj)
    {
        if (obj == gameObject)
            return;
        
        int cTeam = -1;        
        Messenger<int>.Broadcast(obj, "GetTeam", ref cTeam, true);
        
        CollideType cType;
        // Example: with m_Team 2, an object of team 2 uses the teammate setting, team 3 uses the
        // enemy setting, and -1 uses the neutral setting.
        if (cTeam == -1)
            cType = m_IgnoreCollisionWithNeutrals;
        else
            cType = (cTeam == m_Team) ? m_IgnoreCollisionWithTeammates : m_IgnoreCollisionWithEnemies;
        
        bool ignore = false;
        
        // NONE leaves collisions on. PLAYERS_ONLY follows the object's useInitialPlayerData hint,
        // and SHIPS_ONLY applies only to the Player, DotaCreep and Krill kill tags.
        switch (cType)
        {
            case CollideType.ALL:
                ignore = true;
                break;
            case CollideType.PLAYERS_ONLY:
                NetworkHints hints = obj.GetComponent<NetworkHints>();
                if (null != hints)
                    ignore = hints.useInitialPlayerData;
                break;
            case CollideType.SHIPS_ONLY:
                KillTag killtag = obj.GetComponent<KillTag>();
                if (null != killtag && 
                    (killtag.m_KillTagType == KillTag.KillTagType.Player ||
                     killtag.m_KillTagType == KillTag.KillTagType.DotaCreep ||
                     killtag.m_KillTagType == KillTag.KillTagType.Krill))
                    ignore = true;
                break;
        }
        
        // Ignoring is applied only when neither object has a disabled collider and both are active
        // in the hierarchy.
        if (ignore &&
			(!((null != GetComponent<Collider>()) && !GetComponent<Collider>().enabled)) &&
			(!((null != obj.GetComponent<Collider>()) && !obj.GetComponent<Collider>().enabled)) &&
            gameObject.activeInHierarchy && obj.activeInHierarchy)
            Utilities.IgnoreCollisionBetweenGameObjectAndHierarchy(gameObject, obj, true);
    }
	
    
    private void OnSpawnableCreated(ref GameObject Spawnable, ref GameObject Spawner)
    {
        // Only the new spawnable is processed; the spawner is not.
        ProcessObject(Spawnable);
    }
	#endregion
}
