using UnityEngine;

/// <summary>
/// Sets the start zone of a client player.  The server decides what zone is start can differ from the start zone
/// for instance if the dragon is dead.  This allows for a new member to start in a special SINGLES map
/// </summary>
[ClientScript]
public class ClientStartZone : MonoBehaviour
{
	/// <summary>
	/// Whether to use the start zone override var
	/// </summary>
	public bool m_UseZoneOverride = false;
	
	/// <summary>
	/// The start zone override.
	/// </summary>
	public string m_StartZoneOverride = string.Empty;
	
    // Use this for initialization
    void Start()
    {
		// With the override off, the loaded scene's name is the start zone. The override string is
		// used only when m_UseZoneOverride is set.
		NetworkObject.SetClientStartZone(m_UseZoneOverride ? m_StartZoneOverride : Application.loadedLevelName);
    }
}
