/*
 * Hides or shows this object's hierarchy by locale. In normal mode it is hidden when the current
 * locale is listed; in inverted mode it is shown only when the locale is listed. The check runs in
 * Awake and again on each LocaleChanged broadcast received while enabled.
 */
using UnityEngine;
using ENDGames.Localization;

// exclude this control tree from being visible in certain locales
public class LocalizedExcluder : MonoBehaviour 
{
    public Locale[] m_ExcludeFromLocales;
    public bool m_InvertExclusion = false;

    Locale m_Current;

    public void Awake()
    {
        m_Current = LocalizationManager.CurrentLocale;
        ApplyLocalization();
    }

    void OnEnable()
    {
        Messenger<Locale>.AddListener(gameObject, "LocaleChanged", OnLocaleChanged);
    }

    void OnDisable()
    {
        Messenger<Locale>.RemoveListener(gameObject, "LocaleChanged", OnLocaleChanged);
    }

    void ApplyLocalization()
    {
        // A null list leaves visibility untouched.
        if(this.m_ExcludeFromLocales != null)
        {
            if(m_InvertExclusion)
            {
                Include();
            }
            else
            {
                Exclude();
            }
        }
    }

    void Exclude()
    {
        bool shouldHide = false;
        foreach(Locale locale in this.m_ExcludeFromLocales)
        {
            if(locale == m_Current)
            {
                shouldHide = true;
                break;
            }
        }
        Utilities.HideAllRecursively(this.gameObject, shouldHide);
    }
    
    void Include()
    {
        // Example: with the list [ru] and the locale en, nothing matches, so the tree stays
        // hidden.
        bool shouldHide = true;
        foreach(Locale locale in this.m_ExcludeFromLocales)
        {
            if(locale == m_Current)
            {
                shouldHide = false;
                break;
            }
        }
        Utilities.HideAllRecursively(this.gameObject, shouldHide);
    }


    void OnLocaleChanged(ref Locale NewLocaleCode)
    {
        m_Current = NewLocaleCode;
        ApplyLocalization();
    }
}
