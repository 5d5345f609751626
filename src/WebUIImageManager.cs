/*
 * Keeps one persistent manager for web images, plus static scaling settings. In Awake the first
 * instance detaches from its parent, survives scene loads and copies its minimum dimensions into
 * static state; any later instance destroys itself. Start creates one shared WebUIImageLoader and
 * picks a ScaleFactor for the closest device. After that the static Scale, LoadImage and
 * ShouldCache methods work from this shared state.
 */
using UnityEngine;

public class WebUIImageManager : MonoBehaviour {

	[System.Serializable] 
	public class ScaleFactor {
		public Devices.Device Device;
		public float Scale = 1f;
		public bool Cache = true;
	}

    private static bool s_Init;
	private static WebUIImageLoader s_WebImageLoader;

	public Vector2 m_MinimumDimensions = new Vector2(32f, 32f);

	public ScaleFactor[] m_ScaleFactors;

    /// <summary>
    /// Stays null until SetScaleFactor finds a device match. While it is null, Scale changes
    /// nothing and ShouldCache returns true.
    /// </summary>
    private static ScaleFactor s_ScaleFactor;
    private static Vector2 s_MinimumDimensions;

    public bool m_CacheLocally = true;

    /// <summary>
    /// Start sets this to DXT1 again, through SetTextureFormat.
    /// </summary>
    public static TextureFormat s_TextureFormat = TextureFormat.DXT1;

	public bool m_DebugMode;
	public Devices.Device m_DebugDevice;

	private void Awake() 
	{
		if (!s_Init) {
			transform.parent = null;
			DontDestroyOnLoad(gameObject);

            s_MinimumDimensions = m_MinimumDimensions;

            s_Init = true;
		}
		else {
            DestroyImmediate(gameObject);
        }
	}

	private void Start() 
	{
		// Only the first Start creates the loader. Local caching is turned off when
		// QuavaVoAPICache.CanSaveToDisk() returns false.
		if (null == s_WebImageLoader) {
			GameObject go = new GameObject("WebUIImageLoader");
			DontDestroyOnLoad(go);
			s_WebImageLoader = go.AddComponent<WebUIImageLoader>();
            if (m_CacheLocally)
            {
                // Caching is only ever switched off here, never on: a false inspector value stays
                // false, whatever CanSaveToDisk returns.
                m_CacheLocally = QuavaVoAPICache.CanSaveToDisk();
            }
            s_WebImageLoader.m_CacheLocally = m_CacheLocally;
		}

		SetTextureFormat();

		if (m_DebugMode) {
			// Debug mode scales for the resolution of m_DebugDevice instead of the real screen.
			SetScaleFactor(Devices.GetResolution(m_DebugDevice));
		}
		else {
			SetScaleFactor(Screen.currentResolution);
		}
	}

    public static void Scale(ref int input)
    {
        if (s_ScaleFactor != null)
        {
            if (input > 0)
            {
                // Only positive values are scaled, and the result is rounded; for example, 100
                // with a Scale of 0.5 becomes 50.
                input = (int)Mathf.Round(input * s_ScaleFactor.Scale);
            }
        }
    }

    public static void Scale(ref Vector2 dimensions)
    {
        if (s_ScaleFactor != null)
        {
            if (dimensions.x > 0)
            {
                // The result never falls below the smaller of the minimum and the original size.
                // With a 32 minimum and a Scale of 0.2, 100 gives max(32, 20) = 32, and 20 gives
                // max(20, 4) = 20.
                dimensions.x = Mathf.Max(Mathf.Min(s_MinimumDimensions.x, dimensions.x), (int)Mathf.Round(dimensions.x * s_ScaleFactor.Scale));
            }

            if (dimensions.y > 0)
            {
                dimensions.y = Mathf.Max(Mathf.Min(s_MinimumDimensions.y, dimensions.y), (int)Mathf.Round(dimensions.y * s_ScaleFactor.Scale));
            }
        }
    }

    public static void LoadImage(string url, WebUIImageLoader.TextureLoadedDelegate callback, bool cache = true)
    {
        // Requests made before the first Start has created the loader are silently ignored.
        if (null != s_WebImageLoader)
        {
            Debug.Log("Load web image: " + url);
            s_WebImageLoader.LoadImage(url, callback, cache);
        }
    }

    public static bool ShouldCache()
    {
        if (s_ScaleFactor == null)
        {
            return true;
        }

        return s_ScaleFactor.Cache;
    }

	private void SetScaleFactor(Resolution resolution) 
	{
		Devices.Device device = Devices.GetClosestDevice(resolution);

        if (null == m_ScaleFactors || m_ScaleFactors.Length == 0)
        {
            return;
        }

		// The first entry whose Device matches wins. If none match, s_ScaleFactor keeps whatever
		// value it had before.
		foreach (ScaleFactor factor in m_ScaleFactors) {
			if (factor.Device == device) {
				s_ScaleFactor = factor;
				break;
			}
		}
	}

    private void SetTextureFormat()
    {
        s_TextureFormat = TextureFormat.DXT1;
    }
}
