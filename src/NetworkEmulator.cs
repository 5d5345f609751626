/*
 * Copies the inspector values into uLink's network emulation settings once at start, so a run can
 * simulate duplicates, loss, a bandwidth cap and latency.
 */
using UnityEngine;

public class NetworkEmulator : MonoBehaviour
{
    /// <summary>
    /// A negative value, such as the default -1, leaves that setting as uLink has it. Zero or more
    /// overrides it.
    /// </summary>
    public float m_ChanceOfDuplicates = -1.0f;
    public float m_ChanceOfLoss = -1.0f;
    public float m_MaxBandwidth = -1.0f;
    public float m_MaxLatency = -1.0f;
    public float m_MinLatency = -1.0f;

	// Use this for initialization
	void Start ()
	{
        if (m_ChanceOfDuplicates >= 0.0f)
            uLink.Network.emulation.chanceOfDuplicates = m_ChanceOfDuplicates;
        if (m_ChanceOfLoss >= 0.0f)
            uLink.Network.emulation.chanceOfLoss = m_ChanceOfLoss;
        if (m_MaxBandwidth >= 0.0f)
            uLink.Network.emulation.maxBandwidth = m_MaxBandwidth;
        if (m_MaxLatency >= 0.0f)
            uLink.Network.emulation.maxLatency = m_MaxLatency;
        if (m_MinLatency >= 0.0f)
            uLink.Network.emulation.minLatency = m_MinLatency;
	}
}
