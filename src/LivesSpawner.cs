/*
 * Spawns the local player's ship, spends one life per spawn, and respawns the ship after a delay
 * when it is destroyed while lives remain. Start, or the user-loaded message, defers FirstSpawn.
 * FirstSpawn fills a shared PlayerNode with team, account and honor data when this is neither a
 * connected client nor a server, then spawns. OnSpawnableSpawned copies loadout, mastery, perks,
 * options and survival adjustments from that node onto the new ship and finishes the respawn.
 * OnSpawnableDestroyed records the death, picks a delay and sets m_RequiresRespawn, so Update
 * counts the timer down and calls Spawn again. Every step reaches the same PlayerNode through the
 * GetOfflinePlayerNode message, which this component answers when no other listener has filled it.
 */
using ENDGames.Localization;
using System.Collections.Generic;
using UnityEngine;
using uLink;

public class LivesSpawner : Spawner
{
	/// <summary>
	/// Team copied onto m_Team while a tutorial is active; -1 is replaced in Start with a random 0
	/// or 1.
	/// </summary>
	public int m_TutorialTeam = -1;
	/// <summary>
	/// Any value of -1 or below means unlimited lives. Otherwise every spawn, the first included,
	/// spends one, so 3 gives three spawns: FirstSpawn leaves 2, the two respawns leave 1 and then
	/// 0, and the third destruction finds none left.
	/// </summary>
	public int m_NumLivesRemaining = -1; // See LivesAreInfinite()

	/// <summary>
	/// Length of the respawn timer built in Awake; the fixed respawn path restarts that timer,
	/// while dynamic respawns replace it.
	/// </summary>
	public float m_RespawnTime = 1.0f;

	/// <summary>
	/// When this or m_UseOverrides is set, Spawn fills slot 0 of the prefab list with the ship
	/// looked up by type index before spawning.
	/// </summary>
	public bool m_UseShipList = true;
	/// <summary>
	/// Offline only: derive the delay from the destroyed ship's Respawn component, the player level
	/// and a reduction modifier, instead of restarting the fixed timer.
	/// </summary>
	public bool m_UseDynamicRespawnTime = false;
    /// <summary>
    /// Takes ship, skin, avatar, weapon, mastery and tier from the fields below instead of asking
    /// the user-data listeners, and skips the mastery and tier lookups by option ID.
    /// </summary>
    public bool m_UseOverrides = false;
    public int m_OverrideShipType = 0;
    public int m_OverrideShipSkin = 0;
    public int m_OverrideWeaponType = 0;
    public int m_OverrideWeaponSkin = 0;
    public int m_OverrideAvatarType = 0;
    public int m_OverrideAvatarSkin = 0;
    public int m_OverrideShipMasteryLevel = 0;
    public int m_OverrideWeaponMasteryLevel = 0;
	public int m_OverrideShipTier = 0;
	/// <summary>
	/// Passed to the PlayerNode's ApplyForgeLoadout on each spawn.
	/// </summary>
	public ForgeDefinition m_ForgeDefinition = null;

	/// <summary>
	/// Only values of 0 or more are written, this one into perk slot 0 and m_DefaultOp2 into slot
	/// 1; negative values leave the perk indices as they are.
	/// </summary>
	public int m_DefaultOp1 = -1;   // DEPRECATED: we now dynamically pull your op1 and op2 options
    public int m_DefaultOp2 = -1;  //  for all forge loadouts, but this can be left in case
                                   //  adventure ever needs multiple loadouts.

    //------------------------------------

    public float m_MediumDamageOffset = -0.35f;
    /// <summary>
    /// Survival offsets used when GlobalSettings.sAdventureDifficulty is 1 (this pair) or 2 (the
    /// hard pair below), broadcast after the option-based offsets; any other difficulty value adds
    /// nothing.
    /// </summary>
    public float m_MediumResistanceOffset = 0.35f;

    public float m_HardDamageOffset = -0.6f;
    public float m_HardResistanceOffset = 0.6f;
    
