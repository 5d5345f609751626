// Stand-in for the EZ GUI library (AnBSoft): controls. Input comes in through OnInput (a POINTER_INFO); a
// control runs its input delegates, and on its event (a tap by default) calls methodToInvoke on
// scriptWithMethodToInvoke by name (MonoBehaviour.Invoke) and its value-changed delegates. Values are kept.
using System.Collections.Generic;
using UnityEngine;

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	public SpriteText spriteText;
	[HideInInspector] public bool m_controlIsEnabled = true;
	protected bool deleted;
	[SerializeField] protected string m_text = "";
	protected IUIContainer m_container;
	protected EZInputDelegate m_inputDelegate;
	protected EZValueChangedDelegate m_changeDelegate;
	protected EZDragDropDelegate m_dragDropDelegate;
	protected bool m_dragging;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
	{
		get { return m_container; }
		set { m_container = value; }
	}

	public GameObject DropTarget { get; set; }

	public virtual string Text
	{
		get { return (spriteText != null) ? spriteText.Text : m_text; }
		set
		{
			m_text = (value == null) ? "" : value;
			if (spriteText != null) spriteText.Text = m_text;
		}
	}

	public override void Hide(bool tf)
	{
		base.Hide(tf);
		if (spriteText != null) spriteText.Hide(tf);
	}

	public void AddInputDelegate(EZInputDelegate del) { m_inputDelegate += del; }

	public void RemoveInputDelegate(EZInputDelegate del) { m_inputDelegate -= del; }

	public void AddValueChangedDelegate(EZValueChangedDelegate del) { m_changeDelegate += del; }

	public void AddDragDropDelegate(EZDragDropDelegate del) { m_dragDropDelegate += del; }

	public void RemoveDragDropDelegate(EZDragDropDelegate del) { m_dragDropDelegate -= del; }

	/// <summary>Hands the pointer to the input delegates and notes a tap (clicked control, selected item) with the scroll list the control is in.
	/// A control with a drag-drop delegate is dragged by DRAG events; the release drops it on its DropTarget, or aborts without one.</summary>
	public virtual void OnInput(ref POINTER_INFO ptr)
	{
		if (ptr.targetObj == null) ptr.targetObj = this;
		if (m_inputDelegate != null) m_inputDelegate(ref ptr);
		if (m_dragDropDelegate != null && m_controlIsEnabled)
		{
			if (ptr.evt == POINTER_INFO.INPUT_EVENT.DRAG)
			{
				if (!m_dragging)
				{
					m_dragging = true;
					m_dragDropDelegate(new EZDragDropParams(EZDragDropEvent.PreStart, this, ptr));
					m_dragDropDelegate(new EZDragDropParams(EZDragDropEvent.Start, this, ptr));
				}
				m_dragDropDelegate(new EZDragDropParams(EZDragDropEvent.Dragging, this, ptr));
			}
			else if (m_dragging && (ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE_OFF))
			{
				m_dragging = false;
				bool dropped = DropTarget != null;
				m_dragDropDelegate(new EZDragDropParams(dropped ? EZDragDropEvent.Drop : EZDragDropEvent.Abort, this, ptr));
				if (!dropped) m_dragDropDelegate(new EZDragDropParams(EZDragDropEvent.CancelDone, this, ptr));
			}
		}
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
		{
			UIScrollList list = UIScrollList.FindAbove(transform);
			if (list != null)
			{
				list.LastClickedControl = this;
				IUIListObject item = (this as IUIListObject) ?? (m_container as IUIListObject);
				if (item != null) list.SelectedItem = item;
			}
		}
	}

	public void OnInput(POINTER_INFO ptr) { OnInput(ref ptr); }

	protected void CallChangeDelegate()
	{
		if (m_changeDelegate != null) m_changeDelegate(this);
	}

	/// <summary>Calls a method by name as the inspector names it, like the real library: through Invoke.</summary>
	protected static void InvokeByName(MonoBehaviour script, string method, float delay)
	{
		if (script != null && !string.IsNullOrEmpty(method)) script.Invoke(method, delay);
	}
}

