using System;
using UnityEngine;

//
// The UIGaugeTime script is intended to display timer countdowns visually with an artistic clock, colored 
// radial wipe, or just numbers (through a SpriteText)
// you may invert the fill (up or down)
//
// Existing Functionality:
//		* constructive inheritance from UIGaugeNumber
//		* optional local sprite text to be set instead of generic
//		* visibility changes with respect to value and timer (no visible timer elapsed)
// new functionality:
//		* artistic radial wipe .. renamed asset files and radialWipe class for simplicity
//		* optional display time as full clock via SpriteText (default on)
//		* optional display timer forward (or previous backwards (elapsed time))
//		* gauge effect management on timer countdown and elapsed separate from super class callouts on value change
//		* callouts (not working if not uiGaugeTime.. super class overwrote external callout accessor.. changed to properly modify inheritably
//		* parent and child object text and sprite visibility modifications for transparent set (not able to do so reliably from super class since sprites are not changed from super as the arit radialwipe would make it a non-clock-sinlge sprite)

public class UIGaugeTime : UIGaugeNumber
{
	#region Inspector Exposed
	public bool m_CircularGraphicalTimer = false;	// Whether the timer should behave graphically like a circular timer
	public bool m_CooldownMode = true;				// False for texture wipe and  D2:D2 display format, inherited from UIGameNumber, always true for radial wipe and clock display
	public bool m_ShowText = true;					// Whether we should show text
	public float m_MinimumTimerToDisplay = 0.4f;	// The minimum value that the timer has to be in order raw value text to be displayed (clock always displays if true)
	public float m_CountdownStartsAt = 5.0f;		// The value to start counting down at
	public bool m_ShowTimerAsClock = true;			// Whether to diplay time as 'counting down' (mm:ss) as a clock vs on screen yellow number.
	public bool m_ShowElapsed = false;				// Whether to show value as time elapsed = (remaining - max value)
	public bool m_StartTimerOnAwake = true;			// Whether to automatically start the timer on awake, or have to press a 'Start Timer' button
	public BasicEffect m_CountdownEffect;			// Effect to play every frame while the countdown is happening
	public BasicEffect m_ElapseEffect;				// Effect to play when the countdown has elapsed
	public TimerCallout[] m_TimerCallouts;			// List of all callouts to play (when crossing through)
	public SpriteText m_OptionalSpriteText;			// Optional SpriteText to show time on (if null, will try to locate one on same object)
	#endregion
	
	[Serializable]
	public class TimerCallout
	{
		public float m_Time;					// When to call out this effect
		public BasicEffect m_CalloutEffect;		// Effect to play when calling out this effect
	}
	
	#region Private Variables
	protected Timer m_Timer;
	private SpriteBase m_Sprite;
	#endregion
	#region MonoBehaviour Functions
	public override void Awake()
	{
		m_Sprite = GetComponent<SpriteBase>();
		// Replaces any inspector format before base setup. "D2" pads integers to two digits, so 5
		// shows "05".
		m_FormatString = "D2";
		base.Awake();
	}
	
	public override void Start()
	{
		// Base Start draws before the optional sprite text is swapped in, so the first draw goes
		// to the SpriteText on this object.
		base.Start();
		
		// Use the optional sprite text if one was set
		if (m_OptionalSpriteText != null)
		{
			m_SpriteText = m_OptionalSpriteText;	
		}
	}

	void OnEnable()
	{
		// Paired with OnDisable, so a disabled gauge stops receiving the event.
		Messenger.AddListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}
		
	void OnDisable()
	{
		Messenger.RemoveListener(gameObject, "WelcomePanelDismissed", OnWelcomePanelDismissed);
	}
	#endregion

	/// <summary>
	/// Sets the timer that we should be monitoring to determine visibility
	/// </summary>
	public virtual void SetTimer(Timer ValueTimer)
	{
		//New timer set	
		if (m_Timer != ValueTimer)
		{
			m_Timer = ValueTimer;

			// If the timer is stopped and the user didn't set to always reset, stop it. This will be started from the UI
			bool isAdventureActive = !string.IsNullOrEmpty(GlobalSettings.sAdventureMapName);
			// With auto-start off during an adventure, the timer waits for OnWelcomePanelDismissed
			// to start it.
			if(false == m_StartTimerOnAwake && isAdventureActive)
			{
				m_Timer.Stop();
			}
		}
	}
	
