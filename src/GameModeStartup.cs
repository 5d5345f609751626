/*
 * Game mode for the startup screen: on start it caps the frame rate at 60. Its button handlers
 * broadcast requests to open the options menu or to show and hide the startup leaderboard for the
 * DOTA or Survival mode.
 */
using UnityEngine;

public class GameModeStartup : GameMode
{
    public override void Start()
    {
        Application.targetFrameRate = 60;
        CheckToApplyFullScreenMode();
    }
    
    public void OnPressOptions()
    {
        MainMenuManager.Menu menu = MainMenuManager.Menu.Options;
        Messenger<MainMenuManager.Menu>.BroadcastToAllListeners(MsgKeys.DisplayMenu, ref menu);
    }
	
    public void OnRolloverDotAButton()
    {
        bool show = true;
        GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.DOTA;
        // Rollover sends show = true and the matching rolloff sends false for the same mode, so
        // each pair must use the same key and mode to toggle one leaderboard.
        Messenger<bool, GameMode.GameModeEnum>.BroadcastToAllListeners("UIShowStartupLeaderboard", ref show, ref gameMode);
    }
	
    public void OnRolloffDotAButton()
    {
        bool show = false;
        GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.DOTA;
        Messenger<bool, GameMode.GameModeEnum>.BroadcastToAllListeners("UIShowStartupLeaderboard", ref show, ref gameMode);
    }

    public void OnRolloverSurvivalButton()
    {
        bool show = true;
        GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.Survival;
        Messenger<bool, GameMode.GameModeEnum>.BroadcastToAllListeners("UIShowStartupLeaderboard", ref show, ref gameMode);
    }

    public void OnRolloffSurvivalButton()
    {
        bool show = false;
        GameMode.GameModeEnum gameMode = GameMode.GameModeEnum.Survival;
        Messenger<bool, GameMode.GameModeEnum>.BroadcastToAllListeners("UIShowStartupLeaderboard", ref show, ref gameMode);
    }
}
