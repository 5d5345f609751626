using UnityEngine;

/// <summary>
/// Active during the combine and inactive after it; InvertListener swaps the two.
/// </summary>
public class DragonCombinerListener : MonoBehaviour {

	public bool InvertListener = false;
	
	// Registers in Awake, so a listener hidden before its first frame (which runs no Start) is
	// still reached, as is a controller that was enabled before this object existed.
	void Awake()
	{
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
