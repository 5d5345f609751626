using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIGamepadManager : MonoBehaviour
{

	static UIGamepadManager s_Instance = null;
	
	/// <summary>
	/// Finds the scene's manager on first use and caches it. Returns null when none exists, and
	/// logs that only in the editor.
	/// </summary>
	public static UIGamepadManager instance
	{
		get
		{
			if (s_Instance == null)
			{
				s_Instance = (UIGamepadManager) FindObjectOfType(typeof(UIGamepadManager));
				if (s_Instance == null && Application.isEditor)
				{
					Debug.LogError("Could not locate a UIGampadManager object. You should have exactly one UIGampadManager in the scene.");
				}
			}
			return s_Instance;	
		}
	}
	
	/// <summary>
	/// Same lookup and caching as instance, without the error log.
	/// </summary>
	public static bool Exists()
	{
		if (s_Instance == null)
		{
			s_Instance =(UIGamepadManager) FindObjectOfType(typeof(UIGamepadManager));
		}
		return (s_Instance != null);
	}
	
	class CompassReturnStack{
		public UIGamepadCompass previousCompass;
		public AutoSpriteControlBase previousControl;
		public UIPanel showingPanel;
	}
	
	public float scrollTimeThreshold = 0.15f;	//How long the stick must be in one direction to activate continous jumping
	public float invokeDelayOnTap	= 0.15f;	//Length of fake delay when 'pushing' a UIButton
	public bool mirrorCompasses = true;
	public float listEaseTime = 0.25f;
	public EZAnimation.EASING_TYPE listEaseType = EZAnimation.EASING_TYPE.Regular;
	
	private float deadzone = 0.65f;	
	private bool useGamepad;
	private bool useGamepadIfAvailable = true;
	private bool gamepadAvailable;
	
	UIManager uiManager;
	
	[HideInInspector]AutoSpriteControlBase activeControl;
	[HideInInspector]UIGamepadCompass activeCompass;

	/// <summary>
	/// useGamepad starts true only if a joystick was connected at startup and useGamepadIfAvailable
	/// is set. CheckActiveInputMethod can switch it later.
	/// </summary>
	void Awake(){
		
		hotkeys = new List<HotkeyInfo>();
		ptr = new POINTER_INFO();
		
		gamepadAvailable = Input.GetJoystickNames().Length > 0;
		
		if (useGamepadIfAvailable){
			useGamepad = gamepadAvailable;
		} else {
			useGamepad = false;
		}
		// The per-axis thresholds shrink while a direction is held, so each starts from the shared
		// value.
		scrollTimeThresholdVertical = scrollTimeThreshold;
		scrollTimeThresholdHorizontal = scrollTimeThreshold;
		
		infoDict = new Dictionary<int, UIGamepadInfo>();
	}
	void Start(){
		
		UIManager[] uiManagers = FindObjectsOfType(typeof(UIManager)) as UIManager[];
		if (uiManagers.Length > 0){
			uiManager = uiManagers[0];
		}
	}
	
	List<HotkeyInfo> hotkeys;
	
	public class HotkeyInfo{
		public string trigger;
		public AutoSpriteControlBase control;
		
		public HotkeyInfo(string theTrigger, AutoSpriteControlBase theControl){
			trigger = theTrigger;
			control = theControl;
		}
	}
	public void RegisterHotkey(string theTrigger, AutoSpriteControlBase theControl){
		hotkeys.Add(new HotkeyInfo(theTrigger, theControl));
	}
	
	public bool GetIfUsingGamepad(){
		return useGamepad;	
	}
	public class UIGamepadInfo{
		public UIListButton lastHoveredListButton;
		
	}
	
	Dictionary<int, UIGamepadInfo> infoDict;
	
	/// <summary>
	/// Creates the entry on first request, keyed by instance ID. Entries are kept for the life of
	/// this manager, so a list remembers its last hovered button across focus changes.
	/// </summary>
	public UIGamepadInfo GetUIGamepadInfo(GameObject theGO){
		
		if (!infoDict.ContainsKey(theGO.GetInstanceID())){
			infoDict.Add(theGO.GetInstanceID(), new UIGamepadInfo());
		}
		return infoDict[theGO.GetInstanceID()];
	}
	
	bool skipInputPolling;
	
	POINTER_INFO ptr;
	
	GameObject firstHoverObject;

	private void RemoveHoverFrom(AutoSpriteControlBase unfocusedControl){
		if (unfocusedControl == null){return;}
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE_OFF;
		unfocusedControl.OnInput(ptr);	
	}
	
	/// <summary>
	/// Moves gamepad focus. The new control gets MOVE before the old one gets MOVE_OFF.
	/// </summary>
	public void HoverFocusTo(GameObject focusObject){
		
		// Recorded even while the gamepad is off, so there is a starting control once the gamepad
		// takes over.
		if (firstHoverObject == null){
			firstHoverObject = focusObject;	
		}
		
		if (!useGamepad){return;}
		
		if (focusObject == null){return;}
		
		// An inactive target is only activated here; focus does not move on this call.
		if (!focusObject.activeInHierarchy){
			focusObject.SetActive(true);
			return;
		}
		
		AutoSpriteControlBase unfocusControl = activeControl;
		
		AutoSpriteControlBase newFocusControl = focusObject.GetComponent<AutoSpriteControlBase>();
		
		// A scroll list is not a control itself, so focus goes to the button last hovered in it,
		// or else to its first item.
		if (newFocusControl == null){
			UIScrollList list = focusObject.GetComponent<UIScrollList>();
			if (list != null){
				UIGamepadInfo storedInfo = GetUIGamepadInfo(focusObject);
				IUIListObject item = list.GetItem(0);
				if (storedInfo.lastHoveredListButton != null){
					newFocusControl = storedInfo.lastHoveredListButton;
					newFocusControl.gameObject.SetActive(true);
				} else if (item is AutoSpriteControlBase){
					newFocusControl = (AutoSpriteControlBase)item;
					newFocusControl.gameObject.SetActive(true);
				} else {
					Debug.Log("Unsupported List content hit in UIGamepadManager");
					return;
				}
				
			}
		}
		
		if (newFocusControl == null){
			Debug.LogError("UIGamepadManager unsupported UIGamepadManager control hit");
			return;
		}
		
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
		newFocusControl.OnInput(ptr);
		
		activeControl = newFocusControl;
		
		activeCompass = activeControl.gameObject.GetComponent<UIGamepadCompass>();
		
		//If we've actually moved the pointer
		if (activeControl is IUIListObject){
			
			// List items are scrolled into view and remembered as the list's last hovered button,
			// which is used when focus later returns to the list.
			IUIListObject asListItem = (IUIListObject)activeControl;
			UIScrollList scrollList = activeCompass.parentCompass.scrollList;
			
			if (scrollList == null){
				Debug.LogError("scrollList null");
			} else {
				scrollList.ScrollToItem(asListItem, listEaseTime, listEaseType);
				GetUIGamepadInfo(scrollList.gameObject).lastHoveredListButton = (UIListButton)activeControl;
			}
		}
		
		if (unfocusControl != null){
			RemoveHoverFrom(unfocusControl);
		}
	}
	
	private void SendTAP(IUIObject uiobject){
		//send the original tap
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.TAP;
		uiobject.OnInput(ptr);	
	}
	
	/// <summary>
	/// Holds the button in the ACTIVE state for invokeDelay seconds before sending the tap. Until
	/// the tap is sent, this class polls nothing and uiManager input is blocked.
	/// </summary>
	private IEnumerator SendTAP_WithFakedDelay(float invokeDelay, UIButton button){
		//Optionally, play a Click Sound
		if (button.soundOnClick != null){
			button.soundOnClick.PlayOneShot(button.soundOnClick.clip);
		}
			
		//Show the button as pressed  
		skipInputPolling = true;
		if (uiManager != null){ uiManager.blockInput = true; }
		button.SetControlState(UIButton.CONTROL_STATE.ACTIVE);
		
		//Wait the designated amount of time
		yield return new WaitForSeconds(invokeDelay);
		
		//Remove the sound, so we don't get a double-clickSound when the button hears it's own simulated tap 	
		AudioSource clickSound_saved = button.soundOnClick;
		button.soundOnClick = null;
		
		//Send the simulated tap
		SendTAP(button);
		
		//Replace the sound
		button.soundOnClick = clickSound_saved;
		skipInputPolling = false;
		if (uiManager != null){ uiManager.blockInput = false; }
	}
	
	private void HandleTap(AutoSpriteControlBase control){
	
		if (control == null){	return;}
		
		// Repeat buttons get PRESS here and RELEASE when Fire1 or their hotkey comes up in Update.
		// Other buttons get a delayed TAP.
		if (control is UIButton){
			UIButton asButton = (UIButton)control;
			if (asButton.repeat){
				//send a press
				ptr.Reset(0);
				ptr.evt = POINTER_INFO.INPUT_EVENT.PRESS;
				asButton.OnInput(ptr);	
			} else {
				StartCoroutine(SendTAP_WithFakedDelay(invokeDelayOnTap, asButton));
			}
			
		} else {
			
			SendTAP(control);
			
			//UIButton's will automatically be set back to PRESS state in their code, 
			//all other UIButton overrides need to be set back to PRESS state to have the "HighlightBlink" stop working
			if (control == activeControl){
				ptr.Reset(0);
				ptr.evt = POINTER_INFO.INPUT_EVENT.MOVE;
				control.OnInput(ptr);
			}
		}
	}
	
	private void ReleaseButton(UIButton button){
		//send the original release event
		ptr.Reset(0);
		ptr.evt = POINTER_INFO.INPUT_EVENT.RELEASE;
		button.OnInput(ptr);
		
		if (button == activeControl){
			button.SetControlState(UIButton.CONTROL_STATE.OVER);
		}
			
	}
	
	public enum GAMEPAD_DIRECTION { UP, DOWN, LEFT, RIGHT, NONE};
	
	/// <summary>
	/// Returns null when there is no compass or no active control. HoverFocusTo ignores null, so
	/// the move then does nothing.
	/// </summary>
	GameObject GetNextGameObject(UIGamepadCompass compass, GAMEPAD_DIRECTION dir){
		
		if (compass == null){return null;}
		
		GameObject nextGO = null;
		
		if (activeControl != null){
			
			if (compass != null){
				return compass.GetNext(dir);
			} else {
				Debug.LogError("Trying to gamepad navigate away from object that doesn't have a UIGamepadCompass");
			}
		}
		
		return nextGO;
	}
	
	/// <summary>
	/// Fallback order: current control, current compass, first hovered object, the first compass
	/// that is not on a list button, then any compass.
	/// </summary>
	void FindAndHoverToAnActiveControl(){
		if (activeControl != null){
			HoverFocusTo(activeControl.gameObject);	
		} else if (activeCompass != null){
			HoverFocusTo(activeCompass.gameObject);
		} else if (firstHoverObject != null){
			HoverFocusTo(firstHoverObject);	
		} else {
			Object[] compassObjs = FindObjectsOfType(typeof(UIGamepadCompass));
			
			for (int i = 0; i < compassObjs.Length; i++){
				UIGamepadCompass compass = (UIGamepadCompass)compassObjs[i];
				UIListButton listButton = compass.gameObject.GetComponent<UIListButton>();
				
				if (listButton == null){
					HoverFocusTo(compass.gameObject);
					return;
				}
			}
			
			activeCompass = (UIGamepadCompass)FindObjectOfType(typeof(UIGamepadCompass));
			HoverFocusTo(activeCompass.gameObject);
		}
		
	}
	
	void MoveGamepadPointer(GAMEPAD_DIRECTION gdir){
		if (activeCompass == null){
			FindAndHoverToAnActiveControl();
		}
		
		GameObject nextGO = GetNextGameObject(activeCompass, gdir);
		
		HoverFocusTo(nextGO);
	}
	
	private void MoveVertical(int dir){
		// Positive dir means down. PollGamepadStick passes -1 for an upward stick, so stick up
		// moves UP.
		GAMEPAD_DIRECTION dirToMove = (dir > 0) ? GAMEPAD_DIRECTION.DOWN : GAMEPAD_DIRECTION.UP;
		MoveGamepadPointer(dirToMove);
	}
	
	private void MoveHorizontal(int dir){
		// Positive dir means left. A rightward stick arrives as -1 and moves RIGHT.
		GAMEPAD_DIRECTION dirToMove = (dir > 0) ? GAMEPAD_DIRECTION.LEFT : GAMEPAD_DIRECTION.RIGHT;
		MoveGamepadPointer(dirToMove);
	}
	
	/// <summary>
	/// Any mouse click or touch switches to pointer input. Any nonzero Horizontal or Vertical axis
	/// switches back, taking focus from firstHoverObject if nothing is active.
	/// </summary>
	private void CheckActiveInputMethod(){
		if (useGamepad){
			if (Input.GetMouseButtonDown(0) || Input.GetMouseButtonDown(1) || Input.GetMouseButtonDown(2)){
				useGamepad = false;	
			}
			
			if (Input.touchCount > 0){
				useGamepad = false;	
			}
		} else {	
			if (useGamepadIfAvailable && 
					(Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0)){
				if (activeControl == null && firstHoverObject != null){
					activeControl = firstHoverObject.GetComponent<AutoSpriteControlBase>();
				}
				useGamepad = true;
			}
		}
		
		
	}

	float scrollTimeThresholdVertical;
	float prevStickVertical;
	int stickVerticalDir;
	float stickVerticalCounter;

	float scrollTimeThresholdHorizontal;
	float prevStickHorizontal;
	int stickHorizontalDir;
	float stickHorizontalCounter;
	
	void Update(){

		// While a faked tap is pending, nothing below runs, including the input-method switch and
		// the Fire1 release.
		if (skipInputPolling){return;}
		
		CheckActiveInputMethod();
		
		if (!useGamepad){return;}
		
		PollGamepadStick();
		
		//Check Specific Hotkeys
		for(int i = 0; i < hotkeys.Count; i++){
			// Hotkeys fire on button down whichever control has focus.
			if (Input.GetButtonDown(hotkeys[i].trigger)){
				HandleTap(hotkeys[i].control);
			} else if (Input.GetButtonUp(hotkeys[i].trigger) && hotkeys[i].control is UIButton && ((UIButton)hotkeys[i].control).repeat){
				ReleaseButton((UIButton)hotkeys[i].control);
			}
		}
		

		
		//Check "Selector/A buttons"
		if (Input.GetButtonDown("Fire1")){
			// Fire1 down taps the focused control. Releasing it on a UIButton ends a repeat press,
			// or returns the button to OVER.
			HandleTap(activeControl);
		} else if (Input.GetButtonUp("Fire1") && activeControl is UIButton){
			ReleaseButton((UIButton)activeControl);
		}
		
		//Check Back Button
		if (Input.GetButtonUp("Fire2")){
			// Releasing Fire2 broadcasts Menu.None on DisplayMenu.
			MainMenuManager.Menu ToMenu = MainMenuManager.Menu.None;
			Messenger<MainMenuManager.Menu>.BroadcastToAllListeners (MsgKeys.DisplayMenu, ref ToMenu);
		}
	}
	
	private void PollGamepadStick(){
		// Uses raw values, so the deadzone applies to unsmoothed input. Anything within ±0.65
		// counts as centred.
		float v = Input.GetAxisRaw("Vertical");
		
		if (v < deadzone && v > -deadzone){
			v = 0;	
		}

		//check for vertical input
		if (v != 0){
			//This is the first frame where the stick pushed past the input threshold
			if (prevStickVertical == 0){
				// The first frame past the deadzone moves once immediately and starts the dwell
				// count from zero.
				scrollTimeThresholdVertical = scrollTimeThreshold;
				stickVerticalDir = (v > 0) ? -1 : 1;
				MoveVertical(stickVerticalDir);
				stickVerticalCounter = 0;
			} else {
				//The stick is still held past the threshold
				
				int currDir = (v > 0) ? -1 : 1;
				
				//but it's the same direction as last time
				if (currDir == stickVerticalDir){
					//Counting the dwell time
					stickVerticalCounter += Time.deltaTime;
					
					//Check if counter has surpassed the desired time.
					//While loop in case time is an unfathomable amount of times over threshold
					while(stickVerticalCounter > scrollTimeThresholdVertical){
						// With scrollTimeThreshold 0.15, repeats come after 0.15 s held, then
						// after 0.14, 0.13 and so on, never below 0.03 s. A long frame can fire
						// several moves at once.
						MoveVertical(stickVerticalDir);
						//Reset the timer, but carry over any dwell time. This prevent drift.
						stickVerticalCounter -= scrollTimeThresholdVertical;
						//Just a little on/off art polish, optional
						scrollTimeThresholdVertical -= .01f;
						if (scrollTimeThresholdVertical < 0.03f){
							scrollTimeThresholdVertical = 0.03f;
						}
					}
				} else {
					//Change of dir wtih thumbstick, so reset dwell time
					scrollTimeThresholdVertical = scrollTimeThreshold;
					stickVerticalCounter = 0;
					stickVerticalDir = currDir;
					MoveVertical(stickVerticalDir);
				}
			}
		} else {
			//No vertical input
			//Reset dwell timer
			scrollTimeThresholdVertical = scrollTimeThreshold;
			stickVerticalCounter = 0;
		}
		
		// Stores the value after the deadzone, so returning inside it counts as a fresh push next
		// time.
		prevStickVertical = v;
		
		float h = Input.GetAxisRaw("Horizontal");
		
		if (h < deadzone && h > -deadzone){
			h = 0;	
		}

		//check for horizontal input
		if (h != 0){
			//Same as vertical above
			if (prevStickHorizontal == 0){
				scrollTimeThresholdHorizontal = scrollTimeThreshold;
				stickHorizontalDir = (h > 0) ? -1 : 1;
				MoveHorizontal(stickHorizontalDir);
				stickHorizontalCounter = 0;
			} else {
				//The stick is still held past the threshold
				
				int currDir = (h > 0) ? -1 : 1;
				
				//but it's the same direction as last time
				if (currDir == stickHorizontalDir){
					//Counting the dwell time
					stickHorizontalCounter += Time.deltaTime;
					
					//Check if counter has surpassed the desired time.
					//While loop in case time is an unfathomable amount of times over threshold
					while(stickHorizontalCounter > scrollTimeThresholdHorizontal){
						MoveHorizontal(stickHorizontalDir);
						//Reset the timer, but carry over any dwell time. This prevent drift.
						stickHorizontalCounter -= scrollTimeThresholdHorizontal;
						//Just a little on/off art polish, optional
						scrollTimeThresholdHorizontal -= .01f;
						if (scrollTimeThresholdHorizontal < 0.03f){
							scrollTimeThresholdHorizontal = 0.03f;
						}
					}
				} else {
					//Change of dir wtih thumbstick, so reset dwell time
					scrollTimeThresholdHorizontal = scrollTimeThreshold;
					stickHorizontalCounter = 0;
					stickHorizontalDir = currDir;
					MoveHorizontal(stickHorizontalDir);
				}
			}
		} else {
			//No horizontal input
			//Reset dwell timer
			scrollTimeThresholdHorizontal = scrollTimeThreshold;
			stickHorizontalCounter = 0;
		}
		
		prevStickHorizontal = h;
	}
	
	/// <summary>
	/// Each PanelOpened pushes the focus held before that panel opened; PanelClosed pops it.
	/// </summary>
	Stack<CompassReturnStack> m_ShowingPanels = new Stack<CompassReturnStack>();
	
	/// <summary>
	/// A child compass marked startHovered takes focus, and if several are marked, the last one
	/// found wins. A null panel pushes nothing.
	/// </summary>
	public void PanelOpened(UIPanel panelOpened)
	{		
		CompassReturnStack stackEntry = new CompassReturnStack();
		stackEntry.previousCompass = activeCompass;
		stackEntry.previousControl = activeControl;
		stackEntry.showingPanel = panelOpened;
		
		if (panelOpened == null){ return; }
		
		UIGamepadCompass[] allCompasses = panelOpened.gameObject.GetComponentsInChildren<UIGamepadCompass>();
		foreach(UIGamepadCompass compass in allCompasses){
			if (compass.startHovered){
				activeCompass = compass;
				activeControl = compass.gameObject.GetComponent<AutoSpriteControlBase>();
			}
		}
		
		m_ShowingPanels.Push(stackEntry);
	}
	
	public void PanelClosed()
	{
		CompassReturnStack stackEntry = m_ShowingPanels.Pop();
		activeCompass = stackEntry.previousCompass;
		activeControl = stackEntry.previousControl;
	}
	
}
