/*
 * Holds one spawned object's game state: team, killer, spawner, player node, status effects to
 * apply, and heal, damage and energy-steal bonuses. Other components read and change that state
 * through Messenger listeners on the same GameObject, which OnEnable adds and OnDisable removes in
 * matching groups picked by the inspector flags. Start runs after Awake, or one frame after
 * PoolAwake when the object is reused from the pool. It plays the spawn effect, makes health
 * invulnerable while immunity objects remain, and on non-servers creates the team circle,
 * visibility trigger and base piece. OnDisableAction plays the death effect and announces the
 * destruction.
 */
using UnityEngine;
using uLink;
using System.Collections;
using System.Collections.Generic;
using Network = uLink.Network;
using NetworkView = uLink.NetworkView;
using NetworkViewID = uLink.NetworkViewID;
using NetworkStatus = uLink.NetworkStatus;
using RPCMode = uLink.RPCMode;

/// <summary>
/// Unity adds a PrefabPointer to the GameObject whenever this component is added.
/// </summary>
[RequireComponent(typeof(PrefabPointer))]
public class Spawnable : ActOnDisable
{
  /// <summary>
  /// -1 means no team: Start then skips the team circle, and OnDisableAction leaves the team name
  /// off the death message.
  /// </summary>
  public int m_Team = -1;
  public BasicEffect m_SpawnEffect;
  public BasicEffect m_DeathEffect;
  /// <summary>
  /// Left empty, no chat message is posted on death, because OnDisableAction checks its Length.
  /// </summary>
  public string m_MessageOnDeath = string.Empty;
  public int m_MinimumLevel = 0;
  /// <summary>
  /// While these transforms exist, the health pool stays invulnerable; CheckImmune treats a null or
  /// destroyed entry as gone.
  /// </summary>
  public Transform[] m_ImmunityObjects = null;

  /// <summary>
  /// With WHILE_ALL, invulnerability ends as soon as any immunity object is gone; with WHILE_ONE,
  /// it ends only when every one of them is gone.
  /// </summary>
  public enum EImmunity
  {
    WHILE_ALL = 0,
    WHILE_ONE = 1
  }
  public Spawnable.EImmunity m_ImmunitySelection = Spawnable.EImmunity.WHILE_ALL;
  /// <summary>
  /// When true, CheckImmune destroys this object instead of only clearing invulnerability.
  /// </summary>
  public bool DestroySelfWhenImmunityGone = false;

  public string m_DiscriptorText = string.Empty;
  /// <summary>
  /// On non-servers, Start instantiates this prefab at the object's position; OnDisable destroys
  /// the instance.
  /// </summary>
  public GameObject m_BasePieceToSpawn = null;
  private GameObject m_spawnedBasePiece = null;
  public bool m_AlwaysVisible;
  public bool m_IsCloaked;
  /// <summary>
  /// These four flags choose which listener groups OnEnable adds. OnDisable reads the same flags,
  /// so they should stay fixed while the component is enabled or the removals won't match the
  /// additions.
  /// </summary>
  public bool m_UsesVisibility = false;
  public bool m_HasTeamCircle = false;
  public bool m_IsAdvanced = false;
  public bool m_CanBePlayer = false;
  /// <summary>
  /// When set, Start uses this prefab in place of the one returned by the GetVisibilityTrigger
  /// broadcast.
  /// </summary>
  public GameObject m_VisibilityTriggerOverride = null;

  /// <summary>
  /// Awake records this value and PoolAwake restores it, because the Invoke in PoolAwake can leave
  /// enabled set to true.
  /// </summary>
  private bool m_EnabledAtAwake = true;
  private PlayerNode m_PlayerNode = null;
  /// <summary>
  /// Stays null until OnSpawned sets it. OnDestroySpawnedObjects uses it to match the spawner tag,
  /// and OnDisableAction passes it with OnSpawnableDestroyed.
  /// </summary>
  private GameObject m_SpawningGameObject = null;
  /// <summary>
  /// Circle prefab from the GetCircleUI broadcast. The instance made from it is held in
  /// m_TeamCircleObject and removed by RemoveManagedObjects.
  /// </summary>
  private GameObject m_GameTeamCircle = null;
  private GameObject m_VisibilityTrigger = null;
  private GameObject m_VisibilityTriggerInstance = null;
  private GameObject m_TeamCircleObject = null;
  /// <summary>
  /// The local player's team, compared with m_Team to choose the circle's colour and texture.
  /// </summary>
  private int m_PlayersTeam = -1;
  /// <summary>
  /// Stays -1 until a SetTeamKilledBy message arrives; OnDisableAction sends it with
  /// OnSpawnableDestroyed.
  /// </summary>
  private int m_TeamKilledBy = -1;
  private GameObject m_KillingGameObject = null;
  private PlayerNode m_KillingPlayerNode = null;
  private List<AggroList.DamagerInfo> m_KillingAssists = null;
  /// <summary>
  /// Allocated only when m_IsAdvanced, the same flag that registers the status-effect handlers, so
  /// those handlers don't run while it is null. The sets hold arrays compared by reference, so the
  /// same array instance is stored once and must be passed again to remove it.
  /// </summary>
  private Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>> m_StatusEffectsToApply = null;
  private float m_HealIncreaseAddition = 0.0f;
  /// <summary>
  /// One slot per loadout, indexes 0 to 5; the by-loadout handlers warn and do nothing for an index
  /// of 6 or more.
  /// </summary>
  private float[] m_HealIncreaseAdditionByLoadout = new float[6];
  private float m_DamageIncreaseAddition = 0.0f;
  private float[] m_DamageIncreaseAdditionByLoadout = new float[6];
  /// <summary>
  /// One entry per EnergyPool.Type value, indexed by casting the type to int.
  /// </summary>
  private float[] m_EnergyStealAddition = new float[System.Enum.GetValues(typeof(EnergyPool.Type)).Length];
  private bool m_HasEnergyPool = false;
  /// <summary>
  /// Records whether the tutorial-only listener was added, so OnDisable removes it even if the
  /// tutorial has ended since.
  /// </summary>
  private bool m_Registered_DestroySpawnedObjects = false;
  /// <summary>
  /// Dispel counts gathered during the current frame; null when no batch is pending.
  /// </summary>
  private Dictionary<GameObject, int> m_DispelResults = null;
  /// <summary>
  /// The invulnerability value last sent by RPC, so the server sends only on a change. It starts
  /// false, so the first "invulnerable" is always sent.
  /// </summary>
  private bool m_LastSentImmuneStatus = false;

