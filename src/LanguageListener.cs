/*
 * Shows the current chat language name on this object's text. It refreshes on Start, on a language
 * change and on leaving a lobby room, and it blanks the text on joining one.
 */
using QuavaVo.Localization;
using UnityEngine;

public class LanguageListener : MonoBehaviour
{
    SpriteText m_LanguageText;
    
    void Awake ()
    {
        m_LanguageText = GetComponent<SpriteText>();
    }

    void OnEnable()
    {
        Messenger<Locale>.AddListener(gameObject, MsgKeys.SetChatLanguage, OnChatLanguageChanged);
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom);
    }

    void OnDisable()
    {
        Messenger<Locale>.RemoveListener(gameObject, MsgKeys.SetChatLanguage, OnChatLanguageChanged);
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedRoom);
    }
    
    void Start ()
    {
        UpdateLanguage();
    }
    
    void OnChatLanguageChanged(ref Locale newLang)
    {
        // The new locale passed in is not used; a zero-delay Invoke defers the read, and
        // UpdateLanguage takes the current name from LocalizationManager.
        Invoke("UpdateLanguage", 0.0f);
    }
    
    void UpdateLanguage()
    {
        m_LanguageText.Text = LocalizationManager.CurrentChatLocaleName;
    }

    void OnJoinedRoom(ref bool joinedRoom) 
    {
        // Joining clears the label, and leaving restores the current language name.
        if (joinedRoom)
            m_LanguageText.Text = string.Empty;
        else
            UpdateLanguage();
    }
}
