/*
 * Fades out a SpriteText and/or PackedSprite on the same object once it has gone unchanged for a
 * while. A ValueChanged message, or the mouse over the collider, shows it at full alpha and
 * restarts the static timer. When that timer elapses, the fade timer restarts and scales alpha
 * down to zero each frame, then hides the sprites.
 */
using UnityEngine;

public class HideWhenStatic : MonoBehaviour
{
	public float m_StaticTimeThreshold = 1;
	public float m_StaticFadeTime = 1;
	
	private SpriteText m_SpriteText;
	private PackedSprite m_PackedSprite;
	
	/// <summary>
	/// The alpha set in the editor is captured so fading scales from it, e.g. native 0.8 at half
	/// fade gives 0.4.
	/// </summary>
	private float m_SpriteTextNativeAlpha;
	private float m_PackedSpriteNativeAlpha;
	
	private Timer m_StaticTimer;
	private Timer m_StaticFadeTimer;
	
	public virtual void Awake()
	{
		m_SpriteText = gameObject.GetComponent<SpriteText>();
		if (null != m_SpriteText)
		{
			m_SpriteTextNativeAlpha = m_SpriteText.color.a;
		}
		
		m_PackedSprite = gameObject.GetComponent<PackedSprite>();
		if(null != m_PackedSprite)
		{
			m_PackedSpriteNativeAlpha = m_PackedSprite.color.a;
		}

		// A minimum length keeps the fade division and the timers away from zero.
		m_StaticTimeThreshold = Mathf.Max(m_StaticTimeThreshold, 0.0001f);
		m_StaticFadeTime = Mathf.Max(m_StaticFadeTime, 0.0001f);
		
		m_StaticTimer = new Timer(m_StaticTimeThreshold, true);
		m_StaticFadeTimer = new Timer(m_StaticFadeTime, true);
		
		// The object starts hidden and fully transparent until the first change or hover.
		Hide(true);
		SetAlphaScalar(0.0f);
	}
	
	public void OnEnable()
	{
		Messenger.AddListener(this.gameObject, MsgKeys.ValueChanged, OnChanged);
	}
	
	public void OnDisable()
	{
		Messenger.RemoveListener(this.gameObject, MsgKeys.ValueChanged, OnChanged);
	}
	
	public virtual void Update()
	{
		CheckForMouseOver();
		UpdateHideWhenStatic();
	}
	
	public virtual void Hide(bool Hide)
	{
		if(null != m_SpriteText)
		{
			m_SpriteText.Hide(Hide);
		}
		
		if(null != m_PackedSprite)
		{
			m_PackedSprite.Hide(Hide);
		}
	}
	
	
	private void SetAlphaScalar(float AlphaScalar)
	{
		if (null != m_SpriteText)
		{
			Color C = m_SpriteText.color;
			C.a = m_SpriteTextNativeAlpha * AlphaScalar;
			m_SpriteText.SetColor(C);
		}
		
		if (null != m_PackedSprite)
		{
			Color C = m_PackedSprite.color;
			C.a = m_PackedSpriteNativeAlpha * AlphaScalar;
			m_PackedSprite.SetColor(C);
		}
	}
	
	private void UpdateHideWhenStatic()
	{
		// The static timer advances only until it elapses. That moment resets the fade timer,
		// which starts the fade.
		if (false == m_StaticTimer.GetIsElapsed())
		{
			m_StaticTimer.Update(Time.deltaTime);
			if (true == m_StaticTimer.GetIsElapsed())
			{
				m_StaticFadeTimer.Reset();
			}
		}
		
		if (false == m_StaticFadeTimer.GetIsElapsed())
		{
			m_StaticFadeTimer.Update(Time.deltaTime);
			// Remaining over length maps the fade from 1 down to 0, e.g. 0.25 s left of 1 s gives
			// 0.25.
			SetAlphaScalar(m_StaticFadeTimer.GetRemaining()/m_StaticFadeTimer.GetLength());
			if (m_StaticFadeTimer.GetIsElapsed())
			{
				Hide(true);
			}
		}
	}
	
	private void ShowIfHideWhenStatic()
	{
		m_StaticTimer.Reset();
		// Forcing the fade timer to elapse stops any fade in progress, so the restored alpha is
		// not overwritten on the next update.
		m_StaticFadeTimer.Elapse();
		Hide(false);
		SetAlphaScalar(1.0f);
	}
	
	private void OnChanged()
	{
		ShowIfHideWhenStatic();
	}
	
	private void CheckForMouseOver()
	{
		// Hover detection needs a collider and the SpriteText's render camera. A PackedSprite
		// alone is shown only by ValueChanged.
		if (null != GetComponent<Collider>() &&
			null != m_SpriteText &&
			null != m_SpriteText.RenderCamera)
		{
			Vector3 mousePosition = RealDUtilities.GetStereoscopicCameraMousePosition();
			Ray ray = m_SpriteText.RenderCamera.ScreenPointToRay(mousePosition);
			RaycastHit hit;
			// Checked every frame, so hovering keeps restarting the static timer and the object
			// stays visible.
			if (GetComponent<Collider>().Raycast(ray, out hit, Mathf.Infinity))
			{
				ShowIfHideWhenStatic();
			}
		}
	}
}
