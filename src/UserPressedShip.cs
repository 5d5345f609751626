/*
 * Sets the user's ship type to the index of the selected item in this object's scroll list, or to
 * 0 when no scroll list was found at start.
 */
using UnityEngine;

public class UserPressedShip : MonoBehaviour 
{	
	protected UIScrollList m_UIScrollList;
	
	void Start()
	{
		m_UIScrollList = GetComponent<UIScrollList>();	
	}
	
	void ClickedShipFromList()
	{
		int ShipType = 0;
		if( null != m_UIScrollList )
		{
			ShipType = m_UIScrollList.SelectedItem.Index;
		}
		
		Messenger<int>.BroadcastToAllListeners( MsgKeys.SetUserShipType, ref ShipType );	
	}
}
