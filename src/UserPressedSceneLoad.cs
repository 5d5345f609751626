/*
 * Loads one of several configured scenes after a delay. Depending on m_Behavior, it loads the
 * first entry, broadcasts the first entry's game mode as the target first, or picks the entry
 * matching the current target mode. The index chosen on press is kept in m_SceneLoadIndex for the
 * delayed load.
 */
using UnityEngine;

public class UserPressedSceneLoad : MonoBehaviour 
{
	[System.Serializable]
	public class SceneLoadEntry
	{
		public string       m_SceneToLoad;
		public GameMode.GameModeEnum  m_GameType = GameMode.GameModeEnum.Survival;
	}
		
	public enum Behavior
	{
		SimpleLoadScene,
		SetTargetGameMode,
		ConditionalModeSceneLoad,
	}
	
	public float m_Delay = 0.5f;
	public SceneLoadEntry[] m_SceneEntries;
	public Behavior  m_Behavior;
		
    /// <summary>
    /// Set in OnPress and read by the delayed LoadScene, so it must be chosen before Invoke fires.
    /// </summary>
    protected int m_SceneLoadIndex;

	private void OnPress() 
	{
		if(m_SceneEntries.Length == 0) 
		{
			Debug.LogError("Scenes not set!");
			return;   
		}
		
		UIButton UIButton = GetComponent<UIButton>();
		if(null != UIButton)
		{
			// Disabling the button prevents a second press from scheduling another load.
			UIButton.controlIsEnabled = false;
		}

		
		m_SceneLoadIndex = 0;
		
		if( m_Behavior == Behavior.SetTargetGameMode ) 
		{
			Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("SetTargetGameMode", ref m_SceneEntries[0].m_GameType);				
		}
		else if( m_Behavior == Behavior.ConditionalModeSceneLoad )
		{
			GameMode.GameModeEnum targetGameType = GameMode.GameModeEnum.Survival;
			Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetTargetGameMode", ref targetGameType);	
			
			// Counts entries until one matches, so if only the second entry matches, the index
			// ends at 1.
			foreach( SceneLoadEntry SceneLoadEntry in m_SceneEntries )
			{
				if( targetGameType == SceneLoadEntry.m_GameType )
					break;
				
				++m_SceneLoadIndex;
			}
			
			// If nothing matches, the index equals the length, so the first entry is used instead.
			if( m_SceneLoadIndex >= m_SceneEntries.Length )
				m_SceneLoadIndex = 0;
		}
		
		Messenger.BroadcastToAllListeners( "NewSceneLoading");
		// After m_Delay seconds, the scene at the chosen index is loaded.
		Invoke( "LoadScene", m_Delay );
	}
	
	private void LoadScene() 
	{		
		PlayerNode offlinePlayerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref offlinePlayerNode);

		// LoadScene also shuts down networking, we should do this only when we're really going to another scene
		SceneLoader.GetInstance().LoadScene( m_SceneEntries[m_SceneLoadIndex].m_SceneToLoad, true, false, false, false );
	}
}
