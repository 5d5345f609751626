/*
 * Turns the assigned blur effect on or off when a BlurMenuBackground message arrives for this game
 * object, listening only while this component is enabled.
 */
using UnityEngine;
using QuavaVo.Localization;

public class MainMenuBGCamera : MonoBehaviour
{
    public BlurEffect m_BlurEffect;


    public void OnEnable()
    {
        Messenger<bool>.AddListener(this.gameObject, MsgKeys.BlurMenuBackground, OnBlurMenuBackground);
    }


    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.BlurMenuBackground, OnBlurMenuBackground);
    }


    void OnBlurMenuBackground(ref bool apply)
    {
        // With no blur effect assigned, the message is ignored.
        if (null != m_BlurEffect)
        {
            m_BlurEffect.enabled = apply;
        }
    }
}
