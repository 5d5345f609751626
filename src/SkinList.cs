/*
 * Switches a ship or attached object between material sets, called skins, in response to Messenger
 * requests. Requests can set a skin by index, by option ID, or step to the next one. Other
 * requests report the current index, the skin count, a skin's button colour or the ship option ID.
 * SetUserShipSkinType picks a valid index, then applies that skin's materials directly or defers
 * until the asset bundle's references are restored. When m_useParentSkinIndex is set, Start copies
 * the skin index from the owner found through a parent Loadout or Projectile. ApplySkin uses the
 * mobile material set on mobile platforms and the default set elsewhere.
 */
using UnityEngine;

public class SkinList : MonoBehaviour {

	[System.Serializable]
	public class Skin {
		public Material m_Texture;
		public Material m_SecondTexture;
		public Material m_ThirdTexture;

		public Material m_MobileTexture;
		public Material m_MobileSecondTexture;
		public Material m_MobileThirdTexture;

		public Color m_ButtonColor = Color.blue;

		/// <summary>
		/// Matched against option IDs in OnSetSkinByOptionID. A skin whose ID equals m_ShipOptionID
		/// also serves as the fallback default.
		/// </summary>
		public int m_OptionID = -1;
	}
	public Skin[] m_Skins;

	public bool m_useParentSkinIndex = false;

	public int m_ShipOptionID = -1; // ID of the PlayerOption that unlocks this ship

	/// <summary>
	/// Stays −1 until a skin is applied, and that value is what GetCurrentSkinIndex reports.
	/// </summary>
	int m_SkinIndex = -1;

	UsesAssetBundle m_UsesAssetBundle;

	public GameObject[] ExtraObjects;

	void Awake()
	{
		m_UsesAssetBundle = GetComponent<UsesAssetBundle>();
	}

	void OnEnable()
	{

		Messenger<int>.AddListener(gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
		Messenger<int>.AddListener(gameObject, "GetCurrentSkinIndex", OnGetSkinIndex);
		Messenger.AddListener(gameObject, "SetNextSkin", OnSetNextSkin);
		Messenger<int>.AddListener(gameObject, "GetNumberAvailableSkins", OnGetNumberAvailableSkins);	
		Messenger<int, Color>.AddListener(gameObject, "GetColorForSkin", OnGetColorForSkin);
		Messenger<int>.AddListener(gameObject, "GetCurrentShipOptionID", OnGetCurrentShipOptionID);
		Messenger<int>.AddListener(gameObject, "SetSkinByOptionID", OnSetSkinByOptionID );

	}
	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetUserShipSkinType", OnSetUserShipSkinType);
		Messenger<int>.RemoveListener(gameObject, "GetCurrentSkinIndex", OnGetSkinIndex);
		Messenger.RemoveListener(gameObject, "SetNextSkin", OnSetNextSkin);
		Messenger<int>.RemoveListener(gameObject, "GetNumberAvailableSkins", OnGetNumberAvailableSkins);	
		Messenger<int, Color>.RemoveListener(gameObject, "GetColorForSkin", OnGetColorForSkin);
		Messenger<int>.RemoveListener(gameObject, "GetCurrentShipOptionID", OnGetCurrentShipOptionID);
		Messenger<int>.RemoveListener(gameObject, "SetSkinByOptionID", OnSetSkinByOptionID );
	}

	void Start()
	{
		//either we look for an option and go from that, or we check the parent.
		//not both.
		//this is used to get the skin chosen by the beam owner without invoking a network method
		if (m_useParentSkinIndex)
		{
			GameObject originator = null;

			Loadout loadout = Utilities.GetComponentInParents<Loadout>(gameObject);
			if (null != loadout)
			{
				originator = loadout.GetOriginatorObject ();
			}
			else
			{
				Projectile proj = Utilities.GetComponentInParents<Projectile>(gameObject);
				if (null != proj)
				{
					originator = proj.GetOriginatingGameObject();
				}
			}
			
			if (null !=originator)
			{
				
				int SkinIndex = 0;
				// The originator's index is applied only when the Broadcast call returns true.
				if (Messenger<int>.Broadcast (originator, "GetCurrentSkinIndex", ref SkinIndex))
				{
					OnSetUserShipSkinType(ref SkinIndex);
				}
			}
		}
	}

	void OnSetSkinByOptionID( ref int OptionID )
	{
		if ( null == m_Skins )
			return;
		for (int i = 0; i < m_Skins.Length; ++i )
		{
			if ( ( m_Skins[i] != null ) && ( m_Skins[i].m_OptionID == OptionID ) )
			{
				SetUserShipSkinType( i );
				break;
			}
		}
	}

	void OnGetSkinIndex(ref int index)
	{
		index = m_SkinIndex;
	}
	
	void OnGetCurrentShipOptionID(ref int ShipOptionID)
	{
		if (m_ShipOptionID != -1)
		{
			ShipOptionID = m_ShipOptionID;
		}
	}

