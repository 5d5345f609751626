/*
 * Staggers the appearance of a list of child panels around this panel's own bring-in. When the
 * bring-in starts, each listed panel is snapped to the From values of its NORMAL transition, so it
 * sits in its pre-animation state. When the bring-in ends, a coroutine waits each item's delay in
 * turn and then brings that panel in.
 */
using UnityEngine;
using System.Collections;

public class TransitionHelper : PanelUtility
{
    public TransitionItem[] m_PanelsToTransition;

    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        // Runs at the start of this panel's bring-in so the listed panels already hold their
        // starting values before they appear.
        ResetTransitions();
    }

    public override void OnBringInEnd(EZTransition EZTFinished)
    {
        base.OnBringInEnd(EZTFinished);

        // Started only after this panel has finished arriving, so the child panels follow it in.
        StartCoroutine(DoTransition());
    }

    private void ResetTransitions()
    {
        if (m_PanelsToTransition != null && m_PanelsToTransition.Length > 0)
        {
            for (int i = 0, iLen = m_PanelsToTransition.Length; i < iLen; ++i)
            {
                TransitionItem item = m_PanelsToTransition[i];

                SetFromTransition(item.Panel, UIPanelManager.SHOW_MODE.NORMAL);
            }
        }
    }

    private IEnumerator DoTransition()
    {
        if (m_PanelsToTransition != null && m_PanelsToTransition.Length > 0)
        {
            for (int i = 0, iLen = m_PanelsToTransition.Length; i < iLen; ++i)
            {
                TransitionItem item = m_PanelsToTransition[i];

                // Delays run one after another, so they add up: items with delays 0.5 and 1.0 come
                // in at 0.5 s and 1.5 s.
                yield return new WaitForSeconds(item.Delay);

                item.Panel.BringIn();
            }
        }

        yield return null;
    }

    protected void SetFromTransition(UIPanel panel, UIPanelManager.SHOW_MODE mode)
    {
        if (null == panel)
        {
            return;
        }

        // Only the transition for the mode passed in is read, and ResetTransitions always passes
        // NORMAL.
        EZTransition t = panel.GetTransition(mode);

        if (t == null || t.animationTypes == null)
        {
            return;
        }

        // set FROM values
        for (int i = 0; i < t.animationTypes.Length; ++i)
        {
            EZAnimation.ANIM_TYPE type = t.animationTypes[i];
            // animParams is read with the same index as animationTypes, so the two arrays are
            // expected to line up entry for entry.
            AnimParams param = t.animParams[i];

            // Only From-mode color alpha, position and scale are applied here; other types and
            // modes are left for the transition itself to play.
            switch (type)
            {
                case EZAnimation.ANIM_TYPE.BTN_COLOR:
                if (param.mode == EZAnimation.ANIM_MODE.From)
                {
                    Utilities.SetTransitionAlphaOnParentAndChildrenButtonsAndSprites(panel.gameObject, param.color.a, false);
                }
                break;

                case EZAnimation.ANIM_TYPE.TEXT_COLOR:
                if (param.mode == EZAnimation.ANIM_MODE.From)
                {
                    Utilities.SetTransitionAlphaOnParentAndChildrenText(panel.gameObject, param.color.a, false);
                }
                break;

                case EZAnimation.ANIM_TYPE.POSITION:
                if (param.mode == EZAnimation.ANIM_MODE.From)
                {
                    panel.gameObject.transform.localPosition = param.vec;
                }
                break;

                case EZAnimation.ANIM_TYPE.SCALE:
                if (param.mode == EZAnimation.ANIM_MODE.From)
                {
                    panel.gameObject.transform.localScale = param.vec;
                }
                break;
            }
        }
    }

    [System.Serializable]
    public class TransitionItem
    {
        public UIPanel Panel;
        public float Delay;
    }
}
