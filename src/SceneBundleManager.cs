using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SceneBundleManager : MonoBehaviour
{
    [System.Serializable]
    //  Only one asset bundle will exist for any given scene, however multiple scenes
    //  can use the same asset bundle.  Because there will only be one physical asset
    //  bundle, we store these in this separate structure and then fill in instances 
    //  for each scene when the SceneBundleManager awakes.  A bit complex... why not just
    //  use multiple instances of each physical asset bundle?  Because of the way that we
    //  refresh caches.  We reset a timestamp for every physical asset bundle that exists
    //  on a client's device.  If we use multiple references to each asset bundle, we 
    //  risk resetting a timestamp for an asset bundle that doesn't actually exist yet.  
    public class BundleInfo
    {
        public string BundleName;

        [HideInInspector]
        public bool Loaded = false;
    }
    [System.Serializable]
    public class SceneBundle
    {
        public string SceneName;   //  Exact name of scene.

        public BundleInfo Bundle;
    }

    public SceneBundle[] m_SceneBundles;

    public bool m_UsingPrimarySceneBundle;
    public string m_PrimarySceneBundleName = string.Empty;

    public bool m_SkipPrimaryIfAlreadyExists;

    public string m_SceneBundleIndexFile = string.Empty;
    
    protected bool m_PrimarySceneLoaded;
    public bool PrimarySceneLoaded { get { return m_PrimarySceneLoaded; } }

    protected bool m_LoadedIndexFile = false;
    protected int m_PreloadSceneCount = 0;
    public bool PreloadSceneInProgress { get { return m_PreloadSceneCount > 0; } }

    protected static SceneBundleManager sm_This;
    public static SceneBundleManager Instance { get { return sm_This; } }

    //  m_BundleInfos holds each physical bundle once, no longer coupled to scenes.
    protected BundleInfo[] m_BundleInfos;

    /// <summary>
    /// The first instance to wake keeps the role. Any later one destroys its whole GameObject at
    /// once and returns, so GatherBundleInfos runs only on the surviving instance.
    /// </summary>
    public void Awake()
    {
        //  Multiple instances may exist when we enter rooms for 
        //  the first time.
        if (null != sm_This)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        sm_This = this;
        DontDestroyOnLoad(this);

        GatherBundleInfos();
    }

    /// <summary>
    /// Entries that name the same bundle are pointed at the first BundleInfo seen for that name.
    /// Setting Loaded through one scene then shows for every scene sharing the bundle. Names are
    /// matched exactly here, so two entries differing only in case stay separate.
    /// </summary>
    protected void GatherBundleInfos()
    {
        //  We need to do a little data resturcuting here, specifically to support versioning of 
        //  individual bundle files.  See the comment for BundleInfo for more on that.  Scenes
        //  can share bundles, but we don't want the same bundle to exist multiple times with
        //  each data structure referring to it (because it would get checked multiple times).

        Dictionary<string, BundleInfo> tempInfo = new Dictionary<string, BundleInfo>();

        for (int i = 0; i < m_SceneBundles.Length; ++i)
        {
            BundleInfo curBundleInfo;
            if (tempInfo.TryGetValue(m_SceneBundles[i].Bundle.BundleName, out curBundleInfo))
            {
                m_SceneBundles[i].Bundle = curBundleInfo;
            } else {
                tempInfo.Add(m_SceneBundles[i].Bundle.BundleName, m_SceneBundles[i].Bundle);
            }
        }

        m_BundleInfos = new BundleInfo[tempInfo.Count];

        int curIndex = 0;
        foreach (BundleInfo curBundle in tempInfo.Values)
        {
            m_BundleInfos[curIndex++] = curBundle;
        }
    }

    /// <summary>
    /// The match ignores case and the first matching entry wins. Entries with an empty SceneName
    /// are skipped. A null sceneName throws on ToLower.
    /// </summary>
    protected SceneBundle GetSceneBundleByName(string sceneName)
    {
        string cleanSceneName = sceneName.ToLower();
        for (int i = 0; i < m_SceneBundles.Length; ++i)
        {
            if (!string.IsNullOrEmpty(m_SceneBundles[i].SceneName) && m_SceneBundles[i].SceneName.ToLower() == cleanSceneName)
            {
                return m_SceneBundles[i];
            }
        }

        return null;
    }

    public bool HasScene(string sceneName)
    {
        SceneBundle bundle = GetSceneBundleByName(sceneName);

        if (bundle != null)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This is true only once a preload has marked the scene's bundle Loaded. Being listed, as
    /// HasScene checks, is not enough.
    /// </summary>
    public bool IsSceneAvailable(string sceneName)
    {
        SceneBundle bundle = GetSceneBundleByName(sceneName);

        if (bundle != null && bundle.Bundle != null && bundle.Bundle.Loaded)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// This searches the scene entries, not m_BundleInfos. A bundle that no scene entry names, such
    /// as a primary bundle used by no scene, returns null.
    /// </summary>
    protected BundleInfo GetBundleInfoByName(string bundleName)
    {
        string cleanBundleName = bundleName.ToLower();
        for (int i = 0; i < m_SceneBundles.Length; ++i)
        {
            if (m_SceneBundles[i].Bundle != null && m_SceneBundles[i].Bundle.BundleName.ToLower() == cleanBundleName)
            {
                return m_SceneBundles[i].Bundle;
            }
        }

        return null;
    }

    /// <summary>
    /// m_PreloadSceneCount goes up on entry and must come down on every exit path, because
    /// PreloadSceneInProgress is what SceneLoadHelper waits on. Any new early yield break has to
    /// decrement it first.
    /// </summary>
    public static IEnumerator PreloadSceneCoroutine(string sceneName)
    {
        ++Instance.m_PreloadSceneCount;

        // "primary" is a reserved name. It selects m_PrimarySceneBundleName instead of a scene
        // lookup.
        bool wantPrimaryScene = (sceneName == "primary");

        if (!Instance.m_UsingPrimarySceneBundle && wantPrimaryScene)
        {
            --Instance.m_PreloadSceneCount;
            yield break;
        }

        if ((null != ShaderBundleLoader.Instance) && (!ShaderBundleLoader.Instance.IsLoaded))
        {
            yield return ShaderBundleLoader.Instance.StartCoroutine(ShaderBundleLoader.Instance.LoadShaderBundle());
        }

        Debug.Log("Preloading Bundle For Scene: " + sceneName);

        //  Wait for game info to finish downloading...
        QuavaVoAPIModels.GameRecord gameRecord = null;
        // This polls once per frame until some listener fills in the game record. There is no
        // timeout.
        while (true)
        {
            //  Keep trying over and over again...
            Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref gameRecord);

            if (gameRecord != null)
            {
                break;
            }

            yield return null;
        }

        //  Load index file if it hasn't been loaded yet.
        if (!Instance.m_LoadedIndexFile && !string.IsNullOrEmpty(gameRecord.PlatformSettings.SceneBundle) && (Instance.m_SceneBundleIndexFile != gameRecord.PlatformSettings.SceneBundle))
        {
            string indexPath = GetAssetBundlePath(gameRecord, gameRecord.PlatformSettings.SceneBundle);

            // The last 32 characters of the name are parsed as the Hash128 cache version, e.g.
            // "scenes_" followed by 32 hex digits. A name shorter than 32 characters throws here.
            string hashStr = gameRecord.PlatformSettings.SceneBundle.Substring(gameRecord.PlatformSettings.SceneBundle.Length - 32);
            Hash128 hash = Hash128.Parse(hashStr);

            yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(indexPath, hash));

            AssetBundle indexBundle = AssetBundleManager.getAssetBundle(indexPath, hash);

            if (null != indexBundle && null != indexBundle.mainAsset)
            {
                SceneBundleManager indexBundleManager = indexBundle.mainAsset as SceneBundleManager;

                Instance.m_SceneBundles = indexBundleManager.m_SceneBundles;
                Instance.m_UsingPrimarySceneBundle = indexBundleManager.m_UsingPrimarySceneBundle;
                Instance.m_SkipPrimaryIfAlreadyExists = indexBundleManager.m_SkipPrimaryIfAlreadyExists;
                Instance.m_PrimarySceneBundleName = indexBundleManager.m_PrimarySceneBundleName;

                Instance.GatherBundleInfos();
            }

            Instance.m_LoadedIndexFile = true;
        }

        SceneBundle bundle = null;

        string bundleName;

        if (!wantPrimaryScene)
        {
            bundle = Instance.GetSceneBundleByName(sceneName);

            if (bundle == null || bundle.Bundle == null)
            {
                Debug.LogWarning("Bundle Does Not Exist For This Scene");
                --Instance.m_PreloadSceneCount;
                yield break;
            }

            //  Bail if we already loaded this thing...
            if (bundle.Bundle.Loaded)
            {
                Debug.Log("Bundle Already Downloaded: " + bundle.Bundle.BundleName );
                --Instance.m_PreloadSceneCount;
                yield break;
            }

            bundleName = bundle.Bundle.BundleName;
        } else {
            if (Instance.m_PrimarySceneLoaded)
            {
                Debug.Log("Primary Scene Already Loaded");
                --Instance.m_PreloadSceneCount;
                yield break;
            }

            bundleName = Instance.m_PrimarySceneBundleName;
        }

        if (string.IsNullOrEmpty(bundleName))
        {
            Debug.LogWarning("Could Not Get Bundle Name For Scene");
            --Instance.m_PreloadSceneCount;
            yield break;
        }

        string path = GetAssetBundlePath(gameRecord, bundleName);

        // The download is skipped only when the skip flag is on and this is the primary bundle
        // name. Every other bundle goes through downloadAssetBundle with its hash.
        if (!Instance.m_SkipPrimaryIfAlreadyExists || bundleName != Instance.m_PrimarySceneBundleName)
        {
            string hashStr = bundleName.Substring(bundleName.Length - 32);
            Hash128 hash = Hash128.Parse(hashStr);

            Debug.Log("Downloading Scene Bundle: " + path);
            yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(path, hash));
        } else {
            Debug.Log("Skipping Scene Bundle Because It's Already Local: " + path);
        }

        // A null bundle means the primary path was taken. If a scene entry also uses the primary
        // bundle, its shared BundleInfo is marked too, so IsSceneAvailable agrees.
        if (bundle != null)
        {
            bundle.Bundle.Loaded = true;
        } else {
            Instance.m_PrimarySceneLoaded = true;

            BundleInfo bInfo = Instance.GetBundleInfoByName(bundleName);
            if (bInfo != null)
            {
                bInfo.Loaded = true;
            }
        }

        --Instance.m_PreloadSceneCount;
    }

    /// <summary>
    /// In the Editor this is a local file URL under Bundles/Web. Android and iOS use a platform
    /// folder on the CDN. Other players read from dataPath unless they are the web player. E.g. on
    /// Android: CDN path + "/Android/Bundles/" + lowercased name.
    /// </summary>
    public static string GetAssetBundlePath(QuavaVoAPIModels.GameRecord record, string bundleName)
    {
        string assetBundlePath;

        if (!Application.isEditor)
        {
            if (Application.platform == RuntimePlatform.Android)
            {
                assetBundlePath = Utilities.GetCdnPath(record) + "/Android/Bundles/";
            } else if (Application.platform == RuntimePlatform.IPhonePlayer) {
                assetBundlePath = Utilities.GetCdnPath(record) + "/IOS/Bundles/";
            } else {
                assetBundlePath = (!Application.isWebPlayer) ? Application.dataPath + "/Bundles/" : Utilities.GetCdnPath(record) + "/Bundles/";
            }
        } else {
            string path = "/Bundles/Web/";
            assetBundlePath = "file:///" + Application.dataPath + path;
        }

        return assetBundlePath + bundleName.ToLower();
    }

    /// <summary>
    /// This marks cached bundles as used so they are kept. It walks m_BundleInfos, so each physical
    /// bundle is touched once even when several scenes share it. Nothing happens until a game
    /// record is available.
    /// </summary>
    public static void RefreshCacheTimestamps()
    {
        if (null == Instance)
        {
            return;
        }

        QuavaVoAPIModels.GameRecord gameRecord = null;

        Messenger<QuavaVoAPIModels.GameRecord>.BroadcastToAllListeners("DrameLor:GetGameInfo", ref gameRecord);

        if (gameRecord != null)
        {
            // As in PreloadSceneCoroutine, a primary bundle skipped as already local is not in the cache.
            if (Instance.m_UsingPrimarySceneBundle && !Instance.m_SkipPrimaryIfAlreadyExists)
            {
                // The primary bundle is marked separately because no scene entry has to name it.
                string primaryName = Instance.m_PrimarySceneBundleName;
                Caching.MarkAsUsed(GetAssetBundlePath(gameRecord, primaryName), Hash128.Parse(primaryName.Substring(primaryName.Length - 32)));
            }

            for (int i = 0; i < Instance.m_BundleInfos.Length; ++i)
            {
                string bundleName = Instance.m_BundleInfos[i].BundleName;
                string path = GetAssetBundlePath(gameRecord, bundleName);

                if (!Instance.m_SkipPrimaryIfAlreadyExists || bundleName != Instance.m_PrimarySceneBundleName)
                {
                    Caching.MarkAsUsed(path, Hash128.Parse(bundleName.Substring(bundleName.Length - 32)));
                }
            }
        }
    }
}
