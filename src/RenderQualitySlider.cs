/*
 * Keeps a slider and the global render quality level in step. The slider maps level 0 to 0 and the
 * top level to 1. Moving it writes the level to GlobalSettings, and quality-change messages move
 * it back when the stored level differs.
 */
using UnityEngine;

/// <summary>
/// Translates a UISlider into RenderQualitySystem calls 
/// </summary>
[RequireComponent(typeof(UISlider))]
public class RenderQualitySlider: MonoBehaviour
{
	/// <summary>
	/// The last level applied through this slider, compared in RefreshControls to tell outside
	/// changes apart.
	/// </summary>
	protected int m_CurrentQualityLevel = -1;
	protected UISlider m_SliderRenderQuality;
	
	public void Awake()
	{
		//Get our Sliders
		m_SliderRenderQuality = GetComponent<UISlider>();
	}
	
	public virtual void OnEnable()
	{
		Messenger<int>.AddListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}
	
	public virtual void OnDisable()
	{
		Messenger<int>.RemoveListener( gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel );
	}

	// Use this for initialization
	public void Start() 
	{
		m_CurrentQualityLevel = GlobalSettings.GetRenderQualityLevel();
		
		if ( null != m_SliderRenderQuality )
		{
			float Quality = GetFloatFromQuality( m_CurrentQualityLevel );
			m_SliderRenderQuality.defaultValue = Quality;
			m_SliderRenderQuality.Value = Quality;
			
			// add these functions to the slider's custom event handling
			m_SliderRenderQuality.AddValueChangedDelegate( OnSliderRenderQualityChanged );
		}
		
		// Update controls to default
		RefreshControls();
	}
	
	void OnSetRenderQualityLevel( ref int NewLevel )
	{
		RefreshControls();
	}
	
	// Handle sliders
	public void OnSliderRenderQualityChanged( IUIObject obj )
	{
		// Truncates rather than rounds: with 4 levels a value of 0.9 gives (int)(0.9*3)=2.
		m_CurrentQualityLevel = GetQualityFromFloat( m_SliderRenderQuality.Value );
		GlobalSettings.SetRenderQualityLevel( m_CurrentQualityLevel );
	}

	private void RefreshControls()
	{
		int QualityLevel = GlobalSettings.GetRenderQualityLevel();
		// Moves the slider only when the level changed somewhere other than this slider.
		if ( QualityLevel != m_CurrentQualityLevel && null != m_SliderRenderQuality )
		{
			float Quality = GetFloatFromQuality( QualityLevel );
			m_SliderRenderQuality.Value = Quality;
		}
	}
	
	private float GetFloatFromQuality( int Quality )
	{
		// With 4 levels, level 2 maps to 2/3, about 0.667.
		return (float)Quality / ( GlobalSettings.sNumberOfQualityLevels - 1 );
	}
	
	private int GetQualityFromFloat( float Quality )
	{
		return (int)( Mathf.Clamp( Quality, 0f, 1f ) * ( GlobalSettings.sNumberOfQualityLevels - 1 ) );
	}	
}
