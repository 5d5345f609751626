/*
 * Runs one step of a chained tutorial as a popup. The popup turns on when a "TutorialNextEvent"
 * broadcast names its sequence ID, when its activation event fires, or at Start if it is the first
 * sequence. It turns off on timeout, on its dismiss event, when its conditions fail, or after
 * enough kills of target prefabs. TurnOn checks the Conditions, activates the sequence on the
 * TutorialManager, brings in the UIPanel and calls SpecialStart, which applies gameplay changes
 * through Messenger broadcasts. TurnOff honours a minimum display time, reverses those changes in
 * SpecialEnd and broadcasts m_NextSequence, so each popup hands control to the next. Adventure
 * completion waits for two separate messages before it shows results or the main menu.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialPopup : MonoBehaviour
{
	/// <summary>
	/// Matched against "TutorialNextEvent" payloads, and passed to the TutorialManager and to timer
	/// broadcasts.
	/// </summary>
	public string m_SequenceID = string.Empty;

	/// <summary>
	/// Broadcast as "TutorialNextEvent" when this popup dismisses, or when its conditions fail in
	/// TurnOn; empty ends the chain here.
	/// </summary>
	public string m_NextSequence = string.Empty;

	/// <summary>
	/// When set, Start schedules TurnOn while the tutorial is active, which gives the chain an
	/// entry point that needs no event.
	/// </summary>
	public bool m_IsFirstSequence;
	
	/// <summary>
	/// Seconds after TurnOn at which Update forces TurnOff. Zero or less disables both the timeout
	/// and the timer broadcasts.
	/// </summary>
	public float m_MaxTimeToDismiss;
	
	/// <summary>
	/// An earlier TurnOff only sets m_DismissPreTriggered, and Update finishes the dismissal once
	/// this many seconds have passed; zero or less allows immediate dismissal.
	/// </summary>
	public float m_MinTimeBeforeDismiss = 5.0f;

	/// <summary>
	/// Start replaces both timings with 0.5, so the popup closes on its own after half a second.
	/// </summary>
	public bool m_MobileSkipDelay;
	
	/// <summary>
	/// Subscribed to call TurnOn only when longer than two characters, so an empty or very short
	/// string leaves it unused.
	/// </summary>
	public string m_GenericActivationEvent = string.Empty;
	
	/// <summary>
	/// Calls TurnOff under the same length rule; it is also sent with TutorialFailEvent when
	/// m_AdventureDeath is set.
	/// </summary>
	public string m_GenericDismissEvent = string.Empty;
	
	public bool m_LockControls;
	
	public bool m_LockPlayerPosition;

	/// <summary>
	/// SpecialStart sets Time.timeScale to zero unless a level is loading, and SpecialEnd restores
	/// the saved scale.
	/// </summary>
	public bool m_PauseGame;
	
	public bool m_PauseAI;
	
	public bool m_EnableAISpawns;
	
	public bool m_DestroySpawnedObjects;
	
	/// <summary>
	/// Sent with the spawning toggle. SpecialEnd disables spawning or destroys spawned objects only
	/// when this is non-empty.
	/// </summary>
	public string m_AISpawnTag = string.Empty;

	public string m_DestroySpawnersWithTag = string.Empty;

	public bool m_ResetCooldowns;
	
	/// <summary>
	/// Only acts when the player has no upgrade points. With a ship instance it broadcasts
	/// AlterDepositedScrap with the total ship scrap minus the deposited scrap; without one it
	/// calls GainLevelForInactivePlayer.
	/// </summary>
	public bool m_RequiresUpgradePoint;
	
	/// <summary>
	/// SpecialEnd repeats one level step per level the player is short of this target; a target of
	/// 5 from level 3 runs it twice.
	/// </summary>
	public int m_PlayerAutoLevel;

	/// <summary>
	/// Copied into the static sm_PlayerMaxLevel while the popup is active and cleared in
	/// SpecialEnd; zero or less leaves the static untouched.
	/// </summary>
	public int m_PlayerMaxLevel;

	/// <summary>
	/// Non-negative values are broadcast as "TutorialUpgradeRestriction" on start, and -1 is
	/// broadcast on end.
	/// </summary>
	public int m_LevelUpgradeRestriction = -1;

	/// <summary>
	/// Below 0.999, SpecialStart lowers current health to this fraction of max: 0.5 with 80 of 100
	/// health applies a delta of -30, while 40 of 100 is left alone.
	/// </summary>
	public float m_PlayerHealthMaxPercent = 1.0f;

	public AnimationClip m_CameraAnimation;

	public BasicEffect m_EffectToPlay;

	public AudioSource m_AudioToPlay;

	public AudioEmitter m_AudioEmitterToPlay;

	/// <summary>
	/// Added to health regen on start, and its negation is added on end, so the two cancel out;
	/// zero skips both.
	/// </summary>
	public float m_PlayerRegenMod;

	/// <summary>
	/// Logged as a client event on TurnOn, but only while the tutorial has not been completed.
	/// </summary>
	public string m_MetricsHook;

	/// <summary>
	/// Lets TurnOn run again after m_AlreadyDone is set.
	/// </summary>
	public bool m_CanBeRetriggered;

	/// <summary>
	/// Subscribes to the stage-complete and continue messages, and makes SpecialStart call
	/// SendAdventureComplete.
	/// </summary>
	public bool m_SendAdventureComplete;

	public bool m_AdventureDeath;

	public string m_AdventureDeathDefeatText = string.Empty;

	public string m_AdventureDeathReviveText = string.Empty;

	/// <summary>
	/// When set, shows kill progress as "killed/required".
	/// </summary>
	public SpriteText m_MissionText;

	[System.Serializable]
	public class Conditions
	{
		/// <summary>
		/// Lets OnDestroyedEvent count a target's death from any cause; otherwise only
		/// OnPlayerDestroyedEvent counts, which requires the local player as killer or assister.
		/// </summary>
		public bool AnythingCanKill;
		
		/// <summary>
		/// Passes if at least one entry is non-null and active in the hierarchy; an empty array
		/// skips the check.
		/// </summary>
		public GameObject[] AnyOfTheseObjectsMustBeAlive = new GameObject[ 0 ];
		
		/// <summary>
		/// Fails if any entry is null or inactive in the hierarchy; an empty array skips the check.
		/// </summary>
		public GameObject[] AllOfTheseObjectsMustBeAlive = new GameObject[ 0 ];
		
		/// <summary>
		/// A non-empty array makes OnEnable subscribe the kill listeners.
		/// </summary>
		public PrefabPointer[] PlayerHasToKillOneOfThese = new PrefabPointer[ 0 ];
		
		/// <summary>
		/// Reaching this count calls TurnOff. At zero or less no progress text is shown, and the
		/// first matching kill closes the popup.
		/// </summary>
		public int PlayerHasToKillThisManyOfTheAbove = 1;
		
		/// <summary>
		/// Both option checks apply only to values greater than zero.
		/// </summary>
		public int PlayerMustHaveThisOption = 0;
		
		public int PlayerCannotHaveThisOption = 0;

		/// <summary>
		/// Checked only when above 1, and fails when the player's level is at or above it; a value
		/// of 3 fails for a level 3 player.
		/// </summary>
		public int PlayerMustBeBelowLevel = -1;
	}
	
	public Conditions m_Conditions = new Conditions();
	
	/// <summary>
	/// Marks a TurnOff that came before the minimum time; Update completes it once the minimum has
	/// passed.
	/// </summary>
	private bool m_DismissPreTriggered;
	
	private bool m_IsActive;

	/// <summary>
	/// Set only after SpecialStart finds the ship and applies its changes, so SpecialEnd reverses
	/// them only in that case.
	/// </summary>
	private bool m_SpecialStarted;

	/// <summary>
	/// Set on the first TurnOn and blocks later activations unless m_CanBeRetriggered is set.
	/// </summary>
	private bool m_AlreadyDone;
	
	private float m_StartTime;
	
	/// <summary>
	/// Recalculated in Update only while the popup is active; TurnOff compares it with the minimum
	/// dismiss time.
	/// </summary>
	private float m_ElapsedTime;
	
	/// <summary>
	/// Saved before pausing, and restored only when positive.
	/// </summary>
	private float m_PreviousTimeScale;
	
	private TutorialManager m_TutorialManager;
	
	private UIPanel m_PanelComponent;
	
	private bool m_EventsAdded;
	
	private BasicEffect m_EffectInstance;

	/// <summary>
	/// Both flags must be set before CheckAdventureResults acts, whichever of the two messages
	/// arrives first.
	/// </summary>
	private bool m_GotStageCompleteResponse = false;
	private bool m_GotAdventureCompleteContinue = false;

	/// <summary>
	/// Not reset on TurnOn, so a retriggered popup keeps its earlier count.
	/// </summary>
	private int m_PlayerHasKilledXOfTargetPrefab = 0;

	/// <summary>
	/// One static value shared by every popup: the last SpecialStart with a positive max level sets
	/// it, and any such popup ending clears it.
	/// </summary>
	public static int sm_PlayerMaxLevel = 0;

	private void Awake()
	{
		m_PanelComponent = gameObject.GetComponent<UIPanel>();
	}

	public float GetElapsedTime()
	{
		return m_ElapsedTime;
	}

	/// <summary>
	/// Uses the first TutorialManager found. Without one the popup destroys itself, and
	/// m_EventsAdded stays false, so OnDisable removes nothing. OnDisable repeats these checks, so
	/// the fields they read must stay unchanged while enabled to keep each add paired with a
	/// remove.
	/// </summary>
	public virtual void OnEnable()
	{
		TutorialManager[] foundManager = FindObjectsOfType( typeof( TutorialManager ) ) as TutorialManager[];
		if ( foundManager.Length > 0 ) 
		{
			m_TutorialManager = foundManager[ 0 ];
			
			if ( m_GenericActivationEvent.Length > 2 )
			{
				Messenger.AddListener( gameObject, m_GenericActivationEvent, OnActivationEvent );
			}
			
			if ( m_GenericDismissEvent.Length > 2 )
			{
				Messenger.AddListener( gameObject, m_GenericDismissEvent, OnDismissEvent );
			}

			if ( ( null != m_Conditions ) && ( m_Conditions.PlayerHasToKillOneOfThese.Length > 0 ) )
			{
				// Kill sources: player kills with assist lists, energy depletion of any object,
				// and direct mission-object destruction.
				Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List< AggroList.DamagerInfo >>.AddListener( gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent );

				Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener( gameObject, MsgKeys.PreEnergyPoolDepleted, OnDestroyedEvent );
				Messenger<GameObject>.AddListener( gameObject, MsgKeys.DestroyedMissionObject, OnDestroyedEventDirect );
			}

			if( m_SendAdventureComplete ) 
			{
				Messenger<QuavaVoAPIModels.StageCompleteResponse>.AddListener( gameObject, "StageCompleteResponse", OnStageCompleteResponse ); 
				Messenger.AddListener( gameObject, "AdventureCompleteContinue", OnAdventureCompleteContinue );
			}
			
			Messenger< string >.AddListener( gameObject, "TutorialNextEvent", OnTutorialNextEvent );
			
			m_EventsAdded = true;
		}
		else
		{
			Destroy( gameObject );
		}
	}
	
	public virtual void OnDisable()
	{
		// Guards against removing listeners that OnEnable never added.
		if ( m_EventsAdded )
		{
			if ( m_GenericActivationEvent.Length > 2 )
			{
				Messenger.RemoveListener( gameObject, m_GenericActivationEvent, OnActivationEvent );
			}
			
			if ( m_GenericDismissEvent.Length > 2 )
			{
				Messenger.RemoveListener( gameObject, m_GenericDismissEvent, OnDismissEvent );
			}

			if ( ( null != m_Conditions ) && ( m_Conditions.PlayerHasToKillOneOfThese.Length > 0 ) )
			{
				Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List< AggroList.DamagerInfo >>.RemoveListener( gameObject, "PlayerDestroyedEvent", OnPlayerDestroyedEvent );

				Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener( gameObject, MsgKeys.PreEnergyPoolDepleted, OnDestroyedEvent );
				Messenger<GameObject>.RemoveListener( gameObject, MsgKeys.DestroyedMissionObject, OnDestroyedEventDirect );
			}

			if( m_SendAdventureComplete )
			{
				Messenger<QuavaVoAPIModels.StageCompleteResponse>.RemoveListener( gameObject, "StageCompleteResponse", OnStageCompleteResponse );
				Messenger.RemoveListener( gameObject, "AdventureCompleteContinue", OnAdventureCompleteContinue );
			}
			
			Messenger< string >.RemoveListener( gameObject, "TutorialNextEvent", OnTutorialNextEvent );
		}
	}
	
	public virtual void Start()
	{
		if ( m_MobileSkipDelay )
		{
			m_MaxTimeToDismiss = 0.5f;
			m_MinTimeBeforeDismiss = 0.5f;
		}
		
		if ( ( m_IsFirstSequence ) && TutorialManager.IsTutorialActive() )
		{
			// A zero-delay Invoke runs TurnOn after Start returns rather than inside it.
			Invoke( "TurnOn", 0f );
		}
	}
	
	private void Update ()
	{
		// Checks in order: the hard timeout, then a deferred dismissal whose minimum has passed,
		// then failing conditions. Only when all pass does it broadcast the remaining time; a max
		// of 30 after 12 seconds sends 18.
		if ( m_IsActive )
		{
			m_ElapsedTime = Time.time - m_StartTime;
			
			if ( ( m_MaxTimeToDismiss > 0 ) && ( m_ElapsedTime >= m_MaxTimeToDismiss ) )
			{
				TurnOff();
			}
			else if ( m_DismissPreTriggered && ( m_MinTimeBeforeDismiss > 0 ) && ( m_ElapsedTime >= m_MinTimeBeforeDismiss ) )
			{
				TurnOff();
			}
			else if ( !CheckConditions() )
			{
				// Before the minimum time this TurnOff only marks a deferred dismissal, so the
				// popup stays up until the minimum passes.
				TurnOff();
			}
			else if ( m_MaxTimeToDismiss > 0 )
			{
				float timeLeft = m_MaxTimeToDismiss - m_ElapsedTime;
				Messenger<string, float>.BroadcastToAllListeners( MsgKeys.MissionTimerUpdate, ref m_SequenceID, ref timeLeft );
			}
		}
	}
	
	/// <summary>
	/// Retries every 0.01 seconds through Invoke until "GetPlayerShip" returns a ship; SpecialEnd
	/// cancels a pending retry.
	/// </summary>
	public void SpecialStart()
	{
		GameObject playerShipGO = null; 
		Messenger< GameObject >.BroadcastToAllListeners( "GetPlayerShip", ref playerShipGO);
		if ( null == playerShipGO )
		{
			Invoke( "SpecialStart", 0.01f );
		}
		else
		{
			m_SpecialStarted = true;

			if ( m_LockControls )
			{
				bool lockShip = true;
				Messenger< bool >.BroadcastToAllListeners( "SetPlayerControlsLocked", ref lockShip );
			}
			
			if ( m_PauseGame )
			{
				// The previous scale is saved even when loading prevents the pause.
				m_PreviousTimeScale = Time.timeScale;				
				if( !LoadLevelUtility.isLoadingLevel )
				{
					Time.timeScale = 0;
				}
			}
			
			if ( m_PauseAI )
			{
				bool pauseAI = true;
				Messenger< bool >.BroadcastToAllListeners( "PauseAI", ref pauseAI );
			}
			
			if ( m_EnableAISpawns )
			{
				bool enableSpawning = true;
				Messenger< bool, string >.BroadcastToAllListeners( "SetAISpawningEnabled", ref enableSpawning, ref m_AISpawnTag );
			}
			
			if ( null != m_CameraAnimation )
			{
				CameraAnimParams camAnimParams = new CameraAnimParams();
				camAnimParams.animClip = m_CameraAnimation;
				camAnimParams.relative = false;
				camAnimParams.infinite = true;
				camAnimParams.postAnimDampening = 0;
				
				Messenger< CameraAnimParams >.BroadcastToAllListeners( "PlayCameraAnim", ref camAnimParams);
			}
			
			if ( null != m_EffectToPlay )
			{
				// The instance is kept so that SpecialEnd can stop it.
				m_EffectInstance = BasicEffect.PlayEffect( gameObject, m_EffectToPlay );
			}
			
			if ( null != m_AudioToPlay )
			{
				m_AudioToPlay.PlayOneShot( m_AudioToPlay.clip, AudioListener.volume );
			}
			
			if ( null != m_AudioEmitterToPlay )
			{
				m_AudioEmitterToPlay.Play();
			}
			
			if ( m_ResetCooldowns )
			{
				bool autosetOnly = true;
				Messenger< bool >.BroadcastToAllListeners( "ResetCooldowns", ref autosetOnly );
			}

			if ( m_LevelUpgradeRestriction >= 0 )
			{
				Messenger< int >.BroadcastToAllListeners( "TutorialUpgradeRestriction", ref m_LevelUpgradeRestriction );
			}
			
			PlayerNode playerNode = null; 
			Messenger< PlayerNode >.BroadcastToAllListeners( "GetOfflinePlayerNode", ref playerNode);
			// Without an offline player node, all health, regen, position and scrap changes are
			// skipped.
			if ( null != playerNode )
			{
				if ( ( null != playerNode.m_SpawnedObject ) && ( null != playerNode.m_SpawnedObject.m_ShipInstance ) )
				{
					GameObject playerShipInstance = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;
				
					if ( 0 != m_PlayerRegenMod )
					{
						EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
						Messenger< EnergyPool.Type, float >.Broadcast( playerShipInstance , "AddEnergyRegen", ref healthType, ref m_PlayerRegenMod );
					}

					if ( m_PlayerHealthMaxPercent < 0.999f )
					{
						EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
						float currentHealth = 0;
						float maxHealth = 0;
						Messenger< EnergyPool.Type, float >.Broadcast( playerShipInstance, "GetCurrentEnergy", ref healthType, ref currentHealth );
						Messenger< EnergyPool.Type, float >.Broadcast( playerShipInstance, "GetMaxEnergy", ref healthType, ref maxHealth );
						float maxHealthClamped = m_PlayerHealthMaxPercent * maxHealth;
						if ( currentHealth > maxHealthClamped )
						{
							EnergyPool.AlterEnergyParams alterEnergyParams = new EnergyPool.AlterEnergyParams();
							alterEnergyParams.EnergyType = healthType;
							// A negative delta that brings health down to exactly the clamped
							// value.
							alterEnergyParams.EnergyDelta = maxHealthClamped - currentHealth;
							alterEnergyParams.Instigator = playerShipInstance ;
							alterEnergyParams.DamageDisplay = "Tutorial";
							alterEnergyParams.ProjectileRef = null;
							alterEnergyParams.Team = -1;
							alterEnergyParams.IsAOE = false;
							alterEnergyParams.Destroyed = false;
							Messenger< EnergyPool.AlterEnergyParams >.Broadcast( playerShipInstance, "AlterEnergy", ref alterEnergyParams, true );
						}
					}

					if ( m_LockPlayerPosition )
					{
						Rigidbody rigidbody = playerShipInstance .GetComponent< Rigidbody >();
						if (null != rigidbody )
						{
							rigidbody.constraints = ( rigidbody.constraints | RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY );
						}
					}
					
					if ( m_RequiresUpgradePoint && ( playerNode.Metrics.UpgradePoints <= 0 ) )
					{
						int currentDepositedScrap = 0;
						int totalShipScrap = 0; 
						Messenger<int, int>.Broadcast( playerShipInstance, "GetDepositedScrap", ref currentDepositedScrap, ref totalShipScrap, true );
						int scrapToRemove = totalShipScrap - currentDepositedScrap;
						Messenger<int>.Broadcast(playerShipInstance, MsgKeys.AlterDepositedScrap, ref scrapToRemove, true );
					}						
				}
				else if ( m_RequiresUpgradePoint && ( playerNode.Metrics.UpgradePoints <= 0 ) )
				{
					NetworkObject.GainLevelForInactivePlayer( playerNode );
				}
			}

			if ( m_SendAdventureComplete )
			{
				SendAdventureComplete();
			}

			if ( m_AdventureDeath )
			{
				string customDefeatText = LocalizationManager.TryTranslate( m_AdventureDeathDefeatText );
				string customReviveText = LocalizationManager.TryTranslate( m_AdventureDeathReviveText );
				Messenger< string, string, string >.BroadcastToAllListeners( "TutorialFailEvent", ref m_GenericDismissEvent, ref customDefeatText, ref customReviveText );
			}

			if ( m_PlayerMaxLevel > 0 )
			{
				sm_PlayerMaxLevel = m_PlayerMaxLevel;
			}
		}
	}
	
	/// <summary>
	/// Undoes what SpecialStart applied. If SpecialStart never found a ship, it only cancels the
	/// pending retry.
	/// </summary>
	public void SpecialEnd()
	{
		if ( !m_SpecialStarted )
		{
			CancelInvoke( "SpecialStart" );
		} // do not end the special if it never ran
		else
		{
			if ( m_LockControls )
			{
				bool lockShip = false;
				Messenger< bool >.BroadcastToAllListeners( "SetPlayerControlsLocked", ref lockShip );
				Messenger.BroadcastToAllListeners( "TutorialPlayerControlsEnabled" );
			}
			
			// Time is restored only if the saved scale was positive, so a popup that started while
			// the game was already paused leaves time paused.
			if ( ( m_PauseGame ) && ( m_PreviousTimeScale > 0.0f ) )
			{
				Time.timeScale = m_PreviousTimeScale;
			}
			
			if ( m_PauseAI )
			{
				bool pauseAI = false;
				Messenger< bool >.BroadcastToAllListeners( "PauseAI", ref pauseAI );
			}
			
			if ( ( m_EnableAISpawns ) && ( !string.IsNullOrEmpty( m_AISpawnTag ) ) )
			{
				bool enableSpawning = false;
				Messenger< bool, string >.BroadcastToAllListeners( "SetAISpawningEnabled", ref enableSpawning, ref m_AISpawnTag );
			}

			if ( ( m_DestroySpawnedObjects ) && ( !string.IsNullOrEmpty( m_AISpawnTag ) ) )
			{
				Messenger< string >.BroadcastToAllListeners( "DestroySpawnedObjects", ref m_AISpawnTag );
			}

			// Runs regardless of m_DestroySpawnedObjects.
			if ( ( !string.IsNullOrEmpty( m_DestroySpawnersWithTag ) ) )
			{
				Messenger< string >.BroadcastToAllListeners( "DestroySpawnedObjects", ref m_DestroySpawnersWithTag );
			}
			
			if ( null != m_CameraAnimation )
			{
				CameraAnimParams camAnimParams = new CameraAnimParams();
				// Sends the same message with no clip.
				camAnimParams.animClip = null;
				camAnimParams.relative = false;
				camAnimParams.infinite = true;
				camAnimParams.postAnimDampening = 0;
				
				Messenger< CameraAnimParams >.BroadcastToAllListeners( "PlayCameraAnim", ref camAnimParams);
			}
			
			if ( null != m_EffectInstance )
			{
				BasicEffect.StopEffect( ref m_EffectInstance );
			}
			
			if ( null != m_AudioToPlay )
			{
				m_AudioToPlay.Stop();
			}
			
			if ( null != m_AudioEmitterToPlay )
			{
				m_AudioEmitterToPlay.Stop();
			}
			
			if ( m_MaxTimeToDismiss > 0 )
			{
				// Zero time left, which TutorialTimerUpdate shows as "!".
				float timeLeft = 0f;
				Messenger< string, float >.BroadcastToAllListeners( MsgKeys.MissionTimerUpdate, ref m_SequenceID, ref timeLeft );
			}

			if ( m_PlayerMaxLevel > 0 )
			{
				sm_PlayerMaxLevel = 0;
			}
			
			PlayerNode playerNode = null; 
			Messenger< PlayerNode >.BroadcastToAllListeners( "GetOfflinePlayerNode", ref playerNode);
			if ( null != playerNode )
			{
				if ( ( null != playerNode.m_SpawnedObject ) && ( null != playerNode.m_SpawnedObject.m_ShipInstance ) )
				{
					GameObject playerShipInstance = playerNode.m_SpawnedObject.m_ShipInstance.gameObject;
				
					if ( 0 != m_PlayerRegenMod )
					{
						EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
						float reverseRegen = -m_PlayerRegenMod;
						Messenger< EnergyPool.Type, float >.Broadcast( playerShipInstance , "AddEnergyRegen", ref healthType, ref reverseRegen );
					}

					if ( m_LockPlayerPosition )
					{
						Rigidbody rigidbody = playerShipInstance .GetComponent< Rigidbody >();
						if (null != rigidbody )
						{
							rigidbody.constraints &= ~( RigidbodyConstraints.FreezePositionX | RigidbodyConstraints.FreezePositionY );
						}
					}
						
					if ( m_PlayerAutoLevel > playerNode.Metrics.Level )
					{
						// The count is fixed before the loop starts, so level changes made by the
						// loop do not change how many times it runs.
						for ( int count = m_PlayerAutoLevel - playerNode.Metrics.Level, index = 0; index < count ; ++ index )
						{
							int currentDepositedScrap = 0;
							int totalShipScrap = 0; 
							Messenger<int, int>.Broadcast( playerShipInstance, "GetDepositedScrap", ref currentDepositedScrap, ref totalShipScrap, true );
							int scrapToRemove = totalShipScrap - currentDepositedScrap;
							Messenger<int>.Broadcast(playerShipInstance, MsgKeys.AlterDepositedScrap, ref scrapToRemove, true );
						}
					}						
				}
				else if ( m_PlayerAutoLevel > playerNode.Metrics.Level )
				{
					for ( int count = m_PlayerAutoLevel - playerNode.Metrics.Level, index = 0; index < count ; ++ index )
					{
						NetworkObject.GainLevelForInactivePlayer( playerNode );
					}
				}
			}

			if ( m_LevelUpgradeRestriction >= 0 )
			{
				int removeUpgradeRestriction = -1;
				Messenger< int >.BroadcastToAllListeners( "TutorialUpgradeRestriction", ref removeUpgradeRestriction );
			}
		}
	}

	/// <summary>
	/// Stores the response globally, then shows results at once if the continue message already
	/// arrived. The fanfare key is "act" plus the act number, so act 2 gives "act2" and act 0 gives
	/// "prologue".
	/// </summary>
	public void OnStageCompleteResponse( ref QuavaVoAPIModels.StageCompleteResponse response )
	{
		m_GotStageCompleteResponse = true;
		GlobalSettings.sAdventureRecentComplete = response;
		CheckAdventureResults();

		MissionManager.AdventureComplete();

		string acts = "act" + GlobalSettings.sAdventureAct.ToString();

		if( GlobalSettings.sAdventureAct == 0 )
		{
			acts = "prologue";
		}
		
		FanfareManager.SetPendingFanfare( acts );
	}
	
	public void OnTutorialNextEvent( ref string NextEventName )
	{
		if ( NextEventName == m_SequenceID )
		{
			TurnOn();
		}
	}
	
	public void OnActivationEvent()
	{
		TurnOn();
	}
	
	public void OnDismissEvent()
	{
		TurnOff();
	}
	
	/// <summary>
	/// Skipped while already active, when already done and not retriggerable, or when the tutorial
	/// is inactive. m_AlreadyDone is set before CheckConditions, so a popup whose conditions fail
	/// counts as done; it passes straight to m_NextSequence without SpecialStart.
	/// </summary>
	public void TurnOn()
	{
		if ( ( !m_IsActive ) && ( ( !m_AlreadyDone ) || m_CanBeRetriggered ) && TutorialManager.IsTutorialActive() )
		{
			m_StartTime = Time.time;
			m_IsActive = true;
			m_AlreadyDone = true;
			
			if ( ( !string.IsNullOrEmpty( m_MetricsHook ) ) && ( !m_TutorialManager.HasBeenCompleted() ) )
			{
				MetricsAPI.LogClientEvent( "Tutorial:" + m_TutorialManager.m_TutorialCompletionAchievement.ToString() + ":" + m_MetricsHook );
			}
			
			if ( !CheckConditions() )
			{
				m_IsActive = false;
				if ( null != m_NextSequence && ( m_NextSequence.Length > 0 ) )
				{
					Messenger< string >.BroadcastToAllListeners( "TutorialNextEvent", ref m_NextSequence );
				}
			}
			else
			{
				m_TutorialManager.ActivateSequence( m_SequenceID );
				
				if ( null != m_PanelComponent )
				{
					m_PanelComponent.BringIn();
				}
				
				SpecialStart();

				if ( ( m_MissionText != null ) && ( m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0 ) )
				{
					// Starts the progress text from the current count, for example "0/3".
					m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
				}
			}
		}
	}
	
	/// <summary>
	/// A call before the minimum time only sets the deferred flag. Otherwise it deactivates,
	/// dismisses the panel, reverses SpecialStart, announces the dismissal and broadcasts the next
	/// sequence ID, which that popup's OnTutorialNextEvent turns on.
	/// </summary>
	public void TurnOff()
	{
		if ( m_IsActive )
		{
			if ( ( m_MinTimeBeforeDismiss > 0 ) && ( m_ElapsedTime < m_MinTimeBeforeDismiss ) )
			{
				m_DismissPreTriggered = true;
			}
			else
			{
				m_IsActive = false;
				m_DismissPreTriggered = false;
				
				m_TutorialManager.DeactivateSequence( m_SequenceID );
				
				if ( null != m_PanelComponent )
				{
					m_PanelComponent.Dismiss();
				}
				
				SpecialEnd();
				
				Messenger.BroadcastToAllListeners( "TutorialPrevPopupDismissed" );
				if ( null != m_NextSequence && ( m_NextSequence.Length > 0 ) )
				{
					Messenger< string >.BroadcastToAllListeners( "TutorialNextEvent", ref m_NextSequence );
				}
			}
		}
	}
	
	/// <summary>
	/// Returns false at the first failing requirement, in this order: level, all-alive, any-alive,
	/// required option, forbidden option. Null Conditions pass everything.
	/// </summary>
	protected bool CheckConditions()
	{
		if ( null == m_Conditions )
		{
			return true;
		}
		
		if( m_Conditions.PlayerMustBeBelowLevel > 1 )
		{
			PlayerNode playerNode = null; 
			Messenger< PlayerNode >.BroadcastToAllListeners( "GetOfflinePlayerNode", ref playerNode);
			if ( ( null != playerNode ) && ( playerNode.Metrics.Level >= m_Conditions.PlayerMustBeBelowLevel ) )
			{
				return false;
			}
		}
		
		if ( m_Conditions.AllOfTheseObjectsMustBeAlive.Length > 0 )
		{
			foreach( GameObject gameObject in m_Conditions.AllOfTheseObjectsMustBeAlive )
			{
				if ( ( null == gameObject ) || ( !gameObject.activeInHierarchy ) )
				{
					return false;
				}
			}
		}
		
		if ( m_Conditions.AnyOfTheseObjectsMustBeAlive.Length > 0 )
		{
			bool foundOne = false;
			foreach( GameObject gameObject in m_Conditions.AnyOfTheseObjectsMustBeAlive )
			{
				if ( ( null != gameObject ) && gameObject.activeInHierarchy )
				{
					foundOne = true;
					break;
				}
			}
			
			if ( !foundOne )
			{
				return false;
			}
		}
		
		if ( ( m_Conditions.PlayerMustHaveThisOption > 0 ) && ( !EndGamesAPIUtilities.GetHasOption( m_Conditions.PlayerMustHaveThisOption ) ) )
		{
			return false;
		}
		
		if ( ( m_Conditions.PlayerCannotHaveThisOption > 0 ) && ( EndGamesAPIUtilities.GetHasOption( m_Conditions.PlayerCannotHaveThisOption ) ) )
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// Counts a kill only while active, only when the local player was the instigator or is among
	/// the assists, and only when the destroyed object's PrefabPointer matches a target. The break
	/// makes a kill count once even if several targets match.
	/// </summary>
	protected void OnPlayerDestroyedEvent( ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Destroyed, ref PlayerNode DestroyedPlayerNode, ref string DamageDisplay, ref List< AggroList.DamagerInfo > assists )
	{
		if ( ( !m_IsActive ) || ( null == m_Conditions ) || ( m_Conditions.PlayerHasToKillOneOfThese.Length <= 0 ) )
		{
			return;
		}
		
		bool killerWasPlayer = false;
		
		if ( ( null != InstigatorPlayerNode ) && ( InstigatorPlayerNode.m_IsMe ) )
		{
			killerWasPlayer = true;
		}
		else if ( null != assists )
		{
			foreach ( AggroList.DamagerInfo assist in assists)
			{
				if ( ( null != assist.DamagerPlayer ) && assist.DamagerPlayer.m_IsMe )
				{
					killerWasPlayer = true;
					break;
				}
			}
		}
		
		if ( !killerWasPlayer )
		{
			return;
		}
		
		PrefabPointer prefabPointer = Destroyed.GetComponent< PrefabPointer >();
		if ( null == prefabPointer )
		{
			return;
		}
		
		foreach( PrefabPointer missionRequiredPrefab in m_Conditions.PlayerHasToKillOneOfThese )
		{
			if ( ( null != missionRequiredPrefab ) && missionRequiredPrefab.Is( prefabPointer )  )
			{
				m_PlayerHasKilledXOfTargetPrefab += 1;

				if ( ( m_MissionText != null ) && ( m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0 ) )
				{
					m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
				}

				if ( m_PlayerHasKilledXOfTargetPrefab >= m_Conditions.PlayerHasToKillThisManyOfTheAbove )
				{
					TurnOff();
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Counts any destruction of a target prefab no matter who caused it, and only when
	/// AnythingCanKill is set.
	/// </summary>
	protected void OnDestroyedEvent( ref GameObject Destroyed, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject Projectile )
	{
		if ( ( !m_IsActive ) || ( null == m_Conditions ) || !m_Conditions.AnythingCanKill )
		{
			return;
		}
		
		PrefabPointer prefabPointer = Destroyed.GetComponent< PrefabPointer >();
		if ( null == prefabPointer )
		{
			return;
		}
		
		foreach( PrefabPointer missionRequiredPrefab in m_Conditions.PlayerHasToKillOneOfThese )
		{
			if (  missionRequiredPrefab.Is( prefabPointer )  )
			{
				m_PlayerHasKilledXOfTargetPrefab += 1;

				if ( ( m_MissionText != null ) && ( m_Conditions.PlayerHasToKillThisManyOfTheAbove > 0 ) )
				{
					m_MissionText.Text = m_PlayerHasKilledXOfTargetPrefab.ToString() + "/" + m_Conditions.PlayerHasToKillThisManyOfTheAbove.ToString();
				}

				if ( m_PlayerHasKilledXOfTargetPrefab >= m_Conditions.PlayerHasToKillThisManyOfTheAbove )
				{
					TurnOff();
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Routes DestroyedMissionObject into OnDestroyedEvent with null instigator data, so these
	/// events also count only under AnythingCanKill.
	/// </summary>
	private void OnDestroyedEventDirect( ref GameObject Destroyed )
	{
		GameObject instigator = null;
		PlayerNode instigatorPlayerNode = null;
		GameObject projectile = null;
		OnDestroyedEvent( ref Destroyed, ref instigator, ref instigatorPlayerNode, ref projectile );
	}

	private void OnAdventureCompleteContinue()
	{
		m_GotAdventureCompleteContinue = true;
		CheckAdventureResults();
	}

	/// <summary>
	/// Acts only once both messages have arrived. It restores a zeroed time scale, then shows the
	/// scoreboard with 1.0 reward multipliers if the response succeeded with an XP or IGC reward;
	/// otherwise it loads the main menu.
	/// </summary>
	private void CheckAdventureResults()
	{
		if( m_GotAdventureCompleteContinue && m_GotStageCompleteResponse )
		{
			if( ( Time.timeScale <= Mathf.Epsilon ) && (m_PreviousTimeScale > 0 ) )
			{
				Time.timeScale = m_PreviousTimeScale;
			}
				
			if ( ( GlobalSettings.sAdventureRecentComplete != null ) && GlobalSettings.sAdventureRecentComplete.success && 
				( ( GlobalSettings.sAdventureRecentComplete.XpReward > 0 ) || ( GlobalSettings.sAdventureRecentComplete.IgcReward > 0 ) ) )
			{
				QuavaVoAPIModels.RewardMultipliers rewardMultipliers = new QuavaVoAPIModels.RewardMultipliers();
				rewardMultipliers.IGC = 1.0f;
				rewardMultipliers.XP = 1.0f;
				PanelRewardSelect.RewardMultiplers = rewardMultipliers;
				string useless = string.Empty;
				string soundMatch = string.Empty;
				Messenger< string, string >.BroadcastToAllListeners(MsgKeys.DisplayMatchEndScoreboard, ref useless, ref soundMatch);
			}
			else
			{
				LoadMainMenu();
			}
		}
	}

	/// <summary>
	/// Declares team 0 the winner, ends the match and requests stage completion with the global
	/// adventure settings plus ship and weapon option IDs, using 0 for both when there is no player
	/// node.
	/// </summary>
	public static void SendAdventureComplete()
	{
		int team = 0;
		Messenger< int >.BroadcastToAllListeners( "NotifyWinningTeam", ref team );
		Messenger.BroadcastToAllListeners( "RequestEndMatch" );
		PlayerNode playerNode = null;
		Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref playerNode);
		int shipID = playerNode != null ? playerNode.Metrics.ShipOptionID : 0;
		int weaponID = playerNode != null ? playerNode.Metrics.WeaponOptionID : 0;
		Messenger< int, int, int, int, int, int >.BroadcastToAllListeners( "DrameLor:RequestStageComplete", ref GlobalSettings.sAdventureAct, ref GlobalSettings.sAdventureStage, ref GlobalSettings.sAdventureDifficulty, ref GlobalSettings.sAdventureChallenge, ref shipID, ref weaponID );
		PlayerPrefs.SetInt( "CheckAdventureRewards", 1 );
	}

	public static void LoadMainMenu()
	{
		// When the mobile SDK manager exists, the menu loads from the interstitial's callback;
		// otherwise it loads at once.
		if ( null != MobileSdkManager.Instance )
		{
			MobileSdkManager.Instance.ShowGameplayInterstitial( LoadMainMenuActual );
		}
		else
		{
			LoadMainMenuActual();
		}
	}

	static private void LoadMainMenuActual()
	{
		UserPressedExit.LoadScene( "UI - Main Menu" );
	}
}
