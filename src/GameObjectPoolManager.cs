using UnityEngine;

//The list of prefabs and their associated object pools
//This serves as the manager - use the static methods to get pooled instances

//Usage : use the static version of Instantiate instead of calling 
//GameObject.Instantiate, and use the static version of Destroy in
//place of GameObject.Destroy       
public class GameObjectPoolManager
{
    //This is the dictionary of prefabs vs objects
    protected static System.Collections.Generic.Dictionary<GameObject, GameObjectPool> _poolsByPrefab =
        new System.Collections.Generic.Dictionary<GameObject, GameObjectPool>();

    /// <summary>
    /// Maps each handed-out instance to its pool so that Destroy can find it; an entry exists only
    /// while the instance is out.
    /// </summary>
    protected static System.Collections.Generic.Dictionary<GameObject, GameObjectPool> _poolsByInstance =
        new System.Collections.Generic.Dictionary<GameObject, GameObjectPool>();
    
    //Make sure that this object doesn't persist between levels
    void Awake()
    {
        ClearPools();
    }

    //Remove all pools and their instances
    public static void ClearPools()
    {
        // Only forgets the mappings; objects already created are neither destroyed nor deactivated
        // here.
        _poolsByPrefab.Clear();
        _poolsByInstance.Clear();
    }
	
	//Preallocate a bunch of objects up front
	//Will be used when syncing multiplayer up
	public static void Preallocate(GameObject prefab, int count, bool forceAllocate = false)
	{
		GameObjectPool pool = GetPoolByPrefab(prefab);
		pool.Preallocate(count, forceAllocate);
	}
    
    static float _lastDebugOutput;
    public static void OutputStats()
    {
    }
    
	//Create a new object
	public static GameObject Instantiate(GameObject prefab)
	{
		GameObjectPool pool = GetPoolByPrefab(prefab);
		
		GameObject instance = pool.Fetch();
		// Dictionary.Add throws if this instance is already mapped.
		_poolsByInstance.Add(instance, pool);
        
        OutputStats();
		
		return instance;
	}

	//Create a new object at the specified location and rotation
	public static GameObject Instantiate(GameObject prefab, Vector3 position, Quaternion rotation)
	{
		GameObjectPool pool = GetPoolByPrefab(prefab);
		
		GameObject instance = pool.Fetch(position, rotation);
		_poolsByInstance.Add(instance, pool);

        OutputStats();
		
		return instance;
	}
	
	//Create a new object at the specified location and rotation
	public static GameObject Instantiate(GameObject prefab, Transform newTransform)
	{
		GameObjectPool pool = GetPoolByPrefab(prefab);
		
		GameObject instance = pool.Fetch(newTransform);
		_poolsByInstance.Add(instance, pool);
		
        OutputStats();
        
		return instance;
	}

	//Return the instance to the pool it belongs to
    public static void Destroy(GameObject instance, bool DestroyIfNotFound = true)
    {
        GameObjectPool pool;
        // An instance that no pool handed out is destroyed outright, or left untouched when
        // DestroyIfNotFound is false.
        if( _poolsByInstance.TryGetValue(instance, out pool) )
        {
            pool.Return(instance);
            _poolsByInstance.Remove(instance);
        }
        else if(DestroyIfNotFound)
        {
            GameObject.Destroy(instance);
        }
        
        OutputStats();
    }
    
    //Version of destroy specifically for use as a SendMessage function call
    public static void DestroyObject(GameObject instance)
    {
        Destroy(instance, true);
    }
	
	/// <summary>
	/// Pools are created on first use, one per prefab object, which serves as the key.
	/// </summary>
	protected static GameObjectPool GetPoolByPrefab(GameObject prefab)
	{
		GameObjectPool pool;
		
		//See if this prefab is in the lookup table - if so return it
		if(_poolsByPrefab.TryGetValue(prefab, out pool))
		{
			return pool;
		}
			
		//Otherwise we need to create one
		pool = new GameObjectPool(prefab);
		_poolsByPrefab.Add(prefab, pool);
		
		return pool;
	}
}