public class UIButton : AutoSpriteControlBase
{
	public enum CONTROL_STATE { NORMAL, OVER, ACTIVE, DISABLED }

	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	public AudioSource soundOnClick;
	/// <summary>
	/// The stub never reads repeat; in the library a repeating button keeps calling its method
	/// while it is held.
	/// </summary>
	public bool repeat;
	public float dragOffset;
	public string[] stateLabels = new string[0];
	protected CONTROL_STATE m_ctrlState = CONTROL_STATE.NORMAL;
	protected Color m_transitionColor = Color.white;

	public virtual void SetControlState(CONTROL_STATE s)
	{
		m_ctrlState = s;
		if (stateLabels != null && (int)s < stateLabels.Length && !string.IsNullOrEmpty(stateLabels[(int)s]))
			Text = stateLabels[(int)s];
	}

	public void SetStateLabel(int index, string label)
	{
		if (stateLabels != null && index >= 0 && index < stateLabels.Length) stateLabels[index] = label;
		if (index == (int)m_ctrlState) Text = label;
	}

	public void SetTransitionColor(Color c) { m_transitionColor = c; }

	public override bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set
		{
			m_controlIsEnabled = value;
			SetControlState(value ? CONTROL_STATE.NORMAL : CONTROL_STATE.DISABLED);
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted) return;
		if (!m_controlIsEnabled || IsHidden())
		{
			base.OnInput(ref ptr);
			return;
		}
		switch (ptr.evt)
		{
			case POINTER_INFO.INPUT_EVENT.PRESS:
			case POINTER_INFO.INPUT_EVENT.DRAG:
				SetControlState(CONTROL_STATE.ACTIVE);
				break;
			case POINTER_INFO.INPUT_EVENT.MOVE:
				SetControlState(CONTROL_STATE.OVER);
				break;
			case POINTER_INFO.INPUT_EVENT.TAP:
			case POINTER_INFO.INPUT_EVENT.RELEASE:
			case POINTER_INFO.INPUT_EVENT.RELEASE_OFF:
			case POINTER_INFO.INPUT_EVENT.MOVE_OFF:
				SetControlState(CONTROL_STATE.NORMAL);
				break;
		}
		base.OnInput(ref ptr);
		if (ptr.evt == whenToInvoke)
		{
			if (soundOnClick != null) soundOnClick.PlayOneShot(soundOnClick.clip);
			InvokeByName(scriptWithMethodToInvoke, methodToInvoke, delay);
			CallChangeDelegate();
		}
	}
}

public class UIBtnChangePanel : UIButton {}

public class UIListButton : UIButton, IUIListObject
{
	protected int m_index;
	protected UIScrollList m_list;

	public int Index { get { return m_index; } set { m_index = value; } }

	public void SetList(UIScrollList list) { m_list = list; }

	public UIScrollList GetScrollList() { return m_list; }
}

public class UIListItem : UIListButton {}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	public int defaultState;
	public string[] states = { "On", "Off" };
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	[SerializeField] protected int m_curState;

	public int StateNum { get { return m_curState; } }

	public override void Start() { SetToggleState(defaultState); }

	/// <summary>Shows state s (taken modulo the state count) without calling anyone.</summary>
	public void SetToggleState(int s)
	{
		int n = Mathf.Max(1, states.Length);
		m_curState = ((s % n) + n) % n;
	}

	public void SetState(int s) { SetToggleState(s); }

	public void ToggleState()
	{
		SetToggleState(m_curState + 1);
		InvokeByName(scriptWithMethodToInvoke, methodToInvoke, 0f);
		CallChangeDelegate();
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted) return;
		if (m_controlIsEnabled && !IsHidden() && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) ToggleState();
		base.OnInput(ref ptr);
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public string[] stateLabels = new string[0];
	public bool defaultValue;
	[SerializeField] protected bool m_value;

	/// <summary>Setting it true clears the other radio buttons under the same parent (the group).</summary>
	public virtual bool Value
	{
		get { return m_value; }
		set
		{
			bool changed = m_value != value;
			m_value = value;
			if (value && transform.parent != null)
			{
				foreach (UIRadioBtn other in transform.parent.GetComponentsInChildren<UIRadioBtn>(true))
					if (other != this && other.transform.parent == transform.parent && other.m_value)
						other.Value = false;
			}
			int label = value ? 0 : 1;
			if (stateLabels != null && label < stateLabels.Length && !string.IsNullOrEmpty(stateLabels[label]))
				Text = stateLabels[label];
			if (changed)
			{
				if (value) InvokeByName(scriptWithMethodToInvoke, methodToInvoke, 0f);
				CallChangeDelegate();
			}
		}
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted) return;
		if (m_controlIsEnabled && !IsHidden() && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP) Value = true;
		base.OnInput(ref ptr);
	}
}

