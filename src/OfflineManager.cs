using UnityEngine;

[DefaultExecutionOrder( -100 )]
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

    void Awake()
    {
        // Any OfflineManager that wakes puts the game back to online mode.
        m_IsOfflineMode = false;
    }
}
