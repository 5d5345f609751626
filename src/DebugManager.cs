/*
 * Keeps this debug object only when m_ActivateDebugMode is set and copies that flag into the
 * static IS_DEBUG_MODE_ACTIVE; otherwise it destroys its GameObject in Awake. While it is alive,
 * it records the most recently loaded game mode. In dev builds it also opens or closes its panel
 * on ShowDebugOptions messages and can tell every listener to gain a level.
 */
using UnityEngine;

public class DebugManager : MonoBehaviour
{
    public static bool IS_DEBUG_MODE_ACTIVE = false;

    public bool m_ActivateDebugMode;

    public GameMode m_CurrentGameModeInstance;

    public UIPanel m_MyPanel;

    public void Awake()
    {
        // The static flag is set by each instance's Awake, so the last one to run decides its
        // value.
        IS_DEBUG_MODE_ACTIVE = m_ActivateDebugMode;
        if (IS_DEBUG_MODE_ACTIVE)
        {
            ReadDebugSettingsFromPlayerPrefs();
        }
        else
        {
            // Object.Destroy takes effect after the current frame's updates, so OnEnable can still
            // add listeners first; OnDisable removes them again.
            Object.Destroy(base.gameObject);
        }
    }

    public void OnEnable()
    {
        Messenger<bool>.AddListener(base.gameObject, MsgKeys.ShowDebugOptions, OnShowDebugMenu);
        Messenger<GameMode>.AddListener(base.gameObject, MsgKeys.GameModeLoaded, OnGameModeLoaded);
    }

    public void OnDisable()
    {
        Messenger<bool>.RemoveListener(base.gameObject, MsgKeys.ShowDebugOptions, OnShowDebugMenu);
        Messenger<GameMode>.RemoveListener(base.gameObject, MsgKeys.GameModeLoaded, OnGameModeLoaded);
    }

    protected void ReadDebugSettingsFromPlayerPrefs()
    {
    }

    public void OnGameModeLoaded(ref GameMode newGameMode)
    {
        m_CurrentGameModeInstance = newGameMode;
    }

    public void OnShowDebugMenu(ref bool Show)
    {
        if (Show)
        {
            OnShowDebugMenu();
        }
        else
        {
            OnHideDebugMenu();
        }
    }

    public void OnShowDebugMenu()
    {
        // Both the dev-build flag and an assigned panel are required; otherwise the call does
        // nothing.
        if (GlobalSettings.IsDev && null != m_MyPanel)
        {
            m_MyPanel.BringIn();
        }
    }

    public void OnHideDebugMenu()
    {
        if (GlobalSettings.IsDev && null != m_MyPanel)
        {
            m_MyPanel.Dismiss();
        }
    }

    public void OnExampleDebugAction()
    {
        OnHideDebugMenu();
    }

    public void OnLevelUpAllPlayers()
    {
        if (GlobalSettings.IsDev)
        {
            Messenger.BroadcastToAllListeners("GainLevel");
        }
    }
}
