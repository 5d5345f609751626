using UnityEngine;

/// <summary>
/// Pulses the alpha of the EZ GUI sprites and texts under its object between m_MinAlpha and
/// m_MaxAlpha. StopEffect eases the pulse out to nothing instead of cutting it.
/// </summary>
public class PulseColor : MonoBehaviour
{
	public float m_MinAlpha = 0.2f;
	public float m_MaxAlpha = 1f;
	/// <summary> Pulses per second. </summary>
	public float m_Frequency = 1f;
	/// <summary> Seconds the pulse takes to fade out after StopEffect. </summary>
	public float m_EaseOutTime = 0.5f;

	private bool m_Pulsing = false;
	private float m_Time = 0f;
	private float m_Strength = 0f;

	public void StartEffect()
	{
		m_Pulsing = true;
		m_Time = 0f;
		m_Strength = 1f;
	}

	public void StopEffect()
	{
		m_Pulsing = false;
	}

	void Update()
	{
		if (!m_Pulsing && m_Strength <= 0f)
		{
			return;
		}
		m_Time += Time.deltaTime;
		if (!m_Pulsing)
		{
			m_Strength = (m_EaseOutTime > 0f) ? Mathf.Max(0f, m_Strength - Time.deltaTime / m_EaseOutTime) : 0f;
		}
		float wave = (Mathf.Sin(m_Time * m_Frequency * 2f * Mathf.PI) + 1f) * 0.5f;
		float alpha = Mathf.Lerp(m_MinAlpha, m_MaxAlpha, wave) * m_Strength;
		Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, alpha);
	}
}
