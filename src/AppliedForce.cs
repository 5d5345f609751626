/*
 * Pushes the attached rigidbody with a constant force every physics step, when one exists.
 */
using UnityEngine;

public class AppliedForce : MonoBehaviour 
{
	public Vector3 m_Force = Vector3.zero;
	
	public void FixedUpdate() 
	{
		if (null != GetComponent<Rigidbody>())
		{
			GetComponent<Rigidbody>().AddForce(m_Force, ForceMode.Force);
		}
	}
}
