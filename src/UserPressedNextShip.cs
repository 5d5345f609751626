/*
 * Steps the user's ship type forward or backward through m_NumberAvailableShipTypes values,
 * wrapping at both ends, and broadcasts the new type.
 */
using UnityEngine;

public class UserPressedNextShip : MonoBehaviour {

	public int m_NumberAvailableShipTypes = 2;

	void ClickedNextShip()
	{
		int ShipType = 0;
		Messenger<int>.BroadcastToAllListeners( "GetUserShipType", ref ShipType );	
		
		// With 2 types, type 1 becomes (1+1)%2 = 0.
		ShipType = ( ShipType + 1 ) % m_NumberAvailableShipTypes; 
		Messenger<int>.BroadcastToAllListeners( MsgKeys.SetUserShipType, ref ShipType );
	}
	
	void ClickedPreviousShip()
	{
		int ShipType = 0;
		Messenger<int>.BroadcastToAllListeners( "GetUserShipType", ref ShipType );	
		
		// Adding the count before subtracting one keeps the result non-negative, so with 2 types,
		// 0 becomes (0+2-1)%2 = 1.
		ShipType = ( ShipType + m_NumberAvailableShipTypes - 1 ) % m_NumberAvailableShipTypes; 
		Messenger<int>.BroadcastToAllListeners( MsgKeys.SetUserShipType, ref ShipType );
	}
}
