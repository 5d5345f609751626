/*
 * Drives one selectable tile in a ship, weapon or avatar picker, where m_Type picks the matching
 * entry from each parallel message-key table and LoadShip resolves shipTypeIndex to an option ID,
 * name and image. Ownership, cost, sale, forge, tier-count and resting state are pulled from other
 * listeners through Messenger broadcasts. Message handlers and refresh methods mostly just update
 * fields and raise controlsAreDirty, and LateUpdate then calls RefreshControls once to push that
 * state onto sprites, buttons and overlays. Pointer input drives hover state. Outside a lobby a
 * tap opens details or a purchase prompt; inside a lobby or in preselect mode it broadcasts the
 * selection.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using ENDGames.Localization;

public class PanelShipThumbnail : MonoBehaviour
{
	/// <summary>
	/// Every c_ table is indexed by (int)m_Type, so its entries must stay in SHIP, WEAPON, AVATAR
	/// order. For example, a WEAPON tile (index 1) listens on and broadcasts c_SetLobbyType[1].
	/// </summary>
	public static string[] c_SetLobbyType = { "SetLobbyShipType", "SetLobbyWeaponType", "SetLobbyAvatarType" };
	public static string[] c_SetLobbySkin = { "SetLobbyShipSkin", "SetLobbyWeaponSkin", "SetLobbyAvatarSkin" };
	public static string[] c_SetSelection = { MsgKeys.SetShipSelection, MsgKeys.SetWeaponSelection, MsgKeys.SetAvatarSelection };
	public static string[] c_GetSelection = { MsgKeys.GetShipSelection, MsgKeys.GetWeaponSelection, MsgKeys.GetAvatarSelection };
	public static string[] c_SelectSkinByIndex = { "SelectShipSkinByIndex", "SelectWeaponSkinByIndex", "SelectAvatarSkinByIndex" };
	public static string[] c_GetIDFromIndex = { MsgKeys.GetShipIDFromIndex, MsgKeys.GetWeaponIDFromIndex, MsgKeys.GetAvatarIDFromIndex };
	public static string[] c_GetInfoFromIndex = { MsgKeys.GetShipInfoFromIndex, MsgKeys.GetWeaponInfoFromIndex, MsgKeys.GetAvatarInfoFromIndex };
	public static string[] c_GetInfoFromID = { MsgKeys.GetShipInfoFromID, MsgKeys.GetWeaponInfoFromID, MsgKeys.GetAvatarInfoFromID };
	public static string[] c_GetFreeList = { MsgKeys.GetFreeShipList, MsgKeys.GetFreeWeaponList, MsgKeys.GetFreeAvatarList };

	/// <summary>
	/// The numeric values of this enum index the c_ message tables above. Adding or reordering a
	/// member means updating every one of those arrays.
	/// </summary>
	public enum Type
	{
		SHIP,
		WEAPON,
		AVATAR,
	}
	public Type m_Type = Type.SHIP;
	

	/// <summary>
	/// Chooses which URL LoadShip passes to webThumbnail: the option's ImageUrl for IMAGE, or its
	/// ThumbnailUrl for THUMBNAIL.
	/// </summary>
	public enum ImageType
	{
		IMAGE,
		THUMBNAIL,
	}
	public ImageType m_ImageType = ImageType.IMAGE;

	/// <summary>
	/// Position of the item in its per-type list, resolved to shipID through the c_GetIDFromIndex
	/// broadcast. A value of -1 means no item is assigned, and Start and OnLoadOptionsComplete then
	/// skip LoadShip. Incoming selection and skin messages are filtered by comparing their index
	/// with this field.
	/// </summary>
	public int shipTypeIndex = -1;

	public UIButton buttonShip;
	public UIButton buttonBuyIGC;
	public UIButton buttonBuyPC;
	public UIButton buttonBuyIAP;
	public UIButton buttonMoreInfo;
	public UIButton buttonForgeGoto;
	public UIButton buttonForgeFinish;
	/// <summary>
	/// LoadShip gives each non-null entry the current shipTypeIndex and the coming-soon flag.
	/// </summary>
	public UISkinSelect[] buttonSkin;

	public SpriteText textShipName;
	public SpriteText textComingSoon;

	public PackedSprite bgFrame;
	public PackedSprite overlayDisableState;
	public SpriteText overlaySelectedByOther;
	public GameObject restingOverlay;
	public SpriteText restingTimeRemainingText;
	/// <summary>
	/// Its PcCost is written to restingPriceLabel and checked against the player's balance before
	/// an instant awaken is offered.
	/// </summary>
	public int wakeUpOptionID = 4588; // This should be the awakenEquipment option.
	public SpriteText restingPriceLabel;
	
	public GameObject iconFree;
	public PackedSprite iconSale;
	public PackedSprite iconLimited;
	public PackedSprite iconNew;
	public GameObject iconRecommended;
	public SpriteText amountOwned;
	public Vector2 offsetIcon;
	public SpriteText saleText;
	public SpriteText saleCostPcText;
	public SpriteText salePercentOffText;
	public GameObject saleRollover;
	
	public SpriteText limitedText;
	public GameObject limitedRollover;
	
	public SpriteText forgeFinishTime;
	public SpriteText forgeFinishPcCost;
	public GameObject forgeStatusComplete;
	public GameObject forgeStatusInProgress;
	public SpriteText forgeStatusPercent;
	
	public WebUIImage webThumbnail;

	/// <summary>
	/// Indexed by mastery level. SetMasteryLevel instantiates masteryFrames[level], offset by
	/// masteryFrameOffset, as a child of this tile.
	/// </summary>
	public GameObject[] masteryFrames;
	public Vector3 masteryFrameOffset;

	public float thumbnailOffset = 5.0f;
	/// <summary>
	/// When true, a pick by another player disables this tile inside a lobby and shows
	/// overlaySelectedByOther, and it stops this player's selection from succeeding. When false,
	/// several players can pick the same item.
	/// </summary>
	public bool selectionIsExclusive = false;
	/// <summary>
	/// If this is false, FixedUpdate and LateUpdate poll CheckIfMouseExited while hovering.
	/// Together with hasRolloverIfNotMobile it decides whether hover changes broadcast
	/// MouseOverShip.
	/// </summary>
	public bool hasRolloverPopup = true;
	public bool hasRolloverIfNotMobile = false;
	/// <summary>
	/// When set, a MOVE event does not start hover and OnMouseExit does nothing. Hover then ends
	/// only through the ClosedShipDetailsPanel message.
	/// </summary>
	public bool mobileTapToRollover = false;
	public bool alwaysShowName = false;
	public bool includeTierInName = false;
	/// <summary>
	/// A preselect tile goes down the selection path even outside a lobby. A successful pick also
	/// rewrites the favorite option, and GetStateSelected lets its highlight show.
	/// </summary>
	public bool isPreselect = false;
	/// <summary>
	/// When set, a click only announces this tile through ShipThumbnailClicked instead of selecting
	/// it. Snapping still selects through OnShipSelectedBySnapping.
	/// </summary>
	public bool selectForScrollList = false;

	public Color frameColorOwned;
	public Color frameColorUnselected;
	public Color frameColorSelected;
	public Color frameColorHover;

	public Color overlayColorEnabled;
	public Color overlayColorDisabled;

	public AudioSource soundOnClick_Success;
	public AudioSource soundOnClick_Failure;

	public bool isShowingRotationOffer = false;

	/// <summary>
	/// Stays null until LoadShip finds the option, and RefreshControls skips the name label while
	/// it is null. nameIsWritable is cleared by AddTierToName, so that later LoadShip calls keep
	/// the tiered name.
	/// </summary>
	private string shipName;
	private bool nameIsWritable = true;
	private GameObject shipThumbnail;
	private bool objIsEnabled = false;
	private bool started = false;
	private bool playerIsDeveloper = false;
	/// <summary>
	/// -1 means no skin has been chosen. LoadShip uses this value to choose the skin's image, and a
	/// successful selection forwards it to the lobby.
	/// </summary>
	private int selectedSkin = -1;
	private GameObject masteryFrameInstance = null;
	/// <summary>
	/// Starts at -1 so that the first SetMasteryLevel call, even with level 0, is not skipped as
	/// unchanged.
	/// </summary>
	private int curMasteryFrameLevel = -1;

	public bool isComingSoon = false;
	public bool isDeveloperAccessible = false;
	/// <summary>
	/// Option ID resolved by LoadShip, and -1 until then. The status refreshes and buy handlers
	/// ignore negative IDs, and incoming messages are matched against this value.
	/// </summary>
	private int shipID = -1;
	private bool isOwned = false;
	private bool[] isSkinOwned;
	private bool isFree = false;
	private bool isOnSale = false;
	/// <summary>
	/// DateTime.MinValue (Ticks 0) means the sale has no end date. In that case the sale countdown
	/// text stays hidden and UpdateSale is never started.
	/// </summary>
	private DateTime EndSaleDate = DateTime.MinValue;
	/// <summary>
	/// Fraction taken off the PC price; for example, 0.25 is displayed as 25%.
	/// </summary>
	private float saleAmount = 0.0f;
	private bool isMouseOver = false;
	private bool isSelectedByLocalPlayer = false;
	private bool isSelectedByOtherPlayer = false;
	private bool isRestingAdventure = false;
	private bool isInLobbyRoom = false;
	private bool isRecommended = false;
	private bool isLocked = false;
	private Transform iconLockedObj = null;
	/// <summary>
	/// Starts true so that the first LateUpdate draws the controls. Anything that changes displayed
	/// state sets this flag instead of redrawing at once.
	/// </summary>
	private bool controlsAreDirty = true;
	/// <summary>
	/// Set by SetPortraitOnlyMode. It makes Start, hover handling and user-option refreshes return
	/// early.
	/// </summary>
	private bool portraitMode = false;
	private bool canBuyWithIgc = false;
	private bool canBuyWithPc = false;
	private bool canBuyWithIap = false;
	private bool forDisplayOnly = false;
	private DateTime wakeUpFinishTime = DateTime.MaxValue;
	/// <summary>
	/// int.MaxValue serves as the "no countdown running" sentinel. UpdateRestingTime loops only
	/// while the value differs from it and puts it back when the countdown ends.
	/// </summary>
	private int secondsRemainingForWakeup = int.MaxValue;

	/// <summary>
	/// Payload that OnCombineDragon sends to the combine panel through BroadcastMessage.
	/// </summary>
	public class CombiningData
	{
		public int ShipID;
		public Type ShipType;
	};
	public UIButton m_CombineButton = null;
	/// <summary>
	/// Child option IDs that RefreshDragonControls looks up in the user's option children to count
	/// owned copies at tiers 2, 3 and 4.
	/// </summary>
	public int m_Tier2Option = -1;
	public int m_Tier3Option = -1;
	public int m_Tier4Option = -1;
	/// <summary>
	/// Owned copies per tier, tiers 1 to 4. RefreshControls sums all four for amountOwned, and any
	/// tier reaching 3 shows the combine button. A count keeps its old value when its lookup fails.
	/// </summary>
	private List<int> m_NumOwnedByTier = new List<int>() { 0, 0, 0, 0 };
	/// <summary>
	/// Switches OnShipButtonInputDelegate from move-based hover to tap-based hover toggling.
	/// </summary>
	public bool m_PressRollovers = false;

	#region Unity Methods

	/// <summary>
	/// Portrait mode skips all setup. LoadShip runs before FetchInitialStatus so that shipID is
	/// resolved before the status refreshes, which ignore negative IDs. The buy and forge buttons
	/// are wired by method name string, so renaming OnBuyIgc, OnBuyPc, OnBuyIap, OnForgeGoto or
	/// OnForgeFinish breaks them. started is set last, so that later OnEnable calls know the first
	/// fetch has happened.
	/// </summary>
	public void Start()
	{
		if (portraitMode)
			return;

		if (shipTypeIndex != -1)
			LoadShip();
        
        FetchInitialStatus();
		
		// Replaces each serialized AudioSource reference with the one
		// Utilities.GetAudioSourceInScene returns for it.
		if (null != soundOnClick_Success)
			soundOnClick_Success = Utilities.GetAudioSourceInScene(soundOnClick_Success);
		if (null != soundOnClick_Failure)
			soundOnClick_Failure = Utilities.GetAudioSourceInScene(soundOnClick_Failure);
		
		if (null != buttonShip)
			buttonShip.AddInputDelegate(OnShipButtonInputDelegate);

		if (null != buttonBuyIGC)
		{
			buttonBuyIGC.scriptWithMethodToInvoke = this;
			buttonBuyIGC.methodToInvoke = "OnBuyIgc";
		}

		if (null != buttonBuyPC)
		{
			buttonBuyPC.scriptWithMethodToInvoke = this;
			buttonBuyPC.methodToInvoke = "OnBuyPc";
		}
		
		if (null != buttonBuyIAP)
		{
			buttonBuyIAP.scriptWithMethodToInvoke = this;
			buttonBuyIAP.methodToInvoke = "OnBuyIap";
		}

		if (null != buttonForgeGoto)
		{
			buttonForgeGoto.scriptWithMethodToInvoke = this;
			buttonForgeGoto.methodToInvoke = "OnForgeGoto";
		}
		
		if (null != buttonForgeFinish)
		{
			buttonForgeFinish.scriptWithMethodToInvoke = this;
			buttonForgeFinish.methodToInvoke = "OnForgeFinish";
		}
		
		RefreshControls();
		started = true;
	}

	/// <summary>
	/// This only stores the index. The thumbnail image picks up the skin the next time LoadShip
	/// runs, and the lobby gets it on the next successful selection.
	/// </summary>
	public void SetSelectedSkin(int skinIndex)
	{
		selectedSkin = skinIndex;
	}

	/// <summary>
	/// Reloads the ID, name, image and skin buttons for the new index. The owned and cost flags
	/// keep their values until one of the status refresh methods runs.
	/// </summary>
	public void ChangeShipType(int shipIndex)
	{
		shipTypeIndex = shipIndex;
		LoadShip();
	}

	/// <summary>
	/// The icon change is applied on the next LateUpdate.
	/// </summary>
	public void SetRecommended(bool recommended)
	{
		isRecommended = recommended;
		controlsAreDirty = true;
	}

	/// <summary>
	/// objIsEnabled guards against registering the listeners twice. Every listener added here must
	/// have a matching RemoveListener in OnDisable with the same key, so that a disabled tile
	/// receives no messages.
	/// </summary>
	public void OnEnable()
	{
		if(objIsEnabled)
			return;
		
		objIsEnabled = true;
		
		Messenger<int>.AddListener(gameObject, c_SetLobbyType[(int)m_Type], OnSetLobbyShipType);
		Messenger<int,bool,bool>.AddListener(gameObject, c_SetSelection[(int)m_Type], OnSetShipSelection);
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool, bool, float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
		Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
		Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
		Messenger.AddListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
		Messenger<QuavaVoAPIModels.UserOptionUpdateList>.AddListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
		Messenger<int,int>.AddListener(gameObject, c_SelectSkinByIndex[(int)m_Type], OnSelectShipSkinByIndex);
		Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.AddListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);

		Messenger<int[]>.AddListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger<long, int, string>.AddListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
		Messenger<QuavaVoAPIModels.AwakenOptionResponse>.AddListener(gameObject, "AwakenOptionResponse", OnWakeUpResponse);
        
        // The same flag decides registration in OnDisable, so it must not change while the tile is
        // enabled.
        if (mobileTapToRollover)
		{
			Messenger<int>.AddListener(gameObject, "ClosedShipDetailsPanel", OnClosedShipDetailsPanel);
		}
        
        // The field starts at int.MaxValue, which is positive, so this starts the coroutine. The
        // coroutine returns at once unless restingTimeRemainingText is set and
        // CheckAdventureLastUsed has set wakeUpFinishTime.
        if (secondsRemainingForWakeup > 0)
        {
			StartCoroutine("UpdateRestingTime");
        }

		// Unity calls OnEnable before Start, so started is false on the first enable and Start
		// does the first fetch. On later re-enables, status is fetched again and hover visuals are
		// reapplied through Invoke.
		if (started)
		{
			if (!portraitMode)
			{
				Invoke("RefreshOnEnable", 0.0f);
			}
			Invoke("ShowOrHideControlsBasedOnMouseOver", 0.0f);
		}
	}
    
    public void OnDisable()
    {
    	// Mirrors the OnEnable guard, so a second disable removes nothing.
    	if(!objIsEnabled)
			return;
		
		objIsEnabled = false;
    	
    	Messenger<int>.RemoveListener(gameObject, c_SetLobbyType[(int)m_Type], OnSetLobbyShipType);
    	Messenger<int,bool,bool>.RemoveListener(gameObject, c_SetSelection[(int)m_Type], OnSetShipSelection);
    	Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
    	Messenger<bool, bool, float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
    	Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserOptions);
	 	Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserOptions);
	 	Messenger.RemoveListener(gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
	 	Messenger<QuavaVoAPIModels.UserOptionUpdateList>.RemoveListener(gameObject, "DrameLor:UserOptionsUpdated", OnUserOptionsUpdated);
	 	Messenger<int,int>.RemoveListener(gameObject, c_SelectSkinByIndex[(int)m_Type], OnSelectShipSkinByIndex);
	 	Messenger<int, EndGamesAPI.PurchaseResponse, string, QuavaVoAPIModels.TransactionResult>.RemoveListener(gameObject, "DrameLor:PurchaseResponse", OnMadePurchase);

		Messenger<int[]>.RemoveListener(gameObject, "SetForgeRequiresVisitList", OnSetForgeRequiresVisitList);
		Messenger<long, int, string>.RemoveListener(gameObject, "DrameLor:UpdateForgeLoadoutLocal", OnUpdateForgeLoadoutLocal);
		Messenger<QuavaVoAPIModels.AwakenOptionResponse>.RemoveListener(gameObject, "AwakenOptionResponse", OnWakeUpResponse);
	 	
	 	if (mobileTapToRollover)
		{
			Messenger<int>.RemoveListener(gameObject, "ClosedShipDetailsPanel", OnClosedShipDetailsPanel);
		}
		
		// Stopping by name matches the string-based StartCoroutine calls. A coroutine started with
		// an IEnumerator could not be stopped this way.
		StopCoroutine("UpdateRestingTime");
	}

	/// <summary>
	/// Without a rollover popup nothing else reports the pointer leaving the tile. For that reason
	/// hover exit is polled by raycast both here and in LateUpdate.
	/// </summary>
	void FixedUpdate()
	{
		if (isMouseOver && !hasRolloverPopup)
		{
			CheckIfMouseExited();
		}
	}
	
	void LateUpdate()
	{
		if (isMouseOver && !hasRolloverPopup)
		{
			CheckIfMouseExited();
		}

		// Many messages in one frame are merged into this single redraw.
		if (controlsAreDirty)
		{
			RefreshControls();
		}
	}

	#endregion

	#region Input Delegates

	/// <summary>
	/// Works in two modes. Without m_PressRollovers, MOVE starts hover (unless tap-to-rollover is
	/// on) and MOVE_OFF confirms the exit by raycast. With m_PressRollovers, a TAP starts hover,
	/// or, when already hovering, exits and re-enters so that MouseOverShip is broadcast again.
	/// DOUBLE_PRESS or RELEASE while hovering ends hover.
	/// </summary>
	public void OnShipButtonInputDelegate(ref POINTER_INFO ptr)
	{
		if (!m_PressRollovers)
		{
			if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE )
			{
				if ( isMouseOver == false && mobileTapToRollover == false )
					OnMouseEnter();
			}
			else if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE_OFF )
			{
				CheckIfMouseExited();
			}
		}
		
		if ( m_PressRollovers == false )
			return;
		
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.TAP )
		{
			if ( isMouseOver == false )
				OnMouseEnter();
			else
			{
				OnMouseExit();
				OnMouseEnter();
			}
		}
		else if ( ( ptr.evt == POINTER_INFO.INPUT_EVENT.DOUBLE_PRESS || 
				   ptr.evt == POINTER_INFO.INPUT_EVENT.RELEASE || 
				   ptr.evt == POINTER_INFO.INPUT_EVENT.TAP ) && isMouseOver )
		{
			OnMouseExit();
		}
	}
	
	/// <summary>
	/// Handles MOVE events only. It starts hover when the tile is not already hovered and ignores
	/// every other event.
	/// </summary>
	public void OnMouseEnterInputDelegate(ref POINTER_INFO ptr)
	{
		if ( ptr.evt == POINTER_INFO.INPUT_EVENT.MOVE )
		{
			if ( isMouseOver == false )
				OnMouseEnter();
		}
	}

	/// <summary>
	/// Portrait tiles never hover. Since &amp;&amp; binds tighter than ||, the broadcast happens
	/// when hasRolloverPopup is set, or when hasRolloverIfNotMobile is set on a non-mobile
	/// platform. The tile's ID is sent so that listeners can show its popup. Coming-soon tiles send
	/// nothing.
	/// </summary>
	public void OnMouseEnter()
	{
		if (portraitMode)
			return;
		
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();

		if (hasRolloverPopup || hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile())
		{
			if(!ComingSoon())
			{
				int id = GetShipID();
				Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref id, ref m_Type);
			}
		}
	}
	
	/// <summary>
	/// Uses the same broadcast condition as OnMouseEnter, but sends -1 so listeners clear their
	/// popup. In tap-to-rollover mode this returns early and hover stays on until
	/// OnClosedShipDetailsPanel.
	/// </summary>
	public void OnMouseExit()
	{
		if (portraitMode || mobileTapToRollover)
			return;
		
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();

		if (hasRolloverPopup || hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile())
		{
			if(!ComingSoon())
			{
				int id = -1;
				Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref id, ref m_Type);
			}
		}
    }

    /// <summary>
    /// Selects directly, without the scroll-list click check in OnShipSelected.
    /// </summary>
    public void OnShipSelectedBySnapping()
    {
    	ProcessShipSelection();
    }

	public void OnShipSelected()
	{
		if (selectForScrollList)
		{
			PanelShipThumbnail tempShipThumbnail = this;
			Messenger<PanelShipThumbnail>.BroadcastToAllListeners("ShipThumbnailClicked", ref tempShipThumbnail);
			return;
		}
		else
		{
			ProcessShipSelection();
		}
	}

	/// <summary>
	/// Menu mode (not in a lobby room, pre-room or preselect) opens details or a purchase prompt.
	/// Otherwise the selection is checked against adventure rules and then broadcast. If the item
	/// is usable its type and skin are sent to the lobby, and a success or failure sound plays.
	/// </summary>
	private void ProcessShipSelection()
	{
		bool isInPreRoom = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInPreRoom);
		
		if (!isInLobbyRoom && !isInPreRoom && !isPreselect)
		{
			if (!ComingSoon())
			{
				QuavaVoAPIModels.UserRecord user = null;
				Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref user);

				// If this ship is showing a rotation offer, is not for display only,
				// and the player is not a premium user, prompt the player to buy
				// this ship through the store
				if (isShowingRotationOffer && !forDisplayOnly && !user.PremiumUser)
				{
					JavaScriptCommunicator.PromptIapPurchase(GetShipID());
				}
				else
				{
					OnGetShipDetails();
				}
			}
		}
		else
		{
			// Picking the tile that is already the local selection does nothing, not even a sound.
			if (isSelectedByLocalPlayer)
				return;
			
			// Walks the required-options list. If this item's ID is found, the walk stops and
			// selection is allowed. If an entry before it has the same option Type, selection is
			// blocked. For example, with the list {A, B} and this item B, a ship A of the same
			// type blocks B. If this item's option cannot be found, selection is allowed.
			if (GlobalSettings.sAdventureRequiredOptions != null)
			{
				bool canSelectShip = true;
				int optionID = GetShipID();
				QuavaVoAPIModels.Option option;
				if (EndGamesAPIUtilities.GetOption(optionID, out option))
				{
					for (int i = 0; i < GlobalSettings.sAdventureRequiredOptions.Length; ++i)
					{
						if (GlobalSettings.sAdventureRequiredOptions[i] == optionID)
						{
							break;
						}
						QuavaVoAPIModels.Option otherOption;
						if (EndGamesAPIUtilities.GetOption(GlobalSettings.sAdventureRequiredOptions[i], out otherOption))
						{
							if (otherOption.Type == option.Type)
							{
								canSelectShip = false;
								break;
							}
						}
					}
				}
				// A blocked selection returns silently, with no SelectShip broadcast and no
				// failure sound.
				if (!canSelectShip)
				{
					return;
				}
			}

			int id = GetShipID();
			// Sent for every attempt that passes the adventure check, whether or not the item
			// turns out to be usable.
			Messenger<int, Type>.BroadcastToAllListeners("SelectShip", ref id, ref m_Type);
			// The item is usable only if it is not coming soon, is owned, free or the player is a
			// developer, and is not taken by another player under exclusive selection.
			if (!ComingSoon() && (isOwned || isFree || playerIsDeveloper)
				&& (!isSelectedByOtherPlayer || !selectionIsExclusive))
			{
				// While on an adventure map, a resting item is not applied, and no sound plays.
				if (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName)
					&& isRestingAdventure)
				{
					return;
				}

				Messenger<int>.BroadcastToAllListeners(c_SetLobbyType[(int)m_Type], ref shipTypeIndex);
				// Reads the current favorite weapon and ship IDs, replaces the one that matches
				// m_Type with this item's ID (looked up from its index), and sends both back in
				// the same weapon-then-ship order. An avatar tile sends the pair back unchanged.
				if (isPreselect)
				{
					int weaponOptionID = -1;
					int shipOptionID = -1;

					Messenger<int, int>.BroadcastToAllListeners("DrameLor:GetFavoriteOptions", ref weaponOptionID, ref shipOptionID);
					int favoriteShipID = shipOptionID;
					int favoriteWeaponID = weaponOptionID;

					if (m_Type == Type.SHIP)
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref shipTypeIndex, ref favoriteShipID);
					}
					else if (m_Type == Type.WEAPON)
					{
						Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref shipTypeIndex, ref favoriteWeaponID);
					}
					Messenger<int,int>.BroadcastToAllListeners("DrameLor:FavoriteOptionChanged", ref favoriteWeaponID, ref favoriteShipID);
				}
				if (selectedSkin != -1)
				{
					Messenger<int>.BroadcastToAllListeners(c_SetLobbySkin[(int)m_Type], ref selectedSkin);
				}
				if (null != soundOnClick_Success)
				{
					// AudioListener.volume is passed as the volume scale for the one-shot.
					soundOnClick_Success.PlayOneShot(soundOnClick_Success.clip, AudioListener.volume);
				}
			}
			else
			{
				if (null != soundOnClick_Failure)
				{
					soundOnClick_Failure.PlayOneShot(soundOnClick_Failure.clip, AudioListener.volume);
				}
			}
		}
	}

	#endregion

	#region Message Receivers

	/// <summary>
	/// Ignored inside a lobby room. There, OnSetShipSelection carries the selection along with who
	/// made it.
	/// </summary>
	private void OnSetLobbyShipType(ref int newShipIndex)
	{
		if (isInLobbyRoom)
			return;
		
		controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, newShipIndex == shipTypeIndex);
	}

	/// <summary>
	/// Messages for other indices are ignored. The selection counts as the local player's or as
	/// another player's, depending on localPlayer.
	/// </summary>
	private void OnSetShipSelection(ref int shipIndex, ref bool selected, ref bool localPlayer)
	{
		if(shipTypeIndex != shipIndex)
			return;
		
		controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, selected && localPlayer);
		controlsAreDirty |= SetValue(ref isSelectedByOtherPlayer, selected && !localPlayer);
		controlsAreDirty = true;
	}

	/// <summary>
	/// Snapshots the selected and disabled states before the flags change, then clears the
	/// selections and lock. Costs are refreshed on entry because inside a lobby the free status
	/// comes from the lobby's free list instead of the option.
	/// </summary>
	private void OnJoinedLobbyRoom(ref bool entered)
	{
		bool stateSelected = GetStateSelected();
		bool stateDisabled = GetStateDisabled();
		isInLobbyRoom = entered;
		controlsAreDirty |= SetValue(ref isSelectedByLocalPlayer, false);
		controlsAreDirty |= SetValue(ref isSelectedByOtherPlayer, false);
		controlsAreDirty |= SetValue(ref isLocked, false);

		if (isInLobbyRoom && (stateSelected != GetStateSelected() || stateDisabled != GetStateDisabled()))
		{
			controlsAreDirty = true;
		}
		if (isInLobbyRoom)
		{
			RefreshCostStatus();
		}
	}

	/// <summary>
	/// Only an imminent-launch update matters: it locks the tile while Active is true and unlocks
	/// it when Active is false. Other updates leave isLocked unchanged.
	/// </summary>
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		if (ImminentLaunch)
		{
			controlsAreDirty |= SetValue(ref isLocked, Active);
		}
	}

	/// <summary>
	/// Returns true only when the stored value actually changed. This lets callers build up
	/// dirtiness with |= without redrawing for values that did not change.
	/// </summary>
	private bool SetValue<T>(ref T variable, T val) where T : IComparable
	{
		if (variable.CompareTo(val) != 0)
		{
			variable = val;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Bound to both the user-info-refreshed and load-complete messages. Portrait tiles keep the
	/// status values cleared by SetPortraitOnlyMode.
	/// </summary>
	private void OnLoadUserOptions()
	{
		if (portraitMode)
		{
			return;
		}

		RefreshOwnedStatus();
		RefreshCostStatus();
	}

	private void OnLoadOptionsComplete()
	{
		if(shipTypeIndex != -1)
			LoadShip();
	}

	/// <summary>
	/// A null list, or null Updates, is ignored. The owned status refreshes only when an update
	/// names this tile's option ID, and the first match stops the scan.
	/// </summary>
	protected void OnUserOptionsUpdated(ref QuavaVoAPIModels.UserOptionUpdateList updatedOptions)
	{
		if (updatedOptions == null || updatedOptions.Updates == null)
		{
			return;
		}

		foreach (QuavaVoAPIModels.UserOptionUpdate update in updatedOptions.Updates)
		{
			if (update.UserOption.OptionID == shipID)
			{
				RefreshOwnedStatus();
				controlsAreDirty = true;
				break;
			}
		}
	}

	/// <summary>
	/// Behaves like the buy-button handlers below, but uses Currency.AUTO and has no negative-ID
	/// check.
	/// </summary>
	private void OnBuyShip()
	{
		int optionID = GetShipID();
		PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.AUTO;
		Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);
	}

	/// <summary>
	/// The ShipDetails menu is created before OpenWebDetails is sent, so that it can receive the
	/// option ID.
	/// </summary>
	private void OnGetShipDetails()
	{
		MainMenuManager.Menu menu = MainMenuManager.Menu.ShipDetails;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.CreateMenu, ref menu);
		
		int optionID = GetShipID();
		Messenger<int>.BroadcastToAllListeners("OpenWebDetails", ref optionID);
	}

	/// <summary>
	/// Owned status is re-read for every purchase response, whatever the option. The explicit dirty
	/// flag is only for a purchase of this option, although RefreshOwnedStatus also marks the tile
	/// dirty whenever shipID is valid.
	/// </summary>
	private void OnMadePurchase(ref int optionID, ref EndGamesAPI.PurchaseResponse response, ref string message, ref QuavaVoAPIModels.TransactionResult result)
	{
		RefreshOwnedStatus();
		if (optionID == shipID)
		{
			controlsAreDirty = true;
		}
	}

	/// <summary>
	/// Only tiles that have a forge-complete marker redraw. The list itself is fetched again in
	/// RefreshControls.
	/// </summary>
	private void OnSetForgeRequiresVisitList(ref int[] requiresVisitList)
	{
		if (null != forgeStatusComplete)
		{
			controlsAreDirty = true;
		}
	}

	private void OnUpdateForgeLoadoutLocal(ref long endAccountID, ref int weaponID, ref string loadout)
	{
		if (null != forgeStatusComplete || null != forgeStatusInProgress)
		{
			controlsAreDirty = true;
		}
	}
	
	/// <summary>
	/// The skin goes straight to the thumbnail object whenever the index matches. The lobby is told
	/// only when the skin actually changed and this tile is the local player's selection inside a
	/// lobby room.
	/// </summary>
	private void OnSelectShipSkinByIndex(ref int skinIndex, ref int shipIndex)
	{
		if (shipIndex != shipTypeIndex)
		{
			return;
		}
		if (null != shipThumbnail)
		{
			Messenger<int>.Broadcast(shipThumbnail, "SetThumbnailSkin", ref skinIndex);
		}
		if (skinIndex != selectedSkin)
		{
			selectedSkin = skinIndex;
			if (isInLobbyRoom && isSelectedByLocalPlayer)
			{
				Messenger<int>.BroadcastToAllListeners(c_SetLobbySkin[(int)m_Type], ref selectedSkin);
			}
		}
	}

	/// <summary>
	/// A successful awaken of this option clears the resting state and hides its overlay. Responses
	/// for other IDs, and failures, are ignored.
	/// </summary>
	private void OnWakeUpResponse(ref QuavaVoAPIModels.AwakenOptionResponse response)
	{
		if (response.success && response.OptionIDAwoken == shipID)
		{
			isRestingAdventure = false;
			Utilities.HideAllRecursively(restingOverlay, true);
		}
	}

	/// <summary>
	/// Repeats the OnMouseExit steps without its tap-to-rollover guard. In that mode this message
	/// is the only way hover ends.
	/// </summary>
	private void OnClosedShipDetailsPanel(ref int optionID)
	{
		if (optionID != shipID)
		{
			return;
		}
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
		if (hasRolloverPopup || hasRolloverIfNotMobile && !PlatformExtraInfo.IsMobile())
		{
			if(!ComingSoon())
			{
				int id = -1;
				Messenger<int, Type>.BroadcastToAllListeners("MouseOverShip", ref id, ref m_Type);
			}
		}
	}

	#endregion

	#region Control Updating

	/// <summary>
	/// Rebuilds every widget from the cached state fields. It makes no changes to ownership or
	/// cost; it only queries forge, tier and pack state through broadcasts. Hover visuals are
	/// applied last so that they override the base frame color, and then the dirty flag is cleared.
	/// </summary>
	public void RefreshControls()
	{
		// The lock icon child is found by name once and cached. If it is missing, the search runs
		// again on every redraw.
		if (null == iconLockedObj)
		{
			iconLockedObj = GameObjectHelpers.FindChildRecursive(transform, "Icon_Locked");
		}

		if (null != iconLockedObj)
		{
			iconLockedObj.gameObject.SetActive(GetStateDisabled());
		}

		if (null != shipName)
		{
			string displayName = shipName;
			// For example, a usable ship at highest tier 3 with includeTierInName set is shown as
			// its name plus " III".
			if (Type.SHIP == m_Type && includeTierInName
				&& (isOwned || isFree || playerIsDeveloper))
			{
				displayName += " " + Utilities.ToRoman(EndGamesAPIUtilities.GetHighestTier(shipID));
			}
			Utilities.UpdateTextOnParentAndChildren(textShipName, displayName, false);
		}

		if (null != buttonBuyIGC)
		{
			// Each buy button is hidden while the item is coming soon or when RefreshCostStatus
			// did not allow that currency.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIGC.gameObject, ComingSoon() || !canBuyWithIgc);
		}
		
		if (null != buttonBuyPC)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyPC.gameObject, ComingSoon() || !canBuyWithPc);
		}
		
		if (null != buttonBuyIAP)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(buttonBuyIAP.gameObject, ComingSoon() || !canBuyWithIap);
		}

		if (null != textComingSoon)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, !isComingSoon);	
		}
		
		if (null != buttonShip)
		{
			buttonShip.controlIsEnabled = !isLocked;
		}

		if (null != iconFree)
		{
			bool hideFree = (!isFree || ComingSoon());
			// A localized icon is hidden through its LocalizedObject instead of the generic
			// sprite-hiding helper.
			LocalizedObject localized = iconFree.GetComponent<LocalizedObject>();
			if (null != localized)
			{
				localized.Hide(hideFree);
			}
			else
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconFree.gameObject, hideFree);
			}
		}
	
		if (null != iconRecommended)
		{
			iconRecommended.SetActive(isRecommended);
		}

		if (null != iconSale || null != saleRollover)
		{
			// Sale widgets are hidden for owned items and for items not on sale. The countdown
			// text is also hidden when there is no end date, and the percent text when the
			// discount is below 0.001.
			bool hideSale = (isOwned || !isOnSale);
			if (null != iconSale)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconSale.gameObject, hideSale);
			}
			if (null != saleRollover)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleRollover, hideSale);
			}
			if (null != saleText)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(saleText.gameObject, hideSale || (EndSaleDate.Ticks == 0));
			}
			if (null != salePercentOffText)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(salePercentOffText.gameObject, hideSale || (Math.Abs(saleAmount) < 0.001f));
			}

			if (!hideSale)
			{
				// automaticly display sale count down timer
				CancelInvoke("UpdateSale");
				if (EndSaleDate.Ticks > 0)
				{
					InvokeRepeating("UpdateSale", 0.0f, 1.0f);
				}
				if (null != salePercentOffText)
				{
					salePercentOffText.Text = Mathf.RoundToInt(saleAmount * 100).ToString() + '%';
				}
			}
		}
		
		if (null != iconLimited || null != limitedRollover)
		{
			bool hideLimited = true;
			if (null != iconLimited)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconLimited.gameObject, hideLimited);
			}
			if (null != limitedRollover)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedRollover, hideLimited);
			}
			if (null != limitedText)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(limitedText.gameObject, hideLimited);
			}
		}
		
		if (null != iconNew)
		{
			bool hideNew = true;
			if (null != iconNew)
			{
				Utilities.HideParentAndChildrenButtonsSpritesAndText(iconNew.gameObject, hideNew);
			}
		}
		if (null != bgFrame)
		{
			// Selected or unselected color only. ShowOrHideControlsBasedOnMouseOver at the end may
			// replace it with the hover color when the local player has not selected this tile.
			Color color = GetStateSelected() ? frameColorSelected : frameColorUnselected;
			Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, color);
		}
		if (null != overlayDisableState)
		{
			Color color = GetStateDisabled() ? overlayColorDisabled : overlayColorEnabled;
			// The color is written only when it differs from the current one.
			if (color != overlayDisableState.color)
			{
				overlayDisableState.Color = color;
			}
		}

		if (null != overlaySelectedByOther)
		{
			// The overlay is shown only when another player holds this item and selection is
			// exclusive.
			overlaySelectedByOther.Hide(!isSelectedByOtherPlayer || !selectionIsExclusive);
		}

		if (null != buttonForgeFinish)
		{
			Utilities.HideAllRecursively(buttonForgeFinish.gameObject, true);
		}

		// Tier counts are updated before the amountOwned block below reads m_NumOwnedByTier.
		// Avatar tiles keep whatever counts they already have.
		if (Type.SHIP == m_Type)
		{
			RefreshDragonControls();
		}
		else if (Type.WEAPON == m_Type)
		{
			RefreshWeaponControls();
		}
		if ((null != forgeStatusComplete || null != forgeStatusInProgress)
			|| null != forgeStatusPercent)
		{
			int weaponID = GetShipID();
			bool readyToForge = false;
			bool inProgress = false;

			// A weapon is ready to forge only if it is not the forge's active weapon and it
			// appears in the requires-visit list.
			if (ForgeManager.ActiveWeaponID != weaponID)
			{
				int[] requiresVisitList = null;
				Messenger<int[]>.BroadcastToAllListeners("GetForgeRequiresVisitList", ref requiresVisitList);
				if (requiresVisitList != null)
				{
					for (int i = 0; i < requiresVisitList.Length; ++i)
					{
						if (requiresVisitList[i] == weaponID)
						{
							readyToForge = true;
							break;
						}
					}
				}
			}
			

			long endAccountID = -1;
			string loadoutData = string.Empty;
			Messenger<long, int, string>.BroadcastToAllListeners("DrameLor:GetUserForgeLoadout", ref endAccountID, ref weaponID, ref loadoutData);

			ForgeLoadout loadout = new ForgeLoadout(loadoutData);
			int itemCount = 0;
			foreach (string entry in loadout.Entries.Values)
			{
				if (!string.IsNullOrEmpty(entry))
				{
					++itemCount;
				}
			}
			// Any non-empty loadout entry means forging is in progress. amountRemaining counts the
			// empty entries. For example, 8 entries with 2 filled give 6 remaining; with a
			// definition total of 12, the result is 50, shown as 50%.
			inProgress = (itemCount > 0);
			int amountRemaining = loadout.Entries.Count - itemCount;

			float percentComplete = 0;
			ForgeDefinition forgeDefinition = null;
			Messenger<ForgeDefinition>.BroadcastToAllListeners("GetForgeDefinition", ref forgeDefinition);

			if (forgeDefinition != null)
			{
				// The calculation is done 100 times the total to avoid rounding to 0 by an integer division.
				// The result is then divided 100 to get the actual value.
				percentComplete = (amountRemaining * 100f) / forgeDefinition.GetTotalDefinitionCount();
				// Since this will floor the value, ensure that a result between 0 and 1 100 will result in 1
				if (percentComplete > 0 && percentComplete < 1)
				{ 
					percentComplete = 1.0f;
				}
			}

			if (null != forgeStatusComplete)
			{
				// A ready-to-forge state takes precedence, hiding the in-progress marker.
				Utilities.HideAllRecursively(forgeStatusComplete, !readyToForge);
			}
			if (null != forgeStatusInProgress)
			{
				Utilities.HideAllRecursively(forgeStatusInProgress, !inProgress || readyToForge);
			}
			if (null != forgeStatusPercent)
			{
				forgeStatusPercent.Text = LocalizationManager.Translate("UImainmenuassets_percentForged", null, Mathf.FloorToInt(percentComplete).ToString());
			}
		}

		// Sums all four tiers. When the pack state is not DEFAULT, a nonzero count's visibility is
		// left untouched.
		if (null != amountOwned)
		{
			if (isOwned)
			{
				int total = 0;

				for (int i = 0; i < m_NumOwnedByTier.Count; i++)
				{
					total += m_NumOwnedByTier[i];
				}
				amountOwned.Text = total.ToString();

				RandomPackReveal.RandomPackState packState = RandomPackReveal.RandomPackState.DEFAULT;
				Messenger<RandomPackReveal.RandomPackState>.BroadcastToAllListeners("GetRandomPackState", ref packState);

				if (packState == RandomPackReveal.RandomPackState.DEFAULT)
				{
					Utilities.HideAllRecursively(amountOwned.gameObject, total <= 0);
				}
			}
			else
			{
				Utilities.HideAllRecursively(amountOwned.gameObject, true);
			}
		}

		ShowOrHideControlsBasedOnMouseOver();

		controlsAreDirty = false;
	}

	/// <summary>
	/// Tier 1 count comes from UserValues.Count, and tiers 2 to 4 from children keyed by
	/// m_Tier2Option through m_Tier4Option. The combine button is hidden first and shown as soon as
	/// any tier holds at least 3 copies; for example, counts {1, 3, 0, 0} show it. If there are no
	/// user values, the previous counts stay.
	/// </summary>
	void RefreshDragonControls()
	{
		int optiodID = GetShipID();
		QuavaVoAPIModels.Option option = null;
		Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optiodID, ref option);

		if (null != m_CombineButton)
		{
			Utilities.HideAllRecursively(m_CombineButton.gameObject, true);
		}

		if (option != null && option.UserValues != null)
		{
			m_NumOwnedByTier[0] = option.UserValues.Count;
			
			QuavaVoAPIModels.UserOption tierOption = null;
			if (option.UserValues != null && option.UserValues.Children != null
				&& option.UserValues.Children.TryGetValue(m_Tier2Option, out tierOption))
			{
				m_NumOwnedByTier[1] = tierOption.Count;
			}
			
			tierOption = null;
			if (option.UserValues != null && option.UserValues.Children != null
				&& option.UserValues.Children.TryGetValue(m_Tier3Option, out tierOption))
			{
				m_NumOwnedByTier[2] = tierOption.Count;
			}

			tierOption = null;
			if (option.UserValues != null && option.UserValues.Children != null
				&& option.UserValues.Children.TryGetValue(m_Tier4Option, out tierOption))
			{
				m_NumOwnedByTier[3] = tierOption.Count;
			}
		}

		for (int i = 0; i < m_NumOwnedByTier.Count; i++)
		{
			if (null != m_CombineButton && m_NumOwnedByTier[i] >= 3)
			{
				Utilities.HideAllRecursively(m_CombineButton.gameObject, false);
				return;
			}
		}
	}

	/// <summary>
	/// Weapons track only the first tier. The combine button appears at 3 or more copies.
	/// </summary>
	void RefreshWeaponControls()
	{
		if (null != m_CombineButton)
		{
			Utilities.HideAllRecursively(m_CombineButton.gameObject, true);
		}

		int optionID = GetShipID();
		QuavaVoAPIModels.UserOption userOption = null;
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref optionID, ref userOption);

		if (null != userOption)
		{
			m_NumOwnedByTier[0] = userOption.Count;

			if (null != m_CombineButton && userOption.Count >= 3)
			{
				Utilities.HideAllRecursively(m_CombineButton.gameObject, false);
			}
		}
	}

	/// <summary>
	/// A local selection highlights the frame only inside a lobby room or on a preselect tile.
	/// </summary>
	private bool GetStateSelected()
	{
		return isSelectedByLocalPlayer && (isInLobbyRoom || isPreselect);
	}

	/// <summary>
	/// Only inside a lobby room: the tile is disabled when another player holds it under exclusive
	/// selection, or when it is neither owned nor free. Developer access reaches this through
	/// isOwned.
	/// </summary>
	private bool GetStateDisabled()
	{
		return isInLobbyRoom && ((selectionIsExclusive && isSelectedByOtherPlayer) || !(isOwned || isFree));
	}

	/// <summary>
	/// Runs once a second while a sale with an end date is shown, comparing EndSaleDate with
	/// UtcNow. More than a day left shows whole days, so 3.2 days shows "3 days" and 1.4 shows "1
	/// day". Under a day shows hh:mm:ss. Once the sale has passed, the timer stops, the item is no
	/// longer on sale, and a forced refresh is broadcast.
	/// </summary>
	private void UpdateSale()
	{
		TimeSpan delta = new TimeSpan(EndSaleDate.Ticks - DateTime.UtcNow.Ticks);
		
		if (delta.TotalDays > 1)
		{
			string t = "days";
	        if (delta.TotalDays < 2)
	        {
	            t = "day";
	        }
			if (null != saleText)
			{
				// "N0" displays a number by the thousands with commas in between 999,888 instead of 999888
				// in reference to the number formatting patterns http://msdn.microsoft.com/en-us/library/0c899ak8(v=vs.110).aspx
				saleText.Text = delta.TotalDays.ToString("N0") + " " + t;
			}
		}
        else if (delta.TotalDays >= 0)
        {
			if (null != saleText)
			{
				saleText.Text = delta.Hours.ToString("d2") + ":" + delta.Minutes.ToString("d2") + ":" + delta.Seconds.ToString("d2");
			}
		}
		else
		{
			CancelInvoke("UpdateSale");
			controlsAreDirty = true;
			isOnSale = false;
			bool forceRefresh = true;
			Messenger<bool>.BroadcastToAllListeners("DrameLor:Refresh", ref forceRefresh);
		}
	}

	public void RefreshOwnedStatus()
	{
		bool isItemOwned = false;
		int optionID = GetShipID();
		// Ownership and mastery are queried only for a resolved ID. The developer override below
		// still applies without one.
		if (0 <= optionID)
		{
			controlsAreDirty = true;

			if (Type.SHIP == m_Type)
			{
				// A ship counts as owned if it has any tier. Other types need an unlocked user
				// option with a count above zero.
				isItemOwned = EndGamesAPIUtilities.HasAnyTier(optionID);
			}
			else
			{
				QuavaVoAPIModels.UserOption userOption = null;
				Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref optionID, ref userOption);
				isItemOwned = (null != userOption) && userOption.Unlocked;
				isItemOwned &= (null != userOption && userOption.Count > 0);
			}

			if (isItemOwned)
			{
				// frameColorUnselected is overwritten, so the owned color stays as the unselected
				// frame color from then on, even if ownership is lost.
				frameColorUnselected = frameColorOwned;
			}

			SetMasteryLevel(EndGamesAPIUtilities.GetMasteryLevel(optionID));
		}

		// Developer status is re-read here, and developer-accessible items count as owned for
		// developers.
		playerIsDeveloper = GlobalSettings.IsDev;
		if (playerIsDeveloper && isDeveloperAccessible)
		{
			isItemOwned = true;
		}

		if(isItemOwned != isOwned)
		{
			isOwned = isItemOwned;
			controlsAreDirty = true;
		}
	}

	/// <summary>
	/// Computes cost and sale state into locals and copies each value into its field only when it
	/// changed, marking the tile dirty on each change. Inside a lobby room the free flag comes from
	/// the lobby's free set; elsewhere it comes from the option's AutoSet.
	/// </summary>
	public void RefreshCostStatus()
	{
		bool isItemFree = false;
		bool isItemOnSale = false;
		float itemSaleAmount = 0.0f;
		DateTime itemSaleEndDate = DateTime.MinValue;

		int optionID = GetShipID();
		if (0 <= optionID)
		{
			QuavaVoAPIModels.Option option = null;

			if (isInLobbyRoom)
			{
				HashSet<int> freeSet = null;
				Messenger<HashSet<int>>.BroadcastToAllListeners(c_GetFreeList[(int)m_Type], ref freeSet);
				if (null != freeSet)
				{
					isItemFree = freeSet.Contains(optionID);
				}
			}
			else
			{
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
				if (null != option)
				{
					isItemFree = option.AutoSet;
				}
			}

			// With no adventure map set, the resting overlay is hidden.
			if (string.IsNullOrEmpty(GlobalSettings.sAdventureMapName)
				&& restingOverlay != null)
			{
				Utilities.HideAllRecursively(restingOverlay, true);
			}

			// Inside a lobby the option has not been fetched yet, so it is fetched here for
			// pricing.
			if (null == option)
			{
				Messenger<int, QuavaVoAPIModels.Option>.BroadcastToAllListeners("DrameLor:GetOption", ref optionID, ref option);
			}
			if (null != option)
			{
				isItemOnSale = option.IsOnSale;
				itemSaleEndDate = option.EndTime;
				// For example, PcSaleCost 300 and PcCost 400 give 1 - 0.75 = 0.25, a 25% discount.
				itemSaleAmount = isItemOnSale ? (float)(1.0 - (option.PcSaleCost/option.PcCost)) : 0f;
				canBuyWithIgc = false;
				// PC purchase needs a positive PC cost and platform permission. IAP is offered
				// only when PC is not, and IGC is turned off here.
				canBuyWithPc = (0.0 < option.PcCost) && PlatformExtraInfo.AllowPcPurchasing();
				canBuyWithIap = !canBuyWithPc && (0.0 < option.IapCost);
				if (null != buttonBuyIGC)
				{
					SpriteText resultText = buttonBuyIGC.GetComponentInChildren<SpriteText>();
					if (null != resultText)
					{
						resultText.Text = option.IgcCost.ToString("N0");
					}
				}
				if (null != buttonBuyPC)
				{
					SpriteText resultText = buttonBuyPC.GetComponentInChildren<SpriteText>();
					if (null != resultText)
					{
						resultText.Text = option.PcCost.ToString("N0");
					}
				}
				if (null != buttonBuyIAP)
				{
					SpriteText resultText = buttonBuyIAP.GetComponentInChildren<SpriteText>();
					if (null != resultText)
					{
						resultText.Text = LocalizationManager.GetLocalizedPrice(option.IapCost);
					}
				}
				if (null != saleCostPcText)
				{
					saleCostPcText.Text = isItemOnSale ? option.PcSaleCost.ToString("N0") : string.Empty;
				}
			}
		}

		if (isItemFree != isFree)
		{
			isFree = isItemFree;
			controlsAreDirty = true;
		}

		if (isItemOnSale != isOnSale)
		{
			isOnSale = isItemOnSale;
			controlsAreDirty = true;
		}

		if (itemSaleEndDate != EndSaleDate)
		{
			EndSaleDate = itemSaleEndDate;
			controlsAreDirty = true;
		}

		if (itemSaleAmount != saleAmount)
		{
			saleAmount = itemSaleAmount;
			controlsAreDirty = true;
		}
	}

	#endregion

	/// <summary>
	/// Developer-accessible items stop being coming soon for developers. Every other coming-soon
	/// item stays coming soon.
	/// </summary>
	public bool ComingSoon()
	{
		return isComingSoon && (!isDeveloperAccessible || !playerIsDeveloper);
	}

	/// <summary>
	/// Clears the status flags and ends hover before portraitMode is set, because OnMouseExit
	/// returns early once portrait mode is on.
	/// </summary>
	public void SetPortraitOnlyMode()
	{
		isFree = false;
		isComingSoon = false;
		isOnSale = false;
		isOwned = false;
		isDeveloperAccessible = false;
		playerIsDeveloper = false;

		if (isMouseOver)
		{
			OnMouseExit();
		}

		if (null != buttonShip)
		{
			buttonShip.controlIsEnabled = false;
		}
		controlsAreDirty = true;
		portraitMode = true;
	}

	/// <summary>
	/// Does nothing if there are no frames or the level is unchanged. Otherwise the old frame is
	/// destroyed, and a new one is created if the level has a non-null prefab; for example, level 2
	/// with three prefabs uses masteryFrames[2]. A level past the end of the array leaves the tile
	/// with no frame.
	/// </summary>
	public void SetMasteryLevel(int level)
	{
		if (null == masteryFrames || 0 >= masteryFrames.Length)
			return;

		if (level == curMasteryFrameLevel)
			return;

		curMasteryFrameLevel = level;

		// If there already is a mastery frame, destroy the previous one
		if (null != masteryFrameInstance)
		{
			// found a mastery frame, so destroy it
			Destroy(masteryFrameInstance);
			masteryFrameInstance = null;
		}

		if (level < masteryFrames.Length && null != masteryFrames[level])
		{
			// create the new mastery frame
			masteryFrameInstance = Instantiate(masteryFrames[level], transform.position + masteryFrameOffset, transform.rotation) as GameObject;
			// Parenting keeps the world scale, so the local scale is reset to the prefab's to make
			// the frame scale with the tile.
			masteryFrameInstance.transform.parent = transform;
			masteryFrameInstance.transform.localScale = masteryFrames[level].transform.localScale;
			Utilities.ScanChildrenUpward(transform);
		}
	}
	
	public void SetForDisplayOnly(bool isForDisplayOnly)
	{
		forDisplayOnly = isForDisplayOnly;
	}

	public void Dismiss()
	{
		Messenger.BroadcastToAllListeners("PlayerClosedMPSelectMenu");
	}

	/// <summary>
	/// Clearing nameIsWritable stops LoadShip from replacing this tiered name. The label is written
	/// at once, not on the next redraw.
	/// </summary>
	public void AddTierToName(int tier)
	{
		nameIsWritable = false;
		shipName = EndGamesAPIUtilities.GetTieredName(shipID, tier);
		textShipName.Text = shipName;
	}

	public int GetShipID()
	{
		return shipID;
	}

	/// <summary>
	/// shipID is reset to -1 before the index-to-ID broadcast, so that an unanswered lookup leaves
	/// the tile unresolved instead of keeping a stale ID. If the option is not found, nothing else
	/// changes.
	/// </summary>
	private void LoadShip()
	{
		// Load the DragonInfo for the ship type
		shipID = -1;
		Messenger<int, int>.BroadcastToAllListeners(c_GetIDFromIndex[(int)m_Type], ref shipTypeIndex, ref shipID);
		
		QuavaVoAPIModels.Option option;
		if (EndGamesAPIUtilities.GetOption(shipID, out option))
		{
			if (nameIsWritable)
			{
				shipName = option.Name;
			}

			string thumbnailPicture = (ImageType.IMAGE == m_ImageType) ? option.ImageUrl : option.ThumbnailUrl;
			PlayerShipListUI.SShipInfo shipInfo = null;
			Messenger<int, PlayerShipListUI.SShipInfo>.BroadcastToAllListeners(c_GetInfoFromID[(int)m_Type], ref shipID, ref shipInfo);
			if (null != shipInfo)
			{
				if (nameIsWritable)
				{
					// The name from the per-type info overrides the plain option name, unless a
					// tiered name has locked it.
					shipName = shipInfo.option.Name;
				}
				// A valid selected skin with its own option ID supplies the image instead. If that
				// skin option is not found, the base image stays.
				if (selectedSkin >= 0 && null != shipInfo.skinInfo
					&& shipInfo.skinInfo.Length > selectedSkin
					&& null != shipInfo.skinInfo[selectedSkin]
					&& shipInfo.skinInfo[selectedSkin].optionID != shipID)
				{
					if (EndGamesAPIUtilities.GetOption(shipInfo.skinInfo[selectedSkin].optionID, out option))
					{
						thumbnailPicture = (ImageType.IMAGE == m_ImageType) ? option.ImageUrl : option.ThumbnailUrl;
					}
				}
			}

			if (null != webThumbnail && !string.IsNullOrEmpty(thumbnailPicture))
			{
				webThumbnail.LoadImage(thumbnailPicture);
			}
			
			for (int i = 0; i < buttonSkin.Length; ++i)
			{
				if (null != buttonSkin[i])
				{
					buttonSkin[i].m_ShipIsComingSoon = ComingSoon();
					buttonSkin[i].SetShipIndex(shipTypeIndex);
				}
			}

			controlsAreDirty = true;
		}
	}

	/// <summary>
	/// Pulls the current state instead of waiting for events. The selection and countdown status
	/// are replayed through the same handlers the live messages use. The selected and disabled
	/// states are snapshotted before the lobby flag changes and compared afterwards, and costs are
	/// refreshed again inside a lobby, where freeness comes from the lobby.
	/// </summary>
	private void FetchInitialStatus()
	{
		bool isLoaded = false;
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref isLoaded);
		// Ownership and cost are queried only after user data has loaded. Otherwise the
		// user-option messages will trigger them later.
		if (isLoaded)
		{
			RefreshOwnedStatus();
			RefreshCostStatus();
		}
		
		bool isInLobby = false;
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		
		bool stateSelected = GetStateSelected();
		bool stateDisabled = GetStateDisabled();
		controlsAreDirty |= SetValue(ref isInLobbyRoom, isInLobby);

		bool selected = false;
		bool isLocalPlayer = false;
		Messenger<int, bool, bool>.BroadcastToAllListeners(c_GetSelection[(int)m_Type], ref shipTypeIndex, ref selected, ref isLocalPlayer);
		OnSetShipSelection(ref shipTypeIndex, ref selected, ref isLocalPlayer);

		bool showing = false;
		bool immediate = false;
		float timeRemaining = 0.0f;
		Messenger<bool, bool, float>.BroadcastToAllListeners(MsgKeys.GetLobbyCountdownTimerStatus, ref showing, ref immediate, ref timeRemaining);
		// The status arrives as showing and immediate, which are passed to the handler as
		// ImminentLaunch and Active.
		OnLobbyCountdownTimer(ref showing, ref immediate, ref timeRemaining);

		if (isInLobbyRoom && (stateSelected != GetStateSelected() || stateDisabled != GetStateDisabled()))
		{
			controlsAreDirty = true;
		}
		if (isInLobbyRoom)
		{
			RefreshCostStatus();
		}
        
        CheckAdventureLastUsed();
	}

	private void RefreshOnEnable()
	{
		FetchInitialStatus();
	}
    
    /// <summary>
    /// Casts a ray from the current mouse position through the button's render camera against its
    /// collider, and ends hover if it misses. Nothing happens without a button or camera.
    /// </summary>
    private void CheckIfMouseExited()
    {
        if(null != buttonShip && null != buttonShip.RenderCamera)
        {
            // First the mouse position.
            Vector3 mousePos = RealDUtilities.GetStereoscopicCameraMousePosition();

    		
            Ray mouseRay = buttonShip.RenderCamera.ScreenPointToRay( mousePos );
            RaycastHit hitInfo;
            
            if (!buttonShip.GetComponent<Collider>().Raycast(mouseRay, out hitInfo, Mathf.Infinity))
            {
                OnMouseExit();
            }
        }
    }
    
    private void ShowOrHideControlsBasedOnMouseOver()
    {
		if (null != textShipName)
		{
			// The name shows only while hovered, unless alwaysShowName is set.
			Utilities.HideAllRecursively(textShipName.gameObject, (!isMouseOver && !alwaysShowName));
		}
		
		if (null != bgFrame)
		{
			// A tile the local player selected keeps the color RefreshControls gave it. Otherwise
			// hovering uses the hover color, except on coming-soon tiles.
			if (!isSelectedByLocalPlayer)
			{
				Color color = (isMouseOver && !ComingSoon()) ? frameColorHover : frameColorUnselected;
				Utilities.SetColorOnParentAndChildrenButtonsSpritesAndText(bgFrame.gameObject, color);
			}
		}

		if (null != saleRollover)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(saleRollover.gameObject, isMouseOver ? 1.0f : 0.0f);
		}
		
		if (null != limitedRollover)
		{
			Utilities.SetAlphaOnParentAndChildrenButtonsSpritesAndText(limitedRollover.gameObject, isMouseOver ? 1.0f : 0.0f);
		}

		if (null != forgeStatusPercent)
		{
			Utilities.HideAllRecursively(forgeStatusPercent.gameObject, !isMouseOver);
		}
    }

	#region UI Button Functionality

	/// <summary>
	/// Bound to buttonBuyIGC by name in Start. The dialog opens only for a resolved option ID, with
	/// IGC currency.
	/// </summary>
	private void OnBuyIgc()
	{
		int optionID = GetShipID();
		if (0 <= optionID)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IGC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);		
		}	
	}

	/// <summary>
	/// Looks up the combine panel and sends it this tile's ID and type. With DontRequireReceiver,
	/// nothing fails if the panel lacks the handler.
	/// </summary>
	private void OnCombineDragon()
	{
		UIPanel panel = null;
		MainMenuManager.Menu Menu = MainMenuManager.Menu.CombinePanel;
		Messenger<MainMenuManager.Menu, UIPanel>.BroadcastToAllListeners("GetPanelFromMainMenu", ref Menu, ref panel);
		CombiningData data = new CombiningData()
		{
			ShipID = GetShipID(),
			ShipType = m_Type
		};
		if (null != panel)
		{
			panel.gameObject.BroadcastMessage("OpenCombineDragonsPanel", data, SendMessageOptions.DontRequireReceiver);
		}
	}

	/// <summary>
	/// The accept button invokes ConfirmedForgeCombine by name, so it must keep that name.
	/// </summary>
	private void OnRequestInstaForge()
	{
		ShowMessageBox("ConfirmedForgeCombine", string.Empty,
			"Combine three(3) of this weapon to fully upgrade it?", string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No")));
	}

	private void ConfirmedForgeCombine()
	{
		int itemOptionID = GetShipID();
		Messenger<int>.BroadcastToAllListeners("RequestForgeCombine", ref itemOptionID);
	}
	
	private void OnBuyPc()
	{
		int optionID = GetShipID();
		if (0 <= optionID)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.PC;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);		
		}	
	}
	
	private void OnBuyIap()
	{
		int optionID = GetShipID();
		if (0 <= optionID)
		{
			PurchaseDialogListener.Currency currency = PurchaseDialogListener.Currency.IAP;
			Messenger<int, PurchaseDialogListener.Currency>.BroadcastToAllListeners("PurchaseDialog", ref optionID, ref currency);		
		}	
	}

	private void OnForgeGoto()
	{
		int optionID = GetShipID();
		if (0 <= optionID)
		{
			bool showForge = true;
			Messenger<bool, int>.BroadcastToAllListeners("ActivateForge", ref showForge, ref optionID);
		}
	}

	private void OnForgeFinish()
	{
	}

    /// <summary>
    /// Only runs on an adventure map. Resting timestamps are read from the weapon or ship extra
    /// data, and avatars keep the defaults, which mean not resting. Both timestamps must be set,
    /// and the act must not be 0, for the resting UI to show.
    /// </summary>
    private void CheckAdventureLastUsed()
    {
        if (string.IsNullOrEmpty(GlobalSettings.sAdventureMapName))
        {
            return;
        }

        QuavaVoAPIModels.UserOption userOption = null;
		Messenger<int, QuavaVoAPIModels.UserOption>.BroadcastToAllListeners("DrameLor:GetUserOption", ref shipID, ref userOption);

		DateTime adventureLastUsed = DateTime.MinValue;
		DateTime adventureRestingFinished = DateTime.MaxValue;
        
        // Get info from extra data
        if (userOption != null)
        {
			if (m_Type == Type.WEAPON)
			{
				QuavaVoAPIModels.WeaponExtraData extraData = userOption.DeserializeData<QuavaVoAPIModels.WeaponExtraData>();
				if (null != extraData)
				{
					adventureLastUsed = extraData.AdventureLastUsed;
					adventureRestingFinished = extraData.AdventureRestingFinished;
				}
			}
			else if (m_Type == Type.SHIP)
			{
				QuavaVoAPIModels.ShipExtraData extraData = userOption.DeserializeData<QuavaVoAPIModels.ShipExtraData>();
				if (null != extraData)
				{
					adventureLastUsed = extraData.AdventureLastUsed;
					adventureRestingFinished = extraData.AdventureRestingFinished;
				}
			}
        }
        
        // If this ship hasn't been used in Hive in the last 24hrs, ensure the
        // resting controls are off.
        if (!(adventureLastUsed != DateTime.MinValue && adventureRestingFinished != DateTime.MaxValue)
        	|| GlobalSettings.sAdventureAct == 0)	// if in island
        {
			isRestingAdventure = false;
			
			if (null != restingOverlay)
			{
				Utilities.HideAllRecursively(restingOverlay, true);
			}
        }
        
        // Otherwise, this has been spent in adventure, so show the resting UI
        else
        {
			DateTime gameLaunchTime = DateTime.MinValue;
			Messenger<DateTime>.BroadcastToAllListeners("DrameLor:GetGameInfoTimeStamp", ref gameLaunchTime);

			if (gameLaunchTime != DateTime.MinValue)
			{
				// Time left until 24 hours after last use, taking game launch time plus Time.time
				// as now. For example, last used at 10:00, launched at 20:00 and Time.time 3600
				// gives now 21:00, so 13 hours, 46800 seconds, remain. Without a launch time the
				// countdown value is left unchanged.
				secondsRemainingForWakeup = (int)(adventureLastUsed.AddHours(24) - gameLaunchTime.AddSeconds(Time.time)).TotalSeconds;
			}

			Utilities.HideAllRecursively(restingOverlay, false);
			Utilities.SetTransitionAlphaOnParentAndChildrenButtonsSpritesAndText(restingOverlay, 1.0f);
			
			wakeUpFinishTime = adventureRestingFinished;
			isRestingAdventure = true;
			Messenger.BroadcastToAllListeners("RestingOptionFound");

			// Stopping before starting keeps two countdown coroutines from running at once.
			StopCoroutine("UpdateRestingTime");
			StartCoroutine("UpdateRestingTime");

			if (null != restingPriceLabel)
			{
				QuavaVoAPIModels.Option option;
				if (EndGamesAPIUtilities.GetOption(wakeUpOptionID, out option))
				{
					restingPriceLabel.Text = option.PcCost.ToString("F0");
				}
			}
        }
    }

    /// <summary>
    /// Shows the current awaken price. If the player's PC balance covers it, a confirm box routes
    /// Yes to ConfirmedAwakeEquipment. Otherwise a box routes to GetMorePC. Nothing happens if the
    /// awaken option is missing.
    /// </summary>
    private void OnAwakeEquipmentButtonPressed()
    {
        QuavaVoAPIModels.Option awakenEquipmentOption;
		if (EndGamesAPIUtilities.GetOption(wakeUpOptionID, out awakenEquipmentOption))
		{
			restingPriceLabel.Text = awakenEquipmentOption.PcCost.ToString("F0");
	        QuavaVoAPIModels.UserRecord playerInfo = null;
			Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref playerInfo);
	        if (playerInfo != null && (awakenEquipmentOption.PcCost <= playerInfo.PcBalance))
	        {
				ShowMessageBox("ConfirmedAwakeEquipment", string.Empty,
					"Spend a Dragonbuck to instantly awaken?",
					string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Yes"), LocalizationManager.Translate("UImainmenuassets_No")));
	        }
	        else
	        {
	        	ShowMessageBox("GetMorePC", string.Empty,
					LocalizationManager.Translate("Purchasing_YoudonthaveenoughDragonBucks"),
					string.Format("{0}|{1}", LocalizationManager.Translate("UImainmenuassets_Restock"), LocalizationManager.Translate("UImainmenuassets_OK")));
	        }
		}
    }

	/// <summary>
	/// Leaves the game first and opens the currency panel half a second later through Invoke.
	/// </summary>
	private void GetMorePC()
	{
		Messenger.BroadcastToAllListeners("LeaveGamePressed");
		Invoke("RequestShowDragonBucksPanel", 0.5f);
	}

	void RequestShowDragonBucksPanel()
	{
    	MainMenuManager.Menu menu = MainMenuManager.Menu.Dragonbucks;
		Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
	}
	
    /// <summary>
    /// Hides the overlay and zeroes the timer text locally before asking for the wake-up.
    /// </summary>
    private void ConfirmedAwakeEquipment()
    {
        if (restingOverlay != null)
        {
			Utilities.HideAllRecursively(restingOverlay, true);
			Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText, Utilities.TimeSpanToHourMinSec(TimeSpan.Zero));
		}
        
        WakeUp();
    }
    
    /// <summary>
    /// Clears the resting flag at once. Ships and weapons then ask for a wake-up, with the bool
    /// saying whether ship options are meant; avatars send nothing. WakeUpElapsedTime below differs
    /// only in the message key, which it uses when the countdown runs out.
    /// </summary>
    private void WakeUp()
	{
		bool useShipOptions = (m_Type == Type.SHIP);
		isRestingAdventure = false;
		if (m_Type != Type.AVATAR)
		{
			Messenger<int, bool>.BroadcastToAllListeners("DrameLor:WakeUpRestingOption", ref shipID, ref useShipOptions);
		}
	}

	private void WakeUpElapsedTime()
	{
		bool useShipOptions = (m_Type == Type.SHIP);
		isRestingAdventure = false;
		if (m_Type != Type.AVATAR)
		{
			Messenger<int, bool>.BroadcastToAllListeners("DrameLor:RequestWakeUpRestingOption", ref shipID, ref useShipOptions);
		}
	}

	/// <summary>
	/// Decrements before displaying, so the first value shown is one below the computed count. For
	/// example, starting at 3 shows 2, then 1, then 00:00:00 with an elapsed-time wake-up request.
	/// The sentinel is then restored, which ends the loop.
	/// </summary>
	IEnumerator UpdateRestingTime()
	{
		if (null != restingTimeRemainingText && wakeUpFinishTime != DateTime.MaxValue)
		{
			while (secondsRemainingForWakeup != int.MaxValue)
			{
	            --secondsRemainingForWakeup;
	            if (secondsRemainingForWakeup > 0)
				{
					string timeString = Utilities.TimeSpanToHourMinSec(TimeSpan.FromSeconds(secondsRemainingForWakeup));
					Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText, timeString);
					yield return new WaitForSeconds(1.0f);
				}
				else
				{
					Utilities.UpdateTextOnParentAndChildren(restingTimeRemainingText,
						Utilities.TimeSpanToHourMinSec(TimeSpan.Zero));
					//End countdown and notify server
					WakeUpElapsedTime();
					secondsRemainingForWakeup = int.MaxValue;
				}
			}
		}
	}
	
	/// <summary>
	/// acceptFunc and cancelFunc name methods on this behaviour that the message box invokes. An
	/// empty cancel name is passed where no cancel action is wanted.
	/// </summary>
	private void ShowMessageBox(string acceptFunc, string cancelFunc, string message, string buttonText)
	{
		MonoBehaviour messageTarget = this;
		string msgBoxScreenName = "MessageBox_YesNo";
        Messenger<string, MonoBehaviour, string, string, string, string>.BroadcastToAllListeners("MessageBoxCustom",
            ref msgBoxScreenName, ref messageTarget, ref acceptFunc, ref cancelFunc, ref message, ref buttonText);
	}
	#endregion
}
