using UnityEngine;

/// <summary>
/// Class to attach to a Unity3D camera which is used to render out the minimap. This lets
/// us know when we should render the minimap.
/// </summary>
public class MinimapCamera : MonoBehaviour
{
	private bool m_Stationary;
	
	// Use this for initialization
	void Start ()
	{
		// Notify the message listener so they know the camera is up and running
		Camera camera = GetComponent<Camera>();
		// m_Stationary is passed by ref with the camera, so any listener of SetupMinimapCamera can
		// read or overwrite it.
		Messenger<Camera, bool>.BroadcastToAllListeners("SetupMinimapCamera", ref camera, ref m_Stationary);
	}
	
	void OnEnable()
	{
		Messenger<Camera>.AddListener(gameObject, MsgKeys.GetMinimapCamera, OnGetMinimapCamera);
	}

	void OnDisable()
	{
		Messenger<Camera>.RemoveListener(gameObject, MsgKeys.GetMinimapCamera, OnGetMinimapCamera);
	}
	
	/// <summary>
	/// Writes into the caller's ref argument, so a GetMinimapCamera broadcast hands back this
	/// camera.
	/// </summary>
	void OnGetMinimapCamera(ref Camera minimapCamera)
	{
		minimapCamera = GetComponent<Camera>();
	}
}
