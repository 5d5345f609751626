using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UsesAssetBundle : MonoBehaviour
{
	
	[System.Serializable]
	public class BundleBase
	{
		/// <summary>
		/// Entries marked true are applied in the dependency pass. That pass runs before the self
		/// pass and only outside the editor.
		/// </summary>
		public bool isDependency;
	}
	
	[System.Serializable]
	public class AssetIdentifier
	{
		public string file;
		public string name;
		public bool isSubAsset;
	} // AssetIdentifier
	
	[System.Serializable]
	public class LightmapAsset
	{
		public Texture2D far;
		public Texture2D near;
	}
	
	[System.Serializable]
	public class SkinnedMeshBundle : BundleBase
	{
		public SkinnedMeshRenderer component;
		public AssetIdentifier meshAsset;
		public AssetIdentifier[] materialAssets;
	} // SkinnedMeshBundle

	[System.Serializable]
	public class MeshFilterBundle : BundleBase
	{
		public MeshFilter component;
		public AssetIdentifier meshAsset;
	} // MeshFilterBundle
	
	[System.Serializable]
	public class MeshRendererBundle : BundleBase
	{
		public MeshRenderer component;
		public AssetIdentifier[] materialAssets;
	} // MeshRendererBundle
	
	[System.Serializable]
	public class AudioSourceBundle : BundleBase
	{
		public AudioSource component;
		public AssetIdentifier audioAsset;
	} // AudioSourceBundle
	
	[System.Serializable]
	public class SkinListBundle : BundleBase
	{
		public SkinList component;
		public AssetIdentifier[] materialAssets;
	} // SkinListBundle
	
	[System.Serializable]
	public class ChangeMaterialBundle : BundleBase
	{
		public ChangeMaterialByTeam component;
		public AssetIdentifier[] materialAssets;
	} // ChangeMaterialBundle
	
	[System.Serializable]
	public class LightmapBundle
	{
		public AssetIdentifier[] farAssets;
		public AssetIdentifier[] nearAssets;
	} // LightmapBundle
	
	
	public string _bundleName;
	public bool _refreshAutomatically = true;
	public string _bundleHashWeb = string.Empty;
	public string _bundleHashAndroid = string.Empty;
	public string _bundleHashIOS = string.Empty;
	public SkinnedMeshBundle[]			_skinnedBundles = new SkinnedMeshBundle[0];
	public MeshFilterBundle[]			_filterBundles = new MeshFilterBundle[0];
	public MeshRendererBundle[]			_meshRenderBundles = new MeshRendererBundle[0];
	public AudioSourceBundle[]			_audioSourceBundles = new AudioSourceBundle[0];
	public SkinListBundle[]				_skinListBundles = new SkinListBundle[0];
	public ChangeMaterialBundle[]		_changeMaterialBundles = new ChangeMaterialBundle[0];
	public LightmapBundle				_lightmapBundle = new LightmapBundle();
	public GameObject[]					_dependencies = new GameObject[0];
	public LightmapAsset[]				_lightmapDependencies = new LightmapAsset[0];
	public string						_lightmapScene = string.Empty;
	
	// True if the references need to be set
	public bool _referencesBroken = false;

	void Start ()
	{
		if (Application.isPlaying)
		{
	        // This will check all the components and make sure they're fine.
			RestoreReferencesRuntime();
		}
	}
	
    // This will check all the components to make sure they're functioning properly. If not, it'll restore their references. 
    public void RestoreReferencesRuntime()
    {
		// Does nothing once references are set. The coroutine runs on this component.
		if (_referencesBroken) 
		{ 
			StartCoroutine( DownloadAssetBundle() ); 
		}
    }
	
	public static string GetAssetBundleBaseUrl()
	{
		string path;
		
		// The editor check comes first, so the editor uses local files and the Web folder on every
		// platform.
		if(Application.isEditor)
			path = "file:///" + Application.dataPath;  //Local bundles
		else if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.isWebPlayer )
			path = Utilities.GetCdnPath();
		else
			path = Application.dataPath; //Local bundles!
		
		string platformString;
		
		if(Application.isEditor)
			platformString = "/Bundles/Web/";
		else if(Application.platform == RuntimePlatform.Android)
			platformString = "/Android/Bundles/";
		else if(Application.platform == RuntimePlatform.IPhonePlayer)
			platformString = "/IOS/Bundles/";
		else
			platformString = "/Bundles/";
		
		// Examples: Android gives the CDN path + "/Android/Bundles/"; a desktop build gives
		// dataPath + "/Bundles/".
		return path + platformString;
	}
	
	public string GetAssetBundleDownloadPath()
	{
		// For example, _bundleName "Tank" with hash "abc" gives the file "tank_abc" under the base
		// URL.
		string filename = _bundleName.ToLower() + "_" + GetBundleHash();

		return GetAssetBundleBaseUrl () + filename;
	}

    public string GetBundleHash ()
    {
        // Returns the web hash on every platform.
        return _bundleHashWeb;
    } // GetBundleHash

    public void SetBundleHash(string newHash)
    {
        _bundleHashWeb = newHash;
    } // SetBundleHash
	
	
	/// <summary>
	/// Order matters here. The list must finish preloading before bundle identifiers can be
	/// resolved. Every bundle must be downloaded before any asset is loaded from it. Dependencies
	/// are then assigned before this object's own entries.
	/// </summary>
	protected IEnumerator DownloadAssetBundle ()
	{
		// Wait for the Asset Bundle List to Preload
		if(null != AssetBundleList.Instance)
		{
			// Waits one frame at a time until the list reports it has preloaded.
			while(!AssetBundleList.Preloaded)
			{
				yield return null;
			}
		}
		
		// Download Bundle File References
		AssetBundleList.BundleIdentifier[] bundleIds = GatherAllBundleIds();

		// The list can hold the same bundle once for every asset that references it.
		foreach (AssetBundleList.BundleIdentifier bundleID in bundleIds)
		{
			string path = bundleID.GetBundleUrl();
			Hash128 hash = Hash128.Parse(bundleID.GetBundleHash());
			// A bundle is downloaded only if it is not already held under this path and hash. Each
			// download finishes before the next starts.
			if (null == AssetBundleManager.getAssetBundle(path, hash))
			{
				yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(path, hash));
			}
		}
		// End: Download Bundle File References
		
		if(Application.isEditor == false) // Editor shouldn't need to fetch bundle dependencies. 
		{
			// If this is a prefab pointer, We need to assign the prefab assets to this pointer object
			PrefabPointer prefab = GetComponent<PrefabPointer>();
			// Only handled when m_Prefab is set and is not this component itself.
			if (null != prefab && prefab.m_Prefab != this)
			{
				if (null == prefab.m_Prefab)
				{
					Debug.Log("Prefab Pointer Missing Actual Prefab! " + this.name);
				}
				else
				{
					UsesAssetBundle prefabUAB = prefab.m_Prefab.GetComponent<UsesAssetBundle>();
					
					// The prefab is assigned only while its flag is set. Assigning clears the
					// flag, so later pointers to the same prefab skip it.
					if (prefabUAB._referencesBroken)
					{
						Debug.Log("Assigning Asset Bundle Assets To Prefab: " + prefab.m_Prefab.name);
						// The prefab receives only its non-dependency entries here.
						prefabUAB.AssignAssetsFromBundle(false);
						Debug.Log("Prefab References Broken? " + prefabUAB._referencesBroken.ToString());
					}
				}
			}
			
			// This renderer has a prefab, we need to set the asset bundle assets on the prefab's dependencies first
			// before we can safely self apply itself
			Debug.Log("Assigning Asset Bundle Assets To Dependencies: " + this.name );
			AssignAssetsFromBundle(true);
		}
			
		Debug.Log("Assigning Asset Bundle Assets To Self: " + this.name );
		
		// Set Asset Bundle Assets on This object
		AssignAssetsFromBundle(false);

		Debug.Log("Done Assigning Asset Bundle Assets");
	}
	
	/// <summary>
	/// Applies only the entries whose isDependency matches the flag. Either pass clears
	/// _referencesBroken at the end.
	/// </summary>
	protected void AssignAssetsFromBundle (bool processingDependencies)
	{
		// SkinnedRenderers
		for(int i = 0; i < _skinnedBundles.Length; i++)
		{
			SkinnedMeshBundle curBundle = _skinnedBundles[i];
			SkinnedMeshRenderer curSkinned = curBundle.component;
			
			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }
			
			// Materials
			Material[] skinMaterials = new Material[curSkinned.sharedMaterials.Length];
			for(int m = 0; m < curSkinned.sharedMaterials.Length; m++)
			{
				skinMaterials[m] = null;

				// materialAssets is indexed by material slot, so it must have at least as many
				// entries as the renderer has shared materials.
				if (!string.IsNullOrEmpty(curBundle.materialAssets[m].file))
				{
					skinMaterials[m] = LoadAssetFromBundle< Material >( curBundle.materialAssets[m] );
				}
			
				// An empty file or a failed load keeps the material already on the renderer.
				if (null == skinMaterials[m]) { skinMaterials[m] = curSkinned.sharedMaterials[m]; }
			}
			
			curSkinned.sharedMaterials = skinMaterials;
			
			// Skinned Mesh
			Mesh skinnedMesh = null ;

			// An empty file or a failed load leaves the current mesh in place.
			if (!string.IsNullOrEmpty(curBundle.meshAsset.file))
			{
				skinnedMesh = LoadAssetFromBundle< Mesh >( curBundle.meshAsset );
			}
			
			if(null != skinnedMesh)
			{
				curSkinned.sharedMesh = skinnedMesh;
			}
		}
		
		
		// MeshRenderers
		for(int i = 0; i < _meshRenderBundles.Length; i++)
		{
			MeshRendererBundle curBundle = _meshRenderBundles[i];
			MeshRenderer curMeshRend = curBundle.component;

			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }

			// Materials
			Material[] meshRendMaterials = new Material[curMeshRend.sharedMaterials.Length];
			for(int m = 0; m < curMeshRend.sharedMaterials.Length; m++)
			{
				meshRendMaterials[m] = null ;

				if (!string.IsNullOrEmpty(curBundle.materialAssets[m].file))
				{
					meshRendMaterials[m] = LoadAssetFromBundle< Material >( curBundle.materialAssets[m] );
				}

				if (null == meshRendMaterials[m]) { meshRendMaterials[m] = curMeshRend.sharedMaterials[m]; }
			}
			
			curMeshRend.sharedMaterials = meshRendMaterials;
		}
		
		// MeshFilters
		for(int i = 0; i < _filterBundles.Length; i++)
		{
			MeshFilterBundle curBundle = _filterBundles[i];
			MeshFilter curMeshFilter = curBundle.component;
			
			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }

			// Mesh
			if (!string.IsNullOrEmpty(curBundle.meshAsset.file))
			{
				Mesh mMesh = LoadAssetFromBundle< Mesh >( curBundle.meshAsset );
				if(null != mMesh)
				{
					curMeshFilter.sharedMesh = mMesh;
				}
			}
		}
		
		
		// AudioSources
		for(int i = 0; i < _audioSourceBundles.Length; i++)
		{
			AudioSourceBundle curBundle = _audioSourceBundles[i];
			AudioSource curAudioSource = curBundle.component;

			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }

			// Clip
			AudioClip audioClip = null;

			if (!string.IsNullOrEmpty(curBundle.audioAsset.file))
			{
				audioClip = LoadAssetFromBundle< AudioClip >( curBundle.audioAsset );
			}

			if(null != audioClip)
			{
				curAudioSource.clip = audioClip;
			}
		}
		
		
		// SkinLists
		for(int i = 0; i < _skinListBundles.Length; i++)
		{
			SkinListBundle curBundle = _skinListBundles[i];
			SkinList curSkinList = curBundle.component;
			
			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }

			// A skin list with no skins array is left unchanged.
			if(null == curSkinList.m_Skins) { continue; } // if this is null, skip

			// Each skin takes six consecutive material entries, and a skin is filled only when its
			// whole group of six exists. With 14 entries, skins 0 and 1 use indices 0 to 11; skin
			// 2 would need index 17, so the loop stops.
			for(int s = 0; s < curSkinList.m_Skins.Length && (curBundle.materialAssets.Length > s*6 + 5) ; s++) // 6 textures per skin...
			{
				Material[] mats = new Material[6];
				for(int m = 0; m < mats.Length; m++)
				{
					mats[m] = null ;
					int mIndex = s*6 + m ;
					if (!string.IsNullOrEmpty(curBundle.materialAssets[mIndex].file))
					{
						mats[m] = LoadAssetFromBundle< Material >( curBundle.materialAssets[mIndex] );
					}
				}

				// Entries 0 to 2 of each group go to the three standard slots and entries 3 to 5
				// to the mobile slots. Unlike the other sections, an empty or unloadable entry
				// sets its slot to null instead of keeping the current material.
				curSkinList.m_Skins[s].m_Texture = mats[0];
				curSkinList.m_Skins[s].m_SecondTexture = mats[1];
				curSkinList.m_Skins[s].m_ThirdTexture = mats[2];
				curSkinList.m_Skins[s].m_MobileTexture = mats[3];
				curSkinList.m_Skins[s].m_MobileSecondTexture = mats[4];
				curSkinList.m_Skins[s].m_MobileThirdTexture = mats[5];
			}
		}
		
		
		// ChangeMaterialByTeams
		for(int i = 0; i < _changeMaterialBundles.Length; i++)
		{
			ChangeMaterialBundle curBundle = _changeMaterialBundles[i];
			ChangeMaterialByTeam curChangeMat = curBundle.component;

			// we need to skip calling this until dependency load
			// (or skip dependencies until we're called again by the non-dependency load)
			if (curBundle.isDependency != processingDependencies) { continue; }

			// Materials
			Material[] changeMatMaterials = new Material[curChangeMat.m_Materials.Length];
			for(int m = 0; m < curChangeMat.m_Materials.Length; m++)
			{
				changeMatMaterials[m] = null ;

				if (!string.IsNullOrEmpty(curBundle.materialAssets[m].file)) 
				{
					changeMatMaterials[m] = LoadAssetFromBundle< Material >( curBundle.materialAssets[m] );
				}
				if (null == changeMatMaterials[m])  { changeMatMaterials[m] = curChangeMat.m_Materials[m]; }
			}
			
			curChangeMat.m_Materials = changeMatMaterials;
		}

		// Lightmap Info
		if (null != _lightmapBundle && null != _lightmapBundle.farAssets && _lightmapBundle.farAssets.Length > 0 && !processingDependencies)
		{
			LightmapBundle curLM = _lightmapBundle;
            LightmapData[] lightmaps = new LightmapData[curLM.farAssets.Length];

            for(int lm = 0; lm < lightmaps.Length; lm++)
            {
			    lightmaps[lm] = new LightmapData(); // You have to create a new LightmapData for each lightmap. 
													// (Asset bundles don't save the structures stored in asset bundles, only the textures)

                // Lightmap Far
			    if(null != curLM.farAssets[lm] && !string.IsNullOrEmpty(curLM.farAssets[lm].file) )
			    {
				    lightmaps[lm].lightmapFar = LoadAssetFromBundle<Texture2D>( curLM.farAssets[lm] );
			    }
			    else
			    {
				    lightmaps[lm].lightmapFar = null;
			    }

                // Lightmap Near
                if(null != curLM.nearAssets && lm < curLM.nearAssets.Length && null != curLM.nearAssets[lm] && !string.IsNullOrEmpty(curLM.nearAssets[lm].file))
                {
                    lightmaps[lm].lightmapNear = LoadAssetFromBundle<Texture2D>( curLM.nearAssets[lm] );
			    }
			    else
			    {
                    lightmaps[lm].lightmapNear = null;
			    }
            }

            // This replaces the whole scene lightmap array, and only on the non-dependency pass.
            LightmapSettings.lightmaps = lightmaps;
		}
		
		_referencesBroken = false;
	} // AssignAssetsFromBundle

    protected static Type LoadAssetFromBundle< Type >(AssetIdentifier id) where Type : UnityEngine.Object
    {
        // Returns null when the list does not know the file. A known file whose bundle is not
        // loaded logs a warning and also yields null.
        AssetBundleList.BundleIdentifier bundleID = AssetBundleList.Instance.GetBundleIdentifier(id.file);

        if (null != bundleID)
        {
            string path = bundleID.GetBundleUrl();
            Hash128 hash = Hash128.Parse(bundleID.GetBundleHash());
            AssetBundle assetBundle = AssetBundleManager.getAssetBundle(path, hash);
            return LoadAssetFromBundle<Type>(assetBundle, id);
        }
        return null;
    } // LoadAssetFromBundle

	protected static Type LoadAssetFromBundle< Type >(AssetBundle assetBundle, AssetIdentifier id) where Type : UnityEngine.Object
	{
		if (null == assetBundle) 
		{
			Debug.LogWarning("Attempting to load from invalid asset bundle (" + id.name + " / " + id.file + ")");
			return null;
		}
		
		// The asset name inside the bundle is the lowercased file. For sub-assets, the first asset
		// whose name exactly matches id.name is returned.
		string lowercaseName = id.file.ToLower();
		
		if(id.isSubAsset)
		{
			Type[] assets = assetBundle.LoadAssetWithSubAssets< Type >( lowercaseName );
			
			for(int i = 0; i < assets.Length; i++)
			{
				if(assets[i].name == id.name)
				{
					return assets[i];
				}
			}
			
			Debug.LogWarning("Unable to find sub-asset '" + id.name + "' in bundle '" + lowercaseName + "'");
			return null;
		}
		else
		{
			return assetBundle.LoadAsset< Type >( lowercaseName );
		} 
	} // LoadAssetFromBundle
	
	protected AssetBundleList.BundleIdentifier[] GatherAllBundleIds()
	{
		List<AssetBundleList.BundleIdentifier> bundleIdList = new List<AssetBundleList.BundleIdentifier>();
		
		// SkinnedRenderers
		for(int i = 0; i < _skinnedBundles.Length; i++)
		{
			// Materials
			for(int m = 0; m < _skinnedBundles[i].materialAssets.Length; m++)
			{
				AddBundleIdToList(_skinnedBundles[i].materialAssets[m], ref bundleIdList) ;
			}
			
			// Skinned Mesh
			AddBundleIdToList(_skinnedBundles[i].meshAsset, ref bundleIdList) ;
		}
		
		
		// MeshRenderers
		for(int i = 0; i < _meshRenderBundles.Length; i++)
		{
			// Materials
			for(int m = 0; m < _meshRenderBundles[i].materialAssets.Length; m++)
			{
				AddBundleIdToList(_meshRenderBundles[i].materialAssets[m], ref bundleIdList) ;
			}
		}
		
		// MeshFilters
		for(int i = 0; i < _filterBundles.Length; i++)
		{
			// Mesh
			AddBundleIdToList(_filterBundles[i].meshAsset, ref bundleIdList) ;
		}
		
		// AudioSources
		for(int i = 0; i < _audioSourceBundles.Length; i++)
		{
			// Clip
			AddBundleIdToList(_audioSourceBundles[i].audioAsset, ref bundleIdList) ;
		}
		
		
		// SkinListMaterialPacks
		for(int i = 0; i < _skinListBundles.Length; i++)
		{
			// Materials
			for(int m = 0; m < _skinListBundles[i].materialAssets.Length; m++)
			{
				AddBundleIdToList(_skinListBundles[i].materialAssets[m], ref bundleIdList) ;
			}
		}
			
		// ChangeMaterialByTeams
		for(int i = 0; i < _changeMaterialBundles.Length; i++)
		{
			// Materials
			for(int m = 0; m < _changeMaterialBundles[i].materialAssets.Length; m++)
			{
				AddBundleIdToList(_changeMaterialBundles[i].materialAssets[m], ref bundleIdList) ;
			}
		}
		
		
		// LightmapDependencies
		if (null != _lightmapBundle)
		{
			// When _lightmapBundle is set, both farAssets and nearAssets must be non-null. This
			// method does not check them the way the assignment pass does.
			for(int i = 0; i < _lightmapBundle.farAssets.Length; i++)
			{
				AddBundleIdToList(_lightmapBundle.farAssets[i], ref bundleIdList) ;
			}
			
			for(int i = 0; i < _lightmapBundle.nearAssets.Length; i++)
			{
				AddBundleIdToList(_lightmapBundle.nearAssets[i], ref bundleIdList) ;
			}
		}
		
		return bundleIdList.ToArray();
	} // GatherAllBundleIds
	
	protected void AddBundleIdToList(AssetIdentifier assetID, ref List<AssetBundleList.BundleIdentifier> bundleIdList)
	{
		// Null identifiers, empty file names and files the list does not know add nothing.
		if (null != assetID && !string.IsNullOrEmpty(assetID.file))
		{
			AssetBundleList.BundleIdentifier bundleID = AssetBundleList.Instance.GetBundleIdentifier(assetID.file);
			if (null != bundleID)
			{
				bundleIdList.Add(bundleID);
			}
		}
	} // AddBundleIdToList
}
