/*
 * Hands out process-wide integer IDs counting up from 1 and maps IDs to GameObjects. The instance
 * is created on the first GetSingleton call.
 */
using UnityEngine;
using System.Collections;

public class NetworkOneOffManager
{
    private static NetworkOneOffManager s_Instance;

    private int m_NextUniqueID = 1;

    private Hashtable m_ObjectHash = new Hashtable();

    public static NetworkOneOffManager GetSingleton()
    {
        if (s_Instance == null)
        {
            s_Instance = new NetworkOneOffManager();
        }

        return s_Instance;
    }

    public int GetNewUniqueID()
    {
        return m_NextUniqueID++;
    }

    public void RegisterObject(int UniqueID, GameObject ObjectRef)
    {
        // Hashtable.Add throws if the ID is already registered.
        m_ObjectHash.Add(UniqueID, ObjectRef);
    }

    public GameObject GetRegisteredObject(int UniqueID)
    {
        if (m_ObjectHash.Contains(UniqueID))
        {
            return m_ObjectHash[UniqueID] as GameObject;
        }
        return null;
    }

    public void UnregisterObject(int UniqueID)
    {
        m_ObjectHash.Remove(UniqueID);
    }
}
