/*
 * Shows or hides a boost label from the user record, fetched by message at start and whenever user
 * info is refreshed or finishes loading. The label stays visible while the boost has uses left or
 * an expiry still in the future. Its text gives either the days left or the remaining count.
 */
using UnityEngine;

// this script will keep the value of the label representing an XP or IGC boost up to date

public class BoostListener : MonoBehaviour
{

    #region Exposed Variables

    public bool _ListenXP;
    public bool _ListenIGC;
    public SpriteText _textDisplay;

    #endregion

    #region Public Methods

    private void Awake()
    {
    }

    private void Start()
    {
        //start out off, easy to get user account status.
        OnUserRecordLoaded();
    }

    public void OnEnable()
    {
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);
    }

    public void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnUserRecordLoaded);
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnUserRecordLoaded);
    }

    #endregion

    #region Private Methods

    private void OnUserRecordLoaded()
    {
        QuavaVoAPIModels.UserRecord record = null;
        // The record arrives by reference from whichever listener answers DrameLor:GetUserInfo.
        // Null means none filled it in, and the label is left as it was.
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);

        if (record == null)
        {
            Debug.LogWarning("User record not found");
            return;
        }

        // When both flags are set, only the IGC fields are read.
        if (_ListenIGC)
        {
            if (record.IgcCount <= 0 && (record.IgcExpire == null || record.IgcExpire.Value <= System.DateTime.UtcNow))
            {
                SetVisible(false);
                return;
            }

            SetVisible(true);

            if (null != _textDisplay)
            {
                if (record.IgcExpire != null && record.IgcExpire.Value > System.DateTime.UtcNow)
                {
                    System.TimeSpan timeLeft = new System.TimeSpan(record.IgcExpire.Value.Ticks - System.DateTime.UtcNow.Ticks);
                    int timeLeftInDays = (int)timeLeft.TotalDays;
                    // The cast drops the fraction: 3.2 days shows "3 days", 1.5 shows "1 day", and
                    // 10 hours gives 0 and shows "<1 day".
                    _textDisplay.Text = (timeLeftInDays <= 0 ? "<1" : timeLeftInDays.ToString()) + (timeLeftInDays <= 1 ? " day" : " days");
                }
                else
                {
                    // Reached when no expiry is in the future, so the count is shown, for example
                    // "2 LEFT".
                    _textDisplay.Text = (record.IgcCount.ToString() + (record.IgcCount <= 1 ? " LEFT" : " LEFT"));
                }
            }
        }
        else if (_ListenXP)
        {
            if (record.XPCount <= 0 && (record.XPExpire == null || record.XPExpire.Value <= System.DateTime.UtcNow))
            {
                SetVisible(false);
                return;
            }

            SetVisible(true);

            if (null != _textDisplay)
            {
                if (record.XPExpire != null && record.XPExpire.Value > System.DateTime.UtcNow)
                {
                    System.TimeSpan timeLeft = new System.TimeSpan(record.XPExpire.Value.Ticks - System.DateTime.UtcNow.Ticks);
                    int timeLeftInDays = (int)timeLeft.TotalDays;
                    _textDisplay.Text = (timeLeftInDays <= 0 ? "<1" : timeLeftInDays.ToString()) + (timeLeftInDays <= 1 ? " day" : " days");
                }
                else
                {
                    _textDisplay.Text = (record.XPCount.ToString() + (record.XPCount <= 1 ? " LEFT" : " LEFT"));
                }
            }
        }
    }

    /// <summary>
    /// Compares against this object's own Renderer, so one must be present. When that differs, it
    /// sets every renderer on this object and its children to the same state.
    /// </summary>
    private void SetVisible(bool visible)
    {
        if (visible != this.GetComponent<Renderer>().enabled)
        {
            Renderer[] rends = this.GetComponentsInChildren<Renderer>();
            foreach (Renderer rend in rends)
            {
                rend.enabled = visible;
            }
        }
    }

    #endregion

}
