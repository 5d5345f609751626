/*
 * Keeps one persistent instance that indexes inspector-configured audio assets and category
 * bundles by name, then hands clips to audio sources on request. AssignSourceClip uses a clip
 * already held, preferring the entry for the current locale. When none is held, it starts a
 * coroutine that builds a bundle path from the category's hash, waits on AssetBundleManager to
 * download it, and loads the clip by filename. It then stores the clip on the asset or localized
 * entry, so later requests skip the bundle. The lookups depend on Awake having filled both
 * dictionaries.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class AudioAssetManager : MonoBehaviour
{

  #region Variables

  /// <summary>
  /// Set by the first Awake only; Instance returns null until then rather than creating an object.
  /// </summary>
  protected static AudioAssetManager sm_This = null;
  public static AudioAssetManager Instance
  { 
    get
    { return sm_This; } 
  }

  [Serializable]
  public class AudioAsset
  {
      public string name;
      public AudioClip clip;
      [HideInInspector] public string filename;
      public string category;
      public AudioFileByLanguage[] localized;
  }

  [Serializable]
  public class CategoryToBundle
  {
      public string category;

      public string bundleHashWeb;
      public string bundleHashAndroid;
      public string bundleHashIOS;
      
      public string GetBundleHash()
      {
          return bundleHashWeb;
      }
      public void SetBundleHash(string newHash)
      {
          bundleHashWeb = newHash;
      }
  }

  [Serializable]
  public class AudioFileByLanguage
  {
    public ENDGames.Localization.Locale locale;
    public AudioClip clip;
    [HideInInspector] public string filename;
  }



  public AudioAsset[] m_AudioAssets;
  public CategoryToBundle[] m_CategoryBundles;

  protected Dictionary<string, AudioAsset> m_AudioAssetsByName = new Dictionary<string, AudioAsset>();
  protected Dictionary<string, CategoryToBundle> m_CategoryToBundle = new Dictionary<string, CategoryToBundle>();


  #endregion
  public void Awake()
  {
      // Detaching makes this a root object, which DontDestroyOnLoad needs to keep it across scene
      // loads.
      transform.parent = null;
      if (null != sm_This)
      {
          // A later copy removes itself so the first instance and its dictionaries stay in use.
          DestroyImmediate(gameObject);
      }
      else
      {
          sm_This = this;
          DontDestroyOnLoad(this);

          foreach (AudioAsset aa in m_AudioAssets)
          {
              if ((aa != null) && !String.IsNullOrEmpty(aa.name))
              {
                  try
                  {
                      // Add throws on a repeated key, so the first asset with a name wins and
                      // later ones are only logged.
                      m_AudioAssetsByName.Add(aa.name, aa);
                  }
                  catch
                  {
                      Debug.LogWarning("AudioAssetManager: Duplicate Audio Name!  All Audio Names Must Be Unique!  (" + aa.name + ")");
                  }
              }
          }
          foreach (CategoryToBundle ctb in m_CategoryBundles)
          {
              if ((ctb != null) && !String.IsNullOrEmpty(ctb.category))
              {
                  try
                  {
                      m_CategoryToBundle.Add(ctb.category, ctb);
                  }
                  catch
                  {
                      Debug.LogWarning("AudioAssetManager: Duplicate Category Name!  All Category Names Must Be Unique!  (" + ctb.category + ")");
                  }
              }
          }
      }
  }

  public void AssignSourceClip(AudioSource source, string name)
  {
    // Clearing first means an unknown name, or a clip still loading, leaves the source without its
    // previous clip.
    source.clip = null;

    AudioAsset asset = null;
    if( !m_AudioAssetsByName.TryGetValue( name, out asset ) )
    {
      return;
    }

    AudioClip clip = asset.clip;

    //  If there is no clip, get the resource and store it away
    AudioFileByLanguage file = null;
    if(asset.localized != null && asset.localized.Length > 0)
    {
      for(int i=0; i < asset.localized.Length; i++)
      {
        if(LocalizationManager.CurrentLocale == asset.localized[i].locale)
        {
          file = asset.localized[i];
          // A matching locale replaces the base clip even when its own clip is still null, which
          // sends the request down the bundle path.
          clip = asset.localized[i].clip;
          break;
        }
      }
    }
        
    if(null != clip)
    {
        source.clip = clip;
    }
    else
    {
        StartCoroutine (GetBundleAndAssignClip(source, asset, file));
    }



  }

  private IEnumerator GetBundleAndAssignClip(AudioSource source, AudioAsset asset, AudioFileByLanguage localized)
  {

      string name = asset.filename;
      string category = asset.category;
      if(localized != null)
      {
        // Localized clips use a per-locale category: the base category, an underscore, then the
        // locale's string form.
        category += "_" + localized.locale;
      }
      CategoryToBundle c2b;
      // A category with no configured bundle ends the coroutine and the source keeps no clip.
      if (!m_CategoryToBundle.TryGetValue(category, out c2b)) {
          yield break;
      }
       

      //  Note: Application.platform == RuntimePlatform.WindowsWebPlayer  failes to initialize here, for some reason.
      string pathPrefix = Application.isEditor ? "file:///" + Application.dataPath : ((Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer || Application.isWebPlayer) ? Utilities.GetCdnPath() : Application.dataPath);

      string pathBundleDirectory = Application.isEditor ? "/Bundles/Web/Audio/" : ((Application.platform == RuntimePlatform.Android) ? "/Android/Bundles/Audio/" : ((Application.platform == RuntimePlatform.IPhonePlayer) ? "/IOS/Bundles/Audio/" : "/Bundles/Audio/"));

      string hashStr = c2b.GetBundleHash();
      Hash128 hash = Hash128.Parse(hashStr);
      // For example, category "Music" with hash string h gives the file name "music_h".
      string pathSuffix = category.ToLower() + "_" + hashStr;
      
      string path;
      path = pathPrefix + pathBundleDirectory + pathSuffix;

      

      //  Only use the bundle if it has not already loaded.
      yield return AssetBundleManager.Instance.StartCoroutine(AssetBundleManager.downloadAssetBundle (path, hash));
      // The bundle stays registered under this path, so other clips of the same category reuse it
      // without another download.
      AssetBundle bundle = AssetBundleManager.getAssetBundle (path, hash);

      

      if(null != bundle )
      {
        AudioClip clip = bundle.LoadAsset<AudioClip>(name);

        
        // The clip is stored where AssignSourceClip looked for it, so the next call for this name
        // and locale assigns it directly.
        if(localized != null)
        {
          localized.clip = clip;
        }
        else
        {
          asset.clip = clip;
        }
        
        // The source may have been destroyed while the download ran, so it is checked before
        // assignment.
        if(null != source)
          source.clip = clip;
      }
  }
}
