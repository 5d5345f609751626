/*
 * Ties a UI panel's show and dismiss transitions to a shared camera blur. Awake hooks the start of
 * both bring-in transitions and the end of both dismiss transitions. Bringing the panel in
 * requests a blur and stores the tag that the blur owner writes back into m_reference. The end of
 * a dismiss releases that tag.
 */
using UnityEngine;

public class CameraBlurActivator : MonoBehaviour {
	public UIPanel m_PanelListener;
	
	/// <summary>
	/// -1 means no blur is held; any value of 0 or more is a tag this component must later end.
	/// </summary>
	protected int m_reference = -1;
	
	private void Awake() {
		if( null != m_PanelListener ) {
			EZTransition transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.BringInForward);
			if( transition != null ) {
				transition.AddTransitionStartDelegate(OnBringInStart);
				transition.AddTransitionEndDelegate(OnBringInEnd);
			}
			transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.BringInBack);
			if( transition != null ) {
				transition.AddTransitionStartDelegate(OnBringInStart);
				transition.AddTransitionEndDelegate(OnBringInEnd);
			}

			transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
			if( transition != null ) {
				transition.AddTransitionStartDelegate(OnDismissStart);
				transition.AddTransitionEndDelegate(OnDismissEnd);
			}
			transition = m_PanelListener.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
			if( transition != null ) {
				transition.AddTransitionStartDelegate(OnDismissStart);
				transition.AddTransitionEndDelegate(OnDismissEnd);
			}	
		}
	}
	
	public void OnBringInStart(EZTransition EZTFinished) {
		Invoke ("DelayedBlur", 0.0f);
	}
	
	private void DelayedBlur () {
		// Ends any blur still held before requesting a new one, so one activator never holds two
		// tags.
		if( m_reference >= 0 ) {
			Messenger<int>.BroadcastToAllListeners("EndCameraBlur", ref m_reference);
		}
		// Requests the blur at 0.001 below the panel's own z.
		float zDepth = transform.position.z - 0.001f;
		Messenger<float, int>.BroadcastToAllListeners("BeginCameraBlur", ref zDepth, ref m_reference);
	}
	
	public void OnBringInEnd(EZTransition EZTFinished) {
	}
	
	public void OnDismissStart(EZTransition EZTFinished) {
	}
	
	public void OnDismissEnd(EZTransition EZTFinished) {
		if( m_reference >= 0 ) {
			Messenger<int>.BroadcastToAllListeners("EndCameraBlur", ref m_reference);
			m_reference = -1;
		}
	}
}
