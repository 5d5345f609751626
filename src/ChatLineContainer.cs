/*
 * Shows one chat row in a scrolling list. It formats a ChatEntry into colour-tagged text and fades
 * the row out on timers. Awake creates a visibility timer and a fade timer, and Update runs them
 * in sequence, lowering alpha during the fade and then hiding the row or removing it from the
 * list. The UnFadeAllMessages broadcast pins every row fully visible, and HideAllMessages restarts
 * its countdown. Formatting runs once per entry and is written back into the entry, while sender
 * details are kept for OnNameClick.
 */
using System.Text.RegularExpressions;
using System.Text;
using UnityEngine;

// This class defines one element that is displayed in the scrolling text list.
// i.e. one row of text in the chat window.
//
// It is a descendant of UIListItemContainer which defines:
// 1) if it is selected and un-selected.
// 2) it has a method to visually indicate its selected state.
// 3) it defines several methods that are part of the drag and grab behavior needed by ScrollingList
//
public class ChatLineContainer : UIListItemContainer
{
    /// <summary>
    /// A row's first countdown uses timeUntilFadeNewLine. After it has faded once, or after
    /// FadeAndRemove, timeUntilFade is used instead.
    /// </summary>
    public float timeUntilFadeNewLine = 8.0f;
    public float timeUntilFade = 2.0f;
    public float fadeDuration = 3.0f;
    public SpriteText myText;
    public PackedSprite myTextBG;

    private bool isNewLine = true;

    /// <summary>
    /// Both timers are created only in play mode, so they stay null in the editor and Update and
    /// OnHideAllMessages guard against that.
    /// </summary>
    private Timer timerVisible;
    private Timer timerFader;

    /// <summary>
    /// While true, Update does nothing, freezing both timers.
    /// </summary>
    private bool remainVisible;
    /// <summary>
    /// Set only by FadeAndRemove. It decides whether the end of the fade removes the row from its
    /// list or merely hides it.
    /// </summary>
    private bool removeAfterFade;

    // The following variables are used for reporting players from the chat log
    private long endIDOfSender = -1;
    private string nameOfSender;
    private string platformUserID = string.Empty;
    private PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.UNKNOWN;

    //cache frequently used colors
    private static Color s_colorUsername = new Color(0.71f, 0.71f, 0.71f);
    private static Color s_colorUid = new Color(0.36f, 0.36f, 0.36f);
    private static Color s_colorGmAnnounce = Color.magenta;
    private static Color s_colorTo = new Color(0.71f, 0.91f, 1.0f);
    private static Color s_colorNotif = Color.grey;   
    private static Color s_colorNotifDeath = Color.red;
    private static Color s_colorNotifSystem = Color.cyan;
    private static Color s_colorNotifTeamRequest = Color.yellow;
    private static Color s_colorNotifReward = new Color(1.0f, 0.43f, 0.0f);
    private static Color s_colorChatGlobal = Color.white;
    private static Color s_colorChatTeam = Color.green;
    private static Color s_colorChatWhisper = Color.blue;
    private static Color s_colorChatDev = new Color(0.8f, 0.5f, 0.9f, 1.0f);
    private static Color s_colorChatAdmin = new Color(0.96f, 0.42f, 0.0f, 1.0f);
    private static Color s_colorChatPremium = new Color(238f / 255, 200f / 255, 74f / 255, 1.0f);
    private static Color s_colorChatAnnounce = new Color(0.631f, 0.7922f, 0.9451f);
    
    protected override void Awake()
    {
        base.Awake();
        if (Application.isPlaying)
        {
            this.timerVisible = new Timer(this.timeUntilFadeNewLine);
            this.timerFader = new Timer(this.fadeDuration);
        }
    }

    public override void OnEnable()
    {
        base.OnEnable();
        if (Application.isPlaying)
        {
            Messenger.AddListener(gameObject, MsgKeys.UnFadeAllMessages, OnUnFadeAllMessages);
            Messenger.AddListener(gameObject, MsgKeys.HideAllMessages, OnHideAllMessages);
        }
    }

    public override void OnDisable()
    {
        base.OnDisable();
        if (Application.isPlaying)
        {
            Messenger.RemoveListener(gameObject, MsgKeys.UnFadeAllMessages, OnUnFadeAllMessages);
            Messenger.RemoveListener(gameObject, MsgKeys.HideAllMessages, OnHideAllMessages);
        }
    }

