/*
 * Shows the selected avatar's name and description and sends a matching lobby player preview. When
 * the panel is brought in, it reads the last used avatar index. After that, SetLobbyAvatarType
 * messages update it, but only while the panel is visible and the player is not in a lobby room.
 * UpdateAvatarInfo turns the index into ship info and then into a held store option. If either
 * step fails, it clears both texts and sends a preview with avatar -1. UpdatePlayerPreview builds
 * a local PlayerInfo around the given avatar and broadcasts LobbyPlayerUpdated.
 */
using UnityEngine;

public class PanelAvatars : PanelUtility
{ 
    public SpriteText m_SelectedAvatarName;         //The name of the selected avatar
    public SpriteText m_SelectedAvatarDescription;  //Display text for the description of the avatar that is selected

    protected bool   m_InLobbyRoom; //Is the player in the lobby ?
    
    public override void OnEnable()
    {
        base.OnEnable();
        Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<int>.AddListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
    }

    public override void OnDisable()
    {
        base.OnDisable();
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
        Messenger<int>.RemoveListener(gameObject, "SetLobbyAvatarType", OnSetLobbyAvatarType);
    }

    public override void Start()
    {
        base.Start();
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby",/*b=*/ref m_InLobbyRoom);
    }
   
    public override void OnBringInStart(EZTransition EZTFinished)
    {
        base.OnBringInStart(EZTFinished);

        int avatar_id = GlobalSettings.GetLastUsedAvatar();

        UpdateAvatarInfo(avatar_id);        
    }

    protected void OnJoinedLobbyRoom(ref bool joined)
    {
        m_InLobbyRoom = joined;
    }

    protected void OnSetLobbyAvatarType(ref int selectedAvatar)
    {
        // Inside a lobby room, selection changes leave this panel as it is.
        if(m_IsVisible &&
            !m_InLobbyRoom)
        {
            UpdateAvatarInfo(selectedAvatar);
        }
    }

    protected void UpdateAvatarInfo(int selectedAvatar)
    {
        PlayerShipListUI.SShipInfo selectedAvatarInfo = null;

        Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(MsgKeys.GetAvatarInfoFromIndex, /*p=*/ref selectedAvatar, /*o=*/ ref selectedAvatarInfo); 
    
        if(selectedAvatarInfo != null)
        {
            QuavaVoAPIModels.Option option;

            if (EndGamesAPIUtilities.GetHasOption(selectedAvatarInfo.optionID, out option))
            {
                Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarName, option.Name, false);
                Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarDescription, option.Description, false);

                // The preview uses the index, not the option id.
                UpdatePlayerPreview(selectedAvatar);
            }
            else
            {
                // Clearing the info sends an avatar whose option is not held into the same
                // clearing branch as an unknown index.
                selectedAvatarInfo = null;
            }
        }
        if(selectedAvatarInfo == null)
        {
            Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarName, string.Empty, false);
            Utilities.UpdateTextOnParentAndChildren(m_SelectedAvatarDescription, string.Empty, false);
            UpdatePlayerPreview(-1);
        }
    }

    /// <summary>
    /// Static, so it reads no panel state; every value comes from messages or fixed defaults.
    /// </summary>
    public static void UpdatePlayerPreview(int avatarIndex)
    {
        NetworkLobby_Client.PlayerInfo playerPreview = new NetworkLobby_Client.PlayerInfo();
        playerPreview.IsLocalPlayer = true;

        int selectedShipID   = -1;
        int selectedWeaponID = -1;

        Messenger<int>.BroadcastToAllListeners("GetFavoriteShip",/*p=*/ ref selectedShipID);
        // With no non-negative favorite ship id, ship index 0 is used.
        if (selectedShipID >= 0)
        {
            // The index is written straight into playerPreview.SelectedShip through the ref
            // argument.
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID,
                /*p=*/ref selectedShipID, 
                /*o=*/ref playerPreview.SelectedShip);
        }
        else playerPreview.SelectedShip = 0;

        if(selectedWeaponID >= 0)
        {
            Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID,
                /*p=*/ref selectedWeaponID ,
                /*o=*/ref playerPreview.SelectedWeapon);
        }
        else playerPreview.SelectedWeapon = -1;
      
        playerPreview.SelectedShipSkin = -1;
        playerPreview.SelectedWeaponSkin = -1;

        //ignore everything avatar like and just focus on showing our avatar
        playerPreview.SelectedAvatar = avatarIndex;
        playerPreview.SelectedAvatarSkin = -1;
        playerPreview.ShipMasteryLevel = 0;
        playerPreview.WeaponMasteryLevel = 0;  

        // Listeners get a preview marked as the local player, with ship and weapon skins and the
        // avatar skin at -1 and both mastery levels at 0.
        Messenger<NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners(MsgKeys.LobbyPlayerUpdated, ref playerPreview);
    }
}
