using UnityEngine;

public class CameraCrashPreventer : MonoBehaviour {
	// ReactOS / Wine on OS X Lion can't handle any number of screens under 10 width / height in size 
	// the client won't be able to display the cameras if the screen width / height is zero or under

	protected Camera m_Camera;
	/// <summary>
	/// The requested state is kept apart from the size check, so a restored window only re-enables
	/// cameras that were meant to be on.
	/// </summary>
	protected bool m_CameraShouldBeEnabled = true;
	protected bool m_CameraScreenRenderOkay = true;
	
	private void Awake() {
		m_Camera = GetComponent<Camera>();
		if( null == m_Camera ) {
			Debug.LogError ("Object (" + name + ") has CameraCrashPreventer but no Camera!");
			DestroyImmediate (this);
			return;
		}
		m_CameraShouldBeEnabled = m_Camera.enabled;
	}

	private void Update () {
		// This runs every frame, so a direct change to camera.enabled is reverted; use
		// SetCameraEnabled instead.
		m_CameraScreenRenderOkay = (Screen.width > 10) && (Screen.height > 10);
		UpdateCameraEnableState();
	}
	
	private void UpdateCameraEnableState() {
		InternalSetCameraEnabled(m_CameraShouldBeEnabled && m_CameraScreenRenderOkay);		
	}
	
	private void InternalSetCameraEnabled (bool enabled) {
		if ( (null != m_Camera) && (m_Camera.enabled != enabled) ) {
			m_Camera.enabled = enabled;
		}
	}
	
	/// <summary>
	/// Cameras without this component are switched directly.
	/// </summary>
	public static void SetCameraEnabled (Camera cam, bool enabled ) {
		CameraCrashPreventer ccp = cam.GetComponent<CameraCrashPreventer>();
		if( null != ccp ) {
			ccp.m_CameraShouldBeEnabled = enabled;
			ccp.UpdateCameraEnableState();
		}
		else {
			if( cam.enabled != enabled ) {	
				cam.enabled = enabled;
			}
		}
	}
}
