/*
 * Keeps at most one weapon instance under this transform, driven by per-object messages. A weapon
 * type replaces the current weapon with a new instance of the prefab looked up by index. A weapon
 * skin type is forwarded to that weapon as a ship skin type. A query returns the current instance.
 * Listeners exist only while the component is enabled.
 */
using UnityEngine;

public class WeaponAttachPoint : MonoBehaviour
{
	protected GameObject m_AttachedWeapon;
	protected int m_AttachedWeaponID = -1;
	
	void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
		Messenger<int>.AddListener(gameObject, "SetUserWeaponSkinType", OnSetUserWeaponSkinType);
		Messenger<GameObject>.AddListener(gameObject, "GetAttachedWeapon", OnGetAttachedWeapon);
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetUserWeaponType", OnSetUserWeaponType);
		Messenger<int>.RemoveListener(gameObject, "SetUserWeaponSkinType", OnSetUserWeaponSkinType);
		Messenger<GameObject>.RemoveListener(gameObject, "GetAttachedWeapon", OnGetAttachedWeapon);
	}
	
	private void OnGetAttachedWeapon(ref GameObject obj)
	{
		obj = m_AttachedWeapon;
	}
	
	private void OnSetUserWeaponType(ref int Type)
	{
		if (null != m_AttachedWeapon)
		{
			// The old weapon is destroyed even when the lookup below finds nothing, which leaves
			// no weapon attached.
			UnityEngine.Object.DestroyObject(m_AttachedWeapon);
			m_AttachedWeapon = null;
		}
		
		GameObject newWeapon = null;
		Messenger<int, GameObject>.BroadcastToAllListeners(MsgKeys.GetWeaponFromIndex, ref Type, ref newWeapon);
		
		if (null != newWeapon)
		{
			m_AttachedWeapon = Object.Instantiate(newWeapon, this.transform.position, this.transform.rotation) as GameObject;
			m_AttachedWeapon.transform.parent = this.transform;
			// Records which prefab the instance came from, as the vignette spawner does for ships.
			PrefabPointer.SetPrefab(m_AttachedWeapon, newWeapon);
		}
	}
	
	private void OnSetUserWeaponSkinType(ref int Type)
	{
		if (null != m_AttachedWeapon)
			Messenger<int>.Broadcast(m_AttachedWeapon, "SetUserShipSkinType", ref Type, true);
	}
}
