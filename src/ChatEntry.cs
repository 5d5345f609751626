using System;

using QuavaVo.Localization;

// This class represents a single chat entry.
// It is a data container to dynamically store server side chat properties that we want to cache locally.
public class ChatEntry
{
    public string Name = string.Empty;
    public ChatManager.MessageType Type;
    public string Text = string.Empty;
    public Locale LanguageCode = Locale.zz;
    public bool Developer;
    public bool Admin;
    public bool Premium;
    /// <summary>
    /// -1 means no sender id. SetText shows ids only when they are above zero, and -999 marks
    /// server announcements.
    /// </summary>
    public long EndID = -1;
    public string PlatformUserID = string.Empty;
    public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;

    /// <summary>
    /// Set once Text has been rewritten with filter and colour tags. Reset it only together with
    /// raw text, or the tags are added twice.
    /// </summary>
    public bool ChatProcessed;
}
