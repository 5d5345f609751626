/*
 * Spins a Rigidbody by adding a fixed random torque every physics step. Each axis of the torque is
 * picked once in Awake within plus or minus m_RotationScalar, and the object can be held at its
 * starting local position while it spins.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody))]
public class RandomRotate : MonoBehaviour
{
	public float m_RotationScalar = 25000f;
	public Vector3 m_RandomVector = new Vector3();
	public bool m_PreserveLocalPosition = false;
	protected Vector3 m_OriginalLocalPosition = Vector3.zero;

    public void Awake()
    {
		bool skipRotation = false;
		// On a connected client, a NetworkHints component whose m_SkipRotation is false makes this
		// component destroy itself.
		if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) // Connected
		{
			NetworkHints networkHints = gameObject.GetComponent<NetworkHints>();
			if (null != networkHints && !networkHints.m_SkipRotation)
			{
				skipRotation = true;
			}
		}

		if (skipRotation)
		{
			// Destroy removes the component at the end of the frame, so the rest of Awake still
			// runs.
			Destroy(this);
		}

		m_OriginalLocalPosition = transform.localPosition;

		m_RandomVector.x = (Random.Range(-1.0f, 1.0f) * m_RotationScalar);
        m_RandomVector.y = (Random.Range(-1.0f, 1.0f) * m_RotationScalar);
        m_RandomVector.z = (Random.Range(-1.0f, 1.0f) * m_RotationScalar);
    }

	public void FixedUpdate()
    {
        GetComponent<Rigidbody>().AddTorque(m_RandomVector, ForceMode.Force);

		if (m_PreserveLocalPosition)
		{
			// Resetting the position each step cancels any drift from the physics step, so only
			// rotation shows.
			transform.localPosition = m_OriginalLocalPosition;
		}
    }
}
