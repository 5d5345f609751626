/*
 * Persistent registry that maps asset names to the bundles holding them, with keys built
 * case-insensitively on wake. Once game info becomes available it downloads every bundle marked
 * preload, one after another, and then reports Preloaded.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AssetBundleList : MonoBehaviour
{
	[Serializable]
	public class BundleIdentifier
	{
		public string assetName;
		public string bundleName;
		
		// Hash is populated at runtime
		// Platform-specific
		public string bundleHashWeb;
		public string bundleHashAndroid;
		public string bundleHashIOS;
		
		public bool preload;
		
		/// <summary>
		/// Only the web hash is read or written; the Android and iOS fields are not used by these
		/// methods.
		/// </summary>
		public string GetBundleHash()
		{
			return bundleHashWeb;
		}

		public void SetBundleHash(string hash)
		{
			bundleHashWeb = hash;
		}
		
		public string GetBundleUrl()
		{
			// With bundleName "UI" and hash h, this yields the base URL followed by "ui_" + h +
			// ".unity3d".
			return UsesAssetBundle.GetAssetBundleBaseUrl() + bundleName.ToLower() + "_" + GetBundleHash() + ".unity3d";
		}
	}
	
	public BundleIdentifier[] m_ids;
	
	protected static AssetBundleList m_Instance = null;
	
	public static AssetBundleList Instance { get { return m_Instance; } }
	
	public static bool Preloaded { get { return m_Instance && m_Instance.m_preloaded; } }
	
	protected bool m_preloaded = false;
	
	protected Dictionary<string, BundleIdentifier> m_idByAssetName = new Dictionary<string, BundleIdentifier>();
	
	#region Mono Methods
	private void Awake()
	{
		if (null == m_Instance)
		{
			m_Instance = this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			DestroyImmediate(gameObject);
		}
		
		for (int i = 0; i < m_ids.Length; i++)
		{
			// Blank names are skipped, and for a repeated name the first entry keeps the key; keys
			// are lower-cased so lookups ignore case.
			if (string.IsNullOrEmpty(m_ids[i].assetName))
			{
				Debug.LogWarning("Had Blank Asset Name in Asset Bundle List (index " + i.ToString() + ")");
				continue;
			}
			
			string	key	= m_ids[i].assetName.ToLower();
			
			if (m_idByAssetName.ContainsKey(key))
			{
				Debug.LogWarning("Had Duplicate Asset Name in Asset Bundle List (" + m_ids[i].assetName + ")");
				continue;
			}
			
			m_idByAssetName.Add(key, m_ids[i]);
		}
	}
	
	protected IEnumerator Start()
	{
		// Wait till the Game Info is retrieved.
		QuavaVoAPIModels.GameRecord gameInfo = null;
		// Polls once per frame until the game info query returns a record.
		while (true)
		{
			Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref gameInfo);
			if (gameInfo != null)
			{
				break;
			}
			yield return null;
		}

		for (int i = 0; i < m_ids.Length; i++)
		{
			if (m_ids[i].preload == false)
			{
				continue;
			}

			// Each download finishes before the next starts, in array order.
			yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(m_ids[i].GetBundleUrl(), Hash128.Parse(m_ids[i].GetBundleHash())));
		}

		m_preloaded = true;
	}
	#endregion
	
	/// <summary>
	/// Lower-cases the name to match the stored keys and returns null when no entry exists.
	/// </summary>
	public BundleIdentifier GetBundleIdentifier(string filename)
	{
		string	key	= filename.ToLower();
		BundleIdentifier	id	= null;
		
		if (m_idByAssetName.TryGetValue(key, out id))
		{
			return id;
		}
		
		return null;
	}
}
