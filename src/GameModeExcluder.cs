/*
 * Destroys its GameObject depending on the current game mode. It asks GetGameMode, retrying
 * through Invoke until a listener answers. It then destroys itself if the mode is listed, or, with
 * m_InvertExclusion set, unless the mode is listed.
 */
using UnityEngine;

/// <summary>
///   Just one method to manage the "exclude from game modes" property
/// that many different things need to listen to.
/// 
/// </summary>
public class GameModeExcluder : MonoBehaviour
{
    public GameMode.GameModeEnum[] m_ExcludeFromGameModes = null;
    public bool m_InvertExclusion = false;

    private GameMode.GameModeEnum m_Current;

    public void Awake()
    {
        // A null list skips the check entirely, so the object always stays.
        if (null != m_ExcludeFromGameModes)
        {
            CheckGameMode();
        }
    }

    private void CheckGameMode()
    {
        m_Current = GameMode.GameModeEnum.All;
        if (!Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref m_Current))
        {
            Invoke("CheckGameMode", 0.0f);
        }
        else
        {
            if (m_InvertExclusion)
                Include();
            else
                Exclude();
        }
    }
    private void Exclude()
    {
        for (int i = 0; i < m_ExcludeFromGameModes.Length; i++)
            if (m_ExcludeFromGameModes[i] == m_Current)
                Destroy(gameObject);
    }

    private void Include()
    {
        for (int i = 0; i < m_ExcludeFromGameModes.Length; i++)
            if (m_ExcludeFromGameModes[i] == m_Current)
                return;

        Destroy(gameObject);
    }
    
}