	/// <summary>
	/// Returns the first non-null skin whose option ID equals the ship's own option ID, or −1 if
	/// none match.
	/// </summary>
	int GetDefaultSkin()
	{
		if (null == m_Skins)
			return -1;
		for (int i = 0; i < m_Skins.Length; ++i)
		{
			if( (m_Skins[i] != null) && (m_Skins[i].m_OptionID == m_ShipOptionID) )
			{
				return i; // First skin that we own
			}	
		}
		return -1; // Odd, shouldn't get here
	}

	void OnSetUserShipSkinType(ref int SkinIndex)
	{
		SetUserShipSkinType(SkinIndex);
	}

	void SetUserShipSkinType(int SkinIndex)
	{
		// An index out of range is replaced with the default skin. If no default exists, the call
		// returns and the current skin stays as it is.
		if( SkinIndex < 0 || SkinIndex >= m_Skins.Length )
		{
			SkinIndex = GetDefaultSkin();
			if (SkinIndex < 0) // Empty, play what you have
			{
				return;
			}
		}

		m_SkinIndex = SkinIndex;

		// Cancelling first means repeated calls leave at most one deferred apply pending.
		CancelInvoke( "DelayedApplySkin" );
		if ( null != m_UsesAssetBundle && m_UsesAssetBundle._referencesBroken )
		{
			// While the bundle's references are broken, the apply is retried on the next Invoke
			// through DelayedApplySkin. That call re-enters SetUserShipSkinType with the stored
			// index until the references are usable.
			Invoke( "DelayedApplySkin", 0.0f );
		}
		else
			ApplySkin(m_Skins[m_SkinIndex]);
	}

	void DelayedApplySkin()
	{
		SetUserShipSkinType( m_SkinIndex );
	}

	void OnSetNextSkin()
	{
		if( m_Skins.Length == 0 )
			return;

		// Next index
		m_SkinIndex++;
		
		// Make sure its in range
		m_SkinIndex = (m_SkinIndex + m_Skins.Length) % m_Skins.Length;
		
		ApplySkin(m_Skins[m_SkinIndex]);
	}

	void ApplySkin( Skin skin )
	{
		if ( PlatformExtraInfo.IsMobile(true) )
			ApplySkin_Mobile( skin );
		else
			ApplySkin_Default( skin );
	}

	public void ApplySkin_Mobile( Skin skin )
	{
		ApplySkinToRenderer_Mobile(GetComponent<Renderer>(), skin);
		foreach (GameObject obj in ExtraObjects)
		{
			if (null != obj)
			{
				ApplySkinToRenderer_Mobile(obj.GetComponent<Renderer>(), skin);
			}
		}
	}

	public void ApplySkin_Default( Skin skin )
	{
		ApplySkinToRenderer_Default(GetComponent<Renderer>(), skin);
		foreach (GameObject obj in ExtraObjects)
		{
			if (null != obj)
			{
				ApplySkinToRenderer_Default(obj.GetComponent<Renderer>(), skin);
			}
		}
	}

	void ApplySkinToRenderer_Default(Renderer render, Skin skin)
	{
		ApplySkinTextures(render, skin.m_Texture, skin.m_SecondTexture, skin.m_ThirdTexture);
	}

	void ApplySkinToRenderer_Mobile(Renderer render, Skin skin)
	{
		ApplySkinTextures(render, skin.m_MobileTexture, skin.m_MobileSecondTexture, skin.m_MobileThirdTexture);
	}

	void ApplySkinTextures(Renderer render, Material First, Material Second, Material Third)
	{
		if (null == render)
			return;

		// In play mode, the renderer's own material instances are replaced. In edit mode, the
		// shared array is edited so no per-renderer material copies are created.
		if (Application.isPlaying) {
			Material[] _mats = render.materials;
			// Each slot is replaced only when a material is supplied and the renderer has that
			// slot. For example, a two-material renderer ignores the third material.
			if (null != First && render.materials.Length != 0 ) _mats[0] = First;
			if (null != Second && render.materials.Length > 1) _mats[1] = Second;
			if (null != Third && render.materials.Length > 2) _mats[2] = Third;
			render.materials = _mats;
		} else {
			Material[] _mats = render.sharedMaterials;
			if (null != First && render.sharedMaterials.Length != 0 ) _mats[0] = First;
			if (null != Second && render.sharedMaterials.Length > 1) _mats[1] = Second;
			if (null != Third && render.sharedMaterials.Length > 2) _mats[2] = Third;
			render.sharedMaterials = _mats;
		}
	}

	void OnGetNumberAvailableSkins(ref int NumberOfSkins)
	{
		NumberOfSkins = m_Skins.Length;
	}

	void OnGetColorForSkin(ref int SkinIndex, ref Color SkinColor)
	{
		// An out-of-range index leaves the caller's colour unchanged.
		if (SkinIndex >= 0 && SkinIndex < m_Skins.Length)
		{
			SkinColor = m_Skins[SkinIndex].m_ButtonColor;
		}
	}
}
