/*
 * Averages the frame rate over half-second windows and broadcasts it. Below 15 FPS it sets the
 * static prioritise flag. It also lengthens the physics step when the rate falls.
 */
using UnityEngine;

public class PerformanceManager : MonoBehaviour 
{
	public static bool m_NeedToPrioritize = true;
	
	float m_FPSUpdateInterval = 0.5f;
	float m_PrioritizeThreshold = 15.0f;
	float[]	m_PhysicsThresholdLow = {10.0f, 20.0f};
	float[] m_PhysicsThresholdHigh = {15.0f, 25.0f};
	float[] m_AdjustedPhysicsFixedStep = { 0.05f, 0.04f };
	
	float m_FPS;
	float m_Accum;
	int m_Frames;
	float m_Timeleft;
	int m_PhysicsLevel;
	float m_InitialPhysicsFixedStep;
	int m_NumPhysicsAdjustments;
	
	void Awake() {
		m_Timeleft = m_FPSUpdateInterval;
		m_InitialPhysicsFixedStep = 0.02f;
		// Level 2, the highest, uses the 0.02 s step, and levels 0 and 1 use 0.05 s and 0.04 s.
		m_PhysicsLevel = m_PhysicsThresholdLow.Length;
		Time.fixedDeltaTime = m_InitialPhysicsFixedStep;
	}
	
	void Update () {
	    UpdateFPS();
	}
	
	protected void UpdateFPS() {
	    m_Timeleft -= Time.deltaTime;
	    m_Accum += Time.timeScale / Time.deltaTime;
	    ++m_Frames;
		
		if (m_Timeleft <= 0.0f) {
			m_FPS = m_Accum / m_Frames;
			m_Timeleft = m_FPSUpdateInterval;
			m_Accum = 0.0f;
	       	m_Frames = 0;
			
			Messenger<float>.BroadcastToAllListeners(MsgKeys.UpdateFPS, ref m_FPS);
			
			if (m_FPS < m_PrioritizeThreshold)
				m_NeedToPrioritize = true;
			else
				m_NeedToPrioritize = false;
			
			CheckPhysics();
	    }
	}
	
	/// <summary>
	/// Falls to the lowest level whose low threshold the FPS is under, or rises past high
	/// thresholds it beats. This gives hysteresis: at level 2, 18 FPS drops to level 1, which
	/// climbs back only above 25.
	/// </summary>
	void CheckPhysics() {
		int newLevel = m_PhysicsLevel;
		for (int n = 0; n < m_PhysicsThresholdLow.Length && n < m_PhysicsLevel; ++n) {
			if (m_FPS < m_PhysicsThresholdLow[n]) {
				newLevel = n;
				break;
			}
		}

		for (int n = m_PhysicsThresholdHigh.Length- 1; n >= m_PhysicsLevel; --n) {
			if (m_FPS > m_PhysicsThresholdHigh[n]) {
				newLevel = n + 1;
				break;
			}
		}

		if (m_PhysicsLevel != newLevel) {
			m_PhysicsLevel = newLevel;
			++m_NumPhysicsAdjustments;

			if (newLevel >= m_AdjustedPhysicsFixedStep.Length) {
				Time.fixedDeltaTime = m_InitialPhysicsFixedStep;
			}
			else {
				Time.fixedDeltaTime = m_AdjustedPhysicsFixedStep[newLevel];
			}
		}
	}
}
