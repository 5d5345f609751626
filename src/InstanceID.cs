/*
 * Caches the game object's Unity instance ID in a public field at Awake.
 */
using UnityEngine;

public class InstanceID : MonoBehaviour 
{
	public int m_InstanceID;
	
	
	public void Awake()
	{
		m_InstanceID = gameObject.GetInstanceID();
	}
}
