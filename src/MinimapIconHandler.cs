using UnityEngine;
using System.Collections.Generic;

public class MinimapIconHandler : MonoBehaviour
{
	public float m_IconScale = .02f;
	public Rect  m_MapExtents;
	protected List<MinimapIcon> m_Icons = new List<MinimapIcon>();
	protected BoxCollider m_Extents;
	protected Transform   m_MyTransform;
	
	void Awake()
	{
		m_MyTransform = transform;
		m_Extents = GetComponent<BoxCollider>();
		
		// Check that we have everything we required
		if (null == m_Extents)
		{
			// Throw an error that we need a BoxCollider to be attached so we know our extents.
			Debug.LogError("Cannot have a MinimapIconHandler (" + name + ") without a BoxCollider for the extents!");
			DestroyImmediate( gameObject );
		}
		else if (m_MapExtents.width <= 0 || m_MapExtents.height <= 0)
		{
			// Throw an error that the map extents must have a positive size.
			Debug.LogError("Cannot have a MinimapIconHandler (" + name + ") with 0-sized map extents!");
			DestroyImmediate( gameObject );
		}
	}
	
	void OnEnable()
	{
		Messenger<MinimapIcon, bool>.AddListener(gameObject, "RegisterMinimapIcon", OnRegisterMinimapIcon);
		Messenger.AddListener(gameObject, "UICameraPreCull", OnUICameraPreCull);
	}

	void OnDisable()
	{
		Messenger<MinimapIcon, bool>.RemoveListener(gameObject, "RegisterMinimapIcon", OnRegisterMinimapIcon);
		Messenger.RemoveListener(gameObject, "UICameraPreCull", OnUICameraPreCull);
	}
	/// <summary>
	/// Adding multiplies the icon's local scale by m_IconScale and removing divides it back; e.g.
	/// scale 50 at 0.02 shows as 1. Every add needs one matching remove, or scales drift. An
	/// m_IconScale of zero cannot be undone.
	/// </summary>
	void OnRegisterMinimapIcon(ref MinimapIcon icon, ref bool adding)
	{
		if (adding)
		{
			m_Icons.Add(icon);
			Vector3 scale = icon.transform.localScale;
			scale.x *= m_IconScale;
			scale.y *= m_IconScale;
			scale.z *= m_IconScale;
			icon.transform.localScale = scale;
			// The icon and all of its children go onto the UI2 layer; removal leaves the layer
			// unchanged.
			ChangeLayerRecursively(icon.transform, LayerMask.NameToLayer("UI2"));
		}
		else
		{
			Vector3 scale = icon.transform.localScale;
			scale.x /= m_IconScale;
			scale.y /= m_IconScale;
			scale.z /= m_IconScale;
			icon.transform.localScale = scale;
			m_Icons.Remove(icon);
		}
	}
	
	/// <summary>
	/// Sweep through the children of the icon, setting their layers as well
	/// </summary>
	/// <param name='obj'>
	/// Parent transform
	/// </param>
	/// <param name='layer'>
	/// Layer to change to
	/// </param>
	void ChangeLayerRecursively(Transform obj, int layer)
	{
		obj.gameObject.layer = layer;
		
		for (int i = 0; i < obj.childCount; ++i)
			ChangeLayerRecursively(obj.GetChild(i), layer);
	}

	/// <summary>
	/// Runs before the UI camera culls, so icons are placed before that frame is drawn.
	/// </summary>
	void OnUICameraPreCull()
	{
		// Do nothing if we don't have any icons
		if (m_Icons.Count == 0)
			return;
		
		// Lower-left corner of the box in x and y and its centre depth in z. The collider's local
		// center and size are added unscaled to the world position.
		Vector3 Position = m_MyTransform.position;
		Position.x += m_Extents.center.x - m_Extents.size.x * 0.5f;
		Position.y += m_Extents.center.y - m_Extents.size.y * 0.5f;
		Position.z += m_Extents.center.z;
		
		foreach (MinimapIcon icon in m_Icons)
		{
			// Check the object still exists, it could have been killed without us knowing.
			if (null == icon)
				continue;
			
			// Reads the parent's position because the icon itself is moved here; every icon needs
			// a parent.
			Vector3 pos = icon.transform.parent.position;
			// Maps the parent's x and y linearly from m_MapExtents onto the box. With map x 0 to
			// 100 and box width 2, pos.x 25 lands 0.5 from the left edge. Width and height are the
			// divisors checked in Awake.
			icon.transform.position = new Vector3(Position.x + m_Extents.size.x * (pos.x - m_MapExtents.x) / m_MapExtents.width
												, Position.y + m_Extents.size.y * (pos.y - m_MapExtents.y) / m_MapExtents.height
												, Position.z);
		}
	}
}
