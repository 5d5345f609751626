using UnityEngine;

//======================================================================
//      UI Control: Message Box Listener
//======================================================================
//
// To make a simple message box open and close, simply put a message box
// panel as the child of any other object, then anywhere in your code
// call the static functions in MessageBoxManager. Their comments describe
// which parameters to pass and what they do.
//
// You may leave the buttons null in the panel, in which case they will
// be Hidden or left visible appropriately, and _someone_ should invoke
// a function somewhere. (e.g. A parent window could respond to the 
// accept and cancel messages sent by this box. But your informed.)
// You may resize the panel to whatever size is appropriate, just so long
// as none of its parents or children are marked @IsLockedToBackground.
//
// In order to have any fun with this, you can attach a script to it
// that invokes one of a few functions upon these button presses. We 
// could backtrack to the source of a message and then call the associated
// OnButtonAccept function. Or (and this is much easier) the invoker can
// pass in the name of a method it would like us to call in the invoker
// itself. We can then directly use SendMessage to follow through.
//
// The means if you have to rebuild an elaborate way to handle a lot of
// calls from different places, all you have to do to circle back to them
// is have them execute a public function when they want a message box
// confirmation.

/// <summary>
/// Controls the message box.
/// </summary>
public class MessageBoxListener : MonoBehaviour
{
	// It may make more sense to make the UIPanel itself the thing that this
	// component is attached to (other UI control panels seem to be following
	// that pattern, even if this first behaviour started off it the other way).
	// Because the panel has to be within the gameobject hierarchy right now,
	// I'll let the whole thing go for now.
	
	# region Public Control V3 Objects (Set In Inspector)

	/// <summary>
	/// The accept button.
	/// </summary>
	public UIButton _buttonAccept;
	/// <summary>
	/// The cancel button.
	/// </summary>
	public UIButton _buttonCancel;

	/// <summary>
   /// Custom message text.
   /// </summary>
	public SpriteText _customMessageText;
  
	/// <summary>
  	/// The <see cref="_acceptButtonClosesWindow"/>. True by default. When the user clicks on this window, it
   /// will send a dismiss message to the popup. Shocking right?
  	/// </summary>
	public bool _acceptButtonClosesWindow = true;

	/// <summary>
  	/// The <see cref="_cancelButtonClosesWindow"/>. True by default. When the user clicks on this window, it
  	/// will send a dismiss message to the popup. Shocking right?
  	/// </summary>
	public bool _cancelButtonClosesWindow = true;
	
	# endregion
	
	# region Private Messaging Objects (Set On Message)

	/// <summary>
	/// The object panel.
	/// </summary>
	private UIPanel _thisPanel;
	/// <summary>
	/// The script invoke.
	/// </summary>
	private MonoBehaviour _invoker;
	/// <summary>
	/// The method accept.
	/// </summary>
	private string _methodAccept;
	/// <summary>
	/// The method cancel.
	/// </summary>
	private string _methodCancel;
  
	/// <summary>
  	/// The <see cref="_panelIsIn"/>. The status of the panel..
  	/// </summary>
	private bool _panelIsIn = false;

	/// <summary>
	/// The x position of the accept (left) button.
	/// </summary>
	private float _buttonAcceptX;
	/// <summary>
	/// The x position of the decline (right) button.
	/// </summary>
	private float _buttonCancelX;
	
	# endregion
	
	# region Mono Methods

	/// <summary>
	/// Awake this instance.
	/// </summary>
	void Awake()
	{
		// We need to tell our two (maybe) buttons what script to invoke their
		// functions in (currently OnButtonAccept and OnButtonCancel).
		
		// Also, cache the panel object if we haven't already.

		_thisPanel = GetComponent<UIPanel>();
		
		// Set up our buttons so that they call our functions properly
		if (null != _buttonAccept)
		{
			// The button calls the method with this exact name on this script. Renaming
			// OnButtonAccept breaks the link.
			_buttonAccept.scriptWithMethodToInvoke = this;
			_buttonAccept.methodToInvoke = "OnButtonAccept";
			// Cache initial x positions across enables/disables
			_buttonAcceptX = _buttonAccept.transform.localPosition.x;
		}
		
		if (null != _buttonCancel)
		{
			_buttonCancel.scriptWithMethodToInvoke = this;
			// Same name-based link as the accept button, here for OnButtonCancel.
			_buttonCancel.methodToInvoke = "OnButtonCancel";
			// Cache initial x positions across enables/disables
			_buttonCancelX = _buttonCancel.transform.localPosition.x;
		}
		
		// Double check our UIPanel object
		if (null == _thisPanel)
		{
			// Only logs. Every handler checks _thisPanel again and does nothing without it.
			Debug.LogError("Attached MessageBoxListener To Non-UIPanel Object (" + gameObject.name + ")");
		}
	}
	
