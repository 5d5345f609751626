/*
 * Turns each frame's keyboard, mouse, joystick and touch input into messages for the controlled
 * GameObject: thrust, rotation, thrust direction, targets and positions, loadout firing and camera
 * zoom. Start sets the default mode flags and loads the touch thrust curve, and the listeners
 * registered in OnEnable change those flags at run time. Update calls HandleInput only when a main
 * camera exists, and LateUpdate places any click effect that HandleInput flagged in the same
 * frame. HandleInput works through the input sources in a fixed order, so a later section can
 * resend thrust or rotation and override an earlier one in the same frame. Flags such as
 * m_UseMouseControls and m_UsingJoystickMovement persist between frames and are switched by
 * whichever device was used last.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class InputHandler : MonoBehaviour
{
   /// <summary>
   /// Every message is broadcast to this object, and Get3DMousePositionandAngle reads its transform
   /// directly, so it must be assigned before input runs.
   /// </summary>
   public GameObject m_GameObjectToControl; // the gameobject that we will affect
   /// <summary>
   /// When false, negative thrust from the thrust axis is clamped to zero and the reverse-thrust
   /// key is ignored in mouse mode.
   /// </summary>
   public bool m_AllowReverseThrust = true;
   /// <summary>
   /// Indexed by loadout slot 0-3; an InvalidKeyBind entry means the slot is never polled, so its
   /// trigger stays false.
   /// </summary>
   public Constants.KeyBindID[] m_FireLoadoutAxisNames = new Constants.KeyBindID[4]; // axis name to check for the different fire loadouts
   /// <summary>
   /// Read instead of m_FireLoadoutAxisNames while m_UseMouseControls is true, but whether a slot
   /// is polled at all is still decided by m_FireLoadoutAxisNames.
   /// </summary>
   public Constants.KeyBindID[] m_FireLoadoutMouseModeAxisNames = new Constants.KeyBindID[4]; // axis name to check for the different fire loadouts while in mouse mode

   /// <summary>
   /// Trigger states already sent; HandleFireLoadouts compares against these so a fire message goes
   /// out only when a slot's state changes.
   /// </summary>
   private bool[] m_LastFireTriggers = new bool[4];
   /// <summary>
   /// This frame's wanted trigger state per slot, cleared at the start of each HandleInput pass and
   /// refilled from the bindings.
   /// </summary>
   private bool[] FireTriggers = new bool[4];

   private bool m_UseMouseControls = false; // if we use mouse control, the mouse will control cairn position deltas from the center of the screen
   private bool m_ShipFollowsCursorInMouseMode = false; // if we use mouse control, will the ship follow the mouse cursor position?
   private bool m_UseDirectionalKeyControls = false; // if we use mouse control, will the keys be used as directionals?

   /// <summary>
   /// Screen position from the previous frame; any change switches to mouse control, and it is the
   /// screen point used for both the aim ray and the selection ray.
   /// </summary>
   private Vector3 m_LastMousePosition = Vector2.zero;
   /// <summary>
   /// World point on the ship's plane under the cursor, refreshed by Get3DMousePositionandAngle and
   /// sent as the position target.
   /// </summary>
   private Vector3 m_LastMousePosition3D = Vector3.zero;
   /// <summary>
   /// Time.fixedTime when the commander key went down, or -1 while no press is being tracked.
   /// </summary>
   private float m_ClickHeldTime = -1f;

   /// <summary>
   /// Set when either keyboard axis passes 0.5, and cleared by a nonzero thrust axis earlier in the
   /// same pass, by mouse movement or by the left stick.
   /// </summary>
   private bool m_UsingKeyboardMovement = false;
   /// <summary>
   /// Set when the stick passes the deadzone and cleared when the mouse moves; it selects the
   /// joystick input mode.
   /// </summary>
   private bool m_UsingJoystickMovement = false;
   /// <summary>
   /// Whether the stick was past the deadzone last frame, so HandleInput can catch the frame of
   /// release and send the change messages once.
   /// </summary>
   private bool m_LeftStickHeldLastFrame = false;

   private Vector3 m_ControlMousePosition;

   /// <summary>
   /// While true, HandleInput sends zero thrust and rotation every frame and skips all other input.
   /// </summary>
   private bool m_ControlsAreLocked = false;

   public int MouseModeMoveButton = 1; // in mouse mode, which mouse button do we use to move? 

   /// <summary>
   /// Enables the touch, commander-key and pinch-zoom sections of HandleInput.
   /// </summary>
   private bool m_UseMobileControls = false;

   public float doubleClickTolerance = 0.15f; // the maximum amount of time allowed between two clicks to register a double click
   /// <summary>
   /// Found by GameObject name the first time the mobile pointer path runs and reused afterwards;
   /// HandleLateInput needs it before it shows a click effect.
   /// </summary>
   private MobileControlFX m_MobileFXObject;

   /// <summary>
   /// Radius sent with the selection ray when testing which target was clicked.
   /// </summary>
   public float m_DragonLordTargetCheckRadius = 1.0f;

   /// <summary>
   /// Static, so every InputHandler shares one swivel state; it is true on each frame the swivel
   /// modifier key is held.
   /// </summary>
   private static bool m_IsInSwivelMode = false;
   public static bool swivelMode
   {
      get { return m_IsInSwivelMode; }
   }

   /// <summary>
   /// One point of the touch thrust curve: touch magnitudes (0-1) up to maxRange ramp toward
   /// thrustPercent. The lookup in HandleInput needs entries ordered by increasing maxRange.
   /// </summary>
   [System.Serializable]
   public class TouchRange
   {
      public float maxRange;
      public float thrustPercent;
   }

   public LayerMask m_DragonLordTargetLayerMask;
   /// <summary>
   /// With an empty array the touch lookup loop never runs and leaves the thrust value as it
   /// already was.
   /// </summary>
   public TouchRange[] m_TouchThrustRanges = new TouchRange[0];

   /// <summary>
   /// Checked once in Start; if the player has this option, the spell-slot hotkeys are enabled.
   /// </summary>
   private int m_UnlockedSpellsMissionOptionID = 4569;
   private bool m_OKToUseSpells = false;

   /// <summary>
   /// Target hit when the commander key went down, compared with later hits to tell a held click on
   /// one target from a new selection.
   /// </summary>
   GameObject m_ClickTarget = null;
   /// <summary>
   /// Raised in HandleInput after a position click and consumed by HandleLateInput in the same
   /// frame.
   /// </summary>
   bool m_PlayClickFX = false;

	// Use this for initialization
	virtual public void Start ()
   {
      // Mouse-move mode and cursor facing start on, and the mobile query below can then turn them
      // off.
      bool mouseMove = true;

      OnSetMouseMoveMode(ref mouseMove);
      OnSetAlwaysFaceMouse(ref mouseMove);
      OnSetAbsoluteKeyControls(ref mouseMove);

      mouseMove = GlobalSettings.GetIsRightClickThrusts();
      OnSetRightClickThrusts(ref mouseMove);

      bool useMobileControls = false;
      // Listeners may set the ref flag; if none does it stays false, and OnSetMobileControls then
      // leaves mouse control and cursor facing on.
      Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetMobileControls, ref useMobileControls);
      OnSetMobileControls(ref useMobileControls);

      // Loads the touch thrust curve from the settings option; OnLoadOptionsComplete repeats this
      // once options have loaded.
      ParseSettings();

      if (EndGamesAPIUtilities.GetHasOption(m_UnlockedSpellsMissionOptionID))
         m_OKToUseSpells = true;
   }
	
	// Update is called once per frame
   public void Update()
   {
      // HandleInput builds rays from Camera.main, so the whole pass is skipped on frames without
      // one.
      if (null != Camera.main)
      {
         HandleInput();
      }
   }

   public void LateUpdate()
   {
      // Runs after every Update, so a click effect flagged in HandleInput is placed with that
      // frame's cursor data.
      HandleLateInput();
   }

   public void OnEnable()
   {
      // Each listener added here is removed with the same key in OnDisable, so these messages only
      // change this component while it is enabled.
      Messenger<bool>.AddListener(this.gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
      Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetMouseMoveMode, OnSetMouseMoveMode);
      Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetAlwaysFaceMouse, OnSetAlwaysFaceMouse);
      Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetRightClickThrusts, OnSetRightClickThrusts);
      Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnSetAbsoluteKeyControls);
      Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
      Messenger.AddListener(this.gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
   }

   public void OnDisable()
   {
      Messenger<bool>.RemoveListener(this.gameObject, "SetPlayerControlsLocked", OnSetPlayerControlsLocked);
      Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetMouseMoveMode, OnSetMouseMoveMode);
      Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetAlwaysFaceMouse, OnSetAlwaysFaceMouse);
      Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetRightClickThrusts, OnSetRightClickThrusts);
      Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetAbsoluteKeyControls, OnSetAbsoluteKeyControls);
      Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetMobileControls, OnSetMobileControls);
      Messenger.RemoveListener(this.gameObject, "DrameLor:LoadOptionsComplete", OnLoadOptionsComplete);
   }

   /// <summary>
   /// Locking clears every trigger and flushes them through HandleFireLoadouts at once, because
   /// HandleInput returns early while locked and would not send the stop messages itself.
   /// </summary>
   private void OnSetPlayerControlsLocked(ref bool AreControlsLocked)
   {
      m_ControlsAreLocked = AreControlsLocked;
      if (m_ControlsAreLocked)
      {
         for (int i = 0; i < FireTriggers.Length; ++i)
         {
            FireTriggers[i] = false;
         }
         HandleFireLoadouts();
      }
   }

   /// <summary>
   /// HandleInput also forces this on whenever the mouse moves and off while the stick steers.
   /// </summary>
   private void OnSetMouseMoveMode(ref bool IsMouseMoveMode)
   {
      m_UseMouseControls = IsMouseMoveMode;
   }

   private void OnSetAlwaysFaceMouse(ref bool IsAlwaysFaceMouse)
   {
      m_ShipFollowsCursorInMouseMode = IsAlwaysFaceMouse;
   }

   private void OnSetRightClickThrusts(ref bool IsRightClickThrusts)
   {
   }

   private void OnSetAbsoluteKeyControls(ref bool IsAbsoluteKeysMode)
   {
   }

   /// <summary>
   /// Mobile and mouse modes are exclusive: turning mobile on disables mouse control and cursor
   /// facing, and turning it off enables both.
   /// </summary>
   private void OnSetMobileControls(ref bool IsMobileControlMode)
   {
      m_UseMobileControls = IsMobileControlMode;
      m_UseMouseControls = !IsMobileControlMode;
      m_ShipFollowsCursorInMouseMode = !IsMobileControlMode;
   }

   private void OnLoadOptionsComplete()
   {
      ParseSettings();
   }

   /// <summary>
   /// Reads every input source in turn and broadcasts the results; later sections can resend
   /// SetThrust or SetDesiredRotation and so override earlier values in the same frame.
   /// </summary>
   private void HandleInput()
   {
      float fThrust = 0f;
      float fRotate = 0f;
      bool bAfterburn = false;
      bool myLeftStickHeldThisFrame = false;
      bool bIsTypingInChat = false;

      // Listeners report whether chat has focus; then, or while locked, zero thrust and rotation
      // are sent so the ship stops instead of keeping its last values.
      Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetIsTypingChatInput, ref bIsTypingInChat);
      if (m_ControlsAreLocked || bIsTypingInChat)
      {
         Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref fThrust, ref bAfterburn, true);
         Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref fRotate, true);
         return;
      }

     
	 
	 // look for fire loadout trigger axes

      for (int i = 0; i < FireTriggers.Length; ++i)
      {
         // Triggers are rebuilt each pass; a slot without a binding stays false.
         FireTriggers[i] = false;
      }

      bool bClickToMove = GlobalSettings.GetClickToMove();


      // A nonzero thrust axis first clears keyboard movement, which the 0.5 check below may set
      // again in the same pass.
      fThrust = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyThrustAxisName);
      if (fThrust != 0f)
         m_UsingKeyboardMovement = false;

      fRotate = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyRotateAxisName);

      float joystickHorizontalRaw = UnityEngine.Input.GetAxisRaw("Horizontal");
      float joystickVerticalRaw = UnityEngine.Input.GetAxisRaw("Vertical");
      Vector2 joystickDirection = new Vector2(joystickHorizontalRaw, joystickVerticalRaw);
      // A threshold of 0.1 on the squared magnitude is a deadzone of about 0.316 stick deflection.
      if (joystickDirection.sqrMagnitude > 0.1f)
         m_UsingJoystickMovement = true;

      float keyboardForwardBack = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyKeyboardThrustAxisName);
      float keyboardRotate = fRotate;
      // Above 0.5 on either keyboard axis the keyboard forward/back value replaces thrust; with
      // the click-to-move setting on it also clears targets and broadcasts that the move position
      // was reached.
      if (Mathf.Abs(keyboardForwardBack) > 0.5f ||
         Mathf.Abs(keyboardRotate) > 0.5f)
      {
         m_UsingKeyboardMovement = true;
         fThrust = keyboardForwardBack;

         if (bClickToMove)
         {
            bool stopClickTarget = false;
            Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref stopClickTarget, true);

            Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
         }
      }

      // Applied before the later sections, which check m_AllowReverseThrust again on their own
      // values.
      if (!m_AllowReverseThrust && fThrust < 0f)
         fThrust = 0f;

      // see if we are trying to fire any loadouts
      for (int i = 0; i < 4; ++i)
      {
         if (HasLoadoutFireAxis(i))
            FireTriggers[i] = IsLoadoutFireAxisHeld(i);
      }

      bAfterburn = false;
      if (bAfterburn && fThrust == 0f)
         fThrust = 1f;

      // use spells if we have them unlocked
      if (m_OKToUseSpells)
      {
         // Both branches send the same hotkeys: slot 1 as loadout button 4 and slot 2 as button 5,
         // past the fire loadout slots 0-3.
         if (m_UseMouseControls && m_ShipFollowsCursorInMouseMode)
         {
            // KeyBind: KeyUseSpellSlot1AxisName  Slot 1
            if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot1AxisName))
            {
               int button = 4;
               Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref button);
            }

            // KeyBind: KeyUseSpellSlot2AxisName  Slot 2
            if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot2AxisName))
            {
               int button = 5;
               Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref button);
            }
         }
         else
         {
            // KeyBind: KeyUseSpellSlot1AxisName  Slot 1
            if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot1AxisName))
            {
               int button = 4;
               Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref button);
            }

            // KeyBind: KeyUseSpellSlot2AxisName  Slot 2
            if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyUseSpellSlot2AxisName))
            {
               int button = 5;
               Messenger<int>.BroadcastToAllListeners("LoadoutButtonHotkeyed", ref button);
            }
         }
      }



      bool bUsingFlightStick = false;
      float myLeftStickMagnitude = 0f;

      // Any cursor movement returns control to the mouse: a target set during joystick use is
      // cleared, AI override is released, and the keyboard and joystick flags drop.
      Vector3 currentMousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
      if (currentMousePosition != m_LastMousePosition)
      {
         if (m_UsingJoystickMovement)
         {
            GameObject nullTarget = null;
            Messenger<GameObject>.Broadcast(m_GameObjectToControl, MsgKeys.SetDragonLordModeNewTarget, ref nullTarget, true);
         }

         bool userControlled = false;
         Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref userControlled, true);
         m_UsingJoystickMovement = false;
         m_LastMousePosition = currentMousePosition;
         m_UseMouseControls = true;
         m_UsingKeyboardMovement = false;
      }

      // Mode priority is joystick, then mouse or directional keys (MouseKeyboard with
      // click-to-move on, Mouse otherwise), and Input_CTM otherwise.
      InputAdapter.InputType inputType = InputAdapter.InputType.Input_CTM;
      if (m_UsingJoystickMovement)
         inputType = InputAdapter.InputType.Input_Joystick;
      else if (m_UseMouseControls || m_UseDirectionalKeyControls)
         inputType = bClickToMove ? InputAdapter.InputType.Input_MouseKeyboard : InputAdapter.InputType.Input_Mouse;
      InputAdapter.SetCurrentInputMode(inputType);

      // Begin Left-stick control
      if (m_UsingJoystickMovement || m_LeftStickHeldLastFrame)
      {
         bool innerbUsingFlightStick = (joystickDirection.sqrMagnitude > 0.1f);
         // Swivel state here is last frame's, since it is updated further down; while swiveling
         // the stick does not steer and its angle is used by the swivel block instead.
         if (innerbUsingFlightStick && !m_IsInSwivelMode)
         {
            myLeftStickHeldThisFrame = true;

            // do flight-stick things
            m_UseMouseControls = false;
            m_UsingKeyboardMovement = false;

            // first, update thrust direction of ship
            float joyMagnitude = joystickDirection.magnitude;
            if (joyMagnitude > Mathf.Epsilon)
            {
               // Normalized because magnitude goes separately through SetThrust; a stick at (0.6,
               // 0.8) gives that unit direction, an angle near 53 degrees and thrust 1.
               joystickDirection /= joyMagnitude;
               
               Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref joystickDirection, true);

               // now, desired rotation of ship
               float angle = AngleFromDirection(joystickDirection);
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref angle, true);
            }

            // lastly, thrust based on stick distance
            myLeftStickMagnitude = Mathf.Clamp01(joyMagnitude);
         }
         else
         {
            myLeftStickMagnitude = 0f;
         }
         // if our 'flight' status changed, update mouse cursor state
         if (innerbUsingFlightStick != m_LeftStickHeldLastFrame)
         {
            bool goodToShowDLCursor = innerbUsingFlightStick || GlobalSettings.GetClickToMove();
            Messenger<bool>.BroadcastToAllListeners(MsgKeys.SetMobileControls, ref goodToShowDLCursor);
            if (innerbUsingFlightStick)
            {
               Messenger<bool>.Broadcast(m_GameObjectToControl, MsgKeys.ToggleDragonLordMode, ref goodToShowDLCursor, true);
               bool bStopAI = false;
               Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref bStopAI, true);

               Messenger.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePositionArrived);
            }
            Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref innerbUsingFlightStick, true);
            if (!innerbUsingFlightStick)
            {
               Messenger<bool>.Broadcast(m_GameObjectToControl, MsgKeys.ToggleDragonLordMode, ref goodToShowDLCursor, true);
            }

            // After either change, cursor facing is set from the click-to-move setting.
            m_ShipFollowsCursorInMouseMode = !GlobalSettings.GetClickToMove();
            
         }

         // set thrust magnitude last
         Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref myLeftStickMagnitude, ref bAfterburn, true);
         float desiredRotateScale = 1.0f;
         Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotateScale", ref desiredRotateScale, true);

         // Must come after the change check above, which compares against the old value.
         m_LeftStickHeldLastFrame = innerbUsingFlightStick;
      }
      // End Left-stick control

      // Start mouse/keyboard control
      if (m_UseMouseControls)
      {
         // Thrust here is all or nothing: 1 while the thrust key is held, -1 while reverse is held
         // and allowed (reverse wins when both are held), otherwise 0.
         bAfterburn = checkForAfterburner();

         bool moveForward = InputAdapter.GetKey(Constants.KeyBindID.KeyThrustName) &&
                            (!UIManager.Exists() || !UIManager.instance.DidPointerHitUI(0));
         bool keyboardForward = InputAdapter.GetKey(Constants.KeyBindID.KeyThrustName);
         bool keyboardBackward = InputAdapter.GetKey(Constants.KeyBindID.KeyReverseThrustName);

         // are we controlling the ship with the mouse?
         if (m_ShipFollowsCursorInMouseMode && (!m_UsingKeyboardMovement && !m_UsingJoystickMovement))
         {
            float fAngle = 0f;
            if (Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref fAngle))
            {
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref fAngle, true);
               bUsingFlightStick = true;
            }
         }

         if (!m_UseDirectionalKeyControls)
         {
            myLeftStickMagnitude = (moveForward || keyboardForward || bAfterburn) ? 1f : 0f;
            if (m_AllowReverseThrust && keyboardBackward)
               myLeftStickMagnitude = -1f;

            Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref myLeftStickMagnitude, ref bAfterburn, true);
         }
      }
      // End mouse/keyboard control

      if (!bUsingFlightStick && !m_UseMobileControls || m_UsingKeyboardMovement)
      {
         bool bUserControlled = true;
         Messenger<bool>.Broadcast(m_GameObjectToControl, "JoystickOverridesAI", ref bUserControlled, true);

         if (m_UsingKeyboardMovement && bClickToMove)
         {
            // Convert 2-axis direction input into ship thrust + rotation
            fThrust = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyThrustAxisName);
            fRotate = InputAdapter.GetAxisRaw(Constants.KeyBindID.KeyRotateAxisName);

            // Eight-way heading, counter-clockwise from +x: positive rotate points along +x and
            // positive thrust along +y, so rotate -1 with thrust 1 gives 135. Positive rotate
            // alone keeps the initial 0; no input keeps the last rotation and thrust magnitude.
            bool bHasCompositeRotation = true;
            float angleFromComposite = 0f;
            if (fRotate > Mathf.Epsilon)
            {
               if (fThrust > Mathf.Epsilon)
               {
                  angleFromComposite = 45f;
               }
               else if (fThrust < -Mathf.Epsilon)
               {
                  angleFromComposite = 315f;
               }
            }
            else if (fRotate < -Mathf.Epsilon)
            {
               if (fThrust > Mathf.Epsilon)
               {
                  angleFromComposite = 135f;
               }
               else if (fThrust < -Mathf.Epsilon)
               {
                  angleFromComposite = 225f;
               }
               else
               {
                  angleFromComposite = 180f;
               }
            }
            else if (fThrust > Mathf.Epsilon)
            {
               angleFromComposite = 90f;
            }
            else if (fThrust < -Mathf.Epsilon)
            {
               angleFromComposite = 270f;
            }
            else
               bHasCompositeRotation = false;

            if (bHasCompositeRotation)
            {
               myLeftStickMagnitude = 1f;
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref angleFromComposite, true);
            }

            if (bClickToMove)
            {
               // Normalize leaves a zero vector at zero, so with no keys a zero direction is sent.
               Vector2 val = new Vector2(fRotate, fThrust);
               val.Normalize();
               Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref val, true);
            }

            Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref myLeftStickMagnitude, ref bAfterburn, true);
         }
         else
         {
            // Non-click-to-move or non-keyboard frames pass the raw axes straight through.
            Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref fThrust, ref bAfterburn, true);
            Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref fRotate, true);
         }
      }

      // MOBILE - touch controls
      if (m_UseMobileControls)
      {
         // update thrust off touchpad
         bool canStillUseMouse = false;
         bool doingArcballStuff = false;
         // Touchpad path, used when the touchpad is active with the mobile joystick setting on, or
         // on the WIIU platform.
         if ((TouchpadController.IsActive && GlobalSettings.GetMobileJoystick()) ||
             (PlatformExtraInfo.GetPlatform(true) == PlatformExtraInfo.Platform.WIIU))
         {
            if (TouchpadController.InUse)
            {
               myLeftStickHeldThisFrame = true;
               // Piecewise-linear lookup: below the first maxRange thrust lerps up from 0, between
               // entries it lerps from the previous thrustPercent, and past the earlier ranges the
               // last entry's thrustPercent applies without lerping. With ranges 0.3/0.5 and 1/1,
               // a touch of 0.15 gives Lerp(0, 0.5, 0.5) = 0.25 and a touch of 0.6 gives 1.
               float rangePercent = Mathf.Clamp01(TouchpadController.LastTouchMagnitude);
               float lastRange = 0f;
               float lastValue = 0f;
               for (int i = 0; i < m_TouchThrustRanges.Length; ++i)
               {
                  if (i == m_TouchThrustRanges.Length - 1)
                  {
                     myLeftStickMagnitude = m_TouchThrustRanges[i].thrustPercent;
                     break;
                  }
                  else if (rangePercent < m_TouchThrustRanges[i].maxRange)
                  {
                     myLeftStickMagnitude = m_TouchThrustRanges[i].maxRange > lastRange ? Mathf.Lerp(lastValue, m_TouchThrustRanges[i].thrustPercent, (rangePercent - lastRange) / (m_TouchThrustRanges[i].maxRange - lastRange)) : m_TouchThrustRanges[i].thrustPercent;
                     break;
                  }

                  lastValue = m_TouchThrustRanges[i].thrustPercent;
                  lastRange = m_TouchThrustRanges[i].maxRange;
               }

               // given thrust, tell the ship to thrust towards our target
               Vector2 pDir = TouchpadController.LastTouchDirection;
               Messenger<Vector2>.Broadcast(m_GameObjectToControl, "SetThrustDirection", ref pDir, true);
            }
            else
               canStillUseMouse = true;
            
            
            // A live target controls rotation unless the ship is super thrusting, when the touch
            // direction steers it instead.
            bool superThrusting = false;
            Messenger<bool>.Broadcast(m_GameObjectToControl, "IsSuperThrusting", ref superThrusting, true);

            // and update our rotation desires towards that thrust direction
            Transform liveTarget = null;
            if (!superThrusting)
            {
               Messenger<Transform>.Broadcast(m_GameObjectToControl, "GetLiveTarget", ref liveTarget, true);
            }
            if (null != liveTarget)
            {
               CalculateAndSetDesiredRotation(liveTarget, m_GameObjectToControl);
            }
            else if (TouchpadController.InUse)
            {
               float angle = AngleFromDirection(TouchpadController.LastTouchDirection);
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref angle, true);
               float desiredScale = 1f;
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotateScale", ref desiredScale, true);
            }
            // give the finalized thrust values to cairn
            Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref myLeftStickMagnitude, ref bAfterburn, true);

         }
         else if (ArcballController.IsActive && GlobalSettings.GetMobileJoystick())
         {
            // Magnitude and heading are updated only while the arcball is touched, but rotate and
            // thrust are sent every frame.
            if (ArcballController.InUse)
            {
               myLeftStickMagnitude = Mathf.Clamp01(ArcballController.LastTouchMagnitude);
               float angle = AngleFromDirection(ArcballController.LastTouchDirection);
               Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref angle, true);
            }

            Messenger<float>.Broadcast(m_GameObjectToControl, "SetRotate", ref fRotate, true);
            Messenger<float, bool>.Broadcast(m_GameObjectToControl, "SetThrust", ref myLeftStickMagnitude, ref bAfterburn, true);
         }
         else
         {
            // Without a touch controller the mobile path falls back to pointer clicks, and
            // doingArcballStuff marks this fallback.
            canStillUseMouse = true;
            doingArcballStuff = true;
         }

         if (canStillUseMouse || doingArcballStuff)
         {
            if (null == m_MobileFXObject)
            {
               GameObject fxObject = GameObject.Find("MobileControlFX");
               if (null != fxObject)
                  m_MobileFXObject = fxObject.GetComponent<MobileControlFX>();
            }

            bool isKeyHeld = InputAdapter.GetKey(Constants.KeyBindID.KeyCommanderKeyCTM);
            bool wasKeyDown = InputAdapter.GetKeyDown(Constants.KeyBindID.KeyCommanderKeyCTM);
            bool wasKeyUp = InputAdapter.GetKeyUp(Constants.KeyBindID.KeyCommanderKeyCTM);

            if (wasKeyDown)
            {
               // Fixed time of the press; only compared against -1 below to know a press is being
               // tracked.
               m_ClickHeldTime = Time.fixedTime;
            }

            bool newTargetSelected = InputAdapter.GetKeyDown(Constants.KeyBindID.KeySelectTarget);

            // Clicks over any UI element are ignored so they do not also move or target.
            if (newTargetSelected || isKeyHeld || wasKeyDown || wasKeyUp)
            {
               if (!UIManager.Exists() || !UIManager.instance.DidAnyPointerHitUI())
               {
                  GameObject newTarget = null;
                  bool clickedHeldTarget = false;
                  // first check to see if we clicked on a target
                  if (canStillUseMouse)
                  {
                     if (newTargetSelected)
                     {
                        // The ray uses the recorded mouse position, the same screen point used for
                        // aiming.
                        Ray ms_DragonLordSelectionRay = Camera.main.ScreenPointToRay(m_LastMousePosition);
                        Messenger<Ray, float, LayerMask, GameObject>.Broadcast(m_GameObjectToControl, MsgKeys.DragonLordModeTestTargetClick, ref ms_DragonLordSelectionRay, ref m_DragonLordTargetCheckRadius, ref m_DragonLordTargetLayerMask, ref newTarget, true);
                     }

                     // A press remembers what it hit; while held, hitting that same target again
                     // when it is not already the live target sets clickedHeldTarget, which blocks
                     // position targeting.
                     if (wasKeyDown)
                        m_ClickTarget = newTarget;

                     Transform realTarget = null;
                     Messenger<Transform>.Broadcast(m_GameObjectToControl, "GetLiveTarget", ref realTarget, true);
                     if (null != newTarget && realTarget != newTarget)
                        clickedHeldTarget = (newTarget == m_ClickTarget);
                     if (wasKeyUp && newTarget == m_ClickTarget)
                        m_ClickTarget = null;
                     else if (!newTargetSelected)
                        newTarget = null;
                  }

                  // Precedence groups this as (selection hit a target) or not in the fallback
                  // mode; outside the fallback the possibly null target is sent on every key
                  // event.
                  if (newTargetSelected && null != newTarget || !doingArcballStuff)
                  {
                     Messenger<GameObject>.Broadcast(m_GameObjectToControl, MsgKeys.SetDragonLordModeNewTarget, ref newTarget, true);
                  }
                  else if (!clickedHeldTarget && !newTargetSelected)
                  {
                     // didn't hit a tracked target, go for a position target

                     Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref fRotate);
                     Messenger<Vector3>.Broadcast(m_GameObjectToControl, MsgKeys.SetDragonLordModePosition, ref m_LastMousePosition3D, true);

                     if (m_ClickHeldTime != -1 && wasKeyUp)
                     {
                        m_ClickHeldTime = -1;
                        Messenger.BroadcastToAllListeners(MsgKeys.MouseButtonReleased);
                     }
                     else if (!newTargetSelected)
                        m_PlayClickFX = true;
                  }
               }
            }

            // Cleared again here because the branch above may not run, for example when the
            // pointer is over UI.
            if (wasKeyUp)
               m_ClickHeldTime = -1;

            // A remembered press target is dropped once the key is neither held, pressed nor
            // released this frame.
            if (null != m_ClickTarget && !isKeyHeld && !wasKeyUp && !wasKeyDown)
            {
               m_ClickTarget = null;
            }

         }

      }

      // set swivel mode based on keystate
      bool bWasInSwivelMode = m_IsInSwivelMode;
      // While the modifier is held the ship faces the stick direction or the cursor, and targets
      // are cleared every frame; if the cursor ray misses the plane the angle stays 0.
      if (InputAdapter.GetKey(Constants.KeyBindID.KeySwivelModeModifier))
      {
         m_IsInSwivelMode = true;
         float angle = 0f;

         if (m_UsingJoystickMovement)
         {
            angle = AngleFromDirection(joystickDirection);
         }
         else
         {
            Get3DMousePositionandAngle(ref m_LastMousePosition3D, ref angle);
         }
         bool stopClickTarget = false;
         Messenger<float>.Broadcast(m_GameObjectToControl, "SetDesiredRotation", ref angle, true);
         Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref stopClickTarget, true);

      }
      else
      {
         m_IsInSwivelMode = false;
      }
      // SwivelModeActive is sent only on the frame the state changes.
      if (bWasInSwivelMode != m_IsInSwivelMode)
         Messenger<bool>.Broadcast(m_GameObjectToControl, "SwivelModeActive", ref m_IsInSwivelMode, true);

      // Pressing 'A or Cross' will target the closest enemy.
      if (InputAdapter.GetKeyDown(Constants.KeyBindID.KeyGetClosestTarget))
      {
         // The ClearTargets flag is true here, where the movement and swivel paths send false.
         bool bclearTargets = true;
         Messenger<bool>.Broadcast(m_GameObjectToControl, "ClearTargets", ref bclearTargets, true);
      }

      // See if we need to update loadout button state
      bool bFiredOK = HandleFireLoadouts();
      // are we holding a loadout button?

      // check for two-finger touch pinch to zoom
      if (m_UseMobileControls && !myLeftStickHeldThisFrame && !bFiredOK)
      {
         // Pinch zoom runs only on mobile when no stick or touchpad steering happened and no
         // loadout is held or firing.
         bool loadoutFiring = false;
         Messenger<bool>.Broadcast(m_GameObjectToControl, "IsAnyLoadoutFiring", ref loadoutFiring, true);


         if (!loadoutFiring && Input.multiTouchEnabled && Input.touchCount == 2)
         {
            Touch touchA = Input.GetTouch(0);
            Touch touchB = Input.GetTouch(1);

            Vector2 distVector = touchA.position - touchB.position;
            Vector2 lasDistVector = (touchA.position - touchA.deltaPosition) - (touchB.position - touchB.deltaPosition);
            // Change in finger separation since last frame divided by 200; fingers moving 100
            // pixels further apart give +0.5.
            float distDelta = (distVector.magnitude - lasDistVector.magnitude) / 200f;
            Messenger<float>.BroadcastToAllListeners("ZoomCamera", ref distDelta);
         }
      }
   }

   private void HandleLateInput()
   {
      // The flag is cleared first, so each click yields at most one effect even when the FX object
      // is missing.
      if(m_PlayClickFX)
      {
         m_PlayClickFX = false;
         
         if(null != m_MobileFXObject && null != m_MobileFXObject.GetClickToMoveObject())
         {
            Vector3 wPos = m_LastMousePosition3D;
            float angle = 0f;
            // The raycast refreshes wPos from the cursor; if it misses, the stored 3D position is
            // sent unchanged.
            Get3DMousePositionandAngle(ref wPos, ref angle);
            Messenger<Vector3>.BroadcastToAllListeners(MsgKeys.UpdateClickToMovePosition, ref wPos);
         }
      }
   }

   /// <summary>
   /// Sends messages only for slots whose trigger changed since the last call, then stores the new
   /// state, and returns true if any slot is now held. Connected clients get both the network and
   /// the local trigger message.
   /// </summary>
   private bool HandleFireLoadouts()
   {
      bool bFoundLoadoutAxisDown = false;
      // look for fire loadout trigger axes
      for (int i = 0; i < 4; ++i)
      {
         if (FireTriggers[i] != m_LastFireTriggers[i])
         {
            // broadcast fire-loadout state changes to cairn
            bool bShouldFire = FireTriggers[i];
            int iLoadoutNumber = i;
            bool bDidFire = false;
            // network version
            if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
            {
               Messenger<int, bool>.Broadcast(m_GameObjectToControl, "FireLoadoutNetwork", ref iLoadoutNumber, ref bShouldFire, true);
            }

            // single player version
            Messenger<int, bool, bool>.Broadcast(m_GameObjectToControl, "FireLoadoutTrigger", ref iLoadoutNumber, ref bShouldFire, ref bDidFire, true);
            
            m_LastFireTriggers[i] = FireTriggers[i];
         }

         // see if this guy is firing
         if (m_LastFireTriggers[i])
            bFoundLoadoutAxisDown = true;
      }
      return bFoundLoadoutAxisDown;
   }

   private bool checkForAfterburner()
   {
      return false;
   }

   #region INPUT CHECKS
   /// <summary>
   /// Only the non-mouse binding array is checked, even in mouse mode.
   /// </summary>
   private bool HasLoadoutFireAxis(int axis)
   {
      return m_FireLoadoutAxisNames[axis] != Constants.KeyBindID.InvalidKeyBind;
   }

   private bool IsLoadoutFireAxisHeld(int axis)
   {
      // Keyed firing is off during touchpad steering, and holding the upgrade modifier also blocks
      // it.
      if (TouchpadController.IsActive && GlobalSettings.GetMobileJoystick())
         return false;

      bool holdingMod = InputAdapter.GetKey(Constants.KeyBindID.KeyJoystickUpgradeButtonModifier);
      Constants.KeyBindID keyID = !m_UseMouseControls ? m_FireLoadoutAxisNames[axis] : m_FireLoadoutMouseModeAxisNames[axis];
      return InputAdapter.GetKey(keyID) && !holdingMod;
   }
   #endregion

   #region MOUSE INPUT
   /// <summary>
   /// Intersects the cursor ray with the plane through the ship whose normal is the z axis, and
   /// returns the hit point and the heading from ship to that point. If the ray is parallel or
   /// points away, the outputs are left unchanged and false is returned.
   /// </summary>
   private bool Get3DMousePositionandAngle(ref Vector3 Position, ref float Angle)
   {
      Vector3 shipPos = m_GameObjectToControl.transform.position;

      // build a plane based on the location of the ship, facing the camera
      Plane aimPlane = new Plane(new Vector3(0f, 0f, 1f), shipPos);
      Ray mouseRay = Camera.main.ScreenPointToRay(m_LastMousePosition);

      float rayCastDistance;
      if (aimPlane.Raycast(mouseRay, out rayCastDistance))
      {
         // get the position we should face
         Vector3 mouse3DPosition = mouseRay.origin + mouseRay.direction * rayCastDistance;

         Vector2 shipPosition = new Vector2(shipPos.x, shipPos.y);
         Vector2 shipToMouse = (new Vector2(mouse3DPosition.x, mouse3DPosition.y)) - shipPosition;
         shipToMouse.Normalize();

			// calculate mouse angle using 3d coords
         float fAngle = AngleFromDirection(shipToMouse);

         // copy output
         Position = mouse3DPosition;
         Angle = fAngle;
         return true;
      }

      return false;
   }

   /// <summary>
   /// Heading in degrees 0-360, counter-clockwise from +x. Vector2.Angle gives only 0-180, so
   /// negative y is mirrored: (0, -1) gives 90, then 270.
   /// </summary>
   public static float AngleFromDirection(Vector2 direction)
   {
      float fAngle = Vector2.Angle(Vector2.right, direction);
      if (direction.y < 0f)
      {
         fAngle = 360f - fAngle;
      }
      return fAngle;
   }
   #endregion

   #region SETTINGS
   /// <summary>
   /// Reads the touchthrust extra as comma-separated maxRange/thrustPercent pairs such as
   /// "0.3/0.5,1/1", using the invariant culture so '.' is the decimal point. Pairs without exactly
   /// one '/' are skipped, a malformed number makes float.Parse throw, and order is kept as listed.
   /// </summary>
   protected void ParseSettings()
   {
      QuavaVoAPIModels.Option resOption = null;
      // Returns early, keeping the current ranges, if the option cannot be fetched or has no
      // touchthrust extra.
      if (!EndGamesAPIUtilities.GetOption((int)Constants.Options.Settings, out resOption, ENDGames.Localization.Locale.xx) || !resOption.HasExtra("touchthrust"))
         return;

      List<TouchRange> touchRanges = new List<TouchRange>();

      string[] ranges = resOption.GetExtra("touchthrust").Split(',');
      for (int i = 0; i < ranges.Length; ++i)
      {
         string[] range = ranges[i].Split('/');
         if (2 == range.Length)
         {
            TouchRange tr = new TouchRange();
            tr.maxRange = float.Parse(range[0], System.Globalization.CultureInfo.InvariantCulture);
            tr.thrustPercent = float.Parse(range[1], System.Globalization.CultureInfo.InvariantCulture);
            touchRanges.Add(tr);
         }
      }

      // An extra where no pair parsed leaves the existing curve in place.
      if (touchRanges.Count > 0)
         m_TouchThrustRanges = touchRanges.ToArray();
   }
   #endregion

   /// <summary>
   /// Turns objectToMove toward target in the XY plane and sets a rotate scale from the angle
   /// between that direction and its transform.right: under 10 degrees the scale is 0, from 10 to
   /// 20 it ramps to 1, above that it stays 1, so 15 degrees gives 0.5. On a server or cell server
   /// both thresholds are 360, so the scale is always 0.
   /// </summary>
   public static void CalculateAndSetDesiredRotation(Transform target, GameObject objectToMove)
   {
      Vector3 targetDirection = (target.position - objectToMove.transform.position);
      // z is zeroed so height differences do not change the heading; a target at the same XY point
      // gives a zero vector and an angle of 0.
      targetDirection.z = 0f;
      targetDirection.Normalize();

      float angle = AngleFromDirection(new Vector2(targetDirection.x, targetDirection.y));
      Messenger<float>.Broadcast(objectToMove, "SetDesiredRotation", ref angle, true);

      // only do this super over-ride when on single-player
      float dot = Vector3.Angle(targetDirection, objectToMove.transform.right);
      float desiredScale = 1f;
      float minRotateAngle = 10f;
      float minSlowdownAngle = 20f;
      if (uLink.Network.isServerOrCellServer)
      {
         minRotateAngle = 360f;
         minSlowdownAngle = 360f; // no rotate slow-down via dot on server-side IRIS swarm
      }

      if (dot < minRotateAngle)
      {
         desiredScale = 0f;
      }
      else if (dot < minSlowdownAngle)
      {
         desiredScale = Mathf.Lerp(0f, 1f, (dot - minRotateAngle) / (minSlowdownAngle - minRotateAngle));
      }

      Messenger<float>.Broadcast(objectToMove, "SetDesiredRotateScale", ref desiredScale, true);
   }
}
