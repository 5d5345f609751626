/*
 * Shows one selectable op as a lobby thumbnail: its name, description, cooldown, duration, level
 * requirement, image and which loadout slot holds it. Data comes in through Messenger broadcasts
 * and listeners: perk info for opIndex, the current user record, lobby entry, the launch countdown
 * and the local player's selection. Each handler only updates state flags and sets
 * controlsAreDirty, and LateUpdate redraws once through RefreshControls. Clicking writes the op
 * into the static currentSlot, broadcasts it and saves it to GlobalSettings. Hover is tracked by
 * raycasting the mouse against buttonMain's collider.
 */
using QuavaVo.Localization;
using UnityEngine;

public class PanelOpsThumbnailBackflip : PanelUtility
{
	public UIButton buttonMain;
	public UIButton buttonMiniIcon;
	public UIButton buttonMoreInfo;
	public SpriteText textOpName;
	public SpriteText textSelectedSlotNumber;
	public SpriteText textLevelRequirement;
	public SpriteText textComingSoon;
	public PackedSprite bgFrame;
	public SpriteRoot selectedSlotFrame;
	public PackedSprite overlayLocked;
	public GameObject opThumbnailPrefab;
	public WebUIImage webThumbnail;

	public SpriteText textDescription;
	public SpriteText textCooldown;
	public SpriteText textDuration;

	public Color frameColorUnselected;
	public Color frameColorSelected;
	public Color frameColorHover;
	/// <summary>
	/// When true, a click fills the current slot and dismisses the enclosing panel. When false,
	/// clicks alternate between slots 0 and 1.
	/// </summary>
	public bool directSelectionMode = true;
	/// <summary>
	/// Index sent with "GetPerkInfoFromIndex" and matched against the entries of the
	/// SetOpsSelection array.
	/// </summary>
	public int opIndex = -1;

	/// <summary>
	/// Both flags let a developer account bypass the level check and the coming-soon state, through
	/// IsOwned and IsComingSoon.
	/// </summary>
	public bool devsIgnoreLevelReq = true;
	public bool devsIgnoreComingSoon = true;

	/// <summary>
	/// Static, so every thumbnail shares the slot that the next click writes to.
	/// </summary>
	static int currentSlot = 0;

	/// <summary>
	/// Handlers only set this flag, so several changes in one frame cost a single RefreshControls
	/// in LateUpdate.
	/// </summary>
	bool controlsAreDirty = true;
	/// <summary>
	/// Filled by the listener of "GetPerkInfoFromIndex"; stays null if no listener answers, and the
	/// text fields are then left unchanged.
	/// </summary>
	private PerkListUI.SPerkInfo opPrefab;

	private GameObject opThumbnail;

	/// <summary>
	/// Guards OnEnable and OnDisable so listeners are added and removed at most once per enable
	/// cycle.
	/// </summary>
	private bool objIsEnabled = false;

	public bool isComingSoon = false;
	public bool blockRollover = false;

	bool isSelected;
	bool isDev;
	/// <summary>
	/// Position of opIndex in the last selection array; it is only meaningful while isSelected is
	/// true.
	/// </summary>
	int selectionSlot;
	bool isOwned;
	bool isMouseOver;
	bool isInLobbyRoom;
	bool isLocked;

	#region Component Functions

	public override void Start()
	{
		base.Start();

		// The perk info is loaded first because RefreshStatus derives ownership from its
		// minUpgradeLevel.
		LoadOp();

		bool isUserLoaded = false;
		// Listeners set the ref value, so the false default stands if none answers. Status is read
		// now only if the user is already loaded; otherwise the user-info listeners registered in
		// OnEnable handle it later.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isUserLoaded);

		if(isUserLoaded)
		{
			RefreshStatus();
		}

		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);

		if (isInLobby)
		{
			// Replays the lobby-entry event for a thumbnail created after the player is already in
			// the lobby room.
			OnJoinedLobbyRoom(ref isInLobby);
		}

		if (buttonMain != null)
		{
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		}

		if(buttonMiniIcon != null)
		{
			buttonMiniIcon.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}

	public override void OnEnable()
	{
		if (!objIsEnabled)
		{
			objIsEnabled = true;
			base.OnEnable();
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

			Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);

			Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);

