using System;
using System.Collections;
using System.Collections.Generic;
using uLink;
using UnityEngine;

public class NetworkHints : uLink.MonoBehaviour
{
	private const bool m_TypeSafeBitStreams = false;

	public static int m_AllowedTriggersBeforeBan = 100;
	private const int m_AllowedTriggersBeforeSuspect = 5; // if we go this high we will get suspect communication.
	/// <summary>
	/// 60 * 24 * 7 = 10080 minutes, which is one week.
	/// </summary>
	public static int m_SpeedHackBanDurationMinutes = 60 * 24 * 7; // avoid changing this if possible
	public static int m_SpeedHackMaxTriggerDelta = 75; // Each speedhack RPC will generate this many triggers (up to max)
	/// <summary>
	/// With these values the second crossing of the ban threshold kicks the player and the third
	/// bans them.
	/// </summary>
	public static int m_SpeedHackBansBeforeKick = 1; // Will Kick in player with speed hack bans (live)
	public static int m_SpeedHackBansBeforeBan = 2;  // Will ban player with speed hack bans (live). These numbers trip at *count* + 1.
	private const float m_SuspectTimerReset = 5.0f;
	private const float c_SpeedHackCheckPeriod = 1.0f;
	private const float c_SpeedHackCheckFudgeFactor = 1.05f;
	public  static double c_WarpPositionCheckBuffer = 2.0; // Ideally 2 client frames, should we bugs with large ping in future
	/// <summary>
	/// This is compared against squared distances, so the scope range is 400 units.
	/// </summary>
	private const float m_ScopeDistance = 160000; // 400.0f * 400.0f;

	public bool m_SkipPosition = false;
	public bool m_SkipRotation = false;
	public bool m_GenericSpawn = false;
	public bool m_IsPersistentObject = false;


	bool m_SuspectSpeedHack = false;
	int m_LocalSpeedhackTriggers = 0;
	public static bool m_DevsTriggerSpeedHacks = false; // set by start ent client
	private float m_SuspectTimer = 0.0f;

	public ScopeCheckTypes m_ScopeCheck = ScopeCheckTypes.NORMAL;

	public bool useInitialPlayerData;
	public bool m_Has3DPosition;
	
	[Serializable]
	public class NetInputFrame
	{		
		public double NetworkTime;

		public void CopyFrom(NetInputFrame other)
		{
			Position = other.Position;
			Velocity = other.Velocity;
			AngularVelocity = other.AngularVelocity;
			Rotation = other.Rotation;
			NetworkTime = other.NetworkTime;
		}

		public Vector3 Position = Vector3.zero;
		public Vector3 Velocity = Vector3.zero;
		public Vector3 AngularVelocity = Vector3.zero;
		public Quaternion Rotation = Quaternion.identity;		
	};

	private class ScopeStatus
	{
		public bool InScope = true;
		public bool WithinScopeDistance = true;
		public bool Equals(ScopeStatus b) {
			return this.InScope == b.InScope && this.WithinScopeDistance == b.WithinScopeDistance;
		}
	}

	public class MovementStruct
	{
		public Vector3 Position = Vector3.zero;
		public Vector3 Velocity = Vector3.zero;
		public Vector3 AngularVelocity = Vector3.zero;
		public Quaternion Rotation = Quaternion.identity;
	};

	public enum ScopeCheckTypes {
		NORMAL,
		ALWAYS_IN_SCOPE,
		ALWAYS_NEAR
	}

	protected enum SendFrame
	{
		Near = 0,
		Far = 1,
		PositionOnly = 2,
		Client = 3,
		NUM_SEND_FRAMES = 4
	};

	public enum StreamMask {
		Position = (1 << 0),
		Velocity = (1 << 1),
		Rotation = (1 << 2),
		AngularVelocity = (1 << 3),
		Thrusters = (1 << 4)
	};

	public enum StreamMaskOther
	{
		EnergyPool = (1 << 0),
		ScrapPool = (1 << 1),
		ManaPool = (1 << 2)
	};

	protected int m_StreamFlags;
    protected EnergyPool m_EnergyPool;
	protected EnergyPool m_ManaPool;
    protected ScrapPool m_ScrapPool;
	protected Thruster m_Thruster;
	protected Rigidbody m_RigidBody;
	protected bool m_NeverCorrect = false;
	protected bool m_DoCorrection = false;
	protected bool m_IsLocalClient = false;
	protected int m_FarSerializeCounter = 0;
	protected int m_ReliableSerializeCounter = 0;

	private int m_Team = -2;
	private PlayerNode m_PlayerNode = null;
	private bool m_InScope = true;
	private Spawnable m_Spawnable = null;
	private bool m_AlwaysVisible = false;
	private bool m_CheckedVisible = false;
	private Vector3 m_LastWarpPosition = new Vector3(0, 0, 0);
	private int m_LastRenderedFrame = 0;
	private float m_LastRotValue = 0.0f;
	private bool m_IsEnabled = false;
	private bool m_IsDeveloper = false;
	private GameObject m_LiveTarget = null;
	private bool m_SwivelMode = false;

	[Serializable]
	public class SpeedHackVars
	{
		public Vector3 CheckPosition;
		public float PositionDelta;
		public double CheckTime = 0.0;
		public float LargestVelocitySqrd = 0.0f;
		public float MaxSpeed = 0.0f;
		public bool NeedReset = true;

		protected float[] RecentMaxSpeed = new float[3] {0, 0, 0}; // throttles, redirects etc can spike this value. Hacking doesnt
		protected int LastMaxSpeedUpdate = 0;
		protected int MaxSpeedCurIndex = 0;
		/// <summary>
		/// Keeps the highest max speed seen in each of the last three whole seconds of real time
		/// and exposes the largest. Example: peaks of 10, 30 and 12 in seconds 4, 5 and 6 keep
		/// MaxSpeed at 30 through second 7. The bucket holding 30 is cleared at second 8. A gap of
		/// several seconds between calls advances only one bucket.
		/// </summary>
		public void UpdateMaxSpeed(float curMaxSpeed)
		{
			if ((int)Time.realtimeSinceStartup != LastMaxSpeedUpdate)
			{
				MaxSpeedCurIndex = (MaxSpeedCurIndex + 1) % RecentMaxSpeed.Length;
				RecentMaxSpeed[MaxSpeedCurIndex] = 0;
				LastMaxSpeedUpdate = (int)Time.realtimeSinceStartup;
			}

			// for this frame record new max speed
			if (curMaxSpeed > RecentMaxSpeed[MaxSpeedCurIndex])
				RecentMaxSpeed[MaxSpeedCurIndex] = curMaxSpeed;

			MaxSpeed = Mathf.Max(RecentMaxSpeed);
		}
	}

	private double m_LastWarpTime = 0.0;
	private float m_LastWarpDistance = 0.0f;
	private bool m_NeedWarpCheck = false;
	private bool m_LastWarpQueued = false;

	private	SpeedHackVars m_SpeedHack = new SpeedHackVars();

	protected float m_PositionWarpDistance = 220.0f; //prefer 220 as this is about where the ships slave across zones.
	
	// Used for both ship corrections, and for serialization (but not in the same spots).
	public float FullScaleTime = 0.2f;
	public float ZeroScaleTime = 1.2f;

	public bool useInitialSpawnableData	= true;

	public int m_NetworkTimesToDoFarUpdate = 9;
	protected int m_NetworkTimesToDoReliableUpdate = 9;

	protected int m_PrefabIndex = -1;
	protected ArrayList m_ClientInputList = new ArrayList();
	protected NetInputFrame m_LastServerFrame = new NetInputFrame();
	protected NetInputFrame m_PredictedServerFrame = new NetInputFrame();
	protected NetInputFrame m_OurFrame = new NetInputFrame();
	/// <summary>
	/// One baseline per SendFrame, so near, far and client sends each compare against what that
	/// stream last carried.
	/// </summary>
	protected NetInputFrame[] m_LastSentFrame = new NetInputFrame[(int)(SendFrame.NUM_SEND_FRAMES)];
	protected float m_NextSendTime = -float.MaxValue;
	public bool m_PredictMovementValues = true;
	protected uLink.NetworkViewID m_RegisteredViewID = uLink.NetworkViewID.unassigned;

	private Dictionary<int, ScopeStatus> m_ScopedPlayers =
		new Dictionary<int, ScopeStatus>();

	/// <summary>
	/// Non-server peers in offline mode drop this component. If several HEALTH or MANA pools exist,
	/// the last one found wins. The last-sent frames are allocated here because SerializeLocation
	/// indexes them without a null check.
	/// </summary>
	void Awake()
	{
		if (!uLink.Network.isServerOrCellServer && OfflineManager.IsOfflineMode())
		{
			Destroy(this);
			return;
		}

		m_EnergyPool = null;
		m_ManaPool = null;
		EnergyPool[] poolComponents = GetComponents<EnergyPool>();
		foreach (EnergyPool pool in poolComponents) {
			if (pool.m_EnergyType == EnergyPool.Type.HEALTH) {
				m_EnergyPool = pool;
			} else if (pool.m_EnergyType == EnergyPool.Type.MANA) {
				m_ManaPool = pool;
			}
		}

		m_ScrapPool = GetComponent<ScrapPool>();
		m_Thruster = GetComponent<Thruster>();
		m_Spawnable = GetComponent<Spawnable>();
		m_RigidBody = GetComponent<Rigidbody>();
		m_IsLocalClient = false;

		for (int Index = 0; (Index < m_LastSentFrame.Length); ++Index)
		{
			m_LastSentFrame[Index] = new NetInputFrame();
		}
		m_LastServerFrame.Position = transform.position;
	}

