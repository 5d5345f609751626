using UnityEngine;

/// <summary>
/// 
///  The purpose of this class is to encompass all the logic and operations for a single tech slot. The controls drawn
///  for a single tech slot are all spawned by this script including tech socketed, not player has this level locked
///  text, and the background sprite. The message SocketTechSuccessful is broadcast when a tech is successfully socketed
///  from this slot into another slot.
///  
/// </summary>
public class PanelTechSlot : MonoBehaviour {
    #region Editor Settings

    /// <summary>  A slot index that uniquely identifies each tech slot within the player's tech loadout configuration.
    /// </summary>
    public int m_SlotIndex;

    /// <summary>  The UIPanel that is the parent of the controls for this Tech Slot. 
    /// </summary>
    public PanelTech m_TechPanel;

    /// <summary>  An icon that displays the associated dragon of our needed Tech, only used for item upgrades when
    /// the associated Tech is an active tech.  
    /// </summary>
    public WebUIImage m_DragonImage;

    #endregion

    #region Protected Variables

    /// <summary>  Cached reference to ourself as a UIButton. Used by the TechSlot for simplifying mouse control functions.
    /// </summary>
    protected UIButton m_ThisButton;

    /// <summary>  Cached reference to the collider of our UIButton.
    /// </summary>
    protected Collider m_ThisCollider;

    /// <summary>  The instantiated copy of our locked icon sprite, specifying both the sprites on our power meter as well
    /// as the larger race symbol representing locked status for this particular slot.
    /// </summary>
    protected GameObject m_LockedIcon;

    /// <summary>  The instantiated copy of our tech icon sprite.
    /// </summary>
    protected GameObject m_TechIcon;

    /// <summary>  The currently associated tech ID with the instantiated tech icon sprite
    /// </summary>
    protected int m_CurrentTech = 0;

    /// <summary>  This is the tech ID requested for socket, which may or may not have been loaded into the sprite yet (as that occurs
    /// asynchronously via a call to TechLoadout). Once the loaded tech id matches the socketed tech, controls will be
    /// updated to reflect the socketed status.
    /// </summary>
    protected int m_SocketedTech = 0;

    /// <summary>  A cached variable signifying that the player can use this tech, or that it is currently locked, determined
    /// by comparing the player level to the slot level requirement.
    /// </summary>
    protected bool m_CanUse = false;

    /// <summary>  This slot's level requirement to use, provided by the Tech Progression prefab.
    /// </summary>
    protected int m_RequiredLevel;

    /// <summary>
    /// Starts true, so the first LateUpdate builds the lock icon for the initial locked state
    /// (m_CanUse false) before any user info arrives.
    /// </summary>
    protected bool m_ControlsAreDirty = true;
    /// <summary>
    /// Set by MouseOver and MouseOff. While it is true, FixedUpdate re-tests the collider every
    /// physics step, so MouseOff is still sent without a MOVE_OFF event.
    /// </summary>
    protected bool m_MouseIsOver = false;   // This field is used to keep track of mouse hover states

    /// <summary>  Used by this class to determine whether a scan of its children should be done after
    /// spawning new sprites.
    /// </summary>
    static protected bool sm_RequiresScanChildren = false;

    #endregion

    #region Unity Methods

    /// <summary>
    /// Listeners are added on every enable and removed with the same names in OnDisable. Both
    /// user-info events lead to RefreshStatus.
    /// </summary>
    private void OnEnable()
    {
        Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", new Callback(OnLoadUserInfo));
        Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", new Callback(OnLoadUserInfo));
        Messenger<int, int>.AddListener(gameObject, "SocketTechSuccessful", new Callback<int, int>(OnSocketTechSuccessful));
        Messenger.AddListener(gameObject, "TechLoaded", new Callback(OnTechLoaded));
    }