			controlsAreDirty = true;
		}
	}

	public override void OnDisable()
	{
		if (objIsEnabled)
		{
			objIsEnabled = false;
			base.OnDisable();
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);

			Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);

			Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
		}
	}

	void FixedUpdate()
	{
		if(true == isMouseOver)
		{
			// Polls each physics step while hovered, because a MOVE_OFF event may not arrive when
			// the pointer leaves quickly.
			CheckIfMouseExited();
		}
	}

	void LateUpdate()
	{
		// Redraws only when a handler has marked state as changed.
		if(false == controlsAreDirty)
		{
			return;
		}

		if(true == isMouseOver)
		{
			CheckIfMouseExited();
		}

		RefreshControls();
	}

	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		if(POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt)
		{
			// MOVE fires repeatedly, so the isMouseOver test enters hover only once, and
			// blockRollover suppresses it completely.
			if (!isMouseOver && !blockRollover)
			{
				OnMouseEnter();
			}
		}
		else if(POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt && isMouseOver)
		{
			// The pointer is checked with a raycast instead of being trusted, so hover ends only
			// when it is really off the collider.
			CheckIfMouseExited();
		}
	}

	public void OnMouseEnter()
	{
		isMouseOver = true;
	}

	public void OnMouseExit()
	{
		isMouseOver = false;
	}

	#endregion

	#region Callbacks

	private void OnJoinedLobbyRoom(ref bool entered)
	{
		isInLobbyRoom = entered;

		// Entering or leaving the lobby clears the lock and the selection; a later SetOpsSelection
		// reselects.
		isLocked = false;
		isSelected = false;

		controlsAreDirty = true;
	}

	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// Acts only while launch is imminent and only when Active differs from the lock state. For
		// example, ImminentLaunch true, Active true and isLocked false locks the thumbnail and
		// marks it dirty.
		if(false == ImminentLaunch || isLocked == Active)
		{
			return;
		}

		isLocked = Active;
		controlsAreDirty = true;
	}

	private void OnLoadUserInfo()
	{
		RefreshStatus();
	}

	private void OnSetOpsSelection(ref int[] ops, ref bool isLocalPlayer)
	{
		if(false == isLocalPlayer)
		{
			return;
		}

		bool foundSelection = false;

		// The array index is the slot. For example, ops = {3, 7} with opIndex 7 gives
		// selectionSlot 1, which is shown as "2".
		for (int index = 0; index < ops.Length; ++index)
		{
			if(ops[index] == opIndex)
			{
				foundSelection = true;

				if (!isSelected)
				{
					isSelected = true;
					controlsAreDirty = true;
				}

				if (selectionSlot != index)
				{
					selectionSlot = index;
					controlsAreDirty = true;
				}

				break;
			}
		}

		// If opIndex is not in the array, any earlier selection is cleared.
		if(false == foundSelection && true == isSelected)
		{
			isSelected = false;
			controlsAreDirty = true;
		}
	}

	private void OnOpClicked()
	{
		// The click is ignored while the lobby is locked, if the op is coming soon, if the user
		// does not own it, or outside a lobby room.
		if(isLocked == true || IsComingSoon() == true || IsOwned() == false)
		{
			return;
		}

		if(false == isInLobbyRoom)
		{
			return;
		}

		// In alternating mode, a click on slot 0 first sends -1 for slot 1, so a new pair starts
		// with an empty second slot.
		if(0 == currentSlot)
		{
			if (false == directSelectionMode)
			{
				int invalidOpIndex = -1;
				int leftSlotIndex = 1;

				Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref invalidOpIndex, ref leftSlotIndex);
			}
		}

		// In direct mode, an op already held in a different slot cannot be moved into the current
		// slot.
		if(true == directSelectionMode && isSelected && selectionSlot != currentSlot)
		{
			return;
		}

		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opIndex, ref currentSlot);

		isSelected = true;
		selectionSlot = currentSlot;

		controlsAreDirty = true;

		// The choice is stored as well as broadcast, so it survives a reload.
		GlobalSettings.SetOp(currentSlot, opIndex);
		GlobalSettings.Save();

		if(false == directSelectionMode)
		{
			// Alternates the slot 0 → 1 → 0 for the next click.
			currentSlot = (currentSlot + 1) % 2;
		}
		else
		{
			// The nearest UIPanelManager is preferred; a plain UIPanel is dismissed only if no
			// manager is found.
			UIPanelManager manager = Utilities.GetComponentInParents<UIPanelManager>(this.gameObject);
			
			if (null != manager)
			{
				manager.Dismiss(UIPanelManager.MENU_DIRECTION.NONE);
			}
			else
			{
				UIPanel panel = Utilities.GetComponentInParents<UIPanel>(this.gameObject);
				
				if (null != panel)
				{
					panel.Dismiss();
				}
			}
		}
	}

   #endregion

	/// <summary>
	/// Sets the slot that the next click on any thumbnail writes to.
	/// </summary>
	public static void SetCurrentSlot(int slotNumber)
	{
		currentSlot = slotNumber;
	}

	#region Private Methods

	public void RefreshControls()
	{
		//  Update op description with translate info
		if (null != opPrefab)
		{
			Utilities.UpdateTextOnParentAndChildren(textOpName, opPrefab.option.Name);
			Utilities.UpdateTextOnParentAndChildren(textDescription, opPrefab.option.Description);
			Utilities.UpdateTextOnParentAndChildren(textCooldown, opPrefab.cooldown.ToString());
			Utilities.UpdateTextOnParentAndChildren(textDuration, GetDuration(opPrefab));
		}
		if (null != textLevelRequirement)
		{
			// Shows the translated level label followed by minUpgradeLevel, or 0 if no perk info
			// was loaded.
			Utilities.UpdateTextOnParentAndChildren(textLevelRequirement, string.Format("{0} {1}", LocalizationManager.Translate("UImainmenuassets_Level"), GetOpLevelRequirement()));
			// Uses the isOwned and isComingSoon fields directly, not the developer overrides in
			// IsOwned and IsComingSoon.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textLevelRequirement.gameObject, isOwned || isComingSoon);
		}
		if (null != textSelectedSlotNumber)
		{
			// A selected op shows its own slot; otherwise the text shows the slot a click would
			// fill. Both are 1-based, so slot 0 displays "1".
			string selectedSlot = (((false == isSelected) ? currentSlot : selectionSlot) + 1).ToString();
			Utilities.UpdateTextOnParentAndChildren(textSelectedSlotNumber, selectedSlot);

			textSelectedSlotNumber.Hide(!isSelected || !isInLobbyRoom);
		}

		if (null != webThumbnail && null != opPrefab && !string.IsNullOrEmpty(opPrefab.option.ImageUrl))
		{
			// Called on every dirty refresh while the image URL is not empty.
			webThumbnail.LoadImage(opPrefab.option.ImageUrl);
		}

		if (null != textComingSoon)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, isComingSoon == false);
		}

		if (null != buttonMain)
		{
			buttonMain.controlIsEnabled = !isLocked;
		}

		if(null != buttonMiniIcon)
		{
			// hasMiniIconAction is fixed at false, so the mini icon is always disabled and hidden
			// here.
			bool hasMiniIconAction = false;

			buttonMiniIcon.controlIsEnabled = hasMiniIconAction;
			buttonMiniIcon.Hide(!hasMiniIconAction);
		}

		if(null != buttonMoreInfo)
		{
			buttonMoreInfo.Hide(true);
		}

		if(null != bgFrame)
		{
			Color targetColor = isSelected ? frameColorSelected : frameColorUnselected;

			if (targetColor != bgFrame.color)
			{
				bgFrame.Color = targetColor;
			}
		}

		if(null != selectedSlotFrame)
		{
			Color targetColor = isSelected ? frameColorSelected : frameColorUnselected;

			if (targetColor != selectedSlotFrame.color)
			{
				selectedSlotFrame.Color = targetColor;
			}	

			selectedSlotFrame.Hide(!isSelected || !isInLobbyRoom);
		}

		if (null != overlayLocked)
		{
			// The lock overlay shows when the lobby is locked, the op is not owned, or it is
			// coming soon, with the developer overrides applied.
			overlayLocked.Hide(!(isLocked || !IsOwned() || IsComingSoon()));
		}

		// The flag is cleared last, so a handler that runs during this refresh still leads to
		// another redraw.
		controlsAreDirty = false;
	}

	public void RefreshStatus()
	{
		bool isUserOwned = false;
		bool isUserDev = false;

		QuavaVoAPIModels.UserRecord currentUser = null;
		// If no listener supplies a user record, ownership and developer status both become false.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref currentUser);

		if (currentUser != null)
		{
			// Ownership here means the user's level reaches the op's requirement. With no perk
			// info the requirement is 0, so any loaded user owns it.
			isUserOwned = (currentUser.Lvl >= GetOpLevelRequirement());
			isUserDev = currentUser.IsDeveloper;
		}

		// The dirty flag is set only on a real change, which avoids redrawing on each user-info
		// refresh.
		if (isUserOwned != isOwned)
		{
			isOwned = isUserOwned;
			controlsAreDirty = true;
		}

		if (isUserDev != isDev)
		{
			isDev = isUserDev;
			controlsAreDirty = true;
		}
	}

	protected string GetDuration(PerkListUI.SPerkInfo op)
	{
		// A duration of zero or less is shown as the translated "Misc_NA" text.
		if(op.duration > 0.0f)
		{
			return op.duration.ToString();
		}

		return LocalizationManager.Translate("Misc_NA");
	}

	private int GetOpLevelRequirement()
	{
		if (opPrefab != null)
		{
			return opPrefab.minUpgradeLevel;
		}

		return 0;
	}

	private bool IsComingSoon()
	{
		if (true == isDev && true == devsIgnoreComingSoon)
		{
			return false;
		}

		return isComingSoon;
	}

	private bool IsOwned()
	{
		if (true == isDev && true == devsIgnoreLevelReq)
		{
			return true;
		}

		return isOwned;
	}

	private void LoadOp()
	{
		Messenger<int, PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref opIndex, ref opPrefab);
		controlsAreDirty = true;
	}

	/// <summary>
	/// Instantiates sourceImage at the parent's position shifted by adjustZ along z and parents it
	/// to the button. A PackedSprite root is first given the button's size and anchor. createdImage
	/// is null when either input is null.
	/// </summary>
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent, float adjustZ)
	{
		if (null != sourceImage && null != parent)
		{	
			Vector3 createPosition = parent.transform.position;
			createPosition.z += adjustZ;

			createdImage = Instantiate(sourceImage, createPosition, parent.transform.rotation) as GameObject;
			
			if (null != createdImage)
			{
				PackedSprite packedSprite = createdImage.GetComponent<PackedSprite>();
				
				if (null != packedSprite)
				{
					packedSprite.SetSize(parent.width, parent.height);
					packedSprite.SetAnchor(parent.anchor);
					createdImage.transform.parent = parent.transform;
				}
				else
				{
					createdImage.transform.parent = parent.transform;
				}

				// New children must be registered with the containers above, so every ancestor
				// rescans or recalculates its clipping.
				ScanChildrenUpward(transform);
			}
		}
		else
		{
			createdImage = null;
		}
	}

	/// <summary>
	/// Walks from curTrans up to the root, refreshing each panel, list item container and scroll
	/// list it passes.
	/// </summary>
	private void ScanChildrenUpward(Transform curTrans)
	{
		UIPanelBase panelScript = curTrans.GetComponent<UIPanelBase>();
		
		if (null != panelScript)
		{
			panelScript.ScanChildren();
		}
		
		UIListItemContainer containerScript = curTrans.GetComponent<UIListItemContainer>();
		
		if (null != containerScript)
		{
			containerScript.ScanChildren();
		}
		
		UIScrollList scrollListScript = curTrans.GetComponent<UIScrollList>();
		
		if (null != scrollListScript)
		{
			scrollListScript.CalcClippingRect();
		}
		
		if (null != curTrans.parent)
		{
			ScanChildrenUpward(curTrans.parent);
		}
	}

	private void CheckIfMouseExited()
	{
		if (null != buttonMain)
		{
			Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();

			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePos);

			RaycastHit hit;

			// Expects a Collider on buttonMain. Hover ends only when the mouse ray misses it.
			if (false == buttonMain.GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity))
			{
				OnMouseExit();
			}
		}
	}

	/// <summary>
	/// Uses the same raycast as CheckIfMouseExited but returns whether the mouse is over the
	/// button; false when there is no buttonMain.
	/// </summary>
	private bool ConfirmMouseEntered()
	{
		if (null != buttonMain)
		{
			Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();

			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePos);

			RaycastHit hit;

			return buttonMain.GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity);
		}

		return false;
	}

	private void ShowOrHideControlsBasedOnMouseOver()
	{
		if(null != textOpName)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textOpName.gameObject, !isMouseOver);
		}

		if(null != opThumbnail)
		{
			// Particle effects under the thumbnail play only while hovered.
			ParticleSystem[] particleSystems = opThumbnail.GetComponentsInChildren<ParticleSystem>();

			foreach(ParticleSystem particleSystem in particleSystems)
			{
				if (true == isMouseOver)
				{
					particleSystem.Play();
				}
				else
				{
					particleSystem.Stop();
				}
			}
		}

		// Selected thumbnails keep their selection colors; hover colors apply only to unselected
		// ones.
		if (null != bgFrame && false == isSelected)
		{
			Color targetColor = isMouseOver ? frameColorHover : frameColorUnselected;
			
			if (targetColor != bgFrame.color)
			{
				bgFrame.Color = targetColor;
			}
		}

		if (null != selectedSlotFrame && false == isSelected)
		{
			Color targetColor = isMouseOver ? frameColorHover : frameColorUnselected;
			
			if (targetColor != selectedSlotFrame.color)
			{
				selectedSlotFrame.Color = targetColor;
			}

			// The slot frame and number preview on hover only inside a lobby room, and never for a
			// coming-soon op.
			selectedSlotFrame.Hide(!(isMouseOver && isInLobbyRoom) || IsComingSoon());
		}

		if (null != textSelectedSlotNumber && false == isSelected)
		{
			textSelectedSlotNumber.Hide(!(isMouseOver && isInLobbyRoom) || IsComingSoon());
		}
	}

	#endregion
}
