/*
 * Drives the lobby ship-selection panel. Lobby messages decide which groups of objects show for
 * adventure, tutorial, ship-lock and weapon-lock states, and a two-step instruction prompt moves
 * forward as the player picks a ship and readies up. The panel also manages the enabled state and
 * colours of the ready and reroll buttons. Listeners are added in OnEnable and removed in
 * OnDisable, with isEnabled ensuring each side runs once per cycle. Start hides the prompts,
 * catches up on a lobby join that happened before it ran, and captures the buttons' starting
 * colours for later use as their enabled colours. Several handlers send delayed broadcasts through
 * coroutines so that other listeners get a frame or more first.
 */
using System.Collections;

public class PanelShips : PanelUtility
{
    protected bool isEnabled = false;
    /// <summary>
    /// Stays -1 until a ship-type message, a lobby player update or a pre-room join sets it. It is
    /// also passed by ref to the offline reroll broadcast, which reads the current ship from it.
    /// </summary>
    protected int selectedShipIndex = -1;
    protected int mapTypeID = -1;
    /// <summary>
    /// Both this and mapTypeID start at -1, so they compare equal until OnUpdateSelectionStages
    /// sets mapTypeID. Until then, OnLobbyPlayerUpdated treats the map as the reroll map.
    /// </summary>
    public int MapIDAram = -1;
    /// <summary>
    /// Start pushes this initial 1 through OnARAMRerollsRemaining, so the label shows a count
    /// before any server value arrives.
    /// </summary>
    protected int aramRerollsRemaining = 1;