    private void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", new Callback(OnLoadUserInfo));
        Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", new Callback(OnLoadUserInfo));
        Messenger<int, int>.RemoveListener(gameObject, "SocketTechSuccessful", new Callback<int, int>(OnSocketTechSuccessful));
        Messenger.RemoveListener(gameObject, "TechLoaded", new Callback(OnTechLoaded));
    }

    private void Start() 
    {
        if (null != m_TechPanel && null != m_TechPanel.m_TechProgressionPrefab)
        {
            // Without a panel or progression prefab the requirement stays 0, so any loaded user
            // can use the slot.
            m_RequiredLevel = m_TechPanel.m_TechProgressionPrefab.GetLevelRequirementForSlot(m_SlotIndex);
        }

        bool userLoaded = false;
        // The answer comes back through the ref. It stays false if no listener replies, and the
        // status then waits for the user-info events.
        Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);

        if (userLoaded) 
        {
            RefreshStatus();
        }

        // Mouse state related
        m_ThisButton = GetComponent<UIButton>();

        if (null != m_ThisButton)
        {
            // Tech icons register this same delegate, so hovering the icon counts as hovering the
            // slot.
            m_ThisButton.AddInputDelegate(OnInputDelegate);
        }

        m_ThisCollider = GetComponent<Collider>();
    }

    private void FixedUpdate()
    {
        if (m_MouseIsOver)
        {
            CheckIfMouseExited();
        }
    }

    private void LateUpdate()
    {
        if (m_ControlsAreDirty)
        {
            // The flag is cleared before rebuilding, so anything that flags it again is handled
            // next frame.
            m_ControlsAreDirty = false;

            if (m_MouseIsOver)
            {
                CheckIfMouseExited();
            }

            RefreshControls();
        }

        // Runs every frame and sets NORMAL or OVER from a raycast, independent of m_MouseIsOver.
        CheckIfMouseOver();
    }

    private void OnLoadUserInfo()
    {
        RefreshStatus();
    }

    /// <summary>
    /// Determines if the user can access this tech.
    /// If the user can access the tech and has a current tech, make sure it matches their active tech.
    /// If no tech, then create.
    /// If the user cannot access the tech, then unregister the control and create the lock control.
    /// </summary>
    public void RefreshStatus()
    {
        {           // Track status changes

            bool playerHasLevel = false;

            // find which level the user is at and whether we can use this
            QuavaVoAPIModels.UserRecord userRecord = null;
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);

            if (null != userRecord)
            {
                // With no user record, playerHasLevel stays false and the slot is treated as
                // locked.
                playerHasLevel = userRecord.Lvl >= m_RequiredLevel;
            }

            // Controls are flagged only on a change, so repeated refreshes at the same level do
            // not rebuild icons.
            if (playerHasLevel != m_CanUse)
            {
                m_CanUse = playerHasLevel;
                m_ControlsAreDirty = true;
            }
        }
    }

    public void RefreshControls()
    {
        bool childrenWereChanged = false;

        if (m_CanUse)
        {
            // Clear up the locked state
            childrenWereChanged |= DestroyLockIcon();

            if (m_SocketedTech != m_CurrentTech)
            {
                childrenWereChanged |= DestroyTechIcon();
                // If creation fails, m_CurrentTech stays 0 (DestroyTechIcon resets it). The next
                // TechLoaded then flags the slot dirty and retries.
                childrenWereChanged |= CreateTechIcon();
            }
        }
        else
        {
            // Clear up tech
            childrenWereChanged |= DestroyTechIcon();
            // Clear up locked state
            childrenWereChanged |= CreateLockIcon();
        }

        if (childrenWereChanged)
        {
            sm_RequiresScanChildren = true;
            // A zero-delay Invoke defers the scan until every slot has rebuilt its children this
            // frame.
            Invoke("CheckScanChildren", 0);
        }
    }

    void CheckScanChildren()
    {
        if (sm_RequiresScanChildren)
        {
            Utilities.ScanChildrenUpward(transform);
        }
        sm_RequiresScanChildren = false;
    }

    bool DestroyTechIcon()
    {
        if (null != m_TechIcon)
        {
            var panelTecButton = m_TechIcon.GetComponent<TechButton>();
            // Delegates are removed before destroying, so the icon never calls back into this
            // slot.
            panelTecButton.RemoveInputDelegate(OnInputDelegate);
            panelTecButton.RemoveDragDropDelegate(OnTechButtonDragDrop);

            DestroyObject(m_TechIcon);
            m_CurrentTech = 0;

            return true;
        }

        return false;
    }

    bool CreateTechIcon()
    {
        if (m_SocketedTech != 0 && null != m_TechPanel && null != m_TechPanel.m_TechIconList)
        {
            TechButton panelTecButton = m_TechPanel.m_TechIconList.CreateTechButton(m_SocketedTech);

            if (null != panelTecButton)
            {
                m_CurrentTech = m_SocketedTech;

                panelTecButton.m_IsStoreItem = false;          // Disable overlays and perform various display operations
                panelTecButton.AddInputDelegate(OnInputDelegate);
                panelTecButton.AddDragDropDelegate(OnTechButtonDragDrop);
                panelTecButton.dragOffset = 10f;

                m_TechIcon = panelTecButton.gameObject;
                // The icon's spawned world position is used as an offset from the slot and pushed
                // 0.01 along negative z. Example: slot at (100,50,0) and icon spawned at (2,3,0)
                // gives (102,53,-0.01).
                Vector3 currentTechButtonLocalPosition = m_TechIcon.transform.position - new Vector3(0, 0, 0.01f);
                m_TechIcon.transform.position = transform.position + currentTechButtonLocalPosition;
                m_TechIcon.transform.parent = transform;

                return true;
            }
        }
        else if ( m_DragonImage != null && m_SocketedTech !=0)
        {
            QuavaVoAPIModels.Option option = null;
            Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref m_SocketedTech, ref option);
            if (option != null)
            {
                m_DragonImage.LoadImage( option.ThumbnailUrl );
            }
            return true;
        }
        return false;
    }

    bool DestroyLockIcon()
    {
        if (null != m_LockedIcon)
        {
            DestroyObject(m_LockedIcon);
            m_LockedIcon = null;

            return true;
        }

        return false;
    }

    bool CreateLockIcon()
    {
        if (null == m_LockedIcon && null != m_TechPanel && null != m_TechPanel.m_LockedTechIcon)
        {
            m_LockedIcon = Instantiate(m_TechPanel.m_LockedTechIcon) as GameObject;

            if (null != m_LockedIcon)
            {
                // The lock prefab keeps its offset from the panel, re-based onto this slot.
                // Example: prefab at (5,5,0), panel at origin, slot at (40,0,0) gives (45,5,0).
                Vector3 currentTechButtonLocalPosition = m_LockedIcon.transform.position - m_TechPanel.transform.position;
                m_LockedIcon.transform.position = transform.position + currentTechButtonLocalPosition;
                m_LockedIcon.transform.parent = transform;

                var textCtrl = m_LockedIcon.GetComponentInChildren<SpriteText>();

                if (null != textCtrl)
                {
                    // The lock text shows the level number needed to unlock this slot.
                    Utilities.UpdateTextOnParentAndChildren(textCtrl, m_RequiredLevel.ToString());
                }

                return true;
            }
        }

        return false;
    }

    void MouseOver()
    {
        m_MouseIsOver = true;

        SendMouseOverMessage(true);
    }

    void MouseOff()
    {
        m_MouseIsOver = false;

        SendMouseOverMessage(false);
    }

    void SendMouseOverMessage(bool MouseIsOver)
    {
        PanelTechDetails.MouseOverTechParams mouseOverTechParams = new PanelTechDetails.MouseOverTechParams();

        mouseOverTechParams.Enable = MouseIsOver;
        // TechID is 0 for an empty slot. Locked is the inverse of m_CanUse.
        mouseOverTechParams.TechID = m_SocketedTech;
        mouseOverTechParams.Locked = m_CanUse == false;
        mouseOverTechParams.RequiredLevel = m_RequiredLevel;
        mouseOverTechParams.SlotIndex = m_SlotIndex;

        Messenger<PanelTechDetails.MouseOverTechParams>.BroadcastToAllListeners("MouseOverTech", ref mouseOverTechParams);
    }

    void CheckIfMouseExited()
    {
        if (null != m_ThisButton && null != m_ThisCollider)
        {
            Vector3 screenPosition = RealDUtilities.GetStereoscopicCameraMousePosition();
            Ray cast = m_ThisButton.RenderCamera.ScreenPointToRay(screenPosition);
            RaycastHit hitInfo;

            // Only this slot's collider is tested; a miss means the pointer is outside.
            if (false == m_ThisCollider.Raycast(cast, out hitInfo, Mathf.Infinity))
            {
                MouseOff();
            }
        }
    }

    void CheckIfMouseOver()
    {
        if (null != m_ThisButton && null != m_ThisCollider)
        {
            Vector3 screenPosition = RealDUtilities.GetStereoscopicCameraMousePosition();
            Ray cast = m_ThisButton.RenderCamera.ScreenPointToRay(screenPosition);
            RaycastHit hitInfo;

            if (false == m_ThisCollider.Raycast(cast, out hitInfo, Mathf.Infinity))
            {
                m_ThisButton.SetControlState(UIButton.CONTROL_STATE.NORMAL);
            }
            else
            {
                m_ThisButton.SetControlState(UIButton.CONTROL_STATE.OVER);
            }
        }
    }

    public bool IsLocked()
    {
        return m_CanUse == false;
    }

    public bool IsEmpty()
    {
        return m_CurrentTech == 0;
    }

    #endregion

    #region EZGui Input Delegates

    public void OnInputDelegate(ref POINTER_INFO ptr)
    {
        // NO_CHANGE also counts, so a pointer resting on the slot still starts the hover.
        if ((ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE) || (ptr.evt == POINTER_INFO.INPUT_EVENT.NO_CHANGE))
        {
            if (false == m_MouseIsOver)
            {
                MouseOver();
            }
        }
        else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
        {
            if (m_MouseIsOver)
            {
                // MOVE_OFF is confirmed by raycast; MouseOff is sent only if the pointer is really
                // outside the collider.
                CheckIfMouseExited();
            }
        }
    }

    /// <summary>
    /// Handles drop events for tech buttons.     
    /// The button that gets dropped off is the dragObject which is the actual one being dragged off.
    /// m_DropTarget is the button that the user is actually trying to drop it on.
    /// </summary>
    /// <param name="parms"></param>
    public void OnTechButtonDragDrop( EZDragDropParams parms )
    {
        EZDragDropEvent evt = parms.evt;

        // Only CancelDone is handled; every other drag event is ignored.
        if (evt != EZDragDropEvent.CancelDone)
        {
            return;
        }

        bool returnObjectToStart = false;

        if (null != parms.dragObj.DropTarget)
        {
            var panelTechSlot = Utilities.GetComponentInParents<PanelTechSlot>(parms.dragObj.DropTarget);

            if (null != panelTechSlot)
            {
                // Dropping on any slot, even a locked one, counts as handled, so no socket attempt
                // follows. Only an unlocked target sends the swap with (source index, target
                // index).
                returnObjectToStart = true;

                if (panelTechSlot.m_CanUse)
                {
                    Utilities.CancelDragInstant(parms.dragObj);

                    Messenger<int, int>.BroadcastToAllListeners("AttemptToSwapTech", ref m_SlotIndex, ref panelTechSlot.m_SlotIndex);
                }
            }
        }

        // if the target did not handle the drag, make the button go back to its place.
        if (!returnObjectToStart)
        {
            // Dropped outside every slot: the icon snaps back and the request is sent with 0 as
            // the first slot and this slot as the second.
            Utilities.CancelDragInstant(parms.dragObj);

            var toSlot = 0;
            Messenger<int, int>.BroadcastToAllListeners("AttemptToSocketTech", ref toSlot, ref m_SlotIndex);
        }
    }

    #endregion

    #region OnTap
    void OnTapTechSlot()
    {
        Messenger<int>.BroadcastToAllListeners("SelectedSlotToEquip", ref m_SlotIndex);
    }
    #endregion

    #region Message Handlers

    public void OnSocketTechSuccessful(ref int optionID, ref int slotIndex)
    {
        // Only the addressed slot reacts, and an unchanged id causes no rebuild.
        if (m_SlotIndex == slotIndex && m_SocketedTech != optionID)
        {
            m_SocketedTech = optionID;
            m_ControlsAreDirty = true;
        }
    }

    public void OnTechLoaded()
    {
        // Retries the icon build once a load may now include the socketed id.
        if (m_SocketedTech != m_CurrentTech)
        {
            m_ControlsAreDirty = true;
        }
    }
    #endregion
}