    /// <summary>
    /// When set, a pooled copy is fired at every newly spawned ship, with this spawner as
    /// originator.
    /// </summary>
    public StatusEffect m_StatusEffectToApplyOnSpawn = null;
	/// <summary>
	/// Counts the delay between destruction and respawn; Update only ticks it while
	/// m_RequiresRespawn is set.
	/// </summary>
	Timer m_RespawnTimer;
	/// <summary>
	/// Position of the last destroyed ship, read by AssignNewObjectPosition on later spawns.
	/// </summary>
	Vector3 m_SpawnableDestroyedPosition;
	/// <summary>
	/// Node created on first demand when this component answers GetOfflinePlayerNode and the
	/// reference is still empty.
	/// </summary>
	PlayerNode m_LocalClientMetrics = null;
	/// <summary>
	/// Set on destruction while lives remain and cleared by Spawn, so an elapsed timer yields one
	/// spawn, not one per frame.
	/// </summary>
	bool m_RequiresRespawn = false;
	/// <summary>
	/// Counters appended to the respawn and death achievement messages, so the third respawn also
	/// sends LocalPlayerRespawned3.
	/// </summary>
	int m_RespawnCount = 0;
	int m_DeathCount = 0;

	//------------------------------------
	public override void Awake()
	{
		base.Awake();

		// Replaced by a new Timer whenever OnSpawnableDestroyed computes a dynamic respawn time.
		m_RespawnTimer = new Timer(m_RespawnTime, true);
	}

	//------------------------------------
	public override void Start()
	{
		// Random.Range with int arguments excludes the upper bound, so an unset team becomes 0 or
		// 1.
		if (m_Team == -1) {
			m_Team = Random.Range(0, 2);
		}

		if (m_TutorialTeam == -1) {
			m_TutorialTeam = Random.Range(0, 2);
		}

		// During a tutorial the tutorial team overrides whatever team was set or rolled above.
		if (TutorialManager.IsTutorialActive()) {
			m_Team = m_TutorialTeam;
		}

		base.Start();

		// If user data is already loaded the first spawn is scheduled now; otherwise
		// OnLoadUserInfo schedules it when the load-complete message arrives.
		bool isLoaded = false;
		Messenger<bool>.BroadcastToAllListeners( "DrameLor:IsUserLoaded", ref isLoaded );
		if ( isLoaded )
			Invoke ("FirstSpawn", 0.01f);		// defer so we are guaranteed to be second in the group
	}

	void OnLoadUserInfo()
	{
		Invoke ("FirstSpawn", 0.01f);			// defer so we are guaranteed to be second in the group
	}

	//------------------------------------
	protected override void OnEnable()
	{
		base.OnEnable();

		// Both listeners follow the enabled state and are removed in OnDisable, so a disabled
		// spawner neither supplies the node nor reacts to user loading.
		Messenger<PlayerNode>.AddListener( gameObject, "GetOfflinePlayerNode", OnGetPlayerNode );
		Messenger.AddListener( gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}

	//------------------------------------
	protected override void OnDisable()
	{
		base.OnDisable();

		Messenger<PlayerNode>.RemoveListener( gameObject, "GetOfflinePlayerNode", OnGetPlayerNode );
		Messenger.RemoveListener( gameObject, "DrameLor:LoadUserInfoComplete", OnLoadUserInfo );
	}

	//------------------------------------
	public void OnGetPlayerNode( ref PlayerNode Node )
	{
        // Only an empty reference is filled, so a node already placed there by another listener is
        // left alone; otherwise every caller gets the same m_LocalClientMetrics instance, which is
        // how FirstSpawn, the spawn and death callbacks and the spawn-position lookup share state.
        if ( Node == null )
        {
			if ( null == m_LocalClientMetrics )
			{
				m_LocalClientMetrics = new PlayerNode();
			}
			
			Node = m_LocalClientMetrics;
        }
	}

	//------------------------------------
	private void FirstSpawn()
    {
        // CONNECTED TO A SERVER OR OPERATING AS HOST
        // We do all avatar nonsense when we click "accept" from the server browser dialog
        if ((!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)) && (!uLink.Network.isServerOrCellServer))
        {
            // Reached only when this is neither a connected client nor a server; in those cases
            // the method skips straight to spawning.
            AchievementList achievementList = null;
            Messenger<AchievementList>.BroadcastToAllListeners( "GetAchievementList", ref achievementList );
            
			// Initialize the local meta data
            string handle = "Anonymous";
            PlayerNode metadata = null;
			// Until both the PlayerNode and the achievement list can be obtained, the method
			// re-invokes itself after 0.01 s and does not spawn.
			if ( !Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref metadata ) || null == achievementList )
			{
				Invoke( "FirstSpawn", 0.01f );
				return;
			}
			
			metadata.m_IsMe = true;
            
			// Find the team
			if ( null != NetworkLobby_Client.sm_OfflinePlayerList )
			{
				// The local player's entry in the offline lobby list, if any, overrides the team
				// chosen in Start.
				foreach ( NetworkLobby_Client.PlayerInfo player in NetworkLobby_Client.sm_OfflinePlayerList.Values )
				{
					if ( player.IsLocalPlayer )
					{
                        m_Team = player.Team;
						break;
					}
				}
			}
			metadata.Metrics.Team = m_Team;

			// Are we having fun yet? 
            QuavaVoAPIModels.UserRecord record = null;
            // Without a user record the handle stays Anonymous and the account level, ID and
            // rating in Metrics keep their previous values.
            Messenger<QuavaVoAPIModels.UserRecord>.BroadcastToAllListeners("DrameLor:GetUserInfo", ref record);
            if (record == null)
            {
                Debug.LogWarning("userInfo not found, anonymous user.");
            }
            else
            {
                handle = record.Handle;
                metadata.Metrics.AccountLevel = record.Lvl;
                metadata.Metrics.EndAccountID = record.EndAccountID;
                metadata.Metrics.Rating = record.Rating;
            }

			// Honor counts are read whether or not a user record was found.
			metadata.Metrics.HonorFriendly = EndGamesAPIUtilities.GetOptionCount((int)Constants.Options.HonorFriendly);
			metadata.Metrics.HonorHelpful = EndGamesAPIUtilities.GetOptionCount((int)Constants.Options.HonorHelpful);
			metadata.Metrics.HonorOpponent = EndGamesAPIUtilities.GetOptionCount((int)Constants.Options.HonorOpponent);
			metadata.Metrics.HonorTeamwork = EndGamesAPIUtilities.GetOptionCount((int)Constants.Options.HonorTeamwork);

			metadata.Metrics.Handle = handle;

			//Disable CoolDowns for Boost and Sneak Perks
			if (metadata.m_Perks.Length > 1)
			{
				// Only done when there are at least two perks; shorter perk arrays keep their
				// cooldowns.
				metadata.m_Perks[0].CoolDown = 0.0f;
				metadata.m_Perks[1].CoolDown = 0.0f;
			}
        }

