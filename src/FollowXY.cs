using UnityEngine;

/// <summary>
/// Keeps the object over its target: x and y follow the target, z stays.
/// </summary>
public class FollowXY : MonoBehaviour
{
	public Transform m_FollowTarget;

	void LateUpdate()
	{
		if (null != m_FollowTarget)
		{
			Vector3 position = m_FollowTarget.position;
			transform.position = new Vector3(position.x, position.y, transform.position.z);
		}
	}
}
