using ENDGames.Common;
using uLink;
using UnityEngine;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkPlayer = uLink.NetworkPlayer;

/// <summary>
/// Loadout that moves the owning ship when fired: to the depot position returned by a
/// "GetDepotWarpPosition" listener, to the cursor on the z = 0 plane, or along m_WarpDirection. The
/// ship stops short of obstructions.
/// </summary>
public class LoadoutWarpDrive : Loadout
{
	public BasicEffect m_EffectWarpIn;
	public BasicEffect m_EffectWarpOut;
	public enum WarpTypes
    {
		NEAREST_DEPOT,
		MOUSE_CURSOR,
		DIRECTIONAL_RELATIVE,
		DIRECTIONAL_ABSOLUTE,
	}
	public WarpTypes m_WarpTo = WarpTypes.NEAREST_DEPOT;
	public Vector3 m_WarpDirection = Vector3.right;
	/// <summary>
	/// Warp length in world units. In cursor mode, a value of zero or less leaves the cursor
	/// distance uncapped. Directional mode always travels exactly this far unless blocked.
	/// </summary>
	public float m_MaxWarpDistance = 10f;
	public bool m_StopMomentum = false;
	public bool m_UseLayerMask = false;
	public LayerMask m_LayerMask;
	
	public override void Start ()
	{
		base.Start();
		// ShouldAIFire fires only below this value, 0.15 being 15% health.
		m_AIFireHealthPercent = 0.15f;
	}
	
	public override void DoActualFire()
	{
		// continue firing effect
		base.DoActualFire();
		// player ship departs
		PlayEffect(m_EffectWarpOut, Vector3.zero);
		// Server, cell server, or a client that is not connected. Connected clients take the else
		// branch and only predict the warp locally.
		if(!Network.isClient || Network.status != NetworkStatus.Connected)
		{
			Vector3 warpPosition = m_Owner != null ? m_Owner.transform.position : transform.position;
			// Starts true, and each branch that computes a position here clears it. It stays true
			// only when none of them ran, and then warpPosition is still the ship's current
			// position.
			bool warpPositionSent = true;
			if(m_WarpTo == WarpTypes.NEAREST_DEPOT)
            {
				warpPosition = WarpToNearestDepot();
				warpPositionSent = false;
			}
			else if(m_WarpTo == WarpTypes.DIRECTIONAL_RELATIVE || m_WarpTo == WarpTypes.DIRECTIONAL_ABSOLUTE)
            {
				warpPosition = WarpDirectional();
				warpPositionSent = false;
			}
			else if(!Network.isServerOrCellServer && m_WarpTo == WarpTypes.MOUSE_CURSOR && IsLocalClient())
            {
				warpPosition = WarpToMouseCursor();
				warpPositionSent = false;
			}
			
			// don't play effect on server
			if(!Network.isServerOrCellServer)
			{
				// player ship arrives
				PlayEffect(m_EffectWarpIn, warpPosition);
			}

			if(m_Owner != null)
			{
				Messenger<Vector3, float, bool>.Broadcast(m_Owner, "Warped", ref warpPosition, ref m_MaxWarpDistance, ref warpPositionSent);
			}
		}
		else
		{
			// If we're the local player, perform the warp immediately to avoid any lag
			// The position will get interpolated by the server's authority command, so we'll later
			// get back synchronized with the server
			if(m_WarpTo == WarpTypes.MOUSE_CURSOR && IsLocalClient())
			{
				Vector3 warpPosition = WarpToMouseCursor();
				// player ship arrives
				PlayEffect(m_EffectWarpIn, warpPosition);
			}
			else if((m_WarpTo == WarpTypes.DIRECTIONAL_RELATIVE || m_WarpTo == WarpTypes.DIRECTIONAL_ABSOLUTE) && IsLocalClient())
			{
				Vector3 warpPosition = WarpDirectional();
				// player ship arrives
				PlayEffect(m_EffectWarpIn, warpPosition);
			}
			else // if we're not the local player, wait for server position to come in before spawning
			{
				// Remote ships get the arrival effect 0.2 s later, so the server position has time
				// to arrive.
				Invoke("DelayedWarpInEffect", 0.2f);
			}
		}
	}
	
