using UnityEngine;

public class DestroyObjectOnCollideSimple : MonoBehaviour {
	
	public GameObject m_ObjectToDestroy = null;		// Object to destroy when the trigger happens
	public bool m_OnlyPlayerTrigger = false;		// Make it only destroy if a player collides with it
	
	/// <summary>
	/// Any trigger entry destroys the target through the pool manager. The other collider is only
	/// used for the player check.
	/// </summary>
	void OnTriggerEnter( Collider other )
	{
		if( m_ObjectToDestroy == null )
			return;
		
		if( m_OnlyPlayerTrigger == false )
		{
			DestroyNow( other );
		}
		else
		{
			Player player = other.gameObject.GetComponent<Player>();
			if(  player != null )
				DestroyNow( other );
		}
	}
	
	void DestroyNow( Collider other )
	{		
		GameObjectPoolManager.Destroy(m_ObjectToDestroy, true);		
	}
}
