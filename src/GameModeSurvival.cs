/*
 * Survival game mode that tags itself as Survival before the base setup runs and displays nothing
 * at match end.
 */
using UnityEngine;

public class GameModeSurvival : GameMode
{
    public override void Awake()
    {
        m_GameModeTypeIndex = GameMode.GameModeEnum.Survival;
        base.Awake();
    }

    public override void Start()
    {
        base.Start();
    }
    
    protected override void DisplayMatchEndScoreboard(string StatsString, string Gamedata)
    {
    }
}