	/// <summary>
	/// Asks the parent Spawnable through "GetIsLocalPlayer". Returns false when there is no
	/// Spawnable or nothing answers.
	/// </summary>
	protected bool IsLocalClient()
	{
		bool isLocal = false;
		Spawnable a_Spawnable = Utilities.GetComponentInParents<Spawnable>(gameObject);
		if(null != a_Spawnable)
	    {
			Messenger<bool>.Broadcast(a_Spawnable.gameObject, "GetIsLocalPlayer", ref isLocal);
	    }
		return isLocal;
	}
	
	protected void DelayedWarpInEffect()
	{
		PlayEffect(m_EffectWarpIn, Vector3.zero);
	}
	
	/// <summary>
	/// Only health is checked; lock, distance and facing are ignored. If nothing answers,
	/// percentEnergy stays at 1, so the AI does not fire.
	/// </summary>
	public override bool ShouldAIFire(bool targetLocked, float distanceToTarget, float targetDOT)
	{
		float percentEnergy = 1f;
		EnergyPool.Type type = EnergyPool.Type.HEALTH;
		// check health
		Messenger<EnergyPool.Type, float>.Broadcast(m_Owner, "GetEnergyPercent", ref type, ref percentEnergy);
		if(percentEnergy < m_AIFireHealthPercent)
		{
			return true;
		}
		
		return false;
	}

	#region Child Warp Methods

	/// <summary>
	/// If no listener answers "GetDepotWarpPosition", the ship goes to the origin at its own z.
	/// Velocity is always cleared here, whatever m_StopMomentum is set to.
	/// </summary>
	protected virtual Vector3 WarpToNearestDepot()
	{
		Spawnable spawnable = gameObject.GetComponentInParents<Spawnable>();
		GameObject playerShip = spawnable.gameObject;
		Vector3 warpPosition = Vector3.zero;
		bool warpOutside = false;
		Messenger<Vector3, GameObject, bool>.BroadcastToAllListeners("GetDepotWarpPosition", ref warpPosition, ref playerShip, ref warpOutside);
		// Keep the ship's own z so the warp never leaves the play plane.
		warpPosition.z = spawnable.transform.position.z;
		spawnable.GetComponent<Rigidbody>().MovePosition(warpPosition);
		spawnable.GetComponent<Rigidbody>().velocity = Vector3.zero;
		if(Network.isServerOrCellServer)
		{
			NetworkView networkView = spawnable.GetComponent<NetworkView>();
			NetworkHints networkHints = spawnable.GetComponent<NetworkHints>();
			
			NetworkPlayer idNetworkPlayer = new NetworkPlayer();
			// The position is sent only when the view, the hints and the player id are all
			// present.
			if(null != networkView && null != networkHints && networkHints.TryGetNetworkPlayer(out idNetworkPlayer))
			{
				NetworkManager.RPC( networkView, "RPCSetNewWarpPosition", idNetworkPlayer, warpPosition);
			}
		}
		else
		{
			TrailEffect.KillExistingTrailEffects(playerShip);
		}

		return warpPosition;
	}
	
	/// <summary>
	/// Ray-plane example: origin z = -10 and direction z = 0.5 give t = 20, which lands on z = 0.
	/// </summary>
	protected virtual Vector3 WarpToMouseCursor()
	{
		Spawnable spawnable = gameObject.GetComponentInParents<Spawnable>();
		GameObject playerShip = spawnable.gameObject;
		Vector3 warpPosition = playerShip.transform.position;
		Rigidbody body = playerShip.GetComponent<Rigidbody>();
		if(null != body)
        {
			Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = Camera.main.ScreenPointToRay(mousePos);
			// Don't warp if we point straight back at the camera
			if(0f != ray.direction.z)
			{
				// Intersect ray against plane z = 0
				float t = (0f - ray.origin.z) / ray.direction.z;
				// Calculate intersection point
				Vector3 direction = t * ray.direction + ray.origin;
				Vector3 offset = (direction - body.position);
				float distance = offset.magnitude;
				offset /= distance;
				// Apply max warp distance
				if(m_MaxWarpDistance > 0f)
				{
					// A cursor 25 units away with a max of 10 warps 10 units.
					distance = Mathf.Min(distance, m_MaxWarpDistance);
				}
				CheckPositionForObjects(playerShip, body, ref offset, ref distance, out warpPosition);
					
				// kill any trails lingering from warp
				TrailEffect.KillExistingTrailEffects(playerShip);
				
				body.MovePosition(warpPosition);
				if(m_StopMomentum)
				{
					body.velocity = Vector3.zero;
				}
			}
		}
		
		return warpPosition;
	}

