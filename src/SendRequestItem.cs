/*
 * A list entry that shows either a friend record or a lobby player. Awake points its two buttons
 * at private handlers by name. Those handlers pass this item to callbacks registered through
 * SetListButtonDelegate and SetCloseButtonDelegate, so one callback can serve every entry and read
 * back its record, player info or Index.
 */
using static QuavaVoAPIModels;
using UnityEngine;

public class SendRequestItem : MonoBehaviour
{
    public delegate void ButtonPressDelegate(SendRequestItem item);

    public SpriteText m_TargetName;
    public WebUIImage m_PortraitIcon;
    public UIButton m_ListButton;
    public UIButton m_CloseButton;

    public int Index
    {
        get { return m_Index; }
        set { m_Index = value; }
    }


    protected int m_Index = -1;
    protected FriendRecord m_FriendRecord;
    protected NetworkLobby_Client.PlayerInfo m_PlayerInfo;

    protected ButtonPressDelegate m_ListButtonDelegate;
    protected ButtonPressDelegate m_CloseButtonDelegate;

    private void Awake()
    {
        if (null != m_ListButton)
        {
            // The button calls this method by name on this script.
            m_ListButton.scriptWithMethodToInvoke = this;
            m_ListButton.methodToInvoke = "OnListButton";
        }

        if(null != m_CloseButton)
        {
            m_CloseButton.scriptWithMethodToInvoke = this;
            m_CloseButton.methodToInvoke = "OnCloseButton";
        }
    }

    public void SetFromFriendRecord(FriendRecord record)
    {
        m_FriendRecord = record;
        // Only one source is held at a time; setting one clears the other.
        m_PlayerInfo = null;

        if (null != m_TargetName)
        {
            m_TargetName.Text = GetName(record);
        }

        if(null != m_PortraitIcon)
        {
            // Only friend records load a portrait.
            m_PortraitIcon.LoadImage(record.ImageUrl);
        }
    }

    public void SetFromPlayerInfo(NetworkLobby_Client.PlayerInfo info)
    {
        m_FriendRecord = null;
        // Name only; the portrait keeps whatever image it had.
        m_PlayerInfo = info;

        if (null != m_TargetName)
        {
            m_TargetName.Text = info.Username;
        }
    }

    public FriendRecord GetRecord()
    {
        return m_FriendRecord;
    }

    public NetworkLobby_Client.PlayerInfo GetPlayerInfo()
    {
        return m_PlayerInfo;
    }

    public void SetListButtonDelegate(ButtonPressDelegate callback)
    {
        m_ListButtonDelegate = callback;
    }

    public void SetCloseButtonDelegate(ButtonPressDelegate callback)
    {
        m_CloseButtonDelegate = callback;
    }

    public static string GetName(FriendRecord record)
    {
        if(null == record)
        {
            // A null record gives an empty name; otherwise first and last name are joined by a
            // space.
            return string.Empty;
        }

        return record.FirstName + " " + record.LastName;
    }

    private void OnListButton()
    {
        if(null != m_ListButtonDelegate)
        {
            // With no callback registered, a press does nothing.
            m_ListButtonDelegate(this);
        }
    }

    private void OnCloseButton()
    {
        if (null != m_CloseButtonDelegate)
        {
            m_CloseButtonDelegate(this);
        }
    }
}
