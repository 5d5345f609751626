/*
 * Store button that shows a tech's icon and its tier as a Roman numeral.
 */
using UnityEngine;

public class TechButton : UIButton 
{
	public PackedSprite	m_IconHolder;
	public SpriteText	m_TierNumeral;

	protected GameObject m_InstantiatedIcon;

	[HideInInspector]
	public bool			m_IsStoreItem = true; 

	public void InitTech( PackedSprite iconPrefab, int tier )
	{
		// Destroying the previous icon lets InitTech be called again on the same button without
		// stacking icons.
		if( null != m_InstantiatedIcon )
		{
			DestroyObject( m_InstantiatedIcon );
		}

		Transform holder = ( null == m_IconHolder ? transform : m_IconHolder.transform );
		Vector3 pos = holder.position;
		// The z offset places the icon slightly in front of its holder.
		pos.z += -0.01f;
		if( null != iconPrefab )
		{
			m_InstantiatedIcon = Instantiate( iconPrefab.gameObject, pos, holder.rotation ) as GameObject;
			m_InstantiatedIcon.transform.parent = holder.transform;
		}
		
		Utilities.UpdateTextOnParentAndChildren( m_TierNumeral, Utilities.ToRoman( tier ) );
	}
}
