using UnityEngine;

/// <summary>
/// On the inGame UI, there is a radar, that can have children of other types of contacts.
/// </summary>
public class UIRadarContact : MonoBehaviour 
{
	#region Event Delegates
	
	private void OnEnable()
	{
		Messenger.AddListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
	}
	
	private void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
	}

	/// <summary>
	/// Any ForGameVisualOnly message sent to this object removes the contact entirely.
	/// </summary>
	private void OnForGameVisualOnly()
	{
		Destroy(gameObject);//just kill it off
	}
	#endregion
}