  public override void Awake()
  {
    //cache whether he was enabled at awake or not, because Invoke switches enabled to true.
    m_EnabledAtAwake = this.enabled;

    if (m_IsAdvanced)
    {
      m_StatusEffectsToApply = new Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>>();
    }

    m_HasEnergyPool = (null != GetComponent<EnergyPool>());

    // The death effect's attach flag is cleared, with an error logged, on the referenced
    // BasicEffect itself.
    if ((null != m_DeathEffect) && (m_DeathEffect.m_Attach))
    {
      Debug.LogError(name + " Death Effect (" + m_DeathEffect.name + ") trying to attach - uncheck the attach box!");
      m_DeathEffect.m_Attach = false;
    }
  }

  /// <summary>
  /// Clears per-life state when a pooled object is reused, while inspector-set fields such as
  /// m_Team keep their values.
  /// </summary>
  private void PoolAwake()
  {
    m_spawnedBasePiece = null;
    m_PlayerNode = null;
    m_SpawningGameObject = null;
    m_GameTeamCircle = null;
    m_VisibilityTrigger = null;
    m_VisibilityTriggerInstance = null;
    m_TeamCircleObject = null;
    m_PlayersTeam = -1;
    m_TeamKilledBy = -1;
    m_KillingGameObject = null;
    m_KillingPlayerNode = null;
    m_KillingAssists = null;

    if (m_IsAdvanced)
    {
      // A new dictionary drops status effects left over from the object's previous life.
      m_StatusEffectsToApply = new Dictionary<StatusEffectApplyStatus.WhenToApply, HashSet<StatusEffect[]>>();
    }
    else
    {
      m_StatusEffectsToApply = null;
    }
    m_HealIncreaseAddition = 0.0f;
    m_DamageIncreaseAddition = 0.0f;
    // A fresh array rather than zeroing in place, so an array given through SetEnergySteal is not
    // cleared.
    m_EnergyStealAddition = new float[System.Enum.GetValues(typeof(EnergyPool.Type)).Length];
    for (int i = 0; i < m_HealIncreaseAdditionByLoadout.Length; i++)
    {
      m_HealIncreaseAdditionByLoadout[i] = 0;
    }
    for (int i = 0; i < m_DamageIncreaseAdditionByLoadout.Length; i++)
    {
      m_DamageIncreaseAdditionByLoadout[i] = 0;
    }

    //reset the enabled flag that the script had when it first initialized, because invoke sets is to true
    if (this.enabled != m_EnabledAtAwake)
    {
      this.enabled = m_EnabledAtAwake;
    }

    //we want to run our start functionality, but only for objects that are enabled. Other objects will have start run when they are enabled (and start runs)
    if (this.enabled)
    {
      //run start on the next update frame, so that the properties that make it up are properly set
      Invoke("Start", 0);
    }
  }

	/// <summary>
	/// Every listener is bound to this GameObject, so Messenger broadcasts to other objects don't
	/// reach these handlers.
	/// </summary>
	public override void OnEnable()
  {
    base.OnEnable();    

    Messenger<int>.AddListener(gameObject, "GetTeam", OnGetTeam);
    Messenger<int>.AddListener(gameObject, "SetTeam", OnSetTeam);
    Messenger<bool>.AddListener(gameObject, "GetIsCloaked", OnGetIsCloaked);

    // The killer, killed-by-team and ListenForPlayer handlers are added only when an EnergyPool
    // was found at Awake.
    if (m_HasEnergyPool)
    {
      Messenger<int>.AddListener(gameObject, "SetTeamKilledBy", OnSetTeamKilledBy);
      Messenger<int>.AddListener(gameObject, "GetTeamKilledBy", OnGetTeamKilledBy);
      Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo> >.AddListener(gameObject, "SetKiller", OnSetKiller);
      Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo> >.AddListener(gameObject, "GetKiller", OnGetKiller);
      Messenger<NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    if (m_HasTeamCircle)
    {
      Messenger<int>.AddListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
    }

    if (m_IsAdvanced)
    {
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "GetStatusEffectsToApply", OnGetStatusEffectsToApply);
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "AddStatusEffectsToApply", OnAddStatusEffectsToApply);
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.AddListener(gameObject, "RemoveStatusEffectsToApply", OnRemoveStatusEffectsToApply);
      Messenger<float>.AddListener(gameObject, "AddDamageHealIncrease", OnAddDamageHealIncrease);
      Messenger<float>.AddListener(gameObject, "AddHealIncrease", OnAddHealIncrease);
      Messenger<float>.AddListener(gameObject, "GetHealIncrease", OnGetHealIncrease);
      Messenger<float, int>.AddListener(gameObject, "AddHealIncreaseByLoadoutIndex", OnAddHealIncreaseByLoadoutIndex);
      Messenger<float, int>.AddListener(gameObject, "GetHealIncreaseByLoadoutIndex", OnGetHealIncreaseByLoadoutIndex);
      Messenger<float>.AddListener(gameObject, "AddDamageIncrease", OnAddDamageIncrease);
      Messenger<float>.AddListener(gameObject, "GetDamageIncrease", OnGetDamageIncrease);
      Messenger<float, int>.AddListener(gameObject, "AddDamageIncreaseByLoadoutIndex", OnAddDamageIncreaseByLoadoutIndex);
      Messenger<float, int>.AddListener(gameObject, "GetDamageIncreaseByLoadoutIndex", OnGetDamageIncreaseByLoadoutIndex);
      Messenger<EnergyPool.Type, float>.AddListener(gameObject, "AddEnergySteal", OnAddEnergySteal);
      Messenger<float[]>.AddListener(gameObject, "GetEnergySteal", OnGetEnergySteal);
      Messenger<GameObject, int>.AddListener(gameObject, "DispelActivityUpdate", OnDispelActivityUpdate);
    }

    if (m_CanBePlayer)
    {
      Messenger<PlayerNode>.AddListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
      Messenger<PlayerNode>.AddListener(gameObject, "GetPlayerNode", OnGetPlayerNode);
      Messenger<int>.AddListener(gameObject, "NumKillsAltered", OnNumKillsAltered);
      Messenger<int>.AddListener(gameObject, "NumDeathsAltered", OnNumDeathsAltered);
    }

