using System.Collections;
using UnityEngine;

/// <summary>
///   This class operates on the server to police rules of the match.
///   It can alter any game modes...
///   but should be expected to change in the future for a version that
///   live between rounds.
/// </summary>
/// 
public class GameModeDOTA : GameMode
{
    public override void Awake()
    {
        // The mode must be set before Start, which reports it to JavaScriptCommunicator and
        // metrics.
        m_GameModeTypeIndex = GameModeEnum.DOTA;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();

        if(!TutorialManager.IsTutorialActive())
        {
            StartCoroutine(ShowLoadingPanel());
        }
    }
    
    IEnumerator ShowLoadingPanel()
    {
        // The broadcast repeats every frame until it returns true.
        while(false == Messenger.BroadcastToAllListeners("ShowLoading"))
        {
            yield return null;
        }
    }
}
