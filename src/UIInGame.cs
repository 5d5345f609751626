using UnityEngine;

/// <summary>
/// Used by scene(s) to refer to the user interface elements that can elect to Hide or Unload independently.
/// </summary>
public class UIInGame : MonoBehaviour 
{
	/// <summary>
	/// Specifies the list of UI Elements to be removed if in multiplayer mode.
	/// </summary>
	public GameObject[] m_SinglePlayerModeOnly;
	/// <summary>
	/// Specifies the list of UI Elements to be removed if in singlePlayer mode.
	/// </summary>
	public GameObject[] m_MultiPlayerModeOnly;
	
	/// <summary>
	/// To indicate if we are on debug mode.
	/// </summary>
	public bool debugMode = false;
	
	/// <summary>
	/// For debuging, set mode directlly
	/// </summary>
	public Arbiter.PlayerMode debugPlayerMode;
	
	/// <summary>
	/// Marker to mean it was loaded under a persisted UIHandler
	/// </summary>
	protected bool isPersistent = false;
	
	/// <summary>
	/// Determine how to prune based on game mode.
	/// </summary>
	public void Awake()
	{
		// A Persistent component marks this UI as loaded under a persisted handler, and only then
		// does the unload message destroy it.
		isPersistent = (GetComponent<Persistent>() != null);
		
		// Starts from debugPlayerMode, so that value stays in effect when debug mode is on or when
		// no listener writes the mode.
		Arbiter.PlayerMode playerMode = debugPlayerMode;
		if (debugMode == false) {
			Messenger<Arbiter.PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref playerMode);
		}
		
		// Any mode other than Singleplayer is treated as multiplayer here.
		DestroyUnnecessaryObjects(playerMode == Arbiter.PlayerMode.Singleplayer);
	}
	
	#region Event Delegates
	
	public void OnEnable()
	{
		Messenger.AddListener(gameObject, "UnloadUIInGame", OnUnloadUIInGame);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "UnloadUIInGame", OnUnloadUIInGame);
	}
	
	private void OnUnloadUIInGame()
	{
		if (isPersistent == true)
		{
			// DestroyImmediate removes the object during the message dispatch instead of at the
			// end of the frame.
			DestroyImmediate(gameObject);
		}
	}
	
	#endregion
	
	#region Removing objects
	
	private void DestroyGameObjects(GameObject[] GameObjects)
	{
		foreach(GameObject obj in GameObjects)
		{
			// Null entries in the inspector arrays are skipped.
			if (null != obj)
			{
				Destroy(obj);
			}
		}
	}
	
	private void DestroyUnnecessaryObjects(bool IsSinglePlayer)
	{
		if (IsSinglePlayer == true)
		{
			DestroyGameObjects(m_MultiPlayerModeOnly);
		}
		else
		{
			DestroyGameObjects(m_SinglePlayerModeOnly);
		}
	}

	
	#endregion
}
