/*
 * Drives one boost entry in a boost-selection list. It fetches its boost info by index over the
 * messenger, tracks ownership, developer status, lobby state, lock state and selection from
 * broadcast messages, and redraws its frames, overlay and cost text. Message handlers mostly just
 * update flags and set controlsAreDirty, and LateUpdate then calls RefreshControls once, so
 * several changes in one frame cause a single redraw. Hover comes from the button's input
 * delegate, is rechecked by raycast in FixedUpdate, and broadcasts the boost info on enter and
 * null on exit. The static currentSlot is shared by every thumbnail.
 */
using System;
using UnityEngine;


public class PanelBoostThumbnail : PanelUtility
{
	public bool directSelectionMode = true;
	public UIButton buttonMain;
	public UIButton buttonMiniIcon;	// will send the same OnInput message to main parent
	public UIButton buttonMoreInfo;

	public SpriteText textSelectedSlotNumber;
	public PackedSprite bgFrame;
	public SpriteRoot selectedSlotFrame;

	public GameObject boostThumbnailPrefab;
	/// <summary>
	/// Sent to "GetBoostInfoFromIndex" by LoadBoost and matched against each entry of a
	/// SetBoostsSelection array.
	/// </summary>
	public int boostIndex					= -1;

	public WebUIImage webThumbnail;

	/// <summary>
	/// When the user record marks a developer, IsOwned treats the boost as owned.
	/// </summary>
	public bool devsIgnoreLevelReq= true;
	/// <summary>
	/// When the user record marks a developer, IsComingSoon reports false.
	/// </summary>
	public bool devsIgnoreComingSoon= true;

	public GameObject m_BuyButton;
	public SpriteText m_BuyCostText;

	public SpriteText m_BoostDescriptionText;

	public Color frameColorUnselected;
	public Color frameColorSelected;
	public Color frameColorHover;

	public bool isMobile				= false;

	/// <summary>
	/// Static, so one value is shared by all thumbnails. Joining a lobby resets it to 0, and in
	/// non-direct mode each click moves it between 0 and 1.
	/// </summary>
	private static int currentSlot		= 0;

	/// <summary>
	/// Filled by whichever listener answers LoadBoost. RefreshStatus reads its optionID and
	/// RefreshControls its thumbnail URL.
	/// </summary>
	private BoostListUI.SBoostInfo boostPrefab;
	private GameObject boostThumbnail;
	/// <summary>
	/// Keeps OnEnable and OnDisable from registering or removing the listeners twice.
	/// </summary>
	private bool objIsEnabled			= false;
	
	public bool isComingSoon			= false;
	public bool blockRollover			= false;
	private bool isSelected				= false;
	private bool isDev					= false;
	private bool isOwned				= false;
	private bool isMouseOver			= false;
	private bool isInLobbyRoom			= false;
	private bool isLocked				= false;

	public PackedSprite overlayLocked	= null;

	/// <summary>
	/// Starts true, so the first LateUpdate draws the controls.
	/// </summary>
	private bool controlsAreDirty		= true;

	/// <summary>
	/// Stays -1 until SetPCCost is called. It is shown as text and compared with the user's balance
	/// when buying.
	/// </summary>
	private int costToBuyWithPC			= -1;

	private int m_NumOwned			= 0;
	/// <summary>
	/// Counted from the local player's SetBoostsSelection. RefreshControls subtracts it from
	/// m_NumOwned to decide the locked overlay.
	/// </summary>
	private int m_NumEquipped			= 0;

	public int numOwned
	{
		get { return m_NumOwned; }
		set { m_NumOwned = value; }
	}

