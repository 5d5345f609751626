/*
 * Every 0.45–0.55 seconds, checks how far the object is from the main camera. Past 800 units it
 * turns off the child particle emitters and renderers, and it turns them back on within range. The
 * check coroutine starts only for objects outside the UI and UI2 layers.
 */
using System.Collections;
using UnityEngine;

public class ParticleOptimizer : MonoBehaviour
{
	/// <summary>
	/// Stored as a squared value so it can be compared with sqrMagnitude without taking a square
	/// root. For example, at 600 units, 360000 &lt;= 640000 counts as within range.
	/// </summary>
	protected const float m_RenderDistance = (800f * 800f);

	protected bool m_WithinRenderDistance = true;

	protected BasicEffectPriority m_EffectPriority;

	protected Transform m_MainCameraTransform;

	protected Transform m_MyTransform;

	protected bool m_IsUI;

	private void Awake()
	{
		m_EffectPriority = GetComponent<BasicEffectPriority>();

		m_MyTransform = transform;

		m_IsUI = gameObject.layer == LayerMask.NameToLayer("UI") || gameObject.layer == LayerMask.NameToLayer("UI2");
	}

	private void OnEnable()
	{
		if(!m_IsUI)
			StartCoroutine("MonitorActivity");
	}

	private IEnumerator MonitorActivity()
	{
		while(true)
		{
			// The camera is looked up again on each tick until it is found, so an object enabled
			// before a main camera exists still starts working.
			if(null == m_MainCameraTransform)
			{
				if(!m_IsUI && null != Camera.main)
					m_MainCameraTransform = Camera.main.transform;
				else if(m_IsUI && UIManager.Exists() && UIManager.instance.uiCameras.Length > 0 && null != UIManager.instance.uiCameras[0] && null != UIManager.instance.uiCameras[0].camera)
					m_MainCameraTransform = UIManager.instance.uiCameras[0].camera.transform;
			}

			if(null != m_MainCameraTransform)
			{
				bool withinRenderDistance = ((m_MainCameraTransform.position - m_MyTransform.position).sqrMagnitude <= m_RenderDistance);

				if(withinRenderDistance != m_WithinRenderDistance)
				{
					// Hiding always applies, but showing waits for the effect priority to allow
					// play, if one is present; till then the flip is not recorded, so a later tick shows it.
					if (!withinRenderDistance || null == m_EffectPriority || m_EffectPriority.ShouldPlay)
					{
						m_WithinRenderDistance = withinRenderDistance;
						SetEnabled(m_WithinRenderDistance);
					}
				}
			}

			// A random delay spreads the checks of many instances over different frames.
			float delay = Random.Range(0.45f, 0.55f);

			yield return new WaitForSeconds(delay);
		}
	}

	private void SetEnabled(bool enable)
	{
		// The components are fetched on every toggle, so children added later are included too.
		ParticleEmitter[] particleEmitters = GetComponentsInChildren<ParticleEmitter>();

		Renderer[] renderers = GetComponentsInChildren<Renderer>();

		for(int i = 0; i < particleEmitters.Length; i++)
		{
			particleEmitters[i].emit = enable;

			particleEmitters[i].enabled = enable;
		}

		for(int i = 0; i < renderers.Length; i++)
		{
			renderers[i].enabled = enable;
		}
	}
}
