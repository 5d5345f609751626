using UnityEngine;
using uLink;
using Network = uLink.Network;


/// <summary>
/// Added to the owner at Start in networked games. Server RPCs become local messages only on a
/// connected client and do nothing elsewhere.
/// </summary>
public class LoadoutDebrisShieldNetwork : uLink.MonoBehaviour
{			

	//-------------------------------------//
	//-- [RPC] NetDebrisCollect          --//
	//-------------------------------------//
	[UnityEngine.RPC]
	public void NetDebrisShieldCollect(int PrefabIndex, Vector3 Position, Quaternion Rotation)
	{
		// Do the collection locally by sending a message to the accumulator code
		if ( Network.isClient && Network.status == NetworkStatus.Connected )
		{
			Messenger<int, Vector3, Quaternion>.Broadcast(this.gameObject, "ClientDebrisShieldCollect", ref PrefabIndex, ref Position, ref Rotation, false );
		}
	}

	//-------------------------------------//
	//-- [RPC] NetDebrisRemove           --//
	//-------------------------------------//
	[UnityEngine.RPC]
	public void NetDebrisShieldRemove(int RemoveIndex, bool RemoveDeathEffect)
	{
		// Do the removal locally by sending a message to the accumulator code
		if ( Network.isClient && Network.status == NetworkStatus.Connected )
		{
			// RemoveIndex is the server's list position, so the client list must be in the same
			// order.
			Messenger<int, bool>.Broadcast(this.gameObject, "ClientDebrisShieldRemove", ref RemoveIndex, ref RemoveDeathEffect);
		}
	}

}
