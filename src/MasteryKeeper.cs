/*
 * Shows the object group that matches a mastery level. The level is the ship or weapon mastery of
 * a player node. That node is either looked up from a monitored GameObject through "GetPlayerNode"
 * or set directly. The group whose index equals the level is shown and the others are hidden. A
 * null node gives level -1, which hides every group.
 */
using UnityEngine;

public class MasteryKeeper : MonoBehaviour
{
	public enum MasteryType : int
	{
		SHIP   = 0,
		WEAPON = 1,
	}
	
	[System.Serializable]
	public class ObjList
	{
		public GameObject[] objs;
		protected System.Collections.Generic.List<Renderer[]> renderers;
		protected System.Collections.Generic.List<SpriteRoot[]> sprites;
		
		/// <summary>
		/// The first call caches renderers and sprites, inactive ones included, and later calls
		/// reuse that cache. Children added after the first call are not picked up.
		/// </summary>
		public void ShowAll(bool visible)
		{
			if (null == renderers)
			{
				renderers = new System.Collections.Generic.List<Renderer[]>();
				sprites = new System.Collections.Generic.List<SpriteRoot[]>();
				
				foreach(GameObject obj in objs)
				{
					Renderer[] r = obj.GetComponentsInChildren<Renderer>(true);
					if (r.Length > 0)
					{
						renderers.Add(r);
					}
					
					SpriteRoot[] s = obj.GetComponentsInChildren<SpriteRoot>(true);
					if (s.Length > 0)
					{
						sprites.Add(s);
					}
				}
			}
			
			foreach(Renderer[] rList in renderers)
			{	
				foreach(Renderer r in rList)
				{
					// Skips components destroyed since they were cached.
					if (null != r)
					{
						r.enabled = visible;
					}
				}			
			}
			foreach(SpriteRoot[] sList in sprites)
			{	
				foreach(SpriteRoot s in sList)
				{
					if (null != s)
					{
						Color color = s.Color;
						// Only alpha changes, so each sprite's RGB tint is kept.
						color.a = (visible ? 1f : 0f);
						s.Color = color;
					}
				}			
			}
		}
	}

	public MasteryType m_Type;
	public ObjList[] m_ObjsToShow;

	public GameObject m_ObjectToMonitor;
	protected PlayerNode m_PlayerToMonitor;

	void PoolAwake()
	{
		// Schedules Start to run again, which refreshes the shown level.
		this.Invoke("Start", 0f);
	}
	
	void Start()
	{
		// A monitored object takes priority over a stored node.
		if (null != m_ObjectToMonitor)
		{
			UpdateFromObject();
		}
		else if (null != m_PlayerToMonitor)
		{
			SetFromPlayerNode(m_PlayerToMonitor);
		}
	}
	
	public void SetObjectToMonitor(GameObject obj)
	{
		m_ObjectToMonitor = obj;
		UpdateFromObject();
	}
	
	public void SetFromPlayerNode(PlayerNode node)
	{
		m_PlayerToMonitor = node;
		if (node == null)
		{
			SetMasteryLevel(-1);
		}
		else
		{
			SetMasteryLevel(m_Type == MasteryType.SHIP ? node.Metrics.ShipMasteryLevel : node.Metrics.WeaponMasteryLevel);
		}
	}
	
	private void UpdateFromObject()
	{
		if (null == m_ObjectToMonitor)
		{
			SetFromPlayerNode(null);
		}
		else
		{
			// Cleared so a failed lookup yields null and hides all groups, rather than keeping the
			// old node.
			m_PlayerToMonitor = null;
			Messenger<PlayerNode>.Broadcast(m_ObjectToMonitor, "GetPlayerNode", ref m_PlayerToMonitor, true);
			SetFromPlayerNode(m_PlayerToMonitor);
		}
	}

	private void SetMasteryLevel(int lvl)
	{
		if (null != m_ObjsToShow)
		{
			for(int i = 0; i < m_ObjsToShow.Length; i++)
			{
				// Level 2 with four groups shows only index 2. A level outside the array hides all
				// groups.
				m_ObjsToShow[i].ShowAll(i == lvl);
			}
		}
	}
}
