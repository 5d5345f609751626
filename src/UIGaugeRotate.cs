using System.Collections;
using UnityEngine;

//
// UIGaugeRotate script to be applied to an object to have that object display dynamic rotations
// modified to accept a min rotate and value
//

public class UIGaugeRotate : MonoBehaviour
{
	public GameObject m_ObjToRotate;
	public float m_MaxRotate= 180;
	public float m_MinRotate = 0;
	public float m_MaxValue = 1;
	public float m_MinValue = 0;
	
	protected float m_StopValue;
	protected float m_StartValue;
	protected float m_CurValue;
	protected float m_RotateDuration;
	protected float m_StartTime;
	protected float m_RotateVelocity;
	
	/// <summary>
	/// Begin rotating from one rotation amount to another
	/// Rotation amount here should be value clamped by MinValue and MaxValue
	/// </summary>
	public void BeginRotate(float start, float stop, float duration)
	{
		// Every call restarts from start, whatever the current angle is.
		m_CurValue = m_StartValue = start;
		m_StopValue = stop;
		m_RotateDuration = duration;
		m_StartTime = Time.time;
		m_RotateVelocity = 0.0f;
		
		StartCoroutine(UpdateRotation());
	}
	
	private IEnumerator UpdateRotation()
	{
		// Applied before the first yield, so the start angle shows this frame.
		SetRotationFromValues();
		
		while (Mathf.Abs(m_CurValue - m_StopValue) > Mathf.Epsilon)
		{
			yield return null;
			// m_RotateDuration is SmoothDamp's smooth time, roughly the time taken to reach the
			// target.
			m_CurValue = Mathf.SmoothDamp(m_CurValue, m_StopValue, ref m_RotateVelocity, m_RotateDuration);
			SetRotationFromValues();
		}
	}
	
	private void SetRotationFromValues()
	{
		if (null != m_ObjToRotate)
		{
			Vector3 rot = m_ObjToRotate.transform.localEulerAngles;
			// Maps the value range onto the angle range. With the defaults, value 0.5 gives 90
			// degrees. x and y keep their current angles. m_MaxValue must differ from m_MinValue.
			rot.z = (m_CurValue - m_MinValue) / (m_MaxValue - m_MinValue) * (m_MaxRotate - m_MinRotate);
			rot.z += m_MinRotate;
			
			m_ObjToRotate.transform.localEulerAngles = rot;
		}
	}
}
