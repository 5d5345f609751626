/*
 * Sets the material's _Cutoff each frame from where the stereoscopic mouse position falls across
 * the screen width.
 */
using UnityEngine;

public class LifeBarCooldown : MonoBehaviour
{
	private Renderer m_renderer;
	private void Awake()
	{
		m_renderer = GetComponent<Renderer>();
	}
	
	private void Update()
	{
		Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();
		// InverseLerp clamps, so x = 480 on a 1920-wide screen gives 0.25, and off-screen
		// positions give 0 or 1.
		m_renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(0.0f, Screen.width, mousePos.x));
	}
}
