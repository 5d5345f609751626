/*
 * Shows one skin sprite at a time and shows or hides all ability sprites together, driven by
 * "SetThumbnailSkin" and "ShowAbilities" messages on its own game object.
 */
using UnityEngine;

public class ShipThumbnailSkinSelector : MonoBehaviour 
{
	public PackedSprite[]			m_Skins;
	public PackedSprite[]			m_Abilities;
	
	protected int					m_CurrentSelection;
	
	void OnEnable()
	{
		Messenger<int>.AddListener(gameObject, "SetThumbnailSkin", OnSetThumbnailSkin);
		Messenger<bool>.AddListener(gameObject, "ShowAbilities", OnShowAbilities);
	}
	
	void OnDisable()
	{
		Messenger<int>.RemoveListener(gameObject, "SetThumbnailSkin", OnSetThumbnailSkin);
		Messenger<bool>.RemoveListener(gameObject, "ShowAbilities", OnShowAbilities);
	}
	
	void Start()
	{
		for (int index = 0; index < m_Skins.Length; ++index)
		{
			// Only the skin at m_CurrentSelection, 0 unless set earlier, starts visible; abilities
			// all start hidden.
			m_Skins[index].Hide(index != m_CurrentSelection);
		}
		
		for (int index = 0; index < m_Abilities.Length; ++index)
		{
			m_Abilities[index].Hide(true);
		}
	}
	
	void OnSetThumbnailSkin(ref int refSkinIndex)
	{
		int skinIndex = refSkinIndex;
		if (m_Skins.Length == 0)
		{
			return;
		}
		// Out-of-range indices fall back to skin 0, so an index of 5 with three skins shows the
		// first.
		if (skinIndex < 0 || skinIndex >= m_Skins.Length)
		{
			skinIndex = 0;
		}
		
		foreach (var skin in m_Skins)
		{
			skin.Hide(true);
		}
		
		m_Skins[skinIndex].Hide(false);		
		m_CurrentSelection = skinIndex;
	}
	
	void OnShowAbilities(ref bool show)
	{
		for (int index = 0; index < m_Abilities.Length; ++index)
		{
			m_Abilities[index].Hide(!show);
		}
	}
}
