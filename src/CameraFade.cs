/*
 * Fades the sprite on this object between two colors when a DoCameraFade message arrives. The
 * handler copies the colors, easing type and duration into fields and restarts ProcessCameraFade.
 * That coroutine interpolates each channel over time and then snaps to the end color.
 */
using UnityEngine;
using System.Collections;

public class CameraFade : MonoBehaviour {
	protected SpriteRoot m_Sprite;
	protected Color m_StartColor;
	protected Color m_EndColor;
	protected EZAnimation.EASING_TYPE m_EasingType;
	protected float m_Duration;
	
	private void Awake() {
		m_Sprite = GetComponent<SpriteRoot>();
		if( null == m_Sprite ) {
			Debug.LogError("CameraFade has no sprite! " + name);
			Destroy(gameObject);
		}
	}
	
	private void OnEnable() {
		Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.AddListener(gameObject, "DoCameraFade", OnDoCameraFade);
	}
	
	private void OnDisable() {
		Messenger<Color, Color, EZAnimation.EASING_TYPE, float>.RemoveListener(gameObject, "DoCameraFade", OnDoCameraFade);
	}
	
	private void OnDoCameraFade(ref Color startColor, ref Color endColor, ref EZAnimation.EASING_TYPE easingType, ref float duration) {
		m_StartColor = startColor;
		m_EndColor = endColor;
		m_EasingType = easingType;
		m_Duration = duration;
		
		// Stopping by name first means a new fade replaces one still running instead of both
		// writing the color.
		StopCoroutine("ProcessCameraFade");
		StartCoroutine("ProcessCameraFade");
	}
	
	private IEnumerator ProcessCameraFade() {
		float startTime = Time.time;
		float curTime = startTime;
		EZAnimation.Interpolator animFunc = EZAnimation.GetInterpolator(m_EasingType);
		
			
		Color tmpColor = Color.black;
		GetComponent<Renderer>().enabled = true;
		while( true ) {
			curTime = Time.time;
			
			// figure out the interpolated colors
			float deltaTime = curTime - startTime;
			// A duration of zero or less exits at once and jumps straight to the end color.
			if( deltaTime >= m_Duration )
				break;
			// The arguments are elapsed time, start, change and duration; with a linear easing,
			// fading alpha from 0 to 1 over 2 seconds gives 0.5 at 1 second.
			tmpColor.r = animFunc( deltaTime, m_StartColor.r, m_EndColor.r - m_StartColor.r, m_Duration);
			tmpColor.g = animFunc( deltaTime, m_StartColor.g, m_EndColor.g - m_StartColor.g, m_Duration);
			tmpColor.b = animFunc( deltaTime, m_StartColor.b, m_EndColor.b - m_StartColor.b, m_Duration);
			tmpColor.a = animFunc( deltaTime, m_StartColor.a, m_EndColor.a - m_StartColor.a, m_Duration);
						
			m_Sprite.Color = tmpColor;
			
			yield return null;
		}
		m_Sprite.Color = m_EndColor;
		// The renderer is turned on at the start of every fade and turned off only when a fade
		// ends fully transparent.
		if( m_EndColor.a <= Mathf.Epsilon )
			GetComponent<Renderer>().enabled = false;
	}
}
