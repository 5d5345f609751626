/*
 * Controls the chat text field: when it is shown, whether it has input focus, and what happens to
 * the text when it is committed. Start wires the field's commit and focus callbacks, clears it and
 * hides it unless alwaysVisible. While enabled, the component answers typing-state queries,
 * cancels chat on victory or defeat, and shows or hides a maintenance popup, all through
 * Messenger. isTypingChatInput is the shared state. Update uses it to postpone chat on a click
 * outside the panel, and every focus change is broadcast as ChatInputHasFocus.
 */
using UnityEngine;

public class ChatInputField : MonoBehaviour
{
    public UITextField myTextFieldChatInput;
    public UIPanel myPanel;
    public bool alwaysVisible = false;
    public bool keepFocusAfterChatInput = false;
    public GameObject notificationPopup;
    public SpriteText maintenanceText;

    private bool isTypingChatInput;

    // Use this for initialization
    private void Start()
    {
        if (null != this.myTextFieldChatInput)
        {
            this.myTextFieldChatInput.SetCommitDelegate(this.OnInputCommitted);
            this.myTextFieldChatInput.SetFocusDelegate(this.OnInputFieldReceivedFocus);
            this.ClearInputField();
            // The field starts hidden unless it is configured to stay on screen.
            this.Hide(!this.alwaysVisible);
        }
    }

    private void OnEnable()
    {
        // Listeners are tied to this gameObject and removed in OnDisable, so a disabled field no
        // longer answers queries or reacts to broadcasts.
        Messenger<bool>.AddListener(gameObject, MsgKeys.GetIsTypingChatInput, OnGetIsTypingChatInput);
        Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string>.AddListener(gameObject, "MaintenanceMessage", OnMaintenanceMessage);
    }

    private void OnDisable()
    {
        Messenger<bool>.RemoveListener(gameObject, MsgKeys.GetIsTypingChatInput, OnGetIsTypingChatInput);
        Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
        Messenger<string>.RemoveListener(gameObject, "MaintenanceMessage", OnMaintenanceMessage);
    }

    // Update is called once per frame
    private void Update()
    {
        if (this.isTypingChatInput && Input.GetMouseButtonDown(0))
        {
            this.CheckForMouseClickOff();
        }
    }

    /// <summary>
    /// The caller passes a bool by reference and receives the current typing state in it.
    /// </summary>
    private void OnGetIsTypingChatInput(ref bool ChatMode)
    {
        ChatMode = isTypingChatInput;
    }

