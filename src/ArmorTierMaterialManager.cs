/*
 * Keeps one persistent instance holding materials by tier; extra copies destroy themselves on
 * wake.
 */
using UnityEngine;

public class ArmorTierMaterialManager : MonoBehaviour 
{
	public	UnityEngine.Material []	m_MaterialByTier;
	
	protected static ArmorTierMaterialManager	sm_This				= null;
	
	public static UnityEngine.Material	MaterialByTier(int tier)
	{
		if (sm_This == null || tier > sm_This.m_MaterialByTier.Length || tier < 1)
		{
			return null;
		}	
		
		// Tiers are 1-based: tier 1 reads element 0, and tiers outside 1..Length return null.
		return sm_This.m_MaterialByTier[tier - 1];
	}
	
	private void Awake()
	{
		if (null == sm_This)
		{
			sm_This			= this;
			DontDestroyOnLoad(gameObject);
		}
		else
		{
			DestroyImmediate(gameObject);
		}
	}
}
