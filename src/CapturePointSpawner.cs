/*
 * Spawns the capture point, shield, turrets and conduits that belong to the owning team each time
 * ownership changes, starting with the neutral set from Start. OnOwnershipChange picks one prefab
 * set by team (0, 1, or anything else for neutral). It spawns each piece through the base
 * Spawner's SpawnPrefab and OnSpawnableSpawned, then tells the new CapturePoint it was captured.
 * It also broadcasts CapturePointCaptured with this spawner's ID and transform so matching
 * teleporters can retarget. Immunity objects are linked last: the shield and each conduit point at
 * turrets spawned in the same pass.
 */
using UnityEngine;
using System.Collections.Generic;
using uLink;
using Network = uLink.Network;

public class CapturePointSpawner : Spawner
{
    public GameObject m_NeutralCapturePoint;
    public GameObject m_DarkCapturePoint;
    public GameObject m_LightCapturePoint;

    public GameObject m_DarkTurret;
    public GameObject m_LightTurret;

    public GameObject m_DarkShield;
    public GameObject m_LightShield;

	public GameObject m_DarkConduit;
	public GameObject m_LightConduit;

    /// <summary>
    /// One turret spawns at each entry's position, and index i also selects the conduit transform
    /// for that turret.
    /// </summary>
    public Transform[] m_TurretTransforms;
	public Transform[] m_ConduitTransforms;
    /// <summary>
    /// Rebuilt on every ownership change that gets past the client check, so it holds only the
    /// latest turrets; it stays null until that first happens.
    /// </summary>
    private List<Transform> m_SpawnedTurrets;

    private GameObject m_SpawnedCapturePoint;

    /// <summary>
    /// Sent with the CapturePointCaptured broadcast; a teleporter reacts only when its own
    /// m_SpawnerID equals this value.
    /// </summary>
    public int m_SpawnerID = 1;

    public override void Start()
    {
        base.Start();
        // -1 selects the neutral set, which has only a point and no shield, turret or conduit.
        int newTeam = -1;
        OnOwnershipChange(ref newTeam);
    }

    public void OnOwnershipChange( ref int newTeam )
    {
        m_Team = newTeam;

        // Connected clients stop after recording the team; everything below runs on servers, cell
        // servers, and when not connected.
        if (!Network.isServerOrCellServer && Network.isClient && (Network.status == NetworkStatus.Connected))
        {
            return;
        }

        GameObject newPoint = null;
        GameObject newShield = null;
        GameObject newTurret = null;
		GameObject newConduit = null;

        if (newTeam == 0)
        {
            newPoint = m_LightCapturePoint;
            newShield = m_LightShield;
            newTurret = m_LightTurret;
			newConduit = m_LightConduit;
        }
        else if (newTeam == 1)
        {
            newPoint = m_DarkCapturePoint;
            newShield = m_DarkShield;
            newTurret = m_DarkTurret;
			newConduit = m_DarkConduit;
        }
        else
        {
            // Shield, turret and conduit stay null here, so the later blocks are skipped for a
            // neutral point.
            newPoint = m_NeutralCapturePoint;
        }

        GameObject newShieldObj = null;

        m_SpawnedTurrets = new List<Transform>();

        // The chosen point prefab must be assigned and must carry a CapturePoint; without a
        // Spawnable the point is not spawned and no capture message is sent.
        Spawnable spawnablePoint = newPoint.GetComponent<Spawnable>();
        if (spawnablePoint != null)
        {
            m_SpawnedCapturePoint = SpawnPrefab(spawnablePoint, transform.position);
            OnSpawnableSpawned(m_SpawnedCapturePoint);

            CapturePoint scriptPoint = m_SpawnedCapturePoint.GetComponent<CapturePoint>();

            scriptPoint.m_Spawner = this;

            // Copied to a local because the broadcast takes it by ref; listeners receive this
            // spawner's transform as the teleporter exit.
            Transform teleporterTransform = transform;

            scriptPoint.OnCapture(m_Team, m_SpawnerID);

            Messenger<int, int, Transform>.BroadcastToAllListeners(MsgKeys.CapturePointCaptured, ref m_Team, ref m_SpawnerID, ref teleporterTransform);
        }

        if (newShield != null)
        {
            Spawnable spawnableShield = newShield.GetComponent<Spawnable>();
            if (spawnableShield != null)
            {
                newShieldObj = SpawnPrefab(spawnableShield, transform.position);
                OnSpawnableSpawned(newShieldObj);
            }
        }

        if (newTurret != null)
        {
            Spawnable spawnableTurret = newTurret.GetComponent<Spawnable>();

            Transform[] turrets = GetTurrets();

            for (int i = 0; i < turrets.Length; ++i)
            {
                // If the turret prefab has no Spawnable, every index is skipped, so neither
                // turrets nor conduits spawn.
                if (spawnableTurret == null)
                {
                    continue;
                }

                GameObject newTurretObj = SpawnPrefab(spawnableTurret, turrets[i].position);
                OnSpawnableSpawned(newTurretObj);
                m_SpawnedTurrets.Add(newTurretObj.transform);


				if (newConduit != null)
				{
					Spawnable conduitSpawnable = newConduit.GetComponent<Spawnable>();
					// Conduit i pairs with turret i. With 3 turret transforms and 2 conduit
					// transforms, only turrets 0 and 1 get conduits.
					if (conduitSpawnable != null && i < m_ConduitTransforms.Length)
					{
						GameObject obj = SpawnPrefab(conduitSpawnable, m_ConduitTransforms[i].position, m_ConduitTransforms[i].rotation);
                        OnSpawnableSpawned(obj);
						obj.transform.localScale = m_ConduitTransforms[i].localScale;

						if (obj)
						{
							// Each conduit is made immune-linked only to the turret spawned in the
							// same iteration.
							obj.GetComponent<Spawnable>().SetImmunityObjects(new Transform[] { newTurretObj.transform });
						}
					}
				}
			}
        }

        if (newShieldObj != null)
        {
            // The shield gets the full turret list as its immunity objects, but only when at least
            // one turret spawned.
            if (m_SpawnedTurrets.Count > 0)
            {
                Spawnable shieldSpawnable = newShieldObj.GetComponent<Spawnable>();
                shieldSpawnable.SetImmunityObjects(m_SpawnedTurrets.ToArray());
            }
        }
    }

    public Transform[] GetSpawnedTurrets()
    {
        return m_SpawnedTurrets.ToArray();
    }

    public CapturePoint GetSpawnedCapturePoint()
    {
        CapturePoint cp = null;

        if(m_SpawnedCapturePoint != null)
        {
            cp = m_SpawnedCapturePoint.GetComponent<CapturePoint>();
        }

        return cp;
    }

    Transform[] GetTurrets()
    {
        return m_TurretTransforms;
    }

    /// <summary>
    /// If the spawned point has a Depot, marks its definition changed and then turns off
    /// invulnerability, loadout locking and clearing of negative effects.
    /// </summary>
    public void ImmunityObjectsDestroyed()
    {
        if (m_SpawnedCapturePoint != null)
        {
            Depot depot = m_SpawnedCapturePoint.GetComponent<Depot>();
            if (depot != null)
            {
                depot.DefinitionChanged();
                depot.m_Definition.providesInvulnerability = false;
                depot.m_Definition.locksLoadouts = false;
                depot.m_Definition.clearsNegativeEffects = false;
            }
        }
    }
}
