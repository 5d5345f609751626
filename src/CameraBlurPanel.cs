/*
 * Reference-counts blur requests and shows one blur quad on this camera while any request is open.
 * Each BeginCameraBlur gets a new tag from m_referenceTagCounter, written back through the ref
 * argument, and records its z depth; EndCameraBlur removes that tag. The quad is created or
 * reactivated when the first request arrives and hidden when the last is removed. After each
 * change it is placed at the lowest recorded z.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(Camera))]
public class CameraBlurPanel : MonoBehaviour {
	public GameObject m_BlurPanelPrefab;
	public GameObject m_BlurPanelInstance;
	
	public bool m_ExcludeOnMobile = true;
	
	protected Dictionary<int, float> m_blurRefs = new Dictionary<int, float>();
	
	protected int m_referenceTagCounter;
	
	private void Awake() {
		Messenger<float, int>.AddListener(gameObject, "BeginCameraBlur", OnBeginCameraBlur);
		Messenger<int>.AddListener(gameObject, "EndCameraBlur", OnEndCameraBlur);
		Messenger<bool>.AddListener(gameObject, "IsCameraBlurActive", OnIsCameraBlurActive);
	}
	
	private void OnDestroy() {
		Messenger<float, int>.RemoveListener(gameObject, "BeginCameraBlur", OnBeginCameraBlur);
		Messenger<int>.RemoveListener(gameObject, "EndCameraBlur", OnEndCameraBlur);
		Messenger<bool>.RemoveListener(gameObject, "IsCameraBlurActive", OnIsCameraBlurActive);
	}

	private void OnBeginCameraBlur(ref float zDepth, ref int referenceTag) {
		referenceTag = m_referenceTagCounter++;
		m_blurRefs.Add(referenceTag, zDepth);
		// The request is still counted on mobile, so IsCameraBlurActive reports true even though
		// no quad is shown.
		if( m_ExcludeOnMobile && PlatformExtraInfo.IsMobile(true) ) {
			return;
		}
		if ( 1 == m_blurRefs.Count ) {
			if (!m_BlurPanelInstance) {
				if(!m_BlurPanelPrefab) {
					Debug.LogError("Missing Blur Panel Prefab on Camera " + this.name);
					return;
				}	
				m_BlurPanelInstance = (GameObject)Instantiate(m_BlurPanelPrefab );
				m_BlurPanelInstance.transform.parent = transform; //blurpanel is a quad, so it needs to be centered on oritho camera
				
				m_BlurPanelInstance.transform.position = Vector3.zero;
				m_BlurPanelInstance.transform.rotation = Quaternion.identity;
				m_BlurPanelInstance.transform.localScale = Vector3.one;
			}
			else {
				m_BlurPanelInstance.SetActive(true);
			}
		}
		
		if ( m_BlurPanelInstance) {			
			m_BlurPanelInstance.transform.position = new Vector3 ( 0, 0, GetHighestZ());
		}
	}
	
	private void OnEndCameraBlur(ref int referenceTag) {
		m_blurRefs.Remove(referenceTag);
		if( 0 == m_blurRefs.Count ) {
			if( m_BlurPanelInstance ) {
				m_BlurPanelInstance.SetActive(false);
			}
		}
		else if( m_BlurPanelInstance ) {
			m_BlurPanelInstance.transform.position = new Vector3 ( 0, 0, GetHighestZ());
		}	
	}
	
	private void OnIsCameraBlurActive(ref bool isActive) {
		isActive = m_blurRefs.Count > 0;
	}

	/// <summary>
	/// Returns the smallest recorded z: refs {0: 5.0, 1: 3.0} give 3.0, and ending tag 1 moves the
	/// quad back to 5.0. Both callers reach it only with at least one entry.
	/// </summary>
	private float GetHighestZ() {
		float smallestValue = float.MaxValue;
		foreach( float blur in m_blurRefs.Values ) {
			float curValue = blur;
			smallestValue = (curValue < smallestValue) ? curValue : smallestValue;
		}
		return smallestValue;
	}
}
