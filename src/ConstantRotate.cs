/*
 * Spins the object around a world-space axis at m_AngularVelocity radians per second.
 */
using UnityEngine;

public class ConstantRotate : MonoBehaviour
{
    public float m_AngularVelocity = 1.0f;
    public Vector3 m_Axis;

    protected Transform m_Transform;

    private void Awake()
    {
        m_Transform = transform;
        float l = m_Axis.magnitude;
        // A zero axis falls back to Vector3.forward; any other axis is normalized.
        if (l <= Mathf.Epsilon)
        {
            m_Axis = Vector3.forward;
        }
        else if (!Mathf.Approximately(l, 1))
        {
            m_Axis /= l;
        }
    }

    public void Update()
    {
        // Rotate takes degrees, so 1 rad/s becomes about 57.3°/s.
        m_Transform.Rotate(m_Axis, m_AngularVelocity * Time.deltaTime * Mathf.Rad2Deg, Space.World);
    }
}