	/// <summary>
	/// m_IsEnabled stops the listeners being registered twice, or removed when they were never
	/// added.
	/// </summary>
	public virtual void OnEnable()
	{
		if (m_IsEnabled == false)
		{
			m_IsEnabled = true;
			Messenger<int,bool>.AddListener(gameObject, "FireLoadoutNetwork", OnFireLoadoutNetwork);
			Messenger<int,bool>.AddListener(gameObject, "FireLoadoutOverNetwork", OnFireLoadoutOverNetwork);
			Messenger<GameObject>.AddListener(gameObject, "ForceFollow", OnForceFollow);
			Messenger<NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
			Messenger.AddListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
			Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
			Messenger<bool>.AddListener(gameObject, "GetIsPlayer", OnGetIsPlayer);
			Messenger<bool>.AddListener(gameObject, "SetMapReveal", OnSetMapReveal);
			Messenger<Vector3, float, bool>.AddListener(gameObject, "Warped", OnWarped);
			Messenger<GameObject>.AddListener(gameObject, MsgKeys.UpdateTargetObject, OnUpdateTargetObject); // Broadcasted MessageTargetObject for TargetSelector
			Messenger<bool>.AddListener(gameObject, "SwivelModeActive", OnSwivelModeActive); // Broadcasted MessageUpdateSwivelMode for TargetSelector
			Messenger<Transform>.AddListener(gameObject, "GetLiveTarget", OnGetLiveTarget);
		}
	}

