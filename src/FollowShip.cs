using UnityEngine;

/// <summary>
/// Follows an object (a ship) at an offset without being parented to it, and does all the hiding
/// of what it carries: hidden while its EnergyKeeper says so, or while the followed object is
/// gone or inactive.
/// </summary>
public class FollowShip : MonoBehaviour
{
	public GameObject m_FollowObject;
	public Vector3 m_PositionOffset = Vector3.zero;

	private bool m_HiddenByKeeper = false;
	private bool m_Hidden = false;

	public void ForceFollow(GameObject followObject)
	{
		m_FollowObject = followObject;
		UpdatePosition();
		UpdateHidden();
	}

	public void SetHiddenByKeeper(bool hide)
	{
		m_HiddenByKeeper = hide;
		UpdateHidden();
	}

	void LateUpdate()
	{
		UpdatePosition();
		UpdateHidden();
	}

	private void UpdatePosition()
	{
		if (null != m_FollowObject)
		{
			transform.position = m_FollowObject.transform.position + m_PositionOffset;
		}
	}

	private void UpdateHidden()
	{
		bool hide = m_HiddenByKeeper || null == m_FollowObject || !m_FollowObject.activeInHierarchy;
		if (hide != m_Hidden)
		{
			m_Hidden = hide;
			Utilities.HideAllRecursively(gameObject, hide);
		}
	}
}
