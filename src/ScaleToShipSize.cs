using UnityEngine;

// Scales this object to the size of the collider of the followed ship or base.
public class ScaleToShipSize : MonoBehaviour
{
	/// <summary>
	/// A bounds size of 82 scales to 5.
	/// </summary>
	public float BoundingBoxScaler = 16.4f;	// =82/5

	protected FollowShip m_FollowShip = null;
	protected FollowXY m_FollowXY = null;
	protected GameObject m_ship = null;
	protected Collider m_Collider = null;
	
	void Awake()
	{
		m_FollowShip = GetComponent<FollowShip>();
		m_FollowXY = GetComponent<FollowXY>();
	}
	
	public void Update()
	{
		if(m_FollowShip == null && m_FollowXY == null)
		{
			return;
		}

		m_ship = null;

		// When both follow components exist, FollowShip takes precedence.
		if(m_FollowShip != null)
		{
			m_ship = m_FollowShip.m_FollowObject;
			if(m_ship != null)
			{
				m_Collider = m_ship.GetComponent<Collider>();
			}
		}
		else if(m_FollowXY != null && m_FollowXY.m_FollowTarget != null)
		{
			m_ship = m_FollowXY.m_FollowTarget.gameObject;
			m_Collider = m_ship.GetComponent<Collider>();
		}

		if(m_ship != null && null != m_Collider)
		{
			//	Scale the mesh size according to the size of the followed ship or base.

			Vector3 scale = m_Collider.bounds.size;
			// A zero scaler leaves the bounds unscaled and avoids dividing by zero.
			if(BoundingBoxScaler != 0)
			{
				scale /= BoundingBoxScaler;
			}

			// Uses the largest axis so the scale is uniform. Bounds (82, 10, 41) / 16.4 give (5,
			// 0.61, 2.5), so 5 on all axes.
			scale.x = Mathf.Max(new float[]{scale.x, scale.y, scale.z});
			scale.y = scale.x;
			scale.z = scale.x;

			this.transform.localScale = scale;
		}
	}
}
