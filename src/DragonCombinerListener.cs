using UnityEngine;

/// <summary>
/// Active during the combine and inactive after it; InvertListener swaps the two.
/// </summary>
public class DragonCombinerListener : MonoBehaviour {

	public bool InvertListener = false;
	
	void Awake()
	{
	}

	// Use this for initialization
	void Start () 
	{
		// Registering in Start also reaches a controller that was enabled before this object
		// existed.
		DragonCombinerListener lNewListener = this;
		Messenger<DragonCombinerListener>.BroadcastToAllListeners("RegisterDragonCombinerListener", ref lNewListener);		
	}
	
	public void StartDragonCombiner()
	{
		gameObject.SetActive(!InvertListener);
	}
	
	public void EndDragonCombiner()
	{
		gameObject.SetActive((InvertListener) ? true : false);
	}
}
