/*
 * Keeps a text field showing the full name of the user's selected ship. It reads the current ship
 * type at start and listens for ship-type changes while enabled. Each time, it looks up the ship
 * prefab by index through the messenger.
 */
using UnityEngine;

public class UpdateShipName : MonoBehaviour {

	void Start() 
	{
		int ShipType = 0;
		// Listeners write the current type into the ref. If no listener answers, the type stays 0.
		Messenger<int>.BroadcastToAllListeners( "GetUserShipType", ref ShipType );
		OnSetUserShipType( ref ShipType );
	}
	
	private void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, MsgKeys.SetUserShipType, OnSetUserShipType );	
	}
	
	private void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, MsgKeys.SetUserShipType, OnSetUserShipType );	
	}
	
	private void OnSetUserShipType( ref int ShipType )
	{
		Ship ShipPrefab = null;
        Messenger<int, Ship>.BroadcastToAllListeners(MsgKeys.GetShipFromIndex, ref ShipType, ref ShipPrefab);
		
		if( null == ShipPrefab )
		{
			// A null prefab means no listener answered the index lookup.
			Debug.LogError( "Couldn't get a ship prefab - missing a Prefab_ShipList in scene?" );
		}
		else
		{
			UITextField UITextField = GetComponent<UITextField>();
			if(null != UITextField)
			{
				UITextField.Text = ShipPrefab.shipFullName;
			}
		}
	}
}
