/*
 * Downloads an image by URL and shows it on a SimpleSprite or, when there is none, on the
 * renderer's material. Start applies a per-platform pixel size, which LoadImage uses to rewrite
 * API CDN and Facebook graph URLs into sized requests before passing them to WebUIImageManager.
 * Unless m_LoadWhenInvisible is set, an invisible renderer defers loading until it becomes
 * visible. The callback accepts only the most recently requested URL, then sets the texture and
 * fades the sprite colour from StartColor to EndColor.
 */
using UnityEngine;
using System.Collections;

public class WebUIImage : MonoBehaviour
{
	[System.Serializable]
	public class DimensionSettings
	{
		/// <summary>
		/// In Start, the first entry whose platform matches the current one replaces
		/// m_PixelDimensions.
		/// </summary>
		public PlatformExtraInfo.Platform Platform = PlatformExtraInfo.Platform.UNKNOWN;
		public Vector2 Dimensions = new Vector2(0,0);
	}
	
	public string m_URL;
	/// <summary>
	/// A zero axis is left out of Facebook URLs and makes API URLs keep the aspect ratio.
	/// </summary>
	public Vector2 m_PixelDimensions = new Vector2(0,0);
	private int m_Quality = 80;
	public DimensionSettings[] m_PlatformOverrides;
	public enum ScaleType
	{
		Stretch,
		Fit,
	};
	public ScaleType m_ScaleType = ScaleType.Fit;
	public QuavaVoAPIImageHelpers.ImageFormat m_Format = QuavaVoAPIImageHelpers.ImageFormat.JPG;
	
	public float m_FadeInSeconds = 1;
	public bool m_NoFadeIfCached = true;
	public bool m_CacheImage = true;
	
	public EZAnimation.EASING_TYPE m_FadeType = EZAnimation.EASING_TYPE.Linear;
	
	public bool m_LoadWhenInvisible;
	public bool m_HasAlpha;
	
	private SimpleSprite m_Sprite;
	private Renderer m_Renderer;
	
	private string m_FinalURL;
	/// <summary>
	/// Set when LoadImage skips an invisible renderer, so OnBecameVisible retries with the stored
	/// URL.
	/// </summary>
	private bool m_LoadOnVisible = false;
	private bool m_Loading = false;
	
	private Color m_StartColor = Color.clear;
	private Color m_EndColor = Color.white;
	/// <summary>
	/// Fade progress from 0 to 1; below 1 a fade is running, and at 1 the end colour is in place.
	/// </summary>
	private float m_FadeTime = 1.0f;
	private EZAnimation.Interpolator m_EasingInterp = null;
	
	public Color StartColor
	{
		get { return m_StartColor; }
		set { SetStartColor(value); }
	}
	
	public Color EndColor
	{
		get { return m_EndColor; }
		set { SetEndColor(value); }
	}
	
	/// <summary>
	/// Holds a Hide request made while neither sprite nor renderer is known; Awake applies it.
	/// </summary>
	private bool m_HideAtStart = false;
	
	// Use this for initialization
	void Awake()
	{
		m_Renderer = this.GetComponent<Renderer>();
		m_Sprite = this.GetComponent<SimpleSprite>();
		if (null != m_Sprite)
		{
			// The pixel size is set from each loaded texture in SetImage instead.
			m_Sprite.autocalculatePixelDimensions = false;
			if (m_HideAtStart)
				m_Sprite.Hide(true);
		}
		else if (null != m_Renderer && m_HideAtStart)
		{
			m_Renderer.enabled = false;
		}
		
		m_EasingInterp = EZAnimation.GetInterpolator(m_FadeType);
	}
	
	private void OnDisable()
	{
		// If a fade is still in progress when the component is disabled, the sprite jumps to the
		// end colour and the fade is marked finished, so a later enable shows the final colour.
		if (m_FadeTime < 1.0f)
		{
			if (null != m_Sprite)
				m_Sprite.SetColor(m_EndColor);
			m_FadeTime = 1.0f;
		}
	}
	
