using UnityEngine;

public class OfflineManager : MonoBehaviour
{
    /// <summary>
    /// Static, so every instance shares one flag and it outlives scene loads.
    /// </summary>
    private static bool m_IsOfflineMode;

    public static bool IsOfflineMode()
    {
        return m_IsOfflineMode;
    }

    public static void SetOfflineMode( bool offline )
    {
        m_IsOfflineMode = offline;
    }

    void Start()
    {
        // Any OfflineManager that starts puts the game back to online mode.
        m_IsOfflineMode = false;
    }
}
