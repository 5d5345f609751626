/*
 * Keeps a static name-to-GameObject registry so any code can look up a live object by name. Each
 * instance registers itself in Awake under its override name, or its GameObject name when the
 * override is empty. In OnDestroy it unregisters only if that add succeeded.
 */
using UnityEngine;
using System.Collections.Generic;

public class ObjectFetcher : MonoBehaviour
{
    protected bool m_Added;
    public string m_NameOverride = string.Empty;

    protected static Dictionary<string, GameObject> sm_FetchList = new Dictionary<string, GameObject>();

    public static GameObject Fetch(string name)
    {
        GameObject obj = null;

        if (!sm_FetchList.TryGetValue(name, out obj))
            return null;

        return (obj);
    }

    void Awake()
    {
        try
        {
            // Dictionary.Add throws on a duplicate key, so a second object with the same name is
            // logged and left out of the registry.
            sm_FetchList.Add(FetchName(), gameObject);
            m_Added = true;
        }
        catch
        {
            Debug.LogWarning("ObjectFetcher: Failed To Add Object To Fetch List!  (" + name + ")");
        }
    }

    void OnDestroy()
    {
        if (m_Added == true)
        {
            if (sm_FetchList.Remove(FetchName()) == false)
            {
                Debug.LogWarning("ObjectFetcher: Failed To Remove Object From Fetch List!  (" + name + ")");
            }
        }
    }

    private string FetchName()
    {
        if (string.IsNullOrEmpty(m_NameOverride) == false)
            return (m_NameOverride);

        return (name);
    }
}
