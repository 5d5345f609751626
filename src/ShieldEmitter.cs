/*
 * Marks one shield emitter of a team. It announces its creation in Start and its loss when
 * disabled, and it answers count and lookup-by-ID queries for its team. Its ID reaches clients
 * only through the RPC sent to players that start being listened to. When the team's capital
 * shields go down, it tears down the immunity-object tree rooted at its own transform.
 */
using uLink;
using UnityEngine;

public class ShieldEmitter : ActOnDisable
{
	public int teamID;

	public float shieldDecayOnDestroy = 1f;

	public int emitterID = -1;

	protected override void OnDisableAction()
	{
		base.OnDisableAction();
		// Listeners receive the team and shieldDecayOnDestroy, which is 1 by default.
		Messenger<int, float>.BroadcastToAllListeners(MsgKeys.ShieldEmitterDestroyed, ref teamID, ref shieldDecayOnDestroy);
	}

	public override void OnEnable()
	{
		// Listeners are added only while the base class's m_Enabled is false and removed only
		// while it is true.
		if (!m_Enabled)
		{
			Messenger<int, int>.AddListener(base.gameObject, MsgKeys.GetShieldEmitterCount, OnGetShieldEmitterCount);
			Messenger<int, int, ShieldEmitter>.AddListener(base.gameObject, MsgKeys.GetShieldEmitterByID, OnGetShieldEmitterByID);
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
			Messenger<int, int>.RemoveListener(base.gameObject, MsgKeys.GetShieldEmitterCount, OnGetShieldEmitterCount);
			Messenger<int, int, ShieldEmitter>.RemoveListener(base.gameObject, MsgKeys.GetShieldEmitterByID, OnGetShieldEmitterByID);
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
		Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldEmitterCreated, ref teamID);
	}

	private void OnGetShieldEmitterCount(ref int Team, ref int Count)
	{
		if (Team == teamID)
		{
			// Each emitter of the requested team adds one to the caller's running total.
			Count++;
		}
	}

	private void OnCapitalShieldsDown(ref int Team)
	{
		if (Team == teamID)
		{
			DestroyImmunityObjectsRecursively(base.transform);
		}
	}

	private void OnGetShieldEmitterByID(ref int Team, ref int ID, ref ShieldEmitter emitter)
	{
		if (Team == teamID && ID == emitterID)
		{
			// An emitter that is already set means a duplicate team and ID; this one overwrites
			// it, so the last responder wins.
			if (null != emitter)
			{
				Debug.LogWarning("There are multiple ShieldEmitters on the same team (" + Team + ") with the same ID! (" + ID + ")");
			}
			emitter = this;
		}
	}

	public static void DestroyImmunityObjectsRecursively(Transform parent)
	{
		// This null check also covers null entries in a Spawnable's immunity list.
		if (null == parent)
		{
			return;
		}
		Spawnable spawnable = parent.GetComponent<Spawnable>();
		// A Transform without a Spawnable ends the walk and is not destroyed. Otherwise each
		// immunity object is processed first, and then the parent is destroyed unless
		// DestroySelfWhenImmunityGone is set.
		if (null != spawnable)
		{
			bool selfDestruct = spawnable.DestroySelfWhenImmunityGone;
			Transform[] immunityObjects = spawnable.m_ImmunityObjects;
			foreach (Transform t in immunityObjects)
			{
				DestroyImmunityObjectsRecursively(t);
			}
			if (!selfDestruct)
			{
				DestroyObjectProperly(parent.gameObject);
			}
		}
	}

	private void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
	{
		if (Enabled && emitterID != -1)
		{
			NetworkManager.RPC(base.networkView, "ID", Player.np, emitterID);
		}
	}

	[UnityEngine.RPC]
	private void ID(int serverEmitterID)
	{
		// Servers keep their own ID; clients store it and notify keepers of the team.
		if (!uLink.Network.isServerOrCellServer)
		{
			emitterID = serverEmitterID;
			Messenger<int>.BroadcastToAllListeners(MsgKeys.ShieldEmitterUpdated, ref teamID);
		}
	}

	private static void DestroyObjectProperly(GameObject obj)
	{
		// On the server, an object with a uLink NetworkView is destroyed through uLink.Network;
		// everything else is destroyed only locally.
		if (uLink.Network.isServerOrCellServer && null != obj.GetComponent<uLink.NetworkView>())
		{
			uLink.Network.Destroy(obj);
		}
		else
		{
			UnityEngine.Object.Destroy(obj);
		}
	}
}
