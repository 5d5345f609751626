/*
 * Keeps one team's shield value between 0 and m_Max, changing it only where this instance is not a
 * connected client, while connected clients copy the server's value through the ACS RPC. Messenger
 * listeners on this object feed it: destroyed batteries apply an amount directly, destroyed
 * emitters and capture point counts set the rate that Update applies on a timer, and respawning
 * teammates can add or remove shields. Every change passes through TryToAlterPool into AlterPool,
 * which clamps and broadcasts the new value. On reaching zero the pool raises an alert, broadcasts
 * CapitalShieldsDown and, with m_DestroyWhenEmpty, destroys its object.
 */
using UnityEngine;

public class CapitalShieldsPool :MonoBehaviour
{
  public float m_Current = 1000f;
  public float m_Max = 1000f;
  /// <summary>
  /// Fraction of a direct hit passed to the pool by ApplyDirectDamage.
  /// </summary>
  public float m_DamageDeflection = 0.1f;
  
  /// <summary>
  /// Applied once per decay interval: negative drains, positive refills, zero stops decay (see
  /// CanDecay).
  /// </summary>
  public float m_DecayAmount = 1f;
  public float m_DecayInterval = 1f;
  
  public float m_PerLevelChangeOnPlayerRespawn = -1f;
  public float m_FlatChangeOnPlayerRespawn = 0f;
  public float m_ServerLastSent = -1;

  public Alert.AlertType alertOnDestroyType;

  public bool m_DestroyWhenEmpty = true;
  public int m_TeamID = 0;  // negative numbers are invalid team ids.
  public BasicEffect m_ShieldsDeflectionEffect;
  public int m_decayPerCapturePointOwned = -1;
  /// <summary>
  /// Indexed by the difference in capture points owned; a difference past the end of the array
  /// reads as -1.
  /// </summary>
  public int[] m_CapturePointDecayPerDifference = new int[5];
  /// <summary>
  /// AlterPool scales negative deltas by m_DamageFactor and other deltas by m_RepairFactor.
  /// </summary>
  float m_DamageFactor = 1;
  float m_RepairFactor = 1;

  Timer m_DecayTimer;

  uLink.NetworkView m_NetworkView;
  Spawnable m_mySpawnableComponent;

  public void Awake()
  {
    m_Current = m_Max;
    m_DecayTimer = new Timer(m_DecayInterval, true);
    m_NetworkView = GetComponent<uLink.NetworkView>();
    m_mySpawnableComponent = GetComponent<Spawnable>();
  }

  public void OnEnable()
  {
    // Every listener added here has a matching removal in OnDisable; keep the two lists in step.
    Messenger<int, float>.AddListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
    Messenger<int, float>.AddListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
    Messenger<GameObject>.AddListener(gameObject, MsgKeys.PlaySpecialHitEffect, OnPlaySpecialHitEffect);
    Messenger<GameObject>.AddListener(gameObject, "PlayerRespawned", OnPlayerRespawned);
    Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    Messenger<int>.AddListener(gameObject, "GetTeam", OnGetTeam);
    Messenger<int, float, float>.AddListener(gameObject, MsgKeys.GetCapitalShields, OnGetCapitalShields);
    Messenger<int, string, string>.AddListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    Messenger<int, int>.AddListener(gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate);
  }