	/// <summary>
	/// Raises the enable event.
  	/// </summary>
	void OnEnable()
	{
		// Listeners are keyed on this gameObject, so a broadcast must target this object or one of
		// its ancestors. The event name and argument types must match the broadcaster exactly, or
		// Broadcast throws.
		Messenger<string, MonoBehaviour, string, string>.AddListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.AddListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger<string>.AddListener(gameObject, "DismissMessageBox", OnDismissMessageBox);
		Messenger.AddListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxes);
		Messenger<string, bool>.AddListener(gameObject, "IsMessageBoxOpen", OnIsMessageBoxOpen);
	}
	
	/// <summary>
	/// Raises the disable event.
  	/// </summary>
	void OnDisable()
	{
		// Must mirror OnEnable with the same names and handlers, or a disabled box keeps receiving
		// messages.
		Messenger<string, MonoBehaviour, string, string>.RemoveListener(gameObject, "MessageBox", OnMessageBox);
		Messenger<string, MonoBehaviour, string, string, string, string>.RemoveListener(gameObject, "MessageBoxCustom", OnMessageBoxCustom);
		Messenger<string>.RemoveListener(gameObject, "DismissMessageBox", OnDismissMessageBox);
		Messenger.RemoveListener(gameObject, "DismissAllMessageBoxes", OnDismissAllMessageBoxes);
		Messenger<string, bool>.RemoveListener(gameObject, "IsMessageBoxOpen", OnIsMessageBoxOpen);
	}
	
	# endregion
	
	# region Messaging
	
	/// <summary>
  	/// A custom message in the popup window.
  	/// </summary>
  	/// <param name="ID">
  	/// A <see cref="System.String"/>. The name of the popup that you want this things sent to.
  	/// </param>
  	/// <param name="Invoker">
  	/// A <see cref="MonoBehaviour"/>. Who sent this message to us? If this isn't null, some sort of script in
  	/// the game objects could receive the oncoming results with a invoke.
  	/// </param>
  	/// <param name="MethodAccept">
  	/// A <see cref="System.String"/>. The method to call if the person hits accept.
  	/// </param>
  	/// <param name="MethodCancel">
  	/// A <see cref="System.String"/>. The method to call if the person hits cancel.
  	/// </param>
  	/// <param name="CustomMessage">
  	/// A <see cref="System.String"/>. A custom message to display in the window.
  	/// </param>
  	/// <param name="CustomButtonText">
  	/// A <see cref="System.String"/>. A custom message to display in the accept button.
  	/// </param>
	void OnMessageBoxCustom(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel, ref string CustomMessage, ref string CustomButtonText)
	{
		// Check if this is intended for this message box
		if (ID != gameObject.name)
		{
			// Not intended for this object instance
		}
		else if (null == _thisPanel)
		{
			// Matched by name but unusable: the box is not shown and no callback is stored.
			Debug.LogWarning("Received Message For MessageBoxCustom (" + gameObject.name + ") But Can't Do Anything Without A Panel!");
		}
		else
		{
			// Position the buttons (could have been moved away)
			if (null != _buttonAccept)
			{
				// Restore the cached layout first. A previous message may have centred this button
				// at x 0.
				_buttonAccept.transform.localPosition = new Vector3(_buttonAcceptX,
			                                    _buttonAccept.transform.localPosition.y,
			                                    _buttonAccept.transform.localPosition.z);
			}
			if (null != _buttonCancel)
			{
				_buttonCancel.transform.localPosition = new Vector3(_buttonCancelX,
			                                    _buttonCancel.transform.localPosition.y,
			                                    _buttonCancel.transform.localPosition.z);
			}
			
			if (null != _thisPanel)
			{
				// Have this panel BringIn (anything might have put it away)
				_thisPanel.BringIn();
			}
			
			_panelIsIn = true;
			
			// Change the message if possible
			if (null != _customMessageText && _customMessageText.Text != CustomMessage)
			{
				_customMessageText.Text = CustomMessage;
			}
			
			// Okay, various options here. Since we are seriously fusing
			// two forms of messaging, lets keep them all:
			//
			// 1)The string is empty, do old behaviour: turn off both buttons,
			// and make a dog-gone warning because someone isn't paying
			// attention.
			
			if (string.IsNullOrEmpty(CustomButtonText))
			{
				// Null or empty button text hides both buttons, so the box can only be closed by a
				// dismiss message.
				SetButton(_buttonAccept, "hide");
				SetButton(_buttonCancel, "hide");
			}
			else
			{
				// 2) An additional string can be added (e.g. "text|text") and
				// displayed like so: ((<- Clicks here just to make things confusing.))
				if (CustomButtonText.Contains("|"))
				{
					// Contains('|') guarantees at least two parts, so strings[1] always exists.
					// Parts after the second are ignored: "Yes|No|Maybe" shows "Yes" and "No".
					string[] strings = CustomButtonText.Split('|');
					
					if (string.IsNullOrEmpty(strings[0]))
					{
						// An empty side hides its button. "|Close" shows only the cancel button,
						// labelled "Close".
						SetButton(_buttonAccept, "hide");
					}
					else
					{
						SetButton(_buttonAccept, strings[0]);
					}
				
					if (string.IsNullOrEmpty(strings[1]))
					{
						SetButton(_buttonCancel, "hide");
					}
					else
					{
						SetButton(_buttonCancel, strings[1]);
					}
				}
				//3) or it's just one string with no nasty separator code "text"
				else
				{
					// Text with no separator, such as "OK", labels accept and hides cancel.
					SetButton(_buttonAccept, CustomButtonText);
					SetButton(_buttonCancel, "hide");
				}
			}
			
			// A lone visible button is centred at x 0. The check runs after SetButton, so it sees
			// the new hidden state.
			if (null != _buttonAccept && (null == _buttonCancel || _buttonCancel.IsHidden()))
			{
				_buttonAccept.transform.localPosition = new Vector3(0f,
			                                 _buttonAccept.transform.localPosition.y,
			                                 _buttonAccept.transform.localPosition.z);
			}
			if (null != _buttonCancel && (null == _buttonAccept || _buttonAccept.IsHidden()))
			{
				_buttonCancel.transform.localPosition = new Vector3(0f,
			                                 _buttonCancel.transform.localPosition.y,
			                                 _buttonCancel.transform.localPosition.z);
			}
			
			// Store the means over which we return our two types of messages (if there
			// is any storing or as few messages as we feared).
			_invoker = Invoker;
			// Overwrites any previous request. Only the most recent opener is called back.
			_methodAccept = MethodAccept;
			_methodCancel = MethodCancel;
			
			// Write a message of our presence into the world so that potentially
			// another window will polietly leave, not shifting our steady frame
			var panelIsIn = true;
			// The local exists because Broadcast takes the argument by ref. It reaches this object
			// and all its children.
			Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref panelIsIn);
		}
	}
	
  	/// <summary>
  	/// Tells the window to show up on the screen. Always pass the window's own name so that
  	/// all listeners don't all go agog.
  	/// </summary>
  	/// <param name="ID">
  	/// A <see cref="System.String"/>. The window you want to show up.
  	/// </param>
  	/// <param name="Invoker">
  	/// A <see cref="MonoBehaviour"/>. A script that wants to be notifified if the accept button is hit.
  	/// </param>
  	/// <param name="MethodAccept">
  	/// A <see cref="System.String"/>. The method to call if they accept (optional).
  	/// </param>
  	/// <param name="MethodCancel">
  	/// A <see cref="System.String"/>. The method to call if they decline (optional).
  	/// </param>
	void OnMessageBox(ref string ID, ref MonoBehaviour Invoker, ref string MethodAccept, ref string MethodCancel)
	{
		// Check if this is intended for this message box
		if (ID != gameObject.name)
		{
			// Not intended for this object instance
		}
		else if (null == _thisPanel)
		{
			// Same as the custom version: nothing is shown or stored without a panel.
			Debug.LogWarning("Received Message For MessageBox (" + gameObject.name + ") But Can't Do Anything Without A Panel!");
		}
		else
		{
			// Position the buttons
			if (null != _buttonAccept)
			{
				_buttonAccept.transform.localPosition = new Vector3(_buttonAcceptX,
			                                    _buttonAccept.transform.localPosition.y,
			                                    _buttonAccept.transform.localPosition.z);
			}
			if (null != _buttonCancel)
			{
				_buttonCancel.transform.localPosition = new Vector3(_buttonCancelX,
			                                    _buttonCancel.transform.localPosition.y,
			                                    _buttonCancel.transform.localPosition.z);
			}
			
			// Have this panel BringIn
			_thisPanel.BringIn();
			
			// Unlike OnMessageBoxCustom, this does not touch button visibility or text. The box
			// keeps whatever the last custom message set.
			_panelIsIn = true;
			
			// Store the means over which we return our two types of messages (if there
			// is any storing or as few messages as we feared).
			_invoker = Invoker;
			_methodAccept = MethodAccept;
			_methodCancel = MethodCancel;
			
			// Write a message of our presence into the world so that potentially
			// another window will polietly leave, not shifting our steady frame
			var panelIsIn = true;
			Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref panelIsIn);
		}
	}
	
	/// <summary>
	/// Dismiss a message box without having to invoke it through a message.
	/// </summary>
	void OnDismissMessageBoxDirectly()
	{
		// Copied into a local because OnDismissMessageBox takes its argument by ref.
		var isIDString = gameObject.name;
		OnDismissMessageBox(ref isIDString);
	}
	
	/// <summary>
	/// For messaging: dismiss a place that we don't want.
	/// </summary>
	/// <param name='ID'>
	/// ID. To be leaving
	/// </param>
	void OnDismissMessageBox(ref string ID)
	{
		// Only the box whose name matches closes. Any other ID is ignored.
		if (ID == gameObject.name)
		{
			// There are no difference between the behvaiour
			// of these two functions at the moment.
			OnDismissAllMessageBoxes();
		}
	}
	
	/// <summary>
	/// For messaging : dismiss everything
	/// </summary>
	void OnDismissAllMessageBoxes()
	{
		// Already dismissed boxes do nothing, so no duplicate "MessageBoxPanelChange" false is
		// sent.
		if (_panelIsIn)
		{
			if (null == _thisPanel)
			{
				Debug.LogWarning("Received Message For DismissMessageBox (" + gameObject.name + ") "
				              + "But Can't Do Anything Without A Panel!");
			}
			else
			{
				_thisPanel.Dismiss();
				
				_panelIsIn = false;
				
				var panelIsIn = false;
				Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref panelIsIn);
			}
		}
	}
	
	/// <summary>
	/// Check if this message box is open.
	/// </summary>
	/// <param name='ID'>
	/// Message box identifier.
	/// </param>
	/// <param name='isOpen'>
	/// Is this message box opened?
	/// </param>
	void OnIsMessageBoxOpen(ref string ID, ref bool isOpen)
	{
		if (ID == gameObject.name)
		{
			// A box whose name doesn't match leaves isOpen untouched. If no box matches, the
			// caller gets back its own initial value.
			isOpen = _panelIsIn;
		}
	}
	
  	/// <summary>
  	/// Raises the accept button event.
  	/// </summary>
	void OnButtonAccept()
	{
		// Check for presence of a popup window
		if (null == _thisPanel)
		{
			Debug.LogWarning("Received OnButtonAccept For MessageBox (" + gameObject.name + ") "
			              + "But Can't Do Anything Without A Panel!");
		}
		else
		{
			// Send a message to the invoker if we can
			if (null != _invoker && !string.IsNullOrEmpty(_methodAccept))
			{
				// MonoBehaviour.Invoke calls a parameterless method by name after the delay. The
				// callback therefore runs after this handler has already dismissed the window.
				_invoker.Invoke(_methodAccept, 0.001f);
			}
  	
			// Close the window
			if (_acceptButtonClosesWindow)
			{
				// With _acceptButtonClosesWindow false, the window stays open and _panelIsIn stays
				// true.
				_thisPanel.Dismiss();
				
				_panelIsIn = false;
				
				var panelIsIn = false;
				Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref panelIsIn);
			}
		}
	}
	
  	/// <summary>
  	/// Raises the decline button event.
  	/// </summary>
	void OnButtonCancel()
	{
		// Check for presence of panel
		if (null == _thisPanel)
		{
			Debug.LogWarning("Received OnButtonCancel For MessageBox (" + gameObject.name + ") "
			              + "But Can't Do Anything Without A Panel!");
		}
		else
		{
			// Send a message to the invoker if we can
			if (null != _invoker && !string.IsNullOrEmpty(_methodCancel))
			{
				// Same delayed, by-name call as accept, using the cancel method.
				_invoker.Invoke(_methodCancel, 0.001f);
			}
			
			// Let's get out of here!
			if (_cancelButtonClosesWindow)
			{
				// With _cancelButtonClosesWindow false, the window stays open after the callback
				// is scheduled.
				_thisPanel.Dismiss();
				
				_panelIsIn = false;
				
				var panelIsIn = false;
				Messenger<bool>.Broadcast(gameObject, "MessageBoxPanelChange", ref panelIsIn);
			}
		}
	}
	
  	/// <summary>
  	/// Sets the button.
  	/// </summary>
  	/// <param name="button">
  	/// A <see cref="UIButton"/>. Which button to set.
  	/// </param>
  	/// <param name="text">
  	/// A <see cref="System.String"/>. The text to add or "hide" to hide it.
  	/// </param>
	void SetButton(UIButton button, string text)
	{
		if (null == button)
		{
			// A button left unassigned in the inspector is skipped, so one-button layouts work.
			return;
		}
	  
		// "hide" is matched ignoring case and surrounding spaces, so " Hide " hides the button. A
		// button can never show the word hide as its label.
		if ("hide" == text.Trim().ToLower())
		{
		   	Utilities.HideParentAndChildrenButtonsSpritesAndText(button.gameObject, true);
		}
		else
		{
			// The label is set before the button is unhidden.
			Utilities.UpdateTextOnParentAndChildren(button.spriteText, text, false);
	 		Utilities.HideParentAndChildrenButtonsSpritesAndText(button.gameObject, false);
		}
	}
	
	# endregion
	
}
