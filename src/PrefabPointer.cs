/*
 * Records the prefab that an object was created from, so that instances can be compared by their
 * source prefab.
 */
using UnityEngine;

public class PrefabPointer : MonoBehaviour
{
    public GameObject   m_Prefab;

    public void SetPrefab(GameObject Prefab)
    {
        m_Prefab = Prefab;
    }

    /// <summary>
    /// Does nothing when the object has no PrefabPointer component.
    /// </summary>
    public static void SetPrefab(GameObject Obj, GameObject Prefab)
    {
        PrefabPointer PrefabPointer = Obj.GetComponent<PrefabPointer>();
        if(null != PrefabPointer)
        {
            PrefabPointer.SetPrefab(Prefab);
        }
    }

    public int GetPrefabInstanceID()
    {
        return m_Prefab.GetInstanceID();
    }

    public string GetPrefabName()
    {
        return m_Prefab.name;
    }

    public GameObject GetPrefab()
    {
        return m_Prefab;
    }   

    /// <summary>
    /// Compares the prefabs' instance IDs, so two instances of the same prefab are equal. Both
    /// pointers need m_Prefab set.
    /// </summary>
    public bool Is(PrefabPointer TestPrefabPointer)
    {
        return GetPrefabInstanceID() == TestPrefabPointer.GetPrefabInstanceID();
    }

}
