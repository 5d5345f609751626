/*
 * Decides at Start whether this object's children stay on this side of the connection, then either
 * activates them or, when killed, destroys only the inactive ones. On a server, each networked
 * child whose PrefabPointer has a prefab is re-created with uLink.Network.Instantiate, and its
 * team, immunity settings, IDs and alert settings are carried over. References in immunity lists
 * and in BreakawaySectionMonitor lists are then switched from source to copy, and the sources are
 * destroyed. ProcessNetworkedObjects is called from Start and again from the ServerStarted
 * message, and does nothing until Start has run and, on a server, until the server is reported
 * ready.
 */
using UnityEngine;
using uLink;
using System.Collections.Generic;

public class DestroyChildrenNetworked : uLink.MonoBehaviour
{
    public enum KillObjects
    {
        Destroy_On_Client,                                  // Only exists on the server
        Destroy_On_Server,                                  // Only exists on the clients
        Destroy_On_Both,                                    // Never exists
    }
    /// <summary>
    /// m_KillCondition picks the side on which children are removed; m_DebugEnable overrides every
    /// kill decision, and m_EnableIfOffline keeps the children in offline mode.
    /// </summary>
    public KillObjects          m_KillCondition;
    public bool                 m_DebugEnable               = false;
    public bool                 m_DestroyDisabledChildren   = true;
    public bool                 m_EnableIfOffline           = true;
    
    /// <summary>
    /// m_ServerReady is filled by the IsServerStarted query in Start and set by OnServerStarted;
    /// m_Killed keeps Start's decision so that a later ServerStarted message cannot revive killed
    /// children.
    /// </summary>
    bool m_ServerReady = false;
    bool m_Started     = false;
    bool m_Killed      = false;

    void OnEnable()
    {
        Messenger.AddListener(gameObject, "ServerStarted", OnServerStarted);
    }

    void OnDisable()
    {
        Messenger.RemoveListener(gameObject, "ServerStarted", OnServerStarted);
    }

