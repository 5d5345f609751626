using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Holds one pool, either health or mana, for a game object. Other components reach it through
/// Messenger keys on the same object, and every handler ignores requests whose Type differs from
/// m_EnergyType. Damage, healing, death handling and regeneration run only on the server, offline
/// or on a client that is not connected.
/// </summary>
[RequireComponent(typeof(PrefabPointer))]
public class EnergyPool : MonoBehaviour 
{	
	public enum Type { HEALTH, MANA, NONE }
	public Type m_EnergyType;
	
	/// <summary>
	/// Message payload for "AlterEnergy". Destroyed is filled in by the handler.
	/// </summary>
	public class AlterEnergyParams
	{
		public Type EnergyType;
		public float EnergyDelta;
		public GameObject Instigator;
		public string DamageDisplay;
		public Projectile ProjectileRef;
		public int Team;
		public bool IsAOE;
		public bool Destroyed;
	}

	public bool m_ImmuneToHeal = false;
	public bool m_CanHaveDepotInvulnerability;
	
	// these effects are by reference so that all instances of energy pools of this type use the same effects
	public BasicEffect m_MediumDamageEffect;
	public BasicEffect m_DamagedIntoMediumDamageEffect;
	public BasicEffect m_HighDamageEffect;
	public BasicEffect m_DamagedIntoHighDamageEffect;
	public float m_Current = 1000;
	public float m_Max = 1000;
	
	public float m_BonusPerLevel = 50;
	public float m_RegenerationAmount = 20;
	public float m_RegenerationInterval = 1;
	public float m_DepotRegenModifier = 5;
	public float m_ServerLastSent = -1;
	
	public Alert.AlertType alertOnDamageType;
	public Alert.AlertType alertOnDestroyType;
	
	public float m_MediumDamageRatio = .5f;
	public float m_HighDamageRatio = .25f;
	
	private float	m_CurrentAtInit;
	private float	m_CurrentMaxBonus;
	private float	m_CurrentMaxAdd;
	private float 	m_CurrentMaxAddPercent;
	private float	m_CurrentRegenerationAmountAdd;
	private float	m_CurrentDamageReductionAdd;//damage reduction is a per-pool status and represents an added, oppositional delta adjustment for subsequent damage instances
	private float	m_DamageFactor = 1.0f;
	private float	m_RepairFactor = 1.0f;
	private float	m_EnergyCollectableBoost;

	private Timer	m_RegenerationTimer;
	private Timer	m_AlertSpazTimer;
	
	private int m_TeamID = -1;
	private bool m_InsideDepot;
	private bool m_Invulnerable;
		
	private bool m_HasDepotInvulnerability;
	
	private Dictionary<int, float> m_ProjectileCollisionCooldown = new Dictionary<int, float>();
	
	private bool m_IsDead;
	private bool m_EnabledAtAwake = true;
	private BasicEffect		m_MediumDamageEffectInstance;
	private BasicEffect 	m_DamagedIntoMediumDamageEffectInstance;
	private BasicEffect		m_HighDamageEffectInstance;
	private BasicEffect 	m_DamagedIntoHighDamageEffectInstance;
	
	private AggroList m_Aggro;
	private Dictionary<PlayerNode, float> m_DamageFromPlayers = new Dictionary<PlayerNode, float>();
	private Dictionary<Projectile, float> m_DamageFromProjectiles = new Dictionary<Projectile, float>();
	
	private System.Collections.Hashtable m_ProjectileTimers;
	private System.Collections.Hashtable m_ProjectileTimersKeyRemoval;//used to store keys to remove after first pass
	private bool m_DoNetworkUpdates;
	
	private bool m_UpdatedProjectileTimersThisFrame;

	private PlayerNode 			m_PlayerNode;
	private CapitalShieldsPool 	m_CapitalShields;
	private NetherGate			m_NetherGate;
	private Projectile 			m_Projectile;
	private uLink.NetworkView 	m_NetworkView;
	private NetworkHints		m_NetworkHints;
	
	/////////////////////////////////////////////
	// Monobehavior functions

	public void Awake()
	{
		// Saved so PoolAwake can restore the enabled state a pooled object had at spawn.
		m_EnabledAtAwake = this.enabled;
		m_CurrentAtInit = m_Current;
		
		// Ratios are fractions of the max including bonuses.
		m_MediumDamageRatio = Mathf.Clamp(m_MediumDamageRatio, 0, 1);
		m_HighDamageRatio = Mathf.Clamp(m_HighDamageRatio, 0, 1);
		
		// safeguard against the ratios being misconfigured
		m_MediumDamageRatio = Mathf.Max( m_MediumDamageRatio, m_HighDamageRatio );
		
		m_Aggro = this.gameObject.GetComponent<AggroList>();
		
		m_Projectile = this.gameObject.GetComponent<Projectile>();
		
		m_CapitalShields = GetComponent<CapitalShieldsPool>();
		
		m_NetherGate = GetComponent<NetherGate>();
		
		m_NetworkView = this.GetComponent<uLink.NetworkView>();
		
		m_NetworkHints = this.GetComponent<NetworkHints>();
		
		if( null == gameObject.GetComponent<EnergyPoolRPCHandler>() && null != m_NetworkView )
		{			
			gameObject.AddComponent( typeof( EnergyPoolRPCHandler ) );
		}
		
		Init();
	}
	
	public void PoolAwake()
	{
		Init();
		if( this.enabled != m_EnabledAtAwake )
		{
			this.enabled = m_EnabledAtAwake;
		}
		
		if( this.enabled )
		{
			// Unity calls Start only once per instance, so a reused pooled object has it invoked
			// again here, and only if enabled.
			Invoke( "Start", 0.0f );
		}
	}
	
	private void Init()
	{
		m_PlayerNode = null;
		m_IsDead = false;
		
		// Also runs on pooled reuse, so energy returns to its spawn value, capped by the current
		// max.
		m_Current = Mathf.Min(m_CurrentAtInit, GetMaxWithBonus());
		
		m_RegenerationTimer = new Timer(m_RegenerationInterval, true);
		
		m_ProjectileTimers = new System.Collections.Hashtable();
		m_ProjectileTimersKeyRemoval = new System.Collections.Hashtable();
		
		m_ProjectileCollisionCooldown = new Dictionary<int, float>();
	}
	
	public void Start()
	{
		Messenger<int>.Broadcast(this.gameObject, "GetTeam", ref m_TeamID, true);
		
		// Comparing against a full pool makes a pool that starts low show its damage effects at
		// once. For example, with max 1000, current 200 and a high ratio of 0.25, the high-damage
		// effect starts.
		UpdateDamageEffects(GetMaxWithBonus());
		
		Messenger<PlayerNode>.Broadcast(this.gameObject, "GetPlayerNode", ref m_PlayerNode, true);
		
		// On realm items like Capital ships (especially on respawn), the player's Team/Player Node wasn't being established until after the pool was done Starting, so we were seeing the Energy altered Notification before Team/Player Node were properly set.
		// Spawn lots of capital ships and have them just lazily Invoke a DelayedStart on the pool as well.
		Invoke("DelayedStart", 0.0f);
	}
	
	public void DelayedStart()
	{
		SendEnergyAlteredNotification();
	}
	
