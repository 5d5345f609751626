/*
 * Looks up icon prefabs by name and builds TechButtons from the template, given either a Tech or
 * an option id.
 */
using System;
using UnityEngine;

public class TechIconList : MonoBehaviour 
{
	[Serializable]
	public class Icon
	{
		public string		 name;
		public PackedSprite	prefab;
	}
	public Icon[]	m_IconList;
	public TechButton m_TechButtonTemplate;

	public PackedSprite GetIconPrefab( string name )
	{
		foreach( Icon icon in m_IconList )
		{
			if( name == icon.name )
			{
				return icon.prefab;
			}
		}

		return null;
	}

	public TechButton CreateTechButton( int techID )
	{	
		Tech tech = null;
		// The Tech comes from whichever listener answers GetTechByOptionID; if none fills it, the
		// result is null.
		Messenger< int, Tech >.BroadcastToAllListeners( "GetTechByOptionID", ref techID, ref tech );

		return CreateTechButton( tech );
	}

	public TechButton CreateTechButton( Tech tech )
	{ 
		if( tech != null && null != m_TechButtonTemplate )
		{
			// The copy is created without a parent, so the caller must place it.
			GameObject buttonObj = Instantiate( m_TechButtonTemplate.gameObject ) as GameObject;
			TechButton btn = buttonObj.GetComponent< TechButton >();
			btn.InitTech( GetIconPrefab( tech.m_Icon ), tech.m_Tier );
			return btn;
		}

		return null;
	}
}
