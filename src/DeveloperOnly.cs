using UnityEngine;

//
// This class will take the object it is on and detroy it if the current user
// is not a developer
//
public class DeveloperOnly : MonoBehaviour
{
    public bool m_Invert                = false; // This can be used to make it destroyed if the user is a developer
    public bool m_DisableUntilReady     = true;  // This allows you to keep the object inactive until the API info is retrieved

    /// <summary>
    /// Makes sure children are hidden only once while waiting for the user.
    /// </summary>
    protected bool m_DisabledChildren   = false; // So we don't constantly recall that we need to disable the children

    //
    // Awake is called many times and not just when the object is need
    // To handle this, we are going to have the CheckDeveloper function
    // we will call to check to see if we should destroy the object, continue to call itself
    // until it gets the user's info. Once it does, it will determine if we should remove
    // the object or allow the object to stand.
    //
    public void Awake()
    {
        CheckDeveloper();
    }

    //
    // This function will be continually called until whatever needed info
    // is gathered and it can make a decision
    //
    private void CheckDeveloper()
    {
        bool gotUser = false;
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref gotUser);

        if (gotUser == false)
        {
            if (m_DisableUntilReady && m_DisabledChildren == false)
            {
                ActivateChildren(false);
                m_DisabledChildren = true;
            }

            // We do not have the user. Wait and try again
            Invoke("CheckDeveloper", 0f);
            return;
        }

        // It has the user, it can continue with checking if we should destroy the object.

        QuavaVoAPIModels.UserRecord userInfo = null;
        Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userInfo);

        // The loaded flag can be true while the record is still null, so polling continues.
        if (userInfo == null)
        {

            // The user was not loaded, so call the function again
            Invoke("CheckDeveloper", 0f);
            return;
        }

        bool isDeveloper = userInfo.IsDeveloper;

        // The object survives only when the developer flag differs from m_Invert.
        if ((m_Invert == false && isDeveloper == false) || (m_Invert == true && isDeveloper == true))
        {
            // Destroy the object this is attached to
            Destroy(this.gameObject);
            return;
        }

        // Activates all children, including any that were inactive before Awake.
        if (m_DisableUntilReady)
        {
            ActivateChildren(true);
            m_DisabledChildren = false;
        }

    }

    private void ActivateChildren(bool a_active)
    {
        for (int i = 0; i < this.gameObject.transform.childCount; ++i)
        {
            this.gameObject.transform.GetChild(i).gameObject.SetActive(a_active);
        }
    }
	
}