    private void OnInputFieldReceivedFocus(UITextField myField)
    {
        // Pre-fills a command prefix only when the field is empty and chat was not already active.
        // Holding Shift gives "/g ", and Shift is checked before Slash, which gives "/".
        if (!this.isTypingChatInput && this.myTextFieldChatInput.Content.Length == 0)
        {
            if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
            {
                this.myTextFieldChatInput.Text = "/g ";
            }
            else if (Input.GetKey(KeyCode.Slash))
            {
                this.myTextFieldChatInput.Text = "/";
            }
        }

        this.isTypingChatInput = true;
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.ChatInputHasFocus, ref isTypingChatInput);
    }

    private void OnInputCommitted(IKeyFocusable field)
    {
        this.ProcessChatInput(myTextFieldChatInput.Content);
    }

    /// <summary>
    /// Toggles chat. When it is closed, the panel is shown and focused. When it is open, it is
    /// postponed, keeping the typed text, unless Slash is held, in which case nothing changes.
    /// </summary>
    public void OnChatButtonClicked()
    {
        if (!isTypingChatInput)
        {
            this.Hide(false);

            this.SetTypingChatInput(true);
            this.OnInputFieldReceivedFocus(myTextFieldChatInput);
        }
        else if (!Input.GetKey(KeyCode.Slash))
        {
            this.OnChatPostponed();
        }
    }

    public void OnChatSendButtonClicked()
    {
        if (!isTypingChatInput)
        {
            this.ProcessChatInput(myTextFieldChatInput.Content);
        }
    }

    /// <summary>
    /// Unlike OnChatPostponed, this also throws away any text that was typed.
    /// </summary>
    public void OnChatCancelled()
    {
        this.OnChatPostponed();
        this.ClearInputField();
    }

    public void OnChatPostponed()
    {
        if (!alwaysVisible)
        {
            this.Hide(true);
        }
        this.SetTypingChatInput(false);
    }

    private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string GameDataString)
    {
        OnChatCancelled();
    }

    /// <summary>
    /// A null or empty message hides the popup and blanks its text. Without a popup the message is
    /// ignored.
    /// </summary>
    private void OnMaintenanceMessage(ref string message)
    {
        if (notificationPopup == null) return;

        if (!string.IsNullOrEmpty(message))
        {
            if (maintenanceText != null)
            {
                maintenanceText.Text = message;
            }
            notificationPopup.SetActive(true);
        }
        else
        {
            if (maintenanceText != null)
            {
                maintenanceText.Text = string.Empty;
            }
            notificationPopup.SetActive(false);
        }
    }

    /// <summary>
    /// The ray comes from the first UI camera through the stereoscopic-adjusted mouse position. It
    /// is tested only against this object's collider, so any click that misses the chat panel
    /// postpones chat.
    /// </summary>
    private void CheckForMouseClickOff()
    {
        if (null != this.GetComponent<Collider>()
            && UIManager.Exists()
            && UIManager.instance.uiCameras[0] != null)
        {
            Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
            Ray ray = UIManager.instance.uiCameras[0].camera.ScreenPointToRay(mousePosition);
            RaycastHit hit;

            // Test to see the mouse is hitting the chat input panel
            // If not then we cancel the chat mode
            if (!this.GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity))
            {
                this.OnChatPostponed();
            }
        }
    }

    /// <summary>
    /// controlIsEnabled records whether the panel is shown, so repeated hide or show calls do not
    /// dismiss or bring in the panel twice.
    /// </summary>
    private void Hide(bool hide)
    {
        if (null == this.myPanel)
        {
            return;
        }

        if (hide)
        {
            if (this.myTextFieldChatInput.controlIsEnabled)
            {
                this.myPanel.Dismiss();
                // Hiding also drops UI focus so keystrokes no longer go to the hidden field.
                UIManager.instance.FocusObject = null;
                this.myTextFieldChatInput.controlIsEnabled = false;
            }
        }
        else
        {
            if (!this.myTextFieldChatInput.controlIsEnabled)
            {
                this.myPanel.BringIn();
                this.myTextFieldChatInput.controlIsEnabled = true;
            }
        }
    }

    /// <summary>
    /// Newlines are stripped before broadcasting, so "hi\nthere" is sent as "hithere". Empty input
    /// broadcasts nothing but still clears and hides the field.
    /// </summary>
    private void ProcessChatInput(string textInput)
    {
        if (textInput.Length > 0)
        {
            textInput = textInput.Replace("\n", string.Empty);
            Messenger<string>.BroadcastToAllListeners(MsgKeys.ChatInputEntered, ref textInput);
        }

        this.ClearInputField();
        if (!this.alwaysVisible)
        {
            this.Hide(true);
        }
    }

    private void SetUIFocusToChatInputField()
    {
        this.isTypingChatInput = true;

        if (null != this.myTextFieldChatInput)
        {
            this.myTextFieldChatInput.controlIsEnabled = true;
        }

        if (UIManager.Exists())
        {
            UIManager.instance.FocusObject = this.myTextFieldChatInput;
        }
    }

    /// <summary>
    /// Focus is granted only after a 0.1 s Invoke, while losing focus takes effect at once. The
    /// broadcast goes out immediately with the requested value, so listeners can hear true before
    /// isTypingChatInput becomes true.
    /// </summary>
    private void SetTypingChatInput(bool isTypingInTheTextEntryField)
    {
        const float TEMP_DISABLE_TIMER = 1.0f / 10.0f; //have to wait for one frame

        if (isTypingInTheTextEntryField)
        {
            // Invoke finds the method by its string name, so renaming SetUIFocusToChatInputField
            // breaks this call silently.
            this.Invoke("SetUIFocusToChatInputField", TEMP_DISABLE_TIMER);
        }
        else
        {
            this.isTypingChatInput = isTypingInTheTextEntryField;
        }
        Messenger<bool>.BroadcastToAllListeners(MsgKeys.ChatInputHasFocus, ref isTypingInTheTextEntryField);
    }

    private void ClearInputField()
    {
        this.myTextFieldChatInput.Text = string.Empty;
        // After clearing, typing stays active only if keepFocusAfterChatInput is set.
        this.SetTypingChatInput(this.keepFocusAfterChatInput);
    }
}
