using UnityEngine;

//Usage : use the static version of Instantiate instead of calling 
//		GameObject.Instantiate, and use the static version of Destroy in
//		place of GameObject.Destroy
public class GameObjectPoolManagerComponent : MonoBehaviour
{
	//Make sure that this object doesn't persist between levels
	void Awake()
	{
		// Static pool maps outlive scene loads, so a scene holding this component clears them when
		// the component wakes.
		GameObjectPoolManager.ClearPools();
	}
}
