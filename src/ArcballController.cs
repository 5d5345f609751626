/*
 * Turns drags reported by the base controller into a spin of this object that decays each frame.
 * The last drag direction and strength are kept in static fields, so every instance shares them.
 */
using UnityEngine;

public class ArcballController : ControllerBase 
{
	public float damping = 0.9f;
	public float speed = 0.1f;
	public float maxvelocity = 100.0f;
	
	protected Vector3 rotationAxis = Vector3.zero;
	protected float angularVelocity = 0.0f;
	
	protected static bool m_IsActive = false;
	protected static bool m_InUse = false;
	
	public static bool IsActive
	{
		get { return m_IsActive; }
	}
	
	public static bool InUse
	{
		get { return m_InUse; }
	}
	
	protected static bool m_Grabbing = false;
	
	protected static Vector2 m_LastTouchPoint = Vector2.zero;
	protected static Vector2 m_LastTouchDirection = Vector2.zero;
	protected static float m_LastTouchMagnitude = 0.0f;
	
	public static Vector2 LastTouchDirection
	{
		get { return m_LastTouchDirection; }
	}
	
	public static float LastTouchMagnitude
	{
		get { return m_LastTouchMagnitude; }
	}
	
	private void OnEnable()
	{
		m_IsActive = true;
		
		Messenger<bool>.AddListener(gameObject, "MobileJoystick", OnMobileJoystick);
		
		// Applies the stored joystick setting at once, so visibility is correct before any message
		// arrives.
		bool enabled = GlobalSettings.GetMobileJoystick();
		OnMobileJoystick(ref enabled);
	}
	
	private void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, "MobileJoystick", OnMobileJoystick);
		
		m_IsActive = false;
	}
	
	private void OnMobileJoystick(ref bool enabled)
	{
		Utilities.HideAllRecursively(gameObject, !enabled);
	}
	
	protected override void Update()
	{
		base.Update();
		
		// A touch id of -1 ends the grab, so the next touch starts fresh instead of jumping from
		// the old point.
		if (m_CurrentTouchId == -1)
		{
			m_Grabbing = false;
		}
		
		if (angularVelocity > 0.0f)
		{
			m_InUse = true;
			
			transform.Rotate(rotationAxis, angularVelocity * Time.deltaTime * Mathf.Rad2Deg);
			// With damping 0.9, a velocity of 1 becomes 0.9, then 0.81, and so on each frame until
			// it is at or below 0.01, when it snaps to zero.
			angularVelocity = (angularVelocity > 0.01f) ? (angularVelocity * damping) : 0.0f;
			
			m_LastTouchMagnitude = Mathf.Min(angularVelocity, 1.0f);
		}
		else
		{
			m_InUse = false;
		}
	}
	
	protected override void ScreenTouched(Vector3 relativePosition)
	{
		if (m_Grabbing)
		{
			// Find mouse direction and length
			Vector2 currentTouchPoint = new Vector2(relativePosition.x, relativePosition.y);
			Vector2 touchDelta = currentTouchPoint - m_LastTouchPoint;
			m_LastTouchMagnitude = touchDelta.magnitude;
			if (m_LastTouchMagnitude > Mathf.Epsilon)
			{
				m_LastTouchDirection = touchDelta / m_LastTouchMagnitude;
			}
			
			// Calculate both
			angularVelocity = Mathf.Min(m_LastTouchMagnitude * speed, maxvelocity);
			// Speed scales drag length into velocity: a 50-unit drag at speed 0.1 gives 5, capped
			// at maxvelocity. The cross product with +Z is perpendicular to the drag in the screen
			// plane, so dragging right along (1,0) spins about (0,-1,0).
			rotationAxis = Vector3.Cross(new Vector3(m_LastTouchDirection.x, m_LastTouchDirection.y, 0), new Vector3(0, 0, 1));
		}
		
		m_Grabbing = true;
		m_LastTouchPoint = new Vector2(relativePosition.x, relativePosition.y);
	}
}
