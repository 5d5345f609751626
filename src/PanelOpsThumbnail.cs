using UnityEngine;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.Xml.Xsl;
using System.Xml.Schema;
using EndGames.DataStructures;
using EndGames.UI;
using EndGames;

public class PanelOpsThumbnail : PanelUtility{
	#region "Variables and Properties"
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
	public Color frameColorUnselected;
	public Color frameColorSelected;
	public Color frameColorHover;
	
	public bool directSelectionMode = true;		//If set to false we will do the old mode of sequentially setting the ops.
	public int	opIndex = -1;							//This is the op that this prefab represents.  It should be set on instantiation.
	public bool devsIgnoreLevelReq = true;
	public bool devsIgnoreComingSoon = true;
	/// <summary>
	/// This is static, so it is shared by every thumbnail. A click on one tile moves the target
	/// slot for all of them, and SetCurrentSlot sets it from outside.
	/// </summary>
	private static int currentSlot = 0;				//This is the current slot we are setting an op to.  Primarily useful for non-direct selection mode.
	
	private PerkListUI.SPerkInfo opPrefab = null;	//This is a copy of or reference to the perk info describing the op
	private GameObject opThumbnail = null;
	/// <summary>
	/// This guard makes enable and disable idempotent, so listeners are never added twice or
	/// removed when they were never added.
	/// </summary>
	private bool objIsEnabled = false;				//This is set true until we disable the object.  At that point we need to remove our delegates.
	private bool controlsAreDirty = true;
	
	public bool isComingSoon = false;
	public bool blockRollover = false;
	
