using UnityEngine;

//
// The UIGaugeNumber script is intended to display numbers visually 
// It shows a value (the first value after the '/' and allows for 
// showing a max value as well (the second value after the '/')
//
// modified to include spriteText
//
// Existing Functionality:
//		* constructive inheritance
// 		* formatted value string


[RequireComponent(typeof(Renderer))]
public class UIGaugeNumber : MonoBehaviour
{
	public float m_Value = 0;				// Current value
	public float m_MaxValue = 0;			// Max value 
	public bool m_ShowMaxValue = false;		// Whether to show 
	public BasicEffect m_IncreaseEffect;	// Effect to play when the bar's value increases
	public BasicEffect m_DecreaseEffect;	// Effect to play when the bar's value decreases
	public string m_FormatString = "F1";	// How to format the text we get from the timer
	public float m_EffectSpazTime = 0.1f;	// How long to wait before playing another effect after interrupting the base effect in OnValueIncreased/OnValueDecreased
	public bool m_ApplyUpdatesToChildren = true;	// Whether to apply text updates to child objects

	protected SpriteText m_SpriteText;
	protected Renderer m_Renderer;
	
	private Timer m_EffectSpazTimer;

	#region MonoBehaviour Functions
	public virtual void Awake()
	{
		m_SpriteText = GetComponent<SpriteText>();
		m_Renderer = GetComponent<Renderer>();

		// Keeps the spaz timer's length above zero.
		m_EffectSpazTime = Mathf.Max(m_EffectSpazTime, 0.0001f);
		m_EffectSpazTimer = new Timer(m_EffectSpazTime, true);
	}
	
	public virtual void Start()
	{
		UpdateDisplay();
	}
	
	public virtual void Update()
	{
		UpdateEffectSpazTimer();
	}
	#endregion	
	
	/// <summary>
	/// Sets a new value and max value
	/// </summary>	
	public virtual void SetValue(float Value, float Total)
	{	
		// Set new values
		Set(Value, Total);	
	}
	
	/// <summary>
	/// Sets a new value, keeping the current max value
	/// </summary>	
	public virtual void SetValue(int Value)
	{	
		// Set new values
		Set(Value, m_MaxValue);	
	}
	
	/// <summary>
	/// Determines whether it's visible by hiding its parent and children.
	/// Note: This doesn't alter the object at all, so automatically updating the 
	/// display will not alter its visibility.
	/// This function assumes that this object is parented by a gauge object.
	/// </summary>
	/// <param name="Hide">Whether to hide it or not.</param>
	public virtual void Hide(bool Hide)
	{
		if (null != m_SpriteText)
		{
			Utilities.HideParentAndChildrenButtonsSpritesAndText(m_SpriteText.gameObject, Hide);
		}
	}

	/// <summary>
	/// Updates the gauge color (dynamic, non-animated).
	/// </summary>
	public void UpdateGaugeColor(Color gaugeColor)
	{
		// Reading material gives this renderer its own copy in Unity, so other objects sharing the
		// material keep their color.
		if (m_Renderer.material != null)
		{
			m_Renderer.material.SetColor("_Color", gaugeColor);
			m_Renderer.material.SetColor("_SpecColor", gaugeColor);
			m_Renderer.material.SetColor("_Emission", gaugeColor);
		}
	}

	#region Protected Functions
	/// <summary>
	/// Updates the display visuals
	/// </summary>
	protected virtual void UpdateDisplay()
	{
		UpdateDisplayText();		
	}
	
	#region Display Update Functions
	/// <summary>
	/// Updates the display text for this frame
	/// </summary>
	protected virtual void UpdateDisplayText()
	{		
		if (null == m_SpriteText)
		{
			return;
		}
		
		//Tell each sprite text to update its text
		string curText = m_Value.ToString(m_FormatString);
		// Example with "F1": value 12.5 and max 20 give "12.5 / 20.0".
		if (m_ShowMaxValue)
		{
			curText += " / " + m_MaxValue.ToString(m_FormatString);			
		}
		
		// Text is only written when it differs, so an unchanged value costs no text update.
		if (m_SpriteText.Text != curText)
		{
			if (m_ApplyUpdatesToChildren)
			{
				Utilities.UpdateTextOnParentAndChildren(m_SpriteText, curText, false);
			}
			else
			{
				m_SpriteText.Text = curText;
			}
		}
	}
	#endregion
	#endregion
	
	#region Private Functions
	private void UpdateEffectSpazTimer()
	{
		if (null != m_EffectSpazTimer)
		{
			m_EffectSpazTimer.Update(Time.deltaTime);
		}
	}

	/// <summary>
	/// Callback for when the bar has changed
	/// </summary>
	private void OnChanged()
	{
		Messenger.Broadcast(gameObject, MsgKeys.ValueChanged);
		UpdateDisplay();
	}
	
	/// <summary>
	/// Callback for when the bar's value has increased
	/// </summary>
	protected void OnValueIncreased()
	{
		// Effects are throttled: after one plays, further increases or decreases within
		// m_EffectSpazTime play nothing.
		if (null != m_EffectSpazTimer && m_EffectSpazTimer.GetIsElapsed())
		{
			BasicEffect.PlayEffect(gameObject, m_IncreaseEffect);
			m_EffectSpazTimer.Reset();
		}
	}
	
	/// <summary>
	/// Callback for when the bar's value has decreased
	/// </summary>
	protected void OnValueDecreased()
	{
		if (null != m_EffectSpazTimer && m_EffectSpazTimer.GetIsElapsed())
		{
			BasicEffect.PlayEffect(gameObject, m_DecreaseEffect);
			m_EffectSpazTimer.Reset();
		}
	}
	
	/// <summary>
	/// Sets the current position of the slider (and does some error checking) 
	/// </summary>
	protected void Set(float NewValue, float NewMaxValue)
	{
		// Must be read before m_Value is overwritten, to choose the increase or decrease effect.
		float lastValue = m_Value;
		
		bool isValueUpdated = !Utilities.AreFloatsEqual(NewValue, m_Value);
		bool hasChanged = isValueUpdated || !Utilities.AreFloatsEqual(NewMaxValue, m_MaxValue);

		m_Value = NewValue;
		m_MaxValue = NewMaxValue;

		// Any change that is not an increase plays the decrease effect. A change to the max alone
		// plays no effect but still broadcasts ValueChanged and redraws.
		if (isValueUpdated)
		{
			if (m_Value > lastValue)
			{
				OnValueIncreased();
			}
			else
			{
				OnValueDecreased();
			}
		}	
		
		if (hasChanged == true)
		{
			OnChanged();		
		}			
	}
	#endregion
}
