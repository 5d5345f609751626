using System.Collections;
using UnityEngine;

/// <summary>
///   All Random All Mid gamemode whereeach player is assigned a random
/// hero at the start of the game to master.
/// 
///   http://na.leagueoflegends.com/en/game-info/modes-and-maps/aram-howling-abyss
///   
/// </summary>
public class GameModeARAM : GameMode
{
    public override void Awake()
    {
        // The mode must be set before Start, which reports it to JavaScriptCommunicator and
        // metrics.
        m_GameModeTypeIndex = GameModeEnum.ARAM;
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
