using System.Collections;
using UnityEngine;

/// <summary>
/// This class can be added to any UIPanel.
///  Optionally it can be given a hotkey to trigger it to visible.
///  
/// This class is used by PanelThumbnailContainerHandler to selective clear and release Thimbnail Images.
/// 
/// </summary>
public class PanelUtility : MonoBehaviour
{
    /// <summary>
    /// Input Manager button name. Null or empty means no hotkey polling.
    /// </summary>
    public string m_HotkeyAxisName;

	/// <summary>
	/// Flips when a show or dismiss transition starts, not when it ends, and changes only if those
	/// transitions exist.
	/// </summary>
	protected bool			m_IsVisible;
	protected UIPanel		m_MyUIPanel;

	virtual public void Awake()
	{
		m_MyUIPanel = GetComponent<UIPanel>();

		if (null != m_MyUIPanel)
		{
			EZTransition transition;

			// Hide is instant for the panel so don't bother.

			transition = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward);
			// Forward and back modes get the same delegates, so subclasses see one start/end pair
			// in either direction.
			if (null != transition)
			{
				transition.AddTransitionStartDelegate(OnBringInStart);
				transition.AddTransitionEndDelegate(OnBringInEnd);
			}

			transition = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.BringInBack);
			if (null != transition)
			{
				transition.AddTransitionStartDelegate(OnBringInStart);
				transition.AddTransitionEndDelegate(OnBringInEnd);
			}

			transition = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward);
			if (null != transition)
			{
				transition.AddTransitionStartDelegate(OnDismissStart);
				transition.AddTransitionEndDelegate(OnDismissEnd);
			}

			transition = m_MyUIPanel.GetTransition(UIPanelManager.SHOW_MODE.DismissBack);
			if (null != transition)
			{
				transition.AddTransitionStartDelegate(OnDismissStart);
				transition.AddTransitionEndDelegate(OnDismissEnd);
			}

		}
	}

	public virtual void OnEnable()
	{
		// Subclasses that override OnEnable must call this to keep the hotkey working.
		if( m_HotkeyAxisName != null && m_HotkeyAxisName.Length > 0 )
			StartCoroutine("CheckHotkey");
	}

	public virtual void OnDisable() {}

	public virtual void Start() {}

	protected IEnumerator CheckHotkey()
	{
		// The name is re-read every frame, so clearing it at runtime ends the loop.
		while (m_HotkeyAxisName != null && m_HotkeyAxisName.Length > 0)
		{
            if (Input.GetButtonDown(m_HotkeyAxisName))
            {
				OnToggle();
			}
			yield return null;
		}
	}

	public virtual void OnToggle()
	{
		if (null != m_MyUIPanel)
		{
			if (m_IsVisible)
			{
				m_MyUIPanel.Dismiss();
			}
			else
			{
				m_MyUIPanel.BringIn();
			}
		}
	}

	public virtual void OnBringInStart(EZTransition EZTFinished)
	{
		m_IsVisible = true;
	}

	public virtual void OnBringInEnd(EZTransition EZTFinished)
	{
	}

	public virtual void OnDismissStart(EZTransition EZTFinished)
	{
		m_IsVisible = false;
	}

	public virtual void OnDismissEnd(EZTransition EZTFinished)
	{
	}

	#region External state methods
	// These methods are used externally.

	/// <summary>
	/// Bring the panel into view.
	/// </summary>
	public virtual void BringIn()
	{
		if (null != m_MyUIPanel)
		{
			m_MyUIPanel.BringIn();
		}
	}

	/// <summary>
	/// Dismiss the panel.
	/// </summary>
	public virtual void Dismiss()
	{
		if (null != m_MyUIPanel)
		{
			m_MyUIPanel.Dismiss();
		}
	}

	/// <summary>
	/// If the panel is visible, dismiss the panel. If it is not visible, do nothing.
	/// </summary>
	public virtual void DismissIfVisible()
	{
		if ( m_IsVisible )		
		{
			Dismiss();
		}
	}

	#endregion
}
