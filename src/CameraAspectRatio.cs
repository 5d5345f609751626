/*
 * Keeps an orthographic camera's vertical size fitted to a reference width-to-height ratio and, on
 * tall enough screens, grows it further. Awake records the starting orthographic size. Update
 * recomputes when the camera aspect changes or, with the height fix enabled, when the screen
 * height changes. UpdateAspectRatio always scales from the recorded size, so repeated calls do not
 * compound.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class CameraAspectRatio : MonoBehaviour {
	public float m_width = 4.0f;
	public float m_height = 2.5f;
	public float m_fixScaleAboveHeight = 600;
	public float m_fixScaleBelowHeight = 900;
	protected float m_fixScaleSizeModifier = 0.45f; //changes the sizemodifier by 45% between the given heights
	public bool m_dontFixScaleOnMobile = true;
	
	public float HeightScaleModifier { get { return m_heightScaleModifier; } }
	
	protected Camera _camera;
	protected float _aspect;
	protected float _height;
	protected float m_heightScaleModifier = 1.0f;
	
	public bool m_ignoreOnMobile;
	
	// Use this for initialization
	void Awake() {
		_camera = GetComponent<Camera> ();
		if(null != _camera) {
			_originalOrthoSize = _camera.orthographicSize;
			_aspect = _camera.aspect;
			_height = Screen.height;
			UpdateAspectRatio();
		}
	}
	// Update is called once per frame
	void Update () {
		if( null != _camera ) {
			float aspect = _camera.aspect;
			if( aspect != _aspect ) {
				_aspect = aspect;
				_height = Screen.height;
				UpdateAspectRatio();
			}
			else if( m_fixScaleAboveHeight > 0.0f && _height != Screen.height ) {
				_aspect = aspect;
				_height = Screen.height;
				UpdateAspectRatio();
			}
		}
	}
	
	protected float _originalOrthoSize;
	public float OriginalOrthoSize { get { return _originalOrthoSize; } }
	
	void UpdateAspectRatio() {
		float origAspect = m_width / m_height;
		m_heightScaleModifier = 1.0f;
		
		// Only screens narrower than the reference are scaled: with m_width 4 and m_height 2.5 the
		// reference is 1.6, so an aspect of 1.25 gives a modifier of 1.28, while wider screens
		// keep 1.0.
		if( _aspect < origAspect ) {		
			m_heightScaleModifier = origAspect / (float)_aspect;
		}
		float newOrthoSize = _originalOrthoSize * m_heightScaleModifier;
		if( m_fixScaleAboveHeight > 0.0f && _height > m_fixScaleAboveHeight && !(m_dontFixScaleOnMobile && PlatformExtraInfo.IsMobile(true)) ) {	
			// fix scale alteration above
			float filteredHeight = Mathf.Min( m_fixScaleBelowHeight, _height );
			float anchorDelta = (filteredHeight - m_fixScaleAboveHeight) / m_fixScaleAboveHeight; // this gives value based on pixel difference between anchor points
			float finalDelta = anchorDelta * (1.0f - m_fixScaleSizeModifier);
			newOrthoSize += newOrthoSize * finalDelta;
		}
		
		if( _camera.orthographicSize != newOrthoSize && !(m_ignoreOnMobile && PlatformExtraInfo.IsMobile(true)) ) {
			_camera.orthographicSize = newOrthoSize;
		}
	}
}
