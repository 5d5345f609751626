/*
 * Holds the session's game mode and answers messenger queries for the player mode, the game mode
 * type and the killing spree threshold.
 */
using UnityEngine;


public class Arbiter : MonoBehaviour
{
	public GameMode	m_GameMode = null;
	public int m_KillingSpreeThreshold = 3;

	public enum PlayerMode
	{
		Singleplayer,
		Multiplayer
	}
	
	private PlayerMode m_PlayerMode = PlayerMode.Singleplayer;
	
	#region Mono Methods
	
	// Call immediately
	public void Awake()
	{
		// Negative thresholds set in the inspector are clamped to zero.
		m_KillingSpreeThreshold = Mathf.Max(m_KillingSpreeThreshold, 0);
		
		DeterminePlayerMode();
	}
	
	public void OnEnable()
	{
		Messenger<PlayerMode>.AddListener(	gameObject,	"GetPlayerMode",			OnGetPlayerMode);
		Messenger<GameMode.GameModeEnum>.AddListener(gameObject, "GetGameMode", 		OnGetGameModeType);
		Messenger<int>.AddListener(			gameObject,	"GetKillingSpreeThreshold",	OnGetKillingSpreeThreshold);
	}
	
	public void OnDisable()
	{
		Messenger<PlayerMode>.RemoveListener(		gameObject, "GetPlayerMode",		OnGetPlayerMode);
		Messenger<GameMode.GameModeEnum>.RemoveListener(gameObject, "GetGameMode", 		OnGetGameModeType);
		Messenger<int>.RemoveListener(gameObject,	"GetKillingSpreeThreshold",	OnGetKillingSpreeThreshold);
	}
	
	/// <summary>
	/// Multiplayer only when the game mode allows more than one player and the game is not offline;
	/// with no game mode the default Singleplayer stays.
	/// </summary>
	private void DeterminePlayerMode()
	{
		if (null != m_GameMode)
		{
			if (m_GameMode.GetMaxPlayers() > 1 && !OfflineManager.IsOfflineMode())
			{
				m_PlayerMode = PlayerMode.Multiplayer;
			}
			else
			{
				m_PlayerMode = PlayerMode.Singleplayer;
			}
		}
	}
	#endregion
	
	#region Event Methods

	private void OnGetPlayerMode(ref PlayerMode PlayerMode)
	{
		PlayerMode = m_PlayerMode;
	}

	/// <summary>
	/// Leaves the caller's value untouched when no game mode is assigned.
	/// </summary>
	private void OnGetGameModeType(ref GameMode.GameModeEnum GameModeType)
	{
		if (null != m_GameMode)
		{
			m_GameMode.OnGetGameModeType(ref GameModeType);
		}
	}

	private void OnGetKillingSpreeThreshold(ref int KillingSpreeThreshold)
	{
		KillingSpreeThreshold = m_KillingSpreeThreshold;
	}
	#endregion
}
