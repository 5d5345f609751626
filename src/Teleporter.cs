/*
 * Moves a collider that enters this trigger to the exit transform, optionally only players. It
 * marks the exit's Teleporter so it ignores trigger entries until its next trigger exit, which
 * keeps an arrival from sending the object straight back. On the server a connected human player
 * is sent the TlprtExt RPC, and the client then teleports its own ship; otherwise the object is
 * moved here, with start and end effects played on clients only.
 */
using UnityEngine;

public class Teleporter : uLink.MonoBehaviour
{
	public Transform exit;
	public bool ignoreHeight;
	public bool m_onlyTeleportPlayers;
	public BasicEffect m_StartTeleportEffect;
	public BasicEffect m_EndTeleportEffect;
	/// <summary>
	/// Read once at Start through GetTeam and given to the spawned effects.
	/// </summary>
	protected int m_Team = -1;

	/// <summary>
	/// Equal to this object's own transform after another teleporter sends something here; while
	/// so, every trigger entry is ignored until a trigger exit clears it.
	/// </summary>
	Transform last;
	
	void Start()
	{
		Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_Team, true);
	}
		
	public virtual void OnTriggerEnter(Collider other)
	{
        if (transform == last) return;
		
		if (m_onlyTeleportPlayers)
		{
			Player p = null;
			p = other.GetComponent<Player>();
			if (p == null)
			{
				return;
			}
		}
		
		TeleportToExit(other);
	}

	public virtual void OnTriggerExit(Collider other)
	{
        if (transform == last)
		{
            last = null;
		}
	}

    protected void TeleportToExit(Collider other)
	{
		if(exit == null)
		{
			return;	
		}

		Teleporter exitTeleporter = exit.GetComponent<Teleporter>();
		if (exitTeleporter != null)
		{
			exitTeleporter.last = exit;
		}

		float delay = 0.0f;
		bool bumpGribs = false;
		Vector3 exitPos = exit.transform.position;
		// The moved object is told of the warp with the exit position before it is moved.
		Messenger<Vector3, float, bool>.Broadcast(other.gameObject, "Warped", ref exitPos, ref delay, ref bumpGribs, true);

		if (uLink.Network.isServerOrCellServer)
		{
			PlayerNode owner = null;
			Messenger<PlayerNode>.Broadcast(other.gameObject, "GetPlayerNode", ref owner, true);
			// Bots, disconnected players and unassigned network players skip the RPC and are moved
			// directly on the server.
			if (owner != null && !owner.m_IsBot && !owner.IsDisconnected() && owner.m_NetworkPlayer != uLink.NetworkPlayer.unassigned)	//	don't RPC to bots || disconnected players
			{
				NetworkManager.RPC(networkView, "TlprtExt", owner.m_NetworkPlayer);
				return;
			}
		}

		PlayEffectAt(m_StartTeleportEffect, gameObject, other.gameObject, m_Team);
		
		if (ignoreHeight)
		{
			Vector3 newPos = exit.transform.position;
			newPos.z = 0;
			other.transform.position = newPos;	// ignore height of exit (which is usually in the center of the level)
		}
		else
		{
			other.transform.position = exit.transform.position;
		}
		
		PlayEffectAt(m_EndTeleportEffect, exit.gameObject, other.gameObject, m_Team);
	}
	
	public void SetExit(Transform exitTransform)
	{
		exit = exitTransform;
	}

	protected void PlayEffectAt(BasicEffect effect, GameObject portalObj, GameObject teleportedObj, int teamID)
	{
		if (uLink.Network.isServerOrCellServer || null == effect)
		{
			return;		// effect will be played on clients, not on server
		}

		bool local = false;
		if (null != teleportedObj)
		{
			Messenger<bool>.Broadcast(teleportedObj, "GetIsLocalPlayer", ref local);
		}
		else
		{
			// With no teleported object the effect is treated as local, so it is never culled.
			local = true;
		}

		Vector3 enginePos = portalObj.transform.position;
		// The local player's effects always play; others are culled by range unless the effect
		// opts out.
		if (!local && !effect.m_DoNotCull)
		{
			if (false == BasicEffect.CheckCulling(effect, enginePos, portalObj))
			{
				return;		// don't needlessly spawn in effects if we're not within it's play range.
			}
		}

		BasicEffect newEffect = BasicEffect.GetEffect(effect, enginePos, portalObj.transform.rotation);
		if (null != newEffect)
		{
			newEffect.m_TeamID = teamID;
			newEffect.Play(portalObj);
		}
	}
	
	public void SetStartTeleportEffect(BasicEffect startEffect)
	{
		m_StartTeleportEffect = startEffect;
	}
	
	public void SetEndTeleportEffect(BasicEffect endEffect)
	{
		m_EndTeleportEffect = endEffect;
	}
	
	[RPC]
	protected void TlprtExt()
	{
		// teleport the client
		if (uLink.Network.isClient && uLink.NetworkStatus.Connected == uLink.Network.status)
		{
			GameObject playerShip = null;
			Messenger<GameObject>.BroadcastToAllListeners("GetPlayerShip", ref playerShip);
			if (null != playerShip)
			{
				TeleportToExit(playerShip.GetComponent<Collider>());
			}
		}
	}
}