    /// <summary>
    /// Used for both the reroll button and its text whenever rerolling is disabled.
    /// </summary>
    protected UnityEngine.Color disabledRerollButtonColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1);
    /// <summary>
    /// Replaced in Start by the reroll button's own colour when the button is assigned.
    /// </summary>
    protected UnityEngine.Color enabledRerollButtonColor = new UnityEngine.Color(1, 1, 1, 1);
    protected UnityEngine.Color enabledRerollButtonTextColor = new UnityEngine.Color(0.57f, 1, 0.12f, 1);

    public UnityEngine.Color _disabledReadyButtonColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1);
    public UnityEngine.Color _disabledReadyTextColor = new UnityEngine.Color(0.25f, 0.25f, 0.25f, 1);

    public UIPanel panelStep1;						// panel that has the instruction to "Select Your Dragon"
    public UIPanel panelStep2;						// panel that has the instruction to "Accept the Challenge"
    public UnityEngine.GameObject[] enableForAdventure;				// Game Objects that appear/disappear if Adventure vs not
    public UnityEngine.GameObject[] disableForAdventure;				// For Adventure Mode, certain things should be disabled (ex: ship chat button)
    public UnityEngine.GameObject[] enableForTutorial;				// For Tutorial Mode, certain things should be enabled (ex: elevator button)
    public UnityEngine.GameObject[] enableWhenShipLocked;				// Game Objects that appear/disappear if Ship is locked (for adventure maps)
    public UnityEngine.GameObject[] disableWhenShipLocked;
    public UnityEngine.GameObject[] enableWhenWeaponLocked;			// Game Objects that appear/disappear if weapon is locked (for adventure maps with weapon-specific requirements)
    public UnityEngine.GameObject[] disableWhenWeaponLocked;
    public UnityEngine.GameObject[] disableOnReady;			// Game Objects that disappear when this player is ready (ex: player rating page when no one else is here. Disappears when player is ready)
    public UIPanelManager[] dismissOnExit;				// other UIPanelManagers to dismiss (ex: editDeck (PanelManagerBannerItemSelect)
    public UIButton m_RerollButton;
    public SpriteText m_RerollButtonText;
    public SpriteText m_RerollRemainingLabel;
    public UnityEngine.GameObject m_DragonSelectionInstruction;
    public UnityEngine.GameObject m_InviteButton;
    public UnityEngine.GameObject m_TeammateDetails;
    public UIPanel m_RestingExplanationPopup;
    public UIButton m_ReadyButton;
    public bool m_FindReadyButton = false;

    private bool isInLobby = false;
    /// <summary>
    /// Moves from 0 to 1 on a lobby join (only when both prompt panels exist), to 2 on the first
    /// ship pick, and to 3 when the player readies.
    /// </summary>
    private int instructionStep = 0;
    private bool isTutorial = false;
    private bool isAdventure = false;
    private bool isShipLocked = false;
    private bool isWeaponLocked = false;
    /// <summary>
    /// Written only through SetReadyState, which also updates the ready button and the
    /// disableOnReady objects.
    /// </summary>
    private bool isReady = false;

    protected SpriteText _textReady = null;
    /// <summary>
    /// Captured from the ready button and its text in Start, then restored by SetReadyState
    /// whenever the player is not ready.
    /// </summary>
    protected UnityEngine.Color _enabledReadyButtonColor;
    protected UnityEngine.Color _enabledReadyTextColor;

    //--------------------------------------------------------------------------
    public override void Start()
    {
        // hide the sub-panels (don't do at start) because this PanelShips panel is actually always enabled -- we enable/disable it from the lobby chat panel
        if (null != panelStep1)
        {
            panelStep1.gameObject.SetActive(false);
        }
        if (null != panelStep2)
        {
            panelStep2.gameObject.SetActive(false);
        }

        // in case the enable listeners already happened
        bool inLobby = false;
        // inLobby stays false if no listener answers, so the catch-up call below is skipped.
        Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref inLobby);
        if (inLobby)
        {
            // Replays the lobby-join handler in case the JoinedLobbyRoom message was sent before
            // this panel registered its listeners.
            OnJoinedLobbyRoom(ref inLobby);
        }

        if (null != m_RerollButton)
        {
            enabledRerollButtonColor = m_RerollButton.Color;
        }
        // Runs the rerolls handler once with the initial count, so the label is filled in. If the
        // count were 0, the reroll button would also be disabled here.
        OnARAMRerollsRemaining(ref aramRerollsRemaining);
        if (null == m_ReadyButton && m_FindReadyButton)
        {
            // the button is in another prefab, need to find it via a message
            Messenger<UIButton>.BroadcastToAllListeners("GetLobbyReadyButton", ref m_ReadyButton);
        }
        if (null != m_ReadyButton)
        {
            _textReady = m_ReadyButton.GetComponentInChildren<SpriteText>();
            // These become the enabled colours. They must be read before SetReadyState first runs,
            // or it would restore default colours.
            _enabledReadyButtonColor = m_ReadyButton.Color;
            if (null != _textReady)
            {
                _enabledReadyTextColor = _textReady.Color;
            }
        }

        base.Start();
    }

    public override void OnEnable()
    {
        // when we enable, add listeners for the messages
        if (!isEnabled)
        {
            isEnabled = true;
            Messenger<int>.AddListener(base.gameObject, "SetLobbyShipType", OnSetLobbyShipType);
            Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
            Messenger<bool>.AddListener(base.gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch);
            Messenger.AddListener(base.gameObject, "OpenedSpells", OnOpenedSpells);
            Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
            Messenger<int>.AddListener(base.gameObject, "UpdateSelectionStages", OnUpdateSelectionStages);
            Messenger<int>.AddListener(base.gameObject, "ARAMRerollsRemaining", OnARAMRerollsRemaining);
            Messenger.AddListener(base.gameObject, "RestingOptionFound", OnRestingOptionFound);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(base.gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.AddListener(base.gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);

            base.OnEnable();
        }
    }

    public override void OnDisable()
    {
        // when we disable, remove listeners for the messages
        if (isEnabled)
        {
            isEnabled = false;
            Messenger<int>.RemoveListener(base.gameObject, "SetLobbyShipType", OnSetLobbyShipType);
            Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
            Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
            Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.SetReadyForMatch, OnSetReadyForMatch);
            Messenger.RemoveListener(base.gameObject, "OpenedSpells", OnOpenedSpells);
            Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
            Messenger<int>.RemoveListener(base.gameObject, "UpdateSelectionStages", OnUpdateSelectionStages);
            Messenger<int>.RemoveListener(base.gameObject, "ARAMRerollsRemaining", OnARAMRerollsRemaining);
            Messenger.RemoveListener(base.gameObject, "RestingOptionFound", OnRestingOptionFound);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(base.gameObject, MsgKeys.PlayerAddedToTeam, OnPlayerAddedToTeam);
            Messenger<NetworkLobby_Client.PlayerInfo, int>.RemoveListener(base.gameObject, MsgKeys.PlayerRemovedFromTeam, OnPlayerRemovedFromTeam);

            base.OnDisable();
        }
    }

    public override void OnDismissStart(EZTransition EZTFinished)
    {
        // dismiss other panels to be dismissed when this panel dismisses
        for (int i = 0; i < dismissOnExit.Length; ++i)
        {
            // Null entries are skipped. Every other manager is dismissed at once, before the base
            // dismissal starts.
            if (null != dismissOnExit[i])
            {
                dismissOnExit[i].DismissImmediate();
            }
        }

        base.OnDismissStart(EZTFinished);
    }

    //--------------------------------------------------------------------------
    private void ProcessActiveState()
    {
        // Each array is driven by one flag or its negation, so calling this after any flag change
        // fully refreshes visibility. For example, in adventure with a locked ship,
        // enableForAdventure and enableWhenShipLocked show while disableForAdventure and
        // disableWhenShipLocked hide.
        for (int i = 0; i < enableForAdventure.Length; ++i)
        {
            if (null != enableForAdventure[i])
            {
                enableForAdventure[i].SetActive(isAdventure);
            }
        }

        for (int i = 0; i < disableForAdventure.Length; ++i)
        {
            if (null != disableForAdventure[i])
            {
                disableForAdventure[i].SetActive(!isAdventure);
            }
        }

        for (int i = 0; i < enableWhenShipLocked.Length; ++i)
        {
            if (null != enableWhenShipLocked[i])
            {
                enableWhenShipLocked[i].SetActive(isShipLocked);
            }
        }

        for (int i = 0; i < disableWhenShipLocked.Length; ++i)
        {
            if (null != disableWhenShipLocked[i])
            {
                disableWhenShipLocked[i].SetActive(!isShipLocked);
            }
        }

        for (int i = 0; i < enableWhenWeaponLocked.Length; ++i)
        {
            if (null != enableWhenWeaponLocked[i])
            {
                enableWhenWeaponLocked[i].SetActive(isWeaponLocked);
            }
        }

        for (int i = 0; i < disableWhenWeaponLocked.Length; ++i)
        {
            if (null != disableWhenWeaponLocked[i])
            {
                disableWhenWeaponLocked[i].SetActive(!isWeaponLocked);
            }
        }

        for (int i = 0; i < enableForTutorial.Length; ++i)
        {
            if (null != enableForTutorial[i])
            {
                enableForTutorial[i].SetActive(isTutorial);
            }
        }
    }

    //--------------------------------------------------------------------------
    private void OnJoinedLobbyRoom(ref bool joinedLobby)
    {
        isInLobby = joinedLobby;
        // The adventure and tutorial flags are recomputed from global state on every call, so a
        // later join reflects the current mode.
        isAdventure = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
        isTutorial = TutorialManager.IsTutorialActive();

        if (isInLobby && joinedLobby && !isAdventure)
        {
            // Outside adventure, the two op slots are pushed again three frames after joining.
            StartCoroutine(SetUserOps_Delayed());
        }

        ProcessActiveState();

        // The prompt runs only when both panels exist. Joining shows step 1, while leaving hides
        // both steps and leaves instructionStep unchanged.
        if (null != panelStep1 && null != panelStep2)
        {
            if (isInLobby)
            {
                panelStep1.gameObject.SetActive(true);
                panelStep1.BringIn();
                instructionStep = 1;
            }
            else
            {
                panelStep1.gameObject.SetActive(false);
                panelStep2.gameObject.SetActive(false);
            }
        }
    }

    private IEnumerator Delayed_LobbyMessage(string message, int val)
    {
        // Waits one frame before broadcasting. val was copied when the coroutine started, so the
        // value computed by the caller is the one sent.
        yield return null;

        Messenger<int>.BroadcastToAllListeners(message, ref val);
        yield break;
    }

    private void OnJoinedPreRoom(ref bool joined)
    {
        bool inTeam = false;
        // inTeam stays false if no listener answers, which puts the panel in solo layout.
        Messenger<bool>.BroadcastToAllListeners("GetIsInParty", ref inTeam);

        SetTeamState(inTeam);

        isAdventure = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);

        if (joined)
        {
            // server might not have the player's ship selected, we may have stored it
            int shipID = -1;
            // The ship type is read back from a listener. If none answers, selectedShipIndex
            // becomes -1.
            Messenger<int>.BroadcastToAllListeners("GetLobbyShipType", ref shipID);
            selectedShipIndex = shipID;

            // server might not have the player's avatar selected, we may have stored it
            int avatarID = GlobalSettings.GetLastUsedAvatar();
            // Resends the last avatar from settings on every pre-room join.
            Messenger<int>.BroadcastToAllListeners("SetLobbyAvatarType", ref avatarID);

            if (!isAdventure)
            {
                StartCoroutine(SetUserOps_Delayed());
            }
        }

        // Both locks are cleared before the required options are scanned, so a non-adventure join
        // or an option list without locks leaves them false.
        isShipLocked = false;
        isWeaponLocked = false;
        if (isAdventure && (null != GlobalSettings.sAdventureRequiredOptions) && (GlobalSettings.sAdventureRequiredOptions.Length > 0))
        {
            for (int i = 0; i < GlobalSettings.sAdventureRequiredOptions.Length; ++i)
            {
                // Reset for each option, so if the lookup listener does not answer, index 0 is
                // sent.
                int index = 0;
                QuavaVoAPIModels.Option reqOption = null;
                // Options that are not found are skipped. Of those found, only the types "ship"
                // and "weapon" have any effect.
                if (EndGamesAPIUtilities.GetOption(GlobalSettings.sAdventureRequiredOptions[i], out reqOption, ENDGames.Localization.Locale.xx))
                {
                    switch (reqOption.Type)
                    {
                        case "ship":
                            isShipLocked = true;
                            // The option's ID is turned into an index by a listener, and that
                            // index is sent as SetLobbyShipType one frame later.
                            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIndexFromID, ref reqOption.OptionID, ref index);
                            StartCoroutine(Delayed_LobbyMessage("SetLobbyShipType", index));
                            break;

                        case "weapon":
                            isWeaponLocked = true;
                            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIndexFromID, ref reqOption.OptionID, ref index);
                            StartCoroutine(Delayed_LobbyMessage("SetLobbyWeaponType", index));
                            break;
                    }
                }
            }
        }

        // A pre-room join always leaves the player not ready, then refreshes visibility using the
        // lock flags set above.
        SetReadyState(false);
        ProcessActiveState();
    }

    private void OnSetLobbyShipType(ref int shipType)
    {
        selectedShipIndex = shipType;

        // instructionStep only reaches 1 when both panels exist, so neither can be null here. Only
        // the first ship pick moves the prompt forward, and later picks leave it at step 2 or 3.
        if (instructionStep == 1)
        {
            panelStep1.Dismiss();
            panelStep2.gameObject.SetActive(true);
            panelStep2.BringIn();
            instructionStep = 2;
        }

        if (shipType != -1 && m_DragonSelectionInstruction != null)
        {
            // The selection hint hides on any real ship choice. Nothing in this class shows it
            // again.
            m_DragonSelectionInstruction.SetActive(false);
        }
    }

    private void OnSetReadyForMatch(ref bool ready)
    {
        // Readying dismisses step 2 and marks step 3. Un-readying does not bring any prompt back.
        if (ready && null != panelStep2)
        {
            panelStep2.Dismiss();
            instructionStep = 3;
        }

        SetReadyState(ready);
    }

    private void SetReadyState(bool ready)
    {
        isReady = ready;
        if (null != m_ReadyButton)
        {
            // A ready player cannot press ready again. The colour is then chosen from that new
            // enabled state.
            m_ReadyButton.controlIsEnabled = !isReady;
            UnityEngine.Color color = m_ReadyButton.controlIsEnabled ? _enabledReadyButtonColor : _disabledReadyButtonColor;
            // The colour is assigned only when it differs from the current one.
            if (m_ReadyButton.Color != color)
            {
                m_ReadyButton.Color = color;
            }
        }
        if (null != _textReady)
        {
            // _textReady is set in Start only from m_ReadyButton, so whenever it is non-null the
            // button it reads was also assigned.
            UnityEngine.Color color = m_ReadyButton.controlIsEnabled ? _enabledReadyTextColor : _disabledReadyTextColor;
            if (_textReady.Color != color)
            {
                _textReady.Color = color;
            }
        }
        for (int i = 0; i < disableOnReady.Length; ++i)
        {
            if (null != disableOnReady[i])
            {
                disableOnReady[i].SetActive(!isReady);
            }
        }
    }

    //--------------------------------------------------------------------------
    private void OnOpenedSpells()
    {
        StartCoroutine(SetUserOps_Delayed());
    }

    //--------------------------------------------------------------------------
    public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
    {
        if (info.SelectedShip != -1)
        {
            // Any player's update with a ship set overwrites the index. Only the reroll handling
            // below is limited to the local player.
            selectedShipIndex = info.SelectedShip;
        }

        if (info.IsLocalPlayer)
        {
            bool isAdventures = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
            // The reroll button is hidden in adventure, in tutorial (as last recorded by
            // OnJoinedLobbyRoom), or whenever mapTypeID differs from MapIDAram.
            if (null != m_RerollButton && (isAdventures || isTutorial || mapTypeID != MapIDAram))
            {
                m_RerollButton.gameObject.SetActive(false);
            }
            else
            {
                if (null != m_RerollButton)
                {
                    m_RerollButton.gameObject.SetActive(true);
                }
            }
            // For example, not ready with 1 reroll left gives enabled, while ready, or 0 left,
            // gives disabled.
            SetRerollEnabled(!info.Ready && aramRerollsRemaining > 0);
        }
    }

    public void SetRerollEnabled(bool enabled)
    {
        UnityEngine.Color buttonColor = (true == enabled) ? enabledRerollButtonColor : disabledRerollButtonColor;
        // When disabled, the text takes the same grey as the button. When enabled, it gets its own
        // colour.
        UnityEngine.Color textColor = (true == enabled) ? enabledRerollButtonTextColor : disabledRerollButtonColor;

        if (null != m_RerollButton)
        {
            m_RerollButton.controlIsEnabled = enabled;
            if (m_RerollButton.Color != buttonColor)
            {
                m_RerollButton.Color = buttonColor;
            }
        }
        if (null != m_RerollButtonText && (m_RerollButtonText.Color != textColor))
        {
            m_RerollButtonText.Color = textColor;
        }
    }

    void OnUpdateSelectionStages(ref int mapIDUpdate)
    {
        // update the map type
        mapTypeID = mapIDUpdate;
        // The reroll map also counts as a locked ship. ProcessActiveState is not called here, so
        // the lock objects update on its next run.
        if (mapIDUpdate == MapIDAram)
        {
            isShipLocked = true;
            if (null != m_RerollButton)
            {
                m_RerollButton.gameObject.SetActive(true);
            }
        }
        else
        {
            isShipLocked = false;
            if (null != m_RerollButton)
            {
                m_RerollButton.gameObject.SetActive(false);
            }
        }
    }

    private void OnARAMRerollsRemaining(ref int rerollsRemaining)
    {
        if (null != m_RerollRemainingLabel)
        {
            // The count is passed as an argument to the localized label text.
            m_RerollRemainingLabel.Text = LocalizationManager.Translate("UIMainMenuAssets_RerollsRemaining", null, rerollsRemaining);
        }

        aramRerollsRemaining = rerollsRemaining;
        // Only a count of 0 changes the button here. Positive counts leave it alone until the next
        // local player update calls SetRerollEnabled.
        if (0 == aramRerollsRemaining && null != m_RerollButton)
        {
            m_RerollButton.controlIsEnabled = false;
            SetRerollEnabled(m_RerollButton.controlIsEnabled);
        }
    }

    private void OnRerollPress()
    {
        if (aramRerollsRemaining > 0)
        {
            // Online, the server's reply updates the count through the ARAMRerollsRemaining
            // message, so the count is not lowered locally.
            if (!OfflineManager.IsOfflineMode())
            {
                // request the reroll from the server
                // the server's response tells how many remain so no need to decrement and refresh here (we don't get a response for these remainders when we're offline)
                Messenger.BroadcastToAllListeners("ARAMRerollToServer");
            }
            else
            {
                // decrement the counter of rerolls remaining
                --aramRerollsRemaining;
                // Offline example: 1 remaining becomes 0. The label updates and, because the count
                // is now 0, the button is disabled.
                OnARAMRerollsRemaining(ref aramRerollsRemaining);

                // grab another random ship, keeping the same type (scarce/balanced/protected)
                int shipID = -1;
                // The current selectedShipIndex goes in and a listener writes the new ship into
                // shipID. That result is then sent as SetLobbyShipType, which also reaches
                // OnSetLobbyShipType on this panel.
                Messenger<int, int>.BroadcastToAllListeners("ARAMRerollSinglePlayer", ref shipID, ref selectedShipIndex);
                Messenger<int>.BroadcastToAllListeners("SetLobbyShipType", ref shipID);
            }
        }
    }

    private void OnRestingOptionFound()
    {
        bool isPopupPreviouslyShown = GlobalSettings.GetRestingPopupShown();
        // The popup needs a non-zero act and an adventure map name. It appears at most once,
        // because the shown flag is stored in settings right after it opens.
        bool isValid = (0 != GlobalSettings.sAdventureAct) && (!string.IsNullOrEmpty(GlobalSettings.sAdventureMapName));
        if (!isPopupPreviouslyShown && null != m_RestingExplanationPopup && isValid)
        {
            m_RestingExplanationPopup.BringIn();
            GlobalSettings.SetRestingPopupShown(true);
        }
    }

    void OnPlayerAddedToTeam(ref NetworkLobby_Client.PlayerInfo playerAdded, ref int partySize)
    {
        // Team handling runs only when the invite button is assigned. Otherwise, additions and
        // removals are ignored.
        if (null != m_InviteButton)
        { 
            SetTeamState(true);
            string key = "TeamPlayerPreview";
            bool teamMode = true;
            Messenger<string, NetworkLobby_Client.PlayerInfo>.BroadcastToAllListeners("ShowPlayerPreview", ref key, ref playerAdded);
            // The same preview key is filled with the added player and then switched into team
            // mode. The removal handler switches off that same key.
            Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref key, ref teamMode);
        }
    }

    void OnPlayerRemovedFromTeam(ref NetworkLobby_Client.PlayerInfo playerRemoved, ref int partySize)
    {
        if (null != m_InviteButton)
        {
            string key = "TeamPlayerPreview";
            bool teamMode = false;
            Messenger<string, bool>.BroadcastToAllListeners("EnablePlayerPreview", ref key, ref teamMode);
            SetTeamState(false);
        }
    }

    private IEnumerator SetUserOps_Delayed()
    {
        // Waits three frames before sending, so listeners that set up after the triggering message
        // can still receive the op types.
        yield return null;
        yield return null;
        yield return null;

        // Sends two slots, 0 and 1, each with the op index stored in settings for that slot.
        for (int i = 0; i < 2; ++i)
        {
            int opIndex = GlobalSettings.GetOp(i);
            int slot = i;
            Messenger<int, int>.BroadcastToAllListeners(MsgKeys.SetUserOpType, ref opIndex, ref slot);
        }
    }
    //--------------------------------------------------------------------------

    private void SetTeamState(bool isInTeam)
    {
        bool isSolo = !isInTeam;
        // In a team, isSolo is false and isTeam is true. Solo reverses both.
        bool isTeam = !isSolo;

        if (OfflineManager.IsOfflineMode())
        {
            // clean up UX (unhide things)
            isSolo = false;
            // Offline, both flags are false, so both calls below receive true. In team mode the
            // invite button receives that same value.
            isTeam = false;
        }

        // Hide team bar if solo, show team bar if team
        if (null != m_InviteButton)
        {
            Utilities.HideAllRecursively(m_InviteButton.gameObject, !isSolo);
        }

        // Hide team details (names & stats) if solo, show details if team
        if (null != m_TeammateDetails)
        {
            Utilities.HideAllRecursively(m_TeammateDetails.gameObject, !isTeam);
        }
    }
}
