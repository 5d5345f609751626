/*
 * Snaps a UIPanel to the end state of its bring-in or dismiss transition without animating, either
 * once in Start or after each enable. SetInitialState picks the forward transition for the chosen
 * state, and SetFromTransition applies its alpha fades and translations directly to this object
 * and its children.
 */
using UnityEngine;

public class SetInitialTransitionState : MonoBehaviour
{
	public enum State
	{
		DISMISSED,
		BROUGHT_IN
	}

	public enum When
	{
		START,
		ENABLE
	}

	public State m_InitialState;

	public When m_WhenToSet;

	public void OnEnable()
	{
		if (m_WhenToSet == When.ENABLE)
		{
			// A zero-delay Invoke runs the snap after OnEnable returns rather than inside it.
			Invoke("SetInitialState", 0f);
		}
	}

	public void Start()
	{
		if (m_WhenToSet == When.START)
		{
			SetInitialState();
		}
	}

	protected void SetInitialState()
	{
		UIPanel panel = GetComponent<UIPanel>();
		if (!(null == panel))
		{
			if (m_InitialState == State.BROUGHT_IN)
			{
				SetFromTransition(panel.GetTransition(UIPanelManager.SHOW_MODE.BringInForward));
			}
			else if (m_InitialState == State.DISMISSED)
			{
				SetFromTransition(panel.GetTransition(UIPanelManager.SHOW_MODE.DismissForward));
			}
		}
	}

	protected void SetFromTransition(EZTransition transition)
	{
		if (transition == null || transition.animationTypes == null)
		{
			return;
		}
		// Assumes animParams has at least as many entries as animationTypes; animation types other
		// than the three handled below are skipped.
		for (int i = 0; i < transition.animationTypes.Length; i++)
		{
			EZAnimation.ANIM_TYPE type = transition.animationTypes[i];
			AnimParams param = transition.animParams[i];
			switch (type)
			{
			case EZAnimation.ANIM_TYPE.FadeSpriteAlpha:
				// FromTo uses the second value as the end state and To uses the first; for
				// example, a FromTo fade from alpha 1 to 0 applies 0 at once.
				if (param.mode == EZAnimation.ANIM_MODE.FromTo)
				{
					Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(base.gameObject, param.color2.a, false);
				}
				else if (param.mode == EZAnimation.ANIM_MODE.To)
				{
					Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(base.gameObject, param.color.a, false);
				}
				break;
			case EZAnimation.ANIM_TYPE.FadeTextAlpha:
				if (param.mode == EZAnimation.ANIM_MODE.FromTo)
				{
					Utilities.SetTransitionAlphaOnParentAndChildrenText(base.gameObject, param.color2.a, false);
				}
				else if (param.mode == EZAnimation.ANIM_MODE.To)
				{
					Utilities.SetTransitionAlphaOnParentAndChildrenText(base.gameObject, param.color.a, false);
				}
				break;
			case EZAnimation.ANIM_TYPE.Translate:
				if (param.mode == EZAnimation.ANIM_MODE.FromTo)
				{
					base.transform.localPosition = param.vec2;
				}
				else if (param.mode == EZAnimation.ANIM_MODE.To)
				{
					base.transform.localPosition = param.vec;
				}
				else if (param.mode == EZAnimation.ANIM_MODE.By)
				{
					// By is relative, so each call moves the object again by vec.
					base.transform.localPosition += param.vec;
				}
				break;
			}
		}
	}
}
