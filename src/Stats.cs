using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using uLink;
using XmlBase;
using MonoBehaviour = uLink.MonoBehaviour;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;
using RPCMode = uLink.RPCMode;
using RPC = UnityEngine.RPC;

/**
 * <summary>
 * Handles client/server updating of stats.
 * </summary>
 **/
public class Stats : MonoBehaviour {
	private PlayerNode	m_StatsNode					= null;
	public int			m_MaxLevel					= 15;
	public int			m_UpgradePointsPerLevel		= 1;
	public BasicEffect	m_LevelUpEffect				= null;
	public GameObject	m_PlayerDisplay				= null;
	private GameObject	m_AbovePlayerDisplay		= null;
	private int			m_KillingSpreeThreshold		= -1;
	private bool		m_DontRecord				= false;
	private bool		m_WasOnKillingSpree			= false;
	
	// How is gold counted?
	public enum GoldCollectType {
		OnCollect,			// Every time any gold is taken
		OnDepositHoard,		// Every time gold is deposited, but it was from anywhere (catapult or killed player)
		OnDepositAny		// Gold is only counted when smuggled
	}
	static public GoldCollectType sm_GoldCollectType = GoldCollectType.OnDepositHoard;

	// OpponentType enum to be used by calculate functions.
	public enum OpponentType {AI, Player, Other, Self, Structure};
	private bool m_Founder;
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Set up our event listeners.
	 * </summary>
	 **/
	public void OnEnable() {
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.AddListener(this.gameObject, MsgKeys.EnergyPoolDepleted,	OnEnergyPoolDepleted);
		
		Messenger				 .AddListener(this.gameObject, "GainLevel",			OnGainLevel);
		Messenger<int>			 .AddListener(this.gameObject, MsgKeys.GetPlayerLevel,		OnGetPlayerLevel);
		Messenger<int>			 .AddListener(this.gameObject, "LoadoutUpgraded",		OnLoadoutUpgraded);
		Messenger				 .AddListener(this.gameObject, "ShipUpgraded",		OnShipUpgraded);
		Messenger<PlayerNode>	 .AddListener(this.gameObject, "RestoreStats",		OnRestoreStats);
				
		Messenger<int>			 .AddListener(this.gameObject, MsgKeys.AlterATOMs,				OnAlterATOMs);
		Messenger<int>			 .AddListener(this.gameObject, MsgKeys.AlterDepositedScrap,		OnAlterDepositedScrap);
		Messenger<int>			 .AddListener(this.gameObject, "SetDepositedScrap",		OnSetDepositedScrap);
		Messenger<int, PlayerNode>.AddListener(this.gameObject, "PlayerDepositedScrap",	OnPlayerDepositedScrap);

		Messenger				 .AddListener(this.gameObject, "MatchOver",				OnMatchOver);

		Messenger<bool>			 .AddListener(this.gameObject, "VisibilityChanged",		OnVisibilityChanged);
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Remove our event listeners.
	 * </summary>
	 **/
	public void OnDisable() {
		Messenger<GameObject, GameObject, PlayerNode, GameObject>.RemoveListener(this.gameObject, MsgKeys.EnergyPoolDepleted,	OnEnergyPoolDepleted);
		
		Messenger				 .RemoveListener(this.gameObject, "GainLevel",			OnGainLevel);
		Messenger<int>			 .RemoveListener(this.gameObject, MsgKeys.GetPlayerLevel,		OnGetPlayerLevel);
		Messenger<int>			 .RemoveListener(this.gameObject, "LoadoutUpgraded",		OnLoadoutUpgraded);
		Messenger				 .RemoveListener(this.gameObject, "ShipUpgraded",		OnShipUpgraded);
		Messenger<PlayerNode>	 .RemoveListener(this.gameObject, "RestoreStats",			OnRestoreStats);
				
		Messenger<int>			 .RemoveListener(this.gameObject, MsgKeys.AlterATOMs,				OnAlterATOMs);
		Messenger<int>			 .RemoveListener(this.gameObject, MsgKeys.AlterDepositedScrap,		OnAlterDepositedScrap);
		Messenger<int>			 .RemoveListener(this.gameObject, "SetDepositedScrap",		OnSetDepositedScrap);
		Messenger<int, PlayerNode>.RemoveListener(this.gameObject, "PlayerDepositedScrap",	OnPlayerDepositedScrap);

		Messenger				 .RemoveListener(this.gameObject, "MatchOver",				OnMatchOver);

		Messenger<bool>			 .RemoveListener(this.gameObject, "VisibilityChanged",		OnVisibilityChanged);
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Do some cleanup when we're destroyed.
	 * </summary>
	 **/
	private void OnDestroy() {
		if (null != m_AbovePlayerDisplay) {
			GameObjectPoolManager.Destroy(m_AbovePlayerDisplay, true);
		}
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Match score screen is up now, ignore any more kills/deaths/level ups.
	 * </summary>
	 **/
	private void OnMatchOver() {
		m_DontRecord = true;
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * ATOM collected. Metrics: ATOMS collected.
	 * </summary>
	 **/
	public void OnAlterATOMs(ref int Amount) {
		// Not counting Atoms if we're set up to count Deposits.
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnCollect) {
			// Each gold counting mode is fed by its own message. OnCollect counts pickups here,
			// OnDepositAny counts deposit deltas, and OnDepositHoard counts only this player's own
			// deposits.
			m_StatsNode.Metrics.Totals.AtomCollected += Amount;
		}
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * ATOM collected. Metrics: ATOMS collected.
	 * </summary>
	 **/
	private void OnAlterDepositedScrap(ref int DepositedScrapDelta) {
		// Not counting Atoms if we're set up to count Deposits.
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnDepositAny) {
			m_StatsNode.Metrics.Totals.AtomCollected += DepositedScrapDelta;
		}
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Scrap amount set, at start of match, usually.
	 * </summary>
	 **/
	private void OnSetDepositedScrap(ref int TotalDepot) {
		if (m_StatsNode != null && sm_GoldCollectType == GoldCollectType.OnDepositAny) {
			// This replaces the running total rather than adding to it, so it resets the count to
			// the depot total.
			m_StatsNode.Metrics.Totals.AtomCollected = TotalDepot;
		}
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Scrap was deposited (probably caught be catapult).
	 * </summary>
	 **/
	private void OnPlayerDepositedScrap(ref int DepositedScrapDelta, ref PlayerNode player) {
		// Only the deposit made by this component's own player node is counted. OnDepositAny and
		// OnDepositHoard both count it.
		if ((m_StatsNode == player) && ((sm_GoldCollectType == GoldCollectType.OnDepositAny) || (sm_GoldCollectType == GoldCollectType.OnDepositHoard))) {
			m_StatsNode.Metrics.Totals.AtomCollected += DepositedScrapDelta;
		}
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Restore a previous stats representation.  Used for respawns in PvP mode.
	 * </summary>
	 * 
	 * <param name="PlayerStats">Player stats node to restore.</param>
	 **/
	public void OnRestoreStats(ref PlayerNode PlayerStats) {
		m_StatsNode = PlayerStats;
		
		// Create the above player display on everyone but the server.  Needs to be reconsidered for coop/splitscreen.
		if (!Network.isServerOrCellServer && m_StatsNode != null && null == m_AbovePlayerDisplay && null != m_PlayerDisplay) {
			m_AbovePlayerDisplay = GameObjectPoolManager.Instantiate(m_PlayerDisplay, this.gameObject.transform.position, Quaternion.identity);
			
			if (null != m_AbovePlayerDisplay) {
				// Immediately set the display to have the right level and name.
				UpdateAbovePlayerString();
				
				// Set up tracking.
				FollowShip follower = m_AbovePlayerDisplay.GetComponent<FollowShip>();
				
				// The display uses FollowShip when the prefab has it. Otherwise it is parented to
				// the player so it moves with the ship.
				if (null != follower) {
					follower.ForceFollow(this.gameObject);
				} else {
					m_AbovePlayerDisplay.transform.parent = this.transform;
				}
				
				// Wire the player reference up to the EnergyKeeper widgets
				EnergyKeeper[] keepers = m_AbovePlayerDisplay.GetComponentsInChildren<EnergyKeeper>(true);
				foreach (EnergyKeeper keeper in keepers) {
					keeper.MonitorObject(this.gameObject);
				}
				
				// Now look for ChangeMaterialByTeam scripts and do the same.
				ChangeMaterialByTeam[] cmbts = m_AbovePlayerDisplay.GetComponentsInChildren<ChangeMaterialByTeam>(true);
				foreach (ChangeMaterialByTeam cmbt in cmbts) {
					cmbt.SetObjectToMonitor(this.gameObject);
				}
				
				// Same thing for player display modifiers based on the player's current mastery level
				MasteryKeeper[] keepersMastery = m_AbovePlayerDisplay.GetComponentsInChildren<MasteryKeeper>(true);
				foreach(MasteryKeeper keeper in keepersMastery) {
					keeper.SetObjectToMonitor(this.gameObject);	
				}
				
				// The founder flag is only computed when the display is first created. Later
				// restores keep the old value.
				m_Founder = (PlayerStats.m_PlayerOptions != null && PlayerStats.m_PlayerOptions.ContainsKey((int)XmlBase.PlayerOptions.PlayerOptionEnum.RayeFlare));
				StartCoroutine(UpdateFounder());
			}
		}
		
		// Send stat change notifications locally (local player, regardless of PvP or SP).
		if (!Network.isClient || Network.status != NetworkStatus.Connected) {
			SendNumKillsAlteredNotification();
			SendNumDeathsAlteredNotification();
			SendLevelAlteredNotification();
		}
	}
	
	public void OnVisibilityChanged(ref bool visible){
		// The founder state is applied again each time the object becomes visible. Hiding it does
		// nothing here.
		if (visible){
			StartCoroutine(UpdateFounder());
		}
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Marks a player as having died, if it's our player.  Adds to Metrics.
	 * </summary>
	 * 
	 * <param name="DepletedGameObject">GameObject of player being killed.</param>
	 * <param name="Instigator">Cause of depletion (gameobject).</param>
	 **/
	private void OnEnergyPoolDepleted(ref GameObject DepletedGameObject, ref GameObject Instigator, ref PlayerNode InstigatorPlayerNode, ref GameObject ProjectileGameObject) {
		// Return if we're not tracking anymore.
		if (m_DontRecord) {
			return;
		}
		
		// A kill is matched either by object identity or by player node, so a kill whose
		// instigator object is not this one still counts when the instigator node is ours.
		bool IsKiller		= (null != Instigator					&& Instigator.GetInstanceID() == this.gameObject.GetInstanceID()) || (null != InstigatorPlayerNode && InstigatorPlayerNode == this.m_StatsNode);
		bool IsTheDeadBit	= DepletedGameObject.GetInstanceID() == this.gameObject.GetInstanceID();
		
		if (IsTheDeadBit || IsKiller) {
			// Get the target's player node.
			PlayerNode DepletedPlayerNode = null;
			// The lookup starts at null and stays null when nothing on the depleted object
			// answers, which is the case for targets without a player node.
			Messenger<PlayerNode>.Broadcast(DepletedGameObject, "GetPlayerNode", ref DepletedPlayerNode, true);
			
			if (IsTheDeadBit) {
				// For a self-kill both flags are true, so the death is recorded and notified
				// before the kill.
				OnDied(DepletedGameObject, Instigator, ProjectileGameObject, DepletedPlayerNode, InstigatorPlayerNode);
			}
			
			if (IsKiller) {
				// Remember the spree state before this kill is counted.
				m_WasOnKillingSpree = m_StatsNode != null && GetIsOnKillingSpree();
				
				// Add to metrics...
				if (m_StatsNode != null) {
					m_StatsNode.Metrics.AddKill(DepletedGameObject, Instigator, GetProjectileFromObject(ProjectileGameObject), DepletedPlayerNode);
				}
				
				// Taunts and spree announcements for killing another player.
				if (GetOpponentType(DepletedGameObject, this.gameObject, DepletedPlayerNode, m_StatsNode) == OpponentType.Player) {
					OnKilledOtherPlayer(DepletedGameObject, ProjectileGameObject);
				}
				
				// Send the notification.
				SendNumKillsAlteredNotification();
			}
		}
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Add to our metrics and track killing spree status.
	 * </summary>
	 * 
	 * <param name="OtherPlayerGameObject">GameObject of other player we killed.</param>
	 * <param name="ProjectileGameObject">Weapon that delivered the killing blow.</param>
	 **/
	private void OnDied(GameObject DepletedGameObject, GameObject Instigator, GameObject ProjectileGameObject, PlayerNode DepletedPlayerNode, PlayerNode InstigatorPlayerNode) {
		if (m_StatsNode != null) {
			m_StatsNode.Metrics.AddDeath(Instigator, DepletedGameObject, GetProjectileFromObject(ProjectileGameObject), InstigatorPlayerNode);
			
			// Check and exit kill spree.
			if (Network.isServerOrCellServer && GetIsOnKillingSpree()) {
				// Only the server announces. Clients identify the player by the spawned object's
				// view ID.
				NetworkManager.RPC(this.networkView, "RPCOnKillingSpreeEnded", RPCMode.Others, new object[]{m_StatsNode.m_SpawnedObject.m_NView.viewID});
			}
		}
		
		// Send notification.
		SendNumDeathsAlteredNotification();
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Recover target's tag and log it in the local.  Server only, log
	 * owner is the one who did the killing (not really our instrumented
	 * death).
	 * </summary>
	 * 
	 * <param name="OtherPlayerGameObject">GameObject of other player we killed.</param>
	 * <param name="ProjectileGameObject">Weapon that delivered the killing blow.</param>
	 **/
	private void OnKilledOtherPlayer(GameObject OtherPlayerGameObject, GameObject ProjectileGameObject) {
		if (m_StatsNode == null) {
			return;
		}
		
		int ShipType = -1;
		Messenger<int>.Broadcast(OtherPlayerGameObject, "GetCurrentShipOptionID", ref ShipType, true);
			
			bool	WasOnKillingSpree	= m_WasOnKillingSpree;
			
			// A bot's spawned object (AIPlayerSpawner) has no network view to name it by.
			if (Network.isServerOrCellServer && m_StatsNode.m_SpawnedObject != null && m_StatsNode.m_SpawnedObject.m_NView != null) {
				// We killed a player, so show a killing taunt.
				NetworkManager.RPC(this.networkView, "RPCPlayKillTaunt", RPCMode.Others, new object[]{m_StatsNode.m_SpawnedObject.m_NView.viewID});
				
				// Now check and see if they've begun a killing spree.
				if (!WasOnKillingSpree && GetIsOnKillingSpree()) {
					NetworkManager.RPC(this.networkView, "RPCOnKillingSpreeBegun", RPCMode.Others, new object[]{m_StatsNode.m_SpawnedObject.m_NView.viewID});
					
					string announce = m_StatsNode.Metrics.Handle + " is on a killing spree!";
					Messenger<string>.BroadcastToAllListeners("KillingSpreeAnnounce", ref announce);
				}
			}
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Gets the player's level from the stats.
	 * </summary>
	 * 
	 * <param name="CurrentLevel">Current player level.</param>
	 **/
	private void OnGetPlayerLevel(ref int CurrentLevel) {
		CurrentLevel = GetPlayerLevel();
	}
	
	private void OnLoadoutUpgraded(ref int LoadoutSlotIndex) {
		DeductUpgradePoint();
	}

	private void OnShipUpgraded() {
		DeductUpgradePoint();
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Performs actions required to level up the player, if our node tells
	 * us that they have reached a new level.
	 * </summary>
	 **/
	private void OnGainLevel() {
		if (m_StatsNode == null) {
			return;
		}
		
		// Not if we're at max level.
		if (m_StatsNode.Metrics.Level < m_MaxLevel) {
			// Incrememnt level, set up upgrades.
			m_StatsNode.Metrics.LevelUp(m_UpgradePointsPerLevel, this.gameObject.transform.position);

			// Initialize the tech for this new level.
			m_StatsNode.ApplyTechForLevelUp();
			
			// Effect!
			BasicEffect.PlayEffect(this.gameObject, m_LevelUpEffect);
			
			// Send remote notification.
			SendLevelAlteredNotification();
			SendUpgradePointsAlteredNotification();

			// If this is the player, and in the tutorial/training, tell the tutorial manager to perform actions, if any.
			if (m_StatsNode != null && m_StatsNode.m_IsMe && TutorialManager.IsTutorialActive()) {
				// Only levels 2 to 7 trigger tutorial steps. Any other level is ignored.
				switch (m_StatsNode.Metrics.Level) {
					case 2:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelTwo");	break;
					case 3:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelThree");	break;
					case 4:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelFour");	break;
					case 5:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelFive");	break;
					case 6:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelSix");	break;
					case 7:	Messenger.BroadcastToAllListeners("TutorialPlayerLevelSeven");	break;
					default:											break;
				}
			}
		}
		
		// Change display over the player.
		UpdateAbovePlayerString();
		
		// Telemetry.
		if (m_StatsNode != null && m_StatsNode.m_IsMe){
			// The level field is passed by ref, so a listener can change the stored level
			// directly.
			Messenger<int>.BroadcastToAllListeners(MsgKeys.PlayerLevelUp, ref m_StatsNode.Metrics.Level);	
		}
	}
	
	/**
	 * <summary>Returns the number of upgrade points currently held.</summary>
	 **/
	public int GetUpgradePoints() {
		if (m_StatsNode != null) {
			return m_StatsNode.Metrics.UpgradePoints;
		}
		return 0;
	}
	
	/**
	 * <summary>Updates the number of upgrade points.  Since they're both vars, pass in the # to add + or - to the balance.</summary>
	 **/
	public void AddUpgradePoints(int Points, bool SendNotification) {
		if (m_StatsNode != null) {
			// Points may be negative to spend. Unlike DeductUpgradePoint, no clamp is applied
			// here.
			m_StatsNode.Metrics.UpgradePoints += Points;
		}
		
		// Only send notifications if we need to.
		if (SendNotification) {
			SendUpgradePointsAlteredNotification();
		}
	}
	
	/**
	 * <summary>Sets player level.</summary>
	 **/
	public void SetLevel(int NewLevel) {
		if (m_StatsNode != null) {
			// The level is stored as given, with no check against m_MaxLevel.
			m_StatsNode.Metrics.Level = NewLevel;
		}
		
		// Send notification and update.
		SendLevelAlteredNotification();
		UpdateAbovePlayerString();
	}
	
	/**
	 * <summary>Sets player kills.</summary>
	 **/
	public void SetKills(int KillsPlayer, int KillsPlayerSuccessive) {
		if (m_StatsNode != null) {
			// Update the player node.
			m_StatsNode.Metrics.Totals.SetKills(OpponentType.Player, KillsPlayer);
			
			// Update Killing spree counter.
			m_StatsNode.Metrics.Totals.CurrentKillStreak = KillsPlayerSuccessive;
			
			// Update score.
			m_StatsNode.Metrics.CalculateScore();
			
			// If the player is on a killing spree, let everyone know so they can start predicting.
			if (GetIsOnKillingSpree()) {
				// Broadcast killing spree announcement to all event listeners.
				Messenger.Broadcast(this.gameObject, "KillingSpreeBegun");
			}
		}
		
		// Send notification.
		SendNumKillsAlteredNotification();
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Get the player's level.
	 * </summary>
	 * 
	 * <returns>The player's current level.</returns>
	 **/
	public int GetPlayerLevel() {
		if (m_StatsNode == null) {
			return 0;
		}
		return m_StatsNode.Metrics.Level;
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Update the string above the player.
	 * </summary>
	 **/
	private void UpdateAbovePlayerString() {
		// A display only exists when a stats node was set at creation. Without a handle the text
		// is left as is.
		if (null == m_AbovePlayerDisplay || m_StatsNode.Metrics.Handle == null) {
			return;
		}
		
		// Use SpriteTexts!
		SpriteText[] theTexts = m_AbovePlayerDisplay.GetComponentsInChildren<SpriteText>();
		
		foreach (SpriteText theText in theTexts) {
			// Children are matched by substring of their object name. A name holding both "Name"
			// and "Level" takes the handle.
			if (theText.name.Contains("Name")) {
				theText.Text = m_StatsNode.Metrics.Handle;
			} else if (theText.name.Contains("Level")) {
				theText.Text = m_StatsNode.Metrics.Level.ToString();
			}
		}
	}
	
	/**
	 * <summary>
	 * Check for founder status after a frame of everything starting.
	 * </summary>
	 **/
	private IEnumerator UpdateFounder() {
		// Wait one frame so the display's child widgets have started before the founder state is
		// applied.
		yield return null;
		SetFounderVisible(m_Founder);
	}
	
	/**
	 * <summary>
	 * Update founder widget. Is used to display a 'Raye's Flare' next to founders in the game
	 * placeholder for when we get the flare assets.
	 * </summary>
	 **/
	private void SetFounderVisible(bool visible) {
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Given two game objects (and presumed player nodes for them), calculate
	 * the type of opponent.
	 * </summary>
	 * 
	 * <param name="Opponent">Game object of victim or killer.</param>
	 * <param name="Self">Us.</param>
	 * <param name="OpponentPlayer">Player node of victim or killer, if not AI.</param>
	 * <param name="SelfPlayer">Our player node.</param>
	 **/
	static public OpponentType GetOpponentType(GameObject Opponent, GameObject Self, PlayerNode OpponentPlayer, PlayerNode SelfPlayer) {
		// With neither a player node nor a KillTag the result stays Other.
		OpponentType Killer = OpponentType.Other;
		
		// Dota objects get a Player node.
		if (null != OpponentPlayer) {
			// A player node takes precedence over any KillTag. The nodes are compared to tell self
			// from another player.
			Killer = OpponentPlayer != SelfPlayer ? OpponentType.Player : OpponentType.Self;
		} else if (null != Opponent) {
			// Not a player node killer, so this ought to have a killtag on it.
			KillTag ktKiller = Opponent.GetComponent<KillTag>();
			if (null != ktKiller) {
				switch (ktKiller.m_KillTagType) {
					case KillTag.KillTagType.DotaTower:
					case KillTag.KillTagType.DotaBase:
					case KillTag.KillTagType.DotaShield:
						Killer = OpponentType.Structure;
						break;
					case KillTag.KillTagType.DotaCreep:
					case KillTag.KillTagType.Krill:
						Killer = OpponentType.AI;
						break;
					case KillTag.KillTagType.Player:
					case KillTag.KillTagType.Self:
						// Player and Self tags are both resolved by instance comparison against
						// Self, so the tag itself does not decide.
						Killer = null != Self && Opponent.GetInstanceID() == Self.GetInstanceID() ? OpponentType.Self : OpponentType.Player;
						break;
					default:
						Killer = OpponentType.Other;
						break;
				}
			}
		}
		return Killer;
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Extract an input projectile from the game object passed in.
	 * </summary>
	 * 
	 * <returns>Projectile or null if isn't or doesn't have a projectile component.</returns>
	 **/
	static private Projectile GetProjectileFromObject(GameObject projectileObject) {
		if (null != projectileObject) {
			return projectileObject.GetComponent<Projectile>();
		}
		return null;
	}

	//----------------------------------------------------------------
	/**
	 * <summary>
	 * If we're on a killing spree, say so.
	 * </summary>
	 **/
	private bool GetIsOnKillingSpree() {
		GetKillingSpreeThresholdIfNecessary();
		
		// GetIsOnKillingSpree needs m_StatsNode to be set, and every shown caller checks this
		// first. A threshold of zero or less turns sprees off. With a threshold of 5, a streak of
		// 5 or more counts as a spree.
		return m_KillingSpreeThreshold > 0 && m_StatsNode.Metrics.Totals.CurrentKillStreak >= m_KillingSpreeThreshold;
	}
	
	//----------------------------------------------------------------
	/**
	 * <summary>
	 * Deduct a point from the available upgrade points.
	 * </summary>
	 **/
	private void DeductUpgradePoint() {
		if (m_StatsNode != null) {
			m_StatsNode.Metrics.UpgradePoints--;
			
			// If upgrade points went negative, we did something wrong.
			if (m_StatsNode.Metrics.UpgradePoints < 0) {
				Debug.LogError("Upgrade Points went negative.  Something is wrong in the level up/upgrade allocation pipeline.");
				m_StatsNode.Metrics.UpgradePoints = 0;
			}
		}
		
		// Send the notification after a short delay, so that anything prepping for
		// an upgrade (sort of a lame thing) do so before this happens.
		Invoke("SendUpgradePointsAlteredNotification", 0.001f);
	}
	
	/**
	 * <summary>Sends the notification locally and remotely that we've died, so the 
	 * HUD can update.</summary>
	 **/
	private void SendNumDeathsAlteredNotification() {
		if (m_StatsNode != null) {
			int deaths = m_StatsNode.Metrics.Totals.TotalDeaths;
			Messenger<int>.Broadcast(this.gameObject, "NumDeathsAltered", ref deaths);
			
			// Clients receive the server's count through RPCUpdateNumDeaths.
			if (Network.isServerOrCellServer) {
				NetworkManager.RPC(this.networkView, "RPCUpdateNumDeaths", RPCMode.Others, new object[]{deaths});
			}
		}
	}

	/**
	 * <summary>Sends the notification locally that we've got some kills, so the 
	 * HUD can update.</summary>
	 **/
	private void SendNumKillsAlteredNotification() {
		if (m_StatsNode != null) {
			// Get kills.  For some reason, in PvP, this stuff is counted on the server, so the client (of all players)
			// ends up with 0's in m_StatsNode.Metrics.Totals.GetKills(OpponentType.Player);
			int killsChanged = ((Network.isClient && Network.status == NetworkStatus.Connected) || Network.isServerOrCellServer) ? m_StatsNode.Metrics.Totals.GetKills(OpponentType.Player) : m_StatsNode.Metrics.Totals.GetKills(OpponentType.AI);
			Messenger<int>.Broadcast(this.gameObject, "NumKillsAltered", ref killsChanged);
			
			if (Network.isServerOrCellServer) {
				NetworkManager.RPC(this.networkView, "RPCUpdateNumKills", RPCMode.Others, new object[]{killsChanged});
			}
		}
	}

	/**
	 * <summary>Sends the notification locally that our level has changed to anyone who cares.</summary>
	 **/
	private void SendLevelAlteredNotification() {
		if (m_StatsNode != null) {
			int levelChanged = m_StatsNode.Metrics.Level;
			Messenger<int>.Broadcast(this.gameObject, "LevelAltered", ref levelChanged);
		}
	}

	/**
	 * <summary>Sends the notification locally that our upgrade points have changed to anyone who cares.</summary>
	 **/
	private void SendUpgradePointsAlteredNotification() {
		if (m_StatsNode != null) {
			int pointsChanged = m_StatsNode.Metrics.UpgradePoints;
			Messenger<int>.Broadcast(this.gameObject, "UpgradePointsAltered", ref pointsChanged);
		}
	}

	/**
	 * <summary>
	 * Retrieve the kills needed to be on a killing spring (if not previous retrieved).
	 * </summary>
	 **/
	private void GetKillingSpreeThresholdIfNecessary() {
		// -1 means not fetched yet. If no listener writes a value, the query is broadcast again on
		// every spree check.
		if (m_KillingSpreeThreshold == -1) {
			Messenger<int>.BroadcastToAllListeners("GetKillingSpreeThreshold", ref m_KillingSpreeThreshold);
		}
	}

	/**
	 * <summary>Receives the updated death count from the server.</summary>
	 **/
	[RPC]
	protected void RPCUpdateNumDeaths(int NumDeaths) {
		// We want to update UI and stuff from the server if we're actually a client.
		if (Network.isClient && Network.status == NetworkStatus.Connected) {
			Messenger<int>.Broadcast(this.gameObject, "NumDeathsAltered", ref NumDeaths);
		}
	}
	
	/**
	 * <summary>Receives the updated kill count from the server.</summary>
	 **/
	[RPC]
	protected void RPCUpdateNumKills(int NumKills) {
		// We want to update UI and stuff from the server if we're actually a client.
		if (Network.isClient && Network.status == NetworkStatus.Connected) {
			Messenger<int>.Broadcast(this.gameObject, "NumKillsAltered", ref NumKills);
		}
	}
}
