using UnityEngine;

/// <summary>
/// Turns a drag that starts on this collider into DragToRotate messages tagged with m_DragLabel.
/// Only listeners using the same label react.
/// </summary>
public class DragToRotate : MonoBehaviour 
{
	public string m_DragLabel = string.Empty;
	public bool m_DragMustStayOverCollider = false;
	public bool m_ClickMustOriginateOverCollider = false;
	
	protected Camera m_UICamera = null;
	protected Collider m_Collider = null;
	
	protected float m_RotatePower = 400.0f;
	protected Vector3 m_LastMousePosition = Vector3.zero;
	protected bool m_Dragging = false;
	
	void Awake()
	{
		m_Collider = GetComponent<Collider>();
	}
	
	protected void UpdateUICamera()
	{
		// The camera is cached once found. Until UIManager has a UI camera, Update does nothing.
		if (null == m_UICamera && UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
		{
			m_UICamera = UIManager.instance.uiCameras[0].camera;
		}
	}
	
	protected Vector3 GetTouchPosition()
	{
		Vector3 lCurMousePosition = Input.mousePosition;
		// fix touchscreen position on stereoscopic devices because they are mono inputs!
		RealDUtilities.GetStereoscopicCameraScreenPosition(ref lCurMousePosition);
		// does nothing on non stereoscopic devices OR non-touchscreen inputs
				
		return lCurMousePosition;
	}
	
	protected void Update()
	{
		UpdateUICamera();
		
		if (null == m_UICamera || null == m_Collider)
		{
			return;
		}
		
		if (Input.GetMouseButton(0))
		{
			Vector3 lCurMousePosition = GetTouchPosition();
			
			if (m_Dragging == false)
			{
				// Without m_ClickMustOriginateOverCollider, a held button that slides onto the
				// collider also starts a drag. With it, only the press frame counts.
				if (!m_ClickMustOriginateOverCollider || Input.GetMouseButtonDown(0))
				{
					// check the intial click
					Ray lNewCamRay = m_UICamera.ScreenPointToRay(lCurMousePosition);
					RaycastHit lTemp;
					if (m_Collider.Raycast(lNewCamRay, out lTemp, Mathf.Infinity))
					{
						m_Dragging = true;
						// Seeds the last position so the first delta is measured from here and not
						// from an earlier drag.
						m_LastMousePosition = lCurMousePosition;
					}
				}
			}
			else
			{
				if (m_DragMustStayOverCollider)
				{
					// if we need to stay on the collider, raycast and cancel dragging if we lose it!
					Ray lNewCamRay = m_UICamera.ScreenPointToRay(lCurMousePosition);				
					RaycastHit lTemp;
					if (!m_Collider.Raycast(lNewCamRay, out lTemp, Mathf.Infinity))
					{
						m_Dragging = false;
						return;
					}
				}
				
				Vector3 lMouseDelta = lCurMousePosition - m_LastMousePosition;
				m_LastMousePosition = lCurMousePosition;
				
				if (lMouseDelta.sqrMagnitude > 0)
				{
					// if we're dragging and set to the same listener label, add the force to the drag
					Vector2 lDragDelta = new Vector2(lMouseDelta.x / Screen.width * m_RotatePower, lMouseDelta.y / Screen.height * m_RotatePower);
					Messenger<string, Vector2>.BroadcastToAllListeners("DragToRotate", ref m_DragLabel, ref lDragDelta);				
				}
			}
		}
		else
		{
			// Releasing the button always ends the drag, whatever the collider settings.
			m_Dragging = false;
		}
	}
}
