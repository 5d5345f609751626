/*
 * Acts as a single, scene-persistent lookup service for three parallel catalogs (ships, weapons
 * and avatars), each an inspector-filled array of SShipInfo entries keyed by optionID. While
 * enabled it listens on message keys and answers each request by writing into the caller's ref
 * argument. Info, ID, index and count requests are served from the arrays through four shared
 * helpers. The info helpers fetch each entry's option record on first request and keep it on the
 * entry. Requests for spawnables, ships or prefabs are not served: with warnings on they null the
 * output and log an error.
 */
using UnityEngine;
using QuavaVo.Localization;

public class PlayerShipListUI : MonoBehaviour
{
	/// <summary>
	/// Per-skin data held by a catalog entry: a button colour and the option ID that skin maps to.
	/// </summary>
	[System.Serializable]
	public class SSkinInfo
	{
		public Color buttonColor;
		public int optionID = 0;
	}
	
	/// <summary>
	/// One catalog entry, used alike for ships, weapons and avatars; option starts null and is
	/// filled and cached on the entry by GetInfoFromID or GetInfoFromIndex.
	/// </summary>
	[System.Serializable]
	public class SShipInfo
	{
		public int optionID = 0;
		public QuavaVoAPIModels.Option option = null;
		public SSkinInfo[] skinInfo = null;
	}
	
	/// <summary>
	/// The three catalogs share one shape, so every lookup helper below takes the array to search
	/// as a parameter.
	/// </summary>
	public SShipInfo[] m_ShipInfo = null;
	public SShipInfo[] m_WeaponInfo = null;
	public SShipInfo[] m_AvatarInfo = null;

	/// <summary>
	/// Guards against registering or removing the listeners twice if OnEnable or OnDisable runs
	/// again without the other in between.
	/// </summary>
	protected bool m_Enabled = false;
	
	/// <summary>
	/// Points at the surviving instance; Awake uses it to tell a duplicate from the original.
	/// </summary>
	protected static PlayerShipListUI sm_This = null;
	
	void Awake()
	{
		// Ensure that we're the only PlayerShipListUI instance present.
		if (null != sm_This)
		{
			// A later copy, such as one in a newly loaded scene, removes its whole GameObject so
			// only the first instance answers messages.
			DestroyImmediate(this.gameObject);
		}
		else
		{
			sm_This = this;
			DontDestroyOnLoad(this.gameObject);
		}
	}
	
	void OnDestroy()
	{
		// A destroyed duplicate must not clear the reference held for the surviving instance, so
		// only the registered one resets it.
		if (sm_This == this)
		{
			sm_This = null;
		}
	}
	
	void OnEnable()
	{
		if (false == m_Enabled)
		{
			m_Enabled = true;
			// Every listener added here has a matching RemoveListener in OnDisable with the same
			// key and handler; keep the two lists in step when adding a key.
			Messenger<int, Spawnable>.AddListener(	this.gameObject,
													MsgKeys.GetShipSpawnableFromID,
													OnGetShipSpawnableFromID);
			Messenger<int, Spawnable>.AddListener(	this.gameObject,
													MsgKeys.GetShipSpawnableFromIndex,
													OnGetShipSpawnableFromIndex);
			Messenger<int, Ship>.AddListener(	this.gameObject,
												MsgKeys.GetShipFromID,
												OnGetShipFromID);
			Messenger<int, Ship>.AddListener(this.gameObject,
											MsgKeys.GetShipFromIndex,
											OnGetShipFromIndex);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetShipInfoFromID,
													OnGetShipInfoFromID);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetShipInfoFromIndex,
													OnGetShipInfoFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetShipIDFromIndex,
											OnGetShipIDFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetShipIndexFromID,
											OnGetShipIndexFromID);
			Messenger<int>.AddListener(	this.gameObject,
										MsgKeys.GetShipCount,
										OnGetShipCount);
			
