/*
 * Spawns a display copy of a ship prefab under this object, optionally chosen by a
 * VignetteDragonSelector, then sets its movement animation, UI scale and offset, and a skin. When
 * options are in use, SpawnVignette reschedules itself with a zero-delay Invoke until the options
 * dictionary is filled. DoActualSpawn does the same until the user is loaded, but only when the
 * prefab's asset-bundle references are broken. The skin is either a random eligible skin, with
 * probability m_ChanceToApplySkin, or else the skin matching the ship's own option ID.
 */
using UnityEngine;

public class VignetteDragon : MonoBehaviour
{
	public GameObject m_PrefabToSpawn;
	public VignetteDragonSelector m_Selector;
	public bool m_SelectRandomSkin = true;
	public float m_ChanceToApplySkin = 0.5f;
	public enum WhichAnimation
	{
		FLYING,
		IDLE,
		REVERSE,
	}
	public WhichAnimation m_PlayAnimation = WhichAnimation.FLYING;
	
	protected GameObject m_SpawnedObject;
	protected UsesAssetBundle m_PrefabAssetBundle;
	
	// Use this for initialization
	void Start()
	{
		SpawnVignette();
	}
	
	private void SpawnVignette()
	{
		// Options are needed when there is no selector or the selector uses them; a null or empty
		// dictionary from the broadcast means the spawn is retried later instead of proceeding.
		if (null == m_Selector || m_Selector.m_UseOptions)
		{
			System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option> options = null;
			Messenger<System.Collections.Generic.Dictionary<int, QuavaVoAPIModels.Option>>.BroadcastToAllListeners("DrameLor:GetAllOptions", ref options);
			if (null == options || options.Count == 0)
			{
				Invoke("SpawnVignette", 0.0f);
				return;
			}
		}
		
		if (null != m_Selector)
		{
			// A null prefab from the selector keeps the prefab assigned in the inspector.
			GameObject prefab = m_Selector.GetPrefab();
			if (null != prefab)
				m_PrefabToSpawn = prefab;
		}
		
		if (null == m_PrefabToSpawn)
			return;
		
		// Cached here so DoActualSpawn can check whether it must wait for the user to be loaded.
		m_PrefabAssetBundle = m_PrefabToSpawn.GetComponent<UsesAssetBundle>();
		
		Invoke("DoActualSpawn", 0.0f);
	} // end SpawnVignette
	
	private void DoActualSpawn()
	{
		if (null != m_PrefabAssetBundle && m_PrefabAssetBundle._referencesBroken)
		{
			bool userLoaded = false;
			Messenger<bool>.BroadcastToAllListeners("DrameLor:IsUserLoaded", ref userLoaded);
			if (!userLoaded)
			{
				Invoke("DoActualSpawn", 0.0f);
				return;
			}
		}
		
		m_SpawnedObject = Object.Instantiate(m_PrefabToSpawn, this.transform.position, this.transform.rotation) as GameObject;
		PrefabPointer.SetPrefab(m_SpawnedObject, m_PrefabToSpawn);
		PanelPlayerPreview.DestroyShipGameplayComponents(m_SpawnedObject);
		// Parenting after Instantiate keeps the world pose taken from this transform; the local
		// position is then overwritten by uiOffset when the instance has a Ship.
		m_SpawnedObject.transform.parent = this.transform;
		// IDLE falls to the final branch; DontRequireReceiver lets each broadcast pass silently
		// when no component handles it.
		if (m_PlayAnimation == WhichAnimation.FLYING)
		{
			m_SpawnedObject.BroadcastMessage("OnMovementSpeedNormal", SendMessageOptions.DontRequireReceiver);
		}
		else if (m_PlayAnimation == WhichAnimation.REVERSE)
		{
			m_SpawnedObject.BroadcastMessage("OnMovementSpeedReverse", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			m_SpawnedObject.BroadcastMessage("OnMovementSpeedIdle", SendMessageOptions.DontRequireReceiver);
		}
		
		Ship spawnedDragon = m_SpawnedObject.GetComponent<Ship>();
		if (null != spawnedDragon)
		{
			// uiScale multiplies the prefab's own scale, so a local scale of 2 with uiScale 0.5
			// gives 1.
			m_SpawnedObject.transform.localScale = m_SpawnedObject.transform.localScale * spawnedDragon.uiScale;
			m_SpawnedObject.transform.localPosition = spawnedDragon.uiOffset;
		}
		
		SkinList skinList = m_SpawnedObject.GetComponent<SkinList>();
		if (null == skinList)
			return;
		
		int userOptionIndex = -1;
		System.Collections.Generic.List<int> possibleSkinIndices = new System.Collections.Generic.List<int>();
		for (int i = 0; i < skinList.m_Skins.Length; ++i)
		{
			// Missing skins and skins with an option ID of zero or less are never candidates and
			// never match the ship's option.
			if (null == skinList.m_Skins[i] || skinList.m_Skins[i].m_OptionID <= 0)
				continue;
			
			// Recorded before the visibility filter below, so the ship's own skin stays the
			// fallback even when its option is hidden or missing.
			if (skinList.m_ShipOptionID == skinList.m_Skins[i].m_OptionID)
				userOptionIndex = i;
			
			QuavaVoAPIModels.Option option;
			// With options in use, a skin is eligible only if its option is found and visible.
			if (null != m_Selector && m_Selector.m_UseOptions && 
				(!EndGamesAPIUtilities.GetOption(skinList.m_Skins[i].m_OptionID, out option) || !option.Visible))
				continue;
			
			possibleSkinIndices.Add(i);
		}
		
		// With a chance of 0.5 about half of spawns pick a random eligible skin; otherwise the
		// ship's own skin is used if found, and if not the skin is left unchanged.
		if (Random.value < m_ChanceToApplySkin && possibleSkinIndices.Count > 0 && m_SelectRandomSkin)
		{
			int skinType = possibleSkinIndices[Random.Range(0, possibleSkinIndices.Count)];
			Messenger<int>.Broadcast(m_SpawnedObject, "SetUserShipSkinType", ref skinType);
		}
		else if (userOptionIndex >= 0)
		{
			Messenger<int>.Broadcast(m_SpawnedObject, "SetUserShipSkinType", ref userOptionIndex);			
		}
	} // end DoActualSpawn
}
