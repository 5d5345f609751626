/*
 * Keeps this object on only while the render quality level is at least m_MinQualitySetting. It
 * checks the current level at Start and then again on each SetRenderQualityLevel message.
 */
using UnityEngine;

public class QualityListener : MonoBehaviour 
{
	public enum DisableMethod
	{
		ACTIVE,
		RENDERER
	};
	public DisableMethod m_DisableMethod = DisableMethod.ACTIVE;
	public int m_MinQualitySetting = 1;

	/// <summary>
	/// Set only after Awake registers the listener, so OnDestroy removes only a listener that was
	/// actually added.
	/// </summary>
	protected bool m_Awake = false;

	// Use this for initialization
	void Awake () 
	{
		m_Awake = true;
		Messenger<int>.AddListener(this.gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel);
	}
	void OnDestroy()
	{
		if(m_Awake == true)
		{
			Messenger<int>.RemoveListener(this.gameObject, MsgKeys.SetRenderQualityLevel, OnSetRenderQualityLevel);
		}
	}

	void Start () 
	{
		CheckEnableStatus(QualitySettings.GetQualityLevel());
	}
	
	private void OnSetRenderQualityLevel(ref int NewLevel)
	{
		CheckEnableStatus(NewLevel);
	}
	
	private void CheckEnableStatus(int curQualityLevel)
	{
		// With m_MinQualitySetting 1, level 0 disables the object and level 1 or higher enables
		// it.
		SetEnabled(curQualityLevel >= m_MinQualitySetting);
	}
	
	private void SetEnabled(bool enabled)
	{
		if(m_DisableMethod == DisableMethod.ACTIVE)
		{
			// Comparing first skips the write when the state already matches.
			if(gameObject.activeSelf != enabled)
			{
				gameObject.SetActive(enabled);
			}
		}
		else if(m_DisableMethod == DisableMethod.RENDERER)
		{
			Renderer thisRenderer = GetComponent<Renderer>();
			if(thisRenderer.enabled != enabled)
			{
				thisRenderer.enabled = enabled;
			}
		}
	}
}