	public virtual void OnDisable()
	{
		if (m_IsEnabled == true)
		{
			m_IsEnabled = false;
			Messenger<int,bool>.RemoveListener(gameObject, "FireLoadoutNetwork", OnFireLoadoutNetwork);
			Messenger<int,bool>.RemoveListener(gameObject, "FireLoadoutOverNetwork", OnFireLoadoutOverNetwork);
			Messenger<GameObject>.RemoveListener(gameObject, "ForceFollow", OnForceFollow);
			Messenger<NetworkPlayerWrapper,bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
			Messenger.RemoveListener(gameObject, "ForGameVisualOnly", OnForGameVisualOnly);
			Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
			Messenger<bool>.RemoveListener(gameObject, "GetIsPlayer", OnGetIsPlayer);
			Messenger<bool>.RemoveListener(gameObject, "SetMapReveal", OnSetMapReveal);
			Messenger<Vector3, float, bool>.RemoveListener(gameObject, "Warped", OnWarped);
			Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.UpdateTargetObject, OnUpdateTargetObject); // Broadcasted MessageTargetObject for TargetSelector
			Messenger<bool>.RemoveListener(gameObject, "SwivelModeActive", OnSwivelModeActive); // Broadcasted MessageUpdateSwivelMode for TargetSelector
			Messenger<Transform>.RemoveListener(gameObject, "GetLiveTarget", OnGetLiveTarget);
			// This also stops CheckScope and CheckSerialize. Start runs once, so a later OnEnable
			// does not schedule them again.
			CancelInvoke();
		}
	}

	public void OnListenForPlayer( ref uLink.NetworkPlayerWrapper Player, ref bool Enabled )
	{
		if ((uLink.Network.isServerOrCellServer
			&& null != networkView
			&& networkView.viewID != uLink.NetworkViewID.unassigned) == true)
		{
			if (Enabled)
			{
				OnPlayerEnteredScope(ref Player.np);
			}
		}
	}

	public uLink.NetworkPlayer GetNetworkPlayer()
	{
		uLink.NetworkPlayer retValue;
		TryGetNetworkPlayer(out retValue);
		return retValue;
	}
	/// <summary>
	/// Returns false when there is no player node, when the node is disconnected, or when its
	/// network player is unassigned. In the first two cases netPlayer is set to unassigned.
	/// </summary>
	public bool TryGetNetworkPlayer(out uLink.NetworkPlayer netPlayer)
	{
		if (m_PlayerNode != null && !m_PlayerNode.IsDisconnected())
		{
			netPlayer = m_PlayerNode.m_NetworkPlayer;
			return (netPlayer != uLink.NetworkPlayer.unassigned);
		}
		else
		{
			netPlayer = uLink.NetworkPlayer.unassigned;
			return false;
		}
	}

	public PlayerNode GetPlayerNode()
	{
		return m_PlayerNode;
	}
	
	/// <summary>
	/// An object with no assigned view ID gets no timers at all. On the server, scope checks start
	/// at once. Serialization runs at the send rate for player objects and at the AI rate
	/// otherwise, and a rate of 0 disables it. Speed checks are held off for 2 seconds.
	/// </summary>
	void Start()
	{
		if (networkView != null && networkView.viewID == uLink.NetworkViewID.unassigned) {
			return;
		}

		if (!uLink.Network.isClient)
		{
			RebuildView();
		}

		if (uLink.Network.isServerOrCellServer)
		{
			Messenger<int>.Broadcast(gameObject, "GetTeam", ref m_Team, true);

			InvokeRepeating("CheckScope", .01f, .3f);

			float rate = useInitialPlayerData ? uLink.Network.sendRate : NetworkObject.sm_AINetworkSendRate;
			if (rate > 0f) {
				InvokeRepeating("CheckSerialize", .02f, 1f / rate);
			}

			m_SpeedHack.CheckTime = uLink.NetworkTime.serverTime + 2.0;
			m_SpeedHack.NeedReset = true;
		}		
	}
	
	/// <summary>
	/// Client side only. Initial data holds either a team (spawnables) or login parameters (player
	/// objects). The local player's own object registers its view ID here.
	/// </summary>
	private void uLink_OnNetworkInstantiate( uLink.NetworkMessageInfo info )
	{
		if (!uLink.Network.isClient)
			return;

		RebuildView();

		if (useInitialSpawnableData)
		{
			if (info.networkView.initialData == null) {
				Debug.LogWarning("NetworkInstantiate initialData is NULL!  (" + base.name + ")");
			} else {				
				int team_Check;
				if (info.networkView.initialData.TryRead(out team_Check))
				{
					m_Team = team_Check;
					Messenger<int>.Broadcast(gameObject, "SetTeam", ref m_Team);
				}
				else
				{
					Debug.LogWarning("Failed to get team info from NetworkInstantiate (" + name + ")");
				}
			}
		}
		else
		{
			if (!useInitialPlayerData)
				return;

            uLink.NetworkViewID viewID = networkView.viewID;

            Debug.Log("OnNetworkInstantiate - Received Initial Player Data (" + viewID + ") [" + info.networkView.initialData._data.Length + " bytes]");

            NetworkObject.LoginParameters loginData = null;
            if (info.networkView.initialData.TryRead<NetworkObject.LoginParameters>(out loginData))
            {
                if (uLink.Network.player.id == loginData.player.id) {
                    NetworkObject.sm_Self.SetMyViewID(viewID);
                }

                // Add the player to the server
                SpawnerNode spawner = new SpawnerNode();
                spawner.m_NView       = GetComponent<uLink.NetworkView>();
                spawner.m_ShipInstance = m_Spawnable;
                m_Spawnable.m_Team   = m_Team   = loginData.Team;
                PlayerNode playerNode = NetworkObject.sm_Self.GetPlayerNodeFromUserID(loginData.uid);
                Vector3    position   = transform.position;
                NetworkObject.sm_Self.AddPlayer(ref viewID, ref position, loginData, playerNode, spawner);
            } else {
				Debug.LogWarning("Failed to get client create data from NetworkInstantiate (got " + info.networkView.initialData._data.Length + " bytes)"  );
			}
        }
	}

	#region Scoping

	/// <summary>
	/// Runs every 0.3 s on the server. For each connected human it works out two things: whether
	/// this object is in scope (sent at all) and whether it is within 400 units (gets near
	/// updates).
	/// </summary>
	void CheckScope()
	{
		if (null == networkView) {
			return;
		}

		bool isCloaked = false;
		Messenger<bool>.Broadcast(gameObject, "GetIsCloaked", ref isCloaked, true);

		float currTime = Time.time;		

		foreach (PlayerNode player in NetworkObject.sm_Self.m_PlayerList)
		{
			if (player.IsDisconnected() ||
				player.m_IsBot)
			{
				// Skip disconnected players and bots
				continue;
			}

			ScopeStatus currStatus = new ScopeStatus();
			ScopeStatus oldStatus;
			// Entries are keyed by the player's hash code. A player with no entry counts as in
			// scope and near, both here and in GetPlayersWithinScope. So the first check sends SS
			// only if the player starts out of scope.
			bool wasInScopeAlready = m_ScopedPlayers.TryGetValue(player.m_NetworkPlayer.GetHashCode(), out oldStatus);
			if (wasInScopeAlready == false)
			{
				oldStatus = new ScopeStatus();
			}

			// Check distance scoping; teammates of a player object are always within distance
			if (m_ScopeCheck != ScopeCheckTypes.ALWAYS_NEAR &&
				player.m_SpawnedObject != null &&
				!(useInitialPlayerData && m_Team == player.Metrics.Team))
			{
				UnityEngine.Vector3 pos = player.m_SpawnedObject.m_ShipInstance.transform.position;
				float sqrMagnitude = (transform.position - pos).sqrMagnitude;
				currStatus.WithinScopeDistance = sqrMagnitude < m_ScopeDistance;
			}
			else
			{
				// ALWAYS_NEAR, players without a ship, and teammates of a player object always
				// count as near.
				currStatus.WithinScopeDistance = true;
			}			

			// Check faction scoping
			if (m_Team != player.Metrics.Team)
			{
				// Reached only for other teams; same-team players keep the default InScope of
				// true. Cloaking hides the object from every enemy, overriding ALWAYS_IN_SCOPE and
				// map reveal.
				if (isCloaked)
				{
					currStatus.InScope = false;
				}
				else if (m_ScopeCheck == ScopeCheckTypes.ALWAYS_IN_SCOPE ||
					m_ScopeCheck == ScopeCheckTypes.ALWAYS_NEAR ||
					player.m_RevealMap)
				{
					currStatus.InScope = true;
				}
				else
				{
					// A dead enemy keeps scope for 5 seconds, judged by distance from where it
					// died, and then loses it.
					if (player.m_SpawnedObject == null)
					{
						if (currTime - player.m_LastDiedTime > 5.0f)
						{
							currStatus.InScope = false;
						}
						else
						{
							currStatus.InScope = (transform.position - player.m_LastDiedPosition).sqrMagnitude < m_ScopeDistance;
						}
					}
					else
					{
						currStatus.InScope = currStatus.WithinScopeDistance;
					}
					
					// An object out of range stays in scope when one of its near enemies is on
					// this player's team.
					if (false == currStatus.InScope)
					{						
						Dictionary<Collider,int> nearEnemies = null;
						Messenger<Dictionary<Collider,int>>.Broadcast(gameObject, "GetNearEnemies", ref nearEnemies, true);
						// If an enemy of this player's team is close to the object, consider it in scope.
						if (null != nearEnemies && nearEnemies.Count > 0)
						{
							foreach (KeyValuePair<Collider, int> loopEnemy in nearEnemies)
							{
								if ((loopEnemy.Value == player.Metrics.Team))
								{
									currStatus.InScope = true;
						            break;
						        }
							}
						}
					}
				}
			}

			// Assign any changes explicitly to the map
			if (!wasInScopeAlready || !currStatus.Equals(oldStatus))
			{
				m_ScopedPlayers[player.m_NetworkPlayer.GetHashCode()] = currStatus;
			}

			// Entering scope sends the full state with forceUpdate before SS, so the client has a
			// current position when it unhides the object.
			if (currStatus.InScope != oldStatus.InScope)
			{
				if (currStatus.InScope == true)
				{
					OnPlayerEnteredScope(ref player.m_NetworkPlayer);
				}

				// Send the Scope change to the client
				NetworkManager.RPC(networkView, "SS", player.m_NetworkPlayer, currStatus.InScope);
			}			

			// Coming within range pushes pool stats at once instead of waiting for the next
			// serialize tick.
			if (!oldStatus.WithinScopeDistance &&
				currStatus.WithinScopeDistance)
			{
				OnPlayerEnteredCloseRange(ref player.m_NetworkPlayer);
			}
		}
	}

	[RPC]
	void SS( bool Scope )
	{
		if (uLink.Network.isClient &&
			uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			m_InScope = Scope;
			ChangeScopeVisiblity();
		}
	}

	/// <summary>
	/// On the client, an out-of-scope object is parked at -10000 on every axis with its renderer
	/// off. Coming back into scope restores the last server position and velocity. Objects marked
	/// always visible are never moved or hidden, and that setting is read only once.
	/// </summary>
	void ChangeScopeVisiblity()
	{
		if (!m_CheckedVisible)
		{
			TestTeamVisibility testVis = GetComponentInChildren<TestTeamVisibility>();
			if (null != testVis)
			{
				m_AlwaysVisible = testVis.m_AlwaysVisible;
			}
			else if (null != m_Spawnable)
			{
				m_AlwaysVisible = m_Spawnable.m_AlwaysVisible;
			}
			m_CheckedVisible = true;
		}

		if (m_AlwaysVisible) {
			return;
		}

		// Trails are cleared first so the jump to or from the park position leaves no streak.
		TrailEffect.KillExistingTrailEffects(gameObject);

		Vector3 newPosition = m_InScope ? m_LastServerFrame.Position : new Vector3(-10000.0f, -10000.0f, -10000.0f);
		if (null != m_RigidBody)
		{
			m_RigidBody.MovePosition(newPosition);
			if (!m_RigidBody.isKinematic)
			{
				m_RigidBody.velocity = m_InScope ? m_LastServerFrame.Velocity : Vector3.zero;
			}
		}

		transform.position = newPosition;

		if (null != GetComponent<Renderer>()) {
			GetComponent<Renderer>().enabled = m_InScope;
		}

		bool temp = m_InScope;
		Messenger<bool>.Broadcast(gameObject, "VisibilityChanged", ref temp);
	}

	void SetChildrenVisibleRecursively(Transform t, bool visible) {
		foreach (Transform child in t) {
			if (null != child.GetComponent<Renderer>()) { // already done for parent
				child.GetComponent<Renderer>().enabled = visible;
			}
			SetChildrenVisibleRecursively(child, visible);
		}
	}

	#endregion
	
	#region NetworkHelpers

	bool HasNetworkViewParent() //part of checking for turrets which should be handled parent to parent on client side. Btw we should store this value in caches on creation time instead of checking all the time.
    {
		if (null == networkView) {
			return false;
		}
		return (null != networkView.parent);
	}

	/// <summary>
	/// Registers the object once per view ID. An unassigned ID, a parented view or an already
	/// registered ID returns early. OnDestroy sends the matching ClientDestroyObject.
	/// </summary>
	void RebuildView()
	{
		if (null == networkView) {
			return;
		}

		if (networkView.viewID == uLink.NetworkViewID.unassigned) {
			return;
		}

        if ( HasNetworkViewParent() ) {
            return;
        }

        if(m_RegisteredViewID != uLink.NetworkViewID.unassigned)
        {
            return;
        }

		GameObject linker = gameObject;
		int prefabIndex = -1;

		// Set our prefab index first so we can link properly
		Messenger<GameObject, int>.BroadcastToAllListeners("GetPrefabIndex", ref linker, ref prefabIndex);
        SetPrefabIndex(prefabIndex);

		// Link all our NVs so our ProjectileManager will know for when we kill it
		Messenger<GameObject, bool, int>.BroadcastToAllListeners("ClientSpawnObject", ref linker, ref m_IsPersistentObject, ref prefabIndex);

        m_RegisteredViewID = networkView.viewID;
	}

	void OnDestroy()
	{
		if(m_RegisteredViewID != uLink.NetworkViewID.unassigned)
		{
			Messenger<uLink.NetworkViewID>.BroadcastToAllListeners("ClientDestroyObject", ref m_RegisteredViewID);
			m_RegisteredViewID = uLink.NetworkViewID.unassigned;
		}
	}

	#endregion

	public void FixedUpdate()
	{
		if (null == m_RigidBody)
			return;

        	if (m_DoCorrection && !m_NeverCorrect && !m_IsLocalClient && m_InScope) {
				ApplyCorrection();
			}

			UpdateSuspectSpeedHack();

			if (null != m_Thruster && m_SpeedHack != null)
			{
				m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
			}
			
	}

	public void LateUpdate()
	{
		if (null == m_RigidBody)
			return;

		SendClientUpdate();
	}

	/// <summary>
	/// Local client only. The first call is reliable because m_NextSendTime starts at
	/// -float.MaxValue. After that there is one reliable, exact-threshold send per second, with
	/// fuzzy unreliable sends in between.
	/// </summary>
	protected void SendClientUpdate()
	{
		if (!m_IsLocalClient)
			return;        

		// Only send reliable updates every second
		bool bReliable = false;
		if (Time.realtimeSinceStartup > m_NextSendTime) {
			bReliable = true;
			m_NextSendTime = Time.realtimeSinceStartup + 1.0f;
		}

		const byte doNothing = 0;
		byte streamFlags = doNothing;
		uLink.BitStream bstream = new uLink.BitStream(null, 0, 0, true, false);
		if (SerializeLocation(ref streamFlags, ref bstream, null, false, SendFrame.Client, !bReliable)) {
			if (bReliable) {
				NetworkManager.RPC(networkView, "CU", uLink.RPCMode.Server, streamFlags, bstream._data);
			} else {
				NetworkManager.UnreliableRPC(networkView, "CU", uLink.RPCMode.Server, streamFlags, bstream._data);
			}
		}

		foreach (uLink.NetworkPlayer item in uLink.Network.connections) {
			int lastPing = item.lastPing;
			Messenger<int>.BroadcastToAllListeners(MsgKeys.UpdateLatency, ref lastPing);
		}
	}

	/// <summary>
	/// While suspect, each 5 seconds of accumulated time removes one local trigger. At 0 the
	/// suspect flag is cleared and, on the server, sent to others. Example: 8 triggers clear after
	/// 40 seconds.
	/// </summary>
	protected void UpdateSuspectSpeedHack()
	{
		if (m_SuspectSpeedHack)
		{
			m_SuspectTimer += Time.deltaTime;
			if (m_SuspectTimer >= m_SuspectTimerReset)
			{
				m_SuspectTimer = 0.0f;
				m_LocalSpeedhackTriggers--;
				if(m_LocalSpeedhackTriggers <= 0)
				{
					m_LocalSpeedhackTriggers = 0;
					SetSuspectSpeedHack(false);
				}
			}
		}
	}

	public void SetSuspectSpeedHack(bool isSuspect)
	{
		m_SuspectSpeedHack = isSuspect;
		if(uLink.Network.isServerOrCellServer)
		{
			NetworkManager.RPC(networkView, "SSCtr", uLink.RPCMode.Others, isSuspect);
		}
    }

    #region NetCode

    /// <summary>
    /// The server receives client movement here. It rejects updates that arrive before the player
    /// node is set, that come from a sender not owning the object, or that carry no flags or bytes.
    /// Parse errors are logged, not thrown.
    /// </summary>
    [RPC]
	void CU( byte flags, byte[] bstream, uLink.NetworkMessageInfo info )
	{
		if (!uLink.Network.isServerOrCellServer)
			return;

		if (m_PlayerNode == null)
		{
			Debug.LogWarning("Client Sent Update Before Initialization: " + info.sender);
			return;
		}

		if (info.sender != m_PlayerNode.m_NetworkPlayer) {
			Debug.LogWarning("Client Sent Update For Object It Does Not Own: " + info.sender + " (ID " + m_PlayerNode.Metrics.EndAccountID + ")");
			return;
		}

		if (0 == flags || 0 == bstream.Length) {
			Debug.LogWarning("Client Sent Empty Update Packet: " + info.sender + " (ID " + m_PlayerNode.Metrics.EndAccountID + ")");
			return;
		}

		try {
			uLink.BitStream bit = new uLink.BitStream(bstream, 0, bstream.Length * 8, false, false);
			SerializeLocation(ref flags, ref bit, info, false, SendFrame.Client, false);
		} catch (Exception e) {
			Debug.LogError("Exception Reading Client Update: " + info.sender + " (ID " + m_PlayerNode.Metrics.EndAccountID + ") - " + e);
		}
	}

	#endregion

	#region ShortRangeSerializer
	
	/// <summary>
	/// Runs on the server at the send rate. Both counters go 1..9 and then 0, so with the default
	/// of 9 the far tick and the reliable tick fall on every tenth call, the first being the tenth.
	/// At a send rate of 10 that is once a second.
	/// </summary>
	void CheckSerialize()
	{
		// Only possible frames for serialize method:
		// N, P
		// N, U
		// N, P, U
		// N, P, F
		// N, U, F
		// N, P, U, F

		m_FarSerializeCounter++;
		if (m_FarSerializeCounter > m_NetworkTimesToDoFarUpdate) {
			m_FarSerializeCounter = 0;
		}

		bool bDoFarServerUpdate = (m_FarSerializeCounter == 0);


		m_ReliableSerializeCounter++;
		if (m_ReliableSerializeCounter > m_NetworkTimesToDoReliableUpdate) {
			m_ReliableSerializeCounter = 0;
		}

		bool bDoReliableServerUpdate = (m_ReliableSerializeCounter == 0);

		// Calculate all the positions and just parse through it instead of calling all these functions on all players
		List<NetworkPlayerWrapper> playersWithinScope;
		List<NetworkPlayerWrapper> playersWithinScopeNear;
		List<NetworkPlayerWrapper> playersWithinScopeFar;

		if (!GetPlayersWithinScope(out playersWithinScope, out playersWithinScopeNear, out playersWithinScopeFar, false)) {
			return;
		}

		// Near players get pool stats and a location update on every tick. The update is reliable
		// on the reliable tick and fuzzy and unreliable otherwise.
		if (playersWithinScopeNear.Count > 0) {
			// Other stats (ScrapPool, etc) update on an interval
			const byte doNothing = 0;
			byte streamFlags = doNothing;
			uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
			if (SerializeOther(ref streamFlags, ref bit, null, false)) {
				NetworkManager.RPC(networkView, "SO", playersWithinScopeNear, streamFlags, bit._data);
			}

			// Always send velocity updates over normal frequency, positions should be small
			streamFlags = doNothing;
			bit = new uLink.BitStream(null, 0, 0, true, false);
			if (SerializeLocation(ref streamFlags, ref bit, null, false, SendFrame.Near, !bDoReliableServerUpdate)) {
				if (bDoReliableServerUpdate) {
					NetworkManager.RPC(networkView, "SL", playersWithinScopeNear, streamFlags, bit._data);
				} else {
					NetworkManager.UnreliableRPC(networkView, "SL", playersWithinScopeNear, streamFlags, bit._data);
				}
			}
		}

		// Far players get only an unreliable location update, and only on the far tick. The Far
		// slot keeps its own last-sent baseline, so change accumulates over the ten ticks between
		// sends.
		if (bDoFarServerUpdate && playersWithinScopeFar.Count > 0) {
			// Always send velocity updates over normal frequency, positions should be small
			const byte doNothing = 0;
			byte streamFlags = doNothing;
			uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
			if (SerializeLocation(ref streamFlags, ref bit, null, false, SendFrame.Far, true)) {
				NetworkManager.UnreliableRPC(networkView, "SL", playersWithinScopeFar, streamFlags, bit._data);
			}
		}
	}

	// For other things like the insurance network state
	void OnPlayerEnteredScope(ref uLink.NetworkPlayer player)
	{
		const byte doNothing = 0;
		byte streamFlags = doNothing;
		uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
		if (SerializeOther(ref streamFlags, ref bit, null, true)) {
			NetworkManager.RPC(networkView, "SO", player, streamFlags, bit._data);
		}

		// Always send velocity updates over normal frequency, positions should be small
		streamFlags = doNothing;
		bit = new uLink.BitStream(null, 0, 0, true, false);
		if (SerializeLocation(ref streamFlags, ref bit, null, true, SendFrame.Near, false)) {
			NetworkManager.RPC(networkView, "SL", player, streamFlags, bit._data);
		}
	}

	void OnPlayerEnteredCloseRange(ref uLink.NetworkPlayer player)
	{
		const byte doNothing = 0;
		byte streamFlags = doNothing;
		uLink.BitStream bit = new uLink.BitStream(null, 0, 0, true, false);
		if (SerializeOther(ref streamFlags, ref bit, null, true)) {
			NetworkManager.RPC(networkView, "SO", player, streamFlags, bit._data);
		}
	}

	[RPC]
	void SO(byte flags, byte[] bstream, uLink.NetworkMessageInfo info)
	{
		if (!uLink.Network.isClient)
			return;
			
		uLink.BitStream b = new uLink.BitStream(bstream, 0, bstream.Length * 8, false, false);
		SerializeOther(ref flags, ref b, info, false);
	}

	[RPC]
	void SL(byte flags, byte[] bstream, uLink.NetworkMessageInfo info )
	{
		if (!uLink.Network.isClient)
			return;
			
		uLink.BitStream b = new uLink.BitStream(bstream, 0, bstream.Length * 8, false, false);
		SerializeLocation(ref flags, ref b, info, false, SendFrame.Near, false);
	}
	
	/// <summary>
	/// The wire order of the pools is energy, mana, scrap, and it must be the same on both sides.
	/// On read, only pools whose bit is set consume data. Returns true when any bit is set.
	/// </summary>
	bool SerializeOther(ref byte flags, ref uLink.BitStream stream, uLink.NetworkMessageInfo info, bool forceUpdate) {
		if (null != m_EnergyPool &&
			(stream.isWriting || (flags & (byte)StreamMaskOther.EnergyPool) > 0) &&
			m_EnergyPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate)) {
			flags |= (byte)StreamMaskOther.EnergyPool;
		}
		if (null != m_ManaPool &&
			(stream.isWriting || (flags & (byte)StreamMaskOther.ManaPool) > 0) &&
			m_ManaPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate)) {
			flags |= (byte)StreamMaskOther.ManaPool;
		}
		if (null != m_ScrapPool &&
			(stream.isWriting || (flags & (byte)StreamMaskOther.ScrapPool) > 0) &&
			m_ScrapPool.SubSerializeNetworkView(ref stream, ref info, forceUpdate)) {
			flags |= (byte)StreamMaskOther.ScrapPool;
		}

		return flags != 0;
	}
	
	/// <summary>
	/// Writes or reads one movement update. On write it compares the current rigidbody state with
	/// the last frame sent for whichFrame, extrapolated to now. It sets a flag for each field that
	/// moved past its threshold, and forceUpdate sets every allowed flag. On read it fills only the
	/// flagged fields and applies the result. Returns true when anything was written or read.
	/// </summary>
	bool SerializeLocation(ref byte flags, ref uLink.BitStream stream, uLink.NetworkMessageInfo info, bool forceUpdate, SendFrame whichFrame, bool useFuzzy)
	{
		if (null == m_RigidBody)
			return false;

		NetInputFrame myFrame = m_LastServerFrame;
		NetInputFrame ourFrame = m_LastSentFrame[(int)whichFrame];

		if (stream.isWriting)
		{
			NetInputFrame tempFrame = ourFrame; // Keep copy so we can compare
			myFrame = new NetInputFrame();
			GetCurrentNetFrame(ref myFrame);

			// NetworkTime stays 0 until a frame has been sent for this slot, so the first send
			// compares against a zeroed frame.
			if (ourFrame.NetworkTime > 0)
			{
				// Simulate it forward for our comparisons
				double secSinceLastPacket = uLink.NetworkTime.serverTime - ourFrame.NetworkTime;

				secSinceLastPacket = GetModifiedPredictTimeDelta((float)secSinceLastPacket);
				SimulateForward(secSinceLastPacket, ref ourFrame, ref tempFrame);
				tempFrame.NetworkTime = uLink.NetworkTime.serverTime;

				// Syntax cleanup later, uses ourFrame vs tempFrame as "updateFrames". We keep ourFrame updated when not doing a force update
				if (false == forceUpdate) {
					ourFrame.CopyFrom(tempFrame); // Must do a copy so we update m_LastSentFrame's copy too, not just inside the method
				}
			}

			float posDeltaLimit;
			float velDeltaLimit;
			float fuzzyAngleLimit;
			float fuzzyAngularVelocityLimit;

			// Unreliable sends use wide thresholds, and the server's are wider than the client's.
			// Reliable sends use 0.0001, so any change goes out and the receiver is resynced.
			if (useFuzzy) {
				if (uLink.Network.isServerOrCellServer) {
					posDeltaLimit = 5.0f;
					velDeltaLimit = 1.0f;
				} else {
					posDeltaLimit = 1.0f;
					velDeltaLimit = 0.5f;
				}
			} else {
				posDeltaLimit = velDeltaLimit = 0.0001f;
			}

			if (useFuzzy) {
				fuzzyAngleLimit = (uLink.Network.isServerOrCellServer) ? 1.0f : 0.5f; // rotation is more important
			} else {
				fuzzyAngleLimit = 0.0001f;
			}

			if (useFuzzy) {
				fuzzyAngularVelocityLimit = 0.05f;
			} else {
				fuzzyAngularVelocityLimit = 0.0001f;
			}

            // Only send updates if we need to
            if (!m_SkipPosition)
            {
				if (forceUpdate || (m_Has3DPosition ?
					NetworkHelpers.NeedsFuzzySerialize(myFrame.Position, tempFrame.Position, posDeltaLimit, false) :
					NetworkHelpers.NeedsFuzzy2DSerialize(myFrame.Position, tempFrame.Position, posDeltaLimit, false)))
					flags |= (int)StreamMask.Position;
                if (forceUpdate || NetworkHelpers.NeedsFuzzy2DSerialize(myFrame.Velocity, tempFrame.Velocity, velDeltaLimit, true))
					flags |= (int)StreamMask.Velocity;
            }

			// Rotation is left out of PositionOnly frames. It is also left out while a live target
			// drives rotation outside swivel mode.
			if ( !m_SkipRotation &&
				(whichFrame != SendFrame.PositionOnly) &&
				(null == m_LiveTarget || m_SwivelMode)) {
				if (forceUpdate || NetworkHelpers.NeedsFuzzySerialize(myFrame.Rotation, tempFrame.Rotation, fuzzyAngleLimit))
					flags |= (int)StreamMask.Rotation;
                if (forceUpdate || NetworkHelpers.NeedsFuzzySerialize(myFrame.AngularVelocity, tempFrame.AngularVelocity, fuzzyAngularVelocityLimit, true)) {
					flags |= (int)StreamMask.AngularVelocity;
				}
			}
		}

		// Set on both read and write so derived classes can see which fields this update carried.
		m_StreamFlags = flags; // so children don't have to duplicate this code

		if (flags != 0)
		{
			if (stream.isReading)
			{				
				// The server reads into a copy, so fields absent from this update keep their last
				// values. A client reads straight into m_LastServerFrame.
				if (uLink.Network.isServerOrCellServer)
				{
					myFrame = new NetInputFrame();
					myFrame.CopyFrom(m_LastServerFrame);
				}				

				// Get a server timestamp
				double timestamp = GetPacketTimestamp(info);
				myFrame.NetworkTime = timestamp;
			}

			try {
				// The read order must match the write order: position (3D or 2D), then velocity
				// (always 2D, z dropped), then rotation, then angular velocity.
				if ((flags & (int)StreamMask.Position) != 0) {
					if (m_Has3DPosition) {
						stream.Serialize(ref myFrame.Position);
					} else {
						NetworkHelpers.Serialize2D(ref stream, ref myFrame.Position);
					}
					if (!forceUpdate) {
						ourFrame.Position = myFrame.Position; // Don't overwrite our "lastsent" position if we manually send a location update (SL in OnFireLoadoutOverNetwork)
					}
				}

				if ((flags & (int)StreamMask.Velocity) != 0) {
					NetworkHelpers.Serialize2D(ref stream, ref myFrame.Velocity);
					if (!forceUpdate) {
						ourFrame.Velocity = myFrame.Velocity; // Don't overwrite our "lastsent" position if we manually send a location update (SL in OnFireLoadoutOverNetwork)
					}
				}

				if ((flags & (int)StreamMask.Rotation) != 0) {
					stream.Serialize(ref myFrame.Rotation);
					if (!forceUpdate) {
						ourFrame.Rotation = myFrame.Rotation; // Don't overwrite our "lastsent" position if we manually send a location update (SL in OnFireLoadoutOverNetwork)
					}
				}

				if ((flags & (int)StreamMask.AngularVelocity) != 0) {
					stream.Serialize(ref myFrame.AngularVelocity);
					if (!forceUpdate) {
						ourFrame.AngularVelocity = myFrame.AngularVelocity; // Don't overwrite our "lastsent" position if we manually send a location update (SL in OnFireLoadoutOverNetwork)
					}
				}
			} catch (Exception e) {
				// ApplyServerFrame is skipped for a stream that fails to parse.
				Debug.LogError("Exception Parsing SerializeLocation: " + info.sender + " - " + e);
				return false;
			}

			if (stream.isReading) {
				ApplyServerFrame(ref myFrame);
			}

			return true;
		}

		return false;
	}

	/// <summary>
	/// Uses the sender's timestamp unless it is more than 5 seconds behind server time. In that
	/// case the arrival time is used instead.
	/// </summary>
	double GetPacketTimestamp(uLink.NetworkMessageInfo info)
	{
		double currTime = uLink.NetworkTime.serverTime;
		if (currTime - info.rawServerTimestamp > 5.0)
		{
			// This must be a lag spike, not timewarped messages or millitime wrapping
			// So ignore the adjusted time.
			return currTime;
		}
		else
		{
			return info.rawServerTimestamp;
		}
	}
	
	/// <summary>
	/// Extrapolates StartFrame into EndFrame by SimulationTime, in fixed-step pieces plus one
	/// remainder step. Example with a 0.02 s step and 0.05 s: NumSteps is 3, giving two steps of
	/// 0.02 s and a last one of 0.01 s. Only position and z rotation advance; the x and y Euler
	/// angles are kept.
	/// </summary>
	void SimulateForward(double SimulationTime, ref NetInputFrame StartFrame, ref NetInputFrame EndFrame)
	{
		// Simulate Forward to PredictTime
		// We don't use the delta time method, but we COULD
		int NumSteps = (int)(SimulationTime / Time.fixedDeltaTime) + 1;

		double fudgedTime = SimulationTime - ((NumSteps - 1) * Time.fixedDeltaTime);

		if (NumSteps >= 100)
		{
			Debug.LogWarning("Got Bad NumSteps in SimulateForward (" + NumSteps + ") [" + name + "]");
		}
		// Caps the loop at 100 steps, for example 2 seconds at a 0.02 s step.
		NumSteps = Mathf.Clamp(NumSteps, 0, 100);

		EndFrame.CopyFrom(StartFrame);
		EndFrame.NetworkTime += SimulationTime;

		// With no velocity and no z spin, EndFrame is just a copy with its time advanced.
		bool isMovingForward = (EndFrame.Velocity.sqrMagnitude > float.Epsilon); //Getting squares is faster
		bool isMovingSideways = Mathf.Abs(EndFrame.AngularVelocity.z) > float.Epsilon;

		if (!isMovingForward && !isMovingSideways)
			return;

		// Cache euler angles since they are "expensive" 
		// (there are accuracy issues around converting back and forth, so preserving values is good).
		Vector3 endEuler = EndFrame.Rotation.eulerAngles;
		float newZ = endEuler.z;

		// Calcuate a bunch of this ahead of time so we aren't wasting time in the loop
		bool chatterFix = (!(m_PlayerNode != null && !m_PlayerNode.m_IsBot) || m_PlayerNode.m_IsPlayerUnderBotControl);

		double fixedDelta = Time.fixedDeltaTime;

		// The per-step rotation is built once here. The last step rebuilds it for the shorter
		// remainder.
		Quaternion quat = ((NumSteps > 1 && isMovingSideways) ?
			Quaternion.Euler(0.0f, 0.0f, EndFrame.AngularVelocity.z * (float)fixedDelta) : Quaternion.identity);
		
		for (int i = 0; i < NumSteps; i++) {
			if (i + 1 >= NumSteps) {
				// Last frame, so use remainder time
				fixedDelta = fudgedTime;
				quat = ((Mathf.Abs(EndFrame.AngularVelocity.z) > float.Epsilon) ?
					Quaternion.Euler(0.0f, 0.0f, EndFrame.AngularVelocity.z * (float)fixedDelta) : Quaternion.identity);
			}

			EndFrame.Position += EndFrame.Velocity * (float)fixedDelta;
			newZ += EndFrame.AngularVelocity.z * (float)fixedDelta;

			if (isMovingSideways) {
				// Velocity turns with the spin only for objects without a human player, or whose
				// player is under bot control. A human player's predicted path stays straight
				// while the rotation still advances.
				if (chatterFix) {//remove chattering
					EndFrame.Velocity = quat * EndFrame.Velocity;
				}
			}
		}

		// Set rotation for the entire frame
		EndFrame.Rotation = Quaternion.Euler(endEuler.x, endEuler.y, newZ);
	}

	/// <summary>
	/// Lag up to 0.2 s is used as is. From 0.2 to 0.8 s it is mapped linearly onto 0.2 to 0.5 s,
	/// and anything above 0.8 s gives 0.5 s. Example: 0.5 s becomes 0.2 + 0.3 * (0.3 / 0.6) = 0.35
	/// s. Negative input passes through unchanged.
	/// </summary>
	float GetModifiedPredictTimeDelta(float TimeSinceReception)
	{
		// We need to modify this time interval.
		// If the millisecond network time interval is very small (how often we're receiving the packets, we want
		// that to be our LAG REDUCTION value
		// If the millisecond network time interval is very slow, we want our lag compensator to assume that A LOT of lag
		// is occurring.
		const float c_MinPredictTime = 0.2f;
		const float c_MaxPredictTime = 0.8f;
		const float c_MaxLerpTime = 0.5f;
		
		// Interpolate the time used for prediction to be between minimumTime and maximumTime
		float PredictTime = TimeSinceReception;
		if (PredictTime > c_MinPredictTime)
		{
			if (PredictTime > c_MaxPredictTime)
			{
				PredictTime = c_MaxPredictTime; //  Instead of returning a really high value. (bad shit happens beyond a really high value.)  Fall back to interpolation, and pray.
			}
			PredictTime = Mathf.Lerp(c_MinPredictTime, c_MaxLerpTime, (PredictTime - c_MinPredictTime) / (c_MaxPredictTime - c_MinPredictTime));				
		}
		return PredictTime;
	}
	
	/// <summary>
	/// Runs every physics step on non-local copies once a server frame has arrived. Rates are
	/// scaled to a 0.02 s step. At that step, position closes 8.5% of the gap per call and rotation
	/// closes 20%.
	/// </summary>
	private void ApplyCorrection()
	{
		float fUpdateRate = Time.deltaTime / 0.02f;
		
		// On the client, apply some correction so we don't have to wait for the new frame to arrive
		float secSinceLastServerState = (float)(uLink.NetworkTime.serverTime - m_LastServerFrame.NetworkTime);

		// Our lag might adjust the time we want to predict ahead
		float PredictTimeDelta = GetModifiedPredictTimeDelta(secSinceLastServerState);
		
		GetCurrentNetFrame(ref m_OurFrame);
		SimulateForward(PredictTimeDelta, ref m_LastServerFrame, ref m_PredictedServerFrame);

        // Within 500 units of the camera, on the server, or with no camera, rotation uses slerp
        // and banking is updated. Farther away it uses a plain lerp and there is no banking.
        bool doFuzzyPos = uLink.Network.isServerOrCellServer || null == Camera.main ||
            (Camera.main.transform.position - m_RigidBody.position).sqrMagnitude < 500 * 500;

		if (!m_SkipPosition) // if we're doing something like riding a docking bay
		{
			Vector3 disp = m_PredictedServerFrame.Position - m_OurFrame.Position;

			float disp_Magnitude = disp.magnitude;

			// if we're travelling fast interpolate localframe towards a moving server position
			// if we're not travelling fast interpolate localframe towards a moving static server position
			const float c_SnapSize = 0.085f;
			Vector3 currentpos = Vector3.Lerp(m_OurFrame.Position, m_PredictedServerFrame.Position, c_SnapSize * fUpdateRate);

			m_RigidBody.MovePosition(currentpos);

			if (disp_Magnitude > 0.01f)
			{
				// Rotate our thrust direction on the client while we apply corrections
				disp /= disp_Magnitude;
				Vector2 Heading = new Vector2(disp.x, disp.y);
				Messenger<Vector2>.Broadcast(gameObject, "SetThrustDirection", ref Heading, true);
			}

			// Update Thrust Position on Client By Checking What Prediction Thinks needs to happen
			const float MAX_VISUAL_SPEED = 1.4f;
			const float MIN_VISUAL_SPEED = 1.2f;
			const float DIST_AT_MINFORCE = 50.0f;
			const float CRUISE_SPEED = 250.0f;

			// Visual thrust follows the correction gap. Over 250 units it is 1.4. Otherwise it is
			// gap / 50 capped at 1.2, so 25 units gives 0.5 and 60 or more gives 1.2. Below 0.01
			// it is 0.
			float correctionThrustStrength = ((disp_Magnitude > CRUISE_SPEED) ? MAX_VISUAL_SPEED : Mathf.Clamp(disp_Magnitude / DIST_AT_MINFORCE, 0.0f, MIN_VISUAL_SPEED));
			if (correctionThrustStrength < 0.01f)
				correctionThrustStrength = 0.0f;

			bool bAfterburner = false;
			Messenger<float, bool>.Broadcast(gameObject, "SetThrust", ref correctionThrustStrength, ref bAfterburner, true);
		}

		if (m_RigidBody.isKinematic)
			return;
			
		if (m_SkipRotation) { // Ex hidden turret guns shouldnt interpolate rotations locally.. but larger AI turrets should
			return;
		}

		// Rotation
		// ---
		if (null != m_LiveTarget && !m_SwivelMode)
		{
			// We are in live-camera following mode for media captures
			UpdateLiveTargetRotation();
		}
		else if (doFuzzyPos)
		{
			// Use a SLERP to smooth out the interpolation so small bumps don't make this look like total garbage.
			Quaternion RotLerpThis = Quaternion.Slerp(m_OurFrame.Rotation, m_PredictedServerFrame.Rotation, 0.2f * fUpdateRate);

			m_RigidBody.MoveRotation(RotLerpThis);
		}
		else
		{
			// Far from the camera a plain lerp is enough.
			Quaternion RotLerpThis = Quaternion.Lerp(m_OurFrame.Rotation, m_PredictedServerFrame.Rotation, 0.2f * fUpdateRate);

			m_RigidBody.MoveRotation(RotLerpThis);			
		}

		// Runs once per rendered frame, on clients only.
		if ( Time.renderedFrameCount != m_LastRenderedFrame && !uLink.Network.isServerOrCellServer ) {
			// Turn the banking effect on or off on the client.
			// Normalize the rotation value a little bit between -1 and +1, so we keep the range of this

			if (doFuzzyPos) {
				Vector3 currentEuler = transform.eulerAngles;
				float rotDelta = (currentEuler.z - m_LastRotValue);
				if(Mathf.Abs(rotDelta) <= 0.01f)
					rotDelta = 0.0f;
				// The z change is clamped to ±10 degrees, then scaled to -1..1 with the sign
				// flipped, so +5 degrees sends -0.5. A step across the 0/360 wrap reads as about
				// ±360 and clamps to a full ±1.
				rotDelta = (rotDelta > 0.0f) ? Mathf.Min(rotDelta, 10.0f) : Mathf.Max(-10.0f, rotDelta);
				rotDelta /= -10.0f;
				BroadcastMessage("OnMovementTurning", rotDelta, SendMessageOptions.DontRequireReceiver);
				m_LastRotValue = currentEuler.z;
			}

			m_LastRenderedFrame = Time.renderedFrameCount;
		}

		if (null != m_LiveTarget && !m_SwivelMode)
		{
			// We are in live-camera following mode for media captures
			m_RigidBody.angularVelocity = Vector3.zero;
		}
		else
		{
			m_RigidBody.angularVelocity = m_PredictedServerFrame.AngularVelocity;
		}
	}
	
	/// <summary>
	/// Applies a received movement frame in this order: warp check, extrapolation to now, a hard
	/// snap when far off, the speed check, then storing it for ApplyCorrection. It is ignored for
	/// the local client, for force-followed objects and while out of scope.
	/// </summary>
	private void ApplyServerFrame(ref NetInputFrame ServerFrame)
	{
		if ((m_NeverCorrect || m_IsLocalClient) || ( ! m_InScope ))
			return;

		double TimeSinceLastWorldState;

		// Ensure that wherever the server thinks we are, we're not too far away to matter
		// Note: This would be more secure if we clamped the distance we move away from our previous frame, too
		if (m_NeedWarpCheck)
		{
			// For c_WarpPositionCheckBuffer seconds after a warp, a frame that is still
			// m_PositionWarpDistance or more from the warp target is replaced by the target. For a
			// queued warp, the check ends early when the frame is within warp distance plus 220 of
			// the target. Example: a queued 500-unit warp and a frame 600 units from the target
			// (under 720) end the check, and the frame is kept.
			double timeSinceLastWarp = uLink.NetworkTime.serverTime - m_LastWarpTime;
			float posDeltaFromLastWarp = (ServerFrame.Position - m_LastWarpPosition).magnitude;

			if (timeSinceLastWarp >= c_WarpPositionCheckBuffer || posDeltaFromLastWarp < m_PositionWarpDistance)
			{
				m_NeedWarpCheck = false;
			}
			else if(m_LastWarpQueued == true && posDeltaFromLastWarp < (m_LastWarpDistance + m_PositionWarpDistance))
			{
				// At some ponit we tried to warp then decided not to.
				// We may be moving towards where we sent the warp, with the thought it would put us where we want to be.
				// This check has determined what we are doing has not resulted in a warp happening, and we are still in the old position.
				// During this period, we should not move towards the warp locations.
				m_NeedWarpCheck = false;
			}
			else
			{
				ServerFrame.Position = m_LastWarpPosition;
			}
		}		

		TimeSinceLastWorldState = uLink.NetworkTime.serverTime - ServerFrame.NetworkTime;

		// Our lag might adjust the time we want to predict ahead
		float PredictTime = GetModifiedPredictTimeDelta((float)TimeSinceLastWorldState);

		// Move this point forward ahead of our physics to where it would have been a little ways ago when it was created
		SimulateForward(PredictTime, ref ServerFrame, ref m_PredictedServerFrame);


		if( !m_SkipPosition )
		{
			// If we're really far away forcably move us (warp us) to the new location.
			float distance = (m_PredictedServerFrame.Position - m_RigidBody.position).magnitude;
			// Beyond 220 units the body jumps straight to the prediction. Smaller gaps are left to
			// ApplyCorrection's blending.
			if (distance > m_PositionWarpDistance)
			{
				m_RigidBody.MovePosition(m_PredictedServerFrame.Position);
			}
		}

		// This must run before m_LastServerFrame is overwritten below, because it measures the
		// step from the previous frame to this one.
		CheckForSpeedHack(ServerFrame);

		// Server Frame time is at the time when we received the packet based on when the server sent to us
		m_LastServerFrame = ServerFrame;
		m_DoCorrection = true;
	}

	void CheckForSpeedHack(NetInputFrame ServerFrame)
	{
		// A CheckTime in the future holds the check off. Start sets it 2 seconds ahead, and
		// OnWarped sets it c_WarpPositionCheckBuffer ahead.
		if (!uLink.Network.isServerOrCellServer ||
			m_PlayerNode == null ||
			null == m_Thruster ||
			m_SpeedHack.CheckTime > uLink.NetworkTime.serverTime)
			return;

		// Limit this check to Players, not bots or AI, or their controlled ships
		if (m_PlayerNode.IsDisconnected() ||
			((m_PlayerNode.m_IsBot ||
			m_PlayerNode.m_IsPlayerUnderBotControl) == true))
		{
			return;
		}

		// After a spawn, a warp or a new player node, the first frame only sets the baseline. No
		// speed is judged until a window longer than c_SpeedHackCheckPeriod has passed.
		if (m_SpeedHack.NeedReset)
		{
			m_SpeedHack.NeedReset = false;
			m_SpeedHack.PositionDelta = 0.0f;
			m_SpeedHack.CheckTime = ServerFrame.NetworkTime;
			m_SpeedHack.CheckPosition = ServerFrame.Position;
			m_SpeedHack.LargestVelocitySqrd = ServerFrame.Velocity.sqrMagnitude;
			m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
			return;
		}

		// Developers don't trigger speed hacks unless enabled (we're fast as hell)
		if (false != m_IsDeveloper && false == m_DevsTriggerSpeedHacks) {
			return;
		}

		if (null != m_Thruster && m_SpeedHack != null)
		{
			m_SpeedHack.UpdateMaxSpeed(m_Thruster.GetCurrentMaxSpeed());
		}

		// check for hax
		float SqrMag = ServerFrame.Velocity.sqrMagnitude;
		if (SqrMag > m_SpeedHack.LargestVelocitySqrd)
			m_SpeedHack.LargestVelocitySqrd = SqrMag;

		// This reads m_LastServerFrame before ApplyServerFrame replaces it, so the delta is
		// between the previous frame and the incoming one.
		float timeDelta = (float)(ServerFrame.NetworkTime - m_LastServerFrame.NetworkTime);
		float posDelta = (ServerFrame.Position - m_LastServerFrame.Position).magnitude;
		// Distance is summed frame to frame, so a path with turns counts its full length rather
		// than its straight-line displacement. A frame whose timestamp is earlier than the last
		// one subtracts its distance.
		m_SpeedHack.PositionDelta += ((timeDelta > 0) ? posDelta : -posDelta);

		timeDelta = (float)(ServerFrame.NetworkTime - m_SpeedHack.CheckTime);
		if (timeDelta <= c_SpeedHackCheckPeriod)
			return;

		// Adds one physics step to the window, which lowers the measured speed slightly. Example:
		// 150 units over a 1.2 s window at a 0.02 s step gives 150 / 1.22 ≈ 123, which is above
		// the 105 limit for a MaxSpeed of 100.
		timeDelta += Time.fixedDeltaTime;
		float speedDelta = m_SpeedHack.PositionDelta / timeDelta;
		float MaxSpeed = m_SpeedHack.MaxSpeed * c_SpeedHackCheckFudgeFactor;
		bool isSpeedHack = (speedDelta > MaxSpeed);
		bool isSpeedHack2 = (m_SpeedHack.LargestVelocitySqrd > MaxSpeed * MaxSpeed);

		if((isSpeedHack || isSpeedHack2) == true)
		{
			// Triggers scale with how many times over the limit the measured speed was, capped at
			// m_SpeedHackMaxTriggerDelta. With MaxSpeed 100 the limit is 105. Moving 400 units
			// over a 1.2 s window gives 400 / 1.22 ≈ 328, so floor(328 / 105) = 3 triggers. When
			// only the velocity test failed, the ratio can floor to 0, which is why there is a
			// minimum of 1 below.
			int addTriggers = Mathf.Min(Mathf.FloorToInt(speedDelta/(m_SpeedHack.MaxSpeed*c_SpeedHackCheckFudgeFactor)),m_SpeedHackMaxTriggerDelta);
			if((addTriggers<=0))
			{
				addTriggers =1;
			}

			Debug.LogWarning("Speed Hack Count! ("+m_PlayerNode.Metrics.Handle+")["+ m_PlayerNode.Metrics.EndAccountID +"]: " + addTriggers +" (" + (m_PlayerNode.Metrics.SpeedHackTriggers + addTriggers)+")");
			if(isSpeedHack == true)
			{
				Debug.LogWarning("[Failed Speed Delta: " + speedDelta + " vs " +  MaxSpeed + " (" + m_SpeedHack.MaxSpeed + ")]");
			}
			if(isSpeedHack2 == true)
			{
				Debug.LogWarning("[Failed Largest Velocity: " + Mathf.Sqrt(m_SpeedHack.LargestVelocitySqrd) + " vs " + MaxSpeed + " (" + m_SpeedHack.MaxSpeed + ")]");
			}


			m_PlayerNode.Metrics.SpeedHackTriggers += addTriggers;
			// Ban is triggered every time this is counted up beyond the threshold
			if (m_AllowedTriggersBeforeBan > 0 &&
				m_PlayerNode.Metrics.SpeedHackTriggers > m_AllowedTriggersBeforeBan)
			{
				// Each crossing counts one ban, and the triggers reset to 0 below. With the
				// defaults, the first crossing only warns, the second kicks (bans > 1) and the
				// third bans (bans > 2). An m_AllowedTriggersBeforeBan of 0 or less skips this
				// branch, and all triggers go to the local suspect counter.
				m_PlayerNode.Metrics.SpeedHackBans++;

				if(m_PlayerNode.Metrics.SpeedHackBans > m_SpeedHackBansBeforeBan)
				{
					Debug.Log( "Banning Player (" + m_PlayerNode.Metrics.EndAccountID + ") "+ m_SpeedHackBanDurationMinutes +" minutes for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")" );
					// Updat the backing store so when the user connects next time they cannot
					string banReason = "You have been banned for cheating. Contact support for more details.";
					int banType = 2;
					PlatformExtraInfo.Platform platform = PlatformExtraInfo.Platform.AUTO;
					Messenger<long, int, int, string, PlatformExtraInfo.Platform>.BroadcastToAllListeners("DrameLor:BanPlayer", ref m_PlayerNode.Metrics.EndAccountID, ref m_SpeedHackBanDurationMinutes, ref banType, ref banReason, ref platform);
				}
				else if(m_PlayerNode.Metrics.SpeedHackBans > m_SpeedHackBansBeforeKick)
				{
					Debug.Log("Kicking Player (" + m_PlayerNode.Metrics.EndAccountID + ") for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")");
					long accountId = m_PlayerNode.Metrics.EndAccountID;
					NetworkObject.EDisconnectReason reason = NetworkObject.EDisconnectReason.CHEATING;
					Messenger<long, NetworkObject.EDisconnectReason>.BroadcastToAllListeners("RequestDisconnectPlayer", ref accountId, ref reason);
				}
				else
				{
					Debug.Log("Warning Player (" + m_PlayerNode.Metrics.EndAccountID + ") for speed hacking (" + m_PlayerNode.Metrics.SpeedHackTriggers + ")");
				}
				m_PlayerNode.Metrics.SpeedHackTriggers = 0;
				m_LocalSpeedhackTriggers = 0;
			}
			else
			{
				// Below the ban threshold, triggers feed the local suspect counter. More than 5
				// marks the object as suspect and tells the other peers, and
				// UpdateSuspectSpeedHack then decays the counter.
				m_LocalSpeedhackTriggers += addTriggers;
				if(m_LocalSpeedhackTriggers > m_AllowedTriggersBeforeSuspect)
				{
					SetSuspectSpeedHack(true);
					Debug.Log("Suspect Speedhacker (" + m_PlayerNode.Metrics.EndAccountID + ":" + m_PlayerNode.Metrics.Handle + ": " + m_LocalSpeedhackTriggers );

   				}
			}
		}

		// Every completed window, flagged or not, starts a new one from this frame. MaxSpeed is
		// set to the current thruster value here, but the next UpdateMaxSpeed call recomputes it
		// from the rolling buckets.
		m_SpeedHack.PositionDelta = 0.0f;
		m_SpeedHack.CheckTime = ServerFrame.NetworkTime;
		m_SpeedHack.CheckPosition = ServerFrame.Position;
		m_SpeedHack.LargestVelocitySqrd = ServerFrame.Velocity.sqrMagnitude;
		m_SpeedHack.MaxSpeed = m_Thruster.GetCurrentMaxSpeed();
	}

	void ClearInputFrames()
	{
		m_ClientInputList.Clear();
	}
	
	void GetCurrentNetFrame(ref NetInputFrame NewFrame)
	{
		NewFrame.Position = m_RigidBody.position;
		NewFrame.Velocity = m_RigidBody.velocity;
		NewFrame.Rotation = m_RigidBody.rotation;
		NewFrame.AngularVelocity = m_RigidBody.angularVelocity;		
		NewFrame.NetworkTime = uLink.NetworkTime.serverTime;
	}
	
	/// <summary>
	/// Adds a frame only when the newest queued frame is older than the current server time.
	/// </summary>
	void SetupCurrentInputFrame() // ONLY WORKS ON SERVER
	{
		bool bSetupFrame = true;
		
		if (m_ClientInputList.Count > 0)
		{
			NetInputFrame lastFrame = m_ClientInputList[m_ClientInputList.Count - 1] as NetInputFrame;
			if (lastFrame.NetworkTime >= uLink.NetworkTime.serverTime)
			{
				bSetupFrame = false;
			}
		}
		
		if (bSetupFrame)
		{
			NetInputFrame newFrame = new NetInputFrame();
			GetCurrentNetFrame(ref newFrame);
			m_ClientInputList.Add(newFrame);
		}
	}


	void OnFireLoadoutNetwork(ref int LoadoutSlotIndexOut, ref bool FireTrigger  ) // SERVER OR LOCAL CLIENT
	{
		NetworkManager.RPC(networkView, "FWS", uLink.RPCMode.Server, LoadoutSlotIndexOut, FireTrigger, transform.eulerAngles.z);
	}

	/// <summary>
	/// The server accepts fire only from itself or the owning player. The client's z rotation is
	/// copied first, except while a live target is set or swivel mode is on.
	/// </summary>
	[RPC]
	void FWS( int LoadoutSlotIndexOut, bool FireTrigger, float z, uLink.NetworkMessageInfo info ) // SERVER
	{
		// Rotate ourselves to where client reports its rotation to reduce snapping
		if (uLink.Network.isServerOrCellServer) {

			if (info.sender != uLink.Network.player &&
				(m_PlayerNode == null || info.sender != m_PlayerNode.m_NetworkPlayer)) {
				Debug.LogWarning("Client Sent Fire For Object It Does Not Own: " + info.sender);
				return;
			}

			if( null == m_LiveTarget && !m_SwivelMode)
			{
				// Only if we are not live camera aiming
				Vector3 euler = transform.eulerAngles;
				euler.z = z;
				transform.eulerAngles = euler;
			}
			
			bool isFromNetwork = false;
			Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref isFromNetwork, true);

		} else {
			Debug.LogError("Client Received FireWeaponOnServer for some reason");
		}
	}

	/// <summary>
	/// Includes this object's own player. A player with no scope entry counts as in scope.
	/// </summary>
	private bool GetPlayersWithinScope(out List<NetworkPlayerWrapper> players)
	{
		players = new List<NetworkPlayerWrapper>();
		ScopeStatus currStat;
		foreach (PlayerNode player in NetworkObject.sm_Self.m_PlayerList)
		{
			if (!player.IsDisconnected() &&
				player.m_NetworkPlayer != uLink.NetworkPlayer.unassigned && 
				(m_ScopedPlayers.TryGetValue(player.m_NetworkPlayer.GetHashCode(), out currStat) == false ||
				currStat.InScope))
			{
				players.Add(new NetworkPlayerWrapper(ref player.m_NetworkPlayer));
			}
		}

		return players.Count > 0;
	}

	/// <summary>
	/// The object's own player is left out unless IncludeSelf is set. A player with no entry counts
	/// as in scope and near. Near and far are exclusive subsets of playersAll.
	/// </summary>
	private bool GetPlayersWithinScope(out List<NetworkPlayerWrapper> playersAll, out List<NetworkPlayerWrapper> playersNear,
		out List<NetworkPlayerWrapper> playersFar, bool IncludeSelf)
	{
		playersAll = new List<NetworkPlayerWrapper>();
		playersNear = new List<NetworkPlayerWrapper>();
		playersFar = new List<NetworkPlayerWrapper>();

		uLink.NetworkViewID ourViewID = networkView.viewID;

		ScopeStatus currStat;
		foreach (PlayerNode player in NetworkObject.sm_Self.m_PlayerList)
		{
			if (player.IsDisconnected() ||
				player.m_NetworkPlayer == uLink.NetworkPlayer.unassigned ||
				(!IncludeSelf && player.m_PlayerViewID == ourViewID))
			{
				continue;
			}

			if (m_ScopedPlayers.TryGetValue(player.m_NetworkPlayer.GetHashCode(), out currStat) == false) {
				currStat = new ScopeStatus();
			}

			if (currStat.InScope)
			{
				playersAll.Add(new NetworkPlayerWrapper(ref player.m_NetworkPlayer));
				if (currStat.WithinScopeDistance)
				{
					playersNear.Add(new NetworkPlayerWrapper(ref player.m_NetworkPlayer));
				} else {
					playersFar.Add(new NetworkPlayerWrapper(ref player.m_NetworkPlayer));
				}
			}
		}

		return playersAll.Count > 0;
	}

	void RPCWithinScope(string rpcName, params object[] args)
	{
		if (uLink.Network.isServerOrCellServer)
		{
			if (networkView.viewID == uLink.NetworkViewID.unassigned) {
				Debug.LogWarning("Obj missing viewID: " + gameObject.name);
			} else {
				List<NetworkPlayerWrapper> players;
				if (GetPlayersWithinScope(out players)) {
					NetworkManager.RPC(networkView, rpcName, players, args);					
				}
			}
		}
	}

	void RPCWithinScopeAndDistance(string rpcName, params object[] args)
	{
		if (uLink.Network.isServerOrCellServer)
		{
			if (networkView.viewID == uLink.NetworkViewID.unassigned) {
				Debug.LogWarning("Obj missing viewID: " + gameObject.name);
			} else {
				List<NetworkPlayerWrapper> playersAll;
				List<NetworkPlayerWrapper> playersNear;
				List<NetworkPlayerWrapper> playersFar;
				GetPlayersWithinScope(out playersAll, out playersNear, out playersFar, false);

				// Only sending to players in scope and near
				if (playersNear.Count > 0) {
					NetworkManager.RPC(networkView, rpcName, playersNear, args);
				}
			}
		}
	}

	void UnreliableRPCWithinScope(string rpcName, params object[] args)
	{
		if (uLink.Network.isServerOrCellServer)
		{
			if (networkView.viewID == uLink.NetworkViewID.unassigned) {
				Debug.LogWarning("Obj missing viewID: " + gameObject.name);
			} else {
				List<NetworkPlayerWrapper> players;
				if (GetPlayersWithinScope(out players)) {
					NetworkManager.UnreliableRPC(networkView, rpcName, players, args);
				}
			}
		}
	}

	void UnreliableRPCWithinScopeAndDistance(string rpcName, params object[] args)
	{
		if (uLink.Network.isServerOrCellServer)
		{
			if (networkView.viewID == uLink.NetworkViewID.unassigned) {
				Debug.LogWarning("Obj missing viewID: " + gameObject.name);
			} else {
				List<NetworkPlayerWrapper> playersAll;
				List<NetworkPlayerWrapper> playersNear;
				List<NetworkPlayerWrapper> playersFar;
				
				GetPlayersWithinScope(out playersAll, out playersNear, out playersFar, false);

				if (playersNear.Count > 0)
				{
					NetworkManager.UnreliableRPC(networkView, rpcName, playersNear, args);
				}
			}
		}
	}

	void OnFireLoadoutOverNetwork(ref int LoadoutSlotIndexOut, ref bool FireTrigger) // SERVER
	{
		uLink.NetworkView OurNetworkView = networkView;
		if (null != OurNetworkView)
		{
			if (uLink.Network.isServerOrCellServer)
			{
				RPCWithinScopeAndDistance("FWC", LoadoutSlotIndexOut, FireTrigger, transform.eulerAngles.z);
			}
		}
	}

	/// <summary>
	/// Only non-owning clients act on this, and only within 500 units of the camera in the XY
	/// plane.
	/// </summary>
	[RPC]
	void FWC( int LoadoutSlotIndexOut, bool FireTrigger, float z) // SERVER -> CLIENTS
	{
		if (!uLink.Network.isClient ||
			uLink.Network.status != uLink.NetworkStatus.Connected)
			return;

		if (!m_IsLocalClient) {

			// Simple distance check
			// We dont want to play a lot of sounds super far away cause that could lag the client
			if ( Camera.main )
            {
                Vector3 distToCam = transform.position - Camera.main.transform.position;
                distToCam.z = 0.0f;
                if (distToCam.sqrMagnitude > 500 * 500)
                    return;
			}

			if( null == m_LiveTarget && !m_SwivelMode)
			{
				// Only if we are not live camera aiming
				// Rotate ourselves to where client reports its rotation to reduce snapping
				Vector3 euler = transform.eulerAngles;
				euler.z = z;
				transform.eulerAngles = euler;
			}

			bool isFromNetwork = true;
			Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref isFromNetwork, true);

			// This emitts one frame of shooting
			FireTrigger = false;
			Messenger<int, bool, bool>.Broadcast(gameObject, "FireLoadoutTrigger", ref LoadoutSlotIndexOut, ref FireTrigger, ref isFromNetwork, true);
		} else {
			Debug.LogError("Client received FireWeaponsOnClient for its own object for some reason");
		}
	}

	public void SetPrefabIndex(int NewIndex)
	{
		m_PrefabIndex = NewIndex;
	}
	
	public int GetPrefabIndex()
	{
		return m_PrefabIndex;
	}

	public void SetIsLocalClient(bool IsLocalClient)
	{
		m_IsLocalClient = IsLocalClient;
	}
	
	public bool GetIsLocalClient()
	{
		return m_IsLocalClient;
	}

	public bool GetIsCheaterSuspect()
	{
		return m_SuspectSpeedHack;
	}
	
	[RPC]
	protected void RPCSetNewWarpPosition(Vector3 NewPosition)
	{
		if (uLink.Network.isClient &&
			uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			if(null != m_RigidBody)
			{
				TrailEffect.KillExistingTrailEffects(gameObject);

				m_RigidBody.MovePosition(NewPosition);
				m_RigidBody.velocity = Vector3.zero;
			}
		}
	}

	[RPC]
	protected void SSCtr(bool isASuspect)
	{
		if (uLink.Network.isClient &&
			uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			m_SuspectSpeedHack = isASuspect;
		}
	}

	void OnForceFollow( ref GameObject NewFollowObject )
	{
		if (null != NewFollowObject)
		{
			m_NeverCorrect = true;
		}
		else
		{
			m_NeverCorrect = false;
		}
	}

	/// <summary>
	/// On the server this tells clients to destroy the whole object, while only this component is
	/// removed locally.
	/// </summary>
	void OnForGameVisualOnly()
	{
		if ( uLink.Network.isServerOrCellServer && null != networkView )
		{
			NetworkManager.RPC(networkView, "CDV", uLink.RPCMode.Others );
		}

		Destroy(this);
	}

	void OnSetPlayerNode(ref PlayerNode node)
	{
		m_PlayerNode = node;
		m_IsDeveloper = GlobalSettings.IsDev; // cache value (actual property reads playerprefs) can be expensive
		m_SpeedHack.NeedReset = true; // re-init various speedhack check timers
	}

	void OnGetIsPlayer(ref bool isPlayer)
	{
		isPlayer = useInitialPlayerData;
	}

	void OnSetMapReveal(ref bool reveal)
	{
		if (null != m_PlayerNode)
		{
			m_PlayerNode.m_RevealMap = reveal;
		}
	}

	/// <summary>
	/// Server side, player objects only. The speed check is held off for c_WarpPositionCheckBuffer
	/// seconds and rebaselined, and ApplyServerFrame starts the warp position check.
	/// </summary>
	void OnWarped(ref Vector3 warpPosition, ref float warpDistance, ref bool warpIsQueued)
	{

		if(uLink.Network.isServerOrCellServer && m_PlayerNode != null)
		{
			m_LastWarpPosition = warpPosition;
			m_LastWarpDistance = warpDistance;
			m_LastWarpTime = uLink.NetworkTime.serverTime;
			m_LastWarpQueued = warpIsQueued;
			m_NeedWarpCheck = true;
			m_SpeedHack.CheckTime = uLink.NetworkTime.serverTime + c_WarpPositionCheckBuffer; // add 2 seconds buffer (client frames) so checks hold off until confirmation else we ban on warp out
			m_SpeedHack.NeedReset = true;
		}		
	}

	void OnUpdateTargetObject(ref GameObject TargetGameObject)
	{
		// Client RPC to server, requesting a target object following
		if (!uLink.Network.isServerOrCellServer &&
			m_PlayerNode != null &&
			m_PlayerNode.m_IsMe)
		{
			uLink.NetworkView TargetNView = (TargetGameObject != null) ? TargetGameObject.GetComponent<uLink.NetworkView>() : null;
			uLink.NetworkViewID targetViewID = ((TargetNView != null) ? TargetNView.viewID : uLink.NetworkViewID.unassigned);
			NetworkManager.RPC(networkView, "UT", uLink.RPCMode.Server, targetViewID);
		}
	}

	void OnGetLiveTarget(ref Transform target)
	{
		if (null != m_LiveTarget)
		{
			target = m_LiveTarget.transform;
		}
	}

	void UpdateLiveTargetRotation()
	{
		Transform r_tLiveTarget = m_LiveTarget.transform;
		InputHandler.CalculateAndSetDesiredRotation(r_tLiveTarget, gameObject);
	}

	/// <summary>
	/// The server checks ownership, applies the target and relays it to the others. The owning
	/// client skips the relayed call.
	/// </summary>
	[RPC]
	protected void UT(uLink.NetworkViewID NViewIDTarget, uLink.NetworkMessageInfo info)
	{
		if (uLink.Network.isServerOrCellServer && info.sender != uLink.Network.player &&
			(m_PlayerNode == null || info.sender != m_PlayerNode.m_NetworkPlayer))
		{
			Debug.LogWarning("Client Sent Target For Object It Does Not Own: " + info.sender);
			return;
		}
		if (uLink.Network.isServerOrCellServer || m_PlayerNode == null || !m_PlayerNode.m_IsMe)
		{
			GameObject objTarget = null;
			if (NViewIDTarget != uLink.NetworkViewID.unassigned)
			{
				Messenger<uLink.NetworkViewID, GameObject>.BroadcastToAllListeners("GetSpawnedFromInstance", ref NViewIDTarget, ref objTarget);
			}
			m_LiveTarget = objTarget;

			if (uLink.Network.isServerOrCellServer)
			{
				NetworkManager.RPC(networkView, "UT", uLink.RPCMode.Others, NViewIDTarget);
			}
		}
	}

	void OnSwivelModeActive(ref bool SwivelMode)
	{
		if (!uLink.Network.isServerOrCellServer && m_PlayerNode != null && m_PlayerNode.m_IsMe)
		{
			NetworkManager.RPC(networkView, "SM", uLink.RPCMode.Server, SwivelMode);
		}
	}

	/// <summary>
	/// Same flow as UT: the server checks ownership, applies the mode and relays it, and the owning
	/// client skips the echo.
	/// </summary>
	[RPC]
	protected void SM(bool Active, uLink.NetworkMessageInfo info)
	{
		if (uLink.Network.isServerOrCellServer && info.sender != uLink.Network.player &&
			(m_PlayerNode == null || info.sender != m_PlayerNode.m_NetworkPlayer))
		{
			Debug.LogWarning("Client Sent Swivel For Object It Does Not Own: " + info.sender);
			return;
		}
		if (uLink.Network.isServerOrCellServer || m_PlayerNode == null || !m_PlayerNode.m_IsMe)
		{
			m_SwivelMode = Active;

			if (uLink.Network.isServerOrCellServer)
			{
				NetworkManager.RPC(networkView, "SM", uLink.RPCMode.Others, m_SwivelMode);
			}
		}
	}

    [RPC]
    protected void CDV()
    {
        if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected) {
			Messenger.Broadcast(gameObject, "PrepareForSilentDeath");
            Destroy(gameObject);
        }
    }

	#endregion
}