	// Use this for initialization
	void Start()
	{
		if (null != m_PlatformOverrides)
		{
			for (int i = 0, count = m_PlatformOverrides.Length; i < count; ++i)
			{
				if (m_PlatformOverrides[i].Platform == PlatformExtraInfo.GetPlatform(true))
				{
					m_PixelDimensions = m_PlatformOverrides[i].Dimensions;
					break;
				}
			}
		}
		// Applied before any load, so both URL rewrites use the adjusted size.
		WebUIImageManager.Scale(ref m_PixelDimensions);
		
		if (null != m_Sprite && !m_Loading)
			m_Sprite.SetColor(m_StartColor);
		
		if (!string.IsNullOrEmpty(m_URL))
			LoadImage(m_URL);
	}
	
	void OnBecameVisible()
	{
		if (m_LoadOnVisible)
			LoadImage(m_URL);
	}
	
	public void LoadImage(string url)
	{
		if (string.IsNullOrEmpty(url))
			return;
		
		m_URL = url;
		
		// A sprite or renderer is needed to show the result; without m_LoadWhenInvisible, an
		// off-screen renderer defers the load to OnBecameVisible.
		if (null == m_Sprite && null == m_Renderer)
			return;
		else if (!m_Renderer.isVisible && !m_LoadWhenInvisible)
		{
			m_LoadOnVisible = true;
			return;
		}
		
		// Only URLs on the API's CDN paths are rewritten with size and format parameters.
		if (null != EndGamesAPI.m_GameInfo && 
			(url.StartsWith(EndGamesAPI.m_GameInfo.CdnPath) || url.StartsWith(EndGamesAPI.m_GameInfo.SecureCdnPath)))
			url = ProcessApiImage(url);
		if (url.Contains("graph.facebook.com"))
			url = ProcessFacebookImage(url);
		
		// Stored so ImageLoaded can drop stale results: if LoadImage is called with A and then B,
		// a late texture for A is ignored.
		m_FinalURL = url;
		if (null != m_Sprite)
			m_Sprite.SetColor(m_StartColor);
		
		m_Loading = true;
		WebUIImageManager.LoadImage(url, ImageLoaded, m_CacheImage);
	}
	
	protected void ImageLoaded(Texture2D texture, bool wasCached, string url)
	{
		if (url != m_FinalURL)
			return;
		
		m_Loading = false;
		m_LoadOnVisible = false;
		// A failed load passes a null texture, which clears the loading flags but keeps the
		// current image.
		if (null != texture)
			SetImage(texture, wasCached);
	}
	
	public void Hide(bool tf = true)
	{
		if (null != m_Sprite)
			m_Sprite.Hide(tf);
		else if (null != m_Renderer)
			m_Renderer.enabled = !tf;
		else
			m_HideAtStart = tf;
	}
	
	public void SetStartColor(Color c)
	{
		m_StartColor = c;
	}
	
	public void SetEndColor(Color c)
	{
		m_EndColor = c;
		
		if (!m_Loading && null != m_Sprite && m_FadeTime >= 1.0f)
			m_Sprite.Color = c;
	}
	
	private string ProcessApiImage(string url)
	{
		OverrideApiImageFormat();
		if (m_PixelDimensions.x > 0 || m_PixelDimensions.y > 0)
		{
			// The aspect ratio is kept unless both axes are set and the type is Stretch: 256x0
			// keeps it, and 256x128 keeps it with Fit but not with Stretch.
			bool keepAspectRatio = !(m_PixelDimensions.x != 0 && m_PixelDimensions.y != 0) || m_ScaleType == ScaleType.Fit;
			url = QuavaVoAPIImageHelpers.ScaledImage(url, 
				(int)m_PixelDimensions.x, (int)m_PixelDimensions.y,
				0, 0,
				keepAspectRatio,
				m_Format, m_Quality);
		}
		else if (m_Format != QuavaVoAPIImageHelpers.ImageFormat.Source)
		{
			// With no size, a format other than Source still requests a transcoded copy.
			url = QuavaVoAPIImageHelpers.TranscodedImage(url, m_Format);
		}
		
		return url;
	}
	private string ProcessFacebookImage(string url)
	{
		if (m_PixelDimensions.x > 0)
			url = url + (url.Contains("?") ? "&" : "?") + "width=" + m_PixelDimensions.x;
		if (m_PixelDimensions.y > 0)
			url = url + (url.Contains("?") ? "&" : "?") + "height=" + m_PixelDimensions.y;
		return url;
	}
	
