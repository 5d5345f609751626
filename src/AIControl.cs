/*
 * Drives a computer-controlled ship using two coroutines. DecideMoveTo chooses where to go: a live
 * combat target, patrol points, team coordination requests, capture points, safety zones or the
 * spawning originator. It also walks pathfinding waypoints. MoveToDestination turns the chosen
 * point into rotate, thrust and fire-trigger messages broadcast on the same GameObject. The
 * coroutines share state through m_MoveToData and the two STeamCordReq fields. Messenger listeners
 * registered in OnEnable feed in targets, patrols, zones, pause, warp and the DragonLord mode and
 * joystick settings. Awake or PoolAwake must reset state through Init before Start launches the
 * coroutines, and Start disables the component on a connected client unless DragonLord mode is on.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using uLink;

using UnityEngine;
using Debug = UnityEngine.Debug;

public class AIControl : uLink.MonoBehaviour
{
	/// <summary>
	/// When true, IsValidTarget skips both the invulnerability and depot-invulnerability checks, so
	/// shielded targets can be chosen.
	/// </summary>
	public bool m_IgnoreInvuln;
	/// <summary>
	/// Read only by FindNextTarget, when the last primary target is invulnerable in Capture mode;
	/// true skips straight to the target lists.
	/// </summary>
	public bool m_IgnoreCapturePoints;
	/// <summary>
	/// Thrust sent on the previous movement tick; the chase branch reuses it and the sleep branch
	/// zeroes it.
	/// </summary>
	private float m_LastThrust = 0.0f;
	/// <summary>
	/// Rotation sent on the previous tick; CalculateRotationParameters compares against it to stop
	/// a flip between full left and full right.
	/// </summary>
	private float m_LastRotate = 0.0f;
	private bool m_LastAfterburner = false;
	/// <summary>
	/// Time of the last afterburner state change, used for the one-second hold before afterburner
	/// may switch back on.
	/// </summary>
	private float m_LastAfterBurnerTime = 0.0f;
	/// <summary>
	/// Per-slot trigger state last broadcast, sized to the number of Hardpoints.Slot values; only
	/// differences from this array are sent.
	/// </summary>
	private bool[] m_LastFireTriggers = new bool[ Enum.GetValues( typeof( Hardpoints.Slot ) ).Length ];
	/// <summary>
	/// Trigger state from the previous MoveToDestination tick. CheckWeapons will not pull a slot
	/// that was pulled last tick, so a held trigger is released on the next tick and firing
	/// alternates press and release.
	/// </summary>
	private bool[] m_LastFrameFireTriggers = new bool[ Enum.GetValues( typeof( Hardpoints.Slot ) ).Length ];
	/// <summary>
	/// Inner distance band for thrust: inside it thrust scales from 0.1 up to 0.5 and afterburner
	/// is off.
	/// </summary>
	public float m_ThrustDistance = 25f;
	/// <summary>
	/// Middle band: thrust scales from 0.5 to 1.0; a chasing ship reverses when closer than this.
	/// </summary>
	public float m_MedThrustDistance = 50f;
	/// <summary>
	/// Outer band: full thrust but no afterburner; beyond it afterburner may engage.
	/// </summary>
	public float m_FarThrustDistance = 100f;
	/// <summary>
	/// Default reach radius for a waypoint; it is replaced by the node radius whenever a path node
	/// is used.
	/// </summary>
	public float m_PathDistance = 30f;
	/// <summary>
	/// If the destination moves farther than this from m_LastPathLocation, DecideMoveTo requests a
	/// new path.
	/// </summary>
	public float m_FindNewPathDistance = 50f;
	/// <summary>
	/// While chasing a target that is nearly straight ahead, thrust is limited once the target is
	/// closer than this.
	/// </summary>
	public float m_ReverseDistance = 75f;
	/// <summary>
	/// Squared into m_DistActiveTest in Awake only, so runtime changes to this value have no effect
	/// until the next Awake.
	/// </summary>
	public float m_RangeDetect = 250f;
	/// <summary>
	/// Squared into m_DistForgetTest by UpdateRange outside DragonLord mode; a live target is kept
	/// until it moves past this range.
	/// </summary>
	public float m_RangeForget = 450f;
	public float m_RangeForgetDragonLordMode = 250f;
	/// <summary>
	/// Seconds after acquiring a live target before UpdateBestTarget is forced to pick the closest
	/// valid target again.
	/// </summary>
	public float m_DistractionTime = 2f;
	/// <summary>
	/// Health fraction below which the ship retreats to a safety zone; 0 disables fleeing.
	/// </summary>
	public float m_FleePercent = 0.25f;
	/// <summary>
	/// Scrap fraction at or above which the ship heads to a safety zone to deposit; 0 disables
	/// depositing.
	/// </summary>
	public float m_DepositPercent = 0.8f;
	/// <summary>
	/// Maximum number of AI-controlled targets BuildPotentialTargetList gathers before it stops
	/// scanning.
	/// </summary>
	public int m_TargetsToConsider = 3;
	public float m_DeactivationTime = 1f;
	/// <summary>
	/// Weights passed to Projectile.GetTargetDistribution; an enemy whose weight is 0 or less is
	/// rejected by IsValidTarget.
	/// </summary>
	public Projectile.TargetDistribution m_TargetWeights = new Projectile.TargetDistribution();
	/// <summary>
	/// -2 until the GetTeam broadcast in Start answers; IsValidTarget treats -1 as neutral.
	/// </summary>
	private int m_Team = -2;
	/// <summary>
	/// Latches once fleeing starts and stays set until ConsiderTargets sees enough health to stop.
	/// </summary>
	private bool m_Fleeing = false;
	/// <summary>
	/// Latches once depositing starts and is cleared only when the scrap percentage reaches 0.
	/// </summary>
	private bool m_Depositing = false;
	/// <summary>
	/// When true, IsValidTarget skips the GetIsCloaked query, so cloaked objects can be targeted.
	/// </summary>
	public bool m_SeesThroughStealth = false;
	/// <summary>
	/// Set by the SetPlayerNode message. While null, alerts and incoming coordination requests are
	/// ignored, no requests are sent, and level-up metrics are not recorded.
	/// </summary>
	private PlayerNode m_AIPlayerNode = null;
	/// <summary>
	/// Values above 0 make the ship fall back to following its originating object. Any non-zero
	/// value also turns off capture-point targeting.
	/// </summary>
	public float m_DistanceToFollowOriginator = 0.0f;
	/// <summary>
	/// Filled once from the Projectile component's originating object; DecideMoveTo falls back to
	/// it when there is no other target.
	/// </summary>
	private GameObject m_Originator = null;
	/// <summary>
	/// True only on ticks where the originator became the target, so MoveToDestination can cut
	/// thrust near it.
	/// </summary>
	private bool m_FlyingToOriginator = false;
	/// <summary>
	/// Chooses between the SHARP and SMOOTH formulas in CalculateRotationParameters.
	/// </summary>
	public RotateCalculation m_RotateCalculation = RotateCalculation.SHARP;
	/// <summary>
	/// Copied to the navigator's pathBlockingLayers; DirectPath returns true without casting when
	/// this is empty.
	/// </summary>
	public LayerMask m_NavigationCollide;
	/// <summary>
	/// Triggers wanted on the current tick; cleared at the start of each tick and then set by
	/// CheckWeapons.
	/// </summary>
	private bool[] m_FiringTriggers = new bool[ Enum.GetValues( typeof( Hardpoints.Slot ) ).Length ];
	/// <summary>
	/// True while inside a depot whose definition locks loadouts; CheckWeapons fires nothing during
	/// that time.
	/// </summary>
	private bool m_InDepot = false;
	/// <summary>
	/// Enabled state seen in the first Awake, restored by PoolAwake when a pooled instance is
	/// reused.
	/// </summary>
	private bool m_EnabledAtAwake = true;
	/// <summary>
	/// Primary target list; its last entry is tested first as a backup target in FindNextTarget.
	/// </summary>
	private Transform[] m_Targets = null;
	/// <summary>
	/// Used only when the primary list yields no candidates and the backup target is invulnerable.
	/// </summary>
	private Transform[] m_SecondaryTargets = null;
	/// <summary>
	/// Patrol points visited in order starting at m_PatrolIndex; null entries are skipped.
	/// </summary>
	private Transform[] m_Patrols = null;
	/// <summary>
	/// Destinations for fleeing and depositing; the closest non-null entry is chosen.
	/// </summary>
	private Transform[] m_SafetyZones = null;
	/// <summary>
	/// True while no players are connected or after PauseAI; DecideMoveTo and MoveToDestination
	/// idle unless DragonLord mode is on.
	/// </summary>
	private bool m_Paused = false;
	/// <summary>
	/// Advanced when the ship comes within m_PatrolDistance of the current patrol point; it is
	/// never reset except by Init.
	/// </summary>
	private int m_PatrolIndex = 0;
	/// <summary>
	/// Arrival radius for patrol points; 0 means the index never advances and the ship stays on one
	/// point.
	/// </summary>
	private float m_PatrolDistance = 0.0f;
	/// <summary>
	/// Squared detection range; targets must be at or inside it to be acquired, and alerts must be
	/// outside it to be answered.
	/// </summary>
	private float m_DistActiveTest = 0.0f;
	/// <summary>
	/// Squared forget range chosen by UpdateRange; a live target beyond it is dropped.
	/// </summary>
	private float m_DistForgetTest = 0.0f;
	/// <summary>
	/// Enables the path drawing in OnDrawGizmos.
	/// </summary>
	public bool m_DrawDebugPath = false;
	/// <summary>
	/// Path last delivered to OnNewPath; null means no path is being followed or one is being
	/// requested.
	/// </summary>
	private PathRuntime.Path m_CurrentPath = null;
	/// <summary>
	/// Destination used for the last path request; compared against the current destination to
	/// decide when to repath.
	/// </summary>
	private Vector3 m_LastPathLocation;
	/// <summary>
	/// Pruned copy of the path segments; m_PathIndex indexes into this list.
	/// </summary>
	private List<PathRuntime.Connection> m_Connections;
	/// <summary>
	/// Fetched in Awake, created in Start for ships with positive max speed, or created in
	/// OnToggleDragonLordMode; may stay null.
	/// </summary>
	private PathRuntime.Navigator m_Navigator;
	private Transform m_Transform;
	/// <summary>
	/// Filled by the GetGameMode broadcast in Init; stays All if no listener answers.
	/// </summary>
	private GameMode.GameModeEnum m_CurrentGameType = GameMode.GameModeEnum.All;
	/// <summary>
	/// Real time of the last path request, compared with m_SearchFrequency to throttle FindNewPath.
	/// </summary>
	private float m_LastSeekTime = 0.0f;
	/// <summary>
	/// Minimum real seconds between path requests.
	/// </summary>
	private float m_SearchFrequency = 1.5f;
	/// <summary>
	/// Set when a path is requested and cleared by OnNewPath or OnTargetUnreachable; FindNewPath
	/// makes no new request while it is set.
	/// </summary>
	private bool m_WaitingOnPath;
	/// <summary>
	/// Requests from teammates waiting for DecideMoveTo to pick the closest; the initial capacity
	/// of 5 is not a limit.
	/// </summary>
	private Queue<STeamCordReq> m_TeamRequests = new Queue<STeamCordReq>( 5 );
	/// <summary>
	/// Teammates that offered help for this ship's own request; the closest is confirmed in
	/// DecideMoveTo.
	/// </summary>
	private Queue<GameObject> m_TeamResponses = new Queue<GameObject>( 5 );
	/// <summary>
	/// This ship's outgoing request; its reqActive becomes true once a helper is confirmed.
	/// </summary>
	private STeamCordReq m_MySentRequest;
	/// <summary>
	/// A teammate's request this ship agreed to help with; reqActive becomes true when the
	/// requester confirms this ship.
	/// </summary>
	private STeamCordReq m_ChosenRequest;
	/// <summary>
	/// Switches the AI to per-frame ticks and disables most autonomous targeting, fleeing and team
	/// coordination.
	/// </summary>
	private bool m_DragonLordMode = false;
	/// <summary>
	/// While true in DragonLord mode, the distraction timer never forces a closest-target switch.
	/// </summary>
	private bool m_DragonLordCustomTargetting = true;
	/// <summary>
	/// Marker object created on the first SetDragonLordModePosition and reused for later move
	/// orders.
	/// </summary>
	private Transform m_DragonLordTarget = null;
	/// <summary>
	/// Compared directly against a squared distance, so the click must land within about 6.3 units
	/// of a target.
	/// </summary>
	private float m_DragonLordTargetClickRange = 40.0f;
	/// <summary>
	/// Set by JoystickOverridesAI; routes movement through the click-to-move steering branch and
	/// suppresses sleep thrust resets.
	/// </summary>
	private bool m_JoystickOverridingAI = false;

	//Pathfinding
	private const int FIRSTRUN = -1;
	private const int STARTUP = -2;
	/// <summary>
	/// Decided at STARTUP: true when the first connection's To node is directly reachable, so its
	/// From node can be skipped.
	/// </summary>
	private bool m_StartShortcut;
	private int m_PathIndex = STARTUP;

	private Hardpoints m_Hardpoints;
	private MoveToData m_MoveToData = new MoveToData();

	/// <summary>
	/// The body is empty, so the log strings built by callers are discarded.
	/// </summary>
	private void LogAI( string msg ) { }

	private void OnSetPlayerNode( ref PlayerNode PlayerNode )
	{
		m_AIPlayerNode = PlayerNode;
	}

	/// <summary>
	/// Called at the end of OnNewPath so waypoint walking restarts from STARTUP on the fresh
	/// connection list.
	/// </summary>
	private void ResetPathData()
	{
		m_PathIndex = STARTUP;
		m_WaitingOnPath = false;
		m_StartShortcut = false;
	}

	/// <summary>
	/// Caches component references and the squared detection range before Init resets per-life
	/// state. Init sets DragonLord mode off, which is why UpdateRange runs again inside it.
	/// </summary>
	private void Awake()
	{
		m_EnabledAtAwake = enabled;
		m_DistActiveTest = m_RangeDetect * m_RangeDetect;
		UpdateRange();
		m_Navigator = GetComponent<PathRuntime.Navigator>();
		m_Hardpoints = GetComponent<Hardpoints>();
		m_Transform = transform;
		Init();
	}

	/// <summary>
	/// Entry point for reused pooled instances. Unity does not call Start again on a reused
	/// component, so Start is scheduled with Invoke after state is reset and the original enabled
	/// state is restored.
	/// </summary>
	private void PoolAwake()
	{
		Init();

		//fire off awake if needed
		if( enabled != m_EnabledAtAwake )
		{
			enabled = m_EnabledAtAwake;
		}
		if( enabled )
		{
			// A zero-delay Invoke runs Start on a later update; OnDisable's CancelInvoke drops it
			// if the component is disabled first.
			Invoke( "Start", 0.0f );
		}
	}

	/// <summary>
	/// Resets every per-life field so a pooled instance does not keep targets, paths, requests or
	/// triggers from its previous use. The queues are replaced rather than cleared.
	/// </summary>
	private void Init()
	{
		m_Connections = new List<PathRuntime.Connection>();
		for( int fireTriggerIndex = 0; fireTriggerIndex < m_LastFireTriggers.Length; fireTriggerIndex++ )
		{
			m_LastFireTriggers[ fireTriggerIndex ] = false;
		}
		for( int fireTriggerIndex = 0; fireTriggerIndex < m_LastFrameFireTriggers.Length; fireTriggerIndex++ )
		{
			m_LastFrameFireTriggers[ fireTriggerIndex ] = false;
		}
		m_LastThrust = 0.0f;
		m_LastRotate = 0.0f;
		m_LastAfterburner = false;
		m_LastAfterBurnerTime = 0.0f;
		for( int fireTriggerIndex = 0; fireTriggerIndex < m_FiringTriggers.Length; fireTriggerIndex++ )
		{
			m_FiringTriggers[ fireTriggerIndex ] = false;
		}
		m_Fleeing = false;
		m_Depositing = false;
		m_AIPlayerNode = null;
		m_InDepot = false;
		m_Team = -2;
		m_Targets = null;
		m_SecondaryTargets = null;
		m_Patrols = null;
		m_SafetyZones = null;
		m_Paused = false;
		m_PatrolIndex = 0;
		m_PatrolDistance = 0.0f;
		m_CurrentPath = null;
		m_LastPathLocation = Vector3.zero;
		m_LastSeekTime = 0.0f;
		m_SearchFrequency = 1.5f;

		m_DragonLordMode = false;
		m_DragonLordTarget = null;
		UpdateRange();

		m_WaitingOnPath = false;
		m_TeamRequests = new Queue<STeamCordReq>( 5 );
		m_TeamResponses = new Queue<GameObject>( 5 );
		m_MySentRequest = new STeamCordReq();
		m_ChosenRequest = new STeamCordReq();
		m_CurrentGameType = GameMode.GameModeEnum.All;
		// Re-queries the game mode each life, since FindNextTarget and ConsiderTargets branch on
		// Capture and ARAM.
		Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners( "GetGameMode", ref m_CurrentGameType );
	}

	#region MonoBehaviour Methods
	/// <summary>
	/// Also runs through Invoke from PoolAwake.
	/// </summary>
	public void Start()
	{
		// A connected client only drives its own ship in DragonLord mode; any other instance there
		// is treated as a proxy.
		if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected && !m_DragonLordMode )
		{
			enabled = false;
			return; // Our instance is assumed to be a proxy and this AI controller is disabled.
		}

		// A navigator is added only for ships that can move. Its width is half the collider's
		// bounds along x, and shortcuts are off.
		if( null == m_Navigator )
		{
			Thruster thruster = GetComponent<Thruster>();
			if( null != thruster && thruster.m_MaxNormalSpeed > 0.0f )
			{
				m_Navigator = gameObject.AddComponent<PathRuntime.Navigator>();
				m_Navigator.pathBlockingLayers = m_NavigationCollide;
				m_Navigator.width = GetComponent<Collider>().bounds.size.x / 2.0f;
				m_Navigator.takeShortcuts = false; //Shortcuts disabled to help with patrol issues
			}
		}
		// Team is fetched once here; IsValidTarget and the coordination code compare against it.
		Messenger<int>.Broadcast( gameObject, "GetTeam", ref m_Team, true );
		// On a server the AI starts paused when there are no players; PlayersConnected later
		// updates the flag.
		if( uLink.Network.isServerOrCellServer )
		{
			int m_PlayerCount = 0;
			Messenger<int>.BroadcastToAllListeners( "GetPlayerCount", ref m_PlayerCount );
			if( m_PlayerCount < 1 )
			{
				m_Paused = true;
			}
		}

		// Coroutines are started by name so OnToggleDragonLordMode and OnMobileJoystick can stop
		// them with the same strings.
		if( !m_DragonLordMode && !( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected ) || m_DragonLordMode )
		{
			StartCoroutine( "DecideMoveTo" );
			StartCoroutine( "MoveToDestination" );
		}
	}

	/// <summary>
	/// Every listener added here has a matching RemoveListener in OnDisable; keep the two lists in
	/// step when adding messages.
	/// </summary>
	public void OnEnable()
	{
		Messenger<Depot.DepotDefinition, int, int>.AddListener( gameObject, "DepotEntered", OnSetInDepot );
		Messenger<Depot.DepotDefinition, int, int>.AddListener( gameObject, "DepotExited", OnSetOutDepot );
		Messenger<Transform[]>.AddListener( gameObject, "SetTargets", OnSetTargets );
		Messenger<Transform[]>.AddListener( gameObject, "SetSecondaryTargets", OnSetSecondaryTargets );
		Messenger<Transform[]>.AddListener( gameObject, "SetSafetyZones", OnSetSafetyZones );
		Messenger<Transform[], float>.AddListener( gameObject, "SetPatrols", OnSetPatrols );
		Messenger<PlayerNode>.AddListener( gameObject, "SetPlayerNode", OnSetPlayerNode );
		Messenger<int>.AddListener( gameObject, "PlayersConnected", OnPlayersConnected );
		Messenger<bool>.AddListener( gameObject, "GetIsAI", OnGetIsAI );
		Messenger<int>.AddListener( gameObject, "LevelAltered", OnLevelAltered );
		Messenger<Alert>.AddListener( gameObject, MsgKeys.Alert, OnAlert );
		Messenger<STeamCordReq>.AddListener( gameObject, MsgKeys.TeamCoordinateReq, OnTeamCordReq );
		Messenger<int, GameObject>.AddListener( gameObject, MsgKeys.TeamCoordinateRes, OnTeamCordRes );
		Messenger<bool>.AddListener( gameObject, "PauseAI", OnPauseAI );
		Messenger<Vector3, float, bool>.AddListener( gameObject, "Warped", OnWarped );
		Messenger<bool>.AddListener( gameObject, MsgKeys.ToggleDragonLordMode, OnToggleDragonLordMode );
		Messenger<Vector3>.AddListener( gameObject, MsgKeys.SetDragonLordModePosition, OnSetDragonLordModePosition );
		Messenger<GameObject>.AddListener( gameObject, MsgKeys.SetDragonLordModeNewTarget, OnSetDragonLordModeNewTarget );
		Messenger<Ray, float, LayerMask, GameObject>.AddListener( gameObject, MsgKeys.DragonLordModeTestTargetClick, OnDragonLordModeTestTargetClick );
		Messenger<bool>.AddListener( gameObject, "MobileJoystick", OnMobileJoystick );
		Messenger<Transform>.AddListener( gameObject, "GetLiveTarget", OnGetLiveTarget );
		Messenger<bool>.AddListener( gameObject, "ClearTargets", OnClearTargets );
		Messenger<bool>.AddListener( gameObject, "JoystickOverridesAI", OnJoystickOverridesAI );
	}

	/// <summary>
	/// Unregisters every listener from OnEnable. In DragonLord mode it also clears the move target
	/// and tells listeners the click-to-move point was reached, so any marker is cleared.
	/// </summary>
	public void OnDisable()
	{
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener( gameObject, "DepotEntered", OnSetInDepot );
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener( gameObject, "DepotExited", OnSetOutDepot );
		Messenger<Transform[]>.RemoveListener( gameObject, "SetTargets", OnSetTargets );
		Messenger<Transform[]>.RemoveListener( gameObject, "SetSecondaryTargets", OnSetSecondaryTargets );
		Messenger<Transform[]>.RemoveListener( gameObject, "SetSafetyZones", OnSetSafetyZones );
		Messenger<PlayerNode>.RemoveListener( gameObject, "SetPlayerNode", OnSetPlayerNode );
		Messenger<Transform[], float>.RemoveListener( gameObject, "SetPatrols", OnSetPatrols );
		Messenger<int>.RemoveListener( gameObject, "PlayersConnected", OnPlayersConnected );
		Messenger<bool>.RemoveListener( gameObject, "GetIsAI", OnGetIsAI );
		Messenger<int>.RemoveListener( gameObject, "LevelAltered", OnLevelAltered );
		Messenger<Alert>.RemoveListener( gameObject, MsgKeys.Alert, OnAlert );
		Messenger<STeamCordReq>.RemoveListener( gameObject, MsgKeys.TeamCoordinateReq, OnTeamCordReq );
		Messenger<int, GameObject>.RemoveListener( gameObject, MsgKeys.TeamCoordinateRes, OnTeamCordRes );
		Messenger<bool>.RemoveListener( gameObject, "PauseAI", OnPauseAI );
		Messenger<Vector3, float, bool>.RemoveListener( gameObject, "Warped", OnWarped );
		Messenger<bool>.RemoveListener( gameObject, MsgKeys.ToggleDragonLordMode, OnToggleDragonLordMode );
		Messenger<Vector3>.RemoveListener( gameObject, MsgKeys.SetDragonLordModePosition, OnSetDragonLordModePosition );
		Messenger<GameObject>.RemoveListener( gameObject, MsgKeys.SetDragonLordModeNewTarget, OnSetDragonLordModeNewTarget );
		Messenger<Ray, float, LayerMask, GameObject>.RemoveListener( gameObject, MsgKeys.DragonLordModeTestTargetClick, OnDragonLordModeTestTargetClick );
		Messenger<bool>.RemoveListener( gameObject, "MobileJoystick", OnMobileJoystick );
		Messenger<Transform>.RemoveListener( gameObject, "GetLiveTarget", OnGetLiveTarget );
		Messenger<bool>.RemoveListener( gameObject, "ClearTargets", OnClearTargets );
		Messenger<bool>.RemoveListener( gameObject, "JoystickOverridesAI", OnJoystickOverridesAI );

		//Clear Click-To-Move data
		if( m_DragonLordMode )
		{
			m_MoveToData.Target = null;
			Messenger.BroadcastToAllListeners( MsgKeys.UpdateClickToMovePositionArrived );
		}

		// Cancels a Start still pending from PoolAwake along with any other Invoke on this
		// component.
		CancelInvoke();
	}
	#endregion

	private static Vector3 GetPosition( GameObject other )
	{
		return other.transform.position;
	}

	private static Vector3 GetPosition( Transform other )
	{
		return other.position;
	}

	/// <summary>
	/// Returns the transform position; DecideMoveTo uses it as the destination for the current
	/// target.
	/// </summary>
	private Vector3 GetOutsidePosition( Transform other )
	{
		return GetPosition( other );
	}

	private Vector3 MyPosition()
	{
		return m_Transform.position;
	}

	/// <summary>
	/// Picks the squared forget range for the current mode; for example 450 gives 202500, and 250
	/// in DragonLord mode gives 62500.
	/// </summary>
	private void UpdateRange()
	{
		m_DistForgetTest = m_DragonLordMode ? ( m_RangeForgetDragonLordMode * m_RangeForgetDragonLordMode ) : ( m_RangeForget * m_RangeForget );
	}

	private void OnPauseAI( ref bool pause )
	{
		m_Paused = pause;
	}

	/// <summary>
	/// A warp invalidates every target, move point and coordination request so the ship does not
	/// steer back toward pre-warp positions.
	/// </summary>
	private void OnWarped( ref Vector3 warpPosition, ref float warpDistance, ref bool warpIsQueued )
	{
		UpdateLiveTarget( null );
		m_MoveToData.ResetNextPoint();
		m_MoveToData.Target = null;
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate();
	}

	/// <summary>
	/// Switching modes needs a navigator, so one is found or added here. The move data and requests
	/// are then cleared and the coroutines restarted, which also switches their tick rate.
	/// </summary>
	private void OnToggleDragonLordMode( ref bool DragonLordMode )
	{
		m_DragonLordMode = DragonLordMode;

		if( m_Navigator == null )
		{
			//Our navigator might not have been available on awake since Gamesettings is sometimes
			//not done loading at that point
			m_Navigator = gameObject.GetComponent<PathRuntime.Navigator>();
			if( m_Navigator == null )
				m_Navigator = gameObject.AddComponent<PathRuntime.Navigator>();
		}

		m_Navigator.pathBlockingLayers = m_NavigationCollide;
		m_Navigator.takeShortcuts = false;

		// When a sphere collider exists, its radius replaces the navigator width set in Start.
		SphereCollider _hitCollider = gameObject.GetComponent<SphereCollider>();

		if( _hitCollider != null )
		{
			m_Navigator.width = _hitCollider.radius;
		}

		//Clear any click-to-move points/objects that have already been selected
		//(fixes bug where ship moves after re-enabling click-to-move)
		Messenger.BroadcastToAllListeners( MsgKeys.UpdateClickToMovePositionArrived );
		GameObject passObject = ( m_MoveToData.LiveTarget != null ) ? m_MoveToData.LiveTarget.gameObject : null;
		Messenger<GameObject>.BroadcastToAllListeners( MsgKeys.UpdateTargetObject, ref passObject );

		//Clear move-to data
		m_MoveToData.ResetNextPoint();
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate();
		UpdateRange();

		//Start/stop the coroutines when Ship/Target Mode is toggled

		//Clear Click-To-Move data and stop the coroutines
		StopCoroutine( "DecideMoveTo" );
		StopCoroutine( "MoveToDestination" );

		if( m_DragonLordMode )
		{
			//Start the Click-To-Move coroutines
			StartCoroutine( "DecideMoveTo" );
			StartCoroutine( "MoveToDestination" );
		}
	}

	//Trigger whether or not the ship ignores our control and keeps moving forward.  Used for mobile joystick movement only
	private void OnMobileJoystick( ref bool enabled )
	{
		if( m_DragonLordMode )
		{
			StopCoroutine( "DecideMoveTo" );
			StopCoroutine( "MoveToDestination" );

			// Turning the joystick on stops AI movement and drops targets; turning it off restarts
			// both coroutines with new random delays.
			if( enabled )
			{
				UpdateLiveTarget( null );
				m_MoveToData.ResetNextPoint();
				m_ChosenRequest.Invalidate();
				m_MySentRequest.Invalidate();
			}
			else
			{
				StartCoroutine( "DecideMoveTo" );
				StartCoroutine( "MoveToDestination" );
			}
		}
	}

	private void OnGetLiveTarget( ref Transform target )
	{
		target = m_MoveToData.LiveTarget;
	}

	/// <summary>
	/// The live target is kept unless doResetLiveTarget is true; steering targets and requests are
	/// cleared either way.
	/// </summary>
	private void OnClearTargets( ref bool doResetLiveTarget )
	{
		if( doResetLiveTarget )
		{
			UpdateLiveTarget( null );
		}
		m_MoveToData.ResetNextPoint();
		m_MoveToData.Target = null;
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate();
	}

	private void OnJoystickOverridesAI( ref bool doJoystickOverride )
	{
		m_JoystickOverridingAI = doJoystickOverride;
	}

	private void OnTestDragonLordTarget( ref GameObject ClickTarget, ref GameObject NewTarget )
	{
		//Set new target
		NewTarget = GetClosestValidTargetScreenClick( ClickTarget );
	}

	/// <summary>
	/// Each call moves the single marker and makes it both the steering target and the next point,
	/// so the ship heads there immediately.
	/// </summary>
	private void OnSetDragonLordModePosition( ref Vector3 NewPosition )
	{
		if( m_DragonLordTarget == null ) //Create the target if one doesn't exist
		{
			m_DragonLordTarget = new GameObject( "DragonLordModeTarget" ).transform;
		}

		m_DragonLordTarget.position = NewPosition;  //move target to desired position
		m_MoveToData.ResetNextPoint();
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate();
		m_MoveToData.Target = m_DragonLordTarget;   //set the position as the new move position
		m_MoveToData.NextPoint = m_DragonLordTarget.position;   //Update the rotation info for seen-as fix.
	}

	/// <summary>
	/// A null target clears what the ship shoots at. A non-null one always becomes the live target,
	/// and also the steering target only when click-to-move is off and the joystick is not
	/// overriding.
	/// </summary>
	private void OnSetDragonLordModeNewTarget( ref GameObject NewTarget )
	{
		//Clear move data
		m_ChosenRequest.Invalidate();
		m_MySentRequest.Invalidate();

		//Set the new target
		if( null != NewTarget )
		{
			//Only move to Target if Click-To-Move is disabled
			if( !GlobalSettings.GetClickToMove() && !m_JoystickOverridingAI )
			{
				m_MoveToData.Target = NewTarget.transform;  //set target to orient toward (we currently don't have our move position set)
				m_MoveToData.NextPoint = NewTarget.transform.position;  //IF we HAVE our move position (but want to shoot something), continue on to current move position instead of new target.
			}
			UpdateLiveTarget( NewTarget.transform );  //set the current thing to shoot at
		}
		else
		{
			UpdateLiveTarget( null ); //clear what we're shooting at
			m_MoveToData.ResetNextPoint();
		}
	}

	/// <summary>
	/// Find a target at a point in the gameworld based on a user screen click
	/// </summary>
	/// <param name="ClickRay">Ray from camera to world</param>
	/// <param name="CheckRadius">Sphere of space to check for objects within.</param>
	/// <param name="LayerToCheck">The layer to check.</param>
	/// <param name="NewTarget">Gameobject found.</param>
	private void OnDragonLordModeTestTargetClick( ref Ray ClickRay, ref float CheckRadius, ref LayerMask LayerToCheck, ref GameObject NewTarget )
	{
		//Compute click position on z = 0 plane
		float TopLayerPlane = -ClickRay.origin.z / ClickRay.direction.z;
		Vector3 StartClickPos = ClickRay.GetPoint( TopLayerPlane );

		//Overlaps (method 1)
		Collider[] SphereHits = Physics.OverlapSphere( StartClickPos, CheckRadius, LayerToCheck );

		for( int i = 0; i < SphereHits.Length; ++i )
		{
			if( null == SphereHits[ i ] || null == SphereHits[ i ].gameObject || !IsValidTarget( SphereHits[ i ].transform ) )
			{
				continue;
			}

			NewTarget = SphereHits[ i ].gameObject;
			break;
		}

		if( null != NewTarget ) //Found it with method 1, exit the function
		{
			return;
		}

		//RayCasts (method 2)
		float RayCastLength = 500.0f;
		float TempCheckRadius = TopLayerPlane + RayCastLength;
		RaycastHit[] hitResult = Physics.RaycastAll( ClickRay, TempCheckRadius, LayerToCheck );

		for( int hitIndex = 0; hitIndex < hitResult.Length; ++hitIndex )
		{
			if( IsValidTarget( hitResult[ hitIndex ].transform ) )
			{
				NewTarget = hitResult[ hitIndex ].transform.gameObject;
				return;
			}
		}
	}

	/// <summary>
	/// Queues a teammate's request only when this ship can coordinate: it has a player node and a
	/// navigator, did not send the request, is not in DragonLord mode, and has no live outgoing
	/// request of its own. The sender's team must match this ship's team.
	/// </summary>
	private void OnTeamCordReq( ref STeamCordReq req )
	{
		if( m_AIPlayerNode != null && m_Navigator != null && req.sender != gameObject && !m_DragonLordMode && ( !m_MySentRequest.IsValid() || m_MySentRequest.Expired() ) )
		{
			int senderTeam = -1;
			Messenger<int>.Broadcast( req.sender, "GetTeam", ref senderTeam, true );
			if( m_Team == senderTeam )
			{
				m_TeamRequests.Enqueue( req );
			}
		}
	}

	/// <summary>
	/// Handles both sides of the handshake. As a helper, a matching ID confirms m_ChosenRequest and
	/// clears the target so FindNextTarget returns the request location. As a requester, offers for
	/// a not-yet-active request are queued for DecideMoveTo.
	/// </summary>
	private void OnTeamCordRes( ref int id, ref GameObject obj )
	{
		LogAI( "received response from:" + obj.name + "," + id.ToString() );
		if( !m_DragonLordMode )
		{
			if( m_ChosenRequest.IsValid() && id == m_ChosenRequest.reqID )
			{
				LogAI( "Res confirmed:" + id.ToString() );
				m_ChosenRequest.reqActive = true;
				m_MoveToData.Target = null;
			}
			else if( m_MySentRequest.IsValid() && id == m_MySentRequest.reqID && !m_MySentRequest.reqActive )
			{
				m_TeamResponses.Enqueue( obj );
				LogAI( "Queing response:" + id.ToString() );
			}
		}
	}

	/// <summary>
	/// Answers attacks on its own team's shield batteries, shield emitters or base. The victim must
	/// be beyond detection range and within twice the forget range, because the squared range is
	/// multiplied by 4. With defaults that means between 250 and 900 units.
	/// </summary>
	private void OnAlert( ref Alert alert )
	{
		if( null == m_AIPlayerNode || m_DragonLordMode )
		{
			return;
		}
		
		LogAI( "received alert:" + ( alert.teamID == m_Team ).ToString() + "," + alert.typeOfAlert.ToString() );
		if( alert.teamID == m_Team && 
			( alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldBattery 
			|| alert.typeOfAlert == Alert.AlertType.UnderAttack_ShieldEmitter 
			|| alert.typeOfAlert == Alert.AlertType.UnderAttack_Base ) && 
			null != alert.victim &&  alert.victim.activeInHierarchy )
		{
			float dist = ( MyPosition() - GetPosition( alert.victim ) ).sqrMagnitude;
			if( dist > m_DistActiveTest )
			{
				if( dist < m_DistForgetTest * 4 )
				{
					LogAI( "received alert and responding to:" + alert.victim.name );
					UpdateLiveTarget( null );
					m_ChosenRequest.Invalidate();
					m_MySentRequest.Invalidate();
					m_MoveToData.Target = alert.victim.transform;
				}
			}
		}
	}

	private void OnSetSafetyZones( ref Transform[] zones )
	{
		m_SafetyZones = zones;
	}

	/// <summary>
	/// Spends every upgrade point held when the message arrives. Each point either upgrades the
	/// ship package, with chance 1 / (loadouts + 1), or tries loadouts round-robin from a random
	/// start. For example, with 3 loadouts the package chance is 25%.
	/// </summary>
	private void OnLevelAltered( ref int level )
	{
		if( m_DragonLordMode ) //Do not do this in dragon lord mode since AI doesn't repsawn
		{
			return;
		}

		Stats stats = GetComponent<Stats>();
		Hardpoints harpoints = GetComponent<Hardpoints>();
		if( null == harpoints || null == stats )
		{
			return;
		}
		int count = stats.GetUpgradePoints();
		// Pre-decrement runs the loop exactly as many times as the point count read above.
		while( --count >= 0 )
		{
			if( UnityEngine.Random.value < 1.0f / ( harpoints.GetLoadoutCount() + 1 ) ) //less than or equal to one means upgrade the package (balance out for each loadout adding to the chance here)
			{
				harpoints.UpgradeShipUpgradePackage( true );
			}
			else
			{
				int LoadoutIndex = UnityEngine.Random.Range( 0, harpoints.GetLoadoutCount() );

				int StartingIndex = LoadoutIndex;
				bool bUpgradedAnything = false;
				// Walks loadouts from the random start, wrapping to 0, until one upgrade succeeds,
				// points run out, or every index has been tried once.
				do
				{
					if( harpoints.UpgradeLoadout( LoadoutIndex, true ) )
					{
						if( null == m_AIPlayerNode )
						{
							Debug.LogError( "AI Received LevelAltered without Player Node (" + name + ")" );
						}
						else
						{
							// Recorded with Vector3.zero so the metrics show a loadout upgrade for
							// the AI.
							m_AIPlayerNode.Metrics.UpgradeLoadout( LoadoutIndex, Vector3.zero );  // AI should automatically loadout without using coinage
						}
						bUpgradedAnything = true;
						break;
					}
					else
					{
						LoadoutIndex++;
						if( LoadoutIndex == harpoints.GetLoadoutCount() )
						{
							LoadoutIndex = 0;
						}
					}
				}
				while( stats.GetUpgradePoints() > 0 && LoadoutIndex != StartingIndex );

				// If no loadout could be upgraded and points remain, the point goes to the ship
				// package instead.
				if( !bUpgradedAnything && stats.GetUpgradePoints() > 0 )
				{
					if( harpoints.UpgradeShipUpgradePackage( true ) )
					{
						if( null != m_AIPlayerNode )
						{
							m_AIPlayerNode.Metrics.UpgradeLoadout( (int)Hardpoints.ShipSlot.SHIP_ENHANCEMENT, Vector3.zero );  // AI should automatically loadout without using coinage
						}
					}
				}
			}
		}
	}

	private void OnSetTargets( ref Transform[] Targets )
	{
		m_Targets = Targets;
	}

	private void OnSetSecondaryTargets( ref Transform[] Targets )
	{
		m_SecondaryTargets = Targets;
	}

	/// <summary>
	/// A Distance of 0 disables patrol advancement; see m_PatrolDistance.
	/// </summary>
	private void OnSetPatrols( ref Transform[] Patrols, ref float Distance )
	{
		m_Patrols = Patrols;
		m_PatrolDistance = Distance;
	}

	private void OnPlayersConnected( ref int Players )
	{
		m_Paused = Players < 1;
	}

	/// <summary>
	/// Priority order is: an active request being helped, then this ship's own active request, then
	/// the primary targets, then capture points. The last primary target acts as a backup. If it is
	/// vulnerable it is the only candidate. If it is invulnerable, capture points in Capture mode
	/// are tried, then non-AI targets, then AI targets.
	/// </summary>
	protected virtual Transform FindNextTarget()
	{
		if( m_ChosenRequest.reqActive )
		{
			if( m_ChosenRequest.IsValid() )
			{
				LogAI( "targeting req:" + m_ChosenRequest.reqID.ToString() );
				return m_ChosenRequest.location;
			}
			else
			{
				m_ChosenRequest.Invalidate();
			}
		}
		else if( m_MySentRequest.reqActive )
		{
			if( m_MySentRequest.IsValid() )
			{
				LogAI( "targeting res:" + m_MySentRequest.reqID.ToString() );
				return m_MySentRequest.location;
			}
			else
			{
				m_MySentRequest.Invalidate();
			}
		}

		if( null != m_Targets && m_Targets.Length > 0 )
		{
			List<Transform> validList = new List<Transform>( m_TargetsToConsider );
			// If this last entry is null, isInvul stays false and the null entry becomes the only
			// candidate.
			Transform spareBackupTarget = m_Targets[ m_Targets.Length - 1 ];
			bool isInvul = false;
			if( null != spareBackupTarget )
			{
				EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
				Messenger<EnergyPool.Type, bool>.Broadcast( spareBackupTarget.gameObject, MsgKeys.GetInvulnerable, ref healthType, ref isInvul, true );
			}

			if( isInvul )
			{
				if( m_CurrentGameType == GameMode.GameModeEnum.Capture )
				{
					if( m_DistanceToFollowOriginator == 0 )
					{
						if( !m_IgnoreCapturePoints )
						{
							Transform CPTarget = GetCPTarget();
							if( CPTarget != null )
							{
								return CPTarget;
							}
						}
					}
				}

				// A returned non-null transform is a vulnerable non-AI target and wins outright;
				// otherwise validList holds AI-controlled candidates.
				Transform resultTarget = BuildPotentialTargetList( m_Targets, validList, m_TargetsToConsider );
				if( null != resultTarget )
				{
					return resultTarget;
				}
				else if( validList.Count == 0 && m_SecondaryTargets != null && m_SecondaryTargets.Length > 0 )
				{
					resultTarget = BuildPotentialTargetList( m_SecondaryTargets, validList, m_TargetsToConsider );
					if( null != resultTarget )
					{
						return resultTarget;
					}
				}
			}
			else
			{
				validList.Add( spareBackupTarget );
			}

			if( validList.Count > 0 )
			{
				// A random candidate spreads ships across targets rather than stacking them on
				// one.
				Transform targetTransform = validList[ UnityEngine.Random.Range( 0, validList.Count ) ];
				if( null != m_AIPlayerNode )
				{
                    // Random.value above 0.55 gives about a 45% chance of asking teammates to join
                    // the attack.
                    if (UnityEngine.Random.value > 0.55f)
                    {
                        SendRequest(STeamCordReq.ECordType.ATTACK, targetTransform);
                    }
                }
				return targetTransform;
			}
		}
		else if( m_CurrentGameType == GameMode.GameModeEnum.Capture )
		{
			if( m_DistanceToFollowOriginator == 0 )
			{
				return GetCPTarget();
			}
		}

		return null;
	}

	/// <summary>
	/// Wraps the capture point search and, with a player node, sometimes broadcasts an attack
	/// request for the chosen point with the same 45% chance.
	/// </summary>
	private Transform GetCPTarget()
	{
		CapturePoint[] capturePoints = GetCapturePoints();
		if( null != capturePoints )
		{
			Transform CPTarget = GetClosestCPTarget( capturePoints );
			if( null != CPTarget && null != m_AIPlayerNode )
			{
                if (UnityEngine.Random.value > 0.55f)
                {
                    SendRequest(STeamCordReq.ECordType.ATTACK, CPTarget);
                }
			}
			return CPTarget;
		}

		return null;
	}

	private CapturePoint[] GetCapturePoints()
	{
		CapturePoint[] capturePoints = null;
		// Listeners fill the array through the ref parameter; it stays null when nobody answers.
		Messenger<CapturePoint[]>.BroadcastToAllListeners( "GetCapturePoints", ref capturePoints );
		return capturePoints;
	}

	/// <summary>
	/// Picks the closest capture point not owned by this ship's team. If that point has a turret
	/// spawner, the closest spawned turret is returned instead. When every point is owned or null,
	/// a random entry is returned, which may be owned by this team or be null.
	/// </summary>
	private Transform GetClosestCPTarget( CapturePoint[] capturePoints )
	{
		if( null == capturePoints || capturePoints.Length == 0 )
		{
			return null;
		}

		// Go to the closest one not owned by our team
		CapturePoint closestCapturePoint = null;
		Transform closestCapturePointTransform = null;
		float closestDistSoFar = float.MaxValue;
		foreach( CapturePoint capturePoint in capturePoints )
		{
			if( null == capturePoint )
			{
				continue;
			}

			if( m_Team == capturePoint.m_OwningTeam )
			{
				continue;
			}

			Transform cpTransform = capturePoint.transform;
			float distSqrd = ( GetPosition( cpTransform ) - MyPosition() ).sqrMagnitude;
			if( distSqrd < closestDistSoFar )
			{
				closestCapturePoint = capturePoint;
				closestCapturePointTransform = cpTransform;
				closestDistSoFar = distSqrd;
			}
		}

		// If the closest is an enemy CP with a turret spawner, go for the closest of its turrets instead
		if( null != closestCapturePoint && null != closestCapturePoint.m_Spawner )
		{
			if( m_Team != closestCapturePoint.m_OwningTeam )
			{
				Transform[] turrets = closestCapturePoint.m_Spawner.GetSpawnedTurrets();
				if( null != turrets )
				{
					closestDistSoFar = float.MaxValue;
					for( int TurretIndex = 0; TurretIndex < turrets.Length; TurretIndex++ )
					{
						if( null == turrets[ TurretIndex ] )
						{
							continue;
						}

						float distSqrd = ( GetPosition( turrets[ TurretIndex ] ) - MyPosition() ).sqrMagnitude;
						if( distSqrd < closestDistSoFar )
						{
							closestCapturePointTransform = turrets[ TurretIndex ];
							closestDistSoFar = distSqrd;
						}
					}
				}
			}
		}

		if( null == closestCapturePoint )  //Fallback so that the AI has something to do...
		{
			closestCapturePoint = capturePoints[ UnityEngine.Random.Range( 0, capturePoints.Length ) ];
			if( null != closestCapturePoint )
			{
				closestCapturePointTransform = closestCapturePoint.transform;
			}
		}

		return closestCapturePointTransform;
	}

	/// <summary>
	/// Returns the first target that passes both invulnerability checks and is not AI-controlled,
	/// so players take priority over AI ships. AI targets are appended to potentialTargets until it
	/// reaches considerTargets. A considerTargets of 0 or less never matches the count, so every AI
	/// target is collected.
	/// </summary>
	private Transform BuildPotentialTargetList( Transform[] Targets, List<Transform> potentialTargets, int considerTargets )
	{
		for( int targetIndex = 0; targetIndex < Targets.Length; targetIndex++ )
		{
			if( null == Targets[ targetIndex ] )
			{
				continue;
			}

			bool isInvul = false;
			EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
			Messenger<EnergyPool.Type, bool>.Broadcast( Targets[ targetIndex ].gameObject, MsgKeys.GetInvulnerable, ref healthType, ref isInvul, true );
			if( !isInvul )
			{
				EnergyPool.Type healthTypeDepot = EnergyPool.Type.HEALTH;
				Messenger<bool, EnergyPool.Type>.Broadcast( Targets[ targetIndex ].gameObject, MsgKeys.GetDepotInvulnerable, ref isInvul, ref healthTypeDepot, true );

				if( !isInvul )
				{
					bool isAI = false;
					Messenger<bool>.Broadcast( Targets[ targetIndex ].gameObject, "GetIsAI", ref isAI, true );
					if( !isAI )
					{
						return Targets[ targetIndex ];
					}
					else
					{
						potentialTargets.Add( Targets[ targetIndex ] );
						if( potentialTargets.Count == considerTargets )
						{
							break;
						}
					}
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Starts a new request with a fresh ID and broadcasts it. The sender ignores its own broadcast
	/// in OnTeamCordReq. The ship also gives up any request it was helping with and drops queued
	/// requests and responses, because it now acts as requester.
	/// </summary>
	private void SendRequest( STeamCordReq.ECordType type, Transform finalTarget )
	{
		m_MySentRequest = new STeamCordReq( type, finalTarget, gameObject );
		LogAI( "sending request:" + m_MySentRequest.reqID.ToString() );
		Messenger<STeamCordReq>.BroadcastToAllListeners( MsgKeys.TeamCoordinateReq, ref m_MySentRequest );
		m_ChosenRequest.Invalidate();
		m_TeamResponses.Clear();
		m_TeamRequests.Clear();
	}

	/// <summary>
	/// Returns the first non-null patrol at or after m_PatrolIndex. Once the index passes the end
	/// it returns null, so a patrol route is run once and does not loop.
	/// </summary>
	private Transform FindNextPatrol()
	{
		if( null != m_Patrols )
		{
			for( int PatrolIndex = m_PatrolIndex; PatrolIndex < m_Patrols.Length; PatrolIndex++ )
			{
				if( null != m_Patrols[ PatrolIndex ] )
				{
					return m_Patrols[ PatrolIndex ];
				}
			}
		}

		return null;
	}

	/// <summary>
	/// Asks this object for its nearby-enemies dictionary and uses only the keys. It returns the
	/// closest one within detection range that passes IsValidTarget. The costly validity check runs
	/// only for colliders closer than the best found so far.
	/// </summary>
	private Transform GetClosestValidTarget()
	{		
		float closestDistSoFar = float.MaxValue;
		Transform closestTargetTransform = null;

		Dictionary<Collider, int> nearbyTargets = null;
		Messenger<Dictionary<Collider, int>>.Broadcast( this.gameObject, "GetNearEnemies", ref nearbyTargets, true );

		if( null == nearbyTargets || nearbyTargets.Count == 0 )
		{
			return null;
		}

		foreach( KeyValuePair<Collider, int> targetKVP in nearbyTargets )
		{
			Collider target = targetKVP.Key;

			if( null == target )
			{
				continue;
			}

			Transform targetTransform = target.transform;
			float distSqrd = ( GetPosition( targetTransform ) - MyPosition() ).sqrMagnitude;
			if( distSqrd < closestDistSoFar )
			{
				if( distSqrd <= m_DistActiveTest )
				{
					if( IsValidTarget( targetTransform ) )
					{
						closestDistSoFar = distSqrd;
						closestTargetTransform = targetTransform;
					}
				}
			}
		}
		return closestTargetTransform;
	}

	/// <summary>
	/// Same scan as GetClosestValidTarget, but measured from ClickTarget, asking ClickTarget for
	/// its nearby enemies, and bounded by m_DragonLordTargetClickRange.
	/// </summary>
	private GameObject GetClosestValidTargetScreenClick( GameObject ClickTarget )
	{
		float closestDistSoFar = float.MaxValue;
		GameObject closestTarget = null;

		Dictionary<Collider, int> nearbyTargets = null;
		Messenger<Dictionary<Collider, int>>.Broadcast( ClickTarget, "GetNearEnemies", ref nearbyTargets, true );

		if( null == nearbyTargets )
		{
			return null;
		}

		foreach( KeyValuePair<Collider, int> targetKVP in nearbyTargets )
		{
			Collider target = targetKVP.Key;

			if( null == target )
			{
				continue;
			}

			Transform targetTransform = target.transform;
			float distSqrd = ( GetPosition( targetTransform ) - GetPosition( ClickTarget ) ).sqrMagnitude;
			if( distSqrd < closestDistSoFar )
			{
				if( distSqrd <= m_DragonLordTargetClickRange )
				{
					if( IsValidTarget( targetTransform ) )
					{
						closestDistSoFar = distSqrd;
						closestTarget = targetTransform.gameObject;
					}
				}
			}
		}
		return closestTarget;
	}

	/// <summary>
	/// An object is valid when it is active, not on this team, and not cloaked unless stealth is
	/// seen through. It must also have an EnergyPool and not be invulnerable, unless m_IgnoreInvuln
	/// is set. Enemies also need a positive target weight, and neutral AI ships are excluded.
	/// </summary>
	private bool IsValidTarget( Transform TestTransform )
	{
		GameObject testObject = TestTransform.gameObject;
		bool IsValid = false;

		if( testObject.activeInHierarchy )
		{
			//evaluate if it's valid
			int Team = -1;
			// Objects without a GetTeam listener keep -1 and are therefore treated as neutral.
			Messenger<int>.Broadcast( testObject, "GetTeam", ref Team, true );
			if( Team != m_Team && Team != -1 ) //non-friendly
			{
				float weight = Projectile.GetTargetDistribution( m_TargetWeights, testObject );
				if( weight <= 0 )
				{
					return false;
				}

				if( m_SeesThroughStealth )
				{
					IsValid = true;
				}
				else
				{
					bool isCloaked = false;
					Messenger<bool>.Broadcast( testObject, "GetIsCloaked", ref isCloaked, true );
					if( !isCloaked )
					{
						IsValid = true;
					}
				}
			}
			else if( Team == -1 ) //neutral
			{
				//Ignore neutral AI ships
				bool isNeutralAI = false;
				Messenger<bool>.Broadcast( testObject, "GetIsAI", ref isNeutralAI, true );
				if( isNeutralAI )
				{
					return false;
				}

				if( m_SeesThroughStealth )
				{
					IsValid = true;
				}
				else
				{
					bool isCloaked = false;
					Messenger<bool>.Broadcast( testObject, "GetIsCloaked", ref isCloaked, true );
					if( !isCloaked )
					{
						IsValid = true;
					}
				}
			}

			if( IsValid )
			{
				//evaluate if it's an invulnerable target
				EnergyPool pool = testObject.GetComponent<EnergyPool>();
				if( null == pool )
				{
					return false;
				}
				else
				{
					if( !m_IgnoreInvuln )
					{
						bool invul = false;
						EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
						Messenger<EnergyPool.Type, bool>.Broadcast( testObject, MsgKeys.GetInvulnerable, ref healthType, ref invul, true );
						if( invul )
						{
							return false;
						}

						EnergyPool.Type healthTypeDepot = EnergyPool.Type.HEALTH;
						Messenger<bool, EnergyPool.Type>.Broadcast( testObject, MsgKeys.GetDepotInvulnerable, ref invul, ref healthTypeDepot, true );
						if( invul )
						{
							return false;
						}
					}
				}
			}
		}

		return IsValid;
	}

	/// <summary>
	/// Keeps the current live target while it is inside the forget range and still valid.
	/// Otherwise, or when forced, it takes the closest valid target inside the smaller detection
	/// range. The gap between acquire and forget distances stops the target flickering at the edge.
	/// </summary>
	private void UpdateBestTarget( bool ForceClosest )
	{
		if( null != m_MoveToData.LiveTarget && !ForceClosest )
		{
			Vector3 targetPos = GetPosition( m_MoveToData.LiveTarget );
			float dist = ( MyPosition() - targetPos ).sqrMagnitude;
			if( dist <= m_DistForgetTest )
			{
				if( IsValidTarget( m_MoveToData.LiveTarget ) )
				{
					return;
				}
			}
		}
		// This runs even when the same target is reselected, and SetNewLiveTarget then restarts
		// the distraction timer.
		UpdateLiveTarget( GetClosestValidTarget() );
	}

    public void OnDestroy()
    {
        // The tutorial notification is sent only when offline, meaning neither a server nor a
        // connected client.
        if( uLink.Network.isServerOrCellServer || ( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected ) )
        {

        }
        else
        {
            Messenger.BroadcastToAllListeners( "TutorialAIDestroyed" );
        }
    }

	/// <summary>
	/// OnNewPath is called once if the path was created in Start, or aysnchronously by PathFinder as it finishes the path request.
	/// Set path as new path.
	/// Copy Connections List as new list.
	/// If a valid path exists, perform shortcut reductions
	///
	/// Reasons to set a shortcut terminus to a node's position even if the node if farther ahead in list:
	///  Position is in required segment when considered alone (node's radius doesn't contain Position but line from previous node ends in radius of Position)
	///
	/// </summary>
	private void OnNewPath( PathRuntime.Path path )
	{
		m_CurrentPath = path;
		m_Connections.Clear();
		foreach( PathRuntime.Connection con in path.Segments )
		{
			m_Connections.Add( con );
		}

		if( null != m_CurrentPath && m_Connections.Count > 0 )
		{
			Vector3 TailConsidered = m_CurrentPath.EndPosition;

			// The loop stops at index 1 so the first segment is never dropped here; the head check
			// below handles it.
			for( var i = m_Connections.Count - 1; i > 0; --i )
			{
				//direct path from tail to next segment's from or before that position was contained within original 'to' node's radius
				bool DirectPathResult = m_Navigator.DirectPath( TailConsidered, m_Connections[ i ].From.Position );
				
				if( m_Connections[ i ].To.Contains( TailConsidered ) || DirectPathResult )
				{   //segment is redundant, remove it from the list
					m_Connections.RemoveAt( i );
				}
				else
				{	//segment is required, keep it as last leg of journey
					TailConsidered = m_Connections[ i ].To.Position;
				}
			}

			//consider path as a whole for shortcut to cut head off
			Vector3 StartPosition = m_CurrentPath.StartPosition;
			bool IndirectPathResult = m_Navigator.DirectPath( TailConsidered, StartPosition );
			// Requiring Count above 1 keeps at least one segment in the list.
			if( m_Connections.Count > 1 && ( m_Connections[ 0 ].From.Contains( StartPosition ) || IndirectPathResult ) )
			{
				//head is redundant when considered alone
				m_Connections.RemoveAt( 0 );
			}
		}
		ResetPathData();
	}

	/// <summary>
	/// Treated the same as an unreachable target.
	/// </summary>
	private void OnPathUnavailable()
	{
		Vector3 t = MyPosition();
		LogAI( t.x.ToString() + "," + t.y.ToString() + ",:Pathfinding unavailable." );
		OnTargetUnreachable();
	}

	/// <summary>
	/// Clearing m_WaitingOnPath lets FindNewPath try again once its throttle allows. Zeroing
	/// m_LastPathLocation means the next repath distance test is measured from the origin.
	/// </summary>
	private void OnTargetUnreachable()
	{
		Vector3 t = MyPosition();
		LogAI( ( t.x ).ToString() + "," + ( t.y ).ToString() + ",:Could not pathfind to target:" + m_LastPathLocation.ToString() );
		m_CurrentPath = null;
		m_WaitingOnPath = false;
		m_LastPathLocation = Vector3.zero;
	}

	/// <summary>
	/// Decision loop. The random start delay keeps many AIs from deciding on the same frame. Each
	/// pass refreshes the live target, picks a steering target when needed, lets ConsiderTargets
	/// override it, then sets NextPoint directly or from the current path.
	/// </summary>
	private IEnumerator DecideMoveTo()
	{
		float initialDelay = UnityEngine.Random.Range( 0.0f, 0.35f );
		yield return new WaitForSeconds( initialDelay );

		while( true )
		{
			bool ForceClosestTarget = false;
			// Outside DragonLord custom targeting, a live target held longer than
			// m_DistractionTime is re-evaluated against the closest valid target.
			if( ( !m_DragonLordMode || !m_DragonLordCustomTargetting ) && Time.time - m_MoveToData.TargetAquiredTime > m_DistractionTime )
			{
				ForceClosestTarget = true;
			}
			UpdateBestTarget( ForceClosestTarget );

			bool Patrolling = false;
			// The steering target is replaced only when there is no live target, or in DragonLord
			// mode when the ship is heading to its marker.
			if( null == m_MoveToData.LiveTarget
				|| ( m_DragonLordMode && m_MoveToData.Target == m_DragonLordTarget ) )   //Only replace move-point if we don't have a move-point or our move-point is our dragonlord target.
			{
				Transform NextLocation = FindNextPatrol();
				if( null == NextLocation )
				{
					//Team Request processing
					if( m_TeamRequests.Count > 0 && !m_ChosenRequest.IsValid() && ( !m_MySentRequest.IsValid() || m_MySentRequest.Expired() ) )
					{
						float closestDist = float.MaxValue;
						STeamCordReq bestRequest = new STeamCordReq();

						foreach( STeamCordReq req in m_TeamRequests )
						{
							if( req.IsValid() && !req.Expired() )
							{
								float dist = ( MyPosition() - GetPosition( req.location ) ).sqrMagnitude;
								if( dist < closestDist )
								{
									closestDist = dist;
									bestRequest = req;
								}
							}
						}
						m_TeamRequests.Clear();
						// closestDist stays at MaxValue only when no queued request was valid and
						// unexpired.
						if( closestDist != float.MaxValue )
						{
							m_ChosenRequest = bestRequest;
							LogAI( "responding to:" + bestRequest.sender.name + "," + bestRequest.reqID.ToString() );
							GameObject sender = gameObject;
							Messenger<int, GameObject>.Broadcast( bestRequest.sender, MsgKeys.TeamCoordinateRes, ref bestRequest.reqID, ref sender, true );
						}
						bestRequest = new STeamCordReq();
					}

					// Expiry counts from the request's creation, so whenever this branch runs it
					// also ends a confirmed request two seconds after the requester created it.
					if( m_ChosenRequest.IsValid() && m_ChosenRequest.Expired() )
					{
						LogAI( "no response from:" + m_ChosenRequest.sender.name + "," + m_ChosenRequest.reqID.ToString() );
						m_ChosenRequest.Invalidate();
					}
					//Team Request processing
					if( m_MySentRequest.IsValid() && !m_MySentRequest.Expired() && m_TeamResponses.Count > 0 )
					{
						m_MySentRequest.reqActive = true;
						m_MoveToData.Target = null;
						GameObject closestHelper = null;
						float closestDist = float.MaxValue;
						foreach( GameObject helper in m_TeamResponses )
						{
							if( null == helper )
							{
								continue;
							}
							float dist = ( MyPosition() - GetPosition( helper ) ).sqrMagnitude;
							if( dist < closestDist )
							{
								closestHelper = helper;
								closestDist = dist;
							}
						}
						m_TeamResponses.Clear();
						if( null != closestHelper )
						{
							LogAI( "Responding to closest helper(" + closestHelper.name + "):" + m_MySentRequest.reqID.ToString() );
							GameObject sender = gameObject;
							Messenger<int, GameObject>.Broadcast( closestHelper, MsgKeys.TeamCoordinateRes, ref m_MySentRequest.reqID, ref sender, true );
						}
						closestHelper = null;
					}
					
					// A friendly target, or one whose team stays at the -2 default because nothing
					// answered, counts as a place to reach. It is cleared on arrival so a new
					// target is chosen next pass.
					if( null == m_MoveToData.Target ) 
					{
						m_MoveToData.Target = FindNextTarget();
					}
					else
					{
						int OtherTeam = -2;
						Messenger<int>.Broadcast( m_MoveToData.Target.gameObject, "GetTeam", ref OtherTeam, true );
						if( OtherTeam == m_Team || OtherTeam == -2 )
						{
							// Arrival is tested in the XY plane only. For example, ReachDist 75
							// compares against 5625.
							Vector3 distVector = MyPosition() - GetPosition( m_MoveToData.Target );
							distVector.z = 0.0f;
							float dist = distVector.sqrMagnitude;
							float ReachDist = 75.0f;
							// The DragonLord marker needs a 5-unit arrival. When click-to-move is
							// off and there is something to shoot, it needs only 50 units.
							if( m_DragonLordMode && m_MoveToData.Target == m_DragonLordTarget )
							{
								if( GlobalSettings.GetClickToMove() || m_JoystickOverridingAI )
								{
									ReachDist = 5.0f;
								}
								else ReachDist = ( null != m_MoveToData.LiveTarget ) ? 50.0f : 5.0f; // keep moving until you get within X units of target, unless if you have a target to shoot at, in which case whatever.
							}
							if( dist < ReachDist * ReachDist ) //Include modification for moving on to kill attempt
							{
								LogAI( "reached friendly target, clearing" );
								// Reaching the location of a request being helped ends that
								// request.
								if( m_ChosenRequest.IsValid() && m_ChosenRequest.location == m_MoveToData.Target )
								{
									m_ChosenRequest.Invalidate();
								}
								m_MoveToData.Target = null;

								//Clears generic cursor and such when we've arrived.
								if( m_DragonLordMode )
								{
									Messenger.BroadcastToAllListeners( MsgKeys.UpdateClickToMovePositionArrived );
								}
							}
						}
					}
				}
				else
				{
					m_MoveToData.Target = NextLocation;
					Patrolling = true;
				}
			}

			// May replace the steering target with the live target, or with a safety zone when
			// fleeing or depositing.
			ConsiderTargets();
			// Steering goes straight to the target unless the path code below sets NavUseTarget
			// false and a waypoint.
			m_MoveToData.ResetNextPoint();

			// The originator is looked up only while none is stored, so the component query
			// repeats only until one is found.
			if( m_DistanceToFollowOriginator > 0.0f && null == m_Originator )
			{
				Projectile myProjectile = GetComponent<Projectile>();
				if( null != myProjectile )
				{
					m_Originator = myProjectile.GetOriginatingGameObject();
				}
			}

			m_FlyingToOriginator = false;
			if( null == m_MoveToData.Target && null != m_Originator )
			{
				m_MoveToData.Target = m_Originator.transform;
				m_FlyingToOriginator = true;
			}

			// Sleep if paused or without a target
			if( (m_Paused && !m_DragonLordMode) || null == m_MoveToData.Target )
			{
				if( !m_JoystickOverridingAI && ( !m_DragonLordMode || !GlobalSettings.GetMobileJoystick() ) )
				{
					m_LastThrust = 0.0f;
					m_LastAfterburner = false;
					m_LastAfterBurnerTime = Time.time;
					Messenger<float, bool>.Broadcast( gameObject, "SetThrust", ref m_LastThrust, ref m_LastAfterburner, true );

					m_LastRotate = 0.0f;
					if( !InputHandler.swivelMode )
					{
						Messenger<float>.Broadcast( gameObject, "SetRotate", ref m_LastRotate, true );
					}
				}
					
				if( m_DragonLordMode )
				{
					yield return null;
				}
				else
				{
					yield return new WaitForSeconds( 1.0f );
				}
			}
			else
			{
				Vector3 destLocation = GetOutsidePosition( m_MoveToData.Target );
				Vector3 ToLocation = ( destLocation - MyPosition() );
				// Reaching the patrol point bumps the index, so FindNextPatrol returns the
				// following point on the next pass.
				if( Patrolling )
				{
					float DistanceToLocation = ToLocation.magnitude;
					if( m_PatrolDistance > 0.0f && DistanceToLocation < m_PatrolDistance )
					{
						m_PatrolIndex++;
					}
				}

				if( null != m_Navigator )
				{
					// Outside DragonLord mode, a blocked straight line switches to pathfinding. In
					// DragonLord mode, or with a clear line, the ship flies straight.
					if( !m_DragonLordMode && !m_Navigator.DirectPath( MyPosition(), destLocation ) )
					{
						// A new path is requested when there is none, or when the destination
						// moved beyond m_FindNewPathDistance. For example, a last request at
						// (30,0) and a destination at (100,0) is 70 > 50, so it repaths.
						if( m_CurrentPath == null || ( destLocation - m_LastPathLocation ).magnitude > m_FindNewPathDistance )
						{
							FindNewPath( destLocation );
						}
						else if( null != m_CurrentPath )
						{
							// Tells MoveToData.GetPosition to return the waypoint in NextPoint
							// instead of the target position.
							m_MoveToData.NavUseTarget = false;
							float waypointReach = m_PathDistance;
							{

								if( m_Connections.Count > 0 )
								{
									// STARTUP runs once per path: it decides whether the first
									// segment's From node can be skipped, then moves to FIRSTRUN.
									if( m_PathIndex == STARTUP )
									{
										m_StartShortcut = m_Navigator.DirectPath( MyPosition(), m_Connections[ 0 ].To.Position );
										m_PathIndex++;
									}
									if( m_PathIndex == FIRSTRUN )
									{ // let navigator decide for us
										if( m_StartShortcut )
										{
											m_MoveToData.NextPoint = m_Connections[ 0 ].To.Position;
											waypointReach = m_Connections[ 0 ].To.Radius;
										}
										else
										{
											m_MoveToData.NextPoint = m_Connections[ 0 ].From.Position;
											waypointReach = m_Connections[ 0 ].From.Radius;
										}
									}
									else if( m_PathIndex < m_Connections.Count )
									{
										m_MoveToData.NextPoint = m_Connections[ m_PathIndex ].To.Position;
										waypointReach = m_Connections[ m_PathIndex ].To.Radius;
									}
									else
									{
										m_MoveToData.NextPoint = m_CurrentPath.EndPosition;
										if( null != m_CurrentPath.EndNode )
										{
											waypointReach = m_CurrentPath.EndNode.Radius;
										}
									}
								}
								else
								{
									m_MoveToData.NextPoint = m_CurrentPath.EndPosition;
									if( null != m_CurrentPath.EndNode )
									{
										waypointReach = m_CurrentPath.EndNode.Radius;
									}
								}
							}
							// Getting inside the waypoint radius advances the index. Passing the
							// last connection records the current position as the path location
							// used by the repath distance test above.
							if( ( MyPosition() - m_MoveToData.NextPoint ).magnitude < waypointReach )
							{
								m_PathIndex++;
								if( m_PathIndex > m_Connections.Count )
								{
									m_LastPathLocation = MyPosition();
								}
							}
							// If the next waypoint is blocked, a replacement path is requested,
							// subject to the FindNewPath throttle.
							if( !m_Navigator.DirectPath( MyPosition(), m_MoveToData.NextPoint ) )
							{
								FindNewPath( destLocation );
							}
						}
					}
					else
					{
						m_MoveToData.NextPoint = destLocation;
						m_CurrentPath = null;
					}
				}
			}

			// DragonLord mode decides every frame; otherwise a pass runs every 0.25 to 0.35
			// seconds.
			if( m_DragonLordMode )
			{
				yield return null;
			}
			else
			{
				float delay = UnityEngine.Random.Range( 0.25f, 0.35f );
				yield return new WaitForSeconds( delay );
			}
		}
	}

	/// <summary>
	/// Sphere-casts along the segment with radius half the navigator width. A hit on targetObj, on
	/// this ship, or on any child of either is ignored. With no blocking layers the path counts as
	/// clear without casting.
	/// </summary>
	public bool DirectPath( Vector3 fromPosition, Vector3 toPosition, Transform targetObj )
	{
		if( (int)m_Navigator.pathBlockingLayers == 0 )
		{
			return true;
		}

		Vector3 dir = toPosition - fromPosition;
		RaycastHit[] hits = Physics.SphereCastAll( fromPosition, m_Navigator.width/2, dir, dir.magnitude, (int)m_Navigator.pathBlockingLayers ); // should be able to save a bit of time here for pathfinding if net lag is low by calling rigidbody.SweepTest() from outside of the aynch function
		for( int i = 0; i < hits.Length; i++ )
		{
			//check the hit against targetObj's and our own transform including their parents, so hits on the same object are ignored
			if( !CheckAgainstParents( targetObj, hits[ i ].transform ) && !CheckAgainstParents( m_Transform, hits[ i ].transform ) )
			{
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Method checks if targetObj is the same as the objWithParents or if any of objWithParents' parents are the same as targetObj
	/// </summary>
	/// <param name="targetObj"></param>
	/// <param name="objWithParents"></param>
	/// <returns></returns>
	private bool CheckAgainstParents( Transform targetObj, Transform objWithParents)
	{
		//null check
		if (targetObj != null)
		{
			for (Transform currentTransform = objWithParents; currentTransform != null; currentTransform = currentTransform.parent)
			{
				//our transform is the same as other object. only need to go up the hierarchy until its no longer the same gameobject
				if(currentTransform == targetObj)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Throttled to one request per m_SearchFrequency real seconds and none while a request is
	/// pending. For example, a last seek at 10.0 and now 11.0 gives 1.0 &lt; 1.5, so nothing
	/// happens. m_CurrentPath is cleared right away, so steering falls back until OnNewPath
	/// delivers.
	/// </summary>
	private void FindNewPath( Vector3 destLocation )
	{
		if( Time.realtimeSinceStartup - m_LastSeekTime > m_SearchFrequency && !m_WaitingOnPath )
		{
			m_LastSeekTime = Time.realtimeSinceStartup;
			m_CurrentPath = null;
			m_LastPathLocation = destLocation;
			m_WaitingOnPath = true;
			m_Navigator.targetPosition = destLocation;
			m_Navigator.ReSeek();
		}
	}

	/// <summary>
	/// Returns the closest non-null safety zone by squared distance, or null when the list is
	/// missing or holds only nulls.
	/// </summary>
	private Transform FindClosestSafetyZone()
	{
		if( null != m_SafetyZones )
		{
			float closestDistSoFar = float.MaxValue;
			Transform closestTransform = null;
			Vector3 MyPos = MyPosition();
			for( int ZoneIndex = 0; ZoneIndex < m_SafetyZones.Length; ZoneIndex++ )
			{
				if( null == m_SafetyZones[ ZoneIndex ] )
				{
					continue;
				}

				float distSqrd = ( GetPosition( m_SafetyZones[ ZoneIndex ] ) - MyPos ).sqrMagnitude;
				if( distSqrd < closestDistSoFar )
				{
					closestDistSoFar = distSqrd;
					closestTransform = m_SafetyZones[ ZoneIndex ];
				}
			}
			return closestTransform;
		}

		return null;
	}

	/// <summary>
	/// Decides fleeing, depositing and attacking. Fleeing starts below m_FleePercent health unless
	/// the current target is weaker, and it is skipped in ARAM. Depositing starts at
	/// m_DepositPercent scrap, only with no live target. Otherwise the live target becomes the
	/// steering target outside DragonLord mode.
	/// </summary>
	protected virtual void ConsiderTargets()
	{
		if( m_FleePercent != 0.0f && null != m_SafetyZones && m_SafetyZones.Length > 0 )
		{
			EnergyPool.Type healthType = EnergyPool.Type.HEALTH;
			float percent = 0.0f;
			Messenger<EnergyPool.Type, float>.Broadcast( gameObject, "GetEnergyPercent", ref healthType, ref percent, true );
			if( percent < m_FleePercent || m_Fleeing )
			{
				bool isInvulnerable = false;
				Messenger<bool, EnergyPool.Type>.Broadcast( gameObject, MsgKeys.GetDepotInvulnerable, ref isInvulnerable, ref healthType );
				// Fleeing ends at 95% health while depot-invulnerable, or above 50% otherwise. For
				// example, with m_FleePercent 0.25, 0.2 health starts fleeing and 0.51 away from a
				// depot stops it.
				if( ( isInvulnerable && percent >= 0.95f ) || ( !isInvulnerable && percent > 0.5f ) )
				{
					m_Fleeing = false;
					m_MoveToData.Target = null;
				}
				else
				{
					if( null != m_MoveToData.Target )
					{
						float TargetPercent = 0.0f;
						Messenger<EnergyPool.Type, float>.Broadcast( m_MoveToData.Target.gameObject, "GetEnergyPercent", ref healthType, ref TargetPercent, true );
						// A weaker target keeps the ship fighting. A target that does not answer
						// leaves TargetPercent at 0, which also counts as weaker.
						if( TargetPercent < percent )
						{
							return;
						}
					}
					Transform closestZone = FindClosestSafetyZone();
					if( null != closestZone )
					{
						if( m_CurrentGameType != GameMode.GameModeEnum.ARAM )
						{
							m_Fleeing = true;
							m_MoveToData.Target = closestZone;
							return;
						}
					}
				}
			}
		}

		if( null == m_MoveToData.LiveTarget )
		{
			if( m_DepositPercent != 0.0f && null != m_SafetyZones && m_SafetyZones.Length > 0 )
			{
				float percent = 0;
				Messenger<float>.Broadcast( gameObject, "GetScrapPercent", ref percent, true );
				if( percent >= m_DepositPercent || m_Depositing )
				{
					// Depositing stays latched until the scrap percentage drops to 0.
					if( percent == 0.0f )
					{
						m_Depositing = false;
						m_MoveToData.Target = null;
					}
					else
					{
						Transform closestZone = FindClosestSafetyZone();
						if( null != closestZone )
						{
							if( m_CurrentGameType != GameMode.GameModeEnum.ARAM )
							{
								m_Depositing = true;
								m_MoveToData.Target = closestZone;
							}
						}
					}
				}
			}
		}
		else if( !m_DragonLordMode )
		{
			// attack target
			m_MoveToData.SetTargetToLive();
		}
	}

	/// <summary>
	/// Movement loop. Each tick it steers toward m_MoveToData.GetPosition through rotate and thrust
	/// messages, or through direct facing in click-to-move or joystick override. It then evaluates
	/// weapons and broadcasts only the triggers that changed.
	/// </summary>
	private IEnumerator MoveToDestination()
	{
		float initialDelay = UnityEngine.Random.Range( 0.0f, 0.1f );
		yield return new WaitForSeconds( initialDelay );
		while( true )
		{
			// With a mobile joystick, no auto-fire, and either DragonLord mode or joystick
			// override, the player drives and this loop only yields each frame.
			if( ( m_DragonLordMode || m_JoystickOverridingAI ) && !GlobalSettings.GetMobileAutoFire() && GlobalSettings.GetMobileJoystick() )
			{
				yield return null;
			}
			else
			{
				float DistanceToPlayer = 0.0f;
				float ToPlayerDOT = 0.0f;
				Vector3 RigidBodyForward = Vector3.right;
				Vector3 dest = m_MoveToData.GetPosition();
				// A zero destination means nothing to steer to, so a real destination exactly at
				// the origin also counts as sleeping.
				bool Sleeping = ( m_Paused && !m_DragonLordMode ) || Vector3.zero == dest;

				if( m_DragonLordMode && GlobalSettings.GetMobileJoystick() && !GlobalSettings.GetMobileAutoFire() )
				{
					Sleeping = true;

					RigidBodyForward = base.transform.right;
					if( !Utilities.AreFloatsEqual( RigidBodyForward.z, 0.0f ) )
					{
						RigidBodyForward.z = 0.0f;
						RigidBodyForward.Normalize();
					}

					Vector2 directionToTarget;

					if( null != m_MoveToData.LiveTarget )
					{
						Vector3 myPos = MyPosition();
						directionToTarget = new Vector2( dest.x - myPos.x, dest.y - myPos.y );
						directionToTarget.Normalize();
					}
					else
					{
						directionToTarget = new Vector2( RigidBodyForward.x, RigidBodyForward.y );
					}

					float angleToTarget = InputHandler.AngleFromDirection( directionToTarget );
					Messenger<float>.Broadcast( gameObject, "SetDesiredRotation", ref angleToTarget, true );
				}
				else if( m_DragonLordMode && ( GlobalSettings.GetClickToMove() || m_JoystickOverridingAI ) )
				{
					Sleeping = true;

					RigidBodyForward = base.transform.right;
					if( !Utilities.AreFloatsEqual( RigidBodyForward.z, 0.0f ) )
					{
						RigidBodyForward.z = 0.0f;
						RigidBodyForward.Normalize();
					}

					if( Vector3.zero != dest || null != m_MoveToData.LiveTarget )
					{
						Vector3 myPos = MyPosition();

						//movement
						Vector2 directionToMove = new Vector2( dest.x - myPos.x, dest.y - myPos.y );
						directionToMove.Normalize();

						Vector2 directionToFace;

						if( null != m_MoveToData.LiveTarget )
						{
							//look at
							Vector3 livePosition = GetPosition( m_MoveToData.LiveTarget );
							directionToFace = new Vector2( livePosition.x - myPos.x, livePosition.y - myPos.y );
							directionToFace.Normalize();
						}
						else
						{
							//don't have a live target, face direction of move
							directionToFace = directionToMove;
						}

						float angleToFace = InputHandler.AngleFromDirection( directionToFace );
						if( !InputHandler.swivelMode )
						{
							Messenger<float>.Broadcast( gameObject, "SetDesiredRotation", ref angleToFace, true );
						}

						//if we have a target, lerp the direction modifier to zero while:
						//the angle between our forward and the target direction is less than the lerp start, and interpolate the scale between 0 and 1 for the anger range set.
						float rotateScale = 1.0f;
						if( null != m_MoveToData.LiveTarget )
						{
							float angleDelta = Vector3.Angle( directionToFace, RigidBodyForward );
							if( angleDelta < 10.0f )
							{
								rotateScale = 0.0f;
							}
							else if( angleDelta < 20.0f )
							{
								rotateScale = Mathf.Lerp( 0.0f, 1.0f, (angleDelta - 10.0f) / 10.0f );
							}
						}
						Messenger<float>.Broadcast( gameObject, "SetDesiredRotateScale", ref rotateScale, true );

						//thrust in rotated direction
						// for testing, just rotate to direction and move.  If it works well, maybe only rotate if 
						// our facing direction NOW, is considerably off of the way of the desired direction
						Vector2 absoluteVector = directionToMove;
						if( !m_JoystickOverridingAI && !GlobalSettings.GetMobileJoystick() )
						{
							Messenger<Vector2>.Broadcast( gameObject, "SetThrustDirection", ref absoluteVector, true );

							// Full forward thrust only while the steering target is the DragonLord
							// marker.
							float Thrust = ( m_DragonLordTarget == m_MoveToData.Target ) ? 1.0f : 0.0f;  //If our target is the Dragonlord target per (not proper right click, straight right click selection should work too), full speed forward
							bool Afterburner = false;
							Messenger<float, bool>.Broadcast( gameObject, "SetThrust", ref Thrust, ref Afterburner, true );
						}
					}
				}

				// Standard AI steering, which is skipped while sleeping and, in DragonLord mode,
				// when auto-fire is on.
				if( !Sleeping && ( !GlobalSettings.GetMobileAutoFire() || !m_DragonLordMode ) ) //If we want auto-fire, we should stop all basic AI
				{
					float Rotate = CalculateRotationParameters( ref DistanceToPlayer, ref ToPlayerDOT, ref RigidBodyForward, dest );
					bool Afterburner = false;
					float Thrust = 0.0f;

					if( !InputHandler.swivelMode || !m_DragonLordMode )
					{
						Messenger<float>.Broadcast( gameObject, "SetRotate", ref Rotate, true );
					}
					m_LastRotate = Rotate;

					// The dot of the unit forward with velocity is forward speed, so afterburner
					// is wanted when moving forward faster than 0.8.
					float ABHeadingDOT = null != GetComponent<Rigidbody>() ? Vector3.Dot( RigidBodyForward, GetComponent<Rigidbody>().velocity ) : 0.0f;
					Afterburner = false;
					Thrust = 1.0f;
					if( ABHeadingDOT > 0.8f )
					{
						Afterburner = true;
					}
					// While chasing a target within about 26 degrees of straight ahead (dot > 0.9)
					// and closer than m_ReverseDistance, the ship backs off to keep from ramming.
					// Inside m_MedThrustDistance it reverses. Otherwise it drops to 0.1 if it was
					// thrusting forward, or keeps the last thrust.
					if( m_MoveToData.Chasing() && ToPlayerDOT > 0.9f && DistanceToPlayer < m_ReverseDistance )
					{
						if( DistanceToPlayer < m_MedThrustDistance )
						{
							Thrust = -1.0f;
						}
						else Thrust = ( DistanceToPlayer > m_ThrustDistance && m_LastThrust > 0.0f ) ? 0.1f : m_LastThrust;
					}
					else if( DistanceToPlayer < m_ThrustDistance )
					{
						// For example, 10 units away with m_ThrustDistance 25 gives 0.1 + 0.4 *
						// 0.4 = 0.26. A target behind (dot < 0) flips the thrust negative.
						Thrust = 0.1f + DistanceToPlayer / m_ThrustDistance * 0.4f;
						Afterburner = false;
						if( ToPlayerDOT < 0.0f )
						{
							// this will work for many cases, but it does reduce the applied thrust if the target is roughly directly behind 
							Thrust *= -1.0f;
						}
					}
					else if( DistanceToPlayer < m_MedThrustDistance )
					{
						Afterburner = false;
						// For example, 40 units away with m_MedThrustDistance 50 gives 0.5 + 0.8 *
						// 0.5 = 0.9.
						Thrust = 0.5f + DistanceToPlayer / m_MedThrustDistance * 0.5f;
						if( ToPlayerDOT < 0.0f )
						{
							// this will work for many cases, but it does reduce the applied thrust if the target is roughly directly behind 
							Thrust *= -1.0f;
						}
					}
					else if( DistanceToPlayer < m_FarThrustDistance )
					{
						Afterburner = false;
						if( ToPlayerDOT < 0.0f )
						{
							// this will work for many cases, but it does reduce the applied thrust if the target is roughly directly behind 
							Thrust *= -1.0f;
						}
					}

					// When the originator is the target, the ship coasts once inside the follow
					// distance instead of pushing into it.
					if( m_FlyingToOriginator && null != m_Originator )
					{
						float distance = Vector3.Distance( gameObject.transform.position, m_Originator.transform.position );
						if( distance < m_DistanceToFollowOriginator )
						{
							Thrust = 0.0f;
						}
					}

					// Turning afterburner off takes effect at once, but turning it on needs one
					// second since the last change. For example, off at t=10 and wanting on at
					// t=10.5 stays off, while at t=11.2 it turns on.
					if( Afterburner != m_LastAfterburner && ( Time.time - m_LastAfterBurnerTime > 1.0f || !Afterburner ) )
					{
						m_LastAfterBurnerTime = Time.time;
					}
					else
					{
						Afterburner = m_LastAfterburner;
					}

					Messenger<float, bool>.Broadcast( gameObject, "SetThrust", ref Thrust, ref Afterburner, true );
					m_LastThrust = Thrust;
					m_LastAfterburner = Afterburner;
				}
				else if( m_DragonLordMode && GlobalSettings.GetMobileJoystick() && GlobalSettings.GetMobileAutoFire() )
				{
					CalculateRotationParameters( ref DistanceToPlayer, ref ToPlayerDOT, ref RigidBodyForward, dest );
				}

				// Triggers are rebuilt from scratch each tick so only slots CheckWeapons wants
				// stay pulled.
				for( int LoadoutSlotIndex = 0; LoadoutSlotIndex < m_FiringTriggers.Length; LoadoutSlotIndex++ )
				{
					m_FiringTriggers[ LoadoutSlotIndex ] = false;
				}

				// Weapons are evaluated when awake, holding a live target, or auto-firing. In
				// DragonLord mode only auto-fire allows it.
				if( ( !Sleeping || null != m_MoveToData.LiveTarget || GlobalSettings.GetMobileAutoFire() ) && ( !m_DragonLordMode || GlobalSettings.GetMobileAutoFire() ) )
				{
					float WeaponDistanceToTarget = DistanceToPlayer;
					float WeaponToTargetDOT = ToPlayerDOT;

					// While following path waypoints or holding a live target, aim is measured
					// against the real target rather than the steering point.
					if( ( !m_MoveToData.NavUseTarget && null != m_MoveToData.Target ) || null != m_MoveToData.LiveTarget )
					{
						Vector3 WeaponTargetPos = GetPosition( ( null != m_MoveToData.LiveTarget ) ? m_MoveToData.LiveTarget : m_MoveToData.Target ); //this might be the hinderance in shooting
						Vector3 WeaponToTargetVector = WeaponTargetPos - MyPosition();
						WeaponToTargetVector.z = 0.0f;
						WeaponDistanceToTarget = WeaponToTargetVector.magnitude;
						if( WeaponDistanceToTarget > Mathf.Epsilon )
						{
							WeaponToTargetVector /= WeaponDistanceToTarget;
						}
						WeaponToTargetDOT = Vector3.Dot( RigidBodyForward, WeaponToTargetVector );
					}
					CheckWeapons( WeaponDistanceToTarget, WeaponToTargetDOT );
				}
				// compare our cache to the currently wanted pull levels so that 
				for( int LoadoutSlotIndex = 0; LoadoutSlotIndex < m_FiringTriggers.Length; LoadoutSlotIndex++ )
				{
					if( m_FiringTriggers[ LoadoutSlotIndex ] != m_LastFireTriggers[ LoadoutSlotIndex ] )
					{
						bool IgnoreFireCheck = false;
						if( uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected )
						{
							Messenger<int, bool>.Broadcast( gameObject, "FireLoadoutNetwork", ref LoadoutSlotIndex, ref m_FiringTriggers[ LoadoutSlotIndex ], true );
						}

						Messenger<int, bool, bool>.Broadcast( gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndex, ref m_FiringTriggers[ LoadoutSlotIndex ], ref IgnoreFireCheck, true );
						m_LastFireTriggers[ LoadoutSlotIndex ] = m_FiringTriggers[ LoadoutSlotIndex ];
					}
					m_LastFrameFireTriggers[ LoadoutSlotIndex ] = m_FiringTriggers[ LoadoutSlotIndex ];
				}

				if( m_DragonLordMode )
				{
					yield return null;
				}
				else
				{
					// Movement ticks run every 0.075 to 0.125 seconds outside DragonLord mode.
					float delay = UnityEngine.Random.Range( 0.075f, 0.125f );
					yield return new WaitForSeconds( delay );
				}
			}
		}
	}

	//This function was made to clean up the movement calculations which didn't really depend on anything else locally.
	//This makes less code in MoveToDestination() for maintenance purposes, clearer focus on precise computation segments, and allows for more modular code
	//machinery with inputs and outputs per function.
	private float CalculateRotationParameters( ref float DistanceToPlayer, ref float ToPlayerDOT, ref Vector3 RigidBodyForward, Vector3 dest )
	{
		Vector3 Up = Vector3.up;
		Vector3 ToPlayerVector = dest - MyPosition();
		ToPlayerVector.z = 0.0f;
		DistanceToPlayer = ToPlayerVector.magnitude;
		if( DistanceToPlayer > Mathf.Epsilon )
		{
			ToPlayerVector /= DistanceToPlayer;
		}
		RigidBodyForward = base.transform.right;
		if( !Utilities.AreFloatsEqual( RigidBodyForward.z, 0.0f ) )
		{
			RigidBodyForward.z = 0.0f;
			RigidBodyForward.Normalize();
		}
		ToPlayerDOT = Vector3.Dot( RigidBodyForward, ToPlayerVector );

		Up = base.transform.up;
		if( !Utilities.AreFloatsEqual( Up.z, 0.0f ) )
		{
			Up.z = 0.0f;
			Up.Normalize();
		}
		float playerRightDot = Vector3.Dot( Up, ToPlayerVector );

		// rotate towards the target
		//sharp and smooth turning behavior
		float Rotate = 0.0f;
		// SHARP turns in proportion to how far the target lies to the side. A target behind
		// saturates to full rotation, keeping the same side.
		if( m_RotateCalculation == RotateCalculation.SHARP )
		{
			// full rotation until dot is 1
			Rotate = -playerRightDot;    //quick fix to simulate players turning truer.  Initially wasn't enough control out of combat (straight/unobstructed route to target) for pathfinding around obstacles
			if( ToPlayerDOT < 0.0f )
			{
				Rotate = ( Rotate < 0.0f ) ? 1.0f : -1.0f; //quick limiting so they don't steer away in same direction
			}
		}
		else
		{
			//full rotation until dot is 1
			Rotate = ( 1.0f - Mathf.Max( ToPlayerDOT, 0.0f ) );
			if( playerRightDot > 0.0f )
			{
				Rotate = -Rotate;
			}
		}

		//dot product is a floating point value.  Sometimes rotation can get stuck between a range of between -0.999, and 0.96.. to 0.999
		//If we go outside of this range, then we should replace it with the previous rotation.  
		//This hue forces an oscilation back and forth until we're in the zones above .999 and below -.999.
		if( m_LastRotate <= -0.999f && Rotate >= 0.999f || m_LastRotate >= 0.999f && Rotate <= -0.999f )
		{
			Rotate = m_LastRotate;
		}

		return Rotate;
	}

	/// <summary>
	/// Pulls a slot when the loadout exists, was not pulled last tick, and its ShouldAIFire accepts
	/// the distance, facing dot and whether a live target exists. In DragonLord mode only slot 0
	/// fires, and nothing fires inside a loadout-locking depot.
	/// </summary>
	protected virtual void CheckWeapons( float DistanceToPlayer, float ToPlayerDOT )
	{
		if( m_InDepot || null == m_Hardpoints )
		{
			return;
		}

		for( int LoadoutIndex = 0; LoadoutIndex < m_Hardpoints.GetLoadoutCount(); LoadoutIndex++ )
		{
			// Slots beyond the trigger arrays are ignored.
			if( LoadoutIndex >= m_LastFrameFireTriggers.Length )
			{
				break;
			}
			if( null == m_Hardpoints.GetLoadout( LoadoutIndex ) )
			{
				continue;
			}
			if( !m_LastFrameFireTriggers[ LoadoutIndex ] && ( LoadoutIndex == 0 || !m_DragonLordMode ) && m_Hardpoints.GetLoadout( LoadoutIndex ).ShouldAIFire( null != m_MoveToData.LiveTarget, DistanceToPlayer, ToPlayerDOT ) )
			{
				m_FiringTriggers[ LoadoutIndex ] = true;
			}
		}
	}

	/// <summary>
	/// Only depots that lock loadouts stop firing; the same flag is cleared on exit.
	/// </summary>
	private void OnSetInDepot( ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam )
	{
		if( DepotDef.locksLoadouts )
		{
			m_InDepot = true;
		}
	}

	private void OnSetOutDepot( ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam )
	{
		if( DepotDef.locksLoadouts )
		{
			m_InDepot = false;
		}
	}

	/// <summary>
	/// Draw debug points for the planned destinations.
	/// </summary>
	private void OnDrawGizmos()
	{
		if( null == m_CurrentPath || !m_DrawDebugPath )
		{
			return;
		}
		if( m_Connections.Count == 0 )
		{
			Gizmos.color = Color.red;
			Gizmos.DrawLine( m_CurrentPath.StartPosition, m_CurrentPath.EndPosition );
		}
		else
		{
			Vector3 lastPos = m_Connections[ 0 ].From.Position;
			bool Redundant = false;
			if( m_Navigator.DirectPath( m_CurrentPath.StartPosition, m_Connections[ 0 ].To.Position ) )
			{
				lastPos = m_Connections[ 0 ].To.Position;
				Redundant = true;
			}

			Gizmos.color = Color.blue;
			Gizmos.DrawLine( m_CurrentPath.StartPosition, lastPos );
			int i = 0;
			foreach( PathRuntime.Connection seg in m_Connections )
			{
				if( !Redundant )
				{
					Gizmos.color = new Color( 1f, 1f, 1f - ( i * 0.3f ) );
					Gizmos.DrawLine( seg.To.Position, lastPos );
				}
				Redundant = false;
				lastPos = seg.To.Position;
				i++;
			}
			Gizmos.color = Color.green;
			Gizmos.DrawLine( lastPos, m_CurrentPath.EndPosition );
		}
	}

	/// <summary>
	/// Answers GetIsAI queries, which IsValidTarget and BuildPotentialTargetList use to tell AI
	/// ships from players.
	/// </summary>
	private void OnGetIsAI( ref bool IsAI )
	{
		IsAI = true;
	}

	/// <summary>
	/// Sets the live target through MoveToData and, in DragonLord or joystick override mode, tells
	/// listeners about the change when the target actually differs.
	/// </summary>
	private void UpdateLiveTarget( Transform newTarget )
	{
		Transform oldTarget = m_MoveToData.LiveTarget;
		m_MoveToData.SetNewLiveTarget( newTarget );

		if( ( m_DragonLordMode || m_JoystickOverridingAI ) && oldTarget != m_MoveToData.LiveTarget )
		{
			GameObject passTarget = ( m_MoveToData.LiveTarget != null ) ? m_MoveToData.LiveTarget.gameObject : null;
			Messenger<GameObject>.BroadcastToAllListeners( MsgKeys.UpdateTargetObject, ref passTarget );
		}
	}

	public enum RotateCalculation
	{
		SHARP,
		SMOOTH,
	};

	private enum EPathMode
	{
		STARTUP = -2,
		FIRSTRUN = -1,
	};

	[Serializable]
	private class MoveToData
	{
		public Transform Target;            //Initial "steering" destination
		public Transform LiveTarget;        //Once we come close to our stearing destination, AI locks onto a Live Target within a tight radius and updates our NextPoint with this live target position.
		public float TargetAquiredTime;     //time of LiveTarget aquisition - used to turn away from LiveTarget after a set time and presumably occilate back and forth between LiveTarget and Target.
		public Vector3 NextPoint;           //Desired position at next point as per computed per steering and Live Targetting computations.
		public bool NavUseTarget;

		/// <summary>
		/// True when the ship is steering straight at the thing it is shooting, which enables the
		/// back-off thrust logic.
		/// </summary>
		public bool Chasing()
		{
			return null != LiveTarget && Target == LiveTarget;
		}

		public void SetTargetToLive()
		{
			Target = LiveTarget;
		}

		/// <summary>
		/// If the old live target was also the steering target, steering is dropped so the ship
		/// stops chasing it. The acquisition time resets on every call, even for the same target.
		/// </summary>
		public void SetNewLiveTarget( Transform target )
		{
			if( LiveTarget == Target )
			{
				Target = null;
			}
			LiveTarget = target;
			TargetAquiredTime = Time.time;
			if( null == target )
			{
				NavUseTarget = false;
			}
		}

		/// <summary>
		/// Clearing NextPoint and setting NavUseTarget makes GetPosition return the target position
		/// until a waypoint is set.
		/// </summary>
		public void ResetNextPoint()
		{
			NextPoint = Vector3.zero;
			NavUseTarget = true;
		}

		/// <summary>
		/// Returns zero when there is neither a usable target nor a waypoint, which
		/// MoveToDestination reads as sleeping.
		/// </summary>
		public Vector3 GetPosition()
		{
			if( NavUseTarget && null != Target )
			{
				return AIControl.GetPosition( Target );
			}

			return NextPoint;
		}
	}

	/// <summary>
	/// Value type, so assignments and foreach iterations copy it; mutations on the fields
	/// m_MySentRequest and m_ChosenRequest change them in place. A default instance has reqID 0 and
	/// is invalid.
	/// </summary>
	public struct STeamCordReq
	{
		public ECordType cordType;
		public Transform location;
		public GameObject sender;
		public int reqID;
		public bool reqActive;
		public float time;
		/// <summary>
		/// Shared counter across all instances, starting at 1, so 0 is free to mean invalid.
		/// </summary>
		private static int _reqID = 1;

		public enum ECordType
		{
			DEFEND, ATTACK
		};

		public STeamCordReq( ECordType type, Transform loc, GameObject sendObj )
		{
			cordType = type;
			location = loc;
			sender = sendObj;
			reqID = _reqID++;
			reqActive = false;
			time = Time.time;
		}

		public bool IsValid()
		{
			// A request stays usable only while its ID is non-zero and both the location and
			// sender objects still exist.
			return reqID != 0 && null != location && null != sender;
		}

		public bool Expired()
		{
			// Requests expire two seconds after construction; nothing refreshes the time later.
			return Time.time - time > 2.0f ? true : false;
		}

		/// <summary>
		/// Keeps location and sender but makes IsValid false, so the request is ignored everywhere.
		/// </summary>
		public void Invalidate()
		{
			reqID = 0;
			reqActive = false;
		}
	}

	/// <summary>
	/// Both members are empty, so wrapping code in a using block with this type has no effect.
	/// </summary>
	class TestSampler : System.IDisposable
	{
		public TestSampler( string Name ) { }
		public void Dispose() { }
	}
}
