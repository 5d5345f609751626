/*
 * Drives the lobby waiting screen from Messenger broadcasts: lobby, queue and countdown messages
 * show or hide the panel, player updates enable the ready button, and countdown messages rebuild a
 * local timer that feeds the time gauge. Init captures the ready button's authored colors and the
 * gauge's effect start time. It can run from Start or from the first lobby or countdown message,
 * and _initialized keeps it to one pass. Countdown messages are applied one frame later by a
 * coroutine that replaces the timer and picks the label key and colors. Update then advances that
 * timer every frame.
 */
using System.Collections;
using UnityEngine;

public class PanelInLobby : PanelUtility
{
	public bool _ActiveAtStart;

	protected bool _IsActive;

	public UIGaugeTime _gaugeTime;

	public SpriteText _textLabel;

	public SpriteText _textLabelShadow;

	public UIButton _readyButton;

	public SpriteText _nextMapLabel;

	public SpriteText _nextMapTitle;

	/// <summary>
	/// Disabled-state colors applied by SetReadyEnabled; the enabled colors are not configured here
	/// but captured from the button and its label in Init.
	/// </summary>
	public Color _disabledReadyButtonColor = new Color(0.25f, 0.25f, 0.25f, 1f);

	public Color _disabledReadyTextColor = new Color(0.25f, 0.25f, 0.25f, 1f);

	protected SpriteText _textReady;

	protected Color _enabledReadyButtonColor;

	protected Color _enabledReadyTextColor;

	protected SpriteText _textTime;

	protected Timer _CountdownTimer;

	/// <summary>
	/// Copy of the gauge's m_CountdownStartsAt taken in Init, needed because the coroutine
	/// overwrites that gauge field with -1 for non-imminent countdowns and restores this value for
	/// imminent ones.
	/// </summary>
	protected float _CountdownTimerEffectStart;

	public string MessageKey_NoTimer = "Misc_Waitingformore";

	/// <summary>
	/// Label key used instead of MessageKey_NoTimer when no countdown is running and offline mode
	/// is on.
	/// </summary>
	public string MessageKey_NoTimer_Offline = string.Empty;

	public string MessageKey_DefaultCountdown = "UImainmenuassets_Matchbeginsin";

	public string MessageKey_ImminentCountdown = "UImainmenuassets_HeadingtoBattle";

	/// <summary>
	/// Every SimpleSprite under this object, gathered on each enable;
	/// SetColorForAnimatedClockPieces tints all of them.
	/// </summary>
	protected SimpleSprite[] _ClockSprites;

	private bool _initialized;

