/*
 * Runs the AI-controlled players for one team (m_Team from the Spawner base). Off the network,
 * Start schedules ChoosePlayers, which builds one SSpawnInfo record per bot with a loadout taken
 * from the offline lobby list, the definitions prefab or the Def defaults. It also starts
 * UpdateSpawnTimer, which repeatedly calls SpawnPlayers to instantiate each record whose ship is
 * gone and whose ready time has passed. OnSpawnableDestroyed clears a record's ship and sets its
 * next ready time, so the same records respawn again and again. OnPlayerSpawned adopts ships
 * spawned elsewhere by attaching AI components, and m_PrefabsSpawned is the state all these paths
 * share.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Network = uLink.Network;
using NetworkStatus = uLink.NetworkStatus;

/// <summary>
/// Spawns and respawns AI controlled players for a team
/// </summary>
public class AIPlayerSpawner : Spawner
{
	/// <summary>
	/// Pairs an optional ship prefab, used only when m_UsePlayerPrefabOverride is set, with an
	/// optional AI template whose components are copied onto ships from that slot;
	/// SSpawnInfo.prefabIndex indexes this array.
	/// </summary>
	[System.Serializable]
	public class SSpawnable
	{
		public Spawnable	playerPrefab;
		public AIControl	AIPrefab;
	}

	/// <summary>
	/// One bot slot: the PlayerNode holding its loadout and team, its index into m_PlayerSpawns,
	/// and its live ship object, which is null while the bot is dead or not yet spawned.
	/// </summary>
	private class SSpawnInfo
    {
        public float timeToSpawn         = 0;
        public int   prefabIndex         = 0;
        public GameObject obj            = null;

        public PlayerNode playerRecord;
		
		/// <summary>
		/// Each construction takes the next value of the shared static counter, so the first record
		/// of the run gets account ID -1 and handle "Fred1", the next -2 and "Fred2"; ChoosePlayers
		/// later overwrites the handle and, for lobby players, the account ID.
		/// </summary>
		public SSpawnInfo()
       	{
			playerRecord	= new PlayerNode();
			playerRecord.Metrics.Level = 1;

			// negative account for bots
			playerRecord.Metrics.EndAccountID = sm_BotAccountIDs--;
			playerRecord.Metrics.Handle = "Fred" + (-playerRecord.Metrics.EndAccountID);
		}
	}

	public SSpawnable[]		m_PlayerSpawns;
	/// <summary>
	/// A positive value caps the total number of spawns made by SpawnPlayers, respawns included;
	/// zero or the default -1 means no cap.
	/// </summary>
	public int				m_MaxToSpawn		= -1;
	public bool				m_ActiveAtStart		= true;
	public string			m_MessageSentWhenSpawnerEmpty		= string.Empty;
	public float			m_SpawnTimeInterval;
	public float			m_InitialDelay;
	public bool				m_UseDynamicRespawnTime = true;				// use dynamic time data from player info (legacy)
	public float			m_RespawnTimeAdjust = 1.0f;  				// if the dynamic respawn time is used, adjust the value a bit 
	public float			m_StaticRespawnTime	= 5.0f;					// used alternatively when the dynamic respawn time is not used		
    public UnityEngine.Transform[]   m_Targets;
    public UnityEngine.Transform[]   m_Patrols;
    public UnityEngine.Transform[]   m_SafetyZones;
    public float			m_PatrolDistance;
	public AIPlayerDefinitions	m_PlayerDefinitionsPrefab;
	public bool				m_UsePlayerPrefabOverride;
	private Timer			m_SpawnTimer;
    private bool			m_IsActive			= true;
	private bool 			m_Paused;
	private int				m_NumSpawned;
	
	/// <summary>
	/// Filled with 0 to m_PlayerSpawns.Length-1 in Awake; only OnPlayerSpawned takes indices from
	/// it, and each index at most once.
	/// </summary>
	private List<int>		m_AvailablePlayerSpawnIDs	= new List<int>();
	/// <summary>
	/// Every bot record this spawner owns and respawns, in the order the records were chosen or
	/// adopted.
	/// </summary>
	private List<SSpawnInfo> m_PrefabsSpawned			= new List<SSpawnInfo>();
	private bool			m_MobileControls;

    /// <summary>
    /// Static, so every spawner instance shares it and it keeps counting down for the whole run;
    /// nothing shown resets it.
    /// </summary>
    private static long     sm_BotAccountIDs            = -1;

	public override void Awake() 
	{
		base.Awake();

		// Servers start paused, and OnPlayersConnected lifts the pause once at least one player is
		// connected.
		if(Network.isServerOrCellServer)
			m_Paused		= true;
		
       	for (var i = 0; i < m_PlayerSpawns.Length; ++i)
       		m_AvailablePlayerSpawnIDs.Add(i);

        // SetAISpawningEnabled messages can change this later; while it is false the spawn timer
        // does not advance.
        m_IsActive = m_ActiveAtStart;
	}
	
	public override void Start() 
	{
		// Re-invokes Start on the next frame until the game is offline, a connected client, or a
		// server, so base.Start and the setup below run only once the network role is settled.
		if(!OfflineManager.IsOfflineMode() && (!Network.isClient || Network.status != NetworkStatus.Connected) && !Network.isServerOrCellServer)
		{
			Invoke("Start", 0.0f);
			return;
		}
		
		base.Start();
		
		bool	isClientOnly	= Network.isClient && Network.status == NetworkStatus.Connected;
		if(!isClientOnly && !Network.isServerOrCellServer)
		{
			// The spawn timer runs only when this is neither a connected client nor a server; it
			// starts with m_InitialDelay remaining, so the first SpawnPlayers pass waits for that
			// delay.
			m_SpawnTimer = new Timer(m_SpawnTimeInterval, false);
			m_SpawnTimer.SetRemaining( m_InitialDelay );
			StartCoroutine( "UpdateSpawnTimer" );
		}

		bool	enableMobileControls		= false;
		// Listeners fill in the current mobile-controls setting, which is then applied through the
		// same handler the SetMobileControls message uses.
		Messenger<bool>.BroadcastToAllListeners(MsgKeys.GetMobileControls, ref enableMobileControls);
		OnSetMobileControls(ref enableMobileControls);
		
		// Connected clients never choose bots; on servers ChoosePlayers returns at once.
		if(!isClientOnly)
			Invoke("ChoosePlayers", 0.01f);
	}

	// choose the ai players for this team, one less if the local player is on it
	private void	ChoosePlayers()
	{
		// Team size is 5 bots, or 3 when the level name contains "mobile" or "3v3" in any letter
		// case; e.g. a 3v3 level with the local player on this team yields 2 bots. The loop also
		// stops once every m_PlayerSpawns slot has been used.
		int	numToSpawn		= 5;
		if(Application.loadedLevelName.ToLower().Contains("mobile") || Application.loadedLevelName.ToLower().Contains("3v3"))
			numToSpawn		= 3;

		PlayerNode			localPlayer	= null;
		if(Network.isServerOrCellServer)
			return;

		// Retries every 0.01 s until an offline player node exists and has a team, because the bot
		// count and the loadout exclusions below depend on it.
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref localPlayer);
		if(localPlayer == null || localPlayer.Metrics.Team == -1)
		{
			Invoke("ChoosePlayers", 0.01f);
			return;
		}

		if(localPlayer.Metrics.Team == m_Team)
			--numToSpawn;

		// build ids of all spawn prefab definitions
		List<int>			 playerSpawnIndices	= new List<int>(m_PlayerSpawns.Length);
      	for (var i = 0; i < m_PlayerSpawns.Length; ++i)
       		playerSpawnIndices.Add(i);
	
       	// choose ones until count met
		while(numToSpawn > 0 && playerSpawnIndices.Count > 0)
		{
			// grab a random one, store it and remove from list so it can't be grabbed again
			int				playerSpawnIndex	= UnityEngine.Random.Range(0, playerSpawnIndices.Count);
			// This index is removed from the local list at the end of the pass, so no two bots
			// chosen here share a slot.
			int		 		prefabIndex			= playerSpawnIndices[playerSpawnIndex];
			SSpawnInfo		curPrefabInfo		= new SSpawnInfo();

			curPrefabInfo.playerRecord.m_IsBot	= true;
			// Numbers bots within the team from 1, after any records already on this team; e.g.
			// with two earlier bots on m_Team the new one gets 3. Each record's Team is set at the
			// end of its pass, so every earlier pass is counted.
			int		teamIndex					= 1;
			foreach( SSpawnInfo info in m_PrefabsSpawned)
			{
				if(info.playerRecord.Metrics.Team == m_Team)
					teamIndex++;
			}
			curPrefabInfo.playerRecord.m_TeamIndex = teamIndex;
			
			// try to use an offline player first and foremost
			bool							foundOfflinePlayer	= false;
			AIPlayerDefinitions.Def			chosenDef			= null;
			if(!Network.isServerOrCellServer && NetworkLobby_Client.sm_OfflinePlayerList != null)
			{
				foreach(NetworkLobby_Client.PlayerInfo aiInfo in NetworkLobby_Client.sm_OfflinePlayerList.Values)
				{
					// Only lobby entries on this team that are not the local player qualify, and
					// an entry whose ID already belongs to one of this spawner's records is
					// skipped.
					if(m_Team != aiInfo.Team || aiInfo.IsLocalPlayer)
						continue;
	
					// don't use them if already spawned
					bool		alreadySpawned	= false;
					foreach(SSpawnInfo info in m_PrefabsSpawned)
					{
						if(info.playerRecord.Metrics.EndAccountID == aiInfo.ID)
						{
							alreadySpawned	= true;
							break;
						}
					}
	
					if(alreadySpawned)
						continue;
	
					// The record takes the lobby player's ID and loadout, with the first two Ops
					// entries used as its two spells.
					curPrefabInfo.playerRecord.Metrics.EndAccountID = aiInfo.ID;
					chosenDef							= new AIPlayerDefinitions.Def();
					chosenDef.Name						= aiInfo.Username;
					chosenDef.ShipType					= aiInfo.SelectedShip;
					chosenDef.ShipSkin					= aiInfo.SelectedShipSkin;
					chosenDef.AvatarType				= aiInfo.SelectedAvatar;
					chosenDef.AvatarSkin				= aiInfo.SelectedAvatarSkin;
					chosenDef.WeaponType				= aiInfo.SelectedWeapon;
					chosenDef.WeaponSkin				= aiInfo.SelectedWeaponSkin;
					chosenDef.FirstSpell				= aiInfo.Ops[0];
					chosenDef.SecondSpell				= aiInfo.Ops[1];
					chosenDef.ShipMasteryLevel			= aiInfo.ShipMasteryLevel;
					chosenDef.WeaponMasteryLevel		= aiInfo.WeaponMasteryLevel;
					foundOfflinePlayer					= true;
				}
			}
			
			// next, the predefined ai
	       	if(chosenDef == null && (null != m_PlayerDefinitionsPrefab && m_PlayerDefinitionsPrefab.m_Definitions.Length > 0))
			{
				// Works on a copy, so the removals below never change the prefab's own array.
				List<AIPlayerDefinitions.Def>		loadoutDefinitions	= new List<AIPlayerDefinitions.Def>();
				foreach(AIPlayerDefinitions.Def def in m_PlayerDefinitionsPrefab.m_Definitions)
					loadoutDefinitions.Add(def);
				
				// check if player already spawned on team and make sure shiptype and weapontype are unique
				if(Network.isServerOrCellServer)
				{
					foreach(PlayerNode info in NetworkObject.sm_Self.m_PlayerList)
					{
						if(info.Metrics.Team == m_Team)
						{
							RemoveEntriesByShipType(loadoutDefinitions, info.Metrics.ShipType);
							RemoveEntriesByWeaponType(loadoutDefinitions, info.Metrics.WeaponType);
						}
					}
				}
				else
				{
					// Removes each definition whose ship type or weapon type matches the local
					// player or a bot already on this team, so new bots avoid those loadouts; if
					// nothing is left, the default Def below is used.
					if(localPlayer != null && localPlayer.Metrics.Team == m_Team)
					{
						RemoveEntriesByShipType(loadoutDefinitions, localPlayer.Metrics.ShipType);
						RemoveEntriesByWeaponType(loadoutDefinitions, localPlayer.Metrics.WeaponType);					
					}				
					foreach(SSpawnInfo info in m_PrefabsSpawned)
					{
						if(info.playerRecord.Metrics.Team == m_Team)
						{
							RemoveEntriesByShipType(loadoutDefinitions, info.playerRecord.Metrics.ShipType);
							RemoveEntriesByWeaponType(loadoutDefinitions, info.playerRecord.Metrics.WeaponType);
						}
					}
				}
				
				
				// now, make sure a list still exists
				if(loadoutDefinitions.Count > 0)
				{
					// UnityEngine.Random.Range with int bounds excludes the upper bound, so this
					// always yields a valid index into the remaining list.
					int		randLoadout	= UnityEngine.Random.Range(0, loadoutDefinitions.Count);
					chosenDef			= loadoutDefinitions[randLoadout];				
				}			
			}	
			
			// finally, go random
			if(chosenDef == null)
				chosenDef = new AIPlayerDefinitions.Def();
				
			// Lobby players, and spawners without a definitions prefab, keep the Def name;
			// otherwise the name is the translated prefix, the shop NameParts of the ship and then
			// the weapon, and the translated suffix.
			curPrefabInfo.playerRecord.Metrics.Handle = (null == m_PlayerDefinitionsPrefab || foundOfflinePlayer)
																		? chosenDef.Name 
																		: m_PlayerDefinitionsPrefab.GetFullBotName(chosenDef.ShipType, chosenDef.WeaponType);
			curPrefabInfo.playerRecord.Metrics.ShipType		= chosenDef.ShipType;
			// Listeners turn the ship index into its option ID and write it straight into the
			// record through the ref argument; the weapon index is converted the same way below.
			Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref curPrefabInfo.playerRecord.Metrics.ShipType, ref curPrefabInfo.playerRecord.Metrics.ShipOptionID);
			curPrefabInfo.playerRecord.Metrics.SkinType		= chosenDef.ShipSkin;
			curPrefabInfo.playerRecord.Metrics.AvatarType	= chosenDef.AvatarType;
			curPrefabInfo.playerRecord.Metrics.AvatarSkinType= chosenDef.AvatarSkin;
			curPrefabInfo.playerRecord.Metrics.WeaponType	= chosenDef.WeaponType;
			Messenger<int,int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref curPrefabInfo.playerRecord.Metrics.WeaponType, ref curPrefabInfo.playerRecord.Metrics.WeaponOptionID);
			curPrefabInfo.playerRecord.Metrics.WeaponSkinType= chosenDef.WeaponSkin;
			curPrefabInfo.playerRecord.Metrics.ShipMasteryLevel = chosenDef.ShipMasteryLevel;
			curPrefabInfo.playerRecord.Metrics.WeaponMasteryLevel = chosenDef.WeaponMasteryLevel;
			curPrefabInfo.playerRecord.m_Perks[0].Index		= chosenDef.FirstSpell;
			curPrefabInfo.playerRecord.m_Perks[1].Index		= chosenDef.SecondSpell;

			// add to global player list if server
			if(Network.isServerOrCellServer)
				NetworkObject.sm_Self.m_PlayerList.Add(curPrefabInfo.playerRecord);

			// Staggers each bot's first spawn 2 to 10 seconds after choosing, since SpawnPlayers
			// skips records whose ready time is still ahead.
			curPrefabInfo.playerRecord.m_ReadyForRespawnTime= Time.time + UnityEngine.Random.Range(2.0f,10.0f);
			curPrefabInfo.playerRecord.Metrics.Team			= m_Team;
			curPrefabInfo.prefabIndex						= prefabIndex;		

			m_PrefabsSpawned.Add(curPrefabInfo);
			playerSpawnIndices.RemoveAt(playerSpawnIndex);
			--numToSpawn;
		}
	}

	protected override void OnEnable() 
	{
        base.OnEnable();
        // Each listener is tied to this GameObject and removed in OnDisable with the same key and
        // handler, so they stay registered only while the spawner is enabled.
        Messenger<bool, string>.AddListener(this.gameObject, "SetAISpawningEnabled", this.OnSetAISpawningEnabled);
        Messenger<GameObject, GameObject>.AddListener(this.gameObject, "UpdateSpawnerTarget", this.OnUpdateSpawnerTarget);
        Messenger<ArrayList>.AddListener(this.gameObject, "GetOfflineAI", this.OnGetOfflineAI);
        Messenger<PlayerNode>.AddListener(this.gameObject, "PlayerSpawned", this.OnPlayerSpawned);
		Messenger<bool>.AddListener(this.gameObject, MsgKeys.SetMobileControls,	OnSetMobileControls);
    }
	
	protected override void OnDisable() 
	{
        base.OnDisable();
        Messenger<bool, string>.RemoveListener(this.gameObject, "SetAISpawningEnabled", this.OnSetAISpawningEnabled);
        Messenger<GameObject, GameObject>.RemoveListener(this.gameObject, "UpdateSpawnerTarget", this.OnUpdateSpawnerTarget);
        Messenger<ArrayList>.RemoveListener( this.gameObject, "GetOfflineAI", this.OnGetOfflineAI );
        Messenger<PlayerNode>.RemoveListener( this.gameObject, "PlayerSpawned", this.OnPlayerSpawned );
		Messenger<bool>.RemoveListener(this.gameObject, MsgKeys.SetMobileControls,	OnSetMobileControls);
    }

	/// <summary>
	/// Appends every owned bot record to the caller's list, which the caller must supply.
	/// </summary>
	private void OnGetOfflineAI(ref ArrayList list)
	{
		foreach(SSpawnInfo info in m_PrefabsSpawned)
			list.Add(info.playerRecord);
	}
	
	protected override void OnPlayersConnected( ref int Players)
	{
		base.OnPlayersConnected( ref Players );

		// unpause spawner when player connected to server, so we can spawn to this event only
		m_Paused			= Players < 1;
	}
	
	/// <summary>
	/// Checks once per frame; while inactive or paused the timer is not updated, so that time does
	/// not count toward the next spawn.
	/// </summary>
	public IEnumerator UpdateSpawnTimer()
    {
        while( true )
        {
            yield return null;

            if( m_IsActive && !m_Paused)
            {
                m_SpawnTimer.Update( Time.deltaTime );
                if( m_SpawnTimer.GetIsElapsed() )
                {
                    SpawnPlayers();
                    m_SpawnTimer.Reset();
                }
            }
        }
	}

	/// <summary>
	/// Collects the matches first and removes them afterwards, because removing from a List inside
	/// its own foreach throws InvalidOperationException. The value passed in is compared with each
	/// Def's ShipType.
	/// </summary>
	public static void	RemoveEntriesByShipType( List<AIPlayerDefinitions.Def> defList, int weaponType )
	{
     	List<AIPlayerDefinitions.Def>	entriesToRemove	= new List<AIPlayerDefinitions.Def>();
		foreach(AIPlayerDefinitions.Def def in defList)
		{
			if(def.ShipType == weaponType)
				entriesToRemove.Add(def);
		}
		foreach(AIPlayerDefinitions.Def def in entriesToRemove)
			defList.Remove(def);
	}
	
	public static void	RemoveEntriesByWeaponType( List<AIPlayerDefinitions.Def> defList, int weaponType )
	{
     	List<AIPlayerDefinitions.Def>	entriesToRemove	= new List<AIPlayerDefinitions.Def>();
		foreach(AIPlayerDefinitions.Def def in defList)
		{
			if(def.WeaponType == weaponType)
				entriesToRemove.Add(def);
		}
		foreach(AIPlayerDefinitions.Def def in entriesToRemove)
			defList.Remove(def);
	}

	/// <summary>
	/// Spawns each record whose ship is gone and whose ready time has passed; e.g. with
	/// m_MaxToSpawn 4 and three bots, the first pass spawns all three, one respawn after a death
	/// raises the count to 4, and after that nothing spawns.
	/// </summary>
	private void SpawnPlayers()
	{
        foreach (SSpawnInfo prefabInfo in m_PrefabsSpawned)
        {
			// don't spawn if spawn count met
			if(m_MaxToSpawn > 0 && m_NumSpawned >= m_MaxToSpawn)
				break;

			// prefab already spawned, so skip it
	       	if (prefabInfo.obj != null)
	       		continue;

			// not ready to respawn yet, skip
			if(prefabInfo.playerRecord.m_ReadyForRespawnTime > Time.time)
                continue;

			SpawnPlayer(prefabInfo);
			m_NumSpawned++;
		}
	}

	private void SetupNewPlayerComponents(SSpawnInfo prefabInfo, bool mobileControls)
	{
		// Without mobile controls the ship is a pure bot: the Player component is removed on
		// clients and the AchievementLoader is removed everywhere. With mobile controls both stay,
		// because the ship belongs to the local player.
		if(!mobileControls)
		{
			// remove player-only scripts
			if( !Network.isServerOrCellServer)
			{
				MonoBehaviour controller	= prefabInfo.obj.GetComponent<Player>();
				Destroy(controller);
			}
			
			MonoBehaviour achievementLoader	= prefabInfo.obj.GetComponent<AchievementLoader>();
			Destroy( achievementLoader );
		}

		// attach AI controls
		if(prefabInfo.prefabIndex >= m_PlayerSpawns.Length || null == m_PlayerSpawns[prefabInfo.prefabIndex].AIPrefab)
		{
			prefabInfo.obj.AddComponent<AIControl>();
		}
		else
		{
			Utilities.CopyComponents( m_PlayerSpawns[prefabInfo.prefabIndex].AIPrefab.gameObject, prefabInfo.obj, false );
		}

		// Dragon lord mode is turned on only for the local player's ship, and only after the AI
		// components are in place.
		if(m_MobileControls && prefabInfo.playerRecord.m_IsMe)
		{
			bool	enable		= true;
			Messenger<bool>.Broadcast(prefabInfo.obj, MsgKeys.ToggleDragonLordMode, ref enable, true);
		}
		
		prefabInfo.timeToSpawn = float.MaxValue;
	}

	private void SpawnPlayer(SSpawnInfo prefabInfo)
    {
		// Uses the slot's own prefab only when the override flag is on; otherwise the ship prefab
		// comes from whichever listener answers for the ship type, and if none answers nothing is
		// spawned and obj stays null, so a later pass tries again.
		if(m_UsePlayerPrefabOverride && null != m_PlayerSpawns[prefabInfo.prefabIndex].playerPrefab)
			prefabInfo.obj			= SpawnPrefab( m_PlayerSpawns[prefabInfo.prefabIndex].playerPrefab );
		else
		{
			Spawnable	shipPrefab	= null;
			Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex,ref prefabInfo.playerRecord.Metrics.ShipType, ref shipPrefab);
			if(null == shipPrefab)
				return;
			prefabInfo.obj			= SpawnPrefab(shipPrefab);
		}

		SetupNewPlayerComponents(prefabInfo, false);

		// set energy pool ref
		EnergyPool[]	energyPools	= prefabInfo.obj.GetComponentsInChildren<EnergyPool>(true);
		foreach(EnergyPool pool in energyPools)
			pool.SetPlayerNode(prefabInfo.playerRecord);

		// A new SpawnerNode for each spawn points the record at its current ship, which
		// OnSetMobileControls and OnPlayerSpawned read through m_SpawnedObject.m_ShipInstance.
		prefabInfo.playerRecord.m_SpawnedObject				= new SpawnerNode();
		prefabInfo.playerRecord.m_SpawnedObject.m_ShipInstance= prefabInfo.obj.GetComponent<Spawnable>();
		
		// initialize        
		Messenger<PlayerNode>.Broadcast(prefabInfo.obj, "SetPlayerNode", ref prefabInfo.playerRecord, true);
        
		// restore permanent stats
		Messenger<PlayerNode>.Broadcast(prefabInfo.obj, "RestoreStats", ref prefabInfo.playerRecord, true);
		Stats playerStats				= prefabInfo.obj.GetComponent<Stats>();
		playerStats.SetLevel(prefabInfo.playerRecord.Metrics.Level);
		
		Messenger<int>.Broadcast(prefabInfo.obj, "SetUserShipSkinType", ref prefabInfo.playerRecord.Metrics.SkinType, true);
		Messenger<int>.Broadcast(prefabInfo.obj, "SetUserAvatarType", ref prefabInfo.playerRecord.Metrics.AvatarType);
		Messenger<int>.Broadcast(prefabInfo.obj, "SetUserAvatarSkinType", ref prefabInfo.playerRecord.Metrics.AvatarSkinType);
		Messenger<int>.Broadcast(prefabInfo.obj, "SetUserWeaponType", ref prefabInfo.playerRecord.Metrics.WeaponType);
		Messenger<int>.Broadcast(prefabInfo.obj, "SetUserWeaponSkinType", ref prefabInfo.playerRecord.Metrics.WeaponSkinType);
		prefabInfo.obj.BroadcastMessage("SetUserShipTier", prefabInfo.playerRecord.Metrics.ShipTier, SendMessageOptions.DontRequireReceiver);
		
		Stats stats					= prefabInfo.obj.GetComponent<Stats>();
		Hardpoints hardpoints		= prefabInfo.obj.GetComponent<Hardpoints>();
		if(hardpoints != null && stats != null)
		{
			PlayerNode	node				= prefabInfo.playerRecord;
			// Upgrades each loadout from its current level up to the stored level; e.g. a current
			// level of 1 and a Loadout0 of 3 gives two upgrades, while a current level at or above
			// the stored one gives none.
			for (int j = hardpoints.GetLoadout(0).GetUpgradeLevel(); j < node.Metrics.Loadout0; j++)
				hardpoints.UpgradeLoadout(0, false);
			for (int k = hardpoints.GetLoadout(1).GetUpgradeLevel(); k < node.Metrics.Loadout1; k++)
				hardpoints.UpgradeLoadout(1, false);
			for (int l = hardpoints.GetLoadout(2).GetUpgradeLevel(); l < node.Metrics.Loadout2; l++)
				hardpoints.UpgradeLoadout(2, false);
			for (int m = hardpoints.GetLoadout(3).GetUpgradeLevel(); m < node.Metrics.Loadout3; m++)
				hardpoints.UpgradeLoadout(3, false);
			for (int n = hardpoints.m_ShipUpgradePackagePrefab.GetUpgradeLevel(); n < node.Metrics.ShipLevel; n++)
				hardpoints.UpgradeShipUpgradePackage(false);
		}

		// init achievement listener
		if(null == prefabInfo.playerRecord.Achievements.Listener)
			prefabInfo.playerRecord.Achievements.InitListener();
		
		// Lets the base class track the ship, then sends it the spawner's targets, patrols and
		// safety zones.
		OnSpawnableSpawned(prefabInfo.obj);

		// Announced only after the ship is fully configured.
		Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref prefabInfo.playerRecord);
    }
	
	public void OnSetAISpawningEnabled( ref bool IsEnabled, ref string SpawnerTag)
    {
        // An empty tag addresses every AI spawner; otherwise only spawners whose m_SpawnerTag
        // matches change state.
        if( SpawnerTag == string.Empty || SpawnerTag == m_SpawnerTag )
        {
            m_IsActive = IsEnabled;
        }
    }

    #region BaseClass Overrides
    protected override void OnSpawnableSpawned( GameObject NewObject )
    {
        base.OnSpawnableSpawned( NewObject );

        CopyTargetsToAI( NewObject );
    }

    #endregion

    protected void CopyTargetsToAI( GameObject aiObj )
    {
        // An empty array sends nothing, so the AI keeps whatever it already had.
        if( m_Targets.Length > 0 )
        {
            Messenger<Transform[]>.Broadcast( aiObj, "SetTargets", ref m_Targets, true );
        }
        if( m_Patrols.Length > 0 )
        {
			Messenger<Transform[], float>.Broadcast( aiObj, "SetPatrols", ref m_Patrols, ref m_PatrolDistance, true );
		}
        if( m_SafetyZones.Length > 0 )
        {
            Messenger<Transform[]>.Broadcast( aiObj, "SetSafetyZones", ref m_SafetyZones, true );
        }
    }

	protected void OnSetMobileControls(	ref bool enable)				
	{
		// Repeated values are ignored, so the work below runs only when the setting actually
		// changes.
		if(m_MobileControls == enable)
			return;
		
		m_MobileControls		= enable;
		PlayerNode				mePlayerNode		= null;
		ArrayList				playerList			= new ArrayList();
		Messenger<ArrayList>.BroadcastToAllListeners("GetPlayerList", ref playerList);
		foreach(PlayerNode player in playerList)
		{
			if(player.m_IsMe)
			{
				mePlayerNode	= player;
				break;
			}
		}
		
		// Acts only when the local player is on this team and has a live ship.
		if(mePlayerNode == null || m_Team != mePlayerNode.Metrics.Team)
			return;
		
		GameObject	 			meObj				= (null != mePlayerNode.m_SpawnedObject && null != mePlayerNode.m_SpawnedObject.m_ShipInstance) ? mePlayerNode.m_SpawnedObject.m_ShipInstance.gameObject : null;
		if(null == meObj)
			return;

		// Order matters in both branches: dragon mode goes off before the AI is disabled, and the
		// AI is in place before dragon mode goes on.
		if(!m_MobileControls)
		{
			// disable dragon mode first, then the ai
			bool			disableDragon	= false;
			Messenger<bool>.Broadcast(meObj, MsgKeys.ToggleDragonLordMode, ref disableDragon, true);
			
			AIControl		meAI			= meObj.GetComponent<AIControl>();
			if(null != meAI)
				meAI.enabled		= false;
		}
		else
		{
			AIControl		meAI		= meObj.GetComponent<AIControl>();
			if(null == meAI)
				meObj.AddComponent<AIControl>();
			else
				meAI.enabled	= true;

			// Copies the first spawn's AI template when one is assigned.
			if(m_PlayerSpawns.Length > 0 && null != m_PlayerSpawns[0].AIPrefab)
				Utilities.CopyComponents(m_PlayerSpawns[0].AIPrefab.gameObject, meObj, false );

			// turn on dragon mode last
			bool			enableDragon	= true;
			Messenger<bool>.Broadcast(meObj, MsgKeys.ToggleDragonLordMode, ref enableDragon, true);
		}
	}

	protected void OnUpdateSpawnerTarget( ref GameObject OldObj, ref GameObject NewObj )
    {
        // Each reference to OldObj in the three arrays is replaced by NewObj's transform, with
        // null entries skipped; ships spawned afterwards get the updated arrays through
        // CopyTargetsToAI.
        for( int i = 0; i < m_Targets.Length; ++i )
        {
            if( m_Targets[i] != null )
            {
                if( m_Targets[i].gameObject == OldObj )
                {
                    m_Targets[i] = NewObj.transform;
                }
            }
         }
        for( int i = 0; i < m_Patrols.Length; ++i )
        {
            if( m_Patrols[i] != null )
            {
                if( m_Patrols[i].gameObject == OldObj )
                {
                    m_Patrols[i] = NewObj.transform;
                }
            }
         }
        for( int i = 0; i < m_SafetyZones.Length; ++i )
        {
            if( m_SafetyZones[i] != null )
            {
                if( m_SafetyZones[i].gameObject == OldObj )
                {
                    m_SafetyZones[i] = NewObj.transform;
                }
            }
        }
    }

	protected void OnPlayerSpawned(ref PlayerNode	Node)
	{
		// Only disconnected, bot-controlled or bot nodes on this team pass, plus the local player
		// while mobile controls are on; a normal connected human is ignored.
		bool		isMe			= m_MobileControls && Node.m_IsMe;
		if(!(Node.IsDisconnected() || Node.m_IsPlayerUnderBotControl || Node.m_IsBot || isMe) || Node.Metrics.Team != m_Team)
			return;
		// On a connected client, only the local player's own ship is handled here.
		if(Network.isClient && Network.status == NetworkStatus.Connected && !isMe)
			return;

		bool		handled			= false;
		foreach(SSpawnInfo prefabInfo in m_PrefabsSpawned)
		{
			// Matches by reference to the record object, so only nodes this spawner created or
			// adopted match.
			if(prefabInfo.playerRecord == Node)
			{
				prefabInfo.obj		= Node.m_SpawnedObject.m_ShipInstance.gameObject;

				SetupNewPlayerComponents(prefabInfo, isMe);
				
				if(!isMe)
					OnSpawnableSpawned(prefabInfo.obj);
					
				handled				= true;
				break;
			}
		}
		
      	if (!handled)
		{
			// if not found (meaning the player skipped the loadout screen), then create a record for the player and setup some properties
			SSpawnInfo		newPlayerInfo		= new SSpawnInfo();
			newPlayerInfo.obj					= Node.m_SpawnedObject.m_ShipInstance.gameObject;
			newPlayerInfo.playerRecord			= Node;

			// grab free spawn prefab index to use as the model
			if(m_AvailablePlayerSpawnIDs.Count > 0)
			{
				// Takes a random unused slot as the AI template; once all slots are used,
				// prefabIndex stays 0.
				int		numAvailableSpawnIndices	= UnityEngine.Random.Range(0, m_AvailablePlayerSpawnIDs.Count);
				newPlayerInfo.prefabIndex			= m_AvailablePlayerSpawnIDs[numAvailableSpawnIndices];
				m_AvailablePlayerSpawnIDs.RemoveAt(numAvailableSpawnIndices);
			}

			// The local player's record is not kept, so the spawner never respawns that ship and
			// OnSpawnableDestroyed ignores it.
			if(!isMe)
				m_PrefabsSpawned.Add(newPlayerInfo);
			SetupNewPlayerComponents(newPlayerInfo, isMe);

			if(!isMe)
				OnSpawnableSpawned(newPlayerInfo.obj);
		}
	}

	// called from base class
	protected override void OnSpawnableDestroyed( ref GameObject Spawnable )
    {
		// Stays true only if no other record still holds a live ship.
		bool 		allSpawned		= true;
		foreach(SSpawnInfo prefabInfo in m_PrefabsSpawned)
		{
            if( prefabInfo.obj == null )
            {
				continue;
			}
			else if(prefabInfo.obj == Spawnable)
			{
				// set time when respawnable again if not a server (server does keep track of most things)
				if(!Network.isServerOrCellServer)
				{
					if(m_UseDynamicRespawnTime)
					{
						// check for a time reduction (from ability - etc)
						float		respawnTimeReduction= 0.0f;
						Messenger<float>.Broadcast(Spawnable, "GetRespawnTimeReduction", ref respawnTimeReduction, true);
						
						// get the respawn time data from the object	
						Respawn		prefabRespawn		= Spawnable.GetComponent<Respawn>();
						float		respawnTime			= (null != prefabRespawn) ? prefabRespawn.m_RespawnTimeForShip : 0.0f;				// per ship type
						
						// E.g. a ship respawn time of 10, extra level time of 2, a reduction of
						// 0.25 and an adjust of 1.0 give (10+2) - 12*0.25 = 9, so the bot is ready
						// 9 seconds from now; the result never drops below 0.
						float		respawnLevelAdjust	= 0;
						Messenger<float, int>.BroadcastToAllListeners("GetExtraRespawnTime", ref respawnLevelAdjust, ref prefabInfo.playerRecord.Metrics.Level);
						respawnTime				   += respawnLevelAdjust;																	// per level 
																																				
						// adjust for any respawn time reduction
						respawnTime				   -= (respawnTime * respawnTimeReduction);													// per skill (certification etc)
						
						respawnTime					= Mathf.Max(respawnTime * m_RespawnTimeAdjust, 0.0f);						// global multiplier
	                                                        
						prefabInfo.playerRecord.m_ReadyForRespawnTime		= Time.time + respawnTime;
					}
					else
					{
						prefabInfo.playerRecord.m_ReadyForRespawnTime		= Time.time + m_StaticRespawnTime;
					}
				}

				// Clearing obj makes the record eligible for the next SpawnPlayers pass once its
				// ready time arrives.
				prefabInfo.obj				= null;
			}
			else
				allSpawned					= false;
		}
		// The empty message is sent only when a spawn cap is set and reached, a message name is
		// set, and none of this spawner's ships is alive.
		if(allSpawned && m_MaxToSpawn > 0 && m_NumSpawned >= m_MaxToSpawn && !String.IsNullOrEmpty(m_MessageSentWhenSpawnerEmpty))
			Messenger.BroadcastToAllListeners(m_MessageSentWhenSpawnerEmpty);
	}
}