	private void SetImage(Texture2D texture, bool wasCached)
	{
		// Uses Unity's overloaded equality, so a result that arrives after the component was
		// destroyed is dropped here.
		if (this == null)
			return;
		
		// Coroutines are only stopped or started while the component is enabled and active, since
		// a coroutine cannot start on an inactive object.
		if (enabled && gameObject.activeInHierarchy)
			StopCoroutine("FadeIn");
		
		if (null != m_Sprite)
		{
			m_Sprite.SetTexture(texture);
			m_Sprite.SetPixelDimensions(texture.width, texture.height);
			// Setting the full texture size with the lower-left pixel on the bottom row maps the
			// whole texture onto the sprite.
			m_Sprite.SetLowerLeftPixel(0, texture.height - 1);
			
			// A fade runs for uncached images, or for all images when m_NoFadeIfCached is off, and
			// only with a positive duration; otherwise the end colour is set at once.
			if ((!m_NoFadeIfCached || !wasCached) && m_FadeInSeconds > 0 && enabled && gameObject.activeInHierarchy)
			{
				m_FadeTime = 0;
				StartCoroutine("FadeIn");
			}
			else
				m_Sprite.SetColor(m_EndColor);
		}
		else if (null != m_Renderer && null != m_Renderer.material)
		{
			m_Renderer.material.mainTexture = texture;
		}
	}
	
	IEnumerator FadeIn()
	{
		if (null == m_Sprite)
			yield break;
		
		Color newColor = new Color();
		// A time scale of zero ends the loop and jumps to the end colour.
		while (m_FadeTime < 1.0f && Time.timeScale != 0.0f)
		{
			// Without an interpolator the colour is a linear blend; with one, each channel is
			// computed by it from the fade progress.
			if (null == m_EasingInterp)
				newColor = Color.Lerp(m_StartColor, m_EndColor, m_FadeTime);
			else
			{
				newColor.a = m_EasingInterp(m_FadeTime, m_StartColor.a, m_EndColor.a, 1.0f);
				newColor.r = m_EasingInterp(m_FadeTime, m_StartColor.r, m_EndColor.r, 1.0f);
				newColor.g = m_EasingInterp(m_FadeTime, m_StartColor.g, m_EndColor.g, 1.0f);
				newColor.b = m_EasingInterp(m_FadeTime, m_StartColor.b, m_EndColor.b, 1.0f);
			}
			
			m_Sprite.SetColor(newColor);
			yield return null;
			// Progress grows by deltaTime over the fade length, so a 1 s fade at 60 fps advances
			// about 0.0167 per frame.
			m_FadeTime += Time.deltaTime / m_FadeInSeconds;
		}
		
		m_FadeTime = 1.0f;
		m_Sprite.SetColor(m_EndColor);
	}
	
	void OverrideApiImageFormat()
	{
		TextureFormat textureManagerFormat = WebUIImageManager.s_TextureFormat;
		// Images with alpha swap opaque compressed formats for their alpha counterparts, for
		// example DXT1 for DXT5.
		if (m_HasAlpha)
		{
			if (textureManagerFormat == TextureFormat.DXT1)
				textureManagerFormat = TextureFormat.DXT5;
			else if (textureManagerFormat == TextureFormat.PVRTC_RGB4)
				textureManagerFormat = TextureFormat.PVRTC_RGBA4;
		}
		
		// Any other manager format leaves m_Format as it was.
		switch (textureManagerFormat)
		{
		case TextureFormat.DXT1:
			m_Format = QuavaVoAPIImageHelpers.ImageFormat.DXT1;
			break;
		case TextureFormat.DXT5:
			m_Format = QuavaVoAPIImageHelpers.ImageFormat.DXT5;
			break;
		case TextureFormat.PVRTC_RGB4:
			m_Format = QuavaVoAPIImageHelpers.ImageFormat.PVRTC4;
			break;
		case TextureFormat.PVRTC_RGBA4:
			m_Format = QuavaVoAPIImageHelpers.ImageFormat.PVRTCA4;
			break;
		case TextureFormat.ETC_RGB4:
			// ETC1 has no alpha channel, so images with alpha on ETC keep the previous m_Format.
			if (!m_HasAlpha)
				m_Format = QuavaVoAPIImageHelpers.ImageFormat.ETC1;
			break;
		}
	}
}
