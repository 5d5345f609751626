/*
 * Hides a UI subtree depending on the current user record. The check runs in Start when the user
 * is already loaded, and again whenever user info is loaded or refreshed. The objIsEnabled flag
 * keeps the listeners from being added or removed twice.
 */
using static QuavaVoAPIModels;
using UnityEngine;

public class PanelLocked : PanelUtility 
{
    public int requiredAccountLevel;
    public bool lockedForNonAdmin;
    public bool DEBUG_Disable;

    private bool objIsEnabled;

	public override void Start()
    {
        base.Start();

        bool loaded = false;
        // loaded stays false if no listener answers; the check then waits for the user info
        // messages.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
        if (loaded)
        {
            CheckStatus();
        }
    }

    public override void OnEnable() 
    {
        if (objIsEnabled)
        {
            return;
        }
        objIsEnabled = true;
        
        base.OnEnable();
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
    }

    public override void OnDisable() 
    {
        if (!objIsEnabled)
        {
            return;
        }
        objIsEnabled = false;

        base.OnDisable();

        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfoComplete);
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfoComplete);
    }

    public void OnLoadUserInfoComplete()
    {
        CheckStatus();
    }

    public void CheckStatus()
    {
        bool lockIt = false;
        UserRecord ur = null;
        Messenger<UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref ur);
        // A missing record never hides anything; with lockedForNonAdmin set, only developer
        // accounts are compared. With requiredAccountLevel 5, Lvl 7 hides the subtree and Lvl 3
        // leaves it visible.
        if (null != ur && (!lockedForNonAdmin || ur.IsDeveloper))
        {
            lockIt = ur.Lvl >= requiredAccountLevel;
        }

        // DEBUG_Disable hides regardless of the record. Nothing here shows the elements again once
        // they are hidden.
        if (lockIt || DEBUG_Disable)
        {
            //DFT-13525: full hide
            Collider[] hideColliders = gameObject.GetComponentsInChildren<Collider>(true);
            // Child searches include inactive objects, so elements activated later are already
            // hidden or disabled.
            foreach (Collider hide in hideColliders)
            {
                hide.enabled = false;
            }

            SpriteText[] textHides = gameObject.GetComponentsInChildren<SpriteText>(true);
            foreach (SpriteText hide in textHides)
            {
                hide.Hide(true);
            }

            PackedSprite[] spriteHides = gameObject.GetComponentsInChildren<PackedSprite>(true);
            foreach (PackedSprite hide in spriteHides)
            {
                hide.Hide(true);
            }
        }
	}
}
