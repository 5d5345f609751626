/*
 * Spawns an avatar under this object when a "SetUserAvatarType" message arrives, replacing any
 * earlier one, and passes skin-type messages on to that avatar. Listeners are registered only
 * while the object is enabled. The avatar prefab is found by broadcasting the index and reading
 * back the reference a listener fills in.
 */
using System;
using UnityEngine;


/// <summary>
/// AvatarAttachPoint:
/// Defines the point at which the avatar should be attached for spawning in 3d lobbies.
/// </summary>
public class AvatarAttachPoint : MonoBehaviour
{
	protected GameObject m_AttachedAvatar = null;
	protected int m_AttachedAvatarID = -1;

	private void	OnEnable () 
	{
		Messenger< int >.AddListener( gameObject, "SetUserAvatarType", OnSetUserAvatarType );
		Messenger< int >.AddListener( gameObject, "SetUserAvatarSkinType", OnSetUserAvatarSkinType );
	}
	
	private void	OnDisable () 
	{
		Messenger< int >.RemoveListener( gameObject, "SetUserAvatarType", OnSetUserAvatarType );
		Messenger< int >.RemoveListener( gameObject, "SetUserAvatarSkinType", OnSetUserAvatarSkinType );
	}
	
	void OnSetUserAvatarType( ref int Type )
	{
		// Process Data
		if( (object)null != m_AttachedAvatar )
		{
			// The old avatar is destroyed first, so at most one stays attached.
			DestroyObject(m_AttachedAvatar);
			m_AttachedAvatar = null;
		}
		
		GameObject AvatarGameObject = null;
		// If no listener fills in the reference, it stays null and nothing is spawned.
		Messenger< int, GameObject >.BroadcastToAllListeners( MsgKeys.GetAvatarFromIndex, ref Type, ref AvatarGameObject );

		if( (object)null != AvatarGameObject )
		{
			m_AttachedAvatar = Instantiate( AvatarGameObject, transform.position, transform.rotation ) as GameObject;
			m_AttachedAvatar.transform.parent = transform;

			PrefabPointer.SetPrefab(m_AttachedAvatar, AvatarGameObject);
		}
	}

	void OnSetUserAvatarSkinType( ref int Type )
	{
		if( (object)null != m_AttachedAvatar )
		{
			// Sent to the spawned avatar as a ship skin message.
			Messenger< int >.Broadcast( m_AttachedAvatar, "SetUserShipSkinType", ref Type, true );
		}
	}
}
