// Stand-in for the EZ GUI library (AnBSoft): panels, the panel manager, the UI manager and screen placement.
// A panel's transitions end at once (their start then end delegates run); the panel manager brings one of its
// child panels in and dismisses the one it showed before.
using System.Collections.Generic;
using UnityEngine;

public class UIPanelBase : MonoBehaviour
{
	/// <summary>When set, a dismissed panel is deactivated and a panel brought in is activated again.</summary>
	public bool deactivateAllOnDismiss;
	public EZTransition[] transitions =
	{
		new EZTransition("Bring In Forward"), new EZTransition("Bring In Back"),
		new EZTransition("Dismiss Forward"), new EZTransition("Dismiss Back"), new EZTransition("Normal")
	};

	public virtual void Start() {}

	public EZTransition GetTransition(UIPanelManager.SHOW_MODE mode)
	{
		int i = (int)mode;
		return (transitions != null && i < transitions.Length) ? transitions[i] : null;
	}

	public virtual void StartTransition(UIPanelManager.SHOW_MODE mode)
	{
		bool dismissing = mode == UIPanelManager.SHOW_MODE.DismissForward || mode == UIPanelManager.SHOW_MODE.DismissBack;
		if (!dismissing && deactivateAllOnDismiss) gameObject.SetActive(true);
		EZTransition t = GetTransition(mode);
		if (t != null) t.Start();
		if (dismissing && deactivateAllOnDismiss) gameObject.SetActive(false);
	}

	public virtual void BringIn() { StartTransition(UIPanelManager.SHOW_MODE.BringInForward); }

	public virtual void Dismiss() { StartTransition(UIPanelManager.SHOW_MODE.DismissForward); }

	/// <summary>Nothing to gather: the stand-in finds a panel's controls when it needs them.</summary>
	public void ScanChildren() {}
}

public class UIPanel : UIPanelBase {}

public class UIInteractivePanel : UIPanelBase
{
	protected EZInputDelegate m_inputDelegate;

	public void AddInputDelegate(EZInputDelegate del) { m_inputDelegate += del; }
}

public class UIPanelManager : MonoBehaviour
{
	public enum SHOW_MODE { BringInForward, BringInBack, DismissForward, DismissBack, NORMAL }
	public enum MENU_DIRECTION { Forwards, BACKWARD, Auto, NONE }

	protected UIPanelBase m_curPanel;

	public UIPanelBase CurrentPanel { get { return m_curPanel; } }

	/// <summary>The panels this manager shows: those on its direct children, in child order.</summary>
	protected List<UIPanelBase> Panels()
	{
		List<UIPanelBase> panels = new List<UIPanelBase>();
		for (int i = 0; i < transform.childCount; ++i)
		{
			UIPanelBase p = transform.GetChild(i).GetComponent<UIPanelBase>();
			if (p != null) panels.Add(p);
		}
		return panels;
	}

	public void BringIn(UIPanelBase panel) { BringIn(panel, MENU_DIRECTION.Auto); }

	/// <summary>Dismisses the current panel (unless it is this one) and brings this one in. Auto goes forwards to
	/// a later panel and backwards to an earlier one.</summary>
	public void BringIn(UIPanelBase panel, MENU_DIRECTION dir)
	{
		if (panel == null) return;
		if (dir == MENU_DIRECTION.Auto)
		{
			List<UIPanelBase> panels = Panels();
			dir = (m_curPanel == null || panels.IndexOf(panel) >= panels.IndexOf(m_curPanel)) ? MENU_DIRECTION.Forwards : MENU_DIRECTION.BACKWARD;
		}
		bool back = dir == MENU_DIRECTION.BACKWARD;
		UIPanelBase old = m_curPanel;
		m_curPanel = panel;
		if (old != null && old != panel)
			old.StartTransition(back ? SHOW_MODE.DismissBack : SHOW_MODE.DismissForward);
		panel.StartTransition(back ? SHOW_MODE.BringInBack : SHOW_MODE.BringInForward);
	}

	public void BringIn(int index)
	{
		List<UIPanelBase> panels = Panels();
		if (index >= 0 && index < panels.Count) BringIn(panels[index], MENU_DIRECTION.Auto);
	}

	public void BringInImmediate(UIPanelBase panel) { BringIn(panel, MENU_DIRECTION.Forwards); }

	public void Dismiss() { Dismiss(MENU_DIRECTION.Forwards); }

	public void Dismiss(MENU_DIRECTION dir)
	{
		if (m_curPanel == null) return;
		UIPanelBase old = m_curPanel;
		m_curPanel = null;
		old.StartTransition(dir == MENU_DIRECTION.BACKWARD ? SHOW_MODE.DismissBack : SHOW_MODE.DismissForward);
	}

	public void DismissImmediate() { Dismiss(MENU_DIRECTION.Forwards); }
}

public class UIManager : MonoBehaviour
{
	private static UIManager s_instance;

	public EZCameraSettings[] uiCameras = new EZCameraSettings[0];
	public bool blockInput;
	protected IKeyFocusable m_focusObj;

	public static UIManager instance
	{
		get
		{
			if (s_instance == null) s_instance = (UIManager)Object.FindObjectOfType(typeof(UIManager));
			return s_instance;
		}
	}

	public static bool Exists() { return instance != null; }

	protected virtual void Awake()
	{
		if (s_instance == null) s_instance = this;
	}

	protected virtual void OnDestroy()
	{
		if (s_instance == this) s_instance = null;
	}

	/// <summary>The control that keyboard input goes to; a control given the focus hears of it.</summary>
	public IKeyFocusable FocusObject
	{
		get { return m_focusObj; }
		set
		{
			m_focusObj = value;
			if (value != null) value.GotFocus();
		}
	}

	/// <summary>The frame's typed characters go to the focused text field.</summary>
	protected virtual void Update()
	{
		UITextField field = m_focusObj as UITextField;
		if (field != null && !blockInput && !string.IsNullOrEmpty(Input.inputString)) field.TypeKeys(Input.inputString);
	}

	/// <summary>No pointer reaches the UI without a screen.</summary>
	public bool DidPointerHitUI(int pointerId) { return false; }

	public bool DidAnyPointerHitUI() { return false; }
}

public class EZScreenPlacement : MonoBehaviour
{
	public Transform relativeObject;
	public Camera renderCamera;

	/// <summary>Takes the first UI camera when none is set; nothing is placed on a screen.</summary>
	public void SetCamera()
	{
		if (renderCamera == null && UIManager.Exists() && UIManager.instance.uiCameras.Length > 0)
			renderCamera = UIManager.instance.uiCameras[0].camera;
	}
}