    // The tutorial is checked only at enable time; m_Registered_DestroySpawnedObjects remembers
    // the result for OnDisable.
    if (TutorialManager.IsTutorialActive())
    {
      Messenger<string>.AddListener(gameObject, "DestroySpawnedObjects", OnDestroySpawnedObjects);
      m_Registered_DestroySpawnedObjects = true;
    }

    if (m_UsesVisibility)
    {
      Messenger<Dictionary<Collider, int>>.AddListener(gameObject, "GetNearEnemies", OnGetNearEnemies);
    }
	}

	/// <summary>
	/// Removes the same groups OnEnable added, using the same flags.
	/// </summary>
	public override void OnDisable()
  {
    base.OnDisable();

    Messenger<int>.RemoveListener(gameObject, "GetTeam", OnGetTeam);
    Messenger<int>.RemoveListener(gameObject, "SetTeam", OnSetTeam);
    Messenger<bool>.RemoveListener(gameObject, "GetIsCloaked", OnGetIsCloaked);

    if (m_HasEnergyPool)
    {
      Messenger<int>.RemoveListener(gameObject, "SetTeamKilledBy", OnSetTeamKilledBy);
      Messenger<int>.RemoveListener(gameObject, "GetTeamKilledBy", OnGetTeamKilledBy);
      Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo> >.RemoveListener(gameObject, "SetKiller", OnSetKiller);
      Messenger<GameObject, PlayerNode, List<AggroList.DamagerInfo> >.RemoveListener(gameObject, "GetKiller", OnGetKiller);
      Messenger<NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    }

    if (m_HasTeamCircle)
    {
      Messenger<int>.RemoveListener(gameObject, "SetLocalTeam", OnSetLocalTeam);
    }

    if (m_IsAdvanced)
    {
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "GetStatusEffectsToApply", OnGetStatusEffectsToApply);
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "AddStatusEffectsToApply", OnAddStatusEffectsToApply);
      Messenger<StatusEffect[], StatusEffectApplyStatus.WhenToApply>.RemoveListener(gameObject, "RemoveStatusEffectsToApply", OnRemoveStatusEffectsToApply);
      Messenger<float>.RemoveListener(gameObject, "AddDamageHealIncrease", OnAddDamageHealIncrease);
      Messenger<float>.RemoveListener(gameObject, "AddHealIncrease", OnAddHealIncrease);
      Messenger<float>.RemoveListener(gameObject, "GetHealIncrease", OnGetHealIncrease);
      Messenger<float, int>.RemoveListener(gameObject, "AddHealIncreaseByLoadoutIndex", OnAddHealIncreaseByLoadoutIndex);
      Messenger<float, int>.RemoveListener(gameObject, "GetHealIncreaseByLoadoutIndex", OnGetHealIncreaseByLoadoutIndex);
      Messenger<float>.RemoveListener(gameObject, "AddDamageIncrease", OnAddDamageIncrease);
      Messenger<float>.RemoveListener(gameObject, "GetDamageIncrease", OnGetDamageIncrease);
      Messenger<float, int>.RemoveListener(gameObject, "AddDamageIncreaseByLoadoutIndex", OnAddDamageIncreaseByLoadoutIndex);
      Messenger<float, int>.RemoveListener(gameObject, "GetDamageIncreaseByLoadoutIndex", OnGetDamageIncreaseByLoadoutIndex);
      Messenger<EnergyPool.Type, float>.RemoveListener(gameObject, "AddEnergySteal", OnAddEnergySteal);
      Messenger<float[]>.RemoveListener(gameObject, "GetEnergySteal", OnGetEnergySteal);
      Messenger<GameObject, int>.RemoveListener(gameObject, "DispelActivityUpdate", OnDispelActivityUpdate);
    }

    if (m_CanBePlayer)
    {
      Messenger<PlayerNode>.RemoveListener(gameObject, "SetPlayerNode", OnSetPlayerNode);
      Messenger<PlayerNode>.RemoveListener(gameObject, "GetPlayerNode", OnGetPlayerNode);
      Messenger<int>.RemoveListener(gameObject, "NumKillsAltered", OnNumKillsAltered);
      Messenger<int>.RemoveListener(gameObject, "NumDeathsAltered", OnNumDeathsAltered);
    }

    if (m_Registered_DestroySpawnedObjects)
    {
      Messenger<string>.RemoveListener(gameObject, "DestroySpawnedObjects", OnDestroySpawnedObjects);
      m_Registered_DestroySpawnedObjects = false;
    }

    if (m_UsesVisibility)
    {
      Messenger<Dictionary<Collider, int> >.RemoveListener(gameObject, "GetNearEnemies", OnGetNearEnemies);
    }

    if (null != m_spawnedBasePiece)
    {
      GameObject.Destroy(m_spawnedBasePiece);
    }
    // With no arguments, cancels every pending Invoke on this component: CheckImmune,
    // UpdateBasePiecePosition, and a Start still queued by PoolAwake.
    CancelInvoke();
  }

  /// <summary>
  /// The team circle and visibility trigger are separate instances, so they are removed both when
  /// the pool recycles the object and when it is really destroyed.
  /// </summary>
  public void OnPoolDestroy()
  {
    RemoveManagedObjects();
  }

  public void OnDestroy()
  {
    RemoveManagedObjects();
  }

  /// <summary>
  /// Sets each reference to null after destroying it, so a second call does nothing and
  /// AddVisibilityTrigger can create a new instance.
  /// </summary>
  public void RemoveManagedObjects()
  {
    if(null != m_VisibilityTriggerInstance)
    {
      GameObject.Destroy(m_VisibilityTriggerInstance);
      m_VisibilityTriggerInstance = null;
    }

    if (null != m_TeamCircleObject)
    {
      GameObject.Destroy(m_TeamCircleObject);
      m_TeamCircleObject = null;
    }
  }
  
  /// <summary>
  /// Handlers take ref parameters; a getter writes its result into the caller's variable.
  /// </summary>
  public void OnGetTeam(ref int Team)
  {
    Team = m_Team;
  }
  
  public void OnSetTeam(ref int Team)
  {
    m_Team = Team;
  }  
  
  /// <summary>
  /// Runs once Unity enables the object, or is invoked one frame after PoolAwake for a reused
  /// object that is enabled.
  /// </summary>
  public void Start()
  {
    if (null != m_SpawnEffect)
    {
      // isMe is true only when a player node has been set and it belongs to the local player.
      bool isMe = (m_PlayerNode != null) && (m_PlayerNode.m_IsMe);
      BasicEffect.PlayEffect(gameObject, m_SpawnEffect, null, false, m_Team, isMe);
    }

    ProcessImmunityObjects();

    if( m_UsesVisibility || m_HasTeamCircle)
    {
      // The local team must be known before AddTeamCircle, because UpdateTeamCircleObjectColor
      // compares it with m_Team.
      Messenger<int>.BroadcastToAllListeners(MsgKeys.GetLocalTeam, ref m_PlayersTeam);
      Messenger<GameObject>.BroadcastToAllListeners("GetCircleUI", ref m_GameTeamCircle);

      if(m_VisibilityTriggerOverride == null)
        Messenger<GameObject>.BroadcastToAllListeners("GetVisibilityTrigger", ref m_VisibilityTrigger);
      else
        m_VisibilityTrigger = m_VisibilityTriggerOverride;

      // A client with a team gets the team circle, which also adds the visibility trigger. A
      // server, or an object with no team, gets only the visibility trigger.
      if (m_Team != -1 && !Network.isServerOrCellServer)
      {
        AddTeamCircle();

        ChangeTeamTexture changeTexObject = gameObject.GetComponent<ChangeTeamTexture>();
        if (null != changeTexObject)
        {
          Messenger<int>.Broadcast(gameObject, "ChangeTeamTexture", ref m_Team);
        }
      }
      else
      {
        AddVisibilityTrigger();
      }
    }

    if (!Network.isServerOrCellServer && null != m_BasePieceToSpawn)
    {
      m_spawnedBasePiece = (GameObject)Instantiate(m_BasePieceToSpawn, this.gameObject.transform.position, Quaternion.identity);
      // Checks first after one second, then every second, until UpdateBasePiecePosition finds the
      // object has moved.
      InvokeRepeating("UpdateBasePiecePosition", 1, 1);
    }

    // When no spawner has called OnSpawned, a connected client announces the object itself, with a
    // null spawner.
    if( Network.isClient && Network.status == NetworkStatus.Connected && null == m_SpawningGameObject)
    {
      OnSpawned(null);
    }
  }

  /// <summary>
  /// Makes health invulnerable if any immunity object exists. An empty list, or one where every
  /// entry is null, leaves invulnerability unchanged and starts no polling.
  /// </summary>
  private void ProcessImmunityObjects()
  {
    // reset so that we don't register multiple times
    CancelInvoke("CheckImmune");

    if (m_ImmunityObjects.Length == 0)
    {
      return;
    }

    bool allNull = true;
    foreach (Transform t in m_ImmunityObjects)
    {
      if (null != t)
      {
        allNull = false;
        break;
      }
    }

    if (allNull)
    {
      return;
    }

    // set unit to invuln now
    bool invuln = true;
    EnergyPool.Type type = EnergyPool.Type.HEALTH;
    Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref type, ref invuln, true);

    // The server, and a game not running as a connected client, poll CheckImmune every second. A
    // connected client waits for RPCUpdateInvuln instead.
    if (Network.isServerOrCellServer || !Network.isClient || Network.status != NetworkStatus.Connected)
    {
      InvokeRepeating("CheckImmune", 1, 1);
    }

    // Example: on the first call on a server, m_LastSentImmuneStatus is false and invuln is true,
    // so the RPC is sent and true is stored.
    if (Network.isServerOrCellServer && m_LastSentImmuneStatus != invuln)
    {
      m_LastSentImmuneStatus = invuln;
      NetworkManager.RPC(networkView, "RPCUpdateInvuln", RPCMode.Others, invuln);
    }
  }

  /// <summary>
  /// Polling continues while the positions match. Once the object has moved, the base piece jumps
  /// to it once and polling stops; for example, an object moved from (0,0,0) to (5,0,0) has its
  /// base piece moved at the next one-second check.
  /// </summary>
  void UpdateBasePiecePosition()
  {
    if ((null != m_BasePieceToSpawn ) && (this.transform.position != m_spawnedBasePiece.transform.position))
    {
      m_spawnedBasePiece.transform.position = this.transform.position;
      CancelInvoke("UpdateBasePiecePosition");
    }
  }

  /// <summary>
  /// Creates at most one trigger per life, and only when visibility is used and a trigger prefab
  /// was found.
  /// </summary>
  void AddVisibilityTrigger()
  {
    if (!m_UsesVisibility)
      return;

    if (null == m_VisibilityTrigger)
      return;

    // don't add twice
    if (null != m_VisibilityTriggerInstance)
      return;

    m_VisibilityTriggerInstance = (GameObject)Instantiate(m_VisibilityTrigger, this.gameObject.transform.position, Quaternion.identity);

    if (null != m_VisibilityTriggerInstance)
    {
      // Parenting makes the trigger move with the object, so its FollowShip component is removed.
      m_VisibilityTriggerInstance.transform.parent = this.gameObject.transform;

      //delete follow ship, it's newer than the code we copied from
      var followShipVisTrig = m_VisibilityTriggerInstance.GetComponent<FollowShip>();
      if (null != followShipVisTrig)
      {
        GameObject.Destroy(followShipVisTrig);
      }

      //update visibility object with team, don't parent because he disables himself
      TestTeamVisibility visScript = m_VisibilityTriggerInstance.GetComponent<TestTeamVisibility>();
      if (null != visScript)
      {
        visScript.m_Team = m_Team;
        visScript.FollowObject = this.gameObject;
        visScript.m_AlwaysVisible = m_AlwaysVisible;
      }
    }
  }
  
  /// <summary>
  /// Instantiates the circle only with m_HasTeamCircle and a circle prefab, then adds the
  /// visibility trigger either way.
  /// </summary>
  public void AddTeamCircle()
  {
    if (m_HasTeamCircle && null != m_GameTeamCircle)
    {
      m_TeamCircleObject = (GameObject)Instantiate(m_GameTeamCircle, this.gameObject.transform.position, Quaternion.identity);

      if (null != m_TeamCircleObject)
      {
        var followShip = m_TeamCircleObject.GetComponent<FollowShip>();
        if (null != followShip)
        {
          //follow game object
          followShip.ForceFollow(this.gameObject);
          //circle visibility handled by visibility script now, not by non-existant parent ownership of visibility range
        }
        // Colours the circle at once from the local team already fetched in Start.
        UpdateTeamCircleObjectColor();
      }
    }

    AddVisibilityTrigger();
  }
  
  /// <summary>
  /// Uses the tint for "same team" when m_Team equals m_PlayersTeam, otherwise the other one. The
  /// same test picks m_Team1Texture for allies and m_Team0Texture for others.
  /// </summary>
  private void UpdateTeamCircleObjectColor()
  {
    if (null == m_TeamCircleObject)
      return;

    //IS PLUGIN NOT FRAMEWORK, communicates direct to associated game only
    MeshRenderer circleRenderer = m_TeamCircleObject.GetComponentInChildren<MeshRenderer>();
    if (null != circleRenderer)
    {
      circleRenderer.GetComponent<Renderer>().material.SetColor("_TintColor", PlayerNode.GetRelativeTeamColor(m_Team == m_PlayersTeam));
    }

    ChangeTeamTexture changeTexObject = m_TeamCircleObject.GetComponent<ChangeTeamTexture>();
    if (changeTexObject != null)
    {
      if (m_Team == m_PlayersTeam)
      {
        circleRenderer.GetComponent<Renderer>().material.SetTexture("_MainTex", changeTexObject.m_Team1Texture);
      }
      else
      {
        circleRenderer.GetComponent<Renderer>().material.SetTexture("_MainTex", changeTexObject.m_Team0Texture);
      }
    }
  }

  private void OnSetTeamKilledBy(ref int Team)
  {
    m_TeamKilledBy = Team;
  }

  private void OnGetTeamKilledBy(ref int Team)
  {
    Team = m_TeamKilledBy;
  }

	/// <summary>
	/// Stores the killer, its player node and the assist list as given, with no copies made.
	/// </summary>
	private void OnSetKiller(ref GameObject KillingGameObject, ref PlayerNode KillingPlayerNode, ref List<AggroList.DamagerInfo> KillingAssists)
  {
    m_KillingGameObject = KillingGameObject;
	m_KillingPlayerNode = KillingPlayerNode;
	m_KillingAssists = KillingAssists;
  }
	
	private void OnGetKiller(ref GameObject KillingGameObject, ref PlayerNode KillingPlayerNode,  ref List<AggroList.DamagerInfo> KillingAssists)
  {
    KillingGameObject = m_KillingGameObject;
	KillingPlayerNode = m_KillingPlayerNode;
	KillingAssists = m_KillingAssists;
  }

  /// <summary>
  /// When a player starts listening on the server, sends that player alone the current
  /// invulnerability, and only when it is true. isInvuln starts true and stays true unless a
  /// GetInvulnerable listener writes false.
  /// </summary>
  private void OnListenForPlayer(ref NetworkPlayerWrapper Player, ref bool Enabled)
  {
    if (Enabled && Network.isServerOrCellServer && null != networkView && NetworkViewID.unassigned != networkView.viewID)
    {
      bool isInvuln = true;
      EnergyPool.Type type = EnergyPool.Type.HEALTH;
      Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.GetInvulnerable, ref type, ref isInvuln, true);
      if(isInvuln)
        NetworkManager.RPC(networkView, "RPCUpdateInvuln", Player.np, isInvuln);
    }
  }

  /// <summary>
  /// Recolours a circle that already exists as soon as the local team changes.
  /// </summary>
  private void OnSetLocalTeam(ref int LocalTeam)
  {
    m_PlayersTeam = LocalTeam;
    //IS PLUGIN NOT FRAMEWORK, communicates direct to associated game only
    UpdateTeamCircleObjectColor();
  }

  /// <summary>
  /// Counts the missing immunity objects and lifts invulnerability only when the count reaches the
  /// array length. Example with three objects: under WHILE_ONE, two missing gives 2, not 3, so
  /// nothing changes; under WHILE_ALL, one missing sets the count to 3 and the code goes on. An
  /// empty array counts as all gone.
  /// </summary>
  public void CheckImmune()
  {
    int objectLootImmunityCount = 0;

    bool invuln = true;
    foreach (Transform t in m_ImmunityObjects)
    {
      invuln = true;
      // if any object immunity is missing
      if (null == t)
      {
        objectLootImmunityCount++;
        if (m_ImmunitySelection == Spawnable.EImmunity.WHILE_ALL)
        {
          invuln = false;
          objectLootImmunityCount = m_ImmunityObjects.Length;
          break;
        }
      }
    }

    if(objectLootImmunityCount != m_ImmunityObjects.Length)
    {
      return;
    }

    // Outside a server, polling stops once invulnerability is lifted. On a server it keeps
    // running, but the RPC below goes out only on a change.
    if ((!Network.isClient || Network.status != NetworkStatus.Connected) && !Network.isServerOrCellServer)
    {
      // don't need any more updates
      CancelInvoke("CheckImmune");
    }

    // This false value is what the comparison with m_LastSentImmuneStatus uses.
    invuln = false;

    bool setInvulnerableFlag = false;
    EnergyPool.Type type = EnergyPool.Type.HEALTH;
    Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref type, ref setInvulnerableFlag, true);
    
    if (DestroySelfWhenImmunityGone)
    {
      // On a server with an assigned view ID, the object is destroyed over the network; otherwise
      // it goes back through the pool manager. This path sends no invulnerability RPC.
      if (Network.isServerOrCellServer && null != networkView && NetworkViewID.unassigned != networkView.viewID)
      {
        Network.Destroy(gameObject);                
      }
      else
      {
        GameObjectPoolManager.Destroy(gameObject, true);
      }
    }
    else if (Network.isServerOrCellServer && m_LastSentImmuneStatus != invuln)
    {
      // update immunity status
      m_LastSentImmuneStatus = invuln;
      NetworkManager.RPC(networkView, "RPCUpdateInvuln", RPCMode.Others, invuln);
    }
  }

  /// <summary>
  /// Only a connected client applies the server's value to its own health pool.
  /// </summary>
  [UnityEngine.RPC]
  protected void RPCUpdateInvuln(bool isInvuln)
  {
    if (Network.isClient && Network.status == NetworkStatus.Connected)
    {
      bool setInvulnerableFlag = isInvuln;
      EnergyPool.Type type = EnergyPool.Type.HEALTH;
      Messenger<EnergyPool.Type, bool>.Broadcast(gameObject, MsgKeys.SetInvulnerable, ref type, ref setInvulnerableFlag, true);
    }
  }

  /// <summary>
  /// The broadcast goes to all listeners, not only this object's, and passes the spawner, which may
  /// be null.
  /// </summary>
  public void OnSpawned(GameObject SpawningGameObject)
  {
    m_SpawningGameObject = SpawningGameObject;

    GameObject thisGameObject = gameObject;
    Messenger<GameObject,GameObject>.BroadcastToAllListeners("OnSpawnableCreated", ref thisGameObject, ref m_SpawningGameObject);
  }

  /// <summary>
  /// Joins every array registered for When into one new array. Example: [A, B] and [C] give three
  /// effects, in the set's enumeration order. With no entry for When, it returns an empty array
  /// rather than null.
  /// </summary>
  public void OnGetStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
  {
    HashSet<StatusEffect[]> statusEffectsToApply = null;
    if (m_StatusEffectsToApply.TryGetValue(When, out statusEffectsToApply))
    {
      // create single list of status effects to send back
      List<StatusEffect> currentStatusEffects = new List<StatusEffect>();
      foreach(StatusEffect[] listOfEffects in statusEffectsToApply)
      {
        foreach(StatusEffect effect in listOfEffects)
        {
          currentStatusEffects.Add(effect);
        }
      }
      EffectsToApply = currentStatusEffects.ToArray();
    }
    else
    {
      EffectsToApply = new StatusEffect[0];
    }
  }

  /// <summary>
  /// The set for When is created the first time it is needed; adding the same array instance twice
  /// keeps one copy.
  /// </summary>
  public void OnAddStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
  {
    HashSet<StatusEffect[]> statusEffectsToApply = null;
    if(!m_StatusEffectsToApply.TryGetValue(When, out statusEffectsToApply))
    {
      statusEffectsToApply = new HashSet<StatusEffect[]>();
      m_StatusEffectsToApply.Add(When, statusEffectsToApply);
    }
    statusEffectsToApply.Add(EffectsToApply);
  }

  /// <summary>
  /// Needs the same array instance that was added. An emptied set stays in the dictionary and
  /// yields an empty result.
  /// </summary>
  public void OnRemoveStatusEffectsToApply(ref StatusEffect[] EffectsToApply, ref StatusEffectApplyStatus.WhenToApply When)
  {
    HashSet<StatusEffect[]> statusEffectsToApply = null;
    if(m_StatusEffectsToApply.TryGetValue(When, out statusEffectsToApply))
    {
      statusEffectsToApply.Remove(EffectsToApply);
    }
  }

  /// <summary>
  /// Adds the same amount to both flat bonuses; for example, 0.1 raises both by 0.1.
  /// </summary>
  private void OnAddDamageHealIncrease(ref float increase)
  {
    OnAddHealIncrease(ref increase);
    OnAddDamageIncrease(ref increase);
  }

  /// <summary>
  /// Adds to the stored flat heal bonus; SetHealIncrease replaces it instead.
  /// </summary>
  private void OnAddHealIncrease(ref float increase)
  {
    m_HealIncreaseAddition = m_HealIncreaseAddition + increase;
  }

  /// <summary>
  /// Returns the stored flat bonus plus, for each effect that applies to healing dealt and is not
  /// tied to a loadout, its delta times its dynamic modifier. Example: stored 0.2 plus an effect
  /// with delta 0.1 and modifier 2 gives 0.4. If no list comes back, the stored value alone is
  /// returned.
  /// </summary>
  private void OnGetHealIncrease(ref float increase)
  {
    increase = m_HealIncreaseAddition;
    List<StatusEffectEnergyDeltaAdjust> effects = null;
    //HACK: this message isn't really meant for consumption outside status effects but needs to be public, 'GetModified' offers some protection from mistake
    Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref effects, true);
    if (null == effects) return;
    for (int i = 0; i < effects.Count; ++i)
    {
      StatusEffectEnergyDeltaAdjust anEffect = effects[i];
      if (null != anEffect && anEffect.m_AppliesToHealingDealt && !anEffect.m_UseLoadoutIndexStatusEffect)
      {
        increase = increase + (anEffect.m_DeltaAdjust * anEffect.GetDynamicModifier(gameObject));
      }
    }
  }

  public void SetHealIncrease(float increase)
  {
    m_HealIncreaseAddition = increase;
  }

  /// <summary>
  /// For an index of 6 or more, it logs a warning and leaves the caller's value unchanged. Only
  /// effects tied to loadouts whose flag array is true at this index are added.
  /// </summary>
  private void OnGetHealIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
  {
    if (LoadoutIndex >= m_HealIncreaseAdditionByLoadout.Length)
    {
      Debug.LogWarning("Trying To Get Heal Increase Beyond Supported Loadout Count: " + LoadoutIndex.ToString());
      return;
    }

    increase = m_HealIncreaseAdditionByLoadout[LoadoutIndex];
    List<StatusEffectEnergyDeltaAdjust> effects = null;
    //HACK: this message isn't really meant for consumption outside status effects but needs to be public, 'GetModified' offers some protection from mistake
    Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref effects, true);
    if (null == effects) return;
    for (int i = 0; i < effects.Count; ++i)
    {
      StatusEffectEnergyDeltaAdjust anEffect = effects[i];
      if (null != anEffect && anEffect.m_AppliesToHealingDealt && anEffect.m_UseLoadoutIndexStatusEffect && (LoadoutIndex < anEffect.m_LoadoutsToApplyEffect.Length) && anEffect.m_LoadoutsToApplyEffect[LoadoutIndex] )
      {
        increase = increase + (anEffect.m_DeltaAdjust * anEffect.GetDynamicModifier(gameObject));
      }
    }
  }

  /// <summary>
  /// Stores the value, replacing the slot's previous one, unlike the flat add handlers, which
  /// accumulate.
  /// </summary>
  private void OnAddHealIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
  {
    if (LoadoutIndex >= m_HealIncreaseAdditionByLoadout.Length)
    {
      Debug.LogWarning("Trying To Add Heal Increase Beyond Supported Loadout Count: " + LoadoutIndex.ToString());
      return;
    }
    m_HealIncreaseAdditionByLoadout[LoadoutIndex] = increase;
  }

  /// <summary>
  /// Copies a non-empty array; an empty one keeps the current list. ProcessImmunityObjects then
  /// cancels and restarts polling.
  /// </summary>
  public void SetImmunityObjects(Transform[] objects)
  {
    if (objects.Length > 0)
    {
      m_ImmunityObjects = new Transform[objects.Length];
      for (int i = 0; i < objects.Length; ++i)
      {
        m_ImmunityObjects[i] = objects[i];
      }
    }

    ProcessImmunityObjects();
  }

  /// <summary>
  /// Adds to the stored flat damage bonus; SetDamageIncrease replaces it instead.
  /// </summary>
  private void OnAddDamageIncrease(ref float increase)
  {
    m_DamageIncreaseAddition = m_DamageIncreaseAddition + increase;
  }

  /// <summary>
  /// Same sum as the heal getter, but counts effects that apply to damage dealt.
  /// </summary>
  private void OnGetDamageIncrease(ref float increase)
  {
    increase = m_DamageIncreaseAddition;
    List<StatusEffectEnergyDeltaAdjust> effects = null;
    //HACK: this message isn't really meant for consumption outside status effects but needs to be public, 'GetModified' offers some protection from mistake
    Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref effects, true);
    if (null == effects) return;
    for (int i = 0; i < effects.Count; ++i)
    {
      StatusEffectEnergyDeltaAdjust anEffect = effects[i];
      if (null != anEffect && anEffect.m_AppliesToDamageDealt && !anEffect.m_UseLoadoutIndexStatusEffect)
        {
          increase = increase + anEffect.m_DeltaAdjust * anEffect.GetDynamicModifier(gameObject);
      }
    }
  }

  /// <summary>
  /// For an index of 6 or more, it warns and returns unchanged; otherwise it adds only loadout-tied
  /// damage effects flagged for this index.
  /// </summary>
  private void OnGetDamageIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
  {
    if (LoadoutIndex >= m_DamageIncreaseAdditionByLoadout.Length)
    {
      Debug.LogWarning("Trying To Get Damage Increase Beyond Supported Loadout Count: " + LoadoutIndex.ToString());
      return;
    }

    increase = m_DamageIncreaseAdditionByLoadout[LoadoutIndex];
    List<StatusEffectEnergyDeltaAdjust> effects = null;
    //HACK: this message isn't really meant for consumption outside status effects but needs to be public, 'GetModified' offers some protection from mistake
    Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref effects, true);
    if (null == effects) return;
    for (int i = 0; i < effects.Count; ++i)
    {
      StatusEffectEnergyDeltaAdjust anEffect = effects[i];
      if (null != anEffect && anEffect.m_AppliesToDamageDealt && anEffect.m_UseLoadoutIndexStatusEffect && (LoadoutIndex < anEffect.m_LoadoutsToApplyEffect.Length) && anEffect.m_LoadoutsToApplyEffect[LoadoutIndex])
      {
        increase = increase + anEffect.m_DeltaAdjust * anEffect.GetDynamicModifier(gameObject);
      }
    }
  }

  /// <summary>
  /// Replaces the slot's value; it does not add to it.
  /// </summary>
  private void OnAddDamageIncreaseByLoadoutIndex(ref float increase, ref int LoadoutIndex)
  {
    if (LoadoutIndex >= m_DamageIncreaseAdditionByLoadout.Length)
    {
      Debug.LogWarning("Trying To Add Damage Increase Beyond Supported Loadout Count: " + LoadoutIndex.ToString());
      return;
    }
    m_DamageIncreaseAdditionByLoadout[LoadoutIndex] = increase;
  }

  public void SetDamageIncrease(float increase)
  {
    m_DamageIncreaseAddition = increase;
  }

  /// <summary>
  /// Adds to the entry for the given type.
  /// </summary>
  private void OnAddEnergySteal(ref EnergyPool.Type type, ref float increase)
  {
    m_EnergyStealAddition[(int)type] = m_EnergyStealAddition[(int)type] + increase;
  }

  /// <summary>
  /// Works on a clone, so the effect bonuses added here are not written back into the stored array.
  /// Example: stored HEALTH 0.1 plus an effect with life-steal 0.05 and modifier 2 returns 0.2 for
  /// HEALTH, while 0.1 stays stored. Effects whose type index is past the array's end are skipped.
  /// </summary>
  private void OnGetEnergySteal(ref float[] increase)
  {
    increase = (float[])m_EnergyStealAddition.Clone();
    List<StatusEffectEnergyDeltaAdjust> effects = null;
    //HACK: this message isn't really meant for consumption outside status effects but needs to be public, 'GetModified' offers some protection from mistake
    Messenger<List<StatusEffectEnergyDeltaAdjust>>.Broadcast(gameObject, "GetModifiedEnergyDeltaAdjustEffects", ref effects, true);
    if (null == effects) return;
    for (int i = 0; i < effects.Count; ++i)
    {
      StatusEffectEnergyDeltaAdjust anEffect = effects[i];
      if (null != anEffect && (anEffect.m_LifeStealPercent != 0) && (increase.Length > (int)anEffect.m_LifeStealEnergyType))
      {
        increase[(int)anEffect.m_LifeStealEnergyType] = increase[(int)anEffect.m_LifeStealEnergyType] + anEffect.m_LifeStealPercent * anEffect.GetDynamicModifier(gameObject);
      }
    }
  }

  /// <summary>
  /// Keeps the caller's array itself, so later AddEnergySteal calls write into it. Its length
  /// should cover every EnergyPool.Type used.
  /// </summary>
  public void SetEnergySteal(float[] increase)
  {
    m_EnergyStealAddition = increase;
  }

  private void OnDispelActivityUpdate(ref GameObject objDispelled, ref int dispelCount)
  {
    // It's possible we may receive dispel counts for more than one
    // object in the same frame, and more than once for each object.
    // So first, record the dispel counts we've received.
    bool firstDispelResultThisFrame = (null == m_DispelResults);
    // Example: counts 1 and 2 for the same object within one frame end up as a single entry of 3.
    if (null == m_DispelResults)
    {
      m_DispelResults = new Dictionary<GameObject, int>();
    }
    if (m_DispelResults.ContainsKey(objDispelled))
    {
      m_DispelResults[objDispelled] = m_DispelResults[objDispelled] + dispelCount;
    }
    else
    {
      m_DispelResults.Add(objDispelled, dispelCount);
    }
	
	// don't check the result immediately
    // rather, wait until the end of the current frame
    // this will allow us to accumulate a full set of dispel callbacks
    // before sending the results.
    if (firstDispelResultThisFrame)
    {
      StartCoroutine("DispelCheck");
    }
  }

  /// <summary>
  /// Waits one frame, then sends the whole batch once. Setting the field back to null lets the next
  /// update start a new batch and a new coroutine.
  /// </summary>
  private IEnumerator DispelCheck()
  {
    yield return null;
    if (null == m_DispelResults)
    {
      yield break;
    }
    if (m_DispelResults.Count > 0)
    {
      // broadcast to local listeners
      Messenger<Dictionary<GameObject, int>>.Broadcast(gameObject, "DispelResults", ref m_DispelResults);

      // tell clients about any events they should notify
      if (Network.isServerOrCellServer && null != networkView)
      {
        // The RPC carries no counts; it only tells remote copies that a dispel happened.
        NetworkManager.RPC(networkView, "DispelResults", RPCMode.Others);
      }
    }
    m_DispelResults = null;
  }

  // sends dispel results to any objects that need to know
  [UnityEngine.RPC]
  private void DispelResults()
  {
    // if this is a client, notify anyone who needs to know
    if (!Network.isServerOrCellServer)
    {
      // Because the counts are not sent over the network, clients broadcast a new, empty
      // dictionary.
      Dictionary<GameObject, int> dispelResults = new Dictionary<GameObject,int>();
      Messenger<Dictionary<GameObject, int>>.Broadcast(gameObject, "DispelResults", ref dispelResults);
    }
  }
  
  #region Player Node Methods
  
	/// <summary>
	/// Start and OnDisableAction use the stored node to decide whether an effect plays as the local
	/// player's.
	/// </summary>
	private void OnSetPlayerNode( ref PlayerNode node )
	{
    m_PlayerNode = node;
  }

  private void OnGetPlayerNode(ref PlayerNode node)
  {
	node = m_PlayerNode;
  }

  /// <summary>
  /// Passes the stored player node on to all listeners rather than the new count, and does nothing
  /// when no node is set.
  /// </summary>
  private void OnNumKillsAltered( ref int numKills )
  {
	if (m_PlayerNode != null)
    {
        Messenger<PlayerNode>.BroadcastToAllListeners("PlayerNumKillsAltered", ref m_PlayerNode);
	}
  }

  private void OnNumDeathsAltered( ref int numDeaths )
  {
	if (m_PlayerNode != null)
    {
        Messenger<PlayerNode>.BroadcastToAllListeners("PlayerNumDeathsAltered", ref m_PlayerNode);
	}
  }

  /// <summary>
  /// Destroys this object only when its spawner has a Spawner component whose tag equals the given
  /// non-empty tag. A server with a NetworkView destroys it over the network; otherwise the pool
  /// manager takes it back.
  /// </summary>
  private void OnDestroySpawnedObjects(ref string spawnerTag)
  {
    if ((null != m_SpawningGameObject) && (null != spawnerTag) && (string.Empty != spawnerTag))
    {
      Spawner spawner = m_SpawningGameObject.GetComponent<Spawner>();
      if (null != spawner)
      {
        if (spawner.m_SpawnerTag == spawnerTag)
        {
          if (Network.isServerOrCellServer && null != GetComponent<NetworkView>())
          {
            Network.Destroy(gameObject);                
          }
          else
          {
            GameObjectPoolManager.Destroy(gameObject, true);
          }
        }
      }
    }
  }

  // forward any queries about enemies nearby
  private void OnGetNearEnemies(ref Dictionary<Collider, int> nearEnemies)
  {
    if (null != m_VisibilityTriggerInstance)
    {
      Messenger<Dictionary<Collider, int>>.Broadcast(m_VisibilityTriggerInstance, "GetNearEnemies", ref nearEnemies, true);
    }
  }
  #endregion Player Node Methods

  /// <summary>
  /// Plays the death effect, then tells all listeners which object died, its spawner, and the team
  /// that killed it.
  /// </summary>
  protected override void OnDisableAction()
  {
    if( null != m_DeathEffect )
    {
      bool isMe = (m_PlayerNode != null) && (m_PlayerNode.m_IsMe);
      BasicEffect.PlayEffect(gameObject, m_DeathEffect, null, false, m_Team, isMe);
    }

    GameObject thisGameObject = gameObject;
    Messenger<GameObject, GameObject, int>.BroadcastToAllListeners("OnSpawnableDestroyed", ref thisGameObject, ref m_SpawningGameObject, ref m_TeamKilledBy);

    if (0 < m_MessageOnDeath.Length)
    {
      // The message is posted only when not running as a connected client, and only when
      // NetworkObject.sm_Self exists to supply the ChatManager.
      if ((!Network.isClient || Network.status != NetworkStatus.Connected) && null != NetworkObject.sm_Self)
      {
        string message = m_MessageOnDeath;
        if(m_Team >= 0)
        {
          PlayerNode.TeamInfo teamData = PlayerNode.GetTeamData(m_Team);
          // For a team of 0 or higher, the message is prefixed with the team's name and a space.
          message = teamData.name + " " + message;
        }
        ChatManager c = NetworkObject.sm_Self.GetComponent<ChatManager>();
        c.addGameChatMessage(message);
      }      
    }

    base.OnDisableAction();
  }

  /// <summary>
  /// Clearing m_DeathEffect makes OnDisableAction skip the death effect for this silent removal.
  /// </summary>
  public override void OnPrepareForSilentDeath()
  {
    base.OnPrepareForSilentDeath();

    // We're being recycled as part of cutscene-ending cleanup.
    // Don't bother playing the death effect.
    m_DeathEffect = null;
  }

  /// <summary>
  /// Reports the inspector's cloak flag to whoever asks.
  /// </summary>
  private void OnGetIsCloaked(ref bool IsCloaked)
  {
    IsCloaked = m_IsCloaked;
  }

  /// <summary>
  /// Null until OnSpawned has been called.
  /// </summary>
  public GameObject GetSpawningGameObject()
  {
    return m_SpawningGameObject;
  }
}
