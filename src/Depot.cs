using UnityEngine;
using uLink;
using System.Collections.Generic;

/// <summary>
/// Trigger zone that tells each object entering or leaving what this depot provides. Effects and
/// warp queries arrive as messages on this same gameObject.
/// </summary>
public class Depot : UnityEngine.MonoBehaviour
{
    [System.Serializable]
    public class DepotDefinition
    {
        public bool clearsNegativeEffects = false;                          // Players entering this list will have all negative effects removed
        public bool healsShips = true;                                      // Players entering the list will have their shields and hp recovered
                                                                            // note: Scrap/Energy/HP for all objects in the depot will still be added over all platforms since this will add to the "surplus" aggregation
        public bool rechargesMana = true;                                   // Players entering the list will have their mana recovered
        public bool collectsScrap = true;                                   // Players entering the depot will deposit in-carried Scrap
        public bool providesInvulnerability = true;                         // Players entering the depot list will be immune to all damage
        public bool invulnerabilityIgnoresTeam = true;                      // On objects that implement DifferentiateDamageByTeam, this will prevent the object from taking friendly fire
        public bool locksLoadouts = true;                                   // Player loadouts will be locked on while within the depot boundary
        public bool isWarpTarget = true;                                    // All uLink objects in the depot will be given a warp target for capture points
    }

    public DepotDefinition m_Definition = new DepotDefinition();
    public BasicEffect m_DepositEffect;                                     // Deposit effect
    public BasicEffect m_HealEffect;                                        // Heal energy effect
    public BasicEffect m_ManaEffect;                                        // Mana energy effect
    public BasicEffect m_GoldToTitanUIEffect;                               // Gold to Titan UI bar effect
    public GameObject m_GetTeamFromObject = null;                           // The object from which to gather team information from

    public int m_Team = -1;                                                 // The team of this object

    /// <summary>
    /// Keyed by the collider's gameObject, so a second trigger contact from an object already
    /// inside does not send a second DepotEntered.
    /// </summary>
    protected HashSet<GameObject> m_ObjectsInDepot
        = new HashSet<GameObject>();                                        // List of all player objects currently in the depot
    protected int m_OriginalTeam;                                           // Awake initialized team value
    protected bool m_EnabledAtAwake = true;                                 // MonoBehaviour.enabled initialized value

    public void Awake()
    {
        // Initial enabled and team values are recorded so PoolAwake can restore them when the
        // object is reused from the pool.
        m_EnabledAtAwake = enabled;

        m_OriginalTeam = m_Team;
    }

    public void PoolAwake()
    {
        m_Team = m_OriginalTeam;

        if (enabled != m_EnabledAtAwake)
        {
            enabled = m_EnabledAtAwake;
        }

        if (enabled)
        {
            // Unity calls Start only once per component, so it is re-run here to fetch the team
            // again after a pooled reuse.
            Invoke("Start", 0f);
        }
    }

    public void Start()
    {
        if (null != m_GetTeamFromObject)
        {
            // Overwrites m_Team with the team reported by the linked object.
            Messenger<int>.Broadcast(m_GetTeamFromObject, "GetTeam", ref m_Team, true);
        }
    }

    public void OnEnable()
    {
        Messenger<float, float>.AddListener(gameObject, "ScrapDepoted", PlayDepositEffect);
        Messenger<EnergyPool.Type, float, float>.AddListener(gameObject, "EnergyDepoted", PlayEnergyEffect);
        Messenger<Vector3, GameObject, bool>.AddListener(gameObject, "GetDepotWarpPosition", OnGetValidWarpPosition);
    }

    public void OnDisable()
    {
        Messenger<float, float>.RemoveListener(gameObject, "ScrapDepoted", PlayDepositEffect);
        Messenger<EnergyPool.Type, float, float>.RemoveListener(gameObject, "EnergyDepoted", PlayEnergyEffect);
        Messenger<Vector3, GameObject, bool>.RemoveListener(gameObject, "GetDepotWarpPosition", OnGetValidWarpPosition);

        // Sends DepotExited to everything still inside, so each object that got an enter also gets
        // an exit.
        RemoveAllInDepot();
    }

    public void DefinitionChanged()
    {
        // Occupants get an exit and the set is emptied. Objects still standing inside are not
        // re-added until they fire a new trigger enter.
        RemoveAllInDepot();
    }

    protected void RemoveAllInDepot()
    {
        foreach (GameObject obj in m_ObjectsInDepot)
        {
            // Destroyed objects compare equal to null in Unity and cannot receive the exit
            // message.
            if (null == obj)
            {
                continue;
            }

            HandleTriggerLeave(obj);
        }

        // Replaced after the loop rather than edited inside it, because changing a HashSet while
        // enumerating it throws.
        m_ObjectsInDepot = new HashSet<GameObject>();
    }

    protected void OnTriggerEnter(Collider OtherCollider)
    {
        if (null == OtherCollider.gameObject)
        {
            return;
        }

        if (m_ObjectsInDepot.Contains(OtherCollider.gameObject))
        {
            return;
        }

        m_ObjectsInDepot.Add(OtherCollider.gameObject);

        HandleTriggerEnter(OtherCollider.gameObject);
    }