        // Spawn a player object or add them to the lobby
        if (LivesRemain())
        {
            // Unlike a respawn in Update, the first spawn spends its life after Spawn returns;
            // with a count of exactly 0 nothing spawns at all.
            Spawn();
			
			// Subtract 1 life
			if ( !LivesAreInfinite() )
			{
				m_NumLivesRemaining--;
			}
        }
    }
	
	//------------------------------------
	public void Update()
	{
		// Idle until OnSpawnableDestroyed sets the flag; Spawn clears it again once the timer has
		// elapsed and the ship is back.
		if ( m_RequiresRespawn )
		{
			if ( m_RespawnTimer.GetIsRunning( false ) )
			{
				m_RespawnTimer.Update(Time.deltaTime);

				// Update the remaining life
				if ( m_RespawnTimer.GetIsElapsed() )
				{
					// Subtract 1 life
					if ( !LivesAreInfinite() )
					{
						// The life is spent before Spawn, matching the check LivesRemain made at
						// destruction.
						m_NumLivesRemaining--;
					}

					Spawn();
				}
			}
		}	
	}

	//------------------------------------
	public override void Spawn()
	{
        // Slot 0 of m_SpawnablePrefabs is overwritten with whatever the GetShipSpawnableFromIndex
        // listener returns for the ship index; with neither flag set, the configured prefabs are
        // used as they are.
        if (m_UseShipList || m_UseOverrides)
		{
            int shipType = 0;
            if (m_UseOverrides)
            {
                shipType = m_OverrideShipType;
            }
            else
            {
                Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref shipType);
            }
            // An empty prefab array is grown to one slot so the listener has somewhere to write.
            if ( 0 == m_SpawnablePrefabs.Length ) m_SpawnablePrefabs = new Spawnable[1];
            Messenger<int, Spawnable>.BroadcastToAllListeners(MsgKeys.GetShipSpawnableFromIndex, ref shipType, ref m_SpawnablePrefabs[0]);
        }

		base.Spawn();
		// Cleared after base.Spawn so Update stops ticking the timer.
		m_RequiresRespawn = false;
	}

	//------------------------------------
	public bool LivesRemain()
	{
		// True for -1 or below, or for any positive count; 0 means no more spawns.
		return LivesAreInfinite() || 0 < m_NumLivesRemaining;
	}

	//------------------------------------
	protected override void OnSpawnableSpawned(GameObject Spawnable)
	{
		base.OnSpawnableSpawned(Spawnable);

		// DISABLED: Apparently notifying us that a local player was spawned while running LivesSpawner on a server is a *bad thing*?
		if (uLink.Network.isServerOrCellServer)
		{
			// On a server only the base handling and this warning run; none of the local-player
			// setup below does.
			Utilities.LogDateWarning("Running LivesSpawner On the Server!");
			return;
		}

		PlayerNode metadata = null;
		// The same shared node that FirstSpawn filled in.
		Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref metadata);

		// Get the type of ship that they will be spawning.
		if ( m_UseOverrides )
		{
			metadata.Metrics.ShipType = m_OverrideShipType;
			metadata.Metrics.SkinType = m_OverrideShipSkin;
			metadata.Metrics.AvatarType = m_OverrideAvatarType;
			metadata.Metrics.AvatarSkinType = m_OverrideAvatarSkin;
			metadata.Metrics.WeaponType = m_OverrideWeaponType;
			metadata.Metrics.WeaponSkinType = m_OverrideWeaponSkin;
			metadata.Metrics.ShipMasteryLevel = m_OverrideShipMasteryLevel;
			metadata.Metrics.WeaponMasteryLevel = m_OverrideWeaponMasteryLevel;
			metadata.Metrics.ShipTier = m_OverrideShipTier;
		}
		else
		{
			// The listeners write straight into the Metrics fields by ref, so a field keeps its
			// old value when no listener answers.
			Messenger<int>.BroadcastToAllListeners("GetUserShipType", ref metadata.Metrics.ShipType);
			Messenger<int>.BroadcastToAllListeners("GetUserShipSkinType", ref metadata.Metrics.SkinType);

			// Get the avatar uri.
			Messenger<int>.BroadcastToAllListeners("GetUserAvatarType", ref metadata.Metrics.AvatarType);
			Messenger<int>.BroadcastToAllListeners("GetUserAvatarSkinType", ref metadata.Metrics.AvatarSkinType);

			// Get Weapon Type
			Messenger<int>.BroadcastToAllListeners("GetUserWeaponType", ref metadata.Metrics.WeaponType);
			Messenger<int>.BroadcastToAllListeners("GetUserWeaponSkinType", ref metadata.Metrics.WeaponSkinType);
		}
        
        // Find the mastery levels for the ship and weapon
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetShipIDFromIndex, ref metadata.Metrics.ShipType, ref metadata.Metrics.ShipOptionID);
        Messenger<int, int>.BroadcastToAllListeners(MsgKeys.GetWeaponIDFromIndex, ref metadata.Metrics.WeaponType, ref metadata.Metrics.WeaponOptionID);
		if ( !m_UseOverrides )
		{
	        metadata.Metrics.ShipMasteryLevel = EndGamesAPIUtilities.GetMasteryLevel( metadata.Metrics.ShipOptionID );
	        metadata.Metrics.WeaponMasteryLevel = EndGamesAPIUtilities.GetMasteryLevel( metadata.Metrics.WeaponOptionID );
			metadata.Metrics.ShipTier = EndGamesAPIUtilities.GetHighestTier( metadata.Metrics.ShipOptionID );
		}
        
		// Setup the player metadata
		metadata.m_SpawnedObject = new SpawnerNode();
		// The node keeps the ship component and its network view, so FinishPlayerRespawn and
		// OnSpawnableDestroyed can find this ship again.
		metadata.m_SpawnedObject.m_ShipInstance = Spawnable.GetComponent<Spawnable>();
		// NOT A SERVER or not yet connected
		metadata.m_SpawnedObject.m_NView = metadata.m_SpawnedObject.m_ShipInstance.networkView;

        // Initialize the energy pools
        EnergyPool[] pools = Spawnable.GetComponentsInChildren<EnergyPool>(true);
        // The true argument includes inactive children, so every energy pool on the ship is bound
        // to the node.
        foreach (EnergyPool pool in pools)
        {
            pool.SetPlayerNode(metadata);
        }

        // Set the default perk selection
		if ( 0 <= m_DefaultOp1 ) metadata.m_Perks[0].Index = m_DefaultOp1;
        if (0 <= m_DefaultOp2) metadata.m_Perks[1].Index = m_DefaultOp2;


		// Apply cooldown
		metadata.UpdatePerkCooldownsOnRespawn();

        // Pass the options to the spawned ship (so everything has access to it if they need it much easier)
        Messenger<Dictionary<int, QuavaVoAPIModels.UserOption>>.BroadcastToAllListeners("DrameLor:GetUserOptions", ref metadata.m_PlayerOptions);

		// Set as the local player
		Messenger<PlayerNode>.BroadcastToAllListeners("PlayerSpawned", ref metadata);
		
		// Restore the data to the prefab
		Messenger<PlayerNode>.Broadcast(Spawnable, "SetPlayerNode", ref metadata, true);
		// SetPlayerNode goes first so receivers hold the node when RestoreStats arrives.
		Messenger<PlayerNode>.Broadcast(Spawnable, "RestoreStats", ref metadata, true);

		// Synchronize the Ship and the Avatar
		{
			// Pushes the resolved skin, avatar and weapon values onto the ship; the tier goes
			// through Unity's BroadcastMessage, which with DontRequireReceiver ignores objects
			// without a handler.
			Messenger<int>.Broadcast(Spawnable, "SetUserShipSkinType", ref metadata.Metrics.SkinType, true);
			Messenger<int>.Broadcast(Spawnable, "SetUserAvatarType", ref metadata.Metrics.AvatarType);
			Messenger<int>.Broadcast(Spawnable, "SetUserAvatarSkinType", ref metadata.Metrics.AvatarSkinType);
			Messenger<int>.Broadcast(Spawnable, "SetUserWeaponType", ref metadata.Metrics.WeaponType);
			Messenger<int>.Broadcast(Spawnable, "SetUserWeaponSkinType", ref metadata.Metrics.WeaponSkinType);

			Spawnable.BroadcastMessage( "SetUserShipTier", metadata.Metrics.ShipTier, SendMessageOptions.DontRequireReceiver );
		}

		// Tech and the forge loadout are applied after the node and stats are already on the ship.
		metadata.ApplyAllTech();
        metadata.ApplyForgeLoadout(m_ForgeDefinition);

        // Stays All when no listener reports a mode, which skips every survival adjustment.
        GameMode.GameModeEnum currentGameMode = GameMode.GameModeEnum.All;
        Messenger<GameMode.GameModeEnum>.BroadcastToAllListeners("GetGameMode", ref currentGameMode);
        if (currentGameMode == GameMode.GameModeEnum.Survival)
        {
            // base damage difficulty adjustment
            string dmgData = null, resData = null;
            float damageOffset = 0;
            float resOffset = 0;
            float damageOffset_perShip = 0;
            float resOffset_perShip = 0;
            int loadoutIndex = 0;
            // Survival applies up to four groups of adjustments in order: the mobile ally option,
            // the ship option extras, the weapon option extras, then the difficulty offsets.
            int allyOption = (int)Constants.Options.AdventureDifficultyAdjustMobile;
            QuavaVoAPIModels.Option Opt = null;

            //0. ally
            EndGamesAPIUtilities.GetOption(allyOption, out Opt, Locale.xx);
            if (Opt != null && Opt.Extras != null)
            {
                // A missing extra leaves its offset at 0. float.Parse throws on an unparseable
                // value, and everything after it in this method is skipped for this spawn.
                if (Opt.Extras.TryGetValue("damage", out dmgData))
                    damageOffset = float.Parse(dmgData, System.Globalization.CultureInfo.InvariantCulture);
                if (Opt.Extras.TryGetValue("resistance", out resData))
                    resOffset = float.Parse(resData, System.Globalization.CultureInfo.InvariantCulture);

                // The ally offsets are parsed on every platform but only broadcast on mobile.
                if (PlatformExtraInfo.IsMobile(true))
                {
                    Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref damageOffset, true);
                    EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref energyType, ref resOffset, true);
                }
            }
            //0.5 Ship
            EndGamesAPIUtilities.GetOption(metadata.Metrics.ShipOptionID, out Opt, Locale.xx);
            if (Opt != null)
            {
                if (Opt.Extras != null)
                {
                    // damage0 and damage1 target loadout indices 0 and 1 for the ship and 2 and 3
                    // for the weapon, each broadcast as soon as it is found; a weapon damage1 of
                    // 0.1, for example, sends 0.1 with index 3.
                    if (Opt.Extras.TryGetValue("damage0", out dmgData))
                    {
                        damageOffset_perShip = float.Parse(dmgData, System.Globalization.CultureInfo.InvariantCulture);
                        Debug.LogWarning("--- found damage offset of dragon0 [" + damageOffset_perShip + "] ---");
                        loadoutIndex = 0;
                        Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref damageOffset_perShip, ref loadoutIndex, true);
                    }
                    if (Opt.Extras.TryGetValue("damage1", out dmgData))
                    {
                        damageOffset_perShip = float.Parse(dmgData, System.Globalization.CultureInfo.InvariantCulture);
                        Debug.LogWarning("--- found damage offset of dragon1 [" + damageOffset_perShip + "] ---");
                        loadoutIndex = 1;
                        Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref damageOffset_perShip, ref loadoutIndex, true);
                    }
                    // Each ship or weapon resistance extra is broadcast on its own as a HEALTH
                    // damage adjustment.
                    if (Opt.Extras.TryGetValue("resistance", out resData))
                    {
                        resOffset_perShip = float.Parse(resData, System.Globalization.CultureInfo.InvariantCulture);
                        resOffset += resOffset_perShip;
                        Debug.LogWarning("--- found resistance offset of dragon [" + resOffset_perShip + "] ---");
                        EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                        Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref energyType, ref resOffset_perShip, true);
                    }
                }
            }
            //0.8 Weapon
            EndGamesAPIUtilities.GetOption(metadata.Metrics.WeaponOptionID, out Opt, Locale.xx);
            if (Opt != null)
            {
                if (Opt.Extras != null)
                {
                    if (Opt.Extras.TryGetValue("damage0", out dmgData))
                    {
                        damageOffset_perShip = float.Parse(dmgData, System.Globalization.CultureInfo.InvariantCulture);
                        Debug.LogWarning("--- found damage offset of weapon0 [" + damageOffset_perShip + "] ---");
                        loadoutIndex = 2;
                        Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref damageOffset_perShip, ref loadoutIndex, true);
                    }
                    if (Opt.Extras.TryGetValue("damage1", out dmgData))
                    {
                        damageOffset_perShip = float.Parse(dmgData, System.Globalization.CultureInfo.InvariantCulture);
                        Debug.LogWarning("--- found damage offset of weapon1 [" + damageOffset_perShip + "] ---");
                        loadoutIndex = 3;
                        Messenger<float, int>.Broadcast(Spawnable, "AddDamageIncreaseByLoadoutIndex", ref damageOffset_perShip, ref loadoutIndex, true);
                    }
                    if (Opt.Extras.TryGetValue("resistance", out resData))
                    {
                        resOffset_perShip = float.Parse(resData, System.Globalization.CultureInfo.InvariantCulture);
                        resOffset += resOffset_perShip;
                        Debug.LogWarning("--- found resistance offset of weapon [" + resOffset_perShip + "] ---");
                        EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                        Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref energyType, ref resOffset_perShip, true);
                    }
                }
            }
            //1. difficulty
            if (GlobalSettings.sAdventureDifficulty == 1)
            {
                // With the default fields, difficulty 1 sends -0.35 as AddDamageIncrease and 0.35
                // as a HEALTH AddDamageAdjust; difficulty 2 sends -0.6 and 0.6 the same way.
                damageOffset = m_MediumDamageOffset;
                resOffset = m_MediumResistanceOffset;

                // damage offset
                Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref damageOffset, true);
                // resistance offset
                {
                    EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref energyType, ref resOffset, true);
                }
            }
            else if (GlobalSettings.sAdventureDifficulty == 2)
            {
                damageOffset = m_HardDamageOffset;
                resOffset = m_HardResistanceOffset;

                // damage offset
                Messenger<float>.Broadcast(Spawnable, "AddDamageIncrease", ref damageOffset, true);
                // resistance offset
                {
                    EnergyPool.Type energyType = EnergyPool.Type.HEALTH;
                    Messenger<EnergyPool.Type, float>.Broadcast(Spawnable, "AddDamageAdjust", ref energyType, ref resOffset, true);
                }
            }
        }

        // Set the team
        Messenger<int>.BroadcastToAllListeners("SetLocalTeam", ref metadata.Metrics.Team);

		// Hide the respawn for a moment (to prevent sequence stealing)
		float ShowRespawnTime = 0;
		Messenger<float>.BroadcastToAllListeners( "ShowRespawnPanel", ref ShowRespawnTime );

		// NOT CONNECTED - start this now since it's not started by the server
		{
            // Created only once per node, so respawns reuse the listener made on the first spawn.
            if (null == metadata.Achievements.Listener)
            {
                metadata.Achievements.InitListener();
            }
		}
		
		// Get Going!
		FinishPlayerRespawn(metadata);

		// Sent after FinishPlayerRespawn, so listeners see a ship with upgrades applied and energy
		// filled.
		Messenger<PlayerNode>.BroadcastToAllListeners("AddedPlayer", ref metadata);

        // Apply the status effect.
        if (null != m_StatusEffectToApplyOnSpawn )
        {
            // The effect comes from the pool manager, and its originator is this spawner together
            // with the player node.
            StatusEffect statusEffect = GameObjectPoolManager.Instantiate(m_StatusEffectToApplyOnSpawn.gameObject).GetComponent<StatusEffect>();
            statusEffect.SetOriginator(this.gameObject, metadata, null);
            statusEffect.Fire(Spawnable);
        }
	}
    
	//------------------------------------
	protected override void OnSpawnableDestroyed(ref GameObject Spawnable)
	{
		// Kept even when no lives remain; it is read only by AssignNewObjectPosition.
		if ( null != Spawnable )
		{
			m_SpawnableDestroyedPosition = Spawnable.transform.position;
		}
		
		// Check for a ship to respawn
		if ( this.LivesRemain() )
		{
			// With lives left, Update respawns once the timer elapses; with none, the flag stays
			// false and no ship replaces this one.
			m_RequiresRespawn = true;
			float RespawnTime = m_RespawnTime;
			
			// HACK: APPLY A RESPAWN TIME
			if ( !uLink.Network.isServerOrCellServer && (!(uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)) )
			{
				// Match the current spawncount with this object
				PlayerNode PlayerMetadata = null;
				// Offline only, and only for the player's own ship, found by comparing the
				// destroyed object with the node's ship instance.
				Messenger<PlayerNode>.BroadcastToAllListeners( "GetOfflinePlayerNode", ref PlayerMetadata );
				if ( null != PlayerMetadata.m_SpawnedObject
				 && null != PlayerMetadata.m_SpawnedObject.m_ShipInstance
				 && PlayerMetadata.m_SpawnedObject.m_ShipInstance.gameObject == Spawnable )
				{
					// The node has no live ship until OnSpawnableSpawned attaches a new
					// SpawnerNode.
					PlayerMetadata.m_SpawnedObject = null;
					
					// Figure out the respawn time
					if ( m_UseDynamicRespawnTime )
					{
						float Modifier = 0;
						Messenger<float>.Broadcast( Spawnable, "GetRespawnTimeReduction", ref Modifier, true );
						
						Respawn respawn = Spawnable.GetComponent<Respawn>();
						RespawnTime = null == respawn ? 0 : respawn.m_RespawnTimeForShip;
						
						float ExtraRespawnTime = 0;
						Messenger<float, int>.BroadcastToAllListeners( "GetExtraRespawnTime", ref ExtraRespawnTime, ref PlayerMetadata.Metrics.Level );
						RespawnTime += ExtraRespawnTime;
						
						// Timer the timer
						RespawnTime -= RespawnTime * Modifier;
						// The base is the ship's Respawn value, or 0 without one, plus the
						// level-based extra, reduced by the modifier fraction: 10 s plus 2 s with
						// a 0.25 modifier gives 12 - 3 = 9 s. A modifier above 1 would go
						// negative, hence the clamp at 0.
						RespawnTime = Mathf.Max( RespawnTime, 0 );
						
						// Replaces the timer from Awake with one of the computed length.
						m_RespawnTimer = new Timer( RespawnTime, false );
					}
					else
					{
						// The fixed path restarts the existing timer, keeping its current length.
						m_RespawnTimer.Reset();
					}
					
					// Reset the perk cooldown
					PlayerMetadata.m_PerkCooldownUpdateOnRespawn = -RespawnTime;
					
					// Store the death information			
					PlayerMetadata.m_LastDiedTime = Time.time;
					// The perk cooldown field above receives minus the delay, -9 for a 9 s
					// respawn, and the ready time is now plus that same delay.
					PlayerMetadata.m_LastDiedPosition = Spawnable.transform.position;
					PlayerMetadata.m_RevealMap = false;
					PlayerMetadata.m_ReadyForRespawnTime = Time.time + RespawnTime;
					
					// Notify UI that we need a respawn dialog!
					Messenger<float>.BroadcastToAllListeners("ShowRespawnPanel", ref RespawnTime );	
					
					// ACHIEVEMENTS: Track the player dying
					m_DeathCount++;
					Messenger.BroadcastToAllListeners("LocalPlayerDied");
					// Sent with and without the count, so the second death sends both
					// LocalPlayerDied and LocalPlayerDied2.
					Messenger.BroadcastToAllListeners("LocalPlayerDied" + m_DeathCount);

				}
			}
			else
			{
				// Connected clients and servers only restart the existing timer; no death data is
				// stored on the node.
				m_RespawnTimer.Reset();
			}
		}
		
		// Base handling runs last, after the position and timer state are recorded.
		base.OnSpawnableDestroyed(ref Spawnable);
	}
	
	//------------------------------------
	protected override void AssignNewObjectPosition(GameObject NewObject)
	{
		// First time: just use the spot where the spawner is
		if ( m_NumSpawnablesSpawned == 1 )
		{
			// A count of 1 means this is the first spawn, which uses the base placement.
			base.AssignNewObjectPosition(NewObject);
		}
		else// respawn where they died
		{
			// Transform.Translate moves relative to the current position, here by the death x and
			// y and the spawner's own z, in world space.
			NewObject.transform.Translate( m_SpawnableDestroyedPosition.x, m_SpawnableDestroyedPosition.y, transform.position.z, Space.World );
		}
	}

	//------------------------------------
	protected override Vector3 GetNewObjectPosition(float fRadius)
	{
		// First let's try to spawn them in the friendly base (if any bases are of my team and valid)
		int team = m_Team;
        // The node's team wins over m_Team when the node exists, so a lobby team picked in
        // FirstSpawn applies here.
        PlayerNode playerNode = null;
        Messenger<PlayerNode>.BroadcastToAllListeners("GetOfflinePlayerNode", ref playerNode);
        if (playerNode != null)
        {
            team = playerNode.Metrics.Team;
        }

		Vector3 spawnLocation = Vector3.zero;
		Messenger<Vector3, int>.BroadcastToAllListeners( "GetValidSpawnPosition", ref spawnLocation, ref team );
		// Vector3.zero stands for no base found, so a spawn point exactly at the origin also falls
		// back to the base placement.
		if (spawnLocation != Vector3.zero)
			return spawnLocation;
		return base.GetNewObjectPosition(fRadius);
	}
	
	//------------------------------------
	bool LivesAreInfinite()
	{
		// -1 and every value below it count as infinite.
		return -1 >= m_NumLivesRemaining;
	}

	//------------------------------------
	private void FinishPlayerRespawn(PlayerNode entry)
	{
		// Fill the player's energy
		var Ship = entry.m_SpawnedObject.m_ShipInstance.gameObject;
		// Needs m_SpawnedObject already set by OnSpawnableSpawned; upgrades are applied before the
		// energy is filled.
		ApplyPreExistingShipUpgrades( entry, entry.m_SpawnedObject.m_ShipInstance.gameObject );
		Messenger<GameObject>.Broadcast(Ship, "CompletelyFillEnergy", ref Ship );
		
		// Notify the Players that someone respawned
		GameObject PlayerObject = Ship;
		Messenger<GameObject>.BroadcastToAllListeners( "PlayerRespawned", ref PlayerObject );

		// acievements
		m_RespawnCount++;
		Messenger.BroadcastToAllListeners("LocalPlayerRespawned");
		// The first spawn counts too, so it sends LocalPlayerRespawned1.
		Messenger.BroadcastToAllListeners("LocalPlayerRespawned" + m_RespawnCount);

		// Track End System metrics
		entry.Metrics.Respawn();
	}

	//------------------------------------
	private void ApplyPreExistingShipUpgrades( PlayerNode entry, GameObject Ship )
	{
		Stats stats = Ship.GetComponent<Stats>();
		Hardpoints hardpoints = Ship.GetComponent<Hardpoints>();
		// Nothing is upgraded unless the ship has both Stats and Hardpoints.
		if ( null != hardpoints && null != stats )
		{
			// Each loop raises one loadout, a step per pass, from its current level to the level
			// saved in Metrics: current 1 and saved 3 gives two upgrades, and a saved level at or
			// below the current one gives none.
			for ( int i = hardpoints.GetLoadout(0).GetUpgradeLevel(); i < entry.Metrics.Loadout0; ++i )
			{
				hardpoints.UpgradeLoadout( 0, false );
			}
			for ( int i = hardpoints.GetLoadout(1).GetUpgradeLevel(); i < entry.Metrics.Loadout1; ++i )
			{
				hardpoints.UpgradeLoadout( 1, false );
			}
			for ( int i = hardpoints.GetLoadout(2).GetUpgradeLevel(); i < entry.Metrics.Loadout2; ++i )
			{
				hardpoints.UpgradeLoadout( 2, false );
			}
			for ( int i = hardpoints.GetLoadout(3).GetUpgradeLevel(); i < entry.Metrics.Loadout3; ++i )
			{
				hardpoints.UpgradeLoadout( 3, false );
			}
			// The ship package follows the same rule against Metrics.ShipLevel.
			for ( int i = hardpoints.m_ShipUpgradePackagePrefab.GetUpgradeLevel(); i < entry.Metrics.ShipLevel; ++i )
			{
				hardpoints.UpgradeShipUpgradePackage( false );
			}
		}
	}
}