	public void OnEnable()
	{
		Messenger<AlterEnergyParams>.AddListener(this.gameObject, "AlterEnergy", OnAlterEnergy);
		
		Messenger<Type, float>.AddListener(this.gameObject, "GetCurrentEnergy", OnGetCurrentEnergy);
		Messenger<Type, float>.AddListener(this.gameObject, "GetMaxEnergy", OnGetMaxEnergy);
		Messenger<Type, float>.AddListener(this.gameObject, "GetEnergyPercent", OnGetEnergyPercent);
		

		Messenger<Type, float>.AddListener(this.gameObject, "AddDamageAdjust", OnAddDamageAdjust);
		Messenger<Type, float>.AddListener(this.gameObject, "AddRepairAdjust", OnAddRepairAdjust);
		
		Messenger<Type, PlayerNode, float>.AddListener(this.gameObject, "GetDamageFromPlayer", OnGetDamageFromPlayer);
		Messenger<Type, float>.AddListener(this.gameObject, "GetDamageFromAllPlayers", OnGetDamageFromAllPlayers);
		Messenger<Type, Projectile, float>.AddListener(this.gameObject, "GetDamageFromProjectilePrefab", OnGetDamageFromProjectilePrefab);
		Messenger<Type, List<Projectile>, float>.AddListener(this.gameObject,"GetDamageFromProjectilePrefabsOtherThan", OnGetDamageFromProjectilePrefabsOtherThan);
		
		Messenger<Type, float>.AddListener(this.gameObject, "AddMaxEnergy", OnAddMaxEnergy);
		Messenger<Type, float>.AddListener(this.gameObject, "AddMaxEnergyPercent", OnAddMaxEnergyPercent);
		Messenger<Type, float>.AddListener(this.gameObject, "AddEnergyRegen", OnAddEnergyRegen);
		Messenger<Type, float>.AddListener(this.gameObject, "AddDamageReduce", OnAddDamageReduce);
		
		Messenger<Type, float>.AddListener(this.gameObject, "AddEnergyCollectableBoost", OnAddEnergyCollectableBoost);
		Messenger<Type, float>.AddListener(this.gameObject, "GetEnergyCollectableBoost", OnGetEnergyCollectableBoost);

		Messenger<Projectile, Type, bool>.AddListener(this.gameObject, "CanProjectileCollide", OnCanProjectileCollide);
		
		Messenger<Type, bool>.AddListener(this.gameObject, MsgKeys.SetInvulnerable, OnSetInvulnerable);
		Messenger<Type, bool>.AddListener(this.gameObject, MsgKeys.GetInvulnerable, OnGetInvulnerable);
		
		Messenger<Type, float>.AddListener(this.gameObject, "AddEnergy", OnAddEnergy);
		Messenger<GameObject>.AddListener(this.gameObject, "CompletelyFillEnergy", OnCompletelyFillEnergy);
		
		Messenger<Depot.DepotDefinition, int, int>.AddListener(this.gameObject, "DepotEntered", OnSetInDepot);
		Messenger<Depot.DepotDefinition, int, int>.AddListener(this.gameObject, "DepotExited", OnSetOutDepot);
		Messenger<bool, Type>.AddListener( this.gameObject, MsgKeys.GetDepotInvulnerable, OnGetDepotInvulnerable );
		
		Messenger.AddListener(this.gameObject, "GainLevel", OnGainLevel);
		
		Messenger<int>.AddListener(this.gameObject, "LevelAltered", OnLevelAltered);
		
		Messenger<int>.AddListener(this.gameObject, "SetTeam", OnSetTeam);

		Messenger<GameObject, PlayerNode, float>.AddListener(this.gameObject, "PlayerDied", OnPlayerDied);
				
		Messenger<int, string, string>.AddListener(this.gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
	}
	
	
	public void OnDisable()
	{
		Messenger<AlterEnergyParams>.RemoveListener(this.gameObject, "AlterEnergy", OnAlterEnergy);
		
		Messenger<Type, float>.RemoveListener(this.gameObject, "GetCurrentEnergy", OnGetCurrentEnergy);
		Messenger<Type, float>.RemoveListener(this.gameObject, "GetMaxEnergy", OnGetMaxEnergy);
		Messenger<Type, float>.RemoveListener(this.gameObject, "GetEnergyPercent", OnGetEnergyPercent);
		

		Messenger<Type, float>.RemoveListener(this.gameObject, "AddDamageAdjust", OnAddDamageAdjust);
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddRepairAdjust", OnAddRepairAdjust);
		
		Messenger<Type, PlayerNode, float>.RemoveListener(this.gameObject, "GetDamageFromPlayer", OnGetDamageFromPlayer);
		Messenger<Type, float>.RemoveListener(this.gameObject, "GetDamageFromAllPlayers", OnGetDamageFromAllPlayers);
		Messenger<Type, Projectile, float>.RemoveListener(this.gameObject, "GetDamageFromProjectilePrefab", OnGetDamageFromProjectilePrefab);
		Messenger<Type, List<Projectile>, float>.RemoveListener(this.gameObject, "GetDamageFromProjectilePrefabsOtherThan", OnGetDamageFromProjectilePrefabsOtherThan);
		
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddMaxEnergy", OnAddMaxEnergy);
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddMaxEnergyPercent", OnAddMaxEnergyPercent);
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddEnergyRegen", OnAddEnergyRegen);
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddDamageReduce", OnAddDamageReduce);
		

		Messenger<Type, float>.RemoveListener(this.gameObject, "AddEnergyCollectableBoost", OnAddEnergyCollectableBoost);
		Messenger<Type, float>.RemoveListener(this.gameObject, "GetEnergyCollectableBoost", OnGetEnergyCollectableBoost);

		Messenger<Projectile, Type, bool>.RemoveListener(this.gameObject,"CanProjectileCollide", OnCanProjectileCollide);
		
		Messenger<Type, bool>.RemoveListener(this.gameObject, MsgKeys.SetInvulnerable, OnSetInvulnerable);
		Messenger<Type, bool>.RemoveListener(this.gameObject, MsgKeys.GetInvulnerable, OnGetInvulnerable);
		
		Messenger<Type, float>.RemoveListener(this.gameObject, "AddEnergy", OnAddEnergy);
		Messenger<GameObject>.RemoveListener(this.gameObject, "CompletelyFillEnergy", OnCompletelyFillEnergy);
		
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener(this.gameObject, "DepotEntered", OnSetInDepot);
		Messenger<Depot.DepotDefinition, int, int>.RemoveListener(this.gameObject, "DepotExited", OnSetOutDepot);
		Messenger<bool, Type>.RemoveListener( this.gameObject, MsgKeys.GetDepotInvulnerable, OnGetDepotInvulnerable );
		
		Messenger.RemoveListener(this.gameObject, "GainLevel", OnGainLevel);

		Messenger<int>.RemoveListener(this.gameObject, "LevelAltered", OnLevelAltered);
		
		Messenger<int>.RemoveListener(this.gameObject, "SetTeam", OnSetTeam);
		
		Messenger<GameObject, PlayerNode, float>.RemoveListener(this.gameObject, "PlayerDied", OnPlayerDied);

		Messenger<int, string, string>.RemoveListener(this.gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
		
		this.CancelInvoke();
	}
	
	public void Update()
	{
		// Connected clients don't regenerate on their own; the server drives the energy.
		if( ( !uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected ) && CanRegenerate() )
		{
			m_RegenerationTimer.Update(Time.deltaTime);
			
			if(m_RegenerationTimer.GetIsElapsed())
			{
				// Added regeneration can lower the amount but never below 0.
				float RegenBase = Mathf.Max(m_RegenerationAmount + m_CurrentRegenerationAmountAdd, 0);
				if( m_InsideDepot )
				{
					ReportEnergyDepoted();
					RegenBase *= m_DepotRegenModifier;
					// The absolute value keeps depot regeneration a heal even if
					// m_DepotRegenModifier is negative.
					RegenBase = Mathf.Abs(RegenBase);
				}
				
				bool destroyed;
				TryToAlterEnergy(ref RegenBase, gameObject, string.Empty, null, -1, false, false, out destroyed);
				
				// TryToAlterEnergy will not alter our energy if we were received AoE from the same entity, etc. So don't reset the timer until we were actually able to ... er ... regenerate.
				if( !GetIsFull() )
				{
					m_RegenerationTimer.Reset();
				}
			}
		}
		
		if( !uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected )
		{
			UpdateProjectileTimers();
		}
		
		// Spazzy-ticks are only used locally.
		
		if(m_AlertSpazTimer != null)
		{
			m_AlertSpazTimer.Update(Time.deltaTime);
			
			if(m_AlertSpazTimer.GetIsElapsed())
			{
				m_AlertSpazTimer = null;
			}
		}
	}
	
	void LateUpdate()
	{
		// Re-arms the once-per-frame guard for UpdateProjectileTimers.
		m_UpdatedProjectileTimersThisFrame = false;
	}
	
	void OnDestroy()
	{
		// Stays true if no listener answers. The player node's spawned object is cleared only when
		// the game is over. Otherwise only a warning is logged.
		bool gameExiting = true;
		Messenger<bool>.BroadcastToAllListeners("IsGameOver", ref gameExiting);
		
		if(m_PlayerNode != null)
		{
			if(m_PlayerNode.m_SpawnedObject != null)
			{
				if(!gameExiting)
				{
				  Debug.LogWarning("Had Non-null spawned object in player node at time of Energy Pool destruction (" + gameObject.name + ")");
				}
				else
			    {
			      m_PlayerNode.m_SpawnedObject = null;
				}
			}
		}
	}
	
	/////////////////////////////////////////////
	// Incoming Messages
	
	public void OnSetInvulnerable(ref Type energyType, ref bool Invulnerable)
	{
		if (energyType == m_EnergyType)
		{
			m_Invulnerable = Invulnerable;
		}
	}
	
	public void OnGetInvulnerable(ref Type energyType, ref bool Invulnerable)
	{
		if (energyType == m_EnergyType)
		{
			Invulnerable = m_Invulnerable;
		}
	}
	
	/// <summary>
	/// Determines whether this player ship has depot invulnerability (not including bases)
	/// </summary>
	/// <param name='DepotInvulnerable'>
	/// Reference to depot invulnerable bool
	/// </param>
	/// <param name='EnergyType'>
	/// Reference to EnergyType (should be Health)
	/// </param>
	public void OnGetDepotInvulnerable( ref bool DepotInvulnerable, ref Type EnergyType )
	{
		if( m_EnergyType == EnergyType )
		{
			DepotInvulnerable = m_HasDepotInvulnerability;
		}
	}
	
	public void OnAddDamageAdjust(ref Type EnergyType, ref float Adjustment)
	{
		if(EnergyType == m_EnergyType)
		{
			m_DamageFactor += Adjustment;
		}
	}
	
	public void OnAddRepairAdjust(ref Type EnergyType, ref float Adjustment)
	{
		if(EnergyType == m_EnergyType)
		{
			m_RepairFactor += Adjustment;
		}
	}
	
	public void OnGainLevel()
	{
		CalculateCurrentMaxBonus();
		float _default = -1.0f;
		bool destroyed = false;
		TryToAlterEnergy(ref _default, null, string.Empty, null, -1, false, false, out destroyed);
	}
	
	public void OnLevelAltered(ref int newLevel)
	{
		// bypass the level gain check
		OnGainLevel();
	}
	
	public void OnSetTeam(ref int Team)
	{
	  m_TeamID = Team;
	}
	
	private void OnPlayerDied(ref GameObject DeadPlayer, ref PlayerNode DeadPlayerNode, ref float RespawnTime)
	{
		// Any player's death zeroes that player's damage tally but keeps the entry. Only the
		// owning node's death marks this pool dead.
		if (DeadPlayerNode != null)
		{
			m_DamageFromPlayers[DeadPlayerNode] = 0;
		
		
			if(DeadPlayerNode == m_PlayerNode)
			{
				m_IsDead=true;
			}
		}
	}
	
	private void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
	{
		// Ends regeneration once the match result is shown.
		m_RegenerationAmount = 0;
	}
	
	///GetDamageFromPlayer
	/// Msg key provided by BoHealthMeterDisplay
	/// <param>EnergyPool.Type EnergyType - specifies whether this is called on the mana or health pool</param>
	/// <param>PlayerNode QueryPlayerNode - The PlayerNode responsible (we'll check the dictionary for his PlayerNode's historic damage to us)</param>
	/// <param>float Damage - Return parameter for damage. Will set this to zero if we can't find a starting damage value from the player in our dictionary.</param>
	/// <retval>Message sets Damage parameter</retval>
	private void OnGetDamageFromPlayer(ref Type EnergyType, ref PlayerNode QueryPlayerNode, ref float Damage)
	{
		if(EnergyType == m_EnergyType && QueryPlayerNode != null)
		{
			if(!m_DamageFromPlayers.ContainsKey(QueryPlayerNode))
			{
				Damage = 0.0f;
			}
			else
			{
				Damage = m_DamageFromPlayers[QueryPlayerNode];
			}
		}
	}
	
	///GetDamageFromAllPlayers
	/// Msg key provided by BoHealthMeterDisplay
	/// <param>EnergyPool.Type EnergyType - specifies whether this is called on the mana or health pool</param>
	/// <param>float Damage - Return parameter for damage. Will be the sum of all damage from all player instigators.</param>
	/// <retval>Message sets Damage parameter</retval>
	private void OnGetDamageFromAllPlayers(ref Type EnergyType, ref float Damage)
	{
		if(EnergyType != m_EnergyType)
		{
			return;
		}
		
		// Overwrites the caller's value, unlike the "other than" query, which adds to it.
		Damage = 0.0f;
		
		foreach(KeyValuePair<PlayerNode,float> kvp in m_DamageFromPlayers)
		{
			Damage = Damage + kvp.Value;
		}
	}
	
	///GetDamageFromProjectilePrefab
	/// Msg key provided by BoHealthMeterDisplay (with VS Scorecard)
	/// <param>EnergyPool.Type EnergyType - Which pool are we interested in (health or mana)</param>
	/// <param>Projectile QueryProjectilePrefab - The PREFAB of the projectile (ball, rocket, cloak, etc.)
	///                                            The call to track damage is made on GetMyPrefabProjectile of the actual instance.</param>
	/// <param>float Damage - damage dealt by this particular projectile. This parameter will be set to zero if we can't find an entry for damage for this projectile.</param>
	/// <retval>Message sets the Damage parameter</retval>
	private void OnGetDamageFromProjectilePrefab(ref Type EnergyType, ref Projectile QueryProjectilePrefab, ref float Damage)
	{
		if( ( EnergyType == m_EnergyType )
			&& ( null != QueryProjectilePrefab ) )
		{
			if( !m_DamageFromProjectiles.ContainsKey( QueryProjectilePrefab ) )
			{
				Damage = 0.0f;
			}
			else
			{
				Damage = m_DamageFromProjectiles[QueryProjectilePrefab];
			}
		}
	}
	
	///GetDamageFromProjectilePrefabsOtherThan
	/// Msg key provided by BoHealthMeterDisplay (with VS Scorecard)
	/// <param>EnergyPool.Type EnergyType - Which pool are we interested in (health or mana)</param>
	/// <param> List<Projectile> QueryProjectilePrefabs - a collection of OTHER projectile PREFABS
	///             Details same as single prefab above. Lets the caller let us know he wants our damge from other sources that aren't in the list they've passed in
	/// <param> ref float Damage - damage dealt by all the recorded projectile prefabs not on the list is added to this value.
	/// <retval>Message sets the Damage parameter</retval>
	private void OnGetDamageFromProjectilePrefabsOtherThan(ref Type EnergyType, ref List<Projectile> QueryProjectilePrefabs, ref float Damage)
	{
		if((EnergyType != m_EnergyType) || (null == QueryProjectilePrefabs))
		{
			return;
		}
		
		// Adds onto the caller's Damage without resetting it.
		foreach(KeyValuePair<Projectile,float> kvp in m_DamageFromProjectiles)
		{
			if(!QueryProjectilePrefabs.Contains(kvp.Key))
			{
				Damage = Damage + kvp.Value;
			}
		}
	}
	
	private void OnSetInDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
	{
		// A depot team of -1 counts as everyone's team.
		bool teamed = (DepotTeam == MyTeam || DepotTeam == -1);
		
		if(teamed && (	
					(DepotDef.healsShips && (m_EnergyType == EnergyPool.Type.HEALTH)) || 
			        (DepotDef.rechargesMana && (m_EnergyType == EnergyPool.Type.MANA))
					))
		{
			m_InsideDepot = true;
			//Notify of healing beginning
			if(m_EnergyType == EnergyPool.Type.HEALTH && m_PlayerNode != null && m_EnergyType == EnergyPool.Type.HEALTH)
			{
				GameObject player = gameObject;
				PlayerNode node = m_PlayerNode;
				Messenger<GameObject, PlayerNode>.BroadcastToAllListeners("DepotHealingBeginning", ref player, ref node);
			}
		}
		// Entry and exit use the same condition, so a matching exit always clears what the entry
		// set.
		if((teamed || DepotDef.invulnerabilityIgnoresTeam) && DepotDef.providesInvulnerability && m_CanHaveDepotInvulnerability)
		{
			m_HasDepotInvulnerability = true;
		}
	}
	
	private void OnSetOutDepot(ref Depot.DepotDefinition DepotDef, ref int DepotTeam, ref int MyTeam)
	{
		bool teamed = (DepotTeam == MyTeam || DepotTeam == -1);
		
		if(teamed && ( 
					(DepotDef.healsShips && (m_EnergyType == EnergyPool.Type.HEALTH)) || 
			        (DepotDef.rechargesMana && (m_EnergyType == EnergyPool.Type.MANA))
					))
		{
			m_InsideDepot = false;
			//Notify of healing ending
			if(m_EnergyType == EnergyPool.Type.HEALTH && m_PlayerNode != null && m_EnergyType == EnergyPool.Type.HEALTH)
			{
				GameObject player = gameObject;
				PlayerNode node = m_PlayerNode;
				Messenger<GameObject, PlayerNode>.BroadcastToAllListeners("DepotHealingEnding", ref player, ref node);
			}
		}
		if((teamed || DepotDef.invulnerabilityIgnoresTeam) && DepotDef.providesInvulnerability && m_CanHaveDepotInvulnerability)
		{
			m_HasDepotInvulnerability = false;
		}
	}
	
	private void OnAddEnergy(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			bool destroyed;
			// ForceChange lets this bypass m_ImmuneToHeal.
			TryToAlterEnergy(ref Amount, null, string.Empty, null, -1, false, true, out destroyed);
		}
	}
	
	private void OnAddMaxEnergy(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			// Changing the max leaves current energy untouched until the next alteration clamps
			// it.
			m_CurrentMaxAdd += Amount;
			SendEnergyAlteredNotification();
		}
	}
	
