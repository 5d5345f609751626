using static QuavaVoAPIModels;
using System.Collections;
using UnityEngine;

/// <summary>
/// A MonoBehavior MUST be on an object to run special StartCoroutine functions
/// Use this class for loading ShaderBundles.
/// </summary>
public class ShaderBundleLoader : MonoBehaviour
{
	public string m_BundleHashWeb;
	public string m_BundleHashAndroid;
	public string m_BundleHashIOS;

	protected bool m_ShaderBundleLoaded;
	/// <summary>
	/// A counter, not a flag; IsLoading stays true while any load is in progress.
	/// </summary>
	protected int m_ShaderBundleLoading;

	protected static ShaderBundleLoader sm_This;

	public static ShaderBundleLoader Instance
	{
		get { return sm_This; }
	}

	public bool IsLoaded
	{
		get { return m_ShaderBundleLoaded; }
	}

	public bool IsLoading
	{
		get { return m_ShaderBundleLoading > 0; }
	}

	/// <summary>
	/// Always returns the web hash, whatever the platform.
	/// </summary>
	public string GetBundleHash()
	{
		return m_BundleHashWeb;
	}

	public void SetBundleHash(string newHash)
	{
		m_BundleHashWeb = newHash;
	}

	/// <summary>
	/// Called on object generation. Singleton, a duplicate destroys itself.
	/// Otherwise sets the singleton, keeps it across scene loads and treats the bundle
	/// as loaded when no bundle hash is set.
	/// </summary>
	public void Awake()
	{
		if (null != sm_This)
		{
			DestroyImmediate(this);
		}
		else
		{
			sm_This = this;
			DontDestroyOnLoad(this);
			m_ShaderBundleLoaded = string.IsNullOrEmpty(GetBundleHash());
		}
	}

	/// <summary>
	/// Starts the coroutine and downloads the bundle (if it wasn't already).
	/// Calls for the downloading to begin after receiving information from the DrameLor.
	/// Ties this process to a 'hash' from the bundle asset.
	/// </summary>
	/// <returns>The coroutine enumerator.</returns>
	public IEnumerator LoadShaderBundle()
	{
		if (m_ShaderBundleLoaded)
		{
			yield break;
		}

		string bundleHash = GetBundleHash();
		if (string.IsNullOrEmpty(bundleHash))
		{
			yield break;
		}

		m_ShaderBundleLoading++;

		GameRecord gameRecord = null;
		// Polls once per frame until game info arrives. There is no timeout, so the coroutine
		// waits for as long as the record is missing.
		while (true)
		{
			Messenger<GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref gameRecord);
			if (gameRecord != null)
			{
				break;
			}
			yield return null;
		}

		// With hash "abc" the file is "Shaders_abc".
		string BundleFile = ShaderBundle.GetBundleName() + "_" + bundleHash;
		string indexPath = SceneBundleManager.GetAssetBundlePath(gameRecord, BundleFile);

		// The same hash string is parsed into a Hash128 and passed to the download.
		Hash128 hash = Hash128.Parse(bundleHash);

		yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(indexPath, hash));

		m_ShaderBundleLoading--;

		// The loaded flag is set only after the download coroutine has returned.
		if (!m_ShaderBundleLoaded)
		{
			m_ShaderBundleLoaded = true;
		}
	}
}
