using UnityEngine;

// Handles setting up and knowing if a Nether Gate was destroyed
public class NetherGate : uLink.MonoBehaviour
{
	/// <summary>
	/// Stays -1 when there is no EnergyPool.
	/// </summary>
	private float m_MaxHealth = -1.0f;
	public int m_TeamID = -1;

	private void Start()
	{
		EnergyPool energyPool = GetComponent<EnergyPool>();
		if(energyPool != null)
		{
			m_MaxHealth = energyPool.m_Max;
			Messenger<int, float>.BroadcastToAllListeners("NetherGateInitialized", ref m_TeamID, ref energyPool.m_Max);
		}
	}

	public void OnEnable()
	{
		// I will need somewhere to get the max health later so add a listener
		Messenger<int, float >.AddListener(gameObject, "GetNetherGateMax", OnGetNetherGateMax);
	}

	public void OnDisable()
	{
		Messenger<int, float>.RemoveListener(gameObject, "GetNetherGateMax", OnGetNetherGateMax);
	}

	// Notify listeners that this Nether Gate has been destroyed
	private void OnDestroy()
	{
		// A negative current health makes listeners treat the gate as dead.
		float currentHealth = -m_MaxHealth;
		float maxHealth = m_MaxHealth;
		Messenger<int, float, float>.BroadcastToAllListeners("NetherGateTookDamage", ref m_TeamID, ref currentHealth, ref maxHealth);
	}
	
	[RPC]
	public void TD(float currentHealth, float maxHealth)
	{
		// The server relays to the other peers, and every peer then raises the local damage
		// message.
		if (uLink.Network.isServerOrCellServer)
			NetworkManager.RPC(networkView, "TD", uLink.RPCMode.Others, currentHealth, maxHealth);
		Messenger<int, float, float>.BroadcastToAllListeners("NetherGateTookDamage", ref m_TeamID, ref currentHealth, ref maxHealth);
	}
	
	public void OnGetNetherGateMax(ref int teamIDToGet, ref float maxHP)
	{
		if(teamIDToGet == m_TeamID)
		{
			// Only the gate of the asked team writes maxHP. Other gates leave it untouched.
			maxHP = m_MaxHealth;
		}
	}
}
