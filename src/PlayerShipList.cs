/*
 * Holds the ship, weapon and avatar prefab lists and answers lookups for them through Messenger
 * queries whose handlers write their result into a ref parameter. Only one instance is kept: the
 * first to wake becomes the static instance and survives scene loads, and later copies are
 * destroyed. Each kind can be fetched by list index or by ID, where the ID is the m_ShipOptionID
 * on the prefab's SkinList component. Each kind also supports index and ID conversion and a count,
 * and ships and weapons have a UI info record built from their SkinList. Out-of-range indices fall
 * back to the first prefab, and unknown IDs give a null prefab or index 0.
 */
using UnityEngine;

public class PlayerShipList : MonoBehaviour
{
    public GameObject[] m_ShipPrefabs;
    public GameObject[] m_WeaponPrefabs;
    public GameObject[] m_AvatarPrefabs;
    /// <summary>
    /// Controls only the avatar info handlers: when set they null the reply and log an error, and
    /// when cleared they leave the caller's value as passed.
    /// </summary>
    public bool m_WarnOnUnsupportedMessages = true;

    /// <summary>
    /// Keeps registration and removal paired, so enabling twice does not add duplicate listeners
    /// and disabling twice does not remove them twice.
    /// </summary>
    protected bool m_Enabled = false;
    protected static PlayerShipList sm_This = null;

    void Awake()
    {
        // A second copy is destroyed at once, so sm_This keeps pointing at the first instance and
        // only that object answers queries.
        if (null != sm_This)
        {
            DestroyImmediate(this.gameObject);
            return;
        }

        sm_This = this;
        DontDestroyOnLoad(this.gameObject);
    }

    void OnDestroy()
    {
        // Only the live instance clears the static, so destroying a duplicate does not leave the
        // registry empty while the original still exists.
        if (sm_This == this)
        {
            sm_This = null;
        }
    }

