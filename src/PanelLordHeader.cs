/*
 * Keeps a header portrait in step with the current user record by listening for load and refresh
 * events, and in Start it catches up if the user was loaded before it subscribed.
 */
using UnityEngine;
using static QuavaVoAPIModels;

public class PanelLordHeader : PanelUtility
{
    public WebUIImage m_ProfilePic;
    protected string m_ProfilePicUrl = string.Empty;

    // Handle events
    public override void OnEnable()
    {
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);

        base.OnEnable();
    }

    public override void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);

        base.OnDisable();
    }

    // -----
    public override void Start()
    {
	    base.Start();

        bool bIsLoaded = false;
        // Covers the case where the load event fired before this panel was enabled.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref bIsLoaded);
        if (bIsLoaded)
        {
            OnUserRecordLoaded();
        }
    }
	
	public void OnUserRecordLoaded()
    {
        UserRecord userRecord = null;
        Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);
        if( userRecord != null )
        {
            // The cached URL avoids reloading the same image on every refresh; it starts empty, so
            // the first record's URL loads.
            if (m_ProfilePicUrl != userRecord.ImageUrl)
            {
                m_ProfilePicUrl = userRecord.ImageUrl;
                if (null != m_ProfilePic)
                {
                    m_ProfilePic.LoadImage(m_ProfilePicUrl);
                }
            }
        }
    }
}
