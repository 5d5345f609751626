/*
 * Shows a pulsing alert while the local player's carried scrap is at or above a set fraction of
 * capacity, and stops it on the local player's death or at match end. Listeners are added in
 * OnEnable and removed in OnDisable. Once m_MatchOver is set, no further pulse starts, and this
 * class never clears it.
 */
using UnityEngine;

public class PanelCargoAlert : MonoBehaviour {

    /// <summary>
    /// A fraction of capacity. With 0.75, 80 of 100 scrap (0.8) starts the pulse and 70 (0.7) stops
    /// it.
    /// </summary>
    public float m_PercentToDisplay = 1.0f;
    public PulseColor m_PulseEffect;
    protected bool m_MatchOver;

    void Awake()
    {
        if (null != m_PulseEffect)
        {
            // Kept hidden until the threshold is first reached.
            m_PulseEffect.gameObject.SetActive(false);
        }
    }

    void OnEnable()
    {        
        Messenger<int, int>.AddListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
	    Messenger<GameObject, PlayerNode, float>.AddListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger.AddListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger<string, string>.AddListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }

    void OnDisable()
    {
        Messenger<int, int>.RemoveListener(gameObject, "LocalPlayerScrapAltered", OnPlayerScrapAltered);
        Messenger<GameObject, PlayerNode, float>.RemoveListener(gameObject, "PlayerDied", OnPlayerDied);
        Messenger.RemoveListener(gameObject, "MatchOver", OnMatchOver);
		Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		Messenger<string, string>.RemoveListener(gameObject, MsgKeys.DisplayMatchEndScoreboard, OnDisplayMatchEndScoreboard);
    }

    void OnPlayerScrapAltered(ref int CurScrap, ref int MaxScrap)
    {
        if (null != m_PulseEffect && !m_MatchOver)
        {
            float PercCargo = (float)CurScrap / (float)MaxScrap;

            if (PercCargo >= m_PercentToDisplay)
            {
				m_PulseEffect.gameObject.SetActive(true);
				m_PulseEffect.StartEffect();
            }
            else
            {
                m_PulseEffect.StopEffect(true);
            }

			// A full hold, within float epsilon, raises a tutorial message only while a tutorial
			// is active.
			if (PercCargo >= 1.0f - Mathf.Epsilon && TutorialManager.IsTutorialActive())
			{
				Messenger.BroadcastToAllListeners("TutorialGoldFull");
			}
        }
    }

    void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
    {
        // Only the local player's own death stops the pulse.
        if (null != m_PulseEffect && null != DeadPlayerNode && DeadPlayerNode.m_IsMe)
        {
            m_PulseEffect.StopEffect(true);
        }
    }

    void OnMatchOver()
    {
        if (null != m_PulseEffect)
        {
            m_PulseEffect.StopEffect(true);
        }
        m_MatchOver = true;
    }

	void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
	{
		// Both end-of-match displays go through the same stop-and-flag path.
		this.OnMatchOver();
	}
	void OnDisplayMatchEndScoreboard(ref string PlayerStatsString, ref string Gamedata)
	{
		this.OnMatchOver();
	}
}
