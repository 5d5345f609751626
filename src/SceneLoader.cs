/*
 * Provides a lazily created singleton that survives scene changes and runs one scene transition at
 * a time. LoadScene cancels any transition still running and starts a new coroutine. That
 * coroutine broadcasts PreSceneLoad, optionally shows a loading panel, loads the level
 * synchronously or asynchronously, then broadcasts PostSceneLoad and optionally hides the panel.
 * GetIsTransitioning reports whether a transition is under way.
 */
using System.Collections;

using UnityEngine;

public class SceneLoader:MonoBehaviour
{
    /// <summary>
    /// Code elsewhere cannot call new; instances come from GetInstance adding the component to a
    /// GameObject.
    /// </summary>
    private SceneLoader()
    {
    }


    //  Singleton structure:
    private static SceneLoader s_Instance = null;
    private bool m_IsTransitioning;
    public static string s_PlayerCallsign = string.Empty;
    /// <summary>
    /// The first call creates a GameObject named SceneLoader that is kept across loads, so every
    /// later call returns the same component.
    /// </summary>
    public static SceneLoader GetInstance()
    {
        if (s_Instance == null)
        {
            GameObject obj = new GameObject("SceneLoader");
            GameObject.DontDestroyOnLoad(obj);
            s_Instance = obj.AddComponent<SceneLoader>();
        }
        return s_Instance;
    }

    public void LoadScene(string SceneName, bool UnloadUIInGame = false, bool Async = false, bool LoadingPanelShow = false, bool LoadingPanelHide = false)
    {
        if (string.IsNullOrEmpty(SceneName))
        {
            Debug.LogError("SceneLoader:  Empty Scene name!");
            return;
        }
        // Resets the time scale so that the WaitForSeconds for the loading panel, which runs on
        // scaled time, cannot stall while the game is paused.
        Time.timeScale = 1;
        // Stopping by name only works on coroutines that were started by name, so the parameters
        // are packed into one object array for the string form of StartCoroutine.
        StopCoroutine("LoadSceneCoroutine");
        StartCoroutine("LoadSceneCoroutine", new object[] { SceneName, UnloadUIInGame, Async, LoadingPanelShow, LoadingPanelHide });
    }

    protected IEnumerator LoadSceneCoroutine(object[] param)
    {
        //deconstruct the parameters
        string SceneName = (string)param[0];
        // param[1], UnloadUIInGame, is never read.
        bool Async = (bool)param[2];
        bool LoadingPanelShow = (bool)param[3];
        bool LoadingPanelHide = (bool)param[4];

        //Cache variables for events
        string LoadingSceneName = SceneName, SceneLoaded = SceneName;

        //Let everyone know we're transitioning now
        m_IsTransitioning = true;

        Debug.Log("========================= Transitioning from Scene '" +Application.loadedLevelName + "' to '" + SceneName + "'. =========================" );

        //Broadcast the scene is unloaded
        Messenger<string>.BroadcastToAllListeners("PreSceneLoad", ref LoadingSceneName);

        LoadLevelUtility.isLoadingLevel = true;
        if (LoadingPanelShow)
        {
            Messenger.BroadcastToAllListeners(MsgKeys.HideOptions);
            Messenger.BroadcastToAllListeners("ShowLoading");
            yield return new WaitForSeconds(1.0f);
        }
        //load the scene...
        if (Async)
        {
            AsyncOperation op = Application.LoadLevelAsync(SceneLoaded);
            while (op.isDone == false)
            {
                yield return null;
            }
        }
        else
        {
            Application.LoadLevel(SceneLoaded);
            // The synchronous load completes at the end of this frame, so wait one frame.
            yield return null;
        }
        // Cleared only after the load has finished, so readers see true for the whole load.
        LoadLevelUtility.isLoadingLevel = false;

        //Broadcast the scene is loaded
        Messenger<string>.BroadcastToAllListeners("PostSceneLoad", ref SceneLoaded);

        if (LoadingPanelHide)
        {
            Messenger.BroadcastToAllListeners("HideLoading");
        }

        Debug.Log("========================= Scene transition complete!  Current Scene is now '" + SceneLoaded + "'. =========================");

        //Let everyone know we're no longer transitioning now
        m_IsTransitioning = false;
    }

    public bool GetIsTransitioning()
    {
        return m_IsTransitioning;
    }
}