	// ------------------------------------------------------------------------
	public override void Start()
	{
		base.Start();

		// Must come before RefreshStatus, which reads boostPrefab.optionID.
		LoadBoost();

		// do we already know this info?
		bool isUserLoaded = false;
		// If no listener sets the flag, status waits for the UserInfoRefreshed or
		// LoadUserInfoComplete messages.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isUserLoaded);
		if (isUserLoaded)
		{
			RefreshStatus();
		}

		// are we already in a lobby room?
		bool isInLobbyRoom = false;
		// This local shadows the field; OnJoinedLobbyRoom copies it into the field.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobbyRoom);
		if (isInLobbyRoom)
		{
			OnJoinedLobbyRoom(ref isInLobbyRoom);
		}

		if (buttonMain != null)
		{
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		}

		if (buttonMiniIcon != null)
		{
			// Both buttons share one delegate, so hovering either drives the same state.
			buttonMiniIcon.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}

	// ------------------------------------------------------------------------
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
			Messenger<int[], bool>.AddListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
			Messenger<int>.AddListener(gameObject, "AutoSelectedBoost", OnAutoSelectedBoost);
			controlsAreDirty = true;
		}
	}

	// ------------------------------------------------------------------------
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
			Messenger<int[], bool>.RemoveListener(gameObject, MsgKeys.SetBoostsSelection, OnSetBoostsSelection);
			Messenger<int>.RemoveListener(gameObject, "AutoSelectedBoost", OnAutoSelectedBoost);
		}
	}

	// ------------------------------------------------------------------------
	void FixedUpdate()
	{
		// Polls the raycast because a MOVE_OFF event may never come. This runs only while
		// hovering.
		if (isMouseOver)
		{
			CheckIfMouseExited();
		}
	}

	// ------------------------------------------------------------------------
	void LateUpdate()
	{
		if (controlsAreDirty)
		{
			// just in case fixed update didn't detect as user clicked and changed this thing
			if (isMouseOver)
			{
				CheckIfMouseExited();
			}

			RefreshControls();
		}
	}

	// ------------------------------------------------------------------------
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr)
	{
		if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE)
		{
			// Enters hover only once per hover, and not at all while blockRollover is set.
			if (!isMouseOver && !blockRollover)
			{
				OnMouseEnter();
			}
		}
		else if (ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF)
		{
			if (isMouseOver)
			{
				// MOVE_OFF is only accepted if the raycast confirms that the pointer really left
				// the main button's collider.
				CheckIfMouseExited();
			}
		}
	}

	// ------------------------------------------------------------------------
	public void OnMouseEnter()
	{
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();

		// Listeners get this boost's info; OnMouseExit sends null instead.
		Messenger<BoostListUI.SBoostInfo>.BroadcastToAllListeners("MouseOverBoost", ref boostPrefab);
	}

	// ------------------------------------------------------------------------
	public void OnMouseExit()
	{
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();

		BoostListUI.SBoostInfo nothingPrefab = null;
		Messenger<BoostListUI.SBoostInfo>.BroadcastToAllListeners("MouseOverBoost", ref nothingPrefab);
	}

	// ------------------------------------------------------------------------
	private void OnJoinedLobbyRoom(ref bool entered)
	{
		// Entering or leaving a room clears slot, lock, selection and equipped count, so the next
		// redraw starts from a clean state.
		currentSlot = 0;
		isInLobbyRoom = entered;

		isLocked = false;
		isSelected = false;

		controlsAreDirty = true;

		m_NumEquipped = 0;
	}

	// ------------------------------------------------------------------------
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		// Reacts only when launch is imminent, and only on a change. For example, Active true with
		// isLocked false locks the thumbnail and disables the main button.
		if (ImminentLaunch && isLocked != Active)
		{
			isLocked = Active;
			controlsAreDirty = true;
		}
	}

	// ------------------------------------------------------------------------
	private void OnLoadUserInfo()
	{
		RefreshStatus();
	}

	// ------------------------------------------------------------------------
	private void OnSetBoostsSelection(ref int[] boosts, ref bool isLocalPlayer)
	{
		// Only the local player's own selection changes this thumbnail.
		if (!isLocalPlayer)
		{
			return;
		}

		m_NumEquipped = 0;

		bool equipped = false;
		// Duplicates count: with boosts {3,3,5} and boostIndex 3, m_NumEquipped becomes 2 and the
		// thumbnail is selected.
		for (int i=0;i<boosts.Length;++i)
		{
			if (boosts[i] == boostIndex)
			{
				equipped = true;
				m_NumEquipped++;
				if (!isSelected)
				{
					// we're not selected, but someone is telling us that we are
					isSelected = true;
					controlsAreDirty = true;
				}
			}
		}

		// Deselects when the array no longer holds this boost.
		if (!equipped && isSelected)
		{
			isSelected = false;
			controlsAreDirty = true;
		}
	}

	// ------------------------------------------------------------------------
	private void OnAutoSelectedBoost(ref int autoBoostIndex)
	{
		if (autoBoostIndex == boostIndex)
		{
			// Puts this boost into whichever slot is current, as a click would, but without the
			// click checks.
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref boostIndex, ref currentSlot);
			controlsAreDirty = true;
		}
	}

	// ------------------------------------------------------------------------
	private void OnBoostClicked()
	{
		// Overwrites the lobby flag with the pre-room query before the checks below.
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);

		// Clicks are ignored while locked, coming soon, not owned or outside the room.
		if (isLocked || IsComingSoon() || !IsOwned() || !isInLobbyRoom)
		{
			return;
		}

		if (currentSlot == 0 && !directSelectionMode)
		{
			int boostIgnoreCase = -1;
			int slotIgnoredCase = 1;
			// In two-slot mode, a click on slot 0 first sends boost -1 for slot 1, then fills slot
			// 0 below.
			Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref boostIgnoreCase, ref slotIgnoredCase);
		}

		Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserBoostType, ref boostIndex, ref currentSlot);
		controlsAreDirty = true;
		if (!directSelectionMode)
		{
			// Alternates the slot: 0 becomes 1, 1 becomes 0.
			currentSlot = (currentSlot+1)%2;
		}
		else
		{
			// In direct mode a pick closes the menu. A UIPanelManager parent dismisses forwards;
			// otherwise the nearest UIPanel parent is dismissed.
			UIPanelManager uiManager = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
			if (uiManager != null)
			{
				uiManager.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
			}
			else
			{
				UIPanel uiPanel = Utilities.GetComponentInParents<UIPanel>(gameObject);
				if (uiPanel != null)
				{
					uiPanel.Dismiss();
				}
			}
		}
	}

	// ------------------------------------------------------------------------
	public void SetPCCost(int cost)
	{
		costToBuyWithPC = cost;
	}

	// ------------------------------------------------------------------------
	public static void SetCurrentSlot(int slotNumber)
	{
		// Changes the slot for every thumbnail, since the field is static.
		currentSlot = slotNumber;
	}

	// ------------------------------------------------------------------------
	public void RefreshControls()
	{
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);

		// Reloads the web image on every redraw that has a URL.
		if (webThumbnail != null && !string.IsNullOrEmpty(boostPrefab.option.ThumbnailUrl))
		{
			webThumbnail.LoadImage(boostPrefab.option.ThumbnailUrl);
		}

		if (buttonMain != null)
		{
			buttonMain.controlIsEnabled = !isLocked;
		}

		if (buttonMiniIcon != null)
		{
			bool enableMiniIcon = false;
			// The mini icon is always disabled and hidden here, though its input still reaches the
			// shared delegate.
			buttonMiniIcon.controlIsEnabled = enableMiniIcon;
			buttonMiniIcon.Hide(!enableMiniIcon);
		}

		if (buttonMoreInfo != null)
		{
			buttonMoreInfo.Hide(true);
		}

		if (bgFrame != null)
		{
			Color targetColor = (isSelected) ? frameColorSelected : frameColorUnselected;
            if (targetColor != bgFrame.color)
			{
                bgFrame.Color = targetColor;
			}
		}

		if (selectedSlotFrame != null)
		{
			Color targetColor = (isSelected) ? frameColorSelected : frameColorUnselected;
			if (targetColor != selectedSlotFrame.color)
			{
                selectedSlotFrame.Color = targetColor;
			}

			// The slot frame shows only when selected and in the pre-room.
			bool hideFrame = (!isSelected || !isInLobbyRoom);
			selectedSlotFrame.Hide(hideFrame);
		}

		// This sets bgFrame again to the hover or unselected colour, replacing the selected colour
		// set above.
		ShowOrHideControlsBasedOnMouseOver();

		if (overlayLocked != null)
		{
			// Example: 3 owned and 1 equipped gives 2, so the overlay hides and the button is
			// enabled. This overrides the lock-based enable above.
			int numAvailable = m_NumOwned-m_NumEquipped;
			overlayLocked.Hide(numAvailable > 0);
			if (buttonMain != null)
			{
				buttonMain.controlIsEnabled = (numAvailable > 0);
			}
		}
		
		if (m_BuyCostText != null)
		{
			m_BuyCostText.Text = costToBuyWithPC.ToString();
		}

		// Cleared last, so nothing is redrawn again until a handler marks the controls dirty.
		controlsAreDirty = false;
	}

	// ------------------------------------------------------------------------
	public void RefreshStatus()
	{
		bool owned = false;
		bool dev = false;
		QuavaVoAPIModels.UserRecord userRecord = null;
		// Without a user record, ownership and developer status both fall back to false. Ownership
		// means an option count above 0 for the boost's optionID.
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);
		if (userRecord != null)
		{
			owned = EndGamesAPIUtilities.GetOptionCount(boostPrefab.optionID) > 0;
			dev = userRecord.IsDeveloper;
		}

		// Marks the controls dirty only when a value actually changes.
		if (owned != isOwned)
		{
			isOwned = owned;
			controlsAreDirty = true;
		}

		if (dev != isDev)
		{
			isDev = dev;
			controlsAreDirty = true;
		}
	}

	// ------------------------------------------------------------------------
	private bool IsComingSoon()
	{
		if (isDev && devsIgnoreComingSoon)
		{
			return false;
		}

		return isComingSoon;
	}

	// ------------------------------------------------------------------------
	private bool IsOwned()
	{
		if (isDev && devsIgnoreLevelReq)
		{
			return true;
		}

		return isOwned;
	}

	// ------------------------------------------------------------------------
	private void LoadBoost()
	{
		// Listeners fill boostPrefab through the ref argument.
		Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boostPrefab);
		controlsAreDirty = true;
	}
	
	// ------------------------------------------------------------------------
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent, float adjustZ)
	{
		// Copies sourceImage at the parent's position, shifted by adjustZ in z, and makes it the
		// parent's child. A PackedSprite also takes the parent's size and anchor. Missing input
		// yields null.
		if (sourceImage != null && parent != null)
		{
			Vector3 newPos = parent.transform.position;
			newPos.z += adjustZ;
			
			createdImage = Instantiate(sourceImage, newPos, parent.transform.rotation) as GameObject;
			
			if (createdImage != null)
			{
				PackedSprite image = createdImage.GetComponent<PackedSprite>();
				if (image != null)
				{
					image.SetSize(parent.width, parent.height);
					image.SetAnchor(parent.anchor);
					createdImage.transform.parent = parent.transform;
				}
				else
				{
					createdImage.transform.parent = parent.transform;                                            
				}
				
				// Starts from this thumbnail's own transform and walks up to the root.
				ScanChildrenUpward(transform);
			}
		}
		else
		{
			createdImage = null;
		}
	}
	
	// ------------------------------------------------------------------------
	private void ScanChildrenUpward(Transform curTrans)
	{
		// Each ancestor panel and list container rescans its children, and each scroll list
		// recomputes its clipping, so a newly added child is picked up.
		UIPanelBase panel = curTrans.GetComponent<UIPanelBase>();
		if (panel != null)
			panel.ScanChildren();

		UIListItemContainer listItem = curTrans.GetComponent<UIListItemContainer>();
		if (listItem != null)
			listItem.ScanChildren();

		UIScrollList scrollList = curTrans.GetComponent<UIScrollList>();
		if (scrollList != null)
			scrollList.CalcClippingRect();

		if (curTrans.parent != null)
			ScanChildrenUpward(curTrans.parent);
	}

	// ------------------------------------------------------------------------
	private void CheckIfMouseExited()
	{
		if (buttonMain != null)
		{
			// Raycasts from the stereoscopic camera's mouse position against the main button's
			// collider. A miss counts as the mouse leaving.
			Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray mouseRay = buttonMain.RenderCamera.ScreenPointToRay(mousePos);
			RaycastHit rayHit;
			bool buttonHit = buttonMain.GetComponent<Collider>().Raycast(mouseRay, out rayHit, Mathf.Infinity);
			if (!buttonHit)
			{
				OnMouseExit();
			}
		}
	}

	// ------------------------------------------------------------------------
	private bool ConfirmMouseEntered()
	{
		if (buttonMain != null)
		{
			Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray mouseRay = buttonMain.RenderCamera.ScreenPointToRay(mousePos);
			RaycastHit rayHit;
			// Same raycast as CheckIfMouseExited, but it returns the hit instead of acting on it.
			return buttonMain.GetComponent<Collider>().Raycast(mouseRay, out rayHit, Mathf.Infinity);
		}

		return false;
	}

	// ------------------------------------------------------------------------
	private void ShowOrHideControlsBasedOnMouseOver()
	{
		if (boostThumbnail != null)
		{
			// The thumbnail's particles play while hovered and stop otherwise.
			ParticleSystem[] boostParticles = boostThumbnail.GetComponentsInChildren<ParticleSystem>();
			foreach (ParticleSystem ps in boostParticles)
			{
				if (isMouseOver)
				{
					ps.Play();
				}
				else
				{
					ps.Stop();
				}
			}
		}

		if (bgFrame != null)
		{
			Color targetColor = (isMouseOver) ? frameColorHover : frameColorUnselected;
            if (targetColor != bgFrame.color)
			{
                bgFrame.Color = targetColor;
			}
		}

		if (m_BuyCostText != null)
		{
			// Refreshed here too, so hover changes also update the cost text.
			m_BuyCostText.Text = costToBuyWithPC.ToString();
		}
	}

	// ------------------------------------------------------------------------
	private void OnBuyButtonPressed()
	{
		BoostListUI.SBoostInfo boostInfo = null;
		// Fetches the boost info again rather than using boostPrefab, and stops if none comes
		// back.
		Messenger<int, BoostListUI.SBoostInfo>.BroadcastToAllListeners("GetBoostInfoFromIndex", ref boostIndex, ref boostInfo);

		if (boostInfo == null)
		{
			return;
		}

		QuavaVoAPIModels.UserRecord userRecord = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref userRecord);
		if (userRecord != null)
		{
			// The balance is cast to int before comparing. For example, a balance of 40 against a
			// cost of 50 shows the message box; otherwise a PC-currency purchase dialog opens for
			// the optionID.
			if ((int)userRecord.PcBalance < costToBuyWithPC)
			{
				MonoBehaviour monoBehaviour = this;
				String titleEmpty = String.Empty;
				String captionEmpty = String.Empty;
				String boxType = "MessageBox_YesNo";
				String message = LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks");
				String okText = LocalizationManager.Translate("UImainmenuassets_OK");
				Messenger<string, MonoBehaviour, string, string, string, string>.
					BroadcastToAllListeners ("MessageBoxCustom",
					ref boxType,
					ref monoBehaviour,
					ref titleEmpty,
					ref captionEmpty,
					ref message,
					ref okText);
			}
			else
			{
				int optionID = boostInfo.optionID;
				PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
				Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
			}
		}
	}
}
