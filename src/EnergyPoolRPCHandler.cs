using UnityEngine;

/// <summary>
/// Takes, on the clients, the RPCs that a networked EnergyPool's server copy sends through the
/// object's network view, and applies them to the pool of that energy type on this object.
/// </summary>
public class EnergyPoolRPCHandler : MonoBehaviour
{
	private EnergyPool GetPool(EnergyPool.Type energyType)
	{
		foreach (EnergyPool pool in GetComponents<EnergyPool>())
		{
			if (pool.m_EnergyType == energyType)
			{
				return pool;
			}
		}
		return null;
	}

	/// <summary>
	/// The server's value is final (its modifiers are already applied): it is taken as it is
	/// and announced like any change.
	/// </summary>
	[RPC]
	void RPCAlterEnergy(float current, EnergyPool.Type energyType)
	{
		EnergyPool pool = GetPool(energyType);
		if (null == pool)
		{
			return;
		}
		pool.m_Current = current;
		float max = pool.GetMaxWithBonus();
		Messenger<EnergyPool.Type, float, float>.Broadcast(gameObject, "EnergyAltered", ref energyType, ref current, ref max, true);
	}

	[RPC]
	void RPCDepotEnergy(EnergyPool.Type energyType)
	{
		EnergyPool pool = GetPool(energyType);
		if (null != pool)
		{
			pool.ReportEnergyDepoted();
		}
	}

	/// <summary>
	/// Sent to the killer's client: its player kill count, kept by the server while it was dead.
	/// </summary>
	[RPC]
	void RPCUpdateKillsPlayerWhileDead(int kills)
	{
		PlayerNode localPlayer = null;
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref localPlayer);
		if (null == localPlayer && null != NetworkObject.sm_Self)
		{
			localPlayer = NetworkObject.sm_Self.GetPlayerNode(uLink.Network.player);
		}
		if (null != localPlayer)
		{
			localPlayer.Metrics.Totals.SetKills(Stats.OpponentType.Player, kills);
			Messenger<PlayerNode>.BroadcastToAllListeners("PlayerNumKillsAltered", ref localPlayer);
		}
	}

	/// <summary>
	/// The player's ship is out of energy: the server keeps it for the respawn and takes it away
	/// from the player here as well.
	/// </summary>
	[RPC]
	void RPCPlayerRemoveFromEnergy()
	{
		foreach (EnergyPool pool in GetComponents<EnergyPool>())
		{
			pool.m_Current = -1;
		}
		Messenger.Broadcast(gameObject, "ImpendingDestroy");
	}

	[RPC]
	void RPCImpendingDestroy()
	{
		Messenger.Broadcast(gameObject, "ImpendingDestroy");
	}

	[RPC]
	void RPCAlert(Alert.AlertType whichAlert)
	{
		EnergyPool pool = GetComponent<EnergyPool>();
		if (null != pool)
		{
			pool.BroadcastAlert(whichAlert);
		}
	}
}