	/// <summary>
	/// Landing point is ship position + Direction * Distance, so Direction must be unit length.
	/// Obstacles are checked only for a SphereCollider ship, by sweeping its radius. Distance is
	/// grown by the cast offset.
	/// </summary>
	private void CheckPositionForObjects(GameObject ShipGameObject, Rigidbody ShipRigidbody, ref Vector3 Direction, ref float Distance, out Vector3 NewPosition)
    {
		// Check the ship's collider configuration to determine how far
		// to cast rays along the line to our mouse position

		NewPosition = ShipRigidbody.position + Direction * Distance;
			
		// Ships without a SphereCollider land at the full distance with no obstacle check.
		SphereCollider shipCollider = ShipGameObject.GetComponent<Collider>() as SphereCollider;

		if(null == shipCollider)
			return;

		// Make the cast artificially larger to avoid checking
		// with the edge of the Warner's collider coinciding with the
		// collider of the target
		float offset = 1.0f;

		// The cast starts 1 unit behind the ship and runs 1 unit longer, so it still ends at the
		// same point. For example, distance 10 casts from -1 to +10.
		Vector3 shiftVector = Direction * offset;
		Distance += offset;

		Ray castRay = new Ray(ShipRigidbody.position - shiftVector, Direction);

		LayerMask layerMask = new LayerMask();
		int mask = 1 << LayerMask.NameToLayer("Walls") | 1 << LayerMask.NameToLayer("Shield") | 1 << LayerMask.NameToLayer("Smashables") | 1 << LayerMask.NameToLayer("Ships") | 1 << LayerMask.NameToLayer("DeployableDrone");
		// When m_UseLayerMask is set, m_LayerMask replaces the default layer set entirely.
		layerMask.value = !m_UseLayerMask ? mask : m_LayerMask.value;
		
		RaycastHit[] raycastHits = Physics.SphereCastAll(castRay, shipCollider.radius, Distance, layerMask);
						
		if(0 == raycastHits.Length)
			return;
		
		bool foundRadialHit = false;
		float closestRadialDistance = 0f;
		
		for(int jj = 0; jj < raycastHits.Length; ++jj)
		{
			// Skip hits on the ship's own rigidbody, and keep the nearest of the rest.
			if(raycastHits[jj].rigidbody != ShipRigidbody
				&& (!foundRadialHit || closestRadialDistance > raycastHits[jj].distance))
			{
				foundRadialHit = true;
				closestRadialDistance = raycastHits[jj].distance;
			}
		}
		
		if(foundRadialHit)
		{
			// We hit something, set the warp position to the edge
			// of the obstruction
			NewPosition = castRay.origin + castRay.direction * closestRadialDistance;
		}
	}

	/// <summary>
	/// Always tries the full m_MaxWarpDistance. With DIRECTIONAL_RELATIVE, the direction is turned
	/// into world space by this transform.
	/// </summary>
	protected virtual Vector3 WarpDirectional()
	{
		Spawnable spawnable = gameObject.GetComponentInParents<Spawnable>();
		GameObject playerShip = spawnable.gameObject;
		Vector3 warpPosition = playerShip.transform.position;
		Rigidbody body = playerShip.GetComponent<Rigidbody>();
		if(null != body)
        {
			Vector3 direction = m_WarpDirection.normalized;
			
			if(m_WarpTo == WarpTypes.DIRECTIONAL_RELATIVE)
			{
				if(m_FaceThrustDirectionWhenFired)
				{
					playerShip.transform.rotation = body.rotation;
				}
				direction = transform.TransformDirection(direction);
			}
			
			// Make sure you always stay in the same z plane
			direction.z = 0f;
			
			float distance = m_MaxWarpDistance;
			// Make sure you don't collide with to a wall or another ship, and are stopped in front.
			CheckPositionForObjects(playerShip, body, ref direction, ref distance, out warpPosition);
			
			body.MovePosition(warpPosition);
			if(m_StopMomentum)
			{
				body.velocity = Vector3.zero;
			}
		}
		
		return warpPosition;
	}

	#endregion
}
