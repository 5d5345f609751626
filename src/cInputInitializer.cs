/*
 * Sets up the cInput key and axis bindings once for the whole run of the game. Awake keeps a
 * single instance alive across scene loads and destroys any later copy. Start initializes cInput,
 * allows one key to serve several actions, and then registers three binding sets in order:
 * keyboard and mouse, click to move, and joystick. Each binding is stored in cInput under a name
 * from Constants, and that name is also recorded in InputAdapter under its input type and a
 * KeyBindID. One KeyBindID therefore leads to a different cInput name, and so to different keys,
 * in each input scheme.
 */
using UnityEngine;

/// <summary>
/// Initializes the cInput.
/// 
/// We declare the alternate keys in order for PC, Click To Move, and Joystick here. The user cannot reassign key bindings there fore
/// we need to only declare the inputs once.
/// </summary>
public class cInputInitializer : MonoBehaviour
{
	/// <summary>
	/// Protected and not serialized, so only code in this class or a subclass can turn it on. While
	/// it is false, Start skips all cInput setup on any platform that
	/// PlatformExtraInfo.IsMobile(true) reports as mobile.
	/// </summary>
	protected bool m_EnableOnMobile = false;
    protected static bool sm_IsClickToMove = true;
    /// <summary>
    /// Static reference to the first initializer that ran Awake. Because it is static and never
    /// cleared here, any copy of this component in a scene loaded later sees it set and removes
    /// itself.
    /// </summary>
    protected static cInputInitializer sm_This;

    /// <summary>
    /// Runs before Start, so the duplicate check happens before any bindings are registered.
    /// </summary>
    void Awake()
	{
		// make sure we don't have a second initializer in the scene
		if ( null != sm_This )
		{
			// Removes the whole duplicate game object at once. Its Start never runs, so it cannot
			// call cInput.Init or register the bindings a second time.
			DestroyImmediate(gameObject);
			// Returning here keeps sm_This pointing at the surviving instance rather than at the
			// object that was just destroyed.
			return;
		}
		
		sm_This = this;
		// Keeps the first initializer alive across scene changes, so the bindings are set up only
		// once per run.
		DontDestroyOnLoad(gameObject);
		
	}
	
	// Use this for initialization
	void Start ()
	{
		// hack because i cant get cinput to load on mobile platforms
		if (m_EnableOnMobile || !PlatformExtraInfo.IsMobile(true))
		{
			// Init has to run before SetKeys, since every SetKey, SetAxis and ForbidKey call below
			// acts on the state it creates.
			cInput.Init();
			// Needed because several actions below share one key. Mouse0 is both primary fire and
			// select target in click to move. Joy1 Axis 7+ is both send home and menu up. UpArrow
			// is both click-to-move thrust and keyboard-mode thrust.
			cInput.allowDuplicates = true;
			
			// Registers all three binding sets into the one cInput setup.
			SetKeys();
		}
	}

    // Set the keys for all input systems
    //
    // !!! Constants SET HERE SHOULD MATCH SETTINGS IN cInputExtension.cs !!!
	private static void SetKeys()
	{
		// The order matters for two keyboard-mode names. Both the legacy and click-to-move sets
		// bind the same Constants names, so the click-to-move calls set them again after the
		// legacy calls.
		SetLegacyKeys();
		SetClickToMoveKeys();
		SetJoystickKeys();
	}
			
	// Keyboard keys
	// @deprecated in unity 4
	private static void SetLegacyKeys()
	{
		// Registers LeftControl as a cInput modifier key. The click-to-move set registers it
		// again.
		cInput.AddModifier(KeyCode.LeftControl);

        #region Set the Keys in the cInput
		// primary fire
		string inputName = string.Empty;
		// Each binding follows the same two steps. SetKey stores the cInput name with a primary
		// key and an optional alternate key, and AddKeyName maps the shared KeyBindID to that name
		// for this input type.
		inputName = Constants.KeyFireDragonPrimary;
        // Q is the alternate key, so either the left mouse button or Q fires.
        cInput.SetKey(inputName, "Mouse0", "Q");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireDragonPrimary, inputName);
		
