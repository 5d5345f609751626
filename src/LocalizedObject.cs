using System;
using UnityEngine;
using QuavaVo.Localization;

/// <summary>
/// Used for having a UI object handle switching between locale styles. Use this for when a texture is tied to this object for localization.
/// </summary>
public class LocalizedObject : MonoBehaviour
{
    /// <summary>
    /// The different locales and their associated game objects
    /// </summary>
    [Serializable]
    public class LocaleItem
    {
        public GameObject m_Object;
        public ENDGames.Localization.Locale m_Locale = ENDGames.Localization.Locale.en;
    }

    //
    // Public Variables
    //
    // Locales
    public LocaleItem[] m_LocaleItems;

    // Privates
    private bool    m_IsHidden      = false;

    //--------------------------------------------------------------------------
    // Unity Messages
    //--------------------------------------------------------------------------
    public void Start()
    {
        // Shows the artwork for the locale that is current when the object starts. Later changes
        // arrive through the LocaleChanged message.
        ApplyLocalization();
    }

    /// <summary>
    /// The listener exists only while enabled, so a locale change sent while disabled does not
    /// reach this object.
    /// </summary>
    public void OnEnable()
    {
        // Register the messages that this object is listening for
        Messenger<ENDGames.Localization.Locale>.AddListener(this.gameObject, "LocaleChanged", OnLocaleChanged);
    }

    public void OnDisable()
    {
        // Unregister the messages that this object is listening for
        Messenger<ENDGames.Localization.Locale>.RemoveListener(this.gameObject, "LocaleChanged", OnLocaleChanged);
    }

    //--------------------------------------------------------------------------
    // Methods
    //--------------------------------------------------------------------------
    public void ApplyLocalization()
    {
        // Sanity check
        if (m_IsHidden || (null == m_LocaleItems) || (m_LocaleItems.Length == 0)) { return; }

        ENDGames.Localization.Locale _currentLocale = LocalizationManager.CurrentLocale;
        bool _foundLocale = false;

        // Iterate through each item
        foreach (LocaleItem _item in m_LocaleItems)
        {
            // Every item whose locale matches is shown, so several items for one locale all appear
            // together.
            if (_item.m_Locale == _currentLocale)
            {
                // Show this item
                Utilities.HideAllRecursively(_item.m_Object, false);
                _foundLocale = true;
            }
            else
            {
                // Hide this item
                Utilities.HideAllRecursively(_item.m_Object, true);
            }
        }

        // Locale didn't match anything, roll back on the first item
        if (!_foundLocale)
        {
            // The early return ensures the array has at least one item here. The first item is the
            // fallback, and every other item stays hidden.
            Utilities.HideAllRecursively(m_LocaleItems[0].m_Object, false);
        }
    }

    public void Hide(bool hide)
    {
        // This is set before ApplyLocalization runs. Otherwise, with the flag still true, its
        // early return would keep everything hidden when unhiding.
        m_IsHidden = hide;
        if (hide)
        {
            // Iterate through each item
            foreach (LocaleItem _item in m_LocaleItems)
            {
                // Hide this item
                Utilities.HideAllRecursively(_item.m_Object, true);
            }
        }
        else
        {
            ApplyLocalization();
        }
    }

    //--------------------------------------------------------------------------
    // Messages
    //--------------------------------------------------------------------------
    protected void OnLocaleChanged(ref ENDGames.Localization.Locale NewLocaleCode)
    {
        // The locale is read again from LocalizationManager rather than from the message argument.
        ApplyLocalization();
    }
}