			Messenger<int, GameObject>.AddListener(	this.gameObject,
													MsgKeys.GetWeaponFromID,
													OnGetWeaponFromID);
			Messenger<int, GameObject>.AddListener(	this.gameObject,
													MsgKeys.GetWeaponFromIndex,
													OnGetWeaponFromIndex);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetWeaponInfoFromID,
													OnGetWeaponInfoFromID);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetWeaponInfoFromIndex,
													OnGetWeaponInfoFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetWeaponIDFromIndex,
											OnGetWeaponIDFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetWeaponIndexFromID,
											OnGetWeaponIndexFromID);
			Messenger<int>.AddListener(	this.gameObject,
										MsgKeys.GetWeaponCount,
										OnGetWeaponCount);
			
			Messenger<int, GameObject>.AddListener(	this.gameObject,
													MsgKeys.GetAvatarFromID,
													OnGetAvatarFromID);
			Messenger<int, GameObject>.AddListener(	this.gameObject,
													MsgKeys.GetAvatarFromIndex,
													OnGetAvatarFromIndex);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetAvatarInfoFromID,
													OnGetAvatarInfoFromID);
			Messenger<int, SShipInfo>.AddListener(	this.gameObject,
													MsgKeys.GetAvatarInfoFromIndex,
													OnGetAvatarInfoFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetAvatarIDFromIndex,
											OnGetAvatarIDFromIndex);
			Messenger<int, int>.AddListener(this.gameObject,
											MsgKeys.GetAvatarIndexFromID,
											OnGetAvatarIndexFromID);
			Messenger<int>.AddListener(	this.gameObject,
										MsgKeys.GetAvatarCount,
										OnGetAvatarCount);
		}
	}
	
	void OnDisable()
	{
		if (true == m_Enabled)
		{
			m_Enabled = false;
			// Removal mirrors the registration order in OnEnable and is skipped unless those
			// listeners were actually added.
			Messenger<int, Spawnable>.RemoveListener(this.gameObject,
													 MsgKeys.GetShipSpawnableFromID,
													 OnGetShipSpawnableFromID);
			Messenger<int, Spawnable>.RemoveListener(this.gameObject,
													 MsgKeys.GetShipSpawnableFromIndex,
													 OnGetShipSpawnableFromIndex);
			Messenger<int, Ship>.RemoveListener(this.gameObject,
												MsgKeys.GetShipFromID,
												OnGetShipFromID);
			Messenger<int, Ship>.RemoveListener(this.gameObject,
												MsgKeys.GetShipFromIndex,
												OnGetShipFromIndex);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetShipInfoFromID,
													 OnGetShipInfoFromID);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetShipInfoFromIndex,
													 OnGetShipInfoFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetShipIDFromIndex,
											   OnGetShipIDFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetShipIndexFromID,
											   OnGetShipIndexFromID);
			Messenger<int>.RemoveListener(this.gameObject,
										  MsgKeys.GetShipCount,
										  OnGetShipCount);
										  
			Messenger<int, GameObject>.RemoveListener(this.gameObject,
													  MsgKeys.GetWeaponFromID,
													  OnGetWeaponFromID);
			Messenger<int, GameObject>.RemoveListener(this.gameObject,
													  MsgKeys.GetWeaponFromIndex,
													  OnGetWeaponFromIndex);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetWeaponInfoFromID,
													 OnGetWeaponInfoFromID);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetWeaponInfoFromIndex,
													 OnGetWeaponInfoFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetWeaponIDFromIndex,
											   OnGetWeaponIDFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetWeaponIndexFromID,
											   OnGetWeaponIndexFromID);
			Messenger<int>.RemoveListener(this.gameObject,
										  MsgKeys.GetWeaponCount,
										  OnGetWeaponCount);
										  
			Messenger<int, GameObject>.RemoveListener(this.gameObject,
													  MsgKeys.GetAvatarFromID,
													  OnGetAvatarFromID);
			Messenger<int, GameObject>.RemoveListener(this.gameObject,
													  MsgKeys.GetAvatarFromIndex,
													  OnGetAvatarFromIndex);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetAvatarInfoFromID,
													 OnGetAvatarInfoFromID);
			Messenger<int, SShipInfo>.RemoveListener(this.gameObject,
													 MsgKeys.GetAvatarInfoFromIndex,
													 OnGetAvatarInfoFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetAvatarIDFromIndex,
											   OnGetAvatarIDFromIndex);
			Messenger<int, int>.RemoveListener(this.gameObject,
											   MsgKeys.GetAvatarIndexFromID,
											   OnGetAvatarIndexFromID);
			Messenger<int>.RemoveListener(this.gameObject,
										  MsgKeys.GetAvatarCount,
										  OnGetAvatarCount);
		}
	}

	void OnGetShipSpawnableFromID(ref int ShipID, ref Spawnable ShipPrefabSpawnable)
	{
		// With warnings off the handler does nothing at all, so the caller's ref value comes back
		// exactly as it was passed in.
		if (m_WarnOnUnsupportedMessages)
		{
			ShipPrefabSpawnable = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	void OnGetShipSpawnableFromIndex(ref int ShipIndex, ref Spawnable ShipPrefabSpawnable)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			ShipPrefabSpawnable = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	
	void OnGetShipFromID(ref int ShipID, ref Ship ShipPrefab)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			ShipPrefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	void OnGetShipFromIndex(ref int ShipIndex, ref Ship ShipPrefab)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			ShipPrefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	
	void OnGetShipInfoFromID(ref int optionID, ref SShipInfo info)
	{
		// Returns null and logs a warning when no ship has this option ID.
		info = GetInfoFromID(optionID, m_ShipInfo);
	}
	void OnGetShipInfoFromIndex(ref int Index, ref SShipInfo info)
	{
		info = GetInfoFromIndex(Index, m_ShipInfo);
	}
	
	void OnGetShipIDFromIndex(ref int Index, ref int ID)
	{
		ID = GetIDFromIndex(Index, m_ShipInfo);
	}
	void OnGetShipIndexFromID(ref int ID, ref int Index)
	{
		Index = GetIndexFromID(ID, m_ShipInfo);
	}
	
	void OnGetShipCount(ref int Count)
	{
		// Count comes from the array length, so the valid indices for the index-based requests are
		// 0 to Count - 1.
		Count = m_ShipInfo.Length;
	}
	
	void OnGetWeaponFromID(ref int ID, ref GameObject Prefab)
	{
		// Same unsupported pattern as the ship prefab requests: output nulled and an error logged
		// only while warnings are on.
		if (m_WarnOnUnsupportedMessages)
		{
			Prefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	void OnGetWeaponFromIndex(ref int Index, ref GameObject Prefab)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			Prefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	
	void OnGetWeaponInfoFromID(ref int optionID, ref SShipInfo info)
	{
		info = GetInfoFromID(optionID, m_WeaponInfo);
	}
	void OnGetWeaponInfoFromIndex(ref int Index, ref SShipInfo info)
	{
		info = GetInfoFromIndex(Index, m_WeaponInfo);
	}
	
	void OnGetWeaponIDFromIndex(ref int Index, ref int ID)
	{
		ID = GetIDFromIndex(Index, m_WeaponInfo);
	}
	void OnGetWeaponIndexFromID(ref int ID, ref int Index)
	{
		Index = GetIndexFromID(ID, m_WeaponInfo);
	}
	
	void OnGetWeaponCount(ref int Count)
	{
		Count = m_WeaponInfo.Length;
	}
	
	void OnGetAvatarFromID(ref int ID, ref GameObject Prefab)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			Prefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	void OnGetAvatarFromIndex(ref int Index, ref GameObject Prefab)
	{
		if (m_WarnOnUnsupportedMessages)
		{
			Prefab = null;
			Debug.LogError("NOT SUPPORTED");
		}
	}
	
	void OnGetAvatarInfoFromID(ref int optionID, ref SShipInfo info)
	{
		info = GetInfoFromID(optionID, m_AvatarInfo);
	}
	void OnGetAvatarInfoFromIndex(ref int Index, ref SShipInfo info)
	{
		info = GetInfoFromIndex(Index, m_AvatarInfo);
	}
	
	void OnGetAvatarIDFromIndex(ref int Index, ref int ID)
	{
		ID = GetIDFromIndex(Index, m_AvatarInfo);
	}
	void OnGetAvatarIndexFromID(ref int ID, ref int Index)
	{
		Index = GetIndexFromID(ID, m_AvatarInfo);
	}
	
	void OnGetAvatarCount(ref int Count)
	{
		Count = m_AvatarInfo.Length;
	}
	
	/// <summary>
	/// Looks up an entry by option ID with a linear scan. The loop does not break on a match, so if
	/// two entries share an ID the last one wins. A found entry with no option gets it fetched and
	/// stored on the entry itself, so every later lookup of that entry, by ID or by index, reuses
	/// it. Returns null (with a warning) when nothing matches.
	/// </summary>
	SShipInfo GetInfoFromID(int optionID, SShipInfo[] infoList)
	{
		SShipInfo newInfo = null;
		for (int i = 0; i < infoList.Length; ++i)
		{
			if (infoList[i].optionID == optionID)
				newInfo = infoList[i];
		}
		
		// Grab the option if we don't already have it.
		if (null != newInfo && null == newInfo.option)
		{
			EndGamesAPIUtilities.GetOption(newInfo.optionID, out newInfo.option, Locale.xx);
		}
		
		if (null == newInfo) Debug.LogWarning("Trying to fetch ShipInfo for nonexistent ID: " + optionID.ToString());
		
		return newInfo;
	}
	
	/// <summary>
	/// Looks up an entry by position. An empty array yields null. An out-of-range index falls back
	/// to the first entry rather than failing: with 3 entries, index 5 or -1 both return entry 0.
	/// The option is fetched and cached the same way as in GetInfoFromID.
	/// </summary>
	SShipInfo GetInfoFromIndex(int Index, SShipInfo[] infoList)
	{
		SShipInfo newInfo = null;
		if (infoList.Length == 0)
			return null;
		
		if (Index < 0 || Index >= infoList.Length)
			Index = 0;
			
		newInfo = infoList[Index];

		// Grab the option if we don't already have it.
		if (null == newInfo.option)
		{
			EndGamesAPIUtilities.GetOption(newInfo.optionID, out newInfo.option, Locale.xx);
		}
		
		return newInfo;
	}
	
	/// <summary>
	/// Inherits the fallback of GetInfoFromIndex: an out-of-range index returns the first entry's
	/// option ID, and only an empty array returns 0.
	/// </summary>
	int GetIDFromIndex(int Index, SShipInfo[] infoList)
	{
		SShipInfo si = GetInfoFromIndex(Index, infoList);
		if (si != null)
			return si.optionID;
		return 0;
	}

	/// <summary>
	/// Returns the first entry whose ID matches, unlike GetInfoFromID which keeps the last. An ID
	/// not found also returns 0, which a caller cannot tell apart from a real match at index 0.
	/// </summary>
	int GetIndexFromID(int ID, SShipInfo[] infoList)
	{
		for (int i = 0; i < infoList.Length; ++i)
		{
			if (infoList[i].optionID == ID)
				return i;
		}
		return 0;
	}
	
	/// <summary>
	/// Controls only the unsupported prefab and spawnable handlers; the info, ID, index and count
	/// lookups ignore it.
	/// </summary>
	public bool m_WarnOnUnsupportedMessages = true;
}
