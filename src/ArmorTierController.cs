/*
 * Shows this renderer only for ship tiers above a minimum and swaps in the material for that tier.
 */
using UnityEngine;

public class ArmorTierController : MonoBehaviour 
{
	public int m_MinimumTierRequired = 2;
	
	protected bool m_ShouldBeVisible = false;
	
	protected Renderer m_MyRenderer = null;
	
	#region Mono Methods
	private void Awake()
	{
		m_MyRenderer = GetComponent<Renderer>();
	}

	/// <summary>
	/// The renderer stays hidden from start until a tier is set.
	/// </summary>
	private void Start()
	{
		SetVisible(m_ShouldBeVisible);
	}
	
	#endregion
	
	#region Event Methods
	private void SetUserShipTier(int Tier)
	{
		// Tier is offset by one: with the default minimum of 2, tier 3 and above are visible.
		m_ShouldBeVisible = Tier - 1 >= m_MinimumTierRequired;
		SetVisible(m_ShouldBeVisible);
		
		if (null != m_MyRenderer && m_ShouldBeVisible)
		{
			Material mat = ArmorTierMaterialManager.MaterialByTier(Tier);
			
			if (null != mat && m_MyRenderer.material != mat)
			{
				m_MyRenderer.material = mat;
			}
		}
	}
	#endregion
	
	#region Action Methods
	private void SetVisible(bool visible)
	{
		if (null != m_MyRenderer && m_MyRenderer.enabled != visible)
		{
			m_MyRenderer.enabled = visible;
		}
	}
	#endregion
}