		// secondary fire
        inputName = Constants.KeyFireDragonSecondary;
        cInput.SetKey(inputName, "W", "X");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireDragonSecondary, inputName);

		// primary weapon fire
		inputName = Constants.KeyFireWeaponPrimary;
        cInput.SetKey(inputName, "E", "C");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireWeaponPrimary, inputName);
		
		// secondary weapon fire
		inputName = Constants.KeyFireWeaponSecondary;
        cInput.SetKey(inputName, "R", "V");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireWeaponSecondary, inputName);
	
		// thrust
		inputName = Constants.KeyThrustName;
        // Thrust uses the right mouse button or LeftShift. The thrust axis further down pairs it
        // with reverse thrust on Space.
        cInput.SetKey(inputName, "Mouse1", "LeftShift");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyThrustName, inputName);
		
		// reverse thrust
		inputName = Constants.KeyReverseThrustName;
        cInput.SetKey(inputName, "Space");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyReverseThrustName, inputName);
		
		// rotate left
		inputName = Constants.KeyRotateLeft;
		cInput.SetKey(inputName, "LeftArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateLeft, inputName);
		
		// rotate right
		inputName = Constants.KeyRotateRight;
		cInput.SetKey(inputName, "RightArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateRight, inputName);
		
		// ping on mini map
		inputName = Constants.KeyClickModifierPingMiniMap;
		// Either Alt key can be held as the minimap ping modifier.
		cInput.SetKey(inputName, "LeftAlt", "RightAlt");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyClickModifierPingMiniMap, inputName);
		
		// use item in spell slot 1
		inputName = Constants.KeyUseSpellSlot1AxisName;
        cInput.SetKey(inputName, "D");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUseSpellSlot1AxisName, inputName);
		
		// use potion
		inputName = Constants.KeyUseSpellSlot2AxisName;
        cInput.SetKey(inputName, "F");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUseSpellSlot2AxisName, inputName);
		
		// Fire flying potion
		inputName = Constants.KeyFirePotionPrimary;
        cInput.SetKey(inputName, "G");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFirePotionPrimary, inputName);
		
		// Fire Ground Placeable Potion
		inputName = Constants.KeyFirePotionSecondary;
        cInput.SetKey(inputName, "H");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFirePotionSecondary, inputName);
		
		// Upgrade Dragon primary
		inputName = Constants.KeyUpgradeDragonPrimary;
        // The number keys do not follow the order of the code. 1 and 2 upgrade the dragon, 4 and 5
        // upgrade the weapon, and 3 upgrades the hull.
        cInput.SetKey(inputName, "Alpha1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeDragonPrimary, inputName);
		
		// Upgrade Dragon secondary
		inputName = Constants.KeyUpgradeDragonSecondary;
		cInput.SetKey(inputName, "Alpha2");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeDragonSecondary, inputName);

        // Upgrade Weapon Primary
        inputName = Constants.KeyUpgradeWeaponPrimary;
		cInput.SetKey(inputName, "Alpha4");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeWeaponPrimary, inputName);
		
		// Upgrade Weapon Secondary
		inputName = Constants.KeyUpgradeWeaponSecondary;
		cInput.SetKey(inputName, "Alpha5");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeWeaponSecondary, inputName);

        // Upgrade hull
        inputName = Constants.KeyUpgradeHull;
        cInput.SetKey(inputName, "Alpha3");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyUpgradeHull, inputName);
		
		// Send dragon to base
		inputName = Constants.KeyFireHome;
        cInput.SetKey(inputName, "T");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyFireHome, inputName);
		
		// Help
		inputName = Constants.KeyHelp;
        cInput.SetKey(inputName, "F1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyHelp, inputName);
		
		// Full screen
		inputName = Constants.KeyToggleFullScreen;
        cInput.SetKey(inputName, "F9");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyToggleFullScreen, inputName);

		// Toggle UI
		inputName = Constants.KeyToggleUI;
        cInput.SetKey(inputName, "BackQuote");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyToggleUI, inputName);

		// Take Screenshot
		inputName = Constants.KeyTakeScreenshot;
        cInput.SetKey(inputName, "F12");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyTakeScreenshot, inputName);

        // Keyboard mode thrust
        inputName = Constants.KeyKeyBoardModeThrust;
        // The keyboard-mode thrust names are shared with the click-to-move set, which binds them
        // to the same UpArrow and DownArrow keys. A change here has to be matched there.
        cInput.SetKey(inputName, "UpArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardModeThrust, inputName);

        // Keyboard mode reverse thrust
        inputName = Constants.KeyKeyBoardModeReverseThrust;
        cInput.SetKey(inputName, "DownArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardModeReverseThrust, inputName);

		// Thrust Axis
		inputName = Constants.KeyKeyBoardModeThrustAxisName;
        // An axis is built from key names that must already be set. The reverse key is passed
        // first as the negative input and the forward key second as the positive input, so
        // DownArrow drives the axis negative and UpArrow drives it positive.
        cInput.SetAxis(inputName, Constants.KeyKeyBoardModeReverseThrust, Constants.KeyKeyBoardModeThrust);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyKeyboardThrustAxisName, inputName);

		// Thrust Axis
		inputName = Constants.KeyThrustAxisName;
        // Combines Space (reverse) and Mouse1/LeftShift (thrust) into one axis, with reverse on
        // the negative side.
        cInput.SetAxis(inputName, Constants.KeyReverseThrustName, Constants.KeyThrustName);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyThrustAxisName, inputName);

		// Rotate Axis
		inputName = Constants.KeyRotateAxisName;
        // Left arrow drives the rotate axis negative and right arrow drives it positive.
        cInput.SetAxis(inputName, Constants.KeyRotateLeft, Constants.KeyRotateRight);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Legacy, Constants.KeyBindID.KeyRotateAxisName, inputName);
        #endregion
    
    
    
    }
	
	// Clck To Move keys
	// @deprecated in unity 4
	private static void SetClickToMoveKeys()
	{
		// Registers LeftControl as a modifier again, matching the legacy set.
		cInput.AddModifier(KeyCode.LeftControl);

        #region Set the Keys in the cInput
        // primary fire
        string inputName = string.Empty;
		inputName = Constants.KeyFireDragonPrimaryCTM;
        // Same keys as the legacy primary fire but under the CTM-suffixed name. Both sets share
        // one KeyBindID, which keeps the two schemes apart.
        cInput.SetKey(inputName, "Mouse0", "Q");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireDragonPrimary, inputName);
		
		// secondary fire
		inputName = Constants.KeyFireDragonSecondaryCTM;
        cInput.SetKey(inputName, "W");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireDragonSecondary, inputName);

		// primary weapon fire
		inputName = Constants.KeyFireWeaponPrimaryCTM;
        cInput.SetKey(inputName, "E");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireWeaponPrimary, inputName);
		
		// secondary weapon fire
		inputName = Constants.KeyFireWeaponSecondaryCTM;
        cInput.SetKey(inputName, "R");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireWeaponSecondary, inputName);
		
		// thrust
		inputName = Constants.KeyThrustNameCTM;
        // Thrust moves to the arrow keys in this set because Mouse1 is bound to the commander key
        // further down.
        cInput.SetKey(inputName, "UpArrow");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyThrustName, inputName);
		
		// reverse thrust
		inputName = Constants.KeyReverseThrustNameCTM;
        // Reverse thrust is DownArrow here, which leaves Space free for getting the closest
        // target.
        cInput.SetKey(inputName, "DownArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyReverseThrustName, inputName);		

		// rotate left
		inputName = Constants.KeyRotateLeftCTM;
		cInput.SetKey(inputName, "LeftArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateLeft, inputName);
		
		// rotate right
		inputName = Constants.KeyRotateRightCTM;
		cInput.SetKey(inputName, "RightArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateRight, inputName);
		
		// ping on mini map
		inputName = Constants.KeyClickModifierPingMiniMapCTM;
		cInput.SetKey(inputName, "LeftAlt", "RightAlt");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyClickModifierPingMiniMap, inputName);
		
		// use item in spell slot 1
		inputName = Constants.KeyUseSpellSlot1AxisNameCTM;
        cInput.SetKey(inputName, "D");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUseSpellSlot1AxisName, inputName);
		
		// use potion
		inputName = Constants.KeyUseSpellSlot2AxisNameCTM;
        cInput.SetKey(inputName, "F");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUseSpellSlot2AxisName, inputName);

		// Fire flying potion
		inputName = Constants.KeyFirePotionPrimaryCTM;
        cInput.SetKey(inputName, "G");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFirePotionPrimary, inputName);
		
		// Fire Ground Placeable Potion
		inputName = Constants.KeyFirePotionSecondaryCTM;
        cInput.SetKey(inputName, "H");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFirePotionSecondary, inputName);
		
		// Upgrade Dragon primary
		inputName = Constants.KeyUpgradeDragonPrimaryCTM;
        cInput.SetKey(inputName, "Alpha1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeDragonPrimary, inputName);
		
		// Upgrade Dragon secondary
		inputName = Constants.KeyUpgradeDragonSecondaryCTM;
		cInput.SetKey(inputName, "Alpha2");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeDragonSecondary, inputName);
		
		// Upgrade Weapon Primary
		inputName = Constants.KeyUpgradeWeaponPrimaryCTM;
		cInput.SetKey(inputName, "Alpha4");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeWeaponPrimary, inputName);
		
		// Upgrade Weapon Secondary
		inputName = Constants.KeyUpgradeWeaponSecondaryCTM;
		cInput.SetKey(inputName, "Alpha5");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeWeaponSecondary, inputName);

        // Upgrade hull
        inputName = Constants.KeyUpgradeHullCTM;
        cInput.SetKey(inputName, "Alpha3");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyUpgradeHull, inputName);
		
		// Send dragon to base
		inputName = Constants.KeyFireHomeCTM;
        cInput.SetKey(inputName, "T");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyFireHome, inputName);
		
		// Help
		inputName = Constants.KeyHelpCTM;
        cInput.SetKey(inputName, "F1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyHelp, inputName);
		
		// Full screen
		inputName = Constants.KeyToggleFullScreenCTM;
        cInput.SetKey(inputName, "F9");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyToggleFullScreen, inputName);

		// Toggle UI
		inputName = Constants.KeyToggleUICTM;
        cInput.SetKey(inputName, "BackQuote");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyToggleUI, inputName);
		
		// Take Screenshot
		inputName = Constants.KeyTakeScreenshotCTM;
        cInput.SetKey(inputName, "F12");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyTakeScreenshot, inputName);

        // commander key in Click To Move
        inputName = Constants.KeyCommanderKeyCTM;
        // The right mouse button is the commander key only in click to move. The legacy set uses
        // it for thrust.
        cInput.SetKey(inputName, "Mouse1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyCommanderKeyCTM, inputName);
    
        // Swivel mode modifier
        inputName = Constants.KeySwivelModeModifierCTM;
        // LeftShift is the swivel modifier here. In the legacy set it is the alternate thrust key.
        cInput.SetKey(inputName, "LeftShift");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeySwivelModeModifier, inputName);
        
        // Get Closest Target
        inputName = Constants.KeyGetClosestTargetCTM;
        // Space is bound to closest-target selection here, unlike the legacy set where it is
        // reverse thrust.
        cInput.SetKey(inputName, "Space");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyGetClosestTarget, inputName);
        
        // Select Target
        inputName = Constants.KeySelectTargetCTM;
        // The primary key is "None", so selection is reachable only through the Mouse0 alternate.
        // That button is also primary fire above, which depends on allowDuplicates.
        cInput.SetKey(inputName, "None", "Mouse0");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeySelectTarget, inputName);

        // Keyboard mode thrust
        inputName = Constants.KeyKeyBoardModeThrust;
        // This sets again the same cInput name the legacy set bound, with the same key, so both
        // schemes read one shared keyboard-mode thrust binding.
        cInput.SetKey(inputName, "UpArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardModeThrust, inputName);

        // Keyboard mode reverse thrust
        inputName = Constants.KeyKeyBoardModeReverseThrust;
        cInput.SetKey(inputName, "DownArrow");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardModeReverseThrust, inputName);

		// Thrust Axis CTM
		inputName = Constants.KeyKeyBoardModeThrustAxisName;
        // Built from the shared keyboard-mode keys, so it gives the same axis in the legacy and
        // click-to-move schemes.
        cInput.SetAxis(inputName, Constants.KeyKeyBoardModeReverseThrust, Constants.KeyKeyBoardModeThrust);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyKeyboardThrustAxisName, inputName);
        
		// Thrust Axis CTM
		inputName = Constants.KeyThrustAxisNameCTM;
        // Uses the CTM thrust names, which here resolve to UpArrow (positive) and DownArrow
        // (negative).
        cInput.SetAxis(inputName, Constants.KeyReverseThrustNameCTM, Constants.KeyThrustNameCTM);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyThrustAxisName, inputName);
        
		// Rotate Axis
		inputName = Constants.KeyRotateAxisNameCTM;
        // Left and right arrows again drive the rotate axis, under the CTM names.
        cInput.SetAxis(inputName, Constants.KeyRotateLeftCTM, Constants.KeyRotateRightCTM);
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_CTM, Constants.KeyBindID.KeyRotateAxisName, inputName);
        #endregion
    }
	
	/// <summary>
	/// The joystick set registers no modifier. It ends by forbidding the buttons of joysticks 2 to
	/// 4.
	/// </summary>
	private static void SetJoystickKeys()
	{
        #region Set the Keys in the cInput
        // primary fire
        string inputName = string.Empty;
		inputName = Constants.KeyFireDragonPrimaryJOY;
        // Axis 3 is split by direction. The negative side fires the dragon primary, with
        // JoystickButton2 as the alternate, and the positive side is the upgrade modifier further
        // down.
        cInput.SetKey(inputName, "Joy1 Axis 3-", "JoystickButton2"); // changed axus from 9th to 3rd so we could combine with potion up/push stick
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireDragonPrimary, inputName);
		
		// secondary fire
		inputName = Constants.KeyFireDragonSecondaryJOY;
        // JoystickButtonN names, unlike Joystick1ButtonN, are Unity key codes that match that
        // button on any connected joystick.
        cInput.SetKey(inputName, "JoystickButton3");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireDragonSecondary, inputName);
	
		// primary weapon fire
		inputName = Constants.KeyFireWeaponPrimaryJOY;
        cInput.SetKey(inputName, "JoystickButton0");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireWeaponPrimary, inputName);
		
		// secondary weapon fire
		inputName = Constants.KeyFireWeaponSecondaryJOY;
		cInput.SetKey(inputName, "JoystickButton1");
		InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireWeaponSecondary, inputName);
		
		// use item in spell slot 1
		inputName = Constants.KeyUseSpellSlot1AxisNameJOY;
        cInput.SetKey(inputName, "JoystickButton4");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUseSpellSlot1AxisName, inputName);
		
		// use spell slot 2
		inputName = Constants.KeyUseSpellSlot2AxisNameJOY;
        cInput.SetKey(inputName, "JoystickButton5");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUseSpellSlot2AxisName, inputName);

		// Fire flying potion
		inputName = Constants.KeyFirePotionPrimaryJOY;
        // Axes 6 and 7 each carry two actions, one per sign. 6+ fires the flying potion, 6-
        // upgrades the hull, 7- fires the ground potion and 7+ sends the dragon home.
        cInput.SetKey(inputName, "Joy1 Axis 6+");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFirePotionPrimary, inputName);
		
		// Fire Ground Placeable Potion
		inputName = Constants.KeyFirePotionSecondaryJOY;
        cInput.SetKey(inputName, "Joy1 Axis 7-");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFirePotionSecondary, inputName);
		
		// Send dragon to base
		inputName = Constants.KeyFireHomeJOY;
        cInput.SetKey(inputName, "Joy1 Axis 7+");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyFireHome, inputName);

        // modifier for the upgrade buttons
        inputName = Constants.KeyUpgradeButtonModifierJOY;
        // The positive side of the same axis whose negative side is primary dragon fire.
        cInput.SetKey(inputName, "Joy1 Axis 3+");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickUpgradeButtonModifier, inputName);

        // Swivel mode modifier
        inputName = Constants.KeySwivelModeModifierJOY;
        cInput.SetKey(inputName, "JoystickButton9");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeySwivelModeModifier, inputName);

        // Get Closest Target
        inputName = Constants.KeyGetClosestTargetJOY;
        cInput.SetKey(inputName, "JoystickButton8");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyGetClosestTarget, inputName);

        // Upgrade hull
        inputName = Constants.KeyUpgradeHullJOY;
        // The negative side of the axis whose positive side fires the flying potion.
        cInput.SetKey(inputName, "Joy1 Axis 6-"); // changed axis from 9th to 3rd to 6th for potion fix
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyUpgradeHull, inputName);

        // Main menu navigation joystick keys
        inputName = Constants.KeyMainMenuNavigateUpJOY;
        // The menu navigation keys reuse axes 6 and 7. Up on 7+ is the same input as send home,
        // down on 7- is the ground potion, left on 6- is the hull upgrade, and right on 6+ is the
        // flying potion. This depends on allowDuplicates.
        cInput.SetKey(inputName, "Joy1 Axis 7+");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuUp, inputName);

        // Down shares Joy1 Axis 7- with the ground placeable potion.
        inputName = Constants.KeyMainMenuNavigateDownJOY;
        cInput.SetKey(inputName, "Joy1 Axis 7-");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuDown, inputName);

        // Left shares Joy1 Axis 6- with the hull upgrade.
        inputName = Constants.KeyMainMenuNavigateLeftJOY;
        cInput.SetKey(inputName, "Joy1 Axis 6-");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuLeft, inputName);

        // Right shares Joy1 Axis 6+ with the flying potion.
        inputName = Constants.KeyMainMenuNavigateRightJOY;
        cInput.SetKey(inputName, "Joy1 Axis 6+");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickMainMenuRight, inputName);

        inputName = Constants.KeyNavigateConfirmJOY;
        // Joystick1Button0 is button 0 of the first joystick only. JoystickButton0, used above for
        // primary weapon fire, matches any joystick, so on the first pad both respond to one
        // press.
        cInput.SetKey(inputName, "Joystick1Button0");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickConfirm, inputName);

        inputName = Constants.KeyNavigateCancelJoy;
        // Cancel is button 1 of the first joystick, which on that pad overlaps the secondary
        // weapon fire bound to JoystickButton1.
        cInput.SetKey(inputName, "Joystick1Button1");
        InputAdapter.AddKeyName(InputAdapter.InputType.Input_Joystick, Constants.KeyBindID.KeyJoystickCancel, inputName);

        // Forbid joystick 2
        cInput.ForbidKey("Joystick2Button0");
        // Together with its neighbours, this forbids buttons 0 through 19 of joysticks 2, 3 and 4
        // in cInput, 60 keys in all. A new forbidden button has to follow the same
        // Joystick<number>Button<number> naming.
        cInput.ForbidKey("Joystick2Button1");
        cInput.ForbidKey("Joystick2Button2");
        cInput.ForbidKey("Joystick2Button3");
        cInput.ForbidKey("Joystick2Button4");
        cInput.ForbidKey("Joystick2Button5");
        cInput.ForbidKey("Joystick2Button6");
        cInput.ForbidKey("Joystick2Button7");
        cInput.ForbidKey("Joystick2Button8");
        cInput.ForbidKey("Joystick2Button9");
        cInput.ForbidKey("Joystick2Button10");
        cInput.ForbidKey("Joystick2Button11");
        cInput.ForbidKey("Joystick2Button12");
        cInput.ForbidKey("Joystick2Button13");
        cInput.ForbidKey("Joystick2Button14");
        cInput.ForbidKey("Joystick2Button15");
        cInput.ForbidKey("Joystick2Button16");
        cInput.ForbidKey("Joystick2Button17");
        cInput.ForbidKey("Joystick2Button18");
        cInput.ForbidKey("Joystick2Button19");

        // Forbid joystick 3
        cInput.ForbidKey("Joystick3Button0");
        // The same 0 to 19 button range for joystick 3.
        cInput.ForbidKey("Joystick3Button1");
        cInput.ForbidKey("Joystick3Button2");
        cInput.ForbidKey("Joystick3Button3");
        cInput.ForbidKey("Joystick3Button4");
        cInput.ForbidKey("Joystick3Button5");
        cInput.ForbidKey("Joystick3Button6");
        cInput.ForbidKey("Joystick3Button7");
        cInput.ForbidKey("Joystick3Button8");
        cInput.ForbidKey("Joystick3Button9");
        cInput.ForbidKey("Joystick3Button10");
        cInput.ForbidKey("Joystick3Button11");
        cInput.ForbidKey("Joystick3Button12");
        cInput.ForbidKey("Joystick3Button13");
        cInput.ForbidKey("Joystick3Button14");
        cInput.ForbidKey("Joystick3Button15");
        cInput.ForbidKey("Joystick3Button16");
        cInput.ForbidKey("Joystick3Button17");
        cInput.ForbidKey("Joystick3Button18");
        cInput.ForbidKey("Joystick3Button19");

        // Forbid joystick 4
        cInput.ForbidKey("Joystick4Button0");
        // The same 0 to 19 button range for joystick 4, which closes the joystick set.
        cInput.ForbidKey("Joystick4Button1");
        cInput.ForbidKey("Joystick4Button2");
        cInput.ForbidKey("Joystick4Button3");
        cInput.ForbidKey("Joystick4Button4");
        cInput.ForbidKey("Joystick4Button5");
        cInput.ForbidKey("Joystick4Button6");
        cInput.ForbidKey("Joystick4Button7");
        cInput.ForbidKey("Joystick4Button8");
        cInput.ForbidKey("Joystick4Button9");
        cInput.ForbidKey("Joystick4Button10");
        cInput.ForbidKey("Joystick4Button11");
        cInput.ForbidKey("Joystick4Button12");
        cInput.ForbidKey("Joystick4Button13");
        cInput.ForbidKey("Joystick4Button14");
        cInput.ForbidKey("Joystick4Button15");
        cInput.ForbidKey("Joystick4Button16");
        cInput.ForbidKey("Joystick4Button17");
        cInput.ForbidKey("Joystick4Button18");
        cInput.ForbidKey("Joystick4Button19");
        #endregion
    }
}
