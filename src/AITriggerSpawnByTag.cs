using UnityEngine;

/// <summary>
/// Turns on the AI spawners with the matching tag the first time a Player enters.
/// </summary>
public class AITriggerSpawnByTag : MonoBehaviour
{
	public string		m_AISpawnTag		= string.Empty;
	
	// Not broadcast across the network - server needs a collider for this to function in MP.
	private		bool	m_InTrigger			= false;
	
	
	private void OnTriggerEnter(Collider other)
	{
        if (m_InTrigger || string.IsNullOrEmpty(m_AISpawnTag))
            return;

		Player player = other.gameObject.GetComponent<Player>();
        if (null == player)
            return;

		// Latched, so later entries never broadcast again.
		m_InTrigger = true;
		BroadcastEnterTriggerMessage();
	}
	
	private void BroadcastEnterTriggerMessage()
	{
        if (string.IsNullOrEmpty(m_AISpawnTag))
            return;

		bool enableSpawning = true;
		Messenger<bool,string>.BroadcastToAllListeners("SetAISpawningEnabled", ref enableSpawning, ref m_AISpawnTag);
	}
}
