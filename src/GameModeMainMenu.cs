using UnityEngine;

/// <summary>
///   This class operates on the server to police rules of the match.
///   It can alter any game modes...
///   but should be expected to change in the future for a version that
///   live between rounds.
/// </summary>
/// 
public class GameModeMainMenu : GameMode
{
    public override void Start()
    {
        // base.Start is not called, so no match or respawn timers are created and no
        // GameModeLoaded broadcast is sent.
        Application.targetFrameRate = 60;
        CheckToApplyFullScreenMode();
        JavaScriptCommunicator.OnEnteredMenu();
    }
}