	/// <summary>
	/// Sets the value of the slider equal to the timer. 
	/// Note: This is the justification for having a 'special' gauge script
	/// This should be done HERE whenever we refresh the display, but I
	/// couldn't figure out when NOT to do it and not break something. It ended up 
	/// being cleaner to do this here
	/// </summary>
	public virtual void RefreshValueFromTimer()
	{
		if (!isActiveAndEnabled)
		{
			return;
		}
		
		// Set our current time from the timer
		if (null != m_Timer && m_Timer.GetIsRunning(true))
		{
			float lastValue = m_Value;
			m_Value = m_Timer.GetRemaining();
			m_MaxValue = m_Timer.GetLength();
			
			if (null != m_Sprite)
			{
				m_Sprite.Hide(false);
			}
			else
			{
				m_Renderer.enabled = true;
			}

			// Plays once per whole second crossed inside the countdown window. Going from 4.02 to
			// 3.98 plays, since 3.98 is below floor(4.02) = 4.
			if (m_MaxValue > 0.0f
				&& m_Value <= m_CountdownStartsAt
				&& m_Value < Mathf.Floor(lastValue))
			{
				BasicEffect.PlayEffect(gameObject, m_CountdownEffect);
			}
			
			if (null != m_TimerCallouts)
			{
				for (int i = 0; i < m_TimerCallouts.Length; ++i)
				{
					TimerCallout curCallout = m_TimerCallouts[i];
					// A callout fires on the call where the value drops from at or above m_Time to
					// below it, for example from 10.01 to 9.99 when m_Time is 10.
					if (m_Value < lastValue 
						&& m_Value < curCallout.m_Time 
						&& lastValue >= curCallout.m_Time)
					{
						BasicEffect.PlayEffect(gameObject, curCallout.m_CalloutEffect);			
					}
				}
			}
		}
		else
		{
			// Show nothing
			bool wasCounting = m_Value > 0.0f;
			m_Value = 0;
			m_MaxValue = 0;
			
			if (null != m_Sprite)
			{
				m_Sprite.Hide(true);
			}
			else
			{
				m_Renderer.enabled =false;
			}
			// Plays once, on the first call made after the timer stops running.
			if (wasCounting)
			{
				BasicEffect.PlayEffect(gameObject, m_ElapseEffect);
			}
		}
		
		UpdateDisplay();
	}
	

	#region Protected Functions	
	protected override void UpdateDisplay()
	{
		UpdateDisplayGraphics();
		UpdateDisplayText();
	}

	#region Display Update Functions
	protected virtual void UpdateDisplayGraphics()
	{
		// Set the displayed value by the percentage active (will only show partial color for everything else)
		if (m_CircularGraphicalTimer == true)
		{
			// Wtf? 
			if (m_Value == m_MaxValue)
			{
				// Value and max both 30 become 29.7 and 30, so the cutoff below is 0.01 rather
				// than 0. This also changes the m_Value that the text uses.
				m_Value = m_Value * 0.99f;
			}

			// Wonky on the shader on PC
			m_Renderer.material.SetFloat("_Cutoff", Mathf.InverseLerp(m_MaxValue, 0.0f, m_Value));
			
			// Show this object
			bool IsVisible = (m_Value >= 0.1f) && (m_MaxValue >= m_MinimumTimerToDisplay);
			if (null != m_Sprite)
			{
				m_Sprite.Hide(!IsVisible);
			}
			else
			{
				m_Renderer.enabled = IsVisible;
			}
		}
	}
	
	/// <summary>
	/// Updates the display text.
	/// </summary>
	protected override void UpdateDisplayText()
	{
		if (false == m_ShowText || (null == m_SpriteText))
		{
			return;
		}
		
		// In elapsed mode this shows max minus remaining.
		float roundedTime = m_ShowElapsed ? (m_MaxValue - m_Value) : (m_Value);
		
		// TimeSpan truncates to whole seconds, while the plain-number display below rounds up. For
		// 59.4, the clock shows ":59" and the plain number shows "60".
		System.TimeSpan ts = new System.TimeSpan(0, 0, (int)roundedTime);
		
		//only turn on sprite text if actually over some cooldown time (UI artw if only showing if cooldown is active)
		if( roundedTime >= m_MinimumTimerToDisplay)
		{
			roundedTime = Mathf.Ceil(roundedTime);

			
			if (m_ShowTimerAsClock)
			{
				m_SpriteText.Hide(false);
				
				//Tell each sprite text to update its text
				if (m_CooldownMode)
				{
					// Cooldown mode shows only the largest unit: 45 s gives ":45", 125 s gives
					// "02m", 3700 s gives "01h", and days are not padded.
					if(ts.TotalMinutes < 1)
					{
						m_SpriteText.Text = string.Format(":{0:" + m_FormatString + "}", ts.Seconds);	
					}
					else if(ts.TotalHours < 1)
					{
						m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}m", ts.Minutes);
					}
					else if(ts.TotalDays < 1)
					{
						m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}h", ts.Hours);
					}
					else
					{
						m_SpriteText.Text = string.Format("{0}d", ts.Days);
					}
				}
				else
				{
					// Uses only the minutes component, so hours drop out: 3700 s shows "01:40".
					m_SpriteText.Text = string.Format("{0:" + m_FormatString + "}:{1:" + m_FormatString + "}", ts.Minutes, ts.Seconds);
				}
				
			}
			else
			{
				m_SpriteText.Hide(false);
				
				m_SpriteText.Text = roundedTime.ToString() ;
			}
		}
		else
		{
			m_SpriteText.Hide(true);
		}
	}
	#endregion
	#endregion
	
	#region Private Functions
	/// <summary>
	/// Waits for the welcome panel dismissed event to then start the countdown
	/// (if we are set up to require starting it after the welcome panel is dismissed)
	/// </summary>
	private void OnWelcomePanelDismissed()
	{
		// Only starts a timer that exists and is not already running.
		if (!m_StartTimerOnAwake && null != m_Timer && !m_Timer.GetIsRunning(true))
		{
			m_Timer.Start();
		}
	}
	#endregion
}
