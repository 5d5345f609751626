using UnityEngine;
using QuavaVo.Localization;

public class ChatItemButton : MonoBehaviour
{
    public SpriteText LanguageText;
    public Locale LanguageCode = Locale.en;

    // Use this for initialization
    private void Start()
    {
    }

    // Update is called once per frame
    private void Update()
    {
    }

    /// <summary>
    /// Stores this button's locale as the chat language, then broadcasts OnDismissRequested.
    /// </summary>
    private void ChatItemButtonPressed()
    {
        GlobalSettings.SetChatLanguage(LanguageCode);
        Messenger.BroadcastToAllListeners("OnDismissRequested");
    }
}
