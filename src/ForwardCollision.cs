/*
 * Relays the physics callbacks this object receives to another object, m_ObjToForward, through
 * SendMessage under the same callback names. Collisions are relayed on enter, stay and exit, while
 * triggers are relayed only on enter and exit. With no target set, each callback does nothing.
 */
using UnityEngine;
public class ForwardCollision : MonoBehaviour
{
	public GameObject m_ObjToForward;

	public void OnCollisionEnter( Collision CollisionInfo )
	{
		if( null != m_ObjToForward )
		{
			// DontRequireReceiver lets the target have no matching method without an error being
			// logged, so it can handle just the callbacks it needs.
			m_ObjToForward.SendMessage( "OnCollisionEnter", CollisionInfo, SendMessageOptions.DontRequireReceiver );
		}
	}

	public void OnCollisionStay( Collision CollisionInfo )
	{
		if( null != m_ObjToForward )
		{
			m_ObjToForward.SendMessage( "OnCollisionStay", CollisionInfo, SendMessageOptions.DontRequireReceiver );
		}
	}

	public void OnCollisionExit( Collision CollisionInfo )
	{
		if( null != m_ObjToForward )
		{
			m_ObjToForward.SendMessage( "OnCollisionExit", CollisionInfo, SendMessageOptions.DontRequireReceiver );
		}
	}

	private void OnTriggerEnter( Collider other )
	{
		if( null != m_ObjToForward )
		{
			m_ObjToForward.SendMessage( "OnTriggerEnter",  other, SendMessageOptions.DontRequireReceiver );
		}
	}

	private void OnTriggerExit( Collider other )
	{
		if( null != m_ObjToForward )
		{
			m_ObjToForward.SendMessage( "OnTriggerExit",  other, SendMessageOptions.DontRequireReceiver );
		}
	}
}
