/*
 * Decides from the play mode, tutorial state and match type whether a boost should be hidden. It
 * then deactivates either this object or only the listed items. The check runs at Start and again
 * whenever a lobby or pre-room join is reported.
 */
using UnityEngine;
using static Arbiter;

/// <summary>
/// This script will toggle the static enabled state of a specified list of boost by checking PlayerMode switch status.
/// </summary>
public class BoostExcluder : MonoBehaviour
{
	public bool 		m_InvertExcluder 			= false;
	public bool 		m_AllowInCoop				= true;
	public bool 		m_AllowInBasicTutorial		= true;
	public bool 		m_AllowInSinglePlayer		= true;
    public bool         m_OnlyTargetExcludeListItems= false;
    public GameObject[] m_TargetItemsToExclude      = null;
	public bool 		m_DontExcludeForDevs 		= false;
	public bool 		m_AllowInMultiplayerPVP		= false;
		
	public void Start()
	{
		CheckExclusions(); // Have to check here since we don't know if it's been enabled yet
	}
	
	protected void OnEnable()
	{	
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger<bool>.AddListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom );
	}
	protected void OnDisable()
	{
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedLobbyRoom, OnJoinedLobbyRoom );
		Messenger<bool>.RemoveListener(gameObject, MsgKeys.JoinedPreRoom, OnJoinedPreRoom );
	}
	
	private void CheckExclusions()
	{
		bool blExclude = false;
		
		// Before we do anything, who played what exactly?
		PlayerMode currentActiveMode = PlayerMode.Multiplayer;
		// When the broadcast returns false, the mode comes from the offline check instead, so
		// offline play counts as single player.
		if (!Messenger<PlayerMode>.BroadcastToAllListeners("GetPlayerMode", ref currentActiveMode))
		{
			currentActiveMode = OfflineManager.IsOfflineMode() ? PlayerMode.Singleplayer : PlayerMode.Multiplayer;
		}
		
		if( currentActiveMode == PlayerMode.Singleplayer) // Singleplayer
		{
			blExclude = !m_AllowInSinglePlayer;
		}
		
		bool isTutorialActive  = TutorialManager.IsTutorialActive();
		bool isBasicTutorial   = TutorialManager.TutorialType() == TutorialManager.Type.BASIC;
		// This test and the match-type tests below can only set exclusion, never clear what an
		// earlier test set.
		if (!m_AllowInBasicTutorial && isTutorialActive && isBasicTutorial)
		{
			blExclude = true;
		}
		
		
		if(currentActiveMode == PlayerMode.Multiplayer) // Multiplayer
		{
			NetworkLobbyBase.MatchTypes match = NetworkObject.GetMatchType();
			if (!m_AllowInMultiplayerPVP && (match == NetworkLobbyBase.MatchTypes.PVP || match == NetworkLobbyBase.MatchTypes.PVP_WITH_AI))
			{
				blExclude = true;
			}
			else if (!m_AllowInCoop && (
					  match == NetworkLobbyBase.MatchTypes.COOP
					||match == NetworkLobbyBase.MatchTypes.COOP_TEAM_ONLY
					||match == NetworkLobbyBase.MatchTypes.COOP_WITH_AI))
			{
				blExclude = true;
			}
		}
		
		// Inverting comes after all mode tests. For example, single player with
		// m_AllowInSinglePlayer false and inversion on ends as not excluded.
		if (m_InvertExcluder)
		{
			blExclude = !blExclude;
		}
		
		// The developer override runs last, so it can only turn a final exclusion off.
		if (blExclude && m_DontExcludeForDevs && GlobalSettings.IsDev)
		{
			blExclude = false;
		}
		
		DoExclude(blExclude);
	
	}
	
    
    private void DoExclude( bool doExclude )
    {
        if (m_OnlyTargetExcludeListItems)
        {
            for (int i = 0; i < m_TargetItemsToExclude.Length; ++i)
                if (null != m_TargetItemsToExclude[i])
                    m_TargetItemsToExclude[i].SetActive(!doExclude);
        }
        else
        {
            // Deactivating this object runs OnDisable, which removes both room listeners, so later
            // joins do not reach it while it stays inactive.
            this.gameObject.SetActive(!doExclude);
        }

    }

	private void OnJoinedLobbyRoom(ref bool didJoin)
	{
		CheckExclusions();
	}
	
	private void OnJoinedPreRoom(ref bool didJoin)
	{
		CheckExclusions();
	}
}