    protected void HandleTriggerEnter(GameObject colliderObj)
    {
        int otherTeam = -1;
        Messenger<int>.Broadcast(colliderObj, "GetTeam", ref otherTeam, true);

        // otherTeam stays -1 if the entering object reports no team. Receivers get the definition,
        // the depot team and their own team.
        Messenger<Depot.DepotDefinition, int, int>.Broadcast(colliderObj, "DepotEntered", ref m_Definition, ref m_Team, ref otherTeam, false);

        //Send a event if the Tutorial is running so that opjective with the entering depot as a trigger gets triggered
        if ((!uLink.Network.isClient || uLink.Network.status != NetworkStatus.Connected) && !uLink.Network.isServerOrCellServer)
        {
            // only do this for the players though
            if (colliderObj.GetComponent<Player>())
            {
                Messenger.BroadcastToAllListeners("TutorialDepotEntered");
            }
        }
    }

    protected void OnTriggerExit(Collider OtherCollider)
    {
        if (null == OtherCollider.gameObject)
        {
            return;
        }

        if (!m_ObjectsInDepot.Contains(OtherCollider.gameObject))
        {
            return;
        }

        m_ObjectsInDepot.Remove(OtherCollider.gameObject);

        HandleTriggerLeave(OtherCollider.gameObject);
    }

    protected void HandleTriggerLeave(GameObject colliderObj)
    {
        int otherTeam = -1;
        Messenger<int>.Broadcast(colliderObj, "GetTeam", ref otherTeam, true);

        Messenger<Depot.DepotDefinition, int, int>.Broadcast(colliderObj, "DepotExited", ref m_Definition, ref m_Team, ref otherTeam, false);

        //Send a event if the Tutorial is running so that opjective with the leaving depot as a trigger gets triggered
        if ((!uLink.Network.isClient || uLink.Network.status != NetworkStatus.Connected)  && !uLink.Network.isServerOrCellServer)
        {
            // Tutorial events fire only when neither a connected client nor a server, the same
            // condition as on entry.
            if (!object.ReferenceEquals(null, colliderObj.GetComponent<Player>()))
            {
                Messenger.BroadcastToAllListeners("TutorialDepotExited");
            }
        }
    }

    /// <summary>
    /// x and y are the position where the deposit happened.
    /// </summary>
    private void PlayDepositEffect(ref float x, ref float y)
    {
        PlayDepotFX(m_DepositEffect, x, y);
    }

    private void PlayEnergyEffect(ref EnergyPool.Type type, ref float x, ref float y)
    {
        PlayDepotFX(type == EnergyPool.Type.MANA ? m_ManaEffect : m_HealEffect, x, y);
    }

    private void PlayDepotFX(BasicEffect effect, float x, float y)
    {
        if (null == effect)
        {
            return;
        }

        SphereCollider self = GetComponent<SphereCollider>();
        if (null != self)
        {
            // borrowed spawnee FX logic - near 30 units from our radius
            Vector2 depositPos = new Vector2(x - transform.position.x, y - transform.position.y);
            // Plays only when the deposit lies within radius + 30 of the centre in the XY plane.
            // With radius 20, a deposit 45 units away plays and one 55 units away does not.
            if (depositPos.magnitude < self.radius + 30f)
            {
                BasicEffect.PlayEffect(gameObject, effect);
            }
        }
    }

    /// <summary>
    /// Several depots may answer one broadcast. Each one replaces Position only when its own
    /// candidate is closer, and a zero Position means no depot has answered yet.
    /// </summary>
    private void OnGetValidWarpPosition(ref Vector3 Position,
                                        ref GameObject WarpingObject,
                                        ref bool Exact)
    {
        if (false == m_Definition.isWarpTarget)
        {
            return;
        }

        // A depot with team -1 accepts warps from any team.
        if (m_Team != -1)
        {
            int otherTeam = -1;
            Messenger<int>.Broadcast(WarpingObject, "GetTeam", ref otherTeam, true);
            if (otherTeam != m_Team)
            {
                return;
            }
        }

        SphereCollider self = GetComponent<SphereCollider>();
        if (null == self)
        {
            return;
        }

        // Z is never set and stays 0; only the XY plane is used.
        Vector3 newPosition = new Vector3();
        if (!Exact)
        {
            float myRadius = 0;
            // Remove colliding enclosure from radius
            if (null != WarpingObject)
            {
                Collider c = WarpingObject.GetComponent<Collider>();
                if (null != c)
                    myRadius = (c is SphereCollider) ? (c as SphereCollider).radius : Mathf.Max(c.bounds.extents.x, c.bounds.extents.y);
            }

            // Shrinks the area by the warping object's radius so it lands inside. Depot radius 50
            // and object sphere radius 8 give a distance of 0 to 42.
            float radius    = self.radius - myRadius;
            float distance = UnityEngine.Random.Range(0.0f, radius);
            float angle    = UnityEngine.Random.Range(0.0f, 2.0f * Mathf.PI);
            newPosition.x = transform.position.x + (Mathf.Cos(angle) * distance);
            newPosition.y = transform.position.y + (Mathf.Sin(angle) * distance);
        }
        else
        {
            newPosition.x = transform.position.x;
            newPosition.y = transform.position.y;
        }

        //cache the our position if the passed in argument isn't set
        if (Position.magnitude == 0)
        {
            Position = newPosition;
        }
        else
        {
            //otherwise check if our position is closer than the one already set by e.g. a different depot
            float currSqrMag = (newPosition - WarpingObject.transform.position).sqrMagnitude;
            float oldSqrMag = (Position - WarpingObject.transform.position).sqrMagnitude;
            // Squared distances give the same ordering as distances without a square root.
            if (currSqrMag < oldSqrMag)
            {
                Position = newPosition;
            }
        }
    }
}
