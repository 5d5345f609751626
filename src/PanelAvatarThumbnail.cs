/*
 * A store thumbnail for the avatar option optionID. On Start it colors its frame as owned when the
 * last used avatar is this one, and shows LockedObject only when the option is not held. Picking a
 * held avatar stores its index as the last used one and broadcasts SetLobbyAvatarType. Every
 * listening thumbnail then recolors its frame, and PanelAvatars updates its details. If the option
 * is not held or the lookups fail, the base details behavior runs.
 */
using UnityEngine;

public class PanelAvatarThumbnail : StoreItemThumbnail
{
    public GameObject LockedObject;

    public override void Start()
    {
        base.Start();

        // The stored value is an avatar index, since OnGetDetails saves an index, and
        // UpdateFromSelectedAvatar turns it back into an id.
        int avatar_id = GlobalSettings.GetLastUsedAvatar();
        UpdateFromSelectedAvatar(avatar_id);


        QuavaVoAPIModels.Option option;

        if (EndGamesAPIUtilities.GetHasOption(optionID, out option))
        {
            if (LockedObject != null)
            {
                LockedObject.SetActive(false);
            }
        }
        else
        {
            if (LockedObject != null)
            {
                LockedObject.SetActive(true);
            }
        }
    }

    public override void OnEnable()
    {
        if (objIsEnabled == false)
        {
            base.OnEnable();
            Messenger<int>.AddListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
        }
    }

    public override void OnDisable()
    {
        // Mirrors the check in OnEnable, so removing the listener pairs with adding it on the
        // inherited objIsEnabled flag.
        if (objIsEnabled == true)
        {
            base.OnDisable();
            Messenger<int>.RemoveListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
        }
    }

    protected override void OnGetDetails()
    {
        QuavaVoAPIModels.Option option;

        if (EndGamesAPIUtilities.GetHasOption(optionID, out option))
        {
            PlayerShipListUI.SShipInfo avatarInfo = null;

            Messenger<int,PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromID,/*p=*/ ref optionID, ref avatarInfo);

            int index = -1;
            Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetAvatarIndexFromID,/*p=*/ ref optionID, ref index);
            // Both the info lookup and the index lookup must succeed; if either fails, control
            // falls through to base.OnGetDetails.
            if(avatarInfo != null &&
                index >= 0)
            {
                GlobalSettings.SetLastUsedAvatar(index);
                Messenger<int>.BroadcastToAllListeners("SetLobbyAvatarType",/*p=*/ ref index);
                return;
            }
        }
        

        base.OnGetDetails();
    }

    protected override void UpdateUnselectedFrameColorFromOwnedStatus()
    {
        // Overridden with no body, so owned status never changes the unselected frame color; only
        // UpdateFromSelectedAvatar sets it.
        return;
    }

    //==================================================================
    // Callbacks
    //==================================================================

    protected void OnSetLobbyAvatarType(ref int selectedAvatar)
    {
        UpdateFromSelectedAvatar(selectedAvatar);
    }

    private void UpdateFromSelectedAvatar(int selectedAvatar)
    {
        int currID = -2;
        // Example: if index 3 maps to id 12, the thumbnail whose optionID is 12 takes
        // frameColorOwned and every other thumbnail goes back to frameColorOriginal.
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetAvatarIDFromIndex, /*p=*/ref selectedAvatar, /*o=*/ref currID);
        if (currID == optionID)        {
            frameColorUnselected = frameColorOwned;
        }
        else        {
            frameColorUnselected = frameColorOriginal;
        }

        controlsAreDirty = true;
    }
}
