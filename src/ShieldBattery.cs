/*
 * Marks one shield battery of a team. It announces its creation in Start and its loss when
 * disabled, and it answers count and lookup-by-ID queries for its team. On the server its ID is
 * sent to clients by RPC, both at Start and to each player that starts being listened to. Clients
 * store the ID and broadcast ShieldBatteryUpdated so that displays refresh.
 */
using UnityEngine;
using uLink;

public class ShieldBattery : ActOnDisable
{
	public int teamID;

	public float shieldsLostOnDestroy = -150f;

	public int batteryID = -1;

	protected override void OnDisableAction()
	{
		base.OnDisableAction();
		// Listeners receive the team and shieldsLostOnDestroy, which is -150 by default.
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.ShieldBatteryDestroyed, ref teamID, ref shieldsLostOnDestroy);
	}

	public override void OnEnable()
	{
		// m_Enabled from the base class gates registration: listeners are added only while it is
		// false and removed only while it is true.
		if (!m_Enabled)
		{
			Messenger<int, int>.AddListener(base.gameObject, MsgKeys.GetShieldBatteryCount, OnGetShieldBatteryCount);
			Messenger<int, int, ShieldBattery>.AddListener(base.gameObject, MsgKeys.GetShieldBatteryByID, OnGetShieldBatteryByID);
			Messenger<int>.AddListener(base.gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);
			if (uLink.Network.isServerOrCellServer)
			{
				Messenger<NetworkPlayerWrapper, bool>.AddListener(base.gameObject, "ListenForPlayer", OnListenForPlayer);
			}
		}
		base.OnEnable();
	}

	public override void OnDisable()
	{
		if (m_Enabled)
		{
			Messenger<int, int>.RemoveListener(base.gameObject, MsgKeys.GetShieldBatteryCount, OnGetShieldBatteryCount);
			Messenger<int, int, ShieldBattery>.RemoveListener(base.gameObject, MsgKeys.GetShieldBatteryByID, OnGetShieldBatteryByID);
			Messenger<int>.RemoveListener(base.gameObject, MsgKeys.CapitalShieldsDown, OnCapitalShieldsDown);
			if (uLink.Network.isServerOrCellServer)
			{
				Messenger<NetworkPlayerWrapper, bool>.RemoveListener(base.gameObject, "ListenForPlayer", OnListenForPlayer);
			}
		}
		base.OnDisable();
	}

	public void Start()
	{
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldBatteryCreated, ref teamID);
		if (uLink.Network.isServerOrCellServer && batteryID != -1)
		{
			NetworkManager.RPC(base.networkView, "ID", uLink.RPCMode.Others, batteryID);
		}
	}

	private void OnGetShieldBatteryCount(ref int Team, ref int Count)
	{
		if (Team == teamID)
		{
			// Each battery of the requested team adds one, so the total is the number of batteries
			// whose listener is registered for that team.
			Count++;
		}
	}

	private void OnCapitalShieldsDown(ref int Team)
	{
		if (Team == teamID)
		{
			ShieldEmitter.DestroyImmunityObjectsRecursively(base.transform);
		}
	}

	private void OnGetShieldBatteryByID(ref int Team, ref int ID, ref ShieldBattery battery)
	{
		if (Team == teamID && ID == batteryID)
		{
			// A non-null value means another battery already answered; this one still overwrites
			// it, so the last responder wins.
			if (null != battery)
			{
				Debug.LogWarning("There are multiple ShieldBatteries on the same team (" + Team + ") with the same ID! (" + ID + ")");
			}
			battery = this;
		}
	}

	private void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
	{
		if (Enabled && batteryID != -1)
		{
			NetworkManager.RPC(base.networkView, "ID", Player.np, batteryID);
		}
	}

	[UnityEngine.RPC]
	private void ID(int serverBatteryID)
	{
		// Servers keep their own ID and ignore the RPC.
		if (!uLink.Network.isServerOrCellServer)
		{
			batteryID = serverBatteryID;
			Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldBatteryUpdated, ref teamID);
		}
	}
}
