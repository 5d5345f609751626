/*
 * Keeps idle instances of one prefab for reuse. Fetch takes the oldest idle instance, or
 * instantiates one tagged with GameObjectPoolManaged when none are left. It then places and
 * activates the instance and broadcasts PoolAwake. Return broadcasts OnPoolDestroy, deactivates
 * the instance and appends it to the end of the list. Preallocate fills the list ahead of time.
 * The list holds only instances that are not currently handed out.
 */
using UnityEngine;

//This class is internal and should not be instantiated directly
//See the GameObjectPoolManager class for spawning instances of these
public class GameObjectPool
{
	/// <summary>
	/// Counts idle entries only, including destroyed ones not yet purged by Preallocate.
	/// </summary>
	public int Count { get { return _objects.Count; } }				//Get the number of original objects in the pool
	
	private GameObject _prefab;
    private GameObject _instantiatedObj;
    private System.Collections.Generic.List<GameObject> _objects = new System.Collections.Generic.List<GameObject>();
	
	public GameObjectPool(GameObject prefab)
	{
		_prefab = prefab;
	}
	
	public GameObject Fetch()
	{
        GameObject retInstance = null;
        // Entries destroyed while pooled compare equal to null in Unity and are discarded. The
        // loop repeats until it has a live entry or a fresh instance.
        while(null == retInstance)
        {
    		if(_objects.Count == 0)
    		{
    			// A fresh instance is not passed through SetActive or PoolAwake here; only reused
    			// entries are.
    			retInstance = (GameObject)GameObject.Instantiate(_prefab);
    			retInstance.AddComponent<GameObjectPoolManaged>();
    		}
    		else
    		{
    		    retInstance = _objects[0];
    			_objects.RemoveAt(0);
    			
    			if(null == retInstance)
    			{
    				continue;
    			}
    			
    			// Reused instances are reset to the prefab's scale, position and rotation, so
    			// their placement from their last use does not carry over.
    			retInstance.transform.localScale = _prefab.transform.localScale;
    			retInstance.transform.position = _prefab.transform.position;
    			retInstance.transform.rotation = _prefab.transform.rotation;
    			
    			retInstance.SetActive(true);
    			
    			retInstance.BroadcastMessage("PoolAwake", SendMessageOptions.DontRequireReceiver);
    		}
        }		
		
		return retInstance;
	}
	
	public GameObject Fetch(Vector3 position, Quaternion rotation)
	{
        GameObject retInstance = null;
        while(null == retInstance)
        {
    		if(_objects.Count == 0)
    		{
    			retInstance = Object.Instantiate(_prefab, position, rotation) as GameObject;
    			retInstance.AddComponent<GameObjectPoolManaged>();
    		}
    		else
    		{
    			retInstance = _objects[0];
    			_objects.RemoveAt(0);
    			if(null == retInstance)
    			{
    				continue;
    			}
    			
    	        retInstance.transform.localScale = _prefab.transform.localScale;
    			retInstance.transform.position = position;
    			retInstance.transform.rotation = rotation;
    			
    			retInstance.SetActive(true);
    			
    			retInstance.BroadcastMessage("PoolAwake", SendMessageOptions.DontRequireReceiver);
    		}
        }
		
		return retInstance;
	}
	
	public GameObject Fetch(Transform newTransform)
	{
        GameObject retInstance = null;
        while(null == retInstance)
        {
    		if(_objects.Count == 0)
    		{
    			retInstance = Object.Instantiate(_prefab, newTransform.position, newTransform.rotation) as GameObject;
    			retInstance.AddComponent<GameObjectPoolManaged>();
    		}
    		else
    		{
    			retInstance = _objects[0];
    			_objects.RemoveAt(0);
    			if(null == retInstance)
    			{
    				continue;
    			}
    			
    			retInstance.transform.position = newTransform.position;
    			retInstance.transform.rotation = newTransform.rotation;			
    		}
            
            // Unlike the other overloads, scale, parent, activation and PoolAwake are applied to
            // fresh and reused instances alike.
            retInstance.transform.localScale = newTransform.localScale;
            retInstance.transform.parent = newTransform.parent;
			
			retInstance.SetActive(true);
			
    		retInstance.BroadcastMessage("PoolAwake", SendMessageOptions.DontRequireReceiver);
        }
		
		return retInstance;
	}
	
	public void Return(GameObject obj)
	{
        // Detaching from the parent keeps the pooled object from being destroyed or moved along
        // with its old parent.
        obj.transform.parent = null;
        
        // Only an active object is sent OnPoolDestroy and deactivated. An object that is already
        // inactive skips that step but is still appended.
        if(obj.activeInHierarchy == true)
        {
    		obj.BroadcastMessage("OnPoolDestroy", SendMessageOptions.DontRequireReceiver);
            obj.SetActive(false);
        }
		
		_objects.Add(obj);
	}
	
	//Preallocate objects to save time while playing
	public void Preallocate(int amount, bool forceAllocate = false)
	{
		System.Collections.Generic.List<GameObject> newObjects = 
			new System.Collections.Generic.List<GameObject>(_objects.Count);
		
		foreach(GameObject obj in _objects)
		{
			if(null != obj)
			{
				newObjects.Add(obj);	
			}
		}
		
		// Destroyed entries are dropped here so the count below reflects live instances only.
		if(newObjects.Count != _objects.Count)
		{
			Debug.Log("Removed " + (_objects.Count - newObjects.Count).ToString() + " null objects");
			_objects = newObjects;
		}
		
		//Get the number of new objects we need to add
		int alloc = amount - _objects.Count;
		
		if(forceAllocate)
		{
			alloc = amount;
		}
		
		//Add more objects if we need to
		if(alloc <= 0)
		{
			return;
		}
		
		System.Collections.Generic.List<GameObject>	_tempArray = 
			new System.Collections.Generic.List<GameObject>(alloc);
		
		for(int ix = 0; ix < alloc; ix++)
		{
			GameObject instance = (GameObject)GameObject.Instantiate(_prefab);
			instance.AddComponent<GameObjectPoolManaged>();
			_objects.Add(instance);
			_tempArray.Add(instance);
		}
		
		//We don't actually need the temp array, we just did this to
		//avoid deactivating objects while we are enumerating over the
		//_objects array
		foreach(GameObject instance in _tempArray)
		{
			instance.SetActive(false);
		}
	}
}