/// <summary>A radio button that brings its panel in when chosen and dismisses it when cleared.</summary>
public class UIPanelTab : UIRadioBtn
{
	public UIPanel panel;
	public bool panelShowingAtStart = true;
	protected bool m_started;

	public bool Started { get { return m_started; } }

	public override void Start()
	{
		m_started = true;
		m_value = defaultValue;
		if (panel != null && panelShowingAtStart != m_value)
		{
			if (m_value) panel.BringIn();
			else panel.Dismiss();
		}
	}

	public override bool Value
	{
		get { return m_value; }
		set
		{
			bool changed = m_value != value;
			base.Value = value;
			if (!changed || panel == null) return;
			UIPanelManager mgr = (panel.transform.parent != null) ? panel.transform.parent.GetComponent<UIPanelManager>() : null;
			if (value)
			{
				if (mgr != null) mgr.BringIn(panel);
				else panel.BringIn();
			}
			else if (mgr == null || mgr.CurrentPanel != panel)
				panel.Dismiss();
		}
	}
}

public class UIProgressBar : AutoSpriteControlBase
{
	[SerializeField] protected float m_value;

	public float Value
	{
		get { return m_value; }
		set { m_value = Mathf.Clamp01(value); }
	}
}

public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	[SerializeField] protected float m_value;

	public override void Start() { m_value = Mathf.Clamp01(defaultValue); }

	public float Value
	{
		get { return m_value; }
		set
		{
			float v = Mathf.Clamp01(value);
			if (v == m_value) return;
			m_value = v;
			CallChangeDelegate();
		}
	}
}

public class UITextField : AutoSpriteControlBase, IKeyFocusable
{
	public delegate void FocusDelegate(UITextField field);
	public delegate void CommitDelegate(IKeyFocusable control);
	public delegate string ValidationDelegate(UITextField field, string text, ref int insertion);

	protected FocusDelegate m_focusDelegate;
	protected CommitDelegate m_commitDelegate;
	protected List<ValidationDelegate> m_validators = new List<ValidationDelegate>();

	public int maxLength;

	public string Content { get { return Text; } }

	/// <summary>Typed characters (from UIManager): each is checked by the validation delegates; a backspace
	/// deletes, Enter commits. The value-changed delegates hear of a changed text.</summary>
	internal void TypeKeys(string keys)
	{
		string old = Text, text = old;
		foreach (char c in keys)
		{
			if (c == '\n' || c == '\r')
			{
				SetTypedText(old, text);
				old = text;
				Commit();
				continue;
			}
			// Keys are only added or removed at the end of the text, and the insertion point the
			// validators return is not used. The library edits at the caret instead.
			string typed = (c == '\b') ? text.Substring(0, System.Math.Max(0, text.Length - 1)) : text + c;
			int insertion = typed.Length;
			foreach (ValidationDelegate v in m_validators.ToArray()) typed = v(this, typed, ref insertion) ?? "";
			if (maxLength <= 0 || typed.Length <= maxLength) text = typed;
		}
		SetTypedText(old, text);
	}

	void SetTypedText(string old, string text)
	{
		if (text == old) return;
		Text = text;
		CallChangeDelegate();
	}

	public void SetCommitDelegate(CommitDelegate del) { m_commitDelegate = del; }

	public void SetFocusDelegate(FocusDelegate del) { m_focusDelegate = del; }

	public void AddValidationDelegate(ValidationDelegate del) { m_validators.Add(del); }

	public void Commit()
	{
		if (m_commitDelegate != null) m_commitDelegate(this);
	}

	public override void OnInput(ref POINTER_INFO ptr)
	{
		if (deleted) return;
		if (m_controlIsEnabled && ptr.evt == POINTER_INFO.INPUT_EVENT.TAP && UIManager.Exists())
			UIManager.instance.FocusObject = this;
		base.OnInput(ref ptr);
	}

	public void GotFocus()
	{
		if (m_focusDelegate != null) m_focusDelegate(this);
	}
}