	public override void OnEnable()
	{
		Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool>.AddListener(base.gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
		Messenger.AddListener(base.gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.AddListener(base.gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
		Messenger<NetworkLobby_Client.PlayerInfo>.AddListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
		Messenger<bool, bool, float>.AddListener(base.gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
		Messenger<int>.AddListener(base.gameObject, "NextMapUpdated", OnNextMapUpdated);
		Messenger.AddListener(base.gameObject, "LeaveCharacterSelect", OnLeaveCharacterSelect);
		base.OnEnable();
		// Gathered after the listeners are added, so the array exists before any countdown
		// coroutine started by those listeners recolors the clock pieces on the next frame.
		_ClockSprites = GetComponentsInChildren<SimpleSprite>();
	}

	public override void OnDisable()
	{
		Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom);
		Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom);
		Messenger.RemoveListener(base.gameObject, MsgKeys.CancelledLobbyQueue, OnCancelledLobbyQueue);
		Messenger.RemoveListener(base.gameObject, MsgKeys.DisconnectedFromLobby, OnDisconnectedFromLobby);
		Messenger<NetworkLobby_Client.PlayerInfo>.RemoveListener(base.gameObject, MsgKeys.LobbyPlayerUpdated, OnLobbyPlayerUpdated);
		Messenger<bool, bool, float>.RemoveListener(base.gameObject, MsgKeys.LobbyCountdownTimer, OnLobbyCountdownTimer);
		Messenger<int>.RemoveListener(base.gameObject, "NextMapUpdated", OnNextMapUpdated);
		Messenger.RemoveListener(base.gameObject, "LeaveCharacterSelect", OnLeaveCharacterSelect);
		base.OnDisable();
	}

	private void Init()
	{
		// Init can be reached from Start, OnJoinedLobbyRoom or OnLobbyCountdownTimer, whichever
		// comes first; the flag turns every later call into a no-op.
		if (_initialized)
		{
			return;
		}
		if (_readyButton == null)
		{
			// With no button assigned in the inspector, another listener may supply one through
			// the ref argument.
			Messenger<UIButton>.BroadcastToAllListeners("GetLobbyReadyButton", ref _readyButton);
		}
		_IsActive = _ActiveAtStart;
		if ((bool)_gaugeTime)
		{
			_textTime = _gaugeTime.GetComponent<SpriteText>();
			_CountdownTimerEffectStart = _gaugeTime.m_CountdownStartsAt;
		}
		if ((bool)_readyButton)
		{
			_textReady = _readyButton.GetComponentInChildren<SpriteText>();
			// Captured before any SetReadyEnabled call, so re-enabling restores the button's
			// authored colors rather than the disabled gray.
			_enabledReadyButtonColor = _readyButton.Color;
			if ((bool)_textReady)
			{
				_enabledReadyTextColor = _textReady.Color;
			}
		}
		// Set before CancelCountdown because that call reaches OnLobbyCountdownTimer, which calls
		// Init again while the flag is false; setting it first stops that from recursing.
		_initialized = true;
		// Resets the display to the no-timer state, which also unhides the panel; the lobby check
		// below hides it again if a room is already joined.
		CancelCountdown();
		bool isInLobby = false;
		// Asks for the current lobby state, so a room joined before this panel was listening is
		// still handled.
		Messenger<bool>.BroadcastToAllListeners("GetIsInLobby", ref isInLobby);
		if (isInLobby)
		{
			OnJoinedLobbyRoom(ref isInLobby);
		}
	}

	public override void Start()
	{
		Init();
		base.Start();
	}

	public void Update()
	{
		// With no countdown nothing advances and the gauge keeps its last value.
		if (_CountdownTimer != null)
		{
			// Advanced with scaled frame time, so the countdown follows Time.timeScale.
			_CountdownTimer.Update(Time.deltaTime);
			if ((bool)_gaugeTime)
			{
				_gaugeTime.RefreshValueFromTimer();
			}
		}
	}

	public void SetReadyEnabled(bool enabled)
	{
		if ((bool)_readyButton)
		{
			_readyButton.controlIsEnabled = enabled;
			Color color = ((!enabled) ? _disabledReadyButtonColor : _enabledReadyButtonColor);
			// Colors are written only when they differ from the current ones.
			if (_readyButton.Color != color)
			{
				_readyButton.Color = color;
			}
		}
		if ((bool)_textReady)
		{
			Color color2 = ((!enabled) ? _disabledReadyTextColor : _enabledReadyTextColor);
			if (_textReady.Color != color2)
			{
				_textReady.Color = color2;
			}
		}
	}

	public void SetActive(bool active)
	{
		_IsActive = active;
		if (active)
		{
			m_MyUIPanel.BringIn();
			// Passes false here, so the ready button hierarchy is always unhidden when the panel
			// is brought in; dismissing leaves the button's hidden state as it was.
			Utilities.HideAllRecursively(_readyButton.gameObject, !active);
		}
		else
		{
			m_MyUIPanel.Dismiss();
		}
	}

	public void CancelCountdown()
	{
		// An inactive, non-imminent, zero-time countdown sent through the normal handler: it
		// unhides the panel now, and one frame later clears the timer and restores the waiting
		// text.
		bool ImminentLaunch = false;
		bool Active = false;
		float TimeRemaining = 0f;
		OnLobbyCountdownTimer(ref ImminentLaunch, ref Active, ref TimeRemaining);
	}

	public void SetColorForAnimatedClockPieces(Color newColor)
	{
		foreach (SimpleSprite simpleSprite in _ClockSprites)
		{
			simpleSprite.Color = newColor;
		}
	}

	public void OnJoinedLobbyRoom(ref bool joinedLobby)
	{
		if (!_initialized)
		{
			Init();
		}
		// Clears any countdown first (which unhides), then on a join disables ready until
		// OnLobbyPlayerUpdated reports complete selections; the final hide applies whether or not
		// joinedLobby is true.
		CancelCountdown();
		if (joinedLobby)
		{
			SetReadyEnabled(enabled: false);
			bool tutorialActive = TutorialManager.IsTutorialActive();
			bool adventureMapSet = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
			if (_nextMapLabel != null)
			{
				// The next-map label and title are hidden during the tutorial or when an adventure
				// map name is set, and shown otherwise.
				Utilities.HideAllRecursively(_nextMapLabel.gameObject, tutorialActive | adventureMapSet);
			}
			if (_nextMapTitle != null)
			{
				Utilities.HideAllRecursively(_nextMapTitle.gameObject, tutorialActive | adventureMapSet);
			}
		}
		// The panel stays hidden after joining and reappears only when OnLobbyCountdownTimer
		// unhides it.
		Utilities.HideAllRecursively(base.gameObject, true);
	}

	private void OnJoinedPreRoom(ref bool joinedPreRoom)
	{
		Utilities.HideAllRecursively(base.gameObject, true);
	}

	public void OnCancelledLobbyQueue()
	{
		SetActive(active: false);
	}

	public void OnDisconnectedFromLobby()
	{
		// In offline mode a lobby disconnect is ignored and the panel keeps its state.
		if (!OfflineManager.IsOfflineMode())
		{
			OnCancelledLobbyQueue();
		}
	}

	public void OnLobbyPlayerUpdated(ref NetworkLobby_Client.PlayerInfo info)
	{
		if (info.IsLocalPlayer)
		{
			// Updates for other players are ignored. Example: Ready false with ship 3, weapon 0
			// and avatar 2 enables the button; any selection of -1, or Ready true, disables it.
			SetReadyEnabled(!info.Ready && info.SelectedShip != -1 && info.SelectedWeapon != -1 && info.SelectedAvatar != -1);
		}
	}

	public void OnLobbyCountdownTimer(ref bool ImminentLaunch, ref bool Active, ref float TimeRemaining)
	{
		if (!_initialized)
		{
			Init();
		}
		// Unhiding happens at once; the label, timer and colors update one frame later in the
		// coroutine.
		Utilities.HideAllRecursively(base.gameObject, false);
		// Each message starts its own coroutine, and whichever runs last decides the timer and
		// text shown.
		StartCoroutine(LobbyCountdownTimer(ImminentLaunch, Active, TimeRemaining));
	}

	private IEnumerator LobbyCountdownTimer(bool ImminentLaunch, bool Active, float TimeRemaining)
	{
		yield return null;
		// The old timer is always dropped; with Active false it stays null, which the gauge and
		// the clock pieces treat as no countdown.
		_CountdownTimer = null;
		string textKey = (!OfflineManager.IsOfflineMode()) ? MessageKey_NoTimer : MessageKey_NoTimer_Offline;
		Color textColor = Color.white;
		if (Active)
		{
			// Example: Active true with TimeRemaining 12 gives a 12-second timer; ImminentLaunch
			// then chooses red and the imminent key, otherwise white and the default key.
			_CountdownTimer = new Timer(TimeRemaining, false);
			if (ImminentLaunch)
			{
				textColor = Color.red;
				textKey = MessageKey_ImminentCountdown;
			}
			else
			{
				textKey = MessageKey_DefaultCountdown;
			}
		}
		string FinalText = LocalizationManager.Translate(textKey, null);
		if ((bool)_gaugeTime)
		{
			// -1 for non-imminent countdowns; imminent ones restore the value captured in Init.
			_gaugeTime.m_CountdownStartsAt = ((!ImminentLaunch) ? (-1f) : _CountdownTimerEffectStart);
			_gaugeTime.SetTimer(_CountdownTimer);
			_gaugeTime.RefreshValueFromTimer();
		}
		// With no timer and a time text, the text is cleared and the clock pieces go transparent;
		// otherwise the pieces take the label color, white or red.
		if (_CountdownTimer == null && (bool)_textTime)
		{
			_textTime.Text = string.Empty;
			SetColorForAnimatedClockPieces(Color.clear);
		}
		else
		{
			SetColorForAnimatedClockPieces(textColor);
		}
		// Reads the lowercase text and color fields but writes through the Text and Color
		// properties, and only when the value changed.
		if ((bool)_textLabel && _textLabel.text != FinalText)
		{
			_textLabel.Text = FinalText;
		}
		if ((bool)_textLabelShadow && _textLabelShadow.text != FinalText)
		{
			_textLabelShadow.Text = FinalText;
		}
		if ((bool)_textLabel && _textLabel.color != textColor)
		{
			_textLabel.Color = textColor;
		}
		if ((bool)_textTime && _textTime.color != textColor)
		{
			_textTime.Color = textColor;
		}
	}

	private void OnNextMapUpdated(ref int nextMapID)
	{
		if (_nextMapLabel != null)
		{
			// Only the label shows the zone title looked up from the ID; the title object is not
			// touched here.
			_nextMapLabel.Text = Utilities.GetZoneTitleByID(nextMapID);
		}
	}

	private void OnLeaveCharacterSelect()
	{
		// Leaving character select is forwarded as a leave-game request.
		Messenger.BroadcastToAllListeners("LeaveGamePressed");
	}
}
