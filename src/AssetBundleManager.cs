using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using QuavaVo.Localization;

public class AssetBundleManager : MonoBehaviour
{
  #region Fields

  /// <summary>
  /// Pairs a loaded bundle with the url it is keyed by.
  /// </summary>
  private class AssetBundleRef
  {
    public string url;
    public AssetBundle assetBundle = null;
    public Hash128 hash;
    public AssetBundleRef (string strUrlIn, Hash128 hashIn)
    {
      url = strUrlIn;
      hash = hashIn;
    }
  }
  /// <summary>
  /// Unload sets unload while a download is still running, and the download loop acts on it when it
  /// completes.
  /// </summary>
  private class DownloadProgress
  {
    public float progress = 0;
    public bool unload = false;
    public bool allObjects = false;
  }

  //A dictionary to hold the AssetBundles
  private static Dictionary<string, AssetBundleRef> dictAssetBundleRefs_Loaded = new Dictionary<string, AssetBundleRef>();
  private static Dictionary<string, DownloadProgress> dictAssetBundleRefs_Downloading = new Dictionary<string, DownloadProgress>();

  #endregion

  #region Singleton

  protected static AssetBundleManager sm_Instance = null;
  /// <summary>
  /// Created on first use so coroutines have an object to run on; the bundle tables are static and
  /// shared by any instance.
  /// </summary>
  public static AssetBundleManager Instance
  {
    get
    {
      if (null == sm_Instance)
      {
        GameObject assetObj = new GameObject ("AssetBundleManager");
        sm_Instance = assetObj.AddComponent<AssetBundleManager>();
      }

      return sm_Instance;
    } 
  }

  protected void Awake ()
  {
    DontDestroyOnLoad (this);
  }

  #endregion

  #region Public Interface

  // Get an already loaded or downloaded asset.
  public static AssetBundle getAssetBundle (string url, Hash128 hash)
  {
    AssetBundleRef abRef;

    if (dictAssetBundleRefs_Loaded.TryGetValue(url, out abRef))
    {
      return abRef.assetBundle;
    }
    else
    {
      return null;
    }
  }

  // Download an asset then wait for it to be
  // finished downloading
  public static IEnumerator downloadAssetBundle (string url, Hash128 hash)
  {
      // Checked if loaded
      if (dictAssetBundleRefs_Loaded.ContainsKey(url))
      {
        yield return null;
      }
      // Currently in process. Wait
      else if (dictAssetBundleRefs_Downloading.ContainsKey(url))
      {
        // Waits until the other download removes its entry, whether it succeeded or failed, so
        // getAssetBundle may still return null afterwards.
        while (dictAssetBundleRefs_Downloading.ContainsKey(url))
        {
          yield return null;
        }
      }
      else
      {
        //  Simple protection against downloads that fail
        int numRetries = 3;
        int retry = 0;
        // Up to three attempts; success breaks out, and each failure logs a warning and tries
        // again.
        while(retry < numRetries)
        {
            DownloadProgress dlProgress = new DownloadProgress();

            // Add to downloading dictionary and start download. Wait for it to finish
            dictAssetBundleRefs_Downloading[url] = dlProgress;

            using ( WWW www = WWW.LoadFromCacheOrDownload(url, hash) )
            {
              www.threadPriority = ThreadPriority.Low;
              while (!www.isDone)
              {
                dlProgress.progress = www.progress;

                yield return null;
              }
              // Removed before the error check so progress queries stop counting this url whether
              // or not it succeeded.
              dictAssetBundleRefs_Downloading.Remove(url);

              Debug.Log("Download Finished: " + url);

              if (null != www.error)
              {
                Debug.LogWarning("Asset Bundle (" + url + ") download error: " + www.error );
              }
              else
              {
                // Unload was requested during the download, so the bundle is released instead of
                // cached.
                if( dlProgress.unload )
                {
                  www.assetBundle.Unload(dlProgress.allObjects);
                }
                else
                {
                  // Add downloaded asset bundle to dictionary
                  AssetBundleRef abRef = new AssetBundleRef(url, hash);
                  abRef.assetBundle = www.assetBundle;
                  dictAssetBundleRefs_Loaded.Add (url, abRef);

                  SceneBundleManager.RefreshCacheTimestamps();
                }
                break;
              }
            }

        retry++;
        }
      }

  }

  //  Unloads all loaded and active downloads for the specified url
  public static void Unload(string url, Hash128 hash, bool allObjects)
  {
    //  If it is already loaded, just deactivate the AssetBundle and remove it from the dictionary
    AssetBundleRef abRef;
    if(dictAssetBundleRefs_Loaded.TryGetValue( url, out abRef ))
    {
      abRef.assetBundle.Unload(allObjects);
      abRef.assetBundle = null;
      dictAssetBundleRefs_Loaded.Remove(url);
    }

    //  If it is downloading, mark it to be cleaned up later
    DownloadProgress dlProgress;
    if(dictAssetBundleRefs_Downloading.TryGetValue( url, out dlProgress ))
    {
      dlProgress.unload = true;
      // OR keeps allObjects true if any caller asked for it during the download.
      dlProgress.allObjects |= allObjects;
    }
  }


  public static float GetDownloadProgress(string url, Hash128 hash)
  {
    DownloadProgress dlProgress;
    if(dictAssetBundleRefs_Downloading.TryGetValue( url, out dlProgress ))
    {
        return dlProgress.progress;
    }
    else if(dictAssetBundleRefs_Loaded.ContainsKey(url))
    {
        return 1.0f;
    }
    else
    {
        return 0.0f;
    }
  }

  public static bool IsAnythingDownloading()
  {
    return dictAssetBundleRefs_Downloading.Count > 0;
  }
  public static int GetActiveDownloadCount()
  {
    return dictAssetBundleRefs_Downloading.Count;
  }
  public static float GetAverageDownloadProgress()
  {
    int count = dictAssetBundleRefs_Downloading.Count;
    // With nothing downloading this reports complete rather than zero.
    if(count <= 0)
      return 1.0f;
    
    float progress = 0;
    foreach(DownloadProgress dlProgress in dictAssetBundleRefs_Downloading.Values)
    {
      progress += dlProgress.progress;
    }
    // Example: two downloads at 0.2 and 0.6 average 0.4.
    return progress/count;
  }
  #endregion
  
    #region Utilities

    public static string GetBundleHash(AssetBundleManifest manifest, string bundleName)
    {
        var bundleNameLower = bundleName.ToLower() + "_"; //  append postfix char. Still didn't work at first when I added prefix underscore instead
        var bundleNameLen = bundleNameLower.Length + 0; //  Hash is 128 bits.  32 char's for hex

        string[] names = manifest.GetAllAssetBundles();
        foreach (string name in names)
        {
          // Example: bundleName "Music" gives prefix "music_" (6 chars), so "music_" plus 32 hex
          // chars, 38 in all, matches and those 32 chars are returned.
          if(name.StartsWith(bundleNameLower) && (name.Length == bundleNameLen + 32) )
          {
            return name.Substring(bundleNameLen);
          }
        }
        // Empty when no manifest entry matches.
        return string.Empty;
    }
    #endregion
}