    void Start()
    {
        m_Started = true;

        // The answer comes back through the ref argument.
        Messenger<bool>.BroadcastToAllListeners("IsServerStarted", ref m_ServerReady);

        // Destroy_On_Both kills on either side, and the other two conditions are added below by
        // side. Example: Destroy_On_Server with an empty zone name stays false, so the children
        // live on the client.
        bool killSetting = (m_KillCondition == KillObjects.Destroy_On_Both);
        string sceneName = string.Empty;

        Messenger<string>.BroadcastToAllListeners("GetServerZone", ref sceneName);

        // Only the server's ServerSelectZone answers, so an empty zone name means this is a client.
        if (sceneName.Length == 0)
        {
            // we are the client - Destroy_On_Client kills us
            if (m_KillCondition == KillObjects.Destroy_On_Client)
            {
                killSetting = true;
            }
        }
        else
        {
            // we are the server - Destroy_On_Server kills us
            if (m_KillCondition == KillObjects.Destroy_On_Server)
            {
                killSetting = true;
            }
        }
        
        // When m_EnableIfOffline is set, offline mode cancels every kill condition,
        // Destroy_On_Both included.
        if (m_EnableIfOffline && OfflineManager.IsOfflineMode())
        {
            killSetting = false;
        }

        // With m_DebugEnable true the children are processed even when killSetting is true.
        m_Killed = !m_DebugEnable && killSetting;
        if (!m_Killed)
        {
            Debug.Log("Enabling " + gameObject.name + ":" + m_KillCondition.ToString());
            ProcessNetworkedObjects();
        }
        else if (m_DestroyDisabledChildren)
        {
            Transform self = transform;
            // Destroy takes effect at the end of the frame, so the cached childCount and the
            // GetChild indices stay valid during the loop; active children are left in place.
            int childCount = self.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject child = self.GetChild(i).gameObject;
                
                // Destroy the children that are not active
                if (!child.activeInHierarchy)
                    Destroy(child);
            }
        }
    }

    void OnServerStarted()
    {
        // We are the server, so now that this is set, we need to process our network views
        // unless Start's kill decision says destroy
        m_ServerReady = true;
        // If ServerStarted arrives before Start, m_Killed is still false, but
        // ProcessNetworkedObjects returns at once because m_Started is false.
        if (!m_Killed)
        {
            ProcessNetworkedObjects();
        }
    }

    void ProcessNetworkedObjects()
    {
        // Server not ready yet, or not started
        if (((uLink.Network.isServerOrCellServer && !m_ServerReady) || !m_Started))
        {
            return;
        }

        //make all children active    
        Transform self = transform;
        // Every direct child is activated, including networked sources that are copied and
        // destroyed further down.
        int childCount = self.childCount;
        for (int i = 0; i < childCount; i++)
        {
            GameObject child = self.GetChild(i).gameObject;
            child.SetActive(true);
        }

        if (m_DebugEnable)
        {
            // Only the first AudioListener found on this object or its children is disabled.
            AudioListener listener = gameObject.GetComponentInChildren<AudioListener>();
            if (null != listener)
            {
                Debug.Log("Disabled audio listener");
                listener.enabled = false;
            }
        }
        //duplicate networked objects
        Dictionary<Transform, Transform> NetworkedSourceToCopy = new Dictionary<Transform, Transform>();
        // Passing true includes views on inactive objects. On a client every view is skipped, so
        // nothing is copied and the destruction pass has nothing to remove; views with a parent
        // set are skipped too.
        var allChildNetworkViews = GetComponentsInChildren<uLink.NetworkView>(true);
        foreach(var networkView in allChildNetworkViews)
        {
            if (!uLink.Network.isServerOrCellServer || networkView.parent != null)
            {
                continue;
            }

            // A view with an assigned ID only logs a warning and is still copied.
            if (networkView.viewID != uLink.NetworkViewID.unassigned)
            {
                Debug.LogWarning("Have a Network View in DestroyChildrenNetworked with Manual ViewID.  That doesn't work! (" + networkView.name + ")");
            }

            var nodeItemObj = networkView.gameObject;
            PrefabPointer pointer = nodeItemObj.GetComponent<PrefabPointer>();

            Spawnable spawnable = nodeItemObj.GetComponent<Spawnable>();

            // Objects without a usable PrefabPointer are left in place with a warning and are
            // never destroyed, because only copied sources enter the dictionary.
            if (null != pointer && null != pointer.GetPrefab())
            {
                // Team -1 is passed when the source has no Spawnable.
                int teamValue = -1;
                if (null != spawnable)
                {
                    teamValue = spawnable.m_Team;
                }
                
                GameObject neoObj = uLink.Network.Instantiate(pointer.GetPrefab(),
                                                        nodeItemObj.transform.position,
                                                        nodeItemObj.transform.rotation,
                                                        0, teamValue);
                // A failed instantiation logs an error and leaves the source undestroyed, because
                // it never reaches the dictionary.
                if (null == neoObj)
                {
                    Debug.LogError("Failed to instantiate new object from spawnable (" +
                        nodeItemObj.name + ") prefab (" + pointer.GetPrefabName() + ")");
                    continue;
                }
                
                // The copy takes the source's parent and name, so it sits at the same place in the
                // hierarchy.
                neoObj.transform.parent = nodeItemObj.transform.parent;
                neoObj.name = nodeItemObj.name;

                Spawnable neoSpawnable = neoObj.GetComponent<Spawnable>();
                if (null != spawnable && null != neoSpawnable)
                {
                    neoSpawnable.m_Team = spawnable.m_Team;
                    // Assigning the array shares it with the source instead of copying it, so the
                    // remapping pass below writes into the array the source also holds.
                    neoSpawnable.m_ImmunityObjects = spawnable.m_ImmunityObjects;
                    neoSpawnable.m_ImmunitySelection = spawnable.m_ImmunitySelection;
                }
                PrefabPointer neoPointer = neoObj.GetComponent<PrefabPointer>();
                if (null != neoPointer)
                {
                    neoPointer.SetPrefab(pointer.GetPrefab());
                }

                // For each pool on the copy, the first source pool with the same energy type
                // supplies both alert settings; pools with no matching type keep their prefab
                // values.
                EnergyPool[] referenceEnergies = nodeItemObj.GetComponents<EnergyPool>();
                EnergyPool[] copyEnergies = neoObj.GetComponents<EnergyPool>();

                if (referenceEnergies.Length != 0 && copyEnergies.Length != 0)
                {
                    foreach (var energy in copyEnergies)
                    {
                        foreach (var referenceEnergy in referenceEnergies)
                        {
                            if (referenceEnergy.m_EnergyType == energy.m_EnergyType)
                            {
                                energy.alertOnDamageType = referenceEnergy.alertOnDamageType;
                                energy.alertOnDestroyType = referenceEnergy.alertOnDestroyType;
                                break;
                            }
                        }
                    }
                }
                
                // The battery, emitter and teleporter IDs are copied only when both source and
                // copy have the component.
                ShieldBattery oldBat    = nodeItemObj.GetComponent<ShieldBattery>();
                ShieldBattery neoBat    = neoObj.GetComponent<ShieldBattery>();
                if( oldBat  != null &&
                    neoBat  != null )
                {
                    neoBat.batteryID    = oldBat.batteryID;
                }
                
                ShieldEmitter oldEmit   = nodeItemObj.GetComponent<ShieldEmitter>();
                ShieldEmitter neoEmit   = neoObj.GetComponent<ShieldEmitter>();
                if( oldEmit != null &&
                    neoEmit != null )
                {
                    neoEmit.emitterID   = oldEmit.emitterID;
                }
                
                CapturePointTeleporter oldTele  = nodeItemObj.GetComponent<CapturePointTeleporter>();
                CapturePointTeleporter newTele  = neoObj.GetComponent<CapturePointTeleporter>();
                  
                if (    oldTele != null &&
                        newTele != null)
                {
                    newTele.m_SpawnerID = oldTele.m_SpawnerID;
                }

                // Sent while the source still exists, with source and copy passed by ref.
                Messenger<GameObject, GameObject>.BroadcastToAllListeners("UpdateSpawnerTarget", ref nodeItemObj, ref neoObj);

                // Keys are source transforms and values are their copies; both remapping passes
                // below use this to replace a reference to a source with its copy.
                NetworkedSourceToCopy.Add(nodeItemObj.transform, neoObj.transform);
            }
            else
            {
                Debug.LogWarning("Missing Prefab Or Spawnable in obj " + nodeItemObj.name + " for DestroyChildrenNetworked");
            }
        }

        // Iterate through the created immunity objects and update those too
        foreach (KeyValuePair<Transform, Transform> entry in NetworkedSourceToCopy)
        {
            Transform copyTransform = entry.Value;
            Spawnable copySpawnable = copyTransform.GetComponent<Spawnable>();
            if (null == copySpawnable)
            {
                continue;
            }
            
            // Example: if copy A lists source B's transform, that entry becomes B's copy; entries
            // pointing at objects that were not copied stay unchanged.
            for (int i = 0; i < copySpawnable.m_ImmunityObjects.Length; i++) 
            {
                if (null == copySpawnable.m_ImmunityObjects[i])
                {
                    continue;
                }
                
                Transform oldImmunity;
                if (NetworkedSourceToCopy.TryGetValue(copySpawnable.m_ImmunityObjects[i], out oldImmunity))
                {
                    copySpawnable.m_ImmunityObjects[i] = oldImmunity;
                }
            }
        }

        // So we need to find all BreakawaySectionMonitors in the scene and update their monitor objects
        BreakawaySectionMonitor[] monitors = FindObjectsOfType(typeof(BreakawaySectionMonitor)) as BreakawaySectionMonitor[];
        // FindObjectsOfType returns only active objects, so only active monitors are updated, by
        // the same source-to-copy swap.
        for( int i = 0; i < monitors.Length; ++i )
        {
            for (int j = 0; j < monitors[i].m_MonitorObjects.Length; j++)
            {
                if (null == monitors[i].m_MonitorObjects[j])
                {
                    continue;
                }
                Transform oldMonitorObject;
                if (NetworkedSourceToCopy.TryGetValue(monitors[i].m_MonitorObjects[j], out oldMonitorObject))
                {
                    monitors[i].m_MonitorObjects[j] = oldMonitorObject;
                }
            }
        }

        // When this is neither client nor server, the copy pass skipped every view, so there are
        // no sources to destroy.
        if (!uLink.Network.isClient && !uLink.Network.isServerOrCellServer)
        {
            return;
        }

        // destroy the networked source objects
        foreach (Transform source in NetworkedSourceToCopy.Keys)
        {
            // The source gets PrepareForSilentDeath before Destroy, which takes effect at the end
            // of the frame.
            Messenger.Broadcast(source.gameObject, "PrepareForSilentDeath");
            Destroy(source.gameObject);
        }

    }
}
