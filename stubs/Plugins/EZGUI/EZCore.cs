// Stand-in for the EZ GUI library (AnBSoft): pointer input, delegates, control interfaces, animation easing,
// transitions (they end at once and call their delegates) and small value types.
using System.Collections.Generic;
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT { NO_CHANGE, PRESS, DOUBLE_PRESS, RELEASE, TAP, MOVE, MOVE_OFF, RELEASE_OFF, DRAG }
	public enum POINTER_TYPE { MOUSE, TOUCHPAD }
	public enum BUTTON { LEFT }

	public INPUT_EVENT evt;
	public POINTER_TYPE type;
	public IUIObject targetObj;
	public bool isTap;
	public int actionID;
	public Vector3 devicePos;

	public void Reset()
	{
		evt = INPUT_EVENT.NO_CHANGE;
		targetObj = null;
		isTap = false;
	}
}

public delegate void EZInputDelegate(ref POINTER_INFO ptr);
public delegate void EZValueChangedDelegate(IUIObject obj);
public delegate void EZDragDropDelegate(EZDragDropParams parms);

public enum EZDragDropEvent { PreStart, Start, Dragging, Drop, Abort, CancelDone }

public struct EZDragDropParams
{
	public EZDragDropEvent evt;
	public IUIObject dragObj;
	public POINTER_INFO ptr;

	public EZDragDropParams(EZDragDropEvent e, IUIObject obj, POINTER_INFO p)
	{
		evt = e;
		dragObj = obj;
		ptr = p;
	}
}

public interface IUIObject
{
	GameObject gameObject { get; }
	Transform transform { get; }
	bool controlIsEnabled { get; set; }
	IUIContainer Container { get; set; }
	void OnInput(ref POINTER_INFO ptr);
	void OnInput(POINTER_INFO ptr);
}

public interface IUIContainer : IUIObject
{
	void AddChild(GameObject go);
	void ScanChildren();
}

public interface IUIListObject : IUIObject
{
	int Index { get; set; }
	void SetList(UIScrollList list);
	UIScrollList GetScrollList();
}

public interface IKeyFocusable
{
	string Content { get; }
	void Commit();
	void GotFocus();
}

public abstract class EZAnimation
{
	public enum ANIM_TYPE { BTN_COLOR, TEXT_COLOR, POSITION, SCALE, Translate, FadeSpriteAlpha, FadeTextAlpha }
	public enum ANIM_MODE { By, From, FromTo, To }
	public enum EASING_TYPE { Linear, Regular, CubicOut, Punch }

	public delegate float Interpolator(float time, float start, float delta, float duration);

	public static Interpolator GetInterpolator(EASING_TYPE type)
	{
		switch (type)
		{
			case EASING_TYPE.CubicOut:
				return (t, s, d, dur) => { float x = t / dur - 1f; return d * (x * x * x + 1f) + s; };
			case EASING_TYPE.Regular:
				// Eases in and out (quadratic).
				return (t, s, d, dur) =>
				{
					float x = t / (dur * 0.5f);
					if (x < 1f) return d * 0.5f * x * x + s;
					x -= 1f;
					return -d * 0.5f * (x * (x - 2f) - 1f) + s;
				};
			case EASING_TYPE.Punch:
				// Swings out by delta and settles back on start.
				return (t, s, d, dur) =>
				{
					if (t <= 0f || t >= dur) return s;
					float x = t / dur;
					return s + d * Mathf.Pow(2f, -10f * x) * Mathf.Sin(x * 2f * Mathf.PI / 0.3f);
				};
			default:
				return (t, s, d, dur) => d * t / dur + s;
		}
	}
}

[System.Serializable]
public class AnimParams
{
	public EZAnimation.ANIM_MODE mode;
	public Color color;
	public Color color2;
	public Vector3 vec;
	public Vector3 vec2;
}

/// <summary>A transition's animations are not played: Start calls the start delegates, then the end delegates.</summary>
[System.Serializable]
public class EZTransition
{
	public delegate void OnTransitionStartDelegate(EZTransition transition);
	public delegate void OnTransitionEndDelegate(EZTransition transition);

	public string name;
	public EZAnimation.ANIM_TYPE[] animationTypes = new EZAnimation.ANIM_TYPE[0];
	public AnimParams[] animParams = new AnimParams[0];

	[System.NonSerialized] private List<OnTransitionStartDelegate> m_startDelegates = new List<OnTransitionStartDelegate>();
	[System.NonSerialized] private List<OnTransitionEndDelegate> m_endDelegates = new List<OnTransitionEndDelegate>();

	public EZTransition(string n) { name = n; }

	public void AddTransitionStartDelegate(OnTransitionStartDelegate del)
	{
		if (m_startDelegates == null) m_startDelegates = new List<OnTransitionStartDelegate>();
		m_startDelegates.Add(del);
	}

	public void AddTransitionEndDelegate(OnTransitionEndDelegate del)
	{
		if (m_endDelegates == null) m_endDelegates = new List<OnTransitionEndDelegate>();
		m_endDelegates.Add(del);
	}

	public void Start()
	{
		if (m_startDelegates != null)
			foreach (OnTransitionStartDelegate d in m_startDelegates.ToArray()) d(this);
		if (m_endDelegates != null)
			foreach (OnTransitionEndDelegate d in m_endDelegates.ToArray()) d(this);
	}
}

public struct Rect3D
{
	private Vector3 m_topLeft, m_topRight, m_bottomLeft;

	public Rect3D(Vector3 tl, Vector3 tr, Vector3 bl)
	{
		m_topLeft = tl;
		m_topRight = tr;
		m_bottomLeft = bl;
	}

	public static Rect3D MultFast(Rect3D rect, Matrix4x4 matrix)
	{
		return new Rect3D(matrix.MultiplyPoint3x4(rect.m_topLeft), matrix.MultiplyPoint3x4(rect.m_topRight),
			matrix.MultiplyPoint3x4(rect.m_bottomLeft));
	}
}

public class SpriteFont
{
	public TextAsset fontDef;

	public SpriteFont(TextAsset def) { fontDef = def; }
}

public class EZCameraSettings
{
	public Camera camera;
}
