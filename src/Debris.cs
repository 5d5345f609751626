/*
 * Sends a pooled debris object back to the pool after a random lifetime between m_MinLifetime and
 * m_MaxLifetime.
 */
using UnityEngine;

[RequireComponent(typeof(Spawnable))]
public class Debris : MonoBehaviour
{
    public float m_MinLifetime = -1f;

    public float m_MaxLifetime = -1f;

    private float m_Lifetime = -1f;

    public void Awake()
    {
        // The maximum is raised to the minimum so the range has ordered bounds. The lifetime is
        // picked once, so a reused pooled object keeps it.
        m_MaxLifetime = Mathf.Max(m_MaxLifetime, m_MinLifetime);
        m_Lifetime = Random.Range(m_MinLifetime, m_MaxLifetime);
    }

    public void OnEnable()
    {
        // A negative lifetime, the default, means the object never returns itself to the pool.
        if (m_Lifetime >= 0f)
        {
            Invoke("SelfDestruct", m_Lifetime);
        }
    }

    private void SelfDestruct()
    {
        GameObjectPoolManager.Destroy(base.gameObject);
    }

    private void OnCancelSelfDestruct()
    {
        CancelInvoke("SelfDestruct");
    }
}
