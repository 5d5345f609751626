/*
 * Shows a marker at the click-to-move position. Each position update shows the renderer, moves the
 * marker and stops any running animation at its first frame. Releasing the mouse replays the
 * animation from the start, and the arrival message hides the renderer. Awake hides the marker, so
 * it stays hidden until the first position update.
 */
using UnityEngine;

[RequireComponent(typeof(Renderer))]
[RequireComponent(typeof(Animation))]
public class DrawClickObjectListener : MonoBehaviour 
{
	protected Animation m_Animation = null;
	protected Renderer m_Renderer = null;
	protected Transform m_Transform = null;
	
	public void Awake()
	{
		m_Animation = GetComponent<Animation>();
		m_Renderer = GetComponent<Renderer>();
		m_Transform = transform;
		
		ShowObject(false);
	}
	
	public void OnEnable()
	{
		Messenger<Vector3>.AddListener(gameObject, MsgKeys.UpdateClickToMovePosition, OnUpdateClickObject);
		Messenger.AddListener(gameObject, MsgKeys.UpdateClickToMovePositionArrived, OnArrivedAtLocation);
		Messenger.AddListener(gameObject, MsgKeys.MouseButtonReleased, OnMouseReleased);
	}
	
	public void OnDisable()
	{
		Messenger<Vector3>.RemoveListener(gameObject, MsgKeys.UpdateClickToMovePosition, OnUpdateClickObject);
		Messenger.RemoveListener(gameObject, MsgKeys.UpdateClickToMovePositionArrived, OnArrivedAtLocation);
		Messenger.RemoveListener(gameObject, MsgKeys.MouseButtonReleased, OnMouseReleased);
	}
	
	private void OnUpdateClickObject(ref Vector3 NewPostion)
	{
		ShowObject(true);
		// Uses localPosition, so the received position is taken relative to this object's parent.
		m_Transform.localPosition = NewPostion;
		if (m_Animation.isPlaying)
		{
			// Rewind then Sample applies the first frame before Stop, so the marker rests at its
			// start pose rather than wherever the clip was.
			m_Animation.Rewind();
			m_Animation.Sample();
			m_Animation.Stop();
		}
	}
	
	private void OnMouseReleased()
	{
		m_Animation.Rewind();
		m_Animation.Sample();
		m_Animation.Play();
	}
	
	private void OnArrivedAtLocation()
	{
		ShowObject(false);
	}
	
	private void ShowObject(bool show)
	{
		m_Renderer.enabled = show;
	}
	
}
