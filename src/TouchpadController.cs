using UnityEngine;

/// <summary>
/// A version of the virtual joystick that uses a touchscreen surface to track the finger and emulate the thumbstick analogue input.
/// </summary>
public class TouchpadController : ControllerBase
{
	/// <summary>
	/// Is enabled / disabled state.
	/// </summary>
	/// <value>If true; joystick is active.</value>
	public static bool IsActive
	{
		get
		{
			// All state here is static and shared by every instance. Disabling any one instance
			// clears this flag even if another is still enabled.
			return m_IsActive;
		}
	}

	/// <summary>
	/// 'InUse' is true when the joystick is in contact with a touch object.
	/// This test allows you to know when a joystick is being curently used.
	/// </summary>
	/// <value><c>true</c> if in use; otherwise, <c>false</c>.</value>
	public static bool InUse
	{
		get
		{
			return m_InUse;
		}
	}

	/// <summary>
	/// Gets the last touch direction normalized.
	/// </summary>
	/// <value>The last touch direction.</value>
	public static Vector2 LastTouchDirection
	{
		get
		{
			return m_LastTouchDirection;
		}
	}

	/// <summary>
	/// Gets the last touch magnitude.
	/// </summary>
	/// <value>The last touch magnitude.</value>
	public static float LastTouchMagnitude
	{
		get
		{
			return m_LastTouchMagnitude;
		}
	}

    /// <summary>
    /// If true, a double-tapping was detected last touch.
    /// </summary>
    /// <value><c>true</c> if double-tap is in effect; otherwise, <c>false</c>.</value>
	public static bool IsReverse
	{
		get
		{
			return m_InReverse;
		}
	}

	#region Unity Event Functions

	private void OnEnable()
	{
		m_IsActive = true;
		
		// hide the joystick if this isn't active
		Messenger<bool>.AddListener(gameObject, "MobileJoystick", OnMobileJoystick);
		// Apply the current setting now, since the listener only catches later changes.
		bool enable = GlobalSettings.GetMobileJoystick();
		OnMobileJoystick(ref enable);
	}

	private void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "MobileJoystick", OnMobileJoystick);
		
		m_IsActive = false;
	}
	
	/// <summary>
	/// Only visibility changes here; m_IsActive and the touch state are left as they are.
	/// </summary>
	private void OnMobileJoystick(ref bool enabled)
	{
		// show / hide all renderers for the entire joystick
		Utilities.HideAllRecursively(gameObject, !enabled);
	}

	protected override void Update()
	{
		base.Update();

		// InUse should only be true when we have a finger touching
		if (m_CurrentTouchId == -1)
		{
			// -1 means no finger is tracked. Every output is cleared so readers see neutral input
			// rather than the last touch.
			m_InUse = false;
			m_LastTouchPoint = Vector2.zero;
			m_LastTouchDirection = Vector2.zero;
			m_LastTouchMagnitude = 0.0f;
			m_InReverse = false;
		}
	}

	#endregion

	#region Protected Methods

	/// <summary>
	/// When a finger has connected with the joystick, this updates the behaviour.
	/// It is expected that when the screen is clicked / dragged it is done so at a 
	/// new thumbstick posotion. If this position is outside the radius of the 
	/// thumbstick, the new position becomes the center of the thumbstick.
	/// </summary>
	/// <param name='relativePosition'>
	/// Relative position.
	/// </param>
	protected override void ScreenTouched(Vector3 relativePosition)
	{
		m_InUse = true;
		// Reverse follows the double-tap flag for the whole touch and is cleared only once the
		// finger lifts.
		m_InReverse = m_IsDoubleTap;
	
        m_LastTouchPoint = new Vector2(relativePosition.x, relativePosition.y);
        m_LastTouchMagnitude = m_LastTouchPoint.magnitude;
        // Near zero the previous direction is kept instead of dividing by almost nothing. A touch
        // at (3, 4) gives magnitude 5 and direction (0.6, 0.8); magnitude is not clamped.
        if (m_LastTouchMagnitude > Mathf.Epsilon)
        {
            m_LastTouchDirection = m_LastTouchPoint / m_LastTouchMagnitude;
        }
	}

	#endregion

	#region Protected Member Variables

	/// <summary>
	/// Is active.
	/// </summary>
	protected static bool m_IsActive = false;

	/// <summary>
	/// Is in use.
	/// </summary>
	protected static bool m_InUse = false;

	/// <summary>
	/// The last touch point..
	/// </summary>
	protected static Vector2 m_LastTouchPoint = Vector2.zero;

	/// <summary>
	/// The last touch direction.
	/// </summary>
	protected static Vector2 m_LastTouchDirection = Vector2.zero;

	/// <summary>
	/// The last touch magnitude.
	/// </summary>
	protected static float m_LastTouchMagnitude = 0.0f;

	/// <summary>
	/// If double-tap, reverse.
	/// </summary>
	protected static bool m_InReverse = false;

	#endregion
}