    void OnEnable()
    {
        if (!m_Enabled)
        {
            m_Enabled = true;
            // Each query key is bound to a handler that fills its ref argument. The key set here
            // must match the removals in OnDisable exactly.
            Messenger<int, Spawnable>.AddListener(this.gameObject, MsgKeys.GetShipSpawnableFromIndex, OnGetShipSpawnableFromIndex);
            Messenger<int, Spawnable>.AddListener(this.gameObject, MsgKeys.GetShipSpawnableFromID, OnGetShipSpawnableFromID);
            Messenger<int, Ship>.AddListener(this.gameObject, MsgKeys.GetShipFromID, OnGetShipFromID);
            Messenger<int, Ship>.AddListener(this.gameObject, MsgKeys.GetShipFromIndex, OnGetShipFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetShipInfoFromID, OnGetShipInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetShipInfoFromIndex, OnGetShipInfoFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetShipIDFromIndex, OnGetShipIDFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetShipIndexFromID, OnGetShipIndexFromID);
            Messenger<int>.AddListener(this.gameObject, MsgKeys.GetShipCount, OnGetShipCount);
            Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetWeaponFromID, OnGetWeaponFromID);
            Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetWeaponFromIndex, OnGetWeaponFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetWeaponInfoFromID, OnGetWeaponInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetWeaponInfoFromIndex, OnGetWeaponInfoFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetWeaponIDFromIndex, OnGetWeaponIDFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetWeaponIndexFromID, OnGetWeaponIndexFromID);
            Messenger<int>.AddListener(this.gameObject, MsgKeys.GetWeaponCount, OnGetWeaponCount);
            Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetAvatarFromID, OnGetAvatarFromID);
            Messenger<int, GameObject>.AddListener(this.gameObject, MsgKeys.GetAvatarFromIndex, OnGetAvatarFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetAvatarInfoFromID, OnGetAvatarInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.AddListener(this.gameObject, MsgKeys.GetAvatarInfoFromIndex, OnGetAvatarInfoFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetAvatarIDFromIndex, OnGetAvatarIDFromIndex);
            Messenger<int, int>.AddListener(this.gameObject, MsgKeys.GetAvatarIndexFromID, OnGetAvatarIndexFromID);
            Messenger<int>.AddListener(this.gameObject, MsgKeys.GetAvatarCount, OnGetAvatarCount);
        }
    }

    void OnDisable()
    {
        if (m_Enabled)
        {
            m_Enabled = false;
            // Removes the same handler set that OnEnable added, so a disabled object no longer
            // answers queries.
            Messenger<int, Spawnable>.RemoveListener(this.gameObject, MsgKeys.GetShipSpawnableFromIndex, OnGetShipSpawnableFromIndex);
            Messenger<int, Spawnable>.RemoveListener(this.gameObject, MsgKeys.GetShipSpawnableFromID, OnGetShipSpawnableFromID);
            Messenger<int, Ship>.RemoveListener(this.gameObject, MsgKeys.GetShipFromID, OnGetShipFromID);
            Messenger<int, Ship>.RemoveListener(this.gameObject, MsgKeys.GetShipFromIndex, OnGetShipFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetShipInfoFromID, OnGetShipInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetShipInfoFromIndex, OnGetShipInfoFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetShipIDFromIndex, OnGetShipIDFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetShipIndexFromID, OnGetShipIndexFromID);
            Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetShipCount, OnGetShipCount);
            Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetWeaponFromID, OnGetWeaponFromID);
            Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetWeaponFromIndex, OnGetWeaponFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetWeaponInfoFromID, OnGetWeaponInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetWeaponInfoFromIndex, OnGetWeaponInfoFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponIDFromIndex, OnGetWeaponIDFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponIndexFromID, OnGetWeaponIndexFromID);
            Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetWeaponCount, OnGetWeaponCount);
            Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetAvatarFromID, OnGetAvatarFromID);
            Messenger<int, GameObject>.RemoveListener(this.gameObject, MsgKeys.GetAvatarFromIndex, OnGetAvatarFromIndex);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetAvatarInfoFromID, OnGetAvatarInfoFromID);
            Messenger<int, PlayerShipListUI.SShipInfo>.RemoveListener(this.gameObject, MsgKeys.GetAvatarInfoFromIndex, OnGetAvatarInfoFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarIDFromIndex, OnGetAvatarIDFromIndex);
            Messenger<int, int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarIndexFromID, OnGetAvatarIndexFromID);
            Messenger<int>.RemoveListener(this.gameObject, MsgKeys.GetAvatarCount, OnGetAvatarCount);
        }
    }

    /// <summary>
    /// Returns null when no prefab has this ID or when the matching prefab has no Spawnable
    /// component.
    /// </summary>
    void OnGetShipSpawnableFromID(ref int ShipID, ref Spawnable ShipPrefabSpawnable)
    {
        GameObject prefab = GetPrefabFromID(ShipID, m_ShipPrefabs);
        ShipPrefabSpawnable = (null == prefab ? null : prefab.GetComponent<Spawnable>());
    }

    /// <summary>
    /// An index outside the list falls back to the first ship prefab instead of returning null.
    /// </summary>
    void OnGetShipSpawnableFromIndex(ref int ShipIndex, ref Spawnable ShipPrefabSpawnable)
    {
        GameObject prefab = GetPrefabFromIndex(ShipIndex, m_ShipPrefabs);
        ShipPrefabSpawnable = (null == prefab ? null : prefab.GetComponent<Spawnable>());
    }

    void OnGetShipFromID(ref int ShipID, ref Ship ShipPrefab)
    {
        GameObject prefab = GetPrefabFromID(ShipID, m_ShipPrefabs);
        ShipPrefab = (null == prefab ? null : prefab.GetComponent<Ship>());
    }

    void OnGetShipFromIndex(ref int ShipIndex, ref Ship ShipPrefab)
    {
        GameObject prefab = GetPrefabFromIndex(ShipIndex, m_ShipPrefabs);
        ShipPrefab = (null == prefab ? null : prefab.GetComponent<Ship>());
    }

    /// <summary>
    /// An unknown ID maps to index 0, so the info for the first ship is returned. Example: with
    /// ship IDs 10, 20 and 30, ID 20 gives index 1 and ID 99 gives index 0.
    /// </summary>
    void OnGetShipInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        int index = GetPrefabTypeFromID(ID, m_ShipPrefabs);
        OnGetShipInfoFromIndex(ref index, ref info);
    }

    /// <summary>
    /// Builds a new record each call: the prefab's option ID, the option fetched for that ID, and
    /// one skin entry per SkinList skin holding its option ID and button color.
    /// </summary>
    void OnGetShipInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        info = new PlayerShipListUI.SShipInfo();
        GameObject prefab = GetPrefabFromIndex(Index, m_ShipPrefabs);
        SkinList skinList = prefab.GetComponent<SkinList>();
        info.optionID = skinList.m_ShipOptionID;
        EndGamesAPIUtilities.GetOption(info.optionID, out info.option, ENDGames.Localization.Locale.xx);
        info.skinInfo = new PlayerShipListUI.SSkinInfo[skinList.m_Skins.Length];
        for (int i = 0; i < info.skinInfo.Length; ++i)
        {
            info.skinInfo[i] = new PlayerShipListUI.SSkinInfo();
            info.skinInfo[i].optionID = skinList.m_Skins[i].m_OptionID;
            info.skinInfo[i].buttonColor = skinList.m_Skins[i].m_ButtonColor;
        }
    }

    void OnGetShipIDFromIndex(ref int Index, ref int ID)
    {
        // Converts a list position to the prefab's option ID, using the same fallback to index 0
        // for positions outside the list.
        ID = GetPrefabIDFromType(Index, m_ShipPrefabs);
    }

    void OnGetShipIndexFromID(ref int ID, ref int Index)
    {
        // Returns 0 for unknown IDs, so the result cannot tell a missing ID apart from the first
        // ship.
        Index = GetPrefabTypeFromID(ID, m_ShipPrefabs);
    }

    void OnGetShipCount(ref int Count)
    {
        Count = m_ShipPrefabs.Length;
    }


    /// <summary>
    /// Weapon lookups use the same SkinList option ID matching as ships but return the bare
    /// GameObject.
    /// </summary>
    void OnGetWeaponFromID(ref int ID, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromID(ID, m_WeaponPrefabs);
    }

    void OnGetWeaponFromIndex(ref int Index, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromIndex(Index, m_WeaponPrefabs);
    }

    /// <summary>
    /// Follows the same path as ship info: an unknown ID is treated as index 0.
    /// </summary>
    void OnGetWeaponInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        int index = GetPrefabTypeFromID(ID, m_WeaponPrefabs);
        OnGetWeaponInfoFromIndex(ref index, ref info);
    }

    /// <summary>
    /// Fills the record the same way as ships, from the weapon prefab's SkinList.
    /// </summary>
    void OnGetWeaponInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        info = new PlayerShipListUI.SShipInfo();

        GameObject prefab = GetPrefabFromIndex(Index, m_WeaponPrefabs);
        info = new PlayerShipListUI.SShipInfo();

        SkinList skinList = prefab.GetComponent<SkinList>();
        info.optionID = skinList.m_ShipOptionID;
        EndGamesAPIUtilities.GetOption(info.optionID, out info.option, ENDGames.Localization.Locale.xx);
        info.skinInfo = new PlayerShipListUI.SSkinInfo[skinList.m_Skins.Length];
        for (int i = 0; i < skinList.m_Skins.Length; ++i)
        {
            info.skinInfo[i] = new PlayerShipListUI.SSkinInfo();
            info.skinInfo[i].optionID = skinList.m_Skins[i].m_OptionID;
            info.skinInfo[i].buttonColor = skinList.m_Skins[i].m_ButtonColor;
        }
    }

    void OnGetWeaponIndexFromID(ref int ID, ref int Index)
    {
        Index = GetPrefabTypeFromID(ID, m_WeaponPrefabs);
    }

    void OnGetWeaponIDFromIndex(ref int Index, ref int ID)
    {
        ID = GetPrefabIDFromType(Index, m_WeaponPrefabs);
    }

    void OnGetWeaponCount(ref int Count)
    {
        Count = m_WeaponPrefabs.Length;
    }


    void OnGetAvatarFromID(ref int ID, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromID(ID, m_AvatarPrefabs);
    }

    void OnGetAvatarFromIndex(ref int Index, ref GameObject Prefab)
    {
        Prefab = GetPrefabFromIndex(Index, m_AvatarPrefabs);
    }

    /// <summary>
    /// Avatar prefabs have no info record. When warnings are on, the reply is nulled so callers see
    /// no data.
    /// </summary>
    void OnGetAvatarInfoFromID(ref int ID, ref PlayerShipListUI.SShipInfo info)
    {
        if (m_WarnOnUnsupportedMessages)
        {
            info = null;
            Debug.LogError("NOT SUPPORTED");
        }
    }

    void OnGetAvatarInfoFromIndex(ref int Index, ref PlayerShipListUI.SShipInfo info)
    {
        if (m_WarnOnUnsupportedMessages)
        {
            info = null;
            Debug.LogError("NOT SUPPORTED");
        }
    }

    void OnGetAvatarIndexFromID(ref int ID, ref int Index)
    {
        // Avatars share the same index and ID conversion helpers, so the same fallbacks to 0
        // apply.
        Index = GetPrefabTypeFromID(ID, m_AvatarPrefabs);
    }

    void OnGetAvatarIDFromIndex(ref int Index, ref int ID)
    {
        ID = GetPrefabIDFromType(Index, m_AvatarPrefabs);
    }

    void OnGetAvatarCount(ref int Count)
    {
        Count = m_AvatarPrefabs.Length;
    }

    /// <summary>
    /// An empty list gives null; any other out-of-range index gives element 0. Example: with 3
    /// prefabs, index 5 or -1 returns Prefabs[0].
    /// </summary>
    private GameObject GetPrefabFromIndex(int Index, GameObject[] Prefabs)
    {
        if (0 == Prefabs.Length) return null;
        return (Index < 0 || Index >= Prefabs.Length ? Prefabs[0] : Prefabs[Index]);
    }

    /// <summary>
    /// Linear scan where the first prefab whose SkinList option ID matches wins. Prefabs without a
    /// SkinList are skipped, and null is returned when nothing matches.
    /// </summary>
    private GameObject GetPrefabFromID(int ShipID, GameObject[] Prefabs)
    {
        for (int i = 0; i < Prefabs.Length; ++i)
        {
            SkinList c = Prefabs[i].GetComponent<SkinList>();
            if (null != c && c.m_ShipOptionID == ShipID)
            {
                return Prefabs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Returns 0 for an empty list, a null slot (also logging the index) or a prefab without a
    /// SkinList. Example: with IDs 10, 20 and 30, index 2 gives 30 and index 7 falls back to 10.
    /// </summary>
    private int GetPrefabIDFromType(int Index, GameObject[] Prefabs)
    {
        if (0 == Prefabs.Length) return 0;
        if (Index < 0 || Index >= Prefabs.Length)
        {
            Index = 0;
        }

        if (null == Prefabs[Index])
        {
            Debug.LogError("Missing Prefab In PlayerShipList (index " + Index.ToString() + ")");
            return 0;
        }

        SkinList skinList = Prefabs[Index].GetComponent<SkinList>();
        return (null != skinList ? skinList.m_ShipOptionID : 0);
    }

    /// <summary>
    /// Gives the position of the first prefab whose SkinList option ID matches, or 0 when none
    /// does. Callers then resolve that 0 to the first prefab.
    /// </summary>
    private int GetPrefabTypeFromID(int ShipID, GameObject[] Prefabs)
    {
        for (int i = 0; i < Prefabs.Length; ++i)
        {
            SkinList c = Prefabs[i].GetComponent<SkinList>();
            if (null != c && c.m_ShipOptionID == ShipID)
            {
                return i;
            }
        }
        return 0;
    }
}
