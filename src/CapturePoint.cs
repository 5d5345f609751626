/*
 * Turns a trigger zone into a capture point. Objects that qualify and enter while it is capturable
 * are listed; each frame Update prunes the list, counts team 0 and team 1 members, and if the
 * counts differ moves m_UnitsCaptured toward m_UnitsToCapture for the capturing or owning side or
 * toward zero for the other. Reaching either end changes m_OwningTeam, after which the point
 * alerts, unregisters, informs its spawner and is destroyed. Servers keep clients in step through
 * the CUpdt, OnCapture and SetIsCapturable RPCs, sent to all others or to one newly listened
 * player.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;

public class CapturePoint : uLink.MonoBehaviour {

	public bool m_MinionsCanCapture = false;

	public int m_UnitsPerSecond = 1;
	public float m_PercentPerDragon = .2f;//if there is a dragon in the area, will multiply units per second by this
	public int m_UnitsToCapture = 60;

	public int m_OwningTeam = -1;

	public CapturePointSpawner m_Spawner;	// Managed by spawner, who will leave it null if it's supposed to have a shield.
  public Alert.AlertType alertOnLostType;
  public Alert.AlertType alertOnGainedType;
	
	/// <summary>
	/// Capture progress, clamped to 0 to m_UnitsToCapture by HandleCPOwnership.
	/// </summary>
	float m_UnitsCaptured = 0;
	/// <summary>
	/// Team working on a neutral point; -1 until the first majority appears.
	/// </summary>
	int m_TeamCapturingPoint = -1;
	int m_SpawnerID = -1;

  List<GameObject> m_ObjectsInPoint = new List<GameObject>();
  /// <summary>
  /// While false, entering objects are not listed, and they stay unlisted until they leave and
  /// enter again.
  /// </summary>
  bool m_Capturable = true;

	public void Awake()
	{
	}
	
	public void PoolAwake()
	{
	}

	public void Start()
	{
    CapturePoint me = this;
    Messenger<CapturePoint>.BroadcastToAllListeners(MsgKeys.RegisterCapturePoint, ref me);
	}

  public void OnEnable()
  {
    Messenger<uLink.NetworkPlayerWrapper, bool>.AddListener(gameObject, "ListenForPlayer", OnListenForPlayer);
  }

  public void OnDisable()
  {
    Messenger<uLink.NetworkPlayerWrapper, bool>.RemoveListener(gameObject, "ListenForPlayer", OnListenForPlayer);
  }

  public void Update()
  {
    ProcessObjectsInPoint();
  }

  protected void OnTriggerEnter(Collider OtherCollider)
  {
    if (null == OtherCollider.gameObject ||
        m_ObjectsInPoint.Contains(OtherCollider.gameObject))
    {
      return;
    }
	
	bool isCheater = false;
    KillTag tag = OtherCollider.GetComponent<KillTag>();

    // Players always qualify and minions only with m_MinionsCanCapture; an object whose
    // NetworkHints flags a cheater suspect is skipped.
    if (null != tag && (tag.m_KillTagType == KillTag.KillTagType.Player || (tag.m_KillTagType == KillTag.KillTagType.DotaCreep && m_MinionsCanCapture)))
	{
	  NetworkHints networkHints = OtherCollider.gameObject.GetComponent<NetworkHints>();
	  if (networkHints != null)
	  {
	    isCheater = networkHints.GetIsCheaterSuspect();
        if (!isCheater)
		{
		  AddObjectToPoint(OtherCollider.gameObject);
		}
      } 
	  else 
	  {
        AddObjectToPoint(OtherCollider.gameObject);
	  }
    } 
	
    // The server sends progress to others on every entry not flagged as a cheater, including
    // objects that did not qualify.
    if (uLink.Network.isServerOrCellServer && !isCheater)
    {
	  float percent = 0;
      percent = m_UnitsCaptured/m_UnitsToCapture;
      NetworkManager.RPC(networkView, "CUpdt", uLink.RPCMode.Others, percent, m_UnitsCaptured, m_Capturable);
    }  
  }
  
  protected void AddObjectToPoint(GameObject colliderGameObject)
  {
    if (colliderGameObject == null) return;
	
	if (m_Capturable) 
	{
	  m_ObjectsInPoint.Add(colliderGameObject);
	}
  }
  
  protected void OnTriggerExit(Collider OtherCollider)
  {
    if (null == OtherCollider.gameObject ||
        !m_ObjectsInPoint.Contains(OtherCollider.gameObject))
    {
      return;
    }

    m_ObjectsInPoint.Remove(OtherCollider.gameObject);
  }

  private void ProcessObjectsInPoint()
  {
    // remove any objects that might have been destroyed.
    m_ObjectsInPoint.RemoveAll((item) =>
    {
      return (item == null);
    });
    // Nulls go first because this test reads activeInHierarchy, which a destroyed object cannot
    // answer.
    m_ObjectsInPoint.RemoveAll((item) =>
    {
      return item.activeInHierarchy == false;
    });

    if (!(m_ObjectsInPoint.Count > 0))
    {
      return;
    }

    int numTeam0Objects = 0;
    int numTeam1Objects = 0;
    foreach (GameObject objInPoint in m_ObjectsInPoint)
    {
      int teamID = -1;
      // Objects reporting no team or a team other than 0 or 1 count for neither side.
      Messenger<int>.Broadcast(objInPoint, "GetTeam", ref teamID, true);
      switch (teamID)
      {
        case 0:
          numTeam0Objects++;
          break;
        case 1:
          numTeam1Objects++;
          break;
      }
    }

    // Figure out what to do with these objects
    if (m_ObjectsInPoint.Count > 0 &&
        numTeam0Objects != numTeam1Objects)
    {
      ProcessCapture(numTeam0Objects, numTeam1Objects);
    }
  }
  
  public int GetNumEnemiesInPoint(int peekingTeam)
  {
    int retVal = 0;
    for (int i = 0; i < m_ObjectsInPoint.Count; i++)
    {
      int teamID = -1;
      Messenger<int>.Broadcast(m_ObjectsInPoint[i], "GetTeam", ref teamID, true);
      if (teamID != -1 && teamID != peekingTeam)
        retVal++;
    }
    return retVal;
  }
  
  private void ProcessCapture(int numTeam0Objects, int numTeam1Objects)
  {
    // The difference, not the larger group's size, sets the rate: 3 against 1 captures like 2
    // alone.
    int teamWithMorePresent = (numTeam0Objects > numTeam1Objects) ? 0 : 1;
    int difference = Mathf.Abs(numTeam0Objects - numTeam1Objects);

    bool addingUnits = true;
    float beforeValue = m_UnitsCaptured;

    ProcessTeamPresence(teamWithMorePresent, ref addingUnits);
    AwardCaptureUnits(difference, ref addingUnits);
    HandleCPOwnership(teamWithMorePresent, ref addingUnits);
    if (beforeValue != m_UnitsCaptured)
    {
      float percent = 0;
      percent = m_UnitsCaptured / m_UnitsToCapture;
      Messenger<float, int>.Broadcast(gameObject, MsgKeys.CaptureStatusUpdate, ref percent, ref m_OwningTeam, true);
    }
  }

  private void ProcessTeamPresence(int teamWithMorePresent, ref bool addingUnits)
  {
    if (m_OwningTeam == -1)
    {
      // On a neutral point the first majority becomes the capturing team; afterwards only that
      // team adds and any other majority drains.
      if (m_TeamCapturingPoint == -1)
      {
        m_TeamCapturingPoint = teamWithMorePresent;
        Messenger<int>.Broadcast(gameObject, "SetCapturingTeam", ref m_TeamCapturingPoint);
        addingUnits = true;
      }
      else
      {
        addingUnits = (teamWithMorePresent == m_TeamCapturingPoint);
      }
    }
    else
    {
      // On an owned point the owner's majority refills and any other majority drains toward
      // neutral.
      addingUnits = (teamWithMorePresent == m_OwningTeam);
    }
  }
  
  private void AwardCaptureUnits(int numCapturing, ref bool addingUnits)
  {
    // Example with 1 unit per second and 0.2: a lead of 1 gives 1 unit per second (60 seconds for
    // 60 units); a lead of 3 gives 1 + 1 * 3 * 0.2 = 1.6 (37.5 seconds). Progress can pass either
    // end for a frame until HandleCPOwnership clamps it.
    float percentToAdd = (numCapturing == 1) ? 0.0f : m_PercentPerDragon;

    if (addingUnits && m_UnitsCaptured < m_UnitsToCapture)
    {
      m_UnitsCaptured += (m_UnitsPerSecond + m_UnitsPerSecond * numCapturing * percentToAdd) * Time.deltaTime;
    }
    else if (!addingUnits && m_UnitsCaptured > 0)
    {
      m_UnitsCaptured -= (m_UnitsPerSecond + m_UnitsPerSecond * numCapturing * percentToAdd) * Time.deltaTime;
    }
  }
  
  private void HandleCPOwnership(int teamWithMorePresent, ref bool addingUnits)
  {
    int previousOwner = m_OwningTeam;
    // Drained to zero: the point turns neutral and the current majority starts capturing from 0.
    if (!addingUnits && m_UnitsCaptured <= 0)
    {
      m_OwningTeam = -1;
      m_TeamCapturingPoint = teamWithMorePresent;
      m_UnitsCaptured = 0;
      Messenger<int>.Broadcast(gameObject, "SetCapturingTeam", ref m_TeamCapturingPoint);
    }
    else if (addingUnits && m_UnitsCaptured >= m_UnitsToCapture)
    {
      // Filled: the capturing team takes ownership and progress is pinned at the maximum.
      m_OwningTeam = m_TeamCapturingPoint;
      m_UnitsCaptured = m_UnitsToCapture;
    }

    if (previousOwner != m_OwningTeam)
    {
      // The alert names the previous owner; for -1 BroadcastAlert falls back to the new
      // m_OwningTeam.
      BroadcastAlert(alertOnLostType, previousOwner);
      CapturePoint me = this;
      Messenger<CapturePoint>.BroadcastToAllListeners(MsgKeys.UnregisterCapturePoint, ref me);
      if (m_Spawner != null)
      {
        m_Spawner.OnOwnershipChange(ref m_OwningTeam);
      }
      // Any ownership change ends this point: servers destroy it across the network, unconnected
      // instances hand it to the pool, and connected clients do not remove it here.
      if (uLink.Network.isServerOrCellServer && null != networkView)
      {
        uLink.Network.Destroy(gameObject);
      }
      else if (!(uLink.Network.isClient && uLink.Network.status == NetworkStatus.Connected))
      {// Only pool this on local.
        GameObjectPoolManager.Destroy(gameObject);
      }
    }
  }

  [RPC]
	public void OnCapture(int teamCapturingPoint, int spawnerID)
	{
    // A real team fills progress and records team and spawner; team -1 only makes the point
    // capturable again, and neither path sets m_OwningTeam.
    if (teamCapturingPoint != -1)
    {
      m_UnitsCaptured = (float)m_UnitsToCapture;
      m_TeamCapturingPoint = teamCapturingPoint;
      m_SpawnerID = spawnerID;
    }
    else
    {// It's being captured by neutral, so let it be re-captureable.
		  SetIsCapturable(true);
    }

    BroadcastAlert(alertOnGainedType);

    // Servers relay the call; every other instance announces CapturePointCaptured with this
    // point's transform.
    if (uLink.Network.isServerOrCellServer && null != networkView)
    {
      NetworkManager.RPC(networkView, "OnCapture", uLink.RPCMode.Others, teamCapturingPoint, spawnerID);
    }
    else
    {
      Transform exit = transform;
      Messenger<int, int, Transform>.BroadcastToAllListeners(MsgKeys.CapturePointCaptured, ref teamCapturingPoint, ref spawnerID, ref exit);
    }
	}

	public float GetPercentCaptured()
	{
		return (m_UnitsCaptured/((float)m_UnitsToCapture));
	}

  [RPC]
  public void CUpdt(float percent, float unitsCaptured, bool isCapturable)
	{
    // Clients take the server's capturability and units and forward its percent to
    // CaptureStatusUpdate listeners.
    if (!uLink.Network.isServerOrCellServer)
	  {
      m_Capturable = isCapturable;
	    m_UnitsCaptured = unitsCaptured;
	 
      Messenger<float, int>.Broadcast(gameObject, MsgKeys.CaptureStatusUpdate, ref percent, ref m_OwningTeam, true);
    }
	}

	public int GetSpawnerID()
	{
		if (m_Spawner != null)
		{
			return m_Spawner.m_SpawnerID;
		}
		return -1;
	}


  [RPC]
  public void SetIsCapturable(bool isCapturable)
  {
    m_Capturable = isCapturable;
    if (uLink.Network.isServerOrCellServer)
    {
      // Only the server relays the new value to other peers.
      NetworkManager.RPC(networkView, "SetIsCapturable", uLink.RPCMode.Others, isCapturable);
    }

  }

  private void BroadcastAlert(Alert.AlertType whichAlert, int alertTeam = -1)
  {
    if ((whichAlert != Alert.AlertType.AlertTypeNone) && !uLink.Network.isServerOrCellServer)
    {
      Alert alertPrefab = null;
      Messenger<Alert.AlertType, Alert>.BroadcastToAllListeners(MsgKeys.GetAlertByType, ref whichAlert, ref alertPrefab);
      if (null != alertPrefab)
      {
        Alert alertInstance = (Alert)Instantiate(alertPrefab);
        alertInstance.victim = gameObject;
        alertInstance.teamID = (alertTeam != -1) ? alertTeam : m_OwningTeam;
        Messenger<Alert>.BroadcastToAllListeners(MsgKeys.Alert, ref alertInstance);
      }
    }
  }

  public void OnListenForPlayer(ref uLink.NetworkPlayerWrapper Player, ref bool Enabled)
  {
    if (Enabled && uLink.Network.isServerOrCellServer)
    {
      if (null != networkView && networkView.viewID != uLink.NetworkViewID.unassigned)
      {
		// Order matters: OnCapture may set progress to full or capturability to true, so the
		// SetIsCapturable and CUpdt calls after it restore the real values.
		NetworkManager.RPC(networkView, "OnCapture", Player.np, m_TeamCapturingPoint, m_SpawnerID);
        NetworkManager.RPC(networkView, "SetIsCapturable", Player.np, m_Capturable);

		
		float percent = 0;
        percent = m_UnitsCaptured/m_UnitsToCapture;
        NetworkManager.RPC(networkView, "CUpdt", Player.np, percent, m_UnitsCaptured, m_Capturable);
      }
    }
  }
}
