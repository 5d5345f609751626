/*
 * Static lookups over the transform hierarchy: a depth-first search below an object by name,
 * components on named children, and the nearest ancestor carrying a component. The single-result
 * helpers return null when nothing matches; the array helper returns an empty array.
 */
using UnityEngine;

public class GameObjectHelpers
{
    public static Transform FindChildRecursive(Transform trans, string name)
    {
        for(int index = 0; index < trans.childCount; index++)
        {
            Transform child = trans.GetChild(index);
            
            if(child.name == name)
            {
                return child;
            }
            
            // Each child is searched in full before its later siblings are checked, so a
            // grandchild under child 0 named "X" is returned ahead of child 1 named "X".
            Transform foundChild = FindChildRecursive(child, name);
            if(null != foundChild)
            {
                return foundChild;
            }
        }
        
        return null;
    }
    
    public static T GetComponentInSpecificChild<T>(GameObject obj, string childName) where T : Component
    {
        // FindChild resolves the name as a path from obj and does not search the whole hierarchy
        // as FindChildRecursive does.
        Transform child = obj.transform.FindChild(childName);
        
        if(null == child)
        {
            return default(T);
        }
        
        return child.gameObject.GetComponent<T>();
    }

    public static T[] GetComponentsInSpecificChildren<T>(GameObject obj, string childName) where T : Component    
    {
        System.Collections.Generic.List<T> components = new System.Collections.Generic.List<T>();
        
        // Passing true includes inactive objects. The result also includes obj's own components,
        // so obj itself matches when its name equals childName.
        T[] aryComponentsInChild = obj.GetComponentsInChildren<T>(true);
        foreach (T component in aryComponentsInChild)
        {
            if (component.name == childName)
            {
                components.Add(component);
            }
        }

        return components.ToArray();
    }
	
	public static Component GetComponentInParentRecursive(System.Type t, GameObject obj)
	{
		if(null == obj.transform.parent)
		{
			return null;
		}
		
		// The search starts at the parent, so a component on obj itself is never returned. The
		// walk stops at the first ancestor with a match, or returns null at the root.
		GameObject parent = obj.transform.parent.gameObject;
		
		if(null == parent)
		{
			return null;
		}
		
		Component comp = parent.GetComponent(t);
		
		if(null != comp)
		{
			return comp;
		}
		
		return GetComponentInParentRecursive(t, parent);
	}
	
	public static T GetComponentInParentRecursive<T>(GameObject obj) where T : Component
	{
		if(null == obj.transform.parent)
		{
			return default(T);
		}
		
		GameObject parent = obj.transform.parent.gameObject;
		
		if(null == parent)
		{
			return default(T);
		}
		
		T comp = parent.GetComponent<T>();
		
		if(null != comp)
		{
			return comp;
		}
		
		return GetComponentInParentRecursive<T>(parent);
	}
}
