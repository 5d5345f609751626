using UnityEngine;

/// <summary>
/// MB for a prefab that can have a Mastery attached.  Copies Mastery components into gameobject
/// </summary>
public class HasMastery : MonoBehaviour
{
	public Mastery m_Mastery;

	/// <summary>
	/// Instantiate the Mastery components and make this gameobject adopt their behaviors
	/// </summary>
	private void Awake()
	{
		// Runs in Awake, so the copied components exist before this object's Start.
		if (null != m_Mastery)
		{
			// Copies components using reflection
			Utilities.CopyComponents(m_Mastery.gameObject, this.gameObject, false);
		}
	}
}
