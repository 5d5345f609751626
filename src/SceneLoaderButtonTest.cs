/*
 * On an OnPress message, loads the first configured target: a scene name, then a prefab, then a
 * Resources path. Scene loads pick additive or single and async or sync from the two flags. After
 * the load, it finds a PanelStore and brings in its PanelUtility panel.
 */
using System;
using System.Collections;

using UnityEngine;

public class SceneLoaderButtonTest : MonoBehaviour
{
    public string m_SceneToLoad;
    public GameObject m_PrefabToLoad;
    public string m_PrefabReferenceToLoad;

    public bool m_DoAdditive = true;
    public bool m_DoAsync = true;

    /// <summary>
    /// Only the first non-empty option is used, even if several are set.
    /// </summary>
    void OnPress()
    {
        if (!String.IsNullOrEmpty(m_SceneToLoad))
        {
            StartCoroutine(LoadScene(m_SceneToLoad));
        }
        else if (null != m_PrefabToLoad)
        {
            StartCoroutine(LoadPrefab(m_PrefabToLoad));
        }
        else if (!String.IsNullOrEmpty(m_PrefabReferenceToLoad))
        {
            StartCoroutine(LoadPrefabReference(m_PrefabReferenceToLoad));
        }
        else
        {
            Debug.LogWarning("Nothing to load!");
        }
    }

    IEnumerator LoadScene(string sceneName)
    {
        if (m_DoAdditive)
        {
            if (m_DoAsync)
            {
                // Yielding the AsyncOperation suspends the coroutine until the scene has finished
                // loading.
                yield return Application.LoadLevelAdditiveAsync(sceneName);
            }
            else
            {
                Application.LoadLevelAdditive(sceneName);
            }
        }
        else
        {
            if (m_DoAsync)
            {
                yield return Application.LoadLevelAsync(sceneName);
            }
            else
            {
                // A single synchronous load goes through LoadLevelUtility instead of
                // Application.LoadLevel.
                LoadLevelUtility.LoadLevel(sceneName);
            }
        }

        // Waits a frame before searching, because a synchronous load only takes effect at the end
        // of the frame.
        yield return null;

        LoadShopPanel();
    }

    IEnumerator LoadPrefab(GameObject prefab)
    {
        Instantiate(prefab);
        yield return null;

        //  Load the shop panel.
        LoadShopPanel();
    }

    IEnumerator LoadPrefabReference(string prefabReference)
    {
        UnityEngine.Object resourcePrefab = Resources.Load(prefabReference);

        // If nothing is found at the path or it is not a GameObject, nothing is spawned and the
        // shop panel is not opened.
        if (resourcePrefab is GameObject)
        {
            yield return StartCoroutine(LoadPrefab(resourcePrefab as GameObject));
        }
    }

    void LoadShopPanel()
    {
        // Uses the first PanelStore found and does nothing if there is none or it lacks a
        // PanelUtility.
        PanelStore store = FindObjectOfType(typeof(PanelStore)) as PanelStore;

        if (null != store)
        {
            PanelUtility panelUtility = store.GetComponent<PanelUtility>();

            if (null != panelUtility)
            {
                panelUtility.BringIn();
            }
        }
    }
}
