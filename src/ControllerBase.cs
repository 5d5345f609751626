using UnityEngine;

/// <summary>
/// Class used as a base class for buttons. It handles all the inputs so all the child classes need to implement is the
/// function ScreenTouched.
/// </summary>
[RequireComponent(typeof(Collider))]
public class ControllerBase : MonoBehaviour
{
    protected Vector3 m_ColliderExtents = Vector3.zero;

    /// <summary>
    /// -1 means no touch owns this control. In mouse mode the tracked id is 0.
    /// </summary>
    protected int m_CurrentTouchId = -1;
    protected Camera m_UICamera;
    protected Collider m_Collider;
    protected Transform m_Transform;

    /// <summary>
    /// Constants.Infinity marks screen coordinates not yet computed. GetRelativePoint fills them
    /// once, so later moves of the control or camera are not picked up.
    /// </summary>
    protected Vector3 m_CenterScreenCoords = Constants.Infinity;
    protected Vector3 m_ExtentsScreenCoords = Constants.Infinity;
    protected bool m_ProcessTouch;

    protected bool m_IsDoubleTap;

    private void Awake()
    {
        m_Collider = GetComponent<Collider>();
        m_Transform = transform;
        m_ColliderExtents = m_Collider.bounds.extents;

        // multiTouchEnabled is a global input setting, so one control turns it on for all.
        m_ProcessTouch = GlobalSettings.UseTouch();
        if (m_ProcessTouch)
        {
            // if I have a button, I need to handle all the touches
            Input.multiTouchEnabled = true;
        }
    }

    /// <summary>
    /// init the ui camera
    /// </summary>
    protected void UpdateUICamera() 
    {
        if (null == m_UICamera && UIManager.Exists() && 0 < UIManager.instance.uiCameras.Length )
        	m_UICamera = UIManager.instance.uiCameras[0].camera;
    }   

    protected virtual void Update()
    {
        UpdateUICamera();
        if (null == m_UICamera || !GlobalSettings.GetMobileJoystick())
            return;

        // In mouse mode a held left button counts as one touch, read at index 0.
        int touchCount = m_ProcessTouch ? Input.touchCount : ( Input.GetMouseButton(0) ? 1 : 0 );

        // Handle finger movements based on touch phase.
        if (m_CurrentTouchId != -1)
        {
            // get the current touch
            int touchIndex = m_ProcessTouch ? GetTouchIndexByFingerId(m_CurrentTouchId) : 0;
            // do we have the same number of touches that we started with?
            if (touchIndex < 0 || touchIndex >= touchCount)
            {
                // The tracked finger is gone from the touch list, so the control is released.
                m_CurrentTouchId = -1;
            }
            else if (m_ProcessTouch)
            {
                // get the current touch
                Touch touch = Input.GetTouch(touchIndex);

                if (touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled)
                {
                    m_CurrentTouchId = -1;
                }
                else
                {
                    m_IsDoubleTap = touch.tapCount > 1;
                }
            }

            // A held touch keeps reporting even after it leaves the collider, so a drag stays on
            // this control.
            if (m_CurrentTouchId != -1)
            {
                    Vector3 mousePosition = GetTouchPosition(touchIndex);
                    Vector3 TouchedPosition = GetRelativePoint(mousePosition);
                    ScreenTouched(TouchedPosition);
            }
        }
        else
        {
            // check the delta starting at the top of the touch list
            for (int i = 0; i < touchCount; ++i)
            {
                Vector3 mousePosition = GetTouchPosition(i);

                Ray ray = m_UICamera.ScreenPointToRay(mousePosition);
                RaycastHit hit;

                // The first touch that hits the collider claims the control; later touches this
                // frame are ignored.
                if (m_Collider.Raycast(ray, out hit, Mathf.Infinity))
                {
                    Vector3 TouchedPosition = GetRelativePoint(mousePosition);
                    ScreenTouched(TouchedPosition);
					m_CurrentTouchId = m_ProcessTouch ? Input.GetTouch(i).fingerId : 0;
                    return;
                }
            }
        }
    }

    protected Vector3 GetTouchPosition(int touchIndex)
    {
        Vector3 result;
        if (m_ProcessTouch)
        {
            Vector2 touchPosition = Input.GetTouch(touchIndex).position;
            result = new Vector3(touchPosition.x, touchPosition.y, 0f);
        }
        else
        {
            result = Input.mousePosition;    
        }

        RealDUtilities.GetStereoscopicCameraScreenPosition(ref result);

        return result;
    }

    protected Vector3 GetRelativePoint(Vector3 MousePosition)
    {
        if (Constants.Infinity == m_CenterScreenCoords)
        {
            Vector3 center = m_Collider.bounds.center;
            m_CenterScreenCoords = m_UICamera.WorldToScreenPoint(center);
            m_ExtentsScreenCoords = m_UICamera.WorldToScreenPoint(m_ColliderExtents + center) - m_CenterScreenCoords;
        }

        // Both axes are divided by the x extent, so one unit is half the control's screen width.
        // With center (400,300), x extent 50 px and a touch at (450,325), x is 1 and y is 0.5.
        return (MousePosition - m_CenterScreenCoords) / m_ExtentsScreenCoords.x;
    }

    protected virtual void ScreenTouched(Vector3 relativePosition)
    {
    }        

    #region TouchHelper

    /// <summary>
    /// Need a way to ask the input fingerID where the finger is in the touch list :(
    /// </summary>
    /// <param name="fingerID"></param>
    /// <returns></returns>
    protected int GetTouchIndexByFingerId(int fingerID)
    {
        // A fingerId stays the same across frames but its index in the touch list does not, so it
        // is searched each frame.
        for (int i = 0; i < Input.touchCount; ++i)
        {
            if (Input.GetTouch(i).fingerId == fingerID)
                return i;
        }

        return -1;
    }

    #endregion
}
