/*
 * Listens for the LoadGameScene message while enabled and turns each request into a wait-then-load
 * sequence. LoadGameScene adds the zone's configured helper scenes to the request and starts any
 * predownloads flagged for it. StartTryingToLoad then sends each scene either to
 * SceneBundleManager for bundle preloading or, if that manager does not know the scene, to a list
 * of streamed levels. It polls every frame until every streamed level can load, no asset bundle
 * download is active and no scene preload is running, reporting progress to the optional callback.
 * Finally it asks SceneLoader to load the main scene.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class SceneLoadHelper : MonoBehaviour
{
    public delegate void LoadCallbackDelegate(float progress, bool complete);

    [Serializable]
    public class PredownloadInfo
    {
        public string zoneName;
        public UsesAssetBundle[] predownloads;
        public string[] helperScenes;
    }

    /// <summary>
    /// Filled in Awake from m_ZonePredownloads, keyed by zoneName, so a later entry with the same
    /// zoneName replaces an earlier one; lookups use the exact, case-sensitive scene name.
    /// </summary>
    protected Dictionary<string, PredownloadInfo> m_ZonePredownloadMap = new Dictionary<string, PredownloadInfo>();
    public PredownloadInfo[] m_ZonePredownloads;

    void Awake()
    {
        foreach (PredownloadInfo curInfo in m_ZonePredownloads)
        {
            m_ZonePredownloadMap[curInfo.zoneName] = curInfo;
        }
    }

    void OnEnable()
    {
        Messenger<string, string[], float, LoadCallbackDelegate>.AddListener(this.gameObject, MsgKeys.LoadGameScene, OnLoadGameScene);
    }

    void OnDisable()
    {
        Messenger<string, string[], float, LoadCallbackDelegate>.RemoveListener(this.gameObject, MsgKeys.LoadGameScene, OnLoadGameScene);
    }

    /// <summary>
    /// Messenger delivers arguments by ref; they are only forwarded, so the rewriting of
    /// helperScenes further down never reaches the sender.
    /// </summary>
    void OnLoadGameScene(ref string sceneName, ref string[] helperScenes, ref float delay, ref LoadCallbackDelegate callback)
    {
        LoadGameScene(sceneName, helperScenes, delay, callback);
    }

    void LoadGameScene(string sceneName, string[] helperScenes, float delay, LoadCallbackDelegate callback)
    {
        PredownloadInfo info = null;

        // A null helper list becomes empty so the length check and the copying below can use it.
        if (null == helperScenes)
        {
            helperScenes = new string[0];
        }

        if (m_ZonePredownloadMap.TryGetValue(sceneName, out info))
        {
            //  Start the AB downloading if appropriate...
            foreach (UsesAssetBundle predownloadABRef in info.predownloads)
            {
                if (null == predownloadABRef)
                {
                    Debug.LogWarning("Empty UsesAssetBundle reference in SceneLoadHelper's ZonePredownloadMap for " + sceneName);
                    continue;
                }

                // Only references flagged _referencesBroken start a download, and it is not
                // awaited here; the polling loop in StartTryingToLoad still waits for it through
                // IsAnythingDownloading.
                if (predownloadABRef._referencesBroken)
                {
                    AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle(predownloadABRef.GetAssetBundleDownloadPath(), Hash128.Parse(predownloadABRef.GetBundleHash())));
                }
            }

            // Caller scenes come first, then the zone's; for example caller ["A"] and zone
            // ["B","C"] give ["A","B","C"], and duplicates are kept.
            if (helperScenes.Length == 0)
            {
                helperScenes = info.helperScenes;
            } else {
                string[] combinedHelperScenes = new string[helperScenes.Length + info.helperScenes.Length];

                for (int i = 0; i < helperScenes.Length; ++i)
                {
                    combinedHelperScenes[i] = helperScenes[i];
                }

                for (int i = 0; i < info.helperScenes.Length; ++i)
                {
                    combinedHelperScenes[i + helperScenes.Length] = info.helperScenes[i];
                }

                helperScenes = combinedHelperScenes;
            }
        }

        StartCoroutine(StartTryingToLoad(sceneName, helperScenes, delay, callback));
    }

    IEnumerator StartTryingToLoad(string sceneName, string[] helperScenes, float delay, LoadCallbackDelegate callback)
    {
        if (delay > 0.0f)
        {
            yield return new WaitForSeconds(delay);
        }

        // This first count is only logged; the baseline used for progress is read again after the
        // preloads below have started.
        int InitialBundleDownloadCount = AssetBundleManager.GetActiveDownloadCount();

        Debug.Log("Preparing to load scene: " + sceneName + " (active bundle downloads: " + InitialBundleDownloadCount + ")");

        if (null != SceneBundleManager.Instance)
        {
            Debug.Log("Has SceneBundleManager:");
            foreach (SceneBundleManager.SceneBundle sb in SceneBundleManager.Instance.m_SceneBundles)
            {
                Debug.Log("SceneBundleManager Data: " + sb.SceneName + ", " + sb.Bundle.BundleName);
            }
        }

        // Starts the shared primary bundle before any scene bundle. It runs on SceneBundleManager,
        // and its completion is seen only through PreloadSceneInProgress.
        if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.m_UsingPrimarySceneBundle && !SceneBundleManager.Instance.PrimarySceneLoaded)
        {
            SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine("primary"));
        }

        List<string> scenesToStream = new List<string>();

        // HasScene matches names case-insensitively. A scene it does not know is assumed to be a
        // streamed level and is polled with CanStreamedLevelBeLoaded.
        if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene(sceneName))
        {
            Debug.Log("Scene Found In SceneBundleManager: " + sceneName);
            SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine(sceneName));
        } else {
            Debug.Log("Scene Should Be Streamed: " + sceneName);
            scenesToStream.Add(sceneName);
        }

        foreach (string curScene in helperScenes)
        {
            if (null != SceneBundleManager.Instance && SceneBundleManager.Instance.HasScene(curScene))
            {
                Debug.Log("Scene Found In SceneBundleManager: " + curScene);
                SceneBundleManager.Instance.StartCoroutine(SceneBundleManager.PreloadSceneCoroutine(curScene));
            }
            else
            {
                Debug.Log("Scene Should Be Streamed: " + curScene);
                scenesToStream.Add(curScene);
            }
        }

        InitialBundleDownloadCount = AssetBundleManager.GetActiveDownloadCount();
        Debug.Log("New Active bundle download count: " + InitialBundleDownloadCount + string.Empty);
        while (true)
        {
            bool scenesDone = true;

            foreach (string curScene in scenesToStream)
            {
                if (!Application.CanStreamedLevelBeLoaded(curScene))
                {
                    scenesDone = false;
                    break;
                }
            }

            bool assetBundlesDownloading = AssetBundleManager.IsAnythingDownloading();

            // All three conditions must hold in the same frame; with no SceneBundleManager
            // present, only streaming and bundle downloads are waited on.
            if (scenesDone && !assetBundlesDownloading && (null == SceneBundleManager.Instance || !SceneBundleManager.Instance.PreloadSceneInProgress))
            {
                break;
            }

            if (callback != null)
            {
                // Each streamed scene is one unit and each bundle download in the baseline is one
                // unit. For example, scenes at 0.5 and 1.0 plus a baseline of 4 downloads with 2
                // still active at 0.25 average give (1.5 + 2 + 0.5) / 6 = 0.667.
                float totalPercent = scenesToStream.Count;
                float curPercent = 0.0f;

                foreach (string curScene in scenesToStream)
                {
                    curPercent += Application.GetStreamProgressForLevel(curScene);
                }

                if (assetBundlesDownloading)
                {
                    float bundleProgress = AssetBundleManager.GetAverageDownloadProgress();
                    int bundleDownloads = AssetBundleManager.GetActiveDownloadCount();

                    // The baseline only grows, so downloads started after the snapshot are still
                    // counted.
                    InitialBundleDownloadCount = Mathf.Max(bundleDownloads, InitialBundleDownloadCount);
                    totalPercent += InitialBundleDownloadCount;
                    curPercent += (InitialBundleDownloadCount - bundleDownloads) + (bundleDownloads * bundleProgress);
                }

                // With no streamed scenes and no downloads the total is zero, so 1.0 is reported
                // instead of dividing by zero.
                float displayPercent = (totalPercent >= Mathf.Epsilon) ? curPercent / totalPercent : 1.0f;

                callback(displayPercent, false);
            }
            
            yield return null;
        }

        if (null != callback)
        {
            callback(1.0f, true);
        }

        // Only the main scene is loaded here, asynchronously; helper scenes were only preloaded or
        // waited on above.
        SceneLoader.GetInstance().LoadScene(sceneName, true, true);
    }
}
