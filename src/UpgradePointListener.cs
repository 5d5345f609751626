/*
 * Shifts this object by a fixed offset while the local player has upgrade points above zero. It
 * moves the object back when the points drop to zero or the object is disabled.
 */
using UnityEngine;

public class UpgradePointListener : MonoBehaviour 
{
	public Vector3 m_ActiveOffset;
	
	/// <summary>
	/// Records whether the offset is currently applied, so repeated messages add or remove it only
	/// once.
	/// </summary>
	protected bool m_UsingOffset;
	
	//
	// MonoBehaviour overrides
	//
	
	void OnEnable()
	{		
		Messenger<int>.AddListener( gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered );
		
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, "LocalPlayerUpgradePointsAltered", OnPlayerUpgradePointsAltered );
		
		// Removes any applied offset, so the object is back at its base position while no listener
		// is attached.
		ActivateOffset( false );
	}
	
	void OnPlayerUpgradePointsAltered( ref int points )
	{
		ActivateOffset( points > 0 );
	}
	
	void ActivateOffset( bool activate )
	{
		if( m_UsingOffset != activate )
		{
			if( activate )
				transform.position += m_ActiveOffset;
			else
				transform.position -= m_ActiveOffset;
			
			m_UsingOffset = activate;
		}
	}	
}
