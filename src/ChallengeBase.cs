/*
 * Base challenge with a no-op activation, no option prerequisites, and a title translated from
 * m_TitleLocalizeTag; subclasses override these using the init data string.
 */
using UnityEngine;

public class ChallengeBase : MonoBehaviour
{
    public string m_TitleLocalizeTag;
  
    public virtual void Activate( string initData )
    {
    }

    public virtual int [] GetOptionPrereqs( string initData )
    {
        return new int[0];
    }

    public virtual string GetTitle( string initData )
    {
        return LocalizationManager.Translate(m_TitleLocalizeTag);
    }
}