	private void OnAddMaxEnergyPercent(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			m_CurrentMaxAddPercent += Amount;
			SendEnergyAlteredNotification();
		}
	}
	
	private void OnAddEnergyRegen(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			m_CurrentRegenerationAmountAdd += Amount;
		}
	}
	
	private void OnAddDamageReduce(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			m_CurrentDamageReductionAdd += Amount;
		}
	}
	
	private void OnAddEnergyCollectableBoost(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			m_EnergyCollectableBoost += Amount;
		}
	}
	
	private void OnGetEnergyCollectableBoost(ref Type type, ref float Amount)
	{
		if(type == m_EnergyType)
		{
			Amount = m_EnergyCollectableBoost;
		}
	}
	
	///Called by projectiles to see if they can collide with us.
	///Mainly used in cases where we want projectiles to be able to hit us repeatedly but at a max frequency (such as with mines)
	private void OnCanProjectileCollide(ref Projectile proj, ref Type type, ref bool canCollide)
	{
		if(type == m_EnergyType)
		{
			// Overwrites whatever the caller passed, so this pool's answer replaces earlier ones
			// for its type.
			canCollide = true;
			
			GameObject myPrefab = proj.GetMyPrefab();
			
			if(null != myPrefab)
			{
				float startTime;
				if(m_ProjectileCollisionCooldown.TryGetValue(myPrefab.GetHashCode(), out startTime))
				{
					// The first hit from a prefab always collides. Later hits need strictly more
					// than m_PrefabCollisionCooldown seconds. For example, with a cooldown of 2
					// after a hit at 10.0, the next collision is allowed only after 12.0.
					canCollide = (Time.time - startTime) > proj.m_PrefabCollisionCooldown;
				}
			}
		}
	}
	
	/////////////////////////////////////////
	// other public stuff
	
	public float GetMaxWithBonus()
	{
		// Example: m_Max 1000, level bonus 100, flat add 200, percent 0.1 gives 1000 + 100 + 200 +
		// 100 = 1400. The percent applies to m_Max only.
		return m_Max + m_CurrentMaxBonus + m_CurrentMaxAdd + (m_Max * m_CurrentMaxAddPercent);
	}
	
	public float GetMaxWithoutBonus()
	{
		return m_Max;
	}
	
	public bool GetIsEmpty()
	{
		return m_Current <= 0.0f;
	}
	
	public bool GetIsFull()
	{
		return m_Current >= GetMaxWithBonus();
	}
	
	public float GetPercentFull()
	{
		return m_Current / GetMaxWithBonus();
	}
	
	public PlayerNode GetPlayerNode()
	{
		return m_PlayerNode;
	}
	
	public void SetPlayerNode(PlayerNode node)
	{
		m_PlayerNode = node;
	}
	
	public void InstallUpgrade(EnergyPool NewValues, bool Initial)
	{
		if(null != NewValues)
		{
			CalculateCurrentMaxBonus();

			m_Max = NewValues.m_Max;
			
			//if we are initializing we want to copy in current energy as well
			if( Initial )
			{
				// Current energy is copied only on the initial install.
				m_Current = NewValues.m_Current;
			}
			
			m_RegenerationAmount = NewValues.m_RegenerationAmount;
			m_RegenerationInterval = NewValues.m_RegenerationInterval;
			
			m_DepotRegenModifier = NewValues.m_DepotRegenModifier;
			
			// The timer is recreated so the new interval applies. This also restarts the count.
			m_RegenerationTimer = new Timer(m_RegenerationInterval, true);
			
			m_MediumDamageRatio = NewValues.m_MediumDamageRatio;
			m_HighDamageRatio = NewValues.m_HighDamageRatio;
			
			float zero = -1.0f;
			bool destroyed;
			TryToAlterEnergy(ref zero, null, string.Empty, null, -1, false, false, out destroyed);
		}
	}

	public bool SubSerializeNetworkView( ref uLink.BitStream stream, ref uLink.NetworkMessageInfo info, bool forceUpdate )
	{
		// We are reading or writing?
		if (stream.isWriting)
		{
			if(uLink.Network.isServerOrCellServer){
				// m_ServerLastSent starts at -1, so the first unforced write always sends. Forced
				// writes leave it untouched, so the next unforced write still compares against the
				// last unforced value.
				if( m_ServerLastSent == m_Current && !forceUpdate )
				{
					return false; // nothing Doing, since I shortcutted.
				}
				else if( !forceUpdate ) // force doesn't mess up our last sent, since it will be delivered.
				{
					m_ServerLastSent = m_Current;
				}
				
				stream.Serialize ( ref m_Current );
			}
			
			// We've done everything we want to, in a valid serialize of some sort, success.
			return true;
		}
		else
		{
			if(uLink.Network.isClient)
			{
				// The value must always be read, even when unchanged, to keep the stream position
				// correct.
				float newCurrent = 0.0f;
				stream.Serialize ( ref newCurrent );
				
				if( newCurrent != m_Current ){
					// A host that is both server and client already holds the authoritative value,
					// so it applies nothing.
					if( !uLink.Network.isServerOrCellServer)
					{
						float before = m_Current;
						
						m_Current = newCurrent;
						UpdateDamageEffects(before);
						SendEnergyAlteredNotification();
					}
				}
			}
			return true;
		}
	}
	
	public void SetDoNetworkUpdates()
	{
		m_DoNetworkUpdates = true;
	}
	
	public void ReportEnergyDepoted()
	{
		if( uLink.Network.isServerOrCellServer )
	    {
    		NetworkManager.RPC( m_NetworkView, "RPCDepotEnergy", uLink.RPCMode.Others, new object[] {m_EnergyType} );
		}
		else
		{
			float x = transform.position.x;
			float y = transform.position.y;
			Messenger<EnergyPool.Type, float, float>.BroadcastToAllListeners( "EnergyDepoted", ref m_EnergyType, ref x, ref y );	
		}
	}
	
	/////////////////////////////////////////
	// helper functions
	
	protected void UpdateProjectileTimers()
	{	
		// Both Update and the AoE check tick these timers. The flag keeps them from advancing by
		// deltaTime twice in one frame, and LateUpdate clears it.
		if(m_UpdatedProjectileTimersThisFrame)
		{
			return;
		}
			
		foreach(int key in m_ProjectileTimers.Keys)
		{
			Timer t = (Timer)m_ProjectileTimers[key];
			if(null != t)
			{
				t.Update(Time.deltaTime);
				
				if(t.GetIsElapsed())
				{
					m_ProjectileTimersKeyRemoval.Add(key, null); // cannot dereference pointer while looping through it
				}
			}
		}
		// Removal is deferred to this second pass because removing from a Hashtable while
		// enumerating its Keys throws.
		foreach(int key in m_ProjectileTimersKeyRemoval.Keys)
		{
			m_ProjectileTimers.Remove(key);
		}
		m_ProjectileTimersKeyRemoval.Clear();
			
		m_UpdatedProjectileTimersThisFrame = true;
	}
	
	private bool IsHighDamage(float EnergyAmount)
	{
		return EnergyAmount <= (m_HighDamageRatio * GetMaxWithBonus());
	}
	
	private bool IsMediumDamage(float EnergyAmount)
	{
		// Medium excludes the high band. For example, with max 1000 and ratios 0.5 and 0.25, high
		// is 250 or less and medium is above 250 up to 500.
		return EnergyAmount <= (m_MediumDamageRatio * GetMaxWithBonus()) && !IsHighDamage(EnergyAmount);
	}
	
	private bool IsAProjectile() 
	{
		return null != m_Projectile;
	}
	
	private void UpdateDamageEffects(float Previous)
	{
		
		bool isHighDamage = IsHighDamage(m_Current);
		bool isMediumDamage = IsMediumDamage(m_Current);
		
		bool wasHighDamage = IsHighDamage(Previous);
		bool wasMediumDamage = IsMediumDamage(Previous);
		
		// Crossing from medium into high stops the medium effects and starts the high ones. The
		// "damaged into" effects play only when energy fell.
		if(isHighDamage && !wasHighDamage)
		{
			m_HighDamageEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_HighDamageEffect);
			
			if(Previous > m_Current)
			{
				m_DamagedIntoHighDamageEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_DamagedIntoHighDamageEffect);
			}
		}
		
		if(isMediumDamage && !wasMediumDamage)
		{
			m_MediumDamageEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_MediumDamageEffect);
			
			if(Previous > m_Current)
			{
				m_DamagedIntoMediumDamageEffectInstance = BasicEffect.PlayEffect(this.gameObject, m_DamagedIntoMediumDamageEffect);
	
				if(null != m_PlayerNode && m_PlayerNode.m_IsMe)
				{
					// Added for "repair with wrench"- first broadcast by "HUDWrenchLaser"
					if(TutorialManager.IsTutorialActive())
						Messenger.BroadcastToAllListeners("TutorialHalfEnergy");
				}
			}
		}
		
		if(!isHighDamage && wasHighDamage)
		{
			BasicEffect.StopEffect(ref m_HighDamageEffectInstance);
			BasicEffect.StopEffect(ref m_DamagedIntoHighDamageEffectInstance);
		}
		
		if(!isMediumDamage && wasMediumDamage)
		{
			BasicEffect.StopEffect(ref m_MediumDamageEffectInstance);
			BasicEffect.StopEffect(ref m_DamagedIntoMediumDamageEffectInstance);
		}
	}
	
	private bool CanRegenerate()
	{
		if(m_RegenerationAmount == 0.0f || m_IsDead)
		{
			return false;
		}
		
		// Positive regeneration runs until full, and negative regeneration drains until empty.
		return (m_RegenerationAmount < 0.0f && !GetIsEmpty()) || (m_RegenerationAmount > 0.0f && !GetIsFull());
	}
	
	/// <summary>
	/// Entry point for damage and healing requests. It applies the change, handles decloaking, and
	/// on the server or offline records per-player and per-prefab damage for projectile-caused
	/// changes.
	/// </summary>
	private void OnAlterEnergy(ref AlterEnergyParams p)
	{		
		Type EnergyType = p.EnergyType;
		
		if (EnergyType != m_EnergyType)
		{
			// not for us
			return;
		}
		
		float EnergyDelta = p.EnergyDelta;
		GameObject Instigator = p.Instigator;
		string DamageDisplay = p.DamageDisplay;
		Projectile ProjectileRef = p.ProjectileRef;
		int Team = p.Team;
		bool IsAOE = p.IsAOE;
		
		//called when the health is changed.
		//he adjusts the energy if the pool is not protected and is damage
		//else if his pool is not full and heals are allowed, then heal
		
		TryToAlterEnergy(ref EnergyDelta, Instigator, DamageDisplay, ProjectileRef, Team, IsAOE, false, out p.Destroyed);
		
		// EnergyDelta now holds the actual change, so hits that were absorbed, ignored or blocked
		// do not decloak.
		if ( 0 > EnergyDelta )
		{
			//they're hits
			bool cloaked = false;
			
			Messenger<bool>.Broadcast(gameObject, "GetIsCloaked", ref cloaked, true);
			
			if (cloaked)
			{
				LoadoutCloak.ECloakType t;
				
				// Self-damage, forced decloak, direct damage and AoE damage each map to their own
				// cloak type.
				if( Instigator == gameObject )
					t = LoadoutCloak.ECloakType.SELF;
		        else
			        t = (null != ProjectileRef && ProjectileRef.m_ForceDecloak) ? LoadoutCloak.ECloakType.FORCE : ((!IsAOE) ? LoadoutCloak.ECloakType.TAKE_DAMAGE : LoadoutCloak.ECloakType.AOE_DAMAGE);
				
				BroadcastMessage("OnDecloak", t, SendMessageOptions.DontRequireReceiver);
				// The server also tells clients to decloak.
				if(uLink.Network.isServerOrCellServer && null != NetworkObject.sm_Self)
				{
					NetworkObject.sm_Self.SendClientDecloak(gameObject, t, true);	
				}
			}
		}

		
		//set the amounts taken damage by  player or projectiles
		//we're reporting actual damage here.
		
		//only process on the server single player or multiplay
		if( !( ( uLink.Network.isServerOrCellServer ) || ( uLink.Network.status == uLink.NetworkStatus.Disconnected ) ) || null == ProjectileRef)
		{
			return;
		}

		GameObject sourceGameObject = gameObject;
		
		if(null != ProjectileRef.GetOriginatingPlayerNode())
		{
			if(!m_DamageFromPlayers.ContainsKey(ProjectileRef.GetOriginatingPlayerNode()))
			{
				// Tallies store damage as a positive number. For example, an actual change of -30
				// adds 30, and a projectile heal lowers the tally.
				m_DamageFromPlayers[ProjectileRef.GetOriginatingPlayerNode()] = 0.0f - EnergyDelta;
			}
			else
			{
				m_DamageFromPlayers[ProjectileRef.GetOriginatingPlayerNode()] = m_DamageFromPlayers[ProjectileRef.GetOriginatingPlayerNode()] - EnergyDelta;
			}
			
			// Attacker and victim statistics and achievements are skipped when this pool belongs
			// to a projectile.
			if(!IsAProjectile())
			{
				ProjectileRef.GetOriginatingPlayerNode().Metrics.Totals.AddDamageDealt(EnergyDelta);
				
				if(EnergyDelta < 0.0f)
				{
					Messenger<GameObject, GameObject, Projectile>.Broadcast(ProjectileRef.GetOriginatingPlayerNode().Achievements.GetListener(Instigator), "AchieveHit", ref sourceGameObject, ref Instigator, ref ProjectileRef, true);
				}
				
				Messenger<GameObject, GameObject, float, Projectile>.Broadcast(ProjectileRef.GetOriginatingPlayerNode().Achievements.GetListener(Instigator), "AchieveDamage", ref sourceGameObject, ref Instigator, ref EnergyDelta, ref ProjectileRef, true);
			}
		}
		
		if(null != m_PlayerNode && !IsAProjectile())
		{
			m_PlayerNode.Metrics.Totals.AddDamageTaken(EnergyDelta);
			Messenger<GameObject, GameObject, float, Projectile>.Broadcast(m_PlayerNode.Achievements.GetListener(gameObject), "AchieveDamaged", ref sourceGameObject, ref Instigator, ref EnergyDelta, ref ProjectileRef, true);
		}
		
		Projectile prefabForProjectileInstance = ProjectileRef.GetMyPrefabProjectile();
		if(null != prefabForProjectileInstance)
		{
			if(!m_DamageFromProjectiles.ContainsKey(prefabForProjectileInstance))
			{
				m_DamageFromProjectiles[prefabForProjectileInstance] = 0.0f - EnergyDelta;
			}
			else
			{
				m_DamageFromProjectiles[prefabForProjectileInstance] = m_DamageFromProjectiles[prefabForProjectileInstance] - EnergyDelta;
			}
		}
	}
	
	
	private void CalculateCurrentMaxBonus()
	{
		int level = 1;
		Messenger<int>.Broadcast(gameObject, MsgKeys.GetPlayerLevel, ref level, true);
		// Level 1 gives no bonus, and level 3 gives 2 × 50 = 100. The Max keeps a level below 1
		// from making the bonus negative.
		m_CurrentMaxBonus = m_BonusPerLevel * Mathf.Max( level - 1, 0 );
	}
	
	private void OnCompletelyFillEnergy(ref GameObject Instigator)
	{
		CalculateCurrentMaxBonus();
		// This goes through the heal path without ForceChange, so a pool with m_ImmuneToHeal is
		// not filled. The difference is also scaled by the repair factor before the clamp.
		float dif = GetMaxWithBonus() - m_Current;
		bool destroyed;
		TryToAlterEnergy(ref dif, Instigator, string.Empty, null, -1, false, false, out destroyed);
	}
	
	//EnergyPool->OnGetCurrentEnergy must return EnergyType for associated 
	// systems to work
	private void OnGetCurrentEnergy(ref Type EnergyType, ref float CurrentEnergy)
	{
		if(EnergyType == m_EnergyType)
		{
			CurrentEnergy = m_Current;
		}
	}
	
	private void OnGetMaxEnergy(ref Type EnergyType, ref float MaxEnergy)
	{
		if (EnergyType == m_EnergyType)
		{
			MaxEnergy = GetMaxWithBonus();
		}
		
	}
	
	private void OnGetEnergyPercent(ref Type EnergyType, ref float curPercent)
	{
		if(EnergyType == m_EnergyType)
			curPercent = m_Current / GetMaxWithBonus();
	}
	
	////////////////////////////////////////
	// NEVER, EVER call this from inside another system (such as StatusEffect). This is the code that actually does the alteration, and it doesn't handle things like modifiers. All the modifiers get handled in OnAlterEnergy.
	public float AlterEnergy(float EnergyDelta)
	{
		// Applies damage or repair factors, clamps, updates effects and notifies. A delta of 0
		// takes the repair branch.
		float before = m_Current;
		float delta = EnergyDelta;
		if(EnergyDelta < 0)
		{
			// any status effect modifiers?
			float statusEffectsAddition = 0.0f;
			List<StatusEffectEnergyDeltaAdjust> statusEffects = null;
			Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(this.gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref statusEffects, true);
			
			if(null != statusEffects)
			{
				for(int i=0; i<statusEffects.Count; ++i)
				{
					StatusEffectEnergyDeltaAdjust statusEffect = statusEffects[i];
					
					// we already know that the status effect supplier is us, only need to check the contents of statusEffect
					if(null != statusEffect && statusEffect.m_AppliesToDamage)
					{
						statusEffectsAddition += statusEffect.m_DeltaAdjust * statusEffect.GetDynamicModifier(gameObject);
					}
				}
			}
			
			// The multiplier is floored at 0 so stacked modifiers can never turn damage into a
			// heal. For example, factor 1 with a status addition of -0.3 scales -100 to -70.
			delta *= Mathf.Max(m_DamageFactor + statusEffectsAddition, 0);
			
			SendAlertDamaged();
		}
		else
		{
			// any status effect modifiers?
			float statusEffectsAddition = 0.0f;
			List<StatusEffectEnergyDeltaAdjust> statusEffects = null;
			Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(this.gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref statusEffects, true);
			
			if(null != statusEffects)
			{
				for(int i=0; i<statusEffects.Count; ++i)
				{
					StatusEffectEnergyDeltaAdjust statusEffect = statusEffects[i];
					
					// we already know that the status effect supplier is us, only need to check the contents of statusEffect
					if(null != statusEffect && statusEffect.m_AppliesToRepair)
					{
						statusEffectsAddition += statusEffect.m_DeltaAdjust * statusEffect.GetDynamicModifier(gameObject);
					}
				}
			}
			// Same flooring for repairs, so a negative total factor yields no change rather than
			// damage.
			delta *= Mathf.Max(m_RepairFactor + statusEffectsAddition, 0);
		}
			
		m_Current = Mathf.Clamp(m_Current + delta, 0, GetMaxWithBonus());
		
		UpdateDamageEffects(before);
		
		SendEnergyAlteredNotification();
		
		// Returns the change after clamping. For example, current 50 with a scaled delta of -80
		// ends at 0 and returns -50.
		return ( m_Current - before );
	}
	
	////////////////////////////////////////////////////////////////////////////////
    private void SendAlertDamaged()
	{
		// Alerts fire at most once per spaz timer and never on a connected client. Generic means
		// no alert.
		if(alertOnDamageType != Alert.AlertType.Generic && m_AlertSpazTimer == null && !(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected))
		{
			BroadcastAlert(alertOnDamageType);
			
			Alert a = null;
			Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref alertOnDamageType, ref a);
			
			// If the alert is not found, the throttle lasts 30 seconds. The timer only advances in
			// Update.
			m_AlertSpazTimer = new Timer(a != null ? a.spazTime : 30.0f, false);
		}
	}
	
	////////////////////////////////////////////////////////////////////////////////
	private void SendEnergyAlteredNotification()
	{
		float cur = m_Current;
		float max = GetMaxWithBonus();
		
		Messenger<Type, float, float>.Broadcast(this.gameObject, "EnergyAltered", ref m_EnergyType, ref cur, ref max, true);
	}

	/// <summary>
	/// True when a non-stacking AoE of this prefab already hit within its frequency window.
	/// </summary>
	private bool IsAlreadyAffectedByThisAoEType(Projectile ProjectileRef)
	{
		if(null != ProjectileRef && !ProjectileRef.m_AreaOfEffectStacks)
		{
			UpdateProjectileTimers();
			m_UpdatedProjectileTimersThisFrame = true;
			
			// stores in a hash table, so use hashcode of the prefab
			GameObject myPrefab = ProjectileRef.GetMyPrefab();
			
			// Keys are prefab hash codes, so every instance of the same prefab shares one timer.
			// Further AoE hits from that prefab are ignored until the timer elapses.
			if(null != myPrefab && m_ProjectileTimers.ContainsKey(myPrefab.GetHashCode()))
			{
				return true;
			}
		}
		
		return false;
	}
	
	private void AddAoETimer(Projectile ProjectileRef)
	{
		// With a frequency of 0 no timer is stored, so a non-stacking AoE of that prefab still
		// applies on every hit.
		if(null != ProjectileRef && ProjectileRef.m_AreaOfEffectFrequency > 0.0f)
		{
			GameObject myPrefab = ProjectileRef.GetMyPrefab();
			
			if(null != myPrefab)
			{
				m_ProjectileTimers[myPrefab.GetHashCode()] = new Timer(ProjectileRef.m_AreaOfEffectFrequency, false);
			}
		}
	}
	
	/// <summary>
	/// Applies one requested change and writes the actual change back into EnergyDelta. Destroyed
	/// is true only when this call emptied a health pool and ran the death sequence.
	/// </summary>
	private void TryToAlterEnergy(ref float EnergyDelta, GameObject Instigator, string DamageDisplay, Projectile ProjectileRef, int Team, bool IsAOE, bool ForceChange, out bool Destroyed)
	{
		Destroyed = false; // start with a negative assumption, in the face of anything able to return before we explicitly mark ourselves destroyed.
		// Connected clients never change energy here; their value arrives through
		// SubSerializeNetworkView. Returning this early also leaves EnergyDelta at the requested
		// amount instead of the actual change, so OnAlterEnergy on such a client still sees a hit
		// as a negative delta.
		if(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
		{
			return;
		}
		
		bool iWasFull = GetIsFull();
		float actualChange = 0.0f;
		
		if(IsAOE && IsAlreadyAffectedByThisAoEType(ProjectileRef))
		{
			// A repeated non-stacking AoE reports zero change, so OnAlterEnergy records no damage
			// and does not decloak.
			EnergyDelta = actualChange;
			return; // we have already been affected by this AoE, so no animation and no damage.
		}
	
		uLink.NetworkView nv = m_NetworkView;
		
		NetworkHints nh = m_NetworkHints;
		
		if(EnergyDelta < 0.0f)
		{
			// Damage is dropped while depot-invulnerable or invulnerable. It is also dropped once
			// empty, which keeps a second hit from running the depletion sequence again.
			// EnergyDelta then ends as 0.
			if(!m_HasDepotInvulnerability && !m_Invulnerable && !GetIsEmpty())
			{
				GameObject goProject = null;
				PlayerNode pn = null;
				if(null != ProjectileRef)
				{
					goProject = ProjectileRef.gameObject;
					pn = ProjectileRef.GetOriginatingPlayerNode();
					
					// Damage reduction applies only to projectile damage and is capped at 1. For
					// example, reduction 0.25 turns -100 into -75, and reduction 1 or more turns
					// it into 0. A negative reduction increases the damage.
					EnergyDelta = EnergyDelta * (1.0f - Mathf.Min(m_CurrentDamageReductionAdd, 1));
				}
				
				if(IsAOE && null != ProjectileRef && !ProjectileRef.m_AreaOfEffectStacks)
				{
					// this stores a projectile prefab's hash code in a hashtable that is flushed shortly after
					// affect us with said prefab 
					AddAoETimer(ProjectileRef);
				}
				CheckAddPrefabCollisionCooldown(ProjectileRef);
				
				// Self-damage and damage with no instigator are not added to aggro. The amount
				// passed is positive and already reduced.
				if(null != Instigator && null != m_Aggro && Instigator != gameObject)
				{
					m_Aggro.AddDamage(-EnergyDelta, Instigator, DamageDisplay, pn);
				}
				
				// capital shields soak up damage before the hull
				// this will return the change left after the impact (0.0f if the shields completely soak it up)
				if(null != m_CapitalShields && !m_CapitalShields.GetIsEmpty())
				{										
					if(m_CapitalShields.ApplyDirectDamage(EnergyDelta) != 0.0f)
					{
						SendAlertDamaged();
					}
					// Returning here skips the final assignment of the actual change, so
					// EnergyDelta keeps the reduced requested damage. The hull change, depletion
					// handling and regeneration reset are all skipped while shields hold.
					return;
				}
				
				actualChange = AlterEnergy(EnergyDelta);
				
				// This must go before our empty/full change detection since otherwise the server's energy/current will differ from the client's left-over energy after the client receives the RPC.
				if(null != m_NetherGate)
				{
					m_NetherGate.TD(m_Current, m_Max);
					actualChange = AlterEnergy(EnergyDelta);
				}
				
				// Don't run when actual change is 0 - I added this because AOE repair could sometimes 
				// trigger the client to send an RPC to the server back and forgth, even if no change at all occured.
				if(actualChange != 0.0f && uLink.Network.isServerOrCellServer && null != nv)
				{					
					// Reaching empty is sent to every other peer. Other changes go only to the
					// owning network player, and only after SetDoNetworkUpdates.
					if(GetIsEmpty())
					{
						NetworkManager.RPC(nv, "RPCAlterEnergy", uLink.RPCMode.Others, m_Current, m_EnergyType);
					}
					else if(m_DoNetworkUpdates)
					{
						uLink.NetworkPlayer networkPlayer;
		
						if(null != nh && nh.TryGetNetworkPlayer(out networkPlayer))
						{
							NetworkManager.RPC(nv, "RPCAlterEnergy", networkPlayer, m_Current, m_EnergyType);
						}
					}
				}

				//if it's empty then remove the player from the game
				if(GetIsEmpty() && m_EnergyType == EnergyPool.Type.HEALTH) // the energypool applies to the player root object, and we don't want detonation to end games, or going ~-1 energy to cause another notify.
				{
					string DamagedType = DamageDisplay;
					
					GameObject GameObjectDepleted = gameObject;
					List<AggroList.DamagerInfo> AssistDamagers = null;
					if(null != m_Aggro)
					{
						GameObject MostDamagingGO = null;
						string MostDamagingString = null;
						m_Aggro.GetHighestDamager(ref MostDamagingGO, ref MostDamagingString, ref AssistDamagers, Instigator, pn); //union of qualified directly attacking players or directly attacking object-parents The respective damage-amount sums determine which will be assigning killer, and the other names are in the assist array)
					}
					// iWasFull was read before any damage, so this rewards a single hit that took
					// a full pool to empty. The reward goes only to an attacker on another team,
					// and never when this pool belongs to a projectile.
					if(iWasFull)
					{
						if(null != pn && Team != m_TeamID && !IsAProjectile())
						{
							Constants.Achievements achievement = Constants.Achievements.OneShotOneKill;
							Messenger<Constants.Achievements>.Broadcast(pn.Achievements.GetListener(Instigator), "AchieveSpecial", ref achievement);
						}						
						
						if(null != m_NetherGate)
						{
							m_NetherGate.TD(m_Current, m_Max);
							actualChange = AlterEnergy(EnergyDelta);
						}
					}
					
					Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners(MsgKeys.PreEnergyPoolDepleted, ref GameObjectDepleted, ref Instigator, ref pn, ref goProject);

					Messenger<int>.Broadcast(gameObject, "SetTeamKilledBy", ref Team, true);
					// Before PlayerRemoveFromEnergy most likely gets an opportunity to fire
					Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo>>.Broadcast(gameObject, "SetKiller", ref Instigator, ref pn, ref AssistDamagers, true);

					// Fix for players controlling spawned ships - they take ownership of the entire damage for themselves
					GameObject GORealInsti = Instigator;
					if(null != pn && null != pn.m_SpawnedObject && null != pn.m_SpawnedObject.m_ShipInstance)
					{
						GORealInsti = pn.m_SpawnedObject.m_ShipInstance.gameObject;
					}


					if(null != pn && !IsAProjectile() && null != Instigator)				
					{
						Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners("AchieveKill", ref GameObjectDepleted, ref GORealInsti, ref pn, ref goProject);
					}
					
					// Snapshot taken before EnergyPoolDepleted so the kill is added below only if
					// no listener of that message already counted it. This keeps one kill per
					// death.
					int prevKills = 0;
					if (null != pn)						
					{
						prevKills = pn.Metrics.Totals.TotalKills;
					}
					
					Messenger<GameObject, GameObject, PlayerNode, GameObject>.BroadcastToAllListeners(MsgKeys.EnergyPoolDepleted, ref GameObjectDepleted, ref Instigator, ref pn, ref goProject);
									
					if (null != pn && prevKills == pn.Metrics.Totals.TotalKills)
					{
						pn.Metrics.AddKill(GameObjectDepleted, GORealInsti, ProjectileRef, m_PlayerNode);
						
						if(uLink.Network.isServerOrCellServer && !pn.IsDisconnected() && !pn.m_IsBot)
						{
							NetworkManager.RPC(nv, "RPCUpdateKillsPlayerWhileDead", pn.m_NetworkPlayer, pn.Metrics.Totals.GetKills(Stats.OpponentType.Player));
						}
					}
					
					if(AssistDamagers != null && AssistDamagers.Count > 0)
					{
						foreach(AggroList.DamagerInfo di in AssistDamagers)
						{
							if(null != di.DamagerPlayer)
							{
								GameObject goAssistVictim = di.Damager;
								
								if(null != di.DamagerPlayer.m_SpawnedObject && null != di.DamagerPlayer.m_SpawnedObject.m_ShipInstance)
								{
									goAssistVictim = di.DamagerPlayer.m_SpawnedObject.m_ShipInstance.gameObject;
								}
								
								di.DamagerPlayer.Metrics.AddAssist(GameObjectDepleted, goAssistVictim, m_PlayerNode);
								
								GameObject assistListener = di.DamagerPlayer.Achievements.GetListener(Instigator);
								
								if(null != assistListener)
								{
									Messenger<GameObject, GameObject, PlayerNode, GameObject>.Broadcast(assistListener, "AchieveAssist", ref GameObjectDepleted, ref GORealInsti, ref pn, ref goProject, false);									
								}
							}
						}
					}
					
					// Unassign energy pool(player ship) with its PlayerNode IMMEDIATELY! Otherwise there is a risk the game will feed "Zero" back to us and create an endless 
					//  loop of death. This would happen if RespawnTimerCountdown and the capture area messages doesn't respond immediately to these events
					m_Current = -1; // this is to help the RPC find the player.
					Respawn respawn = GetComponent<Respawn>();
					
					// With a Respawn component the server keeps the object and tells peers to
					// remove the player, while offline play destroys it. Both broadcast PlayerDied
					// with the respawn time.
					if( ( !uLink.Network.isClient || uLink.Network.status != uLink.NetworkStatus.Connected ) && null != respawn )
					{
						if(uLink.Network.isServerOrCellServer)
						{
							NetworkManager.RPC( nv, "RPCPlayerRemoveFromEnergy", uLink.RPCMode.Others);
						}
						
						if (!uLink.Network.isServerOrCellServer)
							StartCoroutine(DestroyMe());
						

						
						GameObject goDepleted = gameObject;
						PlayerNode pnd = m_PlayerNode;
						Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.BroadcastToAllListeners ("PlayerDestroyedEvent", ref Instigator, ref pn, ref goDepleted, ref pnd, ref DamagedType, ref AssistDamagers);	
						// This broadcast also reaches this pool's own OnPlayerDied, which zeroes
						// the dead node's damage tally and, for the owning node, sets m_IsDead so
						// regeneration stops.
						Messenger<GameObject, PlayerNode, float>.BroadcastToAllListeners ("PlayerDied", ref goDepleted, ref pnd, ref respawn.m_RespawnTimeForShip);
					}			
					else
					{
						// Without a Respawn component the object is destroyed and PlayerDied is
						// not broadcast.
						StartCoroutine(DestroyMe());
						GameObject goDepleted = gameObject;
						PlayerNode pnd = m_PlayerNode;
						Messenger<GameObject, PlayerNode, GameObject, PlayerNode, string, List<AggroList.DamagerInfo>>.BroadcastToAllListeners ("PlayerDestroyedEvent", ref Instigator, ref pn, ref goDepleted, ref pnd, ref DamagedType, ref AssistDamagers);

					}
					
					Destroyed = true;
				}
				//therwise it's fine and if the pool is full
				//and is not being healed, do its regen timer
				else if(CanRegenerate())
				{
					// Any surviving hit restarts the regeneration interval, so regeneration waits
					// a full interval after the latest damage.
					m_RegenerationTimer.Reset();
				}
			}
		}
		else if(!GetIsFull() && (!m_ImmuneToHeal || ForceChange))
		{
			CheckAddPrefabCollisionCooldown(ProjectileRef);

			actualChange = AlterEnergy(EnergyDelta);
			
			uLink.NetworkView myview = m_NetworkView;
			uLink.NetworkPlayer networkPlayer;
			
			// Heal updates go only to the owner and are sent even when the actual change was 0.
			if(	m_DoNetworkUpdates && 
				uLink.Network.isServerOrCellServer && 
				null != myview	&& 
				null != nh		&& 
				nh.TryGetNetworkPlayer(out networkPlayer)
				)
			{
				NetworkManager.RPC(myview, "RPCAlterEnergy", networkPlayer, m_Current, m_EnergyType);
			}
		}
		
		EnergyDelta = actualChange; // ref EnergyDelta IS the actual change, and not a change to the requested change (it's the AlterEnergy return value)...
	}
	
	protected void CheckAddPrefabCollisionCooldown(Projectile ProjectileRef)
	{
		if(null != ProjectileRef && ProjectileRef.m_PrefabCollisionCooldown > 0.0f)
		{
			GameObject myPrefab = ProjectileRef.GetMyPrefab();
			
			if(null != myPrefab)
			{
				m_ProjectileCollisionCooldown[myPrefab.GetHashCode()] = Time.time;
			}
		}
	}
	
	// Coroutine used so that the alert sent out from this pool only gets handled
	// after all other System functions have finished, since there is a possibility
	// that one system will destroy the objectless the GO wants to maintain specific
	// settings.
	private IEnumerator DestroyMe()
	{
		BroadcastAlert(alertOnDestroyType);
		yield return null;
		
		Messenger.Broadcast(gameObject, "ImpendingDestroy");
		// The server removes the object across the network, and everyone else returns it to the
		// pool manager.
		if(uLink.Network.isServerOrCellServer && null != m_NetworkView)
		{
			NetworkManager.RPC( m_NetworkView, "RPCImpendingDestroy", uLink.RPCMode.Others);
			
			uLink.Network.Destroy(gameObject);
		}
		else
		{
			GameObjectPoolManager.Destroy(gameObject, true);
		}
	}
	
	
	public void BroadcastAlert(Alert.AlertType whichAlert)
	{
		if (whichAlert == Alert.AlertType.Generic) 
		{
			return;
		}
		// Alerts should be broadcasted as RPCs to all ghosts, but as local
		// broadcasts to the object itself. This is because some Alerts
		// contain an enum indicating whether the message applies to another
		// player or yourself.
		Alert eventRef = null;

		Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref eventRef);
		
		if (null != eventRef)
		{
			// ALL clients should display the alert, any player can destroy
			// the object posting the alert, so send from server
			if(uLink.Network.isServerOrCellServer && null != m_NetworkView)
			{				
				NetworkManager.RPC(m_NetworkView, "RPCAlert", uLink.RPCMode.Others, whichAlert);
			}
			
			Alert clone = (Alert)ScriptableObject.Instantiate(eventRef);
			clone.victim = gameObject;
			clone.teamID = m_TeamID;
			Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref clone);
				
			if (uLink.Network.isServerOrCellServer) // client destroys when RPC response arrives.
			{
				GameObject.Destroy(clone.gameObject);
			}
		}
	}
}
