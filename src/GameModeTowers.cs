/*
 * Towers game mode that tags itself as Towers. Outside the tutorial, it rebroadcasts "ShowLoading"
 * once per frame until a broadcast reports success.
 */
using UnityEngine;

public class GameModeTowers : GameMode
{
    public override void Awake()
    {
        m_GameModeTypeIndex = GameMode.GameModeEnum.Towers;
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
    
    System.Collections.IEnumerator ShowLoadingPanel()
    {
        while(!Messenger.BroadcastToAllListeners("ShowLoading"))
        {
            yield return null;
        }
    }
}