  public void OnDisable()
  {
    Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldBatteryDestroyed, OnShieldBatteryDestroyed);
    Messenger<int, float>.RemoveListener(gameObject, MsgKeys.ShieldEmitterDestroyed, OnShieldEmitterDestroyed);
    Messenger<GameObject>.RemoveListener(gameObject, MsgKeys.PlaySpecialHitEffect, OnPlaySpecialHitEffect);
    Messenger<GameObject>.RemoveListener(gameObject, "PlayerRespawned", OnPlayerRespawned);
    Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
    Messenger<int>.RemoveListener(gameObject, "GetTeam", OnGetTeam);
    Messenger<int, float, float>.RemoveListener(gameObject, MsgKeys.GetCapitalShields, OnGetCapitalShields);
    Messenger<int, string, string>.RemoveListener(gameObject, MsgKeys.DisplayVictoryOrDefeat, OnDisplayVictoryOrDefeat);
    Messenger<int, int>.RemoveListener(gameObject, MsgKeys.CapturePointUpdate, OnCapturePointUpdate);
  }

  public void Start()
  {
    Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsCreated, ref m_TeamID);
  }

  public void Update()
  {
    // Decay is applied only where this instance is not a connected client; clients wait for ACS.
    if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
      return;
    if (CanDecay() == false)
      return;

    m_DecayTimer.Update(Time.deltaTime);
    if (m_DecayTimer.GetIsElapsed())
    {
      float DeltaFluid = m_DecayAmount;
      TryToAlterPool(ref DeltaFluid, string.Empty);
      if (GetIsFull() == false)
      {
        m_DecayTimer.Reset();	// Don't reset the timer if it's full.
      }
    }
  }

  // Callees

  void OnShieldBatteryDestroyed(ref int teamID, ref float amountLost)
  {
    if (teamID == m_TeamID)
    {
      // The reported amount is used as the delta unchanged, so only a negative amountLost drains;
      // TryToAlterPool then overwrites it with the change actually applied.
      TryToAlterPool(ref amountLost, string.Empty);
      // Invoke finds the check by its name after 0.2 seconds, so renaming the method breaks this
      // call.
      Invoke("CheckImmunityObjectsForTotalAnnhilation", 0.2f);
    }
  }

  void OnShieldEmitterDestroyed(ref int teamID, ref float decayAmount)
  {
    if (teamID == m_TeamID)
    {
      m_DecayAmount += decayAmount;
      Invoke("CheckImmunityObjectsForTotalAnnhilation", 0.2f);
    }
  }

  void OnPlaySpecialHitEffect(ref GameObject SourceGameObject)
  {
    BasicEffect.PlayEffect(SourceGameObject, m_ShieldsDeflectionEffect, gameObject);
  }

  void OnPlayerRespawned(ref GameObject playerObject)
  {
    if (m_FlatChangeOnPlayerRespawn == 0 && m_PerLevelChangeOnPlayerRespawn == 0)
      return;

    // -2 stays if the player does not answer GetTeam, and matches no valid team ID.
    int PlayerTeam = -2;
    Messenger<int>.Broadcast(playerObject, "GetTeam", ref PlayerTeam, true);

    if (PlayerTeam == m_TeamID)
    {
      float DeltaFluid = m_FlatChangeOnPlayerRespawn;

      if (m_PerLevelChangeOnPlayerRespawn != 0)
      {
        int PlayerLevel = 0;
        Messenger<int>.Broadcast(playerObject, MsgKeys.GetPlayerLevel, ref PlayerLevel, true);
        // Example: flat 5, per level -1, level 7 gives 5 + 7 * -1 = -2; a player that does not
        // answer keeps level 0.
        DeltaFluid += ((float)PlayerLevel) * m_PerLevelChangeOnPlayerRespawn;
      }
      TryToAlterPool(ref DeltaFluid, string.Empty);
    }
  }

  void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
  {
    if (Enabled && uLink.Network.isServerOrCellServer)
    {
      if (null != m_NetworkView)
      {
        NetworkManager.RPC(m_NetworkView, "ACS", Player.np, m_Current);
      }
    }
  }

  private void OnCompletelyFillPool()
  {
    float DeltaFluid = m_Max - m_Current;
    TryToAlterPool(ref DeltaFluid, string.Empty);
  }

  public void OnGetTeam(ref int Team)
  {
    Team = m_TeamID;
  }

  public void OnGetCapitalShields(ref int Team, ref float Current, ref float Max)
  {
    // Only the matching pool fills the outputs, so pools of other teams leave them untouched.
    if (Team == m_TeamID)
    {
      Current = m_Current;
      Max = m_Max;
    }
  }

  public void OnDisplayVictoryOrDefeat(ref int WinningTeam, ref string PlayerStatsString, ref string Gamedata)
  {
    m_DecayAmount = 0;
  }

  public void OnCapturePointUpdate(ref int team0Owned, ref int team1Owned)
  {
    int difference = Mathf.Abs(team0Owned - team1Owned);
    // Example: team 0 owns 1 point and team 1 owns 3, so the difference is 2; a team-0 pool with
    // table entry -3 and base -1 gets Mathf.Min(-3, -1) = -3, and the team-1 pool keeps -1.
    int decay = (difference >= 0 && difference < m_CapturePointDecayPerDifference.Length) ? m_CapturePointDecayPerDifference[difference] : -1;
    if (m_TeamID == 1 && team0Owned > team1Owned)
    {
      m_DecayAmount = Mathf.Min(decay, m_decayPerCapturePointOwned);
    }
    else if (m_TeamID == 0 && team0Owned < team1Owned)
    {
      m_DecayAmount = Mathf.Min(decay, m_decayPerCapturePointOwned);
    }
    else
    {
      m_DecayAmount = (float)m_decayPerCapturePointOwned;
    }
  }

  // Query methods
  public bool GetIsEmpty()
  {
    return (m_Current <= 0f);
  }

  public bool GetIsFull()
  {
    return (m_Current >= m_Max);
  }

  public float GetPercentFull()
  {
    return m_Current / m_Max;
  }

  public float ApplyDirectDamage(float damageAmount)
  {
    // Only a negative product is applied, so a positive damageAmount never heals. Example:
    // deflection 0.1, damage -200 and a pool at 10 request -20, and -10 is returned after
    // clamping.
    float DeltaFluid = m_DamageDeflection * damageAmount;
    if (DeltaFluid < 0)
    {
      TryToAlterPool(ref DeltaFluid, string.Empty);
    }
    return DeltaFluid;
  }

  public void DestroyShields()
  {
    float DeltaFluid = 0f - m_Max;
    TryToAlterPool(ref DeltaFluid, string.Empty);
  }

  void CheckImmunityObjectsForTotalAnnhilation()
  {
    if (null == m_mySpawnableComponent)
      return;
    bool SomePartIsUp = false;
    // Destroyed Unity objects compare equal to null, so one live entry means a part is still up;
    // an empty list drains the pool.
    foreach (Transform t in m_mySpawnableComponent.m_ImmunityObjects)
    {
      if (null != t)
      {
        SomePartIsUp = true;
        break;
      }
    }
    if (!SomePartIsUp)
    {
      float DeltaFluid = 0f - m_Max;
      TryToAlterPool(ref DeltaFluid, string.Empty);
    }
  }

  private bool CanDecay()
  {
    if (m_DecayAmount == 0)
      return false;
    return ((m_DecayAmount < 0) && !GetIsEmpty()) || ((m_DecayAmount > 0) && !GetIsFull());
  }

  private void TryToAlterPool(ref float Delta, string DamageDisplay)
  {
    if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
      return;

    float Consumed = 0f;
    // An empty pool that was not destroyed takes the second branch, which applies the change
    // without the empty handling, so the alert fires only on the step that reaches zero.
    if (!GetIsEmpty())
    {
      Consumed = AlterPool(Delta);
      if (uLink.Network.isServerOrCellServer)
      {
        if (null != m_NetworkView)
        {
          NetworkManager.RPC(m_NetworkView, "ACS", uLink.RPCMode.Others, m_Current);
        }
      }

      if (GetIsEmpty())
      {
        BroadcastAlert(alertOnDestroyType);

        Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsDown, ref m_TeamID);
        // The else binds to the inner if: servers destroy across the network and other instances
        // destroy locally.
        if (m_DestroyWhenEmpty)
          if (uLink.Network.isServerOrCellServer)
            uLink.Network.Destroy(gameObject);
          else
            Destroy(gameObject);
      }
      else
      {
        if (CanDecay())
        {
          m_DecayTimer.Reset();
        }
      }
    }
    else if (!GetIsFull())
    {
      Consumed = AlterPool(Delta);
      if (uLink.Network.isServerOrCellServer)
      {
        if (null != m_NetworkView)
        {
          NetworkManager.RPC(m_NetworkView, "ACS", uLink.RPCMode.Others, m_Current);
        }
      }
    }

    Delta = Consumed;
  }

  private float AlterPool(float PoolDelta)
  {
    float Original = m_Current;

    float FinalDelta = PoolDelta;
    if (PoolDelta < 0)
    {
      FinalDelta *= m_DamageFactor;
    }
    else
    {
      FinalDelta *= m_RepairFactor;
    }

    // Example: 950 of 1000 plus 100 with factor 1 clamps to 1000 and returns 50.
    m_Current = Mathf.Clamp(m_Current + FinalDelta, 0f, m_Max);

    SendCapitalShieldsAlteredNotification();

    return m_Current - Original;
  }

  private void SendCapitalShieldsAlteredNotification()
  {
    float AlteredCurrent = m_Current;
    float AlteredMax = m_Max;
    Messenger<int, float, float>.BroadcastToAllListeners(MsgKeys.CapitalShieldsAltered, ref m_TeamID, ref AlteredCurrent, ref AlteredMax);
  }

  void BroadcastAlert(Alert.AlertType whichAlert)
  {
    if ((whichAlert != Alert.AlertType.AlertTypeNone) && !uLink.Network.isServerOrCellServer)
    {
      Alert alertPrefab = null;
      Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref alertPrefab);
      if (null != alertPrefab)
      {
        Alert alertInstance = (Alert)Instantiate(alertPrefab);
        alertInstance.victim = gameObject;
        alertInstance.teamID = m_TeamID;
        Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alertInstance);
      }
    }
  }


  // Network RPC calls

  [RPC]
  protected void ACS(float Pool)
  {
    if (uLink.Network.isClient && uLink.Network.status == uLink.NetworkStatus.Connected)
    {
      // Uses AlterPool because TryToAlterPool returns early on connected clients; with factor 1
      // the result equals Pool.
      float DeltaFluid = Pool - m_Current;
      AlterPool(DeltaFluid);

      // Clients raise the empty alert here, as TryToAlterPool's empty handling never runs on them.
      if (GetIsEmpty())
      {
        BroadcastAlert(alertOnDestroyType);

        Messenger<int>.BroadcastToAllListeners(MsgKeys.CapitalShieldsDown, ref m_TeamID);
      }
    }
  }
}
