/*
 * Switches scene objects on or off once the scene has loaded, choosing the lists by the shared
 * offline flag in OfflineManager. Awake may force that flag to offline; Start then reads it,
 * applies the offline or online lists, and applies the after-load lists last.
 */
using UnityEngine;

public class OfflineListener : MonoBehaviour
{
    [System.Serializable]
    public class ToggleObject
    {
        public GameObject Obj;
        public bool Recursively;
    };

    /// <summary>
    /// When set, Awake switches the game to offline mode before any Start runs.
    /// </summary>
    public bool m_ForceOfflineMode = false;

    public ToggleObject[] m_EnableIfOnline;
    public ToggleObject[] m_DisableIfOnline;
    public ToggleObject[] m_EnableIfOffline;
    public ToggleObject[] m_DisableIfOffline;
    /// <summary>
    /// The after-load lists apply in both modes and run after the mode lists, so an object in both
    /// ends with the after-load state.
    /// </summary>
    public ToggleObject[] m_EnableAfterLoad;
    public ToggleObject[] m_DisableAfterLoad;

    public static bool sm_IsServer = false;

    //AWAKE
    public void Awake()
    {
        // If we were loaded with the Force Offline flag set, then we should
        // be in offline mode.
        if (m_ForceOfflineMode == true)
        {
            // OfflineManager has execution order -100, so its Awake, which clears the flag, is
            // ordered before this one and does not undo it.
            OfflineManager.SetOfflineMode(true);
        }
    }

    void OnEnable()
    {
    }

    //START
    public void Start()
    {
		if (OfflineListener.sm_IsServer)
		{
			NetworkObject.HACKServerMemoryFixActual();
		}
		
		Debug.Log("Offline Listener: Begin Object Activation:");
		
		// Start runs after every Awake in the scene, so the flag already holds any forced value
		// here.
		if (OfflineManager.IsOfflineMode())
		{
			Debug.Log("Offline Listener: Enable If Offline");
			SetObjectsActive(m_EnableIfOffline, true);

			Debug.Log("Offline Listener: Disable If Offline");
			SetObjectsActive(m_DisableIfOffline, false);
		}
		else
		{
            Debug.Log("Offline Listener: Enable If Online");
			SetObjectsActive(m_EnableIfOnline, true);

            Debug.Log("Offline Listener: Disable If Online");
			SetObjectsActive(m_DisableIfOnline, false);
		}
		
        Debug.Log("Offline Listener: Enable After Load");
		SetObjectsActive(m_EnableAfterLoad, true);

		Debug.Log("Offline Listener: Disable After Load");
		SetObjectsActive(m_DisableAfterLoad, false);

        Debug.Log("Offline Listener Complete");
    }
    
    /// <summary>
    /// Sets only each listed object's own active flag; entries with no object are skipped, and an
    /// active child still stays hidden under an inactive parent.
    /// </summary>
    public void SetObjectsActive(ToggleObject[] objs, bool shouldBeActive)
    {
        foreach (ToggleObject toggle in objs)
        {
            GameObject go = toggle.Obj;
            if (null != go)
            {
                go.SetActive(shouldBeActive);
            }
        }
    }
}
