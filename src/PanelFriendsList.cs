/*
 * Holds a UIScrollList reference and has no behaviour of its own.
 */
using UnityEngine;

public class PanelFriendsList : MonoBehaviour 
{
    public UIScrollList m_FriendsList;
	
}
