/*
 * Broadcasts its camera animation parameters by reference to every PlayCameraAnim listener when
 * Play is called.
 */
using UnityEngine;

public class PlayCameraAnim : MonoBehaviour
{
	public CameraAnimParams m_Values;

	public void Play()
	{
		Messenger<CameraAnimParams>.BroadcastToAllListeners( "PlayCameraAnim", ref m_Values ); 
	}
}