	private bool isSelected = false;			//Cache to see if this op is currently selected.  Needed for adjusting the 3d thumbnail;
	private bool isDev = false;
	private int selectionSlot = 0;
	private bool isOwned = false;				//Cache to see if the user has this unlocked yet.
	private bool isMouseOver = false;			//Cache to see if the user is currently mousing over this button.
	private bool isInLobbyRoom = false;			//Cache if the user is waiting in the lobby.  If they are we don't want to show some controls.
	private bool isLocked = false;				//Determines if the user has locked in with this op.  If so no more selecting and locking
	#endregion
	#region "Monobehaviors"
	// Use this for initialization
	public override void Start () {
		base.Start();
		LoadOp();
		bool loaded = false;
		// loaded stays false if no listener answers. In that case status waits for the user-info
		// messages registered in OnEnable.
		Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref loaded);
		if(loaded){
			RefreshStatus();
		}
		// If no listener answers, isInLobbyRoom keeps its current value.
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		if(isInLobbyRoom){
			// Reuses the handler so the lock and selection are reset as on a real join.
			OnJoinedLobbyRoom(ref isInLobbyRoom);
		}
		//adding delegates here because we don't know where we are.  Supplement this later if needed.
		if(null!=buttonMain){
			// Both buttons share one delegate, so hover handling has a single entry point.
			buttonMain.AddInputDelegate(OnMainButtonInputDelegate);
		}
		if(null!=buttonMiniIcon){
			buttonMiniIcon.AddInputDelegate(OnMainButtonInputDelegate);
		}
	}
	// Called when the object enables.
	public override void OnEnable(){
		if(!objIsEnabled){
			objIsEnabled = true;
			base.OnEnable();
			Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool,bool,float>.AddListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			Messenger.AddListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.AddListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
			Messenger<int[],bool>.AddListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
			controlsAreDirty = true;
		}
	}
	// Called when the object disables
	public override void OnDisable(){
		if(objIsEnabled){
			objIsEnabled = false;
			base.OnDisable();
			Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
			Messenger<bool,bool,float>.RemoveListener(gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
			Messenger.RemoveListener(gameObject, "DrameLor:UserInfoRefreshed", OnLoadUserInfo);
			Messenger.RemoveListener(gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo);
			Messenger<int[],bool>.RemoveListener(gameObject, MsgKeys.SetOpsSelection, OnSetOpsSelection);
		}
	}
	
	// Called by Unity regularly for physics updates
	void FixedUpdate(){
		// Polled while hovered, so hover can end even if no MOVE_OFF event arrives.
		if(isMouseOver){
			CheckIfMouseExited();
		}
	}
	// Called by Unity once per frame, after all updates
	void LateUpdate(){
		// Refresh runs at most once per frame. Several dirty-flag changes within a frame collapse
		// into one pass after positions settle.
		if(controlsAreDirty){
			//There are some cases where the mouse over state gets corrupted due to floating point precision errors.  We can probably make this not happen
			//but i'm not sure how much time we have to invest in it.  For now we'll clean it up in late update when the final positional information
			//settles.
			if(isMouseOver) {
				CheckIfMouseExited();
			}
			RefreshControls();
		}
	}
	#endregion
	#region "Event Callbacks"
	//If our buttons multiple input delegate callback we need to process it here and not do anyting.  This is done because we want a single 
	//point of control for handling the input.
	public void OnMainButtonInputDelegate(ref POINTER_INFO ptr){
		//We do our rollover logic on two checks: One for a move event and one for a move off event.
		if(POINTER_INFO.INPUT_EVENT.MOVE == ptr.evt){
			// blockRollover stops new hovers only; an existing hover can still end.
			if(!isMouseOver && !blockRollover){
				OnMouseEnter();
			}
		}else if(POINTER_INFO.INPUT_EVENT.MOVE_OFF == ptr.evt){
			if(isMouseOver){
				CheckIfMouseExited();
			}
		}
	}
	public void OnMouseEnter(){
		isMouseOver = true;
		ShowOrHideControlsBasedOnMouseOver();
		Messenger<PerkListUI.SPerkInfo>.BroadcastToAllListeners("MouseOverOps",ref opPrefab);
	}
	public void OnMouseExit(){
		isMouseOver = false;
		ShowOrHideControlsBasedOnMouseOver();
		PerkListUI.SPerkInfo noOp = null;
		// Broadcasting null tells listeners that no op is hovered.
		Messenger<PerkListUI.SPerkInfo>.BroadcastToAllListeners("MouseOverOps", ref noOp);
	}

	private void OnJoinedLobbyRoom(ref bool entered){
		isInLobbyRoom = entered;
		isLocked = false;
		isSelected = false;
		controlsAreDirty = true;
	}
	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining){
		// The lock follows Active only while ImminentLaunch is true. Otherwise isLocked keeps its
		// value until OnJoinedLobbyRoom clears it.
		if(ImminentLaunch && isLocked != Active){
			isLocked = Active;
			controlsAreDirty = true;
		}
	}
	private void OnLoadUserInfo(){
		RefreshStatus();
	}
	private void OnSetOpsSelection(ref int[] ops,ref bool isLocalPlayer){
		//This is probably a little weird and unnecessary, but in order to set the 3d animation on the this we need to know what op it is and what slot it's in
		//This could be consolidated with the new element tuples, but those aren't merged yet.
		if(isLocalPlayer){
			bool found = false;
			//Look to see if this op is included in the ops string.  And if it is, see what slot is in.
			for(int c = 0; c < ops.Length; c++){
				if(ops[c] == opIndex){
					found = true;
					if(!isSelected){
						isSelected = true;
						controlsAreDirty = true;
					}
					selectionSlot = c;
					break;
				}
			}
			//Lastly if it isn't found here then mark not selected. 
			if(!found && isSelected){
				isSelected = false;
				controlsAreDirty = true;
			}
		}
	}
	//Acts as callback for the button press
	private void OnOpClicked(){
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		// The lobby state is re-queried before the gate. A click acts only when not locked, not
		// coming soon, owned, and in the pre-room; developers may bypass the middle two.
		if(!isLocked && !IsComingSoon() && IsOwned() && isInLobbyRoom){
			//Check if we're setting slot zero and currently don't require an selection from the user.  If so Set the random and suicide kid in the same step to prevent
			//issues with not having a suicide kid.
			if(0 == currentSlot && !directSelectionMode){
				// In sequential mode only, choosing slot 0 first broadcasts -1 for slot 1. The
				// user then fills slot 1 on the next click.
				int temp = -1;
				int slot = 1;
				//This one temporarily sets the suicide kid slot to minus one.  This is so the user can proceed to set it in the next step without too much trouble.
				//Ultimately no op slot should driectly linked to the slotNumber
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref temp, ref slot);
			}
			
			//If we are in direct selection mode and the op this thumbnail represents is already selected in another slot then we don't act on the click.
			if(!directSelectionMode || !isSelected || selectionSlot == currentSlot){
				
				//Set the op for the player
				Messenger<int,int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opIndex, ref currentSlot);
				//Immediately set the thumbnail's selected state so it can be displayed correctly without our having to wait for the library object to tell us
				//this has been set.  Cache the slot it was set pin so we have that too.  When the user dismisses the panel this button will likely get deleted.
				isSelected = true;
				// Cached locally so the display is right before the SetOpsSelection message comes
				// back.
				selectionSlot = currentSlot;
				
				controlsAreDirty = true;
				
				// SetOp must come before Save so the new choice is included in what is saved.
				GlobalSettings.SetOp(currentSlot, opIndex);
				//By calling save it actually sets our local setting variable with the prefs variable and preps it to be saved at the next game save cycle.
				GlobalSettings.Save();
				
				//CurrentSlot is only applicable for the non-direct set mode.  This is primarily to handle the OPS menu at the beginning of the game.
				//it increments the current slot.  1 means suicide and 0 means wolf. no selection is manually done.  Eventually if we use this in a purely
				//direct selection mode this goes away.
				if(!directSelectionMode){
					// In sequential mode the shared slot alternates between 0 and 1, so setting
					// slot 1 gives (1+1)%2 = 0, and the next click fills slot 0 again.
					currentSlot = (currentSlot+1)%2;
				}else{	//If we are in direct selection mode we want to dismiss the OPs Panel or just this element as appropriate.
					// Dismisses the nearest UIPanelManager forwards. Only if there is none does it
					// dismiss the nearest UIPanel.
					UIPanelManager menu = Utilities.GetComponentInParents<UIPanelManager>(gameObject);
					if(null != menu){
						menu.Dismiss(UIPanelManager.MENU_DIRECTION.Forwards);
					}else{
						UIPanel panel = Utilities.GetComponentInParents<UIPanel>(gameObject);
						if(null != panel){
							panel.Dismiss();
						}
					}
				}
			}
		}
	}

	public static void SetCurrentSlot(int slotNumber){
		currentSlot = slotNumber;
	}
	#endregion
	#region "Setters and Getters"
	// Called whenever something changes, either when its told to process events on LateUpdate (which is used to settle the mouse over state), after enabling, and after textures are loaded.
	public void RefreshControls(){
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		if(null!=opPrefab){
			Utilities.UpdateTextOnParentAndChildren(textOpName, opPrefab.option.Name);
		}
		if(null != textLevelRequirement){
			Utilities.UpdateTextOnParentAndChildren(textLevelRequirement, LocalizationManager.Translate("UImainmenuassets_Level")+" "+GetOpLevelRequirement() );
			//Hide the level requirements if the user has unlocked or it's not a coming soon feature.  IsOwned is an environment aware check.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textLevelRequirement.gameObject, (isOwned || isComingSoon) );
		}
		if(null != textSelectedSlotNumber){
			// Shown slots are 1-based: selectionSlot 0 displays "1". Unselected tiles preview
			// currentSlot on hover.
			int slot = ((isSelected)) ? selectionSlot : currentSlot;
			slot = slot +1;
			string slotString = slot.ToString();
			Utilities.UpdateTextOnParentAndChildren(textSelectedSlotNumber, slotString);
			textSelectedSlotNumber.Hide((!isSelected || !isInLobbyRoom));
		}
		if(null!=webThumbnail){
			//We don't know why it sometimes returns an empty url for an op.  The pvp uses this code too and experiences a notnull but empty url at the moment.
			if(null!=opPrefab && !string.IsNullOrEmpty(opPrefab.option.ImageUrl)){
				webThumbnail.LoadImage(opPrefab.option.ImageUrl);
			}
		}
		if(null != textComingSoon){
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textComingSoon.gameObject, !isComingSoon);
		}
		if(null != buttonMain){
			// Locking in disables further clicks on the main button.
			buttonMain.controlIsEnabled = !isLocked;
		}
		if(null != buttonMiniIcon){
			bool miniIconEnabled = false;
			//The mini button icon functionality has been slated to go. 
			buttonMiniIcon.controlIsEnabled = miniIconEnabled;
			buttonMiniIcon.Hide(!miniIconEnabled);
		}
		if(null != buttonMoreInfo){
			// This button has been disabled for the time being.  Hiding it.
			buttonMoreInfo.Hide(true);
		}
		if(null != bgFrame){
			Color frameColor = (!isSelected) ? frameColorUnselected : frameColorSelected;
			// The colour is only assigned when it differs.
			if(frameColor != bgFrame.color){
				bgFrame.Color = frameColor;
			}
		}
		if(null != selectedSlotFrame){
			Color frameColor = (!isSelected) ? frameColorUnselected : frameColorSelected;
			if(frameColor != selectedSlotFrame.color){
				selectedSlotFrame.Color = frameColor;
			}
			selectedSlotFrame.Hide(!isSelected || !isInLobbyRoom);
		}
		if(null != overlayLocked){
			// The overlay shows when locked, not owned, or coming soon.
			overlayLocked.Hide(!isLocked && IsOwned() && !IsComingSoon());
		}
		
		// This must run after the frame colours above, because it overrides them with the hover
		// colour for unselected tiles.
		ShowOrHideControlsBasedOnMouseOver();
		controlsAreDirty = false;
	}
	//Passively gets any status that needs getting.
	public void RefreshStatus(){
		//First refresh the status of unlocked op types
		bool _isOwned = false;
		bool _isDev = false;
		QuavaVoAPIModels.UserRecord UserInfo = null;
		Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref UserInfo);
		if(null != UserInfo){
			// Owned means level >= requirement. With no op info the requirement is 0, so any
			// loaded user owns it. With no user info, both flags become false.
			_isOwned = (UserInfo.Lvl >= GetOpLevelRequirement());
			_isDev = UserInfo.IsDeveloper;
		}
		// Controls are marked dirty only on a real change.
		if(_isOwned != isOwned){
			isOwned = _isOwned;
			controlsAreDirty = true;
		}
		if(_isDev != isDev){
			isDev = _isDev;
			controlsAreDirty = true;
		}
	}
	//If our op prefab isn't null then we return its level requirement, otherwise we return 0.
	private int GetOpLevelRequirement(){
		// Returns 0 when op info is missing, which makes the level check always pass.
		return (null!=opPrefab)? opPrefab.minUpgradeLevel : 0;
	}
	//If ignore comingsoon is true and we're a dev we return false.  Otherwise return comingsoon variable.
	private bool IsComingSoon(){
		if(isDev && devsIgnoreComingSoon){
			return false;
		}
		return isComingSoon;
	}
	//Checks if the user currently owns the feature.  If devs ignore level req we return true.
	//Otherwise we return last cached status in isOwned.  Calling RefreshStatus will update
	//this cached level if need be.
	private bool IsOwned(){
		if(isDev && devsIgnoreLevelReq){
			return true;
		}
		return isOwned;
	}
	//Preload any information about the perk.
	private void LoadOp(){
		// opPrefab stays null if no listener answers. Name, image and level requirement are then
		// skipped or treated as 0.
		Messenger<int,PerkListUI.SPerkInfo>.BroadcastToAllListeners("GetPerkInfoFromIndex", ref opIndex, ref opPrefab);
		controlsAreDirty = true;
	}
	//Creates the passed in image and sizes, anchors, and positions it to match the perent.  This is a temporary stand-in for WebTexture UIImages.
	private void CreateImage(out GameObject createdImage, GameObject sourceImage, UIButton parent,float adjustZ=0.0f){
		// createdImage is always assigned: null when the source or parent is missing. adjustZ
		// shifts the copy along world Z from the parent's position.
		if(null != sourceImage && null != parent){
			Vector3 localPosition = parent.transform.position;
			localPosition.z += adjustZ;
			createdImage = Instantiate(sourceImage,localPosition,parent.transform.rotation) as GameObject;
			//if we successfully instantiated the object then we can size and anchor it the same as the button.
			if(null != createdImage){
				PackedSprite temp = createdImage.GetComponent<PackedSprite>();	//Packed sprite is used, but it could be any spriteroot.
				if(null != temp){
					temp.SetSize(parent.width,parent.height);
					temp.SetAnchor(parent.anchor);
					// Sizing and anchoring happen only if a PackedSprite is found, but parenting
					// happens either way.
					createdImage.transform.parent = parent.transform;			//Here we're adding this to the parent transform because it draws it in the proper order
				}else{
					createdImage.transform.parent = parent.transform;
				}
				//Bubble up all positional updates for any panel, list, or scroll lists in the heirarchy so everything adjusts properly.
				ScanChildrenUpward(transform);
			}
		}else{
			createdImage = null;
		}
	}
	//This handles the scanning upward in the scene hierarchy.
	private void ScanChildrenUpward(Transform curTrans){
		// Recurses up to the root, refreshing each panel, list container and scroll-list clip rect
		// on the way.
		UIPanelBase panel = curTrans.GetComponent<UIPanelBase>();
		if(null != panel){
			panel.ScanChildren();
		}
		UIListItemContainer list = curTrans.GetComponent<UIListItemContainer>();
		if(null != list){
			list.ScanChildren();
		}
		UIScrollList scrollList = curTrans.GetComponent<UIScrollList>();
		if(null != scrollList){
			scrollList.CalcClippingRect();
		}
		//Bubble upward if there is more parent obj.
		if(null != curTrans.parent){ ScanChildrenUpward(curTrans.parent); }
	}
	//These two utilities are used to figure out when the mouse has exited and is an attmpt at gettign past some floating point precision issues
	//the UI has in 3d space.
	private void CheckIfMouseExited(){
		if(null != buttonMain){
			//Find the mouse position given the render camera for our button
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePosition);
			RaycastHit hit;
			//if we put the mouse over the collider (which is the whole button) then we are confirmed in the parent.
			if(!(buttonMain.GetComponent<Collider>().Raycast(ray, out hit, float.PositiveInfinity))){
				OnMouseExit();
			}
		}
	}
	/// <summary>
	/// Same test as the exit check, but it returns true on a hit and false without a main button.
	/// </summary>
	private bool ConfirmMouseEntered(){
		if(null != buttonMain){
			//Find the mouse position given the render camera for our button
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = buttonMain.RenderCamera.ScreenPointToRay(mousePosition);
			RaycastHit hit;
			//if we put the mouse over the collider (which is the whole button) then we are confirmed in the parent.
			return (buttonMain.GetComponent<Collider>().Raycast(ray, out hit, float.PositiveInfinity));
		}
		return false;
	}
	//It's not exactly clear if this is necessary but it is now.
	private void ShowOrHideControlsBasedOnMouseOver(){
		Messenger<bool>.BroadcastToAllListeners("GetIsInPreRoom", ref isInLobbyRoom);
		//The Op Text should only appear when the user is mousing over.
		if(null!=textOpName){
			// The name shows only while hovered.
			Utilities.HideParentAndChildrenButtonsSpritesAndText(textOpName.gameObject, !isMouseOver);
		}
		if(null!=opThumbnail){
			//Regardless of if the op's .smb is loaded and being previewed  we try this.  When the .smb is loaded
			//the startdisabled settings get turned off automatically.
			ParticleSystem[] array = opThumbnail.GetComponentsInChildren<ParticleSystem>();
			foreach(ParticleSystem curSystem in array){
				// Particles play while hovered and stop otherwise.
				if(isMouseOver){
					curSystem.Play();
				}else{
					curSystem.Stop();
				}
			}
		}
		//if the button isn't selected we have some additional behavior.
		if(null != bgFrame && !isSelected){
			Color frameColor = (!isMouseOver) ? frameColorUnselected : frameColorHover;
			if(frameColor != bgFrame.color){
				bgFrame.Color = frameColor;
			}
		}
		if(null != selectedSlotFrame && !isSelected){
			Color frameColor = (!isMouseOver) ? frameColorUnselected : frameColorHover;
			if(frameColor != selectedSlotFrame.color){
				selectedSlotFrame.Color = frameColor;
			}
			// The slot preview on hover is suppressed outside the pre-room and for coming-soon
			// ops.
			selectedSlotFrame.Hide(!isMouseOver  || !isInLobbyRoom || IsComingSoon());
		}
		if(null != textSelectedSlotNumber && !isSelected ){
			textSelectedSlotNumber.Hide(!isMouseOver  || !isInLobbyRoom || IsComingSoon());
		}
	}
	#endregion
}