    private void Update()
    {
        // Pinned rows skip all timing until HideAllMessages clears remainVisible.
        if (!Application.isPlaying || remainVisible)
        {
            return;
        }

        // The first phase counts down visibility. On the frame it elapses, OnBeginFade restarts
        // the fader, and later frames take the fade branch.
        if (this.timerVisible != null && !this.timerVisible.GetIsElapsed())
        {
            this.timerVisible.Update(Time.deltaTime);
            if (timerVisible.GetIsElapsed())
            {
                OnBeginFade();
            }
        }
        else
        {
            if (this.timerFader == null || this.timerFader.GetIsElapsed())
            {
                return;
            }

            this.timerFader.Update(Time.deltaTime);
            if (this.timerFader.GetIsElapsed())
            {
                if (this.removeAfterFade)
                {
                    GetScrollList().RemoveItem(this, true);
                }
                else
                {
                    Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, true);
                }
            }
            else
            {
                // Alpha falls linearly from 1 toward 0 as the fader advances. Mathf.Lerp clamps
                // its factor to 0..1.
                Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, Mathf.Lerp(1.0f, 0.0f, this.timerFader.GetElapsedAsPercent()));
            }
        }
    }

    /// <summary>
    /// Restarts the visible countdown instead of hiding at once. With the defaults, a row not yet
    /// faded gets 8 s and an older row gets 2 s.
    /// </summary>
    private void OnHideAllMessages()
    {
        if (this.timerVisible != null)
        {
            this.timerVisible.SetLength(this.isNewLine ? this.timeUntilFadeNewLine : this.timeUntilFade);
            this.timerVisible.Reset();
            this.remainVisible = false;
        }
    }

    /// <summary>
    /// Restores full visibility and keeps the row shown until the next HideAllMessages.
    /// </summary>
    private void OnUnFadeAllMessages()
    {
        Utilities.HideParentAndChildrenButtonsSpritesAndText(gameObject, false);
        Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(gameObject, 1.0f);
        this.remainVisible = true;
    }

    /// <summary>
    /// Marks the row as seen, so later countdowns use the shorter timeUntilFade.
    /// </summary>
    private void OnBeginFade()
    {
        this.isNewLine = false;
        if (this.timerFader != null)
        {
            this.timerFader.Reset();
        }
    }

    public float GetTextCharacterSize()
    {
        if (null != this.myText)
        {
            return this.myText.characterSize;
        }
        return 0.0f;
    }

    public void SetTextCharacterSize(float characterSize)
    {
        if (null != this.myText)
        {
            Utilities.UpdateCharacterSizeOnParentAndChildren(myText, characterSize);
            RefreshTextBG();
        }
    }

    public void SetText(string newText)
    {
        if (null != this.myText)
        {
            Utilities.UpdateTextOnParentAndChildren(myText, newText, true);
            RefreshTextBG();
        }
    }

    /// <summary>
    /// The background width follows the text's total width, so it is refreshed after any text or
    /// size change.
    /// </summary>
    public void RefreshTextBG()
    {
        if (this.myText != null && this.myTextBG != null)
        {
            this.myTextBG.width = this.myText.TotalWidth;
        }
    }

    /// <summary>
    /// Sender details are stored on every call, but formatting runs only while ChatProcessed is
    /// false. The entry is modified in place, so showing it again reuses the tagged text without
    /// filtering it or adding tags a second time.
    /// </summary>
    public void SetText(ChatEntry newChatLine)
    {
        if (null == this.myText || null == newChatLine)
        {
            return;
        }

        this.endIDOfSender = newChatLine.EndID;
        this.nameOfSender = newChatLine.Name;

        //platform and user ID are used when create purchase link
        //as well as when chatters click the name to see detailed chat options
        this.platformUserID = newChatLine.PlatformUserID;
        this.platform = newChatLine.Platform;

        //perform any necessary processing to the chat contents exactly once
        if (newChatLine.ChatProcessed == false)
        {
            StringBuilder builder = new StringBuilder();

            // The filter runs on the raw message before any colour tags are added.
            if (GlobalSettings.GetProfanityFilterEnabled())
            {
                newChatLine.Text = ProfanityFilter.ReplaceForProfanity(newChatLine.Text);
            }

            // Insert the endID of this chatter (only gms/admins can see the UIDs)
            if (GlobalSettings.IsDevOrAdmin && this.endIDOfSender > 0)
            {
                // Produces a grey prefix such as "[abbrev:123] " inside the "[#hex#]" colour tag
                // syntax used throughout this method.
                builder.AppendFormat("[#{0}#][{1}:{2}] ", Utilities.ColorToHex(s_colorUid), PlatformExtraInfo.GetPlatformAbbrev(this.platform), this.endIDOfSender);
            }

            //Format the sender's name
            if (newChatLine.Name != string.Empty)
            {
                //default color for ordinary users
                Color usernameColor = s_colorUsername;

                // Rank colours take priority in this order: Developer, then Admin, then Premium.
                if (newChatLine.Developer)
                {
                    usernameColor = s_colorChatDev;
                }
                else if (newChatLine.Admin)
                {
                    usernameColor = s_colorChatAdmin;
                }
                else if (newChatLine.Premium)
                {
                    usernameColor = s_colorChatPremium;
                }

                //format the username
                builder.AppendFormat("[#{0}#]{1} ", Utilities.ColorToHex(usernameColor), nameOfSender);

                //determine chat type
                string to = "ALL";
                Color toColor = s_colorTo;

                if (newChatLine.Type == ChatManager.MessageType.CHAT_TEAM)
                {
                    to = "TEAM";
                    toColor = s_colorChatTeam;
                }

                builder.AppendFormat("[#{0}#]({1}): ", Utilities.ColorToHex(toColor), to);
            }

            Color chatColor = s_colorChatGlobal;

            // The body colour depends on the message type. In the default case it falls back to
            // the sender's rank, then to the server announcement id, and otherwise stays white.
            switch (newChatLine.Type)
            {
                case ChatManager.MessageType.ANNOUNCEMENT_GM:
                    chatColor = s_colorGmAnnounce;
                    break;

                case ChatManager.MessageType.NOTIFICATION_PLAYER_DEATH:
                    newChatLine.Text = FormatDeathMessage(newChatLine.Text);
                    // Color.clear marks death lines as already coloured by FormatDeathMessage, so
                    // no outer tag is added.
                    chatColor = Color.clear;
                    break;

                case ChatManager.MessageType.NOTIFICATION_SYSTEM:
                    chatColor = s_colorNotifSystem;
                    break;

                case ChatManager.MessageType.NOTIFICATION_GENERAL:
                    chatColor = s_colorNotif;
                    break;

                case ChatManager.MessageType.CHAT_TEAM:
                    chatColor = s_colorChatTeam;
                    break;

                case ChatManager.MessageType.CHAT_WHISPER:
                    chatColor = s_colorChatWhisper;
                    break;

                case ChatManager.MessageType.NOTIFICATION_TEAM_REQUEST:
                    chatColor = s_colorNotifTeamRequest;
                    break;

                case ChatManager.MessageType.NOTIFICATION_REWARD:
                    chatColor = s_colorNotifReward;
                    break;
                
                default:
                    if (newChatLine.Developer)
                    {
                        chatColor = s_colorChatDev;
                    }
                    else if (newChatLine.Admin)
                    {
                        chatColor = s_colorChatAdmin;
                    }

                    else if (newChatLine.Premium)
                    {
                        chatColor = s_colorChatPremium;
                    }

                    else if (newChatLine.EndID == -999)//announcements from the server have an id of -999
                    {
                        chatColor = s_colorChatAnnounce;
                    }
                    break;
            }

            // add the remaining chat line content
            if (chatColor != Color.clear)
            {
                builder.AppendFormat("[#{0}#]{1}", Utilities.ColorToHex(chatColor), newChatLine.Text);
            }
            else
            {
                builder.Append(newChatLine.Text);
            }

            //update processed chat text
            newChatLine.Text = builder.ToString();
            newChatLine.ChatProcessed = true;
        }

        //finally, set the chat text
        this.SetText(newChatLine.Text);
    }

    /// <summary>
    /// With isNewLine cleared, OnHideAllMessages uses the given delay as the visible time. A delay
    /// of 0.5 shows the row for 0.5 s, fades it over fadeDuration, and then removes it from the
    /// list.
    /// </summary>
    public void FadeAndRemove(float delay)
    {
        this.isNewLine = false;
        this.removeAfterFade = true;
        this.timeUntilFade = delay;
        this.OnHideAllMessages();
    }

    public void OnNameClick()
    {
		// IsDevOrAdmin is a property and cannot be passed by ref, so it is copied to a local. The
		// user ID is also copied, while the other sender fields are passed by ref, so listeners
		// can overwrite those fields.
		bool bIsDevOrAdmin = GlobalSettings.IsDevOrAdmin;
		string platformUserIDTemp = platformUserID;
        Messenger<long, bool, string, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("OnShowChatOptions", ref endIDOfSender, ref bIsDevOrAdmin, ref nameOfSender, ref platformUserIDTemp, ref platform);
    }

    private string FormatDeathMessage(string message)
    {
        // The greedy first group splits at the last "<...>" that has text after it. "X <rifle> Y"
        // becomes "X ", "<rifle>", " Y", with the bracketed part in the death colour. Text that
        // does not match is returned unchanged.
        Regex killedRegex = new Regex(@"(.+)(<[^>]+>)(.+)");
        Match match = killedRegex.Match(message);
        if (match.Success && match.Groups.Count == 4)
        {
            message = string.Format("[#{0}#]{1}[#{2}#]{3}[#{4}#]{5}",
                Utilities.ColorToHex(s_colorUsername),
                match.Groups[1],
                Utilities.ColorToHex(s_colorNotifDeath),
                match.Groups[2],
                Utilities.ColorToHex(s_colorUsername),
                match.Groups[3]);
        }

        return message;
    }
}
